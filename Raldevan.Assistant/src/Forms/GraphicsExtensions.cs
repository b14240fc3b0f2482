using System.Drawing;

namespace Raldevan.Assistant.Forms;

/// <summary>
/// Extension methods for <see cref="Graphics"/>.
/// </summary>
internal static class GraphicsExtensions
{
    /// <summary>
    /// Gets the device context handle of the <see cref="Graphics"/> object.
    /// </summary>
    public static nint GetHdcSafe(this Graphics g) => g.GetHdc();
}
