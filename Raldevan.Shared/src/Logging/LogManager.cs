using Raldevan.Base.Interfaces;
using Raldevan.Interfaces;
using Raldevan.Shared.Configuration;
using FeatureManager = Raldevan.Shared.Configuration.FeatureManager;
using Serilog;
using Serilog.Configuration;
using Serilog.Core;
using Serilog.Events;
using Serilog.Formatting.Compact;
using Serilog.Sinks.OpenTelemetry;
// ReSharper disable ExplicitCallerInfoArgument

namespace Raldevan.Shared.Logging;

public class LogManager : ILogManager, Raldevan.Base.Interfaces.ILogger
{
    // When no user is logged in, use this value
    private const string UserNotLoggedIn = "User not logged in";
    private readonly LoggingLevelSwitch _levelSwitch;
    /// <summary>
    /// The three placeholders are filled in this order by data, user and version, and @ makes
    /// Serilog destructure each object rather than call ToString.
    /// </summary>
    private const string MessageTemplate = "{@data} {@user} {@version}";
    private IStatusManager _statusManager;
    private readonly IVersionInformation _versionNumber;
    private string _userId = UserNotLoggedIn;
    private string _userEmail = UserNotLoggedIn;
    private string _customerId = UserNotLoggedIn;
    private string _testLogPath;

