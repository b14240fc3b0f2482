using System;

using System.Collections.Generic;

using System.IO;

using System.Runtime.InteropServices;

using System.Text;

using Raldevan.Base.Interfaces;

namespace Raldevan.Interop;

/// <summary>
/// High-level managed wrapper around Sentry.Native library.
/// Provides .NET-friendly API for crash reporting and error tracking.
/// </summary>
public class SentryNativeClient : IDisposable
{
    private readonly Base.Interfaces.ILogger _logger;
    private bool _initialized;
    private bool _disposed;
    /// <summary>
    /// Holds native options only between creation and sentry_init; it stays zero at all other
    /// times.
    /// </summary>
    private IntPtr _options;

    public SentryNativeClient(Base.Interfaces.ILogger logger)
    {
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
    }

    /// <summary>
    /// Configuration for Sentry initialization.
    /// </summary>
    public class Configuration
    {
        public string Dsn { get; set; } = string.Empty;
        public string Release { get; set; } = string.Empty;
        public string Environment { get; set; } = "production";
        public string? Distribution { get; set; } = null; // e.g., "Windows", "Linux"
        public double SampleRate { get; set; } = 1.0;
        public int MaxBreadcrumbs { get; set; } = 100;
        public bool Debug { get; set; } = false;
        public string? DatabasePath { get; set; } = null;

        // Advanced configuration options
        public bool AutoSessionTracking { get; set; } = true;
        public bool SystemCrashReporterEnabled { get; set; } = true;
        public int MaxEnvelopes { get; set; } = 30; // Outbox queue management
        public long MaxAttachmentSize { get; set; } = 100 * 1024 * 1024; // 100MB
        public bool CrashpadWaitForUpload { get; set; } = true;
        public ulong ShutdownTimeout { get; set; } = 30000; // 30 seconds
        public bool SymbolizeStacktraces { get; set; } = true;
        public bool SendDefaultPii { get; set; } = true; // Use same CLIENT_ID across versions
        public SentryNative.SentryLevel LoggerLevel { get; set; } = SentryNative.SentryLevel.Warning; // Internal SDK logging
        public string? HandlerPath { get; set; } = null; // Path to crashpad_handler.exe
        public bool RequireUserConsent { get; set; } = false; // Upload telemetry without user consent (default: false)
    }

