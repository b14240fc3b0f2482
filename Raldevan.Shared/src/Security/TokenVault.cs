/*
 * Keeps the access, refresh and ID tokens in a JSON file under a per-user application-data folder.
 * Each value is encrypted with ProtectedData under CurrentUser scope and stored base64-encoded by
 * Json.NET. Reads go through GetSecretFor, which checks an in-memory SecureString cache before
 * decrypting the file. UpdateTokens writes the file first and fills the cache only after the write
 * step succeeds. A feature flag chooses LocalApplicationData or roaming ApplicationData, and
 * LocationPathChanged copies the file's contents when that choice moves.
 */
using System.Security;
using System.Security.Cryptography;
using Raldevan.Base.Extensions;
using Newtonsoft.Json;
using System.IdentityModel.Tokens.Jwt;
using System.Text;
using Raldevan.Base.Interfaces;
using Raldevan.Interfaces;
using Raldevan.Shared.Configuration.FeatureManager;

namespace Raldevan.Shared.Security;

public class TokenVault : ITokenVault
{
    private readonly IStatusManager _statusManager;
    private readonly ILogger _logger;
    private readonly string _vaultName;
    private readonly string _appName;
    private readonly bool _initialSpecialFolder;
    /// <summary>
    /// Starts from the feature flag, and only CloneVault changes it afterwards. VaultFolderPath and
    /// VaultFullPath are recomputed from it on every access.
    /// </summary>
    private Environment.SpecialFolder _folder;
    private Dictionary<string, SecureString> _secureCache = new();
    /// <summary>
    /// The same bytes must be passed to Protect and Unprotect, or entries written earlier fail to
    /// decrypt.
    /// </summary>
    private readonly byte[] _entropy = Encoding.UTF8.GetBytes("VAULT_ENTROPY_PLACEHOLDER");

    public TokenVault(IStatusManager statusManager, ILogger logger, IFeatureManager featureManager)
    {
        _statusManager = statusManager;
        _logger = logger;
        _initialSpecialFolder = featureManager.GetFlag<bool>(FeatureCatalog.Environment.DbUseSpecialFolderLocalApplicationData);
        _folder = _initialSpecialFolder ? Environment.SpecialFolder.LocalApplicationData : Environment.SpecialFolder.ApplicationData;
        _appName = AppDomain.CurrentDomain.FriendlyName;
        _vaultName = $"Raldevan_Vault.txt";
    }

    /// <summary>
    /// A missing or unreadable access token yields a time one hour in the past, so this reads false
    /// rather than throwing.
    /// </summary>
    public bool AccessTokenNotExpired => GetAccessTokenExpirationDateTime() > DateTime.UtcNow;

    public bool HasRefreshToken => !string.IsNullOrEmpty(RefreshToken);

    private bool HasAccessToken => !string.IsNullOrEmpty(AccessToken);

    public bool HasAccessAndRefreshToken => HasRefreshToken && HasAccessToken;
    private string AccessTokenKey => _statusManager.RaldevanEnvironment?.AccessTokenKey;
    private string RaldevanUserName => _statusManager.RaldevanEnvironment?.RaldevanUserNameTokenKey;
    private string IdTokenKey => _statusManager.RaldevanEnvironment?.IdTokenKey;
    private string RefreshTokenKey => _statusManager.RaldevanEnvironment?.RefreshTokenKey;
    public string AccessToken => GetSecretFor(AccessTokenKey);
    public string RefreshToken => GetSecretFor(RefreshTokenKey);
    public string IdToken => GetSecretFor(IdTokenKey);

    public void LocationPathChanged(bool value)
    {
        // The comparison is with the flag read at construction, not with the current _folder, so a
        // value equal to that flag copies nothing.
        if (value == _initialSpecialFolder)
            return;
        CloneVault(value);
    }

    public string GetFileLocation()
    {
        return VaultFolderPath;
    }

    private void CloneVault(bool value)
    {
        // The file is read from the current folder before _folder is switched, so entries are
        // copied from the old location into the new one.
        if (!File.Exists(VaultFullPath))
            return;
        
        try
        {
            var vault = LoadVault();
            if (!IsVaultValid(vault))
                return;
            _folder = value ? Environment.SpecialFolder.LocalApplicationData : Environment.SpecialFolder.ApplicationData;
            AddNewVaultItems(vault);
        }
        catch (Exception e)
        {
            _logger.Warn("Failed to clone vault", e, "CloneVault");
        }
    }

    private string VaultFullPath => Path.Combine(VaultFolderPath, _vaultName);
    
    private string VaultFolderPath => Path.Combine(Environment.GetFolderPath(_folder), _appName);

    public void UpdateTokens(string accessToken, string refreshToken, string idToken)
    {
        // Should never be set in a bad state but safeguard here so we have a chance to login anyway
        if (string.IsNullOrEmpty(accessToken) || string.IsNullOrEmpty(refreshToken) || string.IsNullOrEmpty(idToken))
            return;
        try
        {
            // All three token keys come from the status manager's environment. A null or repeated
            // key makes this initializer throw, which the catch logs, so neither the file nor the
            // cache changes.
            Dictionary<string, string> vaultItems = new()
            {
                { AccessTokenKey, accessToken },
                { RefreshTokenKey, refreshToken },
                { IdTokenKey, idToken }
            };
            AddNewVaultItems(vaultItems);
        }
        catch (Exception e)
        {
            _logger.Warn("Failed to add to credentials vault", e, "UpdateTokens");
            return;
        }

        // The cache is replaced only after the file write step returns, so it never holds tokens
        // that skipped that step.
        _secureCache = new Dictionary<string, SecureString>()
        {
            { AccessTokenKey, accessToken.ToSecureString() },
            { RefreshTokenKey, refreshToken.ToSecureString() },
            { IdTokenKey, idToken.ToSecureString() }
        };
    }

