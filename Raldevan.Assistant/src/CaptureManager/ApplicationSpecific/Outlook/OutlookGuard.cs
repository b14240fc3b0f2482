// Stands for the class of the capture manager part (not shipped in this repository) that the
// login form's diagnostics call; written from that caller.
using Microsoft.Win32;

namespace Raldevan.CaptureManager.ApplicationSpecific.Outlook;

/// <summary>
/// Outlook's object model guard: the security policy that decides whether programs reading mail
/// through Outlook are prompted or blocked.
/// </summary>
public static class OutlookGuard
{
    private const string SecurityPolicyKey = @"Software\Policies\Microsoft\Office\16.0\Outlook\Security";

    /// <summary>
    /// Every value of the policy key, machine-wide and per user, by hive and name.
    /// </summary>
    public static IReadOnlyDictionary<string, object?> GetSecurityPolicySnapshot()
    {
        var snapshot = new Dictionary<string, object?>();
        foreach (var hive in new[] { Registry.LocalMachine, Registry.CurrentUser })
        {
            using var key = hive.OpenSubKey(SecurityPolicyKey);
            foreach (var name in key?.GetValueNames() ?? Array.Empty<string>())
            {
                snapshot[$@"{hive.Name}\{name}"] = key!.GetValue(name);
            }
        }

        return snapshot;
    }
}
