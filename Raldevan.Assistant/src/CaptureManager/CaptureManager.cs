// Stands for the capture manager of the capture part (not shipped in this repository): it keeps
// the capture state that the windows and the tray show, written from its callers.
using Raldevan.Base.Enums;
using Raldevan.Base.Events;
using Raldevan.Base.Interfaces;
using Raldevan.Interfaces;

namespace Raldevan.CaptureManager;

/// <summary>
/// Tracking on or off, and a pause for a chosen period that ends by itself or on Resume. The tray
/// icon follows the state.
/// </summary>
public class CaptureManager : ICaptureManager
{
    private readonly INotificationsManager _notificationsManager;
    private readonly IStatusManager _statusManager;
    private readonly string _product;
    private readonly object _lock = new();
    private System.Threading.Timer? _resumeTimer;
    private bool _tracking;

    public event EventHandler<PauseCaptureEventArgs> OnCapturePaused;
    public event EventHandler OnCaptureResumed;

    public CaptureManager(INotificationsManager notificationsManager, IStatusManager statusManager, IVersionInformation versionInformation)
    {
        _notificationsManager = notificationsManager;
        _statusManager = statusManager;
        _product = versionInformation.Product;
        // Coming back from idle shows tracking again, unless the user paused.
        _statusManager.ResumingCapture += (_, _) => ShowTrayState();
    }

    public Task StartTrackingAsync()
    {
        _tracking = true;
        ShowTrayState();
        return Task.CompletedTask;
    }

    public Task StopTrackingAsync()
    {
        _tracking = false;
        EndPause();
        _notificationsManager.UpdateTrayState(NotificationIconTypes.Default, $"Please log in to {_product}");
        return Task.CompletedTask;
    }

    public Task PauseCaptureAsync(PauseCaptureSettings pauseCaptureSettings)
    {
        if (pauseCaptureSettings == PauseCaptureSettings.ResumeCapture)
        {
            Resume();
            return Task.CompletedTask;
        }

        var start = DateTime.Now;
        // Positive settings are minutes; ShowSecondHand is the 30-second debug pause.
        var end = pauseCaptureSettings switch
        {
            PauseCaptureSettings.PauseUntilMidnight => start.Date.AddDays(1),
            PauseCaptureSettings.ShowSecondHand => start.AddSeconds(30),
            _ => start.AddMinutes((int)pauseCaptureSettings)
        };

        lock (_lock)
        {
            _resumeTimer?.Dispose();
            _resumeTimer = new System.Threading.Timer(_ => Resume(), null, end - start, Timeout.InfiniteTimeSpan);
            _statusManager.CapturePausedByUser = true;
        }

        _notificationsManager.UpdateTrayState(NotificationIconTypes.Paused, $"{_product} is paused until {end:t}");
        OnCapturePaused?.Invoke(this, new PauseCaptureEventArgs(start, pauseCaptureSettings, end));
        return Task.CompletedTask;
    }

    private void Resume()
    {
        if (!EndPause())
        {
            return;
        }

        ShowTrayState();
        OnCaptureResumed?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// False when no pause was running.
    /// </summary>
    private bool EndPause()
    {
        lock (_lock)
        {
            if (_resumeTimer == null)
            {
                return false;
            }

            _resumeTimer.Dispose();
            _resumeTimer = null;
            _statusManager.CapturePausedByUser = false;
            return true;
        }
    }

    private void ShowTrayState()
    {
        if (_tracking && !_statusManager.CapturePausedByUser)
        {
            _notificationsManager.UpdateTrayState(NotificationIconTypes.Tracking, $"{_product} is capturing your work");
        }
    }
}
