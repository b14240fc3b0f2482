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
    Successful,
    UnsupportedEnvironment,
    VersionChanged,
    ForceAuthentication,
    // The names the services use for the members above.
    None = InitialLogin,
    NoReason = InitialLogin,
    UserInitiated = InitialLogin,
    Login_Enter = InitialLogin,
    Login_Leave = UserLogout,
    Login_No_Internet = NetworkError,
    Login_Failed = AuthenticationFailed,
    Login_KillSwitch = KillSwitch,
    KillSwitchActivated = KillSwitch,
    Login_In_Progress = LoginInProgress,
    ConfigServiceError = FailedToLoadFeatureProviderSettings,
    ProviderError = FailedToLoadFeatureProviderSettings,
    UNSUCCESSFUL = FailedToLoadFeatureProviderSettings,
    // Every provider's success is the same outcome, so a sign-in succeeds only when all agree.
    Logged_In = Successful,
    ConfigServiceCheckPassed = Successful,
    Neutral = Successful
}
#pragma warning restore CA1027
