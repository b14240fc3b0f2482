// Stand-in for the WebView2 core types (Microsoft.Web.WebView2.Core), which need the Windows
// WebView2 runtime. Headless: pages are fetched but never rendered, and there is no script engine.
// Web messages posted to the page are kept in PostedWebMessages, and ReceiveWebMessageFromPage
// plays the part of the page's window.chrome.webview.postMessage.
using System.Collections.Concurrent;
using System.Net;
using System.Net.Http;

namespace Microsoft.Web.WebView2.Core
{
    public class CoreWebView2
    {
        private const int MaxRedirects = 20;

        private readonly HttpClient _http = new(new HttpClientHandler { AllowAutoRedirect = false });
        private readonly CancellationTokenSource _closing = new();
        private readonly ConcurrentDictionary<string, string> _virtualHosts = new(StringComparer.OrdinalIgnoreCase);
        private readonly List<string> _postedWebMessages = [];
        private int _navigationId;

        internal CoreWebView2()
        {
            PostedWebMessages = _postedWebMessages.AsReadOnly();
        }

        public CoreWebView2Settings Settings { get; } = new();

        /// <summary>
        /// The address the view is at: each URL of a navigation (redirect hops included) as it
        /// starts, kept even when loading it fails, as a browser shows its error page there.
        /// </summary>
        public string Source { get; private set; } = "about:blank";

        /// <summary>
        /// The messages posted to the page with PostWebMessageAsJson, oldest first.
        /// </summary>
        public IReadOnlyList<string> PostedWebMessages { get; }

        public event EventHandler<CoreWebView2NavigationStartingEventArgs>? NavigationStarting;
        public event EventHandler<CoreWebView2NavigationCompletedEventArgs>? NavigationCompleted;
        public event EventHandler<CoreWebView2WebMessageReceivedEventArgs>? WebMessageReceived;

        /// <summary>
        /// Never raised: the stand-in has no browser process.
        /// </summary>
        public event EventHandler<CoreWebView2ProcessFailedEventArgs>? ProcessFailed;

        /// <summary>
        /// Starts a navigation and returns at once. Events are raised on the caller's
        /// synchronization context (directly if it has none); a newer navigation silences an
        /// older one.
        /// </summary>
        public void Navigate(string uri)
        {
            var url = new Uri(uri, UriKind.Absolute);
            var context = SynchronizationContext.Current;
            var navigation = Interlocked.Increment(ref _navigationId);
            Task.Run(() => NavigateAsync(url, context, navigation));
        }

        /// <summary>
        /// Makes http(s)://hostName/path read path from folderPath instead of the network.
        /// </summary>
        public void SetVirtualHostNameToFolderMapping(string hostName, string folderPath, CoreWebView2HostResourceAccessKind accessKind)
        {
            _virtualHosts[hostName] = folderPath;
        }

        public void PostWebMessageAsJson(string webMessageAsJson)
        {
            _postedWebMessages.Add(webMessageAsJson);
        }

        /// <summary>
        /// Delivers a message from the page (what its window.chrome.webview.postMessage would send)
        /// by raising WebMessageReceived on the calling thread.
        /// </summary>
        public void ReceiveWebMessageFromPage(string json)
        {
            WebMessageReceived?.Invoke(this, new CoreWebView2WebMessageReceivedEventArgs(json));
        }

        internal void Close()
        {
            _closing.Cancel();
            _http.Dispose();
        }

        private async Task NavigateAsync(Uri url, SynchronizationContext? context, int navigation)
        {
            var isSuccess = false;
            var statusCode = 0;

            for (var hop = 0; hop <= MaxRedirects; hop++)
            {
                var current = url;
                Raise(context, navigation, () =>
                {
                    Source = current.AbsoluteUri;
                    NavigationStarting?.Invoke(this, new CoreWebView2NavigationStartingEventArgs(current.AbsoluteUri));
                });

                Uri? next = null;
                try
                {
                    if (_virtualHosts.TryGetValue(url.Host, out var folder))
                    {
                        var path = Path.Combine(folder, Uri.UnescapeDataString(url.AbsolutePath).TrimStart('/'));
                        statusCode = File.Exists(path) ? 200 : 404;
                    }
                    else
                    {
                        using var response = await _http.GetAsync(url, _closing.Token).ConfigureAwait(false);
                        statusCode = (int)response.StatusCode;
                        if (statusCode is >= 300 and < 400 && response.Headers.Location is { } location)
                        {
                            next = location.IsAbsoluteUri ? location : new Uri(url, location);
                        }
                    }
                    isSuccess = statusCode is >= 200 and < 300;
                }
                catch when (_closing.IsCancellationRequested)
                {
                    return;
                }
                catch (Exception)
                {
                    // No answer (refused connection, unknown host, unsupported scheme): the
                    // navigation ends here, failed, with Source left at this URL.
                    isSuccess = false;
                    statusCode = 0;
                }

                if (next == null)
                {
                    break;
                }
                url = next;
                isSuccess = false; // stays false if the redirect limit is reached
            }

            Raise(context, navigation, () =>
                NavigationCompleted?.Invoke(this, new CoreWebView2NavigationCompletedEventArgs(isSuccess, statusCode)));
        }

