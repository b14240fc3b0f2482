using Raldevan.Base.Interfaces;
using Raldevan.Interfaces;
using Raldevan.Interop;
using Raldevan.Shared.Configuration.FeatureManager;

namespace Raldevan.Shared.ScreenReader;

public class ScreenReaderNotifier : IScreenReaderNotifier
{
    private const int SPI_SETSCREENREADER = 0x0047;
    private const int SPI_GETSCREENREADER = 0x0046;
    private const int SPIF_UPDATEINIFILE = 0x01;
    private const int SPIF_SENDCHANGE = 0x02;
    private static readonly nint HWND_BROADCAST = new IntPtr(0xffff);
    private const int WM_WININICHANGE = 0x001A;

    private readonly IWin32Api _win32Api;
    private bool? _isScreenReaderActive;
    protected readonly IFeatureManager FeatureManager;
    
    public ScreenReaderNotifier(IWin32Api win32Api, IFeatureManager featureManager)
    {
        _win32Api = win32Api;
        FeatureManager = featureManager;
    }
    
    public void SetScreenReaderActive()
    {
        if(!ScreenReaderNotifierEnabled) return;
        _win32Api.SystemParametersInfo(SPI_GETSCREENREADER, 0, out int isActive, 0);
        if (isActive != 0)
            return;
        _win32Api.SystemParametersInfo(SPI_SETSCREENREADER, 1, IntPtr.Zero, SPIF_SENDCHANGE | SPIF_UPDATEINIFILE);
        _isScreenReaderActive = true;
    }

    public void SetScreenReaderInactive()
    {
        if(!_isScreenReaderActive.GetValueOrDefault()) return;
        _win32Api.SystemParametersInfo(SPI_SETSCREENREADER, 0, IntPtr.Zero, SPIF_SENDCHANGE | SPIF_UPDATEINIFILE);
        _isScreenReaderActive = false;
    }

    private bool ScreenReaderNotifierEnabled => FeatureManager.GetFlag<bool>(FeatureCatalog.Feature.ScreenReaderNotifierEnabled);
}
