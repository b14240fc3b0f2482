using System.Diagnostics;
using System.Security;
using System.Xml.Linq;
using Microsoft.Win32;

// ReSharper disable ConditionIsAlwaysTrueOrFalseAccordingToNullableAPIContract
namespace Raldevan.Shared.Models;

/// <summary>
/// Static utility class for enumerating and collecting Outlook add-in information.
/// </summary>
public static class OutlookAddinEnumerator
{
    /// <summary>
    /// Enumerates all Outlook add-ins and collects diagnostic information.
    /// </summary>
    /// <returns>Collection of Outlook add-in information</returns>
    public static IReadOnlyList<OutlookAddinInfo> Enumerate(out List<string> errors)
    {
        // Collects per-location and per-add-in failures so one bad key or file never aborts the
        // whole enumeration; callers get partial results plus this list.
        errors = new List<string>();
        var rawAddins = new List<(OutlookAddinInfo Info, int PreferenceRank)>();

        // Check all four registry locations and track preference order
        // Preference rank only matters when there's a collision (same ProgId in multiple locations)
        // We still return all add-ins, but prefer values from the first source in the array
        var locations = new (RegistryHive Hive, RegistryView View, string Source)[]
        {
            (RegistryHive.CurrentUser, RegistryView.Registry64, "HKCU/64"),
            (RegistryHive.CurrentUser, RegistryView.Registry32, "HKCU/32"),
            (RegistryHive.LocalMachine, RegistryView.Registry64, "HKLM/64"),
            (RegistryHive.LocalMachine, RegistryView.Registry32, "HKLM/32")
        };

        // Rank is the index into the locations array, so HKCU/64 is 0 and HKLM/32 is 3; lower
        // ranks win when the same ProgId is merged.
        var preferenceRank = 0;
        foreach (var location in locations)
        {
            try
            {
                var addins = EnumerateFromLocation(location.Hive, location.View, location.Source, errors);
                foreach (var addin in addins)
                {
                    rawAddins.Add((addin, preferenceRank));
                }
            }
            catch (Exception ex)
            {
                // Catches anything EnumerateFromLocation lets escape, so the remaining locations
                // are still scanned.
                errors.Add($"Error enumerating " + location.Source + ": " + ex.Message);
            }

            // Incremented even after a failure so ranks stay tied to array position rather than to
            // the number of successful locations.
            preferenceRank++;
        }

        // Merge duplicates: group by ProgId, prefer higher-priority source, and determine enabled state
        return MergeAddins(rawAddins);
    }

    /// <summary>
    /// Convenience method for logging that enumerates Outlook add-ins and creates a log record.
    /// </summary>
    public static OutlookAddinLogRecord EnumerateForLogging()
    {
        // The timing covers registry, manifest and file-version reads, which can be slow when many
        // add-ins point at network paths.
        var stopwatch = Stopwatch.StartNew();
        var addins = Enumerate(out var errors);
        stopwatch.Stop();

        var result = new OutlookAddinLogRecord
        {
            Timestamp = DateTime.UtcNow,
            MachineName = Environment.MachineName,
            UserName = Environment.UserName,
            AddinsCount = addins.Count,
            ElapsedMilliseconds = stopwatch.ElapsedMilliseconds,
            Addins = addins,
            Errors = errors,
        };

        return result;
    }


    private const string AddinsKeyPath = @"Software\Microsoft\Office\Outlook\Addins";

    // Supported Office versions for resiliency registry lookup
    private static readonly string[] OfficeVersions = { "16.0", "15.0", "14.0", "12.0" };

    /// <summary>
    /// Enumerates add-ins from a specific registry location (hive + view).
    /// </summary>
    private static List<OutlookAddinInfo> EnumerateFromLocation(
        RegistryHive hive,
        RegistryView view,
        string source,
        List<string> errors)
    {
        var results = new List<OutlookAddinInfo>();

        try
        {
            using var baseKey = RegistryKey.OpenBaseKey(hive, view);
            // A missing Addins key yields null rather than an exception, which is why the null
            // check below returns an empty list.
            using var addinsKey = baseKey.OpenSubKey(AddinsKeyPath);
            if (addinsKey == null)
            {
                // No add-ins in this location - this is not an error
                return results;
            }

            // Each subkey name is treated as a ProgId and becomes the grouping key in MergeAddins.
            var progIds = addinsKey.GetSubKeyNames();
            foreach (var progId in progIds)
            {
                try
                {
                    // A null result means the subkey vanished between listing and opening; it is
                    // skipped without an error entry.
                    var addinInfo = ReadAddinInfo(addinsKey, progId, hive, view, source, errors);
                    if (addinInfo != null)
                    {
                        results.Add(addinInfo);
                    }
                }
                catch (Exception ex)
                {
                    // Per-add-in catch: one unreadable add-in is logged and the loop continues
                    // with the next ProgId.
                    errors.Add($"Error reading add-in {progId} from {source}: {ex.Message}");
                }
            }
        }
        catch (SecurityException)
        {
            // Access to this location was denied - silently skip, don't add to errors
        }
        catch (Exception ex)
        {
            // Any failure other than a security denial is recorded, and the add-ins already read
            // from this location are still returned.
            errors.Add($"Error opening " + source + " addins key: " + ex.Message);
        }

        return results;
    }

