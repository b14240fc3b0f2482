using System.Text.Json;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Win32;
using Raldevan.Assistant.Environment;
using Raldevan.Assistant.Forms;
using Raldevan.Assistant.Runtime;
using Raldevan.Base.Interfaces;
using Raldevan.Interfaces;
using Raldevan.Interfaces.Networking;
using Raldevan.Interop;
using Raldevan.Shared.AssistantService;
using Raldevan.Shared.Configuration;
using Raldevan.Shared.Configuration.FeatureManager;
using Raldevan.Shared.Configuration.FeatureManager.Providers;
using Raldevan.Shared.LocalDatabase;
using Raldevan.Shared.Logging;
using Raldevan.Shared.Mixpanel;
using Raldevan.Shared.Models;
using Raldevan.Shared.Models.Auth0;
using Raldevan.Shared.Networking;
using Raldevan.Shared.Notifications;
using Raldevan.Shared.ScreenReader;
using Raldevan.Shared.Security;
using Raldevan.Shared.Sentry;
using Raldevan.Shared.StatusManager;
using Raldevan.Shared.Telemetry;
using Raldevan.Shared.Threading;
using Raldevan.Shared.User;
using Raldevan.Shared.WatchDog;
using Sentry.Extensibility;
using FeatureManager = Raldevan.Shared.Configuration.FeatureManager.FeatureManager;
using ILogger = Raldevan.Base.Interfaces.ILogger;

namespace Raldevan.Assistant;

/// <summary>
/// The start: loads the environment, creates the services once, sets going what runs in the
/// background, and runs the login window until the program exits.
/// </summary>
public static class Program
{
    /// <summary>
    /// Read from the directory the program runs from, not the working directory. LoadEnvironment
    /// throws if this file is missing.
    /// </summary>
    private const string EnvironmentsFileName = "environments.json";
    /// <summary>
    /// Under HKEY_CURRENT_USER. The "Environment" value here picks the environment, and the tests
    /// keep persisted flags in a PersistedFlags subkey of it.
    /// </summary>
    private const string SettingsKey = @"Software\Raldevan\raldevan.Assistant";

    /// <summary>
    /// Null until Start has run.
    /// </summary>
    public static IServiceProvider? ServiceProvider { get; private set; }

    [STAThread]
    public static void Main()
    {
        // Must come before any form is created, including the forms the host builds below.
        ApplicationConfiguration.Initialize();
        // The login service posts navigation to the UI thread through this context.
        SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());

        // BuildHost captures the context set just above. LoginService then holds it for as long as
        // the program runs.
        using var host = BuildHost(LoadEnvironment(), SynchronizationContext.Current);
        Start(host);

        var loginForm = host.Services.GetRequiredService<LoginForm>();
        // Mono.Runtime is a type only Mono defines, so this is non-null only under Mono.
        if (Type.GetType("Mono.Runtime") == null)
        {
            // The loop ends when the login form closes.
            Application.Run(loginForm);
        }
        else
        {
            // Under Mono a loop without a main form: its end then reaches it even after the forms
            // are gone (see Navigator.ShowModal).
            loginForm.Show();
            Application.Run();
        }

