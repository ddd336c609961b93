/*
 * Contract for keeping objects on the device. The storage reports each object's availability,
 * stores objects for an application, cancels or removes them, and raises Changed with the phase of
 * each operation. It can also be chained to a next data service. IStorable takes the same
 * StorageOperationState values through UpdateAvailability.
 */
using System;
using System.Threading.Tasks;
using Pelmerel.Mobile.DeltaMaster.Core.Model;
using Pelmerel.Mobile.DeltaMaster.Core.Model.Application;

namespace Pelmerel.Mobile.DeltaMaster.Core.DataService.LocalStorage
{
    /// <summary>
    /// The values start at 1, so a default Availibility of 0 matches no member.
    /// </summary>
    public enum Availibility
    {
        RemoteOnly = 1,
        Local = 2,
        Downloading = 3,
    }

    public enum StorageOperationState
    {
        BeginStore,
        EndStore,
        BeginRemove,
        EndRemove,
        RemovedAll
    }

    public interface ILocalStorage : IChainableDataService
    {
        event Action<StorageOperationState> Changed; 
        bool IsDetailAvailable(ID id);
        bool AreReportsStoredForApplication(ID id);
        Availibility GetObjectAvailibility(IStorable @object);
        Task StoreObject(IStorable @object, Application application);
        void CancelStoringObject(IStorable @object);
        void RemoveObject(IStorable @object);
        bool CanRemoveObjects();
        int DownloadCount { get; }
        void CancelAllDownloads();
        void ProvideDBFiles(string path);
        void Clear();
        void LogStatistics();
    }

    public interface IStorable
    {
        ID ID { get; }
        Availibility Availibility { get; }
        bool DetailsAvailable { get; }
        void UpdateAvailability(StorageOperationState state);
    }
}
