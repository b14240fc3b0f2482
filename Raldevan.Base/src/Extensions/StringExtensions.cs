using System.Diagnostics.CodeAnalysis;
using System.Linq;

namespace Raldevan.Base.Extensions;

/// <summary>
/// Stateless helper methods for working with strings.
/// </summary>
public static class StringExtensions
{
    /// <summary>
    /// Check if a string looks like JSON.
    /// 
    /// We consider it JSON if, ignoring whitespace, it starts with a bracket `{` or `[`, and ends with
    /// the related bracket `}` or `]`
    /// </summary>
    public static bool LooksLikeJson(this string value)
    {
        if (string.IsNullOrWhiteSpace(value))
        {
            return false;
        }

        char? firstChar = null;
        char? lastChar = null;

        // One pass over the non-whitespace characters; the first is kept and the last is
        // overwritten each time.
        foreach (var c in value.Where(c => !char.IsWhiteSpace(c)))
        {
            firstChar ??= c;
            lastChar = c;
        }

        // Not reachable after the whitespace check, but it keeps the switch from seeing null.
        if (firstChar == null && lastChar == null)
        {
            return false;
        }

        switch (firstChar)
        {
            // Only matching pairs count: "[1}" is rejected, and the inside is never parsed, so "{
            // bad" "}" passes.
            case '[' when lastChar == ']':
            case '{' when lastChar == '}':
                return true;

            default:
                return false;
        }
    }
}
