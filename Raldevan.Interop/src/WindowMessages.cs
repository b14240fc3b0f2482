namespace Raldevan.Interop;

public static class WindowMessages
{
    public const int WM_SYSCOMMAND = 0x0112;
}
