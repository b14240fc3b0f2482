/*
 * Immutable settings for recovery attempts, recovery delays and parent hang-kill behaviour, read
 * from snake_case JSON keys, with a built-in Default.
 */
using Newtonsoft.Json;

namespace Raldevan.Base.Models;

public sealed record MonitorConfiguration(
  [property: JsonProperty("max_recovery_attempts")] int MaxRecoveryAttempts,
  [property: JsonProperty("min_recovery_delay_seconds")] int MinRecoveryDelaySeconds,
  [property: JsonProperty("max_recovery_delay_seconds")] int MaxRecoveryDelaySeconds,
  [property: JsonProperty("startup_delay_seconds")] int StartupDelaySeconds,
  [property: JsonProperty("always_restart")] bool AlwaysRestart,
  [property: JsonProperty("parent_hang_kill_enabled")] bool ParentHangKillEnabled,
  [property: JsonProperty("parent_hang_kill_interval_ms")] int ParentHangKillIntervalMs,
  [property: JsonProperty("parent_hang_kill_hung_ms")] int ParentHangKillHungMs,
  [property: JsonProperty("parent_hang_kill_exit_code")] int ParentHangKillExitCode)
{
  /// <summary>
  /// Builds a new record on every read, for example with 10 recovery attempts and delays from 30 to
  /// 600 seconds. The exit-code literal is larger than int.MaxValue, so unchecked wraps it to a
  /// negative int instead of failing to compile.
  /// </summary>
  public static MonitorConfiguration Default => new(
    MaxRecoveryAttempts: 10,
    MinRecoveryDelaySeconds: 30,
    MaxRecoveryDelaySeconds: 600,
    StartupDelaySeconds: 2,
    AlwaysRestart: false,
    ParentHangKillEnabled: false,
    ParentHangKillIntervalMs: 15000,
    ParentHangKillHungMs: 60000,
    ParentHangKillExitCode: unchecked((int)0xDEADDEAD));
}
