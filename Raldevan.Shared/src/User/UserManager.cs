/*
 * Drives the user session lifecycle. A user is restored from the token vault or the local
 * database, or set up from a login result. On login, the user is signed into the feature manager,
 * and the result picks an online or an offline path. Both paths can relocate storage,
 * re-initialise Sentry, apply the kill switch and start a periodic config refresh timer. Every
 * change to CurrentUser is pushed to Sentry and the logger. The login service is told which view
 * to show after each login or logout.
 */
using Raldevan.Base.Enums;
using Raldevan.Base.Interfaces;
using Raldevan.Interfaces;
using static Raldevan.Shared.Configuration.FeatureManager.FeatureCatalog;
using Raldevan.Shared.Sentry;
using IdentityModel.OidcClient;
using Microsoft.Win32;
using Sentry.Extensibility;
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Timer = System.Timers.Timer;
using Environment = Raldevan.Shared.Configuration.FeatureManager.FeatureCatalog.Environment;


namespace Raldevan.Shared.User
{
    public class UserManager : IUserManager
    {
        private readonly ILogger _logger;
        private readonly ILogManager _logManager;
        private readonly IFeatureManager _featureManager;
        private readonly IConfigServiceProvider _configServiceProvider;
        private readonly ITokenVault _tokenVault;
        private readonly IAuth0Client _auth0Client;
        private readonly INotificationsManager _notificationsManager;
        private readonly IMixpanelManager _mixpanelManager;
        private readonly IStatusManager _statusManager;
        private readonly ILocalDatabase _localDatabase;
        private readonly IExceptionFilter _sentryExceptionFilter;
        private readonly ISentryNativeService _sentryNativeService;
        private readonly ILoginService _loginService;
        private readonly ISentryConnectivityService _sentryConnectivityService;
        /// <summary>
        /// Created in the constructor but left disabled; it only runs after a successful login and
        /// is stopped on logout or a login exception.
        /// </summary>
        private readonly Timer _configServiceRefreshTimer;

        private IUser _currentUser;
        public IUser CurrentUser
        {
            get => _currentUser;
            // Every assignment, including null, re-tags the managed and native Sentry clients and
            // the logger, so the user must be set through this property rather than the field.
            private set
            {
                _currentUser = value;
                SentryOptionsBuilder.SetUser(_currentUser?.Id, _currentUser?.CustomerId);

                // Sentry.Native for Windows native
                if (_currentUser?.Id != null)
                {
                    var customerId = _featureManager.GetFlag(Environment.CustomerId);
                    // The customer id sent to native Sentry comes from the feature flag, not from
                    // the user's claim.
                    _sentryNativeService.SetUser(_currentUser.Id, _currentUser.Name, _currentUser.EmailAddress, customerId);
                }
                else
                    _sentryNativeService.SetUser(null, null);

                _logger.SetCurrentUser(_currentUser);

            }
        }

        /// <summary>
        /// Returns true when a user already exists or the vault may still authenticate. For
        /// example, an expired access token with a refresh token still creates a User that reads
        /// claims from the vault.
        /// </summary>
        public bool InitUserFromVault()
        {
            if (CurrentUser != null)
                return true;

            // If we are not logged in, and the access token expired and we have no refresh token, 
            // then return false - we cannot log in this way
            if (_tokenVault != null && !_tokenVault.AccessTokenNotExpired && !_tokenVault.HasRefreshToken)
                return false;

            if (CurrentUser == null)
                CurrentUser = new User(_auth0Client, _tokenVault);

            return true;
        }

        /// <summary>
        /// Restores an offline session from the stored default user: the logger identity, the
        /// stored config and feature flag items, then the log and analytics settings that depend on
        /// them. Any exception is logged and reported as false.
        /// </summary>
        public bool InitUserFromDataBase()
        {
            try
            {
                var loadedDb = _localDatabase.LoadDefaultUser();
                if (!loadedDb.success)
                    return false;

                // Identifies the logger from the stored entry before CurrentUser exists, because
                // claims may not be available offline.
                _logger.SetCurrentUser(loadedDb.userEntry.RaldevanUserId, loadedDb.userEntry.UserEmailAddress);

                _featureManager.ApplyDatabaseConfigServiceSettings(loadedDb.configItems);
                _featureManager.ApplyDatabaseLaunchDarklyUser(loadedDb.userEntry, loadedDb.launchDarklyItems);
                // Must follow the two Apply calls so that logging and analytics read the flags
                // just restored.
                _logManager.ApplyFeatures(_featureManager);
                _mixpanelManager.ApplyFeatures();

                if (CurrentUser == null)
                    CurrentUser = new User(_auth0Client, _tokenVault);

                return true;
            }
            catch (Exception ex)
            {
                _logger.Error(ex.Message, ex);
            }

            return false;
        }




