/*
 * Email states serialized by Newtonsoft.Json as the strings "read", "draft" and "sent" rather than
 * as numbers.
 */
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Raldevan.Base.Enums;

[JsonConverter(typeof(StringEnumConverter))]
public enum EmailStatus
{
    [EnumMember(Value = "read")]
    Read,
    [EnumMember(Value = "draft")]
    Draft,
    [EnumMember(Value = "sent")]
    Sent
}
