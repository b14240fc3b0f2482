using System;
using System.Collections.Generic;
using System.Linq;
using Raldevan.Base.Interfaces;
using Newtonsoft.Json;

namespace Raldevan.Base.Models;

/// <summary>
/// A session as the local database stores it: its items under one id, with the database fields
/// filled from the stored entry when it is read back.
/// </summary>
public class CachedSession : ICachedSession
{
    public Guid SessionId { get; set; } = Guid.NewGuid();
    public IList<ISessionItem> SessionItems { get; } = new List<ISessionItem>();
    public string Process { get; set; }
    public string Title { get; set; }
    public bool IsCompleted { get; set; }

    /// <summary>
    /// DateTime.MaxValue while the session is still open.
    /// </summary>
    public DateTime EndTime { get; set; } = DateTime.MaxValue;

    public DateTime? NextProcessTimeUtc { get; set; }

    [JsonIgnore] public string DatabaseId { get; set; }
    [JsonIgnore] public string DatabaseKey { get; set; }
    [JsonIgnore] public DateTime DatabaseLastUpdatedAtUtc { get; set; }

    [JsonIgnore] public DateTime StartTime => SessionItems.Count > 0 ? SessionItems.Min(item => item.StartTimeUtc) : DateTime.MinValue;
    [JsonIgnore] public DateTime? LastItemEndTime => SessionItems.LastOrDefault()?.StopTimeUtc;

    /// <summary>
    /// Seconds covered by the items that have stopped.
    /// </summary>
    [JsonIgnore]
    public double CurrentDuration => SessionItems.Where(item => item.StopTimeUtc.HasValue)
        .Sum(item => (item.StopTimeUtc!.Value - item.StartTimeUtc).TotalSeconds);

    public object ToLoggedObject()
    {
        return new
        {
            SessionId,
            Process,
            Title,
            StartTime,
            EndTime,
            IsCompleted,
            CurrentDuration,
            DatabaseId,
            SessionItems = SessionItems.Select(item => item.ToLoggedObject()).ToList()
        };
    }
}
