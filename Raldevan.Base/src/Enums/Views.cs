namespace Raldevan.Base.Enums
{
    /// <summary>
    /// Represents the available navigation views application.
    /// </summary>
    /// <remarks>Use this enumeration to specify or determine which view is currently active or to navigate
    /// between different sections of an application. The values correspond to major user interface areas, including
    /// login, logged-in states, and utility views.</remarks>
    public enum Views
    {
        Login,
        LoggedIn,
        About,
        PreflightChecks,
        Debug,
        DebugWindow = Debug,
        /// <summary>
        /// TrayApp, Cant and Exit sit beside the real views, so one navigation request can also
        /// hide the window to the tray, bring it back or close the application.
        /// </summary>
        TrayApp,
        Cant,
        Exit,
        HardwareReset
    }
}
