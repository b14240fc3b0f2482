/*
 * Holds access, refresh and id tokens with expiry and presence checks. All three are replaced in
 * one UpdateTokens call or cleared together. It also reads identity claims by name and exposes a
 * file location.
 */
using System;

namespace Raldevan.Base.Interfaces
{
    public interface ITokenVault
    {
        bool AccessTokenNotExpired { get; }
        bool HasRefreshToken { get; }
        bool HasAccessAndRefreshToken { get; }
        string AccessToken { get; }
        string RefreshToken { get; }
        string IdToken { get; }

        void UpdateTokens(string accessToken, string refreshToken, string idToken);
        void ClearTokens();
        string GetIdentityClaimValue(string name);
        DateTime GetAccessTokenExpirationDateTime();
        void LocationPathChanged(bool value);
        string GetFileLocation();
    }
}
