using System.ComponentModel;

namespace Raldevan.Base.Enums;

/// <summary>
/// Positive values are minutes; negatives are special modes, so code must not treat the value as a
/// duration before checking sign.
/// </summary>
public enum PauseCaptureSettings
{
    [Description("Debug only 30s")]
    Debug30Seconds = -2,
    [Description("5 minutes")]
    FiveMinutes = 5,
    [Description("15 minutes")]
    FifteenMinutes = 15,
    [Description("30 minutes")]
    ThirtyMinutes = 30,
    [Description("1 hour")]
    OneHour = 60,
    [Description("Until midnight")]
    EndOfDay = -1,
    [Description("Resume capture")]
    ResumeCapture = -3
}
