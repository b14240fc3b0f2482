/*
 * Runs named STA threads, each pumping a Windows Forms message loop for a hidden form, and moves
 * work onto them by posting to the SynchronizationContext captured on each thread. A thread is
 * created on first use and reference-counted by start and release calls. It is torn down by
 * posting a close of its form, with interrupt and join as fallback. Before posting, each posting
 * path reserves a slot in a per-name queue-depth counter whose limit comes from feature flags.
 * Coalesced calls also share one in-flight task per name and key and feed a per-key circuit
 * breaker, and a one-minute timer releases idle threads that are not keep-alive.
 */
using System.Collections.Concurrent;
using System.Linq;
using Raldevan.Base.Interfaces;
using Raldevan.Interop;
using Raldevan.Interfaces;
using Raldevan.Shared.Configuration.FeatureManager;
using Raldevan.Shared.Sentry;

namespace Raldevan.Shared.Threading;

/// <summary>
/// An instance owns its threads and the cleanup timer; disposing it shuts every thread down with a
/// zero timeout.
/// </summary>
public class StaThreadManager : IStaThreadManager, IDisposable
{
    /// <summary>
    /// Guards _staThreads and each StaThreadInfo.ReferenceCount. Monitor locks are reentrant, which
    /// ShutdownAll relies on when it starts releases while holding this lock.
    /// </summary>
    private readonly object _lock = new();
    /// <summary>
    /// Maps a thread name to its info. An entry is removed when its last reference is released, or
    /// when a dead thread is found under the same name.
    /// </summary>
    private readonly Dictionary<string, StaThreadInfo> _staThreads = new();
    private readonly ILogger _logger;
    private System.Threading.Timer? _cleanupTimer;
    private readonly object _queueLock = new();
    /// <summary>
    /// Counts work posted to each thread that has not yet finished. TryIncrementQueueDepth compares
    /// it with the per-name limit, and the idle sweep reads it to skip busy threads.
    /// </summary>
    private readonly Dictionary<string, int> _queueDepthByName = new();
    private readonly object _activityLock = new();
    /// <summary>
    /// Holds the time work last finished, or the thread was created, for each name; the idle sweep
    /// compares it with IdleTtl.
    /// </summary>
    private readonly Dictionary<string, DateTime> _lastActivityByName = new();
    private readonly object _workContextLock = new();
    /// <summary>
    /// Holds the latest coalesced work stage for each name; it is read only to enrich shutdown
    /// warnings.
    /// </summary>
    private readonly Dictionary<string, StaWorkContext> _lastWorkContextByName = new();

    // Coalescing state (switchable by IFeatureManager)
    private readonly object _coalesceLock = new();
    /// <summary>
    /// The outer key is the thread name and the inner key is the caller's coalescing key. An entry
    /// exists while a leader's work is outstanding, and UnregisterLeader drops empty inner maps.
    /// </summary>
    private readonly Dictionary<string, Dictionary<string, CoalesceEntry>> _inflightByThread = new();

    /// <summary>
    /// TimeoutMs is 0 when the timeout was zero or negative, as MarkWorkContext computes it.
    /// </summary>
    private sealed record StaWorkContext(string Key, DateTime StartedUtc, int TimeoutMs, string Stage, bool InFlight);

    private readonly object _circuitLock = new();
    /// <summary>
    /// Keyed by ThreadKey. FailCount counts failures since the last success, and OpenUntilUtc stays
    /// DateTime.MinValue until the count reaches the threshold.
    /// </summary>
    private readonly Dictionary<string, (int FailCount, DateTime OpenUntilUtc)> _circuit = new();

    /// <summary>
    /// Builds the composite breaker key; for example, name "X" and key "k" give "X::k".
    /// </summary>
    private static string ThreadKey(string name, string key) => name + "::" + key;

    /// <summary>
    /// Holds the leader's task untyped. TryJoinExistingLeader casts it back, so a joiner must ask
    /// for the same T the leader registered, or the cast throws InvalidCastException.
    /// </summary>
    private sealed class CoalesceEntry
    {
        public required Task Task { get; init; }
    }

    /// <summary>
    /// Maps a thread name to the value GetDefaultTimeout returns. It is DefaultTimeoutByThreadName
    /// unless the second constructor supplies another provider.
    /// </summary>
    private readonly Func<string, TimeSpan> _defaultTimeoutProvider;
    private readonly IFeatureManager _featureManager;
    private readonly ISentryNativeService? _sentryService;

    /// <summary>
    /// These properties read feature flags on every access, so a changed flag applies to the next
    /// call without rebuilding the manager.
    /// </summary>
    private TimeSpan OutlookTrackerTimeoutInMilliseconds => TimeSpan.FromMilliseconds(_featureManager.GetFlag(FeatureCatalog.Timing.OutlookTrackerTimeoutInMilliseconds));
    /// <summary>
    /// This flag is in seconds, while the other two timeout flags are in milliseconds.
    /// </summary>
    private TimeSpan ValueExtractorTimeoutInSeconds => TimeSpan.FromSeconds(_featureManager.GetFlag(FeatureCatalog.Timing.ValueExtractorTimeoutInSeconds));
    private TimeSpan ActiveWindowTrackerTimeoutInMilliseconds => TimeSpan.FromMilliseconds(_featureManager.GetFlag(FeatureCatalog.Timing.ActiveWindowTrackerTimeoutInMilliseconds));

