// Stand-in for the toast notification builder (the OS notification centre, not rebuilt here; the
// served package's .NET Framework dependency is not): Show puts the toast in an in-memory history,
// which History.Clear empties.
using System.Collections.Generic;

namespace Microsoft.Toolkit.Uwp.Notifications
{
    public class ToastContentBuilder
    {
        private readonly Dictionary<string, string> _arguments = new();
        private readonly List<string> _texts = new();

        public ToastContentBuilder AddArgument(string key, string value)
        {
            _arguments[key] = value;
            return this;
        }

        public ToastContentBuilder AddArgument(string key, int value) => AddArgument(key, value.ToString());

        public ToastContentBuilder AddText(string text)
        {
            _texts.Add(text);
            return this;
        }

        public void Show() => ToastNotificationManagerCompat.History.Add(string.Join("\n", _texts));
    }

    public static class ToastNotificationManagerCompat
    {
        public static ToastHistory History { get; } = new();
    }

    public class ToastHistory
    {
        private readonly List<string> _toasts = new();

        public IReadOnlyList<string> Toasts
        {
            get { lock (_toasts) return _toasts.ToArray(); }
        }

        internal void Add(string toast)
        {
            lock (_toasts) _toasts.Add(toast);
        }

        public void Clear()
        {
            lock (_toasts) _toasts.Clear();
        }
    }
}
