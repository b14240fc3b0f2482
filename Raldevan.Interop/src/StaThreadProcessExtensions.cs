/*
 * Routes work for a tagged STA thread to one thread per target process, naming each thread from
 * the tag, the process id and an optional generation. Most overloads take uint, int? or uint? ids,
 * normalize them to int and forward to an int-id overload. The int-id methods shown here reject
 * non-positive ids, build the name through StaNames.ForProcess, start the thread if it is not
 * alive, and then pass the delegate to the manager's name-based calls. StartThread returns the
 * name it used and ReleaseThread rebuilds that name, so a release must use the same tag, id and
 * generation as the start.
 */
namespace Raldevan.Interop;

public static partial class StaThreadProcessExtensions
{
    /// <summary>
    /// Maps each accepted id form to int. An int passes through and a null becomes 0, which
    /// IsValidPid rejects. A uint above int.MaxValue is clamped: 4294967295u becomes 2147483647
    /// rather than the -1 an unchecked cast would give.
    /// </summary>
    private static int NormalizePid(int pid) => pid;
    private static int NormalizePid(int? pid) => pid ?? 0;
    private static int NormalizePid(uint pid) => pid > int.MaxValue ? int.MaxValue : (int) pid;
    /// <summary>
    /// A null uint? becomes 0, and any other value goes through the clamping uint overload.
    /// </summary>
    private static int NormalizePid(uint? pid) => pid == null ? 0 : NormalizePid(pid.Value);

    /// <summary>
    /// These no-timeout overloads only normalize the id and forward to the matching int-id
    /// InvokeAsync overload. The caller's delegate and token pass through unchanged.
    /// </summary>
    public static Task InvokeAsync<TThread>(this IStaThreadManager manager, uint pid, Func<Task> func, CancellationToken cancellationToken = default)
        where TThread : IStaThreadTag<TThread> =>
        manager.InvokeAsync<TThread>(NormalizePid(pid), func, cancellationToken);

    public static Task InvokeAsync<TThread>(this IStaThreadManager manager, int? pid, Func<Task> func, CancellationToken cancellationToken = default)
        where TThread : IStaThreadTag<TThread> =>
        manager.InvokeAsync<TThread>(NormalizePid(pid), func, cancellationToken);

    public static Task InvokeAsync<TThread>(this IStaThreadManager manager, uint? pid, Func<Task> func, CancellationToken cancellationToken = default)
        where TThread : IStaThreadTag<TThread> =>
        manager.InvokeAsync<TThread>(NormalizePid(pid), func, cancellationToken);

    /// <summary>
    /// The same forwarding applies to delegates that produce a result.
    /// </summary>
    public static Task<TResult> InvokeAsync<TThread, TResult>(this IStaThreadManager manager, uint pid, Func<Task<TResult>> func, CancellationToken cancellationToken = default)
        where TThread : IStaThreadTag<TThread> =>
        manager.InvokeAsync<TThread, TResult>(NormalizePid(pid), func, cancellationToken);

    public static Task<TResult> InvokeAsync<TThread, TResult>(this IStaThreadManager manager, int? pid, Func<Task<TResult>> func, CancellationToken cancellationToken = default)
        where TThread : IStaThreadTag<TThread> =>
        manager.InvokeAsync<TThread, TResult>(NormalizePid(pid), func, cancellationToken);

    public static Task<TResult> InvokeAsync<TThread, TResult>(this IStaThreadManager manager, uint? pid, Func<Task<TResult>> func, CancellationToken cancellationToken = default)
        where TThread : IStaThreadTag<TThread> =>
        manager.InvokeAsync<TThread, TResult>(NormalizePid(pid), func, cancellationToken);

    /// <summary>
    /// Core timed call: it validates the id, derives the generation-0 thread name, starts that
    /// thread if needed, and returns the manager's task for running func there within the timeout.
    /// No generation is passed, so this always targets the name without a suffix; pid 4321 maps to
    /// "&lt;tag name&gt;:4321". A thread started with generation 1 or higher is not reached by this
    /// call.
    /// </summary>
    public static Task<TResult> InvokeAsync<TThread, TResult>(this IStaThreadManager manager, TimeSpan timeout, int pid, Func<Task<TResult>> func, CancellationToken cancellationToken = default)
        where TThread : IStaThreadTag<TThread>
    {
        // Ids of zero or below throw before any thread is looked up or started, including the 0
        // that comes from a null id.
        if (!IsValidPid(pid))
            throw new InvalidOperationException("Invalid PID; refusing to start per-process STA thread.");

        var name = GetThreadNameForPid<TThread>(pid);
        // The thread is started before the delegate is handed over, so the first call for a
        // process creates its thread and later calls reuse it.
        EnsureStarted(manager, name);
        return manager.InvokeAsync(name, timeout, func, cancellationToken);
    }

