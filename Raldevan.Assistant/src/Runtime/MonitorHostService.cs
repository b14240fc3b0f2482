/*
 * Runs a separate monitor executable as a child process for the life of this host and, when asked,
 * restarts it after it exits. ExecuteAsync reads the feature flags, waits either a recovery
 * backoff (when the command line carries /recovery) or the configured startup delay, starts the
 * process, and with alwaysRestart loops in SuperviseMonitor, restarting after each exit until a
 * per-minute restart budget runs out. The child receives environment variables naming this
 * executable, a relaunch command line with /recovery /attempt=N+1, this process id and a named
 * event. A later change of the enabled flag starts or stops the child. StopAsync signals the
 * event, kills the process tree if it is still running and releases the handles.
 */
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Text;
using Raldevan.Base.Interfaces;
using Raldevan.Interfaces;
using Raldevan.Base.Extensions;
using Raldevan.Base.Models;
using Raldevan.Shared.Configuration.FeatureManager;

namespace Raldevan.Assistant.Runtime;

using Microsoft.Extensions.Hosting;
using Environment = System.Environment;

/// <summary>
/// Holds one monitor child at a time in _monitorProcess; the supervision loop, the flag-change
/// handler and StopAsync all read and swap that field, and _isSupervising is the switch that lets
/// the last two end the loop.
/// </summary>
public sealed class MonitorHostService : BackgroundService
{
    private readonly ILogger _logger;
    private readonly IFeatureManager _featureManager;
    private readonly string _monitorExePath;
    private readonly string _monitorArgs;
    private readonly bool _alwaysRestart;
    private readonly TimeSpan _restartBackoff;
    private readonly Func<string, string, Process?> _startProcess;
    private Process? _monitorProcess;
    /// <summary>
    /// Null when the named event could not be created; every Set and Dispose goes through ?. so
    /// stopping still falls through to killing the process.
    /// </summary>
    private readonly EventWaitHandle? _gracefulEvent;
    private readonly string _gracefulEventName;
    private CancellationToken _serviceCancellationToken;
    private bool _isSupervising;
    /// <summary>
    /// Null until the first FeatureFlagsReady event, which only records the baseline; later events
    /// act only when the value differs from it.
    /// </summary>
    private bool? _previousMonitorEnabled;
    private const string RestartMutexName = "Raldevan-Assistant";
    private const int RestartBudgetWindowMinutes = 1;
    private const int MaxRestartsInBudget = 5;
    /// <summary>
    /// Times of supervised restarts; TrimRestartBudget drops entries older than
    /// RestartBudgetWindowMinutes, and both are used only under _restartLock.
    /// </summary>
    private readonly Queue<DateTimeOffset> _restartTimestamps = new();
    private readonly object _restartLock = new();

    public MonitorHostService(ILogger logger, IFeatureManager featureManager, string? monitorExePath = null, string? monitorArgs = null,
        bool alwaysRestart = false, TimeSpan? restartBackoff = null, Func<string, string, Process?>? startProcess = null)
    {
        _logger = logger;
        _featureManager = featureManager;
        // Defaults to the executable beside this application's base directory; a null monitorArgs
        // becomes an empty argument string.
        _monitorExePath = monitorExePath ?? Path.Combine(AppContext.BaseDirectory, "Raldevan.Monitor.exe");
        _monitorArgs = monitorArgs ?? string.Empty;
        _alwaysRestart = alwaysRestart;
        _restartBackoff = restartBackoff ?? TimeSpan.FromSeconds(2);
        // A supplied startProcess delegate replaces DefaultStartProcess entirely, so it also
        // bypasses the environment variables that method sets.
        _startProcess = startProcess ?? DefaultStartProcess;

        var parentPid = Process.GetCurrentProcess().Id;
        // The name embeds this process id so separate instances each get their own event; the same
        // name goes to the monitor in RALDEVAN_GRACEFUL_EVENT.
        _gracefulEventName = $"Raldevan.Assistant.Graceful.{parentPid}";
        try
        {
            // Manual reset and initially unsignaled: once StopAsync or StopMonitorImmediate sets
            // it, it stays set until disposed.
            _gracefulEvent = new EventWaitHandle(false, EventResetMode.ManualReset, _gracefulEventName);
        }
        catch (Exception ex)
        {
            _logger.Error($"Failed to create graceful event handle '{_gracefulEventName}'", ex);
        }

        // Removed only in StopAsync, so the flag handler can start the monitor later even when
        // ExecuteAsync returned early because the flag was off.
        _featureManager.FeatureFlagsReady += OnFeatureFlagsReady;
    }

