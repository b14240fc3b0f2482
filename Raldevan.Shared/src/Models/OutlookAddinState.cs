using System;
namespace Raldevan.Shared.Models
{
    /// <summary>
    /// Outlook add-in enabled state enumeration (read-only status)
    /// </summary>
    public enum OutlookAddinEnabledState
    {
        Disabled,
        Enabled,
        SoftDisabled
    }

    /// <summary>
    /// Outlook load behavior flags (can be combined)
    /// </summary>
    [Flags]
    public enum OutlookLoadBehaviorFlags
    {
        /// <summary>
        /// HasFlag(None) is always true, so compare to zero instead.
        /// </summary>
        None = 0,
        Connected = 1,
        LoadAtStartup = 2,
        /// <summary>
        /// No member uses 4, so values combine bitwise; for example, Connected plus LoadAtStartup
        /// is 3.
        /// </summary>
        LoadOnDemand = 8,
        LoadFirstTimeThenOnDemand = 16
    }

    /// <summary>
    /// Outlook add-in type
    /// </summary>
    public enum OutlookAddinType
    {
        COM,
        VSTO
    }
}
