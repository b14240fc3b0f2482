using LiteDB;
using System;

namespace Raldevan.Base.Interfaces
{
    public interface IUserEntry
    {
        string RaldevanUserId { get; }
        string UserEmailAddress { get; }
        string UserFirstName { get; }
        string UserLastName { get; }
        string ConfigSettings { get; }
        DateTime LastUpdatedAtUtc { get; }
        /// <summary>
        /// Id is a LiteDB ObjectId and is separate from RaldevanUserId, which is a plain string.
        /// </summary>
        ObjectId Id { get; }
    }
}
