/*
 * Wraps a COM object so it is released when the scope is disposed, for example in a using block; a
 * null or non-COM input leaves the scope empty. Detach hands the object out and clears the scope,
 * so a later Dispose has nothing to release.
 */
using System;





using System.Runtime.InteropServices;

namespace Raldevan.Interop;

public class ComScope<T> : IDisposable where T : class
{
    public T Instance { get; private set; }

    public ComScope(T comObject)
    {
        // A non-COM object is not kept, so the implicit bool conversion reports false for it.
        if (comObject != null && Marshal.IsComObject(comObject))
        {
            Instance = comObject;
        }
        else
        {
            Instance = null!;
        }
    }

    public static implicit operator T(ComScope<T> scope) => scope.Instance;
    public static implicit operator bool(ComScope<T> scope) => scope.Instance != null;

    public T Detach()
    {
        var instance = Instance;
        Instance = null!;
        return instance;
    }

    private bool _disposed = false;
    public void Dispose()
    {
        if (_disposed) return;
        _disposed = true;

        var instance = Instance;
        Instance = null!;
        Win32Api.SafeRelease(ref instance);
    }
}

public static class ComScope
{
    public static ComScope<TType> Create<TType>(TType obj) where TType : class
        => new ComScope<TType>(obj);
}

public static class ComScopeExtensions
{
    public static ComScope<T> AsScoped<T>(this T comObject) where T : class => new ComScope<T>(comObject);
}