        // LOGIN RESPONSE

        private string KillSwitch
            => _featureManager.GetFlag(Environment.KillSwitch);

        /// <summary>
        /// Turns a login result into session state and a UI view. An error result, a kill switch
        /// value or any exception ends in the login view; otherwise the logged-in view is shown.
        /// Only a reason of Login_Failed rethrows to the caller.
        /// </summary>
        public async Task ProcessLoginResponse(LoginResult loginResult)
        {
            bool loginError = loginResult?.IsError ?? false;
            // A null loginResult is not treated as an error: it falls through to the success
            // branch, which keeps the tokens already in the vault.
            string errorString = !string.IsNullOrEmpty(loginResult?.ErrorDescription) ? loginResult.ErrorDescription : !string.IsNullOrEmpty(loginResult?.Error) ? loginResult.Error : "Login failed";

            try
            {
                if (loginResult != null && loginResult.IsError)
                {
                    errorString = !string.IsNullOrEmpty(loginResult.ErrorDescription) ? loginResult.ErrorDescription : !string.IsNullOrEmpty(loginResult.Error) ? loginResult.Error : "Login failed";
                    loginError = true;
                }
                else
                {
                    if (CurrentUser == null)
                        CurrentUser = new User(_auth0Client, _tokenVault);

                    _logger.SetCurrentUser(CurrentUser);

                    // A registry failure here is only logged, so login continues.
                    CacheUserInfoForLauncher(CurrentUser);

                    if (loginResult != null)
                        _tokenVault.UpdateTokens(loginResult.AccessToken, loginResult.RefreshToken, loginResult.IdentityToken);

                    // Signing in must happen after UpdateTokens, because the user's claims and
                    // tokens are read from the vault.
                    var results = await _featureManager.SignIn(CurrentUser);
                    // Any result other than Logged_In, for example an offline sign-in, switches to
                    // the database-backed offline path below.
                    if (results.All(r => r.LoginResult == LoginReason.Logged_In))
                    {
                        _logManager.ApplyFeatures(_featureManager);
                        _mixpanelManager.ApplyFeatures();

                        // The path flag is read after features are applied, and the save below
                        // runs after the move, so the user is written to the chosen location.
                        _localDatabase.DbPathChanged(DbUseSpecialFolderLocalApplicationData);
                        _tokenVault.LocationPathChanged(DbUseSpecialFolderLocalApplicationData);

                        SaveUserInfoInDataBase();
                        UpdateSentryInit();

                        // A non-empty kill switch value becomes the error message shown to the
                        // user, and the refresh timer is not started.
                        if (!string.IsNullOrEmpty(KillSwitch))
                        {
                            loginError = true;
                            errorString = KillSwitch;
                        }
                        else
                            StartTimer();
                    }
                    else
                    {
                        var dbInit = InitUserFromDataBase();

                        // The message of this exception becomes errorString in the catch below and
                        // is shown in the login view.
                        if (!dbInit)
                            throw new Exception("Please login once, to enable offline mode.");

                        _localDatabase.DbPathChanged(DbUseSpecialFolderLocalApplicationData);
                        _tokenVault.LocationPathChanged(DbUseSpecialFolderLocalApplicationData);

                        UpdateSentryInit();

                        if (!string.IsNullOrEmpty(KillSwitch))
                        {
                            loginError = true;
                            errorString = KillSwitch;
                        }
                        else
                        {
                            StartTimer();

                            // Clears the default "Login failed" set at the top, because a
                            // non-error result still reaches this offline branch.
                            errorString = string.Empty;
                            loginError = false;
                        }
                    }



                }
            }
            catch (Exception ex)
            {
                // Any failure resets the whole session: no user, a placeholder logger identity and
                // no refresh timer.
                CurrentUser = null;
                _logger.SetCurrentUser("User not logged in LE", "User not logged in LE");
                _logger.Error("ProcessLoginResponse Exception", ex);
                StopTimer();
                loginError = true;
                errorString = ex.Message;
            }

            if (loginError)
            {
                LoginReason reason;

                try
                {
                    var message = errorString ?? string.Empty;
                    // Exact messages are matched first, then a keyword scan. "Connection timed
                    // out" contains "connection", so it maps to Login_No_Internet, while an
                    // unknown message falls to Login_Failed.
                    reason = message switch
                    {
                        not null when message.Equals("Login failed - No internet", StringComparison.OrdinalIgnoreCase) => LoginReason.Login_No_Internet,
                        not null when message.Equals("Login already in progress", StringComparison.OrdinalIgnoreCase) => LoginReason.Login_In_Progress,
                        not null when message.Equals("Login failed", StringComparison.OrdinalIgnoreCase) => LoginReason.Login_Failed,
                        not null when !string.IsNullOrEmpty(KillSwitch) && message.Equals(KillSwitch, StringComparison.OrdinalIgnoreCase) => LoginReason.Login_KillSwitch,
                        not null when
                                !string.IsNullOrEmpty(message) && new[] { "network", "connection", "timeout", "internet" }.Any(keyword => message?.Contains(keyword, StringComparison.OrdinalIgnoreCase) == true)
                            => LoginReason.Login_No_Internet,
                        _ => LoginReason.Login_Failed
                    };
                }
                catch (Exception ex)
                {
                    reason = LoginReason.Login_Failed;
                    _logger.Error($"Error in switch statement: {ex.Message}, errorString: '{errorString}'", ex);
                }

                _loginService.ShowLogin(reason, errorString ?? "Login failed");
                // Other reasons, such as no internet or a kill switch, show the login view without
                // throwing.
                if (reason == LoginReason.Login_Failed)
                {
                    // solves the problem of sending a login failed message to back end Sentry and also posting on FrontEnd Sentry signaling an error - this eliminates the FrontEnd Sentry post - but still show the login failed message
                    throw new Exception(errorString ?? "Login failed");
                }
            }
            else
                _loginService.ShowLoggedInView();
        }

