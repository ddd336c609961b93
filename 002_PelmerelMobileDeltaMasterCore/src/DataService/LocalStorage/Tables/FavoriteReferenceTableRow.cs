/*
 * Turns a FavoriteReference into a row of the FavoriteReference table, storing the favored object
 * and favored link IDs as indexed longs.
 */
using Pelmerel.Mobile.DeltaMaster.Core.DataService.LocalStorage.Dtos;
using SQLite;

namespace Pelmerel.Mobile.DeltaMaster.Core.DataService.LocalStorage.Tables
{
    [Table("FavoriteReference")]
    internal class FavoriteReferenceTableRow
    {
        [Indexed]
        public long FavoredObjectID { get; set; }

        [Indexed]
        public long FavoredLinkID { get; set; }

        /// <summary>
        /// sqlite-net needs this empty constructor to build rows from query results.
        /// </summary>
        public FavoriteReferenceTableRow()
        {
        }

        /// <summary>
        /// Each ID is converted with AsNumber.
        /// </summary>
        public FavoriteReferenceTableRow(FavoriteReference favoriteReference)
        {
            FavoredObjectID = favoriteReference.FavoredObjectID.AsNumber();
            FavoredLinkID = favoriteReference.FavoredLinkID.AsNumber();
        }
    }
}
