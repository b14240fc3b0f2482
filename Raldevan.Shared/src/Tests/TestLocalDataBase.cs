/*
 * Tests the local session database through the TestDatabase subclass, using mocked logger and
 * feature manager, and also checks that a cached session deserializes from JSON. The database
 * tests follow one order: build a session item, take its hash, confirm FindByKey misses, add a
 * CachedSession under that hash, then query, extend or delete it by the returned database id. Each
 * database test creates its own instance and deletes the database in a finally block. Every
 * instance points at the same temp file, so leftover rows would otherwise reach the next test.
 */
using System;
using Moq;
using Newtonsoft.Json;
using NUnit.Framework;
using NUnit.Framework.Legacy;

namespace Raldevan.Shared.Tests;

[TestFixture]
public class TestLocalDataBase
{
    /// <summary>
    /// One random user id per fixture instance, passed to every AddNewSession call.
    /// </summary>
    private readonly string _userId = Guid.NewGuid().ToString();
    private Raldevan.Base.Interfaces.ILogger _logger = null!;
    private Raldevan.Interfaces.IFeatureManager _featureManager = null!;
    private Raldevan.Interfaces.ILocalDatabase _localDatabase = null!;

    /// <summary>
    /// Called by hand at the start of each database test rather than through a setup attribute. The
    /// mocks are bare, so the database sees default return values from them.
    /// </summary>
    private void SetUpForTests()
    {
        _logger = new Mock<Raldevan.Base.Interfaces.ILogger>().Object;

        _featureManager = new Mock<Raldevan.Interfaces.IFeatureManager>().Object;

        _localDatabase = new TestDatabase(_logger, _featureManager);
    }

    [Test]
    public void TestDeserializeObjectOfCachedSession()
    {
        // Both session items carry the same Id and differ only in start and stop times, 10 seconds
        // apart each. The test checks only the item count, so a deserializer that merged items by
        // Id would fail with 1 instead of 2.
        const string json = """
                            {
                              "Id": "78e35ae6-b53b-4823-8ae7-af1b5b819f9c",
                              "CurrentDuration": 0,
                              "StartTime": "2023-10-17T21:07:46.8018914Z",
                              "Title": "c# - Casting interfaces for deserialization in JSON.NET - Stack Overflow - Google Chrome",
                              "Process": "chrome",
                              "IsOutlookSession": false,
                              "SessionsCount": 2,
                              "SessionItems": [
                                {
                                  "$type": "Raldevan.Shared.Models.SessionItem, Raldevan.Shared",
                                  "MetaData": {
                                    "$type": "Raldevan.Shared.Models.WebsiteMetaData, Raldevan.Shared",
                                    "tab_title": "c# - Casting interfaces for deserialization in JSON.NET - Stack Overflow - Google Chrome",
                                    "window_title": "c# - Casting interfaces for deserialization in JSON.NET - Stack Overflow - Google Chrome",
                                    "url": "https://stackoverflow.com/questions/5780888/casting-interfaces-for-deserialization-in-json-net"
                                  },
                                  "ActiveWindowInformation": {
                                    "$type": "Raldevan.Interop.ActiveWindowInformation, Raldevan.Interop",
                                    "Title": "c# - Casting interfaces for deserialization in JSON.NET - Stack Overflow - Google Chrome",
                                    "Details": "https://stackoverflow.com/questions/5780888/casting-interfaces-for-deserialization-in-json-net",
                                    "ProcessName": "chrome",
                                    "TimeStamp": "2023-10-17T14:07:46.7843579-07:00",
                                    "WindowHandle": {
                                      "value": 132056
                                    },
                                    "WindowClass": "Chrome_WidgetWin_1",
                                    "RootHWnd": {
                                      "value": 132056
                                    },
                                    "IsBrowserSession": true,
                                    "IsUiAutomationSession": false,
                                    "IsValid": true,
                                    "IsDialog": false,
                                    "ProcessId": 25256
                                  },
                                  "Id": "c488360b-e20e-487b-9bfa-f5d73d5eef22",
                                  "StartTimeUtc": "2023-10-17T21:07:46.8018914Z",
                                  "StopTimeUtc": "2023-10-17T21:07:56.8018914Z",
                                  "DurationInSeconds": 0,
                                  "Category": "web",
                                  "IsBrowserSession": true,
                                  "IsUiAutomationSession": false,
                                  "IsOutlookSession": false,
                                  "Technology": "chrome",
                                  "DurationAsString": "0 days, 0 hours, 0 minutes, 10 seconds, 0 ms",
                                  "Enhanced": true,
                                  "DialogWindowOpened": false
                                },
                                {
                                  "$type": "Raldevan.Shared.Models.SessionItem, Raldevan.Shared",
                                  "MetaData": {
                                    "$type": "Raldevan.Shared.Models.WebsiteMetaData, Raldevan.Shared",
                                    "tab_title": "c# - Casting interfaces for deserialization in JSON.NET - Stack Overflow - Google Chrome",
                                    "window_title": "c# - Casting interfaces for deserialization in JSON.NET - Stack Overflow - Google Chrome",
                                    "url": "https://stackoverflow.com/questions/5780888/casting-interfaces-for-deserialization-in-json-net"
                                  },
                                  "ActiveWindowInformation": {
                                    "$type": "Raldevan.Interop.ActiveWindowInformation, Raldevan.Interop",
                                    "Title": "c# - Casting interfaces for deserialization in JSON.NET - Stack Overflow - Google Chrome",
                                    "Details": "https://stackoverflow.com/questions/5780888/casting-interfaces-for-deserialization-in-json-net",
                                    "ProcessName": "chrome",
                                    "TimeStamp": "2023-10-17T14:07:46.7843579-07:00",
                                    "WindowHandle": {
                                      "value": 132056
                                    },
                                    "WindowClass": "Chrome_WidgetWin_1",
                                    "RootHWnd": {
                                      "value": 132056
                                    },
                                    "IsBrowserSession": true,
                                    "IsUiAutomationSession": false,
                                    "IsValid": true,
                                    "IsDialog": false,
                                    "ProcessId": 25256
                                  },
                                  "Id": "c488360b-e20e-487b-9bfa-f5d73d5eef22",
                                  "StartTimeUtc": "2023-10-17T21:08:16.8018914Z",
                                  "StopTimeUtc": "2023-10-17T21:08:26.8018914Z",
                                  "DurationInSeconds": 0,
                                  "Category": "web",
                                  "IsBrowserSession": true,
                                  "IsUiAutomationSession": false,
                                  "IsOutlookSession": false,
                                  "Technology": "chrome",
                                  "DurationAsString": "0 days, 0 hours, 0 minutes, 10 seconds, 0 ms",
                                  "Enhanced": true,
                                  "DialogWindowOpened": false
                                }
                              ]
                            }
                            """;
        // Uses default serializer settings, with no custom converters or type handling passed in.
        var cachedSession = JsonConvert
            .DeserializeObject<Raldevan.Base.Models.CachedSession>(json);

        ClassicAssert.IsNotNull(cachedSession, "Database - CachedSession DeserializeObject failed");
        // A null result already fails the assert above, so the null-conditional here only
        // satisfies nullability analysis.
        ClassicAssert.AreEqual(2, cachedSession?.SessionItems.Count, "SessionItems count mismatch");
    }

