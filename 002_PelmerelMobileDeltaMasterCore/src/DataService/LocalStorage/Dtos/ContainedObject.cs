using Pelmerel.Mobile.DeltaMaster.Core.Model;

namespace Pelmerel.Mobile.DeltaMaster.Core.DataService.LocalStorage.Dtos
{
    /// <summary>
    /// One containment link between a bundle and an object.
    /// </summary>
    public class ContainedObject
    {
        /// <summary>
        /// The bundle that contains the object
        /// </summary>
        public ID BundleID { get; set; }

        /// <summary>
        /// The object that is contained in the bundle
        /// </summary>
        public ID ObjectID { get; set; }
    }
}
