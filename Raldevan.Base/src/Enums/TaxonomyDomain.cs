/*
 * Two domains, work and life, serialized by Newtonsoft.Json as lowercase strings.
 */
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Raldevan.Base.Enums;
[JsonConverter(typeof(StringEnumConverter))]
public enum TaxonomyDomain
{
    [EnumMember(Value = "work")]
    Work,
    [EnumMember(Value = "life")]
    Life
}
