/*
 * Reports the install type and whether updates are supported, checks for an update with version
 * and changelog text, and applies one now or on restart.
 */
using System.Threading.Tasks;
using Raldevan.Base.Enums;

namespace Raldevan.Base.Interfaces
{
    public interface IInstallManager
    {
        InstallationType GetInstallationType();
        Task<(bool hasUpdate, string versionText, string changelogMarkdown)> IsUpdateAvailableAsync();
        Task<bool> ApplyUpdateAsync(bool applyOnRestart);         
        void SetDefaultEnvironment(IRaldevanEnvironment raldevanEnvironment);
        bool IsUpdateSupported();
    }
}
