using Pelmerel.Mobile.DeltaMaster.Core.Model;

namespace Pelmerel.Mobile.DeltaMaster.Core.DataService.LocalStorage.Dtos
{
    /// <summary>
    /// Data stored about a favorite
    /// </summary>
    public class Favorite
    {
        /// <summary>
        /// The ID of the object that this row stores.
        /// </summary>
        public ID FavoredObjectID { get; set; }
    }
}
