using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using Raldevan.Base.Models;
using Raldevan.Shared.Networking;
using Raldevan.Shared.Sentry;

namespace Raldevan.Shared.Configuration.FeatureManager;

/// <summary>
/// Every flag the program reads: its name, its default and the provider it comes from, passed
/// whole to IFeatureManager.GetFlag.
/// </summary>
public static class FeatureCatalog
{
    /// <summary>
    /// Provider names, as the flags' sources.
    /// </summary>
    public const string ConfigServiceProvider = nameof(ConfigServiceProvider);
    public const string LaunchDarklyProvider = nameof(LaunchDarklyProvider);

    /// <summary>
    /// A flag served by the configuration service under the name it writes.
    /// </summary>
    public class ConfigServiceFlag<T>(string name, T defaultValue) : Tuple<string, T, string>(name, defaultValue, ConfigServiceProvider);

    /// <summary>
    /// A flag whose last provider value is kept in the registry and read back while the provider
    /// can't answer.
    /// </summary>
    public interface IPersistedFlag
    {
        string CacheKey { get; }
    }

    /// <summary>
    /// A persisted LaunchDarkly flag; creating one registers it with its default.
    /// </summary>
    public class PersistedLaunchDarklyFlag<T> : Tuple<string, T, string>, IPersistedFlag
    {
        public PersistedLaunchDarklyFlag(string name, T defaultValue) : base(name, defaultValue, LaunchDarklyProvider)
        {
            PersistedFlagRegistry.Register(name, LaunchDarklyProvider, defaultValue);
        }

        public string CacheKey => "cached-ld-" + Item1;
    }

    /// <summary>
    /// The persisted flags by name and source, with their registered defaults.
    /// </summary>
    public static class PersistedFlagRegistry
    {
        private static readonly ConcurrentDictionary<(string flagName, string source), object> Flags = new();

        internal static void Register(string flagName, string source, object defaultValue) =>
            Flags[(flagName, source)] = defaultValue;

        public static bool IsPersistedFlag(string flagName, string source) => Flags.ContainsKey((flagName, source));

        public static T? GetRegisteredDefaultValue<T>(string flagName, string source) =>
            Flags.TryGetValue((flagName, source), out var value) && value is T typed ? typed : default;

        public static IReadOnlyDictionary<(string flagName, string source), object> GetAllPersistedFlags() =>
            new Dictionary<(string flagName, string source), object>(Flags);
    }

    public static class Feature
    {
        // Configuration service names read directly by name.
        public const string customerId = nameof(customerId);
        public const string logLevel = nameof(logLevel);
        public const string agentConfigurationRefreshInterval = "AgentConfigurationRefreshInterval";

        // Read when the first window is created, before any provider has signed in.
        public static readonly PersistedLaunchDarklyFlag<bool> AllowDebugWindow = new("allow-debug-window", false);
        public static readonly ConfigServiceFlag<bool> AllowPauseCapture = new("allowPauseCapture", true);
        public static readonly ConfigServiceFlag<bool> EnableHiddenRecovery = new("enableHiddenRecovery", false);
        public static readonly ConfigServiceFlag<bool> EnableLoginForceSetForegroundWindow = new("enableLoginForceSetForegroundWindow", false);
        public static readonly ConfigServiceFlag<bool> EnableWatchDog = new("enableWatchDog", true);
        public static readonly ConfigServiceFlag<bool> GapDetectionEnabled = new("gapDetectionEnabled", false);
        public static readonly ConfigServiceFlag<int> InternetConnectionCheckVersion = new("internetConnectionCheckVersion", 1);
        public static readonly ConfigServiceFlag<bool> UseHooksForIdleCalculation = new("useHooksForIdleCalculation", false);
        public static readonly ConfigServiceFlag<bool> UseTrackingRestAPI = new("useTrackingRestAPI", false);
        public static readonly ConfigServiceFlag<bool> CollectMetrics = new("collectMetrics", false);
        public static readonly ConfigServiceFlag<bool> OpenTelemetryEnabled = new("openTelemetryEnabled", false);
        public static readonly ConfigServiceFlag<bool> ScreenReaderNotifierEnabled = new("screenReaderNotifierEnabled", false);
        public static readonly ConfigServiceFlag<bool> SentryEnabled = new("sentryEnabled", false);
        public static readonly PersistedLaunchDarklyFlag<bool> SentryNativeEnabled = new("enable-sentry-native", false);
        public static readonly PersistedLaunchDarklyFlag<SentryNativeConfiguration> SentryNativeConfig = new("sentry-native-config", SentryNativeConfiguration.Default);
    }

