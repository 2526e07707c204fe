/*
 * Wraps one MySqlConnection and runs SQL on it, returning rows as dictionaries keyed by column
 * name. BeginTransaction opens the connection and starts a transaction that ExecuteToDictionary
 * then uses for every statement. CommitTransaction or RollBackTransaction ends that transaction,
 * and CloseTransaction rolls back whatever is left and closes the connection. Without a
 * transaction, each statement opens and closes the connection itself.
 */
namespace SoldeVex.PriveBex.Data.Access
{
    using System;
    using System.Collections.Generic;
    using System.Text.RegularExpressions;
    using MySqlConnector;

    public class DbParameter
    {
        public string Name { get; set; }
        public object Value { get; set; }
    }

    /// <summary>
    /// Runs SQL on one connection. Between BeginTransaction and CloseTransaction every statement runs
    /// on that connection's transaction; otherwise each statement opens and closes the connection.
    /// </summary>
    public class DbAccess
    {
        private readonly string databaseType;
        private readonly MySqlConnection connection;
        /// <summary>
        /// Null outside a transaction. ExecuteToDictionary reads this to decide who owns the open
        /// connection.
        /// </summary>
        private MySqlTransaction transaction;

        public DbAccess(string databaseType, string server, string database, string user, string password)
        {
            this.databaseType = databaseType;
            var builder = new MySqlConnectionStringBuilder { Server = server, Database = database, UserID = user, Password = password };
            connection = new MySqlConnection(builder.ConnectionString);
        }

        /// <summary>
        /// Opening an already open connection throws, so a second BeginTransaction before
        /// CloseTransaction fails.
        /// </summary>
        public void BeginTransaction()
        {
            connection.Open();
            transaction = connection.BeginTransaction();
        }

        public void CommitTransaction()
        {
            // Throws NullReferenceException if no transaction is open. The connection stays open
            // until CloseTransaction.
            transaction.Commit();
            transaction = null;
        }

        public void RollBackTransaction()
        {
            // The null check makes this a no-op after a commit, which lets CloseTransaction call
            // it unconditionally.
            transaction?.Rollback();
            transaction = null;
        }

        public void CloseTransaction()
        {
            RollBackTransaction();
            connection.Close();
        }

        /// <summary>
        /// Runs sql with param bound by name and returns the rows it reads; a failure comes back in
        /// errorMessage with no rows. On MariaDB, "EXECUTE name args" runs as "CALL name(args)".
        /// </summary>
        public IEnumerable<Dictionary<string, object>> ExecuteToDictionary(DbParameter[] param, ref DbParameter[] returnValues, string sql, ref string errorMessage)
        {
            var rows = new List<Dictionary<string, object>>();
            if (string.Equals(databaseType, "MariaDB", StringComparison.OrdinalIgnoreCase))
            {
                // Rewrites a whole statement such as EXECUTE name @a, @b into CALL name(@a, @b),
                // and EXECUTE name into CALL name(). Singleline lets the arguments span lines.
                sql = Regex.Replace(sql, @"^\s*EXECUTE\s+(\w+)\s*(.*?)\s*$", "CALL $1($2)", RegexOptions.Singleline);
            }
            // A statement inside a transaction must not open or close the connection, since
            // closing would end the transaction.
            bool ownConnection = transaction == null;
            try
            {
                if (ownConnection)
                {
                    connection.Open();
                }
                using (var command = new MySqlCommand(sql, connection, transaction))
                {
                    foreach (DbParameter p in param)
                    {
                        // Names must match the placeholders in sql, such as @p0.
                        command.Parameters.AddWithValue(p.Name, p.Value);
                    }
                    // ExecuteReader also runs INSERT, UPDATE and DELETE, which simply produce no
                    // rows.
                    using (MySqlDataReader reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            var row = new Dictionary<string, object>();
                            for (int i = 0; i < reader.FieldCount; i++)
                            {
                                // Values are kept as the driver returns them, including
                                // DBNull.Value for SQL NULL. If a column name repeats, the last
                                // value wins.
                                row[reader.GetName(i)] = reader.GetValue(i);
                            }
                            rows.Add(row);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Rows read before the failure are dropped. Nothing is rolled back here; that is
                // left to whoever owns the transaction.
                errorMessage = ex.Message;
                rows.Clear();
            }
            finally
            {
                if (ownConnection)
                {
                    connection.Close();
                }
            }
            return rows;
        }
    }
}
