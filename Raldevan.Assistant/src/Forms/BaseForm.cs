using System.Runtime.Versioning;
using Raldevan.Base.Enums;
using Raldevan.Base.Events;
using Raldevan.Base.Interfaces;
using Raldevan.Interfaces;
using Raldevan.Interfaces.Views;
using Raldevan.Interop;
using Raldevan.Shared.Threading;
using Microsoft.Extensions.DependencyInjection;
using NavigateEventArgs = Raldevan.Base.Events.NavigateEventArgs;

namespace Raldevan.Assistant.Forms;

[SupportedOSPlatform("windows")]
public class BaseForm : Form, IBaseFormView
{
    private readonly IStatusManager? _statusManager;
    protected readonly ILogger? _logger;
    private readonly IStaThreadManager _staThreadManager;
    private const int SystemAboutId = 1;
    private const int SystemSwitchEnvId = 2;
    private const int SystemDebugId = 3;
    private const int SystemXPathFinderId = 4;
    private readonly IFeatureManager? _featureManager;
    private static bool _closeBehaviorNotified;
    private System.ComponentModel.IContainer? components = null;

    private bool AllowDebugWindow => _statusManager?.GetAllowDebugWindow() ?? false;
    protected IStatusManager? StatusManager => _statusManager;

    protected override CreateParams CreateParams
    {
        get
        {
            var cp = base.CreateParams;
            cp.ExStyle |= 0x02000000; // WS_EX_COMPOSITED for smoother double-buffering
            return cp;
        }
    }
    public void RestoreWindow()
    {
        // The window is restored from minimized before it is activated and shown.
        WindowState = FormWindowState.Normal;
        Activate();
        Show();
    }

    /// <summary>
    /// Parameterless constructor for WinForms designer support
    /// This constructor is required for the designer to instantiate the form
    /// </summary>
    public BaseForm() : this(null) // Call the main constructor with nulls
    {
        // Runs after the chained constructor, so the designer's Text and Icon replace the ones set
        // there.
        InitializeComponent();
        SetStyle(ControlStyles.OptimizedDoubleBuffer, true);
    }

    protected BaseForm(IStatusManager? statusManager, ILogger? logger = null, IStaThreadManager? staThreadManager = null, IFeatureManager? featureManager = null)
    {
        _statusManager = statusManager;
        _logger = logger;
        _featureManager = featureManager;
        // A fallback thread manager is created when none is injected, so _staThreadManager is
        // never null.
        _staThreadManager = staThreadManager ?? new StaThreadManager(_logger, featureManager);
        // A null environment is not "Production", so the title becomes "Raldevan Assistant - ()".
        if (statusManager != null && statusManager.RaldevanEnvironment?.Name != "Production")
            Text = $"Raldevan Assistant - ({statusManager.RaldevanEnvironment?.Name})";
        else Text = "Raldevan Assistant";

        Icon = Raldevan.Assistant.Properties.Resources.MainIcon;
    }

    protected override void OnHandleCreated(EventArgs e)
    {
        base.OnHandleCreated(e);

        IWin32Api win32 = new Win32Api();

        win32.AppendMenu(Handle, (uint)Raldevan.Interop.MenuFlags.MF_SEPARATOR, 0, "");
        win32.AppendMenu(Handle, (uint)Raldevan.Interop.MenuFlags.MF_STRING, SystemAboutId, "&About...");

        // The debug entries are decided once, when the handle is created, so a later change to the
        // debug setting does not add or remove them.
        if (AllowDebugWindow)
        {
            win32.AppendMenu(Handle, (uint)Raldevan.Interop.MenuFlags.MF_STRING, SystemDebugId, "&Debug...");
            win32.AppendMenu(Handle, (uint)Raldevan.Interop.MenuFlags.MF_STRING, SystemXPathFinderId, "&XPath Finder...");
            win32.AppendMenu(Handle, (uint)Raldevan.Interop.MenuFlags.MF_STRING, SystemSwitchEnvId,
                    $"&Switch to {(_statusManager?.RaldevanEnvironment?.Name == "Production" ? "Development" : "Production")}");
        }

    }

