/*
 * Pairs a favored object's ID with an application object's ID.
 */
using Pelmerel.Mobile.DeltaMaster.Core.Model;

namespace Pelmerel.Mobile.DeltaMaster.Core.DataService.LocalStorage.Dtos
{
    public class ApplicationReference
    {
        public ID FavoredObjectID { get; set; }

        public ID ApplicationObjectID { get; set; }
    }
}
