using System.Text.Json.Serialization;

namespace Raldevan.Shared.Sentry;

/// <summary>
/// Configuration options for Sentry.NET (sentry-dotnet) — the managed .NET SDK.
/// </summary>
/// <param name="SampleRate">The sample rate for error events, between 0 and 1. Default: 1.0</param>
/// <param name="MaxBreadcrumbs">Maximum number of breadcrumbs per event. Default: 100</param>
/// <param name="Debug">Enable debug logging. Default: false</param>
/// <param name="MaxEnvelopes">Maximum number of envelopes in the cache. Default: 30</param>
/// <param name="ShutdownTimeout">How long to wait in ms for all events to be sent when SDK closes. Default: 10000</param>
/// <param name="SendDefaultPii">Send default PII (Personally Identifiable Information) like IP address and username. Default: true</param>
/// <param name="Environment">Environment name. Default: "production"</param>
/// <param name="MaxAttachmentSize">Maximum attachment size in bytes. Default: 52428800 (50MB)</param>
/// <param name="AutoSessionTracking">Enable automatic session tracking for release health. Default: true</param>
/// <param name="SystemCrashReporterEnabled">Enable native crash capture. Default: true</param>
/// <param name="SymbolizeStacktraces">Prefer backend symbolication over managed stack traces. Default: true</param>
/// <param name="RequireUserConsent">Whether to require user consent before sending events. Default: false</param>
public record SentryNativeConfiguration
{
    /// <summary>
    /// Every property is nullable so that null means "not set" and MergeWith falls back to the
    /// other instance. A JSON key left out deserializes to null.
    /// </summary>
    [JsonPropertyName("sampleRate")]
    public double? SampleRate { get; init; }

    [JsonPropertyName("maxBreadcrumbs")]
    public int? MaxBreadcrumbs { get; init; }

    [JsonPropertyName("debug")]
    public bool? Debug { get; init; }

    [JsonPropertyName("maxEnvelopes")]
    public int? MaxEnvelopes { get; init; }

    /// <summary>
    /// Milliseconds, so the default 10000 is ten seconds.
    /// </summary>
    [JsonPropertyName("shutdownTimeout")]
    public ulong? ShutdownTimeout { get; init; }

    [JsonPropertyName("sendDefaultPii")]
    public bool? SendDefaultPii { get; init; }

    [JsonPropertyName("environment")]
    public string? Environment { get; init; }

    /// <summary>
    /// The default 52428800 is 50 × 1024 × 1024 bytes.
    /// </summary>
    [JsonPropertyName("maxAttachmentSize")]
    public long? MaxAttachmentSize { get; init; }

    [JsonPropertyName("autoSessionTracking")]
    public bool? AutoSessionTracking { get; init; }

    [JsonPropertyName("systemCrashReporterEnabled")]
    public bool? SystemCrashReporterEnabled { get; init; }

    [JsonPropertyName("crashpadWaitForUpload")]
    public bool? CrashpadWaitForUpload { get; init; }

    [JsonPropertyName("symbolizeStacktraces")]
    public bool? SymbolizeStacktraces { get; init; }

    [JsonPropertyName("requireUserConsent")]
    public bool? RequireUserConsent { get; init; }

    /// <summary>
    /// Returns a default configuration with all keys set.
    /// </summary>
    public static SentryNativeConfiguration Default => new()
    {
        SampleRate = 1.0,
        MaxBreadcrumbs = 100,
        Debug = false,
        MaxEnvelopes = 30,
        ShutdownTimeout = 10000,
        SendDefaultPii = true,
        Environment = "production",
        MaxAttachmentSize = 52428800,
        AutoSessionTracking = true,
        SystemCrashReporterEnabled = true,
        CrashpadWaitForUpload = true,
        SymbolizeStacktraces = true,
        RequireUserConsent = false
    };

    /// <summary>
    /// Creates a merged configuration using other's values as priority over this (default).
    /// </summary>
    public SentryNativeConfiguration MergeWith(SentryNativeConfiguration other)
    {
        // Each field takes other's value only when it is non-null, so other cannot reset a field
        // to null. Default.MergeWith(new() { SampleRate = 0.5 }) gives SampleRate 0.5 with
        // MaxBreadcrumbs still 100. Default builds a new instance on each access. A property not
        // copied here is lost after merging.
        return new SentryNativeConfiguration
        {
            SampleRate = other.SampleRate ?? SampleRate,
            MaxBreadcrumbs = other.MaxBreadcrumbs ?? MaxBreadcrumbs,
            Debug = other.Debug ?? Debug,
            MaxEnvelopes = other.MaxEnvelopes ?? MaxEnvelopes,
            ShutdownTimeout = other.ShutdownTimeout ?? ShutdownTimeout,
            SendDefaultPii = other.SendDefaultPii ?? SendDefaultPii,
            Environment = other.Environment ?? Environment,
            MaxAttachmentSize = other.MaxAttachmentSize ?? MaxAttachmentSize,
            AutoSessionTracking = other.AutoSessionTracking ?? AutoSessionTracking,
            SystemCrashReporterEnabled = other.SystemCrashReporterEnabled ?? SystemCrashReporterEnabled,
            CrashpadWaitForUpload = other.CrashpadWaitForUpload ?? CrashpadWaitForUpload,
            SymbolizeStacktraces = other.SymbolizeStacktraces ?? SymbolizeStacktraces,
            RequireUserConsent = other.RequireUserConsent ?? RequireUserConsent
        };
    }
}
