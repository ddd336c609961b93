/*
 * Turns an ApplicationReference into a row of the ApplicationReference table, with both IDs stored
 * as the long values returned by AsNumber.
 */
using Pelmerel.Mobile.DeltaMaster.Core.DataService.LocalStorage.Dtos;
using SQLite;

namespace Pelmerel.Mobile.DeltaMaster.Core.DataService.LocalStorage.Tables
{
    [Table("ApplicationReference")]
    internal class ApplicationReferenceTableRow
    {
        /// <summary>
        /// Both columns are indexed, so lookups by either ID can use an index.
        /// </summary>
        [Indexed]
        public long FavoredObjectID { get; set; }

        [Indexed]
        public long ApplicationObjectID { get; set; }

        /// <summary>
        /// sqlite-net needs this empty constructor to build rows when reading.
        /// </summary>
        public ApplicationReferenceTableRow()
        {
        }

        public ApplicationReferenceTableRow(ApplicationReference applicationReference)
        {
            FavoredObjectID = applicationReference.FavoredObjectID.AsNumber();
            ApplicationObjectID = applicationReference.ApplicationObjectID.AsNumber();
        }
    }
}
