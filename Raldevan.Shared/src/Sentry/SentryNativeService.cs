using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using Raldevan.Base.Interfaces;
using Raldevan.Interop;
using static Raldevan.Interop.SentryNative;
using Raldevan.Interfaces;

namespace Raldevan.Shared.Sentry
{
    /// <summary>
    /// Native Sentry crash reporting service that manages the native client lifecycle
    /// </summary>
    public class SentryNativeService : ISentryNativeService, IDisposable
    {
        private readonly ILogger _logger;
        private readonly SentryNativeClient _client;
        private bool _initialized;
        private bool _disposed;
        private IFeatureManager _featureManager;
        private string _currentUserId;
        private string _currentUsername;
        private string _currentEmail;

        /// <summary>
        /// Initializes a new instance of SentryNativeService
        /// </summary>
        /// <param name="logger">Logger instance for diagnostic messages</param>
        /// <param name="featureManager">Feature manager for checking feature flags</param>
        public SentryNativeService(ILogger logger, IFeatureManager featureManager)
        {
            // Only the logger is required. A null feature manager is accepted, but then
            // IsSentryEnabled returns false, so Initialize never succeeds and every public call
            // becomes a no-op.
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            _featureManager = featureManager;
            // The client is created up front even if Sentry stays disabled, and it is disposed
            // only in Dispose(bool).
            _client = new SentryNativeClient(_logger);
        }

        /// <summary>
        /// Initializes the native Sentry client with proper configuration based on build settings
        /// </summary>
        /// <returns>True if initialization was successful, false otherwise</returns>
        public bool Initialize()
        {
            // Repeat calls return true without re-reading feature flags, so configuration changes
            // after the first success are not applied.
            if (_initialized)
            {
                _logger.Debug("SentryNativeService already initialized");
                return true;
            }

            // Check if Sentry is enabled via feature flag
            if (!IsSentryEnabled())
            {
                // _initialized stays false here, so a later call can still succeed once the flag
                // turns on.
                _logger.Debug("SentryNativeService initialization skipped - disabled via sentry-native-enabled feature flag");
                return false;
            }

            try
            {
                // Get assembly version for release configuration
                var assembly = Assembly.GetExecutingAssembly();
                var version = assembly.GetName().Version;
                var releaseVersion = version != null ? $"Raldevan.Assistant@{version}" : "Raldevan.Assistant@unknown";

                // Get configuration from feature flags with fallback to defaults
                var sentryConfig = GetSentryNativeConfiguration();

                // Configure native client with proper settings from feature flags
                var config = new SentryNativeClient.Configuration
                {
                    // Core settings - always configured in code
                    Dsn = "https://00000000000000000000000000000000@sentry-relay.example/1",
                    Release = releaseVersion,

                    // Feature-flag driven settings with fallbacks
                    Environment = sentryConfig.Environment ?? "production",
                    SampleRate = sentryConfig.SampleRate ?? 1.0,
                    MaxBreadcrumbs = sentryConfig.MaxBreadcrumbs ?? 100,
                    Debug = sentryConfig.Debug ?? false,
                    AutoSessionTracking = sentryConfig.AutoSessionTracking ?? true,
                    SystemCrashReporterEnabled = sentryConfig.SystemCrashReporterEnabled ?? true,
                    RequireUserConsent = sentryConfig.RequireUserConsent ?? false,
                    MaxEnvelopes = sentryConfig.MaxEnvelopes ?? 30,
                    MaxAttachmentSize = sentryConfig.MaxAttachmentSize ?? 52428800,
                    CrashpadWaitForUpload = sentryConfig.CrashpadWaitForUpload ?? true,
                    ShutdownTimeout = sentryConfig.ShutdownTimeout ?? 10000,
                    SymbolizeStacktraces = sentryConfig.SymbolizeStacktraces ?? true,
                    SendDefaultPii = sentryConfig.SendDefaultPii ?? true,
                    LoggerLevel = SentryLevel.Warning,

                    // Database path for crash dumps
                    DatabasePath = Path.Combine(
                        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                        "Raldevan Assistant",
                        "dumps"
                    )
                };

                // Every public member is gated on this flag, so nothing reaches the native client
                // unless this call reported success.
                _initialized = _client.Initialize(config);

                if (_initialized)
                {
                    // Set default tags that appear in all events
                    _client.SetTag("platform", "windows");
                    _client.SetTag("runtime", "native");
                    _client.SetTag("component", "desktop-assistant");

                    // Set default extras for crash context - these appear in ALL crashes
                    _client.SetExtra("machine_name", Environment.MachineName);
                    _client.SetExtra("os_version", Environment.OSVersion.ToString());
                    _client.SetExtra("process_path", Environment.ProcessPath ?? "unknown");

                    // CRITICAL: Initialize comprehensive crash context that will be sent with ALL future crashes
                    SetGlobalCrashContext();

                    // Give user consent for automatic crash reporting (no-op if RequireUserConsent is disabled)
                    SentryNative.sentry_user_consent_give();
                }
                else
                {
                    _logger.Error("Failed to initialize SentryNativeService");
                }

                return _initialized;
            }
            catch (Exception exception)
            {
                _logger.Error("Error initializing SentryNativeService", exception);
                // Any failure, including one thrown after the client started, leaves the service
                // reporting as uninitialized.
                _initialized = false;
            }

            return _initialized;
        }

