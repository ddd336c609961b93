/*
 * Turns a ContainedObject into a row of the ContainedObject table, with its bundle and object IDs
 * stored as indexed long columns.
 */
using SQLite;

namespace Pelmerel.Mobile.DeltaMaster.Core.DataService.LocalStorage.Tables
{
    [Table("ContainedObject")]
    internal class ContainedObjectTableRow
    {
        [Indexed]
        public long BundleID { get; set; }

        [Indexed]
        public long ObjectID { get; set; }

        public ContainedObjectTableRow(Dtos.ContainedObject containedObject)
        {
            BundleID = containedObject.BundleID.AsNumber();
            ObjectID = containedObject.ObjectID.AsNumber();
        }
    }
}
