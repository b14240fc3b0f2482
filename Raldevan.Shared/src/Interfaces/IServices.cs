using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading.Tasks;
using Raldevan.Base.Enums;
using Raldevan.Base.Events;
using Raldevan.Base.Interfaces;
using Raldevan.Base.Models;

namespace Raldevan.Interfaces;

/// <summary>
/// The local store of the user, its configuration and the captured sessions.
/// </summary>
public interface ILocalDatabase
{
    void DeleteDatabase();
    void DbPathChanged(bool value);
    void SaveUser(IUser user, Dictionary<string, IFeatureManagerItem> featureManagerItems, Dictionary<string, IFeatureManagerItem> launchDarklyFlags);
    (bool success, IUserEntry userEntry, Dictionary<string, IFeatureManagerItem> configItems, Dictionary<string, IFeatureManagerItem> launchDarklyItems) LoadDefaultUser();
    bool DebugDeleteUsersCollection();
    bool ClearCurrentUser();
    bool FindByKey(string key);
    bool FindById(string id);
    CachedSession FindCachedSessionById(string id);
    string AddNewSession(string key, string userId, CachedSession cachedSession);
    bool AddChildSession(CachedSession parentCachedSession, ISessionItem session);
    bool DeleteSession(string dataBaseId);
    string GetFileLocation();
}

public interface ILogManager
{
    void ApplyFeatures(IFeatureManager featureManager);
}

public interface IMixpanelManager
{
    void ApplyFeatures();
    void TrackUpTime(string message);
}

/// <summary>
/// The tray icon, its menu and the toast notifications.
/// </summary>
public interface INotificationsManager
{
    void SendNotification(string message);
    void UpdateTrayState(NotificationIconTypes icon, string message);
}

public interface ISentryConnectivityService
{
    Task<bool> CheckConnectivityAsync(string dsn);
}

/// <summary>
/// Starts, stops and pauses the capture of activity.
/// </summary>
public interface ICaptureManager
{
    event EventHandler<PauseCaptureEventArgs> OnCapturePaused;
    event EventHandler OnCaptureResumed;
    Task StartTrackingAsync();
    Task StopTrackingAsync();
    Task PauseCaptureAsync(PauseCaptureSettings pauseCaptureSettings);
}

public interface IFormsApplicationLifetime
{
    void Exit();
}

public interface IScreenReaderNotifier
{
    void SetScreenReaderActive();
    void SetScreenReaderInactive();
}

public interface ITelemetryManager
{
    ActivitySource ActivitySource { get; }
    Activity? StartActivity(string name, ActivityKind kind = ActivityKind.Internal);
    void TrackException(Exception exception);
}

public interface ISystemMetricsCollector
{
    int NumWaitingNotifications { get; set; }
    void Collect();
}

public interface ITrackedActivity
{
    DateTime StartTime { get; }
    DateTime EndTime { get; }
    ActivityCategory Category { get; }
    string? Title { get; }
    string? Detail { get; }
    object? MetaData { get; }
    string Technology { get; }
    string DurationAsString { get; }
}

public interface ICloudExchangeActivity
{
    string Id { get; set; }
    string RecordKey { get; }
    string SearchKey { get; set; }
    DateTime StartTime { get; set; }
    DateTime EndTime { get; set; }
    Raldevan.Shared.Models.CloudExchangeFolder Folder { get; set; }
    string Status { get; set; }
    string Type { get; set; }
    string InternetAccountName { get; set; }
    string DurationAsString { get; }
}
