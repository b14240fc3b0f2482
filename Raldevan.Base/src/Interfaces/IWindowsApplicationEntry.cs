/*
 * Settable per-application settings keyed by process and window title, with the same signatures,
 * ignore list, taxonomy and template fields as IWebsiteEntry.
 */
using Raldevan.Base.Models;

namespace Raldevan.Base.Interfaces
{
    public interface IWindowsApplicationEntry
    {
        string Process { get; set; }
        string WindowTitle { get; set; }
        /// <summary>
        /// An int, so intervals come in whole seconds.
        /// </summary>
        int TitleBarPollingIntervalSeconds { get; set; }
        string[] IgnoreTitles { get; set; }
        AccessibilitySignatureMetadataEntry[] AccessibilitySignatureMetadataEntries { get; set; }
        Taxonomy SuggestedTaxonomy { get; set; }
        string TitleBarTemplate { get; set; }
        string DescriptionTemplate { get; set; }
        bool? ImageCapture { get; set; }
    }
}
