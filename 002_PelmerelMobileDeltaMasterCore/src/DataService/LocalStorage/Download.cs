/*
 * Groups one running download's object ID, its cancellation source and the transaction for its
 * writes.
 */
using Pelmerel.Mobile.DeltaMaster.Core.Model;
using System.Threading;


namespace Pelmerel.Mobile.DeltaMaster.Core.DataService.LocalStorage
{
    class Download
    {
        public ID DownloadedObjectID { get; set; }
        public CancellationTokenSource CancellationTokenSource { get; set; }
        public Transaction Transaction { get; set; }
    }
}