    /// <summary>
    /// Timed overloads normalize the id and delegate to the int version above, so the same
    /// validation and naming apply.
    /// </summary>
    public static Task<TResult> InvokeAsync<TThread, TResult>(this IStaThreadManager manager, TimeSpan timeout, uint pid, Func<Task<TResult>> func, CancellationToken cancellationToken = default)
        where TThread : IStaThreadTag<TThread> =>
        InvokeAsync<TThread, TResult>(manager, timeout, NormalizePid(pid), func, cancellationToken);

    public static Task<TResult> InvokeAsync<TThread, TResult>(this IStaThreadManager manager, TimeSpan timeout, int? pid, Func<Task<TResult>> func, CancellationToken cancellationToken = default)
        where TThread : IStaThreadTag<TThread> =>
        InvokeAsync<TThread, TResult>(manager, timeout, NormalizePid(pid), func, cancellationToken);

    public static Task<TResult> InvokeAsync<TThread, TResult>(this IStaThreadManager manager, TimeSpan timeout, uint? pid, Func<Task<TResult>> func, CancellationToken cancellationToken = default)
        where TThread : IStaThreadTag<TThread> =>
        InvokeAsync<TThread, TResult>(manager, timeout, NormalizePid(pid), func, cancellationToken);

    /// <summary>
    /// Coalesced overloads without a timeout normalize the id and forward to the int-id coalesced
    /// overload. The key is passed through unchanged.
    /// </summary>
    public static Task<TResult> InvokeAsyncCoalesced<TThread, TResult>(this IStaThreadManager manager, uint pid, string key, Func<Task<TResult>> func, CancellationToken cancellationToken = default)
        where TThread : IStaThreadTag<TThread> =>
        manager.InvokeAsyncCoalesced<TThread, TResult>(NormalizePid(pid), key, func, cancellationToken);

    public static Task<TResult> InvokeAsyncCoalesced<TThread, TResult>(this IStaThreadManager manager, int? pid, string key, Func<Task<TResult>> func, CancellationToken cancellationToken = default)
        where TThread : IStaThreadTag<TThread> =>
        manager.InvokeAsyncCoalesced<TThread, TResult>(NormalizePid(pid), key, func, cancellationToken);

    public static Task<TResult> InvokeAsyncCoalesced<TThread, TResult>(this IStaThreadManager manager, uint? pid, string key, Func<Task<TResult>> func, CancellationToken cancellationToken = default)
        where TThread : IStaThreadTag<TThread> =>
        manager.InvokeAsyncCoalesced<TThread, TResult>(NormalizePid(pid), key, func, cancellationToken);

    /// <summary>
    /// Timed coalesced core: it uses the same validation, generation-0 naming and start-if-needed
    /// steps as the timed InvokeAsync. It then forwards key and timeout to the manager's coalesced
    /// call, which decides how calls that share a key are treated.
    /// </summary>
    public static Task<TResult> InvokeAsyncCoalesced<TThread, TResult>(this IStaThreadManager manager, int pid, string key, TimeSpan timeout, Func<Task<TResult>> func, CancellationToken cancellationToken = default)
        where TThread : IStaThreadTag<TThread>
    {
        if (!IsValidPid(pid))
            throw new InvalidOperationException("Invalid PID; refusing to start per-process STA thread.");

        var name = GetThreadNameForPid<TThread>(pid);
        EnsureStarted(manager, name);
        return manager.InvokeAsyncCoalesced<TResult>(name, key, timeout, func, cancellationToken);
    }

    public static Task<TResult> InvokeAsyncCoalesced<TThread, TResult>(this IStaThreadManager manager, uint pid, string key, TimeSpan timeout, Func<Task<TResult>> func, CancellationToken cancellationToken = default)
        where TThread : IStaThreadTag<TThread> =>
        manager.InvokeAsyncCoalesced<TThread, TResult>(NormalizePid(pid), key, timeout, func, cancellationToken);

