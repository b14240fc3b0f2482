/*
 * Tags the active-window tracker STA thread with its name and the shared default COM timeout.
 */
namespace Raldevan.Interop;

public sealed class ActiveWindowTrackerThread : IStaThreadTag<ActiveWindowTrackerThread>
{
    public static string Name => "ActiveWindowTracker";
    public static TimeSpan DefaultTimeout => InteropHelpers.DefaultComTimeout;
}
