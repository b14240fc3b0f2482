// Stand-in for the sign-in authority, the configuration service and the assistant service, which
// can't be had here: the command line that starts them (see StandInServer).
using Newtonsoft.Json;

namespace StandInServices
{
    /// <summary>
    /// standin.settings.json beside the program gives port, data folder and token lifetime;
    /// --port N and --data DIR override the first two. Serves until Enter or Ctrl+C.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            var settingsFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "standin.settings.json");
            var settings = File.Exists(settingsFile)
                ? JsonConvert.DeserializeObject<StandInSettings>(File.ReadAllText(settingsFile)) ?? new StandInSettings()
                : new StandInSettings();
            var dataFolder = Path.Combine(Path.GetDirectoryName(settingsFile)!, settings.DataFolder);

            for (var i = 0; i + 1 < args.Length; i += 2)
            {
                switch (args[i])
                {
                    case "--port":
                        settings.Port = int.Parse(args[i + 1]);
                        break;
                    case "--data":
                        dataFolder = Path.GetFullPath(args[i + 1]);
                        break;
                    default:
                        Console.Error.WriteLine($"Unknown option '{args[i]}'. Options: --port N, --data DIR");
                        return 2;
                }
            }

            using var server = new StandInServer(settings.Port, dataFolder, settings.AccessTokenLifetimeSeconds) { Log = Console.WriteLine };
            server.Start();

            Console.WriteLine($"Stand-in services on {server.BaseUri} (data: {server.DataFolder})");
            Console.WriteLine($"  Auth0Authority          {server.BaseUri}");
            Console.WriteLine($"  ConfigServiceEndpoint   {server.ConfigServiceEndpoint}");
            Console.WriteLine($"  AssistantServiceBaseUrl {server.AssistantServiceBaseUrl}");
            Console.WriteLine($"  ExchangeServiceBaseUrl  {server.ExchangeServiceBaseUrl}");
            Console.WriteLine($"  LaunchDarklyRelay       {server.LaunchDarklyRelay}");
            Console.WriteLine("Press Enter or Ctrl+C to stop.");

            using var stop = new ManualResetEventSlim();
            Console.CancelKeyPress += (_, e) =>
            {
                e.Cancel = true;
                stop.Set();
            };
            new Thread(() =>
            {
                // Without a console (stdin closed) ReadLine returns null at once: then only Ctrl+C stops.
                if (Console.ReadLine() != null)
                {
                    stop.Set();
                }
            }) { IsBackground = true }.Start();

            stop.Wait();
            return 0;
        }
    }

    /// <summary>
    /// standin.settings.json.
    /// </summary>
    public sealed class StandInSettings
    {
        public int Port { get; set; } = 5080;
        public string DataFolder { get; set; } = "data";
        public int AccessTokenLifetimeSeconds { get; set; } = 3600;
    }
}
