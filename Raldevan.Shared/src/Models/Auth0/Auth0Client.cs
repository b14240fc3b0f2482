/*
 * Signs a user in and out through an OpenID Connect browser flow, keeps the token vault filled,
 * and refreshes access tokens when they expire. The constructor builds one OidcClient from the
 * current environment's authority and client id, and gives it a Serilog pipeline that sends its
 * internal logs over OpenTelemetry. TryLoggedInAsync decides from the vault's state whether the
 * user counts as logged in or needs RefreshTokenAsync. Login, logout and refresh each hold their
 * own single-slot semaphore without waiting, so a second concurrent call returns at once instead
 * of queuing. Failed refreshes raise RefreshTokenExpired so listeners can ask the user to sign in
 * again.
 */
using IdentityModel.OidcClient;
using IdentityModel.OidcClient.Browser;
using IdentityModel.OidcClient.Results;
using LaunchDarkly.Sdk.Internal;
using Raldevan.Base.Extensions;
using Raldevan.Base.Interfaces;
using Raldevan.Interfaces;
using Raldevan.Shared.Logging;
using Serilog;
using Serilog.Events;
using Serilog.Sinks.OpenTelemetry;
using System;
using System.Collections.Generic;
using System.DirectoryServices.AccountManagement;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using static Raldevan.Shared.Configuration.FeatureManager.FeatureCatalog;
using ILogger = Raldevan.Base.Interfaces.ILogger;

namespace Raldevan.Shared.Models.Auth0;

public class Auth0Client : IAuth0Client
{
    private readonly ILogger _logger;
    private readonly IStatusManager _statusManager;
    private readonly ITokenVault _tokenVault;
    private readonly OidcClient _client;
    private readonly IFeatureManager _featureManager;
    private readonly IVersionInformation _versionInformation;

    /// <summary>
    /// Read from the feature flag on every refresh, so a changed flag takes effect on the next
    /// attempt; the value is taken as seconds.
    /// </summary>
    private int AuthTokenRefreshTimeout => _featureManager.GetFlag(Timing.AuthTokenRefreshTimeout);
    private readonly SemaphoreSlim _loggingIn = new SemaphoreSlim(1, 1);
    private readonly SemaphoreSlim _loggingOut = new SemaphoreSlim(1, 1);
    private readonly SemaphoreSlim _refreshingTokens = new SemaphoreSlim(1, 1);

    /// <summary>
    /// Raised by NotifyRefreshTokenExpired and on every failed refresh except the offline and
    /// lock-busy cases.
    /// </summary>
    public event EventHandler RefreshTokenExpired;

    public Auth0Client(ILogger logger, IStatusManager statusManager, ITokenVault tokenVault, IFeatureManager featureManager, IVersionInformation versionInformation)
    {
        _logger = logger;
        _statusManager = statusManager;
        _tokenVault = tokenVault;
        _featureManager = featureManager;
        _versionInformation = versionInformation;

        // Authority and ClientId are read once here, so a later change to the status manager's
        // environment does not reach this client; the offline_access scope is what asks the server
        // for a refresh token.
        var options = new OidcClientOptions
        {
            Authority = Authority,
            ClientId = ClientId,
            RedirectUri = RedirectUrl,
            Scope = "openid profile offline_access",
            Browser = new WebBrowserAuthenticator("Authenticating ...", 768, 768)
        };
        var endpointUrl = featureManager.GetFlag(Raldevan.Shared.Configuration.FeatureManager.FeatureCatalog.Environment.AgentLoggingEndpoint);
        var secureEndpointUrl = featureManager.GetFlag(Raldevan.Shared.Configuration.FeatureManager.FeatureCatalog.Environment.AgentLoggingSecureEndpoint);
        var ingestToken = featureManager.GetFlag(Raldevan.Shared.Configuration.FeatureManager.FeatureCatalog.Environment.AgentLoggingToken);

        var loggerConfiguration = new LoggerConfiguration()
            .Enrich.FromLogContext()
            .Enrich.WithEnvironmentUserName()
            .WriteTo.OpenTelemetry(openTelemetryOptions =>
            {
                // An empty ingest token selects the plain endpoint with no auth header, and a
                // present one selects the secure endpoint plus the bearer header below.
                openTelemetryOptions.Endpoint = string.IsNullOrEmpty(ingestToken) ? endpointUrl : secureEndpointUrl;
                openTelemetryOptions.Protocol = OtlpProtocol.HttpProtobuf;
                openTelemetryOptions.ResourceAttributes = new Dictionary<string, object>
                {
                    ["service.name"] = "assistant-win",
                    ["service.version"] = _versionInformation?.FullVersionNumber?.ToString() ?? "unknown"
                };
                if (!string.IsNullOrEmpty(ingestToken))
                {
                    openTelemetryOptions.Headers = new Dictionary<string, string>
                    {
                        ["authorization"] = "Bearer " + ingestToken,
                        ["x-observe-target-package"] = "Host Explorer"
                    };
                }
            });

        // The debug sink is added only with a debugger attached, and then at Verbose level so
        // every OIDC log event shows in the output window.
        if (Debugger.IsAttached)
            options.LoggerFactory.AddSerilog(loggerConfiguration.WriteTo.Debug(new VisualStudioDebugFormatter(), LogEventLevel.Verbose).CreateLogger());
        else
            options.LoggerFactory.AddSerilog(loggerConfiguration.CreateLogger());

        _client = new OidcClient(options);
    }

