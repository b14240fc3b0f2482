/*
 * Sends usage telemetry events through a Mixpanel client. Each public method queues a private
 * async method on the thread pool and returns at once; each private method sends one named event
 * carrying a shared set of identifying fields (user id from a feature flag, version, machine name,
 * OS version, local IPv4 address) plus its own event fields. The client is built from a token read
 * from feature flags at construction and is rebuilt only when ApplyFeatures is called. The IP
 * address is looked up once and kept in a field for the life of the instance.
 */
using JetBrains.Annotations;
using Raldevan.Base.Enums;
using Raldevan.Base.Extensions;
using Raldevan.Base.Interfaces;
using Raldevan.Interfaces;
using Mixpanel;
using System.Diagnostics.CodeAnalysis;
using System.Net;
using System.Net.NetworkInformation;

namespace Raldevan.Shared.Mixpanel;

public class MixpanelManager : IMixpanelManager
{
    private const string ClientName = "Raldevan Windows Assistant";
    private const string Domain = "Work";
    private const string Mechanism = "Windows";

    private readonly IVersionInformation _versionNumber;
    private readonly IFeatureManager _featureManager;
    /// <summary>
    /// Not readonly because ApplyFeatures replaces it; events already queued may go through either
    /// the old or the new client.
    /// </summary>
    private MixpanelClient _mixpanelClient;
    /// <summary>
    /// Empty means "not yet looked up"; after the first GetIp call it holds an address or
    /// "unknown".
    /// </summary>
    private string _ipAddress = string.Empty;

    public MixpanelManager(IVersionInformation versionNumber, IFeatureManager featureManager)
    {
        _versionNumber = versionNumber;
        _featureManager = featureManager;
        // The token is read only here and in ApplyFeatures, so flag changes take effect only after
        // ApplyFeatures is called.
        _mixpanelClient = new MixpanelClient(MixpanelToken);
    }

    private string MixpanelToken => _featureManager.GetFlag<string>(Configuration.FeatureManager.FeatureCatalog.Environment.AgentMetricsEndpoint);

    /// <summary>
    /// Read fresh for every event, and sent as both distinct_id and _windowsuser.
    /// </summary>
    private string UserId => _featureManager.GetFlag<string>(Configuration.FeatureManager.FeatureCatalog.User.UserId);

    public void ApplyFeatures()
    {
        _mixpanelClient = new MixpanelClient(MixpanelToken);
    }

    [SuppressMessage("Design", "CA1031:Do not catch general exception types", Justification = "Here for resilience")]
    private async Task<bool> TrackUpTimeAsync(string message)
    {
        // Returns the bool from TrackAsync, but the public wrapper discards it.
        return await _mixpanelClient.TrackAsync("assistant_updates_collection", new
            {
                distinct_id = UserId,
                client = ClientName,
                version = _versionNumber.FullVersionNumber.ToString(),
                computer = Environment.MachineName,
                domain = Domain,
                mechanism = Mechanism,
                message,
                ip = GetIp(),
                osVersion = Environment.OSVersion.VersionString,
                _windowsuser = UserId
            });
    }

    [SuppressMessage("Design", "CA1031:Do not catch general exception types", Justification = "Here for resilience")]
    private async Task<bool> SkipSessionAsync(ISessionItem session, string skipReason)
    {
        // stop is null when the session has no stop time yet.
        return await _mixpanelClient.TrackAsync("assistant_skipped_activity", new
        {
            distinct_id = UserId,
            client = ClientName,
            version = _versionNumber.FullVersionNumber.ToString(),
            computer = Environment.MachineName,
            domain = Domain,
            category = session.Category.ToString(),
            activity = session.Technology,
            mechanism = Mechanism,
            start = session.StartTimeUtc.FormattedDateTime(),
            stop = session.StopTimeUtc?.FormattedDateTime(),
            duration = session.DurationAsString,
            skipReason,
            ip = GetIp(),
            osVersion = Environment.OSVersion.VersionString,
            _windowsuser = UserId
        });
    }

    [SuppressMessage("Design", "CA1031:Do not catch general exception types", Justification = "Here for resilience")]
    private async Task<bool> TrackPerformanceAsync(string actionName, TimeSpan duration)
    {
        // The duration is sent as double milliseconds, so 1.5 seconds becomes 1500.
        return await _mixpanelClient.TrackAsync("assistant_collection_performance", new
        {
            distinct_id = UserId,
            client = ClientName,
            version = _versionNumber.FullVersionNumber.ToString(),
            computer = Environment.MachineName,
            domain = Domain,
            mechanism = Mechanism,
            ip = GetIp(),
            osVersion = Environment.OSVersion.VersionString,
            _windowsuser = UserId,
            action = actionName,
            duration = duration.TotalMilliseconds
        });
    }

    [UsedImplicitly]
    public void TrackUpTime(string message)
    {
        // Nothing awaits the started task or the inner async task, so callers return at once and
        // never see whether the event was sent or failed.
        _= Task.Factory.StartNew(() => TrackUpTimeAsync(message));
    }

    [UsedImplicitly]
    public void SkipSession(ISessionItem session, string skipReason)
    {
        _= Task.Factory.StartNew(() => SkipSessionAsync(session, skipReason));
    }

    [UsedImplicitly]
    public void TrackPerformance(string actionName, TimeSpan duration)
    {
        _ = Task.Factory.StartNew(() => TrackPerformanceAsync(actionName, duration));
    }

    [SuppressMessage("Design", "CA1031:Do not catch general exception types", Justification = "Here for resilience")]
    private string GetIp()
    {
        if (string.IsNullOrEmpty(_ipAddress))
        {
            try
            {
                // Takes the first IPv4 unicast address on an interface that is up and not
                // loopback, in the order GetAllNetworkInterfaces returns them.
                var networkInterfaces = NetworkInterface.GetAllNetworkInterfaces();

                // First, try to find a non-loopback IPv4 address from an operational network interface
                var ipAddress = networkInterfaces
                    .Where(ni => ni.OperationalStatus == OperationalStatus.Up &&
                               ni.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                    .SelectMany(ni => ni.GetIPProperties().UnicastAddresses)
                    .Where(addr => addr.Address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork &&
                                 !IPAddress.IsLoopback(addr.Address))
                    .Select(addr => addr.Address.ToString())
                    .FirstOrDefault();

                // When no such address is found, it falls back to resolving the machine name
                // through DNS; First throws if no IPv4 entry exists, and that case lands in the
                // catch below.
                if (!string.IsNullOrEmpty(ipAddress))
                {
                    _ipAddress = ipAddress;
                }
                else
                {
                    // Fallback: get IP from DNS resolution
                    _ipAddress = Dns.GetHostEntry(Environment.MachineName)
                        .AddressList
                        .First(x => x.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
                        .ToString();
                }
            }
            catch (Exception)
            {
                // A failure caches "unknown" for good, because only an empty field triggers
                // another lookup.
                _ipAddress = "unknown";
            }
        }

        return _ipAddress;
    }
}
