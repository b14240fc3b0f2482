using System;

namespace Raldevan.Shared.LocalDatabase
{
    /// <summary>
    /// Interface for system time providers that can detect time manipulation
    /// </summary>
    public interface ISystemTimeProvider
    {
        /// <summary>
        /// Get current UTC time (may be manipulated by user)
        /// </summary>
        /// <returns>Current UTC time</returns>
        DateTime GetUtcNow();

        /// <summary>
        /// Get time elapsed since device boot (truly unbiased)
        /// </summary>
        /// <returns>Seconds since device boot</returns>
        double GetUnbiasedTimeSeconds();
    }
}
