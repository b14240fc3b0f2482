/*
 * Settable process-level fields: application title, process name, command line and nullable
 * process id.
 */
namespace Raldevan.Base.Interfaces
{
    public interface IL1MetaData
    {
        public string ApplicationTitle { get; set; }
        public string ProcessName { get; set; }
        public string Commandline { get; set; }
        public uint? ProcessId { get; set; }
    }
}
