namespace DeltaMasterApp.Mvx.Core.Services
{
    using System.Threading.Tasks;

    using Pelmerel.Mobile.DeltaMaster.Core.Model.Application;

    public interface IApplicationLoader
    {
        /// <summary>
        /// Loads the applications.
        /// </summary>
        /// <param name="invalidateCache">A value indicating whether to invalidate the cache necessary.</param>
        Task<Applications> LoadApplications(bool invalidateCache);

        /// <summary>
        /// Gets a value indicating whether more than one application is served by the server.
        /// </summary>
        bool IsMultiApplication();

        /// <summary>
        /// Gets the applications.
        /// </summary>
        Applications GetApplications();
    }
}
