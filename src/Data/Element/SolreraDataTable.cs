/*
 * Writes pending deletes, updates and inserts for one table as separate parameterised statements
 * through DatabaseBase.Execute. Primary key columns from GetTableKey address the rows to delete
 * and update, while FieldStructure decides which entries of a row are written. Nothing is
 * committed here, so a failing statement throws with the earlier statements still pending on the
 * caller's transaction.
 */
namespace SoldeVex.PriveBex.Data.Element
{
    using System.Collections.Generic;
    using System.Linq;
    using SoldeVex.PriveBex.Data.Access;
    using SoldeVex.PriveBex.Data.Core;

    /// <summary>
    /// Rows to delete, update and insert in one table, written by the table's primary key.
    /// </summary>
    public class SolreraDataTable
    {
        /// <summary>
        /// Must be a DatabaseBase, since SaveNonCommit casts it to reach Execute.
        /// </summary>
        private readonly IDatabase db;
        private readonly string tableName;

        public SolreraDataTable(IDatabase db, string tableName)
        {
            this.db = db;
            this.tableName = tableName;
        }

        /// <summary>
        /// Must be set before SaveNonCommit. Entries of a row whose names are not listed here are
        /// ignored.
        /// </summary>
        public List<TableStructure> FieldStructure { get; set; }
        public List<Dictionary<string, object>> NewDataRows { get; set; }
        public List<Dictionary<string, object>> UpdateDataRows { get; set; }
        public List<Dictionary<string, object>> DeleteDataRows { get; set; }

        /// <summary>
        /// Deletes, updates and inserts the rows, writing only the columns in FieldStructure, on db's
        /// connection and transaction, and leaves the commit to the caller.
        /// </summary>
        public void SaveNonCommit()
        {
            var database = (DatabaseBase)db;
            List<string> keys = db.GetTableKey(tableName).Select(k => k.FieldName).ToList();
            List<string> fields = FieldStructure.Select(f => f.FieldName).ToList();

            // Deletes run before updates and inserts, so an insert may reuse a key whose row is
            // deleted in the same call. A null list counts as empty.
            foreach (Dictionary<string, object> row in DeleteDataRows ?? new List<Dictionary<string, object>>())
            {
                var param = new List<DbParameter>();
                database.Execute("DELETE FROM `" + tableName + "` WHERE " + Assign(keys, row, param, " AND "), param);
            }
            foreach (Dictionary<string, object> row in UpdateDataRows ?? new List<Dictionary<string, object>>())
            {
                var param = new List<DbParameter>();
                List<string> columns = fields.Where(f => row.ContainsKey(f) && !keys.Contains(f)).ToList();
                // SET is built before WHERE because Assign numbers parameters by param.Count. For
                // example, with non-key column ToCity and keys EmployeeID and Sequence, SET gets
                // @p0 and WHERE gets @p1 and @p2.
                string set = Assign(columns, row, param, ", ");
                database.Execute("UPDATE `" + tableName + "` SET " + set + " WHERE " + Assign(keys, row, param, " AND "), param);
            }
            foreach (Dictionary<string, object> row in NewDataRows ?? new List<Dictionary<string, object>>())
            {
                var param = new List<DbParameter>();
                // Columns follow FieldStructure's order, and parameters are numbered in that same
                // order so the VALUES list lines up with them.
                List<string> columns = fields.Where(f => row.ContainsKey(f)).ToList();
                foreach (string c in columns)
                {
                    param.Add(new DbParameter { Name = "@p" + param.Count, Value = row[c] });
                }
                database.Execute("INSERT INTO `" + tableName + "` (`" + string.Join("`, `", columns) + "`) VALUES ("
                    + string.Join(", ", param.Select(p => p.Name)) + ")", param);
            }
        }

        /// <summary>
        /// Appends one parameter per column to the shared list and returns the parts joined by
        /// separator. row[c] throws KeyNotFoundException when the row lacks a listed column.
        /// </summary>
        private static string Assign(List<string> columns, Dictionary<string, object> row, List<DbParameter> param, string separator)
        {
            var parts = new List<string>();
            foreach (string c in columns)
            {
                param.Add(new DbParameter { Name = "@p" + param.Count, Value = row[c] });
                parts.Add("`" + c + "` = @p" + (param.Count - 1));
            }
            return string.Join(separator, parts);
        }
    }
}