    /// <summary>
    /// Default processing runs first, then the custom IDs appended in OnHandleCreated are matched
    /// here, so these IDs must stay in step with that method.
    /// </summary>
    protected override void WndProc(ref Message m)
    {
        base.WndProc(ref m);

        if (m.Msg == Raldevan.Interop.WindowMessages.WM_SYSCOMMAND)
        {
            if ((int)m.WParam == SystemAboutId)
            {
                NavigateToEvent.Navigate(new NavigateEventArgs(Views.About));
            }
            if ((int)m.WParam == SystemDebugId)
            {
                // Capture modifier state NOW (while user is still holding keys), not later.
                KeyModifiers debugMods = GetCurrentModifiers();
                NavigateToEvent.Navigate(new NavigateEventArgs(Views.Debug, modifiers: debugMods));
            }
            if ((int)m.WParam == SystemXPathFinderId)
            {
                XPathFinderForm.ShowInstance(this, _logger, _staThreadManager);
            }
            if (m.Msg == Raldevan.Interop.WindowMessages.WM_SYSCOMMAND && (int)m.WParam == SystemSwitchEnvId)
            {
                SwitchEnvironment();
            }

        }
    }

    protected override void OnFormClosing(FormClosingEventArgs e)
    {
        base.OnFormClosing(e);
        // Only a user close is turned into hide-to-tray; other reasons such as Windows shutdown or
        // Application.Exit still close the form.
        if (e.CloseReason == CloseReason.UserClosing)
        {
            // Keep the app running in the tray when the window is closed via X/Alt+F4.
            e.Cancel = true;
            NavigateToEvent.Navigate(new NavigateEventArgs(Views.TrayApp));
            // The flag is static, so the notice is sent at most once per process, across all forms
            // derived from this one.
            if (!_closeBehaviorNotified)
            {
                // When ServiceProvider is null the notice is skipped but the flag is still set.
                // GetRequiredService throws if INotificationsManager is not registered.
                var notificationsManager = Program.ServiceProvider?.GetRequiredService<INotificationsManager>();
                notificationsManager?.SendNotification($"{Application.ProductName} is still running. You can close it by right clicking the icon in the system tray.");
                _closeBehaviorNotified = true;
            }
        }
    }

    protected virtual void BringToForeground()
    {
        try
        {
            // Ensure the window is properly activated and brought to foreground
            this.Activate();
        }
        catch (Exception ex)
        {
            _logger?.Error($"Error bringing form to foreground: {ex.Message}", ex);
        }
    }

    private void SwitchEnvironment()
    {
        if (_statusManager == null) return;
        // The value written is the opposite of the current environment, matching the menu label:
        // Production writes "dev", anything else, including a null environment, writes "prd".
        var newEnv = _statusManager.RaldevanEnvironment?.Name == "Production" ? "dev" : "prd";
        try
        {
            // The choice is stored under HKCU and only takes effect after the restart. Any
            // registry or restart failure is swallowed, so the menu item then does nothing.
            using var key = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(@"Software\Raldevan\raldevan.Assistant");
            key.SetValue("Environment", newEnv);
            Application.Restart();
        }
        catch { }
    }

    private static KeyModifiers GetCurrentModifiers()
    {
        IWin32Api win32Api = new Win32Api();
        KeyModifiers mods = KeyModifiers.None;
        // The high bit (0x8000) of GetKeyState is set while the key is down. VK_MENU is the Alt
        // key.
        if ((win32Api.GetKeyState(Raldevan.Interop.VirtualKeys.VK_CONTROL) & 0x8000) != 0)
            mods |= KeyModifiers.Control;
        if ((win32Api.GetKeyState(Raldevan.Interop.VirtualKeys.VK_SHIFT) & 0x8000) != 0)
            mods |= KeyModifiers.Shift;
        if ((win32Api.GetKeyState(Raldevan.Interop.VirtualKeys.VK_MENU) & 0x8000) != 0)
            mods |= KeyModifiers.Alt;
        return mods;
    }

