using Pelmerel.Mobile.DeltaMaster.Core.Model;

namespace Pelmerel.Mobile.DeltaMaster.Core.DataService
{
    /// <summary>
    /// IChainableDataService is a IDataService that can be chained with further data services
    /// by setting the "Next" service. 
    /// </summary>
    public interface IChainableDataService : IDataService
    {
        /// <summary>
        /// The service this one delegates to; it can be null at the end of the chain.
        /// </summary>
        IDataService Next { get; set; }
    }
}
