// Stand-in for FlaUI (FlaUI.Core and FlaUI.UIA3), a wrapper over UI Automation, which is part of
// Windows and absent here. There is no accessibility tree to read: the desktop root element is the
// only element (named "Desktop", a Pane spanning the virtual screen, with no children), FromPoint
// answers it, any other property is unknown and no pattern is supported. Capture.Rectangle really
// copies the screen. Only the members the project's code uses are here.
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;
using FlaUI.Core.AutomationElements;
using FlaUI.Core.Definitions;
using FlaUI.Core.Identifiers;
using FlaUI.Core.Patterns;

namespace FlaUI.Core
{
    /// <summary>
    /// A property read from an element. An unknown property answers default from ValueOrDefault
    /// and false from TryGetValue.
    /// </summary>
    public sealed class AutomationProperty<T>
    {
        private readonly bool _known;
        private readonly T? _value;

        internal AutomationProperty()
        {
        }

        internal AutomationProperty(T value)
        {
            _known = true;
            _value = value;
        }

        public T? ValueOrDefault => _value;

        public bool TryGetValue(out T? value)
        {
            value = _value;
            return _known;
        }
    }

    /// <summary>
    /// A control pattern of an element; none is supported, so PatternOrDefault is always null.
    /// </summary>
    public sealed class AutomationPattern<T> where T : class
    {
        public T? PatternOrDefault => null;
    }

    /// <summary>
    /// Walks the element tree upwards.
    /// </summary>
    public interface ITreeWalker
    {
        AutomationElement? GetParent(AutomationElement element);
    }

    public sealed class TreeWalkerFactory
    {
        public ITreeWalker GetControlViewWalker() => new ParentWalker();

        private sealed class ParentWalker : ITreeWalker
        {
            public AutomationElement? GetParent(AutomationElement element) => element.Parent;
        }
    }

    public static class Debug
    {
        /// <summary>
        /// Every element this stand-in hands out is the desktop root, whose path is "/".
        /// </summary>
        public static string GetXPathToElement(AutomationElement element, AutomationElement? rootElement = null) => "/";
    }
}

namespace FlaUI.Core.AutomationElements
{
    /// <summary>
    /// A UI element. Only the desktop root exists here; it has no parent and no children.
    /// </summary>
    public class AutomationElement
    {
        internal AutomationElement(AutomationElementProperties properties)
        {
            Properties = properties;
        }

        public AutomationElementProperties Properties { get; }

        public AutomationElementPatterns Patterns { get; } = new();

        public Rectangle BoundingRectangle => Properties.BoundingRectangle.ValueOrDefault;

        public AutomationElement? Parent => null;

        public AutomationElement[] FindAllChildren() => Array.Empty<AutomationElement>();

        /// <summary>
        /// The element has no descendants, so only a path naming the element itself ("", "." or
        /// "/") finds anything.
        /// </summary>
        public AutomationElement? FindFirstByXPath(string xPath) =>
            xPath.Trim() is "" or "." or "/" ? this : null;

        public PatternId[] GetSupportedPatterns() => Array.Empty<PatternId>();
    }

    public sealed class AutomationElementProperties
    {
        internal AutomationElementProperties(string name, ControlType controlType, Rectangle boundingRectangle)
        {
            Name = new AutomationProperty<string>(name);
            ControlType = new AutomationProperty<ControlType>(controlType);
            BoundingRectangle = new AutomationProperty<Rectangle>(boundingRectangle);
        }

        public AutomationProperty<string> Name { get; }
        public AutomationProperty<ControlType> ControlType { get; }
        public AutomationProperty<Rectangle> BoundingRectangle { get; }
        public AutomationProperty<string> AutomationId { get; } = new();
        public AutomationProperty<string> ClassName { get; } = new();
        public AutomationProperty<string> FrameworkId { get; } = new();
        public AutomationProperty<string> HelpText { get; } = new();
        public AutomationProperty<bool> IsEnabled { get; } = new();
        public AutomationProperty<bool> IsOffscreen { get; } = new();
        public AutomationProperty<string> LocalizedControlType { get; } = new();
        public AutomationProperty<IntPtr> NativeWindowHandle { get; } = new();
        public AutomationProperty<int> ProcessId { get; } = new();
        public AutomationProperty<int[]> RuntimeId { get; } = new();
    }

