/*
 * Holds a process-wide flag that starts false; once MarkUnlocked sets it, no shown code clears it.
 */
namespace Raldevan.Shared;

public static class HiddenDebugUnlock
{
    /// <summary>
    /// Volatile, so Unlocked reads on other threads see the write without taking the lock.
    /// </summary>
    private static volatile bool unlocked;

    public static bool Unlocked => unlocked;

    public static void MarkUnlocked()
    {
        lock (SyncRoot)
        {
            unlocked = true;
        }
    }

    private static readonly object SyncRoot = new();
}
