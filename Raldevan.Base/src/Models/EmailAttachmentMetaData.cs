/*
 * Attachment name, content type and size, mapped to snake_case JSON keys.
 */
using Raldevan.Base.Interfaces;
using Newtonsoft.Json;


namespace Raldevan.Base.Models;

public class EmailAttachmentMetaData : IEmailAttachmentMetaData
{
    [JsonProperty("name")]
    public string DisplayName { get; set; }

    [JsonProperty("content_type")]
    public string Type { get; set; }

    [JsonProperty("size")]
    public int Size { get; set; }
}