    protected void DrawImage(PaintEventArgs e,
               Bitmap bitmap,
               Point startingPoint, int width, int height, bool roundedRect = false)
    {
        try
        {
            // Empty bitmaps and non-positive target sizes draw nothing. Any drawing exception is
            // swallowed so one bad image does not break the rest of the paint.
            if (bitmap == null || bitmap.Width == 0 || bitmap.Height == 0)
            {
                return;
            }

            if (width <= 0 || height <= 0)
            {
                return;
            }

            if (roundedRect)
            {
                // The temporary rounded copy is disposed right after it is drawn.
                using var roundedImage = DrawWithRoundCorners(bitmap);
                e.Graphics.DrawImage(roundedImage, startingPoint.X, startingPoint.Y, width, height);
            }
            else
            {
                e.Graphics.DrawImage(bitmap, startingPoint.X, startingPoint.Y, width, height);
            }
        }
        catch { }
    }

    /// <summary>
    /// The caller owns the returned bitmap and must dispose it.
    /// </summary>
    private Bitmap DrawWithRoundCorners(Bitmap bitmap)
    {
        var cornerRadius = bitmap.Width;
        var roundedImage = new Bitmap(bitmap.Width, bitmap.Height);
        using var graphics = Graphics.FromImage(roundedImage);
        graphics.Clear(Color.Black);
        graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
        Brush brush = new TextureBrush(bitmap);
        System.Drawing.Drawing2D.GraphicsPath gp = new System.Drawing.Drawing2D.GraphicsPath();
        gp.AddArc(0, 0, cornerRadius, cornerRadius, 180, 90);
        gp.AddArc(roundedImage.Width - cornerRadius, 0, cornerRadius, cornerRadius, 270, 90);
        gp.AddArc(roundedImage.Width - cornerRadius, roundedImage.Height - cornerRadius, cornerRadius, cornerRadius, 0, 90);
        gp.AddArc(0, roundedImage.Height - cornerRadius, cornerRadius, cornerRadius, 90, 90);
        graphics.FillPath(brush, gp);
        return roundedImage;
    }

    private Image ClipToCircle(Bitmap srcImage)
    {
        Image dstImage = new Bitmap(srcImage.Width, srcImage.Height, srcImage.PixelFormat);

        PointF center = new PointF(srcImage.Width / 2, srcImage.Height / 2);
        float r = srcImage.Width / 2;

        // convert Bitmap to 32bpp ARGB
        var tmpImage = new Bitmap(srcImage.Width, srcImage.Height);
        using (var tmpGraphics = Graphics.FromImage(tmpImage))
            tmpGraphics.DrawImage(srcImage, 0, 0);
        using (var tmpGraphics = Graphics.FromImage(tmpImage))
        {
            var circleBounds = new RectangleF(center.X - r, center.Y - r, r * 2, r * 2);

            tmpGraphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
            using (var brush = new SolidBrush(Color.Blue))
                tmpGraphics.FillRectangle(Brushes.Transparent, 0, 0, dstImage.Width, dstImage.Height);

            System.Drawing.Drawing2D.GraphicsPath gpath = new System.Drawing.Drawing2D.GraphicsPath();

            gpath.AddEllipse(circleBounds);

            tmpGraphics.SetClip(gpath);

            tmpGraphics.DrawImage(tmpImage, 0, 0);
            return dstImage;
        }
    }

    protected void DrawLine(PaintEventArgs paintEventArgs)
    {
        // At 96 DPI this draws a horizontal line from (120,355) to (370,355). At 144 DPI it runs
        // from (180,532) to (555,532).
        paintEventArgs.Graphics.DrawLine(Pens.White, ScalePoint(120, 355), ScalePoint(370, 355));
    }

