using Microsoft.Extensions.DependencyInjection;
using Raldevan.Assistant.Forms;
using Raldevan.Base.Enums;
using Raldevan.Interfaces;
using Raldevan.Interfaces.Views;
using NavigateEventArgs = Raldevan.Base.Events.NavigateEventArgs;
using NavigateToEvent = Raldevan.Base.Events.NavigateToEvent;

namespace Raldevan.Assistant;

/// <summary>
/// Answers the navigation requests: which window shows, the About and preflight dialogs, hiding
/// to the tray, restoring the window and exiting.
/// </summary>
public class Navigator(IServiceProvider services, LoginForm loginForm, LoggedInForm loggedInForm,
    ICaptureManager captureManager, IStatusManager statusManager, IFormsApplicationLifetime applicationLifetime) : IDisposable
{
    private IBaseFormView _current = loginForm;
    private WebDebugWindow? _debugWindow;
    private bool _exiting;

    public void Subscribe() => NavigateToEvent.NavigateEvent += OnNavigate;

    public void Dispose() => NavigateToEvent.NavigateEvent -= OnNavigate;

    private void OnNavigate(NavigateEventArgs args)
    {
        // Requests may come from timers and pool threads; windows are only touched on the UI thread.
        if (loginForm.InvokeRequired)
        {
            loginForm.BeginInvoke(new Action(() => OnNavigate(args)));
            return;
        }

        switch (args.View)
        {
            case Views.Login:
                loggedInForm.Hide();
                loginForm.SetLoginMessage(args.Message, args.IsNetworkError);
                Show(loginForm);
                break;
            case Views.LoggedIn:
                loginForm.Hide();
                Show(loggedInForm);
                captureManager.StartTrackingAsync();
                break;
            case Views.About:
                ShowModal(services.GetRequiredService<AboutBoxForm>());
                break;
            case Views.PreflightChecks:
                ShowModal(services.GetRequiredService<PreflightChecksForm>());
                break;
            case Views.Debug:
                // Only where the debug window is allowed, or the request carries the bypass.
                if (statusManager.GetAllowDebugWindow() || args.AllowDebugWindowBypass)
                {
                    ShowDebugWindow();
                }

                break;
            case Views.TrayApp:
                _current.Hide();
                break;
            case Views.Cant:
                Show(_current);
                break;
            case Views.Exit:
                _exiting = true;
                applicationLifetime.Exit();
                break;
        }
    }

    private void Show(IBaseFormView view)
    {
        _current = view;
        view.Show();
        view.Activate();
    }

    private void ShowDebugWindow()
    {
        if (_debugWindow == null || _debugWindow.IsDisposed)
        {
            _debugWindow = services.GetRequiredService<WebDebugWindow>();
        }

        _debugWindow.Show();
        _debugWindow.Activate();
    }

    private void ShowModal<TForm>(TForm form) where TForm : Form
    {
        using (form)
        {
            form.ShowDialog();
        }

        // Under Mono an exit while the dialog was open ended only the dialog's message loop.
        if (_exiting)
        {
            applicationLifetime.Exit();
        }
    }
}
