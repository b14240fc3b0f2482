/*
 * Web capture targets with display names in Description; Unknown is 0 and so is the default value.
 */
using System.ComponentModel;

namespace Raldevan.Base.Enums;

public enum L2WebCaptureType
{
    [Description("Unknown")]
    Unknown,
    [Description("QuickBooks")]
    Quickbooks,
    [Description("Westlaw")]
    Westlaw,
    [Description("Bill")]
    Bill,
    [Description("Divvy")]
    Divvy,
    [Description("Skyward")]
    Skyward
}
