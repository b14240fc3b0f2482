using System;
using System.ComponentModel;
using System.Linq;
using System.Runtime.Serialization;

namespace Raldevan.Base.Extensions;

/// <summary>
/// Reads the texts an enum member carries in its attributes.
/// </summary>
public static class EnumExtensions
{
    /// <summary>
    /// The member's EnumMember value, or null when it has none.
    /// </summary>
    public static string? GetEnumMemberValue<T>(this T value) where T : Enum
    {
        return GetAttribute<EnumMemberAttribute>(value)?.Value;
    }

    /// <summary>
    /// The member's Description, or its name when it has none.
    /// </summary>
    public static string GetDescription(this Enum value)
    {
        return GetAttribute<DescriptionAttribute>(value)?.Description ?? value.ToString();
    }

    private static TAttribute? GetAttribute<TAttribute>(Enum value) where TAttribute : Attribute
    {
        return value.GetType().GetField(value.ToString())?
            .GetCustomAttributes(typeof(TAttribute), false).OfType<TAttribute>().FirstOrDefault();
    }
}
