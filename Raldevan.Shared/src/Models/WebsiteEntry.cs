/*
 * Describes one website the program recognizes, with its names, title and description templates,
 * signature metadata and optional settings. Only the two names are required.
 */
using Raldevan.Base.Interfaces;
using Raldevan.Base.Models;

namespace Raldevan.Shared.Models;

public class WebsiteEntry : IWebsiteEntry
{
    /// <summary>
    /// With the required modifier, every object initializer must set both names; all the other
    /// members may be left null.
    /// </summary>
    public required string ApplicationName { get; set; }
    public required string DisplayName { get; set; }
    public AccessibilitySignatureMetadataEntry[]? MetadataSignatures { get; set; }
    public string[]? IgnoreTitles { get; set; }
    public Taxonomy? SuggestedTaxonomy { get; set; }
    public string? TitleBarTemplate { get; set; }
    public string? DescriptionTemplate { get; set; }
    public string? Group { get; set; }
    public bool? ImageCapture { get; set; }
}
