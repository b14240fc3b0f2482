using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Raldevan.Base.Interfaces;

namespace Raldevan.Base.Extensions;

/// <summary>
/// Stateless helper methods for working with <see cref="Task"/>s.
/// </summary>
public static class TaskExtensions
{
    /// <summary>
    /// Observes an awaited <see cref="Task"/> with the intent to suppress unhandled exception.
    /// Can be used when you want a non-blocking fire-and-forget behavior, and the completion and any exception thrown can be ignored.
    /// </summary>
    /// <param name="task">The task to fire-and-forget</param>
    /// <param name="logger"><see cref="ILogger"/>As exceptions are suppressed, a logger is required.</param>
    /// <param name="logCanceled">True to log operation canceled exceptions, false to ignore them </param>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static void FireAndForget(this Task task, ILogger logger, bool logCanceled = false)
    {
        // Cancellation is dropped before the handler when logCanceled is false, and the lambda
        // checks it again for the same reason.
        FireAndForget(
            task,
            ex =>
            {
                if (ex is OperationCanceledException && !logCanceled)
                {
                    return;
                }

                // A failing logger must not escape, because the caller never observes this task.
                try
                {
                    logger?.Error("An exception was thrown in a fire-and-forget task.", ex);
                }
                catch
                {
                    // ignored
                }
            },
            !logCanceled
        );
    }

    /// <summary>
    /// Observes an awaited <see cref="Task"/> with the intent to suppress unhandled exception.
    /// Can be used when you want a non-blocking fire-and-forget behavior, and the completion and any exception thrown can be ignored.
    /// </summary>
    /// <param name="task">The task to fire-and-forget</param>
    /// <param name="exceptionHandler">Optional exception handler.
    ///     If it's not implemented, the exception will still be suppressed and not thrown</param>
    /// <param name="ignoreCancellation">True to ignore operation canceled exceptions, false to pass them to the handler </param>
    private static async void FireAndForget(this Task task, Action<Exception> exceptionHandler = null, bool ignoreCancellation = true)
    {
        // async void has no task to carry a fault, so anything escaping here would reach the
        // synchronization context or crash the process; every path is caught.
        try
        {
            // A null task is treated as already complete and nothing is logged.
            if (task == null)
            {
                return;
            }

            try
            {
                // ConfigureAwait(false) keeps the continuation off the caller's context, so a busy
                // or gone UI thread does not delay handling.
                await task.ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                // TaskCanceledException derives from OperationCanceledException, so both are
                // skipped.
                if (ignoreCancellation && ex is OperationCanceledException)
                {
                    return;
                }

                try
                {
                    exceptionHandler?.Invoke(ex);
                }
                catch
                {
                    // It didn't work, but an exception here should be ignored
                }
            }
        }
        catch
        {
            // This can happen in the event something gets cancelled or disposed while awaiting. We want to suppress the error
        }
    }
}
