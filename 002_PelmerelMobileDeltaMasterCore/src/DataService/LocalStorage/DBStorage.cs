/*
 * Keeps the local SQLite store of favorites, object bundles, references and contained objects in
 * one database file. The constructor switches the file to write-ahead logging and creates every
 * table listed in tableTypes, which Clear and LogStatistics also walk. Write and cleanup methods
 * run on the connection of a caller-supplied Transaction from OpenTransaction, so several changes
 * can commit together. The startup existence checks instead share one lazily opened read
 * connection, guarded by a static lock. The remaining methods report table statistics or copy the
 * database files elsewhere.
 */
using Pelmerel.Mobile.Commons.Core;
using Pelmerel.Mobile.Commons.Core.Exceptions;
using Pelmerel.Mobile.Commons.Core.File;
using Pelmerel.Mobile.DeltaMaster.Core.Diagnostics;
using Pelmerel.Mobile.DeltaMaster.Core.DataService.LocalStorage.Dtos;
using Pelmerel.Mobile.DeltaMaster.Core.DataService.LocalStorage.Tables;
using Pelmerel.Mobile.DeltaMaster.Core.Model;
using Microsoft.Extensions.Logging;
using SQLite;
using System;
using System.Linq;
using System.Collections.Generic;
using System.Collections.Concurrent;
using ApplicationException = Pelmerel.Mobile.Commons.Core.Exceptions.ApplicationException;


namespace Pelmerel.Mobile.DeltaMaster.Core.DataService.LocalStorage
{
    /// <summary>
    /// Thread-safety for writing (Insert, Replace, ...) is made sure by the use of explicit transactions. 
    /// </summary>
    public class DBStorage
    {
        /// <summary>
        /// Every mapped table; the constructor creates, Clear empties and LogStatistics counts
        /// exactly these, so a new table class must be added here.
        /// </summary>
        private static Type[] tableTypes = new Type[] {
            typeof(FavoriteTableRow),
            typeof(FavoriteReferenceTableRow),
            typeof(ApplicationReferenceTableRow),
            typeof(NeededBundleTableRow),
            typeof(ObjectBundleTableRow),
            typeof(ReferenceTableRow),
            typeof(ContainedObjectTableRow)
        };

        private readonly ILogger _logger;
        private readonly IFileStore _fileStore;
        private const string DB_SHM_POSTFIX = "-shm";
        private const string DB_WAL_POSTFIX = "-wal";

        public DBStorage(ILoggerFactory loggerFactory, IFileStore fileStore)
        {
            _logger = loggerFactory.CreateLogger<DBStorage>();

            _fileStore = fileStore;

            using (var connection = CreateConnection())
            {
                var journalMode = connection.ExecuteScalar<string>("PRAGMA journal_mode = WAL;");
                if (journalMode != "wal")
                    throw new ApplicationException("DB could not be switched to write ahead log mode");

                // SQLite applies a changed auto_vacuum setting to an existing database only after
                // a VACUUM, so on a file created before this line it may not take effect.
                connection.Execute("PRAGMA auto_vacuum = FULL;");

                foreach (var tableType in tableTypes)
                    connection.CreateTable(tableType);
            }
        }

        public void Clear()
        {
            // Rows are deleted table by table on a fresh connection without an enclosing
            // transaction, so a failure midway leaves earlier tables empty and later ones intact.
            using (var connection = CreateConnection())
            {
                foreach (var tableType in tableTypes)
                    connection.DeleteAll(tableType);
            }
        }

        public void AddFavorite(Favorite favorite, Transaction transaction)
        {
            // InsertOrReplace overwrites any row with the same primary key, so adding the same
            // favorite twice leaves one row.
            transaction.Connection.InsertOrReplace(new FavoriteTableRow(favorite));
        }

        public void AddFavoriteReference(FavoriteReference favoriteReference, Transaction transaction)
        {
            transaction.Connection.InsertOrReplace(new FavoriteReferenceTableRow(favoriteReference));
        }

        public void AddApplicationReference(ApplicationReference applicationReference, Transaction transaction)
        {
            transaction.Connection.InsertOrReplace(new ApplicationReferenceTableRow(applicationReference));
        }

        /// <summary>
        /// This method is called on startup. Make sure this function is thread safe against write operations.
        /// </summary>
        public bool ExistsFavorite(ID id)
        {
            // ReadLock is static, so reads are serialized across all DBStorage instances, not only
            // this one.
            lock (ReadLock)
            {
                // Any matching row gives a count above zero; zero rows means the favorite is not
                // stored.
                return GetReadConnection().ExecuteScalar<int>("select count(*) from Favorite where FavoredObjectID = ?", id.AsNumber()) > 0;
            }
        }

        public bool AreReportsStoredForApplication(ID id)
        {
            lock (ReadLock)
            {
                return GetReadConnection().ExecuteScalar<int>("select count(*) from ApplicationReference where ApplicationObjectID = ?", id.AsNumber()) > 0;
            }
        }

