/*
 * Email sensitivity levels, which Newtonsoft.Json reads and writes as their lowercase EnumMember
 * strings, such as "confidential", rather than as numbers.
 */
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Raldevan.Base.Enums;

[JsonConverter(typeof(StringEnumConverter))]
public enum EmailSensitivity
{
    [EnumMember(Value = "normal")]
    Normal,
    [EnumMember(Value = "personal")]
    Personal,
    [EnumMember(Value = "private")]
    Private,
    [EnumMember(Value = "confidential")]
    Confidential
}
