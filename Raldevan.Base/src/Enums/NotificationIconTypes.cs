namespace Raldevan.Base.Enums;

/// <summary>
/// Implicit values from 0, so Default is the default.
/// </summary>
public enum NotificationIconTypes
{
    Default,
    Paused,
    Idle,
    Tracking,
    Suspended = Idle
}
