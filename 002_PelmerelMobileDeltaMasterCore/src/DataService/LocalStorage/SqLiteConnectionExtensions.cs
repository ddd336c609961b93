using SQLite;
using System;
using System.Linq;

namespace Pelmerel.Mobile.DeltaMaster.Core.DataService.LocalStorage
{
    /// <summary>
    /// Extension funcitons for <see cref="SQLiteConnection"/>
    /// </summary>
    public static class SqLiteConnectionExtensions
    {
        /// <summary>
        /// Deletes all rows from a table
        /// </summary>
        /// <param name="connection">Connection</param>
        /// <param name="type">Type of the rows</param>
        public static int DeleteAll(this SQLiteConnection connection, Type type)
        {
            // GetMapping resolves the table name from the type's Table attribute, so the name used
            // here is the mapped one, such as "ApplicationReference", never the class name.
            var tableMapping = connection.GetMapping(type);
            // The name is wrapped in double quotes so it is read as an identifier; the statement
            // has no where clause, so every row goes.
            var query = "delete from \"" + tableMapping.TableName + "\"";
            // Returns the number of rows deleted, which is zero for an empty table.
            return connection.Execute(query);
        }
    }
}
