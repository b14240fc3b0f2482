using System;
using Raldevan.Base.Enums;

namespace Raldevan.Base.Interfaces;

/// <summary>
/// One captured stretch of activity in a window.
/// </summary>
public interface ISessionItem
{
    Guid Id { get; }
    ActivityCategory Category { get; }
    string Technology { get; }
    DateTime StartTimeUtc { get; }
    DateTime? StopTimeUtc { get; }
    string DurationAsString { get; }
    IActiveWindowInformation ActiveWindowInformation { get; }
    object ToLoggedObject();
}
