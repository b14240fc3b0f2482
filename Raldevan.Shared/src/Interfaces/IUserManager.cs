using System;
using System.Threading.Tasks;
using IdentityModel.OidcClient;
using IdentityModel.OidcClient.Results;
using Raldevan.Base.Interfaces;

namespace Raldevan.Interfaces;

/// <summary>
/// The signed-in user and the handling of sign-in and sign-out answers.
/// </summary>
public interface IUserManager
{
    IUser CurrentUser { get; }
    bool InitUserFromVault();
    bool InitUserFromDataBase();
    Task ProcessLoginResponse(LoginResult loginResult);
    bool ProcessLogoutResponse(LogoutResult logoutResult, bool userLogout);
}

/// <summary>
/// Sign-in, sign-out and token refresh against the sign-in authority.
/// </summary>
public interface IAuth0Client
{
    event EventHandler RefreshTokenExpired;
    Task<bool> TryLoggedInAsync(IUser? user, bool forceRefresh = false);
    Task<LoginResult> LoginAsync(IUser? user, bool force);
    Task<LogoutResult> LogoutAsync(IUser? user);
}
