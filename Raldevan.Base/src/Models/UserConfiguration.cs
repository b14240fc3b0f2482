using System.Collections.Generic;
using System.Linq;
using Raldevan.Base.Enums;

namespace Raldevan.Base.Models;

/// <summary>
/// A user's tracking settings as the configuration service's REST API returns them: required,
/// suggested and ignored applications and websites.
/// </summary>
public class UserConfiguration
{
    public Applications TrackedApplications { get; set; }
    public WebSites TrackedWebsites { get; set; }

    /// <summary>
    /// Process names are compared lower-case and without the ".exe" ending.
    /// </summary>
    public static string NormalizeProcessName(string processName)
    {
        var name = processName?.Trim().ToLowerInvariant() ?? string.Empty;
        return name.EndsWith(".exe") ? name.Substring(0, name.Length - 4) : name;
    }

    /// <summary>
    /// Required applications, plus suggested ones that are not ignored.
    /// </summary>
    public List<string> GetConsolidatedApplications()
    {
        return Consolidate(TrackedApplications?.Required, TrackedApplications?.Suggested, TrackedApplications?.Ignored,
            application => NormalizeProcessName(application.ProcessName));
    }

    /// <summary>
    /// Required websites, plus suggested ones that are not ignored.
    /// </summary>
    public List<string> GetConsolidatedWebsites()
    {
        return Consolidate(TrackedWebsites?.Required, TrackedWebsites?.Suggested, TrackedWebsites?.Ignored,
            website => website.Url?.ToLowerInvariant());
    }

    public bool IsEmpty()
    {
        return GetConsolidatedApplications().Count == 0 && GetConsolidatedWebsites().Count == 0;
    }

    private static List<string> Consolidate<T>(List<T> required, List<T> suggested, List<T> ignored, System.Func<T, string> name)
    {
        var ignoredNames = new HashSet<string>((ignored ?? new List<T>()).Select(name));
        return (required ?? new List<T>()).Select(name)
            .Concat((suggested ?? new List<T>()).Select(name).Where(item => !ignoredNames.Contains(item)))
            .Where(item => !string.IsNullOrEmpty(item))
            .Distinct()
            .ToList();
    }
}

public class Applications
{
    public List<TrackedApplication> Required { get; set; }
    public List<TrackedApplication> Suggested { get; set; }
    public List<TrackedApplication> Ignored { get; set; }
}

public class WebSites
{
    public List<TrackedWebsite> Required { get; set; }
    public List<TrackedWebsite> Suggested { get; set; }
    public List<TrackedWebsite> Ignored { get; set; }
}

public class TrackedApplication
{
    public string Id { get; set; }
    public string DisplayText { get; set; }
    public string ProcessName { get; set; }
    public TrackingOperatingSystemEnum OperatingSystem { get; set; }
    public int TitleBarPollingIntervalSeconds { get; set; }
}

public class TrackedWebsite
{
    public string Id { get; set; }
    public string DisplayText { get; set; }
    public string Url { get; set; }
}