    private bool CoalescingEnabled => _featureManager.GetFlag(FeatureCatalog.Sta.CoalescingEnabled);
    private Raldevan.Base.Models.StaCoalescingConfiguration StaCoalescingConfig => _featureManager.GetFlag(FeatureCatalog.Sta.StaCoalescingConfig);
    /// <summary>
    /// The breaker and join settings come from one StaCoalescingConfig object, fetched afresh on
    /// each read.
    /// </summary>
    private int CircuitBreakerFailThreshold => StaCoalescingConfig.CircuitFailThreshold;
    private int CircuitBreakerCooldownMs => StaCoalescingConfig.CircuitCooldownMs;
    private int JoinInFlightMaxWaitMs => StaCoalescingConfig.JoinWaitMs;
    private TimeSpan JoinInFlightMaxWait => TimeSpan.FromMilliseconds(JoinInFlightMaxWaitMs);
    private int ValueExtractorTaskQueueLimit => _featureManager.GetFlag(FeatureCatalog.Sta.ValueExtractorTaskQueueLimit);
    private int ActiveWindowTrackerTaskQueueLimit => _featureManager.GetFlag(FeatureCatalog.Sta.ActiveWindowTrackerTaskQueueLimit);
    private int OutlookTrackerTaskQueueLimit => _featureManager.GetFlag(FeatureCatalog.Sta.OutlookTrackerTaskQueueLimit);
    private int IdleThreadTtlSeconds => _featureManager.GetFlag(FeatureCatalog.Sta.IdleThreadTtlSeconds);
    /// <summary>
    /// Clamped to 100..10000 ms; for example, a flag of 50 gives 100 and a flag of 20000 gives
    /// 10000.
    /// </summary>
    private int IdleCleanupReleaseTimeoutMilliseconds
    {
        get
        {
            var value = _featureManager.GetFlag(FeatureCatalog.Sta.IdleCleanupReleaseTimeoutMilliseconds);
            return Math.Clamp(value, 100, 10000);
        }
    }
    private TimeSpan IdleTtl
    {
        get
        {
            // For example, a flag of 60 gives 180 s and a flag of 7200 gives 3600 s, so no thread
            // is released as idle before three minutes without activity.
            var seconds = Math.Clamp(IdleThreadTtlSeconds, 180, 3600);
            return TimeSpan.FromSeconds(seconds);
        }
    }
    /// <summary>
    /// When set, hitting a queue limit ends the process through ForceNativeCrash instead of only
    /// rejecting the call.
    /// </summary>
    private bool SledgehammerEnabled => _featureManager.GetFlag(FeatureCatalog.Sta.SledgehammerEnabled);
    /// <summary>
    /// Background threads do not keep the process running at exit; foreground STA threads do until
    /// they are released.
    /// </summary>
    private bool EnableStaBackgroundThreads => _featureManager.GetFlag(FeatureCatalog.Sta.EnableStaBackgroundThreads);

    /// <summary>
    /// Starts the idle timer at once; its first sweep runs one minute later.
    /// </summary>
    public StaThreadManager(ILogger logger, IFeatureManager featureManager, ISentryNativeService? sentryService = null)
    {
        _logger = logger;
        _defaultTimeoutProvider = DefaultTimeoutByThreadName;
        _featureManager = featureManager;
        _sentryService = sentryService;
        StartCleanupTimer();
    }

    /// <summary>
    /// A null provider falls back to DefaultTimeoutByThreadName.
    /// </summary>
    public StaThreadManager(ILogger logger, Func<string, TimeSpan> defaultTimeoutProvider, IFeatureManager featureManager, ISentryNativeService? sentryService = null)
    {
        _logger = logger;
        _defaultTimeoutProvider = defaultTimeoutProvider ?? DefaultTimeoutByThreadName;
        _featureManager = featureManager;
        _sentryService = sentryService;
        StartCleanupTimer();
    }

    /// <summary>
    /// Each call adds one reference, or creates the thread with count 1, and then waits until the
    /// thread has its synchronization context. If initialization failed, the wait rethrows that
    /// exception. Each call should be matched by one release. Keep-alive is derived from the name.
    /// </summary>
    public async Task<string> StartThreadAsync(string name)
    {
        var threadInfo = GetOrCreateThreadInfo(name, IsKeepAliveName(name));
        await threadInfo.InitializationTcs.Task.ConfigureAwait(false);
        return name;
    }

    /// <summary>
    /// keepAlive matters only when the thread is created here; for a live thread it is ignored and
    /// only the count rises.
    /// </summary>
    public async Task<string> StartThreadAsync(string name, bool keepAlive)
    {
        var threadInfo = GetOrCreateThreadInfo(name, keepAlive);
        await threadInfo.InitializationTcs.Task.ConfigureAwait(false);
        return name;
    }

    public string StartThread(string name)
    {
        return StartThreadAsync(name).GetAwaiter().GetResult();
    }

    public string StartThread(string name, bool keepAlive)
    {
        return StartThreadAsync(name, keepAlive).GetAwaiter().GetResult();
    }

    /// <summary>
    /// Runs entirely under _lock, so concurrent starts of the same name share one thread. A dead
    /// thread under the name is dropped and replaced, and the new entry starts at count 1 whatever
    /// the old count was.
    /// </summary>
    private StaThreadInfo GetOrCreateThreadInfo(string name, bool keepAlive)
    {
        lock (_lock)
        {
            if (_staThreads.TryGetValue(name, out var existingThreadInfo))
            {
                if (existingThreadInfo.Thread.IsAlive)
                {
                    existingThreadInfo.ReferenceCount++;
                    return existingThreadInfo;
                }
                else
                {
                    _staThreads.Remove(name);
                }
            }

            // Create new STA thread
            var keepAliveResolved = keepAlive || IsKeepAliveName(name);
            var newThreadInfo = new StaThreadInfo { ReferenceCount = 1, Name = name, KeepAlive = keepAliveResolved };

            // Runs on the new thread. It builds the hidden form, installs a
            // WindowsFormsSynchronizationContext, captures that context and a matching
            // TaskScheduler, signals readiness, and then stays in the message loop until shutdown.
            var staThread = new System.Threading.Thread(() =>
            {
                try
                {
                    // Recommended setting for modern apps
                    System.Windows.Forms.Application.SetCompatibleTextRenderingDefault(false);

                    var hiddenForm = new HiddenForm
                    {
                        Visible = false,
                        ShowInTaskbar = false,
                        FormBorderStyle = System.Windows.Forms.FormBorderStyle.None,
                        Size = new System.Drawing.Size(1, 1),
                        Name = name,
                        Text = name,
                    };

                    // The form is stored before readiness is signalled so that the shutdown posted
                    // by ReleaseThreadAsync can close it.
                    newThreadInfo.Form = hiddenForm;

                    System.Threading.SynchronizationContext.SetSynchronizationContext(
                        new System.Windows.Forms.WindowsFormsSynchronizationContext());

                    // Context is the value that EnsureStartedOrThrow checks for readiness; the
                    // scheduler runs tasks on this thread through the same context.
                    newThreadInfo.Context = System.Threading.SynchronizationContext.Current;
                    newThreadInfo.Scheduler = System.Threading.Tasks.TaskScheduler.FromCurrentSynchronizationContext();
                    
                    // Signal successful initialization
                    newThreadInfo.InitializationTcs.TrySetResult(true);

                    // Application.Run returns once the posted shutdown closes the form or calls
                    // ExitThread, and the thread then ends.
                    if (Type.GetType("Mono.Runtime") == null)
                    {
                        System.Windows.Forms.Application.Run(hiddenForm);
                    }
                    else
                    {
                        // Mono's forms hand every posted call to the first UI thread, and a second
                        // message loop takes the X events that thread waits for while it scrolls. The
                        // thread waits for its shutdown, whose Close disposes the never-shown form.
                        using var closed = new System.Threading.ManualResetEventSlim();
                        hiddenForm.Disposed += (_, _) => closed.Set();
                        // A shutdown posted as soon as initialization was signalled may have run already.
                        if (!hiddenForm.IsDisposed)
                        {
                            closed.Wait();
                        }
                    }
                }
                catch (Exception ex)
                {
                    // An exception before the signal faults InitializationTcs, so waiting
                    // StartThread callers rethrow it. After the signal, TrySetException does
                    // nothing and the failure is only logged.
                    _logger.Error($"Failed to initialize STA thread", data: new { threadName = newThreadInfo.Name, ex });
                    newThreadInfo.InitializationTcs.TrySetException(ex);
                }
            })
            {
                Name = name
            };

            staThread.IsBackground = EnableStaBackgroundThreads;
            // The apartment state must be set before Start, which is why it is set here and not
            // inside the thread body.
            staThread.SetApartmentState(System.Threading.ApartmentState.STA);
            newThreadInfo.Thread = staThread;

            _staThreads[name] = newThreadInfo;
            // Stamps activity at creation so that a thread that never receives work still ages out
            // under the idle sweep.
            MarkActive(name);
            // Start only launches the thread while the lock is held; callers wait on
            // InitializationTcs outside the lock.
            staThread.Start();
            return newThreadInfo;
        }
    }

