/*
 * Installation kinds whose Description attributes carry lowercase labels, such as "msix" for MSIX.
 */
using System.ComponentModel;

namespace Raldevan.Base.Enums;

public enum InstallationType
{
    [Description("debug")]
    Debug,
    [Description("msix")]
    MSIX,
    [Description("appx")]
    Appx,
    [Description("msi")]
    Msi
}
