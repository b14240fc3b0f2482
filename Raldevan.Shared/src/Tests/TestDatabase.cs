/*
 * Test subclass of the local database that puts storage in a fixed file under the system temp
 * folder and uses a fixed user id. On teardown it also removes that file.
 */
using System;
using System.IO;

namespace Raldevan.Shared.Tests;

public class TestDatabase : Raldevan.Shared.LocalDatabase.LocalDatabase
{
    public TestDatabase(Raldevan.Base.Interfaces.ILogger logger, Raldevan.Interfaces.IFeatureManager featureManager) :
        base(logger, featureManager)
    {
    }

    protected override string FolderPath => Path.Combine(Path.GetTempPath(), "Raldevan", "TestDatabase");

    protected override string DbPath => Path.Combine(FolderPath, "testRaldevan.db");

    protected override string GetUserId()
    {
        return "testUserId";
    }

    public override void DeleteDatabase()
    {
        base.DeleteDatabase();

        // Disposed before the file delete below. The null-conditional skips this when no inner
        // database exists.
        InternalLocalDatabase?
            .Dispose();

        try
        {
            // Now delete the database file
            File.Delete(DbPath);
        }
        catch (Exception e)
        {
            Console.WriteLine(e);
        }
    }
}
