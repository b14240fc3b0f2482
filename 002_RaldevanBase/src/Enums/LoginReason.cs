namespace Raldevan.Base.Enums;
#pragma warning disable CA1027
/// <summary>
/// Values are implicit and in order, so inserting a member shifts every later number.
/// </summary>
public enum LoginReason
{
    InitialLogin,
    UserLogout,
    SessionExpired,
    NetworkError,
    AuthenticationFailed,
    KillSwitch,
    TokenRefreshFailed,
    LoginInProgress,
    ConnectionTimeout,
    CustomMessage,
    FailedToLoadFeatureProviderSettings,
    Successful
}
#pragma warning restore CA1027
