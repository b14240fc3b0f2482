// Stand-in for Raldevan.Monitor.exe, the supervisor program this repository does not ship: it
// stays alive while the Assistant that started it lives, and ends when the Assistant ends or
// signals its graceful-stop event (Windows only; named events do not cross processes elsewhere).
using System.Diagnostics;

namespace Raldevan.Monitor;

internal static class Program
{
    private static int Main()
    {
        if (!int.TryParse(System.Environment.GetEnvironmentVariable("RALDEVAN_PARENT_PID"), out var parentPid))
        {
            Console.Error.WriteLine("RALDEVAN_PARENT_PID is not set.");
            return 1;
        }

        using var parent = Process.GetProcessById(parentPid);
        EventWaitHandle? graceful = null;
        try
        {
            graceful = EventWaitHandle.OpenExisting(System.Environment.GetEnvironmentVariable("RALDEVAN_GRACEFUL_EVENT"));
        }
        catch (Exception)
        {
            // No shared event here: the parent's end is the only signal.
        }

        while (!parent.HasExited && graceful?.WaitOne(500) != true)
        {
            if (graceful == null)
            {
                Thread.Sleep(500);
            }
        }

        return 0;
    }
}
