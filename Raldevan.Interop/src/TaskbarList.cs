/*
 * Wraps the Windows taskbar COM object to set and clear overlay badges on a window's taskbar
 * button. The first read of MyTaskbarInstance creates an ITaskbarList3 instance, initializes it
 * with HrInit and caches it in a static field. If creation fails, the field stays null and the
 * next read tries again. SetBadge and ClearBadge fetch that instance and do nothing when it is
 * unavailable. COM errors are dropped and other errors go to an optional logger set by SetLogger.
 */
using System.Runtime.InteropServices;
using Raldevan.Base.Interfaces;

#pragma warning disable CA1416

namespace Raldevan.Interop;

public static partial class TaskbarList
{
    /// <summary>
    /// Optional: until SetLogger is called, every logging call here is skipped by the
    /// null-conditional operator.
    /// </summary>
    private static ILogger? _logger;
    public static void SetLogger(ILogger logger) => _logger = logger;

    /// <summary>
    /// Methods are laid out in vtable order, with the inherited ITaskbarList and ITaskbarList2
    /// methods first. For an IUnknown-based interface the runtime calls by slot position, so
    /// reordering or removing a member would send calls to the wrong native method.
    /// </summary>
    [ComImport]
    [Guid("ea1afb91-9e28-4b86-90e9-9e9f8a5eefaf")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface ITaskbarList3
    {
        // ITaskbarList
        void HrInit();
        void AddTab(nint hWnd);
        void DeleteTab(nint hWnd);
        void ActivateTab(nint hWnd);
        void SetActiveAlt(nint hWnd);
        void MarkFullscreenWindow(nint hWnd, int fFullscreen);
        void SetProgressValue(nint hWnd, ulong ullCompleted, ulong ullTotal);
        void SetProgressState(nint hWnd, TBPFLAG tbpFlags);
        void RegisterTab(nint hWndTab, nint hWndMDI);
        void UnregisterTab(nint hWndTab);
        void SetTabOrder(nint hWndTab, nint hWndInsertBefore);
        void SetTabActive(nint hWndTab, nint hWndMDI, uint tbatFlags);
        void ThumbBarAddButtons(nint hWnd, uint cButtons, [MarshalAs(UnmanagedType.LPArray)] THUMBBUTTON[] pButton);
        void ThumbBarUpdateButtons(nint hWnd, uint cButtons, [MarshalAs(UnmanagedType.LPArray)] THUMBBUTTON[] pButton);
        void ThumbBarSetImageList(nint hWnd, nint himl);
        void SetOverlayIcon(nint hWnd, nint hIcon, string pszDescription);
        void SetThumbnailTooltip(nint hWnd, string pszTip);
        void SetThumbnailClip(nint hWnd, nint prcClip);
    }

    internal static ITaskbarList3? MyTaskbarInstance
    {
        get
        {
            // A cached instance is returned as is, so HrInit runs once per successful creation.
            if (_myTaskbarInstance is not null)
                return _myTaskbarInstance;
            try
            {
                // The cast queries the new COM object for ITaskbarList3, and HrInit must succeed
                // before any other method of the interface is used.
                _myTaskbarInstance = (ITaskbarList3) new TaskbarInstance();
                _myTaskbarInstance.HrInit();
            }
            catch (Exception ex)
            {
                _logger?.Debug($"Failed to initialize TaskbarInstance: {ex.Message}", ex);
                // Resetting to null keeps a failed cast or HrInit from leaving a half-initialized
                // object cached, and the next read retries creation.
                _myTaskbarInstance = null;
            }

            return _myTaskbarInstance;
        }
    }

    private static ITaskbarList3? _myTaskbarInstance;

    /// <summary>
    /// Sets or updates the badge overlay icon on the taskbar for the specified window.
    /// </summary>
    /// <param name="windowHandle">The window handle to associate with the badge.</param>
    /// <param name="icon">The icon to display as an overlay.</param>
    /// <param name="description">A description of the overlay icon.</param>
    public static void SetBadge(nint windowHandle, nint icon, string description)
    {
        try
        {
            // Use MyTaskbarInstance to ensure it's properly initialized
            var instance = MyTaskbarInstance;
            // When the taskbar object is unavailable, the call becomes a logged no-op.
            if (instance is null)
            {
                _logger?.Debug("TaskbarInstance is not initialized");
                return;
            }

            instance.SetOverlayIcon(windowHandle, icon, description);
        }
        catch (COMException)
        {
            // Intentionally swallowed: taskbar badge updates are best-effort.
        }
        catch (Exception ex)
        {
            _logger?.Debug("TaskbarList.SetBadge exception", ex);
        }
    }

    /// <summary>
    /// Clears the badge overlay icon from the taskbar for the specified window.
    /// </summary>
    /// <param name="windowHandle">The window handle whose badge should be cleared.</param>
    public static void ClearBadge(nint windowHandle)
    {
        try
        {
            // A zero handle returns before the taskbar object is created.
            if (windowHandle == IntPtr.Zero)
                return;

            // Use MyTaskbarInstance to ensure it's properly initialized
            var instance = MyTaskbarInstance;
            if (instance is null)
            {
                return;
            }

            // A zero icon handle removes any overlay the window currently shows.
            instance.SetOverlayIcon(windowHandle, IntPtr.Zero, "");
        }
        catch (COMException)
        {
            // Intentionally swallowed: taskbar badge updates are best-effort.
        }
        catch (Exception ex)
        {
            _logger?.Debug("TaskbarList.ClearBadge exception", ex);
        }
    }

#pragma warning restore CA1416

    /// <summary>
    /// Progress states for SetProgressState, using the native bit values.
    /// </summary>
    public enum TBPFLAG
    {
        TBPF_NOPROGRESS = 0,
        TBPF_INDETERMINATE = 0x1,
        TBPF_NORMAL = 0x2,
        TBPF_ERROR = 0x4,
        TBPF_PAUSED = 0x8
    }

    /// <summary>
    /// Sequential layout with Unicode strings lets an array of these marshal into the native
    /// records that ThumbBarAddButtons and ThumbBarUpdateButtons take.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 8, CharSet = CharSet.Unicode)]
    public struct THUMBBUTTON
    {
        public THUMBBUTTONMASK dwMask;
        public uint iId;
        public uint iBitmap;
        public nint hIcon;
        /// <summary>
        /// Marshalled as an inline buffer of 259 characters that includes the terminator, so longer
        /// tips are truncated.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 259)]
        public string szTip;
        public THUMBBUTTONFLAGS dwFlags;
    }

    /// <summary>
    /// Bits combined in dwMask to say which THUMBBUTTON fields are valid.
    /// </summary>
    public enum THUMBBUTTONMASK
    {
        THB_BITMAP = 0x1,
        THB_ICON = 0x2,
        THB_TOOLTIP = 0x4,
        THB_FLAGS = 0x8
    }

    public enum THUMBBUTTONFLAGS
    {
        /// <summary>
        /// Enabled is 0, so it is the state when no other flag is set.
        /// </summary>
        THBF_ENABLED = 0,
        THBF_DISABLED = 0x1,
        THBF_DISMISSONCLICK = 0x2,
        THBF_NOBACKGROUND = 0x4,
        THBF_HIDDEN = 0x8,
        THBF_NONINTERACTIVE = 0x10
    }
}
