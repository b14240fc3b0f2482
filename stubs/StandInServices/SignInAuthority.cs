// Stand-in for the OpenID Connect sign-in authority (Auth0), which can't be had here: discovery,
// keys, an authorize endpoint that signs in at once (no login page), code and refresh-token grants
// with RS256 JWTs, userinfo and logout. Clients and users come from users.json.
using System.Collections.Concurrent;
using System.Collections.Specialized;
using System.IdentityModel.Tokens.Jwt;
using System.Security.Cryptography;
using System.Text;
using Microsoft.IdentityModel.Tokens;
using Newtonsoft.Json.Linq;

namespace StandInServices
{
    /// <summary>
    /// Signs users in with the authorization-code flow (PKCE) and issues tokens signed with a key
    /// pair made at start and kept in memory. Codes and refresh tokens are kept in memory and are
    /// good for one use.
    /// </summary>
    internal sealed class SignInAuthority
    {
        public const string DiscoveryPath = ".well-known/openid-configuration";
        public const string JwksPath = ".well-known/jwks.json";
        public const string AuthorizePath = "authorize";
        public const string TokenPath = "oauth/token";
        public const string UserInfoPath = "userinfo";
        public const string LogoutPath = "v2/logout";

        private readonly Uri _baseUri;
        private readonly DataFiles _data;
        private readonly TimeSpan _lifetime;
        private readonly RSAParameters _publicKey;
        private readonly RsaSecurityKey _signingKey;
        private readonly JwtSecurityTokenHandler _handler = new() { MapInboundClaims = false };
        private readonly ConcurrentDictionary<string, Grant> _codes = new();
        private readonly ConcurrentDictionary<string, Grant> _refreshTokens = new();

        public SignInAuthority(Uri baseUri, DataFiles data, TimeSpan lifetime)
        {
            _baseUri = baseUri;
            _data = data;
            _lifetime = lifetime;

            // A new key pair at each start, so tokens from an earlier run fail validation; Auth0
            // keeps its signing keys across requests until they are rotated.
            using var rsa = new RSACryptoServiceProvider(2048) { PersistKeyInCsp = false };
            var keyId = Guid.NewGuid().ToString("N");
            _signingKey = new RsaSecurityKey(rsa.ExportParameters(true)) { KeyId = keyId };
            _publicKey = rsa.ExportParameters(false);
        }

        /// <summary>
        /// The authority's URL exactly as the client is configured with it (with its trailing
        /// slash, as Auth0 has it).
        /// </summary>
        public string Issuer => _baseUri.AbsoluteUri;

        public Answer Discovery() => Answer.Json(new JObject
        {
            ["issuer"] = Issuer,
            ["authorization_endpoint"] = Url(AuthorizePath),
            ["token_endpoint"] = Url(TokenPath),
            ["userinfo_endpoint"] = Url(UserInfoPath),
            ["jwks_uri"] = Url(JwksPath),
            ["end_session_endpoint"] = Url(LogoutPath),
            ["response_types_supported"] = new JArray("code"),
            ["response_modes_supported"] = new JArray("query"),
            ["grant_types_supported"] = new JArray("authorization_code", "refresh_token"),
            ["subject_types_supported"] = new JArray("public"),
            ["id_token_signing_alg_values_supported"] = new JArray(SecurityAlgorithms.RsaSha256),
            ["token_endpoint_auth_methods_supported"] = new JArray("none"),
            ["code_challenge_methods_supported"] = new JArray("S256", "plain"),
            ["scopes_supported"] = new JArray("openid", "profile", "email", "offline_access"),
            ["claims_supported"] = new JArray("iss", "sub", "aud", "exp", "iat", "nonce", "name", "given_name", "family_name", "picture")
        });

        public Answer Jwks() => Answer.Json(new JObject
        {
            ["keys"] = new JArray(new JObject
            {
                ["kty"] = "RSA",
                ["use"] = "sig",
                ["alg"] = SecurityAlgorithms.RsaSha256,
                ["kid"] = _signingKey.KeyId,
                ["n"] = Base64UrlEncoder.Encode(_publicKey.Modulus),
                ["e"] = Base64UrlEncoder.Encode(_publicKey.Exponent)
            })
        });

