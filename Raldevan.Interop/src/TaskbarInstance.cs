using System.Runtime.InteropServices;

namespace Raldevan.Interop;

public static partial class TaskbarList
{
    /// <summary>
    /// The shell's TaskbarList coclass; creating it fails where there is no Windows shell, which
    /// MyTaskbarInstance catches.
    /// </summary>
    [ComImport]
    [Guid("56FDF344-FD6D-11d0-958A-006097C9A090")]
    [ClassInterface(ClassInterfaceType.None)]
    private class TaskbarInstance
    {
    }
}
