/*
 * Checks whether the host in a Sentry DSN can be reached by building that project's store endpoint
 * from the DSN and sending a GET through the injected network manager. A success or auth-error
 * status counts as reachable. An empty DSN, an unparsable project ID, any other status or any
 * exception returns false and is logged.
 */
using Raldevan.Base.Interfaces;
using Raldevan.Interfaces;
using Raldevan.Interfaces.Networking;

namespace Raldevan.Shared.Sentry;

public class SentryConnectivityService : ISentryConnectivityService
{
    private readonly ILogger _logger;
    private readonly INetworkManager _networkManager;

    public SentryConnectivityService(ILogger logger, INetworkManager networkManager)
    {
        _logger = logger;
        _networkManager = networkManager;
    }

    public async Task<bool> CheckConnectivityAsync(string dsn)
    {
        _logger.Debug("SentryConnectivityService: Running Sentry connectivity check.");

        if (string.IsNullOrWhiteSpace(dsn))
        {
            _logger.Debug("Sentry DSN is not configured; cannot perform connectivity check.");
            return false;
        }

        try
        {
            var uri = new Uri(dsn);
            // Extract the project ID from the last path segment of the DSN
            var projectId = uri.Segments.LastOrDefault()?.TrimEnd('/');

            if (string.IsNullOrEmpty(projectId))
            {
                _logger.Error("Could not parse Project ID from Sentry DSN", args: new { uri.DnsSafeHost });
                return false;
            }

            var sentryUri = new Uri($"{uri.Scheme}://{uri.DnsSafeHost}/api/{projectId}/store/");

            var networkResult = await _networkManager.GetAsync(sentryUri);
            // The GET carries no credentials, so an auth-error reply still proves the endpoint
            // answered.
            if (_networkManager.IsSuccessStatusCode(networkResult.StatusCode) || _networkManager.IsAuthErrorStatusCode(networkResult.StatusCode))
            {
                _logger.Debug($"SentryConnectivityService: Successfully verified connectivity to Sentry endpoint at {sentryUri} (StatusCode: {networkResult.StatusCode}).");
                return true;
            }

            _logger.Debug($"SentryConnectivityService: Failed to connect to Sentry endpoint. StatusCode: {networkResult.StatusCode}", args: new { sentryUri, networkResult.StatusCode });
            return false;
        }
        catch (UriFormatException ex)
        {
            var sanitizedDsn = dsn.Contains("@") ? dsn.Substring(dsn.IndexOf("@") + 1) : dsn;
            _logger.Error($"SentryConnectivityService: Invalid DSN format.", ex, args: new { sanitizedDsn });
            return false;
        }
        catch (Exception ex)
        {
            _logger.Error("SentryConnectivityService: Exception during connectivity check.", ex);
            return false;
        }
    }
}
