/*
 * Runs the sign-in window that starts, and on failure keeps retrying, the user's session, then
 * starts activity tracking. Once its window handle exists, the form tries a silent sign-in from
 * stored credentials. If that is not possible, it falls back to an offline sign-in from the local
 * database, or it waits for the user or the network. Each sign-in path updates one status label,
 * logs system diagnostics on a background task and may register the process for restart. Window
 * messages for power, lid and session-end events go to the status manager. A lock coordinates the
 * hidden "recovery" startup with disposal.
 */
using Raldevan.Assistant.Extensions;
using Raldevan.Assistant.Properties;
using Raldevan.Base.Enums;
using Raldevan.Base.Events;
using Raldevan.Base.Helpers.Utilities;
using Raldevan.Base.Interfaces;
using Raldevan.CaptureManager.ApplicationSpecific.Outlook;
using Raldevan.Interfaces;
using Raldevan.Interop;
using Raldevan.Shared.Configuration.FeatureManager;
using Raldevan.Shared.Models;
using System.ComponentModel;
using System.Runtime.InteropServices;
using static Raldevan.Interop.Win32ApiConstants;
using static Raldevan.Interop.Win32ApiEnums;
using FeatureManager = Raldevan.Shared.Configuration.FeatureManager;
using NavigateEventArgs = Raldevan.Base.Events.NavigateEventArgs;

namespace Raldevan.Assistant.Forms;
public class LoginForm : BaseForm, Interfaces.Views.ILoginFormView
{
    #region Fields

    private readonly IUserManager _userManager;
    private readonly IAuth0Client _auth0Client;
    private readonly Base.Interfaces.ITokenVault _tokenVault;
    private readonly IWin32Api _win32Api;
    private readonly IStatusManager _statusManager;
    private readonly ICaptureManager _captureManager;
    private readonly IInstallManager _installManager;
    private readonly IAssistantServiceManager _assistantServiceManager;
    private readonly IFeatureManager _featureManager;
    /// <summary>
    /// Null until the first lid notification arrives, so the first reading only records a state and
    /// raises no lid event.
    /// </summary>
    private bool? _previousLidState;
    /// <summary>
    /// Handle from the power-setting registration made when the window handle is created;
    /// DestroyHandle passes it back to unregister.
    /// </summary>
    private nint _lidSwitchNotifyHandle = IntPtr.Zero;
    private readonly INotificationsManager _notificationsManager;
    /// <summary>
    /// Replaced by a fresh one-shot timer each time a sign-in fails for lack of internet;
    /// TrySignInAsync stops it first, so a retry and a manual click do not overlap.
    /// </summary>
    private System.Timers.Timer? _loginRetryTimer;
    /// <summary>
    /// Guards _isCreatingHandle and _disposePending together, so Dispose and SetVisibleCore see a
    /// consistent pair when disposal arrives while the hidden handle is being created.
    /// </summary>
    private readonly object _handleCreationLock = new();
    /// <summary>
    /// False when the command line contains "/forcelogin"; it then makes OnHandleCreated log out
    /// first and is passed negated to LoginAsync.
    /// </summary>
    private readonly bool _autoLogin;
    /// <summary>
    /// Set from "/recovery" on the command line, and cleared once the hidden startup in
    /// SetVisibleCore, or the offline path, has run.
    /// </summary>
    private bool _recoveryMode;
    private volatile bool _isCreatingHandle;
    private volatile bool _disposePending;

    #endregion

    #region Constructors

    public LoginForm(ILogger logger, IUserManager userManager, IAuth0Client auth0Client, IMixpanelManager mixpanelManager, ITokenVault tokenVault, IWin32Api win32Api, IStatusManager statusManager, ICaptureManager captureManager, IAssistantServiceManager assistantServiceManager, IInstallManager installManager, IFeatureManager featureManager, INotificationsManager notificationsManager, Interop.IStaThreadManager staThreadManager)
        : base(statusManager, logger, staThreadManager)
    {
        _auth0Client = auth0Client;
        _tokenVault = tokenVault;
        _win32Api = win32Api;
        _statusManager = statusManager;
        _captureManager = captureManager;
        _assistantServiceManager = assistantServiceManager;
        _userManager = userManager;
        _notificationsManager = notificationsManager;
        _installManager = installManager;
        _featureManager = featureManager;

        // Initialize retry timer to check for internet connection every 5 seconds
        _loginRetryTimer = new System.Timers.Timer(5000);

        InitializeComponent();

        // Track app startup
        mixpanelManager.TrackUpTime("Application Started");

        // Contains checks the whole command line as one string, case-insensitively, so the switch
        // matches wherever it appears.
        _autoLogin = !System.Environment.CommandLine.Contains("/forcelogin", StringComparison.CurrentCultureIgnoreCase);
        _recoveryMode = System.Environment.CommandLine.Contains("/recovery", StringComparison.CurrentCultureIgnoreCase);
    }

