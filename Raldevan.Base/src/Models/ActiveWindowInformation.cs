/*
 * Describes a captured foreground window: its process, handle, class, root handle and timestamp,
 * plus flags marking which kind of session reads it. Identity fields are init-only and fixed at
 * creation, while title, details, command line and the session flags can be filled in afterwards.
 * IsValid and IsDialog are computed from these fields on each read.
 */
using Raldevan.Base.Interfaces;

namespace Raldevan.Base.Models;

public class ActiveWindowInformation : IActiveWindowInformation
{
    public string Title { get; set; }
    public string Details { get; set; }
    public string ProcessName { get; init; }

    public DateTime TimeStamp { get; init; }
    public nint WindowHandle { get; init; }
    public string WindowClass { get; init; }
    public nint RootHWnd { get; init; }
    public bool IsBrowserSession { get; set; }
    public bool IsUiAutomationSession { get; set; }
    public bool IsSlackSession { get; set; }

    /// <summary>
    /// A window counts as usable only when it has both a non-empty process name and a non-zero
    /// handle; either one missing makes it invalid.
    /// </summary>
    public bool IsValid => !string.IsNullOrEmpty(ProcessName) && WindowHandle != IntPtr.Zero;

    // These are standard windows file open/save/error/
    // $#32770 is the windows class of standard system dialogs like  error messages.
    public bool IsDialog => WindowClass == "#32770";

    /// <summary>
    /// Nullable, so an unknown process id stays null rather than zero.
    /// </summary>
    public uint? ProcessId { get; init; }
    public string ProcessDisplayName { get; init; }
    public string CommandLine { get; set; }
}