    /// <summary>
    /// Checks run in order: a null user gives false, a forced refresh wins whenever a refresh token
    /// exists, a still-valid access token gives true with no network call, and otherwise both
    /// tokens must be present before a refresh is tried. For example, an expired access token with
    /// a stored refresh token reaches the final refresh, while a missing access token returns false
    /// even if a refresh token exists.
    /// </summary>
    public async Task<bool> TryLoggedInAsync(IUser? user, bool forceRefresh = false)
    {
        if (user is null)
        {
            return false;
        }

        if (forceRefresh && _tokenVault.HasRefreshToken)
        {
            _logger.Info("Force Refreshing Token");
            return await RefreshTokenAsync(user);
        }

        if (_tokenVault.AccessTokenNotExpired)
        {
            return true;
        }

        if (!_tokenVault.HasAccessAndRefreshToken)
        {
            _logger.Info("TryLoggedInAsync, AccessToken AND RefreshToken is empty");
            return false;
        }

        _logger.Info("Refreshing Token");
        return await RefreshTokenAsync(user);
    }

    public void NotifyRefreshTokenExpired()
    {
        RefreshTokenExpired?.Invoke(this, EventArgs.Empty);
    }

    private string Authority => _statusManager.RaldevanEnvironment?.Auth0Authority;
    private string ClientId => _statusManager.RaldevanEnvironment?.Auth0ClientId;
    private string RedirectUrl => "http://localhost:7079/";
    private string Audience => "https://audience.example";

    /// <summary>
    /// Static, so the login hint is offered at most once per process across every instance, whether
    /// or not a UPN was found.
    /// </summary>
    private static bool _triedUpn = false;
    public async Task<LoginResult> LoginAsync(IUser? user, bool force)
    {
        if (!_statusManager.IsInternetConnected())
        {
            return new LoginResult("Login failed - No internet");
        }

        var loginLockAcquired = false;

        try
        {
            // A zero timeout makes this a try-lock: a second caller gets an "in progress" result
            // at once rather than opening a second browser.
            loginLockAcquired = await _loggingIn.WaitAsync(TimeSpan.Zero);
            if (!loginLockAcquired)
            {
                return new LoginResult("Login already in progress");
            }

            var extraParams = new Dictionary<string, string> { { "audience", Audience } };

            // On the first non-forced attempt, pass the Active Directory UPN as a "login_hint" url parameter
            if (!_triedUpn && !force)
            {
                var upn = string.Empty;
                try
                {
                    upn = CurrentUserPrincipalName();
                }
                catch (Exception e)
                {
                    _logger.Warn("Unable to retrieve UPN", e);
                }

                if (!string.IsNullOrEmpty(upn))
                {
                    extraParams.Add("login_hint", upn);
                }
                // Set even when the lookup threw or returned empty, so later attempts never send
                // the hint.
                _triedUpn = true;
            }

            var request = new IdentityModel.OidcClient.LoginRequest
            {
                FrontChannelExtraParameters = new IdentityModel.Client.Parameters(extraParams)
            };

            var result = await _client.LoginAsync(request);
            // Stores the tokens before the result goes back, so callers can read the vault as soon
            // as this returns.
            ProcessLoginResult(result);

            return result;
        }
        catch (Exception e)
        {
            _logger.Error($"Login failed", e);
        }
        finally
        {
            if (loginLockAcquired)
            {
                _loggingIn.Release();
            }
        }

        // Reached only after an exception, which is logged and turned into a failed result instead
        // of being thrown.
        return new LoginResult("Login failed");
    }

    /// <summary>
    /// Kept apart so that a machine without the directory services assembly fails inside the
    /// caller's try, not when LoginAsync itself is compiled.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    private static string CurrentUserPrincipalName() => UserPrincipal.Current.UserPrincipalName;

    /// <summary>
    /// Leaves the vault untouched on error, so earlier tokens stay in place; on success all three
    /// tokens are replaced together.
    /// </summary>
    private void ProcessLoginResult(LoginResult loginResult)
    {
        if (loginResult.IsError)
        {
            _logger.Error("ProcessLoginResult -> loginResult.IsError", data: new { Error = loginResult.Error, ErrorDescription = loginResult.ErrorDescription });
            return;
        }
        _tokenVault.UpdateTokens(loginResult.AccessToken, loginResult.RefreshToken, loginResult.IdentityToken);
        _logger.Info($"ProcessLoginResult success - tokens updated", data: 
        new
        {
            ExpiresAt = _tokenVault.GetAccessTokenExpirationDateTime()
        });
    }

