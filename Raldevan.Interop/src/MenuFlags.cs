namespace Raldevan.Interop;

/// <summary>
/// The uFlags values of AppendMenu.
/// </summary>
[Flags]
public enum MenuFlags : uint
{
    MF_STRING = 0x00000000,
    MF_SEPARATOR = 0x00000800,
}