    /// <summary>
    /// Can block for up to about twice the timeout: once waiting for the posted shutdown and once
    /// in Join.
    /// </summary>
    public void ReleaseThread(string name, TimeSpan timeout)
    {
        ReleaseThreadAsync(name, timeout).GetAwaiter().GetResult();
    }

    /// <summary>
    /// Unknown names return at once. Only the release that drops the count to zero removes the
    /// entry and tears the thread down; earlier releases only decrement it. For example, a thread
    /// started three times shuts down on the third release.
    /// </summary>
    public async Task ReleaseThreadAsync(string name, TimeSpan timeout)
    {
        if (!TryGetThreadInfo(name, out var threadInfo))
        {
            return;
        }

        lock (_lock)
        {
            threadInfo!.ReferenceCount--;
            if (threadInfo.ReferenceCount > 0)
            {
                return;
            }

            _staThreads.Remove(name);
        }

        // With the depth entry gone, late decrements from delegates that are still running find no
        // entry and do nothing.
        lock (_queueLock)
        {
            _queueDepthByName.Remove(name);
        }

        try
        {
            // If we captured a SynchronizationContext for this STA thread, post shutdown onto it.
            if (threadInfo!.Context != null)
            {
                // Completed on the STA thread once the form is closed and ExitThread has been
                // called.
                var tcs = new TaskCompletionSource<bool>();
                var context = threadInfo.Context;

                context.Post(_ =>
                {
                    try
                    {
                        if (threadInfo.Form is { IsDisposed: false })
                            threadInfo.Form.Close();

                        // ExitThread ends this thread's message loop even when no live form was
                        // there to close.
                        System.Windows.Forms.Application.ExitThread();
                        tcs.TrySetResult(true);
                    }
                    catch (Exception ex)
                    {
                        _logger.Error($"Error during STA thread cleanup", data: new { threadName = name, ex });
                        tcs.TrySetException(ex);
                    }
                }, null);

                // With a zero timeout, Task.CompletedTask wins at once. The shutdown is then only
                // posted, and the method returns without waiting, interrupting or joining.
                var completed = await Task.WhenAny(tcs.Task, timeout == TimeSpan.Zero ? Task.CompletedTask : Task.Delay(timeout));
                // If the posted shutdown faulted, reading Result throws and the outer catch logs
                // it, so the interrupt fallback is skipped.
                if (timeout == TimeSpan.Zero || (completed == tcs.Task && tcs.Task.Result))
                {
                    if (timeout != TimeSpan.Zero)
                    {
                        // Join runs on the thread pool so that the awaiting caller's thread is not
                        // blocked.
                        await Task.Run(() => threadInfo.Thread.Join(timeout));
                    }
                    return;
                }

                // If shutdown didn't complete within the timeout, something STA-affine is stuck (often UIA).
                if (timeout != TimeSpan.Zero)
                {
                    _logger.Warn("STA thread did not shut down gracefully. Forcing termination.", data: new
                    {
                        threadName = name,
                        lastActivityUtc = TryGetLastActivityUtc(name),
                        queueDepth = GetQueueDepth(name),
                        lastWorkContext = TryGetLastWorkContextForLogs(name, DateTime.UtcNow),
                    });
                }
            }

            // Fallback: interrupt/join only.
            if (threadInfo.Thread is { IsAlive: true })
            {
                // Reached when no context was captured or the shutdown timed out. Interrupt
                // affects only a thread blocked in a wait, sleep or join, so a thread busy in
                // native code may keep running.
                await Task.Run(() =>
                {
                    threadInfo.Thread.Interrupt();
                    if (timeout != TimeSpan.Zero && !threadInfo.Thread.Join(timeout))
                    {
                        _logger.Warn("Failed to interrupt and join STA thread", data: new
                        {
                            threadName = name,
                            lastActivityUtc = TryGetLastActivityUtc(name),
                            queueDepth = GetQueueDepth(name),
                            lastWorkContext = TryGetLastWorkContextForLogs(name, DateTime.UtcNow),
                        });
                    }
                });
            }
        }
        catch (Exception ex)
        {
            _logger.Error($"Exception releasing STA thread", data: new { threadName = name, ex });
        }
        finally
        {
            // Runs on every path past the reference check, so the idle sweep stops considering
            // this name.
            ClearActivity(name);
        }
    }

