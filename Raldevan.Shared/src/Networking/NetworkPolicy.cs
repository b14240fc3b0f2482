using System;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Raldevan.Base.Interfaces;
using Raldevan.Interfaces;
using Raldevan.Interfaces.Networking;
using Raldevan.Shared.Configuration.FeatureManager;
using Polly;
using Polly.Retry;

namespace Raldevan.Shared.Networking
{
    /// <summary>
    /// Provides methods for sending network requests to the Middleware API,
    /// incorporating resilience patterns for transient failures, adaptive timeouts,
    /// and comprehensive logging.
    /// </summary>
    public class NetworkPolicy : INetworkPolicy
    {
        /// <summary>
        /// One HttpClient is shared by every instance so pooled connections are reused; the handler
        /// settings are fixed when the type is first used, and later flag changes do not touch
        /// them.
        /// </summary>
        private static readonly HttpClient Client;
        private static readonly ThreadLocal<Random> Jitter = new(() => new Random(Guid.NewGuid().GetHashCode()));

        private readonly ILogger _logger;
        private readonly IVersionInformation _versionInformation;
        private readonly IFeatureManager _featureManager;

        /// <summary>
        /// Lazily reads the current network configuration from feature flags.
        /// This allows runtime changes via LaunchDarkly without restarting the service.
        /// </summary>
        private NetworkConfiguration Config =>
            _featureManager.GetFlag<NetworkConfiguration>(FeatureCatalog.Network.Config);

        /// <summary>
        /// HTTP header value indicating the request payload is JSON.
        /// </summary>
        private const string ApplicationJsonHeader = "application/json";

        /// <summary>
        /// HTTP header used to identify the origin source of the request.
        /// </summary>
        private const string XAssistantSourceHeader = "X-Assistant-Source";

        /// <summary>
        /// HTTP header used to specify the version of the request being sent.
        /// </summary>
        private const string XAssistantVersionHeader = "X-Assistant-Version";

        /// <summary>
        /// HTTP header used to specify the Authorization of the request being sent.
        /// </summary>
        private const string AuthorizationRequestHeader = "Authorization";

        /// <summary>
        /// HTTP Identifies the calling client, SDK, or library making the network
        /// request to the server. NOT the header the server uses to identify which
        /// browser or app is calling.
        /// </summary>
        private const string UserAgentHeader = "User-Agent";