    /// <summary>
    /// Sets up only the designer components; every service field stays null and the base gets null
    /// logger and thread manager.
    /// </summary>
    public LoginForm(IStatusManager statusManager)
        : base(statusManager, null!, null!)
    {
        InitializeComponent();
    }
    #endregion

    #region Events
    /// <summary>
    /// Repaints the separator line and both images, then reapplies the taskbar badge, on every
    /// paint.
    /// </summary>
    private void LoginForm_Paint(object? sender, PaintEventArgs e)
    {
        this.DrawLine(e);

        // Add splash graphic
        try
        {
            // Each image has its own try block, so a failure to draw one still lets the other
            // image and the badge be drawn.
            var imageSize = this.CalculateScaledPoint(168, 168);
            this.DrawImage(e, Resources.MainLogo, this.CalculateScaledPoint(150, 50), imageSize.X, imageSize.Y);
        }
        catch { }

        // Add flower badge
        try
        {
            var imageSize = this.CalculateScaledPoint(409, 182);
            this.DrawImage(e, Resources.FlowerLogo, this.CalculateScaledPoint(41, 445), imageSize.X, imageSize.Y);
        }
        catch { }

        ShowNotLoggedInBadge(this.Handle);
    }

    /// <summary>
    /// Timer callbacks arrive on a pool thread, so the click handler is posted to the UI thread
    /// with BeginInvoke, because TrySignInAsync updates controls.
    /// </summary>
    private void Auto_Login_Retry_EventHandler(Object? sender, System.Timers.ElapsedEventArgs e)
    {
        if (this.InvokeRequired)
        {
            this.BeginInvoke(new Action<Object?, EventArgs>(buttonSignInSSO_Click), this, e);
        }
    }

    /// <summary>
    /// The handler is async void, so any exception is swallowed here rather than left to escape
    /// onto the UI thread.
    /// </summary>
    private async void buttonSignInSSO_Click(object? sender, EventArgs e)
    {
        try
        {
            // Now use the IAuth0Client abstraction
            await TrySignInAsync();
        }
        catch { }
    }

    /// <summary>
    /// Either refreshes silently or runs the interactive login, and reports the outcome through the
    /// status label. For example, a "Login failed - No internet" error shows an orange waiting
    /// message and arms a 5-second one-shot retry. Any other error, or an exception, ends in red
    /// text unless the error is "UserCancel".
    /// </summary>
    private async Task TrySignInAsync()
    {
        string errorText = "";

        // Stopping the timer first keeps a pending retry from firing while this attempt is still
        // running.
        _loginRetryTimer!.Stop();

        try
        {
            buttonSignInSSO.Enabled = false;
            labelSigninStatusText.Visible = true;
            labelSigninStatusText.ForeColor = Color.White;
            labelSigninStatusText.Text = "Logging in...";

            bool tryRefreshToken = false;
            // Attempt to sign in silently if possible
            if (_userManager.CurrentUser != null && _tokenVault.HasRefreshToken)
            {
                tryRefreshToken = true;
            }

            // A known user with a stored refresh token skips the interactive login; the null
            // result is what SignInWithLoginResultAsync later logs as "Auto Login".
            if (tryRefreshToken)
            {
                await SignInWithLoginResultAsync(null!);
                return;
            }

            // Measures how long the interactive login takes; the duration goes into the success
            // log in milliseconds.
            DateTime authStartTime = DateTime.UtcNow;
            var loginResult = await _auth0Client.LoginAsync(_userManager.CurrentUser!, !_autoLogin);
            TimeSpan authDuration = DateTime.UtcNow - authStartTime;

            if (loginResult.IsError)
            {
                errorText = loginResult.Error;
                _logger?.LogDebugInfo($"Login loginResult.IsError: {errorText}");

                if (errorText == "Login failed - No internet")
                {
                    // switch to orange waiting for internet
                    labelSigninStatusText.ForeColor = Color.Orange;
                    labelSigninStatusText.Text = "Waiting for network connection...";

                    _loginRetryTimer?.Dispose();
                    _loginRetryTimer = new System.Timers.Timer(5000);
                    _loginRetryTimer.Elapsed += new System.Timers.ElapsedEventHandler(Auto_Login_Retry_EventHandler);
                    _loginRetryTimer.AutoReset = false; // one shot timer
                    _loginRetryTimer.Start();

                    // Clearing the text stops the finally block from overwriting the orange
                    // waiting message with a red error.
                    errorText = "";
                }
                else
                {
                    // The finally block still runs after this return and shows the error text in
                    // red.
                    return;
                }
            }
            else
            {
                await SignInWithLoginResultAsync(loginResult, (int)authDuration.TotalMilliseconds);
            }
        }
        catch (Exception ex)
        {
            errorText = ex.Message;
            _logger?.Error(
                errorText,
                ex,
                customProperties: new
                {
                    Manufacturer = _statusManager.Manufacturer(),
                    InstallType = _installManager.GetInstallationType()
                });
            _logger?.LogDebugInfo($"Login failed exception: {errorText}");
        }
        finally
        {
            // Runs on every exit path, so the button is re-enabled even after a refresh, an early
            // return or an exception.
            buttonSignInSSO.Enabled = true;

            if (!string.IsNullOrEmpty(errorText) && errorText != "UserCancel")
            {
                labelSigninStatusText.Text = errorText;
                labelSigninStatusText.ForeColor = Color.Red;
                _logger?.Error(
                    $"Login failed: {errorText}",
                    customProperties: new
                    {
                        Manufacturer = _statusManager.Manufacturer(),
                        InstallType = _installManager.GetInstallationType()
                    });
                _logger?.LogDebugInfo($"Login failed: {errorText}");
            }
        }
    }

