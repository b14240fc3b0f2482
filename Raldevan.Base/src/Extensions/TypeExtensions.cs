/*
 * Builds a namespace-qualified type name, recursing into generic arguments.
 */
using System;
using System.Linq;

namespace Raldevan.Base.Extensions;

/// <summary>
/// Stateless helper methods for working with <see cref="System.Type"/>.
/// </summary>
public static class TypeExtensions
{
    public static string GetName(this Type type, bool includeGenericArgs)
    {
        if (!type.GenericTypeArguments.Any())
        {
            return $"{type.Namespace}.{type.Name}";
        }

        // With includeGenericArgs false, only one comma per argument is shown, so
        // Dictionary<string,int> yields "System.Collections.Generic.Dictionary`2<,,>"; nested
        // arguments always recurse with true.
        return includeGenericArgs
            ? $"{type.Namespace}.{type.Name}<{string.Join(", ", type.GenericTypeArguments.Select(s => s.GetName(true)))}>"
            : $"{type.Namespace}.{type.Name}<{string.Empty.PadRight(type.GenericTypeArguments.Count(), ',')}>";
    }
}