    /// <summary>
    /// Blocks the caller until func returns on the named thread, the timeout elapses, or the token
    /// is canceled. Any of these ends the call.
    /// </summary>
    public T Invoke<T>(string name, TimeSpan timeout, Func<T> func, CancellationToken cancellationToken = default)
    {
        var threadInfo = EnsureStartedOrThrow(name);
        // On the target thread itself, posting and then blocking would never let the message loop
        // run the delegate. So func runs inline here, without queue accounting.
        if (threadInfo.Thread.ManagedThreadId == System.Threading.Thread.CurrentThread.ManagedThreadId)
        {
            return func();
        }

        // The slot is released by the delegate's finally block, or by the catch below if Post
        // throws.
        if (!TryIncrementQueueDepth(name, out _, out var limit))
        {
            _logger.Warn($"STA queue limit reached; rejecting Invoke", data: new { threadType = name, queueLimit = limit });
            throw new InvalidOperationException($"STA queue limit reached for thread '{name}'.");
        }

        var tcs = new TaskCompletionSource<T>();
        using var registration = cancellationToken.Register(() =>
        {
            tcs.TrySetCanceled();
        });

        try
        {
            var context = threadInfo.Context;
            context!.Post(_ =>
            {
                // Work whose token was canceled while it was queued is skipped, but it still frees
                // its slot.
                if (cancellationToken.IsCancellationRequested)
                {
                    try
                    {
                        tcs.TrySetCanceled();
                    }
                    finally
                    {
                        DecrementQueueDepth(name);
                    }
                    return;
                }
                try
                {
                    tcs.TrySetResult(func());
                }
                catch (Exception ex)
                {
                    tcs.TrySetException(ex);
                }
                finally
                {
                    MarkActive(name);
                    DecrementQueueDepth(name);
                }
            }, null);
        }
        catch
        {
            DecrementQueueDepth(name);
            throw;
        }

        // Caps the conversion to int; for example, 30 days (2,592,000,000 ms) becomes
        // 2,147,483,646. Timeout.InfiniteTimeSpan gives -1, which WaitOne treats as waiting
        // forever.
        var timeoutMs = (int)Math.Min(timeout.TotalMilliseconds, int.MaxValue - 1);
        // A canceled token cancels the task through the registration, and GetResult then throws
        // OperationCanceledException. On a timeout the posted delegate may still run later and
        // release its queue slot then.
        if (!((IAsyncResult)tcs.Task).AsyncWaitHandle.WaitOne(timeoutMs))
        {
            throw new TimeoutException($"Operation on STA thread '{name}' timed out after {timeoutMs} ms.");
        }

        // GetResult rethrows func's original exception rather than an AggregateException.
        return tcs.Task.GetAwaiter().GetResult();
    }

    /// <summary>
    /// The posted lambda awaits func while the thread's context is current, so func's continuations
    /// also run on the STA thread. The queue slot stays taken until func's task completes, not when
    /// the task first yields.
    /// </summary>
    public async Task<T> InvokeAsync<T>(string name, TimeSpan timeout, Func<Task<T>> func, CancellationToken cancellationToken = default)
    {
        var threadInfo = EnsureStartedOrThrow(name);
        if (threadInfo.Thread.ManagedThreadId == System.Threading.Thread.CurrentThread.ManagedThreadId)
        {
            return await func();
        }

        if (!TryIncrementQueueDepth(name, out _, out var limit))
        {
            _logger.Warn($"STA queue limit reached; rejecting InvokeAsync", data: new { threadType = name, queueLimit = limit });
            throw new InvalidOperationException($"STA queue limit reached for thread '{name}'.");
        }

        var tcs = new TaskCompletionSource<T>();
        var registration = cancellationToken.Register(() =>
        {
            tcs.TrySetCanceled();
        });
        try
        {
            try
            {
                var context = threadInfo.Context;
                // The async lambda becomes an async void callback; every exception is caught
                // inside it, so none reaches the message loop.
                context!.Post(async _ =>
                {
                    try
                    {
                        if (cancellationToken.IsCancellationRequested)
                        {
                            tcs.TrySetCanceled();
                            return;
                        }
                        var result = await func();
                        tcs.TrySetResult(result);
                    }
                    catch (Exception ex)
                    {
                        tcs.TrySetException(ex);
                    }
                    finally
                    {
                        MarkActive(name);
                        DecrementQueueDepth(name);
                    }
                }, null);
            }
            catch
            {
                DecrementQueueDepth(name);
                throw;
            }

            // On timeout the posted work is not stopped; it later completes tcs and releases its
            // queue slot then.
            var timeoutTask = Task.Delay(timeout, cancellationToken);
            var completedTask = await Task.WhenAny(tcs.Task, timeoutTask);

            var timeoutMs = (int)Math.Min(timeout.TotalMilliseconds, int.MaxValue - 1);

            if (completedTask == timeoutTask)
            {
                throw new TimeoutException($"Operation on STA thread '{name}' timed out after {timeoutMs} ms.");
            }

            // Awaiting rethrows func's exception, or OperationCanceledException if the token
            // canceled tcs.
            return await tcs.Task;
        }
        finally
        {
            // Disposing the registration on every exit detaches tcs from the caller's token.
            registration.Dispose();
        }
    }

    /// <summary>
    /// The first caller for a name and key becomes the leader: it posts the work, holds the queue
    /// slot and records the breaker outcome. Later callers during that run wait on the leader's
    /// task for at most JoinInFlightMaxWait. After repeated failures, the circuit rejects calls
    /// with TimeoutException until the cooldown passes.
    /// </summary>
    public async Task<T> InvokeAsyncCoalesced<T>(string name, string key, TimeSpan timeout, Func<Task<T>> func, CancellationToken cancellationToken = default)
    {
        var threadInfo = EnsureStartedOrThrow(name);
        if (threadInfo.Thread.ManagedThreadId == System.Threading.Thread.CurrentThread.ManagedThreadId)
        {
            return await func();
        }

        // Circuit-breaker
        if (CoalescingEnabled && IsCircuitOpen(name, key, out var remainingMs))
        {
            _logger.Debug($"sta.circuit.open skip", data: new { threadName = name, key, remainingMs });
            throw new TimeoutException($"Circuit open for '{name}:{key}' ({remainingMs} ms).");
        }

        // Try join in-flight
        if (CoalescingEnabled && TryJoinExistingLeader<T>(name, key, out var joinedTask))
        {
            // Followers wait only as long as the configured join limit, not their own timeout, and
            // they take no queue slot.
            var timeoutTask = Task.Delay(JoinInFlightMaxWait, cancellationToken);
            var completed = await Task.WhenAny(joinedTask, timeoutTask);
            if (completed == joinedTask)
            {
                // Await value or exception from leader
                return await joinedTask;
            }

            _logger.Debug($"sta.inflight.join.timeout", data: new { threadName = name, key, waitedMs = JoinInFlightMaxWaitMs });
            throw new TimeoutException($"Join timed out for '{name}:{key}'.");
        }

        // If no leader, run single operation (with queue guard)
        if (!TryIncrementQueueDepth(name, out _, out var limit))
        {
            _logger.Warn($"STA queue limit reached; rejecting InvokeAsyncCoalesced", data: new { threadType = name, queueLimit = limit, key });
            throw new InvalidOperationException($"STA queue limit reached for thread '{name}'.");
        }

        // Single operation (leader is also follower)
        var leaderTcs = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
        // Reading Exception marks a faulted leader task as observed, so a failure that nobody else
        // awaited does not raise TaskScheduler.UnobservedTaskException.
        leaderTcs.Task.ContinueWith(static t => { _ = t.Exception; }, TaskContinuationOptions.NotOnRanToCompletion | TaskContinuationOptions.NotOnCanceled
            | TaskContinuationOptions.ExecuteSynchronously);
        if (CoalescingEnabled)
        {
            // Registering overwrites any entry already stored for this key.
            RegisterLeader<T>(name, key, leaderTcs);
        }

        try
        {
            // Link external cancellation without taking back the leader task
            using var registration = cancellationToken.Register(() => leaderTcs.TrySetCanceled());

            var context = threadInfo.Context;
            // The leader TCS is completed from the STA thread by ExecuteCoalescedWork, but
            // the caller may already have completed it through timeout or cancellation. Every
            // completion uses TrySet*, so the first outcome wins and later ones are ignored.
            context!.Post(_ => ExecuteCoalescedWork(leaderTcs, func, cancellationToken, name, key, timeout), null);

            // Timeout control for leader as well
            using var timeoutCts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
            timeoutCts.CancelAfter(timeout);

            // A delay with Timeout.Infinite ends only when timeoutCts is canceled, either by
            // CancelAfter or by the caller's token.
            var timeoutTask = Task.Delay(Timeout.Infinite, timeoutCts.Token);
            var completed = await Task.WhenAny(leaderTcs.Task, timeoutTask);
            if (completed == timeoutTask)
            {
                // Enhance circuit-breaker on timeout
                UpdateCircuit(name, key, success: false);

                var timeoutMs = (int)Math.Min(timeout.TotalMilliseconds, int.MaxValue - 1);
                var timeoutException = new TimeoutException($"Operation on STA thread '{name}' timed out after {timeoutMs} ms.");
                // Completing the leader with the same TimeoutException makes joined followers fail
                // with it at once, instead of waiting out their join limit.
                leaderTcs.TrySetException(timeoutException);
                throw timeoutException;
            }

            var result = await leaderTcs.Task;
            // A success removes this key's breaker state entirely.
            UpdateCircuit(name, key, success: true);
            return result;
        }
        catch (Exception ex)
        {
            UpdateCircuit(name, key, success: false);
            if (CoalescingEnabled)
            {
                // Faulting the leader task here releases any followers still waiting on it.
                leaderTcs.TrySetException(ex);
            }
            throw;
        }
        finally
        {
            // The leader's slot is released when the caller stops waiting, even if the posted work
            // is still running on the STA thread. Unregistering lets the next caller for the key
            // start a fresh leader.
            DecrementQueueDepth(name);
            if (CoalescingEnabled)
            {
                UnregisterLeader(name, key);
            }
        }
    }