    public static Task<TResult> InvokeAsyncCoalesced<TThread, TResult>(this IStaThreadManager manager, int? pid, string key, TimeSpan timeout, Func<Task<TResult>> func, CancellationToken cancellationToken = default)
        where TThread : IStaThreadTag<TThread> =>
        manager.InvokeAsyncCoalesced<TThread, TResult>(NormalizePid(pid), key, timeout, func, cancellationToken);

    public static Task<TResult> InvokeAsyncCoalesced<TThread, TResult>(this IStaThreadManager manager, uint? pid, string key, TimeSpan timeout, Func<Task<TResult>> func, CancellationToken cancellationToken = default)
        where TThread : IStaThreadTag<TThread> =>
        manager.InvokeAsyncCoalesced<TThread, TResult>(NormalizePid(pid), key, timeout, func, cancellationToken);

    /// <summary>
    /// Result-less coalesced form: it wraps func in a delegate that awaits it and yields true, so
    /// the generic coalesced path can be reused. The resulting Task&lt;bool&gt; is returned typed
    /// as a plain Task, and the true value carries no meaning for callers.
    /// </summary>
    public static Task InvokeAsyncCoalesced<TThread>(this IStaThreadManager manager, int pid, string key, Func<Task> func, CancellationToken cancellationToken = default)
        where TThread : IStaThreadTag<TThread> =>
        manager.InvokeAsyncCoalesced<TThread, bool>(
            pid,
            key,
            async () =>
            {
                // ConfigureAwait(false) lets the wrapper continue without returning to a captured
                // context. An exception from func propagates through the returned task.
                await func().ConfigureAwait(false);
                return true;
            },
            cancellationToken);

    /// <summary>
    /// Normalizes the id and forwards to the int form above.
    /// </summary>
    public static Task InvokeAsyncCoalesced<TThread>(this IStaThreadManager manager, uint pid, string key, Func<Task> func, CancellationToken cancellationToken = default)
        where TThread : IStaThreadTag<TThread> =>
        manager.InvokeAsyncCoalesced<TThread>(NormalizePid(pid), key, func, cancellationToken);

    public static Task InvokeAsyncCoalesced<TThread>(this IStaThreadManager manager, int? pid, string key, Func<Task> func, CancellationToken cancellationToken = default)
        where TThread : IStaThreadTag<TThread> =>
        manager.InvokeAsyncCoalesced<TThread>(NormalizePid(pid), key, func, cancellationToken);

    public static Task InvokeAsyncCoalesced<TThread>(this IStaThreadManager manager, uint? pid, string key, Func<Task> func, CancellationToken cancellationToken = default)
        where TThread : IStaThreadTag<TThread> =>
        manager.InvokeAsyncCoalesced<TThread>(NormalizePid(pid), key, func, cancellationToken);

    /// <summary>
    /// Starts the thread for a process and generation, or reuses it if it is alive, and returns its
    /// name. Pid 4321 with generation 2 gives "&lt;tag name&gt;:4321:2", while generation 0 or
    /// below gives "&lt;tag name&gt;:4321".
    /// </summary>
    public static string StartThread<TThread>(this IStaThreadManager manager, int pid, int generation = 0)
        where TThread : IStaThreadTag<TThread>
    {
        if (!IsValidPid(pid))
            throw new InvalidOperationException("Invalid PID; refusing to start per-process STA thread.");

        // The generation is part of the name, so different generations for one pid are separate
        // threads.
        var name = GetThreadNameForPid<TThread>(pid, generation);
        EnsureStarted(manager, name);
        return name;
    }

    /// <summary>
    /// Id-normalizing forms of StartThread; a null id becomes 0 and throws in the int form.
    /// </summary>
    public static string StartThread<TThread>(this IStaThreadManager manager, uint pid, int generation = 0)
        where TThread : IStaThreadTag<TThread> =>
        manager.StartThread<TThread>(NormalizePid(pid), generation);

    public static string StartThread<TThread>(this IStaThreadManager manager, int? pid, int generation = 0)
        where TThread : IStaThreadTag<TThread> =>
        manager.StartThread<TThread>(NormalizePid(pid), generation);

    public static string StartThread<TThread>(this IStaThreadManager manager, uint? pid, int generation = 0)
        where TThread : IStaThreadTag<TThread> =>
        manager.StartThread<TThread>(NormalizePid(pid), generation);

