/*
 * Turns a NeededBundle into a row of the NeededBundle table, with its favorite and bundle IDs
 * stored as indexed long columns so either can be looked up.
 */
using Pelmerel.Mobile.DeltaMaster.Core.DataService.LocalStorage.Dtos;
using SQLite;

namespace Pelmerel.Mobile.DeltaMaster.Core.DataService.LocalStorage.Tables
{
    [Table("NeededBundle")]
    internal class NeededBundleTableRow
    {
        [Indexed]
        public long FavoriteID { get; set; }

        [Indexed]
        public long BundleID { get; set; }

        public NeededBundleTableRow(NeededBundle neededBundle)
        {
            FavoriteID = neededBundle.FavoriteID.AsNumber();
            BundleID = neededBundle.BundleID.AsNumber();
        }
    }
}
