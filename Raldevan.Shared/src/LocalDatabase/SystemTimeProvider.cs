using System;
using System.Diagnostics;

namespace Raldevan.Shared.LocalDatabase
{
    /// <summary>
    /// The wall clock, and the monotonic high-resolution counter that changing the clock does not move.
    /// </summary>
    public class SystemTimeProvider : ISystemTimeProvider
    {
        public DateTime GetUtcNow() => DateTime.UtcNow;

        public double GetUnbiasedTimeSeconds() => (double)Stopwatch.GetTimestamp() / Stopwatch.Frequency;
    }
}
