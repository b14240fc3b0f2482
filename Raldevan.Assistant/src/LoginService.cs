using Raldevan.Base.Events;
using Raldevan.Base.Interfaces;
using Raldevan.Base.Enums;
using NavigateEventArgs = Raldevan.Base.Events.NavigateEventArgs;

namespace Raldevan.Assistant;

/// <summary>
/// Routes navigation to the login or logged-in view, optionally marshalled to a captured context.
/// </summary>
public class LoginService : ILoginService
{
    private readonly SynchronizationContext? _synchronizationContext;

    public LoginService(SynchronizationContext? synchronizationContext = null)
    {
        _synchronizationContext = synchronizationContext;
    }

    public void ShowLogin(LoginReason reason, string? customMessage = null)
    {
        // Network errors and timeouts are flagged as errors; auth and token refresh failures are
        // flagged as retryable instead.
        var showError = reason == LoginReason.NetworkError || reason == LoginReason.ConnectionTimeout;
        var isRetryable = reason == LoginReason.AuthenticationFailed
                        || reason == LoginReason.TokenRefreshFailed;

        // Determine message based on reason if not custom
        var message = customMessage ?? GetMessageForLoginReason(reason, null);

        var args = new NavigateEventArgs(Views.Login, message, showError, isRetryable);
        NavigateWithSynchronizationContext(args);
    }

    /// <summary>
    /// Unlisted reasons fall back to a generic prompt; None yields a null message.
    /// </summary>
    private static string? GetMessageForLoginReason(LoginReason reason, string? customMessage = null)
    {
        return reason switch
        {
            LoginReason.None => null,
            LoginReason.UserLogout => "You have been logged out.",
            LoginReason.SessionExpired => "Your session has expired. Please log in again.",
            LoginReason.NetworkError => "Network connection error.",
            LoginReason.AuthenticationFailed => "Authentication failed. Please try logging in again.",
            LoginReason.UnsupportedEnvironment => "Version of Raldevan Assistant is unsupported in this environment, please update.",
            LoginReason.TokenRefreshFailed => "Token refresh failed. Please log in again.",
            LoginReason.LoginInProgress => "Login is already in progress. Please wait.",
            LoginReason.ConnectionTimeout => "Connection timeout.",
            _ => customMessage ?? "Please log in to continue."
        };
    }

    public void ShowLoggedInView()
    {
        var args = new NavigateEventArgs(Views.LoggedIn, null, false);
        NavigateWithSynchronizationContext(args);
    }

    /// <summary>
    /// With a context, navigation is posted asynchronously and returns before handlers run; without
    /// one, handlers run on the caller's thread.
    /// </summary>
    private void NavigateWithSynchronizationContext(NavigateEventArgs args)
    {
        if (_synchronizationContext != null)
        {
            _synchronizationContext.Post(_ => NavigateToEvent.Navigate(args), null);
        }
        else
        {
            NavigateToEvent.Navigate(args);
        }
    }
}