    /// <summary>
    /// Reads add-in information from a registry key.
    /// </summary>
    private static OutlookAddinInfo? ReadAddinInfo(
        RegistryKey addinsKey,
        string progId,
        RegistryHive hive,
        RegistryView view,
        string source,
        List<string> errors)
    {
        using var addinKey = addinsKey.OpenSubKey(progId);
        if (addinKey == null)
        {
            return null;
        }

        // LoadBehavior: Controls how Outlook loads this add-in (defaults to 3 when missing)
        var loadBehaviorValue = addinKey.GetValue("LoadBehavior");
        // Convert.ToInt32 can throw on a value that is not numeric; that failure is caught by the
        // per-add-in handler in EnumerateFromLocation.
        var loadBehavior = loadBehaviorValue != null ? Convert.ToInt32(loadBehaviorValue) : 3;

        // Get FriendlyName or ProgId
        var friendlyName = addinKey.GetValue("FriendlyName") as string;
        // Passing null reads the key's default value.
        var progIdValue = addinKey.GetValue(null) as string;
        var manifest = addinKey.GetValue("Manifest") as string;

        // Display name falls back in order: FriendlyName, then the default value, then the subkey
        // name, skipping blank strings.
        var name = !string.IsNullOrWhiteSpace(friendlyName) 
            ? friendlyName 
            : (!string.IsNullOrWhiteSpace(progIdValue) ? progIdValue : progId);

        // Determine type
        var type = string.IsNullOrEmpty(manifest) ? OutlookAddinType.COM : OutlookAddinType.VSTO;

        // Determine enabled state
        var enabledState = DetermineEnabledState(progId, loadBehavior, errors);

        // Get version and file path
        string? dllPath = null;
        string version = "Unknown";
        string? manifestPath = null;

        // Type depends only on whether a Manifest value is present and non-empty, so manifest is
        // not null in this branch.
        if (type == OutlookAddinType.VSTO)
        {
            // VSTO: parse manifest path and get version from manifest
            manifestPath = ParseManifestPath(manifest!);
            // A null manifestPath is accepted here; GetVstoVersion then goes straight to the DLL
            // fallback.
            version = GetVstoVersion(manifestPath!, progId, hive, view, out dllPath, errors);
        }
        else
        {
            // COM: get DLL path and file version
            dllPath = ResolveDllPath(progId, hive, view, errors);
            // A null dllPath is handled inside GetFileVersion and gives "Unknown".
            version = GetFileVersion(dllPath, errors);
        }

        return new OutlookAddinInfo
        {
            ProgId = progId,
            Name = name,
            Type = type,
            Version = version,
            EnabledState = enabledState,
            DllPath = dllPath,
            Source = source,
            LoadBehavior = loadBehavior,
            ManifestPath = manifestPath,
        };
    }

    /// <summary>
    /// Determines the enabled state of an add-in.
    /// </summary>
    private static OutlookAddinEnabledState DetermineEnabledState(
        string progId,
        int loadBehavior,
        List<string> errors)
    {
        // Check if LoadBehavior indicates disabled
        if (loadBehavior == 0)
        {
            // LoadBehavior 0 short-circuits, so the resiliency keys are only read for add-ins with
            // another LoadBehavior value.
            return OutlookAddinEnabledState.Disabled;
        }

        // Check resiliency flag (soft-disabled)
        if (IsResiliencyFlagged(progId, errors))
        {
            // Any flagged Office version is enough; versions are tried newest first and the first
            // hit returns.
            return OutlookAddinEnabledState.SoftDisabled;
        }

        return OutlookAddinEnabledState.Enabled;
    }

