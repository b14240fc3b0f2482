/*
 * Holds one matching strategy, which Newtonsoft.Json writes and reads as
 * "contains-case-insensitive"; at 0 it is also the default value.
 */
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;


namespace Raldevan.Base.Enums;
#pragma warning disable CA1069
[JsonConverter(typeof(StringEnumConverter))]
public enum MatchingStrategy
{
    [EnumMember(Value = "contains-case-insensitive")]
    ContainsCaseInsensitive
}
#pragma warning restore CA1069
