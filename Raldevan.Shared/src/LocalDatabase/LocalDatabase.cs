/*
 * Keeps cached sessions and one default user record in a LiteDB file named after the current
 * environment code, under a per-user application data folder. The constructor creates the folder
 * and opens the file. SetDefaultEnvironment and DbPathChanged reopen it when the path or the
 * folder choice changes. Each session is one CacheEntry row whose Data holds the whole
 * CachedSession as JSON. FromDatabaseJson stamps the row's id on the session, and updates find the
 * row again by that id and rewrite Data inside a transaction. Apart from opening the file, which
 * throws DatabaseException, failures are logged and returned as null, false or empty results.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using JetBrains.Annotations;
using Raldevan.Base.Interfaces;
using Raldevan.Base.Models;
using Raldevan.Interfaces;
using Raldevan.Shared.Configuration.FeatureManager;
using LiteDB;
using Newtonsoft.Json;

namespace Raldevan.Shared.LocalDatabase
{
    /// <summary>
    /// A database that will be used to backup all the sessions in case the agent restarted
    /// </summary>
    public class LocalDatabase : ILocalDatabase
    {
        #region Private members

        private readonly ILogger _logger;
        private readonly IFeatureManager _featureManager;
        private IRaldevanEnvironment _raldevanEnvironment;
        /// <summary>
        /// Rebuilt from DbPath on every open and not read outside InitializeDataBase.
        /// </summary>
        private string _connectionString;

        /// <summary>
        /// Name of the LiteDB collection of CacheEntry rows; every session read and write goes
        /// through it, while user rows live in the collection named below.
        /// </summary>
        protected const string CacheEntriesCollectionName = "cacheEntries";
        private const string UsersCollectionName = "users";
        /// <summary>
        /// Open LiteDB handle; InitializeDataBase disposes and replaces it on each reopen, so a
        /// derived class must not keep its own reference across a reopen.
        /// </summary>
        protected LiteDatabase InternalLocalDatabase;
        /// <summary>
        /// Backing field for the JsonSerializerSettings property; it is created on first use and
        /// then reused for every read and write.
        /// </summary>
        private JsonSerializerSettings _serializerSettings;
        /// <summary>
        /// Last folder-flag value seen; DbPathChanged compares against it to skip a reopen when the
        /// value is unchanged. The folder itself is computed from the feature flag read at each
        /// access, not from this field.
        /// </summary>
        private bool _useSpecialFolderLocalApplicationData;

        #endregion

        /// <summary>
        /// Reads the folder flag once to seed the stored value, then creates the folder and opens
        /// the database at once, so construction throws DatabaseException if either step fails.
        /// </summary>
        public LocalDatabase(ILogger logger, IFeatureManager featureManager)
        {
            _logger = logger;
            _featureManager = featureManager;
            _useSpecialFolderLocalApplicationData = _featureManager.GetFlag(FeatureCatalog.Environment.DbUseSpecialFolderLocalApplicationData);
            Initialize();
        }

        #region Private methods

        public virtual void DeleteDatabase() { }

        /// <summary>
        /// Folder that Initialize creates. DbPath is built on FolderPathInternal rather than on
        /// this property, so overriding only this property changes the created folder but not where
        /// the file is opened.
        /// </summary>
        protected virtual string FolderPath
        {
            get
            {
                return FolderPathInternal;
            }
        }

        /// <summary>
        /// Chooses LocalApplicationData or ApplicationData from the feature flag at each access and
        /// appends Raldevan/Database; e.g. with the flag on the result is
        /// &lt;LocalApplicationData&gt;/Raldevan/Database.
        /// </summary>
        private string FolderPathInternal => 
            Path.Combine(Environment.GetFolderPath(DbUseSpecialFolderLocalApplicationData ? Environment.SpecialFolder.LocalApplicationData : Environment.SpecialFolder.ApplicationData), "Raldevan", "Database");

        /// <summary>
        /// Called with the new flag value and reopens only when it differs from the stored one.
        /// Initialize then re-creates the folder and reopens the file at DbPath, whose folder comes
        /// from the flag as the feature manager reports it at that moment.
        /// </summary>
        public void DbPathChanged(bool value)
        {
            if (value == _useSpecialFolderLocalApplicationData)
            {
                return;
            }

            _useSpecialFolderLocalApplicationData = value;
            Initialize();
        }
        
        protected virtual string DbPath
        {
            get
            {
                // One file per environment: with environment code "dev" the file is
                // <folder>/dev.db. Before SetDefaultEnvironment, or when the code is null, it
                // falls back to prdV1.db.
                return Path.Combine(FolderPathInternal, (_raldevanEnvironment?.Code ?? "prdV1") + ".db");
            }
        }

        /// <summary>
        /// Read from the feature manager on every call, so a flag change affects the next path
        /// computation even without a call to DbPathChanged.
        /// </summary>
        private bool DbUseSpecialFolderLocalApplicationData =>
            _featureManager.GetFlag(FeatureCatalog.Environment.DbUseSpecialFolderLocalApplicationData);

        /// <summary>
        /// Returns success plus the exception message on failure. A folder that already exists
        /// counts as success, and Directory.CreateDirectory also creates any missing parent
        /// folders.
        /// </summary>
        private (bool,string) CreateDbFolders()
        {
            try
            {
                if (!Directory.Exists(FolderPath))
                {
                    Directory.CreateDirectory(FolderPath);
                }

                return (true,string.Empty);
            }
            catch (Exception e)
            {
                _logger.Error("LocalDatabase - Failed to create database folder",e);
                return (false, e.Message);
            }
        }

        /// <summary>
        /// Creates the folder before opening the file in it; a failure throws DatabaseException,
        /// and the underlying exception appears only in the log.
        /// </summary>
        private void Initialize()
        {
            var result = CreateDbFolders();
            if (!result.Item1)
            {
                throw new DatabaseException();
            }

               
            InitializeDataBase();
        }

        private void InitializeDataBase()
        {
            try
            {
                // Closes the previous file first, so a reopen after an environment or folder
                // change does not leave two handles open; on the first call the field is still
                // null.
                InternalLocalDatabase?.Dispose();
                _connectionString = "Filename=" + DbPath;
                InternalLocalDatabase = new LiteDatabase(_connectionString);

                // Makes LiteDB return stored DateTime values as UTC instead of local time, which
                // the *Utc fields and the comparisons with DateTime.UtcNow rely on.
                InternalLocalDatabase.Pragma("UTC_DATE", true);
            }
            catch (Exception e)
            {
                _logger.Error("LocalDatabase - Failed to connect to database", e);
                // Any open failure, such as a bad path or an unreadable file, becomes
                // DatabaseException after logging.
                throw new DatabaseException();
            }
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Computes DbPath before and after swapping the environment and reopens only if the two
        /// differ when case is ignored. E.g. going from no environment to one whose Code is prdV1
        /// gives the same path, so the open file is kept.
        /// </summary>
        public void SetDefaultEnvironment(IRaldevanEnvironment raldevanEnvironment)
        {
            var sPrevDbPath = DbPath;

            _raldevanEnvironment = raldevanEnvironment;
            if (!string.Equals(DbPath, sPrevDbPath, StringComparison.CurrentCultureIgnoreCase))
            {
                InitializeDataBase();
            }
        }

        /// <summary>
        /// Stores the user and both flag dictionaries as JSON in one row. Nothing is written when
        /// the user id is empty, when the entry reports itself invalid, or when building it throws.
        /// </summary>
        public void SaveUser(IUser user, [CanBeNull] Dictionary<string, IFeatureManagerItem> featureManagerItems, [CanBeNull] Dictionary<string, IFeatureManagerItem> launchDarklyFlags)
        {
            if (string.IsNullOrEmpty(user.Id))
            {
                _logger.Warn("Database SaveUser userId is null", null);
                return;
            }

            UserEntry userEntry = null;
            
            try
            {
                // Null dictionaries are allowed. Each dictionary is serialized with the shared
                // settings, and a serialization failure gives an empty string rather than an
                // exception.
                userEntry = new UserEntry(user.Id, user.EmailAddress, user.FirstName, user.LastName, ToDatabaseJson(featureManagerItems), ToDatabaseJson(launchDarklyFlags));

                if (!userEntry.IsValid)
                {
                    _logger.Warn("Save user to database -> user is invalid: userId" + user.Id +", customerId:" + user.CustomerId);
                    return;
                }
            }
            catch (Exception e)
            {
                _logger.Error("Failed to save user settings", e);
            }
            
            // Null here means the UserEntry constructor threw; the exception was logged above and
            // nothing is written.
            if (userEntry == null)
            {
                return;
            }
            
            bool bRes = false;
            try
            {
                // The transaction starts before the existence check so the check and the write
                // share it; EndTransaction in finally closes it on every path past this point.
                InternalLocalDatabase?.BeginTrans();
                var userEntriesCollection = InternalLocalDatabase?.GetCollection<UserEntry>(UsersCollectionName);

                // Checks for a row under UserEntry.DefaultUserObjectId, then updates by
                // userEntry.Id if one exists, or inserts under userEntry.Id if none does.
                if (FindUserEntry() != null)
                {
                    bRes = userEntriesCollection?.Update(userEntry.Id, userEntry) == true;
                    if (!bRes)
                    {
                        _logger.Warn("Failed to update the userEntry db record");
                    }
                }
                else
                {
                   userEntriesCollection?.Insert(userEntry.Id, userEntry);
                }

                // The index is ensured on every save; LiteDB does nothing when the index already
                // exists.
                userEntriesCollection?.EnsureIndex(x => x.RaldevanUserId);
                // Set once the writes finish without throwing, so an Update that returns false is
                // only logged and the transaction still commits; only an exception leads to
                // rollback.
                bRes = true;
            }
            catch (Exception e)
            {
                _logger.Error("Failed to save user settings", e);
            }
            finally
            {
                EndTransaction(bRes);
            }
        }

        /// <summary>
        /// Looks up the row under the fixed UserEntry.DefaultUserObjectId and returns null both
        /// when no such row exists and when the query throws.
        /// </summary>
        [CanBeNull]
        private UserEntry FindUserEntry()
        {
            try
            {
                var userEntriesCollection = InternalLocalDatabase?.GetCollection<UserEntry>(UsersCollectionName);

                return userEntriesCollection?.FindOne(x => x.Id == UserEntry.DefaultUserObjectId);
            }
            catch (Exception e)
            {
                _logger.Error("Failed to find userEntry in db", e);
            }
            return null;
        }

        /// <summary>
        /// The tuple is (found, entry, then the two flag dictionaries in the order SaveUser
        /// received them). Found is true only for an existing valid row, and either dictionary can
        /// still be null if its stored JSON is null or unreadable.
        /// </summary>
        public (bool, IUserEntry, Dictionary<string, IFeatureManagerItem>, Dictionary<string, IFeatureManagerItem>) LoadDefaultUser()
        {
            try
            {
                var userEntry = FindUserEntry();

                if (userEntry != null && userEntry.IsValid)
                {
                    return (true, userEntry, FromFeatureDictionaryDatabaseJson(userEntry.ConfigSettings), FromFeatureDictionaryDatabaseJson(userEntry.LaunchDarklySettings));
                }
            }
            catch (Exception e)
            {
                _logger.Error("Failed to load user settings", e);
            }

            return (false, null, null, null);
        }

        /// <summary>
        /// Deletes every row in the users collection without a transaction; returns false when the
        /// database is disconnected or the delete throws.
        /// </summary>
        public bool DebugDeleteUsersCollection()
        {
            try
            {
                var  userEntriesCollection = InternalLocalDatabase?.GetCollection<UserEntry>(UsersCollectionName);

                if (userEntriesCollection != null)
                {
                    userEntriesCollection.DeleteAll();
                    return true;
                }
            }
            catch (Exception e)
            {
                _logger.Error("Failed to delete users collection", e);
            }
            return false;
        }

        /// <summary>
        /// Deletes the default user row in its own transaction. SafeCommit swallows commit errors,
        /// so a true result shows that a row was deleted, not that the commit was stored.
        /// </summary>
        public bool ClearCurrentUser()
        {
            try
            {
                InternalLocalDatabase?.BeginTrans();
                var userEntriesCollection = InternalLocalDatabase?.GetCollection<UserEntry>(UsersCollectionName);

                // Delete by the fixed default id; nothing to delete is rolled back and returns
                // false.
                bool? response = userEntriesCollection?.Delete(UserEntry.DefaultUserObjectId);
                if (response != true)
                {
                    _logger.Debug("ClearCurrentUser: No user entry found to delete");
                    InternalLocalDatabase?.Rollback();
                    return false;
                }

                SafeCommit();
                _logger.Debug("ClearCurrentUser: User entry deleted successfully");
                return true;
            }
            catch (Exception e)
            {
                _logger.Error("Failed to clear current user from database", e);
                InternalLocalDatabase?.Rollback();
            }

            return false;
        }

        /// <summary>
        /// Both existence checks go through finders that also return null on query errors, so a
        /// failed query reads as false.
        /// </summary>
        public bool FindByKey(string key)
        {
            return FindCacheEntry(key) != null;
        }

        public bool FindById(string id)
        {
            return FindCacheEntryById(id) != null;
        }

        /// <summary>
        /// Returns every session stored under the key, newest DatabaseLastUpdatedAtUtc first. Rows
        /// that fail to deserialize are dropped by OfType. The result is an empty list when nothing
        /// matches, and null when the database is disconnected or the query throws.
        /// </summary>
        public IList<CachedSession> FindCachedSessionsByKey(string key)
        {
            try
            {
                var cacheEntriesCollection = InternalLocalDatabase?.GetCollection<CacheEntry>(CacheEntriesCollectionName);

                // A skip of 0 and a limit of int.MaxValue request all matches.
                var cacheEntries = cacheEntriesCollection?.Find(x => x.Key == key, 0, int.MaxValue);
                return cacheEntries?.Select(FromDatabaseJson).OfType<CachedSession>()
                    .OrderByDescending(cachedSession => cachedSession.DatabaseLastUpdatedAtUtc).ToList();
            }
            catch (Exception e)
            {
                _logger.Error("Failed to find FindCachedSessionsByKey",e,key);
            }

            return null;
        }

        /// <summary>
        /// Returns the first active session for the key in query order, where active means not
        /// completed with EndTime still DateTime.MaxValue; completed sessions under the same key
        /// are ignored. E.g. for rows [completed, active A, active B] it logs the duplicate warning
        /// and returns A.
        /// </summary>
        public CachedSession FindCachedSessionByKey(string key)
        {
            var cacheEntries = FindCacheEntries(key);

            if (cacheEntries == null)
            {
                return null;
            }

            // Get all session of the same key and return the active one.
            // There should be no more than 1 active session for the same key.
            var matches = cacheEntries.Select(FromDatabaseJson).ToList();

            // The goal of the next session is to handle an error with database when there is more than one active session with the same key.
            var activeCount = matches.Count(c => c != null && !c.IsCompleted && c.EndTime == DateTime.MaxValue);
            if (activeCount > 1)
            {
                _logger.Warn("Found more than one active session for key",null,key);
            }

            foreach (var session in matches)
            {
                if (session != null && !session.IsCompleted && session.EndTime == DateTime.MaxValue)
                {
                    return session;
                }
            }

            // Not active session
            return null;
        }


        /// <summary>
        /// Maps the row with the given database id back to a session; the result is null when the
        /// row is missing, the database is disconnected or the JSON cannot be read.
        /// </summary>
        public CachedSession FindCachedSessionById(string id)
        {
            var cacheEntry = FindCacheEntryById(id);

            if (cacheEntry != null)
            {
                return FromDatabaseJson(cacheEntry);
            }

            return null;
        }

        public CachedSession FindCachedSessionBySessionId(Guid sessionId)
        {
            // Guid.Empty is rejected up front, so the scan below never runs for it.
            if (sessionId == Guid.Empty)
            {
                return null;
            }

            try
            {
                var cacheEntriesCollection = InternalLocalDatabase?.GetCollection<CacheEntry>(CacheEntriesCollectionName);

                // No efficient way to find data in liteDb for some reason (looking for any sessionItem matching the sessionId)
                var cacheEntries = cacheEntriesCollection?.FindAll().ToList();
                if (cacheEntries == null)
                {
                    return null;
                }

                // Match last session with the requested session id
                CachedSession exactMatch = null;
                CachedSession fallback = null;

                // Scans rows in collection order. The first active session containing the item
                // wins at once; otherwise the first inactive match is kept as the fallback. E.g.
                // rows [inactive X, active Y] that both hold the item return Y, and [inactive X,
                // inactive Z] return X.
                foreach (var entry in cacheEntries)
                {
                    var session = FromDatabaseJson(entry);
                    if (session == null)
                    {
                        continue;
                    }

                    var hasSession = session.SessionItems.Any(item => item.Id == sessionId);
                    if (!hasSession)
                    {
                        continue;
                    }

                    // Prefer active sessions
                    if (!session.IsCompleted && session.EndTime == DateTime.MaxValue)
                    {
                        exactMatch = session;
                        break;
                    }

                    fallback ??= session;
                }

                return exactMatch ?? fallback;
            }
            catch (Exception e)
            {
                _logger.Error("FindCachedSessionBySessionId",e,sessionId);
            }
            return null;
        }

        #endregion

        /// <summary>
        /// Returns the first row stored under the key; FindByKey uses it.
        /// </summary>
        private CacheEntry FindCacheEntry(string key)
        {
            try
            {
                var cacheEntriesCollection = InternalLocalDatabase?.GetCollection<CacheEntry>(CacheEntriesCollectionName);

                var cacheEntry = cacheEntriesCollection?.FindOne(x => x.Key == key);

                // The cached session got a new property called 'NextProcessTimeUtc'
                // To be backward compatible, just initialize with the expected value
                if (cacheEntry != null)
                {
                    // The default is set only on the returned object. The stored row keeps its
                    // null until a later Update writes this object back.
                    cacheEntry.NextProcessTimeUtc ??= cacheEntry.LastUpdatedAtUtc;
                }

                return cacheEntry;
            }
            catch (Exception e)
            {
                _logger.Error("Failed to find cache entry in db", e);
            }
            return null;
        }

        /// <summary>
        /// List form of FindCacheEntry: every row for the key, each backfilled the same way, or
        /// null when the database is disconnected or the query throws.
        /// </summary>
        private List<CacheEntry> FindCacheEntries(string key)
        {
            try
            {
                var cacheEntriesCollection = InternalLocalDatabase?.GetCollection<CacheEntry>(CacheEntriesCollectionName);

                var cacheEntries = cacheEntriesCollection?.Find(x => x.Key == key, 0, int.MaxValue);

                if (cacheEntries == null)
                {
                    return null;
                }

                var listEntries = cacheEntries.ToList();

                foreach (var cacheEntry in listEntries)
                {
                    //Fix old cached data (the NextProcessTimeUtc was added later to LocalDatabase)
                    if (cacheEntry != null)
                    {
                        cacheEntry.NextProcessTimeUtc ??= cacheEntry.LastUpdatedAtUtc;
                    }
                }

                return listEntries;
            }
            catch (Exception e)
            {
                _logger.Error("Failed to find cache entry in db", e);
            }
            return null;
        }

        /// <summary>
        /// Looks a row up by the id that AddNewSession returns and FromDatabaseJson copies into
        /// CachedSession.DatabaseId; the methods that update or delete a session find their row
        /// through it.
        /// </summary>
        private CacheEntry FindCacheEntryById(string id)
        {
            try
            {
                var cacheEntriesCollection = InternalLocalDatabase?.GetCollection<CacheEntry>(CacheEntriesCollectionName);

                var cacheEntry = cacheEntriesCollection?.FindOne(x => x.Id == id);

                // The cached session got a new property called 'NextProcessTimeUtc'
                // To be backward compatible, just initialize with the expected value
                if (cacheEntry != null)
                {
                    cacheEntry.NextProcessTimeUtc ??= cacheEntry.LastUpdatedAtUtc;
                }

                return cacheEntry;
            }
            catch (Exception e)
            {
                _logger.Error("Failed to find cache entry in db by Id", e, id);
            }
            return null;
        }

        /// <summary>
        /// Return current userId
        /// </summary>
        /// <returns></returns>
        protected virtual string GetUserId()
        {
            try
            {
                var userEntriesCollection = InternalLocalDatabase?.GetCollection<UserEntry>(UsersCollectionName);

                var userEntry = userEntriesCollection?.FindOne(x => x.Id == UserEntry.DefaultUserObjectId);

                // Empty when there is no default user row or its id is null, which AddNewSession
                // treats as having no owner.
                return userEntry?.RaldevanUserId ?? string.Empty;
            }
            catch (Exception e)
            {
                _logger.Error("Failed to find user entry in db", e);
            }

            return string.Empty;
        }

        /// <summary>
        /// Stores a new row for the key, owned by userId or by the default user's id when userId is
        /// empty, and returns the new row's id for later lookups. Returns null when no owner is
        /// found or the insert throws.
        /// </summary>
        public string AddNewSession(string key, string userId, CachedSession cachedSession)
        {
            var tempUserId = userId;

            if (string.IsNullOrEmpty(userId))
            {
                tempUserId = GetUserId();
            }

            if (string.IsNullOrEmpty(tempUserId))
            {
                _logger.Error("Can't add new session to database, default user not found",null,cachedSession.ToLoggedObject());
                return null;
            }

            try
            {
                // If serialization fails, Data is an empty string; the row is still inserted, and
                // FromDatabaseJson will later read it as null.
                var newEntry = new CacheEntry(key, tempUserId, ToDatabaseJson(cachedSession));

                InternalLocalDatabase?.BeginTrans();
                var cacheEntriesCollection = InternalLocalDatabase?.GetCollection<CacheEntry>(CacheEntriesCollectionName);

                cacheEntriesCollection?.Insert(newEntry.Id,newEntry);
                // Ensures an index on Id after each insert; once the index exists this does
                // nothing.
                cacheEntriesCollection?.EnsureIndex(x => x.Id);

                return newEntry.Id;
            }
            catch (Exception e)
            {
                _logger.Error("Failed to add a new session", e,cachedSession.ToLoggedObject());
            }
            finally
            {
                // Commits in finally whether or not the insert threw; this runs before the id
                // returned inside the try reaches the caller.
                SafeCommit();
            }

            return null;
        }

        /// <summary>
        /// Appends a child item to the parent's stored session by reading the whole JSON, adding
        /// the item and writing the whole session back. Returns true only when the row update
        /// succeeds. The parent is found by DatabaseId, so it must be a session that came from this
        /// database.
        /// </summary>
        public bool AddChildSession(CachedSession parentCachedSession, ISessionItem session)
        {
            var entryToUpdate = FindCacheEntryById(parentCachedSession.DatabaseId);
            if (entryToUpdate == null)
            {
                return false;
            }

            //Incremental addition is too complicated because we are using json object. Od it manually may cause errors in SaveUser.
            var details = FromDatabaseJson(entryToUpdate);
            if (details == null)
            {
                _logger.Error("Failed to find parent session",null,session.ToLoggedObject());
                return false;
            }
            
            // Only the freshly deserialized copy changes; the caller's parentCachedSession object
            // does not receive the new item.
            details.SessionItems.Add(session);

            entryToUpdate.Data = ToDatabaseJson(details);

            // Empty Data means ToDatabaseJson failed; the method stops before writing, so the
            // stored session is not replaced by an empty string.
            if (string.IsNullOrEmpty(entryToUpdate.Data))
            {
                _logger.Error("Failed to update cachedSession",null,session.ToLoggedObject());
                return false;
            }

            bool bRes = false;
            try
            {
                InternalLocalDatabase?.BeginTrans();
                var cacheEntriesCollection = InternalLocalDatabase?.GetCollection<CacheEntry>(CacheEntriesCollectionName);
                entryToUpdate.LastUpdatedAtUtc = DateTime.UtcNow;
                // Keeps an existing next process time, including one FindCacheEntryById filled
                // from the earlier LastUpdatedAtUtc; only a value that is still missing becomes
                // now.
                entryToUpdate.NextProcessTimeUtc ??= DateTime.UtcNow;

                bRes = cacheEntriesCollection?.Update(entryToUpdate.Id, entryToUpdate) == true;

                if (!bRes)
                {
                    _logger.Warn("Failed to update the db record with id",null,entryToUpdate.Id);
                }
            }
            catch (Exception e)
            {
                _logger.Error("Failed to add a child session to database", e,session.ToLoggedObject());
            }
            finally
            {
                EndTransaction(bRes);
            }

            return bRes;
        }

        /// <summary>
        /// Deletes the row with the given database id and commits only when LiteDB reports a row
        /// removed; a missing row is logged and the transaction rolled back.
        /// </summary>
        public bool DeleteSession(string dataBaseId)
        {
            bool bSuccess = false;
            
            try
            {
                InternalLocalDatabase?.BeginTrans();
                var cacheEntriesCollection = InternalLocalDatabase?.GetCollection<CacheEntry>(CacheEntriesCollectionName);
                // Looked up after BeginTrans, so the find and the delete share the transaction.
                var cacheEntry = FindCacheEntryById(dataBaseId);

                if (cacheEntry != null)
                {
                    bSuccess = cacheEntriesCollection?.Delete(cacheEntry.Id) == true;
                }
                else
                {
                    _logger.Warn("Failed to find record to delete.", null,dataBaseId);
                }
            }
            catch (Exception e)
            {
                _logger.Error("Failed to delete db entry.", e, dataBaseId);
            }
            finally
            {
                EndTransaction(bSuccess);
            }

            return bSuccess;
        }

        /// <summary>
        /// Returns the sessions whose next process time has come, newest CreationDateUtc first. The
        /// result is an empty list, never null, when the database is disconnected or the query
        /// throws.
        /// </summary>
        public IList<CachedSession> GetAllCachedSessions()
        {
            var allSession = new List<CachedSession>();
            try
            {
                var cacheEntriesCollection = InternalLocalDatabase?.GetCollection<CacheEntry>(CacheEntriesCollectionName);
                // The filter runs on stored values, so rows whose NextProcessTimeUtc is still null
                // in the file are not returned; the finders' in-memory backfill does not apply
                // here. A row with a next process time of 10:00 is due once UtcNow is 10:00 or
                // later.
                var cacheEntries = cacheEntriesCollection?.Query()
                    .Where(e => e.NextProcessTimeUtc != null && e.NextProcessTimeUtc <= DateTime.UtcNow)
                    .OrderByDescending(c => c.CreationDateUtc).ToList();

                if (cacheEntries == null)
                {
                    return allSession;
                }

                // Rows whose JSON is empty or unreadable map to null and are dropped by OfType.
                allSession.AddRange(cacheEntries.Select(FromDatabaseJson).OfType<CachedSession>());
                return allSession;
            }
            catch (Exception e)
            {
                _logger.Error("GetAllCachedSessions",e);
            }
            return allSession;
        }

        /// <summary>
        /// Replaces the stored JSON of the session's row, found by its DatabaseId, with the given
        /// session. A session without a DatabaseId, or whose row is gone, is only logged. Nothing
        /// is returned, so callers cannot tell whether the write succeeded.
        /// </summary>
        public void UpdateCachedSession(CachedSession cachedSessionToUpdate)
        {
            // Builds a small log object from the session's timing fields and each item's start and
            // stop times; the negative-duration debug log below uses it.
            object GetObject(CachedSession session)
            {
                var itemList = new List<object>();
                foreach (var item in session.SessionItems)
                {
                    itemList.Add(new
                    {
                        item.StartTimeUtc,
                        item.StopTimeUtc,
                    });
                }

                return new
                {
                    session.Process,
                    session.Title,
                    session.StartTime,
                    session.SessionItems.Count,
                    session.CurrentDuration,
                    session.LastItemEndTime,
                    SessionItems = itemList
                    
                };
            }
            if (cachedSessionToUpdate.CurrentDuration < 0)
            {
                // debug NEG time
                _logger.Debug("UpdateCachedSession - Negative time", null, GetObject(cachedSessionToUpdate));
            }

            string databaseId = cachedSessionToUpdate.DatabaseId;

            if (string.IsNullOrWhiteSpace(databaseId))
            {
                _logger.LogDebugInfo($"UpdateCachedSession -Failed - databaseId is empty", cachedSessionToUpdate.ToLoggedObject());
                return;
            }

            var entryToUpdate = FindCacheEntryById(databaseId);
            if (entryToUpdate == null)
            {
                _logger.LogDebugInfo($"UpdateCachedSession -Failed to find cachedSession", cachedSessionToUpdate.ToLoggedObject());
                return;
            }

            entryToUpdate.Data = ToDatabaseJson(cachedSessionToUpdate);
            entryToUpdate.LastUpdatedAtUtc = DateTime.UtcNow;
            // A session with no next process time of its own is made due now. E.g. with
            // NextProcessTimeUtc null, the next GetAllCachedSessions call returns it.
            entryToUpdate.NextProcessTimeUtc = cachedSessionToUpdate.NextProcessTimeUtc ?? DateTime.UtcNow;

            bool bRes = false;
            try
            {
                InternalLocalDatabase?.BeginTrans();
                var cacheEntriesCollection = InternalLocalDatabase?.GetCollection<CacheEntry>(CacheEntriesCollectionName);

                // Update by id returns false when no row has that id, e.g. when the row was
                // deleted after the lookup above; the transaction is then rolled back.
                bRes = cacheEntriesCollection?.Update(entryToUpdate.Id, entryToUpdate) == true;

                if (!bRes)
                {
                    _logger.Warn("Failed to update the db record",null,databaseId);
                }
            }
            catch (Exception e)
            {
                _logger.Error("Failed to add a child session to database", e, cachedSessionToUpdate.ToLoggedObject());
            }
            finally
            {
                EndTransaction(bRes);
            }
        }

        /// <summary>
        /// Disconnect is for unit testing
        /// </summary>
        public void Disconnect()
        {
            // The file is closed, and after this every null-conditional call becomes a no-op and
            // the finders return null.
            InternalLocalDatabase?.Dispose();
            InternalLocalDatabase = null;
        }

        /// <summary>
        /// Returns the folder path, not the full file path; the file name depends on the
        /// environment, as DbPath shows.
        /// </summary>
        public string GetFileLocation()
        {
            return FolderPathInternal;
        }

        /// <summary>
        /// Created on first access and cached. TypeNameHandling.Objects writes a $type for each
        /// object, so items in the SessionItems list, which accepts ISessionItem values, come back
        /// as their concrete classes; reads must use these same settings. Nulls are omitted, and
        /// missing members get their declared defaults on read.
        /// </summary>
        private JsonSerializerSettings JsonSerializerSettings =>
            _serializerSettings = _serializerSettings ?? new JsonSerializerSettings()
            {
                NullValueHandling = NullValueHandling.Ignore,
                TypeNameHandling = TypeNameHandling.Objects,
                DefaultValueHandling = DefaultValueHandling.Populate
            };

        /// <summary>
        /// Returns an empty string instead of throwing, so callers that store the result must treat
        /// an empty string as failure, as AddChildSession does.
        /// </summary>
        private string ToDatabaseJson(object objectToSerialize)
        {
            try
            {
                return JsonConvert.SerializeObject(objectToSerialize, Formatting.None, JsonSerializerSettings);
            }
            catch (Exception e)
            {
                _logger.Error("Failed to serialize cachedSession to string", e);
                return string.Empty;
            }
        }

        /// <summary>
        /// Ends a writer's transaction: commits a completed write and rolls back any other, so no
        /// transaction stays open to hold its collection.
        /// </summary>
        private void EndTransaction(bool completed)
        {
            if (completed)
            {
                SafeCommit();
            }
            else
            {
                InternalLocalDatabase?.Rollback();
            }
        }

        /// <summary>
        /// Commit errors are logged and swallowed, so methods that commit through here can still
        /// report success after a failed commit.
        /// </summary>
        private void SafeCommit()
        {
            try
            {
                InternalLocalDatabase?.Commit();
            }
            catch (Exception e)
            {
                _logger.Error("Failed to commit changes to database", e);
            }
        }

        /// <summary>
        /// Turns a row into a session; the result is null for a null row, blank Data or unreadable
        /// JSON.
        /// </summary>
        protected CachedSession FromDatabaseJson(CacheEntry entry)
        {
            if (entry == null)
            {
                return null;
            }

            if (string.IsNullOrWhiteSpace(entry.Data))
            {
                return null;
            }

            try
            {
                var cachedSession = JsonConvert.DeserializeObject<CachedSession>(entry.Data, JsonSerializerSettings);
                if (cachedSession != null)
                {
                    // Row metadata is copied onto the session after deserialization, so the
                    // session carries the id that UpdateCachedSession and AddChildSession use to
                    // find this row again.
                    cachedSession.DatabaseId = entry.Id;
                    cachedSession.DatabaseKey = entry.Key;
                    // The next process time comes from the session's own value, then the row's,
                    // then the row's last update time. E.g. a null session value with a row value
                    // of 09:00 gives 09:00; when both are null, LastUpdatedAtUtc is used.
                    cachedSession.NextProcessTimeUtc ??= entry.NextProcessTimeUtc ?? entry.LastUpdatedAtUtc;
                    cachedSession.DatabaseLastUpdatedAtUtc = entry.LastUpdatedAtUtc;
                }

                return cachedSession;
            }
            catch (Exception e)
            {
                _logger.Error("Failed to deserialize cachedSession from db",e);
                return null;
            }
        }

        /// <summary>
        /// Reads a flag dictionary stored by SaveUser into concrete FeatureManagerItem values and
        /// exposes them as the interface type; unreadable JSON gives null. It uses Newtonsoft's
        /// default settings, not the shared settings.
        /// </summary>
        private Dictionary<string,IFeatureManagerItem> FromFeatureDictionaryDatabaseJson(string jsonData)
        {
            try
            {
                var featureManagerItems = JsonConvert.DeserializeObject<Dictionary<string, FeatureManagerItem>>(jsonData);
                // A stored JSON null gives a null dictionary, which the null-conditional call
                // passes through.
                return featureManagerItems?.ToDictionary(pair => pair.Key, pair => (IFeatureManagerItem)pair.Value);
            }
            catch (Exception e)
            {
                _logger.Error("Failed to deserialize config settings from db",e);
                return null;
            }
        }
    }
}
