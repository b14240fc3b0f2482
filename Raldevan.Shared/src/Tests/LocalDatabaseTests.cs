using System.Collections.Generic;
using System.Threading.Tasks;
using Raldevan.Base.Interfaces;
using Raldevan.Interfaces;
using Raldevan.Shared.Configuration.FeatureManager;
using Moq;
using NUnit.Framework;

namespace Raldevan.Shared.Tests;

[TestFixture]
public class LocalDatabaseTests
{
    [Test]
    public void SaveUser_ThenLoadDefaultUser_ReturnsTheUserAndItsConfiguration()
    {
        // Offline sign-in reads back exactly what the last online sign-in saved.
        var database = new TestDatabase(Mock.Of<ILogger>(), Mock.Of<IFeatureManager>());
        // Deleting in finally keeps a failing assertion from leaving the saved user behind for the
        // next test.
        try
        {
            var user = Mock.Of<IUser>(u => u.Id == "user-1" && u.EmailAddress == "ada@example.com" && u.FirstName == "Ada" && u.LastName == "Lovelace");
            var configItems = new Dictionary<string, IFeatureManagerItem> { ["customerId"] = new FeatureManagerItem("ConfigServiceProvider", "customer-1") };

            database.SaveUser(user, configItems, null);
            var (success, userEntry, loadedItems, _) = database.LoadDefaultUser();

            Assert.That(success, Is.True);
            Assert.That(userEntry.RaldevanUserId, Is.EqualTo("user-1"));
            Assert.That(userEntry.UserEmailAddress, Is.EqualTo("ada@example.com"));
            Assert.That(loadedItems["customerId"].Data, Is.EqualTo("customer-1"));

            database.ClearCurrentUser();
            Assert.That(database.LoadDefaultUser().Item1, Is.False);
        }
        finally
        {
            database.DeleteDatabase();
        }
    }

    [Test]
    public void ClearCurrentUser_WithNoUser_LeavesTheUsersWritableFromAnotherThread()
    {
        // A sign-out with nothing stored must not hold the users collection: the next sign-in
        // saves from another thread.
        var database = new TestDatabase(Mock.Of<ILogger>(), Mock.Of<IFeatureManager>());
        try
        {
            // False because nothing was stored to clear.
            Assert.That(database.ClearCurrentUser(), Is.False);

            var user = Mock.Of<IUser>(u => u.Id == "user-1" && u.EmailAddress == "ada@example.com" && u.FirstName == "Ada" && u.LastName == "Lovelace");
            // Wait gives false after 10 seconds, so a save blocked by the sign-out fails the test
            // instead of hanging it.
            Assert.That(Task.Run(() => database.SaveUser(user, null, null)).Wait(10000), Is.True, "the save waited on the sign-out's transaction");
            Assert.That(database.LoadDefaultUser().Item1, Is.True);
        }
        finally
        {
            database.DeleteDatabase();
        }
    }
}
