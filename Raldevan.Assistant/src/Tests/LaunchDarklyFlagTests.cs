using NUnit.Framework;
using Raldevan.Base.Interfaces;
using Raldevan.Interfaces;
using Raldevan.Shared.Configuration.FeatureManager;

namespace Raldevan.Assistant.Tests;

[TestFixture]
public class LaunchDarklyFlagTests
{
    /// <summary>
    /// Sets the flag in the relay's flags.json for user-1001.
    /// </summary>
    private static void GiveUserTheDebugWindow(string dataFolder) =>
        RunningProgram.EditConfig(dataFolder, flags => flags["users"]!["user-1001"]!["allow-debug-window"] = true, "flags.json");

    [Test]
    public void TheRelaysFlags_AnswerAfterSignIn_AreKeptInTheRegistry_AndServeAnOfflineStart()
    {
        // The registry copy outlives the program, so the finally block always removes it.
        try
        {
            using var program = RunningProgram.Start(GiveUserTheDebugWindow);
            program.SignIn();

            Assert.That(program.Get<IFeatureManager>().GetFlag(FeatureCatalog.Feature.AllowDebugWindow), Is.True);
            using (var key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"Software\Raldevan\raldevan.Assistant\PersistedFlags"))
            {
                // The value is named provider name, dot, flag key, and holds the string "true",
                // not a boolean.
                Assert.That(key?.GetValue("LaunchDarklyProvider.allow-debug-window"), Is.EqualTo("true"));
            }

            // An offline start (no tokens), without the registry's copy: the flags saved with the user answer.
            program.Get<ITokenVault>().ClearTokens();
            program.Exit();
            // With the registry copy gone, the flag can only come from what was saved with the
            // user.
            RunningProgram.SetPersistedFlag("allow-debug-window", null);
            program.Launch();
            // This status text shows that the offline start has signed in from the database.
            Ui.WaitUntil(() => program.LoginStatus == "Please sign in to post your activities...", "the offline start has signed in from the database");
            Assert.That(program.Get<IFeatureManager>().GetFlag(FeatureCatalog.Feature.AllowDebugWindow), Is.True);
        }
        finally
        {
            RunningProgram.SetPersistedFlag("allow-debug-window", null);
        }
    }

    [Test]
    public void ACustomerWithoutLaunchDarklyKeys_StillSignsIn_WithNoLaunchDarklyFlags()
    {
        using var program = RunningProgram.Start(data =>
        {
            GiveUserTheDebugWindow(data);
            RunningProgram.EditConfig(data, config =>
            {
                // Both keys null for the customer: sign-in must still succeed.
                config["customers"]!["customer-100"]!["launchDarklyCustomerKey"] = null;
                config["customers"]!["customer-100"]!["launchDarklyEnvironmentKey"] = null;
            });
        });

        program.SignIn();

        // Without the keys, no LaunchDarkly flags are held at all.
        Assert.That(program.Get<IFeatureManager>().AllLaunchDarklyFlags(), Is.Empty);
    }
}
