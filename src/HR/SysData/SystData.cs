namespace SoldeVex.PriveBex.HR.SysData
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using SoldeVex.PriveBex.Core.Application.Message;
    using SoldeVex.PriveBex.Data.Access;
    using SoldeVex.PriveBex.Data.Core;
    using SoldeVex.PriveBex.Data.Element;

    public class SystData
    {
        public static readonly SystData Instance = new SystData();

        /// <summary>
        /// The key fields of the table and their values in the first row.
        /// </summary>
        public Dictionary<string, object> SetKeyEntity(List<TableKey> tableKey, IEnumerable<Dictionary<string, object>> data)
        {
            Dictionary<string, object> row = data.FirstOrDefault();
            return tableKey.ToDictionary(k => k.FieldName, k => row[k.FieldName]);
        }
    }

    public enum ActionSave
    {
        Edit
    }

    public class InsertData
    {
        private readonly IDatabase callerDb;

        /// <summary>
        /// Given db, saves on the caller's database within the transaction that the caller commits or
        /// rolls back.
        /// </summary>
        public InsertData(IDatabase db = null)
        {
            callerDb = db;
        }

        /// <summary>
        /// Saves the rows, on the caller's database or else on a database and transaction of its own:
        /// Edit updates the row whose key exists and inserts the others. Simulate rolls back its own
        /// transaction; a failure comes back in errorMessage.
        /// </summary>
        public void SaveTableData(string tableName, IEnumerable<Dictionary<string, object>> data, ActionSave actionSave, bool forceAction, bool simulate, string token, ref SolreraMessage errorMessage)
        {
            bool ownTransaction = callerDb == null;
            IDatabase db = callerDb ?? DatabaseFactory.Create();
            (db as DatabaseBase).EnableTransaction = true;
            try
            {
                if (ownTransaction)
                {
                    (db as DatabaseBase).Database.BeginTransaction();
                }
                var dataTable = new SolreraDataTable(db, tableName);
                dataTable.FieldStructure = db.GetTableStructure(tableName).ToList();
                List<TableKey> tableKey = db.GetTableKey(tableName).ToList();
                dataTable.NewDataRows = new List<Dictionary<string, object>>();
                dataTable.UpdateDataRows = new List<Dictionary<string, object>>();
                foreach (Dictionary<string, object> row in data)
                {
                    var whereClauses = SystData.Instance.SetKeyEntity(tableKey, new[] { row })
                        .Select(k => new WhereClause { FieldName = k.Key, Operator = WhereClauseOperator.Equal, TargetValue = k.Value })
                        .ToList();
                    if (db.GetData(tableName, whereClauses).Any())
                    {
                        dataTable.UpdateDataRows.Add(row);
                    }
                    else
                    {
                        dataTable.NewDataRows.Add(row);
                    }
                }
                dataTable.SaveNonCommit();

                if (ownTransaction && simulate)
                {
                    (db as DatabaseBase).Database.RollBackTransaction();
                }
                else if (ownTransaction)
                {
                    (db as DatabaseBase).Database.CommitTransaction();
                }
            }
            catch (Exception ex)
            {
                errorMessage.type = MessageType.Error;
                errorMessage.text = ex.Message;
                if (ownTransaction)
                {
                    (db as DatabaseBase).Database.RollBackTransaction();
                }
            }
            finally
            {
                if (ownTransaction)
                {
                    (db as DatabaseBase).Database.CloseTransaction();
                }
            }
        }
    }
}