    protected override async Task ExecuteAsync(CancellationToken stoppingToken)
    {
        // Kept so the flag handler can start supervision on the same token when the monitor is
        // enabled later.
        _serviceCancellationToken = stoppingToken;

        if (!MonitorEnabled)
        {
            _logger.Info("Monitor is disabled via feature flag; skipping startup");
            return;
        }

        // The recovery switch comes from the relaunch arguments the watchdog receives in
        // RALDEVAN_RESTART_ARGS.
        var isRecovery = Environment.CommandLine.Contains("/recovery", StringComparison.OrdinalIgnoreCase);

        if (isRecovery)
        {
            // A false result means the attempt limit is reached; a cancelled delay returns true,
            // and the token check below keeps the monitor from starting.
            if (!await HandleRecoveryMode(stoppingToken))
            {
                return;
            }
        }
        else if (StartupDelaySeconds > 0)
        {
            // Plain launches wait the configured startup delay; recovery launches use only the
            // backoff instead.
            await HandleInitialStartupDelay(stoppingToken);
        }

        if (!stoppingToken.IsCancellationRequested)
        {
            // The initial start is not counted against the restart budget; only restarts from the
            // supervision loop are.
            StartMonitor(recordRestart: false);
            
            // Supervision follows the constructor's alwaysRestart argument, not the AlwaysRestart
            // value in the recovery configuration, which only reaches the child as
            // RALDEVAN_ALWAYS_RESTART.
            if (_alwaysRestart)
            {
                _isSupervising = true;
                await SuperviseMonitor(stoppingToken);
            }
        }
    }

    /// <summary>
    /// False when the monitor is not to be started: the attempts are used up.
    /// </summary>
    private async Task<bool> HandleRecoveryMode(CancellationToken stoppingToken)
    {
        var attemptNumber = ParseRecoveryAttemptFromCommandLine();
        var unlimitedAttempts = UnlimitedRecoveryAttempts;
        var maxAttempts = MaxRecoveryAttempts;
        
        // Example with MaxRecoveryAttempts 3: attempts 0, 1 and 2 proceed and attempt 3 stops. A
        // configured 0 means unlimited; a negative value becomes 0 here without being unlimited,
        // so every attempt, even 0, stops.
        if (!unlimitedAttempts && attemptNumber >= maxAttempts)
        {
            _logger.Error($"Maximum recovery attempts ({maxAttempts}) exceeded (attempt {attemptNumber}). Monitor will not be started.");
            return false;
        }
        
        var delay = CalculateRecoveryBackoffDelay(attemptNumber);
        var attemptInfo = unlimitedAttempts ? $"attempt {attemptNumber}" : $"attempt {attemptNumber}/{maxAttempts}";
        _logger.Info($"Application started in recovery mode ({attemptInfo}); delaying Monitor startup by {delay.TotalSeconds:F0} seconds");
        
        try
        {
            // Cancellation ends the wait early and is only logged.
            await Task.Delay(delay, stoppingToken).ConfigureAwait(false);
        }
        catch (OperationCanceledException)
        {
            _logger.Info("Monitor startup cancelled during recovery delay");
            return true;
        }
        
        _logger.Info("Recovery delay completed; starting Monitor");
        return true;
    }

