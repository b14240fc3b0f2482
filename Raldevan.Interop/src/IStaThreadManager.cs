using System;
using System.Threading;
using System.Threading.Tasks;

namespace Raldevan.Interop;

/// <summary>
/// Named STA threads, each with its own message loop, that callers start, post or invoke work on
/// and release.
/// </summary>
public interface IStaThreadManager
{
    Task<string> StartThreadAsync(string name);
    string StartThread(string name);
    void ReleaseThread(string name, TimeSpan timeout);
    Task<T> InvokeAsync<T>(string name, TimeSpan timeout, Func<Task<T>> func, CancellationToken cancellationToken = default);
    Task InvokeAsync(string name, TimeSpan timeout, Func<Task> func, CancellationToken cancellationToken = default);
    void Post(string name, Action action);
    TaskScheduler GetTaskScheduler(string name);
    bool IsThreadAlive(string name);
    void ShutdownAll(TimeSpan timeout);
}