        /// <summary>
        /// Sets user information using environment fallback for missing parameters
        /// </summary>
        /// <param name="userId">User ID (optional - will be used as Sentry ID, falls back to environment username)</param>
        /// <param name="customerId">Customer ID (optional - will be added as extra data)</param>
        public void SetUser(string userId, string customerId)
        {
            // Before initialization this silently does nothing, and the user is not stored for
            // later dynamic updates.
            if (!_initialized)
                return;

            try
            {
                // Environment user name in Machine\User form
                var environmentUserName = (Environment.MachineName + "\\" + Environment.UserName).ToLowerInvariant();
                var username = Environment.UserName;

                // Sentry user ID: provided userId or environment fallback
                var sentryUserId = userId ?? environmentUserName;

                var sentryUser = new SentryNativeClient.UserInfo
                {
                    Id = sentryUserId,
                    Username = username,
                    Email = null // Not available in this overload
                };

                _client.SetUser(sentryUser);

                // Set additional user context
                _client.SetExtra("environment_user_name", environmentUserName);
                _client.SetExtra("customer_id", customerId ?? string.Empty);

                // Store current user info for dynamic customer ID updates
                _currentUserId = userId;
                _currentUsername = username;
                // This overload has no email, so a previously stored email is cleared.
                _currentEmail = null;

            }
            catch (Exception exception)
            {
                _logger.Error("Error setting user in SentryNativeService", exception);
            }
        }

        /// <summary>
        /// Sets user information with full user details including email
        /// </summary>
        /// <param name="userId">User ID (optional - will be used as Sentry ID, falls back to environment username)</param>
        /// <param name="username">Username (optional - defaults to environment username)</param>
        /// <param name="email">User email (optional)</param>
        /// <param name="customerId">Customer ID (optional - will be added as extra data)</param>
        public void SetUser(string userId, string username, string email, string customerId)
        {
            if (!_initialized)
                return;

            try
            {
                // Environment user name in Machine\User form
                var environmentUserName = (Environment.MachineName + "\\" + Environment.UserName).ToLowerInvariant();
                // This is used only when the caller passes a null username.
                var defaultUsername = Environment.UserName;

                // Sentry user ID: provided userId or environment fallback
                var sentryUserId = userId ?? environmentUserName;

                // Create Sentry user info with all available data
                var sentryUser = new SentryNativeClient.UserInfo
                {
                    Id = sentryUserId,
                    Username = username ?? defaultUsername,
                    Email = email
                };

                _client.SetUser(sentryUser);

                // Set additional user context
                _client.SetExtra("environment_user_name", environmentUserName);
                _client.SetExtra("customer_id", customerId ?? string.Empty);

                // Store current user info for dynamic customer ID updates
                _currentUserId = userId;
                _currentUsername = username ?? defaultUsername;
                _currentEmail = email;

            }
            catch (Exception exception)
            {
                _logger.Error("Error setting user with full info in SentryNativeService", exception);
            }
        }

