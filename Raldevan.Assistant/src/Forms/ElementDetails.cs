namespace Raldevan.Assistant.Forms;

/// <summary>
/// Encapsulates the details of an automation element.
/// </summary>
/// <param name="XPath">The XPath to the element.</param>
/// <param name="ProcessName">The name of the process the element is part of.</param>
/// <param name="WindowTitle">The window title of the element.</param>
/// <param name="ControlName">The control name of the element.</param>
/// <param name="IsError">Whether there was an error retrieving the element info.</param>
/// <param name="ProcessId">The process ID of the element.</param>
/// <param name="WindowHandle">The OS handle of the element's window.</param>
public record ElementDetails(string XPath, string ProcessName, string WindowTitle, string ControlName,
    bool IsError = false, int ProcessId = default, nint WindowHandle = default) {

    /// <summary>
    /// The XPath to the element.
    /// </summary>
    public string XPath { get; init; } = XPath;

    /// <summary>
    /// The name of the element's process.
    /// </summary>
    public string ProcessName { get; init; } = ProcessName;

    /// <summary>
    /// The window title of the element.
    /// </summary>
    public string WindowTitle { get; init; } = WindowTitle;

    /// <summary>
    /// The control name of the element.
    /// </summary>
    public string ControlName { get; init; } = ControlName;

    /// <summary>
    /// Whether there was an error retrieving the element info.
    /// </summary>
    public bool IsError { get; init; } = IsError;

    /// <summary>
    /// The element's process ID.
    /// </summary>
    public int ProcessId { get; init; } = ProcessId;

    /// <summary>
    /// The handle of the element's window.
    /// </summary>
    public nint WindowHandle { get; init; } = WindowHandle;

}
