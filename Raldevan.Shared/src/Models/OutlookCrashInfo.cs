namespace Raldevan.Shared.Models;
/// <summary>
/// Raw data about an Outlook crash event.
/// </summary>
#pragma warning disable SA1313
public record OutlookCrashInfo
#pragma warning restore SA1313
{
    /// <summary>
    /// UTC timestamp when the crash occurred.
    /// </summary>
    public required DateTime CrashTime { get; init; }

    /// <summary>
    /// Exception code (hex string, e.g., "0xc0000005").
    /// </summary>
    public string? ExceptionCode { get; init; }

    /// <summary>
    /// Faulting module/component name (e.g., "outllib.dll").
    /// </summary>
    public string? FaultingModule { get; init; }

    /// <summary>
    /// Outlook version string from the event.
    /// </summary>
    public string? OutlookVersion { get; init; }
}