    /// <summary>
    ///     Default directory for test logs when no explicit path is provided.
    /// </summary>
    public static string DefaultTestLogDirectory => Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
        "Raldevan",
        "TestLogs");

    public LogManager(IVersionInformation versionNumber)
    {
        _versionNumber = versionNumber;
        // Information is the level until Initialize sets it from flags or test mode.
        _levelSwitch = new LoggingLevelSwitch(LogEventLevel.Information);
    }
    
    /// <summary>
    ///     Sets the path for local test log file. When set (non-null), additional local file logging is enabled
    ///     with all levels captured including Debug. This is intended for automated testing purposes.
    ///     If called with null or empty, uses the default test log directory with a timestamp-based filename.
    ///     If file already exists, it is renamed with a timestamp before starting fresh.
    /// </summary>
    /// <param name="filePath">Full path to the log file, or null/empty for default test log location</param>
    public void SetTestLogPath(string filePath)
    {
        // A whitespace-only path counts as empty and selects the default directory with a
        // per-second timestamp name.
        if (string.IsNullOrWhiteSpace(filePath))
        {
            // Use default test log directory with timestamp filename
            var timestamp = DateTime.Now.ToString("yyyyMMdd_HHmmss");
            _testLogPath = Path.Combine(DefaultTestLogDirectory, $"raldevan_test_{timestamp}.log");
        }
        else
        {
            _testLogPath = filePath;
        }
        
        // Ensure directory exists
        var directory = Path.GetDirectoryName(_testLogPath);
        // A bare file name has no directory part, so nothing is created and the file is placed
        // relative to the current directory.
        if (!string.IsNullOrEmpty(directory) && !Directory.Exists(directory))
        {
            Directory.CreateDirectory(directory);
        }
        
        // Rotate existing log file if present
        RotateExistingLogFile(_testLogPath);
    }
    
    /// <summary>
    ///     Renames an existing log file with a timestamp to preserve previous runs.
    /// </summary>
    private static void RotateExistingLogFile(string logFilePath)
    {
        try
        {
            if (!File.Exists(logFilePath)) return;
            
            var directory = Path.GetDirectoryName(logFilePath) ?? ".";
            var filenameWithoutExt = Path.GetFileNameWithoutExtension(logFilePath);
            var extension = Path.GetExtension(logFilePath);
            
            // Use the file's last write time for the rotated filename
            var fileInfo = new FileInfo(logFilePath);
            // The rotated name uses the old file's last write time in local time. It is not the
            // current time.
            var timestamp = fileInfo.LastWriteTime.ToString("yyyyMMdd_HHmmss");
            var rotatedPath = Path.Combine(directory, $"{filenameWithoutExt}_{timestamp}{extension}");
            
            // Handle case where rotated file already exists (multiple runs in same second)
            var counter = 1;
            // Collisions get a numeric suffix: run.log becomes run_<timestamp>.log, then
            // run_<timestamp>_1.log, then _2 and so on.
            while (File.Exists(rotatedPath))
            {
                rotatedPath = Path.Combine(directory, $"{filenameWithoutExt}_{timestamp}_{counter}{extension}");
                counter++;
            }
            
            // Any failure here is swallowed. If the move fails, the old file stays in place and
            // new entries are appended to it.
            File.Move(logFilePath, rotatedPath);
        }
        catch (Exception)
        {
            // Silently ignore rotation failures - don't block logging from starting
        }
    }
    
    /// <summary>
    ///     Returns true if test logging is enabled (SetTestLogPath was called).
    /// </summary>
    public bool IsTestLoggingEnabled => !string.IsNullOrEmpty(_testLogPath); 

    /// <summary>
    ///     Logs all current configuration settings to the local log file.
    ///     Should be called after ApplyFeatures() to capture the configuration used for this test run.
    ///     Only writes to the local test log file, not to OpenTelemetry.
    /// </summary>
    /// <param name="featureManager">Feature manager with current configuration</param>
    public void LogConfigurationSettings(IFeatureManager featureManager)
    {
        // This does nothing unless a test log path has been set.
        if (!IsTestLoggingEnabled) return;

        try
        {
            Debug("Writing config to local logfile", null, string.Empty, string.Empty, 0, new { filepath = _testLogPath });
            // The flags are read once, so the count, the grouping and both entry lookups all come
            // from the same snapshot.
            var allFlags = featureManager.GetAllFlags().ToList();
            
            // Group settings by namespace for cleaner presentation
            var settingsByNamespace = allFlags
                .Where(f => f.FlagName != "agentWindowsApplicationEntries" && 
                           f.FlagName != "agentWebsiteEntries") // Application and website entries are written separately
                .GroupBy(f => f.Source)
                .ToDictionary(
                    g => g.Key,
                    g => g.ToDictionary(
                        f => f.FlagName,
                        f => ToSerializableFlagValue(f.Value)));
            
            // This writes straight to the file and skips Serilog, so the dump appears no matter
            // what the level switch is set to, and it is never sent over OpenTelemetry.
            WriteToTestLogOnly(new
            {
                Timestamp = "CONFIGURATION_DUMP",
                ConfigDump = DateTime.UtcNow.ToString("O"),
                LogPath = _testLogPath,
                UserId = _userId,
                CustomerId = _customerId,
                SettingsCount = allFlags.Count,
                Namespaces = settingsByNamespace.Keys.ToArray(),
                Settings = settingsByNamespace
            });
            
            // Also log the full list of application entries
            var appEntriesFlag = allFlags.FirstOrDefault(f => f.FlagName == "agentWindowsApplicationEntries");
            // Application and website entries are left out of the grouped settings above, and each
            // one is written here as its own line.
            if (appEntriesFlag.Value != null)
            {
                var serialized = ToSerializableFlagValue(appEntriesFlag.Value);
                WriteToTestLogOnly(new
                {
                    Timestamp = "L2_APPLICATION_CONFIG",
                    ConfigDump = DateTime.UtcNow.ToString("O"),
                    ApplicationConfiguration = serialized
                });
            }
            
            var websiteEntriesFlag = allFlags.FirstOrDefault(f => f.FlagName == "agentWebsiteEntries");
            if (websiteEntriesFlag.Value != null)
            {
                var serialized = ToSerializableFlagValue(websiteEntriesFlag.Value);
                WriteToTestLogOnly(new
                {
                    Timestamp = "L2_WEBSITE_CONFIG",
                    ConfigDump = DateTime.UtcNow.ToString("O"),
                    WebsiteConfiguration = serialized
                });
            }
        }
        catch (Exception ex)
        {
            // Don't let config logging problems crash the app
            Log.Logger.Warning(ex, "Failed to log configuration settings");
        }
    }

    /// <summary>
    ///     Writes a structured object to the local test log file only (not OpenTelemetry).
    /// </summary>
    private void WriteToTestLogOnly(object data)
    {
        // With no path set, test-only writes are dropped without error.
        if (string.IsNullOrEmpty(_testLogPath)) return;

        try
        {
            var json = Newtonsoft.Json.JsonConvert.SerializeObject(data, Newtonsoft.Json.Formatting.None);
            // Each call appends one compact JSON object per line. Any I/O failure is swallowed.
            using var stream = new FileStream(_testLogPath, FileMode.Append, FileAccess.Write, FileShare.ReadWrite);
            using var writer = new StreamWriter(stream);
            writer.Write(json + Environment.NewLine);
        }
        catch (Exception)
        {
            // Don't let logging problems crash the app
        }
    }
    

    /// <summary>
    ///     Normalizes LaunchDarkly flag value types to types Serilog can serialize.
    ///     LaunchDarkly returns LdValue, JValue, JArray, JObject, and other non-serializable types.
    ///     Newtonsoft.Json JToken types (JValue, JArray, JObject) serialize to empty {} via Serilog because
    ///     their internal dictionary is private and cannot be enumerated.
    /// </summary>
    private static object ToSerializableFlagValue(object value)
    {
        // Case order matters. JValue, JArray and JObject derive from JToken and must stay above
        // the JToken case, or they would fall through to ToObject. Primitives come first so they
        // are returned unchanged.
        return value switch
        {
            null => null,

            // Primitives — pass through directly
            string or bool or int or long or float or double or decimal => value,

            // LaunchDarkly LdValue — convert to native C# type
            LaunchDarkly.Sdk.LdValue ldVal => ConvertLdValue(ldVal),

            // Newtonsoft JValue (leaf in JContainer tree) — extract the underlying .NET value
            Newtonsoft.Json.Linq.JValue jv => jv.Value,

            // Newtonsoft JArray — recursively serialize elements
            Newtonsoft.Json.Linq.JArray ja => ConvertJArray(ja),

            // Newtonsoft JObject — recursively serialize properties
            Newtonsoft.Json.Linq.JObject jo => ConvertJObject(jo),

            // Other JToken not caught above — use ToObject
            Newtonsoft.Json.Linq.JToken jt => jt.ToObject<object>(),

            // Arrays
            Array arr => arr.Cast<object>().Select(ToSerializableFlagValue).ToArray(),

            // Anything else — try JSON round-trip to .NET object
            _ => TryConvertViaJson(value)
        };
    }

    private static object ConvertLdValue(LaunchDarkly.Sdk.LdValue ldVal)
    {
        if (ldVal.IsNull) return null;
        if (ldVal.Type == LaunchDarkly.Sdk.LdValueType.Bool) return ldVal.AsBool;
        // Every LaunchDarkly number comes back as a double, so a flag value of 3 is logged as 3.0.
        if (ldVal.Type == LaunchDarkly.Sdk.LdValueType.Number) return ldVal.AsDouble;
        if (ldVal.Type == LaunchDarkly.Sdk.LdValueType.String) return ldVal.AsString;
        // Arrays and objects are turned into JSON text and reparsed, so they end up in
        // ConvertJArray or ConvertJObject.
        return TryConvertViaJson(ldVal.ToJsonString());
    }

    private static object[] ConvertJArray(Newtonsoft.Json.Linq.JArray ja)
    {
        var result = new object[ja.Count];
        for (var i = 0; i < ja.Count; i++)
            result[i] = ToSerializableFlagValue(ja[i]);
        return result;
    }

    private static Dictionary<string, object> ConvertJObject(Newtonsoft.Json.Linq.JObject jo)
    {
        var dict = new Dictionary<string, object>(StringComparer.Ordinal);
        foreach (var prop in jo.Properties())
        {
            // Null properties and empty arrays are dropped, so {"a":null,"b":[],"c":1} becomes
            // {"c":1}. A key that is missing from the dump may therefore still exist in the flag.
            if (prop.Value.Type == Newtonsoft.Json.Linq.JTokenType.Null) continue;
            if (prop.Value.Type == Newtonsoft.Json.Linq.JTokenType.Array && !prop.Value.HasValues)
                continue; // skip empty arrays

            var converted = ToSerializableFlagValue(prop.Value);
            // This also drops properties whose converted value is null, such as a JValue that
            // holds null.
            if (converted == null) continue;

            // Skip empty arrays
            if (converted is object[] arr && arr.Length == 0) continue;

            dict[prop.Name] = converted;
        }

        return dict;
    }

    private static object TryConvertViaJson(object value)
    {
        if (value == null) return null;
        try
        {
            // A string is parsed as JSON text as it stands, not serialized again. Text that does
            // not parse falls back to ToString, so a plain string is returned unchanged.
            var json = value as string ?? Newtonsoft.Json.JsonConvert.SerializeObject(value);
            var token = Newtonsoft.Json.Linq.JToken.Parse(json);
            // The parsed token goes back through the main switch and is always a JToken, so this
            // recursion ends after one pass.
            return ToSerializableFlagValue(token);
        }
        catch
        {
            return value.ToString();
        }
    }

    /// <summary>
    ///     Replaces the current status manager instance that is used for sending debug messages
    /// </summary>
    /// <param name="statusManager"></param>
    public void SetStatusManager(IStatusManager statusManager)
    {
        // CreateData reads this on every log call, and the resource attributes read it when the
        // pipeline is built.
        _statusManager = statusManager;
    }

    /// <summary>
    ///     Sends an informational message to the underlying status manager if there is one loaded and debug messages
    ///     are to be sent.
    /// </summary>
    /// <param name="message"></param>
    /// <param name="obj">Object data that is to be displayed to the user in the Details of the message</param>
    /// <param name="isDebugMessage"></param>
    public void LogDebugInfo(string message, object obj, bool isDebugMessage = true)
    {
        if (isDebugMessage)
        {
            // The false flag separates this from LogDebugMemCache, which passes true for the same
            // call.
            _statusManager?.SendDebugMessage(message, false, obj);
        }
    }

    /// <summary>
    ///     Sends a message to cache storage
    /// </summary>
    /// <param name="message"></param>
    /// <param name="obj">Object data that is to be displayed to the user in the Details of the message</param>
    /// <param name="isDebugMessage"></param>
    public void LogDebugMemCache(string message, object obj = null, bool isDebugMessage = true)
    {
        if (isDebugMessage)
        {
            _statusManager?.SendDebugMessage(message, true, obj);
        }
    }

    /// <summary>
    ///     Sets the current user
    /// </summary>
    /// <param name="userId"></param>
    /// <param name="userEmailAddress"></param>
    public void SetCurrentUser(string userId, string userEmailAddress)
    {
        // The values are stored exactly as given, including null.
        _userId = userId;
        _userEmail = userEmailAddress;
    }

    /// <summary>
    ///     Sets the current user
    /// </summary>
    /// <param name="user"></param>
    public void SetCurrentUser(IUser user)
    {
        // A null user leaves the previous identity in place rather than resetting it to the
        // not-logged-in marker.
        if (user != null)
        {
            _userId = user.Id;
            _userEmail = user.EmailAddress;
        }
    }

    /// <summary>
    ///     Converts a LogLevel enum to a serilog LogEventLevel
    /// </summary>
    /// <param name="level"></param>
    /// <returns></returns>
    private LogEventLevel ConvertLogLevel(LogLevel level)
    {
        // Any unmapped level is logged as Information.
        return level switch
        {
            LogLevel.Error => LogEventLevel.Error,
            LogLevel.Debug => LogEventLevel.Debug,
            LogLevel.Info => LogEventLevel.Information,
            LogLevel.Warn => LogEventLevel.Warning,
            _ => LogEventLevel.Information
        };
    }

    /// <summary>
    ///     Initializes the logger with a feature manager by setting up the OpenTelemetry logger configuration and
    ///     overriding the static logger object with the new configuration
    /// </summary>
    /// <param name="featureManager"></param>
    public void Initialize(IFeatureManager featureManager)
    {   
        // The level switch is forced to Debug whenever a test log path is set, and the LogLevel
        // flag is then ignored. SetTestLogPath must therefore run before Initialize for a test run
        // to capture Debug events.
        _levelSwitch.MinimumLevel = !string.IsNullOrEmpty(_testLogPath) ? LogEventLevel.Debug : ConvertLogLevel(featureManager.GetFlag(FeatureManager.FeatureCatalog.Environment.LogLevel));
        // The customer id stays at the not-logged-in marker until the first Initialize.
        _customerId = featureManager.GetFlag(FeatureManager.FeatureCatalog.Environment.CustomerId);
        
        // The secure endpoint is used when an ingest token is configured
        var endpointUrl = featureManager.GetFlag(FeatureManager.FeatureCatalog.Environment.AgentLoggingEndpoint);
        var secureEndpointUrl = featureManager.GetFlag(FeatureManager.FeatureCatalog.Environment.AgentLoggingSecureEndpoint);

        var ingestToken = featureManager.GetFlag(FeatureManager.FeatureCatalog.Environment.AgentLoggingToken);

        // Logging pipeline runs through Async so that the UI thread doesn't block on log I/O.
        // The async queue holds up to 10,000 entries; when it is full, new events are dropped
        // instead of blocking the calling thread.
        var baseConfiguration = new LoggerConfiguration()
            .MinimumLevel.ControlledBy(_levelSwitch)
            .Destructure.ToMaximumDepth(20)
            .Destructure.ToMaximumCollectionCount(1000)
            .Destructure.ToMaximumStringLength(10000)
            .Enrich.WithEnvironmentUserName()
            .Enrich.FromLogContext()
            .WriteTo.Async(
                configuration =>
                {
                    configuration.OpenTelemetry(
                        options =>
                        {
                            // The ingest token picks the endpoint: with no token, events go to the
                            // plain endpoint and carry no authorization header.
                            options.Endpoint = string.IsNullOrEmpty(ingestToken) ? endpointUrl : secureEndpointUrl;
                            options.Protocol = OtlpProtocol.HttpProtobuf;
                            // These resource attributes are read once, when the pipeline is built.
                            // A status manager or version set after Initialize shows up here only
                            // after the next Initialize or ApplyFeatures.
                            options.ResourceAttributes = new Dictionary<string, object>
                            {
                                ["service.name"] = "assistant-win",
                                ["service.version"] = _versionNumber?.FullVersionNumber.ToString() ?? "unknown",
                                ["deployment.environment"] = _statusManager?.RaldevanEnvironment?.Name ?? "prd"
                            };
                            // Headers are attached only when a token exists, so the plain endpoint
                            // never receives a bearer header.
                            if (!string.IsNullOrEmpty(ingestToken))
                            {
                                options.Headers = new Dictionary<string, string>
                                {
                                    ["authorization"] = $"Bearer {ingestToken}",
                                    ["x-observe-target-package"] = "Host Explorer"
                                };
                            }
                        },
                        false);
                });

        // The file sink is added only in test mode, where the switch is already at Debug. Its own
        // Debug restriction therefore adds no further filtering.
        if (!string.IsNullOrEmpty(_testLogPath))
        {
            // File sink always captures Debug level for comprehensive test logs
            baseConfiguration = baseConfiguration.WriteTo.File(
                new CompactJsonFormatter(), _testLogPath,
                restrictedToMinimumLevel: LogEventLevel.Debug,
                fileSizeLimitBytes: 1073741824, // 1GB file size limit
                rollOnFileSizeLimit: false,     // Don't roll/split files on size limit
                shared: true,                   // Allow other processes to read the file while writing
                retainedFileCountLimit: 31);   // Retain up to 31 old log files
        }

        // Add debug output when attached to debugger
        // Use level filter Verbose so all messages passing the minimum level reach the debugger
        var previousLogger = Log.Logger;
        if (System.Diagnostics.Debugger.IsAttached)
        {
            // The global Log.Logger is replaced on every Initialize, so every call site picks up
            // the new sinks without holding a reference to this class.
            Log.Logger = baseConfiguration
                .WriteTo.Debug(new VisualStudioDebugFormatter(), LogEventLevel.Verbose, levelSwitch: null)
                .CreateLogger();
            
            // Enable Serilog's self-logging to debug output
            Serilog.Debugging.SelfLog.Enable(msg => 
                System.Diagnostics.Debug.WriteLine($"SERILOG ERROR: {msg}"));
        }
        else
        {
            Log.Logger = baseConfiguration.CreateLogger();
        }
        (previousLogger as IDisposable)?.Dispose();
        
        if (!string.IsNullOrEmpty(_testLogPath))
        {
            // This goes through Serilog, so it reaches OpenTelemetry as well as the test file.
            Log.Logger.Information("Test logging enabled: {TestLogPath}", _testLogPath);
        }
    }

    /// <summary>
    ///     Pend the completion of the logging shutdown and ensures that all queued log entries are forwarded
    /// </summary>
    public void Shutdown()
    {
        // This flushes the async queue and the sinks. Events logged after this go to a closed
        // logger until Initialize runs again.
        Log.CloseAndFlush();
    }

    /// <summary>
    ///     Applies feature flag changes from the feature manager
    /// </summary>
    /// <param name="featureManager"></param>
    public void ApplyFeatures(IFeatureManager featureManager)
    {
        // Applying features rebuilds the whole pipeline, so a flag change to level, endpoint or
        // token takes effect only through this path.
        Initialize(featureManager);
    }

    /// <summary>
    ///     Converts information about the current log entry into a loggable object
    /// </summary>
    private object CreateData(LogEventLevel logLevel, string message, string memberName = "", string sourceFilePath = "",
        int sourceLineNumber = 0, object dataItem = null, object errorInfo = null)
    {
        // A null path is stored as an empty string so the field is always present.
        sourceFilePath = string.IsNullOrEmpty(sourceFilePath) ? "" : sourceFilePath;

        // Environment defaults to "prd" when no status manager or environment is set.
        var dataObject = new Dictionary<string, object>
        {
            { "environment", _statusManager?.RaldevanEnvironment?.Name ?? "prd" },
            { "level", logLevel },
            { "message", message },
            { "memberName", memberName },
            { "filePath", sourceFilePath },
            { "sourceLineNumber", sourceLineNumber }
        };

        // dataItem and details are added only when they are not null, so the keys are absent
        // rather than null.
        if (dataItem != null)
        {
            dataObject.Add("dataItem", dataItem);
        }


        if (errorInfo != null)
        {
            dataObject.Add("details", errorInfo);
        }

        return dataObject;
    }

    private object CreateVersion()
    {
        return new
        {
            fullVersionNumber = _versionNumber?.FullVersionNumber.ToString()
        };
    }

    private object CreateUser()
    {
        return new
        {
            email = _userEmail,
            id = _userId,
            customer_id = _customerId
        };
    }

    /// <summary>
    ///     Sends a logging message to the output pipeline at the specified debug level
    /// </summary>
    /// <param name="message"></param>
    /// <param name="ex"></param>
    /// <param name="memberName"></param>
    /// <param name="sourceFilePath"></param>
    /// <param name="sourceLineNumber"></param>
    /// <param name="dataItem"></param>
    /// <param name="errorInfo"></param>
    public void Error(string message, Exception ex = null, string memberName = "", string sourceFilePath = "",
        int sourceLineNumber = 0, object dataItem = null, object errorInfo = null, bool sendToSentry = false)
    {
        // Passing false means the status manager never gets these messages from the logging
        // methods. Only LogDebugInfo or LogDebugMemCache called directly reaches it.
        LogDebugInfo(message, dataItem, false);
        Log.Logger.Error(ex, MessageTemplate,
            CreateData(LogEventLevel.Error, message, memberName, sourceFilePath, sourceLineNumber, dataItem, errorInfo),
            CreateUser(), CreateVersion());
        // Sentry gets the exception only when the flag is set and an exception is given. The
        // message alone is never sent.
        SendToSentry(ex, sendToSentry);
    }

    /// <summary>
    ///     Sends a logging message to the output pipeline at the specified debug level
    /// </summary>
    /// <param name="message"></param>
    /// <param name="ex"></param>
    /// <param name="memberName"></param>
    /// <param name="sourceFilePath"></param>
    /// <param name="sourceLineNumber"></param>
    /// <param name="dataItem"></param>
    /// <param name="errorInfo"></param>
    public void Debug(string message, Exception ex = null, string memberName = "", string sourceFilePath = "",
        int sourceLineNumber = 0, object dataItem = null, object errorInfo = null, bool sendToSentry = false)
    {
        LogDebugInfo(message, dataItem, false);
        Log.Logger.Debug(ex, MessageTemplate,
            CreateData(LogEventLevel.Debug, message, memberName, sourceFilePath, sourceLineNumber, dataItem, errorInfo),
            CreateUser(), CreateVersion());
        SendToSentry(ex, sendToSentry);
    }

    /// <summary>
    ///     Sends a logging message to the output pipeline at the specified debug level
    /// </summary>
    /// <param name="message"></param>
    /// <param name="ex"></param>
    /// <param name="memberName"></param>
    /// <param name="sourceFilePath"></param>
    /// <param name="sourceLineNumber"></param>
    /// <param name="dataItem"></param>
    /// <param name="errorInfo"></param>
    public void Info(string message, Exception ex = null, string memberName = "", string sourceFilePath = "",
        int sourceLineNumber = 0, object dataItem = null, object errorInfo = null)
    {
        LogDebugInfo(message, dataItem, false);
        Log.Logger.Information(ex, MessageTemplate,
            CreateData(LogEventLevel.Information, message, memberName, sourceFilePath, sourceLineNumber, dataItem, errorInfo),
            CreateUser(), CreateVersion()
        );
    }

    /// <summary>
    ///     Sends a logging message to the output pipeline at the specified debug level
    /// </summary>
    /// <param name="message"></param>
    /// <param name="ex"></param>
    /// <param name="memberName"></param>
    /// <param name="sourceFilePath"></param>
    /// <param name="sourceLineNumber"></param>
    /// <param name="dataItem"></param>
    /// <param name="errorInfo"></param>
    public void Warn(string message, Exception ex = null, string memberName = "", string sourceFilePath = "",
        int sourceLineNumber = 0, object dataItem = null, object errorInfo = null, bool sendToSentry = false)
    {
        LogDebugInfo(message, dataItem, false);
        Log.Logger.Warning(ex, MessageTemplate,
            CreateData(LogEventLevel.Warning, message, memberName, sourceFilePath, sourceLineNumber, dataItem, errorInfo),
            CreateUser(), CreateVersion());
        SendToSentry(ex, sendToSentry);
    }

    /// <summary>
    ///     Sends a logging message to the output pipeline at the specified debug level
    /// </summary>
    /// <param name="message"></param>
    /// <param name="ex"></param>
    /// <param name="memberName"></param>
    /// <param name="sourceFilePath"></param>
    /// <param name="sourceLineNumber"></param>
    /// <param name="dataItem"></param>
    /// <param name="errorInfo"></param>
    public void Fatal(string message, Exception ex = null, string memberName = "", string sourceFilePath = "",
        int sourceLineNumber = 0, object dataItem = null, object errorInfo = null, bool sendToSentry = false)
    {
        LogDebugInfo(message, dataItem, false);
        Log.Logger.Fatal(ex, MessageTemplate,
            CreateData(LogEventLevel.Fatal, message, memberName, sourceFilePath, sourceLineNumber, dataItem, errorInfo),
            CreateUser(), CreateVersion()
        );
        SendToSentry(ex, sendToSentry);
    }

    /// <summary>
    ///     Sends an exception to sentry. This should always be false unless you
    ///     expect an exception to get thrown, or it is a recurring problem that we want to keep an eye on.
    /// </summary>
    /// <param name="exception"></param>
    /// <param name="sendToSentry"></param>
    private void SendToSentry(Exception exception, bool sendToSentry)
    {
        if (sendToSentry && exception != null)
        {
            global::Sentry.SentrySdk.CaptureException(exception);
        }
    }
}
