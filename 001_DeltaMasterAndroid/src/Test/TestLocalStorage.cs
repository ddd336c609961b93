/*
 * Local storage implementation that holds nothing. DownloadCount is 0, every object is reported as
 * RemoteOnly, and Clear and ProvideDBFiles do nothing. Most other members, including the Next
 * getter, throw NotImplementedException, so callers must only use the members that do not throw.
 */
using System;
using System.Threading.Tasks;
using Pelmerel.Mobile.DeltaMaster.Core.DataService;
using Pelmerel.Mobile.DeltaMaster.Core.DataService.LocalStorage;
using Pelmerel.Mobile.DeltaMaster.Core.Model;
using Pelmerel.Mobile.DeltaMaster.Core.Model.Application;
using MvvmCross;

namespace DeltaMaster.Android.Test
{
    public class TestLocalStorage : ILocalStorage
    {
        /// <summary>
        /// Never raised here, so subscribers receive no storage state changes.
        /// </summary>
        public event Action<StorageOperationState> Changed;
        public int DownloadCount => 0;

        public bool AreReportsStoredForApplication(ID id)
        {
            throw new NotImplementedException();
        }

        public void CancelAllDownloads()
        {
            throw new NotImplementedException();
        }

        public void CancelStoringObject(IStorable @object)
        {
            throw new NotImplementedException();
        }

        public bool CanRemoveObjects()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// With nothing stored, Clear returns at once.
        /// </summary>
        public void Clear()
        {
        }

        /// <summary>
        /// Reports every object as RemoteOnly, whatever is passed in.
        /// </summary>
        public Availibility GetObjectAvailibility(IStorable @object)
        {
            return Availibility.RemoteOnly;
        }

        /// <summary>
        /// This method is not async, so the exception is thrown by the call itself rather than
        /// through the returned task.
        /// </summary>
        public Task<IBundle> GetObjectBundleByIDAsync(ID id, CachePolicy cachePolicy = CachePolicy.CachedAndRemote, DataServiceMode targetMode = DataServiceMode.Online)
        {
            throw new NotImplementedException();
        }

        public bool IsDetailAvailable(ID id)
        {
            throw new NotImplementedException();
        }

        public void LogStatistics()
        {
            throw new NotImplementedException();
        }

        public void RemoveObject(IStorable @object)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Like GetObjectBundleByIDAsync, this throws synchronously instead of returning a faulted
        /// Task.
        /// </summary>
        public Task StoreObject(IStorable @object, Pelmerel.Mobile.DeltaMaster.Core.Model.Application.Application application)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The setter discards the value and the getter throws, so chaining another data service
        /// behind this one has no effect.
        /// </summary>
        public IDataService Next
        {
            get => throw new NotImplementedException();
            set { }
        }

        /// <summary>
        /// Ignores the path, so no database files are provided.
        /// </summary>
        public void ProvideDBFiles(string path)
        {
        }
    }
}
