/*
 * Carries an activity's title and description templates, suggested taxonomy, dynamic metadata and
 * duration, which Newtonsoft.Json reads and writes under snake_case keys. ToLoggedObject flattens
 * these into a dictionary for logging. It includes only the values that are set: non-blank
 * templates, a non-null taxonomy, non-null metadata and a positive duration.
 */
using System.Linq;
using Raldevan.Base.Extensions;
using Raldevan.Base.Interfaces;
using Newtonsoft.Json;

namespace Raldevan.Base.Models;

public class L2MetaData : IL2MetaData
{
  #region Properties
  
  [JsonProperty("dynamic_metadata")]
  public Metadata? DynamicMetadata { get; set; }

  /// <summary>
  /// Template for the title bar value that should be associated with the activity.
  /// All tokens can be used to generate the value.
  /// </summary>
  [JsonProperty("title_bar_template")]
  public string? TitleBarTemplate { get; set; }

  /// <summary>
  /// Template for the description that is associated with an activity.
  /// All tokens can be used to generate the value.
  /// </summary>
  [JsonProperty("description_template")]
  public string? DescriptionTemplate { get; set; }
  
  [JsonProperty("suggested_taxonomy")]
  public Taxonomy? SuggestedTaxonomy { get; set; }
  
  [JsonProperty("duration_ms")]
  public double DurationMs { get; set; }

  #endregion

  public object ToLoggedObject()
  {
    Dictionary<string, object> logObject = [];

    if (!string.IsNullOrWhiteSpace(TitleBarTemplate))
    {
      logObject.Add(nameof(TitleBarTemplate), TitleBarTemplate);
    }

    if (!string.IsNullOrWhiteSpace(DescriptionTemplate))
    {
      logObject.Add(nameof(DescriptionTemplate), DescriptionTemplate);
    }

    // Each taxonomy enum is rendered through EnumExtensions.GetEnumMemberValue, falling back to
    // ToString() when that returns null. Unset parts stay null, so a taxonomy with only Domain set
    // still logs all five keys, four of them null.
    if (SuggestedTaxonomy is not null)
    {
      string? taxonomyDomainName = SuggestedTaxonomy.Domain is not null
        ? EnumExtensions.GetEnumMemberValue(SuggestedTaxonomy.Domain.Value) ?? SuggestedTaxonomy.Domain.Value.ToString()
        : null;
      string? taxonomySourceName = SuggestedTaxonomy.Source is not null
        ? EnumExtensions.GetEnumMemberValue(SuggestedTaxonomy.Source.Value) ?? SuggestedTaxonomy.Source.Value.ToString()
        : null;
      string? taxonomyCategoryName = SuggestedTaxonomy.Category is not null
        ? EnumExtensions.GetEnumMemberValue(SuggestedTaxonomy.Category.Value) ?? SuggestedTaxonomy.Category.Value.ToString()
        : null;
      string? taxonomyTechnologyName = SuggestedTaxonomy.Technology is not null
        ? EnumExtensions.GetEnumMemberValue(SuggestedTaxonomy.Technology.Value) ?? SuggestedTaxonomy.Technology.Value.ToString()
        : null;
      string? taxonomyMechanismName = SuggestedTaxonomy.Mechanism is not null
        ? EnumExtensions.GetEnumMemberValue(SuggestedTaxonomy.Mechanism.Value) ?? SuggestedTaxonomy.Mechanism.Value.ToString()
        : null;

      logObject.Add(nameof(SuggestedTaxonomy), new
      {
        Domain = taxonomyDomainName,
        Source = taxonomySourceName,
        Category = taxonomyCategoryName,
        Technology = taxonomyTechnologyName,
        Mechanism = taxonomyMechanismName
      });
    }

    if (DynamicMetadata is not null)
    {
      // ToDictionary builds a new dictionary, so later additions to or removals from
      // DynamicMetadata do not change the logged entries. The values themselves are shared, not
      // copied.
      logObject.Add(nameof(DynamicMetadata), DynamicMetadata.ToDictionary(kvp => kvp.Key, kvp => kvp.Value));    
    }

    // A zero or negative duration counts as unset and is left out of the log.
    if (DurationMs > 0)
    {
      logObject.Add(nameof(DurationMs), DurationMs);
    }

    return logObject;
  }
}
