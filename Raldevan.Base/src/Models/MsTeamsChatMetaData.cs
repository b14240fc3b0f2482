/*
 * Holds a chat title, serialized under the JSON key "title".
 */
using Raldevan.Base.Interfaces;
using Newtonsoft.Json;

namespace Raldevan.Base.Models;

public class MsTeamsChatMetaData : IMsTeamsChatMetaData
{
  [JsonProperty("title")]
  public string? Title { get; set; }
}
