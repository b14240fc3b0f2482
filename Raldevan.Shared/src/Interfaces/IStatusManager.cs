using System;
using System.Threading.Tasks;
using Raldevan.Base.Events;
using Raldevan.Base.Helpers.Utilities;
using Raldevan.Base.Interfaces;

namespace Raldevan.Interfaces;

/// <summary>
/// The machine's state as the program sees it: connectivity, idle and suspend, the environment
/// and the debug messages.
/// </summary>
public interface IStatusManager
{
    event EventHandler<DebugMessageEventArgs>? OnDebugMessage;
    event EventHandler<DebugCurrentSessionEventArgs>? OnCurrentSessionMessage;
    event EventHandler? ResumingCapture;
    event EventHandler<DebugIdleTimerEventArgs>? OnIdleTimeMessage;
    IRaldevanEnvironment RaldevanEnvironment { get; set; }
    bool CapturePausedByUser { get; set; }
    bool IsInternetConnected();
    Task<bool> ForceCheckConnectivityAsync();
    bool ShouldSuspendCapture();
    void SetupCheckForInternet(CallbackInternetConnected callbackInternetConnected);
    void SendDebugMessage(string message, bool isMemCache = false, object? obj = null);
    void OpenedLid();
    void ClosedLid();
    void ShuttingDown();
    void SessionEnding();
    bool GetAllowDebugWindow();
    void DebugToggleOffline();
    string Manufacturer();
    string WindowsVersion();
    string InternetExplorerVersion();
    string EdgeVersion();
    string ChromeVersion();
    string FirefoxVersion();
    string OutlookVersion();
    string GetTotalMemory();
    string GetCpuInformation();
    object GetAntivirusProducts();
}
