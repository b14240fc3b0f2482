using System.Collections.Generic;

namespace Raldevan.Shared.Models;

/// <summary>
/// Information about a single Outlook COM add-in.
/// </summary>
public record OutlookAddinInfo
{
    /// <summary>
    /// ProgId of the add-in (e.g., "AcmeCorp.OutlookAddin").
    /// </summary>
    public required string ProgId { get; init; }

    /// <summary>
    /// Friendly name of the add-in.
    /// </summary>
    public required string Name { get; init; }

    /// <summary>
    /// Type of add-in.
    /// </summary>
    public required OutlookAddinType Type { get; init; }

    /// <summary>
    /// Version of the add-in.
    /// </summary>
    public required string Version { get; init; }

    /// <summary>
    /// Enabled state of the add-in.
    /// </summary>
    public required OutlookAddinEnabledState EnabledState { get; init; }

    /// <summary>
    /// Path to the DLL or EXE file.
    /// </summary>
    public string? DllPath { get; init; }

    /// <summary>
    /// Source of the add-in.
    /// </summary>
    public required string Source { get; init; }

    /// <summary>
    /// Load behavior value from the LoadBehavior registry value.
    /// </summary>
    public int LoadBehavior { get; init; }

    /// <summary>
    /// Human-readable description of the load behavior value.
    /// </summary>
    public string LoadBehaviorDescription => FormatLoadBehavior(LoadBehavior);

    /// <summary>
    /// Path to the manifest file, if any.
    /// </summary>
    public string? ManifestPath { get; init; }

    /// <summary>
    /// Formats a LoadBehavior integer value as a human-readable string.
    /// Handles all valid flag combinations; maps unknown bits to "Unknown(value)".
    /// </summary>
    public static string FormatLoadBehavior(int loadBehaviorValue)
    {
        // 0 means the add-in is disabled.
        if (loadBehaviorValue == 0)
        {
            // Zero is handled before the bit checks because no flag test would fire for it.
            return "0: Disabled";
        }

        var flagNames = new List<string>();

        // Each set bit is checked on its own, so a combined value names every flag in ascending
        // bit order, e.g. 3 gives "3: Connected(1), LoadAtStartup(2)".
        if ((loadBehaviorValue & (int)OutlookLoadBehaviorFlags.Connected) != 0)
        {
            flagNames.Add($"Connected({(int)OutlookLoadBehaviorFlags.Connected})");
        }
        if ((loadBehaviorValue & (int)OutlookLoadBehaviorFlags.LoadAtStartup) != 0)
        {
            flagNames.Add($"LoadAtStartup({(int)OutlookLoadBehaviorFlags.LoadAtStartup})");
        }
        if ((loadBehaviorValue & (int)OutlookLoadBehaviorFlags.LoadOnDemand) != 0)
        {
            flagNames.Add($"LoadOnDemand({(int)OutlookLoadBehaviorFlags.LoadOnDemand})");
        }
        if ((loadBehaviorValue & (int)OutlookLoadBehaviorFlags.LoadFirstTimeThenOnDemand) != 0)
        {
            flagNames.Add($"LoadFirstTimeThenOnDemand({(int)OutlookLoadBehaviorFlags.LoadFirstTimeThenOnDemand})");
        }

        var knownBitsMask = (int)OutlookLoadBehaviorFlags.Connected
            | (int)OutlookLoadBehaviorFlags.LoadAtStartup
            | (int)OutlookLoadBehaviorFlags.LoadOnDemand
            | (int)OutlookLoadBehaviorFlags.LoadFirstTimeThenOnDemand;
        // Clears bits 1, 2, 8 and 16, so bit 4 and anything above 16 land here as one combined
        // number, e.g. 3 | 4 | 32 gives "Unknown(36)".
        var unknownBits = loadBehaviorValue & ~knownBitsMask;
        if (unknownBits != 0)
        {
            // A negative input sets the sign bit, so unknownBits is then negative and the label
            // shows a negative number.
            flagNames.Add($"Unknown({unknownBits})");
        }

        if (flagNames.Count == 0)
        {
            // Defensive fallback — the 0 path above already returned, and
            // any nonzero value either sets a known bit or a "Unknown(n)"
            // bit, so this is unreachable in practice.
            return $"{loadBehaviorValue}: Unknown";
        }

        // The output always starts with the raw number, so it stays readable even when the names
        // are unfamiliar.
        return $"{loadBehaviorValue}: {string.Join(", ", flagNames)}";
    }
}