        /// <summary>
        /// Restarts Sentry with options rebuilt from the current flags. Under a debugger it does
        /// nothing. If the options are null, the SDK stays closed after the Close call.
        /// </summary>
        private void UpdateSentryInit()
        {
            if (Debugger.IsAttached)
                return;

            try
            {
                // need to close the SDK first, then re-init it.
                global::Sentry.SentrySdk.Close();

                var sentryOptions = SentryOptionsBuilder.BuildSentryOptions(_logger, _sentryExceptionFilter, _sentryConnectivityService);

                if (sentryOptions == null)
                {
                    _logger.Debug("Sentry options are null, not initializing Sentry");
                    return;
                }

                // re-init the Sentry SDK
                global::Sentry.SentrySdk.Init(sentryOptions);
                // Re-applies the user tags, because the new SDK instance does not carry over the
                // scope set before Close.
                SentryOptionsBuilder.SetUser(CurrentUser?.Id, CurrentUser?.CustomerId);
            }
            catch (Exception ex)
            {
                _logger.Error("Error updating Sentry configuration", ex);
            }
        }

        /// <summary>
        /// Writes the user id and customer id under HKCU\Software\Raldevan\Launcher only when both
        /// are non-empty; any registry error is downgraded to a warning.
        /// </summary>
        private void CacheUserInfoForLauncher(IUser user)
        {
            try
            {
                using (var key = Registry.CurrentUser.CreateSubKey(@"Software\Raldevan\Launcher"))
                {
                    if (!string.IsNullOrEmpty(user.Id) && !string.IsNullOrEmpty(user.CustomerId))
                    {
                        key.SetValue("UserId", user.Id);
                        key.SetValue("CustomerId", user.CustomerId);

                        _logger.Debug("Successfully cached user information for Raldevan Launcher into the registry");
                    }
                    else
                        _logger.Warn("Failed to cache user information for Raldevan Launcher: Incomplete data set provided");
                }
            }
            catch (Exception ex)
            {
                _logger.Warn("Failed to cache user information for Raldevan Launcher", ex);
            }
        }

        private void SaveUserInfoInDataBase()
        {
            if (CurrentUser == null)
            {
                _logger.Debug("Calling save SaveUserInfoInDataBase but CurrentUser is null");
                return;
            }

            try
            {
                // Stores the user together with the current config service flags and feature
                // flags, so InitUserFromDataBase can later restore them offline.
                _localDatabase.SaveUser(CurrentUser,
                    _configServiceProvider.AllFlags(),
                    _featureManager.AllLaunchDarklyFlags());
            }
            catch (Exception ex)
            {
                _logger.Error("Failed to save current user in database", ex);
            }
        }

        /// <summary>
        /// Returns false on a no-internet error or an unknown error, and true when a logout is
        /// already in progress. After a successful logout it returns false if the user asked to log
        /// out and true otherwise.
        /// </summary>
        public bool ProcessLogoutResponse(LogoutResult logoutResult, bool userLogout)
        {
            if (logoutResult.IsError)
            {
                if (string.CompareOrdinal(logoutResult.Error, "LogOut failed - No internet") == 0)
                {
                    _notificationsManager.SendNotification("Cannot log out - No internet connection. Please try again later.");
                    return false;
                }
                
                if (string.CompareOrdinal(logoutResult.Error, "Logout already in progress") == 0)
                    return true;

                _logger.Error("Logout failed", data: new { logoutResult });
                return false;
            }

            // Tokens are cleared for both kinds of logout, but the user and the stored database
            // user are only cleared for a user logout.
            _tokenVault.ClearTokens();

            if (userLogout)
            {
                CurrentUser = null;
                _localDatabase.ClearCurrentUser(); // don't reset for any other case
                _logger.SetCurrentUser("User not logged in LO", "User not logged in LO");
            }

            StopTimer();

            // Login_Leave marks a user-requested logout; any other logout shows the normal login
            // entry view.
            var state = userLogout ? LoginReason.Login_Leave : LoginReason.Login_Enter;
            _loginService.ShowLogin(state);

            return !userLogout;
        }

