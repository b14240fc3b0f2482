using System.Net;
using System.Net.Sockets;
using System.Runtime.ExceptionServices;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using NUnit.Framework;
using Raldevan.Assistant.Forms;
using Raldevan.Base.Enums;
using NavigateEventArgs = Raldevan.Base.Events.NavigateEventArgs;
using NavigateToEvent = Raldevan.Base.Events.NavigateToEvent;
using StandInServices;

namespace Raldevan.Assistant.Tests;

/// <summary>
/// The one thread all test windows live on: Mono's forms send every posted call to the first
/// thread that made a forms synchronization context, so a second UI thread would never run.
/// </summary>
internal static class Ui
{
    private static readonly Lazy<SynchronizationContext> Context = new(StartThread);

    private static SynchronizationContext StartThread()
    {
        var ready = new TaskCompletionSource<SynchronizationContext>();
        var thread = new Thread(() =>
        {
            SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
            ready.SetResult(SynchronizationContext.Current!);
            // A plain pump, not Application.Run, so the program's own Application.Exit can't end it.
            while (true)
            {
                Application.DoEvents();
                Thread.Sleep(5);
            }
        }) { IsBackground = true, Name = "Test UI" };
        thread.SetApartmentState(ApartmentState.STA);
        thread.Start();
        return ready.Task.Result;
    }

    public static SynchronizationContext SynchronizationContext => Context.Value;

    public static T Run<T>(Func<T> func)
    {
        T result = default!;
        ExceptionDispatchInfo? error = null;
        Context.Value.Send(_ =>
        {
            try { result = func(); }
            catch (Exception e) { error = ExceptionDispatchInfo.Capture(e); }
        }, null);
        error?.Throw();
        return result;
    }

    public static void Run(Action action) => Run(() => { action(); return 0; });

    /// <summary>
    /// For what opens a modal window: queued on the UI thread without waiting for it.
    /// </summary>
    public static void Post(Action action) => Context.Value.Post(_ => action(), null);

    public static void WaitUntil(Func<bool> condition, string what, int timeoutMs = 30000)
    {
        var deadline = DateTime.UtcNow.AddMilliseconds(timeoutMs);
        while (!Run(condition))
        {
            if (DateTime.UtcNow > deadline)
            {
                Assert.Fail("Timed out waiting until " + what);
            }

            Thread.Sleep(100);
        }
    }

    /// <summary>
    /// What the window manager does when a window comes to the front; Xvfb without one never does.
    /// </summary>
    public static void Activate(Form form) =>
        Run(() => typeof(Form).GetMethod("OnActivated", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)!
            .Invoke(form, [EventArgs.Empty]));

    public static TControl Find<TControl>(Control form, string name) where TControl : Control =>
        (TControl)form.Controls.Find(name, true).Single();
}

/// <summary>
/// The program started the way Main starts it, with its user folders in a temporary directory and
/// its environment pointing at an in-process stand-in server.
/// </summary>
internal sealed class RunningProgram : IDisposable
{
    private RunningProgram(string root, StandInServer server)
    {
        Root = root;
        Server = server;
    }

    public string Root { get; }
    public StandInServer Server { get; private set; }
    public IHost Host { get; private set; } = null!;
    private ManualResetEventSlim _ended = new(true);
    private ExceptionDispatchInfo? _error;
    public LoginForm LoginForm => Host.Services.GetRequiredService<LoginForm>();
    public LoggedInForm LoggedInForm => Host.Services.GetRequiredService<LoggedInForm>();
    public T Get<T>() where T : notnull => Host.Services.GetRequiredService<T>();

    /// <summary>
    /// A new user profile, and a stand-in with a copy of its data files (edited first if asked).
    /// </summary>
    public static RunningProgram Start(Action<string>? editData = null, int accessTokenLifetimeSeconds = 3600, bool serverRunning = true,
        string? environmentCode = null)
    {
        var root = Path.Combine(Path.GetTempPath(), "raldevan-tests", Guid.NewGuid().ToString("N"));
        var data = Path.Combine(root, "standin");
        Directory.CreateDirectory(data);
        foreach (var file in Directory.GetFiles(Path.Combine(AppContext.BaseDirectory, "data")))
        {
            File.Copy(file, Path.Combine(data, Path.GetFileName(file)));
        }

        editData?.Invoke(data);
        var program = new RunningProgram(root, new StandInServer(FreePort(), data, accessTokenLifetimeSeconds));
        // The data file names the stand-in's usual port; its log collector is on this one's.
        EditConfig(data, config => config["global"]!["agentLoggingEndpoint"] = program.Server.LogCollectorEndpoint.ToString());
        if (serverRunning)
        {
            program.Server.Start();
        }

        program.Launch(environmentCode);
        return program;
    }

