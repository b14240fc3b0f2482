using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using JetBrains.Annotations;
using Raldevan.Base.Enums;
using Raldevan.Base.Interfaces;
using Raldevan.Interfaces;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Raldevan.Shared.Configuration.FeatureManager.Providers
{
    /// <summary>
    /// Loads feature flag overrides from a local JSON file specified via CLI.
    /// This provider is only active when the user has the allow-debug-window feature flag enabled.
    /// </summary>
    public sealed class LocalFileProvider : ILocalFileProvider
    {
        private readonly ILogger _logger;
        private readonly IFeatureManager _featureManager;

        private readonly object _lock = new object();
        private string? _filePath;
        private bool _loaded;

        // Preserve raw override values by feature; if a Dictionary isn't recognized,
        // it is treated as a direct value, and merge syntax is supported:
        // "flag": { "$merge": true, "$items": [] }
        private Dictionary<string, Dictionary<string, LocalSettingsOverride>> _overrides = new(StringComparer.Ordinal);

        /// <summary>
        /// Name of this feature provider.
        /// </summary>
        public string Name => "LocalFileProvider";

        /// <summary>
        /// Whether the toolset requires the user to login.  Settings from controller that do
        /// not require user to login will always be avaialble. Although no setting adjustments
        /// can be saved until user is logged in.
        /// </summary>
        public bool RequiresLogin => true;

        [UsedImplicitly]
        public LocalFileProvider(ILogger logger, IFeatureManager featureManager)
        {
            _logger = logger;
            _featureManager = featureManager;
            // The provider stays idle until flags are ready; the permission check and file load
            // run from this event, not the constructor.
            _featureManager.FeatureFlagsReady += OnFeatureFlagsReady;
        }

        [UsedImplicitly]
        public async Task<IFeatureSignInResult?> SignIn(IUser user)
        {
            await Task.CompletedTask.ConfigureAwait(false);
            return new FeatureSignInResult(this, LoginReason.Neutral, null);
        }

        /// <summary>
        /// Flag lookups always fall through to the default; overrides are only reached through the
        /// override methods below.
        /// </summary>
        public object? GetFlag(string flagName, object defaultValue)
        {
            // Local file provider is for debug/test scenarios
            return defaultValue;
        }

        public System.Collections.Generic.Dictionary<string, IFeatureManagerItem> AllFlags()
        {
            Dictionary<string, IFeatureManagerItem> result = new(StringComparer.Ordinal);
            IReadOnlyDictionary<string, IReadOnlyDictionary<string, LocalSettingsOverride>> all = GetAllOverridesInternal();
            foreach ((string source, IReadOnlyDictionary<string, LocalSettingsOverride> values) in all)
            {
                foreach ((string flagName, LocalSettingsOverride localSettings) in values)
                {
                    // Merge entries are listed with a "[MERGE] " prefix on the value's string
                    // form; this listing is for display, not for applying merges.
                    object? value = localSettings.IsMerge ? $"[MERGE] {localSettings.Value}" :
                        localSettings.Value;
                    // Sources are walked in turn, so when two sources define the same flag the
                    // later one wins here and only one entry per flag name is returned.
                    result[flagName] = new FeatureManagerItem(Name + @":" + source, value);
                }
            }

            return result;
        }

        /// <summary>
        /// Attempts to retrieve an overridden value for a given setting from a specific source.
        /// This method supports advanced override semantics used by LocalFileProvider, including merge directives.
        /// </summary>
        /// <param name="source">
        /// The name of the configuration source, as given by a top-level key of the local settings file.
        /// </param>
        /// <param name="flagName">
        /// The full name of the feature to look up, including any hierarchical path separated by periods.
        /// </param>
        /// <param name="overrideInfo">
        /// Outputs the raw override value as stored by the provider. This value may represent:
        /// <list type="bullet">
        /// <item>
        /// <description>A direct assignment of a primitive or JSON object.</description>
        /// </item>
        /// <item>
        /// <description>A merge directive ($merge = true), to be applied at a downstream layer.</description>
        /// </item>
        /// </list>
        /// Callers must interpret merge instructions themselves; this method does not apply them.
        /// </param>
        /// <returns>
        /// <c>true</c> if an override exists for the given setting; otherwise <c>false</c>.
        /// </returns>
        public bool TryGetOverrideWithMergeInfo(string source, string flagName, out LocalSettingsOverride overrideInfo)
        {
            lock (_lock)
            {
                if (_overrides.TryGetValue(source, out Dictionary<string, LocalSettingsOverride>? dict)
                    && dict!.TryGetValue(flagName, out LocalSettingsOverride? found))
                {
                    overrideInfo = found;
                    return true;
                }
            }

            // The out value is null on a miss, so callers must check the return value before using
            // it.
            overrideInfo = null!;
            return false;
        }

        public IReadOnlyDictionary<string, IReadOnlyDictionary<string, object?>> GetAllOverrides()
        {
            lock (_lock)
            {
                Dictionary<string, IReadOnlyDictionary<string, object?>>
                    result = new(StringComparer.Ordinal);

                foreach ((string source, Dictionary<string, LocalSettingsOverride> features) in _overrides)
                {
                    Dictionary<string, object?> inner = new(StringComparer.Ordinal);

                    foreach ((string flagName, LocalSettingsOverride value) in features)
                    {
                        // Override values become plain .NET values: arrays turn into object?[] and
                        // objects into Dictionary<string, object?>, recursively.
                        inner[flagName] = ConvertJTokenToObject(value.Value);
                    }

                    // Expose an immutable view (no copy, no allocation churn)
                    result[source] = new ReadOnlyDictionary<string, object?>(inner);
                }

                return new ReadOnlyDictionary<string, IReadOnlyDictionary<string, object?>>(result);
            }
        }

        private static object? ConvertJTokenToObject(object? value)
        {
            switch (value)
            {
                case null:
                    return null;
                case JValue jv:
                    // JValue.Value gives the underlying primitive, e.g. 5 comes back as a long and
                    // 1.5 as a double.
                    return jv.Value; // preserve .NET primitive: string/long/double/bool/DateTime/null
                case JArray ja:
                    return ConvertJArray(ja);
                case JObject jo:
                    return ConvertJObject(jo);
                case JToken token:
                    return token.ToObject<object?>(); // safe fallback for other token types
                default:
                    // already a .NET object (shouldn't happen given ParseOverrides logic)
                    return value;
            }
        }

        private static object?[] ConvertJArray(JArray ja)
        {
            object?[] arr = new object?[ja.Count];
            for (int i = 0; i < ja.Count; i++)
            {
                arr[i] = ConvertJTokenToObject(ja[i]);
            }

            return arr;
        }

        private static Dictionary<string, object?>
            ConvertJObject(JObject jo)
        {
            Dictionary<string, object?> dict = new(StringComparer.Ordinal);

            foreach (JProperty prop in jo.Properties())
            {
                dict[prop.Name] = ConvertJTokenToObject(prop.Value);
            }

            return dict;
        }

        private IReadOnlyDictionary<string, IReadOnlyDictionary<string, LocalSettingsOverride>>
            GetAllOverridesInternal()
        {
            lock (_lock)
            {
                Dictionary<string, IReadOnlyDictionary<string, LocalSettingsOverride>>
                    result = new(StringComparer.Ordinal);

                foreach ((string source, Dictionary<string, LocalSettingsOverride> features) in _overrides)
                {
                    // Each inner map is copied so callers can enumerate after the lock is released
                    // without racing a reload.
                    result[source] = new ReadOnlyDictionary<string, LocalSettingsOverride>(
                        new Dictionary<string, LocalSettingsOverride>(features, StringComparer.Ordinal));
                }

                return new ReadOnlyDictionary<string,
                    IReadOnlyDictionary<string, LocalSettingsOverride>>(result);
            }
        }

        private void OnFeatureFlagsReady(object? sender,
            System.Collections.Generic.IList<IFeatureSignInResult>? results)
        {
            bool allowDebugWindow;
            try
            {
                allowDebugWindow = _featureManager.GetFlag<bool>(FeatureCatalog.Feature.AllowDebugWindow);
            }
            catch (Exception ex)
            {
                // Any failure to read the permission is treated as "off": overrides are emptied
                // and marked not loaded, so no stale values survive and a later grant reloads.
                _logger.Debug("LocalFileProvider failed to read allow-debug-window flag; clearing overrides for safety.", ex);
                ClearOverrides(markLoaded: false);
                return;
            }

            if (!allowDebugWindow)
            {
                ClearOverrides(markLoaded: false);
                return;
            }

            string? path = ParseLocalSettingsArg(Environment.GetCommandLineArgs());
            if (string.IsNullOrWhiteSpace(path))
            {
                // A missing or blank path empties overrides even when the permission is on, so
                // removing the argument takes effect on the next notification.
                ClearOverrides(markLoaded: true);
                return;
            }

            // The duplicate check and the reset share one lock so a reader never sees old
            // overrides tagged with the new path; the file itself is read outside the lock.
            lock (_lock)
            {
                // Ignore duplicate notifications for the same file
                if (_loaded && string.Equals(_filePath, path, StringComparison.OrdinalIgnoreCase))
                {
                    return;
                }

                _filePath = path;
                // Clearing the flag before loading means a failed or interrupted load leaves the
                // next notification free to retry the same path.
                _loaded = false;

                // Reset to avoid mixing results from previous runs/files
                _overrides = new(StringComparer.Ordinal);
            }

            TryLoadOverridesFromFile(path);
        }

        private void ClearOverrides(bool markLoaded)
        {
            lock (_lock)
            {
                _overrides = new(StringComparer.Ordinal);
                _loaded = markLoaded;
            }
        }

        private void TryLoadOverridesFromFile(string path)
        {
            try
            {
                if (!File.Exists(path))
                {
                    _logger.Warn($"Local settings file not found, ignoring overrides: {path}");
                    ClearOverrides(markLoaded: true);
                    return;
                }

                string json = File.ReadAllText(path);
                if (string.IsNullOrWhiteSpace(json))
                {
                    _logger.Warn($"Local settings file was empty, ignoring overrides: {path}");
                    ClearOverrides(markLoaded: true);
                    return;
                }

                JToken root = JToken.Parse(json);
                if (root is not JObject rootObj)
                {
                    _logger.Warn($"Local settings file must be a JSON object, ignoring overrides. Path: {path}");
                    ClearOverrides(markLoaded: true);
                    return;
                }

                Dictionary<string, Dictionary<string, LocalSettingsOverride>> parsed = ParseOverrides(rootObj);

                // The parsed map is built outside the lock and swapped in whole, so readers see
                // either the old set or the new one, never a partial one.
                lock (_lock)
                {
                    _overrides = parsed;
                    _loaded = true;
                }

                // Counts are taken from the local map, not _overrides, so they match exactly what
                // this call stored even if another notification swaps it afterwards.
                int mergeCount = parsed.Values.SelectMany(x => x.Values).Count(x => x.IsMerge);
                int replaceCount = parsed.Values.SelectMany(x => x.Values).Count(x => !x.IsMerge);
                _logger.Info($"Local settings overrides loaded from {path} ({replaceCount} replace, {mergeCount} merge)");
            }
            catch (JsonReaderException jre)
            {
                _logger.Error($"Failed to parse local settings JSON file; ignoring overrides", jre,
                    args: new {path, jre.Path, jre.LineNumber, jre.LinePosition});
                ClearOverrides(markLoaded: true);
            }
            catch (Exception ex)
            {
                _logger.Error("Failed to load local settings JSON file; ignoring overrides", ex, args:new {path});
                ClearOverrides(markLoaded: true);
            }
        }

        internal static string? ParseLocalSettingsArg(string[] args)
        {
            if (args == null || args.Length <= 0)
            {
                return null;
            }

            // args[0] is typically the process path

            for (int i = 1; i < args.Length; i++)
            {
                string arg = args[i];
                if (string.IsNullOrWhiteSpace(arg))
                {
                    continue;
                }

                // Normalize: remove surrounding whitespace
                string normalized = arg.Trim();

                // The first matching flag wins; later --localsettings arguments are not examined.
                if (normalized.Equals("--localsettings", StringComparison.OrdinalIgnoreCase)
                    || normalized.Equals("/localsettings", StringComparison.OrdinalIgnoreCase))
                {
                    // Next arg should be the path
                    if (i + 1 < args.Length)
                    {
                        // Surrounding whitespace and quotes are stripped, e.g. "'C:\x.json'"
                        // becomes C:\x.json; a blank value then counts as no path.
                        return args[i + 1].Trim().Trim('"', '\'');
                    }

                    // Flag present but path missing
                    return null;
                }

                if (normalized.StartsWith("--localsettings=", StringComparison.OrdinalIgnoreCase))
                {
                    // Both "--localsettings=path" and "/localsettings:path" are accepted, matched
                    // without regard to case.
                    return normalized.Substring("--localsettings=".Length).Trim().Trim('"', '\'');
                }

                if (normalized.StartsWith("/localsettings:", StringComparison.OrdinalIgnoreCase))
                {
                    return normalized.Substring("/localsettings:".Length).Trim().Trim('"', '\'');
                }
            }

            return null;
        }

        internal static Dictionary<string, Dictionary<string, LocalSettingsOverride>> ParseOverrides(JObject rootObj)
        {
            Dictionary<string, Dictionary<string, LocalSettingsOverride>>
                result = new(StringComparer.Ordinal);

            foreach (JProperty property in rootObj.Properties())
            {
                // Top-level entries whose value is not an object are ignored, e.g. { "a": 1, "b":
                // { "x": 2 } } yields only source "b" with one override.
                if (property.Value is not JObject featureObj)
                {
                    continue; // ignore non-object roots
                }

                string source = property.Name;

                // JSON keys at one level are usually unique, so this lookup mostly creates the
                // source; if a repeated key does reach here, later entries overwrite same-named
                // flags.
                if (!result.TryGetValue(source,
                        out Dictionary<string, LocalSettingsOverride>? sourceOverrides))
                {
                    sourceOverrides = new Dictionary<string, LocalSettingsOverride>(StringComparer.Ordinal);
                    result[source] = sourceOverrides;
                }

                foreach (JProperty inner in featureObj.Properties())
                {
                    // A merge needs "$merge" to be the JSON boolean true; "$merge": "true" or 1
                    // falls through and the whole object becomes a replace value.
                    if (inner.Value is JObject obj
                        && obj.TryGetValue("$merge", out JToken? mergeToken)
                        && mergeToken.Type == JTokenType.Boolean
                        && mergeToken.Value<bool>())
                    {
                        // A merge without "$items", or with a non-array "$items", becomes a merge
                        // of an empty array rather than being dropped.
                        JArray mergeItems = obj.TryGetValue("$items", out JToken? items) && items is JArray ja
                            ? ja
                            : new JArray();

                        sourceOverrides[inner.Name] = LocalSettingsOverride.Merge(mergeItems);
                        continue;
                    }

                    // A JSON null entry is skipped, so it never clears a value; a null inside
                    // "$items" or a nested object is kept.
                    if (inner.Value.Type == JTokenType.Null)
                        continue;// ignore nulls

                    sourceOverrides[inner.Name] = LocalSettingsOverride.Replace(inner.Value);
                }
            }

            return result;
        }

        internal void LoadOverridesFromJson(string json)
        {
            // Unlike loading from a file, parse errors propagate to the caller, and a non-object
            // root leaves the current overrides untouched.
            JToken root = JToken.Parse(json);

            if (root is JObject rootObj)
            {
                Dictionary<string, Dictionary<string, LocalSettingsOverride>> parsed = ParseOverrides(rootObj);

                lock (_lock)
                {
                    _overrides = parsed;
                    _loaded = true;
                }
            }
        }
    }
}