    private async Task HandleInitialStartupDelay(CancellationToken stoppingToken)
    {
        var delay = TimeSpan.FromSeconds(StartupDelaySeconds);
        _logger.Info($"Monitor initial startup delay: {delay.TotalSeconds:F1} seconds");
        
        try
        {
            // A cancelled delay is swallowed; ExecuteAsync then sees the token and does not start
            // the monitor.
            await Task.Delay(delay, stoppingToken).ConfigureAwait(false);
        }
        catch (OperationCanceledException)
        {
            _logger.Info("Monitor startup delay cancelled");
        }
    }

    private async Task SuperviseMonitor(CancellationToken stoppingToken)
    {
        // StopAsync and a flag change to disabled each clear _isSupervising before killing the
        // process, so the exit that wakes WaitForExitAsync leads to a break rather than a restart.
        while (!stoppingToken.IsCancellationRequested && _isSupervising)
        {
            // Null means the last start returned no process or a stop cleared the field. When the
            // executable file does not exist, StartMonitor returns without touching the field, so
            // the old exited process stays here and the loop retries every backoff until the
            // budget is exceeded.
            if (_monitorProcess is null) break;
            
            try
            {
                bool hasExited;
                // HasExited throws when the Process object has no associated process; that case
                // counts as exited so the loop goes on to restart.
                try { hasExited = _monitorProcess.HasExited; }
                catch { hasExited = true; }
                
                if (!hasExited)
                {
                    await _monitorProcess.WaitForExitAsync(stoppingToken).ConfigureAwait(false);
                }
            }
            catch (TaskCanceledException)
            {
                break;
            }
            catch (Exception ex)
            {
                _logger.Error($"Error waiting for Monitor process exit (Pid={GetSafeProcessId(_monitorProcess)})", ex);
                break;
            }
            
            // Re-checked after the wait because cancellation or a stop may have happened while
            // waiting.
            if (stoppingToken.IsCancellationRequested || !_isSupervising) break;

            // Example with unlimited attempts: the budget is 5 restarts in the last minute, so if
            // exits come quickly with the default 2 s backoff, the sixth exit within a minute ends
            // supervision. Otherwise the limit is MaxRecoveryAttempts.
            if (IsRestartBudgetExceeded())
            {
                _logger.Warn("Monitor restart budget exceeded; will not attempt further restarts");
                break;
            }

            _logger.Warn($"Monitor process exited; restarting in {_restartBackoff} (Pid={GetSafeProcessId(_monitorProcess)})");
            try
            {
                await Task.Delay(_restartBackoff, stoppingToken).ConfigureAwait(false);
            }
            catch (OperationCanceledException)
            {
                break;
            }
            // Checked again after the backoff since a flag change or StopAsync can clear the flag
            // during the delay.
            if (!_isSupervising) break;
            StartMonitor(recordRestart: true);
        }
    }

