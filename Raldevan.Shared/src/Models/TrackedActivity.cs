/*
 * Holds one tracked activity with read-only properties. The first six map to fixed JSON names
 * through Newtonsoft attributes.
 */
using Raldevan.Interfaces;
using Newtonsoft.Json;
using System;
using Raldevan.Base.Enums;

namespace Raldevan.Shared.Models;

public class TrackedActivity : ITrackedActivity
{
    [JsonProperty("startedAt")]
    public DateTime StartTime { get; private set; }
    [JsonProperty("stoppedAt")]
    public DateTime EndTime { get; private set; }
    [JsonProperty("category")]
    public ActivityCategory Category { get; private set; }
    [JsonProperty("title")]
    public string? Title { get; private set; }
    [JsonProperty("detail")]
    public string? Detail { get; private set; }
    [JsonProperty("metadata")]
    public object? MetaData { get; private set; }
    /// <summary>
    /// These two have no JsonProperty attribute, so they are not mapped to the lower-case JSON
    /// names used above.
    /// </summary>
    public string Technology { get; private init; }
    public string DurationAsString { get; private init; }
}