    /// <summary>
    /// Releases the named thread through the manager within the given timeout and never starts one.
    /// The caller must pass the generation used at start, because the name is rebuilt from it.
    /// </summary>
    public static void ReleaseThread<TThread>(
        this IStaThreadManager manager,
        int pid,
        TimeSpan timeout,
        int generation = 0)
        where TThread : IStaThreadTag<TThread>
    {
        // The same positive-id check as the start paths applies, so a null or zero id throws and
        // nothing is released.
        if (!IsValidPid(pid))
            throw new InvalidOperationException("Invalid PID; refusing to start per-process STA thread.");

        var name = GetThreadNameForPid<TThread>(pid, generation);
        manager.ReleaseThread(name, timeout);
    }

    /// <summary>
    /// Id-normalizing forms of ReleaseThread forward to the int form.
    /// </summary>
    public static void ReleaseThread<TThread>(
        this IStaThreadManager manager,
        uint pid,
        TimeSpan timeout,
        int generation = 0)
        where TThread : IStaThreadTag<TThread> =>
        manager.ReleaseThread<TThread>(NormalizePid(pid), timeout, generation);

    public static void ReleaseThread<TThread>(
        this IStaThreadManager manager,
        int? pid,
        TimeSpan timeout,
        int generation = 0)
        where TThread : IStaThreadTag<TThread> =>
        manager.ReleaseThread<TThread>(NormalizePid(pid), timeout, generation);

    public static void ReleaseThread<TThread>(
        this IStaThreadManager manager,
        uint? pid,
        TimeSpan timeout,
        int generation = 0)
        where TThread : IStaThreadTag<TThread> =>
        manager.ReleaseThread<TThread>(NormalizePid(pid), timeout, generation);

    /// <summary>
    /// Checks liveness first so a running thread with this name is reused; a thread is started only
    /// when it is reported not alive.
    /// </summary>
    private static void EnsureStarted(IStaThreadManager manager, string name)
    {
        if (!manager.IsThreadAlive(name))
            manager.StartThread(name);
    }

    /// <summary>
    /// Valid ids are strictly positive; after a uint is clamped, that means any value from 1 to
    /// int.MaxValue.
    /// </summary>
    private static bool IsValidPid(int pid) => pid > 0;
    /// <summary>
    /// Every path here turns tag, id and generation into a thread name through this one helper, so
    /// all of them name threads the same way.
    /// </summary>
    private static string GetThreadNameForPid<TThread>(int pid, int generation = 0)
        where TThread : IStaThreadTag<TThread> =>
        StaNames.ForProcess<TThread>(pid, generation);

    /// <summary>
    /// Synchronous Invoke overloads normalize the id and forward to the int-id Invoke. These handle
    /// result-returning functions and the ones below handle actions.
    /// </summary>
    public static TResult Invoke<TThread, TResult>(this IStaThreadManager manager, uint pid, Func<TResult> func, CancellationToken cancellationToken = default)
        where TThread : IStaThreadTag<TThread> =>
        manager.Invoke<TThread, TResult>(NormalizePid(pid), func, cancellationToken);

    public static TResult Invoke<TThread, TResult>(this IStaThreadManager manager, int? pid, Func<TResult> func, CancellationToken cancellationToken = default)
        where TThread : IStaThreadTag<TThread> =>
        manager.Invoke<TThread, TResult>(NormalizePid(pid), func, cancellationToken);

    public static TResult Invoke<TThread, TResult>(this IStaThreadManager manager, uint? pid, Func<TResult> func, CancellationToken cancellationToken = default)
        where TThread : IStaThreadTag<TThread> =>
        manager.Invoke<TThread, TResult>(NormalizePid(pid), func, cancellationToken);

    /// <summary>
    /// Action forms of the same forwarding.
    /// </summary>
    public static void Invoke<TThread>(this IStaThreadManager manager, uint pid, Action action, CancellationToken cancellationToken = default)
        where TThread : IStaThreadTag<TThread> =>
        manager.Invoke<TThread>(NormalizePid(pid), action, cancellationToken);

    public static void Invoke<TThread>(this IStaThreadManager manager, int? pid, Action action, CancellationToken cancellationToken = default)
        where TThread : IStaThreadTag<TThread> =>
        manager.Invoke<TThread>(NormalizePid(pid), action, cancellationToken);

    public static void Invoke<TThread>(this IStaThreadManager manager, uint? pid, Action action, CancellationToken cancellationToken = default)
        where TThread : IStaThreadTag<TThread> =>
        manager.Invoke<TThread>(NormalizePid(pid), action, cancellationToken);
}
