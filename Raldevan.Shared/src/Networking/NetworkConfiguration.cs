/*
 * Holds connection, timeout and retry settings as a record with init-only properties that start at
 * defaults and map to camelCase JSON keys, so JSON that leaves out a key keeps that default.
 */
#nullable enable
using System.Text.Json.Serialization;

namespace Raldevan.Shared.Networking
{
    public record NetworkConfiguration
    {
        public static readonly int[] DefaultNoRetryClientErrors = { 400, 401, 402, 403, 404, 405, 406, 407, 409, 410, 411, 412, 413, 414, 415, 416, 417, 422, 426 };
        public static readonly int[] DefaultNoRetryServerErrors = { 501, 505 };

        /// <summary>
        /// Builds a new instance on every access, so callers never share one Default object and can
        /// derive variants with with-expressions.
        /// </summary>
        public static NetworkConfiguration Default => new NetworkConfiguration();

        [JsonPropertyName("pooledConnectionLifetimeMinutes")]
        public int PooledConnectionLifetimeMinutes { get; init; } = 10;

        [JsonPropertyName("pooledConnectionIdleTimeoutMinutes")]
        public int PooledConnectionIdleTimeoutMinutes { get; init; } = 2;

        [JsonPropertyName("connectTimeoutSeconds")]
        public int ConnectTimeoutSeconds { get; init; } = 30;

        [JsonPropertyName("requestTimeoutMinutes")]
        public int RequestTimeoutMinutes { get; init; } = 5;

        [JsonPropertyName("maxRetryAttempts")]
        public int MaxRetryAttempts { get; init; } = 3;

        [JsonPropertyName("baseRetryDelayMs")]
        public int BaseRetryDelayMs { get; init; } = 1000;

        [JsonPropertyName("maxRetryJitterMs")]
        public int MaxRetryJitterMs { get; init; } = 500;

        [JsonPropertyName("noRetryClientErrors")]
        public int[] NoRetryClientErrors { get; init; } = DefaultNoRetryClientErrors;

        [JsonPropertyName("noRetryServerErrors")]
        public int[] NoRetryServerErrors { get; init; } = DefaultNoRetryServerErrors;
    }
}
