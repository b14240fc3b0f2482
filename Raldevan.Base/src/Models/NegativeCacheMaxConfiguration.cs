using Newtonsoft.Json;

namespace Raldevan.Base.Models;

/// <summary>
/// Extended negative-cache configuration carrying every tunable of the negative cache.
/// </summary>
public sealed record NegativeCacheMaxConfiguration(
    [property: JsonProperty("base_stable_ms")] int BaseStableMs,
    [property: JsonProperty("max_stable_ms")] int MaxStableMs,
    [property: JsonProperty("min_transient_ms")] int MinTransientMs,
    [property: JsonProperty("max_transient_ms")] int MaxTransientMs,
    [property: JsonProperty("entry_ttl_minutes")] int EntryTtlMinutes,
    [property: JsonProperty("max_entries")] int MaxEntries,
    [property: JsonProperty("sliding_ttl_enabled")] bool SlidingTtlEnabled,
    // Percentage of negative-cache TTL hits that are logged. Defaults to 10.
    [property: JsonProperty("negative_cache_hit_log_sample_percent")] int NegativeCacheHitLogSamplePercent)
{
    /// <summary>
    /// Default values for all negative-cache tunables.
    /// </summary>
    public static NegativeCacheMaxConfiguration Default { get; } = new(
        BaseStableMs: 30000,
        MaxStableMs: 120000,
        MinTransientMs: 180000,
        MaxTransientMs: 360000,
        EntryTtlMinutes: 15,
        MaxEntries: 100,
        SlidingTtlEnabled: false,
        NegativeCacheHitLogSamplePercent: 10);
}
