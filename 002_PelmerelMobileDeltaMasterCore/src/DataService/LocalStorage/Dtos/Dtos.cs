/*
 * Records for local storage: a bundle's serialized form by ID, the bundles a favorite needs, and
 * links from an object in one bundle to another bundle.
 */
using Pelmerel.Mobile.DeltaMaster.Core.Model;

namespace Pelmerel.Mobile.DeltaMaster.Core.DataService.LocalStorage.Dtos
{
    public class NeededBundle
    {
        public ID FavoriteID { get; set; }
        public ID BundleID { get; set; }
    }

    public class ObjectBundle
    {
        public ID ID { get; set; }
        public string Serialization { get; set; }
    }
    public class Reference
    {
        public ID SourceObject { get; set; }
        public ID SourceBundle { get; set; }
        public ID TargetBundle { get; set; }

    }
}
