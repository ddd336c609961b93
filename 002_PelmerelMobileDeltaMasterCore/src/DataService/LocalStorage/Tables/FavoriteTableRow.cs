using Pelmerel.Mobile.DeltaMaster.Core.DataService.LocalStorage.Dtos;
using SQLite;

namespace Pelmerel.Mobile.DeltaMaster.Core.DataService.LocalStorage.Tables
{
    /// <summary>
    /// One row per favourite; the primary key makes inserting the same favoured object twice fail.
    /// </summary>
    [Table("Favorite")]
    internal class FavoriteTableRow
    {
        /// <summary>
        /// The ID of the object that this row stores.
        /// </summary>
        [PrimaryKey]
        public long FavoredObjectID { get; set; }

        public FavoriteTableRow()
        {
        }

        public FavoriteTableRow(Favorite favorite)
        {
            FavoredObjectID = favorite.FavoredObjectID.AsNumber();
        }
    }
}
