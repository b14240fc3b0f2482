/*
 * Runs a fixed, ordered series of diagnostic checks and shows them in a dialog, with a list of
 * checks and their status on the left and a running text log on the right. The constructor builds
 * each check as a named async delegate that returns pass or fail and writes its progress through
 * AppendOutput. OnLoad fills one list row per check and starts RunChecksAsync, which awaits the
 * checks one at a time and updates each row's status by its index. AppendOutput, ClearOutput and
 * UpdateCheckStatus all move their work onto the UI thread, because they can be called from
 * background continuations or from TLS callbacks. The WebView2 check builds a hidden test form and
 * reports through a TaskCompletionSource when it is off the UI thread, or through a direct await
 * when it is on it.
 */
using System.ComponentModel;
using System.Net;
using System.Net.Http;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using IdentityModel.Client;
using Raldevan.Base.Interfaces;
using Raldevan.Interfaces;
using Raldevan.Interfaces.Views;
using Raldevan.Interop;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.WinForms;

namespace Raldevan.Assistant.Forms;

using Environment = System.Environment;

public class PreflightChecksForm : BaseForm, IPreflightChecksFormView
{
    /// <summary>
    /// Filled once in the constructor. The position of each check in this list is also its row in
    /// checksListView, and UpdateCheckStatus relies on that to find the row.
    /// </summary>
    private readonly List<PreflightCheck> _checks;

    /// <summary>
    /// Disposed in Dispose only when it is not null.
    /// </summary>
    private IContainer? components;
    /// <summary>
    /// These control fields are assigned by InitializeComponent, so the constructor must call it
    /// before anything touches them.
    /// </summary>
    private ListView checksListView = null!;
    private ColumnHeader columnHeaderCheck = null!;
    private ColumnHeader columnHeaderStatus = null!;
    private Splitter splitter = null!;
    private TextBox outputTextBox = null!;

    /// <summary>
    /// Blocks the caller until the dialog closes. The checks start from OnLoad, so they run while
    /// this call is still waiting.
    /// </summary>
    public void ShowModal()
    {
        ShowDialog();
    }

