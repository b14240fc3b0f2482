using System;
using System.Runtime.InteropServices;
using System.Security;

namespace Raldevan.Base.Extensions;

/// <summary>
/// Moves token text in and out of SecureString.
/// </summary>
public static class SecureStringExtensions
{
    public static SecureString ToSecureString(this string value)
    {
        var secure = new SecureString();
        // A null string gives an empty SecureString.
        foreach (var character in value ?? string.Empty)
        {
            secure.AppendChar(character);
        }

        // Read-only, so no code handed the result can append to it.
        secure.MakeReadOnly();
        return secure;
    }

    public static string ToPlainString(this SecureString value)
    {
        if (value == null)
        {
            // Null in, null out.
            return null;
        }

        var pointer = IntPtr.Zero;
        try
        {
            // The unmanaged copy is zeroed and freed in the finally block, even if reading it
            // throws.
            pointer = Marshal.SecureStringToGlobalAllocUnicode(value);
            return Marshal.PtrToStringUni(pointer);
        }
        finally
        {
            Marshal.ZeroFreeGlobalAllocUnicode(pointer);
        }
    }
}