    /// <summary>
    /// Hands the login result, which is null on the refresh path, to the user manager, then pings
    /// the service. It then logs diagnostics, and registers for an application restart only while
    /// the Monitor feature flag is off.
    /// </summary>
    private async Task SignInWithLoginResultAsync(IdentityModel.OidcClient.LoginResult loginResult, int authDuration = 0)
    {
        labelSigninStatusText.Text = "Loading Settings...";
        labelSigninStatusText.ForeColor = Color.White;
        await _userManager.ProcessLoginResponse(loginResult!);
        await AssistantPingsAsync();

        // Log login success (both auto and manual) with system information
        LogLoginSystemInfo(
            $"Login Success: {(loginResult == null ? "Auto Login" : "User clicked login")}",
            authDuration);

        if (!IsMonitorEnabled)
        {
            // With EnableHiddenRecovery on, the restart argument is "/recovery", which the
            // constructor reads to start the next instance hidden.
            _win32Api.RegApplicationRestart(this.EnableHiddenRecovery ? "/recovery" : string.Empty, RestartFlags.NONE);
        }
    }
    #endregion

    /// <summary>
    /// Only exceptions thrown before the task is returned are absorbed here; a fault inside the
    /// returned task reaches the caller when it awaits it.
    /// </summary>
    private Task AssistantPingsAsync()
    {
        try
        {
            return _assistantServiceManager.AssistantPingsAsync();
        }
        catch
        {
            // not overly important if an error occurs
        }
        return Task.CompletedTask;
    }

    #region Overrides

    /// <summary>
    /// Drives startup: it registers callbacks, then picks between online and offline sign-in.
    /// Online needs internet, a user restored from the vault and a positive TryLoggedInAsync,
    /// checked in that order and stopping at the first false. Anything else shows the form after an
    /// offline attempt.
    /// </summary>
    protected override async void OnHandleCreated(EventArgs e)
    {
        try
        {
            // The base call must come first, so the handle is valid for the power-setting
            // registration that follows.
            base.OnHandleCreated(e);

            SetupStatusManager();
            RegisterForPowerNotifications();

            labelSigninStatusText.Visible = false;

            if (!_autoLogin)
            {
                // With /forcelogin, the stored session is logged out before any automatic sign-in
                // is tried.
                var logoutResult = await _auth0Client.LogoutAsync(this._userManager.CurrentUser);
                _userManager.ProcessLogoutResponse(logoutResult, false);
            }

            bool shouldTryLogin = _statusManager.IsInternetConnected() && _userManager.InitUserFromVault();
            if (shouldTryLogin)
            {
                shouldTryLogin = await _auth0Client.TryLoggedInAsync(_userManager.CurrentUser!, false);
            }

            if (shouldTryLogin)
            {
                await TrySignInAsync();
            }
            else
            {
                _notificationsManager!.SendNotification("Sign in to Raldevan to power your timekeeping.");
                await TryOfflineSignInAsync();
                // Cleared before Show, so SetVisibleCore takes its normal branch and the window
                // actually appears.
                _recoveryMode = false;
                Show();
            }
        }
        catch (Exception ex)
        {
            _logger?.Error("Failed to initialize login form during OnHandleCreated", ex);
        }
    }

    /// <summary>
    /// Hands the status manager a callback that it can call from any thread to query connectivity.
    /// </summary>
    private void SetupStatusManager() =>
        _statusManager.SetupCheckForInternet(new CallbackInternetConnected(this.CheckInternet));

