/*
 * Exposes one static, settable Settings instance shared across the process.
 */
using DeltaMasterApp.Mvx.Core.Settings;

namespace DeltaMasterApp.Mvx.Core.Common.Utils
{
    public static class Services
    {
        public static DeltaMasterApp.Mvx.Core.Settings.Settings Settings { get; set; }
    }
}
