using LiteDB;

namespace Raldevan.Shared.LocalDatabase;

/// <summary>
///     This class represents one entry to the local cache
/// </summary>
public class CacheEntry(string key, string userId, string data)
{

    /// <summary>
    ///     Serializes as LiteDB Id
    /// </summary>
    [BsonId]
    public string Id { get; set; } = Guid.NewGuid().ToString();

    /// <summary>
    ///     Serializes as LiteDB field key
    /// </summary>
    [BsonField("key")]
    public string Key { get; set; } = key;

    /// <summary>
    ///     Serializes as LiteDB field userId
    /// </summary>
    [BsonField("userId")]
    public string UserId { get; set; } = userId;

    /// <summary>
    ///     Serializes as LiteDB field jsonData
    /// </summary>
    [BsonField("jsonData")]
    public string Data { get; set; } = data;

    /// <summary>
    ///     Serializes as LiteDB field lastUpdatedAtUtc
    ///     Represents the last date this entry was updated
    /// </summary>
    [BsonField("lastUpdatedAtUtc")]
    public DateTime LastUpdatedAtUtc { get; set; } = DateTime.UtcNow;

    /// <summary>
    ///     Serializes as LiteDB field creationDateUtc
    ///     Represents the date this entry was created
    /// </summary>
    [BsonField("creationDateUtc")]
    public DateTime CreationDateUtc { get; set; } = DateTime.UtcNow;

    /// <summary>
    ///     Serializes as LiteDB field nextProcessTimeUtc
    /// </summary>
    [BsonField("nextProcessTimeUtc")]
    public DateTime? NextProcessTimeUtc { get; set; } = DateTime.UtcNow;

    /// <summary>
    ///     Serializes as LiteDB field postAttemptCount
    /// </summary>
    [BsonField("postAttemptCount")]
    public int PostAttemptCount { get; set; } = 0;

}
