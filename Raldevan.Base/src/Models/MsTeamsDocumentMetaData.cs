/*
 * Holds a document title and a technology. An unset Technology serializes as the enum's default
 * value.
 */
using Raldevan.Base.Enums;
using Raldevan.Base.Interfaces;
using Newtonsoft.Json;

namespace Raldevan.Base.Models;

public class MsTeamsDocumentMetaData : IMsTeamsDocumentMetaData
{
  [JsonProperty("title")]
  public string? Title { get; set; }
  
  [JsonProperty("technology")]
  public TaxonomyTechnology Technology { get; set; }
}
