using System.Reflection;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using NUnit.Framework;
using Raldevan.Assistant.Forms;
using Raldevan.Assistant.Runtime;
using Raldevan.Base.Enums;
using Raldevan.Base.Interfaces;
using Raldevan.Interfaces;
using Raldevan.Shared.Configuration.FeatureManager;
using Raldevan.Shared.Notifications;
using Raldevan.Shared.WatchDog;
using NavigateEventArgs = Raldevan.Base.Events.NavigateEventArgs;
using NavigateToEvent = Raldevan.Base.Events.NavigateToEvent;

namespace Raldevan.Assistant.Tests;

[TestFixture]
public class LoggedInActionsTests
{
    /// <summary>
    /// Reads a private instance field. A wrong name fails with a NullReferenceException, not an
    /// assertion.
    /// </summary>
    private static T Field<T>(object owner, string name) =>
        (T)owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance)!.GetValue(owner);

    /// <summary>
    /// A NotifyIcon belongs to the UI thread, so its text is read there.
    /// </summary>
    private static string TrayText(RunningProgram program) =>
        Ui.Run(() => Field<NotifyIcon>(program.Get<INotificationsManager>(), "_trayIcon").Text);

    [Test]
    public void Pause_OffersTheSettings_PausesUntilResumedOrTheEndOfThePeriod()
    {
        // The dev environment adds the 30-second debug pause, which lets the period end here.
        using var program = RunningProgram.Start(environmentCode: "dev");
        program.SignIn();
        var form = program.LoggedInForm;
        var pauseButton = Ui.Run(() => Ui.Find<Button>(form, "buttonPause"));
        var pauseLabel = Ui.Run(() => Ui.Find<Label>(form, "labelPause"));

        // With the flag off the menu is not offered.
        program.Get<IConfigServiceProvider>().ApplyDataBaseConfig(new() { ["allowPauseCapture"] = new FeatureManagerItem(FeatureCatalog.ConfigServiceProvider, false) });
        Ui.Run(() => pauseButton.PerformClick());
        Assert.That(Ui.Run(() => Field<ContextMenuStrip>(form, "_pauseCaptureMenuStrip")), Is.Null);

        program.Get<IConfigServiceProvider>().ApplyDataBaseConfig(new() { ["allowPauseCapture"] = new FeatureManagerItem(FeatureCatalog.ConfigServiceProvider, true) });
        Ui.Run(() => pauseButton.PerformClick());
        var menu = Ui.Run(() => Field<ContextMenuStrip>(form, "_pauseCaptureMenuStrip"));
        // The order matters: the debug entry first, resume last.
        Assert.That(Ui.Run(() => menu.Items.OfType<ToolStripMenuItem>().Select(item => item.Text).ToArray()),
            Is.EqualTo(new[] { "Debug only 30s", "5 minutes", "15 minutes", "30 minutes", "1 hour", "Until midnight", "Resume capture" }));
        ToolStripItem Item(string text) => Ui.Run(() => menu.Items.OfType<ToolStripMenuItem>().Single(item => item.Text == text));

        Ui.Run(() => Item("5 minutes").PerformClick());
        // A 5-minute pause shows as "5m" in the label.
        Ui.WaitUntil(() => pauseLabel.Visible && pauseLabel.Text == "Time capture is paused for 5m", "the window shows the pause");
        Assert.That(Ui.Run(() => pauseButton.Text), Is.EqualTo("Resume"));
        Assert.That(TrayText(program), Does.Contain("is paused until"));

        Ui.Run(() => Item("Resume capture").PerformClick());
        Ui.WaitUntil(() => !pauseLabel.Visible && pauseButton.Text == "Pause", "the window shows capture resumed");
        Assert.That(TrayText(program), Does.Contain("is capturing your work"));

        Ui.Run(() => Item("Debug only 30s").PerformClick());
        Ui.WaitUntil(() => pauseLabel.Visible, "the 30-second pause starts");
        // The 45 s limit leaves 15 s of margin over the 30 s pause.
        Ui.WaitUntil(() => !pauseLabel.Visible, "the pause ends by itself", timeoutMs: 45000);
        Assert.That(TrayText(program), Does.Contain("is capturing your work"));
    }

    [Test]
    public void OpenApp_HandsTheWebAppTodayPageToTheSystemOpener()
    {
        using var program = RunningProgram.Start();
        program.SignIn();
        // Mono resolves a shell-opened address through PATH, so a program at that path stands for
        // the system's URL opener and records that it was asked.
        var openerRoot = Path.Combine(program.Root, "opener");
        var opener = Path.Combine(openerRoot, "https:", "localhost:5443", "today");
        Directory.CreateDirectory(Path.GetDirectoryName(opener)!);
        var opened = Path.Combine(program.Root, "opened.txt");
        // The script writes its own path ($0) to opened.txt, which shows which address was opened.
        File.WriteAllText(opener, $"#!/bin/sh\necho \"$0\" > '{opened}'\n");
        // Without the execute bit, the PATH lookup cannot start the script.
        System.Diagnostics.Process.Start("chmod", $"+x \"{opener}\"")!.WaitForExit();
        var path = System.Environment.GetEnvironmentVariable("PATH");
        // Put first, so it is found before any real opener.
        System.Environment.SetEnvironmentVariable("PATH", openerRoot + Path.PathSeparator + path);
        try
        {
            Ui.Run(() => Ui.Find<Button>(program.LoggedInForm, "buttonOpenApplication").PerformClick());
            Ui.WaitUntil(() => File.Exists(opened), "the opener is started");
        }
        finally
        {
            // PATH is restored even if the click or the wait fails.
            System.Environment.SetEnvironmentVariable("PATH", path);
        }

        // The recorded path ends with the URL, with its double slash kept.
        Assert.That(File.ReadAllText(opened).Trim(), Does.EndWith("/https://localhost:5443/today"));
    }

    [Test]
    public void PreflightChecks_RunAgainstTheEnvironmentsServices_AndPrintEachOutcome()
    {
        using var program = RunningProgram.Start();

        // Posted and not waited for, so the test goes on while the navigation runs.
        Ui.Post(() => NavigateToEvent.Navigate(new NavigateEventArgs(Views.PreflightChecks)));
        Ui.WaitUntil(() => Application.OpenForms.OfType<PreflightChecksForm>().Any(), "the preflight window opens");
        var form = Ui.Run(() => Application.OpenForms.OfType<PreflightChecksForm>().Single());
        var output = Ui.Run(() => Ui.Find<TextBox>(form, "outputTextBox"));

        // The checks make real network calls, hence the 120 s limit.
        Ui.WaitUntil(() => output.Text.Contains("GraphQL Config Service connectivity succeeded"), "the checks reach the configuration service", timeoutMs: 120000);
        // The discovery must report the test server's address as issuer.
        Assert.That(Ui.Run(() => output.Text), Does.Contain("OAuth2 Discovery succeeded").And.Contain($"Issuer: {program.Server.BaseUri}"));
        Ui.Run(() => form.Close());
    }

    [Test]
    public void Monitor_WhenEnabled_IsStartedRestartedAndStoppedOnExit()
    {
        // Set before Start, because the monitor's flags are read when its hosted service is
        // created.
        RunningProgram.SetPersistedFlag("monitor-enabled", "true");
        RunningProgram.SetPersistedFlag("monitor-recovery-config", "{\"startup_delay_seconds\":0,\"always_restart\":true,\"max_recovery_attempts\":10}");
        try
        {
            // Not a using declaration: the test disposes it itself, then checks that the monitor
            // has ended.
            var program = RunningProgram.Start();
            var monitorService = program.Get<IEnumerable<IHostedService>>().OfType<MonitorHostService>().Single();
            System.Diagnostics.Process Monitor() => Field<System.Diagnostics.Process>(monitorService, "_monitorProcess");
            Ui.WaitUntil(() => Monitor() is { HasExited: false }, "the monitor runs");
            var first = Monitor();
            // The watchdog leaves recovery to the monitor.
            Assert.That(Field<bool>(program.Get<IWatchDogService>(), "_watching"), Is.False);

            first.Kill();
            // A restart shows as a running process with a different Id.
            Ui.WaitUntil(() => Monitor() is { HasExited: false } restarted && restarted.Id != first.Id, "the monitor is restarted");
            var secondId = Monitor().Id;

            program.Dispose();
            Ui.WaitUntil(() => System.Diagnostics.Process.GetProcesses().All(process => process.Id != secondId), "the monitor has ended");
        }
        finally
        {
            // Both flags are removed even if the test fails, since the registry outlives the
            // program.
            RunningProgram.SetPersistedFlag("monitor-enabled", null);
            RunningProgram.SetPersistedFlag("monitor-recovery-config", null);
        }
    }

    [Test]
    public void WithoutTheMonitor_TheWatchdogRuns_AndSessionEndSuspendsCapture()
    {
        using var program = RunningProgram.Start();
        var monitorService = program.Get<IEnumerable<IHostedService>>().OfType<MonitorHostService>().Single();
        // Without the flag no monitor process is started, and the watchdog watches instead.
        Assert.That(Field<System.Diagnostics.Process>(monitorService, "_monitorProcess"), Is.Null);
        Assert.That(Field<bool>(program.Get<IWatchDogService>(), "_watching"), Is.True);

        // The session ending reaches the status through the login window's messages.
        var message = Message.Create(Ui.Run(() => program.LoginForm.Handle), Raldevan.Interop.Win32Api.WM_QUERYENDSESSION, IntPtr.Zero, IntPtr.Zero);
        Ui.Run(() => typeof(LoginForm).GetMethod("WndProc", BindingFlags.NonPublic | BindingFlags.Instance)!.Invoke(program.LoginForm, [message]));

        Assert.That(program.Get<IStatusManager>().ShouldSuspendCapture(), Is.True);
    }

    [Test]
    public void TheStart_PicksTheEnvironmentTheSwitchWrote()
    {
        using var program = RunningProgram.Start(environmentCode: "dev");

        Assert.That(program.Get<IStatusManager>().RaldevanEnvironment.Code, Is.EqualTo("dev"));
        // The dev environment's name appears in the window title.
        Assert.That(Ui.Run(() => program.LoginForm.Text), Is.EqualTo("Raldevan Assistant - (Development)"));
    }
}
