namespace Raldevan.Interop;

/// <summary>
/// Virtual-key codes passed to GetKeyState.
/// </summary>
public static class VirtualKeys
{
    public const int VK_SHIFT = 0x10;
    public const int VK_CONTROL = 0x11;
    /// <summary>
    /// The Alt key.
    /// </summary>
    public const int VK_MENU = 0x12;
}
