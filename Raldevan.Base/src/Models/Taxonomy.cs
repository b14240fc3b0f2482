using Raldevan.Base.Enums;
using Raldevan.Base.Interfaces;
using Newtonsoft.Json;

namespace Raldevan.Base.Models;

/// <summary>
/// A suggested classification; each part is optional and is written by its enum member value.
/// </summary>
public class Taxonomy : ITaxonomy
{
    [JsonProperty("domain")] public TaxonomyDomain? Domain { get; set; }
    [JsonProperty("source")] public TaxonomySource? Source { get; set; }
    [JsonProperty("category")] public TaxonomyCategory? Category { get; set; }
    [JsonProperty("technology")] public TaxonomyTechnology? Technology { get; set; }
    [JsonProperty("mechanism")] public TaxonomyMechanism? Mechanism { get; set; }
}