        public UserManager(
            ILogger logger,
            IFeatureManager featureManager,
            IConfigServiceProvider configServiceProvider,
            ITokenVault tokenVault,
            IAuth0Client auth0Client,
            INotificationsManager notificationsManager,
            ILogManager logManager,
            IMixpanelManager mixpanelManager,
            IStatusManager statusManager,
            ILocalDatabase localDatabase,
            IExceptionFilter sentryExceptionFilter,
            ISentryNativeService sentryNativeService,
            ILoginService   loginService,
            ISentryConnectivityService sentryConnectivityService)
        {
            _logger = logger;
            _featureManager = featureManager; 
            _configServiceProvider = configServiceProvider;
            _tokenVault = tokenVault;
            _auth0Client = auth0Client;
            _notificationsManager = notificationsManager;
            _logManager = logManager;
            _mixpanelManager = mixpanelManager;
            _statusManager = statusManager;
            _localDatabase = localDatabase;
            _sentryExceptionFilter = sentryExceptionFilter;
            _sentryNativeService = sentryNativeService;
            _loginService = loginService;
            _sentryConnectivityService = sentryConnectivityService;

            // The interval comes from the flag value at construction time; ResetTimer re-reads the
            // flag on each tick.
            _configServiceRefreshTimer = CreateConfigServiceRefreshTimer();
        }

        private double AgentConfigurationRefreshInterval
            => _featureManager.GetFlag(Timing.AgentConfigurationRefreshInterval);

        private Timer CreateConfigServiceRefreshTimer()
        {
            var timer = new Timer();

            // Seconds become milliseconds; for example, a flag of 300 gives an Interval of 300000.
            timer.Interval = TimeSpan.FromSeconds(AgentConfigurationRefreshInterval).TotalMilliseconds;
            timer.Elapsed += ConfigServiceRefreshTimerElapsed;

            return timer;
        }

        /// <summary>
        /// Runs on a thread-pool thread. It skips the refresh while offline, saves the flags to the
        /// database after a successful refresh, and otherwise forces a token refresh. The finally
        /// block re-enables the timer on every path.
        /// </summary>
        private async void ConfigServiceRefreshTimerElapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            try
            {
                if (!_statusManager.IsInternetConnected())
                {
                    // Returns here, but the finally block still calls StartTimer, which keeps the
                    // postponed timer running.
                    PostponeTimer();
                    return;
                }

                // Stops the timer while the asynchronous refresh runs, so a slow refresh cannot
                // overlap the next tick.
                ResetTimer();

                var success = await _configServiceProvider.RefreshAsync();

                if (success)
                {
                    SaveUserInfoInDataBase();
                    return;
                }

                // Without a user there is no token to refresh, so a failed refresh is left to the
                // next tick.
                if (CurrentUser == null) return;

                var loggedIn = await CurrentUser.TryLoggedInAsync(true);
                if (loggedIn)
                    return;

                // Only this debug entry is written when the token refresh fails; the timer still
                // restarts in finally.
                _logger.Debug("Failed to refresh token in CS, sending logout notification");
            }
            catch (Exception ex)
            {
                _logger.Error("Exception occurred during config service refresh timer", ex);
            }
            finally
            {
                StartTimer();
            }
        }

        /// <summary>
        /// Delays the next tick while offline; with a 300-second flag, the interval becomes 300000
        /// + 15000 = 315000 ms.
        /// </summary>
        private void PostponeTimer()
        {
            ResetTimer(15000);
            StartTimer();
        }

        /// <summary>
        /// Stopping before setting Interval keeps the new value from taking effect on a running
        /// timer mid-cycle.
        /// </summary>
        private void ResetTimer(double postponeMilliseconds = 0)
        {
            StopTimer();
            _configServiceRefreshTimer.Interval = TimeSpan.FromSeconds(AgentConfigurationRefreshInterval).TotalMilliseconds + postponeMilliseconds;
        }

        private void StartTimer() => _configServiceRefreshTimer.Enabled = true;

        private void StopTimer() => _configServiceRefreshTimer.Enabled = false;

        private bool DbUseSpecialFolderLocalApplicationData
            => _featureManager.GetFlag(Environment.DbUseSpecialFolderLocalApplicationData);
    }
}
