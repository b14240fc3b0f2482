using OpenTelemetry;
using OpenTelemetry.Exporter;
using OpenTelemetry.Metrics;
using OpenTelemetry.Resources;
using OpenTelemetry.Trace;
using Raldevan.Shared.Configuration.FeatureManager;

namespace Raldevan.Shared.Telemetry
{
    public partial class TelemetryManager
    {
        /// <summary>
        /// Builds the trace and metric providers: this program's activity source, the HTTP client
        /// spans and the exception counter, exported over OTLP to the trace endpoint flag (the
        /// debug exporter as well in the dev environment). Sets state to enabled.
        /// </summary>
        internal void EnableTelemetry()
        {
            lock (_lock)
            {
                if (_otelEnabled)
                {
                    _logger.Debug("OTel already enabled, skipping EnableTelemetry.");
                    return;
                }

                var endpoint = _featureManager.GetFlag<string>(FeatureCatalog.Environment.OpenTelemetryTraceEndpoint);
                var resource = ResourceBuilder.CreateDefault().AddService(ServiceName, serviceVersion: Meter.Version);
                var tracer = Sdk.CreateTracerProviderBuilder()
                    .SetResourceBuilder(resource)
                    .AddSource(ActivitySourceName)
                    .AddHttpClientInstrumentation(ConfigureHttpClientInstrumentation);
                var meter = Sdk.CreateMeterProviderBuilder()
                    .SetResourceBuilder(resource)
                    .AddMeter(Meter.Name);

                if (Uri.TryCreate(endpoint, UriKind.Absolute, out var endpointUri))
                {
                    tracer.AddOtlpExporter(options => options.Endpoint = endpointUri);
                    meter.AddOtlpExporter(options => options.Endpoint = endpointUri);
                }

                if (_raldevanEnvironment?.IsDev == true)
                {
                    tracer.AddProcessor(new SimpleActivityExportProcessor(new DebugActivityExporter()));
                }

                _tracerProvider = tracer.Build();
                _meterProvider = meter.Build();
                _otelEnabled = true;
            }

            _logger.Info("OTel enabled at runtime.");
        }
    }
}
