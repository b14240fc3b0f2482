using System;
using System.Reflection;
using System.Threading.Tasks;

namespace Raldevan.Interop;

/// <summary>
/// Marks a type that names one kind of STA thread. The tag declares <c>public static string Name</c>;
/// static interface members do not run on .NET Framework, so the extensions below read it by reflection.
/// </summary>
public interface IStaThreadTag<TThread> where TThread : IStaThreadTag<TThread>
{
}

/// <summary>
/// The name-based STA thread calls, reached through a thread tag instead of a name.
/// </summary>
public static class IStaThreadManagerExtensions
{
    public static string Name<TThread>() where TThread : IStaThreadTag<TThread> =>
        (string)typeof(TThread).GetProperty("Name", BindingFlags.Public | BindingFlags.Static)!.GetValue(null);

    public static bool IsThreadAlive<TThread>(this IStaThreadManager manager) where TThread : IStaThreadTag<TThread> =>
        manager.IsThreadAlive(Name<TThread>());

    public static Task<string> StartThreadAsync<TThread>(this IStaThreadManager manager) where TThread : IStaThreadTag<TThread> =>
        manager.StartThreadAsync(Name<TThread>());

    public static TaskScheduler GetTaskScheduler<TThread>(this IStaThreadManager manager) where TThread : IStaThreadTag<TThread> =>
        manager.GetTaskScheduler(Name<TThread>());
}

public enum SpecificThreadTypes
{
    OutlookTracker,
    ValueExtractor,
    ActiveWindowTracker
}

public static class InteropHelpers
{
    public static readonly TimeSpan DefaultComTimeout = TimeSpan.FromSeconds(30);
}