    public override async Task StopAsync(CancellationToken cancellationToken)
    {
        // Supervision is turned off and the flag handler unsubscribed before the process is
        // touched, so neither the loop nor a flag change can start a new monitor while this one is
        // being killed.
        _isSupervising = false;
        
        _featureManager.FeatureFlagsReady -= OnFeatureFlagsReady;
        
        // Swapped out first so the supervision loop and StopMonitorImmediate see null and do not
        // act on the same process.
        var monitorProcess = _monitorProcess;
        _monitorProcess = null;
        
        if (monitorProcess is null)
        {
            await base.StopAsync(cancellationToken).ConfigureAwait(false);
            return;
        }
        
        Exception? exception = null;
        try
        {
            _logger.Info($"Stopping Monitor (Pid={GetSafeProcessId(monitorProcess)})");

            // The named event is set before HasExited is checked; a child that has already exited
            // by then is left alone, otherwise its whole process tree is killed.
            try { _gracefulEvent?.Set(); }
            catch (Exception ex)
            {
                _logger.Warn($"Failed to signal graceful event '{_gracefulEventName}'", ex);
            }

            if (!monitorProcess.HasExited)
            {
                _logger.Warn($"Monitor did not exit gracefully; killing (Pid={GetSafeProcessId(monitorProcess)})");
                try
                {
                    monitorProcess.Kill(entireProcessTree: true);
                }
                catch (Exception ex)
                {
                    _logger.Warn($"Error killing Monitor process (Pid={GetSafeProcessId(monitorProcess)})", ex);
                }
            }
        }
        catch (Exception ex)
        {
            // Held so the process and event are still disposed and base.StopAsync still runs
            // before the exception is rethrown.
            exception = ex;
        }
        
        try
        {
            monitorProcess.Dispose();
        }
        catch (Exception ex)
        {
            _logger.Warn($"Failed to dispose Monitor process (Pid={GetSafeProcessId(monitorProcess)})", ex);
        }

        try { _gracefulEvent?.Dispose(); }
        catch (Exception ex)
        {
            _logger.Warn($"Failed to dispose graceful event '{_gracefulEventName}'", ex);
        }
        
        await base.StopAsync(cancellationToken).ConfigureAwait(false);
        
        if (exception != null)
        {
            // Rethrows with the original stack trace preserved.
            ExceptionDispatchInfo.Capture(exception).Throw();
        }
    }

    private void OnFeatureFlagsReady(object? sender, IList<IFeatureSignInResult> results)
    {
        try
        {
            var currentEnabled = MonitorEnabled;
            // Only a real change acts: the first event stores the baseline at the end without
            // starting or stopping anything, and repeated events with the same value do nothing.
            if (_previousMonitorEnabled.HasValue && _previousMonitorEnabled.Value != currentEnabled)
            {
                _logger.Info($"Monitor enabled flag changed from {_previousMonitorEnabled.Value} to {currentEnabled}");
                
                if (currentEnabled)
                {
                    if (!_previousMonitorEnabled.Value)
                    {
                        _logger.Info("Starting Monitor due to flag change");
                        StartMonitor(recordRestart: false);
                        
                        // Started only when no loop is running, so SuperviseMonitor is never
                        // doubled; the task uses the token saved by ExecuteAsync and its errors go
                        // to the logger.
                        if (_alwaysRestart && !_isSupervising && !_serviceCancellationToken.IsCancellationRequested)
                        {
                            Task.Run(async () =>
                            {
                                _isSupervising = true;
                                await SuperviseMonitor(_serviceCancellationToken);
                            }, _serviceCancellationToken).FireAndForget(_logger);
                        }
                    }
                }
                else
                {
                    if (_previousMonitorEnabled.Value)
                    {
                        _logger.Info("Stopping Monitor due to flag change");
                        // Cleared before the kill so a running SuperviseMonitor wakes from the
                        // exit and breaks instead of restarting.
                        _isSupervising = false;
                        StopMonitorImmediate();
                    }
                }
            }
            // Stored even when nothing changed, so the next event compares against the latest
            // value.
            _previousMonitorEnabled = currentEnabled;
        }
        catch (Exception ex)
        {
            _logger.Error("Failed to handle monitor-enabled flag change", ex);
        }
    }

    private void StopMonitorImmediate()
    {
        // Same swap-to-null as StopAsync, but the graceful event and the base service stay alive
        // so a later flag change can start the monitor again.
        var proc = _monitorProcess;
        _monitorProcess = null;
        if (proc is null) return;

        try
        {
            _logger.Info($"Stopping Monitor immediately (Pid={GetSafeProcessId(proc)})");

            try { _gracefulEvent?.Set(); }
            catch (Exception ex)
            {
                _logger.Warn($"Failed to signal graceful event '{_gracefulEventName}'", ex);
            }

            if (!proc.HasExited)
            {
                try
                {
                    proc.Kill(entireProcessTree: true);
                }
                catch (Exception ex)
                {
                    _logger.Warn($"Error killing Monitor process (Pid={GetSafeProcessId(proc)})", ex);
                }
            }

            // Inside the try, so a throwing Dispose is logged as a failed stop.
            proc.Dispose();
        }
        catch (Exception ex)
        {
            _logger.Error($"Failed to stop Monitor process (Pid={GetSafeProcessId(proc)})", ex);
        }
    }

