/*
 * Detects a hung main window of the running process and restarts the application. Start launches a
 * background loop, gated by feature flags, a debugger check and a watching flag. The loop polls
 * the window at a flag-defined interval. Stop ends the loop through the shared flag and the
 * cancellation token.
 */
using System.Diagnostics;
using Raldevan.Base.Interfaces;
using static Raldevan.Shared.Configuration.FeatureManager.FeatureCatalog;
using Raldevan.Interfaces;
using Raldevan.Interop;
using Serilog;
using ILogger = Raldevan.Base.Interfaces.ILogger;
using Monitor = Raldevan.Shared.Configuration.FeatureManager.FeatureCatalog.Monitor;

namespace Raldevan.Shared.WatchDog
{
    public class WatchDogService : IWatchDogService
    {
        private readonly ILogger _logger;
        private readonly IFeatureManager _featureManager;
        private readonly IWin32Api _win32Api;
        private CancellationTokenSource _cancellationTokenSource;
        /// <summary>
        /// Read by the background loop and written by Start and Stop; it stops a second Start from
        /// launching another loop.
        /// </summary>
        private bool _watching;

        public WatchDogService(ILogger logger, IFeatureManager featureManager, IWin32Api win32Api)
        {
            _logger = logger;
            _featureManager = featureManager;
            _win32Api = win32Api;
        }

        public void Start()
        {
            // The watchdog stays off whenever Monitor.Enabled is set, whatever the EnableWatchDog
            // flag says.
            if (MonitorEnabled)
                return;

            if (!EnableWatchDog || Debugger.IsAttached)
                return;

            if (_watching)
                return;  
        
            _watching = true;
            _cancellationTokenSource = new CancellationTokenSource();

            var processToWatch = Process.GetCurrentProcess();

            // Runs the loop in the background without awaiting it, so Start returns at once.
            Task.Run(() => WatchAsync(processToWatch, _cancellationTokenSource.Token));
        }

        public void Stop()
        {
            _watching = false;
            // Cancel interrupts a pending Task.Delay, which ends the loop through
            // OperationCanceledException.
            _cancellationTokenSource?.Cancel();
            _cancellationTokenSource?.Dispose();
            _cancellationTokenSource = null;
        }

        private async Task WatchAsync(Process processToWatch, CancellationToken cancellationToken)
        {
            try
            {
                while (_watching && !cancellationToken.IsCancellationRequested)
                {
                    if (processToWatch.HasExited) break;

                    var hWnd = processToWatch.MainWindowHandle;
                    // A zero handle means the process has no main window yet, so the hang check is
                    // skipped for that round.
                    if (hWnd != IntPtr.Zero && _win32Api.HungAppWindow(hWnd))
                    {
                        _logger.Error("Application hanging, terminating for recovery restart");

                        // Dispose and flush Serilog (or other logging) 
                        await Task.Run(Log.CloseAndFlush);
                        Log.CloseAndFlush();

                        // Starts a new instance of the application; Exit then ends this one so
                        // that the hung process does not linger.
                        System.Windows.Forms.Application.Restart();
                        System.Environment.Exit(0); // Immediate exit
                    }
                    // The interval is re-read each round; a flag of 10 gives a 10000 ms wait.
                    await Task.Delay(WatchDogIntervalInSeconds * 1000, cancellationToken);
                }
            }
            catch (OperationCanceledException)
            {
                // Task has been cancelled
            }
            catch (Exception ex)
            {
                _logger.Debug("Unexpected error in WatchDog loop", ex);
            }
        }

        private bool EnableWatchDog
            => _featureManager.GetFlag(Feature.EnableWatchDog);

        private int WatchDogIntervalInSeconds
            => _featureManager.GetFlag(Timing.WatchDogIntervalInSeconds);

        private bool MonitorEnabled
            => _featureManager.GetFlag(Monitor.Enabled);
    }
}
