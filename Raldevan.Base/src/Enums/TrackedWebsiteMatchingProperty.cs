/*
 * Its single member, Url, serializes through Newtonsoft.Json as the string "url".
 */
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Raldevan.Base.Enums;

[JsonConverter(typeof(StringEnumConverter))]
public enum TrackedWebsiteMatchingProperty
{
    [EnumMember(Value = "url")]
    Url
}