    /// <summary>
    /// Re-enters itself on the UI thread through Invoke when called from another thread. It returns
    /// true only when the current connection profile reports InternetAccess. A missing profile
    /// compares null with InternetAccess and yields false, as does any exception.
    /// </summary>
    private bool CheckInternet()
    {
        if (this.InvokeRequired)
        {
            return this.Invoke<bool>(new Func<bool>(CheckInternet));
        }

        try
        {
            var connect = Windows.Networking.Connectivity.NetworkInformation.GetInternetConnectionProfile();

            return connect?.GetNetworkConnectivityLevel() == Windows.Networking.Connectivity.NetworkConnectivityLevel.InternetAccess;
        }
        catch (Exception ex)
        {
            _logger?.Error("Failed to check internet connection IsInternetConnectedV1", ex);
        }
        return false;
    }

    /// <summary>
    /// Does nothing when there is no user or when both access and refresh tokens exist; otherwise
    /// it shows the orange prompt.
    /// </summary>
    public void SetLoggedOutStatus()
    {
        if (_userManager.CurrentUser == null || _tokenVault.HasAccessAndRefreshToken)
        {
            return;
        }

        labelSigninStatusText.Visible = true;
        labelSigninStatusText.ForeColor = Color.Orange;
        labelSigninStatusText.Text = "Please sign in to post your activities...";
    }

    /// <summary>
    /// Restores the user from the local database without the network. Success shows the logged-out
    /// prompt if the tokens are missing, logs and may register for restart, then starts tracking.
    /// Failure asks for one online login.
    /// </summary>
    private async Task TryOfflineSignInAsync()
    {
        var result = _userManager.InitUserFromDataBase();

        if (result)
        {
            SetLoggedOutStatus();
            LogLoginSystemInfo("Offline Login");

            if (!IsMonitorEnabled)
            {
                _win32Api.RegApplicationRestart(this.EnableHiddenRecovery ? "/recovery" : string.Empty, RestartFlags.NONE);
            }

            await _captureManager.StartTrackingAsync();
        }
        else
        {
            labelSigninStatusText.Visible = true;
            labelSigninStatusText.ForeColor = Color.Red;
            labelSigninStatusText.Text = "Please login once, to enable offline mode.";
        }
    }

    /// <summary>
    /// Subscribes this window to lid-switch state changes; they arrive as WM_POWERBROADCAST
    /// messages handled in WndProc.
    /// </summary>
    private void RegisterForPowerNotifications() => _lidSwitchNotifyHandle = _win32Api.GetRegisterPowerSettingNotification(Handle, ref GUID_LIDSWITCH_STATE_CHANGE, 0);

    /// <summary>
    /// Only inspects the power and session-end messages and always passes every message on to the
    /// base form.
    /// </summary>
    protected override void WndProc(ref Message m)
    {
        switch (m.Msg)
        {
            case Win32Api.WM_POWERBROADCAST:
                OnPowerBroadcast(m.WParam, m.LParam);
                break;
            case Win32Api.WM_QUERYENDSESSION:
                _statusManager.SessionEnding();
                break;
            case Win32Api.WM_ENDSESSION:
                _statusManager.ShuttingDown();
                break;
        }

        base.WndProc(ref m);
    }

    protected override void DestroyHandle()
    {
        // Unregisters before the base call destroys the window that the registration targets.
        _win32Api.UnRegisterPowerSettingNotification(_lidSwitchNotifyHandle);

        base.DestroyHandle();
    }

    /// <summary>
    /// Reads the POWERBROADCAST_SETTING that lParam points to, and treats non-zero Data as lid
    /// open. For example, with the state null a first "open" is only recorded. A later "closed"
    /// matches previous true equal to !false and raises ClosedLid. A repeated "closed" raises
    /// nothing.
    /// </summary>
    private void OnPowerBroadcast(IntPtr wParam, IntPtr lParam)
    {
        if ((int)wParam == Win32Api.PBT_POWERSETTINGCHANGE)
        {
            try
            {
                POWERBROADCAST_SETTING ps = (POWERBROADCAST_SETTING)Marshal.PtrToStructure(lParam, typeof(POWERBROADCAST_SETTING))!;
                if (ps.PowerSetting == GUID_LIDSWITCH_STATE_CHANGE)
                {
                    var IsLidOpen = ps.Data != 0;
                    if (_previousLidState == !IsLidOpen)
                    {
                        LidStatusChanged(IsLidOpen);
                    }
                    _previousLidState = IsLidOpen;
                }
            }
            catch
            {
                // do nothing
            }
        }
    }

    private void LidStatusChanged(bool isLidOpen)
    {
        if (isLidOpen)
        {
            _statusManager.OpenedLid();
        }
        else
        {
            _statusManager.ClosedLid();
        }
    }

