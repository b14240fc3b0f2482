namespace Raldevan.Interop;

public static class Win32ApiEnums
{
    /// <summary>
    /// The dwFlags of RegisterApplicationRestart; NONE restarts after a crash, hang, update or reboot.
    /// </summary>
    [Flags]
    public enum RestartFlags : uint
    {
        NONE = 0,
    }

    public enum ShowWindowCommands
    {
        SW_SHOW = 5,
    }

    public enum InputType : uint
    {
        INPUT_KEYBOARD = 1,
    }

    public enum VirtualKeyCode : ushort
    {
        VK_MENU = 0x12,
    }

    [Flags]
    public enum KeyboardEventFlags : uint
    {
        NONE = 0,
        KEYEVENTF_KEYUP = 0x0002,
    }
}
