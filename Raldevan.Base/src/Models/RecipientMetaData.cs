/*
 * Holds one recipient's metadata in settable properties that Newtonsoft.Json maps to and from
 * snake_case JSON keys.
 */
using Raldevan.Base.Interfaces;
using Newtonsoft.Json;

namespace Raldevan.Base.Models;

public class RecipientMetaData : IRecipientMetaData
{
    /// <summary>
    /// Read from and written to the JSON key "name", not "display_name".
    /// </summary>
    [JsonProperty("name")]
    public string? DisplayName { get; set; }

    [JsonProperty("recipient_type")]
    public int RecipientType { get; set; }

    [JsonProperty("address_type")]
    public string? AddressType { get; set; }

    [JsonProperty("address")]
    public string? Address { get; set; }

    [JsonProperty("smtp_address")]
    public string? SmtpAddress { get; set; }
}