    /// <summary>
    /// In recovery mode, it creates the handle so OnHandleCreated and its sign-in run, then passes
    /// the negated _recoveryMode to the base, which is false while the flag is still set, and
    /// clears the flag. Showing the form again later goes through the base method.
    /// </summary>
    protected override void SetVisibleCore(bool value)
    {
        if (this._recoveryMode)
        {
            if (!this.IsHandleCreated && value)
            {
                lock (_handleCreationLock)
                {
                    _isCreatingHandle = true;
                }
                // Copied inside the lock so the decision to dispose uses the value that was
                // current when creation finished.
                bool disposePending;
                try
                {
                    this.CreateHandle();
                }
                finally
                {
                    lock (_handleCreationLock)
                    {
                        _isCreatingHandle = false;
                        disposePending = _disposePending;
                    }
                }
                // A Dispose that arrived during CreateHandle was deferred, so it is carried out
                // here, once creation is complete.
                if (disposePending)
                {
                    this.Dispose();
                    return;
                }
            }

            base.SetVisibleCore(!_recoveryMode);
            _recoveryMode = false;
        }
        else
        {
            base.SetVisibleCore(value);
        }
    }

    /// <summary>
    /// Sets a "busy" taskbar badge with a tooltip. The HICON from GetHicon is a native handle that
    /// Icon.FromHandle does not own, so the finally block releases it with DestroyIcon. Failures
    /// are ignored.
    /// </summary>
    private void ShowNotLoggedInBadge(nint windowHandle)
    {
        try
        {
            using System.Drawing.Bitmap? badgeBitmap = Resources.busy;
            if (badgeBitmap == null)
            {
                return;
            }

            nint hIcon = badgeBitmap.GetHicon();
            try
            {
                System.Drawing.Icon icon = System.Drawing.Icon.FromHandle(hIcon);

                Raldevan.Interop.TaskbarList.SetBadge(windowHandle, icon.Handle, "Login to capture your work");
            }
            finally
            {
                DestroyIcon(hIcon);
            }
        }
        catch
        {
            // do nothing, this is optional
        }
    }

    [DllImport("user32.dll")]
    private static extern bool DestroyIcon(nint hIcon);

    public void ClearStatusText()
    {
        labelSigninStatusText.Text = string.Empty;
    }

    /// <summary>
    /// An empty or null message hides the label. Otherwise, for example, ("No network", true) shows
    /// orange text, and the same message with false shows red.
    /// </summary>
    public void SetLoginMessage(string message, bool isNetworkError = false)
    {
        if (string.IsNullOrEmpty(message))
        {
            labelSigninStatusText.Visible = false;
        }
        else
        {
            labelSigninStatusText.Visible = true;
            labelSigninStatusText.Text = message;
            labelSigninStatusText.ForeColor = isNetworkError ? Color.Orange : Color.Red;
        }
    }

    #region UI Focus Management
    /// <summary>
    /// Each of these flags is read from the feature manager at every access, so a changed flag
    /// takes effect on the next call.
    /// </summary>
    private bool EnableLoginForceSetForegroundWindow =>
        _featureManager.GetFlag<bool>(FeatureManager.FeatureCatalog.Feature.EnableLoginForceSetForegroundWindow);
    private bool IsMonitorEnabled => _featureManager.GetFlag<bool>(FeatureManager.FeatureCatalog.Monitor.Enabled);
    private bool EnableHiddenRecovery => _featureManager.GetFlag<bool>(FeatureManager.FeatureCatalog.Feature.EnableHiddenRecovery);
    /// <summary>
    /// Shows the window if it is hidden, then synthesizes an Alt press and release through
    /// SendInput before calling SetForegroundWindow. Windows may refuse foreground changes from a
    /// process that did not receive the last input. SetForegroundWindow is tried once more if
    /// anything throws.
    /// </summary>
    private void ForceSetForegroundWindow(IntPtr hWnd)
    {
        try
        {
            if (!_win32Api.IsWindowVisible(hWnd))
            {
                _win32Api.ShowWindow(hWnd, ShowWindowCommands.SW_SHOW);
            }

            var inputs = new Win32Api.INPUT[2];

            // Press Alt key down
            inputs[0].type = InputType.INPUT_KEYBOARD;
            inputs[0].u.ki.wVk = VirtualKeyCode.VK_MENU;
            inputs[0].u.ki.wScan = 0;
            inputs[0].u.ki.dwFlags = KeyboardEventFlags.NONE;
            inputs[0].u.ki.time = 0;
            inputs[0].u.ki.dwExtraInfo = UIntPtr.Zero;

            // Press Alt key up
            inputs[1].type = InputType.INPUT_KEYBOARD;
            inputs[1].u.ki.wVk = VirtualKeyCode.VK_MENU;
            inputs[1].u.ki.wScan = 0;
            inputs[1].u.ki.dwFlags = KeyboardEventFlags.KEYEVENTF_KEYUP;
            inputs[1].u.ki.time = 0;
            inputs[1].u.ki.dwExtraInfo = UIntPtr.Zero;

            _win32Api.SendInput(2, inputs, Marshal.SizeOf(typeof(Win32Api.INPUT)));
            _win32Api.SetForegroundWindow(hWnd);
            _logger?.Debug("Successfully forced login form to foreground for time-tracking application");
        }
        catch (Exception ex)
        {
            _logger?.Error($"Error forcing window to foreground: {ex.Message}", ex);
            _win32Api.SetForegroundWindow(hWnd);
        }
    }

