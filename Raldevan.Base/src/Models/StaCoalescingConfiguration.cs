using Newtonsoft.Json;

namespace Raldevan.Base.Models;

/// <summary>
/// Circuit breaker and join timings of the STA thread manager's coalesced calls.
/// </summary>
public sealed record StaCoalescingConfiguration(
    [property: JsonProperty("circuit_fail_threshold")] int CircuitFailThreshold,
    [property: JsonProperty("circuit_cooldown_ms")] int CircuitCooldownMs,
    [property: JsonProperty("join_wait_ms")] int JoinWaitMs)
{
    public static StaCoalescingConfiguration Default => new(
        CircuitFailThreshold: 3,
        CircuitCooldownMs: 30000,
        JoinWaitMs: 5000);
}
