/*
 * Loads agent settings from a configuration service into an in-memory flag table and hands them
 * out as IFeatureManagerItem values. The constructor supplies the GraphQL client, logger and
 * status checks. Initialize must run next: it provides the user, auth, feature and network
 * collaborators and also seeds static environment flags in FeatureCatalog. RefreshAsync, which
 * SignIn also calls, loads global, then customer, then user settings, so each later stage
 * overwrites keys set by an earlier one. When the REST tracking flag is on, it first tries to pull
 * tracking lists over REST, and a non-empty REST result makes the GraphQL stages skip their own
 * lists. ApplyDataBaseConfig merges stored items into the same table, and every write goes through
 * Upsert, which ignores null values.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Raldevan.Base.Constants;
using Raldevan.Base.Enums;
using Raldevan.Base.Interfaces;
using Raldevan.Base.Models;
using Raldevan.Interfaces;
using Raldevan.Interfaces.Networking;
using Raldevan.Shared.Networking;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using StrawberryShake;
using Raldevan.Shared.Models;

namespace Raldevan.Shared.Configuration.FeatureManager.Providers
{
    /// <summary>
    /// Every FeatureManagerItem this provider creates is given its Name as the first constructor
    /// argument.
    /// </summary>
    public class ConfigServiceProvider : IConfigServiceProvider
    {
        public string Name => "ConfigServiceProvider";

        /// <summary>
        /// Flag table keyed by exact setting name, compared case-sensitively, so
        /// "agentLoggingEndpoint" and "AgentLoggingEndpoint" would be separate entries. Entries are
        /// only added or replaced, never removed, so a value survives later refreshes that return
        /// nothing for it.
        /// </summary>
        private readonly Dictionary<string, IFeatureManagerItem> _flags = new();

        public bool RequiresLogin => true;

        private readonly ILogger _logger;

        /// <summary>
        /// Null until Initialize runs. While it is null, the REST helpers return an error result
        /// because no current user can be read.
        /// </summary>
        private IUserManager? _userManager;

        /// <summary>
        /// Null until Initialize runs. In that state RefreshAsync returns true at once and loads
        /// nothing.
        /// </summary>
        private IAuth0Client? _auth0Client;

        /// <summary>
        /// Null until Initialize runs. Without it, UseTrackingRestApi is false and the REST
        /// endpoint lookup yields null.
        /// </summary>
        private IFeatureManager? _featureManager;

        private INetworkManager? _networkManager;

        private readonly IConfigServiceClient _client;

        private readonly IStatusManager _statusManager;

        /// <summary>
        /// Each of the three counters counts consecutive failures of one GraphQL load. A failure
        /// increments it, and the 11th failure in a row (count above 10) is logged and resets it to
        /// zero, so only one of every 11 failures reaches the log. A load that returns data also
        /// resets it.
        /// </summary>
        private int _globalErrorCount;

        private int _customerErrorCount;

        private int _userErrorCount;

        /// <summary>
        /// Only stores the dependencies. Nothing is loaded until Initialize and then RefreshAsync
        /// are called.
        /// </summary>
        public ConfigServiceProvider(ILogger logger, IConfigServiceClient configService,
            IStatusManager statusManager)
        {
            _logger = logger;
            _client = configService;
            _statusManager = statusManager;
        }

        /// <summary>
        /// Must run before RefreshAsync does any real work, since the auth client and user manager
        /// are only set here. The environment argument may be null.
        /// </summary>
        public void Initialize(IUserManager userManager, IAuth0Client auth0Client,
            IRaldevanEnvironment raldevanEnvironment, IFeatureManager featureManager, INetworkManager networkManager)
        {
            _userManager = userManager;
            _auth0Client = auth0Client;
            _featureManager = featureManager;
            _networkManager = networkManager;
            // Replaces static flags on FeatureCatalog.Environment, so this affects every reader of
            // those flags, not only this instance.
            SetDefaultEnvironment(raldevanEnvironment);
        }

        /// <summary>
        /// The user argument is not read; login state comes from the user manager passed to
        /// Initialize. RefreshAsync returns false only when the global load fails with
        /// "Unauthorized", so offline, suspended and not-logged-in cases still pass this check.
        /// </summary>
        public async Task<IFeatureSignInResult> SignIn(IUser user)
        {
            var loggedIn = await RefreshAsync();

            if (!loggedIn)
            {
                return new FeatureSignInResult(this, Base.Enums.LoginReason.ConfigServiceError, "Error loading ConfigService settings.");
            }
            else
            {
                return new FeatureSignInResult(this, Base.Enums.LoginReason.ConfigServiceCheckPassed, null);
            }
        }

        /// <summary>
        /// Returns the stored IFeatureManagerItem wrapper itself, not its Data, so callers must
        /// unwrap it, as the upload methods do with a pattern match. A missing name returns
        /// defaultValue unchanged, which may be null.
        /// </summary>
        public object? GetFlag(string flagName, object defaultValue)
        {
            _flags.TryGetValue(flagName, out var flag);

            return flag ?? defaultValue;
        }

        /// <summary>
        /// Returns the dictionary this provider writes into, so callers see later refreshes, and
        /// any change a caller makes alters this provider's table.
        /// </summary>
        public Dictionary<string, IFeatureManagerItem> AllFlags()
        {
            return _flags;
        }

        public async Task<bool> RefreshAsync()
        {
            // Returning true here means nothing to do rather than success. No settings are loaded
            // and the existing flags are kept.
            if (_statusManager.ShouldSuspendCapture() || !_statusManager.IsInternetConnected())
            {
                return true;
            }

            // Also covers the case where Initialize has not run yet, since _auth0Client is null
            // until then.
            if (_auth0Client == null || !await _auth0Client.TryLoggedInAsync(_userManager?.CurrentUser, false))
            {
                return true;
            }

            // GraphQL will give me what we need.
            var globalLoaded = await LoadGlobalConfigAsync();

            // Only an "Unauthorized" failure reaches this branch. Other failures of the global
            // load return true, and the refresh continues with customer and user settings.
            if (!globalLoaded)
            {
                return false;
            }

            var trackingConfigLoaded = false;

            // The REST call is tried only when the tracking flag is on. If it fails or returns
            // nothing usable, trackingConfigLoaded stays false and the GraphQL tracking lists are
            // used instead.
            if (UseTrackingRestApi)
            {
                var userTrackingResponse = await LoadUserConfigFromRestAsync();

                if (userTrackingResponse.IsSuccessStatusCode())
                {
                    var userConfig = GetUserConfiguration(userTrackingResponse.ResponseBody);
                    // A null or empty REST configuration counts as not loaded, so the customer and
                    // user GraphQL lists still apply.
                    if (userConfig != null && !userConfig.IsEmpty())
                    {
                        ApplyUserConfig(userConfig);
                        trackingConfigLoaded = true;
                    }
                }
            }

            // Customer settings load before user settings so that user values win for keys both
            // set. For example, a customer logLevel followed by a non-null user logLevel leaves
            // the user's value, while a null user value keeps the customer's.
            await LoadCustomerConfigAsync(trackingConfigLoaded);

            await LoadUserConfigAsync(trackingConfigLoaded);

            return true;
        }


        /// <summary>
        /// Writes only the two tracking lists that the REST response consolidates; the
        /// excluded-websites key is not written here. An empty consolidated list is skipped, so any
        /// list already stored under that key remains.
        /// </summary>
        private void ApplyUserConfig(UserConfiguration userConfig)
        {
            const string websitesKey = "agentWebsiteEntries";
            var consolidatedWebsites = userConfig.GetConsolidatedWebsites().ToArray();
            if (consolidatedWebsites.Length > 0)
            {
                UpsertArray(websitesKey, consolidatedWebsites);
            }

            const string applicationsKey = "agentWindowsApplicationEntries";
            var windowsApplicationEntries = userConfig.GetConsolidatedApplications().ToArray();
            if (windowsApplicationEntries.Length > 0)
            {
                UpsertArray(applicationsKey, windowsApplicationEntries);
            }
        }


        /// <summary>
        /// Every parse failure returns null, which RefreshAsync treats like an empty configuration
        /// before falling back to the GraphQL lists.
        /// </summary>
        private UserConfiguration? GetUserConfiguration(string jsonString)
        {
            try
            {
                return JsonConvert.DeserializeObject<UserConfiguration>(jsonString);
            }
            catch (JsonReaderException e)
            {
                // The preview is capped at 512 characters. A 600-character body logs its first
                // 512, and a 100-character body is logged whole. For a null body the <= test is
                // false, so the ?. chain yields null and "N/A" is logged.
                var preview = !(jsonString?.Length <= 512) ? jsonString?.Substring(0, 512) ?? "N/A" : jsonString;
                _logger.Error($"JsonReaderException deserializing user configuration from ConfigService. " +
                              $"Path: {e.Path ?? "N/A"}, Line: {e.LineNumber}, Position: {e.LinePosition}. " +
                              $"This may indicate malformed JSON was returned from ConfigService. " +
                              $"JSON preview: {preview}", e);
                return null;
            }
            catch (JsonSerializationException e)
            {
                var preview = !(jsonString?.Length <= 512) ? jsonString?.Substring(0, 512) ?? "N/A" : jsonString;
                _logger.Error($"JsonSerializationException deserializing user configuration from ConfigService. " +
                              $"Path: {e.Path ?? "N/A"}, Message: {e.Message}. " +
                              $"This may indicate type mismatch or incompatible data structure. " +
                              $"JSON preview: {preview}", e);
                return null;
            }
            catch (Exception e)
            {
                // Exceptions other than the two Json.NET ones are logged only at Debug level, with
                // no preview.
                _logger.Debug("Failed to deserialize rest user config", e);
                return null;
            }
        }

        /// <summary>
        /// Merges previously stored items into the flag table through the same Upsert rules, so
        /// null values never overwrite anything. Items with a null value are skipped entirely.
        /// </summary>
        public void ApplyDataBaseConfig(Dictionary<string, IFeatureManagerItem> items)
        {
            foreach (var setting in items)
            {
                if (setting.Value == null)
                {
                    continue;
                }

                // Each item has its own try block, so one bad item is logged with its key and the
                // rest still apply.
                try
                {
                    // The three list keys accept only array-shaped data. Anything else stored
                    // under those keys is dropped rather than stored as a scalar.
                    if (IsArraySetting(setting.Key))
                    {
                        Array? arrayData = null;
                        switch (setting.Value.Data)
                        {
                            case JArray jArray:
                                // The JArray's elements are copied into a JToken array, so the
                                // stored value holds raw JSON tokens rather than typed entries.
                                arrayData = jArray.Select(jv => jv).ToArray();
                                break;
                            case string str:
                                var trimmed = str.Trim();
                                // Only text that looks like JSON is parsed. A JSON object parses
                                // but is not a JArray, so arrayData stays null and nothing is
                                // stored. "[]" parses to an empty array, which UpsertArray then
                                // ignores.
                                if (trimmed.Length > 0 && (trimmed.StartsWith("[") || trimmed.StartsWith("{")))
                                {
                                    try
                                    {
                                        var token = JToken.Parse(trimmed);
                                        if (token is JArray parsedArray)
                                        {
                                            arrayData = parsedArray.Select(jv => jv).ToArray();
                                        }
                                    }
                                    catch (JsonReaderException jrEx)
                                    {
                                        var preview = trimmed.Length > 512 ? trimmed.Substring(0, 512) : trimmed;
                                        _logger.Error("Malformed JSON in database config item",
                                            jrEx,
                                            properties: new
                                            {
                                                key = setting.Key,
                                                jsonPreview = preview,
                                                path = jrEx.Path,
                                                line = jrEx.LineNumber,
                                                position = jrEx.LinePosition
                                            });
                                        arrayData = null;
                                    }
                                }
                                break;
                            // An array that is already a CLR array is stored as it is, whatever
                            // its element type.
                            case Array arr:
                                arrayData = arr;
                                break;
                        }

                        if (arrayData != null)
                        {
                            UpsertArray(setting.Key, arrayData);
                        }
                    }
                    else
                    {
                        // Scalars go straight through Upsert, so an item whose Data is null is
                        // skipped without logging.
                        Upsert(setting.Key, setting.Value.Data);
                    }
                }
                catch (Exception e)
                {
                    _logger.Error("Error applying database config item", e,
                        properties: new { key = setting.Key, value = setting.Value?.Data });
                }
            }
        }

        /// <summary>
        /// Exact, case-sensitive ordinal match against the three list keys that ApplyDataBaseConfig
        /// treats as arrays.
        /// </summary>
        bool IsArraySetting(string key)
        {
            return string.CompareOrdinal(key, "agentWindowsApplicationEntries") == 0 ||
                   string.CompareOrdinal(key, "agentExcludedWebsiteEntries") == 0 ||
                   string.CompareOrdinal(key, "agentWebsiteEntries") == 0;
        }

        /// <summary>
        /// A null environment leaves the FeatureCatalog flags untouched. Otherwise each of the six
        /// flags is replaced by a ConfigServiceFlag whose default is the environment's value, with
        /// null turned into an empty string.
        /// </summary>
        private void SetDefaultEnvironment(IRaldevanEnvironment raldevanEnvironment)
        {
            if (raldevanEnvironment != null)
            {
                FeatureCatalog.Environment.WebAppAddress =
                    new FeatureCatalog.ConfigServiceFlag<string>("webAppAddress",
                        raldevanEnvironment.DefaultWebAppAddress ?? "");

                FeatureCatalog.Environment.AssistantServiceBaseUrl =
                    new FeatureCatalog.ConfigServiceFlag<string>("assistantServiceBaseUrl",
                        raldevanEnvironment.AssistantServiceBaseUrl ?? "");

                FeatureCatalog.Environment.ExchangeServiceBaseUrl =
                    new FeatureCatalog.ConfigServiceFlag<string>("exchangeServiceBaseUrl",
                        raldevanEnvironment.ExchangeServiceBaseUrl ?? "");

                // This flag feeds GetConfigServiceRestApiEndPoint, which is read through the
                // feature manager when building REST URLs.
                FeatureCatalog.Environment.ConfigServiceRestApiEndPoint =
                        new FeatureCatalog.ConfigServiceFlag<string>("configServiceRestApiEndPoint", raldevanEnvironment.ConfigServiceRestApiEndPoint ?? "");

                FeatureCatalog.Environment.OpenTelemetryTraceEndpoint =
                    new FeatureCatalog.ConfigServiceFlag<string>("openTelemetryTraceEndpoint",
                        raldevanEnvironment.OpenTelemetryTraceEndpoint ?? "");

                FeatureCatalog.Environment.LaunchDarklyRelay =
                    new FeatureCatalog.ConfigServiceFlag<string>("launchDarklyRelay",
                        raldevanEnvironment.LaunchDarklyRelay ?? "");
            }
        }

        /// <summary>
        /// A null value never overwrites, so a setting the service omits keeps its last value. Each
        /// write stores a new FeatureManagerItem instead of changing the existing one.
        /// </summary>
        private void Upsert(string name, object? value)
        {
            if (value == null)
            {
                return;
            }

            if (_flags.ContainsKey(name))
            {
                _flags[name] = new FeatureManagerItem(Name, value);
            }
            else
            {
                _flags.Add(name, new FeatureManagerItem(Name, value));
            }
        }

        /// <summary>
        /// Both null and empty arrays leave the key untouched, because an empty array is passed on
        /// as null, which Upsert ignores. A service that returns an empty list therefore cannot
        /// clear a list set earlier.
        /// </summary>
        private void UpsertArray(string name, Array? data)
        {
            if (data != null)
            {
                Upsert(name, data.Length > 0 ? data : null);
            }
        }

        /// <summary>
        /// For GraphQL client errors, the error list and other details are attached as structured
        /// exception data; other exceptions are logged with just the message and exception.
        /// </summary>
        private void LogException(string name, Exception exception)
        {
            if (exception is GraphQLClientException gqlException)
            {
                _logger.Error("Failed to load " + name + " from CS", gqlException,
                    exceptionData: new
                    {
                        Errors = gqlException.Errors,
                        Message = gqlException.Message,
                        Data = gqlException.Data,
                        InnerException = gqlException.InnerException,
                        HResult = gqlException.HResult
                    });
            }
            else
            {
                _logger.Error("Failed to load " + name + " from CS", exception);
            }
        }

        /// <summary>
        /// Returns false only when the caught exception's message is exactly "Unauthorized".
        /// Success, missing data and every other failure return true. EnsureNoErrors turns GraphQL
        /// errors in the result into an exception, so they also go through the catch.
        /// </summary>
        private async Task<bool> LoadGlobalConfigAsync()
        {
            try
            {
                var globalQl = await _client.GetGlobalConfig.ExecuteAsync();
                globalQl.EnsureNoErrors();

                if (globalQl.Data?.GetGlobalConfig != null)
                {
                    var config = globalQl.Data.GetGlobalConfig;
                    // The three logging keys set here can be overwritten by the customer load that
                    // follows in RefreshAsync.
                    Upsert("AgentConfigurationRefreshInterval", config.AgentConfigurationRefreshInterval);
                    Upsert("agentLoggingEndpoint", config.AgentLoggingEndpoint);
                    Upsert("agentLoggingSecureEndpoint", config.AgentLoggingSecureEndpoint);
                    Upsert("agentLoggingToken", config.AgentLoggingToken);
                    // The counter is reset only when data came back. A response with no
                    // GetGlobalConfig neither counts as a failure nor resets the count.
                    _globalErrorCount = 0;
                    return true;
                }
            }
            catch (Exception e)
            {
                // Pre-increment, then assignment of the same value: the net effect is an increase
                // of one.
                _globalErrorCount = ++_globalErrorCount;
                if (_globalErrorCount > 10)
                {
                    LogException("LoadGlobalConfigAsync", e);
                    _globalErrorCount = 0;
                }

                if (e.Message == "Unauthorized")
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Posts each stored website entry as its own TrackedWebsite and counts accepted and
        /// rejected posts. Only data stored as string[] is sent; any other shape posts nothing and
        /// reports zero counts. Missing user details give an internal-server-error result, while an
        /// exception mid-loop is logged and the OK result still carries the counts reached so far.
        /// </summary>
        private async Task<INetworkResult> UploadUserConfigRest()
        {
            var successCount = 0;
            var failCount = 0;
            try
            {
                var accessToken = _userManager?.CurrentUser?.AccessToken;
                var customerId = _userManager?.CurrentUser?.CustomerId;
                var userId = _userManager?.CurrentUser?.Id;

                if (accessToken == null || customerId == null || userId == null || _networkManager == null)
                {
                    return NetworkResult.CreateInternalServerErrorNetworkResult(nameof(UploadUserConfigRest));
                }

                if (GetFlag("agentWebsiteEntries", null) is FeatureManagerItem userWebsiteEntries &&
                    userWebsiteEntries.Data is string[] websiteEntriesArray)
                {
                    foreach (var websiteEntry in websiteEntriesArray)
                    {
                        // Each entry gets a new Guid, so posting the same list twice sends
                        // different ids. The entry text is used as both display text and URL.
                        var trackedWebsite = new TrackedWebsite()
                        {
                            Id = Guid.NewGuid().ToString(),
                            DisplayText = websiteEntry,
                            Url = websiteEntry
                        };
                        var body = _networkManager.SerializeObject(trackedWebsite);

                        if ((await _networkManager.PostAsync(new Uri(GetAddUserWebsiteConfigUrl(customerId, userId)),
                            accessToken, body)).IsSuccessStatusCode())
                        {
                            successCount = successCount + 1;
                        }
                        else
                        {
                            failCount = failCount + 1;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                _logger.Error("Failed to update config", e);
            }

            return NetworkResult.CreateOkNetworkResult(
                $"{nameof(UploadUserConfigRest)}:Success:{successCount}, failCount:{failCount}");
        }

        /// <summary>
        /// Same flow as UploadUserConfigRest, but it only sends data stored as
        /// WindowsApplicationEntry[], and every posted application is marked as Windows.
        /// </summary>
        private async Task<INetworkResult> UploadApplicationsConfigRest()
        {
            var successCount = 0;
            var failCount = 0;
            try
            {
                var accessToken = _userManager?.CurrentUser?.AccessToken;
                var customerId = _userManager?.CurrentUser?.CustomerId;
                var userId = _userManager?.CurrentUser?.Id;

                if (accessToken == null || customerId == null || userId == null || _networkManager == null)
                {
                    return NetworkResult.CreateInternalServerErrorNetworkResult(nameof(UploadApplicationsConfigRest));
                }

                if (GetFlag("agentWindowsApplicationEntries", null) is FeatureManagerItem
                    {
                        Data: WindowsApplicationEntry[] applicationEntriesArray
                    })
                {
                    foreach (var applicationEntry in applicationEntriesArray)
                    {
                        var trackedApplication = new TrackedApplication()
                        {
                            Id = Guid.NewGuid().ToString(),
                            DisplayText = applicationEntry.WindowTitle,
                            ProcessName = applicationEntry.Process,
                            OperatingSystem = TrackingOperatingSystemEnum.Windows,
                            TitleBarPollingIntervalSeconds = applicationEntry.TitleBarPollingIntervalSeconds
                        };
                        var body = _networkManager.SerializeObject(trackedApplication);

                        if ((await _networkManager.PostAsync(new Uri(GetAddUserApplicationConfigUrl(customerId, userId)),
                            accessToken, body)).IsSuccessStatusCode())
                        {
                            successCount = successCount + 1;
                        }
                        else
                        {
                            failCount = failCount + 1;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                _logger.Error("Failed to update config", e);
            }

            return NetworkResult.CreateOkNetworkResult(
                $"{nameof(UploadApplicationsConfigRest)}:Success:{successCount}, failCount:{failCount}");
        }

        /// <summary>
        /// The endpoint is concatenated with no separator, so it must end in "/". For example,
        /// endpoint "E/" with customer c1 and user u1 gives
        /// "E/customers/c1/users/u1/tracking/websites/added".
        /// </summary>
        private string GetAddUserWebsiteConfigUrl(string customerId, string userId)
        {
            return $"{GetConfigServiceRestApiEndPoint()}customers/{customerId}/users/{userId}/tracking/websites/added";
        }

        private string GetAddUserApplicationConfigUrl(string customerId, string userId)
        {
            return $"{GetConfigServiceRestApiEndPoint()}customers/{customerId}/users/{userId}/tracking/applications/added";
        }

        /// <summary>
        /// Never throws. Missing credentials, a missing network manager or an exception each
        /// produce an internal-server-error result, which RefreshAsync treats as no REST config.
        /// The two error results carry different names, which shows which path failed.
        /// </summary>
        private async Task<INetworkResult> LoadUserConfigFromRestAsync()
        {
            try
            {
                var accessToken = _userManager?.CurrentUser?.AccessToken;
                var customerId = _userManager?.CurrentUser?.CustomerId;
                var userId = _userManager?.CurrentUser?.Id;

                if (accessToken == null || customerId == null || userId == null || _networkManager == null)
                {
                    return NetworkResult.CreateInternalServerErrorNetworkResult("LoadUserConfigFromRest");
                }

                return await _networkManager.GetAsync(new Uri(GetUserConfigUrl(customerId, userId)), accessToken);
            }
            catch (Exception e)
            {
                _logger.Error("Failed to get config", e);
            }

            return NetworkResult.CreateInternalServerErrorNetworkResult("GetUserConfigAsync");
        }

        /// <summary>
        /// Builds the same prefix as the other two URL builders, but for the user's whole tracking
        /// configuration; the endpoint must also end in "/".
        /// </summary>
        private string GetUserConfigUrl(string customerId, string userId )
        {
            return $"{GetConfigServiceRestApiEndPoint()}customers/{customerId}/users/{userId}/tracking";
        }

        /// <summary>
        /// Returns null when Initialize has not supplied a feature manager. The interpolated URLs
        /// then start directly at "customers/".
        /// </summary>
        private string? GetConfigServiceRestApiEndPoint()
        {
            return _featureManager?.GetFlag<string>(FeatureCatalog.Environment
                .ConfigServiceRestApiEndPoint);
        }

        /// <summary>
        /// When trackingConfigLoaded is true, REST lists were already applied, so the three GraphQL
        /// lists are skipped and only scalar settings are written.
        /// </summary>
        private async Task LoadCustomerConfigAsync(bool trackingConfigLoaded)
        {
            try
            {
                var customerQl = await _client.GetCustomerSelfConfig.ExecuteAsync();
                customerQl.EnsureNoErrors();

                if (customerQl.Data?.GetCustomerSelfConfig != null)
                {
                    var config = customerQl.Data.GetCustomerSelfConfig;
                    Upsert("agentAccessibilityCheckDurationInMinutes",
                        config.AgentAccessibilityCheckDurationInMinutes);
                    Upsert("agentEntryMinimumDuration", config.AgentEntryMinimumDuration);
                    Upsert("agentIdleTime", config.AgentIdleTime);
                    Upsert("agentLoggingEndpoint", config.AgentLoggingEndpoint);
                    Upsert("agentLoggingSecureEndpoint", config.AgentLoggingSecureEndpoint);
                    Upsert("agentLoggingToken", config.AgentLoggingToken);
                    Upsert("agentMetricsEndpoint", config.AgentMetricsEndpoint);
                    Upsert("agentSqlDbFlushTime", config.AgentSqlDbFlushTime);
                    Upsert("agentTracingEndpoint", config.AgentTracingEndpoint);
                    Upsert("customerId", config.CustomerId);
                    Upsert("launchDarklyCustomerKey", config.LaunchDarklyCustomerKey);
                    Upsert("launchDarklyEnvironmentKey", config.LaunchDarklyEnvironmentKey);
                    Upsert("logLevel", config.LogLevel);
                    Upsert("name", config.Name);
                    Upsert("supportUrl", config.SupportUrl);
                    Upsert("timeServiceUrl", config.TimeServiceUrl);
                    Upsert("agentMinimumWindowsClientVersionSupported",
                        config.AgentMinimumWindowsClientVersionSupported);
                    Upsert("AgentMinimumWindowsClientVersionSupportedMessage",
                        config.AgentMinimumWindowsClientVersionSupportedMessage);
                    Upsert("agentDelayAfterOutlookStartSeconds", config.AgentDelayAfterOutlookStartSeconds);
                    Upsert("agentOutlookDelayAfterRaldevanStartSeconds", config.AgentOutlookDelayAfterRaldevanStartSeconds);
                    if (!trackingConfigLoaded)
                    {
                        // Process names are normalized with
                        // UserConfiguration.NormalizeProcessName, a missing polling interval
                        // becomes 0, and each suggested taxonomy goes through ConvertToTaxonomy.
                        UpsertArray("agentWindowsApplicationEntries",
                            config.AgentWindowsApplicationEntries.Select(entry => new WindowsApplicationEntry
                            {
                                Process = UserConfiguration.NormalizeProcessName(entry.Process),
                                WindowTitle = entry.WindowTitle,
                                TitleBarPollingIntervalSeconds = entry.TitleBarPollingIntervalSeconds.GetValueOrDefault(),
                                IgnoreTitles = entry.IgnoreTitles?.ToArray(),
                                AccessibilitySignatureMetadataEntries = entry.AccessibilitySignatureMetadataEntries?.Select(asm =>
                                    new AccessibilitySignatureMetadataEntry()
                                        { AccessibilitySignature = asm.AccessibilitySignature, MetadataField = asm.MetadataField, NewActivity = asm.NewActivity}).ToArray(),
                                SuggestedTaxonomy = ConvertToTaxonomy(entry.SuggestedTaxonomy),
                                TitleBarTemplate = entry.TitleBarTemplate,
                                DescriptionTemplate = entry.DescriptionTemplate,
                                ImageCapture = entry.ImageCapture
                            }).ToArray());

                        // Excluded websites carry only the application and display names.
                        UpsertArray("agentExcludedWebsiteEntries",
                            config.AgentExcludedWebsiteEntries.Select(entry => new WebsiteEntry
                            {
                                ApplicationName = entry.ApplicationName,
                                DisplayName = entry.DisplayName
                            }).ToArray());

                        UpsertArray("agentWebsiteEntries",
                            config.AgentWebsiteEntries.Select(entry => new WebsiteEntry
                            {
                                ApplicationName = entry.ApplicationName,
                                DisplayName = entry.DisplayName,
                                MetadataSignatures = entry.MetadataSignatures?.Select(ms => new
                                    AccessibilitySignatureMetadataEntry
                                        { AccessibilitySignature = ms.AccessibilitySignature, MetadataField = ms.MetadataField, NewActivity = ms.NewActivity}).ToArray(),
                                IgnoreTitles = entry.IgnoreTitles?.ToArray(),
                                SuggestedTaxonomy = ConvertToTaxonomy(entry.SuggestedTaxonomy),
                                TitleBarTemplate = entry.TitleBarTemplate,
                                DescriptionTemplate = entry.DescriptionTemplate,
                                Group = entry.Group,
                                ImageCapture = entry.ImageCapture
                            }).ToArray());
                    }

                    // Reset only when customer data came back, as in the global load.
                    _customerErrorCount = 0;
                }
            }
            catch (Exception e)
            {
                _customerErrorCount = ++_customerErrorCount;
                if (_customerErrorCount > 10)
                {
                    LogException("LoadCustomerConfigAsync", e);
                    _customerErrorCount = 0;
                }
            }
        }

        /// <summary>
        /// Runs after the customer load. Non-null user scalars replace customer values, and
        /// non-empty user lists replace customer lists; null or empty ones leave the customer
        /// values in place.
        /// </summary>
        private async Task LoadUserConfigAsync(bool trackingConfigLoaded)
        {
            try
            {
                var userQl = await _client.GetUserSelfConfig.ExecuteAsync();
                userQl.EnsureNoErrors();

                if (userQl.Data?.GetUserSelfConfig != null)
                {
                    var config = userQl.Data.GetUserSelfConfig;
                    Upsert("agentAccessibilityCheckDurationInMinutes",
                        config.AgentAccessibilityCheckDurationInMinutes);
                    Upsert("agentEntryMinimumDuration", config.AgentEntryMinimumDuration);
                    Upsert("agentIdleTime", config.AgentIdleTime);
                    Upsert("agentSqlDbFlushTime", config.AgentSqlDbFlushTime);
                    Upsert("customerId", config.CustomerId);
                    Upsert("enableCapture", config.EnableCapture);
                    Upsert("logLevel", config.LogLevel);
                    Upsert("minimumActivityDurationSeconds", config.MinimumActivityDurationSeconds);
                    Upsert("openTimeDurationSeconds", config.OpenTimeDurationSeconds);
                    Upsert("timezone", config.Timezone);
                    Upsert("userId", config.UserId);
                    Upsert("agentDelayAfterOutlookStartSeconds", config.AgentDelayAfterOutlookStartSeconds);
                    Upsert("agentOutlookDelayAfterRaldevanStartSeconds", config.AgentOutlookDelayAfterRaldevanStartSeconds);

                    if (!trackingConfigLoaded)
                    {
                        // Same mapping as the customer load, except ImageCapture is not copied. A
                        // null list from the service is allowed here through ?. and then skipped
                        // by UpsertArray.
                        UpsertArray("agentWindowsApplicationEntries",
                            config.AgentWindowsApplicationEntries?.Select(entry => new WindowsApplicationEntry
                            {
                                Process = UserConfiguration.NormalizeProcessName(entry.Process),
                                WindowTitle = entry.WindowTitle,
                                TitleBarPollingIntervalSeconds = entry.TitleBarPollingIntervalSeconds.GetValueOrDefault(),
                                IgnoreTitles = entry.IgnoreTitles?.ToArray(),
                                AccessibilitySignatureMetadataEntries = entry.AccessibilitySignatureMetadataEntries?.Select(asm =>
                                    new AccessibilitySignatureMetadataEntry()
                                        { AccessibilitySignature = asm.AccessibilitySignature, MetadataField = asm.MetadataField, NewActivity = asm.NewActivity}).ToArray(),
                                SuggestedTaxonomy = ConvertToTaxonomy(entry.SuggestedTaxonomy),
                                TitleBarTemplate = entry.TitleBarTemplate,
                                DescriptionTemplate = entry.DescriptionTemplate
                            }).ToArray());

                        UpsertArray("agentExcludedWebsiteEntries",
                            config.AgentExcludedWebsiteEntries?.Select(entry => new WebsiteEntry
                            {
                                ApplicationName = entry.ApplicationName,
                                DisplayName = entry.DisplayName
                            }).ToArray());

                        // As in the application list above, ImageCapture is not copied for user
                        // website entries.
                        UpsertArray("agentWebsiteEntries", config.AgentWebsiteEntries?.Select(entry => new WebsiteEntry
                        {
                            ApplicationName = entry.ApplicationName,
                            DisplayName = entry.DisplayName,
                            MetadataSignatures = entry.MetadataSignatures?.Select(ms => new
                                AccessibilitySignatureMetadataEntry
                                    { AccessibilitySignature = ms.AccessibilitySignature, MetadataField = ms.MetadataField, NewActivity = ms.NewActivity}).ToArray(),
                            IgnoreTitles = entry.IgnoreTitles?.ToArray(),
                            SuggestedTaxonomy = ConvertToTaxonomy(entry.SuggestedTaxonomy),
                            TitleBarTemplate = entry.TitleBarTemplate,
                            DescriptionTemplate = entry.DescriptionTemplate,
                            Group = entry.Group
                        }).ToArray());
                    }

                    // Reset only when user data came back.
                    _userErrorCount = 0;
                }
            }
            catch (Exception e)
            {
                _userErrorCount = ++_userErrorCount;
                if (_userErrorCount > 10)
                {
                    LogException("LoadUserConfigAsync", e);
                    _userErrorCount = 0;
                }
            }
        }

        /// <summary>
        /// False without a feature manager, so the REST tracking path runs only after Initialize
        /// and only when the flag is on.
        /// </summary>
        private bool UseTrackingRestApi
        {
            get
            {
                return _featureManager != null &&
                       _featureManager.GetFlag<bool>(FeatureCatalog.Feature.UseTrackingRestAPI);
            }
        }

        /// <summary>
        /// Converts a GraphQL taxonomy object to a Raldevan.Base taxonomy object.
        /// Uses reflection to handle the graphql-client generated types.
        /// </summary>
        private Taxonomy? ConvertToTaxonomy(object? graphqlTaxonomy)
        {
            if (graphqlTaxonomy == null)
                return null;

            // Access properties via reflection since these are different types from client
            var graphqlType = graphqlTaxonomy.GetType();
            // A property missing from the runtime type gives null here, and the matching taxonomy
            // field then stays null.
            var domainProp = graphqlType.GetProperty("Domain");
            var sourceProp = graphqlType.GetProperty("Source");
            var categoryProp = graphqlType.GetProperty("Category");
            var technologyProp = graphqlType.GetProperty("Technology");
            var mechanismProp = graphqlType.GetProperty("Mechanism");

            // Each value is matched by its ToString() text. A null property value yields null
            // without parsing.
            var taxonomy = new Taxonomy
            {
                Domain = ParseEnum<Base.Enums.TaxonomyDomain>(domainProp?.GetValue(graphqlTaxonomy)?.ToString()),
                Source = ParseEnum<Base.Enums.TaxonomySource>(sourceProp?.GetValue(graphqlTaxonomy)?.ToString()),
                Category = ParseEnum<Base.Enums.TaxonomyCategory>(categoryProp?.GetValue(graphqlTaxonomy)?.ToString()),
                Technology = ParseEnum<Base.Enums.TaxonomyTechnology>(technologyProp?.GetValue(graphqlTaxonomy)?.ToString()),
                Mechanism = ParseEnum<Base.Enums.TaxonomyMechanism>(mechanismProp?.GetValue(graphqlTaxonomy)?.ToString())
            };

            return taxonomy;
        }

        /// <summary>
        /// Parses a string value to an enum using EnumMember attributes.
        /// </summary>
        private T? ParseEnum<T>(string? value) where T : struct, Enum
        {
            // Null, empty or whitespace text yields null, so no enum value is chosen.
            if (string.IsNullOrWhiteSpace(value))
                return null;

            var enumType = typeof(T);
            var fields = enumType.GetFields();

            // Match by EnumMember value
            foreach (var field in fields)
            {
                // GetFields also returns the enum's instance value field, and IsLiteral keeps only
                // the named constants.
                if (!field.IsLiteral) continue;

                var enumMemberAttr = field.GetCustomAttribute<System.Runtime.Serialization.EnumMemberAttribute>();
                // The match uses only the EnumMember text and ignores case, so a constant marked
                // EnumMember("web") matches "WEB". A constant without the attribute is never
                // matched, even by its own name.
                if (enumMemberAttr?.Value != null &&
                    string.Equals(enumMemberAttr.Value, value, StringComparison.OrdinalIgnoreCase))
                {
                    return (T?)field.GetValue(null);
                }
            }

            // Text with no match yields null rather than an error, so an unknown value leaves that
            // taxonomy field empty.
            return null;
        }
    }
}