    /// <summary>
    /// Scales a value based on the current system DPI
    /// </summary>
    /// <param name="value">The value to scale</param>
    /// <returns>The scaled value</returns>
    protected int Scale(int value)
    {
        // Truncates toward zero. At 144 DPI, Scale(120) = 180. At 120 DPI, Scale(355) = 443.75,
        // which becomes 443.
        return (int)(value * (ScreenDpi / 96.0f));
    }

    /// <summary>
    /// The DPI the window paints at, read from its graphics (Mono's forms have no DeviceDpi).
    /// </summary>
    private float ScreenDpi
    {
        get
        {
            using var graphics = CreateGraphics();
            return graphics.DpiX;
        }
    }

    /// <summary>
    /// Creates a scaled Point from x,y coordinates
    /// </summary>
    /// <param name="x">X coordinate in 96 DPI space</param>
    /// <param name="y">Y coordinate in 96 DPI space</param>
    /// <returns>A Point scaled to current DPI</returns>
    protected Point ScalePoint(int x, int y)
    {
        return new Point(Scale(x), Scale(y));
    }

    /// <summary>
    /// Creates a scaled Size from width and height
    /// </summary>
    /// <param name="width">Width in 96 DPI space</param>
    /// <param name="height">Height in 96 DPI space</param>
    /// <returns>A Size scaled to current DPI</returns>
    protected Size ScaleSize(int width, int height)
    {
        return new Size(Scale(width), Scale(height));
    }

    /// <summary>
    /// Calculates a scaled point for drawing based on a base point at standard 96 DPI
    /// </summary>
    /// <param name="x">X coordinate in 96 DPI space</param>
    /// <param name="y">Y coordinate in 96 DPI space</param>
    /// <returns>A Point scaled to the current DPI setting</returns>
    protected Point CalculateScaledPoint(int x, int y)
    {
        return ScalePoint(x, y);
    }

    /// <summary>
    /// Calculates a scaled point for drawing based on a base point at standard 96 DPI
    /// </summary>
    /// <param name="x">X coordinate in 96 DPI space</param>
    /// <param name="y">Y coordinate in 96 DPI space</param>
    /// <param name="graphics">Graphics context; not used for scaling</param>
    /// <returns>A Point scaled to the current DPI setting</returns>
    protected Point CalculateScaledPoint(int x, int y, Graphics graphics)
    {
        return ScalePoint(x, y);
    }

    /// <summary>
    /// Handles DPI changes when form is moved between monitors with different DPI settings
    /// </summary>
    protected override void OnDpiChangedAfterParent(EventArgs e)
    {
        base.OnDpiChangedAfterParent(e);

        // Force a repaint to ensure correct scaling
        Invalidate();
    }

    #region Windows Form Designer generated code

    /// <summary>
    /// Required method for Designer support - do not modify
    /// </summary>
    private void InitializeComponent()
    {
        System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Raldevan.Assistant.Forms.BaseForm));
        this.SuspendLayout();
        // 
        // BaseForm
        // 
        this.AutoScaleDimensions = new System.Drawing.SizeF(144F, 144F);
        this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
        this.BackColor = Color.Black;
        this.ClientSize = new System.Drawing.Size(1006, 1216);
        this.FormBorderStyle = FormBorderStyle.Fixed3D;
        this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
        this.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
        this.Name = "BaseForm";
        this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
        this.Text = "Raldevan Assistant";
        this.ResumeLayout(false);
    }

    #endregion

    /// <summary>
    /// Clean up any resources being used
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (disposing && components != null)
        {
            components.Dispose();
        }
        base.Dispose(disposing);
    }


    /// <summary>
    /// These explicit members let the view interface reach the Form members directly.
    /// </summary>
    void IBaseFormView.Show() => base.Show();

    void IBaseFormView.Hide() => base.Hide();

    void IBaseFormView.Activate() => base.Activate();

    bool IBaseFormView.Visible => base.Visible;
}