    /// <summary>
    /// Flashes the caption and taskbar button five times, at the default rate of a zero timeout.
    /// With FLASHW_TIMERNOFG, the flashing keeps going until the window comes to the foreground.
    /// </summary>
    private void FlashWindow()
    {
        try
        {
            var flashInfo = new Win32Api.FLASHWINFO
            {
                cbSize = (uint)Marshal.SizeOf(typeof(Win32Api.FLASHWINFO)),
                hwnd = this.Handle,
                dwFlags = (uint)(Win32Api.FLASHW_CAPTION | Win32Api.FLASHW_TRAY |
                            Win32Api.FLASHW_TIMERNOFG |
                            Win32Api.FLASHW_TIMER),
                uCount = 5,
                dwTimeout = 0
            };
            _win32Api.FlashWindowEx(ref flashInfo);
        }
        catch (Exception ex)
        {
            _logger?.Error($"Error flashing login window: {ex.Message}", ex);
        }
    }

    /// <summary>
    /// Alt+P is consumed here and raises navigation to the HardwareReset view; any other key goes
    /// to the base form.
    /// </summary>
    protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
    {
        // Alt+P shortcut navigates to the hardware reset view
        if (keyData == (Keys.Alt | Keys.P))
        {
            NavigateToEvent.Navigate(new NavigateEventArgs(Views.HardwareReset));
            return true;
        }

        return base.ProcessCmdKey(ref msg, keyData);
    }
    #endregion
    /// <summary>
    /// The EnableLoginForceSetForegroundWindow flag picks the forced path or a plain
    /// SetForegroundWindow, and the window is flashed either way.
    /// </summary>
    protected override void BringToForeground()
    {
        try
        {
            if (this.EnableLoginForceSetForegroundWindow)
            {
                this.ForceSetForegroundWindow(this.Handle);
            }
            else
            {
                this._win32Api.SetForegroundWindow(this.Handle);
            }
            this.FlashWindow();
        }
        catch (Exception ex)
        {
            _logger?.Error($"Error bringing login form to foreground: {ex.Message}", ex);
        }
    }

    // Override the Show method to ensure window is in foreground
    public new void Show()
    {
        base.Show();
        this.BringToForeground();
    }

    #endregion

    #region Login Diagnostics

