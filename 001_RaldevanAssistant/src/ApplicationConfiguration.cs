namespace Raldevan.Assistant;

internal static class ApplicationConfiguration
{
    public static void Initialize()
    {
        Application.EnableVisualStyles();
        Application.SetCompatibleTextRenderingDefault(false);
        // Per-monitor DPI mode must be set before any window is created, so call this first.
        Application.SetHighDpiMode(HighDpiMode.PerMonitorV2);
    }
}
