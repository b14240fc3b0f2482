/*
 * Operating systems serialized as "windows" or "mac-os"; Windows is 0, so it is the default.
 */
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Raldevan.Base.Enums;
[JsonConverter(typeof(StringEnumConverter))]
public enum TrackingOperatingSystemEnum
{
    [EnumMember(Value = "windows")]
    Windows,
    [EnumMember(Value = "mac-os")]
    MacOs
}