    /// <summary>
    /// Initializes Sentry SDK with the specified configuration.
    /// </summary>
    /// <param name="config">Configuration options</param>
    /// <returns>True if initialization succeeded</returns>
    public bool Initialize(Configuration config)
    {
        // A second Initialize throws instead of creating another set of native options.
        if (_initialized)
        {
            throw new InvalidOperationException("SentryNativeClient is already initialized");
        }

        // An empty or null DSN is rejected before any native memory is allocated.
        if (string.IsNullOrEmpty(config.Dsn))
        {
            throw new ArgumentException("DSN is required", nameof(config));
        }

        try
        {
            // Create options
            _options = SentryNative.sentry_options_new();
            // Returns false without throwing when the native library cannot create options.
            if (_options == IntPtr.Zero)
            {
                return false;
            }

            // Set DSN
            SentryNative.sentry_options_set_dsn(_options, config.Dsn);

            // Set release
            if (!string.IsNullOrEmpty(config.Release))
            {
                SentryNative.sentry_options_set_release(_options, config.Release);
            }

            // Set environment
            if (!string.IsNullOrEmpty(config.Environment))
            {
                SentryNative.sentry_options_set_environment(_options, config.Environment);
            }

            // Set distribution - this helps with release health tracking
            if (!string.IsNullOrEmpty(config.Distribution))
            {
                SentryNative.sentry_options_set_dist(_options, config.Distribution);
            }

            // Set sample rate
            SentryNative.sentry_options_set_sample_rate(_options, config.SampleRate);

            // Set max breadcrumbs
            SentryNative.sentry_options_set_max_breadcrumbs(_options, new IntPtr(config.MaxBreadcrumbs));

            // Set debug mode
            SentryNative.sentry_options_set_debug(_options, config.Debug ? 1 : 0);

            // Enable automatic session tracking for release health (Users Affected metric)
            SentryNative.sentry_options_set_auto_session_tracking(_options, config.AutoSessionTracking ? 1 : 0);

            // Set advanced configuration options
            try
            {
                // Enable crash reporter
                SentryNative.sentry_options_set_system_crash_reporter_enabled(_options, config.SystemCrashReporterEnabled ? 1 : 0);

                // Disable user consent for automatic telemetry (we control the Sentry server)
                SentryNative.sentry_options_set_require_user_consent(_options, config.RequireUserConsent ? 1 : 0);

                // Set maximum envelopes in outbox (cap at 1000 per Sentry docs)
                if (config.MaxEnvelopes > 0 && config.MaxEnvelopes <= 1000)
                {
                    SentryNative.sentry_options_set_max_envelopes(_options, new IntPtr(config.MaxEnvelopes));
                }

                // Set maximum attachment size
                if (config.MaxAttachmentSize > 0)
                {
                    SentryNative.sentry_options_set_max_attachment_size(_options, new IntPtr(config.MaxAttachmentSize));
                }

                // Wait for crash upload (important for reliability)
                SentryNative.sentry_options_set_crashpad_wait_for_upload(_options, config.CrashpadWaitForUpload ? 1 : 0);

                // Set shutdown timeout
                SentryNative.sentry_options_set_shutdown_timeout(_options, config.ShutdownTimeout);

                // Enable stack trace symbolization
                SentryNative.sentry_options_set_symbolize_stacktraces(_options, config.SymbolizeStacktraces ? 1 : 0);

                // Send default PII for stable CLIENT_ID across versions (better release health tracking)
                SentryNative.sentry_options_set_send_default_pii(_options, config.SendDefaultPii ? 1 : 0);

                // Set SDK-level logging detail
                SentryNative.sentry_options_set_logger_level(_options, config.LoggerLevel);
            }
            catch (Exception ex)
            {
                // Log what failed and continue - advanced configuration is optional
                _logger.Warn("SentryNativeClient: Advanced configuration failed", ex);
            }

            // Set database path using Unicode-safe P/Invoke method
            var databasePath = config.DatabasePath ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Raldevan Assistant", "sentry");
            // The wide-character variant is used so non-ASCII user profile paths are passed
            // intact.
            SentryNative.sentry_options_set_database_pathw(_options, databasePath);

            // Set handler path to explicit location if provided
            if (!string.IsNullOrEmpty(config.HandlerPath))
            {
                try
                {
                    // A handler path that does not exist is logged and skipped, not treated as a
                    // failure.
                    if (File.Exists(config.HandlerPath))
                    {
                        // Use sentry_options_set_handler_pathw for Unicode path support
                        SentryNative.sentry_options_set_handler_pathw(_options, config.HandlerPath);
                        _logger.Debug("SentryNativeClient: Handler path set", data: new { config.HandlerPath });
                    }
                    else
                    {
                        // Handler doesn't exist at provided path - log and continue, Sentry will search default locations
                        _logger.Debug("SentryNativeClient: Handler path not found, using default", data: new { config.HandlerPath });
                    }
                }
                catch (Exception ex)
                {
                    _logger.Warn("SentryNativeClient: Failed to set handler path", ex);
                }
            }

            // Initialize
            _logger.Debug("SentryNativeClient: Calling sentry_init...");
            var result = SentryNative.sentry_init(_options);
            // sentry_init reports success with 0; any other result leaves the client
            // uninitialized.
            _initialized = result == 0;
            _logger.Debug("SentryNativeClient: sentry_init completed", data: new
            {
                result,
                _initialized
            });

            // Options are now owned by sentry_init, don't free them if initialization succeeded
            _options = IntPtr.Zero;

            return _initialized;
        }
        catch
        {
            // Clean up on failure
            if (_options != IntPtr.Zero)
            {
                SentryNative.sentry_options_free(_options);
                _options = IntPtr.Zero;
            }
            // Any exception during setup ends as false rather than reaching the caller.
            return false;
        }
    }

    /// <summary>
    /// User information for Sentry events.
    /// </summary>
    public class UserInfo
    {
        public string? Id { get; set; }
        public string? Username { get; set; }
        public string? Email { get; set; }
        public string? IpAddress { get; set; }
    }

    /// <summary>
    /// Sets user information for future reports.
    /// </summary>
    public void SetUser(UserInfo user)
    {
        // Every public call except Close and Dispose throws until Initialize has returned true.
        ThrowIfNotInitialized();

        _logger.Debug("SentryNativeClient.SetUser called", data: new
        {
            user.Id,
            Username = user.Username,
            UsernameLength = user.Username?.Length ?? 0
        });
        // Null fields are sent as empty strings because the native call is given a string for each
        // one.
        var userValue = SentryNative.sentry_value_new_user(
            user.Id ?? string.Empty,
            user.Username ?? string.Empty,
            user.Email ?? string.Empty,
            user.IpAddress ?? string.Empty);
        SentryNative.sentry_set_user(userValue);
    }