        /// <summary>
        /// Sets up dynamic customer ID updates by subscribing to feature flag changes
        /// </summary>
        public void SetupDynamicCustomerIdUpdates()
        {
            // This must be called after a successful Initialize; an earlier call never subscribes.
            if (!_initialized)
            {
                _logger.Debug("Cannot setup dynamic customer ID updates - Sentry not initialized");
                return;
            }

            if (_featureManager == null)
                return;

            try
            {
                // Subscribing first and then reading immediately covers flags that were already
                // ready before subscription as well as later changes.
                _featureManager.FeatureFlagsReady += OnFeatureFlagsReady;
                UpdateCustomerIdFromFeatureFlags();
                _logger.Debug("Dynamic customer ID updates configured for SentryNativeService");
            }
            catch (Exception exception)
            {
                _logger.Error("Error setting up dynamic customer ID updates in SentryNativeService", exception);
            }
        }

        /// <summary>
        /// Event handler for feature flags ready events
        /// </summary>
        private void OnFeatureFlagsReady(object sender, System.Collections.Generic.IList<IFeatureSignInResult> results)
        {
            try
            {
                // This catch keeps exceptions from escaping into the feature manager that raised
                // the event.
                UpdateCustomerIdFromFeatureFlags();
            }
            catch (Exception exception)
            {
                _logger.Error("Error updating customer ID from feature flags in SentryNativeService", exception);
            }
        }

        /// <summary>
        /// Updates Sentry user context with current customer ID from feature flags
        /// </summary>
        private void UpdateCustomerIdFromFeatureFlags()
        {
            if (!_initialized || _featureManager == null)
                return;

            try
            {
                var customerId = _featureManager.GetFlag<string>(Shared.Configuration.FeatureManager.FeatureCatalog.Environment.CustomerId);

                // A missing or empty customer id leaves the previously sent customer_id unchanged
                // instead of blanking it.
                if (string.IsNullOrEmpty(customerId))
                    return;

                // Update user context with new customer ID while preserving current user info
                SetUser(_currentUserId, _currentUsername, _currentEmail, customerId);

                _logger.Debug("Customer ID dynamically updated from feature flags", data: new { CustomerId = customerId, Source = "FeatureManager" });
            }
            catch (Exception exception)
            {
                _logger.Debug("Failed to get customer ID from feature flags", exception);
            }
        }

        /// <summary>
        /// Checks if Sentry is enabled via feature flag
        /// </summary>
        /// <returns>True if Sentry should be enabled, false otherwise</returns>
        private bool IsSentryEnabled()
        {
            // Without a feature manager, Sentry stays off.
            if (_featureManager == null)
                return false;

            try
            {
                return _featureManager.GetFlag<bool>(Shared.Configuration.FeatureManager.FeatureCatalog.Feature.SentryNativeEnabled);
            }
            catch (Exception exception)
            {
                _logger.Debug("Failed to get sentry-native-enabled flag, defaulting to true", exception);
                // A flag that throws enables Sentry, whereas a missing feature manager disables
                // it.
                return true; // Default to enabled if feature flag not available
            }
        }

        /// <summary>
        /// Gets Sentry Native configuration from feature flags
        /// </summary>
        /// <returns>Sentry Native configuration with defaults applied</returns>
        private SentryNativeConfiguration GetSentryNativeConfiguration()
        {
            var defaultConfig = SentryNativeConfiguration.Default;

            if (_featureManager == null)
            {
                _logger.Debug("No feature manager available, using default Sentry Native configuration");
                return defaultConfig;
            }

            try
            {
                var featureFlagConfig = _featureManager.GetFlag<SentryNativeConfiguration>(Shared.Configuration.FeatureManager.FeatureCatalog.Feature.SentryNativeConfig);
                // Fields still null after the merge are filled by the ?? fallbacks in Initialize.
                return defaultConfig.MergeWith(featureFlagConfig);
            }
            catch (Exception exception)
            {
                _logger.Debug("Failed to load Sentry Native configuration, using defaults", exception);
                return defaultConfig;
            }
        }

