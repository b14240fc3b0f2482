using NUnit.Framework;
using Raldevan.Base.Interfaces;
using Raldevan.Interfaces;
using Raldevan.Shared.Configuration.FeatureManager;

namespace Raldevan.Assistant.Tests;

[TestFixture]
public class SignInTests
{
    [Test]
    public void FirstStart_SignInWithSso_GreetsTheUser_AndKeepsFlagsUserAndTokens()
    {
        using var program = RunningProgram.Start();

        program.SignIn();
        // Activating the window first lets the label be read in its shown state.
        Ui.Activate(program.LoggedInForm);

        Assert.That(Ui.Run(() => Ui.Find<Label>(program.LoggedInForm, "labelUserName").Text), Is.EqualTo("Ada Lovelace"));
        Assert.That(Ui.Run(() => program.LoginForm.Visible), Is.False);
        // The customer id comes from the configuration fetched at sign-in.
        Assert.That(program.Get<IFeatureManager>().GetFlag(FeatureCatalog.Environment.CustomerId), Is.EqualTo("customer-100"));
        Assert.That(program.Get<ILocalDatabase>().LoadDefaultUser().userEntry.RaldevanUserId, Is.EqualTo("user-1001"));
        Assert.That(program.Get<ITokenVault>().HasAccessAndRefreshToken, Is.True);
        // The assistant service got this machine's ping.
        Assert.That(program.Server.Received.Any(call => call.Path.EndsWith("/pings") && call.User == "ada.lovelace@example.com"), Is.True);
    }

    [Test]
    public void SignIn_SendsItsLogRecordsToTheCollectorTheConfigurationNames()
    {
        using var program = RunningProgram.Start();

        program.SignIn();

        // Log records go to the OTLP logs path of the configured collector.
        Ui.WaitUntil(() => program.Server.Received.Any(call => call.Path == "/otel/v1/logs" && call.Body.Contains("Login Success: User clicked login")),
            "the sign-in's log record reaches the collector");
    }

    [Test]
    public void Restart_WithStoredTokens_SignsInSilently()
    {
        using var program = RunningProgram.Start();
        program.SignIn();
        // Exit keeps the data folder, so Launch starts on the same stored state.
        program.Exit();

        program.Launch();

        Ui.WaitUntil(() => program.LoggedInForm.Visible, "the restarted program signs in by itself");
    }

    [Test]
    public void SignOut_ReturnsToTheLoginWindow_AndForgetsTheTokens()
    {
        using var program = RunningProgram.Start();
        program.SignIn();

        Ui.Run(() => Ui.Find<Button>(program.LoggedInForm, "buttonSignOut").PerformClick());

        Ui.WaitUntil(() => program.LoginForm.Visible, "the login window shows");
        Assert.That(program.LoginStatus, Is.EqualTo("You have been logged out."));
        Assert.That(Ui.Run(() => program.LoggedInForm.Visible), Is.False);
        // Sign-out removes the refresh token, so the next start cannot sign in silently.
        Assert.That(program.Get<ITokenVault>().HasRefreshToken, Is.False);
    }

    [Test]
    public void StandInStopped_WithAUserSignedInEarlier_StillReachesTheLoggedInWindow()
    {
        using var program = RunningProgram.Start();
        program.SignIn();
        program.Exit();
        // The server stops only after the exit, so the relaunch has only stored data to work from.
        program.StopServer();

        program.Launch();

        // The configuration service can't be reached, which doesn't fail the sign-in.
        Ui.WaitUntil(() => program.LoggedInForm.Visible, "the program signs in without the services");
    }

    [Test]
    public void Refresh_RenewsTheTokenAndTheConfiguration_OnTheirTimers()
    {
        using var program = RunningProgram.Start(
            data => RunningProgram.EditConfig(data, config => config["global"]!["agentConfigurationRefreshInterval"] = 1),
            accessTokenLifetimeSeconds: 2);
        program.SignIn();
        var firstToken = program.Get<ITokenVault>().AccessToken;
        // The first tick comes after the interval read at start (the default); this stands for it.
        // From then on the timer runs at the configured second.
        var userManager = program.Get<IUserManager>();
        // Calls the private timer handler directly, with null sender and null arguments.
        userManager.GetType().GetMethod("ConfigServiceRefreshTimerElapsed", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)!
            .Invoke(userManager, [null, null]);

        // Changed after the first refresh, so only a later tick can read 900.
        RunningProgram.EditConfig(program.Server.DataFolder, config => config["users"]!["user-1001"]!["agentIdleTime"] = 900);

        Ui.WaitUntil(() => program.Get<IFeatureManager>().GetFlag(FeatureCatalog.Timing.AgentIdleTime) == 900, "the changed idle time is read");
        Ui.WaitUntil(() => program.Get<ITokenVault>().AccessToken != firstToken, "the expired access token is renewed");
    }

    [Test]
    public void KillSwitch_InTheConfiguration_EndsOnTheLoginWindowWithItsText()
    {
        using var program = RunningProgram.Start();
        program.SignIn();
        // The configuration the last sign-in saved now carries a kill switch.
        var database = program.Get<ILocalDatabase>();
        var (_, _, items, launchDarkly) = database.LoadDefaultUser();
        items["killSwitch"] = new FeatureManagerItem(FeatureCatalog.ConfigServiceProvider, "The Assistant is paused by your administrator.");
        database.SaveUser(program.Get<IUserManager>().CurrentUser, items, launchDarkly);
        // Without tokens, the next start signs in offline from the saved configuration.
        program.Get<ITokenVault>().ClearTokens();
        program.Exit();

        program.Launch();
        // A non-empty status shows that the offline start is done and the button can be clicked.
        Ui.WaitUntil(() => program.LoginStatus.Length > 0, "the offline start has finished");
        program.ClickSignIn();

        Ui.WaitUntil(() => program.LoginStatus == "The Assistant is paused by your administrator.", "the kill switch text shows");
        Assert.That(Ui.Run(() => program.LoggedInForm.Visible), Is.False);
    }
}
