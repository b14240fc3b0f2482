namespace Raldevan.Interop;

/// <summary>
/// Callback for the WH_KEYBOARD_LL and WH_MOUSE_LL hooks (LowLevelKeyboardProc / LowLevelMouseProc).
/// </summary>
public delegate IntPtr MouseAndKeyboardHookProc(int nCode, IntPtr wParam, IntPtr lParam);
