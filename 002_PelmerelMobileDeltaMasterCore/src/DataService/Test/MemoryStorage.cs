/*
 * Keeps favorites, object bundles, references between bundles, needed-bundle records and contained
 * objects in plain in-memory collections. It answers cleanup queries across them: which favorites
 * point at no contained object, and which bundles nothing needs or references. Because these
 * queries read across collections, their answers depend on which Add and Store calls have run so
 * far. A second class supplies a data service that fails every bundle request for lack of a
 * network connection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Pelmerel.Mobile.DeltaMaster.Core.DataService.LocalStorage.Dtos;
using Pelmerel.Mobile.DeltaMaster.Core.Model;

namespace Pelmerel.Mobile.DeltaMaster.Core.DataService.Test
{
    class MemoryStorage
    {
        /// <summary>
        /// Duplicates are allowed, and RemoveFavorite drops every entry that has the given object
        /// ID.
        /// </summary>
        private readonly List<Favorite> _favorites = new List<Favorite>();

        public void AddFavorite(Favorite favorite)
        {
            _favorites.Add(favorite);
        }

        public bool ExistsFavorite(ID id)
        {
            return _favorites.Any(favorite => favorite.FavoredObjectID == id);
        }

        public IEnumerable<ID> GetDanglingFavorites()
        {
            // A favorite is dangling when no contained object carries its object ID, so with no
            // contained objects stored, every favorite is returned. ToList takes a snapshot, so
            // callers can remove entries while walking the result.
            return _favorites.Where(favorite => _containedObjects.All(containedObject => containedObject.ObjectID != favorite.FavoredObjectID)).Select(favorite => favorite.FavoredObjectID).ToList();
        }

        public void RemoveFavorite(ID id)
        {
            _favorites.RemoveAll(favorite => favorite.FavoredObjectID == id);
        }

        private readonly Dictionary<ID, ObjectBundle> _objectBundles = new Dictionary<ID, ObjectBundle>();

        public void StoreObjectBundle(ObjectBundle objectBundle)
        {
            // Indexer assignment replaces a bundle already stored under the same ID instead of
            // throwing.
            _objectBundles[objectBundle.ID] = objectBundle;
        }

        private readonly List<NeededBundle> _neededBundles = new List<NeededBundle>();


        public string GetSerializationForBundle(ID bundleID)
        {
            ObjectBundle bundle;
            // An unknown bundle ID yields null rather than an exception.
            if (!_objectBundles.TryGetValue(bundleID, out bundle))
                return null;

            return bundle.Serialization;
        }

        public void RemoveBundle(ID bundleID)
        {
            _objectBundles.Remove(bundleID);
        }

        public IEnumerable<ID> GetUnneededBundles()
        {
            // A bundle counts as unneeded when no NeededBundle names its ID, for example after
            // RemoveNeededBundlesByFavoriteID has cleared the last one.
            return _objectBundles.Values.Where(bundle => _neededBundles.Count(neededBundle => neededBundle.BundleID == bundle.ID) == 0).Select(bundle => bundle.ID).ToList();
        }

        public IEnumerable<ID> GetUnreferencedBundles()
        {
            // Only references whose target is this bundle count here; references the bundle itself
            // holds do not keep it.
            return _objectBundles.Values.Where(bundle => _references.Count(reference => reference.TargetBundle == bundle.ID) == 0).Select(bundle => bundle.ID).ToList();
        }

        private readonly List<Reference> _references = new List<Reference>();

        public void StoreReferences(IEnumerable<Reference> newReferences)
        {
            _references.AddRange(newReferences);
        }

        public void RemoveReferencesForBundle(ID bundleID)
        {
            // This matches on SourceBundle, so references from other bundles that point into this
            // one stay in place.
            _references.RemoveAll(reference => reference.SourceBundle == bundleID);
        }

        public void AddNeededBundle(NeededBundle neededBundle)
        {
            _neededBundles.Add(neededBundle);
        }

        public void RemoveNeededBundlesByFavoriteID(ID favoriteID)
        {
            _neededBundles.RemoveAll(bundle => bundle.FavoriteID == favoriteID);
        }

        private readonly List<ContainedObject> _containedObjects = new List<ContainedObject>();


        public void AddContainedObjects(IEnumerable<ContainedObject> newContainedObjects)
        {
            _containedObjects.AddRange(newContainedObjects);
        }

        public void RemoveContainedObjectsForBundle(ID bundleID)
        {
            _containedObjects.RemoveAll(containedObject => containedObject.BundleID == bundleID);
        }
    }

    /// <summary>
    /// Every bundle request fails with a NetworkNotAvailableException wrapped in an ObjectException
    /// that carries the requested ID, and the Next link can be neither read nor set.
    /// </summary>
    class NoConnectionStubDataService : IChainableDataService
    {
        /// <summary>
        /// This method just throws an exception, as nothing can be loaded without a connection.
        /// </summary>
        public Task<Model.IBundle> GetObjectBundleByIDAsync(ID id, CachePolicy cachePolicy = CachePolicy.CachedAndRemote, DataServiceMode targetMode = DataServiceMode.Online)
        {
            // The method is not async, so the exception is thrown at call time rather than stored
            // in a returned task.
            throw new ObjectException(new Commons.Core.Net.Exceptions.NetworkNotAvailableException(), id);
        }

        public IDataService Next
        {
            get { throw new InvalidOperationException(); }
            set { throw new InvalidOperationException(); }
        }
    }
}