    /// <summary>
    /// Checks if an add-in is soft-disabled via Outlook's Resiliency registry key.
    /// </summary>
    private static bool IsResiliencyFlagged(string progId, List<string> errors)
    {
        foreach (var version in OfficeVersions)
        {
            try
            {
                var resiliencyPath = $@"Software\Microsoft\Office\{version}\Outlook\Resiliency\AddinList";
                // Resiliency is read from HKCU only, whichever hive the add-in itself came from.
                using var resiliencyKey = Registry.CurrentUser.OpenSubKey(resiliencyPath);
                if (resiliencyKey == null)
                {
                    continue;
                }

                var value = resiliencyKey.GetValue(progId);
                // Only a binary value whose first byte is non-zero counts as flagged; other value
                // kinds or empty arrays are ignored.
                if (value is byte[] bytes && bytes.Length > 0 && bytes[0] != 0)
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                // A failure for one Office version is logged and the remaining versions are still
                // checked.
                errors.Add($"Error checking resiliency for {progId} (Office {version}): {ex.Message}");
            }
        }

        return false;
    }

    /// <summary>
    /// Parses the manifest path from the registry value.
    /// </summary>
    private static string? ParseManifestPath(string manifest)
    {
        if (string.IsNullOrEmpty(manifest))
        {
            return null;
        }

        // Cut off anything after the '|' separator
        var manifestUrl = manifest;
        var pipeIdx = manifestUrl.IndexOf('|');
        // Requires pipeIdx > 0, so a string that begins with '|' is kept whole instead of being
        // cut to an empty path.
        if (pipeIdx > 0)
        {
            manifestUrl = manifestUrl.Substring(0, pipeIdx);
        }

        // Convert file:/// URL to local path
        if (manifestUrl.StartsWith("file:///", StringComparison.OrdinalIgnoreCase))
        {
            try
            {
                var uri = new Uri(manifestUrl);
                manifestUrl = uri.LocalPath;
            }
            catch
            {
                // Fallback to simple substring if Uri parsing fails
                manifestUrl = manifestUrl.Substring(8).Replace('/', '\\');
            }
        }

        return manifestUrl;
    }

    /// <summary>
    /// Gets the version for a VSTO add-in from its manifest.
    /// </summary>
    private static string GetVstoVersion(
        string? manifestPath,
        string progId,
        RegistryHive hive,
        RegistryView view,
        out string dllPath,
        List<string> errors)
    {
        // dllPath must be assigned on every path because it is an out parameter; later assignments
        // may still store null.
        dllPath = null!;

        // Try to read version from VSTO manifest
        if (!string.IsNullOrEmpty(manifestPath))
        {
            try
            {
                var expandedPath = Environment.ExpandEnvironmentVariables(manifestPath);
                // A missing manifest file is not logged as an error and falls through to the DLL
                // fallback.
                if (File.Exists(expandedPath))
                {
                    var manifestVersion = ReadVstoManifestVersion(expandedPath, errors);
                    if (!string.IsNullOrEmpty(manifestVersion))
                    {
                        // Manifest has version. Now resolve the DLL path for additional info.
                        dllPath = ResolveDllPath(progId, hive, view, errors)!;
                        return manifestVersion;
                    }
                }
            }
            catch (Exception ex)
            {
                errors.Add($"Error reading VSTO manifest for {progId}: {ex.Message}");
            }
        }

        // Fallback: resolve DLL path and get file version
        dllPath = ResolveDllPath(progId, hive, view, errors)!;
        return GetFileVersion(dllPath, errors);
    }

    /// <summary>
    /// Reads the version from a VSTO manifest file.
    /// </summary>
    private static string? ReadVstoManifestVersion(string manifestPath, List<string> errors)
    {
        try
        {
            var doc = XDocument.Load(manifestPath);
            // Matches on local name only, so assemblyIdentity is found whatever XML namespace the
            // manifest uses; the first match in document order wins.
            var identity = doc.Descendants().FirstOrDefault(e => e.Name.LocalName == "assemblyIdentity");
            if (identity != null)
            {
                var versionAttr = identity.Attribute("version");
                if (versionAttr != null && !string.IsNullOrEmpty(versionAttr.Value))
                {
                    return versionAttr.Value;
                }
            }
        }
        catch (Exception ex)
        {
            errors.Add($"Error parsing VSTO manifest {manifestPath}: {ex.Message}");
        }

        return null;
    }

