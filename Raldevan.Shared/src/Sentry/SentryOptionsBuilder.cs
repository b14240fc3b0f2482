using Raldevan.Base.Interfaces;
using Sentry;
using Sentry.Extensibility;
using System;
using System.Diagnostics;
using Raldevan.Interfaces;
using Raldevan;

namespace Raldevan.Shared.Sentry
{
    /// <summary>
    /// Extracts complex SentryOptions building logic into a focused, testable class.
    /// </summary>
    public static class SentryOptionsBuilder
    {
        /// <summary>
        /// Builds SentryOptions with proper configuration.
        /// </summary>
        /// <param name="logger">Logger instance for diagnostic messages</param>
        /// <param name="filter">Exception filter for filtering specific exceptions</param>
        /// <param name="sentryConnectivityService">Service for checking Sentry connectivity</param>
        /// <returns>Configured SentryOptions instance or null if creation fails</returns>
        public static SentryOptions BuildSentryOptions(
            ILogger logger,
            IExceptionFilter filter,
            ISentryConnectivityService sentryConnectivityService)
        {
            // The filter is required.
            if (filter == null)
            {
                // A null return means no options; callers must handle this and not start the SDK.
                logger.Debug("BuildSentryOptions can't initialize", data: new { Error = "sentryExceptionFilter is null" });
                return null;
            }

            try
            {
                var dsn = "https://00000000000000000000000000000000@sentry-relay.example/1";
                
                var options = new SentryOptions
                {
                    Dsn = dsn,
                    Debug = true,
                    DiagnosticLogger = new SentryDiagnosticLogger(logger, SentryLevel.Warning),
                    DiagnosticLevel = SentryLevel.Error,
                    IsGlobalModeEnabled = true,
                    TracesSampleRate = 1.0,
                    AutoSessionTracking = true
                };

                options.AddExceptionFilter(filter);

                // Check connectivity to Sentry relay endpoint to diagnose potential firewall/network issues
                sentryConnectivityService.CheckConnectivityAsync(dsn);

                return options;
            }
            catch (Exception exception)
            {
                logger.Error("BuildSentryOptions Exception", exception);
            }

            return null;
        }

        /// <summary>
        /// Sets the current user context for Sentry with proper null handling and environment fallback.
        /// It uses a consistent identification fallback pattern: first tries the actual user ID, then
        /// falls back to environment username (Machine\User format), ensuring Sentry always has user context.
        /// Does nothing while a debugger is attached.
        /// </summary>
        /// <param name="userId">The user ID to set (will fall back to environment username if null)</param>
        /// <param name="customerId">The customer ID to set (null values are handled gracefully)</param>
        /// <example>
        /// User identification fallback sequence:
        /// 1. If userId provided: uses that actual user identifier
        /// 2. If userId is null/empty: falls back to environment username (Machine\User)
        /// </example>
        public static void SetUser(string userId, string customerId)
        {
            // No user is set while a debugger is attached, so development sessions keep whatever
            // scope they had.
            if (Debugger.IsAttached)
                return;

            try
            {
                // Unlike the native service, ToLower here uses the current culture.
                var environmentUserName = (Environment.MachineName + "\\" + Environment.UserName).ToLower();

                SentrySdk.ConfigureScope(scope =>
                {
                    scope.User = new SentryUser
                    {
                        Id = string.IsNullOrEmpty(userId) ? environmentUserName : userId,
                        Username = Environment.UserName.ToLower(),
                        Other = new System.Collections.Generic.Dictionary<string, string>
                        {
                            {"EnvironmentUserName", environmentUserName},
                            {"Path", Environment.ProcessPath ?? string.Empty},
                            {"CustomerId", customerId ?? string.Empty}
                        }
                    };
                });
            }
            catch (Exception)
            {
            }
        }
    }
}
