using Pelmerel.Mobile.Commons.Core.File;
using Pelmerel.Mobile.DeltaMaster.Core.DataService.LocalStorage.Dtos;
using Pelmerel.Mobile.DeltaMaster.Core.DataService.Serialization;
using Pelmerel.Mobile.DeltaMaster.Core.Diagnostics;
using Pelmerel.Mobile.DeltaMaster.Core.Model;
using Pelmerel.Mobile.DeltaMaster.Core.Model.Application;
using Pelmerel.Mobile.DeltaMaster.Core.Model.Report;
using DeltaMasterApp.Core.Pgk.Extensions;
using Microsoft.Extensions.Logging;
using MvvmCross;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Pelmerel.Mobile.DeltaMaster.Core.DataService.LocalStorage
{
    /// <summary>
    /// Provides access to the local storage of the app.
    /// </summary>
    public class LocalStorage : ILocalStorage, IChainableDataService, IDataService
    {
        private readonly ILogger _logger;
        private readonly DBStorage _db;
        private readonly List<Download> _downloads;
        private readonly SemaphoreSlim _downloadLock = new SemaphoreSlim(1, 1);

        public event Action<StorageOperationState> Changed;

        /// <summary>
        /// Initializes a new instance of the <see cref="LocalStorage"/> class.
        /// </summary>
        public LocalStorage(ILoggerFactory loggerFactory, IFileStore fileStore)
        {
            _logger = loggerFactory.CreateLogger<LocalStorage>();
            _db = new DBStorage(loggerFactory, fileStore);
            _downloads = new List<Download>();
        }

        public int DownloadCount
        {
            get { return _downloads.Count; }
        }

        /// <summary>
        /// Gets the availibility status for an object
        /// </summary>
        public Availibility GetObjectAvailibility(IStorable @object)
        {
            // Downloading is checked before Local, so an object that is stored and being stored
            // again reports Downloading.
            if (_downloads.Any(download => download.DownloadedObjectID == @object.ID))
                return Availibility.Downloading;

            if (_db.ExistsFavorite(@object.ID))
                return Availibility.Local;

            return Availibility.RemoteOnly;
        }

        public bool IsDetailAvailable(ID id)
        {
            return _db.ExistsBundle(id);
        }

        public bool AreReportsStoredForApplication(ID id)
        {
            return _db.AreReportsStoredForApplication(id);
        }

        /// <summary>
        /// Makes a bundle available offline.
        /// </summary>
        /// <param name="object"></param>
        /// <param name="application"></param>
        /// <returns></returns>
        public async Task StoreObject(IStorable @object, Core.Model.Application.Application application)
        {
            try
            {
                Download download = new Download()
                {
                    DownloadedObjectID = @object.ID,
                    CancellationTokenSource = new CancellationTokenSource()
                };
                // The download is registered before waiting for the lock, so it reports as
                // Downloading and can be cancelled while still queued.
                _downloads.Add(download);

                if (Changed != null)
                    Changed(StorageOperationState.BeginStore);

                try
                {
                    // Downloads run one at a time. Waiting with the download's own token lets a
                    // queued download be cancelled before it ever gets the lock. Release happens
                    // only inside the inner try, so a wait that was cancelled releases nothing.
                    await _downloadLock.WaitAsync(download.CancellationTokenSource.Token);

                    try
                    {
                        await StoreObjectInternal(@object.ID, application, download);
                    }
                    finally
                    {
                        _downloadLock.Release();
                    }
                }
                catch (OperationCanceledException)
                {
                }
                finally
                {
                    // This runs on success, cancellation and failure alike, so DownloadCount and
                    // CanRemoveObjects never count a finished download. EndStore is raised in
                    // every one of these cases.
                    _downloads.Remove(download);

                    if (Changed != null)
                        Changed(StorageOperationState.EndStore);

                    LogStatistics();
                }
            }
            catch (Exception e)
            {
                // Cancellation is swallowed above and ends quietly. Every other exception,
                // including one thrown by a Changed handler, reaches the caller as
                // DownloadException.
                throw new DownloadException(e) { Title = Utils.Strings.DownloadFailedTitle, StorableItem = @object };
            }
        }

        public void CancelStoringObject(IStorable @object)
        {
            // Only the first download with this ID is cancelled. If none is found, nothing
            // happens.
            Download download = _downloads.FirstOrDefault(c => c.DownloadedObjectID == @object.ID);
            if (download == null)
                return;
            download.CancellationTokenSource.Cancel();
        }

        public void CancelAllDownloads()
        {
            foreach (var download in _downloads)
                download.CancellationTokenSource.Cancel();
        }

        public IDataService Next { get; set; }

        private async Task StoreObjectInternal(ID id, Core.Model.Application.Application application, Download download)
        {
            // A download cancelled after getting the lock stops here, before any transaction is
            // opened.
            download.CancellationTokenSource.Token.ThrowIfCancellationRequested();

            _logger.LogDebug("Storing " + id);
            //
            // Prepare transaction
            //
            download.Transaction = _db.OpenTransaction();
            try
            {
                //
                // Register application as favorite
                //
                Favorite favorite = new Favorite() { FavoredObjectID = id };
                // All bundles fetched below are recorded as needed by this favorite's ID, so
                // removing it later frees them together.
                _db.AddFavorite(favorite, download.Transaction);

                if (application != null)
                {
                    //
                    // Register reference to application
                    //
                    ApplicationReference appReference = new ApplicationReference() { FavoredObjectID = id, ApplicationObjectID = application.ID };
                    _db.AddApplicationReference(appReference, download.Transaction);
                }

                //
                // Store all application information as bundles
                //

                // Store application tree
                await MakeBundleAvailable(ApplicationTreeID.ID, favorite, download, recursive: false);

                // If the application to be stored was not offline licenced before, perform an appication selection
                // since we will need application specific information (such as application tree) entries, which
                // are currently not stored
                await SelectApplication(id);

                // Store applications bundle (top nodes of application tree)
                if (id.ObjectType == ObjectType.Application)
                {
                    await MakeBundleAvailable(new ID(id.BasicID, ObjectType.ApplicationDetails), favorite, download, recursive: true);
                    await MakeBundleAvailable(new ID(id.BasicID, ObjectType.ApplicationIndicator), favorite, download, recursive: true);
                }
                else if (id.ObjectType == ObjectType.Folder)
                {
                    // Make bundle for top node available
                    ApplicationDetails details = (ApplicationDetails)await MakeBundleAvailable(new ID(new ApplicationID(((FolderID)id.BasicID).ApplicationID), ObjectType.ApplicationDetails), favorite, download,
                        recursive: false);

                    // If the folder is not among the descendants, folder is null and the next line
                    // throws. The transaction is then rolled back.
                    Folder folder = details.ReportRoot.GetDescendants(false).OfType<Folder>().FirstOrDefault(c => c.ID == id);
                    var reports = folder.GetDescendantReports();
                    foreach (var report in reports)
                        await MakeBundleAvailable(new ID(report.BasicID, ObjectType.ReportDetails), favorite, download, recursive: true);
                }
                else if (id.ObjectType == ObjectType.Report)
                {
                    // Make bundle for top node available
                    await MakeBundleAvailable(new ID(new ApplicationID(((ReportID)id.BasicID).ApplicationID), ObjectType.ApplicationDetails), favorite, download, recursive: false);

                    await MakeBundleAvailable(new ID(id.BasicID, ObjectType.ReportDetails), favorite, download, recursive: true);
                }

                // Cleanup runs inside the same transaction, so the commit never leaves orphaned
                // rows behind.
                RemoveOrphanedBundlesAndFavorites(download.Transaction);
                download.Transaction.Commit();
            }
            catch
            {
                // Any failure, cancellation included, discards every favorite, reference and
                // bundle this download wrote.
                download.Transaction.Rollback();
                throw;
            }
        }

        /// <summary>
        /// Maps the stored object to its application number. For other object types it throws,
        /// after the application tree was already fetched; that rollback then discards the tree.
        /// </summary>
        private async Task SelectApplication(ID id)
        {
            int appId;
            if (id.ObjectType == ObjectType.Application)
            {
                appId = ((ApplicationID)id.BasicID).ID;
            }
            else if (id.ObjectType == ObjectType.Folder)
            {
                appId = ((FolderID)id.BasicID).ApplicationID;
            }
            else if (id.ObjectType == ObjectType.Report)
            {
                appId = ((ReportID)id.BasicID).ApplicationID;
            }
            else
            {
                throw new ArgumentException("Unsupported object type", "ObjectType");
            }

            // Use web service to select application
            var webService = Mvx.IoCProvider.Resolve<IWebService>();
            await webService.OpenSession(DataServiceMode.Offline);
            await webService.SelectApplication(appId, DataServiceMode.Offline);
        }

        /// <inheritdoc/>
        public bool CanRemoveObjects()
        {
            // False while any download is running or waiting for the lock.
            return _downloads.Count == 0;
        }

        /// <summary>
        /// Removes an object from the local storage
        /// </summary>
        /// <param name="object"></param>
        public void RemoveObject(IStorable @object)
        {
            // Children, the favorite itself and the orphan cleanup are removed in one transaction.
            // Changed is raised only after a successful commit; on failure the exception
            // propagates and no event is raised.
            Transaction transaction = _db.OpenTransaction();
            try
            {
                RemoveFavouriteChildrenObjects(@object.ID, transaction);
                RemoveFavoriteAndAssociatedObjects(@object.ID, transaction);
                RemoveOrphanedBundlesAndFavorites(transaction);

                transaction.Commit();
            }
            catch (Exception)
            {
                transaction.Rollback();
                throw;
            }

            LogStatistics();

            if (Changed != null)
                Changed(StorageOperationState.EndRemove);
        }

        // Removes bundles belonging to application favorite
        private void RemoveFavouriteChildrenObjects(ID bundleID, Transaction transaction)
        {
            var favouriteLinks = _db.GetFavouritesByReferences(bundleID, transaction);

            foreach (long favouriteLink in favouriteLinks)
            {
                // These are the per-item favorites created with a FavoriteReference during a
                // recursive store.
                _db.RemoveFavorite(favouriteLink, transaction);
            }

            _db.RemoveFavouriteReferences(bundleID, transaction);

            // Remove report details for favourite that are still in the object bundle table (in case some favourites were already removed)
            _db.RemoveBundle(new ID(bundleID.BasicID, ObjectType.ReportDetails), transaction);

            // Remove references from reports to applications
            var reportsAppLinks = _db.GetFavouritesByReferences(bundleID, transaction);

            foreach (long reportAppLink in reportsAppLinks)
            {
                _db.RemoveFavorite(reportAppLink, transaction);
            }

            _db.RemoveApplicationReferences(bundleID, transaction);
        }


        // Removes bundles and favorites repeadedly until no bundles are unreferenced, no favorites are dangling, and no bundles are unneeded.
        private void RemoveOrphanedBundlesAndFavorites(Transaction transaction)
        {
            bool repeat = false;
            // The condition uses the non-short-circuit | rather than ||, so all three passes run
            // in every round even when an earlier one already removed something. The loop ends
            // only after a full round in which none of them removed anything.
            do
            { }
            while (repeat | RemoveUnreferencedBundles(transaction) | RemoveDanglingFavorites(transaction) | RemoveUnneededBundles(transaction));
        }

        // Removes unreferenced bundles until no unreferenced bundles remain.
        private bool RemoveUnreferencedBundles(Transaction transaction)
        {
            int count = 0;
            var dbBundles = _db.GetUnreferencedBundles(transaction);
            foreach (NumericID _id in dbBundles)
            {
                //keep applicationTree even if it is unreferenced otherwise DM doesn't start without internet connection after removing application(s)
                //references to ApplicationTree will be added when new application will be made available offline
                if (!_id.Equals(ApplicationTreeID.ID))
                {
                    RemoveBundleData(_id, transaction);
                    // Only removed bundles are counted. Counting the kept application tree would
                    // make every round return true, and the cleanup loop would never end.
                    count++;
                }
            }
            _logger.Log(LogLevel.Debug, LogScopes.OfflineStorage, "Removed " + count + " unreferenced bundles");

            // Return true when we removed bundles in order to cleanup references that have not been removed by the foreign key constraints
            return 0 < count;
        }

        //removes all favorites from favorites table, if the corresponding bundle was removed
        // caution: all references to those favorites also need to be removed
        private bool RemoveDanglingFavorites(Transaction transaction)
        {
            //Load all and remove unreferenced ones
            var dbFavorites = _db.GetDanglingFavorites(transaction);
            int count = 0;
            foreach (NumericID _id in dbFavorites)
            {
                RemoveFavoriteAndAssociatedObjects(_id, transaction);
                count++;
            }

            _logger.Log(LogLevel.Debug, LogScopes.OfflineStorage, "Removed " + count + " dangling favorites");

            // Return true when we removed favorites without purging the references last time
            return 0 < count;
        }

        //remove all bundles that are not needed by any of the favorites
        //caution: we also need to remove all dangling references which could point to removed bundles
        private bool RemoveUnneededBundles(Transaction transaction)
        {
            //Load all and remove unreferenced ones
            var dbBundles = _db.GetUnneededBundles(transaction);
            int count = 0;
            foreach (IID _id in dbBundles)
            {
                //keep applicationTree even if it is unneeded otherwise DM doesn't start without internet connection after removing application(s)
                //references to ApplicationTree and neededBundles will be added when new application will be made available offline
                if (!_id.Equals(ApplicationTreeID.ID))
                {
                    // The application tree is kept and left uncounted here for the same reason as
                    // in RemoveUnreferencedBundles.
                    RemoveBundleData(_id, transaction);
                    count++;
                }
            }
            _logger.Log(LogLevel.Debug, LogScopes.OfflineStorage, "Removed " + count + " unneeded bundles");

            // Return true when we removed bundles in order to cleanup references that have not been removed by the foreign key constraints
            return 0 < count;
        }

        // Makes an individual bundle available.
        // recursively make bundles for all reports, indicators available offline
        private async Task<IBundle> MakeBundleAvailable(ID bundleID, Favorite favorite, Download download, bool recursive)
        {
            download.CancellationTokenSource.Token.ThrowIfCancellationRequested();
            //
            // Query bundle from data service
            //
            IBundle bundle = await MakeSingleBundleAvailable(bundleID, download);
            //
            // Remember that applications bundle is causally dependent on top level bundle stored for application
            //
            download.CancellationTokenSource.Token.ThrowIfCancellationRequested();
            // Every bundle fetched under this favorite, recursively or not, is marked as needed by
            // the top-level favorite. GetUnneededBundles and RemoveNeededBundlesByFavoriteID rely
            // on this link.
            _db.AddNeededBundle(new NeededBundle() { FavoriteID = favorite.FavoredObjectID, BundleID = bundleID }, download.Transaction);

            //
            // Store contained objects in order to know, which objects are contained in a bundle
            //
            List<Reference> references;
            if (bundleID.ObjectType == ObjectType.ApplicationTree)
            {
                ApplicationTree applicationTree = (ApplicationTree)bundle;

                _db.AddContainedObjects(
                    applicationTree.GetDescendants(false)
                        .OfType<Core.Model.Application.Application>()
                        .Select(application => new ContainedObject() { BundleID = bundleID, ObjectID = application.ID }), download.Transaction);
            }
            else if (bundleID.ObjectType == ObjectType.ApplicationDetails)
            {
                ApplicationDetails details = (ApplicationDetails)bundle;
                // Contained objects cover every descendant, folders included. References below are
                // created for reports only.
                _db.AddContainedObjects(
                    details.ReportRoot.GetDescendants(false)
                        .Select(item => new ContainedObject() { BundleID = bundleID, ObjectID = item.ID }), download.Transaction);

                if (recursive)
                {
                    // Each descendant gets its own favorite, linked back to the stored favorite.
                    // RemoveFavouriteChildrenObjects follows these links on removal.
                    foreach (var item in details.ReportRoot.GetDescendants(false))
                    {
                        //
                        // Make report favorite
                        //
                        Favorite reportFavorite = new Favorite() { FavoredObjectID = item.ID };
                        _db.AddFavorite(reportFavorite, download.Transaction);

                        //
                        // Remember that report bundle is causally dependent on applications details bundle
                        //
                        FavoriteReference reference = new FavoriteReference() { FavoredObjectID = favorite.FavoredObjectID, FavoredLinkID = item.ID };
                        _db.AddFavoriteReference(reference, download.Transaction);
                    }
                }
            }

            //
            // Store references to other objects in order to decide which bundles to store
            //
            if (bundleID.ObjectType == ObjectType.ApplicationTree)
            {
                ApplicationTree applicationTree = (ApplicationTree)bundle;
                // Two references per application, one to its details bundle and one to its
                // indicator bundle. For example, a tree with 3 applications yields 6 references.
                references = (from application in applicationTree.GetDescendants(false).OfType<Core.Model.Application.Application>()
                              from reference in new[]
                              {
                                    new Reference() {SourceBundle = bundleID, SourceObject = application.ID, TargetBundle = new ID(application.BasicID, ObjectType.ApplicationDetails)},
                                    new Reference() {SourceBundle = bundleID, SourceObject = application.ID, TargetBundle = new ID(application.BasicID, ObjectType.ApplicationIndicator)}
                                  }
                              select reference).ToList();
            }
            else if (bundleID.ObjectType == ObjectType.ApplicationDetails)
            {
                ApplicationDetails details = (ApplicationDetails)bundle;
                references = (from report in details.ReportRoot.GetDescendantReports()
                              select new Reference()
                              {
                                  SourceBundle = bundleID,
                                  SourceObject = report.ID,
                                  TargetBundle = new ID(report.BasicID, ObjectType.ReportDetails)
                              }).ToList();
            }
            else
            {
                // No other references
                references = new List<Reference>();
            }
            _db.StoreReferences(references, download.Transaction);

            //
            // Make all referenced bundles available, too
            //
            download.CancellationTokenSource.Token.ThrowIfCancellationRequested();

            // Non-recursive calls still store the references, but never fetch their targets.
            if (recursive)
            {
                foreach (var nextBundleID in from reference in references select reference.TargetBundle)
                {
                    // Targets are fetched one after another with the same favorite. The depth
                    // reaches at most application tree, then application details, then report
                    // details.
                    await MakeBundleAvailable(nextBundleID, favorite, download, recursive);
                }
            }

            //
            // Bundle has been successfully stored
            //
            return bundle;
        }

        // Makes an individual bundle available. Don't write bundles to the cache.
        private async Task<IBundle> MakeSingleBundleAvailable(ID bundleID, Download download)
        {
            DataService dataService = Mvx.IoCProvider.Resolve<DataService>();
            // Offline mode with CachedAndRemote. The bundle is written to the local database
            // below, within the download's transaction.
            IBundle bundle = await dataService.GetObjectBundleByIDAsync(bundleID, CachePolicy.CachedAndRemote, DataServiceMode.Offline);

            // Written into the download's transaction, so a rollback discards it along with
            // everything else.
            StoreObjectBundle(bundleID, bundle, download);
            return bundle;
        }

        // Stores an object bundle of a specific identifier
        private void StoreObjectBundle(ID id, IBundle value, Download download)
        {
            // The serializer is chosen by object type. GetObjectBundleByIDAsync reads with the
            // same lookup, so the stored ID's type must match its content.
            StringWriter writer = new StringWriter();
            Serialization.Serialization.GetSerializer(id.ObjectType).Serialize(value, writer);

            _db.StoreObjectBundle(new Dtos.ObjectBundle()
            {
                ID = id,
                Serialization = writer.GetStringBuilder().ToString(),
            }, download.Transaction);
        }

        public async Task<IBundle> GetObjectBundleByIDAsync(ID bundleID,
            CachePolicy cachePolicy = CachePolicy.CachedAndRemote, DataServiceMode mode = DataServiceMode.Online)
        {
            // A null serialization means the bundle is not stored locally. Next must then be set,
            // or the fallback call throws.
            string serialization = _db.GetSerializationForBundle(bundleID);
            IBundle bundle;

            if (serialization != null)
            {
                bundle = Serialization.Serialization.GetSerializer(bundleID.ObjectType)
                    .Deserialize(new StringReader(serialization));
            }
            else
            {
                bundle = await Next.GetObjectBundleByIDAsync(bundleID, cachePolicy, mode);
            }

            return bundle;
        }

        // Removes all senseless references from a location _id and all senseless used bundles
        private void RemoveBundleData(IID bundleID, Transaction transaction)
        {
            // Removes the bundle together with its outgoing references and contained-object rows,
            // so later passes see no leftovers from it.
            _db.RemoveBundle(bundleID, transaction);
            _db.RemoveReferencesForBundle(bundleID, transaction);
            _db.RemoveContainedObjectsForBundle(bundleID, transaction);
        }

        // Removes all senseless references from a location _id and all senseless used bundles
        private void RemoveFavoriteAndAssociatedObjects(IID favoriteID, Transaction transaction)
        {
            _db.RemoveFavorite(favoriteID, transaction);
            // Dropping the needed-bundle rows is what lets RemoveUnneededBundles free this
            // favorite's bundles in the next cleanup round.
            _db.RemoveNeededBundlesByFavoriteID(favoriteID, transaction);
            //contained objects should be removed via "contained objects" list
            //referenced bundles don't need to be removed, since they are also contained in references from top level bundle; the bundle should be removed by "needed bundles" list
            //they are stored because it is assumed that the user wants to access them while being offline
        }

        public void Clear()
        {
            // Running downloads are left untouched.
            _db.Clear();
            Changed?.Invoke(StorageOperationState.RemovedAll);
        }

        public void ProvideDBFiles(string path)
        {
            _db.ProvideDBFiles(path);
        }

        public void LogStatistics()
        {
            _db.LogStatistics();
        }
    }
}
