/*
 * Hosts a WebView2 debug console that loads a local web UI from a folder next to the executable
 * and exchanges JSON messages with it. Each inbound message carries a type string that
 * ParseCommand maps to a WebCommand. CoreOnWebMessageReceived then hands the message to a handler,
 * which answers through PostJson; the status manager's debug, session and idle events also stream
 * out through PostJson. PostJson queues everything until the page sends its first message, and
 * FlushPendingMessages then drains the queue in order. The UI Automation handlers walk the desktop
 * tree with FlaUI, give each element an id from MakeFlaUiId and keep it in _flaUiCache, so later
 * requests for children, details, screenshots or XPath checks can find it by id. Window
 * screenshots go through a DWM thumbnail mirrored into an off-screen form, or through a plain GDI
 * copy.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using FlaUI.Core.AutomationElements;
using FlaUI.Core.Capturing;
using FlaUI.Core.Conditions;
using FlaUI.Core.Tools;
using FlaUI.UIA3;
using Raldevan.Assistant.Properties;
using Raldevan.Base.Enums;
using Raldevan.Base.Events;
using Raldevan.Base.Interfaces;
using Raldevan.Shared.Sentry;
using Raldevan.Interop;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.WinForms;
using ILogger = Raldevan.Base.Interfaces.ILogger;
using Rectangle = System.Drawing.Rectangle;
using Sentry;
using Raldevan.Interfaces;

namespace Raldevan.Assistant.Forms;

/// <summary>
/// The constructor builds the splash and WebView2 controls synchronously, and everything that needs
/// the browser core waits for the Load event. Every message to the page passes through PostJson,
/// which may be called from any thread.
/// </summary>
public class WebDebugWindow : Form
{
    /// <summary>
    /// The status manager is both an event source, for the debug, session and idle messages
    /// streamed to the page, and a target for debug log lines and the offline toggle.
    /// </summary>
    private readonly IStatusManager _statusManager;
    private readonly ILocalDatabase _localDatabase;
    private readonly IFeatureManager _featureManager;
    private readonly ITokenVault _tokenVault;
    /// <summary>
    /// The four-argument constructor passes null here and for the native Sentry service. Every use
    /// goes through ?., so login commands then only post their acknowledgement and the native
    /// Sentry test posts a null event id.
    /// </summary>
    private readonly ILoginService _loginService;
    private readonly ISentryNativeService _sentryNativeService;
    /// <summary>
    /// Null after a WebView2 construction failure; InitializeWebViewAsync checks for that before
    /// touching it.
    /// </summary>
    private WebView2 _webView;
    /// <summary>
    /// Set once EnsureCoreWebView2Async finishes. PostJson treats a null core as not ready and
    /// queues instead of posting.
    /// </summary>
    private CoreWebView2 _core;
    /// <summary>
    /// Set only after navigation to the local page starts, so a second call to
    /// InitializeWebViewAsync returns at once. Every early return leaves it false.
    /// </summary>
    private bool _initialized;
    /// <summary>
    /// Becomes true on the first valid inbound web message of any type and never resets. Until then
    /// PostJson queues instead of posting.
    /// </summary>
    private bool _pageReady;
    /// <summary>
    /// Serialized JSON strings waiting for the page, kept in send order. Guarded by _queueLock
    /// because status events may post from other threads.
    /// </summary>
    private readonly Queue<string> _pendingMessages = new Queue<string>();
    private readonly object _queueLock = new object();
    /// <summary>
    /// Makes sure the initial session snapshot is sent on the first ping only, even if the page
    /// pings again later.
    /// </summary>
    private bool _initialSessionSent;
    /// <summary>
    /// Incremented atomically per debug message so the page can order log lines; three messages in
    /// a row get seq 1, 2 and 3.
    /// </summary>
    private long _logSequence;
    // Cache for app icons to avoid re-extracting the same icon for multiple actions
    private readonly Dictionary<string, string> _appIconCache = new Dictionary<string, string>();
    // FlaUI UIA automation instance
    private UIA3Automation _flaUiAutomation;
    // Cache of FlaUI elements by a synthetic ID (runtime id path)
    private readonly System.Collections.Concurrent.ConcurrentDictionary<string, FlaUI.Core.AutomationElements.AutomationElement> _flaUiCache = new System.Collections.Concurrent.ConcurrentDictionary<string, FlaUI.Core.AutomationElements.AutomationElement>();
    /// <summary>
    /// Black overlay with the logo, shown until the first navigation completes. HideSplash disposes
    /// it and sets it to null.
    /// </summary>
    private Panel _splashPanel;
    /// <summary>
    /// Set first thing in FormClosing and read after every await in InitializeWebViewAsync. It is
    /// volatile so that a read on another thread sees the latest write.
    /// </summary>
    private volatile bool _isClosing;
    /// <summary>
    /// Kept in a field so FormClosing can remove the exact delegate; a fresh lambda would not match
    /// the one that was subscribed.
    /// </summary>
    private EventHandler<CoreWebView2NavigationCompletedEventArgs> _navCompletedHandler;
    private System.ComponentModel.IContainer components;

    /// <summary>
    /// GetAsyncKeyState reports key state system-wide, so Ctrl is detected even while another
    /// application has focus.
    /// </summary>
    [System.Runtime.InteropServices.DllImport("user32.dll", EntryPoint = "GetAsyncKeyState")]
    private static extern short GetAsyncKeyState(int vKey);

    // Hover mode to capture UIA under mouse while Ctrl is held
    private bool _hoverModeEnabled;
    /// <summary>
    /// True while Ctrl is held during hover mode and this window is hidden. Its falling edge
    /// triggers selection of the element under the cursor.
    /// </summary>
    private bool _hoverActive;
    /// <summary>
    /// A WinForms timer, so ticks run on the UI thread. It is created lazily and reused across
    /// hover sessions.
    /// </summary>
    private System.Windows.Forms.Timer _hoverTimer;
    private HighlightForm _hoverHighlighter;

    // Timeout for UIA transactions and connections
    private const int UiaPropertyTimeoutMs = 2000;

    [System.Runtime.InteropServices.DllImport("user32.dll", EntryPoint = "IsIconic")]
    private static extern bool IsIconic(IntPtr hWnd);

    [System.Runtime.InteropServices.DllImport("user32.dll", EntryPoint = "GetWindowRect")]
    private static extern bool GetWindowRect(IntPtr hWnd, out RECT lpRect);

    [System.Runtime.InteropServices.DllImport("user32.dll", EntryPoint = "GetAncestor")]
    private static extern IntPtr GetAncestor(IntPtr hWnd, int gaFlags);

    [System.Runtime.InteropServices.DllImport("user32.dll", EntryPoint = "IsWindow")]
    private static extern bool IsWindow(IntPtr hWnd);

    [System.Runtime.InteropServices.DllImport("user32.dll", EntryPoint = "GetClientRect")]
    private static extern bool GetClientRect(IntPtr hWnd, out RECT lpRect);

    [System.Runtime.InteropServices.DllImport("user32.dll", EntryPoint = "GetDC")]
    private static extern IntPtr GetDC(IntPtr hWnd);

    [System.Runtime.InteropServices.DllImport("user32.dll", EntryPoint = "GetWindowDC")]
    private static extern IntPtr GetWindowDC(IntPtr hWnd);

    [System.Runtime.InteropServices.DllImport("user32.dll", EntryPoint = "ReleaseDC")]
    private static extern int ReleaseDC(IntPtr hWnd, IntPtr hDC);

    [System.Runtime.InteropServices.DllImport("gdi32.dll", EntryPoint = "BitBlt")]
    private static extern bool BitBlt(IntPtr hdcDest, int nXDest, int nYDest, int nWidth, int nHeight, IntPtr hdcSrc, int nXSrc, int nYSrc, int dwRop);

    [System.Runtime.InteropServices.DllImport("user32.dll", EntryPoint = "PrintWindow")]
    private static extern bool PrintWindow(IntPtr hwnd, IntPtr hdcBlt, int nFlags);

    /// <summary>
    /// Raster operation for BitBlt that copies source pixels unchanged.
    /// </summary>
    private const int SRCCOPY = 0x00CC0020;

    // DWM thumbnail property flags
    private const int DWM_TNP_RECTDESTINATION = 1;
    /// <summary>
    /// Bit flags that tell DwmUpdateThumbnailProperties which fields of the properties struct to
    /// use. CaptureWithDwm ORs them together.
    /// </summary>
    private const int DWM_TNP_OPACITY = 4;
    private const int DWM_TNP_RECTSOURCE = 512;
    private const int DWM_TNP_SOURCECLIENTAREAONLY = 1024;
    private const int DWM_TNP_VISIBLE = 8;

    // DWM Thumbnail API (dynamic preview; requires DWM composition enabled)
    [System.Runtime.InteropServices.DllImport("dwmapi.dll", EntryPoint = "DwmRegisterThumbnail")]
    private static extern int DwmRegisterThumbnail(IntPtr dest, IntPtr src, out IntPtr thumbHandle);

    [System.Runtime.InteropServices.DllImport("dwmapi.dll", EntryPoint = "DwmUnregisterThumbnail")]
    private static extern int DwmUnregisterThumbnail(IntPtr thumbHandle);

    [System.Runtime.InteropServices.DllImport("dwmapi.dll", EntryPoint = "DwmUpdateThumbnailProperties")]
    private static extern int DwmUpdateThumbnailProperties(IntPtr hThumbnail, ref DWM_THUMBNAIL_PROPERTIES props);

    [System.Runtime.InteropServices.DllImport("dwmapi.dll", EntryPoint = "DwmIsCompositionEnabled")]
    private static extern int DwmIsCompositionEnabled(out bool pfEnabled);

    [System.Runtime.InteropServices.DllImport("dwmapi.dll", EntryPoint = "DwmFlush")]
    private static extern int DwmFlush();

    /// <summary>
    /// Mirrors the native thumbnail properties struct field for field. The BOOL members are int
    /// because a Win32 BOOL is four bytes.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    private struct DWM_THUMBNAIL_PROPERTIES
    {
        public uint dwFlags;
        public RECT rcDestination;
        public RECT rcSource;
        public byte opacity;      // 0..255
        public int fVisible;      // BOOL
        public int fSourceClientAreaOnly; // BOOL
    }

    /// <summary>
    /// Used with ClientToScreen. Default struct layout is sequential, which matches the native
    /// two-int POINT.
    /// </summary>
    private struct POINT
    {
        public int X;
        public int Y;
    }

    /// <summary>
    /// Win32 RECT with exclusive Right and Bottom, so width is Right - Left.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    private struct RECT
    {
        public int Left;
        public int Top;
        public int Right;
        public int Bottom;
    }

    /// <summary>
    /// Returns the window's DPI, which is used to scale requested DIP coordinates into pixels.
    /// GetDpiScaleForWindow guards against a zero result.
    /// </summary>
    [System.Runtime.InteropServices.DllImport("user32.dll", EntryPoint = "GetDpiForWindow")]
    private static extern uint GetDpiForWindow(IntPtr hWnd);

    [System.Runtime.InteropServices.DllImport("user32.dll", EntryPoint = "GetParent")]
    private static extern IntPtr GetParent(IntPtr hWnd);

    [System.Runtime.InteropServices.DllImport("user32.dll", EntryPoint = "IsWindowVisible")]
    private static extern bool IsWindowVisible(IntPtr hWnd);

    [System.Runtime.InteropServices.DllImport("user32.dll", EntryPoint = "ClientToScreen")]
    private static extern bool ClientToScreen(IntPtr hWnd, ref POINT lpPoint);

    [System.Runtime.InteropServices.DllImport("dwmapi.dll", EntryPoint = "DwmGetWindowAttribute")]
    private static extern int DwmGetWindowAttribute(IntPtr hwnd, int dwAttribute, out int pvAttribute, int cbAttribute);

    [System.Runtime.InteropServices.DllImport("user32.dll", EntryPoint = "MapWindowPoints")]
    private static extern int MapWindowPoints(IntPtr hWndFrom, IntPtr hWndTo, ref RECT lpPoints, int cPoints);

    [System.Runtime.InteropServices.DllImport("user32.dll", CharSet = CharSet.Auto)]
    private static extern bool DestroyIcon(IntPtr handle);

    /// <summary>
    /// PrintWindow flag that asks the window to render its full content, including composited
    /// content, into the given DC.
    /// </summary>
    private const int PW_RENDERFULLCONTENT = 0x00000002;

    // GetAncestor flags
    private const int GA_ROOT = 2;
    /// <summary>
    /// GA_ROOTOWNER follows both the parent chain and the owner chain, so an owned dialog resolves
    /// to the top-level window that owns it. GA_ROOT would stop at the dialog.
    /// </summary>
    private const int GA_ROOTOWNER = 3;

    // DWM attribute for cloaked windows (e.g., background UWP covering the right area)
    private const int DWMWA_CLOAKED = 14;

    // Matches a leading Document/Window segment of an XPath (optionally indexed or attribute-filtered)
    private static readonly System.Text.RegularExpressions.Regex RootSegmentPattern = new System.Text.RegularExpressions.Regex(
        @"^(Document|Window)(\[\d+\]|\[@[^\]]+\])?/",
        System.Text.RegularExpressions.RegexOptions.IgnoreCase | System.Text.RegularExpressions.RegexOptions.Compiled);

    // Matches unquoted JSON object keys
    private static readonly System.Text.RegularExpressions.Regex UnquotedJsonKeyPattern = new System.Text.RegularExpressions.Regex(
        @"(\b\w+)(\s*:)",
        System.Text.RegularExpressions.RegexOptions.Compiled);

    /// <summary>
    /// Stores the services, then builds the form in layers: size and title, a splash overlay, the
    /// WebView2 control behind it, the window icon and the event subscriptions. Any exception
    /// escaping those steps lands in the outer catch, which rebuilds a bare form showing the error
    /// text instead of throwing from the constructor.
    /// </summary>
    public WebDebugWindow(
        IStatusManager statusManager,
        ILocalDatabase localDatabase,
        IFeatureManager featureManager,
        ITokenVault tokenVault,
        ILoginService loginService,
        ISentryNativeService sentryNativeService)
    {
        _statusManager = statusManager;
        _localDatabase = localDatabase;
        _featureManager = featureManager;
        _tokenVault = tokenVault;
        _loginService = loginService;
        _sentryNativeService = sentryNativeService;
        try
        {
            InitializeComponent();

            // initialize title and placement first
            Text = "Raldevan Debug Console";
            StartPosition = FormStartPosition.CenterScreen;
            ApplyInitialSize();

            // Add a themed splash panel overlay immediately
            try
            {
                // Added before the WebView2 and brought to the front, so the logo covers the page
                // area until HideSplash removes it. If creation fails there is simply no splash.
                _splashPanel = new Panel
                {
                    Dock = DockStyle.Fill,
                    BackColor = Color.Black
                };
                var pic = new PictureBox
                {
                    Dock = DockStyle.Fill,
                    BackColor = Color.Black,
                    SizeMode = PictureBoxSizeMode.CenterImage,
                    Image = Resources.MainLogo
                };
                _splashPanel.Controls.Add(pic);
                Controls.Add(_splashPanel);
                _splashPanel.BringToFront();
            }
            catch { /* ignore splash creation failure */ }

            // Create WebView2 control
            try
            {
                // Constructing the control can throw when the WebView2 runtime is missing.
                // SendToBack keeps it beneath the splash overlay.
                _webView = new WebView2
                {
                    Dock = DockStyle.Fill
                };
                Controls.Add(_webView);
                _webView.SendToBack();
            }
            catch (Exception webViewError)
            {
                // Null marks the browser as unavailable, so InitializeWebViewAsync returns at
                // once. The splash, if it exists, is reused to show the error.
                _webView = null!;
                if (_splashPanel != null)
                {
                    _splashPanel.Controls.Clear();
                    var errText = new Label
                    {
                        Text = "WebView2 Runtime not available.\n\n" +
                               "Error: " + webViewError.Message,
                        Dock = DockStyle.Fill,
                        TextAlign = ContentAlignment.MiddleCenter,
                        ForeColor = Color.White,
                        BackColor = Color.Transparent
                    };
                    _splashPanel.Controls.Add(errText);
                }
            }

            try
            {
                // GetHicon creates an unmanaged icon handle that Icon.FromHandle does not take
                // ownership of. The icon is therefore cloned into a managed copy before the
                // temporary wrapper is disposed and the handle is destroyed with DestroyIcon.
                nint iconHandle = Resources.MainLogo.GetHicon();
                System.Drawing.Icon temp = System.Drawing.Icon.FromHandle(iconHandle);
                Icon = (System.Drawing.Icon)temp.Clone();
                temp.Dispose();
                DestroyIcon(iconHandle);
            }
            catch
            {
                // Non-fatal: fallback to default icon if extraction fails
            }

            // Subscribe to events
            _statusManager.OnDebugMessage += OnDebugMessage;
            // These three subscriptions are removed again in FormClosing, so the status manager
            // stops calling into a closed form.
            _statusManager.OnCurrentSessionMessage += OnCurrentSession;
            _statusManager.OnIdleTimeMessage += OnIdleTime;

            // Load web content when the form loads
            Load += async (_, __) =>
            {
                try
                {
                    // Runs on the UI thread once the handle exists. Errors from the async
                    // initialization are shown in the window instead of escaping the async void
                    // lambda.
                    await InitializeWebViewAsync();
                }
                catch (Exception ex)
                {
                    ShowWebViewError(ex);
                }
            };

            FormClosing += (_, __) =>
            {
                // Set before anything else, so an InitializeWebViewAsync still in flight sees it
                // after its next await and stops.
                _isClosing = true;
                _statusManager.OnDebugMessage -= OnDebugMessage;
                _statusManager.OnCurrentSessionMessage -= OnCurrentSession;
                _statusManager.OnIdleTimeMessage -= OnIdleTime;

                try
                {
                    if (_core != null)
                    {
                        // Removes the web message and navigation handlers so no late callback runs
                        // against a closing form.
                        _core.WebMessageReceived -= CoreOnWebMessageReceived;
                        if (_navCompletedHandler != null)
                        {
                            _core.NavigationCompleted -= _navCompletedHandler;
                            _navCompletedHandler = null;
                        }
                    }
                }
                catch
                {
                    // Core may already be disposed – ignore
                }
                // Stops the hover timer and hides the highlight. Each cleanup step has its own
                // try, so one failure does not skip the rest.
                try { StopHoverModeInternal(); } catch { }
                try
                {
                    // Disposed and nulled. GetFlaUiAutomation would create a new instance if
                    // anything asked for one again.
                    _flaUiAutomation?.Dispose();
                    _flaUiAutomation = null;
                }
                catch
                {
                    // Ignore errors during dispose
                }
            };
        }
        catch (Exception ex)
        {
            // Last-resort: if something unexpected happened in the component init, show a recoverable designer-safe message
            try
            {
                // Reruns the minimal designer setup, which may itself be what failed, so the whole
                // fallback is wrapped and any error ignored.
                InitializeComponent();
                var fallback = new Label
                {
                    Text = "Failed to initialize WebDebugWindow:\n\n" + ex.Message,
                    Dock = DockStyle.Fill,
                    TextAlign = ContentAlignment.MiddleCenter,
                    BackColor = Color.Black,
                    ForeColor = Color.White,
                    Padding = new Padding(20)
                };
                Controls.Add(fallback);
            }
            catch { }
        }
    }

    // Backward-compatible convenience ctor for runtime resolution and existing call sites
    public WebDebugWindow(
        IStatusManager statusManager,
        ILocalDatabase localDatabase,
        IFeatureManager featureManager,
        ITokenVault tokenVault)
        : this(statusManager, localDatabase, featureManager, tokenVault, null!, null!)
    {
    }

    /// <summary>
    /// Creates the components container, which the MemberNotNull attribute promises to nullable
    /// analysis. It sets a fixed 1400x900 Manual layout that the constructor replaces right after
    /// with its own title, start position and ApplyInitialSize bounds.
    /// </summary>
    [MemberNotNull(nameof(components))]
    private void InitializeComponent()
    {
        this.components = new System.ComponentModel.Container();
        this.Text = "Raldevan Debug Window";
        // Use a fixed initial size; ApplyInitialSize will resize dynamically in ctor
        this.StartPosition = FormStartPosition.Manual;
        this.Width = 1400;
        this.Height = 900;
    }

    // Initialize WebView2 control and host web assets
    private async Task InitializeWebViewAsync()
    {
        // Guards against a second run. The next guard covers a form that is closing or a WebView2
        // that failed to construct.
        if (_initialized) return;
        if (_isClosing || IsDisposed || _webView == null) return;

        try
        {
            // A fixed folder under the temp path, shared by every run, so browser state persists
            // between sessions.
            var userDataFolder = CreateTempFolder();

            // Create environment options
            var envOptions = new CoreWebView2EnvironmentOptions();

            // Create WebView2 environment with the temp user data folder
            CoreWebView2Environment environment;
            try
            {
                // If the custom folder cannot be used, the second attempt passes null so WebView2
                // picks its default user data location. An error there goes to the outer catch.
                environment = await CoreWebView2Environment.CreateAsync(null, userDataFolder, envOptions);
            }
            catch
            {
                // Fallback: let WebView2 choose the default user data folder
                environment = await CoreWebView2Environment.CreateAsync(null, null, envOptions);
            }
            // The form may have been closed while the environment was being created, so state is
            // checked again after the await.
            if (_isClosing || IsDisposed || _webView.IsDisposed) return;
            await _webView.EnsureCoreWebView2Async(environment);
            // From here on PostJson can post once the page is ready; before this point it only
            // queues.
            _core = _webView.CoreWebView2;
        }
        catch (Exception ex)
        {
            // The continuation may not be on the UI thread, so the error display is marshalled
            // with BeginInvoke when needed.
            if (InvokeRequired)
            {
                BeginInvoke(new Action(() => ShowWebViewError(ex)));
            }
            else
            {
                ShowWebViewError(ex);
            }
            return;
        }

        // Rechecked after the second await, because closing or disposal may have happened during
        // EnsureCoreWebView2Async.
        if (_core == null || _isClosing || IsDisposed || _webView == null || _webView.IsDisposed)
        {
            return;
        }

        // Configure WebView2 settings
        _core.Settings.AreBrowserAcceleratorKeysEnabled = false;
        _core.Settings.AreDevToolsEnabled = false;
        _core.Settings.AreDefaultContextMenusEnabled = true;
        _core.Settings.IsStatusBarEnabled = false;

        // Subscribe to messages from web
        _core.WebMessageReceived += CoreOnWebMessageReceived;

        // Hide splash when navigation completes (stored handler so we can unsubscribe)
        _navCompletedHandler = (sender, args) => HideSplash();
        // The handler ignores the event args, so the splash is removed after any completed
        // navigation, successful or not.
        _core.NavigationCompleted += _navCompletedHandler;

        // Resolve web assets directory (built WebDebugUI output next to the executable)
        var assetsPath = ResolveWebAssetsPath();
        // Without the built assets there is nothing to show. The method returns before setting
        // _initialized, and the splash stays because no navigation runs.
        if (!Directory.Exists(assetsPath))
        {
            // Show a helpful message about missing web assets
            MessageBox.Show(
                $"Web UI not found. Expected build output at: {assetsPath}\n\nRun 'npm run build' inside the 'WebDebugUI' project.\n\nFor hot reloading in DEBUG mode, run 'yarn dev' in the WebDebugUI folder.",
                "Web UI Missing",
                MessageBoxButtons.OK,
                MessageBoxIcon.Warning
            );
            return;
        }

        // Double-check before host mapping
        if (_isClosing || IsDisposed || _webView == null || _webView.IsDisposed)
        {
            return;
        }

        // Serve via virtual host
        _core.SetVirtualHostNameToFolderMapping(
            hostName: "app.local",
            folderPath: assetsPath,
            accessKind: CoreWebView2HostResourceAccessKind.Allow);

        // A final closing check before navigation. The mapping just made serves files straight
        // from the assets folder whenever the page requests the app.local host.
        if (_isClosing || IsDisposed || _webView == null || _webView.IsDisposed)
        {
            return;
        }

        // Loads the entry page through the virtual host. The page's first message will mark it
        // ready and flush the queue.
        _webView.Source = new Uri("http://app.local/index.html");
        _initialized = true;
    }

    /// <summary>
    /// Sizes the window to 85% of half the primary working area's width and 85% of its full height,
    /// with minimums of 800x600, and centres it inside the left half. For a 1920x1040 working area:
    /// width max(800, 816) = 816, height max(600, 884) = 884, Left = 0 + (960 - 816) / 2 = 72 and
    /// Top = 0 + (1040 - 884) / 2 = 78.
    /// </summary>
    private void ApplyInitialSize()
    {
        try
        {
            // A missing primary screen gives Rectangle.Empty and leaves the size from
            // InitializeComponent.
            Rectangle wa = Screen.PrimaryScreen?.WorkingArea ?? Rectangle.Empty;
            if (wa != Rectangle.Empty)
            {
                const double widthMultiplier = 0.85; // explicit multiplier for width
                const double heightMultiplier = 0.85; // explicit multiplier for height

                int baseHalfWidth = wa.Width / 2;
                // baseHalfHeight holds the full working area height; only the width is halved.
                int baseHalfHeight = wa.Height;
                int requestedWidth = Math.Max(800, (int)(baseHalfWidth * widthMultiplier));
                int requestedHeight = Math.Max(600, (int)(baseHalfHeight * heightMultiplier));

                Width = requestedWidth;
                Height = requestedHeight;
                int left = wa.Left;
                int top = wa.Top;
                // On a narrow screen the 800 minimum can exceed half the width and make the offset
                // negative. A 1280-wide area gives a half of 640, a width of 800 and Left = 0 +
                // (640 - 800) / 2 = -80.
                Left = left + (baseHalfWidth - requestedWidth) / 2;
                Top = top + (baseHalfHeight - requestedHeight) / 2;
            }
        }
        catch { }
    }

    /// <summary>
    /// Marshals itself to the UI thread when needed, then hides, removes and disposes the overlay.
    /// The null check makes later calls, such as from further navigations, do nothing.
    /// </summary>
    private void HideSplash()
    {
        try
        {
            if (_splashPanel == null) return;
            if (InvokeRequired)
            {
                BeginInvoke(new Action(HideSplash));
                return;
            }
            _splashPanel.Visible = false;
            Controls.Remove(_splashPanel);
            _splashPanel.Dispose();
            _splashPanel = null;
        }
        catch { }
    }

    /// <summary>
    /// The web build is expected in a WebDebugUI folder beside the application's base directory.
    /// </summary>
    private static string ResolveWebAssetsPath()
    {
        return Path.Combine(AppContext.BaseDirectory, "WebDebugUI");
    }

    /// <summary>
    /// Returns the folder even if it already exists, since CreateDirectory then does nothing. If
    /// creation fails, the bare temp path is used instead.
    /// </summary>
    private static string CreateTempFolder()
    {
        try
        {
            var root = Path.Combine(Path.GetTempPath(), "Raldevan.Assistant.WebView2");
            Directory.CreateDirectory(root);
            return root;
        }
        catch { return Path.GetTempPath(); }
    }

    /// <summary>
    /// Clears every control, splash and browser included, and leaves only a label with the
    /// exception message.
    /// </summary>
    private void ShowWebViewError(Exception ex)
    {
        try
        {
            Controls.Clear();
            var errorLabel = new Label
            {
                Text = $"WebView2 failed to initialize.\n\n{ex.Message}\n\nPlease ensure WebView2 Runtime is installed.",
                Dock = DockStyle.Fill,
                TextAlign = ContentAlignment.MiddleCenter,
                BackColor = Color.Black,
                ForeColor = Color.White,
                Padding = new Padding(20)
            };
            Controls.Add(errorLabel);
        }
        catch { /* ignore */ }
    }

    // Handle messages from web -> host
    // Type-safe command parsing using a switch expression
    private sealed record WebCommandMessage(string Type);

    /// <summary>
    /// Matches on the lower-cased type, so "PING" and "Ping" both give WebCommand.Ping. A null or
    /// unrecognized type gives Unknown, which the dispatcher has no case for and so drops.
    /// </summary>
    private static WebCommand ParseCommand(string? type) => type?.ToLowerInvariant() switch
    {
        "ping" => WebCommand.Ping,
        "request-theme" => WebCommand.RequestTheme,
        "request-topmost" => WebCommand.RequestTopmost,
        "toggle-topmost" => WebCommand.ToggleTopmost,
        "toggle-offline" => WebCommand.ToggleOffline,
        "open-db-folder" => WebCommand.OpenDbFolder,
        "open-vault-folder" => WebCommand.OpenVaultFolder,
        "clear-user-data" => WebCommand.ClearUserData,
        "uia-request-roots" => WebCommand.UiaRequestRoots,
        "uia-request-children" => WebCommand.UiaRequestChildren,
        "uia-request-details" => WebCommand.UiaRequestDetails,
        "uia-request-root-screenshot" => WebCommand.UiaRequestRootScreenshot,
        "uia-clear-capture-cache" => WebCommand.UiaClearCaptureCache,
        "uia-search" => WebCommand.UiaSearch,
        "uia-filter" => WebCommand.UiaFilter,
        "uia-verify-xpath" => WebCommand.UiaVerifyXPath,
        "get-launchdarkly-settings" => WebCommand.GetLaunchdarklySettings,
        "set-setting" => WebCommand.SetSetting,
        "delete-setting" => WebCommand.DeleteSetting,
        "test-report-exception" => WebCommand.TestReportException,
        "test-managed-crash" => WebCommand.TestManagedCrash,
        "test-native-crash" => WebCommand.TestNativeCrash,
        "test-abnormal-terminate" => WebCommand.TestAbnormalTerminate,
        "test-native-sentry" => WebCommand.TestNativeSentry,
        "login-try-sso" => WebCommand.LoginTrySso,
        "login-try-offline" => WebCommand.LoginTryOffline,
        "login-show" => WebCommand.LoginShow,
        "login-session-expired" => WebCommand.LoginSessionExpired,
        "login-network-error" => WebCommand.LoginNetworkError,
        "login-auth-failed" => WebCommand.LoginAuthFailed,
        "login-clear" => WebCommand.LoginClear,
        "login-kill-switch" => WebCommand.LoginKillSwitch,
        "login-token-refresh-failed" => WebCommand.LoginTokenRefreshFailed,
        "login-in-progress" => WebCommand.LoginInProgress,
        "login-connection-timeout" => WebCommand.LoginConnectionTimeout,
        "login-user-logout" => WebCommand.LoginUserLogout,
        "uia-toggle-hover-mode" => WebCommand.UiaToggleHoverMode,
        _ => WebCommand.Unknown
    };

    /// <summary>
    /// Reads only the type field for routing and passes the raw JSON on, so each handler parses its
    /// own fields. The page must post objects: a plain string posted from script arrives as a JSON
    /// string literal, fails to deserialize into the record and is swallowed by the catch without
    /// marking the page ready.
    /// </summary>
    private void CoreOnWebMessageReceived(object sender, CoreWebView2WebMessageReceivedEventArgs e)
    {
        try
        {
            // WebMessageAsJson holds the posted value as JSON text, for example
            // {"type":"uia-request-children","id":"f-42-1234-5"}.
            var json = e.WebMessageAsJson;
            var msg = JsonSerializer.Deserialize<WebCommandMessage>(json, new JsonSerializerOptions
            {
                PropertyNameCaseInsensitive = true
            });
            if (msg == null) return;

            // Any first valid message, not just a ping, marks the page ready. Queued messages go
            // to FlushPendingMessages before the handler below posts its reply.
            if (!_pageReady)
            {
                _pageReady = true;
                FlushPendingMessages();
            }

            var command = ParseCommand(msg.Type);
            switch (command)
            {
                case WebCommand.Ping: HandlePing(json); break;
                case WebCommand.RequestTheme: HandleRequestTheme(json); break;
                case WebCommand.RequestTopmost: HandleRequestTopmost(json); break;
                case WebCommand.ToggleTopmost: HandleToggleTopmost(json); break;
                case WebCommand.ToggleOffline: HandleToggleOffline(json); break;
                case WebCommand.OpenDbFolder: HandleOpenDbFolder(json); break;
                case WebCommand.OpenVaultFolder: HandleOpenVaultFolder(json); break;
                case WebCommand.ClearUserData: HandleClearUserData(json); break;
                case WebCommand.UiaRequestRoots: HandleUiaRequestRoots(json); break;
                case WebCommand.UiaClearCaptureCache: HandleUiaClearCaptureCache(json); break;
                case WebCommand.UiaRequestChildren: HandleUiaRequestChildren(json); break;
                case WebCommand.UiaRequestDetails: HandleUiaRequestDetails(json); break;
                case WebCommand.UiaRequestRootScreenshot: HandleUiaRequestRootScreenshot(json); break;
                case WebCommand.UiaSearch: HandleUiaSearch(json); break;
                case WebCommand.UiaFilter: HandleUiaFilter(json); break;
                // Started without await. The async handler catches its own errors and posts its
                // result when the extraction finishes.
                case WebCommand.UiaVerifyXPath: HandleUiaVerifyXPathAsync(json); break;
                case WebCommand.UiaToggleHoverMode: HandleUiaToggleHoverMode(json); break;
                case WebCommand.TestReportException: HandleTestReportException(json); break;
                case WebCommand.TestManagedCrash: HandleTestManagedCrash(json); break;
                case WebCommand.TestNativeCrash: HandleTestNativeCrash(json); break;
                case WebCommand.TestNativeSentry: HandleTestNativeSentry(json); break;
                case WebCommand.LoginTrySso: HandleLoginTrySso(json); break;
                case WebCommand.LoginTryOffline: HandleLoginTryOffline(json); break;
                case WebCommand.LoginShow: HandleLoginShow(json); break;
                case WebCommand.LoginSessionExpired: HandleLoginSessionExpired(json); break;
                case WebCommand.LoginNetworkError: HandleLoginNetworkError(json); break;
                case WebCommand.LoginAuthFailed: HandleLoginAuthFailed(json); break;
                case WebCommand.LoginClear: HandleLoginClear(json); break;
                case WebCommand.LoginKillSwitch: HandleLoginKillSwitch(json); break;
                case WebCommand.LoginTokenRefreshFailed: HandleLoginTokenRefreshFailed(json); break;
                case WebCommand.LoginInProgress: HandleLoginInProgress(json); break;
                case WebCommand.LoginConnectionTimeout: HandleLoginConnectionTimeout(json); break;
                case WebCommand.LoginUserLogout: HandleLoginUserLogout(json); break;
                case WebCommand.GetLaunchdarklySettings: HandleGetLaunchdarklySettings(json); break;
                case WebCommand.SetSetting: HandleSetSetting(json); break;
                case WebCommand.DeleteSetting: HandleDeleteSetting(json); break;
            }
        }
        catch
        {
            // Ignore malformed messages
        }
    }

    /// <summary>
    /// Replies with pong and the current TopMost flag every time. The first ping also sends an
    /// initial session, either the status manager's current one or a stub.
    /// </summary>
    private void HandlePing(string json)
    {
        // Handshake: respond with a small payload and proactively push current state so UI is ready
        PostJson(new { type = "pong", time = DateTime.UtcNow });
        PostJson(new { type = "topmost-state", value = TopMost });

        if (!_initialSessionSent)
        {
            _initialSessionSent = true;
            try
            {
                // Try to emit the last known session once available
                var getCurrentSession = _statusManager.GetType().GetMethod("GetCurrentSession");
                // GetCurrentSession is looked up by name on the status manager's runtime type
                // rather than through the interface. If the method is absent, the invoke yields
                // null and the stub below is sent.
                object currentSession = getCurrentSession?.Invoke(_statusManager, null);

                if (currentSession is ISessionItem session)
                    OnCurrentSession(this, new DebugCurrentSessionEventArgs(session));
                else
                {
                    // Minimal stub if no session yet
                    uint pid = (uint)Process.GetCurrentProcess().Id;
                    // The stub uses this process's own id, so the page shows the assistant's icon
                    // until a real session event arrives.
                    var iconData = GetAppIconDataUri(pid);
                    PostJson(new
                    {
                        type = "session",
                        appName = "Raldevan Assistant",
                        displayName = "Raldevan Assistant",
                        icon = iconData,
                        title = "Debug Console",
                        start = DateTime.UtcNow.ToString("O"),
                        data = (object?)null
                    });
                }
            }
            catch
            {
                // Fallback minimal stub if anything goes wrong
                PostJson(new
                {
                    type = "session",
                    appName = "Raldevan Assistant",
                    displayName = "Raldevan Assistant",
                    title = "Debug Console",
                    start = DateTime.UtcNow.ToString("O")
                });
            }
        }
    }

    /// <summary>
    /// The theme is fixed to dark; the request JSON is not read.
    /// </summary>
    private void HandleRequestTheme(string json)
    {
        PostJson(new { type = "theme", value = "dark" });
    }

    private void HandleRequestTopmost(string json)
    {
        PostJson(new { type = "topmost-state", value = TopMost });
    }

    /// <summary>
    /// A value of true or false, or a string that parses as a bool such as "True", sets TopMost
    /// directly, and a missing value field toggles it. A value of another kind, such as 1, or
    /// unparsable JSON leaves TopMost unchanged. The current state is posted back in every case.
    /// </summary>
    private void HandleToggleTopmost(string json)
    {
        bool? requested = null;
        try
        {
            using var doc = JsonDocument.Parse(json);
            if (doc.RootElement.TryGetProperty("value", out var vEl))
            {
                switch (vEl.ValueKind)
                {
                    case JsonValueKind.True: requested = true; break;
                    case JsonValueKind.False: requested = false; break;
                    case JsonValueKind.String:
                        var s = vEl.GetString();
                        if (bool.TryParse(s, out var b)) requested = b;
                        break;
                }
            }
            else
            {
                requested = !TopMost;
            }
        }
        catch { requested = null; }

        if (requested.HasValue)
            TopMost = requested.Value;

        PostJson(new { type = "topmost-state", value = TopMost });
    }

    /// <summary>
    /// Hands the offline switch to the status manager and only acknowledges; the new state is not
    /// reported here.
    /// </summary>
    private void HandleToggleOffline(string json)
    {
        _statusManager.DebugToggleOffline();
        PostJson(new { type = "offline-toggled" });
    }

    /// <summary>
    /// Opens Explorer with the database location as its argument. Blank locations and start
    /// failures are ignored silently.
    /// </summary>
    private void HandleOpenDbFolder(string json)
    {
        try
        {
            var path = _localDatabase.GetFileLocation();
            if (!string.IsNullOrWhiteSpace(path))
                Process.Start("explorer.exe", path);
        }
        catch { }
    }

    private void HandleOpenVaultFolder(string json)
    {
        try
        {
            var path = _tokenVault.GetFileLocation();
            if (!string.IsNullOrWhiteSpace(path))
                Process.Start("explorer.exe", path);
        }
        catch { }
    }

    /// <summary>
    /// Deletes the users collection in the local database. There is no try here, so a failure is
    /// swallowed by the dispatcher's catch and no acknowledgement is sent.
    /// </summary>
    private void HandleClearUserData(string json)
    {
        _localDatabase.DebugDeleteUsersCollection();
        PostJson(new { type = "user-data-cleared" });
    }

    /// <summary>
    /// Lists the desktop's direct children, skipping this process's own windows. Each one goes
    /// through MapFlaUiNode, which also caches it so later child or detail requests can refer to it
    /// by id.
    /// </summary>
    private void HandleUiaRequestRoots(string json)
    {
        try
        {
            bool refresh = false;
            try
            {
                using var doc = System.Text.Json.JsonDocument.Parse(json);
                // Only a JSON true triggers a refresh. A refresh disposes the cached window
                // captures and forgets every cached element, so ids handed out earlier become
                // unknown.
                refresh = doc.RootElement.TryGetProperty("refresh", out var r) && r.ValueKind == System.Text.Json.JsonValueKind.True;
            }
            catch { }
            if (refresh)
            {
                ClearTopWindowCaptureCache();
                _flaUiCache.Clear();
            }
            var automation = GetFlaUiAutomation();
            var desktop = automation.GetDesktop();
            // An element whose process id cannot be read is kept rather than dropped.
            var roots = desktop.FindAllChildren()
                               .Where(el => { try { return el.Properties.ProcessId.ValueOrDefault != Process.GetCurrentProcess().Id; } catch { return true; } })
                               .Select(MapFlaUiNode)
                               .ToArray();
            PostJson(new { type = "uia-roots", data = roots });
        }
        catch (Exception ex)
        {
            PostJson(new { type = "uia-error", message = ex.Message });
        }
    }

    /// <summary>
    /// Only the static capture cache is emptied; the element cache stays intact.
    /// </summary>
    private void HandleUiaClearCaptureCache(string json)
    {
        try
        {
            ClearTopWindowCaptureCache();
            PostJson(new { type = "uia-cache-cleared" });
        }
        catch (Exception ex)
        {
            PostJson(new { type = "uia-error", message = ex.Message });
        }
    }

    /// <summary>
    /// Children are resolved only for ids already in _flaUiCache. A missing or unknown id gets an
    /// empty list with the same id echoed, so the page can tell which node the reply belongs to.
    /// </summary>
    private void HandleUiaRequestChildren(string json)
    {
        try
        {
            using var doc = System.Text.Json.JsonDocument.Parse(json);
            string? id = doc.RootElement.TryGetProperty("id", out var el) ? el.GetString() : null;
            if (string.IsNullOrEmpty(id))
            {
                PostJson(new { type = "uia-children", id, data = Array.Empty<object>() });
                return;
            }
            if (!_flaUiCache.TryGetValue(id, out var flaElement))
            {
                PostJson(new { type = "uia-children", id, data = Array.Empty<object>() });
                return;
            }
            // Mapping the children caches them too, which is what makes the next level expandable.
            var children = GetFlaUiChildren(flaElement).Select(MapFlaUiNode).ToArray();
            PostJson(new { type = "uia-children", id, data = children });
        }
        catch (Exception ex)
        {
            PostJson(new { type = "uia-error", message = ex.Message });
        }
    }

    /// <summary>
    /// Follows the same id rules as the children request; an unknown id yields data null rather
    /// than an error.
    /// </summary>
    private void HandleUiaRequestDetails(string json)
    {
        try
        {
            using var doc = System.Text.Json.JsonDocument.Parse(json);
            string? id = doc.RootElement.TryGetProperty("id", out var el) ? el.GetString() : null;
            if (string.IsNullOrEmpty(id))
            {
                PostJson(new { type = "uia-details", data = (object?)null });
                return;
            }
            if (!_flaUiCache.TryGetValue(id, out var flaElement))
            {
                PostJson(new { type = "uia-details", data = (object?)null });
                return;
            }
            var details = MapFlaUiDetails(flaElement);
            PostJson(new { type = "uia-details", data = details });
        }
        catch (Exception ex)
        {
            PostJson(new { type = "uia-error", message = ex.Message });
        }
    }

    /// <summary>
    /// Static, so it is shared by every window instance. It holds bitmaps keyed by window handle,
    /// which must be disposed when cleared.
    /// </summary>
    private static readonly System.Collections.Concurrent.ConcurrentDictionary<IntPtr, System.Drawing.Bitmap> _topWindowCaptureCache = new System.Collections.Concurrent.ConcurrentDictionary<IntPtr, System.Drawing.Bitmap>();

    /// <summary>
    /// Disposes each bitmap before clearing, so GDI+ resources are released rather than left to
    /// finalization. Failures are ignored per entry, so one bad bitmap does not stop the rest.
    /// </summary>
    private static void ClearTopWindowCaptureCache()
    {
        try
        {
            foreach (var kv in _topWindowCaptureCache)
            {
                try { kv.Value?.Dispose(); } catch { }
            }
            _topWindowCaptureCache.Clear();
        }
        catch { }
    }

    /// <summary>
    /// Only enable: true starts hover mode; false, a missing field or any other value stops it. The
    /// reply reports the resulting state.
    /// </summary>
    private void HandleUiaToggleHoverMode(string json)
    {
        try
        {
            using var doc = System.Text.Json.JsonDocument.Parse(json);
            bool enable = doc.RootElement.TryGetProperty("enable", out var e) && e.ValueKind == System.Text.Json.JsonValueKind.True;
            if (enable) StartHoverModeInternal(); else StopHoverModeInternal();
            PostJson(new { type = "uia-hover-mode", enabled = _hoverModeEnabled });
        }
        catch { }
    }

    /// <summary>
    /// Does nothing if hover mode is already on. The highlighter and timer are created once and
    /// reused. Removing the Tick handler before adding it keeps a restart from subscribing twice
    /// and doubling the ticks.
    /// </summary>
    private void StartHoverModeInternal()
    {
        if (_hoverModeEnabled) return;
        _hoverModeEnabled = true;
        _hoverActive = false;
        if (_hoverHighlighter == null)
            _hoverHighlighter = new HighlightForm();
        if (_hoverTimer == null)
            _hoverTimer = new System.Windows.Forms.Timer { Interval = 100 };
        _hoverTimer.Tick -= HoverTimerOnTick;
        _hoverTimer.Tick += HoverTimerOnTick;
        _hoverTimer.Start();
    }

    /// <summary>
    /// Stops ticking and hides the highlight but keeps the timer and highlighter for reuse. It does
    /// not show the window itself.
    /// </summary>
    private void StopHoverModeInternal()
    {
        _hoverModeEnabled = false;
        _hoverActive = false;
        try { _hoverTimer?.Stop(); } catch { }
        try { _hoverHighlighter?.HideHighlight(); } catch { }
    }

    /// <summary>
    /// Runs every 100 ms while hover mode is on and acts as a small state machine on the Ctrl key.
    /// Pressing Ctrl hides this window and highlights whatever UIA element is under the cursor.
    /// Releasing Ctrl selects that element in the page and ends hover mode.
    /// </summary>
    private void HoverTimerOnTick(object? sender, EventArgs e)
    {
        try
        {
            // Detect Ctrl state regardless of focus
            var ctrl = IsCtrlDown();
            // If hover mode disabled, ensure we stop any lingering states
            if (!_hoverModeEnabled)
            {
                // Covers a tick that arrives after hover mode was switched off while Ctrl was
                // still held: the highlight is cleared and the hidden window is shown again.
                if (_hoverActive)
                {
                    _hoverActive = false;
                    try { _hoverHighlighter?.HideHighlight(); } catch { }
                    try { if (!this.IsDisposed) this.Show(); } catch { }
                }
                return;
            }

            if (ctrl)
            {
                if (!_hoverActive)
                {
                    // The window is hidden once, on the rising edge of Ctrl, so the element under
                    // the cursor belongs to the inspected application rather than to this console.
                    _hoverActive = true;
                    // Hide this debug window while in hover mode so the UI under cursor is visible
                    try { if (!this.IsDisposed) this.Hide(); } catch { }
                }
                // A short-lived automation with a 250 ms timeout is created and disposed on every
                // tick, so a slow provider cannot stall the UI thread for the shared 2000 ms
                // timeout.
                using var uia = new UIA3Automation { TransactionTimeout = TimeSpan.FromMilliseconds(250) };
                // Highlight the element under the cursor
                var pt = Cursor.Position;
                AutomationElement hoveredElement = null;
                try { hoveredElement = uia.FromPoint(pt); } catch { hoveredElement = null; }
                if (hoveredElement != null)
                {
                    // Bounds are copied into a System.Drawing rectangle in screen coordinates for
                    // the highlighter.
                    var r = hoveredElement.BoundingRectangle;
                    var bounds = new Rectangle(r.X, r.Y, r.Width, r.Height);
                    _hoverHighlighter?.HighlightElement(bounds);
                }
                else
                {
                    _hoverHighlighter?.HideHighlight();
                }
                return;
            }
            else
            {
                if (_hoverActive)
                {
                    // On Ctrl release, the element under the cursor is resolved with the shared
                    // automation. Its full ancestor path of ids is posted so the page can expand
                    // the tree down to it.
                    _hoverActive = false;
                    _hoverHighlighter?.HideHighlight();
                    // Select and focus the element under the cursor by sending the exact path
                    try
                    {
                        var pt = Cursor.Position;
                        var automation = GetFlaUiAutomation();
                        var target = automation.FromPoint(pt);
                        var pathIds = BuildPathIdsForFlaUiElement(target);
                        if (pathIds != null && pathIds.Length > 0)
                        {
                            PostJson(new { type = "uia-select-path", ids = pathIds });
                        }
                    }
                    catch { }
                    // Turn off hover mode and notify UI
                    try
                    {
                        // Hover mode ends after one selection, and the page is told so its toggle
                        // matches.
                        StopHoverModeInternal();
                        PostJson(new { type = "uia-hover-mode", enabled = false });
                    }
                    catch { }
                    try { if (!this.IsDisposed) this.Show(); } catch { }
                }
            }
        }
        catch { }
    }

    /// <summary>
    /// The high bit 0x8000 of GetAsyncKeyState is set while the key is physically down. If the call
    /// throws, the WinForms modifier state is used instead.
    /// </summary>
    private static bool IsCtrlDown()
    {
        try { return (GetAsyncKeyState(VirtualKeys.VK_CONTROL) & 0x8000) != 0; }
        catch { return (Control.ModifierKeys & Keys.Control) == Keys.Control; }
    }

    /// <summary>
    /// Walks up the control view from the element, pushing each node on a stack, then pops them so
    /// the array runs from the outermost ancestor down to the element itself: [idTop, …, idWindow,
    /// idPane, idButton]. Every node is cached under its id. A null element gives null, and the
    /// climb stops at any error, keeping what was collected so far.
    /// </summary>
    private string[] BuildPathIdsForFlaUiElement(AutomationElement el)
    {
        try
        {
            if (el == null) return null;
            var automation = GetFlaUiAutomation();
            var walker = automation.TreeWalkerFactory.GetControlViewWalker();
            var stack = new Stack<AutomationElement>();
            AutomationElement cur = el;
            // Caps the climb at 512 ancestors, so a tree with a cycle cannot loop forever.
            int guard = 0; // avoid infinite loops on malformed trees
            while (cur != null && guard++ < 512)
            {
                stack.Push(cur);
                try
                {
                    var parent = walker.GetParent(cur);
                    if (parent == null) break;
                    cur = parent;
                }
                catch { break; }
            }
            var list = new System.Collections.Generic.List<string>();
            while (stack.Count > 0)
            {
                var node = stack.Pop();
                var id = MakeFlaUiId(node);
                _flaUiCache[id] = node;
                list.Add(id);
            }
            return list.ToArray();
        }
        catch { return null; }
    }

    /// <summary>
    /// Captures the client area of the top-level window that owns the cached element. Every failure
    /// before or during the capture (unknown id, no native handle, no client rect, no bitmap)
    /// answers with image null rather than an error.
    /// </summary>
    private void HandleUiaRequestRootScreenshot(string json)
    {
        try
        {
            using var doc = System.Text.Json.JsonDocument.Parse(json);
            string? id = doc.RootElement.TryGetProperty("id", out var el) ? el.GetString() : null;
            if (string.IsNullOrEmpty(id) || !_flaUiCache.TryGetValue(id, out var flaElement))
            {
                PostJson(new { type = "uia-root-screenshot", id, image = (string?)null });
                return;
            }

            // Resolve the owning top-level window handle and capture entire window w/o borders/titlebar
            IntPtr nativeHwnd = IntPtr.Zero;
            // Many UIA elements have no window of their own; without a handle there is nothing to
            // capture.
            try { nativeHwnd = flaElement.Properties.NativeWindowHandle.ValueOrDefault; } catch { }
            if (nativeHwnd == IntPtr.Zero)
            {
                PostJson(new { type = "uia-root-screenshot", id, image = (string?)null });
                return;
            }
            // GA_ROOTOWNER climbs to the top-level owner, so a child control's screenshot shows
            // its whole window.
            var root = GetAncestor(nativeHwnd, GA_ROOTOWNER);
            if (root == IntPtr.Zero) root = nativeHwnd;

            // Compute client size
            if (!GetClientRect(root, out var crect)) { PostJson(new { type = "uia-root-screenshot", id, image = (string?)null }); return; }
            // Both sizes are at least 1, so a collapsed window still reports a non-zero frame to
            // the page.
            int cw = Math.Max(1, crect.Right - crect.Left);
            int ch = Math.Max(1, crect.Bottom - crect.Top);

            // Compute client offset in screen for correct clip placement
            POINT p0 = new POINT { X = 0, Y = 0 };
            // p0 becomes the screen position of the client area's top-left corner, for example
            // (108, 231). The page uses it to place element rectangles, which are in screen
            // coordinates, onto the image.
            try { ClientToScreen(root, ref p0); } catch { p0 = new POINT { X = 0, Y = 0 }; }

            // Capture the client area via the DWM thumbnail path
            using var bmp = CaptureWindow(root, useDwm: true);
            // Null when composition is off, when the window is minimized, hidden or cloaked, or
            // when the capture came out blank.
            if (bmp == null) { PostJson(new { type = "uia-root-screenshot", id, image = (string?)null }); return; }

            using var ms = new System.IO.MemoryStream();
            bmp.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
            var b64 = Convert.ToBase64String(ms.ToArray());
            string dataUri = $"data:image/png;base64,{b64}";
            // Include offsets so client can crop/align overlays relative to the screenshot
            PostJson(new { type = "uia-root-screenshot", id, image = dataUri, ox = p0.X, oy = p0.Y, width = cw, height = ch });
        }
        catch (Exception ex)
        {
            PostJson(new { type = "uia-error", message = ex.Message });
        }
    }

    /// <summary>
    /// Returns the id path from a top-level window down to the first element whose normalized
    /// fields contain the query. requestId is echoed so the page can tell answers apart. A
    /// requestId that is not an integer makes GetInt32 throw, and that is reported as uia-error.
    /// </summary>
    private void HandleUiaSearch(string json)
    {
        try
        {
            using var doc = System.Text.Json.JsonDocument.Parse(json);
            string? query = doc.RootElement.TryGetProperty("query", out var el) ? el.GetString() : null;
            int? requestId = doc.RootElement.TryGetProperty("requestId", out var reqEl) ? reqEl.GetInt32() : (int?)null;
            if (string.IsNullOrWhiteSpace(query))
            {
                // An empty query is answered without a requestId.
                PostJson(new { type = "uia-search-result", path = Array.Empty<string>() });
                return;
            }

            // Perform DFS search on the FlaUI desktop tree
            var path = FindFirstMatch(query);
            PostJson(new { type = "uia-search-result", path = path ?? Array.Empty<string>(), requestId });
        }
        catch (Exception ex)
        {
            PostJson(new { type = "uia-error", message = ex.Message });
        }
    }

    /// <summary>
    /// Like search, but collects every match within FindAllMatches' limits, each as its own id
    /// path.
    /// </summary>
    private void HandleUiaFilter(string json)
    {
        try
        {
            using var doc = System.Text.Json.JsonDocument.Parse(json);
            string? query = doc.RootElement.TryGetProperty("query", out var el) ? el.GetString() : null;
            int? requestId = doc.RootElement.TryGetProperty("requestId", out var reqEl) ? reqEl.GetInt32() : (int?)null;
            if (string.IsNullOrWhiteSpace(query))
            {
                PostJson(new { type = "uia-filter-result", paths = Array.Empty<string[]>() });
                return;
            }

            var paths = FindAllMatches(query);
            PostJson(new { type = "uia-filter-result", paths, requestId });
        }
        catch (Exception ex)
        {
            PostJson(new { type = "uia-error", message = ex.Message });
        }
    }

    /// <summary>
    /// Checks an XPath against a live window by running the extractor twice: first with the debug
    /// API and a 60000 ms timeout, then with the regular API. The debug run decides success: null
    /// means element not found, and empty means no value. On success the message is the regular
    /// value, or the debug text if that is empty. timingMs carries the debug run's time and
    /// debugTimingMs the regular run's.
    /// </summary>
    private async Task HandleUiaVerifyXPathAsync(string json)
    {
        try
        {
            using var doc = System.Text.Json.JsonDocument.Parse(json);
            var root = doc.RootElement;

            string? xpath = root.TryGetProperty("xpath", out var xEl) ? xEl.GetString() : null;
            if (string.IsNullOrWhiteSpace(xpath))
            {
                PostJson(new { type = "uia-verify-xpath-result", status = "error", message = "Missing xpath", timingMs = 0, debugTimingMs = 0 });
                return;
            }

            // Strip xpath:// prefix if present
            string xp = xpath.StartsWith("xpath://", StringComparison.OrdinalIgnoreCase)
                ? xpath.Substring("xpath://".Length)
                : xpath;

            // Strip root Document/Window segments since client already scopes to correct root
            xp = StripRootXPathSegments(xp);

            // Extract HWND from message. Prefer 'hwnd' (raw window handle from FlaUI root), fallback to 'elementId'
            IntPtr hwnd = IntPtr.Zero;
            // The handle may arrive as a number or as a numeric string; "132456" and 132456 both
            // give handle 132456, and any other form leaves it zero.
            try
            {
                if (root.TryGetProperty("hwnd", out var hp))
                {
                    switch (hp.ValueKind)
                    {
                        case System.Text.Json.JsonValueKind.String:
                            var sId = hp.GetString();
                            if (long.TryParse(sId, out var numv)) hwnd = (IntPtr)numv;
                            break;
                        case System.Text.Json.JsonValueKind.Number:
                            hwnd = (IntPtr)hp.GetInt64();
                            break;
                    }
                }
            }
            catch { hwnd = IntPtr.Zero; }

            // Fallback: the cached element's own handle, or the first ancestor that has one.
            if (hwnd == IntPtr.Zero)
            {
                // Try elementId from FlaUI cache
                var id = root.TryGetProperty("elementId", out var idEl) ? idEl.GetString() : null;
                if (!string.IsNullOrEmpty(id) && _flaUiCache.TryGetValue(id, out var flaEl))
                {
                    hwnd = TryGetWindowHandleFromElement(flaEl);
                }
            }

            if (hwnd == IntPtr.Zero)
            {
                PostJson(new { type = "uia-verify-xpath-result", status = "error", message = "No active window handle available. Try clicking on the root window in the tree first.", timingMs = 0, debugTimingMs = 0 });
                return;
            }

            // Resolve XPath extractor using available services
            var extractor = TryResolveXPathExtractor();
            // A new extractor is built for each verification.
            if (extractor == null)
            {
                PostJson(new { type = "uia-verify-xpath-result", status = "error", message = "Extractor not available", timingMs = 0, debugTimingMs = 0 });
                return;
            }

            // Debug timing via async API
            string? dbg = null;
            var swd = System.Diagnostics.Stopwatch.StartNew();
            try
            {
                dbg = await extractor.ExtractValueDebugAsync(hwnd, xp, timeoutMs: 60000);
            }
            catch { dbg = null; }
            swd.Stop();

            // Measured over the whole debug call, including time spent in a timeout or an
            // exception.
            int debugMs = (int)swd.ElapsedMilliseconds;
            if (string.IsNullOrEmpty(dbg))
            {
                PostJson(new { type = "uia-verify-xpath-result", status = "error", message = dbg == null ? "Element not found" : "No value found", timingMs = debugMs, debugTimingMs = 0 });
                return;
            }

            // Real timing via async API
            string? value = null;
            var sw = System.Diagnostics.Stopwatch.StartNew();
            try
            {
                value = await extractor.ExtractValueAsync(hwnd, xp);
            }
            catch { value = null; }
            sw.Stop();
            int timingMs = (int)sw.ElapsedMilliseconds;

            var result = string.IsNullOrEmpty(value) ? dbg : value;
            PostJson(new { type = "uia-verify-xpath-result", status = "success", message = result, timingMs = debugMs, debugTimingMs = timingMs });
        }
        catch (Exception ex)
        {
            PostJson(new { type = "uia-verify-xpath-result", status = "error", message = ex.Message, timingMs = 0, debugTimingMs = 0 });
        }
    }

    // Build the XPath extractor from DI services, constructing fallbacks where a service is missing
    private Raldevan.CaptureManager.ValueExtractors.XPath.XPathValueExtractor TryResolveXPathExtractor()
    {
        // Takes the logger, feature manager and STA thread manager from Program.ServiceProvider
        // when it is set and has them registered. Otherwise it falls back to a NullLogger, this
        // window's feature manager and a newly built StaThreadManager. Any failure, including a
        // throwing constructor, returns null, and the caller then reports "Extractor not
        // available".
        try
        {
            var logger = Program.ServiceProvider?.GetService(typeof(Raldevan.Base.Interfaces.ILogger)) as Raldevan.Base.Interfaces.ILogger
                         ?? new NullLogger();
            var features = Program.ServiceProvider?.GetService(typeof(Raldevan.Interfaces.IFeatureManager)) as Raldevan.Interfaces.IFeatureManager
                           ?? _featureManager;
            var win32Api = new Raldevan.Interop.Win32Api();
            // Resolve STA manager from DI; construct if not available
            var staManager = Program.ServiceProvider?.GetService(typeof(Raldevan.Interop.IStaThreadManager)) as Raldevan.Interop.IStaThreadManager
                              ?? new Raldevan.Shared.Threading.StaThreadManager(logger, features, null);
            
            return new Raldevan.CaptureManager.ValueExtractors.XPath.XPathValueExtractor(logger, features, win32Api, staManager);
        }
        catch { return null; }
    }

    /// <summary>
    /// Returns the element's own native handle, or else climbs at most 50 parents to the first one
    /// that has a handle. Returns zero if none is found or if any read throws.
    /// </summary>
    private static System.IntPtr TryGetWindowHandleFromElement(AutomationElement element)
    {
        try
        {
            var nativeHandle = element.Properties.NativeWindowHandle.ValueOrDefault;
            if (nativeHandle != System.IntPtr.Zero) return nativeHandle;
            var current = element;
            int guard = 50;
            while (guard-- > 0)
            {
                try
                {
                    var parent = current.Parent;
                    if (parent == null) break;
                    var h = parent.Properties.NativeWindowHandle.ValueOrDefault;
                    if (h != System.IntPtr.Zero) return h;
                    current = parent;
                }
                catch { break; }
            }
        }
        catch { }
        return System.IntPtr.Zero;
    }

    internal static string StripRootXPathSegments(string xpath)
    {
        if (string.IsNullOrWhiteSpace(xpath)) return xpath;

        string trimmed = xpath.TrimStart('/');
        // Descendant paths are left alone. The test uses the original string, so "//" is caught
        // before trimming removes it.
        if (xpath.StartsWith("//") || string.IsNullOrEmpty(trimmed))
            return xpath;

        string remaining = trimmed;
        bool stripped = false;

        // The pattern needs a following slash, so a path that is only "/Window" keeps its single
        // step.
        for (int i = 0; i < 2; i++)
        {
            var m = RootSegmentPattern.Match(remaining);
            if (!m.Success) break;
            remaining = remaining.Substring(m.Length);
            stripped = true;
        }

        if (!stripped) return xpath;
        // The leading slash is added back even if the input had none, so "Window/Edit" becomes
        // "/Edit".
        return "/" + remaining;
    }

    // Test handlers for debug console buttons
    private void HandleTestReportException(string json)
    {
        try
        {
            try
            {
                // Throwing null raises a NullReferenceException, which gives Sentry a real
                // exception with a stack trace. A debug-level message is captured first, then the
                // exception.
                throw null!;
            }
            catch (Exception ex)
            {
                SentrySdk.CaptureMessage("Test message for Sentry testing", Sentry.SentryLevel.Debug);
                SentrySdk.CaptureException(ex);
                PostJson(new { type = "test-done", action = "report-exception" });
            }
        }
        catch (Exception ex)
        {
            PostJson(new { type = "test-error", action = "report-exception", message = ex.Message });
        }
    }

    /// <summary>
    /// Hands the crash to SentrySdk.CauseCrash with the managed crash type. No reply is posted.
    /// </summary>
    private static void HandleTestManagedCrash(string json)
    {
        try
        {
            SentrySdk.CauseCrash(CrashType.Managed);
        }
        catch { }
    }

    /// <summary>
    /// Records a breadcrumb and calls Flush(500) on the native Sentry service so the breadcrumb
    /// goes out first. It then queues a write through a null pointer on the UI thread. The write
    /// runs after this handler returns, as a separate queued call, so it happens outside the
    /// dispatcher's try.
    /// </summary>
    [SuppressMessage("ReSharper", "NullDereference")]
    private unsafe void HandleTestNativeCrash(string json)
    {
        // Send breadcrumb before crashing
        _sentryNativeService?.AddBreadcrumb("WebDebugWindow: Simulating NATIVE CRASH (access violation)", "test");

        // Force send breadcrumb
        _sentryNativeService?.Flush(500);

        // IMPORTANT: Invoke on main thread so the exception handler can catch it
        BeginInvoke(new Action(() =>
        {
            // Intentional: write through a null pointer to generate an access violation (for testing only)
            int* nullPointer = (int*)0;
            *nullPointer = 1;
        }));
    }

    /// <summary>
    /// Tags, a breadcrumb and an info message go through the native Sentry service. The event id it
    /// returns is posted back, and it is null when the service is missing.
    /// </summary>
    private void HandleTestNativeSentry(string json)
    {
        try
        {
            // Test native Sentry SDK - safe test without raw marshalling
            _sentryNativeService?.SetTag("environment", "production");
            _sentryNativeService?.SetTag("test_type", "webdebug_native_sentry_test");
            _sentryNativeService?.AddBreadcrumb("WebDebugWindow: Native Sentry safe test", "test");

            // Use safe CaptureMessage method instead of raw marshalling
            string? eventId = _sentryNativeService?.CaptureMessage("TEST: Native Sentry SDK functionality test from WebDebugWindow", Raldevan.Interop.SentryNative.SentryLevel.Info);

            // Send back success result with the native event id
            PostJson(new { type = "test-done", action = "native-sentry", eventId });
        }
        catch (Exception ex)
        {
            PostJson(new { type = "test-error", action = "native-sentry", message = ex.Message });
        }
    }

    /// <summary>
    /// Each login handler opens the login UI with a LoginReason and, for most, a display message,
    /// then acknowledges with login-dispatched and an action name. Try-SSO, show and clear all use
    /// UserInitiated with no message, so they differ only in the action name posted back.
    /// </summary>
    private void HandleLoginTrySso(string json)
    {
        _loginService?.ShowLogin(LoginReason.UserInitiated);
        PostJson(new { type = "login-dispatched", action = "try-sso" });
    }

    private void HandleLoginTryOffline(string json)
    {
        // Uses the NetworkError reason with its own message to stand for an offline state.
        _loginService?.ShowLogin(LoginReason.NetworkError, "Simulated offline state");
        PostJson(new { type = "login-dispatched", action = "try-offline" });
    }

    private void HandleLoginShow(string json)
    {
        _loginService?.ShowLogin(LoginReason.UserInitiated);
        PostJson(new { type = "login-dispatched", action = "show" });
    }

    private void HandleLoginSessionExpired(string json)
    {
        _loginService?.ShowLogin(LoginReason.SessionExpired, "Session expired");
        PostJson(new { type = "login-dispatched", action = "session-expired" });
    }

    private void HandleLoginNetworkError(string json)
    {
        _loginService?.ShowLogin(LoginReason.NetworkError, "Network error");
        PostJson(new { type = "login-dispatched", action = "network-error" });
    }

    private void HandleLoginAuthFailed(string json)
    {
        _loginService?.ShowLogin(LoginReason.AuthenticationFailed, "Authentication failed");
        PostJson(new { type = "login-dispatched", action = "auth-failed" });
    }

    private void HandleLoginClear(string json)
    {
        _loginService?.ShowLogin(LoginReason.UserInitiated);
        PostJson(new { type = "login-dispatched", action = "clear" });
    }

    private void HandleLoginKillSwitch(string json)
    {
        _loginService?.ShowLogin(LoginReason.KillSwitchActivated, "Service temporarily unavailable");
        PostJson(new { type = "login-dispatched", action = "kill-switch" });
    }

    private void HandleLoginTokenRefreshFailed(string json)
    {
        _loginService?.ShowLogin(LoginReason.TokenRefreshFailed, "Token refresh failed");
        PostJson(new { type = "login-dispatched", action = "token-refresh-failed" });
    }

    private void HandleLoginInProgress(string json)
    {
        _loginService?.ShowLogin(LoginReason.LoginInProgress, "Login in progress");
        PostJson(new { type = "login-dispatched", action = "login-in-progress" });
    }

    private void HandleLoginConnectionTimeout(string json)
    {
        _loginService?.ShowLogin(LoginReason.ConnectionTimeout, "Connection timeout");
        PostJson(new { type = "login-dispatched", action = "connection-timeout" });
    }

    private void HandleLoginUserLogout(string json)
    {
        _loginService?.ShowLogin(LoginReason.UserLogout, "User logout");
        PostJson(new { type = "login-dispatched", action = "user-logout" });
    }

    /// <summary>
    /// Lists every flag with its value and the value's runtime type name; a bool flag gives type
    /// "Boolean" and a null value gives "null". ToDictionary throws on a repeated flag name, which
    /// ends in launchdarkly-settings-error. The environment field is the fixed string
    /// "development".
    /// </summary>
    private void HandleGetLaunchdarklySettings(string json)
    {
        try
        {
            var flags = _featureManager.GetAllFlags();
            var response = new 
            {
                type = "launchdarkly-settings",
                environment = "development",
                flags = flags.ToDictionary(
                    flag => flag.FlagName,
                    flag => new
                    {
                        defaultValue = flag.Value,
                        type = flag.Value?.GetType().Name ?? "null"
                    }
                ),
                lastFetch = DateTime.UtcNow.ToString("O")
            };
            PostJson(response);
        }
        catch (Exception ex)
        {
            PostJson(new { type = "launchdarkly-settings-error", error = ex.Message });
        }
    }

    /// <summary>
    /// flagName and value are required properties: GetProperty throws when either is missing, and
    /// the error is posted as setting-update-error. The value is converted to a CLR object and
    /// logged with its type. When no source is given, one is looked up among the known flags.
    /// </summary>
    private void HandleSetSetting(string json)
    {
        try
        {
            using var doc = JsonDocument.Parse(json);
            var root = doc.RootElement;
            
            var flagName = root.GetProperty("flagName").GetString();
            var valueElement = root.GetProperty("value");
            string? source = root.TryGetProperty("source", out var srcEl) ? srcEl.GetString() : null;
            
            if (string.IsNullOrEmpty(flagName))
            {
                PostJson(new { type = "setting-update-error", error = "Flag name is required" });
                return;
            }
            
            var valueObj = ConvertJsonElementToObject(valueElement);
            
            _statusManager.SendDebugMessage($"Converted value for '{flagName}': {valueObj?.GetType().Name ?? "null"} = {valueObj}");
            
            // Determine the source if not provided
            if (string.IsNullOrEmpty(source))
            {
                // Try to find the source from LaunchDarkly flags first (higher precedence)
                var flags = _featureManager.GetAllFlags();
                // Reuses the sequence if it is already an array, so it is enumerated only once for
                // both the lookup and the log line.
                var flagArray = flags as (string FlagName, string Source, object? Value)[] ?? flags.ToArray();
                // FirstOrDefault over value tuples returns a default tuple when nothing matches,
                // and its Source is null, so an unknown flag gets the "LaunchDarklyProvider"
                // source.
                source = flagArray.FirstOrDefault(f => f.FlagName == flagName).Source ?? "LaunchDarklyProvider";
                
                _statusManager.SendDebugMessage($"Available flags: {string.Join(", ", flagArray.Select(f => $"{f.FlagName}({f.Source})"))}");
                _statusManager.SendDebugMessage($"Determined source for '{flagName}': {source}");
            }
        }
        catch (Exception ex)
        {
            _statusManager.SendDebugMessage($"Exception setting flag: {ex.Message}");
            PostJson(new { type = "setting-update-error", error = ex.Message });
        }
    }

    /// <summary>
    /// Uses the same parsing and source lookup as HandleSetSetting, without a value. A missing
    /// flagName property throws and is posted as setting-delete-error.
    /// </summary>
    private void HandleDeleteSetting(string json)
    {
        try
        {
            using var doc = JsonDocument.Parse(json);
            var root = doc.RootElement;
            
            var flagName = root.GetProperty("flagName").GetString();
            string? source = root.TryGetProperty("source", out var srcEl) ? srcEl.GetString() : null;
            
            if (string.IsNullOrEmpty(flagName))
            {
                PostJson(new { type = "setting-delete-error", error = "Flag name is required" });
                return;
            }
            
            if (string.IsNullOrEmpty(source))
            {
                // Try to find the source from LaunchDarkly flags first (higher precedence)
                var flags = _featureManager.GetAllFlags();
                source = flags.FirstOrDefault(f => f.FlagName == flagName).Source ?? "LaunchDarklyProvider";
            }
        }
        catch (Exception ex)
        {
            _statusManager.SendDebugMessage($"Exception resetting flag: {ex.Message}");
            PostJson(new { type = "setting-delete-error", error = ex.Message });
        }
    }

    /// <summary>
    /// Turns a JSON value into plain CLR values. Numbers become int when they fit and double
    /// otherwise: 5 gives 5, while 5.5 and 3000000000 give doubles. Arrays become object?[] and
    /// objects become Dictionary&lt;string, object?&gt;, recursively; a repeated key in an object
    /// makes ToDictionary throw to the caller. Strings go through ConvertStringElement, which may
    /// parse embedded JSON.
    /// </summary>
    private static object? ConvertJsonElementToObject(JsonElement element)
    {
        return element.ValueKind switch
        {
            JsonValueKind.String => ConvertStringElement(element),
            JsonValueKind.Number => element.TryGetInt32(out var intVal) ? intVal : element.GetDouble(),
            JsonValueKind.True => true,
            JsonValueKind.False => false,
            JsonValueKind.Null => null,
            JsonValueKind.Array => element.EnumerateArray().Select(ConvertJsonElementToObject).ToArray(),
            JsonValueKind.Object => element.EnumerateObject().ToDictionary(prop => prop.Name, prop => ConvertJsonElementToObject(prop.Value)),
            _ => element.ToString()
        };
    }
    
    /// <summary>
    /// A string whose trimmed text starts with "{" or "[" is parsed as JSON; if that fails, it is
    /// parsed again after bare keys are quoted. "[1,2]" becomes an array of 1 and 2, and "{a:1}"
    /// becomes a dictionary with a = 1 on the second try. "hello", or text that stays unparsable,
    /// is returned as the string itself.
    /// </summary>
    private static object? ConvertStringElement(JsonElement element)
    {
        var stringValue = element.GetString();
        
        if (string.IsNullOrEmpty(stringValue))
            return stringValue;
            
        if (stringValue.TrimStart().StartsWith('{') || stringValue.TrimStart().StartsWith('['))
        {
            try
            {
                using var doc = JsonDocument.Parse(stringValue);
                return ConvertJsonElementToObject(doc.RootElement);
            }
            catch
            {
                try
                {
                    var fixedJson = FixCommonJsonIssues(stringValue);
                    using var doc = JsonDocument.Parse(fixedJson);
                    return ConvertJsonElementToObject(doc.RootElement);
                }
                catch { }
            }
        }
        
        return stringValue;
    }
    
    /// <summary>
    /// Quotes bare object keys: a word followed by optional spaces and a colon is wrapped in double
    /// quotes, so {a: 1, b:[2]} becomes {"a": 1, "b":[2]}. Keys that are already quoted are left
    /// alone, because their closing quote sits between the word and the colon.
    /// </summary>
    private static string FixCommonJsonIssues(string jsonString)
    {
        if (string.IsNullOrEmpty(jsonString))
            return jsonString;
            
        var trimmed = jsonString.Trim();
        
        return UnquotedJsonKeyPattern.Replace(trimmed, @"""$1""$2");
    }

    // Host -> Web streaming
    private void OnDebugMessage(object sender, DebugMessageEventArgs e)
    {
        // seq is taken with Interlocked because debug events may arrive from several threads, and
        // each message gets the next number.
        var seq = Interlocked.Increment(ref _logSequence);
        var payloadObj = e.DataObject;
        
        // Attempt to infer ProcessId from common object shapes and inject AppIconDataUri if missing
        if (e.DataObject != null)
        {
            try
            {
                uint? processId = null;
                // Handle dictionary-like
                if (e.DataObject is System.Collections.Generic.IDictionary<string, object?> dict)
                {
                    // The process id is accepted as a uint or a positive int. Other types, such as
                    // long, or a non-positive int leave it unknown, and no icon is added.
                    if (dict.TryGetValue("ProcessId", out var pidObj))
                    {
                        processId = pidObj switch
                        {
                            uint u => u,
                            int i when i > 0 => (uint)i,
                            _ => null
                        };
                    }
                    // An icon is added only when the payload lacks one. A concrete Dictionary is
                    // updated in place, so the sender's own object gains the key; any other
                    // dictionary type is copied first.
                    if (processId.HasValue && processId.Value > 0 && !dict.ContainsKey("AppIconDataUri"))
                    {
                        var iconUri = GetAppIconDataUri(processId.Value);
                        if (!string.IsNullOrEmpty(iconUri))
                        {
                            // Clone into a mutable dictionary for ActionProcessed or generic
                            var mutable = dict as System.Collections.Generic.Dictionary<string, object?> ?? new System.Collections.Generic.Dictionary<string, object?>(dict);
                            mutable["AppIconDataUri"] = iconUri;
                            payloadObj = mutable;
                        }
                    }
                }
            }
            catch { }
        }
        
        // The dictionary key AppIconDataUri keeps its casing in the output, because the camel-case
        // policy in PostJson applies to property names and not to dictionary keys.
        var payload = new
        {
            type = "debug",
            msg = e.Message,
            isMem = e.IsMemCache,
            data = payloadObj,
            seq = seq,
            time = DateTime.UtcNow
        };
        PostJson(payload);
    }

    /// <summary>
    /// Forwards a session change with the active window's names, title and icon and the session's
    /// logged object. A missing process id becomes 0, and anything GetAppIconDataUri cannot resolve
    /// leaves icon null. Other errors are logged back through the status manager rather than
    /// posted.
    /// </summary>
    private void OnCurrentSession(object sender, DebugCurrentSessionEventArgs e)
    {
        if (e.Session == null) return;
        try
        {
            uint pid = e.Session.ActiveWindowInformation.ProcessId ?? 0;
            var iconData = GetAppIconDataUri(pid);
            var payload = new
            {
                type = "session",
                appName = e.Session.ActiveWindowInformation.ProcessName ?? "",
                displayName = e.Session.ActiveWindowInformation.ProcessDisplayName ?? "",
                icon = iconData,
                title = e.Session.ActiveWindowInformation.Title ?? "",
                start = e.Session.StartTimeUtc,
                data = e.Session.ToLoggedObject()
            };
            PostJson(payload);
        }
        catch (Exception ex)
        {
            _statusManager.SendDebugMessage($"Error sending session update: {ex.Message}");
        }
    }

    /// <summary>
    /// Finds the process's executable path, then returns the cached PNG data URI for that path, or
    /// extracts the associated icon, encodes it as base64 PNG and caches it. The cache is keyed by
    /// executable path, so two processes of the same program share one entry, but the process is
    /// still opened on every call. A null process id returns null straight away.
    /// </summary>
    private string? GetAppIconDataUri(uint? processId)
    {
        if (!processId.HasValue)
            return null;
            
        try
        {
            // GetProcessById throws for an exited process, and MainModule can throw for a process
            // this one may not inspect; both end in the catch that returns null.
            using var process = Process.GetProcessById((int)processId.Value);
            var exePath = process.MainModule?.FileName;
            if (string.IsNullOrWhiteSpace(exePath))
                return null;

            if (_appIconCache.TryGetValue(exePath, out string cachedIconUri))
                return cachedIconUri;

            using var icon = System.Drawing.Icon.ExtractAssociatedIcon(exePath);
            if (icon == null)
                return null;

            using var bitmap = icon.ToBitmap();
            using var ms = new MemoryStream();
            bitmap.Save(ms, ImageFormat.Png);
            var base64 = Convert.ToBase64String(ms.ToArray());
            var dataUri = $"data:image/png;base64,{base64}";
            _appIconCache[exePath] = dataUri;
            return dataUri;
        }
        catch
        {
            return null; // Process may have exited or access denied
        }
    }

    /// <summary>
    /// Forwards the idle time and system state exactly as received.
    /// </summary>
    private void OnIdleTime(object sender, DebugIdleTimerEventArgs e)
    {
        var payload = new
        {
            type = "idle",
            idleThreshold = e.CurrentIdleTime,
            systemState = e.SystemState
        };
        PostJson(payload);
    }

    /// <summary>
    /// Serializes with camel-cased property names. The JSON is then queued while there is no core
    /// or the page has not yet sent a message; otherwise it is posted on the UI thread.
    /// Serialization and post failures are dropped silently.
    /// </summary>
    private void PostJson(object payload)
    {
        string json;
        try
        {
            json = JsonSerializer.Serialize(payload, new JsonSerializerOptions
            {
                PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
                WriteIndented = false
            });

            if (_core == null || !_pageReady)
            {
                // Queued messages keep their order and are sent by FlushPendingMessages once the
                // page sends its first message.
                lock (_queueLock)
                {
                    _pendingMessages.Enqueue(json);
                }
                return;
            }

            if (InvokeRequired)
            {
                // A post from a background thread is marshalled with BeginInvoke. The core is read
                // again inside, because it may be gone by the time the delegate runs.
                BeginInvoke(new Action(() =>
                {
                    try { _core?.PostWebMessageAsJson(json); } catch { }
                }));
            }
            else
            {
                _core.PostWebMessageAsJson(json);
            }
        }
        catch
        {
            // Ignore serialize/post errors
        }
    }

    // FlaUI automation helpers
    private UIA3Automation GetFlaUiAutomation()
    {
        // Creates one shared automation on first use, with 2000 ms transaction and connection
        // timeouts. FormClosing and Dispose null it, after which a call here creates a new one.
        if (_flaUiAutomation == null)
        {
            _flaUiAutomation = new UIA3Automation
            {
                // Set a transaction timeout to prevent UIA COM hangs
                TransactionTimeout = TimeSpan.FromMilliseconds(UiaPropertyTimeoutMs),
                // Set connection timeout to prevent hanging on remote connections
                ConnectionTimeout = TimeSpan.FromMilliseconds(UiaPropertyTimeoutMs)
            };
        }
        return _flaUiAutomation;
    }

    // Safely read a FlaUI property: returns defaultValue on error, null or empty string
    private static T TryGetFlaUi<T>(Func<T> getter, T defaultValue)
    {
        // Treats a thrown exception, a null and an empty string the same way and returns
        // defaultValue for all three; a HelpText of "" gives the supplied default.
        try
        {
            var value = getter();
            if (value is string s && string.IsNullOrEmpty(s)) return defaultValue;
            return value ?? defaultValue;
        }
        catch
        {
            return defaultValue;
        }
    }

    /// <summary>
    /// Builds a stable id from the UIA runtime id, so [42, 1234, 5] gives "f-42-1234-5". Without a
    /// runtime id it uses the native handle in decimal, such as "f-h-132456". As a last resort it
    /// makes a random GUID id that differs on every call, so such an element gets a new id and a
    /// new cache entry each time it is mapped.
    /// </summary>
    private static string MakeFlaUiId(AutomationElement el)
    {
        try
        {
            var runtimeId = el.Properties.RuntimeId.ValueOrDefault;
            if (runtimeId is {Length: > 0})
                return "f-" + string.Join("-", runtimeId);
        }
        catch { }
        try
        {
            var handle = el.Properties.NativeWindowHandle.ValueOrDefault;
            if (handle != IntPtr.Zero)
                return $"f-h-{handle}";
        }
        catch { }
        // Fallback: random id
        return "f-" + System.Guid.NewGuid().ToString("N");
    }

    /// <summary>
    /// Builds the tree-node summary the page shows and stores the element in _flaUiCache under its
    /// id. Each property is read in its own try, so one failing provider only blanks that field.
    /// displayName falls back from Name to "[AutomationId]", then "(ClassName)", then "(Unnamed)";
    /// a nameless element with AutomationId btnOk shows as "[btnOk]".
    /// </summary>
    private object MapFlaUiNode(AutomationElement el)
    {
        var id = MakeFlaUiId(el);
        _flaUiCache[id] = el; // ensure available for children lookup

        string controlType = "Custom";
        string localized = string.Empty;
        string name = string.Empty;
        string automationId = string.Empty;
        string className = string.Empty;
        string framework = string.Empty;
        int processId = 0;

        try
        {
            if (el.Properties.ControlType.TryGetValue(out var ct))
                controlType = ct.ToString();
        }
        catch { }

        try
        {
            if (el.Properties.LocalizedControlType.TryGetValue(out var lct))
                localized = lct ?? string.Empty;
        }
        catch { }

        try
        {
            if (el.Properties.Name.TryGetValue(out var nm))
                name = nm ?? string.Empty;
        }
        catch { }

        try
        {
            if (el.Properties.AutomationId.TryGetValue(out var aid))
                automationId = aid ?? string.Empty;
        }
        catch { }

        try
        {
            if (el.Properties.ClassName.TryGetValue(out var cls))
                className = cls ?? string.Empty;
        }
        catch { }

        try
        {
            if (el.Properties.FrameworkId.TryGetValue(out var fw))
                framework = fw ?? string.Empty;
        }
        catch { }

        try
        {
            if (el.Properties.ProcessId.TryGetValue(out var pid))
                processId = pid;
        }
        catch { }

        var displayName = name;
        if (string.IsNullOrWhiteSpace(displayName))
        {
            if (!string.IsNullOrWhiteSpace(automationId)) displayName = $"[{automationId}]";
            else if (!string.IsNullOrWhiteSpace(className)) displayName = $"({className})";
            else displayName = "(Unnamed)";
        }

        // Enumerates all children just to learn whether there is at least one, so the page can
        // show an expander without a second request.
        bool hasChildren = false;
        try
        {
            var kids = el.FindAllChildren();
            hasChildren = kids != null && kids.Length > 0;
        }
        catch { }

        // Extract app icon for process nodes (include as Base64)
        string iconDataUri = null;
        try
        {
            if (processId > 0)
            {
                // Icons here are keyed "icon-" plus the process id. These keys are separate from
                // the executable-path keys GetAppIconDataUri uses in the same dictionary, so the
                // two schemes never overwrite each other. Once an icon is found for a pid, it is
                // reused for the rest of the window's life.
                var cacheKey = $"icon-{processId}";
                if (_appIconCache.TryGetValue(cacheKey, out var cachedIconUri))
                {
                    iconDataUri = cachedIconUri;
                }
                else
                {
                    using var process = Process.GetProcessById(processId);
                    var exePath = process?.MainModule?.FileName;
                    // A path that no longer exists on disk is skipped, so ExtractAssociatedIcon is
                    // never called on a missing file.
                    if (!string.IsNullOrWhiteSpace(exePath) && File.Exists(exePath))
                    {
                        using var icon = System.Drawing.Icon.ExtractAssociatedIcon(exePath);
                        if (icon != null)
                        {
                            // Convert icon to base64 PNG
                            using var bitmap = icon.ToBitmap();
                            using var ms = new MemoryStream();
                            bitmap.Save(ms, ImageFormat.Png);
                            var base64 = Convert.ToBase64String(ms.ToArray());
                            iconDataUri = $"data:image/png;base64,{base64}";
                            _appIconCache[cacheKey] = iconDataUri;
                        }
                    }
                }
            }
        }
        catch { }

        // controlType gets a "ControlType." prefix, giving for example "ControlType.Button", or
        // "ControlType.Custom" when the type could not be read.
        return new
        {
            id,
            displayName,
            name,
            automationId,
            className,
            controlType = "ControlType." + controlType,
            localizedControlType = localized,
            framework,
            processId,
            hasChildren,
            iconDataUri
        };
    }

    /// <summary>
    /// Returns an empty array both when the element has no children and when reading them fails, so
    /// callers cannot tell the two apart.
    /// </summary>
    private AutomationElement[] GetFlaUiChildren(AutomationElement parent)
    {
        try
        {
            return parent.FindAllChildren() ?? Array.Empty<AutomationElement>();
        }
        catch { return Array.Empty<AutomationElement>(); }
    }

    /// <summary>
    /// Extends the node summary with bounds, state flags, the native handle, supported pattern
    /// names, raw properties, a root-stripped XPath and a PNG of the element's screen area. The
    /// summary comes back as object, so its fields are read back by reflection. Calling
    /// MapFlaUiNode also re-caches the element.
    /// </summary>
    private object MapFlaUiDetails(AutomationElement el)
    {
        var summary = MapFlaUiNode(el);
        // Core props
        Rectangle bounds = Rectangle.Empty;
        bool hasBounds = false;
        try
        {
            bounds = el.Properties.BoundingRectangle.ValueOrDefault;
            // Empty or zero-sized bounds mark the element as having no rectangle, and rect is then
            // sent as null.
            hasBounds = bounds.Width > 0 && bounds.Height > 0;
        }
        catch { }

        string helpText = TryGetFlaUi(() => el.Properties.HelpText.ValueOrDefault, string.Empty);
        bool isEnabled = TryGetFlaUi(() => el.Properties.IsEnabled.ValueOrDefault, false);
        bool isOffscreen = TryGetFlaUi(() => el.Properties.IsOffscreen.ValueOrDefault, false);
        long hwnd = 0;
        try
        {
            var h = el.Properties.NativeWindowHandle.ValueOrDefault;
            // The handle is sent as a 64-bit number, so the page can pass it back as hwnd in an
            // XPath verification.
            if (h != IntPtr.Zero) hwnd = h.ToInt64();
        }
        catch { }

        var patterns = new System.Collections.Generic.Dictionary<string, bool>();
        try
        {
            // Only pattern names are recorded, each mapped to true; their values are not read.
            foreach (var pattern in el.GetSupportedPatterns())
            {
                patterns[pattern.Name] = true;
            }
        }
        catch { }
        var props = new System.Collections.Generic.Dictionary<string, object?>();
        // props holds only values the provider actually reports. An unsupported property leaves
        // its key out rather than storing a default.
        try { if (el.Properties.Name.TryGetValue(out var nm)) props["Name"] = nm; } catch { }
        try { if (el.Properties.AutomationId.TryGetValue(out var aid)) props["AutomationId"] = aid; } catch { }
        try { if (el.Properties.ClassName.TryGetValue(out var cls)) props["ClassName"] = cls; } catch { }
        try { if (el.Properties.ControlType.TryGetValue(out var ct)) props["ControlType"] = ct.ToString(); } catch { }
        try { if (el.Properties.LocalizedControlType.TryGetValue(out var lct)) props["LocalizedControlType"] = lct; } catch { }
        try { if (el.Properties.FrameworkId.TryGetValue(out var fw)) props["FrameworkId"] = fw; } catch { }
        // Build XPath, stripping root Document/Window segments (hwnd is the root)
        string xpath = string.Empty;
        try
        {
            // The XPath that FlaUI builds from the desktop is made relative to the window by
            // stripping its Document and Window steps, which is the form HandleUiaVerifyXPathAsync
            // works with.
            string rawXpath = FlaUI.Core.Debug.GetXPathToElement(el, null) ?? string.Empty;
            xpath = StripRootXPathSegments(rawXpath);
        }
        catch { }

        // Active screenshot of the element (may be empty if bounds are invalid)
        string image = null;
        try
        {
            // Capture.Rectangle copies that area of the screen, so whatever covers the element at
            // that moment is what the image shows. Elements only 1 pixel wide or tall are skipped.
            if (hasBounds && bounds.Width > 1 && bounds.Height > 1)
            {
                using var img = FlaUI.Core.Capturing.Capture.Rectangle(bounds);
                using var ms = new MemoryStream();
                img.Bitmap.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
                var bytes = ms.ToArray();
                if (bytes.Length > 0)
                    image = "data:image/png;base64," + Convert.ToBase64String(bytes);
            }
        }
        catch { }

        // Each summary field is copied by reflection, and the ! asserts the property exists on the
        // anonymous type built in MapFlaUiNode. Renaming a field there makes this throw at run
        // time, and HandleUiaRequestDetails then posts uia-error.
        return new
        {
            id = summary.GetType().GetProperty("id")!.GetValue(summary),
            displayName = summary.GetType().GetProperty("displayName")!.GetValue(summary),
            name = summary.GetType().GetProperty("name")!.GetValue(summary),
            automationId = summary.GetType().GetProperty("automationId")!.GetValue(summary),
            className = summary.GetType().GetProperty("className")!.GetValue(summary),
            controlType = summary.GetType().GetProperty("controlType")!.GetValue(summary),
            framework = summary.GetType().GetProperty("framework")!.GetValue(summary),
            processId = summary.GetType().GetProperty("processId")!.GetValue(summary),
            iconDataUri = summary.GetType().GetProperty("iconDataUri")!.GetValue(summary),
            rect = hasBounds ? new { x = bounds.X, y = bounds.Y, width = bounds.Width, height = bounds.Height } : null,
            image,
            helpText,
            isEnabled,
            isOffscreen,
            hwnd,
            patterns,
            props,
            xpath
        };
    }

    /// <summary>
    /// Searches each top-level window except this process's own, depth first and with no node or
    /// time limit, and returns the id path to the first hit, such as [window, pane, button]. Null
    /// means no match or an error, and the caller turns it into an empty array.
    /// </summary>
    private string[] FindFirstMatch(string query)
    {
        try
        {
            var loweredQuery = query.Trim().ToLowerInvariant();
            var automation = GetFlaUiAutomation();
            var desktop = automation.GetDesktop();
            var selfPid = Process.GetCurrentProcess().Id;
            foreach (var child in desktop.FindAllChildren())
            {
                try { if (child.Properties.ProcessId.ValueOrDefault == selfPid) continue; } catch { }
                var path = new List<string>();
                if (DfsFindFlaUi(child, loweredQuery, path))
                    return path.ToArray();
            }
        }
        catch { }
        return null;
    }

    /// <summary>
    /// Pre-order search that pushes the element's id and returns true with the path intact on a
    /// match. It pops the id again when neither the element nor any descendant matches. Every
    /// visited element is cached, so each id in the returned path can be expanded or inspected
    /// later.
    /// </summary>
    private bool DfsFindFlaUi(AutomationElement el, string q, List<string> path)
    {
        var id = MakeFlaUiId(el);
        _flaUiCache[id] = el;
        path.Add(id);

        if (MatchesFlaUi(el, q)) return true;

        try
        {
            var children = el.FindAllChildren();
            if (children != null)
            {
                foreach (var ch in children)
                {
                    if (DfsFindFlaUi(ch, q, path)) return true;
                }
            }
        }
        catch { }

        path.RemoveAt(path.Count - 1);
        return false;
    }

    // Find all matches and return their paths using FlaUI (bounded by max results and visited nodes)
    private System.Collections.Generic.IEnumerable<string[]> FindAllMatches(string query)
    {
        var results = new System.Collections.Generic.List<string[]>();
        try
        {
            var loweredQuery = query.Trim().ToLowerInvariant();
            var sw = System.Diagnostics.Stopwatch.StartNew();
            // The caps are at most 2000 results (the value of UiaPropertyTimeoutMs), 100,000
            // visited nodes and about 2.5 s of wall time. Whatever was found when a cap is hit is
            // returned.
            int maxResults = UiaPropertyTimeoutMs;   // cap number of returned matches
            int maxNodes = 100_000;  // cap total nodes visited
            int maxTimeMs = 2_500;  // hard time budget
            int visited = 0;

            var automation = GetFlaUiAutomation();
            var desktop = automation.GetDesktop();
            var selfPid = Process.GetCurrentProcess().Id;
            foreach (var child in desktop.FindAllChildren())
            {
                try { if (child.Properties.ProcessId.ValueOrDefault == selfPid) continue; } catch { }
                var path = new List<string>();
                DfsCollectFlaUi(child, loweredQuery, path, results, maxResults, ref visited, maxNodes, sw, maxTimeMs);
                // The limits are also checked between top-level windows, so a spent budget stops
                // the outer loop too.
                if (results.Count >= maxResults || visited >= maxNodes || sw.ElapsedMilliseconds > maxTimeMs)
                    break;
            }
        }
        catch { }
        return results;
    }

    /// <summary>
    /// Recursive collector that shares the visited counter, by ref, and the stopwatch across the
    /// whole search. A match records a copy of the current path and still descends, so a matching
    /// Pane containing a matching Button produces two paths, [.., pane] and [.., pane, button].
    /// </summary>
    private void DfsCollectFlaUi(AutomationElement el, string q, List<string> path, List<string[]> results, int maxResults, ref int visited, int maxNodes, System.Diagnostics.Stopwatch sw, int maxTimeMs)
    {
        // Checked on entry, so a limit reached in a sibling subtree stops this call before it
        // caches or counts anything.
        if (results.Count >= maxResults || visited >= maxNodes || sw.ElapsedMilliseconds > maxTimeMs) return;

        var id = MakeFlaUiId(el);
        _flaUiCache[id] = el;
        path.Add(id);
        visited++;
        var matched = MatchesFlaUi(el, q);

        if (matched)
        {
            // ToArray copies the path, because the list keeps changing as the search backtracks.
            results.Add(path.ToArray());
            if (results.Count >= maxResults)
            {
                // When this match fills the quota, the node's children are not explored and the
                // path is popped before returning.
                path.RemoveAt(path.Count - 1);
                return;
            }
        }

        try
        {
            var children = el.FindAllChildren();
            if (children != null)
            {
                foreach (var ch in children)
                {
                    DfsCollectFlaUi(ch, q, path, results, maxResults, ref visited, maxNodes, sw, maxTimeMs);
                    if (results.Count >= maxResults || visited >= maxNodes || sw.ElapsedMilliseconds > maxTimeMs)
                        break;
                }
            }
        }
        catch { }

        // Backtrack: the path must end as it began for the caller's next sibling.
        path.RemoveAt(path.Count - 1);
    }

    // Match helpers for FlaUI search
    private static bool MatchesFlaUi(AutomationElement el, string q)
    {
        // Normalize: lowercase and remove all non alphanumeric characters
        var qn = NormalizeSearchQuery(q); // normalized query
        // The query is normalized again for every element. A query with no letters or digits, such
        // as "--", normalizes to empty and then matches nothing.
        if (string.IsNullOrEmpty(qn)) return false;

        try
        {
            var name = TryGetFlaUi(() => el.Properties.Name.ValueOrDefault, string.Empty);
            var automationId = TryGetFlaUi(() => el.Properties.AutomationId.ValueOrDefault, string.Empty);
            var className = TryGetFlaUi(() => el.Properties.ClassName.ValueOrDefault, string.Empty);
            var localized = TryGetFlaUi(() => el.Properties.LocalizedControlType.ValueOrDefault, string.Empty);
            var ctype = TryGetFlaUi(() => el.Properties.ControlType.ValueOrDefault.ToString(), string.Empty);

            // The query "Save As" normalizes to "saveas" and matches a Name of "Save as..."
            // because both sides lose case, spaces and punctuation.
            var fields = new[] { name, automationId, className, localized, ctype };
            if (fields.Any(f => ContainsNormalized(f, qn)))
                return true;

            // Value pattern (edit boxes, etc.)
            try
            {
                // Value pattern content catches edit boxes whose text is not in Name.
                var valuePattern = el.Patterns.Value.PatternOrDefault;
                if (valuePattern != null)
                {
                    var val = valuePattern.Value.ValueOrDefault;
                    if (ContainsNormalized(val, qn)) return true;
                }
            }
            catch { }

            // Text pattern (documents, rich text, etc.)
            try
            {
                var textPattern = el.Patterns.Text.PatternOrDefault;
                if (textPattern != null)
                {
                    // Only the first 4096 characters of a document are read, so text further in is
                    // not searched.
                    var doc = textPattern.DocumentRange?.GetText(4096) ?? string.Empty; // limit read
                    if (ContainsNormalized(doc, qn)) return true;
                }
            }
            catch { }
        }
        catch { }

        return false;
    }

    // Normalize strings for search: lowercase and remove all non alphanumeric characters
    private static string NormalizeSearchQuery(string s)
    {
        // "OK_Button-1" becomes "okbutton1". char.IsLetterOrDigit keeps letters from any script,
        // so accented and non-Latin characters remain.
        if (string.IsNullOrEmpty(s)) return string.Empty;
        var lower = s.ToLowerInvariant();
        var filtered = lower.Where(char.IsLetterOrDigit).ToArray();
        return new string(filtered);
    }

    private static bool ContainsNormalized(string s, string normalizedQuery)
    {
        // A substring test on normalized text; a null or empty field never matches.
        return !string.IsNullOrEmpty(s) && NormalizeSearchQuery(s).Contains(normalizedQuery);
    }

    /// <summary>
    /// Drains the queue one message at a time, holding the lock only for each dequeue so PostJson
    /// can keep enqueueing meanwhile, and posts on the UI thread. If a post throws, the loop stops
    /// and the remaining messages stay in the queue.
    /// </summary>
    private void FlushPendingMessages()
    {
        void Flush()
        {
            try
            {
                while (true)
                {
                    string? next = null;
                    lock (_queueLock)
                    {
                        if (_pendingMessages.Count > 0)
                            next = _pendingMessages.Dequeue();
                    }
                    if (next == null) break;
                    // Posting happens outside the lock, so a slow post does not block threads that
                    // are enqueueing.
                    _core!.PostWebMessageAsJson(next);
                }
            }
            catch { }
        }

        // With no core yet, the messages stay queued.
        if (_core == null) return;
        if (InvokeRequired) BeginInvoke(new Action(Flush)); else Flush();
    }

    // Capture helper that chooses GDI or DWM based on a parameter
    public static Bitmap? CaptureWindow(IntPtr hWnd, bool useDwm = false, int? x = null, int? y = null, int? width = null, int? height = null)
    {
        // A zero handle or a minimized window gives null before either path is tried. useDwm picks
        // the DWM thumbnail path; otherwise a GDI copy is made from the window's DC.
        if (hWnd == IntPtr.Zero) return null;
        if (IsIconic(hWnd)) return null; // Cannot capture minimized windows reliably

        if (!useDwm)
        {
            return CaptureWithGdi(hWnd, x, y, width, height);
        }
        else
        {
            return CaptureWithDwm(hWnd, x, y, width, height);
        }
    }

    // GDI path targets the window itself (client area), not the desktop clip.
    // The whole client area is copied from the window DC via BitBlt.
    private static Bitmap? CaptureWithGdi(IntPtr hWnd, int? x, int? y, int? width, int? height)
    {
        // Client size of the target window (client area excludes borders/titlebar)
        if (!GetClientRect(hWnd, out var crect)) return null;
        // GetClientRect gives the client size with a 0,0 origin, so Right - Left is the width. An
        // empty client area returns null.
        int clientW = crect.Right - crect.Left;
        int clientH = crect.Bottom - crect.Top;
        if (clientW <= 0 || clientH <= 0) return null;

        // Convert DPI: inputs are application coordinates (DIPs)
        float appDpiScale = GetDpiScaleForWindow(hWnd); // e.g., 1.0, 1.25, 1.5

        // Defaults clamp to client size
        int reqX = x ?? 0;
        int reqY = y ?? 0;
        int reqW = width ?? clientW;
        int reqH = height ?? clientH;

        int srcX = (int)Math.Round(reqX * appDpiScale);
        int srcY = (int)Math.Round(reqY * appDpiScale);
        int outW = (int)Math.Round(reqW * appDpiScale);
        int outH = (int)Math.Round(reqH * appDpiScale);

        // From here the copy covers the whole client area from its origin: a 1280x720 client gives
        // a 1280x720 bitmap, whatever x, y, width and height were passed.
        srcX = 0;
        srcY = 0;
        outW = clientW;
        outH = clientH;

        // The caller owns the returned bitmap and must dispose it.
        var bmp = new Bitmap(outW, outH);
        using var g = Graphics.FromImage(bmp);
        IntPtr dstDC = g.GetHdc();

        // GetDC returns a DC for the window's client area, which matches the client-sized bitmap.
        // It is released after the copy, and the bitmap's own HDC is released before the bitmap is
        // returned.
        IntPtr srcDC = GetDC(hWnd);
        // Releases the Graphics HDC and disposes the bitmap before returning null, so nothing is
        // left behind.
        if (srcDC == IntPtr.Zero) { g.ReleaseHdc(dstDC); bmp.Dispose(); return null; }

        BitBlt(dstDC, 0, 0, outW, outH, srcDC, srcX, srcY, SRCCOPY);

        ReleaseDC(hWnd, srcDC);
        g.ReleaseHdc(dstDC);
        return bmp;
    }


    // DWM path uses DwmRegisterThumbnail to mirror the thumbnail into a dedicated host window.
    // The host paints it without clipping, and we capture the host into the destination bitmap.
    // Note: Returns null if the DWM thumbnail is not visible (e.g., DWM composition disabled).
    private static Bitmap? CaptureWithDwm(IntPtr hWnd, int? x, int? y, int? width, int? height)
    {
        // Bail if composition is off
        if (!IsDwmCompositionEnabled(out bool comp) || !comp)
            return null;

        // Get client size of the target window
        if (!GetClientRect(hWnd, out RECT crect)) return null;
        // The client size of the target window is used as the clamp bounds for the requested
        // rectangle.
        int clientW = crect.Right - crect.Left;
        int clientH = crect.Bottom - crect.Top;
        if (clientW <= 0 || clientH <= 0) return null;

        // DPI scale: inputs are in "application coordinates" (DIP)
        float appDpiScale = GetDpiScaleForWindow(hWnd);

        // Compute source rect in physical pixels with clamping
        int srcX = x ?? 0;
        int srcY = y ?? 0;
        int srcW = width ?? clientW;
        int srcH = height ?? clientH;

        // Requested DIP values are scaled to pixels, then clamped. With defaults and a DPI of 144
        // (scale 1.5), a 1000x800 client gives 1500x1200, which is clamped back to 1000x800, so
        // the default result is the full client size.
        int physSrcX = (int)Math.Round(srcX * appDpiScale);
        int physSrcY = (int)Math.Round(srcY * appDpiScale);
        int physSrcW = (int)Math.Round(srcW * appDpiScale);
        int physSrcH = (int)Math.Round(srcH * appDpiScale);

        // Clamp to client bounds
        physSrcX = Math.Max(0, Math.Min(physSrcX, clientW));
        physSrcY = Math.Max(0, Math.Min(physSrcY, clientH));
        // Width and height stay at least 1 and within the client area from the clamped origin; x =
        // 900 at scale 1 on a 1000-wide client leaves a width of at most 100.
        physSrcW = Math.Max(1, Math.Min(physSrcW, clientW - physSrcX));
        physSrcH = Math.Max(1, Math.Min(physSrcH, clientH - physSrcY));

        if (physSrcW <= 0 || physSrcH <= 0)
            return null;

        // Create the offscreen host window sized to the source rect (no stretching).
        using var host = new OffscreenHostForm(physSrcW, physSrcH);
        // The off-screen host is sized to the clamped rectangle. Its handle must exist before it
        // can serve as a thumbnail destination.
        host.CreateControl(); // create HWND before thumbnailing

        IntPtr dwmHost = host.Handle;

        // Make the host visible so DWM actually renders the thumbnail (can still be entirely off-screen)
        host.Show();
        // Shown without activation at -32000,-32000, so DWM composes the thumbnail into it while
        // it stays out of view.
        host.Update();

        // Use the root owner window as DWM source
        IntPtr srcRoot = GetAncestor(hWnd, GA_ROOTOWNER);
        // Falls back to the given window when the ancestor lookup gives nothing usable.
        if (srcRoot == IntPtr.Zero || !IsWindow(srcRoot))
            srcRoot = hWnd; // fallback to target window
        // A minimized, invisible or cloaked source composes nothing, so null is returned before
        // registering. The host is hidden here and disposed by its using.
        if (IsIconic(srcRoot) || !IsWindow(srcRoot) || !IsWindowVisible(srcRoot) || IsCloaked(srcRoot))
        {
            host.Hide();
            return null;
        }

        // Register DWM thumbnail
        int hr = DwmRegisterThumbnail(dwmHost, srcRoot, out IntPtr thumb);
        // A nonzero HRESULT or a null thumbnail handle means there is no thumbnail, so the host is
        // hidden and null returned.
        if (hr != 0 || thumb == IntPtr.Zero)
        {
            // DWM failed to attach a thumbnail (e.g. source window is not composited).
            host.Hide();
            return null;
        }
        // The finally below unregisters the thumbnail and hides the host on every exit from this
        // point, including early returns.
        try
        {
            // The source rect always starts at 0,0 and fSourceClientAreaOnly is 1, so the
            // thumbnail shows the client area of the root window, without its frame.
            // physSrcX and physSrcY do not move it.
            var props = new DWM_THUMBNAIL_PROPERTIES
            {
                dwFlags = DWM_TNP_RECTDESTINATION | DWM_TNP_OPACITY | DWM_TNP_VISIBLE | DWM_TNP_SOURCECLIENTAREAONLY,
                fVisible = 1, // BOOL; thumbnail is visible

                // Destination = host client rect
                rcDestination = new RECT
                {
                    Left = 0,
                    Top = 0,
                    Right = physSrcW,
                    Bottom = physSrcH
                },
                // Source = target window area (physical px)
                rcSource = new RECT
                {
                    Left = 0,
                    Top = 0,
                    Right = physSrcW,
                    Bottom = physSrcH
                },
                opacity = 255,
                fSourceClientAreaOnly = 1, // BOOL; 1: client area only
            };
            // The destination and source rectangles have the same size, so the client area is
            // drawn 1:1 into the host without scaling.
            hr = DwmUpdateThumbnailProperties(thumb, ref props);
            if (hr != 0)
            {
                // Could not apply thumbnail properties
                return null;
            }

            // Ensure the frame renders before we capture
            host.Refresh();
            // Refresh and Update force a synchronous repaint of the host, and DwmFlush waits for
            // the compositor to apply pending changes before the capture.
            host.Update();
            // Flush the DWM batch so the thumbnail is composited before we print
            try { DwmFlush(); } catch { /* ignore */ }

            // Prefer a print-based capture that captures DWM/OpenGL/composited content.
            var dst = new Bitmap(physSrcW, physSrcH);
            // The caller owns the returned bitmap; HandleUiaRequestRootScreenshot disposes it with
            // using.
            using var g = Graphics.FromImage(dst);
            var dstDC = g.GetHdc();

            // Attempt PrintWindow with PW_RENDERFULLCONTENT first (works well for most composited windows).
            bool printed = false;
            try
            {
                // PrintWindow draws the host into the bitmap's DC. PW_RENDERFULLCONTENT asks for
                // composited content, which is where the thumbnail lives.
                printed = PrintWindow(dwmHost, dstDC, PW_RENDERFULLCONTENT);
            }
            catch
            {
                printed = false;
            }

            // Fallback to BitBlt from window DC if PrintWindow failed.
            if (!printed)
            {
                // GetWindowDC covers the whole host window, which has no border, so its origin
                // matches the client origin.
                IntPtr hostWindowDC = GetWindowDC(dwmHost);
                if (hostWindowDC == IntPtr.Zero)
                {
                    g.ReleaseHdc(dstDC);
                    dst.Dispose();
                    return null;
                }
                BitBlt(dstDC, 0, 0, physSrcW, physSrcH, hostWindowDC, 0, 0, SRCCOPY);
                ReleaseDC(dwmHost, hostWindowDC);
            }

            g.ReleaseHdc(dstDC);

            // If the destination is still essentially blank we are likely capturing
            // before the DWM compositor finished painting.
            if (!IsTriviallyBlank(dst))
            {
                // A blank result is disposed and reported as null, the same as a failure, so
                // callers never receive an unpainted frame.
                return dst;
            }

            dst.Dispose();
            return null;
        }
        finally
        {
            // Cleanup: unregister thumbnail and hide host
            DwmUnregisterThumbnail(thumb);
            host.Hide();
        }
    }

    /// <summary>
    /// Returns true only when the call itself succeeds with S_OK, in which case enabled carries the
    /// composition state. A missing entry point or any exception counts as failure, with enabled
    /// false.
    /// </summary>
    private static bool IsDwmCompositionEnabled(out bool enabled)
    {
        try
        {
            int result = DwmIsCompositionEnabled(out enabled);
            return result == 0; // S_OK
        }
        catch
        {
            enabled = false;
            return false;
        }
    }

    /// <summary>
    /// 96 DPI is scale 1, so 120 gives 1.25 and 144 gives 1.5. A zero result is treated as 96, and
    /// an exception gives 1.
    /// </summary>
    private static float GetDpiScaleForWindow(IntPtr hWnd)
    {
        try
        {
            uint dpi = GetDpiForWindow(hWnd);
            if (dpi == 0) dpi = 96;
            return dpi / 96f;
        }
        catch
        {
            return 1f;
        }
    }

    // Cloaked windows (common for UWP background layers) can still accept thumbnail registration but won't render visibly.
    private static bool IsCloaked(IntPtr hwnd)
    {
        // True only when the attribute query succeeds and reports a non-zero cloak value. On
        // errors the window is treated as not cloaked.
        try
        {
            int cloaked;
            return DwmGetWindowAttribute(hwnd, DWMWA_CLOAKED, out cloaked, sizeof(int)) == 0 && cloaked != 0;
        }
        catch { return false; }
    }

    // Detect if the bitmap is a single uniform color at a few sample points (e.g., not painted yet)
    private static bool IsTriviallyBlank(Bitmap bmp)
    {
        // Compares five sample pixels, the four corners and the centre, against the first one; any
        // difference means painted content. A window whose corners and centre share one colour,
        // such as a plain white page, also counts as blank. A 1x1 bitmap samples the same pixel
        // five times and is blank. Errors return false, so the caller keeps the bitmap.
        try
        {
            if (bmp.Width == 0 || bmp.Height == 0) return true;
            // Check a few sample points in the bitmap
            var sampleCoordinates = new[]
            {
                (0, 0),
                (bmp.Width-1, 0),
                (0, bmp.Height-1),
                (bmp.Width-1, bmp.Height-1),
                (bmp.Width/2, bmp.Height/2),
            };
            Color? firstPixel = null;
            foreach (var (px, py) in sampleCoordinates)
            {
                // Each coordinate is clamped into the bitmap; the sample points built above are
                // already in range for any non-empty size.
                var current = bmp.GetPixel(Math.Max(0, Math.Min(px, bmp.Width-1)), Math.Max(0, Math.Min(py, bmp.Height-1)));
                if (!firstPixel.HasValue)
                    firstPixel = current;
                else if (current != firstPixel.Value)
                    return false;
            }
            return true;
        }
        catch
        {
            return false;
        }
    }

    // Minimal offscreen host form used for DWM thumbnails.
    private sealed class OffscreenHostForm : Form
    {
        /// <summary>
        /// A borderless window kept off the taskbar, placed at -32000,-32000 with the exact pixel
        /// size of the capture. It stays hidden until CaptureWithDwm shows it.
        /// </summary>
        public OffscreenHostForm(int w, int h)
        {
            ShowInTaskbar = false;
            FormBorderStyle = FormBorderStyle.None;
            StartPosition = FormStartPosition.Manual;
            // Place far off-screen
            Location = new System.Drawing.Point(-32000, -32000);
            Size = new System.Drawing.Size(w, h);
            Visible = false;
        }

        /// <summary>
        /// Showing the host must not take focus away from whatever the user is working in.
        /// </summary>
        protected override bool ShowWithoutActivation => true;

        protected override CreateParams CreateParams
        {
            get
            {
                var cp = base.CreateParams;
                // WS_EX_TOOLWINDOW keeps the host out of the Alt+Tab list, and WS_EX_NOACTIVATE
                // stops clicks or Show from activating it.
                cp.ExStyle |= 0x00000080 /* WS_EX_TOOLWINDOW */ | 0x08000000 /* WS_EX_NOACTIVATE */;
                return cp;
            }
        }
    }

    /// <summary>
    /// Also releases the element cache and the shared automation, as FormClosing does. The
    /// null-conditional call and the nulled field make a second pass do nothing.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            components?.Dispose();
            try
            {
                _flaUiCache.Clear();
                _flaUiAutomation?.Dispose();
                _flaUiAutomation = null;
            }
            catch { }
        }
        base.Dispose(disposing);
    }

    // Message contract types for deserializing inbound messages from the web UI
    private enum WebCommand
    {
        /// <summary>
        /// Member order carries no meaning: values are only produced by ParseCommand and switched
        /// on, never serialized.
        /// </summary>
        Ping,
        RequestTheme,
        RequestTopmost,
        UiaToggleHoverMode,
        ToggleTopmost,
        ToggleOffline,
        OpenDbFolder,
        OpenVaultFolder,
        ClearUserData,
        UiaRequestRoots,
        UiaRequestChildren,
        UiaRequestDetails,
        UiaRequestRootScreenshot,
        UiaClearCaptureCache,
        UiaSearch,
        UiaFilter,
        UiaVerifyXPath,
        GetLaunchdarklySettings,
        SetSetting,
        DeleteSetting,
        TestReportException,
        TestManagedCrash,
        TestNativeCrash,
        TestAbnormalTerminate,
        TestNativeSentry,
        LoginTrySso,
        LoginTryOffline,
        LoginShow,
        LoginSessionExpired,
        LoginNetworkError,
        LoginAuthFailed,
        LoginClear,
        LoginKillSwitch,
        LoginTokenRefreshFailed,
        LoginInProgress,
        LoginConnectionTimeout,
        LoginUserLogout,
        /// <summary>
        /// The result of ParseCommand for a null or unrecognized type; the dispatcher has no case
        /// for it.
        /// </summary>
        Unknown
    }
}
