using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace Raldevan.Base.Extensions;

/// <summary>
/// Stateless helper methods for working with <see cref="MethodInfo"/> reflection objects.
/// </summary>
public static class MethodInfoExtensions
{
    /// <summary>
    /// Only the method name is returned when there are no open generic parameters, so a closed
    /// generic method loses its type arguments here.
    /// </summary>
    public static string GetName(this MethodInfo method, bool includeGenericArgs)
    {
        if (!method.ContainsGenericParameters)
        {
            return method.Name;
        }
        // Each generic argument is named through the type extension, which yields
        // "Namespace.Name", so the flag is passed down unchanged.
        return $"{method.Name}<{string.Join(", ", method.GetGenericArguments().Select(s => s.GetName(includeGenericArgs)))}>";
    }
}
