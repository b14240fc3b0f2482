/*
 * Turns OpenTelemetry tracing and metrics on or off at runtime, based on a feature flag read after
 * sign-in. The constructor subscribes to FeatureFlagsReady, and the handler then calls
 * EnableTelemetry or DisableTelemetryAsync. The volatile _otelEnabled field gates StartActivity
 * and TrackException without locking. The provider fields are swapped under _lock. Dispose
 * unsubscribes from the event and then disables telemetry.
 */
using Raldevan.Base.Interfaces;
using Raldevan.Interfaces;
using Raldevan.Shared.Configuration.FeatureManager;
using OpenTelemetry;
using OpenTelemetry.Exporter;
using OpenTelemetry.Instrumentation.Http;
using OpenTelemetry.Resources;
using OpenTelemetry.Trace;
using System.Diagnostics;
using System.Diagnostics.Metrics;
using OpenTelemetry.Metrics;
using System.Net.Http;
using System.Reflection;

namespace Raldevan.Shared.Telemetry
{
    /// <summary>
    /// Manages OpenTelemetry trace and metrics setup.
    /// </summary>
    public partial class TelemetryManager : ITelemetryManager, IDisposable
    {
        private const string ServiceName = "assistant-win";
        private const string ActivitySourceName = "raldevan.assistant";

        private readonly Raldevan.Base.Interfaces.ILogger _logger;
        private readonly IFeatureManager _featureManager;
        private readonly IRaldevanEnvironment? _raldevanEnvironment;
        private readonly ActivitySource _activitySource;
        private TracerProvider? _tracerProvider = null;
        private MeterProvider? _meterProvider = null;

        /// <summary>
        /// Volatile so StartActivity and TrackException, which read it without the lock, see the
        /// latest value written under _lock.
        /// </summary>
        private volatile bool _otelEnabled = false;
        public ActivitySource ActivitySource => _activitySource;
        private readonly object _lock = new();
        /// <summary>
        /// Static, so it is shared by every instance; its version comes from the assembly, or falls
        /// back to "1.0.0" when the version is null.
        /// </summary>
        public static readonly Meter Meter = new Meter("raldevan.assistant",
            Assembly.GetExecutingAssembly().GetName().Version?.ToString() ?? "1.0.0");
        private static readonly Counter<long> ExceptionCounter = Meter.CreateCounter<long>(
            "exceptions_total", description: "Count of exceptions");

        public TelemetryManager(Raldevan.Base.Interfaces.ILogger logger, IFeatureManager featureManager, IRaldevanEnvironment? raldevanEnvironment = null)
        {
            _logger = logger;
            _featureManager = featureManager;
            _raldevanEnvironment = raldevanEnvironment;
            _activitySource = new ActivitySource(ActivitySourceName);

            // Starts disabled, so telemetry calls return early until flags arrive and enable it.
            _otelEnabled = false;
            // Removed again in Dispose, so the feature manager does not keep calling a disposed
            // instance.
            _featureManager.FeatureFlagsReady += OnFeatureFlagsReady;
        }

        /// <summary>
        /// Handles the FeatureFlagsReady event triggered when user logs in.
        /// Enables or disables OTel according to the OpenTelemetryEnabled flag.
        /// </summary>
        internal void OnFeatureFlagsReady(object? sender, IList<IFeatureSignInResult> signInResults)
        {
            _logger.Debug($"FeatureFlagsReady event received.");
            bool openTelemetryEnabled = _featureManager.GetFlag<bool>(FeatureCatalog.Feature.OpenTelemetryEnabled);
            _logger.Debug($"OpenTelemetryEnabled flag after SignIn = {openTelemetryEnabled}");

            if (openTelemetryEnabled)
            {
                EnableTelemetry();
            }
            else
            {
                // The task is discarded, but DisableTelemetryAsync does all its work before its
                // only await, on an already completed task, so the disable finishes before this
                // handler returns.
                _ = DisableTelemetryAsync();
            }
        }