    /// <summary>
    /// Opens the server's v2/logout URL with the client id in a hidden browser window and maps the
    /// browser outcome onto a LogoutResult. There is no catch here, so exceptions reach the caller,
    /// but the finally block still frees the lock. The token vault is not changed by this method.
    /// </summary>
    public async Task<LogoutResult> LogoutAsync(IUser? user)
    {
        if (!_statusManager.IsInternetConnected())
        {
            return new LogoutResult("LogOut failed - No internet");
        }

        var logoutLockAcquired = false;

        try
        {
            logoutLockAcquired = await _loggingOut.WaitAsync(TimeSpan.Zero);
            if (!logoutLockAcquired)
            {
                return new LogoutResult("Logout already in progress");
            }

            var extraParams = new Dictionary<string, string> { { "client_id", _client.Options.ClientId } };
            var request = new LogoutRequest();

            var url = new IdentityModel.Client.RequestUrl(new Uri(_client.Options.Authority).AddPath("v2/logout").ToString()).Create(new IdentityModel.Client.Parameters(extraParams));
            var options = new BrowserOptions(url, _client.Options.RedirectUri)
            {
                Timeout = TimeSpan.FromSeconds(request.BrowserTimeout),
                DisplayMode = DisplayMode.Hidden
            };

            var browserResult = await _client.Options.Browser.InvokeAsync(options);

            return new LogoutResult(browserResult.Error) { Response = browserResult.Response, ErrorDescription = browserResult.ErrorDescription };
        }
        finally
        {
            if (logoutLockAcquired)
            {
                _loggingOut.Release();
            }
        }
    }

    private void SendRefreshTokenFailure()
    {
        RefreshTokenExpired?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// Offline returns false without raising the event, so losing the network does not force a
    /// re-login. A missing refresh token, a timeout, a server error or an exception each raise
    /// RefreshTokenExpired and return false. A refresh already running also returns false, with no
    /// event.
    /// </summary>
    private async Task<bool> RefreshTokenAsync(IUser user)
    {
        if (!_statusManager.IsInternetConnected())
        {
            _logger.Info("RefreshToken, No Internet Connection");
            return false;
        }

        if (!_tokenVault.HasRefreshToken)
        {
            _logger.Info("RefreshToken is empty, can't use it to get a new access token");
            SendRefreshTokenFailure();
            return false;
        }

        var refreshLockAcquired = false;

        try
        {
            refreshLockAcquired = await _refreshingTokens.WaitAsync(TimeSpan.Zero);
            if (!refreshLockAcquired)
            {
                return false;
            }

            _logger.Info($"Token Refresh start", data: new
            {
                Timestamp = DateTimeExtensions.NowToLoggedString()
            });
            // The wait ends at the smaller of the flag value and the fixed 30 seconds. With a flag
            // of 10, cancellation at 10 s either ends the canceled delay first, which takes the
            // timeout path, or cancels the refresh, whose await throws into the catch. With a flag
            // of 60, the delay wins at 30 s.
            using var cancellationTokenSource = new CancellationTokenSource(TimeSpan.FromSeconds(AuthTokenRefreshTimeout));
            var refreshTask = _client.RefreshTokenAsync(user.RefreshToken, cancellationToken: cancellationTokenSource.Token);
            var completedTask = await Task.WhenAny(refreshTask, Task.Delay(TimeSpan.FromSeconds(30), cancellationTokenSource.Token));

            if (completedTask != refreshTask)
            {
                _logger.Warn("Token refresh timed out");
                SendRefreshTokenFailure();
                return false;
            }

            var result = await refreshTask;

            if (result.IsError)
            {
                _logger.Error($"RefreshToken.RefreshTokenAsync failed", data: new { result.ErrorDescription, AccessTokenValidUntil = _tokenVault.GetAccessTokenExpirationDateTime() });
                SendRefreshTokenFailure();
                return false;
            }

            // Written to the vault before true is returned, so a caller of TryLoggedInAsync sees
            // the new access token straight away.
            _tokenVault.UpdateTokens(result.AccessToken, result.RefreshToken, result.IdentityToken);
            _logger.Info($"Token Refresh success", data: new
            {
                Timestamp = DateTimeExtensions.NowToLoggedString(),
                AccessTokenValidUntil = _tokenVault.GetAccessTokenExpirationDateTime()
            });
            return true;
        }
        catch (Exception e)
        {
            _logger.Error("RefreshToken.RefreshTokenAsync exception", e, data: new { Timestamp = DateTimeExtensions.NowToLoggedString() });
            SendRefreshTokenFailure();

            return false;
        }
        finally
        {
            if (refreshLockAcquired)
            {
                _refreshingTokens.Release();
            }
        }
    }
}