    public void ClearTokens()
    {
        // Empty strings are written rather than removing the keys. A later load still has entries
        // and counts as valid, and each token then reads as empty.
        Dictionary<string, string> vaultItems = new()
        {
            { AccessTokenKey, string.Empty },
            { RefreshTokenKey, string.Empty },
            { IdTokenKey, string.Empty }
        };
        AddNewVaultItems(vaultItems);
        _secureCache.Clear();
    }

    public string GetIdentityClaimValue(string name)
    {
        // An empty result is returned only when the access token is expired and there is also no
        // refresh token.
        if (!AccessTokenNotExpired && !HasRefreshToken)
        {
            return string.Empty;
        }

        var idToken = GetSecretFor(IdTokenKey);
        if (string.IsNullOrEmpty(idToken))
            return string.Empty;
        try
        {
            var jwtHandler = new JwtSecurityTokenHandler();
            // ReadJwtToken parses the token without checking its signature. The first claim whose
            // type equals name wins.
            var jwtToken = jwtHandler.ReadJwtToken(idToken);
            return jwtToken?.Claims.FirstOrDefault(c => c.Type == name)?.Value ?? string.Empty;
        }
        catch
        {
            // ignored
        }

        return string.Empty;
    }

    public DateTime GetAccessTokenExpirationDateTime()
    {
        var force = DateTime.UtcNow.AddMinutes(-60);
        var jwt = GetSecretFor(AccessTokenKey);
        if (string.IsNullOrEmpty(jwt))
        {
            return force;
        }
        try
        {
            var jsHandler = new JwtSecurityTokenHandler();
            var jst = jsHandler.ReadJwtToken(jwt);
            return jst?.ValidTo ?? force;
        }
        catch
        {
            // ignored
        }

        return force;
    }

    private string GetSecretFor(string key)
    {
        if (string.IsNullOrEmpty(key)) return string.Empty;
        // The cache is filled only by UpdateTokens, so until then every read decrypts the whole
        // file.
        if (_secureCache.TryGetValue(key, out var value))
        {
            return value.ToPlainString();
        }

        try
        {   
            var vault = LoadVault();
            
            if (vault.TryGetValue(key, out var value2))
            {
                return value2;
            }
        }
        catch (Exception e)
        {
            _logger.Warn("Failed to retrieve encrypted data from raldevan_vault", e, "GetSecretFor");
        }
        return string.Empty;
    }

    private Dictionary<string, string> LoadVault()
    {
        if (!File.Exists(VaultFullPath))
        {
            return new Dictionary<string, string>();
        }

        try
        {
            var json = File.ReadAllText(VaultFullPath);
            var edrt = JsonConvert.DeserializeObject<Dictionary<string, byte[]>>(json);

            if (edrt != null)
            {
                // Each value is decrypted and decoded as ASCII. One entry that fails to decrypt
                // throws and sends the whole load to the catch.
                var vault = edrt.Count == 0
                    ? new Dictionary<string, string>()
                    : edrt.ToDictionary(pair => pair.Key,
                        pair => Encoding.ASCII.GetString(
                            ProtectedData.Unprotect(pair.Value, _entropy, DataProtectionScope.CurrentUser)));
                return IsVaultValid(vault) ? vault : new Dictionary<string, string>();
            }
        }
        catch (Exception e)
        {
            _logger.Warn("Failed to Deserialize TokenVault, LoadVault clearing tokens", e, "LoadVault");
            // Any read or decrypt failure overwrites all three token entries with empty values and
            // empties the cache.
            ClearTokens();
        }

        return new Dictionary<string, string>();
    }

    private bool IsVaultValid(Dictionary<string, string> vault)
    {
        // Validity here means only that there is at least one entry. The values themselves are not
        // checked.
        return vault.Count > 0;
    }

    private void AddNewVaultItems(Dictionary<string, string> vaultItems)
    {
        if (vaultItems.Count == 0)
        {
            return;
        }
        Dictionary<string, byte[]>? edrt = null;
        if (File.Exists(VaultFullPath))
        {
            try
            {
                var json = File.ReadAllText(VaultFullPath);
                // If the existing file cannot be parsed, edrt stays null and the write below
                // starts from an empty map, dropping any entries it held.
                edrt = JsonConvert.DeserializeObject<Dictionary<string, byte[]>>(json);
            }
            catch (Exception e)
            {
                _logger.Warn("Failed to Deserialize TokenVault, AddNewVaultItems", e, "AddNewVaultItems");
            }
        }
        edrt ??= new Dictionary<string, byte[]>();
        foreach (var (key, value) in vaultItems)
        {
            // Keys are merged into whatever the file already held, overwriting matching keys and
            // leaving other keys untouched.
            edrt[key] = ProtectedData.Protect(Encoding.ASCII.GetBytes(value), _entropy, DataProtectionScope.CurrentUser);
        }
        SaveVault(edrt);
    }

    private void SaveVault(Dictionary<string, byte[]>? vault)
    {
        // An empty map never overwrites the file, so passing no items leaves the existing contents
        // in place.
        if (vault == null || vault.Count == 0)
        {
            return;
        }
        if (!Directory.Exists(VaultFolderPath))
        {
            // Directory creation sits outside the try, so a failure here propagates to the caller
            // instead of being logged.
            Directory.CreateDirectory(VaultFolderPath);
        }

        try
        {
            var json = JsonConvert.SerializeObject(vault, Formatting.Indented);
            File.WriteAllText(VaultFullPath, json);
        }
        catch (Exception e)
        {
            _logger.Warn("Failed to Save TokenVault", e, "SaveVault");
        }
    }
}