    public static class Environment
    {
        public static readonly ConfigServiceFlag<string> CustomerId = new(Feature.customerId, "");
        public static readonly ConfigServiceFlag<LogLevel> LogLevel = new(Feature.logLevel, Configuration.LogLevel.Info);
        public static readonly ConfigServiceFlag<string> KillSwitch = new("killSwitch", "");
        public static readonly ConfigServiceFlag<bool> DbUseSpecialFolderLocalApplicationData = new("dbUseSpecialFolderLocalApplicationData", false);
        public static readonly ConfigServiceFlag<string> AgentLoggingEndpoint = new("agentLoggingEndpoint", "");
        public static readonly ConfigServiceFlag<string> AgentLoggingSecureEndpoint = new("agentLoggingSecureEndpoint", "");
        public static readonly ConfigServiceFlag<string> AgentLoggingToken = new("agentLoggingToken", "");
        public static readonly ConfigServiceFlag<string> AgentMetricsEndpoint = new("agentMetricsEndpoint", "");
        public static readonly ConfigServiceFlag<string> LaunchDarklyCustomerKey = new("launchDarklyCustomerKey", "");
        public static readonly ConfigServiceFlag<string> LaunchDarklyEnvironmentKey = new("launchDarklyEnvironmentKey", "");

        // Set from the environment by ConfigServiceProvider.Initialize.
        public static ConfigServiceFlag<string> WebAppAddress = new("webAppAddress", "");
        public static ConfigServiceFlag<string> AssistantServiceBaseUrl = new("assistantServiceBaseUrl", "");
        public static ConfigServiceFlag<string> ExchangeServiceBaseUrl = new("exchangeServiceBaseUrl", "");
        public static ConfigServiceFlag<string> ConfigServiceRestApiEndPoint = new("configServiceRestApiEndPoint", "");
        public static ConfigServiceFlag<string> OpenTelemetryTraceEndpoint = new("openTelemetryTraceEndpoint", "");
        public static ConfigServiceFlag<string> LaunchDarklyRelay = new("launchDarklyRelay", "");
    }

    public static class Monitor
    {
        // Read when the program starts, before any provider has signed in, so the last value is kept.
        public static readonly PersistedLaunchDarklyFlag<bool> Enabled = new("monitor-enabled", false);
        public static readonly PersistedLaunchDarklyFlag<MonitorConfiguration> RecoveryConfig = new("monitor-recovery-config", MonitorConfiguration.Default);
    }

    public static class Network
    {
        public static readonly Tuple<string, NetworkConfiguration, string> Config = new("network-config", NetworkConfiguration.Default, LaunchDarklyProvider);
    }

    public static class Sta
    {
        public static readonly ConfigServiceFlag<bool> CoalescingEnabled = new("staCoalescingEnabled", true);
        public static readonly ConfigServiceFlag<StaCoalescingConfiguration> StaCoalescingConfig = new("staCoalescingConfig", StaCoalescingConfiguration.Default);
        public static readonly ConfigServiceFlag<int> ValueExtractorTaskQueueLimit = new("staValueExtractorTaskQueueLimit", 100);
        public static readonly ConfigServiceFlag<int> ActiveWindowTrackerTaskQueueLimit = new("staActiveWindowTrackerTaskQueueLimit", 100);
        public static readonly ConfigServiceFlag<int> OutlookTrackerTaskQueueLimit = new("staOutlookTrackerTaskQueueLimit", 100);
        public static readonly ConfigServiceFlag<int> IdleThreadTtlSeconds = new("staIdleThreadTtlSeconds", 600);
        public static readonly ConfigServiceFlag<int> IdleCleanupReleaseTimeoutMilliseconds = new("staIdleCleanupReleaseTimeoutMilliseconds", 2000);
        public static readonly ConfigServiceFlag<bool> SledgehammerEnabled = new("staSledgehammerEnabled", false);
        public static readonly ConfigServiceFlag<bool> EnableStaBackgroundThreads = new("staEnableBackgroundThreads", true);
    }

    public static class Timing
    {
        public static readonly ConfigServiceFlag<double> AgentConfigurationRefreshInterval = new(Feature.agentConfigurationRefreshInterval, 300);
        public static readonly ConfigServiceFlag<double> AgentIdleTime = new("agentIdleTime", 300);
        public static readonly ConfigServiceFlag<int> AuthTokenRefreshTimeout = new("authTokenRefreshTimeout", 30);
        public static readonly ConfigServiceFlag<int> WatchDogIntervalInSeconds = new("watchDogIntervalInSeconds", 10);
        public static readonly ConfigServiceFlag<double> ActiveWindowTrackerTimeoutInMilliseconds = new("activeWindowTrackerTimeoutInMilliseconds", 5000);
        public static readonly ConfigServiceFlag<double> OutlookTrackerTimeoutInMilliseconds = new("outlookTrackerTimeoutInMilliseconds", 10000);
        public static readonly ConfigServiceFlag<double> ValueExtractorTimeoutInSeconds = new("valueExtractorTimeoutInSeconds", 10);
    }

    public static class User
    {
        public static readonly ConfigServiceFlag<string> UserId = new("userId", "");
    }

    public static class Automation
    {
        public static readonly ConfigServiceFlag<int> OutlookCrashLookbackHours = new("outlookCrashLookbackHours", 24);
    }
}
