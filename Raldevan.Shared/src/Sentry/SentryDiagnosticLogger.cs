using Raldevan.Base.Interfaces;
using Sentry;
using Sentry.Extensibility;

namespace Raldevan.Shared.Sentry;

/// <summary>
/// Wires the Sentry SDK's internal diagnostic output into our own logger,
/// so SDK-level failures are not silently dropped.
/// </summary>
public class SentryDiagnosticLogger : IDiagnosticLogger
{
    private readonly ILogger _logger;
    private readonly SentryLevel _minLevel;

    public SentryDiagnosticLogger(ILogger logger, SentryLevel minLevel)
    {
        _logger = logger;
        _minLevel = minLevel;
    }

    /// <summary>
    /// Relies on SentryLevel ordering. With minLevel Warning, Warning, Error and Fatal pass and
    /// Debug and Info are dropped.
    /// </summary>
    public bool IsEnabled(SentryLevel level) => level >= _minLevel;

    public void Log(SentryLevel level, string message, Exception? exception = null, params object?[] args)
    {
        if (!IsEnabled(level))
        {
            return;
        }

        // Sentry passes message as a format template with optional args.
        // Guard against malformed format strings from the SDK.
        string formatted;
        try
        {
            // Format only when args exist, so a message with literal braces and no args is never
            // parsed as a template.
            formatted = args is { Length: > 0 } ? string.Format(message, args) : message;
        }
        catch (FormatException)
        {
            formatted = message;
        }

        // SDK warnings go to Debug, not a warning level. Levels not listed here are dropped
        // without output.
        switch (level)
        {
            case SentryLevel.Error:
            case SentryLevel.Fatal:
                // Error and Fatal share one message, so level is passed along to tell them apart.
                _logger.Error("Sentry SDK Error", exception, args: new { formatted, level });
                break;
            case SentryLevel.Warning:
                _logger.Debug("Sentry SDK Warning", exception, args: new { formatted, level });
                break;
            case SentryLevel.Info:
                _logger.Info("Sentry SDK Info", args: new { formatted, level });
                break;
            case SentryLevel.Debug:
                _logger.Debug("Sentry SDK Debug", logSend: false, args: new { formatted, level });
                break;
        }
    }
}
