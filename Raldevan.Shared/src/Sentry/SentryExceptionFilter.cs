/*
 * Makes the Sentry SDK discard every exception while the SentryEnabled flag is off. The flag is
 * read on each call, so a change applies without recreating the filter.
 */
using Raldevan.Interfaces;
using static Raldevan.Shared.Configuration.FeatureManager.FeatureCatalog;

#nullable enable

namespace Raldevan.Shared.Sentry;

public class SentryExceptionFilter : global::Sentry.Extensibility.IExceptionFilter
{
    private readonly IFeatureManager _featureManager;

    public SentryExceptionFilter(IFeatureManager featureManager)
    {
        _featureManager = featureManager;
    }

    /// <summary>
    /// Returning true tells the SDK to drop the exception.
    /// </summary>
    public bool Filter(Exception ex)
    {
        if (SentryEnabled)
        {
            return false;
        }

        return true;
    }

    private bool SentryEnabled => _featureManager.GetFlag<bool>(Feature.SentryEnabled);
}