        // Runs only after the message loop has ended, so nothing can post to the UI any more.
        Stop(host);
    }

    /// <summary>
    /// The environment the HKCU value names ("dev"), else production.
    /// </summary>
    public static RaldevanEnvironment LoadEnvironment()
    {
        var json = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, EnvironmentsFileName));
        // IncludeFields lets public fields bind as well as properties. A document that is just
        // null gives a NullReferenceException here.
        var environments = JsonSerializer.Deserialize<AppEnvironments>(json, new JsonSerializerOptions { IncludeFields = true })!.Environments;
        // OpenSubKey returns null when the key is missing, which gives production.
        using var key = Registry.CurrentUser.OpenSubKey(SettingsKey);
        // The match is exact and case-sensitive: "Dev", a missing value or a non-string value all
        // give production.
        return key?.GetValue("Environment") as string == "dev" ? environments.Dev : environments.Prd;
    }

    public static IHost BuildHost(RaldevanEnvironment environment, SynchronizationContext? uiContext)
    {
        // Nothing is created here. Singletons are built on first resolve, which Start drives.
        return new HostBuilder().ConfigureServices(services =>
        {
            services.AddSingleton<IRaldevanEnvironment>(environment);
            services.AddSingleton<IVersionInformation, VersionInformation>();
            services.AddSingleton<LogManager>();
            // One LogManager behind both interfaces. Registering each interface with its own type
            // would create two log managers.
            services.AddSingleton<ILogger>(sp => sp.GetRequiredService<LogManager>());
            services.AddSingleton<ILogManager>(sp => sp.GetRequiredService<LogManager>());
            services.AddSingleton<FeatureManager>();
            services.AddSingleton<IFeatureManager>(sp => sp.GetRequiredService<FeatureManager>());
            services.AddSingleton<IWin32Api, Win32Api>();
            services.AddSingleton<ISentryNativeService, SentryNativeService>();
            // The factory fixes which constructor arguments StaThreadManager gets.
            services.AddSingleton<IStaThreadManager>(sp => new StaThreadManager(sp.GetRequiredService<ILogger>(),
                sp.GetRequiredService<IFeatureManager>(), sp.GetRequiredService<ISentryNativeService>()));
            services.AddSingleton<IWatchDogService, WatchDogService>();
            services.AddSingleton<INotificationsManager, NotificationsManager>();
            services.AddSingleton<ISystemTimeProvider, SystemTimeProvider>();
            // Auth0Client reads the environment from the status manager when it is created.
            services.AddSingleton(sp =>
            {
                // ActivatorUtilities fills the constructor from the container. The environment is
                // set before the instance is handed to anyone.
                var statusManager = ActivatorUtilities.CreateInstance<StatusManager>(sp);
                statusManager.RaldevanEnvironment = environment;
                return statusManager;
            });
            services.AddSingleton<IStatusManager>(sp => sp.GetRequiredService<StatusManager>());
            services.AddSingleton<ITokenVault, TokenVault>();
            services.AddSingleton<IAuth0Client, Auth0Client>();
            services.AddSingleton<INetworkPolicy, NetworkPolicy>();
            services.AddSingleton<INetworkManager, NetworkManager>();
            services.AddSingleton<IConfigServiceClient, ConfigServiceClient>();
            services.AddSingleton<ConfigServiceProvider>();
            services.AddSingleton<IConfigServiceProvider>(sp => sp.GetRequiredService<ConfigServiceProvider>());
            services.AddSingleton<LaunchDarklyProvider>();
            services.AddSingleton<LocalFileProvider>();
            services.AddSingleton(sp =>
            {
                // The default environment is set before anything can read the database.
                var localDatabase = ActivatorUtilities.CreateInstance<LocalDatabase>(sp);
                localDatabase.SetDefaultEnvironment(environment);
                return localDatabase;
            });
            services.AddSingleton<ILocalDatabase>(sp => sp.GetRequiredService<LocalDatabase>());
            services.AddSingleton<IMixpanelManager, MixpanelManager>();
            services.AddSingleton<IExceptionFilter, SentryExceptionFilter>();
            // Built now, with the UI context passed in. That context is null if the caller has
            // none.
            services.AddSingleton<ILoginService>(new LoginService(uiContext));
            services.AddSingleton<ISentryConnectivityService, SentryConnectivityService>();
            services.AddSingleton<IUserManager, UserManager>();
            services.AddSingleton<IAssistantServiceManager, AssistantServiceManager>();
            services.AddSingleton<ICaptureManager, CaptureManager.CaptureManager>();
            services.AddSingleton<IInstallManager, InstallManager>();
            services.AddSingleton<IFormsApplicationLifetime, FormsApplicationLifetime>();
            // Takes the environment directly rather than through IRaldevanEnvironment.
            services.AddSingleton<ITelemetryManager>(sp => new TelemetryManager(sp.GetRequiredService<ILogger>(), sp.GetRequiredService<IFeatureManager>(), environment));
            services.AddSingleton<ISystemMetricsCollector, SystemMetricsCollector>();
            services.AddSingleton<IScreenReaderNotifier, ScreenReaderNotifier>();
            // The same StatusManager instance the other services get is the one the host starts
            // and stops.
            services.AddHostedService(sp => sp.GetRequiredService<StatusManager>());
            // Hosted services are resolved when the host starts. That is after Start has
            // registered the providers, so AlwaysRestart is read then, once.
            services.AddHostedService(sp => new MonitorHostService(sp.GetRequiredService<ILogger>(), sp.GetRequiredService<IFeatureManager>(),
                alwaysRestart: sp.GetRequiredService<IFeatureManager>().GetFlag(FeatureCatalog.Monitor.RecoveryConfig).AlwaysRestart));
            // Singleton forms are the same instance each time they are shown. The transient forms
            // below are new on every resolve.
            services.AddSingleton<LoginForm>();
            services.AddSingleton(sp =>
            {
                var loggedInForm = ActivatorUtilities.CreateInstance<LoggedInForm>(sp);
                loggedInForm.SetDefaultEnvironment(environment);
                return loggedInForm;
            });
            services.AddTransient<AboutBoxForm>();
            services.AddTransient<PreflightChecksForm>();
            services.AddTransient<WebDebugWindow>();
            services.AddSingleton<Navigator>();
        }).Build();
    }

    /// <summary>
    /// Joins what the constructors can't (the sign-in cycle, the providers, the log's status
    /// manager) and sets the background services going.
    /// </summary>
    public static void Start(IHost host)
    {
        // Published first, so code that reaches ServiceProvider during startup finds it.
        var services = ServiceProvider = host.Services;
        var environment = services.GetRequiredService<IRaldevanEnvironment>();
        var featureManager = services.GetRequiredService<FeatureManager>();
        var logManager = services.GetRequiredService<LogManager>();
        // The log manager gets its status manager before Initialize.
        logManager.SetStatusManager(services.GetRequiredService<IStatusManager>());
        logManager.Initialize(featureManager);
        TaskbarList.SetLogger(logManager);

        // Must be initialized before it is registered and before the host starts.
        services.GetRequiredService<ConfigServiceProvider>().Initialize(services.GetRequiredService<IUserManager>(),
            services.GetRequiredService<IAuth0Client>(), environment, featureManager, services.GetRequiredService<INetworkManager>());
        // Registered before StartAsync because hosted services read flags when they are created.
        featureManager.RegisterFeatureProvider(services.GetRequiredService<ConfigServiceProvider>());
        featureManager.RegisterFeatureProvider(services.GetRequiredService<LaunchDarklyProvider>());
        featureManager.RegisterFeatureProvider(services.GetRequiredService<LocalFileProvider>());
        services.GetRequiredService<IInstallManager>().SetDefaultEnvironment(environment);

        services.GetRequiredService<ISentryNativeService>().Initialize();
        // Resolved only so the telemetry manager exists from here on; the instance is not kept.
        services.GetRequiredService<ITelemetryManager>();
        // Subscribes before any hosted service can raise navigation.
        services.GetRequiredService<Navigator>().Subscribe();
        // Blocks the UI thread until every hosted service has started.
        host.StartAsync().GetAwaiter().GetResult();
        // The watchdog starts only after all hosted services are up.
        services.GetRequiredService<IWatchDogService>().Start();
    }

    public static void Stop(IHost host)
    {
        // Stopped first, so it isn't running while the services stop.
        host.Services.GetRequiredService<IWatchDogService>().Stop();
        // Not awaited, so that under Mono the loop below can pump while stopping goes on.
        var stopping = host.StopAsync();
        // Under Mono the STA threads' posted work runs on this thread (see StaThreadManager), whose
        // message loop has ended: it pumps until the host has stopped.
        while (Type.GetType("Mono.Runtime") != null && !stopping.Wait(10))
        {
            // Checks every 10 ms and pumps messages in between.
            Application.DoEvents();
        }

        // Rethrows any failure from stopping. Outside Mono this is where the wait happens.
        stopping.GetAwaiter().GetResult();
        // The database closes only after the hosted services are down, and the log shuts down last
        // so everything before it can still log.
        host.Services.GetRequiredService<LocalDatabase>().Disconnect();
        host.Services.GetRequiredService<LogManager>().Shutdown();
    }
}