        /// <summary>
        /// Captures an exception and sends it to Sentry
        /// </summary>
        /// <param name="exception">The exception to capture</param>
        /// <param name="context">Additional context data</param>
        /// <returns>Event ID of the captured exception, or null if capture failed</returns>
        public string CaptureException(Exception exception, Dictionary<string, object> context = null)
        {
            if (!_initialized)
                return null;

            try
            {
                // CRITICAL: Update crash context with CURRENT state when exception occurs
                UpdateRealTimeCrashContext();

                // Extras are client-wide, so these context values also stay attached to later
                // events until they are overwritten.
                if (context != null)
                {
                    foreach (var kvp in context)
                    {
                        // Add context data as extras with proper typing
                        var key = $"context_{kvp.Key}";
                        switch (kvp.Value)
                        {
                            case string stringValue:
                                _client.SetExtra(key, stringValue);
                                break;
                            case int intValue:
                                _client.SetExtra(key, intValue);
                                break;
                            case bool boolValue:
                                _client.SetExtra(key, boolValue);
                                break;
                            default:
                                _client.SetExtra(key, kvp.Value?.ToString() ?? string.Empty);
                                break;
                        }
                    }
                }

                // Exceptions are always reported at error level, whatever the context holds.
                var eventId = _client.CaptureException(exception, SentryLevel.Error);

                if (!string.IsNullOrEmpty(eventId))
                {
                    var logData = new
                    {
                        EventId = eventId,
                        ExceptionType = exception.GetType().Name,
                        Message = exception.Message,
                        DebuggerAttached = Debugger.IsAttached
                    };

                    // Only elevate to Info when a debugger is attached (development/testing scenarios)
                    // In production (no debugger), keep at Debug level to avoid verbose SENTRY logging
                    if (Debugger.IsAttached)
                    {
                        _logger.Info("Exception captured by SentryNativeService", data: logData);
                    }
                    else
                    {
                        _logger.Debug("Exception captured by SentryNativeService", data: logData);
                    }
                }

                return eventId;
            }
            catch (Exception ex)
            {
                _logger.Error("Error capturing exception in SentryNativeService", ex);
                return null;
            }
        }

        /// <summary>
        /// Captures a message and sends it to Sentry
        /// </summary>
        /// <param name="message">The message to capture</param>
        /// <param name="level">Severity level of the message</param>
        /// <returns>Event ID of the captured message, or null if capture failed</returns>
        public string CaptureMessage(string message, SentryLevel level = SentryLevel.Info)
        {
            if (!_initialized)
                return null;

            try
            {
                // CRITICAL: Update crash context with CURRENT state when message is captured
                UpdateRealTimeCrashContext();

                var eventId = _client.CaptureMessage(message, level);

                // A null or empty id means nothing was sent, so nothing is logged.
                if (!string.IsNullOrEmpty(eventId))
                {
                    var logMessage = "Message captured by SentryNativeService";
                    var logData = new
                    {
                        EventId = eventId,
                        Level = level.ToString(),
                        MessagePreview = message,
                        DebuggerAttached = Debugger.IsAttached
                    };

                    // Only elevate to Info when a debugger is attached (development/testing scenarios)
                    // In production (no debugger), keep at Debug level to avoid verbose SENTRY logging
                    if (Debugger.IsAttached)
                    {
                        _logger.Info(logMessage, data: logData);
                    }
                    else
                    {
                        _logger.Debug(logMessage, data: logData);
                    }
                }

                return eventId;
            }
            catch (Exception exception)
            {
                _logger.Error("Error capturing message in SentryNativeService", exception);
                return null;
            }
        }

