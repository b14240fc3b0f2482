// Stand-in for the WinForms WebView2 control, which needs the Windows WebView2 runtime (not
// available here). It is headless and renders nothing: navigation fetches pages over HTTP (or from
// a mapped folder) and raises the navigation events, but no page is shown and no script runs.
// Only the members the project's code uses are here.
using System.Windows.Forms;
using Microsoft.Web.WebView2.Core;

namespace Microsoft.Web.WebView2.WinForms
{
    public class WebView2 : Control
    {
        private Uri? _source;

        /// <summary>
        /// Null until EnsureCoreWebView2Async has run.
        /// </summary>
        public CoreWebView2? CoreWebView2 { get; private set; }

        public event EventHandler<CoreWebView2InitializationCompletedEventArgs>? CoreWebView2InitializationCompleted;

        /// <summary>
        /// Setting it navigates, or, before initialization, navigates once the core is created.
        /// </summary>
        public Uri? Source
        {
            get => CoreWebView2 != null && Uri.TryCreate(CoreWebView2.Source, UriKind.Absolute, out var current) ? current : _source;
            set
            {
                _source = value;
                if (value != null)
                {
                    CoreWebView2?.Navigate(value.AbsoluteUri);
                }
            }
        }

        /// <summary>
        /// Creates the core (once) and raises CoreWebView2InitializationCompleted.
        /// </summary>
        public Task EnsureCoreWebView2Async(CoreWebView2Environment? environment)
        {
            if (CoreWebView2 != null)
            {
                return Task.CompletedTask;
            }

            CoreWebView2 = new CoreWebView2();
            CoreWebView2InitializationCompleted?.Invoke(this, new CoreWebView2InitializationCompletedEventArgs(null));

            if (_source != null)
            {
                CoreWebView2.Navigate(_source.AbsoluteUri);
            }
            return Task.CompletedTask;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                CoreWebView2?.Close();
            }
            base.Dispose(disposing);
        }
    }
}