    private void StartMonitor(bool recordRestart = false)
    {
        // Counted before the executable check and the start, so failed restarts use up the budget
        // too.
        if (recordRestart)
        {
            lock (_restartLock)
            {
                _restartTimestamps.Enqueue(DateTimeOffset.UtcNow);
                TrimRestartBudget();
            }
        }

        if (!File.Exists(_monitorExePath))
        {
            _logger.Error($"Monitor executable not found at {_monitorExePath}");
            return;
        }

        // The returned process becomes current even when it has already exited, so
        // LogImmediateExit can read its exit details and SuperviseMonitor sees it as exited.
        _monitorProcess = _startProcess(_monitorExePath, _monitorArgs);
        if (_monitorProcess is null || _monitorProcess.HasExited)
        {
            LogImmediateExit(_monitorProcess);
            _logger.Error("Failed to start Monitor");
            return;
        }

        _logger.Info($"Monitor started (Pid={GetSafeProcessId(_monitorProcess)}, Path={_monitorExePath})");
    }

    private void LogImmediateExit(Process? process)
    {
        if (process is null) return;
        try
        {
            // If any of these reads throws, the catch logs a shorter message. Example: started
            // 10:00:00.100 and exited 10:00:00.350 gives 250ms.
            var exitCode = process.ExitCode;
            var processName = process.ProcessName;
            var start = process.StartTime;
            var exit = process.ExitTime;
            var duration = exit - start;
            _logger.Error($"Monitor exited immediately after {duration.TotalMilliseconds:F0}ms (" +
                          $"Process={processName}, Code={exitCode}, Started={start:HH:mm:ss.fff}, Exited={exit:HH:mm:ss.fff})");
        }
        catch (Exception ex)
        {
            _logger.Error($"Monitor exited immediately (Code={process.ExitCode})", ex);
        }
    }

    private bool IsRestartBudgetExceeded()
    {
        lock (_restartLock)
        {
            TrimRestartBudget();
            // Under unlimited recovery the fixed MaxRestartsInBudget applies; otherwise the
            // configured attempt limit is reused as the per-minute restart count.
            var maxAttempts = UnlimitedRecoveryAttempts ? MaxRestartsInBudget : MaxRecoveryAttempts;
            return _restartTimestamps.Count >= maxAttempts;
        }
    }

    private void TrimRestartBudget()
    {
        // Example: at 10:05:30 the cutoff is 10:04:30 and earlier entries leave from the front;
        // the queue stays in time order because entries are only enqueued with the current time.
        var cutoff = DateTimeOffset.UtcNow - TimeSpan.FromMinutes(RestartBudgetWindowMinutes);
        while (_restartTimestamps.Count > 0 && _restartTimestamps.Peek() < cutoff)
        {
            _restartTimestamps.Dequeue();
        }
    }

    private static int GetSafeProcessId(Process? process)
    {
        // Id throws InvalidOperationException when no process is associated; 0 then stands in the
        // log text.
        try { return process?.Id ?? 0; } catch (InvalidOperationException) { return 0; }
    }

    private static string? QuoteIfNeeded(string? s)
    {
        // Example: C:\My App\a.exe becomes "C:\My App\a.exe"; a value already wrapped in quotes or
        // without a space is returned unchanged, as are null and empty.
        if (string.IsNullOrEmpty(s)) return s;
        if (!s.Contains(' ')) return s;
        if (s.StartsWith("\"") && s.EndsWith("\"")) return s;
        return "\"" + s + "\"";
    }