    /// <summary>
    /// Runs on the STA thread. It calls func synchronously and then completes tcs either inline or
    /// from a continuation. Every completion uses TrySet*, so an outcome set earlier by the
    /// caller's timeout or cancellation stands.
    /// </summary>
    private void ExecuteCoalescedWork<T>(TaskCompletionSource<T> tcs, Func<Task<T>> func, CancellationToken cancellationToken, string name, string key, TimeSpan timeout)
    {
        if (cancellationToken.IsCancellationRequested)
        {
            tcs.TrySetCanceled();
            return;
        }
        try
        {
            MarkWorkContext(name, key, timeout, "running", inFlight: true);

            var workTask = func();
            // A task that has already run to completion is handled inline. A canceled or faulted
            // task, even one that has already finished, goes through ContinueWith, which then runs
            // at once.
            if (workTask.Status == TaskStatus.RanToCompletion)
            {
                tcs.TrySetResult(workTask.Result);
                MarkWorkContext(name, key, timeout, "completed", inFlight: false);
            }
            else
            {
                // ExecuteSynchronously runs the continuation on whichever thread completes
                // workTask.
                workTask.ContinueWith(task =>
                {
                    if (task.Status == TaskStatus.RanToCompletion)
                    {
                        tcs.TrySetResult(task.Result);
                        MarkWorkContext(name, key, timeout, "completed", inFlight: false);
                    }
                    else if (task.IsCanceled)
                    {
                        tcs.TrySetCanceled();
                        MarkWorkContext(name, key, timeout, "canceled", inFlight: false);
                    }
                    else if (task.IsFaulted)
                    {
                        // Passing every inner exception lets an await rethrow the first one, not a
                        // wrapped AggregateException.
                        tcs.TrySetException(task.Exception!.InnerExceptions);
                        MarkWorkContext(name, key, timeout, "faulted", inFlight: false);
                    }
                }, TaskContinuationOptions.ExecuteSynchronously);
            }
        }
        catch (Exception ex)
        {
            tcs.TrySetException(ex);
            MarkWorkContext(name, key, timeout, "faulted", inFlight: false);
        }
        finally
        {
            // Activity is stamped when func returns its task, which can be before an asynchronous
            // task finishes.
            MarkActive(name);
        }
    }

    /// <summary>
    /// While an entry is in flight, later stages other than "running" update only Stage and
    /// InFlight, and keep that entry's key and start time. A "running" stage always replaces the
    /// entry.
    /// </summary>
    private void MarkWorkContext(string name, string key, TimeSpan timeout, string stage, bool inFlight)
    {
        // For example, 2.5 s gives 2500, and a zero or infinite timeout gives 0.
        var timeoutMs = timeout <= TimeSpan.Zero ? 0 : (int)Math.Min(timeout.TotalMilliseconds, int.MaxValue - 1);

        lock (_workContextLock)
        {
            // Preserve the "deepest" known context when the inner delegate already marked it.
            if (_lastWorkContextByName.TryGetValue(name, out var existing)
                && existing.InFlight
                && stage != "running")
            {
                _lastWorkContextByName[name] = existing with { Stage = stage, InFlight = inFlight };
                return;
            }

            _lastWorkContextByName[name] = new StaWorkContext(key, DateTime.UtcNow, timeoutMs, stage, inFlight);
        }
    }

    private DateTime? TryGetLastActivityUtc(string name)
    {
        lock (_activityLock)
        {
            return _lastActivityByName.TryGetValue(name, out var dt) ? dt : null;
        }
    }

    private int GetQueueDepth(string name)
    {
        lock (_queueLock)
        {
            return _queueDepthByName.TryGetValue(name, out var depth) ? depth : 0;
        }
    }

    private object? TryGetLastWorkContextForLogs(string name, DateTime nowUtc)
    {
        StaWorkContext? ctx;
        lock (_workContextLock)
        {
            ctx = _lastWorkContextByName.TryGetValue(name, out var c) ? c : null;
        }

        if (ctx is null)
            return null;

        // Clamped at zero in case the clock moved back.
        var elapsedMs = (int)Math.Max(0, (nowUtc - ctx.StartedUtc).TotalMilliseconds);

        // Cap key size so logs/Sentry don't explode.
        var safeKey = ctx.Key;
        // For example, a 300-character key is logged as its first 256 characters followed by
        // "...".
        if (!string.IsNullOrEmpty(safeKey) && safeKey.Length > 256)
            safeKey = safeKey[..256] + "...";

        return new
        {
            key = safeKey,
            stage = ctx.Stage,
            inFlight = ctx.InFlight,
            timeoutMs = ctx.TimeoutMs,
            elapsedMs,
        };
    }


