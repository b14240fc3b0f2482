/*
 * Describes a snapshot of one window: its title, details, owning process, handles, class,
 * timestamp and flags. Through the interface only Title, Details and CommandLine can be set, and
 * everything else is read-only.
 */
using System;

namespace Raldevan.Base.Interfaces
{
    public interface IActiveWindowInformation
    {
        /// <summary>
        /// Title of the foreground window
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        /// Details of the foreground window
        /// </summary>
        public string Details { get; set; }

        public string ProcessName { get; }
        public string ProcessDisplayName { get; }
        /// <summary>
        /// Nullable, unlike the handles, so callers must handle a missing value.
        /// </summary>
        public uint? ProcessId { get; }
        public DateTime TimeStamp { get; }
        public IntPtr WindowHandle { get; }
        public IntPtr RootHWnd { get; }
        public string WindowClass { get; }
        public bool IsValid { get; }
        public bool IsDialog { get; }

        public string CommandLine { get; set; }
    }
}