    private Process? DefaultStartProcess(string file, string args)
    {
        // The environment is filled in before the start because ProcessStartInfo.Environment is
        // applied to the child only when it starts.
        var psi = CreateProcessStartInfo(file, args);
        ConfigureMonitorEnvironment(psi);
        try
        {
            // Start failures are logged and turned into null, which StartMonitor reports as a
            // failed start.
            return Process.Start(psi);
        }
        catch (Exception ex)
        {
            _logger.Error($"Failed to start Monitor at {file}", ex);
            return null;
        }
    }

    private ProcessStartInfo CreateProcessStartInfo(string fileName, string arguments)
    {
        // UseShellExecute must stay false, since a start with shell execute and a modified
        // Environment throws and the RALDEVAN variables are set on this start info. The working
        // directory is the application base directory, not the current one.
        return new ProcessStartInfo
        {
            FileName = fileName,
            Arguments = arguments,
            UseShellExecute = false,
            CreateNoWindow = true,
            WindowStyle = ProcessWindowStyle.Hidden,
            WorkingDirectory = AppContext.BaseDirectory
        };
    }

    private void ConfigureMonitorEnvironment(ProcessStartInfo psi)
    {
        // Falls back to the main module path and then to an empty string when the process path is
        // unknown.
        var originExe = Environment.ProcessPath ?? Process.GetCurrentProcess().MainModule?.FileName ?? string.Empty;
        // Skips the executable path and re-quotes each argument that contains a space so the
        // string can be split again later.
        var originArgs = string.Join(" ", Environment.GetCommandLineArgs()
            .Skip(1)
            .Select(QuoteIfNeeded));
        var parentPid = Process.GetCurrentProcess().Id.ToString();

        var currentAttempt = ParseRecoveryAttemptFromCommandLine();
        var nextAttempt = currentAttempt + 1;

        // Example: arguments --x /recovery /attempt=2 give attempt 2, clean arguments --x and
        // restart arguments --x /recovery /attempt=3; with no arguments at all they are /recovery
        // /attempt=1.
        var cleanArgs = RemoveRecoveryArguments(originArgs);
        var restartArgs = string.IsNullOrEmpty(cleanArgs)
            ? $"/recovery /attempt={nextAttempt}"
            : $"{cleanArgs} /recovery /attempt={nextAttempt}";

        psi.Environment["RALDEVAN_ORIGIN_EXE"] = originExe;
        psi.Environment["RALDEVAN_ORIGIN_ARGS"] = originArgs;
        psi.Environment["RALDEVAN_RESTART_EXE"] = originExe;
        psi.Environment["RALDEVAN_RESTART_ARGS"] = restartArgs;
        psi.Environment["RALDEVAN_PARENT_PID"] = parentPid;
        psi.Environment["RALDEVAN_GRACEFUL_EVENT"] = _gracefulEventName;
        psi.Environment["RALDEVAN_RESTART_MUTEX"] = RestartMutexName;
        // Lowercase true or false, taken from the recovery configuration rather than the
        // constructor's alwaysRestart.
        psi.Environment["RALDEVAN_ALWAYS_RESTART"] = AlwaysRestart.ToString().ToLowerInvariant();

        try
        {
            // When hang-kill is off, none of the four hang-kill variables are set.
            if (!ParentHangKillEnabled)
                return;

            psi.Environment["RALDEVAN_PARENT_HANG_KILL_ENABLE"] = "true";
            // The properties already floor these values and the clamps then bound them: an
            // interval of 20000 becomes 15000, and a hung time of 2000 passes the 1000 floor but
            // is raised to 5000 here.
            psi.Environment["RALDEVAN_PARENT_HANG_KILL_INTERVAL_MS"] = Math.Clamp(ParentHangKillIntervalMs, 500, 15_000).ToString();
            psi.Environment["RALDEVAN_PARENT_HANG_KILL_HUNG_MS"] = Math.Clamp(ParentHangKillHungMs, 5_000, 600_000).ToString();
            psi.Environment["RALDEVAN_PARENT_HANG_KILL_EXIT_CODE"] = ParentHangKillExitCode.ToString();
        }
        catch (Exception ex)
        {
            _logger.Warn("Failed to configure parent hang-kill environment for Monitor", ex);
        }
    }