        /// <summary>
        /// Adds a breadcrumb for debugging context
        /// </summary>
        /// <param name="message">Breadcrumb message</param>
        /// <param name="category">Breadcrumb category</param>
        public void AddBreadcrumb(string message, string category = null)
        {
            if (!_initialized)
                return;

            try
            {
                // A null category is sent as "default".
                _client.AddBreadcrumb(message, category ?? "default", SentryLevel.Info);
            }
            catch (Exception exception)
            {
                _logger.Error("Error adding breadcrumb in SentryNativeService", exception);
            }
        }

        /// <summary>
        /// Sets a tag that will be sent with all future events
        /// </summary>
        /// <param name="key">Tag key</param>
        /// <param name="value">Tag value</param>
        public void SetTag(string key, string value)
        {
            if (!_initialized)
                return;

            try
            {
                _client.SetTag(key, value);
            }
            catch (Exception exception)
            {
                _logger.Error("Error setting tag in SentryNativeService", exception);
            }
        }

        /// <summary>
        /// Sets extra data that will be sent with all future events
        /// </summary>
        /// <param name="key">Extra key</param>
        /// <param name="value">Extra value</param>
        public void SetExtra(string key, object value)
        {
            if (!_initialized)
                return;

            try
            {
                switch (value)
                {
                    case string stringValue:
                        _client.SetExtra(key, stringValue);
                        break;
                    case int intValue:
                        _client.SetExtra(key, intValue);
                        break;
                    case bool boolValue:
                        _client.SetExtra(key, boolValue);
                        break;
                    default:
                        // Types other than string, int and bool are sent as their ToString text.
                        _client.SetExtra(key, value.ToString() ?? string.Empty);
                        break;
                }
            }
            catch (Exception exception)
            {
                _logger.Error("Error setting extra data in SentryNativeService", exception);
            }
        }

        /// <summary>
        /// Flushes all pending events to Sentry
        /// </summary>
        /// <param name="timeoutMs">Timeout in milliseconds</param>
        /// <returns>True if flush was successful, false otherwise</returns>
        public bool Flush(int timeoutMs = 5000)
        {
            if (!_initialized)
                return false;

            try
            {
                // timeoutMs is in milliseconds; the default waits up to 5 seconds.
                return _client.Flush(timeoutMs);
            }
            catch (Exception exception)
            {
                _logger.Error("Error flushing SentryNativeService", exception);
                return false;
            }
        }

        /// <summary>
        /// Shuts down the native Sentry client
        /// </summary>
        public void Shutdown()
        {
            if (!_initialized)
                return;

            try
            {
                _client.Close();
                // The flag is cleared only when Close did not throw, after which Initialize can
                // run again.
                _initialized = false;
                _logger.Info("SentryNativeService shut down");
            }
            catch (Exception exception)
            {
                _logger.Error("Error shutting down SentryNativeService", exception);
            }
        }

        /// <summary>
        /// Sets comprehensive global crash context that will be sent with EVERY crash
        /// This ensures we always have critical diagnostic information for crash analysis
        /// </summary>
        private void SetGlobalCrashContext()
        {
            try
            {
                // CRITICAL: Real-time performance and system state data that changes with each crash
                _client.SetExtra("total_memory_mb", (GC.GetTotalMemory(false) / 1024 / 1024).ToString());
                _client.SetExtra("working_set_mb", (Environment.WorkingSet / 1024 / 1024).ToString());
                _client.SetExtra("cpu_count", Environment.ProcessorCount.ToString());
                // TickCount counts milliseconds since the system started, not since the process
                // started.
                _client.SetExtra("uptime_ms", ((uint)Environment.TickCount).ToString());

                // Process and diagnostics info with proper disposal
                using var process = Process.GetCurrentProcess();

                // Memory and performance context
                _client.SetExtra("thread_count", process.Threads.Count);
                _client.SetExtra("handle_count", process.HandleCount);

                // Runtime and environment context
                _client.SetExtra("clr_version", Environment.Version.ToString());
                _client.SetExtra("command_line", Environment.CommandLine);
                _client.SetExtra("user_domain", Environment.UserDomainName);
                _client.SetExtra("user_name", Environment.UserName);

                // Assembly information for crash correlation
                var entryAssembly = Assembly.GetEntryAssembly();
                // There can be no entry assembly when the runtime is hosted from unmanaged code,
                // so these keys may be absent.
                if (entryAssembly != null)
                {
                    _client.SetExtra("entry_assembly", entryAssembly.GetName().Name ?? "unknown");
                    _client.SetExtra("entry_assembly_version", entryAssembly.GetName().Version?.ToString() ?? "unknown");
                    _client.SetExtra("entry_assembly_location", entryAssembly.Location ?? "unknown");
                }

                // Disk space information (critical for file operations and crash analysis)
                CaptureDiskSpaceInfo("initial");

                _logger.Debug("Global crash context configured for all future crashes");
            }
            catch (Exception exception)
            {
                _logger.Warn("Failed to set global crash context", exception);
            }
        }