    /// <summary>
    /// Removes user information.
    /// </summary>
    public void ClearUser()
    {
        ThrowIfNotInitialized();
        SentryNative.sentry_remove_user();
    }

    /// <summary>
    /// Sets a tag for future events.
    /// </summary>
    public void SetTag(string key, string value)
    {
        ThrowIfNotInitialized();
        SentryNative.sentry_set_tag(key, value);
    }

    /// <summary>
    /// Removes a tag.
    /// </summary>
    public void RemoveTag(string key)
    {
        ThrowIfNotInitialized();
        SentryNative.sentry_remove_tag(key);
    }

    /// <summary>
    /// Sets extra data for future events.
    /// </summary>
    public void SetExtra(string key, string value)
    {
        ThrowIfNotInitialized();
        var extraValue = SentryNative.sentry_value_new_string(value);
        SentryNative.sentry_set_extra(key, extraValue);
    }

    /// <summary>
    /// Sets extra integer data for future events.
    /// </summary>
    public void SetExtra(string key, int value)
    {
        ThrowIfNotInitialized();
        var extraValue = SentryNative.sentry_value_new_int32(value);
        SentryNative.sentry_set_extra(key, extraValue);
    }

    /// <summary>
    /// Sets extra boolean data for future events.
    /// </summary>
    public void SetExtra(string key, bool value)
    {
        ThrowIfNotInitialized();
        var extraValue = SentryNative.sentry_value_new_bool(value ? 1 : 0);
        SentryNative.sentry_set_extra(key, extraValue);
    }

    /// <summary>
    /// Removes extra data.
    /// </summary>
    public void RemoveExtra(string key)
    {
        ThrowIfNotInitialized();
        SentryNative.sentry_remove_extra(key);
    }

    /// <summary>
    /// Sets context for future events.
    /// </summary>
    public void SetContext(string key, Dictionary<string, object> data)
    {
        ThrowIfNotInitialized();
        var contextValue = SentryNative.sentry_value_new_object();

        // Each value is converted by its runtime type; a null data dictionary throws here.
        foreach (var kvp in data)
        {
            var dataValue = CreateSentryValue(kvp.Value);
            _ = SentryNative.sentry_value_set_by_key(contextValue, kvp.Key, dataValue);
        }

        SentryNative.sentry_set_context(key, contextValue);
    }

    /// <summary>
    /// Adds a breadcrumb.
    /// </summary>
    public void AddBreadcrumb(string message, string? category = null, SentryNative.SentryLevel level = SentryNative.SentryLevel.Info)
    {
        ThrowIfNotInitialized();

        var breadcrumb = SentryNative.sentry_value_new_breadcrumb(category, message);
        // The level name is sent in lower case, e.g. Warning becomes "warning".
        var levelValue = SentryNative.sentry_value_new_string(level.ToString().ToLowerInvariant());
        SentryNative.sentry_value_set_by_key(breadcrumb, "level", levelValue);

        SentryNative.sentry_add_breadcrumb(breadcrumb);
    }

    /// <summary>
    /// Captures an exception manually.
    /// </summary>
    public string CaptureException(Exception exception, SentryNative.SentryLevel level = SentryNative.SentryLevel.Error)
    {
        ThrowIfNotInitialized();

        // Create an exception event
        var eventValue = SentryNative.sentry_value_new_event();

        // Set level
        _ = SentryNative.sentry_value_set_by_key(eventValue, "level", SentryNative.sentry_value_new_string(level.ToString().ToLowerInvariant()));

        // Add exception information
        var exceptionValue = SentryNative.sentry_value_new_object();
        // Only the type's short name is sent, without its namespace.
        _ = SentryNative.sentry_value_set_by_key(exceptionValue, "type", SentryNative.sentry_value_new_string(exception.GetType().Name));
        _ = SentryNative.sentry_value_set_by_key(exceptionValue, "value", SentryNative.sentry_value_new_string(exception.Message));
        if (!string.IsNullOrEmpty(exception.StackTrace))
        {
            // The managed stack trace goes as one plain string, not as structured frames.
            _ = SentryNative.sentry_value_set_by_key(exceptionValue, "stacktrace", SentryNative.sentry_value_new_string(exception.StackTrace));
        }

        // The exception is wrapped in a list, and that list is stored under the "exception" key.
        var exceptions = SentryNative.sentry_value_new_list();
        _ = SentryNative.sentry_value_append(exceptions, exceptionValue);
        _ = SentryNative.sentry_value_set_by_key(eventValue, "exception", exceptions);

        // Capture the event
        var uuid = SentryNative.sentry_capture_event(eventValue);

        // A nil UUID makes this null despite the non-null return type.
        return UuidToString(uuid)!;
    }