    /// <summary>
    /// The check lambdas capture statusManager and sentryConnectivityService and call AppendOutput.
    /// They only run later, from OnLoad, after InitializeComponent has created outputTextBox.
    /// </summary>
    public PreflightChecksForm(IStatusManager statusManager, ISentryConnectivityService sentryConnectivityService,
        IStaThreadManager staThreadManager) : base(statusManager, null, staThreadManager, null)
    {
        InitializeComponent();
        Text = "Preflight Checks";
        StartPosition = FormStartPosition.CenterScreen;
        MaximizeBox = false;

        _checks =
        [
            new PreflightCheck
            {
                // This check hands the whole result to the status manager and writes no log lines
                // of its own.
                Name = "Generic Network Connectivity", Action = async () => { return await statusManager.ForceCheckConnectivityAsync(); }
            },
            new PreflightCheck
            {
                Name = "DNS Resolution",
                Action = async () =>
                {
                    // The outer catch handles any exception other than SocketException, reports it
                    // and returns false.
                    try
                    {
                        AppendOutput("Checking DNS resolution...");
                        var hosts = new[]
                        {
                            "auth.service.example", "configuration.service.example", "api.mixpanel.com"
                        };

                        // Starts true, and any failing host sets it to false. The loop still
                        // visits every host, so each one gets its own line. For example, if the
                        // second of three hosts throws SocketException, all three are logged and
                        // the check returns false.
                        var allResolved = true;
                        foreach (var host in hosts)
                        {
                            // Only SocketException is caught for each host. Any other exception
                            // leaves the loop, skips the remaining hosts and reaches the outer
                            // catch.
                            try
                            {
                                // The timer covers only the lookup for this one host.
                                var sw = System.Diagnostics.Stopwatch.StartNew();
                                var addresses = await Dns.GetHostAddressesAsync(host);
                                sw.Stop();

                                // Only the first returned address is printed, even when the lookup
                                // returns several.
                                if (addresses.Length > 0)
                                    AppendOutput($"  ✓ {host} → {addresses[0]} ({sw.ElapsedMilliseconds}ms)");
                                else
                                {
                                    AppendOutput($"  ✗ {host} → No addresses returned");
                                    allResolved = false;
                                }
                            }
                            catch (SocketException ex)
                            {
                                AppendOutput($"  ✗ {host} → DNS failed: {ex.SocketErrorCode} - {ex.Message}");
                                allResolved = false;
                            }
                        }

                        if (allResolved)
                        {
                            AppendOutput("DNS resolution: All hosts resolved successfully.");
                            return true;
                        }
                        else
                        {
                            AppendOutput("DNS resolution: Some hosts failed to resolve.");
                            AppendOutput("  → Check DNS server configuration, firewall rules, or corporate proxy settings.");
                            return false;
                        }
                    }
                    catch (Exception ex)
                    {
                        AppendOutput($"DNS resolution exception: {ex.Message}");
                        return false;
                    }
                }
            },
            new PreflightCheck
            {
                Name = "TLS/SSL Certificate Validation",
                Action = async () =>
                {
                    try
                    {
                        AppendOutput("Checking TLS/SSL certificate validation...");
                        // Port 443 is always used below, whatever port the URL names. The Uri is
                        // parsed only to get its host.
                        var urls = new[] { "https://auth.service.example", "https://configuration.service.example" };
                        var allValid = true;

                        foreach (var url in urls)
                        {
                            // Reset for each URL, so one host's result never carries over to the
                            // next.
                            var succeeded = false;
                            try
                            {
                                var uri = new Uri(url);
                                using var tcpClient = new TcpClient();
                                await tcpClient.ConnectAsync(uri.Host, 443);

                                // Set from inside the validation callback, which runs during
                                // AuthenticateAsClientAsync, so the value is already final when it
                                // is read after that await.
                                var certValidationFailed = false;
                                // Returning false from this callback makes the handshake throw. A
                                // rejected certificate therefore also gets the "handshake failed"
                                // lines from the catch below, after the error line written here.
                                using var sslStream = new SslStream(tcpClient.GetStream(), false, (sender, certificate, chain, errors) =>
                                {
                                    if (errors == SslPolicyErrors.None)
                                    {
                                        // Holds a certificate only when one had to be built from a
                                        // plain X509Certificate. The finally block disposes just
                                        // that copy, never the certificate passed in.
                                        System.Security.Cryptography.X509Certificates.X509Certificate2? ownedCertificateCopy = null;
                                        try
                                        {
                                            // When the certificate is already an X509Certificate2
                                            // it is used as is. Otherwise a new X509Certificate2
                                            // is built from it so that Subject, Issuer and
                                            // NotAfter can be read.
                                            System.Security.Cryptography.X509Certificates.X509Certificate2 validatedCert =
                                                certificate is System.Security.Cryptography.X509Certificates.X509Certificate2 x509Cert
                                                    ? x509Cert
                                                    : (ownedCertificateCopy = new System.Security.Cryptography.X509Certificates.X509Certificate2(certificate!));
                                            AppendOutput($"  ✓ {uri.Host}: Valid certificate");
                                            AppendOutput($"      Subject: {validatedCert.Subject}");
                                            AppendOutput($"      Issuer: {validatedCert.Issuer}");
                                            AppendOutput($"      Expires: {validatedCert.NotAfter:yyyy-MM-dd}");
                                            return true;
                                        }
                                        finally
                                        {
                                            ownedCertificateCopy?.Dispose();
                                        }
                                    }
                                    else
                                    {
                                        AppendOutput($"  ✗ {uri.Host}: Certificate errors: {errors}");
                                        certValidationFailed = true;
                                        return false;
                                    }
                                });

                                // The host name is passed as the target host, which is the name
                                // the certificate is matched against during validation.
                                await sslStream.AuthenticateAsClientAsync(uri.Host);

                                // A handshake that returns after the callback has flagged a
                                // failure is still not counted as a success.
                                if (!certValidationFailed)
                                    succeeded = true;
                            }
                            catch (Exception ex)
                            {
                                AppendOutput($"  ✗ {url}: TLS handshake failed - {ex.Message}");
                                AppendOutput("      → This may indicate corporate proxy SSL inspection or certificate issues.");
                                succeeded = false;
                            }

                            // One failing URL makes the whole check fail, but the remaining URLs
                            // are still tested and logged.
                            if (!succeeded) allValid = false;
                        }

                        if (allValid)
                        {
                            AppendOutput("TLS/SSL validation: All certificates valid.");
                            return true;
                        }
                        else
                        {
                            AppendOutput("TLS/SSL validation: Some certificates failed validation.");
                            AppendOutput("  → Corporate proxies with SSL inspection may cause this. Contact IT.");
                            return false;
                        }
                    }
                    catch (Exception ex)
                    {
                        AppendOutput($"TLS/SSL validation exception: {ex.Message}");
                        return false;
                    }
                }
            },
            new PreflightCheck
            {
                Name = "OAuth2 Discovery",
                Action = async () =>
                {
                    AppendOutput("Starting OAuth2 Discovery...");
                    // The stopwatch starts before the client is created, so the elapsed time
                    // includes client setup and the discovery request.
                    var sw = System.Diagnostics.Stopwatch.StartNew();

                    try
                    {
                        using var client = new HttpClient();
                        // When this timeout expires, HttpClient reports it as
                        // TaskCanceledException, which the first catch below turns into the
                        // 30-second message.
                        client.Timeout = TimeSpan.FromSeconds(30);
                        // RequireHttps rejects a plain-http authority. ValidateIssuerName set to
                        // false means the issuer inside the document does not have to match this
                        // address.
                        var discoveryResult = await client.GetDiscoveryDocumentAsync(new DiscoveryDocumentRequest
                        {
                            Address = statusManager.RaldevanEnvironment.Auth0Authority, Policy =
                            {
                                RequireHttps = true,
                                ValidateIssuerName = false
                            }
                        });
                        // Stopped only on the normal path. The exception paths below print no
                        // elapsed time.
                        sw.Stop();

                        // Failures that discovery reports in the result's error properties are
                        // handled here. Exceptions go to the catch blocks instead.
                        if (discoveryResult.IsError)
                        {
                            AppendOutput($"OAuth2 Discovery failed ({sw.ElapsedMilliseconds}ms):");
                            AppendOutput($"  Error: {discoveryResult.Error}");
                            if (!string.IsNullOrEmpty(discoveryResult.HttpErrorReason))
                                AppendOutput($"  HTTP Error: {discoveryResult.HttpErrorReason}");
                            AppendOutput("  → This is CRITICAL for login. Check network/firewall settings.");
                            return false;
                        }

                        AppendOutput($"OAuth2 Discovery succeeded ({sw.ElapsedMilliseconds}ms).");
                        AppendOutput($"  Issuer: {discoveryResult.Issuer}");
                        AppendOutput($"  Token Endpoint: {discoveryResult.TokenEndpoint}");
                        return true;
                    }
                    catch (TaskCanceledException)
                    {
                        AppendOutput("OAuth2 Discovery timed out after 30 seconds.");
                        AppendOutput("  → Network may be slow or blocked. Check proxy/firewall.");
                        return false;
                    }
                    catch (HttpRequestException ex)
                    {
                        AppendOutput($"OAuth2 Discovery HTTP error: {ex.Message}");
                        // The inner exception usually carries the socket or TLS cause behind an
                        // HttpRequestException, so it is printed when present.
                        if (ex.InnerException != null)
                            AppendOutput($"  Inner: {ex.InnerException.Message}");
                        return false;
                    }
                    catch (Exception ex)
                    {
                        AppendOutput($"OAuth2 Discovery exception: {ex.Message}");
                        return false;
                    }
                }
            },

            new PreflightCheck
            {
                Name = "LaunchDarkly Connectivity",
                Action = async () =>
                {
                    AppendOutput("Checking LaunchDarkly connectivity...");
                    var sw = System.Diagnostics.Stopwatch.StartNew();

                    try
                    {
                        using var client = new HttpClient();
                        // Uses a shorter timeout than discovery. A timeout surfaces as
                        // TaskCanceledException and is caught below.
                        client.Timeout = TimeSpan.FromSeconds(15);
                        var response = await client.GetAsync("https://launchdarkly.service.example/status");
                        sw.Stop();

                        // Any status outside the 2xx range counts as failure. HttpClient follows
                        // redirects by default, so the code checked here is the final one.
                        if (!response.IsSuccessStatusCode)
                        {
                            AppendOutput($"LaunchDarkly check failed ({sw.ElapsedMilliseconds}ms): {(int)response.StatusCode} {response.ReasonPhrase}");
                            AppendOutput("  → Feature flags may not update. App will use cached values.");
                            return false;
                        }

                        AppendOutput($"LaunchDarkly connectivity succeeded ({sw.ElapsedMilliseconds}ms).");
                        return true;
                    }
                    catch (TaskCanceledException)
                    {
                        AppendOutput($"LaunchDarkly connectivity timed out.");
                        return false;
                    }
                    catch (Exception ex)
                    {
                        AppendOutput($"LaunchDarkly connectivity exception: {ex.Message}");
                        return false;
                    }
                }
            },

            new PreflightCheck
            {
                Name = "GraphQL Config Service",
                Action = async () =>
                {
                    AppendOutput("Checking GraphQL Config Service connectivity...");
                    var sw = System.Diagnostics.Stopwatch.StartNew();

                    try
                    {
                        using var client = new HttpClient();
                        client.Timeout = TimeSpan.FromSeconds(15);

                        // This is the smallest valid GraphQL query: it asks only for the root type
                        // name, so it needs no knowledge of the schema.
                        var content = new StringContent(
                            "{\"query\":\"{__typename}\"}",
                            System.Text.Encoding.UTF8,
                            "application/json"
                        );

                        var response = await client.PostAsync(statusManager.RaldevanEnvironment.ConfigServiceEndpoint, content);
                        sw.Stop();
                        // The body is read before the status check so it can be echoed on failure.
                        // Math.Min keeps Substring within range: a 50-character body is printed
                        // whole, and a 500-character body is cut to its first 200.
                        var body = await response.Content.ReadAsStringAsync();

                        if (!response.IsSuccessStatusCode)
                        {
                            AppendOutput($"GraphQL check failed ({sw.ElapsedMilliseconds}ms): {(int)response.StatusCode} {response.ReasonPhrase}");
                            AppendOutput($"  Response: {body.Substring(0, Math.Min(200, body.Length))}");
                            return false;
                        }

                        AppendOutput($"GraphQL Config Service connectivity succeeded ({sw.ElapsedMilliseconds}ms).");
                        return true;
                    }
                    catch (TaskCanceledException)
                    {
                        AppendOutput($"GraphQL Config Service timed out.");
                        return false;
                    }
                    catch (Exception ex)
                    {
                        AppendOutput($"GraphQL Config Service exception: {ex.Message}");
                        return false;
                    }
                }
            },

            new PreflightCheck
            {
                Name = "Sentry Connectivity",
                Action = async () =>
                {
                    AppendOutput("Checking Sentry connectivity...");

                    try
                    {
                        // The service's boolean result decides pass or fail. An exception from the
                        // service is logged and counted as failure rather than stopping the run.
                        var result = await sentryConnectivityService.CheckConnectivityAsync("https://SENTRY_PUBLIC_KEY@sentry-relay.service.example/SENTRY_PROJECT_ID");
                        if (result)
                        {
                            AppendOutput("Sentry connectivity succeeded.");
                            return true;
                        }
                        else
                        {
                            AppendOutput("Sentry connectivity check failed.");
                            AppendOutput("  → The application will still function, but error reports will not be sent.");
                            return false;
                        }
                    }
                    catch (Exception ex)
                    {
                        AppendOutput($"Sentry connectivity exception: {ex.Message}");
                        return false;
                    }
                }
            },

            new PreflightCheck
            {
                Name = "Mixpanel Analytics",
                Action = async () =>
                {
                    AppendOutput("Checking Mixpanel analytics connectivity...");
                    var sw = System.Diagnostics.Stopwatch.StartNew();

                    try
                    {
                        using var client = new HttpClient();
                        client.Timeout = TimeSpan.FromSeconds(10);

                        // The event JSON is Base64-encoded and sent as the form field "data". Its
                        // token is not a project token, so the check only proves that the server
                        // answers; it does not expect the event to be accepted.
                        var payloadJson = "{\"event\":\"preflight_check\",\"properties\":{\"token\":\"test\",\"distinct_id\":\"preflight\"}}";
                        var payloadBase64 = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(payloadJson));


                        var content = new FormUrlEncodedContent([
                            new KeyValuePair<string, string>("data", payloadBase64)
                        ]);

                        var response = await client.PostAsync("https://api.mixpanel.com/track", content);
                        sw.Stop();

                        var responseBody = await response.Content.ReadAsStringAsync();

                        // Three outcomes are possible. A 2xx status with body "1" or "0" passes. A
                        // 400 status also passes, as proof that the server is reachable. Anything
                        // else fails: for example, a 503 fails and logs at most the first 100
                        // characters of the body.
                        if (response.IsSuccessStatusCode && (responseBody == "1" || responseBody == "0"))
                        {
                            AppendOutput($"Mixpanel analytics reachable ({sw.ElapsedMilliseconds}ms).");
                            AppendOutput("  Endpoint: api.mixpanel.com/track");
                            AppendOutput($"  Response: {responseBody} (0=invalid token is expected for test)");
                            return true;
                        }
                        else if (response.StatusCode == HttpStatusCode.BadRequest)
                        {
                            AppendOutput($"Mixpanel analytics reachable ({sw.ElapsedMilliseconds}ms).");
                            AppendOutput("  Server responded with 400 (expected for test payload)");
                            return true;
                        }
                        else
                        {
                            AppendOutput($"Mixpanel analytics check: {(int)response.StatusCode} {response.ReasonPhrase} ({sw.ElapsedMilliseconds}ms)");
                            AppendOutput($"  Response body: {responseBody.Substring(0, Math.Min(100, responseBody.Length))}");
                            AppendOutput("  → Usage analytics may not be sent. This is non-critical.");
                            return false;
                        }
                    }
                    catch (Exception ex)
                    {
                        AppendOutput($"Mixpanel analytics exception: {ex.Message}");
                        AppendOutput("  → Usage analytics may not be sent. This is non-critical.");
                        return false;
                    }
                }
            },

            new PreflightCheck
            {
                Name = "Download Service",
                Action = async () =>
                {
                    AppendOutput("Checking download service connectivity...");
                    var sw = System.Diagnostics.Stopwatch.StartNew();

                    try
                    {
                        using var client = new HttpClient();
                        client.Timeout = TimeSpan.FromSeconds(15);
                        // A HEAD request fetches only the headers, so the check learns the status
                        // without downloading the page.
                        var request = new HttpRequestMessage(HttpMethod.Head, "https://download.service.example/installer/windows/index.html");
                        var response = await client.SendAsync(request);
                        sw.Stop();

                        if (response.IsSuccessStatusCode)
                        {
                            AppendOutput($"Download service connectivity succeeded ({sw.ElapsedMilliseconds}ms).");
                            return true;
                        }
                        else
                        {
                            AppendOutput($"Download service check failed ({sw.ElapsedMilliseconds}ms): {(int)response.StatusCode} {response.ReasonPhrase}");
                            AppendOutput("  → Automatic updates may not work.");
                            return false;
                        }
                    }
                    catch (Exception ex)
                    {
                        AppendOutput($"Download service exception: {ex.Message}");
                        return false;
                    }
                }
            },

            new PreflightCheck
            {
                Name = "WebView2 Runtime Version",
                Action = async () =>
                {
                    AppendOutput("Checking WebView2 Runtime installation...");
                    try
                    {
                        string? browserVersion;
                        try
                        {
                            // This call throws WebView2RuntimeNotFoundException when no runtime is
                            // installed. The inner catch turns that into install guidance, and any
                            // other exception reaches the outer catch.
                            browserVersion = CoreWebView2Environment.GetAvailableBrowserVersionString();
                        }
                        catch (WebView2RuntimeNotFoundException)
                        {
                            AppendOutput("WebView2 Runtime: NOT INSTALLED");
                            AppendOutput("  → The WebView2 Runtime is required for login.");
                            AppendOutput("  → Download from: https://developer.microsoft.com/microsoft-edge/webview2/");
                            AppendOutput("  → Or install via: winget install Microsoft.EdgeWebView2Runtime");
                            return false;
                        }

                        if (string.IsNullOrEmpty(browserVersion))
                        {
                            AppendOutput("WebView2 Runtime: Version could not be determined.");
                            AppendOutput("  → The runtime may not be installed correctly.");
                            return false;
                        }

                        AppendOutput("WebView2 Runtime: Installed");
                        AppendOutput($"  Version: {browserVersion}");

                        // For a version such as "120.0.2210.91", the first part "120" parses to
                        // 120, which is at least 100, so the version is reported as current. If
                        // the first part is not numeric, no status line is written but the check
                        // still passes.
                        var versionParts = browserVersion.Split('.');
                        if (versionParts.Length >= 1 && int.TryParse(versionParts[0], out var major))
                        {
                            if (major >= 100)
                                AppendOutput($"  Status: Version is current (major version {major})");
                            else
                                AppendOutput("  Warning: Version may be outdated. Consider updating.");
                        }

                        // Task.FromResult only satisfies the async signature. Everything in this
                        // check runs synchronously.
                        return await Task.FromResult(true);
                    }
                    catch (Exception ex)
                    {
                        AppendOutput($"WebView2 Runtime check exception: {ex.Message}");
                        AppendOutput($"  Exception type: {ex.GetType().Name}");
                        return false;
                    }
                }
            },

            new PreflightCheck
            {
                Name = "WebView2 Control Initialization",
                Action = async () =>
                {
                    AppendOutput("Testing WebView2 control initialization...");
                    try
                    {
                        AppendOutput("  Creating test form and WebView2 control...");
                        // This branch picks how to run the test. Off the UI thread, the test is
                        // posted to the UI thread and awaited through a TaskCompletionSource. On
                        // the UI thread, it is awaited directly.
                        if (InvokeRequired)
                        {
                            var tcs = new TaskCompletionSource<bool>();

                            // BeginInvoke posts the work and returns at once.
                            // InitializeWebView2Async catches its own exceptions and completes tcs
                            // on every path, so nothing thrown there reaches this lambda.
                            BeginInvoke(new Action(() => InitializeWebView2Async(tcs)));

                            // This timeout is longer than the 30-second wait inside
                            // InitializeWebView2Async. If it fires first, the posted work most
                            // likely never ran or stalled before its own timeout, which is why the
                            // message blames the UI thread.
                            var timeoutTask = Task.Delay(TimeSpan.FromSeconds(45));
                            var completedTask = await Task.WhenAny(tcs.Task, timeoutTask);

                            if (completedTask == timeoutTask)
                            {
                                AppendOutput("WebView2 Control: Initialization timed out (UI thread may be stalled).");
                                AppendOutput("  → This indicates a serious issue with the UI message pump.");
                                return false;
                            }

                            // WhenAny picked tcs.Task, so it has already completed and this await
                            // just returns its value.
                            return await tcs.Task;
                        }
                        else
                        {
                            return await InitializeWebView2DirectAsync();
                        }
                    }
                    catch (WebView2RuntimeNotFoundException)
                    {
                        AppendOutput("WebView2 Control: Runtime not found.");
                        AppendOutput("  → Install WebView2 Runtime to enable login.");
                        return false;
                    }
                    catch (Exception ex)
                    {
                        AppendOutput($"WebView2 Control initialization exception: {ex.Message}");
                        AppendOutput($"  Exception type: {ex.GetType().Name}");
                        if (ex.InnerException != null)
                            AppendOutput($"  Inner exception: {ex.InnerException.Message}");
                        return false;
                    }
                }
            }
        ];
    }

    /// <summary>
    /// Runs on the UI thread after BeginInvoke and reports through tcs instead of a return value.
    /// Every path, including both catches, completes tcs, so the waiting check gets an answer
    /// unless the UI thread never runs this method.
    /// </summary>
    private async Task InitializeWebView2Async(TaskCompletionSource<bool> tcs)
    {
        Form? testForm = null;
        WebView2? webView = null;
        try
        {
            // The test form is tiny, fully transparent, borderless and kept off the taskbar. Show
            // followed by Hide forces its window handle to be created without leaving it on
            // screen.
            testForm = new Form
            {
                Width = 100,
                Height = 100,
                ShowInTaskbar = false,
                Opacity = 0,
                FormBorderStyle = FormBorderStyle.None
            };

            webView = new WebView2
            {
                Dock = DockStyle.Fill
            };

            // The initialization event handler fills initComplete, initResult and initError, which
            // are read after the wait below.
            var initComplete = new TaskCompletionSource<bool>();
            var initResult = false;
            var initError = string.Empty;

            // The handler is attached before EnsureCoreWebView2Async so the completion event
            // cannot be missed.
            webView.CoreWebView2InitializationCompleted += (sender, args) =>
            {
                if (args.IsSuccess)
                    initResult = true;
                else
                    initError = args.InitializationException?.Message ?? "Unknown initialization error";

                initComplete.TrySetResult(args.IsSuccess);
            };

            testForm.Controls.Add(webView);
            testForm.Show();
            testForm.Hide();

            // The same temp folder is used by both initialization paths and across runs.
            // CreateDirectory does nothing if the folder already exists.
            var userData = Path.Combine(Path.GetTempPath(), "Raldevan.Assistant.PreflightCheck");
            Directory.CreateDirectory(userData);
            AppendOutput($"  User data folder: {userData}");

            var options = new CoreWebView2EnvironmentOptions();
            // Passing null as the browser folder makes WebView2 use the installed runtime rather
            // than a fixed copy.
            var env = await CoreWebView2Environment.CreateAsync(null, userData, options);

            AppendOutput($"  Environment created. Browser version: {env.BrowserVersionString}");

            await webView.EnsureCoreWebView2Async(env);

            // Waits at most 30 seconds for the initialization event after EnsureCoreWebView2Async
            // returns. If the event never comes, the result is reported as a timeout.
            var timeoutTask = Task.Delay(TimeSpan.FromSeconds(30));
            var completedTask = await Task.WhenAny(initComplete.Task, timeoutTask);

            if (completedTask == timeoutTask)
            {
                AppendOutput("  WebView2 initialization timed out after 30 seconds.");
                // TrySetResult is used instead of SetResult because it does not throw if the
                // source has already been completed.
                tcs.TrySetResult(false);
                return;
            }

            if (initResult)
            {
                AppendOutput("WebView2 Control: Initialized successfully.");
                AppendOutput("  → Login window should work correctly.");
                tcs.TrySetResult(true);
            }
            else
            {
                AppendOutput("WebView2 Control: Initialization failed.");
                AppendOutput($"  Error: {initError}");
                AppendOutput("  → Login window may not display correctly.");
                tcs.TrySetResult(false);
            }
        }
        catch (WebView2RuntimeNotFoundException)
        {
            AppendOutput("WebView2 Control: Runtime not found.");
            AppendOutput("  → Install WebView2 Runtime to enable login.");
            tcs.TrySetResult(false);
        }
        catch (Exception ex)
        {
            AppendOutput($"WebView2 Control initialization exception: {ex.Message}");
            AppendOutput($"  Exception type: {ex.GetType().Name}");
            if (ex.InnerException != null)
                AppendOutput($"  Inner exception: {ex.InnerException.Message}");
            tcs.TrySetResult(false);
        }
        finally
        {
            // Cleanup errors are swallowed, so nothing escapes a method that was started through
            // BeginInvoke. The WebView2 control is disposed before the form that contains it.
            try
            {
                webView?.Dispose();
                testForm?.Close();
                testForm?.Dispose();
            }
            catch
            {
            }
        }
    }

    /// <summary>
    /// Follows the same steps as InitializeWebView2Async but returns its result directly. It has no
    /// catch blocks, so exceptions reach the check's own catches, which print the same messages. An
    /// exception during cleanup in its finally block would also propagate.
    /// </summary>
    private async Task<bool> InitializeWebView2DirectAsync()
    {
        Form? testForm = null;
        WebView2? webView = null;
        try
        {
            testForm = new Form
            {
                Width = 100,
                Height = 100,
                ShowInTaskbar = false,
                Opacity = 0,
                FormBorderStyle = FormBorderStyle.None
            };

            webView = new WebView2
            {
                Dock = DockStyle.Fill
            };

            var initComplete = new TaskCompletionSource<bool>();
            var initResult = false;
            var initError = string.Empty;

            webView.CoreWebView2InitializationCompleted += (sender, args) =>
            {
                if (args.IsSuccess)
                    initResult = true;
                else
                    initError = args.InitializationException?.Message ?? "Unknown initialization error";

                initComplete.TrySetResult(args.IsSuccess);
            };

            testForm.Controls.Add(webView);
            testForm.Show();
            testForm.Hide();

            var userData = Path.Combine(Path.GetTempPath(), "Raldevan.Assistant.PreflightCheck");
            Directory.CreateDirectory(userData);
            AppendOutput($"  User data folder: {userData}");

            var options = new CoreWebView2EnvironmentOptions();
            var env = await CoreWebView2Environment.CreateAsync(null, userData, options);

            AppendOutput($"  Environment created. Browser version: {env.BrowserVersionString}");

            await webView.EnsureCoreWebView2Async(env);

            var timeoutTask = Task.Delay(TimeSpan.FromSeconds(30));
            var completedTask = await Task.WhenAny(initComplete.Task, timeoutTask);

            if (completedTask == timeoutTask)
            {
                AppendOutput("  WebView2 initialization timed out after 30 seconds.");
                return false;
            }

            if (initResult)
            {
                AppendOutput("WebView2 Control: Initialized successfully.");
                AppendOutput("  → Login window should work correctly.");
                return true;
            }
            else
            {
                AppendOutput("WebView2 Control: Initialization failed.");
                AppendOutput($"  Error: {initError}");
                AppendOutput("  → Login window may not display correctly.");
                return false;
            }
        }
        finally
        {
            webView?.Dispose();
            testForm?.Close();
            testForm?.Dispose();
        }
    }

    /// <summary>
    /// The base class and its FormClosing handlers receive new arguments with CloseReason.None and
    /// Cancel set to false, not e. Any Cancel they set applies to those new arguments rather than
    /// to e.
    /// </summary>
    protected override void OnFormClosing(FormClosingEventArgs e)
    {
        var args = new FormClosingEventArgs(CloseReason.None, false);
        base.OnFormClosing(args);
    }

    /// <summary>
    /// Rows are added in _checks order with the text "Not Run", which sets up the index match
    /// UpdateCheckStatus depends on. An empty string is used for a null name.
    /// </summary>
    protected override void OnLoad(EventArgs e)
    {
        base.OnLoad(e);

        checksListView.Items.Clear();
        ClearOutput();
        foreach (var item in _checks.Select(check => new ListViewItem(new[] { check.Name ?? "", "Not Run" })))
            checksListView.Items.Add(item);

        // RunChecksAsync is started without being awaited, so OnLoad returns, the dialog appears,
        // and the checks continue in the background.
        RunChecksAsync();
    }

    /// <summary>
    /// Checks run strictly one after another: each is awaited before the next starts, so their log
    /// lines never interleave. A check with no Action is marked Failed without being run.
    /// </summary>
    private async Task RunChecksAsync()
    {
        for (var i = 0; i < _checks.Count; i++)
        {
            if (_checks[i].Action is null)
            {
                UpdateCheckStatus(i, CheckStatus.Failed);
                continue;
            }

            // The row shows Running while its check is in progress, then switches to Success or
            // Failed from the returned bool.
            UpdateCheckStatus(i, CheckStatus.Running);

            var success = await _checks[i].Action!();
            UpdateCheckStatus(i, success ? CheckStatus.Success : CheckStatus.Failed);
        }
    }

    /// <summary>
    /// Invoke is synchronous, so the row and the stored Status are updated before the caller moves
    /// on. The column text is the enum name, for example "Running" or "Failed".
    /// </summary>
    private void UpdateCheckStatus(int index, CheckStatus status)
    {
        if (InvokeRequired)
        {
            Invoke((Action<int, CheckStatus>)UpdateCheckStatus, index, status);
            return;
        }

        _checks[index].Status = status;
        checksListView.Items[index].SubItems[1].Text = status.ToString();
    }

    /// <summary>
    /// Can be called from thread-pool threads, for example the TLS validation callback. The
    /// synchronous Invoke blocks the caller until the line is written, which keeps log lines in
    /// call order.
    /// </summary>
    private void AppendOutput(string text)
    {
        if (InvokeRequired)
        {
            Invoke((Action<string>)AppendOutput, text);
            return;
        }

        outputTextBox.AppendText(text + Environment.NewLine);
    }

    /// <summary>
    /// Moves itself onto the UI thread in the same way as AppendOutput before clearing the log.
    /// </summary>
    private void ClearOutput()
    {
        if (InvokeRequired)
        {
            Invoke(new Action(ClearOutput));
            return;
        }

        outputTextBox.Clear();
    }

    /// <summary>
    /// The explicit interface member forwards to the control's own Visible property.
    /// </summary>
    bool IPreflightChecksFormView.Visible => Visible;

    /// <summary>
    ///     Clean up any resources being used.
    /// </summary>
    /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
    protected override void Dispose(bool disposing)
    {
        // The components container is disposed only on an explicit dispose. Base disposal runs in
        // both cases.
        if (disposing && (components is not null)) components.Dispose();
        base.Dispose(disposing);
    }

    #region Windows Form Designer generated code

    /// <summary>
    /// The controls are added in reverse order because WinForms docks the last-added control first.
    /// The list view takes the left edge, the splitter (left-docked by default) sits next to it,
    /// and the text box fills the rest.
    /// </summary>
    private void InitializeComponent()
    {
        checksListView = new ListView();
        columnHeaderCheck = new ColumnHeader();
        columnHeaderStatus = new ColumnHeader();
        splitter = new Splitter();
        outputTextBox = new TextBox();
        SuspendLayout();

        checksListView.Columns.AddRange(new[] { columnHeaderCheck, columnHeaderStatus });
        checksListView.Dock = DockStyle.Left;
        checksListView.FullRowSelect = true;
        checksListView.Location = new Point(0, 0);
        checksListView.Name = "checksListView";
        checksListView.Size = new Size(300, 500);
        checksListView.TabIndex = 0;
        checksListView.UseCompatibleStateImageBehavior = false;
        checksListView.View = View.Details;

        columnHeaderCheck.Text = "Check";
        columnHeaderCheck.Width = 200;
        columnHeaderStatus.Text = "Status";
        columnHeaderStatus.Width = 100;

        splitter.Location = new Point(300, 0);
        splitter.Name = "splitter";
        splitter.Size = new Size(5, 500);
        splitter.TabIndex = 1;
        splitter.TabStop = false;

        outputTextBox.Dock = DockStyle.Fill;
        outputTextBox.Font = new Font("Consolas", 9F);
        outputTextBox.Location = new Point(305, 0);
        outputTextBox.Multiline = true;
        outputTextBox.Name = "outputTextBox";
        outputTextBox.ReadOnly = true;
        outputTextBox.ScrollBars = ScrollBars.Both;
        outputTextBox.Size = new Size(595, 500);
        outputTextBox.TabIndex = 2;

        AutoScaleDimensions = new SizeF(7F, 15F);
        AutoScaleMode = AutoScaleMode.Font;
        ClientSize = new Size(900, 500);
        Controls.Add(outputTextBox);
        Controls.Add(splitter);
        Controls.Add(checksListView);
        Name = "PreflightChecksForm";

        Text = "Preflight Checks";
        ResumeLayout(false);
        PerformLayout();
    }

    #endregion

    /// <summary>
    /// Each check has a Name, shown in the row's first column, and an Action, an async delegate
    /// that returns true for pass. Status is written only by UpdateCheckStatus.
    /// </summary>
    private class PreflightCheck
    {
        public string? Name { get; set; }
        public Func<Task<bool>>? Action { get; set; }
        public CheckStatus Status { get; set; }
    }

    /// <summary>
    /// The names appear verbatim in the Status column through ToString. NotRun is value 0, the
    /// default for a new check's Status; the initial row text "Not Run" is a separate literal.
    /// </summary>
    private enum CheckStatus
    {
        NotRun,
        Running,
        Success,
        Failed
    }
}