    [Test]
    public void TestDatabaseFunctions()
    {
        try
        {
            // Placed inside the try so the finally block's DeleteDatabase runs even when an
            // assertion in between fails.
            SetUpForTests();

            // Create a session item
            var sessionItem = new Raldevan.Base.Models.SessionItem(
                CreateActiveWindowInformation("test123", "process1"),
                DateTime.UtcNow.AddMinutes(-5));

            // The hash is the key that FindByKey searches on. FindById, DeleteSession and
            // FindCachedSessionById instead take the database id that AddNewSession returns.
            var hash = sessionItem.GetHash();

            // The database should be empty at this moment
            var itFound = _localDatabase.FindByKey(hash);

            // Relies on the previous test run having removed the shared database file, since the
            // hash of an identical item would otherwise already be present.
            ClassicAssert.IsFalse(itFound, $"The database should not have an item with key {hash}");

            // add a new session
            var cachedSession = new Raldevan.Base.Models.CachedSession();
            cachedSession.SessionItems.Add(sessionItem);

            // The returned database id, not the hash, identifies this row for the rest of the
            // test.
            var newSessionDbId = _localDatabase.AddNewSession(hash, _userId, cachedSession);

            ClassicAssert.IsNotNull(newSessionDbId, $"Database should have a session with id: {newSessionDbId}");

            ClassicAssert.IsTrue(_localDatabase.FindById(newSessionDbId),
                $"Database should have a session with id: {newSessionDbId}");

            // DeleteSession reports success as a bool. The following FindById confirms the row is
            // really gone.
            ClassicAssert.IsTrue(_localDatabase.DeleteSession(newSessionDbId),
                $"Database delete session failed with id: {newSessionDbId}");

            ClassicAssert.IsFalse(_localDatabase.FindById(newSessionDbId),
                $"Database should NOT have a session with id: {newSessionDbId}");

            // add another session
            newSessionDbId = _localDatabase.AddNewSession(hash, _userId, cachedSession);

            ClassicAssert.IsTrue(_localDatabase.FindById(newSessionDbId),
                $"Database should have a session with id: {newSessionDbId}");

            // add a child session
            var newSessionItem = new Raldevan.Base.Models.SessionItem(
                CreateActiveWindowInformation("test123", "process1"),
                DateTime.UtcNow.AddMinutes(-2));

            // The stored session is reloaded from the database so that AddChildSession works on
            // the persisted record rather than the in-memory cachedSession.
            var cachedRecord = _localDatabase.FindCachedSessionById(newSessionDbId);

            ClassicAssert.IsNotNull(cachedRecord,
                $"Database should have a session with cacheSessionDbId: {cachedRecord}");
            var isAdded = _localDatabase.AddChildSession(cachedRecord, newSessionItem);

            ClassicAssert.IsTrue(isAdded, $"AddChildSession should succeed");

            // Reloaded a second time to prove the child was written to the database, not just
            // appended to the cachedRecord object.
            var cRecord = _localDatabase.FindCachedSessionById(newSessionDbId);

            // Expected 2: the one item from AddNewSession plus the child added above.
            ClassicAssert.AreEqual(2, cRecord?.SessionItems.Count, $"CachedSession should have 2 children");

            ClassicAssert.IsTrue(_localDatabase.FindById(newSessionDbId),
                $"Database should have a session with id: {newSessionDbId}");

            ClassicAssert.IsTrue(_localDatabase.DeleteSession(newSessionDbId),
                $"Database delete session failed with id: {newSessionDbId}");

            ClassicAssert.IsFalse(_localDatabase.FindById(newSessionDbId),
                $"Database should NOT have a session with id: {newSessionDbId}");
        }
        finally
        {
            // Deletes the shared temp database whether the test passed or failed.
            _localDatabase.DeleteDatabase();
        }
    }

