using System;
using System.Collections.Concurrent;

namespace Raldevan.Base.Helpers;

/// <summary>
/// A thread-safe cache of values deserialized from JSON text, keyed by target type and text, so a
/// flag read again does not parse the same JSON again.
/// </summary>
public static class JsonHelper
{
    private static readonly ConcurrentDictionary<(Type, string), (object Value, bool IsBad)> Cache = new();

    /// <summary>
    /// True with the cached value when this text was converted to T before; false when it never
    /// was, or when its conversion was marked bad.
    /// </summary>
    public static bool TryGet<T>(string json, out T value)
    {
        if (json != null && Cache.TryGetValue((typeof(T), json), out var entry) && !entry.IsBad)
        {
            value = (T)entry.Value;
            return true;
        }

        value = default;
        return false;
    }

    public static void Set<T>(string json, T value, bool markBad = false)
    {
        if (json != null)
        {
            Cache[(typeof(T), json)] = (value, markBad);
        }
    }
}
