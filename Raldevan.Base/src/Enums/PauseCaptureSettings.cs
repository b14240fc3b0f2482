/*
 * Pause choices whose positive values equal the minutes in their Description, such as Pause1Hour =
 * 60; negative values are special choices with no duration.
 */
using System.ComponentModel;

namespace Raldevan.Base.Enums;

public enum PauseCaptureSettings
{
    [Description("Debug only 30s")]
    ShowSecondHand = -2,
    [Description("5 minutes")]
    Pause5Minutes = 5,
    [Description("15 minutes")]
    Pause15Minutes = 15,
    [Description("30 minutes")]
    Pause30Minutes = 30,
    [Description("1 hour")]
    Pause1Hour = 60,
    [Description("Until midnight")]
    PauseUntilMidnight = -1,
    [Description("Resume capture")]
    ResumeCapture = -3
}
