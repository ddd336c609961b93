/*
 * Stores an ObjectBundle as one row of the ObjectBundle table, keyed by its ID as a long.
 */
using Pelmerel.Mobile.DeltaMaster.Core.DataService.LocalStorage.Dtos;
using SQLite;

namespace Pelmerel.Mobile.DeltaMaster.Core.DataService.LocalStorage.Tables
{
    [Table("ObjectBundle")]
    internal class ObjectBundleTableRow
    {
        /// <summary>
        /// The ID of the object that this row describes
        /// </summary>
        [PrimaryKey]
        public long ID { get; set; }

        /// <summary>
        /// Holds the bundle's serialization text exactly as passed in; the row neither parses nor
        /// checks it.
        /// </summary>
        public string Serialization { get; set; }

        public ObjectBundleTableRow()
        {
        }

        public ObjectBundleTableRow(ObjectBundle objectBundle)
        {
            ID = objectBundle.ID.AsNumber();
            // The string is assigned directly.
            Serialization = objectBundle.Serialization;
        }
    }
}
