using System.Collections.Generic;
using System.Reflection;
using System.Windows.Forms;
using Raldevan.Base.Enums;
using Raldevan.Base.Events;
using Raldevan.Base.Interfaces;
using Raldevan.Interop;
using Raldevan.Shared.Notifications;
using Moq;
using NUnit.Framework;

namespace Raldevan.Shared.Tests;

[TestFixture]
public class NotificationsManagerTests
{
    [Test]
    public void TrayMenu_AboutAndShutDown_RaiseTheirNavigation()
    {
        var version = Mock.Of<IVersionInformation>(v => v.Product == "Raldevan Assistant");
        var manager = new NotificationsManager(version, Mock.Of<IWin32Api>(), Mock.Of<IWatchDogService>());
        // If the private field is renamed, GetField gives null and this line throws.
        var trayIcon = (NotifyIcon)typeof(NotificationsManager).GetField("_trayIcon", BindingFlags.NonPublic | BindingFlags.Instance)!.GetValue(manager);
        var views = new List<Views>();
        Raldevan.Base.Events.NavigateEventHandler handler = args => views.Add(args.View);
        NavigateToEvent.NavigateEvent += handler;
        try
        {
            // Index 1 is About and index 0 Shut down, as the expected views show; this click order
            // fixes the order asserted below.
            trayIcon.ContextMenuStrip.Items[1].PerformClick();
            trayIcon.ContextMenuStrip.Items[0].PerformClick();
        }
        finally
        {
            // The event is static, so a handler left attached would outlive the test.
            NavigateToEvent.NavigateEvent -= handler;
            trayIcon.Dispose();
        }

        // "About..." first restores the window, then opens the About box; "Shut down" exits.
        Assert.That(views, Is.EqualTo(new[] { Views.Cant, Views.About, Views.Exit }));
    }
}