    /// <summary>
    /// Captures a message manually.
    /// </summary>
    public string CaptureMessage(string message, SentryNative.SentryLevel level = SentryNative.SentryLevel.Info)
    {
        ThrowIfNotInitialized();

        // Every message event is tagged with the logger name "csharp".
        var eventValue = SentryNative.sentry_value_new_message_event(level, "csharp", message);
        var uuid = SentryNative.sentry_capture_event(eventValue);

        return UuidToString(uuid)!;
    }

    /// <summary>
    /// Starts a new session for release health monitoring.
    /// </summary>
    public void StartSession()
    {
        ThrowIfNotInitialized();
        SentryNative.sentry_start_session();
    }

    /// <summary>
    /// Ends the current session.
    /// </summary>
    public void EndSession()
    {
        ThrowIfNotInitialized();
        SentryNative.sentry_end_session();
    }

    /// <summary>
    /// Flushes pending events.
    /// </summary>
    /// <param name="timeoutMs">Timeout in milliseconds</param>
    /// <returns>True if flush completed within timeout</returns>
    public bool Flush(int timeoutMs = 5000)
    {
        ThrowIfNotInitialized();
        // Returns true only when the native flush reports 0; a negative timeout turns into a very
        // large unsigned value.
        return SentryNative.sentry_flush((ulong)timeoutMs) == 0;
    }

    /// <summary>
    /// Closes the Sentry SDK and flushes all pending events.
    /// </summary>
    public void Close()
    {
        if (_initialized)
        {
            // Safe to call more than once; after closing, other calls throw until Initialize runs
            // again.
            SentryNative.sentry_close();
            _initialized = false;
        }
    }

    /// <summary>
    /// Disposes the Sentry client and ensures proper cleanup.
    /// </summary>
    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    protected virtual void Dispose(bool disposing)
    {
        if (!_disposed)
        {
            if (disposing)
            {
                // Close runs only from Dispose(true), never when disposing is false.
                Close();
            }

            // Free options if still allocated
            if (_options != IntPtr.Zero)
            {
                SentryNative.sentry_options_free(_options);
                _options = IntPtr.Zero;
            }

            _disposed = true;
        }
    }

    private void ThrowIfNotInitialized()
    {
        if (!_initialized)
        {
            throw new InvalidOperationException("SentryNativeClient is not initialized. Call Initialize() first.");
        }
    }

    /// <summary>
    /// Types not listed here, including long and decimal, are sent as their ToString text; float is
    /// widened to double.
    /// </summary>
    private static SentryNative.SentryValue CreateSentryValue(object value)
    {
        return value switch
        {
            null => SentryNative.sentry_value_new_null(),
            string s => SentryNative.sentry_value_new_string(s),
            int i => SentryNative.sentry_value_new_int32(i),
            double d => SentryNative.sentry_value_new_double(d),
            float f => SentryNative.sentry_value_new_double(f),
            bool b => SentryNative.sentry_value_new_bool(b ? 1 : 0),
            _ => SentryNative.sentry_value_new_string(value.ToString() ?? string.Empty)
        };
    }

    private static string? UuidToString(SentryNative.SentryUuid uuid)
    {
        // Check if UUID is nil (empty)
        if (SentryNative.sentry_uuid_is_nil(ref uuid) != 0)
        {
            return null;
        }

        // Convert UUID to string using Sentry library
        var uuidChars = new byte[37]; // UUID string is 36 chars + null terminator
        SentryNative.sentry_uuid_as_string(ref uuid, uuidChars);

        // Find the length of the C string
        var length = System.Array.IndexOf(uuidChars, (byte)0);
        // With no terminator found, the first 36 bytes are used.
        if (length == -1) length = 36; // fallback to max UUID string length

        // Convert bytes to string (UUID is ASCII, so UTF8 conversion is safe)
        return Encoding.UTF8.GetString(uuidChars, 0, length);
    }
}
