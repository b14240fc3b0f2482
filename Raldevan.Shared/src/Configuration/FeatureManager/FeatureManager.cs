/*
 * Resolves feature flag values from a set of named providers, lays local-file overrides on top,
 * and keeps selected flags in the current user's registry so a last known value survives restarts.
 * Providers are registered once under unique names. SignIn signs each one in, in registration
 * order, then re-reads the persisted flags through GetFlag to refresh the registry cache before
 * raising FeatureFlagsReady. GetFlag checks a LocalFileProvider override first, then asks the
 * provider named by source, turns the raw value into the requested type with ConvertData and fills
 * gaps from the caller's default with MergeWithDefault. For flags where
 * FeatureCatalog.PersistedFlagRegistry.IsPersistedFlag is true, it then reconciles the result with
 * the registry cache.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Raldevan.Base.Extensions;
using Raldevan.Base.Helpers;
using Raldevan.Base.Interfaces;
using Raldevan.Interfaces;
using Raldevan.Shared.Configuration.FeatureManager.Providers;
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace Raldevan.Shared.Configuration.FeatureManager
{
    public partial class FeatureManager : IFeatureManager
    {
        /// <summary>
        /// Raised at the end of SignIn, after the registry sync, with one result per registered
        /// provider in registration order.
        /// </summary>
        public event System.EventHandler<IList<IFeatureSignInResult>> FeatureFlagsReady;

        private readonly ILogger _logger;
        /// <summary>
        /// Providers keyed by their Name with the default case-sensitive comparer; GetFlag's source
        /// argument must match a key exactly, and a source with no entry yields the caller's
        /// default unless the persisted cache supplies one.
        /// </summary>
        private readonly Dictionary<string, IFeatureManagerProvider> _providers;
        /// <summary>
        /// The same providers in registration order; SignIn and GetAllFlags walk this list, so in
        /// GetAllFlags a provider registered later wins when two report the same flag name.
        /// </summary>
        private readonly List<IFeatureManagerProvider> _providersPrioritizedList;
        /// <summary>
        /// Open definition of GetFlag&lt;TType&gt;(string, TType, string), closed over a runtime
        /// type in RefreshFlagFromProvider so that flags whose type is known only from a boxed
        /// default can still run through GetFlag; when no method matches it is null and refreshing
        /// is skipped.
        /// </summary>
        private readonly MethodInfo _getFlagMethod;

        /// <summary>
        /// Static so that the static ConvertData and TryDeserializeLenient can log; every
        /// constructor call repoints both at its own logger, so with several instances messages go
        /// to the most recent one, and before any instance exists the ?.Invoke calls skip logging.
        /// </summary>
        private static Action<string> DeserializeErrorLogger;
        private static Action<string> ConversionErrorLogger;

        /// <summary>
        /// Registry path for storing persisted flags (caches for fallback)
        /// </summary>
        private const string PersistedFlagsRegistryPath = @"Software\Raldevan\raldevan.Assistant\PersistedFlags";

        // JSON serializer settings for consistent serialization/deserialization
        // IMPORTANT: Do NOT use DefaultValueHandling.Ignore globally as it can lose important data
        private static readonly JsonSerializerSettings GlobalJsonSettings = new()
        {
            NullValueHandling = NullValueHandling.Ignore,
            Converters = { new StringEnumConverter() }
        };

        /// <summary>
        /// The reflection lookup below requires three parameters with string first and third, which
        /// selects the (flagName, defaultValue, source) overload and excludes the single-tuple
        /// overload.
        /// </summary>
        public FeatureManager(ILogger logger)
        {
            _logger = logger;
            _providers = [];
            _providersPrioritizedList = [];

            // Initialize deserialization error logger
            DeserializeErrorLogger = (string message) => _logger.Warn(message);
            ConversionErrorLogger = (string message) => _logger.Warn(message);

            // Cache the GetFlag<T> method once (performance optimization)
            _getFlagMethod = GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance)
                .FirstOrDefault(m => m != null &&
                                     m.Name == nameof(GetFlag) &&
                                     m.IsGenericMethod &&
                                     m.GetParameters().Length == 3 &&
                                     m.GetParameters()[0].ParameterType == typeof(string) &&
                                     m.GetParameters()[2].ParameterType == typeof(string));
        }

        /// <summary>
        /// Awaits each provider's SignIn before starting the next, so a slow provider delays all
        /// later ones; an exception from any provider propagates out and skips both the sync and
        /// the FeatureFlagsReady event.
        /// </summary>
        public async Task<IList<IFeatureSignInResult>> SignIn(IUser user)
        {
            var results = new List<IFeatureSignInResult>();
            
            // Collect all results
            foreach (var provider in _providersPrioritizedList)
            {
                var result = await provider.SignIn(user);
                results.Add(result);
            }
            
            // Final sync after all providers have completed signin with their actual values
            SyncPersistedFlagsFromProviders();
            // Because the sync runs first, handlers that read persisted flags see registry values
            // already refreshed from the providers that just signed in.
            FeatureFlagsReady?.Invoke(this, results);
            return results;
        }

        /// <summary>
        /// Unpacks a (flagName, defaultValue, source) tuple into the three-argument overload.
        /// </summary>
        public TType GetFlag<TType>(Tuple<string, TType, string> tpl)
        {
            return GetFlag(tpl.Item1, tpl.Item2, tpl.Item3);
        }

        /// <summary>
        /// Resolution order: a replace override from the local file provider wins outright, and a
        /// merge override combines with the provider's value. Otherwise the provider named by
        /// source is asked, and for persisted flags the registry cache is consulted. Any exception
        /// below is logged and the caller's default returned, so callers never see a throw from
        /// here.
        /// </summary>
        public TType GetFlag<TType>(string flagName, TType defaultValue, string source)
        {
            try
            {
                // LocalFileProvider overrides take high priority.
                // Replace overrides take priority over the provider's runtime value.
                // Merge-array overrides merge with the provider's value (concat + dedup).
                if (TryGetLocalOverrideWithMergeInfo(source, flagName, out var localOverride) &&
                    localOverride != null)
                {
                    // A merge override skips the replace path entirely; the provider value it
                    // merges into comes from GetProviderValue, which also runs the persistence
                    // logic, and MergeArrayOverride then combines the two.
                    if (localOverride.IsMerge)
                    {
                        var providerVal = GetProviderValue<TType>(flagName, defaultValue, source);
                        return MergeArrayOverride<TType>(providerVal, localOverride.Value, defaultValue);
                    }

                    // A replace override still goes through MergeWithDefault, so for a complex
                    // type any property missing from the override is taken from the caller's
                    // default. It returns before the persistence block, so the registry cache for
                    // this flag is neither read nor written while the override is in force.
                    if (ConvertData(localOverride.Value, out TType overrideValue))
                    {
                        return MergeWithDefault(overrideValue, defaultValue);
                    }

                    // No return after the warning: control falls through to the normal provider
                    // lookup, so an override that cannot be converted behaves as if it were
                    // absent.
                    _logger.Warn(
                        $"LocalFileProvider replace override for '{flagName}' (source: {source}) could not be " +
                        $"converted to type {typeof(TType).Name}; falling back to provider value. " +
                        $"Override value type: {localOverride.Value?.GetType().Name ?? "null"}", caller: "GetFlag");
                }

                // Check if this source is persisted via refresh_frequency
                // Persisted flags always fire to the provider (to obtain server data)
                var isPersistedFlag = IsPersistedFlag(flagName, source);

                // value is what a non-persisted flag returns; it stays defaultValue unless the
                // provider produced a convertible value. hasValidProviderValue separates a real
                // provider answer from the default, since a provider may return a value equal to
                // the default.
                var value = defaultValue;
                var hasValidProviderValue = false;
                var convertedProviderValue = default(TType);

                // Get value from provider (always fires to obtain current value)
                if (_providers.TryGetValue(source, out var provider))
                {
                    // The default is passed through to the provider; the returned object may be a
                    // FeatureManagerItem wrapper, an LdValue or a plain value, and ConvertData
                    // handles each.
                    var providerValue = provider.GetFlag(flagName, defaultValue);
                    // A null result or a wrapper with null Data counts as no answer, which leaves
                    // the default in place and hasValidProviderValue false, so the persisted path
                    // falls back to the cache or the registered default.
                    if (providerValue == null || (providerValue is FeatureManagerItem fmi && fmi.Data == null))
                    {
                        value = defaultValue;
                        hasValidProviderValue = false;
                    }
                    else
                    {
                        // Check if provider item has an LdValue that is null - treat as no value
                        if (providerValue is FeatureManagerItem fmi2 && fmi2.Data is LaunchDarkly.Sdk.LdValue ldValue && ldValue.IsNull)
                        {
                            // Handling a JSON null here keeps it from reaching ConvertData, which
                            // would reject it and trigger the conversion-failure warning below.
                            value = defaultValue;
                            hasValidProviderValue = false;
                        }
                        else
                        {
                            // Check if this is an LDValue that can be directly converted to the target type
                            if (ConvertData(providerValue, out TType converted))
                            {
                                // convertedProviderValue is what gets compared with and written to
                                // the registry cache, so it holds the default-merged value rather
                                // than the raw conversion.
                                convertedProviderValue = MergeWithDefault(converted, defaultValue);
                                hasValidProviderValue = true;
                                // The ?? only matters for reference types, where MergeWithDefault
                                // can hand back a null default.
                                value = convertedProviderValue ?? defaultValue;
                            }
                            else
                            {
                                // Log detailed error information about the failed conversion
                                string jsonString;
                                // Builds a preview of at most 512 characters for the warning;
                                // nested FeatureManagerItem wrappers are unwrapped first so the
                                // preview shows the payload rather than the wrapper.
                                try
                                {
                                    var data = providerValue;
                                    while (data is FeatureManagerItem nested)
                                        data = nested.Data;

                                    if (data is LaunchDarkly.Sdk.LdValue ldVal)
                                    {
                                        jsonString = ldVal.ToJsonString();
                                        if (jsonString.Length > 512)
                                            jsonString = jsonString.Substring(0, 512);
                                    }
                                    else
                                    {
                                        // Serialization can throw for some object graphs, for
                                        // example on a reference loop; the catch below then
                                        // retries with ToJsonString or ToString.
                                        var serialized = JsonConvert.SerializeObject(data, GlobalJsonSettings);
                                        jsonString = serialized.Length <= 512 ? serialized : serialized.Substring(0, 512);
                                    }
                                }
                                catch
                                {
                                    // Safer extraction: for LdValue try ToJsonString, otherwise ToString()
                                    var data = providerValue;
                                    while (data is FeatureManagerItem nested2)
                                        data = nested2.Data;

                                    if (data is LaunchDarkly.Sdk.LdValue ldVal)
                                    {
                                        var json = ldVal.ToJsonString();
                                        jsonString = json.Length <= 512 ? json : json.Substring(0, 512);
                                    }
                                    else
                                    {
                                        // ToString is the last resort, and a null payload prints
                                        // as the word null.
                                        var str = data?.ToString() ?? "null";
                                        jsonString = str.Length <= 512 ? str : str.Substring(0, 512);
                                    }
                                }

                                // A conversion failure is only logged: value stays the default and
                                // hasValidProviderValue stays false, so a persisted flag still
                                // returns its cached value.
                                _logger.Warn(
                                    $"Failed to convert flag {flagName} from provider {source} to type {typeof(TType).Name}. " +
                                    $"This may indicate malformed JSON or incompatible data type from {source}. " +
                                    $"Data type: {providerValue?.GetType().Name ?? "null"}, " +
                                    $"Data preview: {jsonString}", caller: "GetFlag");
                            }
                        }
                    }
                }

                // If this is a persisted flag, apply persistence logic
                if (isPersistedFlag)
                {
                    // Example: the cache holds 5 and the provider now returns 7. The registry is
                    // rewritten to 7, but this call still returns 5; the next call reads 7 from
                    // the cache. A cache hit is returned even when the provider had no value at
                    // all.
                    var (cachedValue, found) = GetPersistedFlag<TType>(flagName, source);
                    if (found)
                    {
                        // Update persisted value if we got a fresher one from provider
                        if (hasValidProviderValue && !EqualityComparer<TType>.Default.Equals(convertedProviderValue, cachedValue))
                        {
                            SetPersistedFlag(flagName, source, convertedProviderValue);
                        }

                        // For value types cachedValue is never null here, so the fallback applies
                        // only to reference types read back as null.
                        return cachedValue ?? value; // Return persisted value if found, fallback to provider value
                    }
                    else if (hasValidProviderValue)
                    {
                        // Only persist non-default values to avoid storing defaults unnecessarily
                        PersistFlagIfNeeded(flagName, source, convertedProviderValue, defaultValue);
                        // PersistFlagIfNeeded skips the write when the value equals the default,
                        // so a provider answer equal to the default is returned but leaves no
                        // cache entry, and the next call takes this branch again.
                        return convertedProviderValue ?? value;
                    }

                    // With neither a cache entry nor a provider value,
                    // FeatureCatalog.PersistedFlagRegistry.GetRegisteredDefaultValue supplies the
                    // result, and the caller's default is used when that lookup returns null.
                    var registeredDefault = FeatureCatalog.PersistedFlagRegistry.GetRegisteredDefaultValue<TType>(flagName, source);
                    return registeredDefault ?? value;
                }

                // Non-persisted flags are never cached, so without a provider value they fall
                // straight back to the caller's default.
                return value; // Not persisted, return provider value
            }
            catch (Exception e)
            {
                // The default is returned even if an earlier step already wrote to the registry.
                _logger.Error($"Exception in GetFlag for {flagName}, returning default: {defaultValue}", e, caller: "GetFlag");
                return defaultValue;
            }
        }

        /// <summary>
        /// Builds a flat snapshot keyed by flag name only, so when two providers report the same
        /// name the one later in registration order wins and the earlier source is dropped. Local
        /// overrides are applied last and replace any provider entry. Values are raw Data, not
        /// converted to any type.
        /// </summary>
        public IEnumerable<(string FlagName, string Source, object? Value)> GetAllFlags()
        {
            var flags = new Dictionary<string, IFeatureManagerItem>();
            
            // Collect from all providers (later providers override earlier ones)
            foreach (var provider in _providersPrioritizedList)
            {
                var dict = provider.AllFlags();
                foreach (var kvp in dict)
                {
                    // Each entry is rewrapped with the provider's Name as Source so the caller can
                    // tell which provider supplied the value.
                    flags[kvp.Key] = new FeatureManagerItem(provider.Name, kvp.Value.Data);
                }
            }

            // Merge LocalFileProvider overrides (if available) so Feature lists show overridden values
            if (TryGetLocalOverridesSnapshot(out var overrides))
            {
                // An override replaces the provider entry with the same flag name even when it
                // belongs to a different source, because the dictionary key ignores source.
                foreach (var (source, values) in overrides)
                {
                    foreach (var (key, val) in values)
                    {
                        // Override any existing provider item for this key
                        flags[key] = new FeatureManagerItem(source, val);
                    }
                }
            }

            return flags.Select(x => (x.Key, x.Value.Source, x.Value.Data));
        }

        /// <summary>
        /// Looks the local file provider up by the fixed name LocalFileProvider and requires the
        /// concrete LocalFileProvider type, because the merge information comes from a method on
        /// that class; any other registration under that name disables overrides here and leaves
        /// out null.
        /// </summary>
        private bool TryGetLocalOverrideWithMergeInfo(string source, string flagName, out LocalSettingsOverride overrideInfo)
        {
            overrideInfo = null;

            if (!_providers.TryGetValue("LocalFileProvider", out var providerBase))
            {
                return false;
            }

            if (providerBase is not LocalFileProvider localProvider)
            {
                return false;
            }

            return localProvider.TryGetOverrideWithMergeInfo(source, flagName, out overrideInfo);
        }

        /// <summary>
        /// Unlike the lookup above, this accepts any ILocalFileProvider. The out dictionary is
        /// never null: it is empty when no such provider exists, and the method returns false both
        /// in that case and when the provider has no overrides.
        /// </summary>
        private bool TryGetLocalOverridesSnapshot(out IReadOnlyDictionary<string, IReadOnlyDictionary<string, object>> overrides)
        {
            overrides = new Dictionary<string, IReadOnlyDictionary<string, object>>();

            if (!_providers.TryGetValue("LocalFileProvider", out var providerBase))
            {
                return false;
            }

            if (providerBase is not ILocalFileProvider localProvider)
            {
                return false;
            }

            overrides = localProvider.GetAllOverrides();
            return overrides.Count > 0;
        }

        /// <summary>
        /// Retrieves the provider's runtime value for a flag, with default conversion.
        /// </summary>
        private TType GetProviderValue<TType>(string flagName, TType defaultValue, string source)
        {
            // Mirrors GetFlag's provider and persistence steps without the local override check,
            // so the merge path cannot re-enter override handling. Unlike GetFlag, a failed
            // conversion here is silent and simply leaves the default.
            var value = defaultValue;
            var hasValidProviderValue = false;
            var convertedProviderValue = default(TType);

            if (_providers.TryGetValue(source, out var provider))
            {
                var providerValue = provider.GetFlag(flagName, defaultValue);
                // The same three no-value cases as in GetFlag: null, a wrapper with null Data, and
                // a wrapper holding an LdValue null.
                if (providerValue != null &&
                    !(providerValue is FeatureManagerItem fmi && fmi.Data == null) &&
                    !(providerValue is FeatureManagerItem fmi2 && fmi2.Data is LaunchDarkly.Sdk.LdValue ldVal && ldVal.IsNull))
                {
                    if (ConvertData(providerValue, out TType converted))
                    {
                        // MergeWithDefault can return null for reference types, so the default is
                        // substituted before the value is compared with or written to the cache.
                        var merged = MergeWithDefault(converted, defaultValue);
                        convertedProviderValue = merged ?? defaultValue;
                        value = convertedProviderValue;
                        hasValidProviderValue = true;
                    }
                }
            }

            // Persistence works as in GetFlag: a cache hit is returned and refreshed, a fresh
            // non-default provider value is stored, and otherwise the registered default applies.
            // For merge overrides this means the cached value, not the live provider value, is
            // what gets merged.
            var isPersistedFlag = IsPersistedFlag(flagName, source);
            if (isPersistedFlag)
            {
                var (cachedValue, found) = GetPersistedFlag<TType>(flagName, source);
                if (found)
                {
                    if (hasValidProviderValue && !EqualityComparer<TType>.Default.Equals(convertedProviderValue, cachedValue))
                        SetPersistedFlag(flagName, source, convertedProviderValue);
                    return cachedValue ?? value;
                }
                else if (hasValidProviderValue)
                {
                    PersistFlagIfNeeded(flagName, source, convertedProviderValue, defaultValue);
                    return convertedProviderValue ?? value;
                }

                var registeredDefault = FeatureCatalog.PersistedFlagRegistry.GetRegisteredDefaultValue<TType>(flagName, source);
                return registeredDefault ?? value;
            }

            return value;
        }

        /// <summary>
        /// Forwards database-sourced items to each provider named ConfigServiceProvider; a provider
        /// with that name that does not implement IConfigServiceProvider is skipped by the
        /// null-conditional call.
        /// </summary>
        public void ApplyDatabaseConfigServiceSettings(Dictionary<string, IFeatureManagerItem> items)
        {
            foreach (var provider in _providersPrioritizedList.Where(provider => provider.Name == "ConfigServiceProvider"))
            {
                (provider as IConfigServiceProvider)?.ApplyDataBaseConfig(items);
            }
        }

        /// <summary>
        /// Uses the same name-then-interface filter as above, passing the user entry and items to
        /// the provider named LaunchDarklyProvider.
        /// </summary>
        public void ApplyDatabaseLaunchDarklyUser(IUserEntry userEntry, Dictionary<string, IFeatureManagerItem> items)
        {
            foreach (var provider in _providersPrioritizedList.Where(provider => provider.Name == "LaunchDarklyProvider"))
            {
                (provider as ILaunchDarklyProvider)?.ApplyDatabaseLaunchDarklyUser(userEntry, items);
            }
        }

        /// <summary>
        /// Returns AllFlags of the first provider named LaunchDarklyProvider that implements
        /// ILaunchDarklyProvider, or a new empty dictionary when there is none.
        /// </summary>
        public Dictionary<string, IFeatureManagerItem> AllLaunchDarklyFlags()
        {
            foreach (var provider in _providersPrioritizedList.Where(provider => provider.Name == "LaunchDarklyProvider"))
            {
                if (provider is ILaunchDarklyProvider)
                {
                    return provider.AllFlags();
                }
            }

            return [];
        }

        /// <summary>
        /// Returns false for null or for a name that is already registered. The dictionary add
        /// comes first, so a duplicate or null Name throws there, before the list add. The two
        /// collections therefore always agree, and every name in the list is unique.
        /// </summary>
        public bool RegisterFeatureProvider(IFeatureManagerProvider provider)
        {
            if (provider == null)
            {
                return false;
            }

            try
            {
                _providers.Add(provider.Name, provider);
                _providersPrioritizedList.Add(provider);
                return true;
            }
            catch (Exception e)
            {
                _logger.Error("Failed to register settings provider " + provider.Name, e, caller: "RegisterFeatureProvider");
            }

            return false;
        }

        /// <summary>
        /// Checks if a flag from a specific source is registered for persistence and persists it if needed
        /// </summary>
        private void PersistFlagIfNeeded<TType>(string flagName, string source, TType value, TType defaultValue)
        {
            // Writes the registry only when the flag is registered for persistence, the value
            // differs from the default and it differs from what is already cached. For example,
            // with default 0 and value 3, a cache holding 3 writes nothing, while a cache holding
            // 2 is rewritten to 3. Failures are logged at debug level and swallowed.
            try
            {
                // Check if this source+flagName combination is registered for persistence
                if (!IsPersistedFlag(flagName, source))
                    return;

                // Skip persisting if the value equals the default (avoids unnecessary writes)
                if (EqualityComparer<TType>.Default.Equals(value, defaultValue))
                    return;

                // Only persist if we have a non-default value that should be persisted
                var (cachedValue, found) = GetPersistedFlag<TType>(flagName, source);

                // Persist if not found or value has changed
                if (found && EqualityComparer<TType>.Default.Equals(value, cachedValue))
                    return;

                SetPersistedFlag(flagName, source, value);
            }
            catch (Exception e)
            {
                _logger.Debug($"Failed to persist flag {flagName}", e, caller: "PersistFlagIfNeeded");
            }
        }

        /// <summary>
        /// Checks if a flag from a specific source is registered for persistence
        /// </summary>
        private static bool IsPersistedFlag(string flagName, string source)
        {
            // Registration is per (flagName, source) pair, so the same flag name from another
            // source is not persisted.
            return FeatureCatalog.PersistedFlagRegistry.IsPersistedFlag(flagName, source);
        }

        /// <summary>
        /// Retrieves a cached flag from Windows Registry
        /// </summary>
        private (TType value, bool found) GetPersistedFlag<TType>(string flagName, string source)
        {
            string json = null;
            // The registry value name joins source and flag with a dot; for example, source
            // ConfigServiceProvider and flag MyFlag give ConfigServiceProvider.MyFlag.
            var cacheKey = $"{source}.{flagName}";

            try
            {
                // An unregistered flag is reported as not found even if an old registry value
                // still exists for it.
                if (!IsPersistedFlag(flagName, source))
                    return (default(TType), false);

                // Opened read-only; a missing key means nothing was ever persisted and is reported
                // as not found rather than created.
                using var registryKey = Registry.CurrentUser.OpenSubKey(PersistedFlagsRegistryPath);
                if (registryKey == null)
                    return (default(TType), false);

                json = registryKey.GetValue(cacheKey) as string;
                // Values stored as a non-string registry type are not strings, so they also end up
                // here as not found.
                if (string.IsNullOrEmpty(json))
                    return (default(TType), false);

                // The stored JSON goes through the same string conversion as provider data. A bool
                // stored as "true" or an int stored as "42" is parsed directly, and objects and
                // arrays are deserialized. A JSON string value (string, enum or date) is read
                // back through the same serializer settings that wrote it.
                if (json.StartsWith("\"", StringComparison.Ordinal))
                    return (JsonConvert.DeserializeObject<TType>(json, GlobalJsonSettings), true);

                // Example round trip: SetPersistedFlag writes a string flag abc as JSON text with
                // quotes, which takes the branch above and comes back as abc; an int 42 is written
                // as 42 without quotes and is parsed here by ConvertData.
                if (ConvertData(json, out TType value))
                    return (value, true);

                var preview = json.Length <= 512 ? json : json.Substring(0, 512);
                _logger.Warn(
                    $"Failed to convert persisted flag {flagName} from registry. " +
                    $"Source: {source}, CacheKey: {cacheKey}. " +
                    $"This may indicate malformed JSON was saved to registry. " +
                    $"JSON preview: {preview}", caller: "GetPersistedFlag");
                // A value that cannot be converted counts as not found, so GetFlag treats the flag
                // as uncached and may overwrite it with a fresh provider value.
                return (default(TType), false);
            }
            catch (JsonReaderException jre)
            {
                // Log JSON parsing errors with detailed information
                var jsonPreview = json?.Length > 512 ? json.Substring(0, 512) : (json ?? "N/A");
                // Malformed stored JSON is logged at error level with its path and position, and
                // the flag is then treated as not cached.
                _logger.Error(
                    $"JsonReaderException retrieving persisted flag {flagName} from registry. " +
                    $"Source: {source}, CacheKey: {cacheKey}. " +
                    $"Path: {jre.Path ?? "N/A"}, Line: {jre.LineNumber}, Position: {jre.LinePosition}. " +
                    $"JSON preview: {jsonPreview}", jre, caller: "GetPersistedFlag");
                return (default(TType), false);
            }
            catch (Exception e)
            {
                _logger.Debug($"Failed to retrieve persisted flag {flagName}", e, caller: "GetPersistedFlag");
                return (default(TType), false);
            }
        }

        /// <summary>
        /// Sets a cached flag in Windows Registry
        /// </summary>
        private void SetPersistedFlag<TType>(string flagName, string source, TType value)
        {
            try
            {
                // CreateSubKey opens the key, or creates the whole path if it is missing, so the
                // first write needs no setup.
                using var registryKey = Registry.CurrentUser.CreateSubKey(PersistedFlagsRegistryPath);
                var cacheKey = $"{source}.{flagName}";
                // Serialized with the same settings GetPersistedFlag reads with, so enums are
                // written as names by the StringEnumConverter and null properties are left out.
                var json = JsonConvert.SerializeObject(value, GlobalJsonSettings);
                // Each value is stored as a registry string holding JSON, which is the only value
                // kind GetPersistedFlag reads back.
                registryKey.SetValue(cacheKey, json);
            }
            catch (Exception e)
            {
                _logger.Debug($"Failed to persist flag {flagName} to registry", e, caller: "SetPersistedFlag");
            }
        }

        /// <summary>
        /// Gets all cached flags as a dictionary
        /// </summary>
        public Dictionary<string, string> GetAllPersistedFlags()
        {
            // Returns raw JSON strings keyed by source.flagName, without checking whether each
            // entry is still registered for persistence. If reading fails part way, the entries
            // read so far are returned.
            var cachedFlags = new Dictionary<string, string>();

            try
            {
                using var registryKey = Registry.CurrentUser.OpenSubKey(PersistedFlagsRegistryPath);
                if (registryKey != null)
                {
                    foreach (var valueName in registryKey.GetValueNames())
                    {
                        var json = registryKey.GetValue(valueName) as string;
                        if (json != null)
                        {
                            cachedFlags[valueName] = json;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                _logger.Debug("Failed to retrieve all cached flags", e, caller: "GetAllPersistedFlags");
            }

            return cachedFlags;
        }

        /// <summary>
        /// Clears all cached flags
        /// </summary>
        public void ClearAllPersistedFlags()
        {
            try
            {
                // Removes the key and every value beneath it; the false argument makes a missing
                // key a no-op instead of an error.
                Registry.CurrentUser.DeleteSubKeyTree(PersistedFlagsRegistryPath, false);
            }
            catch (Exception e)
            {
                _logger.Debug("Failed to clear persisted flags", e, caller: "ClearAllPersistedFlags");
            }
        }

        /// <summary>
        /// Synchronizes all registered persisted flags with current provider values.
        /// Ensures values stored for testing/future restarts match what the provider returns at test time.
        /// </summary>
        private void SyncPersistedFlagsFromProviders()
        {
            try
            {
                // Each entry pairs a (flagName, source) key with a default value whose runtime
                // type decides which closed GetFlag is called.
                var allPersistedKeys = FeatureCatalog.PersistedFlagRegistry.GetAllPersistedFlags();

                foreach (var (key, defaultValue) in allPersistedKeys)
                {
                    // A try for each flag means that one failing flag does not stop the rest of
                    // the sync.
                    try
                    {
                        // A null default carries no runtime type, so such a flag cannot be
                        // refreshed and is skipped.
                        if (defaultValue != null)
                        {
                            // Refresh value from provider and update cache if needed
                            RefreshFlagFromProvider(key.flagName, defaultValue, key.source);
                        }
                    }
                    catch (Exception e)
                    {
                        _logger.Debug($"Failed to sync persisted flag {key.flagName} from provider", e, caller: "SyncPersistedFlagsFromProviders");
                    }
                }
            }
            catch (Exception e)
            {
                _logger.Error("Failed to sync persisted flags from providers", e, caller: "SyncPersistedFlagsFromProviders");
            }
        }

        /// <summary>
        /// Refreshes a single persisted flag from its provider and updates the cache if changed
        /// </summary>
        private void RefreshFlagFromProvider(string flagName, object defaultValue, string source)
        {
            // GetFlag does the actual work here: it reads the provider, compares the result with
            // the cache and writes any change. Its return value is discarded; only the registry
            // update matters.
            try
            {
                // Use cached method if available, otherwise we can't determine type
                if (_getFlagMethod == null)
                {
                    // Without the method no persisted flag can be refreshed, and this error is
                    // logged once for each flag during a sync.
                    _logger.Error($"Failed to find GetFlag method for {flagName}", caller: "RefreshFlagFromProvider");
                    return;
                }

                // Get the actual runtime type and create generic method
                var runtimeType = defaultValue.GetType();
                // Example: a boxed default of 5 has runtime type Int32, so this closes
                // GetFlag<int>. A boxed nullable reports its underlying type, and a default of a
                // derived class closes over the derived class rather than the declared type.
                var genericGetFlagMethod = _getFlagMethod.MakeGenericMethod(runtimeType);

                // Invoke GetFlag which will handle caching logic (update if changed)
                genericGetFlagMethod.Invoke(this, new[] { flagName, defaultValue, source });
            }
            catch (Exception e)
            {
                // Exceptions thrown inside the invoked method arrive wrapped in
                // TargetInvocationException; these and other reflection failures are logged at
                // debug level and swallowed.
                _logger.Debug($"Failed to refresh persisted flag {flagName} via reflection", e, caller: "RefreshFlagFromProvider");
            }
        }

        /// <summary>
        /// Merges provider value with default value based on type.
        /// For simple types: returns converted
        /// For arrays/collections: returns converted if non-empty, otherwise default
        /// For complex objects: fills missing or null properties from the default via JSON
        /// </summary>
        private static TType MergeWithDefault<TType>(TType converted, TType defaultValue)
        {
            // If converted is null, return default
            if (converted is null)
                return defaultValue;

            // With no default there is nothing to merge from
            if (defaultValue is null)
                return converted;

            // Handle different types
            if (IsSimpleType(typeof(TType)))
                return converted;

            // At this point both values are non-null and TType is not a simple type: a null
            // converted value has already returned the default, and a null default has returned
            // converted unchanged.
            var targetType = typeof(TType);

            // For arrays and collections: return converted if non-empty, otherwise default
            if (targetType.IsArray || (typeof(IEnumerable).IsAssignableFrom(targetType) && targetType != typeof(string)))
            {
                // Any non-string IEnumerable counts, including lists and dictionaries. Only
                // emptiness is checked, with a single MoveNext call, so [1] replaces a default of
                // [2,3] while an empty list keeps the default; elements are never merged.
                if (converted is System.Collections.IEnumerable enumerable)
                {
                    var enumerator = enumerable.GetEnumerator();
                    try
                    {
                        var hasElements = enumerator.MoveNext();
                        return hasElements ? converted : defaultValue;
                    }
                    finally
                    {
                        (enumerator as IDisposable)?.Dispose();
                    }
                }
                return converted;
            }

            // For complex objects: use JSON Merge to find differences
            try
            {
                // Objects are round-tripped through JSON so they can be compared by property name.
                // Example: converted {A:0,B:null} and default {A:5,B:x,C:2} serialize to {A:0} and
                // {A:5,B:x,C:2}, because nulls are ignored. B and C are then copied in while A
                // keeps 0, giving {A:0,B:x,C:2}; zero and false count as present.
                var convertedJson = JsonConvert.SerializeObject(converted, GlobalJsonSettings);
                var defaultJson = JsonConvert.SerializeObject(defaultValue, GlobalJsonSettings);

                // JObject.Parse requires a JSON object, so if TType serializes to anything else
                // the parse throws and the catch returns the default.
                var convertedObj = JObject.Parse(convertedJson);
                var defaultObj = JObject.Parse(defaultJson);

                // Merge: copy properties from default that don't exist or are null in converted
                foreach (var prop in defaultObj.Properties())
                {
                    var convertedValue = convertedObj[prop.Name];
                    // Nested objects are not merged recursively: a child object that is present
                    // replaces the default's child as a whole.
                    if (convertedValue == null || IsJsonDefaultValue(convertedValue))
                    {
                        convertedObj[prop.Name] = prop.Value;
                    }
                }

                // Deserialize merged object
                var merged = convertedObj.ToObject<TType>(JsonSerializer.Create(GlobalJsonSettings));
                // Deserialized with GlobalJsonSettings so that enum names written by the
                // StringEnumConverter read back.
                return merged ?? defaultValue;
            }
            catch
            {
                // If merge fails, return default
                return defaultValue;
            }
        }

        /// <summary>
        /// Checks if a value is the default value of its type or an empty collection
        /// </summary>
        private static bool IsDefaultValue(object value, Type type)
        {
            if (value == null)
                return true;

            if (type.IsValueType)
            {
                var defaultValue = Activator.CreateInstance(type);
                return object.Equals(value, defaultValue);
            }

            if (value is System.Collections.ICollection collection)
                return collection.Count == 0;

            return false;
        }

        /// <summary>
        /// Checks if a JToken represents a default/empty value
        /// </summary>
        private static bool IsJsonDefaultValue(JToken token)
        {
            // Check if it's a null value
            return token.Type == JTokenType.Null;
        }

        /// <summary>
        /// Checks if a type is a simple type that should use equality comparison
        /// </summary>
        private static bool IsSimpleType(Type type)
        {
            // MergeWithDefault returns simple types as converted, with no merging. Nullable
            // wrappers of these types count as simple through the recursive check.
            return type.IsPrimitive ||
                   type == typeof(string) ||
                   type == typeof(decimal) ||
                   type == typeof(DateTime) ||
                   type == typeof(DateTimeOffset) ||
                   type == typeof(TimeSpan) ||
                   type == typeof(Guid) ||
                   type.IsEnum ||
                   Nullable.GetUnderlyingType(type) != null && IsSimpleType(Nullable.GetUnderlyingType(type));
        }

        /// <summary>
        /// Checks if a type is numeric (int, double, float, long, etc.)
        /// </summary>
        private static bool IsNumericType(Type type)
        {
            return type == typeof(int) ||
                   type == typeof(double) ||
                   type == typeof(float) ||
                   type == typeof(long) ||
                   type == typeof(decimal) ||
                   type == typeof(short) ||
                   type == typeof(byte);
        }

        /// <summary>
        /// Converts raw flag data to TType by its shape: an instance already of TType is returned
        /// as is, a JObject goes through ToObject, and a FeatureManagerItem is unwrapped. Strings
        /// are parsed as scalars or JSON, LdValues are mapped by value type, and any other object
        /// is retried through its ToString text, so a boxed 7 requested as long becomes 7. On
        /// failure it returns false with default.
        /// </summary>
        public static bool ConvertData<TType>(object data, out TType converted, int recursionDepth = 0)
        {
            // Guards the recursive calls; only the LdValue-string path and the ToString path
            // increase the depth, while unwrapping a FeatureManagerItem keeps it.
            if (recursionDepth > 6)
            {
                converted = default;
                return false;
            }

            // First try: Direct type check
            if (data is TType typed)
            {
                // A target type of object accepts any non-null input here, and a string requested
                // as string is returned verbatim without any parsing.
                converted = typed;
                return true;
            }

            // Handle JObject (from reflection invocation)
            if (data is JObject jObject)
            {
                // Reports success whatever ToObject produces, including null; a conversion
                // exception is not caught here and reaches the caller.
                converted = jObject.ToObject<TType>();
                return true;
            }

            // Handle FeatureManagerItem wrapper
            if (data is FeatureManagerItem item)
            {
                // The depth is not increased for wrappers, so nested FeatureManagerItem layers
                // unwrap fully.
                return ConvertData(item.Data, out converted, recursionDepth);
            }

            // Handle string values
            if (data is string raw)
            {
                // Try simple primitive conversions first
                if (default(TType) is bool && bool.TryParse(raw, out bool boolResult))
                {
                    // The default(TType) is checks match only non-nullable value types: for int?
                    // or any reference type default(TType) is null, so those targets skip every
                    // scalar parse and reach the JSON path below.
                    converted = (TType)(object)boolResult;
                    return true;
                }

                // Parsed as long first so that an out-of-range number can be recognised: 42
                // becomes 42, while 3000000000 or 4.5 fails. An int target returns false right
                // here instead of trying the later branches.
                if (default(TType) is int)
                {
                    if (long.TryParse(raw, NumberStyles.Integer, CultureInfo.InvariantCulture, out var longVal) &&
                        longVal >= int.MinValue && longVal <= int.MaxValue)
                    {
                        converted = (TType)(object)(int)longVal;
                        return true;
                    }
                    converted = default;
                    return false;
                }

                if (default(TType) is long && long.TryParse(raw, NumberStyles.Integer, CultureInfo.InvariantCulture, out var longResult))
                {
                    converted = (TType)(object)longResult;
                    return true;
                }

                if (default(TType) is short && short.TryParse(raw, NumberStyles.Integer, CultureInfo.InvariantCulture, out var shortResult))
                {
                    converted = (TType)(object)shortResult;
                    return true;
                }

                if (default(TType) is byte && byte.TryParse(raw, NumberStyles.Integer, CultureInfo.InvariantCulture, out var byteResult))
                {
                    converted = (TType)(object)byteResult;
                    return true;
                }

                // Invariant culture with thousands separators, so 1,234.5 parses as 1234.5
                // whatever the machine's locale.
                if (default(TType) is double && double.TryParse(raw, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out var doubleResult))
                {
                    converted = (TType)(object)doubleResult;
                    return true;
                }

                if (default(TType) is float && float.TryParse(raw, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out var floatResult))
                {
                    converted = (TType)(object)floatResult;
                    return true;
                }

                if (default(TType) is decimal && decimal.TryParse(raw, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out var decimalResult))
                {
                    converted = (TType)(object)decimalResult;
                    return true;
                }

                // Text that TryParseEnum does not accept falls through to the JSON attempt below.
                if (default(TType) is Enum && TryParseEnum(typeof(TType), raw, false, out var enumResult))
                {
                    converted = (TType)enumResult;
                    return true;
                }

                // Handle JSON strings for complex types (objects/arrays)
                if (raw.LooksLikeJson())
                {
                    // Results are looked up in and stored to JsonHelper under the raw JSON text,
                    // so repeated reads of the same payload skip deserialization.
                    if (JsonHelper.TryGet(raw, out TType cachedValue))
                    {
                        converted = cachedValue;
                        return true;
                    }

                    if (TryDeserializeLenient(raw, out TType complexResult))
                    {
                        JsonHelper.Set(raw, complexResult);
                        converted = complexResult;
                        return true;
                    }
                }

                // Not a simple type and not valid JSON - conversion failed
                converted = default;
                // Reached by text that matched no scalar branch and did not deserialize as JSON.
                return false;
            }

            // Null is checked only after the type test, JObject, wrapper and string branches, none
            // of which match null.
            if (data == null)
            {
                converted = default;
                return false;
            }

            // Handle LaunchDarkly LdValue - use type-specific conversion
            if (data is LaunchDarkly.Sdk.LdValue ldValue)
            {
                // A JSON null from LaunchDarkly is a failure rather than a default, so callers
                // keep their own default.
                if (ldValue.IsNull)
                {
                    converted = default;
                    return false;
                }

                Type targetType = typeof(TType);

                // Type-specific conversion (not string-based)
                if (ldValue.Type == LaunchDarkly.Sdk.LdValueType.String)
                {
                    // String-typed LdValues go through the string path, so a string true becomes
                    // the bool true and a string holding JSON becomes an object. Because this
                    // check comes first, a string requested as string yields the bare text.
                    var stringValue = ldValue.AsString;
                    // Recursively handle string conversion (simple types first, then JSON)
                    return ConvertData(stringValue, out converted, recursionDepth + 1);
                }

                if (targetType == typeof(bool))
                {
                    converted = (TType)(object)ldValue.AsBool;
                    return true;
                }

                if (targetType == typeof(int))
                {
                    try
                    {
                        // A value within Int32 range succeeds here; otherwise the range failure is
                        // logged and the double fallback below is tried.
                        var longValue = ldValue.AsLong;
                        // Check if value is within int range
                        if (longValue >= int.MinValue && longValue <= int.MaxValue)
                        {
                            converted = (TType)(object)(int)longValue;
                            return true;
                        }
                        else
                        {
                            ConversionErrorLogger?.Invoke($"LdValue conversion to Int32 failed: value {longValue} is outside Int32 range (min: {int.MinValue}, max: {int.MaxValue}). LdValue type: {ldValue.Type}, JSON: {ldValue.ToJsonString()}");
                        }
                    }
                    catch (Exception ex)
                    {
                        ConversionErrorLogger?.Invoke($"LdValue.AsLong failed for Int32 conversion. LdValue type: {ldValue.Type}, JSON: {ldValue.ToJsonString()}, Exception: {ex.Message}");
                    }

                    // Fallback: try to deal with floating-point member values by truncating and checking range
                    try
                    {
                        var doubleValue = ldValue.AsDouble;
                        // Truncating drops the fraction: 3.9 becomes 3 and -3.9 becomes -3.
                        var truncated = (long)Math.Truncate(doubleValue);
                        // Example: 5000000000.0 truncates to 5000000000, which is outside Int32,
                        // so the conversion fails after logging.
                        if (truncated >= int.MinValue && truncated <= int.MaxValue)
                        {
                            converted = (TType)(object)(int)truncated;
                            return true;
                        }
                        else
                        {
                            ConversionErrorLogger?.Invoke($"LdValue conversion to Int32 failed: rounded double {truncated} is outside Int32 range. LdValue type: {ldValue.Type}, JSON: {ldValue.ToJsonString()}");
                        }
                    }
                    catch (Exception ex)
                    {
                        ConversionErrorLogger?.Invoke($"LdValue.AsDouble failed for Int32 conversion. LdValue type: {ldValue.Type}, JSON: {ldValue.ToJsonString()}, Exception: {ex.Message}");
                    }

                    converted = default;
                    return false;
                }

                // Long, float and double map directly through the SDK's accessors, with no range
                // check here.
                if (targetType == typeof(long))
                {
                    converted = (TType)(object)ldValue.AsLong;
                    return true;
                }

                if (targetType == typeof(float))
                {
                    converted = (TType)(object)ldValue.AsFloat;
                    return true;
                }

                if (targetType == typeof(double))
                {
                    converted = (TType)(object)ldValue.AsDouble;
                    return true;
                }

                if (targetType == typeof(string))
                {
                    // Non-string LdValues requested as string yield their JSON text: the number 5
                    // gives 5, and an object gives its JSON.
                    converted = (TType)(object)ldValue.ToJsonString();
                    return true;
                }

                // Complex types (arrays, objects) - deserialize from JSON
                if (ldValue.Type == LaunchDarkly.Sdk.LdValueType.Array || ldValue.Type == LaunchDarkly.Sdk.LdValueType.Object)
                {
                    var json = ldValue.ToJsonString();

                    // The same JSON-text cache as the string path; a successful deserialization is
                    // stored for later calls.
                    if (JsonHelper.TryGet(json, out TType cachedValue))
                    {
                        converted = cachedValue;
                        return true;
                    }

                    if (TryDeserializeLenient(json, out TType complexResult))
                    {
                        JsonHelper.Set(json, complexResult);
                        converted = complexResult;
                        return true;
                    }

                    ConversionErrorLogger?.Invoke($"LdValue deserialization failed for type {typeof(TType).Name}. LdValue type: {ldValue.Type}, JSON: {json}");
                    JsonHelper.Set<TType>(json, default, true); // Mark as bad to avoid retries
                    converted = default;
                    return false;
                }

                // For any other LdValue types, log the conversion failure
                ConversionErrorLogger?.Invoke($"LdValue conversion failed: unsupported LdValue type {ldValue.Type} for target type {typeof(TType).Name}. JSON: {ldValue.ToJsonString()}");
                // Reached by scalar LdValues whose target type has no branch above, for example a
                // number requested as decimal or short, or a bool requested as an enum.
                converted = default;
                return false;
            }

            // Final fallback - handle other object types by converting to string first
            return ConvertData(data.ToString(), out converted, recursionDepth + 1);
        }

        /// <summary>
        /// Contract resolver that builds types without writable properties through their constructor with the most parameters
        /// </summary>
        private class ImmutableAwareResolver : DefaultContractResolver
        {
            /// <summary>
            /// Names stay exactly as declared: the default naming strategy changes nothing, and
            /// dictionary keys are left unprocessed.
            /// </summary>
            public ImmutableAwareResolver()
            {
                NamingStrategy = new DefaultNamingStrategy
                {
                    ProcessDictionaryKeys = false,
                    OverrideSpecifiedNames = true
                };
            }

            /// <summary>
            /// Only types with no writable property at all are changed; for those, the public or
            /// non-public constructor with the most parameters becomes the creator. Example: a type
            /// with read-only A and B and constructors (A) and (A, B) is built through (A, B), so B
            /// from the JSON is not lost.
            /// </summary>
            protected override JsonObjectContract CreateObjectContract(Type objectType)
            {
                var contract = base.CreateObjectContract(objectType);

                // If the type has any writable properties, leave contract untouched.
                if (contract.Properties.Any(p => p.Writable))
                    return contract;

                // Find all constructors and choose the one with the most parameters
                var constructors = objectType.GetConstructors(
                    BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);

                // Prefer the constructor with the HIGHEST parameter count
                // This ensures complete property initialization, not minimal init
                var selectedCtor = constructors
                    .OrderByDescending(c => c.GetParameters().Length)
                    .FirstOrDefault(c => c.GetParameters().Length > 0);

                // When only parameterless constructors exist, the contract is left as the base
                // resolver built it.
                if (selectedCtor == null)
                    return contract;

                // Set the creator to use the selected constructor
                contract.OverrideCreator = args => selectedCtor.Invoke(args);

                // Create parameters for constructor properties
                var creatorParams = CreateConstructorParameters(selectedCtor, contract.Properties);
                // CreateConstructorParameters is the base resolver's matching of constructor
                // parameters to contract properties; replacing the list keeps only the parameters
                // of the chosen constructor.
                contract.CreatorParameters.Clear();
                foreach (var param in creatorParams)
                {
                    contract.CreatorParameters.Add(param);
                }

                // Clear default creator to force using our constructor
                contract.DefaultCreator = null;
                // With the default creator removed, the serializer has to use OverrideCreator and
                // cannot fall back to a parameterless constructor.
                contract.DefaultCreatorNonPublic = false;

                return contract;
            }
        }

        /// <summary>
        /// Deserializes JSON text into TType while tolerating errors on individual members: each
        /// one is logged and skipped, so a payload with one bad field still yields an object with
        /// the rest filled. Returns false when the text is not valid JSON, when deserialization
        /// throws, or when the result is null; a JSON null for a reference type, for example,
        /// fails.
        /// </summary>
        private static bool TryDeserializeLenient<TType>(string json, out TType value)
        {
            try
            {
                var lenientSettings = new JsonSerializerSettings
                {
                    NullValueHandling = NullValueHandling.Include,
                    MissingMemberHandling = MissingMemberHandling.Ignore,
                    DefaultValueHandling = DefaultValueHandling.Include,
                    ObjectCreationHandling = ObjectCreationHandling.Auto,
                    ConstructorHandling = ConstructorHandling.AllowNonPublicDefaultConstructor,
                    Error = (_, args) =>
                    {
                        var errorContext = args.ErrorContext;
                        var errorMessage = $"Deserialization error for type {typeof(TType).Name}: {errorContext.Error.Message}. " +
                                         $"Member: {errorContext.Member}, Path: {errorContext.Path}. " +
                                         $"JSON snippet: {json.Substring(0, Math.Min(100, json.Length))}...";
                        DeserializeErrorLogger?.Invoke(errorMessage);
                        // Marking the error handled makes the serializer skip the member and
                        // continue instead of throwing.
                        args.ErrorContext.Handled = true;
                    }
                };

                // Parse JSON safely with mandatory error handling
                JToken parsedToken;
                try
                {
                    // Parsing up front separates malformed text from type mismatches and lets the
                    // resolver choice below inspect the property names.
                    parsedToken = JToken.Parse(json);
                }
                catch (JsonReaderException jsonEx)
                {
                    // Log malformed JSON with context
                    var jsonPreview = json.Length <= 512 ? json : json.Substring(0, 512);
                    var parseErrorMessage = $"Malformed JSON detected during deserialization to {typeof(TType).Name}. " +
                                          $"Path: {jsonEx.Path ?? "N/A"}, Line: {jsonEx.LineNumber}, Position: {jsonEx.LinePosition}. " +
                                          $"JSON preview: {jsonPreview}";
                    DeserializeErrorLogger?.Invoke(parseErrorMessage);
                    value = default;
                    return false;
                }

                // Use the immutable-aware resolver for objects whose property names contain no underscore
                IContractResolver resolver = null;
                if (parsedToken is JObject jsonObject)
                {
                    // Only top-level property names are checked. Objects with an underscore in any
                    // name, and all non-object roots such as arrays, keep the serializer's default
                    // resolver because ContractResolver stays null.
                    var hasUnderscoreName = jsonObject.Properties().Any(p => p.Name.Contains("_"));
                    
                    if (!hasUnderscoreName)
                    {
                        resolver = new ImmutableAwareResolver();
                    }
                }

                // Create serializer with proper error handling and resolver
                var serializer = JsonSerializer.Create(new JsonSerializerSettings
                {
                    NullValueHandling = lenientSettings.NullValueHandling,
                    MissingMemberHandling = lenientSettings.MissingMemberHandling,
                    DefaultValueHandling = lenientSettings.DefaultValueHandling,
                    ObjectCreationHandling = lenientSettings.ObjectCreationHandling,
                    ConstructorHandling = lenientSettings.ConstructorHandling,
                    Error = lenientSettings.Error,
                    ContractResolver = resolver
                });

                // ToObject with this serializer applies the error handler, so most member errors
                // are absorbed and never reach the catches below.
                value = parsedToken.ToObject<TType>(serializer);
                // For value types the result is never null, so any deserialization that does not
                // throw counts as success.
                return value is not null;
            }
            catch (JsonReaderException jsonEx)
            {
                // Log JSON reading errors with detailed context
                var jsonPreview = json.Length <= 512 ? json : json.Substring(0, 512);
                // The catches log a preview of at most 512 characters, while the member error
                // handler above logs only the first 100.
                var errorMessage = $"JsonReaderException during deserialization to {typeof(TType).Name}. " +
                                 $"Path: {jsonEx.Path ?? "N/A"}, Line: {jsonEx.LineNumber}, Position: {jsonEx.LinePosition}. " +
                                 $"JSON preview: {jsonPreview}";
                DeserializeErrorLogger?.Invoke(errorMessage);
                value = default;
                return false;
            }
            catch (JsonSerializationException serEx)
            {
                // Log serialization errors with detailed context
                var jsonPreview = json.Length <= 512 ? json : json.Substring(0, 512);
                var errorMessage = $"JsonSerializationException during deserialization to {typeof(TType).Name}. " +
                                 $"Path: {serEx.Path ?? "N/A"}, Message: {serEx.Message}. " +
                                 $"JSON preview: {jsonPreview}";
                DeserializeErrorLogger?.Invoke(errorMessage);
                value = default;
                return false;
            }
            catch (Exception ex)
            {
                // Log any other unexpected exceptions
                var jsonPreview = json.Length <= 512 ? json : json.Substring(0, 512);
                var errorMessage = $"Unexpected exception during deserialization to {typeof(TType).Name}. " +
                                 $"Exception: {ex.GetType().Name}, Message: {ex.Message}. " +
                                 $"JSON preview: {jsonPreview}";
                DeserializeErrorLogger?.Invoke(errorMessage);
                value = default;
                return false;
            }
        }
    }
}
