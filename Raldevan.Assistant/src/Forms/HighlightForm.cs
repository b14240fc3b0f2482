namespace Raldevan.Assistant.Forms;

/// <summary>
/// A coloured frame drawn around a screen rectangle: a borderless, top-most window that never
/// takes focus and lets mouse clicks through. Its inside is the transparency key, so only the
/// border shows.
/// </summary>
public class HighlightForm : Form
{
    private const int BorderWidth = 3;
    private const int WS_EX_TRANSPARENT = 0x20;
    private const int WS_EX_TOOLWINDOW = 0x80;
    private const int WS_EX_LAYERED = 0x80000;
    private const int WS_EX_NOACTIVATE = 0x08000000;
    private static readonly Color BorderColor = Color.Red;

    public HighlightForm()
    {
        FormBorderStyle = FormBorderStyle.None;
        ShowInTaskbar = false;
        StartPosition = FormStartPosition.Manual;
        TopMost = true;
        BackColor = Color.Magenta;
        TransparencyKey = Color.Magenta;
        SetStyle(ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw, true);
    }

    protected override bool ShowWithoutActivation => true;

    protected override CreateParams CreateParams
    {
        get
        {
            var cp = base.CreateParams;
            // WS_EX_TRANSPARENT on a layered window passes mouse input to the windows below.
            cp.ExStyle |= WS_EX_TRANSPARENT | WS_EX_TOOLWINDOW | WS_EX_LAYERED | WS_EX_NOACTIVATE;
            return cp;
        }
    }

    /// <summary>
    /// Frames bounds (screen coordinates), with the border just outside it. An empty rectangle
    /// hides the frame.
    /// </summary>
    public void HighlightElement(Rectangle bounds)
    {
        if (bounds.Width <= 0 || bounds.Height <= 0)
        {
            HideHighlight();
            return;
        }
        var frame = Rectangle.Inflate(bounds, BorderWidth, BorderWidth);
        if (Bounds != frame)
        {
            Bounds = frame;
            Invalidate();
        }
        if (!Visible)
            Show();
    }

    public void HideHighlight()
    {
        if (Visible)
            Hide();
    }

    protected override void OnPaint(PaintEventArgs e)
    {
        base.OnPaint(e);
        using var pen = new Pen(BorderColor, BorderWidth) { Alignment = System.Drawing.Drawing2D.PenAlignment.Inset };
        e.Graphics.DrawRectangle(pen, 0, 0, ClientSize.Width - 1, ClientSize.Height - 1);
    }
}