        public IEnumerable<NumericID> GetDanglingFavorites(Transaction transaction)
        {
            // Selects favorites whose object appears in no ContainedObject row, i.e. that no
            // stored bundle contains any more; only the ID column is read and each value is
            // wrapped in a NumericID.
            return transaction.Connection.Query<FavoriteTableRow>("select FavoredObjectID from Favorite where not exists (select * from ContainedObject where ContainedObject.ObjectID = FavoredObjectID)").Select((FavoriteTableRow favorite) => { return new NumericID(favorite.FavoredObjectID); });
        }

        public void RemoveFavorite(IID id, Transaction transaction)
        {
            RemoveFavorite(id.AsNumber(), transaction);
        }

        /// <summary>
        /// Deletes by FavoredObjectID only; references and needed bundles of the favorite are
        /// removed by their own methods.
        /// </summary>
        public void RemoveFavorite(long id, Transaction transaction)
        {
            transaction.Connection.Execute("delete from Favorite where FavoredObjectID = ?", id);
        }

        public void StoreObjectBundle(ObjectBundle objectBundle, Transaction transaction)
        {
            transaction.Connection.InsertOrReplace(new ObjectBundleTableRow(objectBundle));
        }
  
        public string GetSerializationForBundle(ID bundleID)
        {
            // Opens a new connection instead of the shared read connection, so it takes no
            // ReadLock; returns null if no bundle has this ID.
            using (var connection = CreateConnection())
                return connection.ExecuteScalar<string>("select Serialization from ObjectBundle where ID = ?", bundleID.AsNumber());
        }

        /// <summary>
        /// This method is called on startup. Make sure you implement this function in a thread safe way
        /// </summary>
        public bool ExistsBundle(ID bundleID)
        {
            lock (ReadLock)
            {
                return GetReadConnection().ExecuteScalar<int>("select count(*) from ObjectBundle where ID = ?", bundleID.AsNumber()) > 0;
            }
        }

        public void RemoveBundle(IID bundleID, Transaction transaction)
        {
            // Deletes by primary key; a missing ID deletes nothing.
            transaction.Connection.Delete<ObjectBundleTableRow>(bundleID.AsNumber());
        }

        public IEnumerable<NumericID> GetUnneededBundles(Transaction transaction)
        {
            // A bundle with no NeededBundle row is needed by no favorite and can be removed.
            return transaction.Connection.Query<ObjectBundleTableRow>("select ID from ObjectBundle where not exists (select * from NeededBundle where BundleID = ObjectBundle.ID)").Select((ObjectBundleTableRow objectBundle) => { return new NumericID(objectBundle.ID); });
        }

        public IEnumerable<NumericID> GetUnreferencedBundles(Transaction transaction)
        {
            // A bundle that is the TargetBundle of no Reference row is linked from no other
            // bundle.
            return transaction.Connection.Query<ObjectBundleTableRow>("select ID from ObjectBundle where not exists (select * from Reference where TargetBundle = ObjectBundle.ID)").Select((ObjectBundleTableRow objectBundle) => { return new NumericID(objectBundle.ID); });
        }

        public IEnumerable<long> GetFavouritesByReferences(ID id, Transaction transaction)
        {
            // Maps each FavoriteReference row of the given favored object to its FavoredLinkID.
            return transaction.Connection.Query<FavoriteReferenceTableRow>("select * from FavoriteReference where FavoredObjectID = ?", id.AsNumber()).Select(obj => { return obj.FavoredLinkID; });
        }

        public IEnumerable<long> GetApplicationsByReferences(ID id, Transaction transaction)
        {
            // Filters on ApplicationObjectID but returns the FavoredObjectID of each matching row.
            return transaction.Connection.Query<ApplicationReferenceTableRow>("select * from ApplicationReference where ApplicationObjectID = ?", id.AsNumber()).Select(obj => { return obj.FavoredObjectID; });
        }

        public void StoreReferences(IEnumerable<Reference> references, Transaction transaction)
        {
            // The second argument asks sqlite-net to insert the batch inside its own transaction
            // or savepoint, so the rows go in all together or not at all.
            transaction.Connection.InsertAll(references.Select(c => new ReferenceTableRow(c)), true);
        }

        public void RemoveReferencesForBundle(IID bundleID, Transaction transaction)
        {
            // Removes only references whose source is this bundle; references pointing at it stay.
            transaction.Connection.Execute("delete from Reference where SourceBundle = ?", bundleID.AsNumber());
        }


        public void RemoveFavouriteReferences(IID favouriteID, Transaction transaction)
        {
            transaction.Connection.Execute("delete from FavoriteReference where FavoredObjectID = ?", favouriteID.AsNumber());
        }

