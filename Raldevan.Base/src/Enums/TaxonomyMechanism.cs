/*
 * Call and browser mechanisms, written as kebab-case strings; the browser strings match
 * TaxonomyTechnology's, so both write GoogleChrome as "google-chrome", for example.
 */
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Raldevan.Base.Enums;
[JsonConverter(typeof(StringEnumConverter))]
public enum TaxonomyMechanism
{
    [EnumMember(Value = "voip")]
    Voip,
    [EnumMember(Value = "video-call")]
    VideoCall,
    [EnumMember(Value = "internet-explorer")]
    InternetExplorer,
    [EnumMember(Value = "microsoft-edge")]
    MicrosoftEdge,
    [EnumMember(Value = "google-chrome")]
    GoogleChrome,
    [EnumMember(Value = "firefox")]
    Firefox
}