        /// <summary>
        /// Flushes and disposes OTel resources. Sets state to disabled.
        /// Disposed resources are recreated on the next EnableTelemetry() call.
        /// </summary>
        internal async Task DisableTelemetryAsync()
        {
            TracerProvider? oldTracer;
            MeterProvider? oldMeter;
            // Check lock — if already disabled, return immediately. No allocation, no flush.
            lock (_lock)
            {
                // Makes repeated disables a no-op, for example the flag turning off and then
                // Dispose running.
                if (!_otelEnabled)
                {
                    _logger.Debug("OTel already disabled, skipping DisableTelemetryAsync.");
                    return;
                }

                _logger.Info("Attempting to disable OTel at runtime...");
                // Providers are captured and the fields cleared inside the lock, so the slow flush
                // and dispose run outside it; a concurrent caller then sees the disabled state and
                // returns.
                oldTracer = _tracerProvider;
                oldMeter = _meterProvider;
                _tracerProvider = null;
                _meterProvider = null;
                _otelEnabled = false;
            }
            if (oldTracer != null)
            {
                // Each provider has its own try, so a failure disposing the tracer still lets the
                // meter be flushed and disposed.
                try
                {
                    oldTracer.Dispose();
                    _logger.Debug("OTel TracerProvider disposed during disable.");
                }
                catch (Exception ex)
                {
                    _logger.Error("Exception disposing TracerProvider during OTel disable.", ex);
                }
            }
            if (oldMeter != null)
            {
                try
                {
                    // ForceFlush returns false if it does not finish within 5000 ms; disposal goes
                    // ahead either way.
                    if (!oldMeter.ForceFlush(5_000))
                        _logger.Warn("OTel MeterProvider failed to flush within 5 seconds during disable.");
                    oldMeter.Dispose();
                    _logger.Debug("OTel MeterProvider disposed during disable.");
                }
                catch (Exception ex)
                {
                    _logger.Error("Exception disposing MeterProvider during OTel disable.", ex);
                }
            }
            _logger.Info("OTel disabled at runtime.");
            await Task.CompletedTask; // keeps the method async without needing an actual await on native disposal
        }

        public Activity? StartActivity(string name, ActivityKind kind = ActivityKind.Internal)
        {
            // Callers must handle a null Activity; ActivitySource.StartActivity can also return
            // null when nothing listens to the source.
            if (!_otelEnabled)
                return null;
            return _activitySource.StartActivity(name, kind);
        }

        public void TrackException(Exception exception)
        {
            if (!_otelEnabled) return;
            // Tagged with the short type name, e.g. an InvalidOperationException records
            // type="InvalidOperationException".
            ExceptionCounter.Add(1, new KeyValuePair<string, object?>("type", exception.GetType().Name));
        }

        private string GetServiceName(string? host)
        {
            if (string.IsNullOrEmpty(host)) return "unknown";

            // The prefix checks run before the generic split, so "pipe.a.b" yields "pipe" rather
            // than "a".
            if (host.StartsWith("pipe.")) return "pipe";
            if (host.StartsWith("id.")) return "id";
            if (host.Equals("localhost") || host.Equals("127.0.0.1")) return "local";

            // Takes the next-to-last label: "svc.region.host" splits into three parts and
            // parts[^2] gives "region"; a single-label host such as "intranet" falls through and
            // is returned as is.
            var parts = host.Split('.');
            if (parts.Length >= 2)
            {
                return parts[^2];
            }

            return host;
        }

        private void ConfigureHttpClientInstrumentation(HttpClientTraceInstrumentationOptions o)
        {
            o.EnrichWithHttpRequestMessage = (Activity act, HttpRequestMessage req) =>
            {
                if (req.RequestUri != null)
                {
                    // Each outgoing request is tagged with a short service name derived from its
                    // URI host.
                    act.SetTag("peer.service", GetServiceName(req.RequestUri.Host));
                }
            };
            o.EnrichWithException = (Activity act, Exception ex) =>
            {
                // An exception that was never thrown has a null StackTrace, so the tag is only
                // added when one exists.
                if (ex.StackTrace != null)
                {
                    act.SetTag("exception.stack_trace", ex.StackTrace);
                }
            };
        }

        public void Dispose()
        {
            _logger.Debug("Disposing TelemetryManager...");
            _featureManager.FeatureFlagsReady -= OnFeatureFlagsReady;
            // Since the returned task is already complete, GetResult does not block for long; all
            // flushing has happened synchronously inside the call.
            DisableTelemetryAsync().ConfigureAwait(false).GetAwaiter().GetResult();
            GC.SuppressFinalize(this);
            _logger.Debug("TelemetryManager disposed.");
        }
    }
}
