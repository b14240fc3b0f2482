namespace Raldevan.Shared.Models;

/// <summary>
/// Database-ready log record for Outlook crash enumeration.
/// This model can be serialized and saved to a database without modification.
/// </summary>
#pragma warning disable SA1313
public record OutlookCrashLogRecord
#pragma warning restore SA1313
{
    /// <summary>
    /// Number of crashes found in the lookback period.
    /// </summary>
    public required int CrashCount { get; init; }

    /// <summary>
    /// Lookback horizon in hours used for this enumeration.
    /// </summary>
    public required int LookbackHours { get; init; }

    /// <summary>
    /// Time taken to enumerate crashes in milliseconds.
    /// </summary>
    public required long ElapsedMilliseconds { get; init; }

    /// <summary>
    /// Collection of crash info records.
    /// </summary>
    public required IReadOnlyList<OutlookCrashInfo> Crashes { get; init; }

    /// <summary>
    /// Error message if the enumeration failed.
    /// </summary>
    public string? Error { get; init; }
}