        /// <summary>
        /// Signs in at once: the user named by login_hint if users.json has it, else its default
        /// user, and redirects back with a code.
        /// </summary>
        public Answer Authorize(NameValueCollection query)
        {
            var users = _data.Users;
            var clientId = query["client_id"];
            var redirectUri = query["redirect_uri"];
            var client = FindClient(users, clientId);
            if (client == null)
            {
                return Error(400, "invalid_client", $"Unknown client_id '{clientId}'.");
            }

            if (redirectUri == null || !RedirectUris(client).Contains(redirectUri))
            {
                return Error(400, "invalid_request", $"redirect_uri '{redirectUri}' is not registered for client '{clientId}'.");
            }

            var state = query["state"];
            if (query["response_type"] != "code")
            {
                return RedirectError(redirectUri, state, "unsupported_response_type", "Only response_type=code is served.");
            }

            var challengeMethod = query["code_challenge_method"] ?? "plain";
            if (query["code_challenge"] != null && challengeMethod != "S256" && challengeMethod != "plain")
            {
                return RedirectError(redirectUri, state, "invalid_request", $"Unsupported code_challenge_method '{challengeMethod}'.");
            }

            // With no audience the one in users.json is used, so a JWT access token is always
            // issued; Auth0, given no audience and having no default one, gives an opaque token.
            var audience = query["audience"] ?? (string?)users["audience"];
            if (audience != (string?)users["audience"])
            {
                return RedirectError(redirectUri, state, "access_denied", $"Unknown audience '{audience}'.");
            }

            var user = FindUser(users, query["login_hint"]) ?? FindUser(users, (string?)users["defaultUser"]);
            if (user == null)
            {
                return RedirectError(redirectUri, state, "access_denied", "users.json names no default user.");
            }

            var code = NewSecret();
            _codes[code] = new Grant(clientId!, redirectUri, (string)user["sub"]!, audience!, query["scope"] ?? "openid",
                query["nonce"], query["code_challenge"], challengeMethod);
            return Answer.Redirect(WithQuery(redirectUri, ("code", code), ("state", state)));
        }

        /// <summary>
        /// The authorization_code grant (client, redirect URI and PKCE verifier checked) and the
        /// refresh_token grant (the refresh token is replaced by a new one).
        /// </summary>
        public Answer Token(NameValueCollection form)
        {
            switch (form["grant_type"])
            {
                case "authorization_code":
                {
                    if (form["code"] == null || !_codes.TryRemove(form["code"], out var grant) ||
                        grant.ClientId != form["client_id"] || grant.RedirectUri != form["redirect_uri"] ||
                        !VerifierMatches(grant, form["code_verifier"]))
                    {
                        return Error(400, "invalid_grant", "Unknown, used or mismatched authorization code.");
                    }

                    return Issue(grant, grant.Nonce);
                }
                case "refresh_token":
                {
                    var token = form["refresh_token"] ?? "";
                    if (!_refreshTokens.TryGetValue(token, out var grant) || grant.ClientId != form["client_id"] ||
                        !_refreshTokens.TryRemove(token, out grant))
                    {
                        return Error(400, "invalid_grant", "Unknown or used refresh token.");
                    }

                    return Issue(grant, nonce: null);
                }
                default:
                    return Error(400, "unsupported_grant_type", $"Grant type '{form["grant_type"]}' is not served.");
            }
        }

        /// <summary>
        /// The claims users.json gives the bearer token's user.
        /// </summary>
        public Answer UserInfo(string? bearer)
        {
            var token = Validate(bearer);
            var user = token == null ? null : FindUser(_data.Users, token.Subject);
            if (user == null)
            {
                var answer = Error(401, "invalid_token", "Missing, invalid or expired access token.");
                answer.Headers["WWW-Authenticate"] = "Bearer error=\"invalid_token\"";
                return answer;
            }

            return Answer.Json(user);
        }

        /// <summary>
        /// Ends the session and redirects to returnTo (or post_logout_redirect_uri) when the client
        /// has it registered, else to the client's first redirect URI.
        /// </summary>
        public Answer Logout(NameValueCollection query)
        {
            var clientId = query["client_id"] ?? AudienceOf(query["id_token_hint"]);
            var client = FindClient(_data.Users, clientId);
            if (client == null)
            {
                return Error(400, "invalid_client", $"Unknown client_id '{clientId}'.");
            }

            var registered = RedirectUris(client);
            var returnTo = query["returnTo"] ?? query["post_logout_redirect_uri"];
            if (returnTo != null && !registered.Contains(returnTo))
            {
                return Error(400, "invalid_request", $"'{returnTo}' is not registered for client '{clientId}'.");
            }

            return Answer.Redirect(WithQuery(returnTo ?? registered.First(), ("state", query["state"])));
        }

        /// <summary>
        /// The access token if its signature, issuer, audience and lifetime hold, else null.
        /// </summary>
        public JwtSecurityToken? Validate(string? accessToken)
        {
            if (string.IsNullOrEmpty(accessToken))
            {
                return null;
            }

            try
            {
                _handler.ValidateToken(accessToken, new TokenValidationParameters
                {
                    ValidIssuer = Issuer,
                    ValidAudience = (string?)_data.Users["audience"],
                    IssuerSigningKey = _signingKey,
                    ClockSkew = TimeSpan.Zero
                }, out var validated);
                return validated as JwtSecurityToken;
            }
            catch (Exception)
            {
                return null;
            }
        }