    /// <summary>
    /// ExecuteCoalescedWork calls the lambda on the STA thread. func runs there, so the result is
    /// already complete and is taken on the inline branch, and an exception from func reaches that
    /// method's catch. The caller blocks throughout.
    /// </summary>
    public T InvokeCoalesced<T>(string name, string key, TimeSpan timeout, Func<T> func, CancellationToken cancellationToken = default)
    {
        var task = InvokeAsyncCoalesced<T>(name, key, timeout, () => Task.FromResult(func()), cancellationToken);
        return task.GetAwaiter().GetResult();
    }

    /// <summary>
    /// Fire-and-forget with deduplication: while a run for the key is registered, further posts are
    /// dropped. Unlike InvokeAsyncCoalesced, this method registers its task whether or not
    /// CoalescingEnabled is set. That task is a Task&lt;bool&gt;.
    /// </summary>
    public void PostCoalesced(string name, string key, Action action)
    {
        var threadInfo = EnsureStartedOrThrow(name);
        // If a leader is already running for this key, drop this post
        if (HasLeader(name, key))
            return;

        var tcs = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
        tcs.Task.ContinueWith(static t => { _ = t.Exception; }, TaskContinuationOptions.NotOnRanToCompletion | TaskContinuationOptions.NotOnCanceled
            | TaskContinuationOptions.ExecuteSynchronously);
        RegisterLeader<bool>(name, key, tcs);
        // When the queue is full, the registration is undone and the action is dropped with only a
        // warning.
        if (!TryIncrementQueueDepth(name, out var _, out var limit))
        {
            _logger.Warn($"STA queue limit reached; dropping PostCoalesced", data: new { threadType = name, queueLimit = limit, key });
            UnregisterLeader(name, key);
            return;
        }

        var context = threadInfo.Context;
        context!.Post(_ =>
        {
            try
            {
                action();
                tcs.TrySetResult(true);
            }
            catch (Exception ex)
            {
                _logger.Error($"Error executing PostCoalesced action", data: new { threadName = name, key, ex });
                tcs.TrySetException(ex);
            }
            finally
            {
                MarkActive(name);
                DecrementQueueDepth(name);
                // Unregistering only after the action ends means posts for the key made during the
                // run are dropped.
                UnregisterLeader(name, key);
            }
        }, null);
    }

    private void RegisterLeader<T>(string name, string key, TaskCompletionSource<T> leaderTcs)
    {
        lock (_coalesceLock)
        {
            if (!_inflightByThread.TryGetValue(name, out var dict))
            {
                dict = new Dictionary<string, CoalesceEntry>();
                _inflightByThread[name] = dict;
            }

            dict[key] = new CoalesceEntry { Task = leaderTcs.Task };
        }
    }

    private bool TryJoinExistingLeader<T>(string name, string key, out Task<T> joinedTask)
    {
        lock (_coalesceLock)
        {
            if (_inflightByThread.TryGetValue(name, out var dict) && dict.TryGetValue(key, out var entry))
            {
                joinedTask = (Task<T>)entry.Task;
                return true;
            }
        }
        joinedTask = null!;
        return false;
    }

    private bool HasLeader(string name, string key)
    {
        lock (_coalesceLock)
        {
            return _inflightByThread.TryGetValue(name, out var dict) && dict.ContainsKey(key);
        }
    }

    /// <summary>
    /// Removing the empty inner map keeps _inflightByThread from holding a map for every name ever
    /// used.
    /// </summary>
    private void UnregisterLeader(string name, string key)
    {
        lock (_coalesceLock)
        {
            if (!_inflightByThread.TryGetValue(name, out var dict))
                return;
            dict.Remove(key);
            if (dict.Count == 0)
                _inflightByThread.Remove(name);
        }
    }

    // Circuit-breaker helpers
    private bool IsCircuitOpen(string name, string key, out int remainingMs)
    {
        // The circuit is open only while now is before OpenUntilUtc; an entry below the threshold
        // holds MinValue and reads as closed. remainingMs is truncated to whole milliseconds.
        var compositeKey = ThreadKey(name, key);
        lock (_circuitLock)
        {
            if (_circuit.TryGetValue(compositeKey, out var state))
            {
                var now = DateTime.UtcNow;
                if (now < state.OpenUntilUtc)
                {
                    remainingMs = (int)(state.OpenUntilUtc - now).TotalMilliseconds;
                    return true;
                }
            }
        }
        remainingMs = 0;
        return false;
    }

    /// <summary>
    /// For example, with threshold 3 and cooldown 5000: failures 1 and 2 keep MinValue, and the
    /// third opens the circuit until now + 5 s. The count is not reset when the cooldown ends, so
    /// the next failure reopens it at once; only a success clears it.
    /// </summary>
    private void UpdateCircuit(string name, string key, bool success)
    {
        var compositeKey = ThreadKey(name, key);
        lock (_circuitLock)
        {
            if (success)
            {
                _circuit.Remove(compositeKey);
                return;
            }

            if (!_circuit.TryGetValue(compositeKey, out var state))
            {
                state = (0, DateTime.MinValue);
            }

            var fail = state.FailCount + 1;
            var openUntil = fail >= CircuitBreakerFailThreshold
                ? DateTime.UtcNow.AddMilliseconds(CircuitBreakerCooldownMs)
                : state.OpenUntilUtc;

            _circuit[compositeKey] = (fail, openUntil);
        }
    }

    /// <summary>
    /// Fire-and-forget: exceptions from the action are logged, not rethrown, and a full queue drops
    /// the action with a warning. There is no same-thread shortcut, so a post from the STA thread
    /// queues behind the current work. This path does not call MarkActive.
    /// </summary>
    public void Post(string name, Action action)
    {
        var threadInfo = EnsureStartedOrThrow(name);
        if (!TryIncrementQueueDepth(name, out _, out var limit))
        {
            _logger.Warn($"STA queue limit reached; dropping Post", data: new { threadType = name, queueLimit = limit });
            return;
        }

        var context = threadInfo.Context;
        context!.Post(_ =>
        {
            try
            {
                action();
            }
            catch (Exception ex)
            {
                _logger.Error($"Error executing posted action on STA thread", data: new { threadName = name, ex });
            }
            finally
            {
                DecrementQueueDepth(name);
            }
        }, null);
    }

    public Task<T> InvokeAsync<T>(string name, TimeSpan timeout, Func<ValueTask<T>> func, CancellationToken cancellationToken = default)
    {
        return InvokeAsync(name, timeout, () => func().AsTask(), cancellationToken);
    }

