using System.Reflection;
using Microsoft.Web.WebView2.Core;
using NUnit.Framework;
using Raldevan.Assistant.Forms;
using Raldevan.Base.Enums;
using Raldevan.Interfaces;
using NavigateEventArgs = Raldevan.Base.Events.NavigateEventArgs;
using NavigateToEvent = Raldevan.Base.Events.NavigateToEvent;

namespace Raldevan.Assistant.Tests;

[TestFixture]
public class DebugConsoleTests
{
    /// <summary>
    /// Runs even when a test fails, so the flag can't give a later test the console.
    /// </summary>
    [TearDown]
    public void ForbidDebugWindow() => RunningProgram.SetPersistedFlag("allow-debug-window", null);

    /// <summary>
    /// SingleOrDefault throws if two debug windows are open at once.
    /// </summary>
    private static WebDebugWindow? DebugWindow() => Application.OpenForms.OfType<WebDebugWindow>().SingleOrDefault();

    [Test]
    public void CtrlShiftI_InTheLoggedInWindow_OpensTheConsoleOnlyWhenAllowed()
    {
        using var program = RunningProgram.Start();
        program.SignIn();
        // OnKeyDown is protected, so the key is delivered by reflection, without real keyboard
        // input.
        void PressCtrlShiftI() => Ui.Run(() => typeof(Control).GetMethod("OnKeyDown", BindingFlags.NonPublic | BindingFlags.Instance)!
            .Invoke(program.LoggedInForm, [new KeyEventArgs(Keys.I | Keys.Control | Keys.Shift)]));

        // The flag is not set yet, so this press must open nothing.
        PressCtrlShiftI();
        Assert.That(Ui.Run(DebugWindow), Is.Null);

        RunningProgram.SetPersistedFlag("allow-debug-window", "true");
        PressCtrlShiftI();
        Ui.WaitUntil(() => DebugWindow() is { Visible: true }, "the debug console opens");
    }

    [Test]
    public void PageCommands_ReachTheirHandlers_AndAnswer()
    {
        // The LaunchDarkly flag that allows the console, as its relay gives it to the user.
        using var program = RunningProgram.Start(data =>
            RunningProgram.EditConfig(data, flags => flags["users"]!["user-1001"]!["allow-debug-window"] = true, "flags.json"));
        program.SignIn();
        Ui.Run(() => NavigateToEvent.Navigate(new NavigateEventArgs(Views.Debug)));
        Ui.WaitUntil(() => DebugWindow() != null, "the debug console opens");
        var window = Ui.Run(() => DebugWindow()!);
        // Reads the private _core field, which stays null until WebView2 has hosted the page.
        CoreWebView2? Core() => (CoreWebView2?)typeof(WebDebugWindow).GetField("_core", BindingFlags.NonPublic | BindingFlags.Instance)!.GetValue(window);
        Ui.WaitUntil(() => Core() != null, "the page is hosted");
        var core = Core()!;

        // Sends what the page's control sends and returns the window's answer of that type.
        string Send(string message, string answerType)
        {
            Ui.Run(() => core.ReceiveWebMessageFromPage(message));
            string? answer = null;
            // Takes the latest posted message whose text contains the answer type. An earlier
            // answer of the same type would also match.
            Ui.WaitUntil(() => (answer = core.PostedWebMessages.LastOrDefault(posted => posted.Contains($"\"type\":\"{answerType}\""))) != null, "the window answers " + answerType);
            return answer!;
        }

        Send("{\"type\":\"ping\"}", "pong");

        Send("{\"type\":\"toggle-offline\"}", "offline-toggled");
        // The toggle reaches the status manager that the rest of the program reads.
        Assert.That(program.Get<IStatusManager>().IsInternetConnected(), Is.False);

        Send("{\"type\":\"clear-user-data\"}", "user-data-cleared");
        // Clearing user data leaves no default user to load.
        Assert.That(program.Get<ILocalDatabase>().LoadDefaultUser().success, Is.False);

        Assert.That(Send("{\"type\":\"get-launchdarkly-settings\"}", "launchdarkly-settings"), Does.Contain("\"customerId\"").And.Contain("\"allow-debug-window\""));

        Send("{\"type\":\"login-session-expired\"}", "login-dispatched");
        // The expired-session command brings the login window back with that reason's text.
        Ui.WaitUntil(() => program.LoginForm.Visible && program.LoginStatus == "Session expired", "the login window shows the reason's message");
    }
}