    /// <summary>
    /// Logs system information during login process for troubleshooting connectivity issues.
    /// Collects Outlook addin and crash data in background to avoid UI blocking.
    /// </summary>
    /// <param name="message">Log message to include</param>
    /// <param name="authDuration">Time taken to authenticate</param>
    private void LogLoginSystemInfo(string message, int? authDuration = null)
    {
        // Task.Run keeps the add-in and crash enumeration off the UI thread. If that enumeration
        // throws, a reduced record is logged in which each system value comes from SafeCall, so
        // one failing getter yields null instead of losing the whole entry.
        Task.Run(() =>
        {
            try
            {
                try
                {
                    // Background-thread enumeration - does not block UI
                    var outlookAddinRecord = OutlookAddinEnumerator.EnumerateForLogging();
                    // The lookback window in hours comes from a feature flag and limits which
                    // crash records are collected.
                    var crashLookbackHours = _featureManager.GetFlag<int>(FeatureManager.FeatureCatalog.Automation.OutlookCrashLookbackHours);
                    var outlookCrashRecord = OutlookCrashEnumerator.EnumerateForLogging(crashLookbackHours);

                    _logger?.Info(
                        message,
                        customProperties: new
                        {
                            AuthDuration = authDuration,
                            Manufacturer = _statusManager.Manufacturer(),
                            InstallType = _installManager.GetInstallationType(),
                            WindowsVersion = _statusManager.WindowsVersion(),
                            OutlookVersion = _statusManager.OutlookVersion(),
                            InternetExplorerVersion = _statusManager.InternetExplorerVersion(),
                            ChromeVersion = _statusManager.ChromeVersion(),
                            EdgeVersion = _statusManager.EdgeVersion(),
                            FirefoxVersion = _statusManager.FirefoxVersion(),
                            TotalMemory = _statusManager.GetTotalMemory(),
                            CpuInformation = _statusManager.GetCpuInformation(),
                            IsRecoveryMode = System.Environment.CommandLine.Contains("/recovery", StringComparison.CurrentCultureIgnoreCase),
                            Security = new
                            {
                                PolicySnapshot = OutlookGuard.GetSecurityPolicySnapshot(),
                                Antivirus = _statusManager.GetAntivirusProducts()
                            },
                            Addins = new
                            {
                                ElapsedMs = outlookAddinRecord.ElapsedMilliseconds,
                                Count = outlookAddinRecord.AddinsCount,
                                Details = outlookAddinRecord.Addins.Select(addin => new
                                {
                                    ProgId = addin.ProgId,
                                    Name = addin.Name,
                                    Type = addin.Type.ToString(),
                                    Version = addin.Version,
                                    Enabled = addin.EnabledState.ToString(),
                                    LoadBehavior = addin.LoadBehaviorDescription,
                                    DllPath = addin.DllPath,
                                    Source = addin.Source
                                }).ToList(),
                                Errors = outlookAddinRecord.Errors.Count > 0 ? outlookAddinRecord.Errors : null
                            },
                            CrashDiagnostics = new
                            {
                                LookbackHours = outlookCrashRecord.LookbackHours,
                                Count = outlookCrashRecord.CrashCount,
                                ElapsedMs = outlookCrashRecord.ElapsedMilliseconds,
                                Details = outlookCrashRecord.Crashes.Select(crash => new
                                {
                                    CrashTime = crash.CrashTime,
                                    ExceptionCode = crash.ExceptionCode,
                                    FaultingModule = crash.FaultingModule,
                                    OutlookVersion = crash.OutlookVersion
                                }).ToList(),
                                Error = outlookCrashRecord.Error
                            }
                        });
                }
                catch (Exception ex)
                {
                    // Background-thread: Fallback logging without addin data. Not crucial to include this data.
                    try
                    {
                        // The add-in and crash sections are replaced with the enumeration
                        // exception's message, so the entry still shows why they are missing.
                        _logger?.Info(message, customProperties: new
                        {
                            AuthDuration = authDuration,
                            Manufacturer = SafeCall(() => _statusManager.Manufacturer()),
                            InstallType = SafeCall(() => _installManager.GetInstallationType()),
                            WindowsVersion = SafeCall(() => _statusManager.WindowsVersion()),
                            OutlookVersion = SafeCall(() => _statusManager.OutlookVersion()),
                            InternetExplorerVersion = SafeCall(() => _statusManager.InternetExplorerVersion()),
                            ChromeVersion = SafeCall(() => _statusManager.ChromeVersion()),
                            EdgeVersion = SafeCall(() => _statusManager.EdgeVersion()),
                            FirefoxVersion = SafeCall(() => _statusManager.FirefoxVersion()),
                            TotalMemory = SafeCall(() => _statusManager.GetTotalMemory()),
                            CpuInformation = SafeCall(() => _statusManager.GetCpuInformation()),
                            IsRecoveryMode = System.Environment.CommandLine.Contains("/recovery", StringComparison.CurrentCultureIgnoreCase),
                            Security = SafeCall(() => new
                            {
                                PolicySnapshot = OutlookGuard.GetSecurityPolicySnapshot(),
                                Antivirus = _statusManager.GetAntivirusProducts()
                            }),
                            Addins = new { Error = $"Failed to enumerate: {ex.Message}" },
                            CrashDiagnostics = new { Error = $"Failed to enumerate: {ex.Message}" }
                        });
                    }
                    catch
                    {
                        // Even the fallback logging failed - silently ignore
                    }
                }
            }
            catch
            {
                // Background-thread: Silently ignore logging errors
                // Never let diagnostic logging crash the login process
            }
        });
    }

    /// <summary>
    /// Safely executes a function and returns the result or a default value if an exception occurs.
    /// </summary>
    private static T? SafeCall<T>(Func<T?> func, T? defaultValue = default)
    {
        // Any exception, including one from the delegate, returns defaultValue, which is null or
        // zero unless the caller passes one.
        try
        {
            return func();
        }
        catch
        {
            return defaultValue;
        }
    }
    #endregion

    #region Design

    private System.ComponentModel.IContainer? components = null;
    private System.Windows.Forms.Label labelAssistant;
    private System.Windows.Forms.Button buttonSignInSSO;
    private System.Windows.Forms.Label labelSignInText;
    private System.Windows.Forms.Label labelSigninStatusText;

