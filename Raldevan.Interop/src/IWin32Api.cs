using static Raldevan.Interop.Win32ApiConstants;
using static Raldevan.Interop.Win32ApiEnums;

namespace Raldevan.Interop;

public interface IWin32Api
{
    /// <summary>
    /// Appends an item to the system menu of the window hWnd.
    /// </summary>
    bool AppendMenu(IntPtr hWnd, uint uFlags, int uIDNewItem, string lpNewItem);
    short GetKeyState(int nVirtKey);
    /// <summary>
    /// RegisterApplicationRestart; returns the HRESULT.
    /// </summary>
    int RegApplicationRestart(string commandLine, RestartFlags flags);
    IntPtr GetRegisterPowerSettingNotification(IntPtr hRecipient, ref Guid powerSettingGuid, uint flags);
    bool UnRegisterPowerSettingNotification(IntPtr handle);
    bool IsWindowVisible(IntPtr hWnd);
    bool ShowWindow(IntPtr hWnd, ShowWindowCommands nCmdShow);
    uint SendInput(uint nInputs, Win32Api.INPUT[] pInputs, int cbSize);
    bool SetForegroundWindow(IntPtr hWnd);
    bool FlashWindowEx(ref Win32Api.FLASHWINFO pwfi);
    /// <summary>
    /// Removes stale notification-area icons left behind by processes that were killed.
    /// </summary>
    void CleanTray();
    /// <summary>
    /// Whether Windows considers the window hung (IsHungAppWindow).
    /// </summary>
    bool HungAppWindow(IntPtr hWnd);
    bool SystemParametersInfo(uint uiAction, uint uiParam, out int pvParam, uint fWinIni);
    bool SystemParametersInfo(uint uiAction, uint uiParam, IntPtr pvParam, uint fWinIni);
    IntPtr SetWindowsHookEx(int idHook, MouseAndKeyboardHookProc lpfn, IntPtr hMod, uint dwThreadId);
    IntPtr GetModuleHandle(string lpModuleName);
    bool UnhookWindowsHookEx(IntPtr hhk);
    IntPtr CallNextHookEx(IntPtr hhk, int nCode, IntPtr wParam, IntPtr lParam);
    bool GetLastInputInfo(ref LASTINPUTINFO plii);
}
