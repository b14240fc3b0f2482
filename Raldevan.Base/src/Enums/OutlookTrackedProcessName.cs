/*
 * Two process names that share the Description text "Outlook".
 */
using System.ComponentModel;

namespace Raldevan.Base.Enums;

public enum OutlookTrackedProcessName
{
    [Description("Outlook")]
    OUTLOOK,
    [Description("Outlook")]
    olk
}
