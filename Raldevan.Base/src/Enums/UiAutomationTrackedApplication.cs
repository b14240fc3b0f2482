/*
 * Each Description differs from its member name, as "WINWORD" for Word; the two Teams members
 * carry separate texts.
 */
using System.ComponentModel;

namespace Raldevan.Base.Enums;

public enum UiAutomationTrackedApplication
{
    [Description("WINWORD")]
    Word,
    [Description("EXCEL")]
    Excel,
    [Description("POWERPNT")]
    PowerPoint,
    [Description("ms-teams")]
    MsTeamsNew,
    [Description("Teams")]
    MsTeamsClassic
}