        private Answer Issue(Grant grant, string? nonce)
        {
            var users = _data.Users;
            var user = FindUser(users, grant.Subject);
            if (user == null)
            {
                return Error(400, "invalid_grant", $"User '{grant.Subject}' is no longer in users.json.");
            }

            var now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            var expires = now + (long)_lifetime.TotalSeconds;

            var access = new JwtPayload
            {
                ["iss"] = Issuer,
                ["sub"] = grant.Subject,
                ["aud"] = grant.Audience,
                ["azp"] = grant.ClientId,
                ["scope"] = grant.Scope,
                ["iat"] = now,
                ["exp"] = expires
            };
            foreach (var claimName in new[] { (string?)users["userIdClaim"], (string?)users["customerIdClaim"] })
            {
                if (claimName != null && user[claimName] is JValue { Value: not null } value)
                {
                    access[claimName] = value.Value;
                }
            }

            var identity = new JwtPayload();
            foreach (var claim in user.Properties())
            {
                if (claim.Value is JValue { Value: not null } value)
                {
                    identity[claim.Name] = value.Value;
                }
            }

            identity["iss"] = Issuer;
            identity["aud"] = grant.ClientId;
            identity["iat"] = now;
            identity["exp"] = expires;
            if (nonce != null)
            {
                identity["nonce"] = nonce;
            }

            var answer = new JObject
            {
                ["access_token"] = Sign(access),
                ["id_token"] = Sign(identity),
                ["token_type"] = "Bearer",
                ["expires_in"] = (long)_lifetime.TotalSeconds,
                ["scope"] = grant.Scope
            };

            if (grant.Scope.Split(' ').Contains("offline_access"))
            {
                var refreshToken = NewSecret();
                // Every refresh replaces the refresh token, which Auth0 does only with
                // refresh-token rotation turned on.
                _refreshTokens[refreshToken] = grant with { Nonce = null, CodeChallenge = null };
                answer["refresh_token"] = refreshToken;
            }

            return Answer.Json(answer);
        }

        private string Sign(JwtPayload payload) =>
            _handler.WriteToken(new JwtSecurityToken(new JwtHeader(new SigningCredentials(_signingKey, SecurityAlgorithms.RsaSha256)), payload));

        private static bool VerifierMatches(Grant grant, string? verifier)
        {
            if (grant.CodeChallenge == null)
            {
                return true;
            }

            if (verifier == null)
            {
                return false;
            }

            if (grant.CodeChallengeMethod == "plain")
            {
                return verifier == grant.CodeChallenge;
            }

            using var sha = SHA256.Create();
            return Base64UrlEncoder.Encode(sha.ComputeHash(Encoding.ASCII.GetBytes(verifier))) == grant.CodeChallenge;
        }

        private string? AudienceOf(string? idToken)
        {
            try
            {
                return idToken == null ? null : _handler.ReadJwtToken(idToken).Audiences.FirstOrDefault();
            }
            catch (Exception)
            {
                return null;
            }
        }

        private string Url(string path) => new Uri(_baseUri, path).AbsoluteUri;

        private static JObject? FindClient(JObject users, string? clientId) =>
            (users["clients"] as JArray)?.OfType<JObject>().FirstOrDefault(c => clientId != null && (string?)c["client_id"] == clientId);

        private static List<string> RedirectUris(JObject client) =>
            (client["redirect_uris"] as JArray)?.Select(u => (string)u!).ToList() ?? [];

        /// <summary>
        /// The user whose "sub" (the e-mail address) is the given one, ignoring case.
        /// </summary>
        private static JObject? FindUser(JObject users, string? subject) =>
            (users["users"] as JArray)?.OfType<JObject>()
                .FirstOrDefault(u => subject != null && string.Equals((string?)u["sub"], subject, StringComparison.OrdinalIgnoreCase));

        private static string WithQuery(string uri, params (string Name, string? Value)[] parameters)
        {
            var query = string.Join("&", parameters.Where(p => p.Value != null)
                .Select(p => p.Name + "=" + Uri.EscapeDataString(p.Value!)));
            return query.Length == 0 ? uri : uri + (uri.Contains("?") ? "&" : "?") + query;
        }

        private static Answer RedirectError(string redirectUri, string? state, string error, string description) =>
            Answer.Redirect(WithQuery(redirectUri, ("error", error), ("error_description", description), ("state", state)));

        private static Answer Error(int status, string error, string description) =>
            Answer.Json(new JObject { ["error"] = error, ["error_description"] = description }, status);

        private static string NewSecret()
        {
            var bytes = new byte[32];
            using var random = RandomNumberGenerator.Create();
            random.GetBytes(bytes);
            return Base64UrlEncoder.Encode(bytes);
        }

        /// <summary>
        /// What a code or refresh token stands for.
        /// </summary>
        private sealed record Grant(string ClientId, string RedirectUri, string Subject, string Audience, string Scope,
            string? Nonce, string? CodeChallenge, string? CodeChallengeMethod);
    }
}