    private TimeSpan CalculateRecoveryBackoffDelay(int attemptNumber)
    {
        var minDelay = MinRecoveryDelaySeconds;
        var maxDelay = MaxRecoveryDelaySeconds;
        // Example with min 5 and max 60 seconds: attempts 1 to 4 wait 5, 10, 20 and 40 seconds,
        // and attempt 5 reaches 80, capped to 60. Attempt 0, from /recovery without /attempt,
        // gives a factor of 0.5, so 2.5 seconds. The exponent stops at 10, so the factor never
        // exceeds 1024.
        var exponentialDelay = Math.Pow(2.0, Math.Min(attemptNumber - 1, 10));
        var delaySeconds = Math.Min(minDelay * exponentialDelay, maxDelay);
        return TimeSpan.FromSeconds(delaySeconds);
    }

    private int ParseRecoveryAttemptFromCommandLine()
    {
        try
        {
            // Uses the split argument array, unlike ExecuteAsync, which searches the raw command
            // line for /recovery.
            var args = Environment.GetCommandLineArgs();
            return ExtractAttemptNumber(args);
        }
        catch (Exception ex)
        {
            _logger.Warn("Failed to parse recovery attempt from command line", ex);
            return 0;
        }
    }

    private static int ExtractAttemptNumber(string[] args)
    {
        // The first attempt argument wins: "/attempt=5" gives 5 from the text after the
        // nine-character prefix, "/attempt 5" reads the next argument, and an unparsable value
        // gives 0 without searching further.
        for (var i = 0; i < args.Length; i++)
        {
            var arg = args[i];
            
            if (IsAttemptWithValue(arg))
            {
                var value = arg[9..];
                return int.TryParse(value, out var num) ? num : 0;
            }
            
            if (IsAttemptFlag(arg) && i + 1 < args.Length)
            {
                return int.TryParse(args[i + 1], out var num) ? num : 0;
            }
        }
        
        return 0;
    }

    private static IEnumerable<string> FilterRecoveryArguments(IList<string> argList)
    {
        for (var i = 0; i < argList.Count; i++)
        {
            var arg = argList[i];
            
            // Drops /recovery and /attempt=N tokens case-insensitively so the relaunch line
            // carries only the new pair.
            if (IsRecoveryFlag(arg)) continue;
            if (IsAttemptWithValue(arg)) continue;
            
            // A bare /attempt is dropped together with its value only when that value is an
            // integer; otherwise /attempt itself is kept.
            if (IsAttemptFlag(arg) && IsNextArgumentAttemptValue(argList, i))
            {
                i++;
                continue;
            }
            
            yield return arg;
        }
    }

    private static bool IsRecoveryFlag(string arg) => 
        arg.Equals("/recovery", StringComparison.OrdinalIgnoreCase);

    private static bool IsAttemptWithValue(string arg) => 
        arg.StartsWith("/attempt=", StringComparison.OrdinalIgnoreCase);

    private static bool IsAttemptFlag(string arg) => 
        arg.Equals("/attempt", StringComparison.OrdinalIgnoreCase);

    private static bool IsNextArgumentAttemptValue(IList<string> argList, int currentIndex) => 
        currentIndex + 1 < argList.Count && int.TryParse(argList[currentIndex + 1], out _);

