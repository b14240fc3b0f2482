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
        LoginView,
        LoggedInView,
        AboutBox,
        PreflightChecks,
        Debug,
        /// <summary>
        /// Hide, Restore and Exit sit beside the real views, so one navigation request can also
        /// hide the window, bring it back or close the application.
        /// </summary>
        Hide,
        Restore,
        Exit
    }
}
