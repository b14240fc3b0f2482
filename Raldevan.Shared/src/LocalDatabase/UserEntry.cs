using LiteDB;
using Raldevan.Base.Interfaces;

namespace Raldevan.Shared.LocalDatabase;

/// <summary>
/// The signed-in user as the local database keeps it, with the configuration and LaunchDarkly
/// settings as JSON. There is one such record, always under DefaultUserObjectId.
/// </summary>
public class UserEntry : IUserEntry
{
    public static readonly ObjectId DefaultUserObjectId = new("000000000000000000000001");

    public UserEntry()
    {
    }

    public UserEntry(string raldevanUserId, string userEmailAddress, string userFirstName, string userLastName,
        string configSettings, string launchDarklySettings)
    {
        RaldevanUserId = raldevanUserId;
        UserEmailAddress = userEmailAddress;
        UserFirstName = userFirstName;
        UserLastName = userLastName;
        ConfigSettings = configSettings;
        LaunchDarklySettings = launchDarklySettings;
    }

    public ObjectId Id { get; set; } = DefaultUserObjectId;
    public string RaldevanUserId { get; set; }
    public string UserEmailAddress { get; set; }
    public string UserFirstName { get; set; }
    public string UserLastName { get; set; }
    public string ConfigSettings { get; set; }
    public string LaunchDarklySettings { get; set; }
    public DateTime LastUpdatedAtUtc { get; set; } = DateTime.UtcNow;

    /// <summary>
    /// A record without the user's id can't sign anyone in.
    /// </summary>
    [BsonIgnore]
    public bool IsValid => !string.IsNullOrEmpty(RaldevanUserId);
}