        /// <summary>
        /// Pool lifetime, idle timeout and connect timeout come from NetworkConfiguration.Default
        /// and are never refreshed from the feature flag.
        /// </summary>
        static NetworkPolicy()
        {
            // Get defaults for initial client setup (DI not available in static constructor)
            var defaults = NetworkConfiguration.Default;

            // Use generous static defaults for HttpClient.
            // Dynamic timeouts are enforced per-request via CancellationTokenSource.
            // .NET Framework's handler has no pooled-connection or connect timeouts; the OS picks
            // the TLS protocols.
            var handler = new HttpClientHandler
            {
                AutomaticDecompression = DecompressionMethods.GZip
            };

            // The client owns the handler; neither is disposed, because both live for the whole
            // process.
            Client = new HttpClient(handler);
            Client.DefaultRequestHeaders.Accept.Add(new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue(ApplicationJsonHeader));
            Client.DefaultRequestHeaders.Add("Accept-Encoding", "gzip");

            // Infinite timeout at HttpClient level; CancellationTokenSource handles actual timeout
            Client.Timeout = System.Threading.Timeout.InfiniteTimeSpan;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="NetworkPolicy"/> class,
        /// with optional dependency injection for testing purposes.
        /// </summary>
        /// <param name="logger">The logger for logging network operations.</param>
        /// <param name="versionInformation">The version information provider.</param>
        /// <param name="featureManager">The feature manager for reading network configuration.</param>
        public NetworkPolicy(ILogger logger, IVersionInformation versionInformation, IFeatureManager featureManager)
        {
            _logger = logger;
            _versionInformation = versionInformation;
            _featureManager = featureManager;
        }

        /// <summary>
        /// Delay for a 1-based retry attempt: base times 2^(attempt-1) plus random jitter. With a
        /// 500 ms base and 200 ms jitter, attempt 3 waits 2000 ms plus 0 to 199 ms, because the
        /// upper bound of Random.Next is exclusive.
        /// </summary>
        private TimeSpan GetRetryDelayWithJitter(int retryAttempt)
        {
            // Config is re-read from the feature flag on every call, so one request's retries can
            // see different values if the flag changes mid-sequence.
            var config = Config;

            // base * (2 ^ (retryAttempt - 1))
            var exponentialBackoff = TimeSpan.FromMilliseconds(
                    config.BaseRetryDelayMs * Math.Pow(2, retryAttempt - 1));

            // Add jitter to prevent the "Thundering Herd" problem where a server outage
            // causes all clients to retry exactly at the same millisecond, crashing the server
            // immediately upon recovery again
            var jitter = TimeSpan.FromMilliseconds(Jitter.Value.Next(0, config.MaxRetryJitterMs));
            return exponentialBackoff + jitter;
        }

        /// <summary>
        /// Content is attached only for a non-blank body, so a blank body sends a request with no
        /// content at all.
        /// </summary>
        private HttpRequestMessage CreateRequest(HttpMethod method, Uri uri, string accessToken, string serializedRequestBody)
        {
            var request = new HttpRequestMessage(method, uri);
            try
            {
                if (!string.IsNullOrWhiteSpace(serializedRequestBody))
                {
                    request.Content = new StringContent(serializedRequestBody, Encoding.UTF8, ApplicationJsonHeader);
                }

                // Without a token, the source, version and User-Agent headers are skipped as well
                // as Authorization, so the request is sent with only the client's default headers.
                if (string.IsNullOrWhiteSpace(accessToken))
                {
                    return request;
                }

                request.Headers.Add(AuthorizationRequestHeader, "Bearer " + accessToken);
                request.Headers.Add(XAssistantSourceHeader, "client-assistant-windows");
                // Null version is sent as an empty header value; the User-Agent below concatenates
                // null as empty too.
                request.Headers.Add(XAssistantVersionHeader, _versionInformation.FullVersionString ?? "");
                request.Headers.Add(UserAgentHeader,
                    "Raldevan Windows Assistant/" + _versionInformation.FullVersionString);

                return request;
            }
            catch (Exception ex)
            {
                _logger.Error($"CreateRequest NetworkPolicy exception", ex);
                // The request is disposed here because the caller never receives it when an
                // exception is thrown.
                request.Dispose();
                throw;
            }
        }

        /// <summary>
        /// Sends a network request to the specified URI using the provided HTTP method and body,
        /// with resilience patterns, adaptive timeouts, and comprehensive error handling.
        /// </summary>
        /// <param name="method">The HTTP method to use for the request.</param>
        /// <param name="uri">The URI of the request.</param>
        /// <param name="serializedRequestBody">The serialized request body.</param>
        /// <param name="accessToken">The access token for authentication.</param>
        /// <returns>An <see cref="INetworkResult"/> representing the network response.</returns>
        public async Task<INetworkResult> SendAsync(HttpMethod method, Uri uri, string serializedRequestBody, string accessToken)
        {
            // One config snapshot fixes the attempt count and timeout for this call, though the
            // delay and status checks re-read the flag.
            var config = Config;

            // Build retry policy using dynamic config values
            AsyncRetryPolicy<INetworkResult> retryPolicy = Policy
                .HandleResult<INetworkResult>(r => ShouldRetryStatusCode(r.StatusCode))
                .Or<HttpRequestException>()
                .Or<SocketException>()
                .Or<TaskCanceledException>()
                .Or<OperationCanceledException>()
                .WaitAndRetryAsync(
                    config.MaxRetryAttempts,
                    GetRetryDelayWithJitter,
                    onRetry: (outcome, timespan, retryCount, context) =>
                    {
                        // outcome.Exception is null when the retry is caused by a status code, so
                        // those retries are logged as "error".
                        var failureType = outcome.Exception is TaskCanceledException or OperationCanceledException
                            ? "timeout"
                            : "error";
                        _logger.Debug($"Retry attempt {retryCount}/{config.MaxRetryAttempts} for {method} {uri} after {failureType} (delay: {timespan.TotalSeconds:F1}s)");
                    });

            try
            {
                // The policy makes at most MaxRetryAttempts + 1 attempts in total; if the last
                // attempt returns a retryable status, that result is returned instead of an
                // exception being thrown.
                return await retryPolicy.ExecuteAsync(async () =>
                {
                    // Create a new CancellationTokenSource per retry attempt to reset timeout
                    using var cts = new CancellationTokenSource(TimeSpan.FromMinutes(config.RequestTimeoutMinutes));
                    var cancellationToken = cts.Token;

                    // A fresh request is built on every attempt because an HttpRequestMessage
                    // cannot be sent twice.
                    using var request = CreateRequest(method, uri, accessToken, serializedRequestBody);
                    // The response is disposed when the attempt ends, so its body must be fully
                    // read into a NetworkResult before returning.
                    using var response = await Client.SendAsync(request, cancellationToken);

                    return await NetworkResult.FromHttpMessageResponseAsync(response);
                });
            }
            catch (Exception ex)
            {
                // Categorize failure type for better incident analysis
                var exceptionType = ex.GetType().Name;
                // TaskCanceledException derives from OperationCanceledException, so the second
                // test alone would catch both.
                var isTimeout = ex is TaskCanceledException or OperationCanceledException;

                var timeoutNote = isTimeout ?
                    $" (All {config.MaxRetryAttempts} retry attempts timed out)" :
                    string.Empty;

                // The logged count is the configured maximum, which may not match how many retries
                // actually ran, for example when an exception the policy does not handle is
                // thrown.
                _logger.Error($"Network request failed after {config.MaxRetryAttempts} retries{timeoutNote}: {method} {uri} " +
                              $"(Exception: {exceptionType})", ex);
                throw;
            }
        }

        /// <summary>
        /// Determines whether an HTTP status code should trigger a retry.
        /// </summary>
        /// <param name="statusCode">The HTTP status code to evaluate.</param>
        /// <returns><see langword="true"/> if the status code should trigger retry; otherwise false.</returns>
        private bool ShouldRetryStatusCode(HttpStatusCode statusCode)
        {
            // Codes outside both 2xx and the no-retry lists, including 1xx and 3xx, return true
            // and are retried.
            var code = (int)statusCode;

            // 2xx success codes - don't retry
            if (code is >= 200 and <= 299)
            {
                return false;
            }

            var config = Config;

            // Check against configured no-retry client errors
            if (Array.Exists(config.NoRetryClientErrors, e => e == code))
            {
                return false;
            }

            // Check against configured no-retry server errors
            if (Array.Exists(config.NoRetryServerErrors, e => e == code))
            {
                return false;
            }

            // All other 4xx and 5xx errors should be retried
            return true;
        }
    }
}
