/*
 * Keeps one Applications instance for the loader's lifetime and reloads it on request, optionally
 * invalidating the cache. It then returns that same instance, so every caller shares the object
 * that each reload updates.
 */
using System;
using System.Threading.Tasks;
using Pelmerel.Mobile.DeltaMaster.Core.DataService;
using Pelmerel.Mobile.DeltaMaster.Core.Model.Application;
using DeltaMasterApp.Mvx.Core.Common.Utils;

namespace DeltaMasterApp.Mvx.Core.Services
{
    public class ApplicationLoader : IApplicationLoader
    {
        public bool IsMultiApplication() => _applications.IsMultiApplication;

        private readonly Applications _applications = new Applications();

        public async Task<Applications> LoadApplications(bool invalidateCache)
        {
            await _applications.ReloadAsync(invalidateCache);

            return _applications;
        }

        public Applications GetApplications() => _applications;

    }
}