    /// <summary>
    /// Starts the program (again) on the same profile, as a restart does.
    /// </summary>
    public void Launch(string? environmentCode = null)
    {
        System.Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Root, "config"));
        System.Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(Root, "data"));
        // The value the system menu's environment switch writes, read by the start.
        using (var key = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(@"Software\Raldevan\raldevan.Assistant"))
        {
            if (environmentCode == null) key.DeleteValue("Environment", false);
            else key.SetValue("Environment", environmentCode);
        }

        var environment = Program.LoadEnvironment();
        environment.Auth0Authority = Server.BaseUri.ToString();
        environment.ConfigServiceEndpoint = Server.ConfigServiceEndpoint.ToString();
        environment.AssistantServiceBaseUrl = Server.AssistantServiceBaseUrl.ToString();
        environment.ExchangeServiceBaseUrl = Server.ExchangeServiceBaseUrl.ToString();
        environment.LaunchDarklyRelay = Server.LaunchDarklyRelay.ToString();

        // Main's sequence on the UI thread: its message loop, which an exit ends, then its Stop on
        // that same thread, which pumps nothing any more.
        var started = new ManualResetEventSlim();
        _ended = new ManualResetEventSlim();
        Ui.Post(() =>
        {
            try
            {
                Host = Program.BuildHost(environment, Ui.SynchronizationContext);
                Program.Start(Host);
                started.Set();
                LoginForm.Show();
                Application.Run();
                Program.Stop(Host);
                foreach (var form in Application.OpenForms.Cast<Form>().ToList())
                {
                    form.Dispose();
                }

                Host.Dispose();
            }
            catch (Exception e)
            {
                _error = ExceptionDispatchInfo.Capture(e);
            }
            finally
            {
                started.Set();
                _ended.Set();
            }
        });
        started.Wait();
        _error?.Throw();
    }

    /// <summary>
    /// Ends the program the way every exit does (Views.Exit), unless it has ended already.
    /// </summary>
    public void Exit()
    {
        if (!_ended.IsSet)
        {
            Ui.Post(() => NavigateToEvent.Navigate(new NavigateEventArgs(Views.Exit)));
        }

        WaitForEnd();
    }

    /// <summary>
    /// Main's end: the host's own shutdown timeout is 30 s, a working stop takes well under a second.
    /// </summary>
    public void WaitForEnd()
    {
        Assert.That(_ended.Wait(TimeSpan.FromSeconds(15)), Is.True, "the program ends within a few seconds of its exit");
        _error?.Throw();
    }

    /// <summary>
    /// Changes the stand-in's configuration data (or another of its data files), which it reads
    /// again on its next answer.
    /// </summary>
    public static void EditConfig(string dataFolder, Action<Newtonsoft.Json.Linq.JObject> edit, string fileName = "config.json")
    {
        var path = Path.Combine(dataFolder, fileName);
        var config = Newtonsoft.Json.Linq.JObject.Parse(File.ReadAllText(path));
        edit(config);
        File.WriteAllText(path, config.ToString());
    }

    public void SignIn()
    {
        ClickSignIn();
        Ui.WaitUntil(() => LoggedInForm.Visible, "the logged-in window shows");
    }

    /// <summary>
    /// A flag value as the last session kept it in the registry (null removes it).
    /// </summary>
    public static void SetPersistedFlag(string name, string? json)
    {
        using var key = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(@"Software\Raldevan\raldevan.Assistant\PersistedFlags");
        if (json == null) key.DeleteValue("LaunchDarklyProvider." + name, false);
        else key.SetValue("LaunchDarklyProvider." + name, json);
    }

    public void StopServer() => Server.Stop();

    public void RestartServer()
    {
        var port = Server.BaseUri.Port;
        Server = new StandInServer(port, Server.DataFolder);
        Server.Start();
    }

    public void ClickSignIn() => Ui.Run(() => Ui.Find<Button>(LoginForm, "buttonSignInSSO").PerformClick());

    public string LoginStatus => Ui.Run(() => Ui.Find<Label>(LoginForm, "labelSigninStatusText").Text);

    public void Dispose()
    {
        Exit();
        Server.Dispose();
    }

    private static int FreePort()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }
}