        public void RemoveApplicationReferences(IID favouriteID, Transaction transaction)
        {
            // Matches the FavoredObjectID column, not ApplicationObjectID, with the given ID.
            transaction.Connection.Execute("delete from ApplicationReference where FavoredObjectID = ?", favouriteID.AsNumber());
        }
        public void AddNeededBundle(NeededBundle neededBundle, Transaction transaction)
        {
            transaction.Connection.InsertOrReplace(new NeededBundleTableRow(neededBundle));
        }

        public void RemoveNeededBundlesByFavoriteID(IID favoriteID, Transaction transaction)
        {
            transaction.Connection.Execute("delete from NeededBundle where FavoriteID = ?", favoriteID.AsNumber());
        }

        public void AddContainedObjects(IEnumerable<ContainedObject> containedObjects, Transaction transaction)
        {
            // Same all-or-nothing batch insert as StoreReferences.
            transaction.Connection.InsertAll(containedObjects.Select(c => new ContainedObjectTableRow(c)), true);
        }

        public void RemoveContainedObjectsForBundle(IID bundleID, Transaction transaction)
        {
            transaction.Connection.Execute("delete from ContainedObject where BundleID = ?", bundleID.AsNumber());
        }

        static private IEnumerable<NumericID> ConvertToNumericIDs(IEnumerable<long> rawIDs)
        {
            // The conversion is lazy and runs each time the result is enumerated.
            return rawIDs.Select(c => new NumericID(c));
        }

        /// <summary>
        /// Each transaction gets its own new connection, separate from the shared read connection.
        /// </summary>
        public Transaction OpenTransaction() => new Transaction(CreateConnection(), _logger);

        //Having just one object for all read operations is more efficient.
        private SQLiteConnection readConnection;
        private readonly static object ReadLock = new object();

        private SQLiteConnection GetReadConnection()
        {
            // Created on first use and then reused by every locked read; callers must hold
            // ReadLock when calling this.
            if (readConnection == null)
                readConnection = CreateConnection();
            return readConnection;
        }

        private SQLiteConnection CreateConnection()
        {
            // ProtectionComplete requests iOS complete file protection, so the file cannot be
            // opened while the device is locked.
            return new SQLiteConnection(DBFile(), SQLiteOpenFlags.ReadWrite | SQLiteOpenFlags.Create | SQLiteOpenFlags.ProtectionComplete);
        }

        private string DBFile()
        {
            // The database always lives under the same fixed name in the personal folder.
            return _fileStore.GetFullPath(FolderType.Personal, "LocalStorage.sqlite");
        }

        private string DBWalFile()
        {
            // SQLite keeps the write-ahead log beside the database with this suffix.
            return DBFile() + DB_WAL_POSTFIX;
        }

        private string DBShmFile()
        {
            // The shared-memory index of the WAL, also beside the database.
            return DBFile() + DB_SHM_POSTFIX;
        }
        public void LogStatistics()
        {
            // Failures are caught and logged by LogExceptions, so statistics never break the
            // caller.
            UtilCore.LogExceptions(() =>
            {
                if (!LogScopes.OfflineStorage.EffectivelyEnabled) return;
                _logger.LogInformation("Local Storage Statistics:");

                _logger.LogInformation("    DB size: " + UtilCore.FormatBytes(_fileStore.GetSizeInBytes(DBFile())));
                using (var connection = CreateConnection())
                {
                    foreach (var tp in tableTypes)
                    {
                        var tableName = connection.GetMapping(tp).TableName;
                        // The table name comes from the sqlite-net mapping, which can differ from
                        // the class name.
                        _logger.LogInformation("    " + tableName + ": " + connection.ExecuteScalar<int>("select count(*) from " + tableName).ToString());
                    }

                    // sum() over an empty table is NULL, so rows are counted first; with no
                    // bundles the size is 0, and with two bundles of 100 and 250 characters it is
                    // 350. For text, length() counts characters, not bytes.
                    var bundlesSize = connection.ExecuteScalar<int>("select count(*) from ObjectBundle") > 0 ? connection.ExecuteScalar<long>("select sum(length(Serialization)) from ObjectBundle") : 0;
                    _logger.LogInformation("    Size of all bundles: " + UtilCore.FormatBytes(bundlesSize));
                }
            });
        }

        public void ProvideDBFiles(String filePath)
        {
            // Recent committed changes may still be in the WAL file, so the log and index are
            // copied next to the main file under the same suffixes to give a complete database.
            _fileStore.TryCopy(DBFile(), filePath, true);
            if (_fileStore.ExistsFile(DBWalFile()))
                _fileStore.TryCopy(DBWalFile(), filePath + DB_WAL_POSTFIX, true);
            if (_fileStore.ExistsFile(DBShmFile()))
                _fileStore.TryCopy(DBShmFile(), filePath + DB_SHM_POSTFIX, true);
        }
    }
}