    /// <summary>
    /// Wraps func as a Task&lt;bool&gt; so the generic overload can be reused; the bool is
    /// discarded.
    /// </summary>
    public async Task InvokeAsync(string name, TimeSpan timeout, Func<Task> func, CancellationToken cancellationToken = default)
    {
        await InvokeAsync(name, timeout, (Func<Task<bool>>)(async () =>
        {
            await func();
            return true;
        }), cancellationToken);
    }

    /// <summary>
    /// Tasks scheduled through this scheduler run on the STA thread but bypass queue-depth
    /// accounting and activity marking. Like the Invoke paths, this can auto-start the thread and
    /// so add a reference.
    /// </summary>
    public TaskScheduler GetTaskScheduler(string name)
    {
        var staThreadInfo = EnsureStartedOrThrow(name);

        if (staThreadInfo.Scheduler is null)
        {
            throw new InvalidOperationException($"STA thread with name '{name}' not started or initialized.");
        }

        return staThreadInfo.Scheduler;
    }

    /// <summary>
    /// Forces every count to 1 so that one release tears each thread down, whatever StartThread
    /// references are still outstanding. The releases use a zero timeout, so each one only posts
    /// its shutdown; the wait below is bounded and its outcome is ignored.
    /// </summary>
    public void ShutdownAll(TimeSpan timeout)
    {
        Task[] shutdownTasks;
        lock (_lock)
        {
            if (_staThreads.Count == 0)
            {
                return;
            }

            foreach (var info in _staThreads.Values)
            {
                info.ReferenceCount = 1;
            }
            // The keys are copied with ToList because each ReleaseThreadAsync removes its entry
            // synchronously, before its first await, which would break a direct enumeration of the
            // dictionary.
            shutdownTasks = _staThreads.Keys.ToList().Select(name => ReleaseThreadAsync(name, TimeSpan.Zero)).ToArray();
        }

        if (shutdownTasks.Length == 0)
        {
            return;
        }

        try
        {
            var all = Task.WhenAll(shutdownTasks);
            // A non-positive timeout becomes a 100 ms wait.
            var effective = timeout <= TimeSpan.Zero ? TimeSpan.FromMilliseconds(100) : timeout;
            all.Wait(effective);
        }
        catch (AggregateException)
        {
        }
    }

    /// <summary>
    /// Any exception from the provider, such as a failing flag read, yields a 10 s default.
    /// </summary>
    public TimeSpan GetDefaultTimeout(string name)
    {
        try
        {
            return _defaultTimeoutProvider(name);
        }
        catch
        {
            return TimeSpan.FromSeconds(10);
        }
    }

    /// <summary>
    /// Uses ordinal prefix matching where the first match wins; names that match no prefix use
    /// InteropHelpers.DefaultComTimeout.
    /// </summary>
    private TimeSpan DefaultTimeoutByThreadName(string name)
    {
        if (name.StartsWith(nameof(SpecificThreadTypes.OutlookTracker), StringComparison.Ordinal))
        {
            return OutlookTrackerTimeoutInMilliseconds;
        }

        if (name.StartsWith(nameof(SpecificThreadTypes.ValueExtractor), StringComparison.Ordinal))
        {
            return ValueExtractorTimeoutInSeconds;
        }

        if (name.StartsWith(nameof(SpecificThreadTypes.ActiveWindowTracker), StringComparison.Ordinal))
        {
            return ActiveWindowTrackerTimeoutInMilliseconds;
        }

        return InteropHelpers.DefaultComTimeout;
    }

