namespace Raldevan.Assistant.Extensions;

/// <summary>
/// The typed Control.Invoke that .NET Framework lacks.
/// </summary>
internal static class ControlExtensions
{
    public static T Invoke<T>(this Control control, Func<T> method) => (T)control.Invoke((Delegate)method);
}
