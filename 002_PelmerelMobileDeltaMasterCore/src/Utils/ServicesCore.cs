using Pelmerel.Mobile.DeltaMaster.Core.Settings;

namespace Pelmerel.Mobile.DeltaMaster.Core.Utils
{
    /// <summary>
    /// The settings that the core code reads statically; the platform sets both at start-up.
    /// </summary>
    public static class ServicesCore
    {
        public static ISettings Settings { get; set; }

        public static FixedServerSettings FixedServerSettings { get; set; }
    }
}
