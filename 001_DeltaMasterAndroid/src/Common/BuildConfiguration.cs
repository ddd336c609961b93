namespace Pelmerel.Mobile.DeltaMaster.Core.Utils
{
    /// <summary>
    /// The distribution profile this app was built for.
    /// </summary>
    public static class BuildConfiguration
    {
        public static Profile Profile => Profile.Development;
    }
}
