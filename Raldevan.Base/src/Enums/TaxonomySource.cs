/*
 * Four sources serialized as lowercase strings, for example Api as "api"; Windows, at 0, is the
 * default value.
 */
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Raldevan.Base.Enums;
[JsonConverter(typeof(StringEnumConverter))]
public enum TaxonomySource
{
    [EnumMember(Value = "windows")]
    Windows,
    [EnumMember(Value = "web")]
    Web,
    [EnumMember(Value = "mobile")]
    Mobile,
    [EnumMember(Value = "api")]
    Api
}