    /// <summary>
    /// Splits on unquoted spaces only and keeps the quote characters inside each token, so joining
    /// the tokens with spaces rebuilds the quoting. Example: a "b c" d gives a, "b c" and d.
    /// </summary>
    private static IList<string> ParseCommandLineArguments(string commandLine)
    {
        if (string.IsNullOrWhiteSpace(commandLine))
        {
            return Array.Empty<string>();
        }

        var arguments = new List<string>();
        var currentArg = new StringBuilder();
        var inQuotes = false;

        for (var i = 0; i < commandLine.Length; i++)
        {
            var c = commandLine[i];
            
            switch (c)
            {
                case ' ' when !inQuotes:
                    AddArgumentIfNotEmpty(arguments, currentArg);
                    // Runs of spaces yield no empty tokens.
                    SkipExtraSpaces(commandLine, ref i);
                    break;
                    
                case '"':
                    inQuotes = !inQuotes;
                    currentArg.Append(c);
                    break;
                    
                default:
                    currentArg.Append(c);
                    break;
            }
        }

        AddArgumentIfNotEmpty(arguments, currentArg);

        // Checked after the last token is added; an odd number of quotes throws, and
        // RemoveRecoveryArguments then falls back to the unfiltered string.
        if (inQuotes)
        {
            throw new ArgumentException("Unmatched quotes in command line arguments", nameof(commandLine));
        }

        return arguments;
    }

    private static void AddArgumentIfNotEmpty(ICollection<string> arguments, StringBuilder currentArg)
    {
        if (currentArg.Length <= 0) 
            return;
            
        arguments.Add(currentArg.ToString());
        currentArg.Clear();
    }

    private static void SkipExtraSpaces(string commandLine, ref int index)
    {
        // Leaves index on the last space of the run, so the loop's increment lands on the next
        // non-space character.
        while (index + 1 < commandLine.Length && commandLine[index + 1] == ' ')
        {
            index++;
        }
    }

    private string RemoveRecoveryArguments(string args)
    {
        if (string.IsNullOrEmpty(args))
            return args;

        try
        {
            var argList = ParseCommandLineArguments(args);
            var filtered = FilterRecoveryArguments(argList);
            return string.Join(" ", filtered);
        }
        catch (Exception ex)
        {
            // The original string is returned unchanged on failure, including any old /recovery
            // and /attempt tokens.
            _logger.Warn("Failed to clean recovery arguments, using original", ex);
            return args;
        }
    }
    
    /// <summary>
    /// Each property queries the feature manager on every access, so values reflect the flags at
    /// that moment rather than at construction.
    /// </summary>
    private bool MonitorEnabled => _featureManager.GetFlag<bool>(FeatureCatalog.Monitor.Enabled);
    private MonitorConfiguration RecoveryConfig => _featureManager.GetFlag<MonitorConfiguration>(FeatureCatalog.Monitor.RecoveryConfig);
    /// <summary>
    /// A configured 0 means no attempt limit.
    /// </summary>
    private bool UnlimitedRecoveryAttempts => RecoveryConfig.MaxRecoveryAttempts == 0;
    private int MaxRecoveryAttempts => Math.Max(0, RecoveryConfig.MaxRecoveryAttempts);
    /// <summary>
    /// The minimum delay is at least 1 second and the maximum at least 60 seconds, so a configured
    /// maximum under 60 is raised to 60.
    /// </summary>
    private int MinRecoveryDelaySeconds => Math.Max(1, RecoveryConfig.MinRecoveryDelaySeconds);
    private int MaxRecoveryDelaySeconds => Math.Max(60, RecoveryConfig.MaxRecoveryDelaySeconds);
    private int StartupDelaySeconds => Math.Max(0, RecoveryConfig.StartupDelaySeconds);
    private bool AlwaysRestart => RecoveryConfig.AlwaysRestart;
    private bool ParentHangKillEnabled => RecoveryConfig.ParentHangKillEnabled;
    private int ParentHangKillIntervalMs => Math.Max(500, RecoveryConfig.ParentHangKillIntervalMs);
    private int ParentHangKillHungMs => Math.Max(1000, RecoveryConfig.ParentHangKillHungMs);
    private int ParentHangKillExitCode => RecoveryConfig.ParentHangKillExitCode;
}
