/*
 * Tags the Outlook tracker STA thread with its name and the shared default COM timeout.
 */
namespace Raldevan.Interop;

public sealed class OutlookTrackerThread : IStaThreadTag<OutlookTrackerThread>
{
    public static string Name => "OutlookTracker";

    public static TimeSpan DefaultTimeout => InteropHelpers.DefaultComTimeout;
}
