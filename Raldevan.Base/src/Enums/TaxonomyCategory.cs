/*
 * Taxonomy categories serialized as lowercase strings; unlike ActivityCategory, Document is
 * written as "document" rather than "doc", Website replaces Web, and Chat is added.
 */
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Raldevan.Base.Enums;
[JsonConverter(typeof(StringEnumConverter))]
public enum TaxonomyCategory
{
    [EnumMember(Value = "call")]
    Call,
    [EnumMember(Value = "document")]
    Document,
    [EnumMember(Value = "website")]
    Website,
    [EnumMember(Value = "email")]
    Email,
    [EnumMember(Value = "meeting")]
    Meeting,
    [EnumMember(Value = "chat")]
    Chat
}