    /// <summary>
    /// Resolves the DLL path from HKCR CLSID InprocServer32.
    /// </summary>
    private static string? ResolveDllPath(string progId, RegistryHive hive, RegistryView view, List<string> errors)
    {
        try
        {
            // Open HKCU or HKLM hive
            var classesHive = hive == RegistryHive.CurrentUser ? RegistryHive.CurrentUser : RegistryHive.LocalMachine;
            using var hiveKey = RegistryKey.OpenBaseKey(classesHive, view);
            string? clsid = null;

            // HKCR ProgId\CLSID -> CLSID\{CLSID}\InprocServer32
            using var hkcr = RegistryKey.OpenBaseKey(RegistryHive.ClassesRoot, view);
            using var clsidKey = hkcr.OpenSubKey($@"{progId}\CLSID");
            clsid = clsidKey?.GetValue(null) as string;

            // No CLSID under the ProgId means no in-process server to locate; null leads to
            // "Unknown" as the version.
            if (string.IsNullOrEmpty(clsid))
            {
                return null;
            }

            using var inprocKey = hkcr.OpenSubKey($@"CLSID\{clsid}\InprocServer32");
            var dllPath = inprocKey?.GetValue(null) as string;

            if (!string.IsNullOrEmpty(dllPath))
            {
                // Expand environment variables
                return Environment.ExpandEnvironmentVariables(dllPath);
            }
        }
        catch (Exception ex)
        {
            errors.Add($"Error resolving DLL path for {progId}: {ex.Message}");
        }

        return null;
    }

    /// <summary>
    /// Reads the file version using FileVersionInfo.GetVersionInfo.
    /// </summary>
    private static string GetFileVersion(string? dllPath, List<string> errors)
    {
        if (string.IsNullOrEmpty(dllPath))
        {
            return "Unknown";
        }

        try
        {
            // A path that does not exist yields "Unknown" without an error entry.
            if (!File.Exists(dllPath))
            {
                return "Unknown";
            }

            var versionInfo = FileVersionInfo.GetVersionInfo(dllPath);
            var fileVersion = versionInfo.FileVersion;
            if (!string.IsNullOrEmpty(fileVersion))
            {
                return fileVersion;
            }

            // Fallback to ProductVersion
            if (!string.IsNullOrEmpty(versionInfo.ProductVersion))
            {
                return versionInfo.ProductVersion;
            }
        }
        catch (Exception ex)
        {
            errors.Add($"Error getting file version for {dllPath}: {ex.Message}");
        }

        return "Unknown";
    }

    /// <summary>
    /// Merges duplicate add-ins by ProgId, preferring higher-priority source.
    /// For enabled state: Enabled > SoftDisabled > Disabled.
    /// </summary>
    private static List<OutlookAddinInfo> MergeAddins(List<(OutlookAddinInfo Info, int PreferenceRank)> rawAddins)
    {
        // Grouping ignores case, so "My.Addin" and "my.addin" from different locations merge into
        // one entry.
        var grouped = rawAddins
            .GroupBy(x => x.Info.ProgId, StringComparer.OrdinalIgnoreCase)
            .ToList();

        var result = new List<OutlookAddinInfo>();
        foreach (var group in grouped)
        {
            // Sort: lowest preference rank first, then non-Unknown version, then Enabled
            var sorted = group
                .OrderBy(x => x.PreferenceRank)
                .ThenByDescending(x => x.Info.Version != "Unknown" ? 1 : 0)
                .ThenByDescending(x => x.Info.EnabledState == OutlookAddinEnabledState.Enabled ? 2
                    : (x.Info.EnabledState == OutlookAddinEnabledState.SoftDisabled ? 1 : 0))
                .ToList();

            var first = sorted.First().Info;

            // If the first has Unknown version, try to find a better version from alternatives
            if (first.Version == "Unknown")
            {
                // The version can come from a lower-priority entry while every other field stays
                // from the preferred one.
                var betterVersion = sorted
                    .Select(x => x.Info.Version)
                    .FirstOrDefault(v => v != "Unknown");
                if (betterVersion != null)
                {
                    first = first with { Version = betterVersion };
                }
            }

            // Build multi-source string (distinct sources, preserving preference order)
            var allSources = string.Join(", ", sorted.Select(x => x.Info.Source).Distinct());
            first = first with { Source = allSources };

            result.Add(first);
        }

        // Order by name for consistent output
        return result.OrderBy(a => a.Name).ToList();
    }
}
