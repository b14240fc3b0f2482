/*
 * Settable matching and display settings: names, accessibility signatures, titles to ignore, a
 * suggested taxonomy, templates and a group.
 */
using Raldevan.Base.Models;

namespace Raldevan.Base.Interfaces
{
    public interface IWebsiteEntry
    {
        string ApplicationName { get; set; }
        string DisplayName { get; set; }
        AccessibilitySignatureMetadataEntry[] MetadataSignatures { get; set; }
        string[] IgnoreTitles { get; set; }
        Taxonomy SuggestedTaxonomy { get; set; }
        string TitleBarTemplate { get; set; }
        string DescriptionTemplate { get; set; }
        string Group { get; set; }
        /// <summary>
        /// Nullable, so an unset value stays distinct from false.
        /// </summary>
        bool? ImageCapture { get; set; }
    }
}
