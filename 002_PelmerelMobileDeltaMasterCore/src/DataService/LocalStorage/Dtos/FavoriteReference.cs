/*
 * Pairs a favored object's ID with a favored link's ID.
 */
using Pelmerel.Mobile.DeltaMaster.Core.Model;

namespace Pelmerel.Mobile.DeltaMaster.Core.DataService.LocalStorage.Dtos
{
    public class FavoriteReference
    {
        public ID FavoredObjectID { get; set; }

        public ID FavoredLinkID { get; set; }
    }
}
