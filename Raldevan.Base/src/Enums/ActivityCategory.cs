/*
 * Lists activity kinds; through StringEnumConverter and EnumMember, Newtonsoft.Json writes each as
 * its lowercase value, such as Document as "doc".
 */
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Raldevan.Base.Enums;

[JsonConverter(typeof(StringEnumConverter))]
public enum ActivityCategory
{
    [EnumMember(Value = "call")]
    Call,
    [EnumMember(Value = "doc")]
    Document,
    [EnumMember(Value = "email")]
    Email,
    [EnumMember(Value = "meeting")]
    Meeting,
    [EnumMember(Value = "web")]
    Web
}
