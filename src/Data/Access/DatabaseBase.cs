/*
 * Implements IDatabase by building SQL text and running it through one DbAccess. GetData turns
 * where clauses into parameters @p0, @p1 and so on, joined with AND. GetTableStructure and
 * GetTableKey read column types and primary key columns from information_schema. All three go
 * through Execute, which turns a reported error into an exception.
 */
namespace SoldeVex.PriveBex.Data.Access
{
    using System;
    using System.Collections.Generic;
    using System.Configuration;
    using System.Linq;
    using SoldeVex.PriveBex.Data.Core;

    /// <summary>
    /// The IDatabase on MariaDB. Every read and write goes through Database, so a transaction begun
    /// on Database holds all of them until it is committed or rolled back.
    /// </summary>
    public class DatabaseBase : IDatabase
    {
        /// <summary>
        /// Maps each of the six WhereClauseOperator values to its SQL operator. A value cast from
        /// outside the enum throws KeyNotFoundException in GetData.
        /// </summary>
        private static readonly Dictionary<WhereClauseOperator, string> operators = new Dictionary<WhereClauseOperator, string>
        {
            { WhereClauseOperator.Equal, "=" },
            { WhereClauseOperator.NotEqual, "<>" },
            { WhereClauseOperator.LowThan, "<" },
            { WhereClauseOperator.HigherThan, ">" },
            { WhereClauseOperator.LowThanEqual, "<=" },
            { WhereClauseOperator.HigherThanEqual, ">=" }
        };

        public DatabaseBase(DbAccess database)
        {
            Database = database;
        }

        public bool EnableTransaction { get; set; }

        public DbAccess Database { get; private set; }

        public IEnumerable<Dictionary<string, object>> GetData(string tableName, List<WhereClause> whereClauses)
        {
            return GetData(tableName, new List<string> { "*" }, whereClauses);
        }

        public IEnumerable<Dictionary<string, object>> GetData(string tableName, List<string> columns, List<WhereClause> whereClauses)
        {
            var param = new List<DbParameter>();
            var conditions = new List<string>();
            foreach (WhereClause w in whereClauses)
            {
                param.Add(new DbParameter { Name = "@p" + param.Count, Value = w.TargetValue });
                // param.Count - 1 is the number of the parameter just added.
                conditions.Add("`" + w.FieldName + "` " + operators[w.Operator] + " @p" + (param.Count - 1));
            }
            string sql = "SELECT " + string.Join(", ", columns) + " FROM `" + tableName + "`";
            if (conditions.Count > 0)
            {
                sql += " WHERE " + string.Join(" AND ", conditions);
            }
            return Execute(sql, param);
        }

        public IEnumerable<TableStructure> GetTableStructure(string tableName)
        {
            var param = new List<DbParameter> { new DbParameter { Name = "@table", Value = tableName } };
            // DATABASE() limits the lookup to the schema of the connection's database. A DATA_TYPE
            // of decimal maps to Decimal, any type ending in int (tinyint, int, bigint) maps to
            // Integer, and everything else maps to String.
            return Execute("SELECT COLUMN_NAME, DATA_TYPE FROM information_schema.COLUMNS WHERE TABLE_SCHEMA = DATABASE() AND TABLE_NAME = @table ORDER BY ORDINAL_POSITION", param)
                .Select(r => new TableStructure
                {
                    FieldName = r["COLUMN_NAME"].ToString(),
                    FieldDataType = r["DATA_TYPE"].ToString() == "decimal" ? DataType.Decimal
                        : r["DATA_TYPE"].ToString().EndsWith("int") ? DataType.Integer : DataType.String
                });
        }

        public IEnumerable<TableKey> GetTableKey(string tableName)
        {
            var param = new List<DbParameter> { new DbParameter { Name = "@table", Value = tableName } };
            // Returns the columns of the PRIMARY constraint in key order. A table without a
            // primary key yields none.
            return Execute("SELECT COLUMN_NAME FROM information_schema.KEY_COLUMN_USAGE WHERE TABLE_SCHEMA = DATABASE() AND TABLE_NAME = @table AND CONSTRAINT_NAME = 'PRIMARY' ORDER BY ORDINAL_POSITION", param)
                .Select(r => new TableKey { FieldName = r["COLUMN_NAME"].ToString() });
        }

        /// <summary>
        /// Runs sql on Database and throws what it reports as failed.
        /// </summary>
        internal List<Dictionary<string, object>> Execute(string sql, List<DbParameter> param)
        {
            string errorMessage = string.Empty;
            DbParameter[] returnValues = new DbParameter[0];
            // The cast holds because ExecuteToDictionary builds and returns a List.
            var rows = (List<Dictionary<string, object>>)Database.ExecuteToDictionary(param.ToArray(), ref returnValues, sql, ref errorMessage);
            // An empty string means success, since ExecuteToDictionary writes errorMessage only on
            // failure.
            if (errorMessage != string.Empty)
            {
                throw new Exception(errorMessage);
            }
            return rows;
        }
    }

    public static class DatabaseFactory
    {
        /// <summary>
        /// A database on the server that the "SolreraDataAccess" config section names.
        /// </summary>
        public static IDatabase Create()
        {
            // as gives null when the section is missing, and the next line then throws
            // NullReferenceException.
            DataConfigSection section = ConfigurationManager.GetSection("SolreraDataAccess") as DataConfigSection;
            // Each call makes a new DbAccess with its own connection, so a transaction begun on
            // one never covers another.
            return new DatabaseBase(new DbAccess(section.DatabaseType, section.Server, section.Database, section.User, section.Password));
        }
    }
}