    /// <summary>
    /// The layout coordinates are in pixels at 144 DPI, and AutoScaleMode.Dpi rescales them to the
    /// monitor's actual DPI.
    /// </summary>
    private void InitializeComponent()
    {
        this.labelAssistant = new System.Windows.Forms.Label();
        this.labelSignInText = new System.Windows.Forms.Label();
        this.buttonSignInSSO = new System.Windows.Forms.Button();
        this.labelSigninStatusText = new System.Windows.Forms.Label();
        this.SuspendLayout();
        // 
        // labelAssistant
        // 
        this.labelAssistant.Font = new System.Drawing.Font("Segoe UI", 24F);
        this.labelAssistant.ForeColor = System.Drawing.Color.White;
        this.labelAssistant.Location = new System.Drawing.Point(0, 340);
        this.labelAssistant.Name = "labelAssistant";
        this.labelAssistant.Size = new System.Drawing.Size(696, 65);
        this.labelAssistant.TabIndex = 0;
        this.labelAssistant.Text = "Assistant";
        this.labelAssistant.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
        // 
        // labelSignInText
        // 
        this.labelSignInText.AutoSize = true;
        this.labelSignInText.Font = new System.Drawing.Font("Segoe UI", 14.25F);
        this.labelSignInText.ForeColor = System.Drawing.Color.White;
        this.labelSignInText.Location = new System.Drawing.Point(72, 420);
        this.labelSignInText.Name = "labelSignInText";
        this.labelSignInText.Size = new System.Drawing.Size(548, 40);
        this.labelSignInText.TabIndex = 0;
        this.labelSignInText.Text = "Sign in below to power your timekeeping.";
        this.labelSignInText.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
        // 
        // buttonSignInSSO
        // 
        this.buttonSignInSSO.Font = new System.Drawing.Font("Segoe UI", 12F);
        this.buttonSignInSSO.ForeColor = System.Drawing.SystemColors.HotTrack;
        this.buttonSignInSSO.Location = new System.Drawing.Point(174, 555);
        this.buttonSignInSSO.Margin = new System.Windows.Forms.Padding(4);
        this.buttonSignInSSO.Name = "buttonSignInSSO";
        this.buttonSignInSSO.Size = new System.Drawing.Size(360, 54);
        this.buttonSignInSSO.TabIndex = 1;
        this.buttonSignInSSO.Text = "Sign in with SSO";
        this.buttonSignInSSO.UseVisualStyleBackColor = true;
        this.buttonSignInSSO.Click += new System.EventHandler(this.buttonSignInSSO_Click);
        // 
        // labelSigninStatusText
        // 
        this.labelSigninStatusText.Font = new System.Drawing.Font("Segoe UI", 14.25F);
        this.labelSigninStatusText.ForeColor = System.Drawing.Color.White;
        this.labelSigninStatusText.Location = new System.Drawing.Point(15, 458);
        this.labelSigninStatusText.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
        this.labelSigninStatusText.Name = "labelSigninStatusText";
        this.labelSigninStatusText.Size = new System.Drawing.Size(666, 38);
        this.labelSigninStatusText.TabIndex = 2;
        this.labelSigninStatusText.Text = "Logging in...";
        this.labelSigninStatusText.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
        this.labelSigninStatusText.Visible = false;
        // 
        // LoginForm
        // 
        this.AutoScaleDimensions = new System.Drawing.SizeF(144F, 144F);
        this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
        this.BackColor = System.Drawing.Color.Black;
        this.ClientSize = new System.Drawing.Size(696, 902);
        this.Controls.Add(this.buttonSignInSSO);
        this.Controls.Add(this.labelSignInText);
        this.Controls.Add(this.labelAssistant);
        this.Controls.Add(this.labelSigninStatusText);
        this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
        this.Margin = new System.Windows.Forms.Padding(3);
        this.MaximizeBox = false;
        this.Name = "LoginForm";
        this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Auto;
        this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
        this.Paint += new System.Windows.Forms.PaintEventHandler(this.LoginForm_Paint);
        this.ResumeLayout(false);
        this.PerformLayout();
    }

    #endregion

    /// <summary>
    /// Explicit implementations map the view interface onto the base Form's Hide, Activate and
    /// Visible, so callers through the interface bypass any members this class hides.
    /// </summary>
    void Interfaces.Views.IBaseFormView.Hide() => base.Hide();
    void Interfaces.Views.IBaseFormView.Activate() => base.Activate();
    bool Interfaces.Views.IBaseFormView.Visible => base.Visible;

    #region Dispose Implementation

    /// <summary>
    /// When a handle is being created in SetVisibleCore, disposal is only flagged and returns
    /// early, and SetVisibleCore calls Dispose again afterwards. Without the lock, the form could
    /// be torn down in the middle of CreateHandle.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        lock (_handleCreationLock)
        {
            if (_isCreatingHandle)
            {
                _disposePending = true;
                return;
            }
        }

        if (disposing && components is not null)
        {
            components.Dispose();
        }

        base.Dispose(disposing);
    }

    #endregion
}
