using System.Diagnostics;
using Raldevan.Base.Enums;
using Raldevan.Base.Events;
using Raldevan.Base.Interfaces;
using Raldevan.Interfaces;
using Raldevan.Interop;
using Raldevan.Shared.Properties;
using Microsoft.Toolkit.Uwp.Notifications;
using NotificationIconTypes = Raldevan.Base.Enums.NotificationIconTypes;
using NavigateEventArgs = Raldevan.Base.Events.NavigateEventArgs;

namespace Raldevan.Shared.Notifications;

public class NotificationsManager : INotificationsManager, IDisposable
{
    private readonly NotifyIcon _trayIcon;
    private readonly IVersionInformation _verInfo;
    private readonly IWatchDogService _watchDogService;

    public NotificationsManager(IVersionInformation verInfo, IWin32Api win32,
        IWatchDogService watchDogService)
    {
        _verInfo = verInfo;
        _watchDogService = watchDogService;

        win32.CleanTray();
        _trayIcon = new NotifyIcon();
        InitializeTray();
    }

    public void SendNotification(string message)
    {
        Task.Run((() =>
        {
            try
            {
                if (!Debugger.IsAttached)
                    new ToastContentBuilder()
                        .AddArgument("action", "viewConversation")
                        .AddArgument("conversationId", 9814)
                        .AddText(_verInfo.Product)
                        .AddText(message)
                        .Show();
            }
            catch (Exception)
            {
                // toast not available
            }
        }));
    }

    public void ClearAll()
    {
        try
        {
            if (!Debugger.IsAttached)
            {
                ToastNotificationManagerCompat.History.Clear();
            }
        }
        catch
        {
            // ignored
        }
    }

    private void InitializeTray()
    {
        _trayIcon.Icon = SharedResources.Default;
        _trayIcon.Text = $@"Please log in to {_verInfo.Product}";
        _trayIcon.Visible = true;
        _trayIcon.MouseUp += NotifyIcon_MouseUp;
        _trayIcon.ContextMenuStrip = new ContextMenuStrip();
        _trayIcon.ContextMenuStrip.Items.Add($@"Shut down {_verInfo.Product}", null, NotifyIcon_ShutDown);
        _trayIcon.ContextMenuStrip.Items.Add("About...", null, NotifyIcon_About);
    }

    private static void NotifyIcon_MouseUp(object? sender, MouseEventArgs e)
    {
        if (e.Button == MouseButtons.Left)
        {
            NavigateToEvent.Navigate(new NavigateEventArgs(Views.Cant));
        }
    }

    private static void NotifyIcon_ShutDown(object? sender, EventArgs e)
    {
        var eventArgs = new NavigateEventArgs(Views.Exit, "Exiting");
        NavigateToEvent.Navigate(eventArgs);
    }

    private static void NotifyIcon_About(object? sender, EventArgs e)
    {
        NavigateToEvent.Navigate(new NavigateEventArgs(Views.Cant));
        NavigateToEvent.Navigate(new NavigateEventArgs(Views.About));
    }

    /// <summary>
    /// Takes the icon out of the tray; the host disposes this at the program's end.
    /// </summary>
    public void Dispose() => _trayIcon.Dispose();

    public void UpdateTrayState(NotificationIconTypes icon, string message)
    {
        _trayIcon.Icon = icon switch
        {
            NotificationIconTypes.Default => SharedResources.Default,
            NotificationIconTypes.Paused => SharedResources.Paused,
            NotificationIconTypes.Idle => SharedResources.Idle,
            NotificationIconTypes.Tracking => SharedResources.Tracking,
            _ => SharedResources.Default,
        };

        _trayIcon.Text = message;
    }
}
