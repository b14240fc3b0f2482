// Stands in for the XPathValueExtractor of Raldevan.CaptureManager (not in this repository), written from its caller, WebDebugWindow.
using FlaUI.Core.AutomationElements;
using FlaUI.Core.Tools;
using FlaUI.UIA3;
using Raldevan.Base.Interfaces;
using Raldevan.Interfaces;
using Raldevan.Interop;
using Raldevan.Shared.Configuration.FeatureManager;

namespace Raldevan.CaptureManager.ValueExtractors.XPath;

/// <summary>
/// Reads the value of the UI element that an XPath names under a window: its Value pattern, else
/// its Text pattern, else its Name. The UI Automation work runs on the ValueExtractor STA thread.
/// </summary>
public class XPathValueExtractor
{
    private static readonly TimeSpan RetryInterval = TimeSpan.FromMilliseconds(200);

    private readonly ILogger _logger;
    private readonly IFeatureManager? _featureManager;
    private readonly IWin32Api _win32Api;
    private readonly IStaThreadManager _staThreadManager;

    public XPathValueExtractor(ILogger logger, IFeatureManager? featureManager, IWin32Api win32Api, IStaThreadManager staThreadManager)
    {
        _logger = logger;
        _featureManager = featureManager;
        _win32Api = win32Api;
        _staThreadManager = staThreadManager;
    }

    /// <summary>
    /// The budget of one extraction on the STA thread: the valueExtractorTimeoutInSeconds flag, or
    /// the thread's default when there is no feature manager or the flag is not positive.
    /// </summary>
    private TimeSpan ExtractionTimeout
    {
        get
        {
            var seconds = _featureManager?.GetFlag(FeatureCatalog.Timing.ValueExtractorTimeoutInSeconds);
            return seconds > 0 ? TimeSpan.FromSeconds(seconds.Value) : ValueExtractorThread.DefaultTimeout;
        }
    }

    /// <summary>
    /// Looks for the element once. Null when it is not found or cannot be read; empty when it has
    /// no value.
    /// </summary>
    public Task<string?> ExtractValueAsync(IntPtr hwnd, string xpath) =>
        RunAsync(hwnd, xpath, TimeSpan.Zero);

    /// <summary>
    /// Looks for the element again until it appears or timeoutMs passes, and logs the outcome with
    /// its timing. Null when it is not found or cannot be read; empty when it has no value.
    /// </summary>
    public async Task<string?> ExtractValueDebugAsync(IntPtr hwnd, string xpath, int timeoutMs)
    {
        var stopwatch = System.Diagnostics.Stopwatch.StartNew();
        var value = await RunAsync(hwnd, xpath, TimeSpan.FromMilliseconds(Math.Max(0, timeoutMs)));
        _logger.Debug("XPath debug extraction finished", data: new
        {
            hwnd = hwnd.ToInt64(),
            xpath,
            found = value != null,
            hasValue = !string.IsNullOrEmpty(value),
            elapsedMs = stopwatch.ElapsedMilliseconds
        });
        return value;
    }

    private async Task<string?> RunAsync(IntPtr hwnd, string xpath, TimeSpan findTimeout)
    {
        try
        {
            // UI Automation calls into a hung window block until they time out, so it is skipped.
            if (_win32Api.HungAppWindow(hwnd))
            {
                _logger.Warn("XPath extraction skipped: the window is not responding", data: new { hwnd = hwnd.ToInt64() });
                return null;
            }
            return await _staThreadManager.InvokeAsync(ValueExtractorThread.Name, findTimeout + ExtractionTimeout,
                () => Task.FromResult(Extract(hwnd, xpath, findTimeout)));
        }
        catch (Exception ex)
        {
            _logger.Warn("XPath extraction failed", ex, data: new { hwnd = hwnd.ToInt64(), xpath });
            return null;
        }
    }

    private static string? Extract(IntPtr hwnd, string xpath, TimeSpan findTimeout)
    {
        using var automation = new UIA3Automation();
        var window = automation.FromHandle(hwnd);
        var element = findTimeout > TimeSpan.Zero
            ? Retry.WhileNull(() => window.FindFirstByXPath(xpath), findTimeout, RetryInterval).Result
            : window.FindFirstByXPath(xpath);
        return element == null ? null : ReadValue(element);
    }

    private static string ReadValue(AutomationElement element)
    {
        var valuePattern = element.Patterns.Value.PatternOrDefault;
        if (valuePattern != null && valuePattern.Value.TryGetValue(out var value) && !string.IsNullOrEmpty(value))
            return value!;
        var text = element.Patterns.Text.PatternOrDefault?.DocumentRange?.GetText(-1);
        if (!string.IsNullOrEmpty(text))
            return text!;
        return element.Properties.Name.ValueOrDefault ?? string.Empty;
    }
}
