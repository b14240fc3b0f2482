namespace Raldevan.Base.Enums;

/// <summary>
/// Implicit values from 0, so Normal is the default.
/// </summary>
public enum NotificationIconTypes
{
    Normal,
    Paused,
    Idle,
    Tracking
}