    public sealed class AutomationElementPatterns
    {
        public AutomationPattern<ITextPattern> Text { get; } = new();
        public AutomationPattern<IValuePattern> Value { get; } = new();
    }
}

namespace FlaUI.Core.Capturing
{
    public static class Capture
    {
        /// <summary>
        /// Copies the screen area into a new bitmap.
        /// </summary>
        public static CaptureImage Rectangle(Rectangle bounds)
        {
            var bitmap = new Bitmap(bounds.Width, bounds.Height, PixelFormat.Format32bppArgb);
            try
            {
                using var graphics = Graphics.FromImage(bitmap);
                graphics.CopyFromScreen(bounds.Location, Point.Empty, bounds.Size);
                return new CaptureImage(bitmap);
            }
            catch
            {
                bitmap.Dispose();
                throw;
            }
        }
    }

    /// <summary>
    /// A captured image; disposing it disposes the bitmap.
    /// </summary>
    public sealed class CaptureImage : IDisposable
    {
        internal CaptureImage(Bitmap bitmap)
        {
            Bitmap = bitmap;
        }

        public Bitmap Bitmap { get; }

        public void Dispose() => Bitmap.Dispose();
    }
}

namespace FlaUI.Core.Conditions
{
    /// <summary>
    /// Present because the project's code imports this namespace; nothing here builds conditions.
    /// </summary>
    public sealed class ConditionFactory
    {
        private ConditionFactory()
        {
        }
    }
}

namespace FlaUI.Core.Definitions
{
    public enum ControlType
    {
        Unknown,
        Pane
    }
}

namespace FlaUI.Core.Identifiers
{
    /// <summary>
    /// Names a control pattern. No element supports one here, so none is ever created.
    /// </summary>
    public sealed class PatternId
    {
        private PatternId(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }
}

namespace FlaUI.Core.Patterns
{
    public interface IValuePattern
    {
        AutomationProperty<string> Value { get; }
    }

    public interface ITextPattern
    {
        ITextRange DocumentRange { get; }
    }

    public interface ITextRange
    {
        /// <summary>
        /// The range's text, cut at maxLength characters; -1 means no limit.
        /// </summary>
        string GetText(int maxLength);
    }
}

namespace FlaUI.Core.Tools
{
    public static class Retry
    {
        /// <summary>
        /// Calls checkMethod until it returns non-null or the timeout (default 1 s) passes, waiting
        /// interval (default 100 ms) between calls. The result is null on timeout.
        /// </summary>
        public static RetryResult<T> WhileNull<T>(Func<T?> checkMethod, TimeSpan? timeout = null, TimeSpan? interval = null)
            where T : class
        {
            var limit = timeout ?? TimeSpan.FromSeconds(1);
            var wait = interval ?? TimeSpan.FromMilliseconds(100);
            var stopwatch = System.Diagnostics.Stopwatch.StartNew();
            while (true)
            {
                var result = checkMethod();
                if (result != null || stopwatch.Elapsed >= limit)
                    return new RetryResult<T>(result);
                Thread.Sleep(wait);
            }
        }
    }

    public sealed class RetryResult<T> where T : class
    {
        internal RetryResult(T? result)
        {
            Result = result;
        }

        public T? Result { get; }
    }
}

namespace FlaUI.UIA3
{
    /// <summary>
    /// The UI Automation entry point. The timeouts are kept but nothing here waits on UI Automation.
    /// </summary>
    public class UIA3Automation : IDisposable
    {
        public TimeSpan TransactionTimeout { get; set; }

        public TimeSpan ConnectionTimeout { get; set; }

        public FlaUI.Core.TreeWalkerFactory TreeWalkerFactory { get; } = new();

        public AutomationElement GetDesktop() =>
            new(new AutomationElementProperties("Desktop", ControlType.Pane, SystemInformation.VirtualScreen));

        /// <summary>
        /// The desktop root is the only element, so every point answers it.
        /// </summary>
        public AutomationElement FromPoint(Point point) => GetDesktop();

        /// <summary>
        /// No element has a native window handle here, so every handle fails.
        /// </summary>
        public AutomationElement FromHandle(IntPtr hwnd) =>
            throw new ArgumentException($"No UI Automation element for window handle 0x{hwnd.ToInt64():X}: UI Automation is not available.", nameof(hwnd));

        public void Dispose()
        {
        }
    }
}