    [Test]
    public void TestDatabaseDuplicateSessions()
    {
        try
        {
            SetUpForTests();

            // Fixed title used for the window. The email metadata below carries the message
            // details.
            const string title = "email";

            // Create a session item
            var sessionItem1 = new Raldevan.Base.Models.SessionItem(
                CreateActiveWindowInformation(title, Raldevan.Base.Enums.OutlookTrackedProcessName.OUTLOOK.ToString()),
                DateTime.UtcNow.AddMinutes(-5))
            {
                // The object initializer assigns MetaData after the constructor has run, so these
                // email details are what the item holds when GetHash is called.
                MetaData = new Raldevan.Base.Models.EmailMetaData
                {
                    Id =
                        "00000000C02A6914B6B44F4D90F803F37BA1317E0700FB9327A20D721B43ACC71682B7F05C1100000000010C0000FB9327A20D721B43ACC71682B7F05C1100034D928BBB0000",
                    Subject = "Hello there",
                    BodyFirst1KChars = "this is a test email",
                    From = "test@test.com",
                    To = ["test1@test.com", "test2@test.com"],
                    Cc = ["test1cc@test.com", "test2cc@test.com"],
                    Bcc = ["test1bcc@test.com", "test2bcc@test.com"],
                    ThreadId = "emailThreadId",
                    ThreadIndex = "emilThreadIndex",
                    EmailStatus = Raldevan.Base.Enums.EmailStatus.Inbox,
                    FolderName = "",
                    SearchKey = "2AF63728D32E0D4AA485807434891209"
                }
            };

            var sessionItem = sessionItem1;

            var hash = sessionItem.GetHash();

            // The database should be empty at this moment
            var itFound = _localDatabase.FindByKey(hash);

            ClassicAssert.IsFalse(itFound, $"The database should not have an item with hash {hash}");

            // add a new session
            var cachedSession1 = new Raldevan.Base.Models.CachedSession();
            cachedSession1.SessionItems.Add(sessionItem);

            // The returned id is not kept here; presence is checked through the hash instead.
            _localDatabase.AddNewSession(hash, _userId, cachedSession1);

            ClassicAssert.IsTrue(_localDatabase.FindByKey(hash),
                $"Database should have a session with hash: {hash}");

            // Duplicate keys are allowed — each session gets a unique database ID
            var dbId = _localDatabase.AddNewSession(hash, _userId, cachedSession1);

            ClassicAssert.IsNotNull(dbId, $"Duplicate keys are allowed — each session gets a unique database ID");
        }
        finally
        {
            _localDatabase.DeleteDatabase();
        }
    }

    /// <summary>
    /// Builds a minimal window description for session items. A null or empty process name falls
    /// back to "Test". The handles are fixed at 10 and 20, and TimeStamp uses local time while the
    /// session start times use UTC.
    /// </summary>
    private Raldevan.Base.Interfaces.IActiveWindowInformation CreateActiveWindowInformation(string title,
        string processName = "")
    {
        return new Raldevan.Base.Models.ActiveWindowInformation
        {
            Title = title,
            Details = "details",
            ProcessName = string.IsNullOrEmpty(processName) ? "Test" : processName,
            TimeStamp = DateTime.Now,
            WindowHandle = new IntPtr(10),
            WindowClass = string.Empty,
            RootHWnd = new IntPtr(20),
            IsBrowserSession = false,
            IsUiAutomationSession = false
        };
    }
}
