using System.Diagnostics.CodeAnalysis;

namespace Raldevan.Base.Models;

/// <summary>
/// Arrays are kept because this type is filled by deserialization.
/// </summary>
[SuppressMessage("Performance", "CA1819:Properties should not return arrays", Justification = "Deserialized object")]
public class L2WebsiteConfiguration
{
  #region Properties

  /// <summary>
  /// Every setting is nullable, so a key missing from the configuration stays null instead of
  /// becoming false.
  /// </summary>
  public string? WebsiteUrl { get; set; }

  public string? Description { get; set; }

  /// <summary>
  /// If these strings are a substring of the application title, the application's Updated activity will get ignored.
  /// </summary>
  public string[]? IgnoreTitles { get; set; }

  /// <summary>
  /// Metadata entries for enriching the accessibility signature with custom properties
  /// </summary>
  public AccessibilitySignatureMetadataEntry[]? AccessibilitySignatureMetadataEntries { get; set; }

  /// <summary>
  /// Without JsonProperty attributes, JSON names are matched to these property names.
  /// </summary>
  public Taxonomy? SuggestedTaxonomy { get; set; }

  /// <summary>
  /// Template string for activity title. Supports token substitution:
  /// {title} - Window/tab title
  /// {metadata.propertyName} - Property from accessibility metadata
  /// For example: "Deals | {metadata.cr123_nextstep}"
  /// </summary>
  public string? TitleBarTemplate { get; set; }

  /// <summary>
  /// Template string for activity description. Supports token substitution:
  /// {metadata.propertyName} - Property from accessibility metadata
  /// For example: "Customer: {metadata.cr123_primarycontact}"
  /// </summary>
  public string? DescriptionTemplate { get; set; }

  /// <summary>
  /// The group in the Productivity Agent admin centre for the activity to be classified under.
  /// </summary>
  public string? Group { get; set; }

  /// <summary>
  /// Whether to capture screenshots for accessibility analysis
  /// </summary>
  public bool? ImageCapture { get; set; }

  #endregion
}