        /// <summary>
        /// Captures disk space information for system drive, app drive, and temp drive
        /// Critical for understanding disk-related crashes and file operation failures
        /// </summary>
        /// <param name="prefix">Prefix for extra keys (e.g., "initial" or "current")</param>
        private void CaptureDiskSpaceInfo(string prefix)
        {
            try
            {
                // System drive (usually C:\)
                var systemDrive = Path.GetPathRoot(Environment.SystemDirectory);
                // GetPathRoot returns null for a null path, so the system drive is then skipped.
                if (systemDrive != null)
                {
                    var drive = new DriveInfo(systemDrive);
                    // Drives that are not ready are skipped, so their keys are simply absent.
                    if (drive.IsReady)
                    {
                        // For example, 500000000000 bytes gives 465 GB after truncation. If
                        // 125000000000 bytes are free, usedPercent is 75. The math is done in long
                        // before the int cast.
                        var availableGB = drive.AvailableFreeSpace / 1024 / 1024 / 1024;
                        var totalGB = drive.TotalSize / 1024 / 1024 / 1024;
                        var usedPercent = (int)((drive.TotalSize - drive.AvailableFreeSpace) * 100 / drive.TotalSize);

                        // For example, "C:\" is reported as "C:".
                        _client.SetExtra($"{prefix}_system_drive", systemDrive.TrimEnd('\\'));
                        _client.SetExtra($"{prefix}_system_drive_available_gb", availableGB.ToString());
                        _client.SetExtra($"{prefix}_system_drive_total_gb", totalGB.ToString());
                        _client.SetExtra($"{prefix}_system_drive_used_percent", usedPercent.ToString());
                    }
                }

                // Application drive (where the app is installed)
                var appDrive = Path.GetPathRoot(AppDomain.CurrentDomain.BaseDirectory);
                // An app drive on the same root as the system drive is skipped, so each root is
                // reported once.
                if (appDrive != null && !string.Equals(appDrive, systemDrive, StringComparison.OrdinalIgnoreCase))
                {
                    var drive = new DriveInfo(appDrive);
                    if (drive.IsReady)
                    {
                        var availableGB = drive.AvailableFreeSpace / 1024 / 1024 / 1024;
                        var totalGB = drive.TotalSize / 1024 / 1024 / 1024;
                        var usedPercent = (int)((drive.TotalSize - drive.AvailableFreeSpace) * 100 / drive.TotalSize);

                        _client.SetExtra($"{prefix}_app_drive", appDrive.TrimEnd('\\'));
                        _client.SetExtra($"{prefix}_app_drive_available_gb", availableGB.ToString());
                        _client.SetExtra($"{prefix}_app_drive_total_gb", totalGB.ToString());
                        _client.SetExtra($"{prefix}_app_drive_used_percent", usedPercent.ToString());
                    }
                }

                // Temp drive (where temp files are stored)
                var tempDrive = Path.GetPathRoot(Path.GetTempPath());
                // The temp drive is reported only when it differs from both earlier roots.
                if (tempDrive != null &&
                    !string.Equals(tempDrive, systemDrive, StringComparison.OrdinalIgnoreCase) &&
                    !string.Equals(tempDrive, appDrive, StringComparison.OrdinalIgnoreCase))
                {
                    var drive = new DriveInfo(tempDrive);
                    if (drive.IsReady)
                    {
                        var availableGB = drive.AvailableFreeSpace / 1024 / 1024 / 1024;
                        var totalGB = drive.TotalSize / 1024 / 1024 / 1024;
                        var usedPercent = (int)((drive.TotalSize - drive.AvailableFreeSpace) * 100 / drive.TotalSize);

                        _client.SetExtra($"{prefix}_temp_drive", tempDrive.TrimEnd('\\'));
                        _client.SetExtra($"{prefix}_temp_drive_available_gb", availableGB.ToString());
                        _client.SetExtra($"{prefix}_temp_drive_total_gb", totalGB.ToString());
                        _client.SetExtra($"{prefix}_temp_drive_used_percent", usedPercent.ToString());
                    }
                }
            }
            catch (Exception exception)
            {
                // Keys already written before a failure stay set, so one drive can appear without
                // the next.
                _logger.Debug($"Failed to capture disk space info ({prefix})", exception);
            }
        }

