using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Pelmerel.Mobile.DeltaMaster.Core.DataService;
using Pelmerel.Mobile.DeltaMaster.Core.Utils;

using Microsoft.Extensions.Logging;
using Pelmerel.Mobile.DeltaMaster.Core.Diagnostics;
using MvvmCross;

namespace Pelmerel.Mobile.DeltaMaster.Core.Model.Application
{
    /// <summary>
    /// A wrapper class for the application tree.
    /// </summary>
    public class Applications
    {
        public event Action Changed;
        public ApplicationTree ApplicationTree { get; private set; }

        /// <summary>
        /// Gets a value indicating whether there is more than one application
        /// available.
        /// </summary>
        public bool IsMultiApplication
        {
            get
            {
                // Counts Application nodes in the current tree, so a folder filter can turn this
                // false.
                return this.ApplicationTree
                    .GetDescendants(false)
                    .OfType<Application>()
                    .Count() > 1;
            }
        }

        public Applications()
        {
            ApplicationTree = new ApplicationTree();
        }

        private readonly SemaphoreSlim _reloadLock = new SemaphoreSlim(1, 1);

        public async Task ReloadAsync(bool invalidateCache)
        {
            // One reload at a time, so an earlier one cannot overwrite the tree of a later one.
            await _reloadLock.WaitAsync();
            try
            {
                await ReloadAsyncSerialized(invalidateCache);
            }
            finally
            {
                _reloadLock.Release();
            }
        }

        private async Task ReloadAsyncSerialized(bool invalidateCache)
        {
            // Get application tree
            var ds = Mvx.IoCProvider.Resolve<DataService.DataService>();

            // If we invalidate cache then we first need to clear the cached value
            if (invalidateCache)
            {
                // Dropping the memory-cache entry keeps the lookup below from being served the
                // tree held in memory.
                ds.MemoryCache?.Invalidate(new ID(ApplicationTreeID.BasicID, ObjectType.ApplicationTree));
            }

            var appTreeBundle = await ds.GetObjectBundleByIDAsync(new ID(ApplicationTreeID.BasicID, ObjectType.ApplicationTree),
                CachePolicy.CachedAndRemote, DataServiceMode.Online);
            // With a folder set, only top-level groups whose title matches are kept. If none
            // match, the tree has no children.
            ApplicationTree = (ApplicationTree)appTreeBundle;

            // #21160
            // Filter the server reported tree for folders.
            if (ServicesCore.Settings.FilteredFolder != null)
                this.ApplicationTree.Children = this.ApplicationTree.Children.OfType<ApplicationGroup>().Where(
                    group => group.Title == ServicesCore.Settings.FilteredFolder).ToArray();

            // Raised only after filtering, so handlers get the filtered tree.
            if (Changed != null)
                Changed();
        }
    }
}
