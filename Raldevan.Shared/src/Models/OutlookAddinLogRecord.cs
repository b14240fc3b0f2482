using System;
using System.Collections.Generic;

namespace Raldevan.Shared.Models;

/// <summary>
/// Log record for a single Outlook add-in snapshot.
/// </summary>
public record OutlookAddinLogRecord
{
    /// <summary>
    /// Timestamp of when the snapshot was taken.
    /// </summary>
    public required DateTime Timestamp { get; init; }

    /// <summary>
    /// Name of the machine hosting Outlook.
    /// </summary>
    public required string MachineName { get; init; }

    /// <summary>
    /// Username of the Outlook user.
    /// </summary>
    public required string UserName { get; init; }

    /// <summary>
    /// Total number of add-ins found.
    /// </summary>
    public required int AddinsCount { get; init; }

    /// <summary>
    /// Time taken to enumerate add-ins in milliseconds.
    /// </summary>
    public required long ElapsedMilliseconds { get; init; }

    /// <summary>
    /// List of all enumerated add-ins.
    /// </summary>
    public required IReadOnlyList<OutlookAddinInfo> Addins { get; init; }

    /// <summary>
    /// Any errors encountered during enumeration.
    /// </summary>
    public required IReadOnlyList<string> Errors { get; init; }
}