        /// <summary>
        /// Updates crash context with CURRENT state at the moment of crash capture
        /// This ensures crash telemetry reflects the actual state when crash occurred
        /// </summary>
        public void UpdateRealTimeCrashContext()
        {
            // This is public, so callers may refresh the context before a crash; it does nothing
            // before init.
            if (!_initialized)
                return;

            try
            {
                // CRITICAL: Update with CURRENT values when crash is captured
                _client.SetExtra("current_memory_mb", (GC.GetTotalMemory(false) / 1024 / 1024).ToString());
                _client.SetExtra("current_working_set_mb", (Environment.WorkingSet / 1024 / 1024).ToString());
                _client.SetExtra("current_uptime_ms", ((uint)Environment.TickCount).ToString());
                // Collection counts are cumulative since the process started, not since the last
                // capture.
                _client.SetExtra("current_gc_gen0", GC.CollectionCount(0).ToString());
                _client.SetExtra("current_gc_gen1", GC.CollectionCount(1).ToString());
                _client.SetExtra("current_gc_gen2", GC.CollectionCount(2).ToString());

                // Update process context with proper disposal
                using var process = Process.GetCurrentProcess();
                _client.SetExtra("current_thread_count", process.Threads.Count.ToString());
                _client.SetExtra("current_handle_count", process.HandleCount.ToString());

                // Current stack trace for additional context at crash time
                var stackTrace = new StackTrace(true);
                _client.SetExtra("current_stack_trace", stackTrace.ToString() ?? "no-stack-trace");

                // Timestamp when context was captured
                _client.SetExtra("context_update_time", DateTime.UtcNow.ToString("O"));

                // Updated disk space information (critical for understanding crash context)
                CaptureDiskSpaceInfo("current");
            }
            catch (Exception exception)
            {
                _logger.Debug("Failed to update real-time crash context", exception);
            }
        }

        /// <summary>
        /// Disposes the native service and releases resources
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Protected dispose method
        /// </summary>
        /// <param name="disposing">Whether disposing from Dispose method</param>
        protected virtual void Dispose(bool disposing)
        {
            // A second Dispose does nothing.
            if (!_disposed)
            {
                if (disposing)
                {
                    // Unsubscribe from feature flag events
                    if (_featureManager != null)
                    {
                        // Unsubscribing first stops flag events from updating the user while the
                        // client closes.
                        _featureManager.FeatureFlagsReady -= OnFeatureFlagsReady;
                        _featureManager = null;
                    }

                    // Shutdown runs before the client is disposed so Close still reaches a live
                    // client.
                    Shutdown();
                    _client?.Dispose();
                }
                _disposed = true;
            }
        }
    }
}
