/*
 * Its single member serializes through Newtonsoft.Json as "process-name" and, at 0, is the default
 * value.
 */
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Raldevan.Base.Enums;

[JsonConverter(typeof(StringEnumConverter))]
public enum TrackedApplicationMatchingProperty
{
    [EnumMember(Value = "process-name")]
    ProcessName
}
