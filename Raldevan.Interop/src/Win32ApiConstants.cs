using System.Runtime.InteropServices;

namespace Raldevan.Interop;

public static class Win32ApiConstants
{
    public const int WH_KEYBOARD_LL = 13;
    public const int WH_MOUSE_LL = 14;

    /// <summary>
    /// Not readonly: RegisterPowerSettingNotification takes it by ref.
    /// </summary>
    public static Guid GUID_LIDSWITCH_STATE_CHANGE = new("BA3E0F4D-B817-4094-A2D1-D56379E6A0F3");

    [StructLayout(LayoutKind.Sequential)]
    public struct LASTINPUTINFO
    {
        public static readonly uint SizeOf = (uint)Marshal.SizeOf(typeof(LASTINPUTINFO));

        public uint cbSize;
        /// <summary>
        /// Tick count, in milliseconds since boot, of the last input event.
        /// </summary>
        public uint dwTime;
    }

    /// <summary>
    /// The lParam of WM_POWERBROADCAST with PBT_POWERSETTINGCHANGE; Data is the first byte of the
    /// setting's value.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct POWERBROADCAST_SETTING
    {
        public Guid PowerSetting;
        public uint DataLength;
        public byte Data;
    }
}
