using System.Reflection;
using Microsoft.Toolkit.Uwp.Notifications;
using NUnit.Framework;
using Raldevan.Assistant.Forms;
using Raldevan.Interfaces;
using Raldevan.Shared.Notifications;

namespace Raldevan.Assistant.Tests;

[TestFixture]
public class ProgramStartTests
{
    private static NotifyIcon TrayIcon(RunningProgram program) =>
        (NotifyIcon)typeof(NotificationsManager).GetField("_trayIcon", BindingFlags.NonPublic | BindingFlags.Instance)!
            .GetValue(program.Get<INotificationsManager>());

    [Test]
    public void Start_ShowsLoginWindowAndTray_AndReportsAnUnreachableSignInService()
    {
        using var program = RunningProgram.Start(serverRunning: false);

        // First start: no stored tokens, no saved user, so the offline sign-in says why it can't.
        Ui.WaitUntil(() => program.LoginStatus == "Please login once, to enable offline mode.", "the first start asks for a sign-in");
        Assert.That(Ui.Run(() => program.LoginForm.Visible), Is.True);
        Assert.That(Ui.Run(() => TrayIcon(program).Visible), Is.True);

        program.ClickSignIn();
        Ui.WaitUntil(() => program.LoginStatus == "Login failed", "the sign-in reports that it failed");
    }

    [Test]
    public void Tray_RestoresTheWindow_OpensAbout_AndShutsDown()
    {
        using var program = RunningProgram.Start();
        Ui.WaitUntil(() => program.LoginStatus.Length > 0, "the login window has started");
        var tray = Ui.Run(() => TrayIcon(program));

        // Closing with X hides the window to the tray, with a one-time notification.
        Ui.Run(() => program.LoginForm.Close());
        Assert.That(Ui.Run(() => program.LoginForm.Visible), Is.False);
        Ui.WaitUntil(() => ToastNotificationManagerCompat.History.Toasts.Any(t => t.Contains("is still running")), "the tray notification is shown");

        // A left click on the tray icon brings it back.
        Ui.Run(() => typeof(NotifyIcon).GetMethod("OnMouseUp", BindingFlags.NonPublic | BindingFlags.Instance)!
            .Invoke(tray, [new MouseEventArgs(MouseButtons.Left, 1, 0, 0, 0)]));
        Assert.That(Ui.Run(() => program.LoginForm.Visible), Is.True);

        // "About..." opens the About box modally, with the version, install type and update state.
        Ui.Post(() => tray.ContextMenuStrip.Items[1].PerformClick());
        Ui.WaitUntil(() => Application.OpenForms.OfType<AboutBoxForm>().Any(f => f.Visible), "the About box is open");
        var about = Ui.Run(() => Application.OpenForms.OfType<AboutBoxForm>().Single());
        Ui.Activate(about);
        Ui.WaitUntil(() => Ui.Find<Label>(about, "distributionType").Text == "Distribution Type: Debug", "the install type is shown");
        Assert.That(Ui.Run(() => Ui.Find<Label>(about, "labelVersion").Text), Does.StartWith("Version "));
        Assert.That(Ui.Run(() => Ui.Find<Label>(about, "buildInformationLabel").Text), Is.EqualTo("You're up to date"));
        Ui.Run(() => about.Close());

        // "Shut down" exits: every window closes, which ends Main's message loop, and the program ends.
        Ui.Post(() => tray.ContextMenuStrip.Items[0].PerformClick());
        program.WaitForEnd();
        Assert.That(Application.OpenForms.Count, Is.Zero);
    }
}