    /// <summary>
    /// Returns false for names never started or already released, even while the released thread is
    /// still winding down.
    /// </summary>
    public bool IsThreadAlive(string name)
    {
        return TryGetThreadInfo(name, out var threadInfo) && threadInfo!.Thread.IsAlive;
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    protected virtual void Dispose(bool disposing)
    {
        // Nothing is released on the finalizer path.
        if (!disposing)
        {
            return;
        }

        ShutdownAll(TimeSpan.Zero);
        _cleanupTimer?.Dispose();
    }

    private bool TryGetThreadInfo(string name, out StaThreadInfo? threadInfo)
    {
        lock (_lock)
        {
            return _staThreads.TryGetValue(name, out threadInfo);
        }
    }

    /// <summary>
    /// Rejects when the current depth is at or above the limit. For example, with the default limit
    /// of 10, depths 0 to 9 are accepted and become 1 to 10, and depth 10 is rejected. A limit of 0
    /// or less rejects every call. Limits are read from flags on each call.
    /// </summary>
    private bool TryIncrementQueueDepth(string name, out int depth, out int limit)
    {
        lock (_queueLock)
        {
            var current = _queueDepthByName.GetValueOrDefault(name, 0);
            limit = GetQueueLimitByThreadName(name);
            if (current >= limit)
            {
                depth = current;
                if (SledgehammerEnabled)
                    ForceNativeCrash(name, current, limit);
                return false;
            }

            var next = current + 1;
            _queueDepthByName[name] = next;
            depth = next;
            return true;
        }
    }

    /// <summary>
    /// Never goes below zero, and leaves a missing entry missing, as after a release.
    /// </summary>
    private void DecrementQueueDepth(string name)
    {
        lock (_queueLock)
        {
            if (_queueDepthByName.TryGetValue(name, out var current) && current > 0)
            {
                _queueDepthByName[name] = current - 1;
            }
        }
    }

    private int GetQueueLimitByThreadName(string name)
    {
        if (name.StartsWith(nameof(SpecificThreadTypes.ValueExtractor), StringComparison.Ordinal))
        {
            return ValueExtractorTaskQueueLimit;
        }

        if (name.StartsWith(nameof(SpecificThreadTypes.ActiveWindowTracker), StringComparison.Ordinal))
        {
            return ActiveWindowTrackerTaskQueueLimit;
        }

        if (name.StartsWith(nameof(SpecificThreadTypes.OutlookTracker), StringComparison.Ordinal))
        {
            return OutlookTrackerTaskQueueLimit;
        }

        // Names that match none of the three prefixes get a limit of 10.
        return 10;
    }

    /// <summary>
    /// Records the overflow details, flushes them for up to one second, and then ends the process;
    /// it never returns normally.
    /// </summary>
    private void ForceNativeCrash(string name, int current, int limit)
    {
        // Log to Sentry before crashing
        if (_sentryService != null)
        {
            try
            {
                _sentryService.SetExtra("sta_thread_name", name);
                _sentryService.SetExtra("queue_depth", current);
                _sentryService.SetExtra("queue_limit", limit);
                // Read without taking _queueLock again because the only caller already holds it.
                _sentryService.SetExtra("all_queue_depths", string.Join("; ", _queueDepthByName.Select(kv => $"{kv.Key}={kv.Value}")));
                _sentryService.SetExtra("build_config", "RELEASE");
                _sentryService.UpdateRealTimeCrashContext();    
                _sentryService.AddBreadcrumb($"STA 🔨 sledgehammer: Queue limit reached for '{name}' (depth {current}/{limit})", "sta.sledgehammer");
                _sentryService.CaptureMessage($"STA 🔨 Sledgehammer activated: Queue overflow on '{name}'", Raldevan.Interop.SentryNative.SentryLevel.Fatal);
                _sentryService.Flush(timeoutMs: 1000); // Give it 1s to transmit before crash
            }
            catch (Exception ex)
            {
                // If logging fails, we still want to crash.
                _logger.Error("Failed to log sledgehammer to Sentry", ex);
            }
        }

        // Writing to IntPtr.Zero triggers an Access Violation (0xc0000005).
        unsafe
        {
            try
            {
                // This is a deliberate native crash to get the managed stack trace in logs
                Win32Api.NativeMethods.RtlZeroMemory(IntPtr.Zero, (IntPtr)1);
            }
            catch
            {
                // If somehow RtlZeroMemory didn't crash (unlikely due to AV), we must crash anyway
                Environment.FailFast($"Native crash attempt did not terminate the process");
            }
        }
    }

    private void MarkActive(string name)
    {
        lock (_activityLock)
        {
            _lastActivityByName[name] = DateTime.UtcNow;
        }
    }

    private void ClearActivity(string name)
    {
        lock (_activityLock)
        {
            _lastActivityByName.Remove(name);
        }
    }

    private void StartCleanupTimer()
    {
        // Exceptions are logged inside the callback, so a failing sweep does not stop the timer.
        _cleanupTimer = new System.Threading.Timer(_ =>
        {
            try
            {
                CleanupIdleThreads();
            }
            catch (Exception ex)
            {
                _logger.Warn("STA cleanup timer failed", data: new { ex });
            }
        }, null, TimeSpan.FromMinutes(1), TimeSpan.FromMinutes(1));
    }

    /// <summary>
    /// Each sweep calls ReleaseThread once per candidate, which removes one reference. For example,
    /// an idle thread with count 3 is torn down over three sweeps, because its activity entry stays
    /// until the last release.
    /// </summary>
    private void CleanupIdleThreads()
    {
        var cutoff = DateTime.UtcNow - IdleTtl;
        var candidates = new List<string>();

        lock (_activityLock)
        {
            // Takes a snapshot under _activityLock so that ReleaseThread, which takes the same
            // lock in ClearActivity, runs after the lock is released.
            candidates = _lastActivityByName.Where(kv => kv.Value < cutoff).Select(kv => kv.Key).ToList();
        }

        foreach (var name in candidates)
        {
            // Keep-alive threads are skipped; the other names, including those no longer
            // registered, go on to release.
            if (!TryGetThreadInfo(name, out var info) || info is null || !info.KeepAlive)
            {
                // Skip busy threads
                var isBusy = false;
                lock (_queueLock)
                {
                    // A thread with queued or running work is skipped until a later sweep.
                    isBusy = _queueDepthByName.TryGetValue(name, out var depth) && depth > 0;
                }
                if (isBusy)
                    continue;

                try
                {
                    ReleaseThread(name, TimeSpan.FromMilliseconds(IdleCleanupReleaseTimeoutMilliseconds));
                }
                catch (Exception ex)
                {
                    _logger.Warn("Idle STA cleanup failed", data: new { threadName = name, ex });
                }
            }
        }
    }

    /// <summary>
    /// Thread, Name and KeepAlive are set at creation under _lock. Form, Context and Scheduler are
    /// assigned later on the STA thread itself, so Context stays null until the thread has
    /// initialized. ReferenceCount changes only under _lock.
    /// </summary>
    private class StaThreadInfo
    {
        public System.Threading.Thread Thread { get; set; } = null!;
        public System.Threading.SynchronizationContext? Context { get; set; }
        public System.Threading.Tasks.TaskScheduler? Scheduler { get; set; }
        public System.Windows.Forms.Form? Form { get; set; }
        public int ReferenceCount { get; set; }
        /// <summary>
        /// Completes once the thread has its context, or faults if initialization throws before
        /// that.
        /// </summary>
        public TaskCompletionSource<bool> InitializationTcs { get; } = new();
        public bool KeepAlive { get; init; } = false;
        public string Name { get; init; } = string.Empty;
    }

    /// <summary>
    /// Returns a live, initialized thread. Otherwise it calls StartThread, which adds a reference
    /// each time it runs and waits for initialization, rethrowing an initialization failure before
    /// the retry. The final exception is reached only when the retry still finds no live,
    /// initialized thread.
    /// </summary>
    private StaThreadInfo EnsureStartedOrThrow(string name)
    {
        if (TryGetThreadInfo(name, out var info))
        {
            var alive = info?.Thread?.IsAlive == true;
            var hasContext = info?.Context != null;
            if (alive && hasContext)
                return info!;

            _logger.Warn($"STA thread not started/initialized; auto-starting", data: new { threadName = name, alive, hasContext });
        }

        // Auto-start with idempotent semantics (increments ReferenceCount)
        StartThread(name, keepAlive: IsKeepAliveName(name));

        // Retry
        if (TryGetThreadInfo(name, out info) && info is not null && info.Context is not null && info.Thread is { IsAlive: true })
        {
            return info;
        }

        _logger.Error($"Failed to auto-start STA thread", data: new { threadName = name });
        throw new InvalidOperationException($"STA thread with name '{name}' not started or initialized.");
    }

    /// <summary>
    /// Names that begin with either tracker prefix checked here are kept alive and are never
    /// released by the idle sweep.
    /// </summary>
    private static bool IsKeepAliveName(string name)
    {
        return name.StartsWith(nameof(SpecificThreadTypes.ActiveWindowTracker), StringComparison.Ordinal)
               || name.StartsWith(nameof(SpecificThreadTypes.OutlookTracker), StringComparison.Ordinal);
    }

    /// <summary>
    /// Gives Application.Run a window that never appears: SetVisibleCore always passes false, so
    /// neither Application.Run nor Show can make the form visible.
    /// </summary>
    private class HiddenForm : System.Windows.Forms.Form
    {
        protected override System.Windows.Forms.CreateParams CreateParams
        {
            get
            {
                var cp = base.CreateParams;
                cp.ExStyle |= 0x80;       // WS_EX_TOOLWINDOW
                cp.ExStyle |= 0x08000000; // WS_EX_NOACTIVATE
                return cp;
            }
        }

        protected override void SetVisibleCore(bool value)
        {
            // Prevent the form from ever becoming visible
            base.SetVisibleCore(false);
        }

        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            // Ensure we never show any UI
            this.Hide();
        }
    }

}
