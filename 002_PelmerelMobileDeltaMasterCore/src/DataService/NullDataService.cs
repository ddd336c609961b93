/*
 * Ends a chain of data services: it builds a new ApplicationTree for application-tree IDs and
 * throws ObjectException for every other ID, ignoring the cache policy and target mode.
 */
using System;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;

using Pelmerel.Mobile.DeltaMaster.Core.Model;
using Pelmerel.Mobile.DeltaMaster.Core.Model.Application;

namespace Pelmerel.Mobile.DeltaMaster.Core.DataService
{
    public class NullDataService : IChainableDataService
    {
        private readonly ILogger _logger;

        /// <summary>
        /// Reading or assigning Next throws, so no service can be linked after this one.
        /// </summary>
        public IDataService Next
        {
            get => throw new InvalidOperationException();
            set => throw new InvalidOperationException();
        }

        public NullDataService(ILoggerFactory loggerFactory)
        {
            _logger = loggerFactory.CreateLogger<NullDataService>();
        }

        public Task<IBundle> GetObjectBundleByIDAsync(
            ID id,
            CachePolicy cachePolicy = CachePolicy.CachedAndRemote,
            DataServiceMode targetMode = DataServiceMode.Online)
        {
            if (id.ObjectType == ObjectType.ApplicationTree)
            {
                _logger.LogDebug("Creating ApplicationTree");
                // Each call builds a separate new instance; nothing is cached between calls.
                return Task.FromResult<IBundle>(new ApplicationTree());
            }
            throw new ObjectException(id);
        }
    }
}
