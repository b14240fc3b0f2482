using System.Diagnostics;
using FlaUI.Core.AutomationElements;
using FlaUI.UIA3;
using Raldevan.Base.Interfaces;
using Raldevan.Interop;

namespace Raldevan.Assistant.Forms;

/// <summary>
/// A single-instance tool window showing the UI element under the mouse pointer: its process,
/// window title, control name, XPath, process id and window handle. It rereads the element through
/// UI Automation, on the ValueExtractor STA thread, twice a second while shown.
/// </summary>
public class XPathFinderForm : Form
{
    private static readonly TimeSpan ReadTimeout = TimeSpan.FromSeconds(2);
    private static XPathFinderForm? _instance;

    private readonly ILogger? _logger;
    private readonly IStaThreadManager _staThreadManager;
    private readonly System.Windows.Forms.Timer _timer = new() { Interval = 500 };
    private readonly TextBox _detailsBox;
    private ElementDetails? _shown;
    private bool _reading;

    private XPathFinderForm(ILogger? logger, IStaThreadManager staThreadManager)
    {
        _logger = logger;
        _staThreadManager = staThreadManager;
        Text = "XPath Finder";
        FormBorderStyle = FormBorderStyle.SizableToolWindow;
        ShowInTaskbar = false;
        TopMost = true;
        ClientSize = new Size(560, 120);
        // Read-only but selectable, so the XPath can be copied.
        _detailsBox = new TextBox
        {
            Dock = DockStyle.Fill,
            Multiline = true,
            ReadOnly = true,
            WordWrap = false,
            ScrollBars = ScrollBars.Both,
        };
        Controls.Add(_detailsBox);
        _timer.Tick += OnTimerTick;
    }

    /// <summary>
    /// Shows the open finder, or creates one owned by owner when none is open.
    /// </summary>
    public static void ShowInstance(Form owner, ILogger? logger, IStaThreadManager staThreadManager)
    {
        if (_instance is not { IsDisposed: false })
            _instance = new XPathFinderForm(logger, staThreadManager);
        if (!_instance.Visible)
            _instance.Show(owner);
        _instance.Activate();
    }

    protected override void OnVisibleChanged(EventArgs e)
    {
        base.OnVisibleChanged(e);
        _timer.Enabled = Visible;
    }

    protected override void OnFormClosed(FormClosedEventArgs e)
    {
        _timer.Dispose();
        if (_instance == this)
            _instance = null;
        base.OnFormClosed(e);
    }

    private async void OnTimerTick(object? sender, EventArgs e)
    {
        // A read still running (a slow target) makes later ticks wait for it.
        if (_reading)
            return;
        _reading = true;
        ElementDetails details;
        try
        {
            var point = Cursor.Position;
            details = await _staThreadManager.InvokeAsync(ValueExtractorThread.Name, ReadTimeout, () => Task.FromResult(ReadElementAt(point)));
        }
        catch (Exception ex)
        {
            // Logged when reading starts to fail, not on every tick after.
            if (_shown is not { IsError: true })
                _logger?.Debug("XPath Finder could not read the element under the pointer", ex);
            details = new ElementDetails(string.Empty, string.Empty, string.Empty, string.Empty, IsError: true);
        }
        finally
        {
            _reading = false;
        }
        if (!IsDisposed)
            ShowDetails(details);
    }

    /// <summary>
    /// The window is the element's top-level ancestor (the child of the desktop root), or the
    /// element itself when it has no such ancestor.
    /// </summary>
    private static ElementDetails ReadElementAt(Point point)
    {
        using var automation = new UIA3Automation();
        var element = automation.FromPoint(point);
        AutomationElement window = element;
        while (window.Parent is { Parent: not null } parent)
            window = parent;
        var processId = element.Properties.ProcessId.ValueOrDefault;
        return new ElementDetails(
            FlaUI.Core.Debug.GetXPathToElement(element),
            GetProcessName(processId),
            window.Properties.Name.ValueOrDefault ?? string.Empty,
            element.Properties.Name.ValueOrDefault ?? string.Empty,
            ProcessId: processId,
            WindowHandle: window.Properties.NativeWindowHandle.ValueOrDefault);
    }

    private static string GetProcessName(int processId)
    {
        if (processId <= 0)
            return string.Empty;
        try
        {
            using var process = Process.GetProcessById(processId);
            return process.ProcessName;
        }
        catch (Exception)
        {
            // The process may have exited since the element was read.
            return string.Empty;
        }
    }

    /// <summary>
    /// Unchanged details leave the text alone, so a selection in it survives the next tick.
    /// </summary>
    private void ShowDetails(ElementDetails details)
    {
        if (details == _shown)
            return;
        _shown = details;
        _detailsBox.Lines = details.IsError
            ? new[] { "Error: the element under the pointer could not be read." }
            : new[]
            {
                $"Process: {details.ProcessName} ({details.ProcessId})",
                $"Window: {details.WindowTitle} (0x{(long)details.WindowHandle:X})",
                $"Control: {details.ControlName}",
                $"XPath: {details.XPath}",
            };
    }
}
