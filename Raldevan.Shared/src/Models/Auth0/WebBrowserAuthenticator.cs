/*
 * Implements IdentityModel OidcClient's IBrowser by hosting a WebView2 control in a WinForms form.
 * InvokeAsync builds the form, sets up WebView2 with a user data folder under the temp path,
 * navigates to the start URL, and then waits on a semaphore released by reaching the end URL, by a
 * browser process failure, or by the form closing. The result starts as UserCancel, so closing the
 * form before the end URL is reached reports a cancel. Placement helpers center the window over an
 * open form whose active control text contains "Sign in", and they swallow all errors.
 */
using IdentityModel.OidcClient.Browser;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.WinForms;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows.Forms;

namespace Raldevan.Shared.Models.Auth0;

public class WebBrowserAuthenticator : IBrowser
{
    private readonly Func<Form> _formFactory;

    /// <summary>
    /// The factory is invoked per InvokeAsync call, so every sign-in gets a fresh form.
    /// </summary>
    private WebBrowserAuthenticator(Func<Form> formFactory)
    {
        _formFactory = formFactory;
    }

    public WebBrowserAuthenticator(string title = "Authenticating ...", int width = 768, int height = 768)
        : this(() => new Form { Name = "WebAuthentication", Text = title, Width = width, Height = height })
    {}

    /// <summary>
    /// The semaphore's maximum is 1, so releasing at count 1 would throw; checking for zero lets
    /// the end URL, a process failure and the form closing all fire without error.
    /// </summary>
    private static void ReleaseSignal(SemaphoreSlim signal)
    {
        if (signal.CurrentCount == 0)
        {
            signal.Release();
        }
    }

    public async Task<BrowserResult> InvokeAsync(BrowserOptions options, CancellationToken token = default)
    {
        // The form is disposed when the method returns, after the finally block has hidden it.
        using var form = _formFactory.Invoke();

        var result = new BrowserResult { ResultType = BrowserResultType.UserCancel };

        try
        {
            var webView = new WebView2();
            // Attached before EnsureCoreWebView2Async so it runs once initialization completes,
            // turning off accelerator keys, dev tools, context menus and the built-in error page.
            webView.CoreWebView2InitializationCompleted += (sender, args) => 
            {
                if (webView.CoreWebView2 != null)
                {
                    webView.CoreWebView2.Settings.AreBrowserAcceleratorKeysEnabled = false;
                    webView.CoreWebView2.Settings.AreDevToolsEnabled = false;
                    webView.CoreWebView2.Settings.AreDefaultContextMenusEnabled = false;
                    webView.CoreWebView2.Settings.IsBuiltInErrorPageEnabled = false;
                }
            };

            // Runs before WebView2 initialization and may resize both the form and the control.
            SetFormLocation(form, webView);

            var option = new CoreWebView2EnvironmentOptions { AllowSingleSignOnUsingOSPrimaryAccount = true };
            // A null browser folder uses the installed WebView2 runtime; the temp folder holds the
            // browser's user data.
            var env = await CoreWebView2Environment.CreateAsync(null, CreateTempFolder(), option);
            await webView.EnsureCoreWebView2Async(env);

            webView.Dock = DockStyle.Fill;
            webView.CoreWebView2.Navigate(options.StartUrl);

            using var signal = new SemaphoreSlim(0, 1);

            form.FormClosed += (object? o, FormClosedEventArgs e) =>
            {
                ReleaseSignal(signal);
            };

            webView.CoreWebView2.NavigationCompleted += (o, e) =>
            {
            #pragma warning disable CA1305 // Specify IFormatProvider
                if (webView.CoreWebView2.Source.StartsWith(options.EndUrl))
            #pragma warning restore CA1305 // Specify IFormatProvider
                {
                    result.ResultType = BrowserResultType.Success;
                    result.Response = webView.CoreWebView2.Source;

                    ReleaseSignal(signal);
                }
            };

            webView.CoreWebView2.ProcessFailed += (o, e) =>
            {
                result.ResultType = BrowserResultType.UnknownError;
                // The enum name of the failure reason is stored as the Response.
                result.Response = e.Reason.ToString();

                ReleaseSignal(signal);
            };

            form.Controls.Add(webView);

            // The form is shown non-modally only in Visible mode; a hidden run waits without ever
            // showing it.
            if (options.DisplayMode == DisplayMode.Visible)
            {
                form.Show();
            }

            if (options.DisplayMode == DisplayMode.Visible)
            {
                // A visible wait has no timeout and ends only on the signal or on the token;
                // cancelling throws, which the catch below turns into UnknownError.
                await signal.WaitAsync(token);
            }
            else if (!await signal.WaitAsync(options.Timeout, token))
            {
                result.ResultType = BrowserResultType.Timeout;
            }
        }
        catch (Exception ex)
        {
            // Every exception, cancellation included, becomes UnknownError with the exception
            // message.
            result.ResultType = BrowserResultType.UnknownError;
            result.Error = ex.Message;
        }
        finally
        {
            form.Hide();
        }

        return result;
    }

    /// <summary>
    /// Uses a Raldevan.Assistant subfolder of the temp path, or the temp path itself if creating
    /// the folder fails.
    /// </summary>
    private static string CreateTempFolder()
    {
        try
        {
            var tempFolder = Path.Combine(Path.GetTempPath(), "Raldevan.Assistant");

            Directory.CreateDirectory(tempFolder);
            return tempFolder;
        }
        catch {}
        
        return Path.GetTempPath();
    }

    [SuppressMessage("Resilience", "CA1031:Do not catch general exception types", Justification = "Catching all errors")]
    private static void SetFormLocation(Form form, WebView2 webView)
    {
        try
        {
            // If no open form has an active control whose text contains "Sign in", the default
            // placement is kept.
            var raldevanForm = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.ActiveControl?.Text.Contains("Sign in") ?? false);
            if (raldevanForm == null)
            {
                return;
            }

            form.StartPosition = FormStartPosition.Manual;
            form.AutoScaleMode = AutoScaleMode.Dpi;
          
            form.ClientSize = AdjustWebViewScaling(webView, form);

            // Centers over that form, for example X 100 + 800/2 - 768/2 = 116.
            form.Location = new System.Drawing.Point(
                raldevanForm.Location.X + (raldevanForm.Width / 2) - (form.ClientSize.Width / 2),
                raldevanForm.Location.Y + (raldevanForm.Height / 2) - (form.ClientSize.Height / 2));

        }
        catch {}
    }

    /// <summary>
    /// Scales by the DPI divided by 96: at 144 DPI the factor is 1.5, so a 768 client width becomes
    /// 1152. On any error the unscaled form.Size is returned.
    /// </summary>
    private static System.Drawing.Size AdjustWebViewScaling(WebView2 webView, Form form)
    {
        try
        {
            using var graphics = form.CreateGraphics();
            float dpi = graphics.DpiX;

            const float baseDpi = 96f;
            float scaleFactor = dpi / baseDpi;

            webView.Width = (int)(form.ClientSize.Width * scaleFactor);
            webView.Height = (int)(form.ClientSize.Height * scaleFactor);
            return new System.Drawing.Size(webView.Width, webView.Height);
        }
        catch { }
      
        return form.Size;
    }
}