        private void Raise(SynchronizationContext? context, int navigation, Action raise)
        {
            void Run()
            {
                if (navigation == Volatile.Read(ref _navigationId) && !_closing.IsCancellationRequested)
                {
                    raise();
                }
            }

            if (context == null)
            {
                Run();
            }
            else
            {
                context.Post(_ => Run(), null);
            }
        }
    }

    public class CoreWebView2Environment
    {
        private CoreWebView2Environment()
        {
        }

        /// <summary>
        /// The stand-in's own assembly version; there is no browser behind it.
        /// </summary>
        public string BrowserVersionString => GetAvailableBrowserVersionString();

        /// <summary>
        /// Creates the user data folder, if one is given, and returns the environment.
        /// </summary>
        public static Task<CoreWebView2Environment> CreateAsync(string? browserExecutableFolder, string? userDataFolder, CoreWebView2EnvironmentOptions? options)
        {
            if (userDataFolder != null)
            {
                Directory.CreateDirectory(userDataFolder);
            }
            return Task.FromResult(new CoreWebView2Environment());
        }

        public static string GetAvailableBrowserVersionString() =>
            typeof(CoreWebView2Environment).Assembly.GetName().Version.ToString();
    }

    public class CoreWebView2EnvironmentOptions
    {
        public bool AllowSingleSignOnUsingOSPrimaryAccount { get; set; }
    }

    /// <summary>
    /// Rendering and UI switches; they change nothing in the headless stand-in.
    /// </summary>
    public class CoreWebView2Settings
    {
        public bool AreBrowserAcceleratorKeysEnabled { get; set; }
        public bool AreDevToolsEnabled { get; set; }
        public bool AreDefaultContextMenusEnabled { get; set; }
        public bool IsBuiltInErrorPageEnabled { get; set; }
        public bool IsStatusBarEnabled { get; set; }
    }

    public enum CoreWebView2HostResourceAccessKind
    {
        Allow,
    }

    public enum CoreWebView2ProcessFailedReason
    {
        Unexpected,
    }

    public class CoreWebView2InitializationCompletedEventArgs : EventArgs
    {
        internal CoreWebView2InitializationCompletedEventArgs(Exception? initializationException)
        {
            InitializationException = initializationException;
        }

        public bool IsSuccess => InitializationException == null;
        public Exception? InitializationException { get; }
    }

    public class CoreWebView2NavigationStartingEventArgs : EventArgs
    {
        internal CoreWebView2NavigationStartingEventArgs(string uri)
        {
            Uri = uri;
        }

        public string Uri { get; }
    }

    public class CoreWebView2NavigationCompletedEventArgs : EventArgs
    {
        internal CoreWebView2NavigationCompletedEventArgs(bool isSuccess, int httpStatusCode)
        {
            IsSuccess = isSuccess;
            HttpStatusCode = httpStatusCode;
        }

        /// <summary>
        /// True when the last hop answered with a 2xx status.
        /// </summary>
        public bool IsSuccess { get; }

        /// <summary>
        /// The last hop's status, or 0 when nothing answered.
        /// </summary>
        public int HttpStatusCode { get; }
    }

    public class CoreWebView2WebMessageReceivedEventArgs : EventArgs
    {
        internal CoreWebView2WebMessageReceivedEventArgs(string webMessageAsJson)
        {
            WebMessageAsJson = webMessageAsJson;
        }

        public string WebMessageAsJson { get; }
    }

    public class CoreWebView2ProcessFailedEventArgs : EventArgs
    {
        internal CoreWebView2ProcessFailedEventArgs(CoreWebView2ProcessFailedReason reason)
        {
            Reason = reason;
        }

        public CoreWebView2ProcessFailedReason Reason { get; }
    }

    /// <summary>
    /// What a missing WebView2 runtime throws; the stand-in never throws it.
    /// </summary>
    public class WebView2RuntimeNotFoundException : Exception
    {
        public WebView2RuntimeNotFoundException(string message) : base(message)
        {
        }
    }
}
