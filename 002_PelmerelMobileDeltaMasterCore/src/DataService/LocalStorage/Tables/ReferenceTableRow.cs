/*
 * Records a Reference as one row of the Reference table: the source object, source bundle and
 * target bundle IDs, each stored as the long returned by AsNumber.
 */
using Pelmerel.Mobile.DeltaMaster.Core.DataService.LocalStorage.Dtos;
using SQLite;

namespace Pelmerel.Mobile.DeltaMaster.Core.DataService.LocalStorage.Tables
{
    [Table("Reference")]
    internal class ReferenceTableRow
    {
        // SourceObject has no index, because we don't expect any queries by it now
        public long SourceObject { get; set; }

        /// <summary>
        /// The two bundle columns are indexed, so rows can be found by either source or target
        /// bundle.
        /// </summary>
        [Indexed]
        public long SourceBundle { get; set; }

        [Indexed]
        public long TargetBundle { get; set; }

        public ReferenceTableRow(Reference reference)
        {
            SourceObject = reference.SourceObject.AsNumber();
            SourceBundle = reference.SourceBundle.AsNumber();
            TargetBundle = reference.TargetBundle.AsNumber();
        }
    }
}
