/*
 * Builds per-process STA thread names from the tag name and pid, adding a colon and the generation
 * only when the generation is above zero.
 */
namespace Raldevan.Interop;

public static partial class StaNames
{
    public static string ForProcess<TThread>(int pid, int generation = 0)
        where TThread : IStaThreadTag<TThread> =>
        generation > 0
            ? $"{IStaThreadManagerExtensions.Name<TThread>()}:{pid}:{generation}"
            : $"{IStaThreadManagerExtensions.Name<TThread>()}:{pid}";
}
