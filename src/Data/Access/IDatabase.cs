/*
 * Read operations of the data layer: rows filtered by ANDed clauses and optionally limited to
 * named columns, plus a table's column types and primary key columns.
 */
namespace SoldeVex.PriveBex.Data.Access
{
    using System.Collections.Generic;
    using SoldeVex.PriveBex.Data.Core;

    public interface IDatabase
    {
        IEnumerable<Dictionary<string, object>> GetData(string tableName, List<WhereClause> whereClauses);
        IEnumerable<Dictionary<string, object>> GetData(string tableName, List<string> columns, List<WhereClause> whereClauses);
        IEnumerable<TableStructure> GetTableStructure(string tableName);
        IEnumerable<TableKey> GetTableKey(string tableName);
    }
}
