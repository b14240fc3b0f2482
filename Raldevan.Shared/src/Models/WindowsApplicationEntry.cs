/*
 * Describes one desktop application to watch, keyed by process and window title. It also sets how
 * often the title bar is polled, plus the same optional templates, signatures and settings that
 * website entries use.
 */
using Raldevan.Base.Interfaces;
using Raldevan.Base.Models;

namespace Raldevan.Shared.Models;

public class WindowsApplicationEntry : IWindowsApplicationEntry
{
    public required string Process { get; set; }
    public required string WindowTitle { get; set; }
    /// <summary>
    /// Required along with Process and WindowTitle, so an entry cannot be built without a polling
    /// interval; the unit is seconds, as the name says.
    /// </summary>
    public required int TitleBarPollingIntervalSeconds { get; set; }
    public string[]? IgnoreTitles { get; set; }
    public AccessibilitySignatureMetadataEntry[]? AccessibilitySignatureMetadataEntries { get; set; }
    public Taxonomy? SuggestedTaxonomy { get; set; }
    public string? TitleBarTemplate { get; set; }
    public string? DescriptionTemplate { get; set; }
    public bool? ImageCapture { get; set; }
}
