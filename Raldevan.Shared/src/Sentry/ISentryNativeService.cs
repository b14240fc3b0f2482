using System;
using System.Collections.Concurrent;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using System.Text.Json;
using static Raldevan.Interop.SentryNative;

namespace Raldevan.Shared.Sentry
{
    /// <summary>
    /// Interface for Sentry Native SDK service
    /// </summary>
    public interface ISentryNativeService
    {
        /// <summary>
        /// Initialize Sentry with the provided configuration
        /// </summary>
        /// <returns>True if initialization was successful</returns>
        bool Initialize();

        /// <summary>
        /// Set user information for crash reports
        /// </summary>
        /// <param name="userId">The user ID</param>
        /// <param name="customerId">The customer ID</param>
        void SetUser(string userId, string customerId);

        /// <summary>
        /// Set user information for crash reports
        /// </summary>
        /// <param name="userId">The user ID</param>
        /// <param name="username">Optional username</param>
        /// <param name="email">Optional email</param>
        /// <param name="customerId">Optional customer ID</param>
        void SetUser(string userId, string username, string email, string customerId);

        /// <summary>
        /// Capture an exception and send it to Sentry
        /// </summary>
        /// <param name="exception">The exception to capture</param>
        /// <param name="context">Additional context data</param>
        /// <returns>The event ID of the captured exception</returns>
        string CaptureException(Exception exception, Dictionary<string, object> context = null);

        /// <summary>
        /// Update database integrity status in Sentry context for real-time crash reports
        /// This should be called whenever database status changes to ensure integrity status is captured during crashes
        /// </summary>
        void UpdateRealTimeCrashContext();

        /// <summary>
        /// Set up dynamic customer ID updates for crash scenarios
        /// This will make crash reports intelligent by always having the latest customer ID context
        /// </summary>
        void SetupDynamicCustomerIdUpdates();

        /// <summary>
        /// Capture a message and send it to Sentry
        /// </summary>
        /// <param name="message">The message to capture</param>
        /// <param name="level">The severity level</param>
        /// <returns>The event ID of the captured message</returns>
        string CaptureMessage(string message, SentryLevel level = SentryLevel.Info);

        /// <summary>
        /// Add a breadcrumb for tracking user actions
        /// </summary>
        /// <param name="message">The breadcrumb message</param>
        /// <param name="category">The category (optional)</param>
        void AddBreadcrumb(string message, string category = null);

        /// <summary>
        /// Set a tag for filtering in Sentry
        /// </summary>
        /// <param name="key">The tag key</param>
        /// <param name="value">The tag value</param>
        void SetTag(string key, string value);

        /// <summary>
        /// Set extra context data for debugging
        /// </summary>
        /// <param name="key">The context key</param>
        /// <param name="value">The context value</param>
        void SetExtra(string key, object value);

        /// <summary>
        /// Flush pending events to Sentry
        /// </summary>
        /// <param name="timeoutMs">Timeout in milliseconds</param>
        /// <returns>True if flush was successful</returns>
        bool Flush(int timeoutMs = 5000);

        /// <summary>
        /// Shutdown Sentry and clean up resources
        /// </summary>
        void Shutdown();
    }
}
