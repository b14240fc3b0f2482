using Raldevan.Base.Enums;
using Raldevan.Base.Interfaces;

namespace Raldevan.Assistant;

/// <summary>
/// How this copy was installed and what that allows for updates. A debug build reports Debug and
/// any other build the installer (MSI) it ships as; an MSI copy is updated by running a new
/// installer from the download page, so no in-place update is offered or known here.
/// </summary>
public class InstallManager : IInstallManager
{
    public InstallationType GetInstallationType()
    {
#if DEBUG
        return InstallationType.Debug;
#else
        return InstallationType.Msi;
#endif
    }

    /// <summary>
    /// Only packaged installs (MSIX, Appx) can update in place.
    /// </summary>
    public bool IsUpdateSupported() => GetInstallationType() is InstallationType.MSIX or InstallationType.Appx;

    public Task<(bool hasUpdate, string versionText, string changelogMarkdown)> IsUpdateAvailableAsync() =>
        Task.FromResult((false, typeof(InstallManager).Assembly.GetName().Version?.ToString() ?? string.Empty, string.Empty));

    /// <summary>
    /// Nothing to apply: no in-place update is known for this install.
    /// </summary>
    public Task<bool> ApplyUpdateAsync(bool applyOnRestart) => Task.FromResult(false);

    /// <summary>
    /// Install types and update checks are the same in every environment.
    /// </summary>
    public void SetDefaultEnvironment(IRaldevanEnvironment raldevanEnvironment)
    {
    }
}
