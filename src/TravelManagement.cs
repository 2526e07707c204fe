/*
 * Saves and deletes travel records (a header row plus route, accommodation and cost detail rows)
 * inside one database transaction, and pushes matching entries into attendance and payroll. A save
 * first checks that the employee has a covering row in PHRPA0003, then writes the header, which
 * yields the header sequence that keys every detail table. It then reconciles each detail table
 * against the incoming rows by their Sequence value. Cost rows also total approved amounts per
 * wage type and post them to payroll. A delete removes the header and detail rows and then the
 * attendance rows for each day of the trip. With simulate set, all steps run and are then rolled
 * back.
 */
namespace SoldeVex.PriveBex.Business.TR
{
    using System;
    using System.Collections.Generic;
    using System.Configuration;
    using System.Linq;
    using SoldeVex.PriveBex.Core.Util;
    using SoldeVex.PriveBex.Data.Access;
    using SoldeVex.PriveBex.Data.Core;
    using SoldeVex.PriveBex.Data.Element;
    using SoldeVex.PriveBex.Core.Application.Message;
    using SoldeVex.PriveBex.HR.SysData;
    
    /// <summary>
    /// Stateless; every method works on the IDatabase passed in. Nested helpers rely on the
    /// caller's open transaction and write through SaveNonCommit, so only the two public entry
    /// points commit or roll back.
    /// </summary>
    public class TravelManagement : ITravelManagement
    {
        /// <summary>
        /// Every write below goes through the same db, so one rollback undoes the header, details,
        /// attendance and payroll writes together. Only the first header dictionary is read for
        /// EmployeeID and StartDate. forceAction is not read here.
        /// </summary>
        public void SaveTravelMaintenance(IDatabase db, IEnumerable<Dictionary<string, object>> header, IEnumerable<Dictionary<string, object>> route, IEnumerable<Dictionary<string, object>> accomodation, IEnumerable<Dictionary<string, object>> cost, bool forceAction, bool simulate, string Token, ref SolreraMessage errorMessage)
        {
            SolreraResult result = new SolreraResult();
            (db as DatabaseBase).EnableTransaction = true;
            try
            {
                (db as DatabaseBase).Database.BeginTransaction();
                UserData userData = UserData.GetByToken(Token);
                Dictionary<string, object> dHeader = header.FirstOrDefault();
                // The check has to pass before anything is written. On failure no row has been
                // touched, so the finally block only has to close the transaction.
                result = CheckRelatedMD(db, dHeader["EmployeeID"].ToString(), userData, dHeader["StartDate"].ToString());
                if (result.success == true)
                {
                    // The header is saved first because a new travel gets its sequence here (max +
                    // 1). The detail tables need that sequence to tie their rows to the header.
                    string headerSeq = SubmitTravelHeader(db, header, userData);
                    CRUDTravelRoute(db, dHeader["EmployeeID"].ToString(), headerSeq, route, userData);
                    CRUDTravelAccomodation(db, dHeader["EmployeeID"].ToString(), headerSeq, accomodation, userData);
                    CRUDTravelCost(db, dHeader["EmployeeID"].ToString(), headerSeq, cost, userData);

                    // Simulate lets the whole save run, including validations and exceptions
                    // raised by the helpers, and then discards every change.
                    if (simulate)
                    {
                        (db as DatabaseBase).Database.RollBackTransaction();
                    }
                    else
                    {
                        (db as DatabaseBase).Database.CommitTransaction();
                    }
                }
                else
                {
                    // The validation message is handed back through the ref parameter and no
                    // exception is thrown, so callers must inspect errorMessage to tell a rejected
                    // save from a successful one.
                    errorMessage = result.message;
                }
            }
            catch (Exception ex)
            {
                // Any exception from the helpers lands here. They throw an Exception that carries
                // only the flattened message, and that text is what the caller sees.
                errorMessage.type = MessageType.Error;
                errorMessage.text = ex.Message;
                (db as DatabaseBase).Database.RollBackTransaction();
            }
            finally
            {
                (db as DatabaseBase).Database.CloseTransaction();
            }
        }

        /// <summary>
        /// Reverses a save: it reads EmployeeID and HeaderSequence from the first header row for
        /// the table deletes, and StartDate and EndDate for the attendance cleanup. forceAction is
        /// not read.
        /// </summary>
        public void DeleteTravelMaintenance(IDatabase db, IEnumerable<Dictionary<string, object>> header, bool forceAction, bool simulate, string Token, ref SolreraMessage errorMessage)
        {
            (db as DatabaseBase).EnableTransaction = true;
            try
            {
                (db as DatabaseBase).Database.BeginTransaction();
                UserData userData = UserData.GetByToken(Token);
                Dictionary<string, object> dHeader = header.FirstOrDefault();
                // Travel rows are removed first, then attendance rows for each day of the header's
                // date range, all in the same transaction.
                DeleteTravel(db, dHeader["EmployeeID"].ToString(), dHeader["HeaderSequence"].ToString());
                DeleteAttendance(db, header);

                if (simulate)
                {
                    (db as DatabaseBase).Database.RollBackTransaction();
                }
                else
                {
                    (db as DatabaseBase).Database.CommitTransaction();
                }
            }
            catch (Exception ex)
            {
                errorMessage.type = MessageType.Error;
                errorMessage.text = ex.Message;
                (db as DatabaseBase).Database.RollBackTransaction();
            }
            finally
            {
                (db as DatabaseBase).Database.CloseTransaction();
            }
        }

        /// <summary>
        /// Deletes the header and all detail rows of one travel. A table with no matching rows is
        /// skipped, so deleting a travel with no accommodation, for example, is not an error.
        /// </summary>
        public void DeleteTravel(IDatabase db, string EmployeeID, string HeaderSeq)
        {
            // The same EmployeeID + HeaderSequence filter is reused for all four tables, because
            // each detail table carries both columns as its link to the header.
            var whereClauses = new List<WhereClause>();
            try
            {
                #region "tvheader"
                whereClauses.Add(new WhereClause { FieldName = "EmployeeID", Operator = WhereClauseOperator.Equal, TargetValue = EmployeeID.ToString() });
                whereClauses.Add(new WhereClause { FieldName = "HeaderSequence", Operator = WhereClauseOperator.Equal, TargetValue = HeaderSeq.ToString() });

                var details = db.GetData("PHRPA0062", whereClauses);
                if (details.Count() > 0)
                {
                    var dataTable = new SolreraDataTable(db, "PHRPA0062");
                    List<TableStructure> tableStructure = dataTable.FieldStructure = db.GetTableStructure("PHRPA0062").ToList();
                    // Clearing is a guard only; the list is replaced on the next line by a fresh
                    // copy of the fetched rows.
                    if ((dataTable.DeleteDataRows) != null)
                        (dataTable.DeleteDataRows).Clear();

                    dataTable.DeleteDataRows = details.ToList();
                    dataTable.SaveNonCommit();
                }
                #endregion

                #region "tvroute"
                var details2 = db.GetData("PHRPA0063", whereClauses);
                if (details2.Count() > 0)
                {
                    var dataTable2 = new SolreraDataTable(db, "PHRPA0063");
                    List<TableStructure> tableStructure = dataTable2.FieldStructure = db.GetTableStructure("PHRPA0063").ToList();
                    if ((dataTable2.DeleteDataRows) != null)
                        (dataTable2.DeleteDataRows).Clear();

                    dataTable2.DeleteDataRows = details2.ToList();
                    dataTable2.SaveNonCommit();
                }
                #endregion

                #region "tvaccom"
                var details3 = db.GetData("PHRPA0064", whereClauses);
                if (details3.Count() > 0)
                {
                    var dataTable3 = new SolreraDataTable(db, "PHRPA0064");
                    List<TableStructure> tableStructure = dataTable3.FieldStructure = db.GetTableStructure("PHRPA0064").ToList();
                    if ((dataTable3.DeleteDataRows) != null)
                        (dataTable3.DeleteDataRows).Clear();

                    dataTable3.DeleteDataRows = details3.ToList();
                    dataTable3.SaveNonCommit();
                }
                #endregion

                #region "tvcost:
                var details4 = db.GetData("PHRPA0065", whereClauses);
                if (details4.Count() > 0)
                {
                    var dataTable4 = new SolreraDataTable(db, "PHRPA0065");
                    List<TableStructure> tableStructure = dataTable4.FieldStructure = db.GetTableStructure("PHRPA0065").ToList();
                    if ((dataTable4.DeleteDataRows) != null)
                        (dataTable4.DeleteDataRows).Clear();

                    dataTable4.DeleteDataRows = details4.ToList();
                    dataTable4.SaveNonCommit();
                }
                #endregion
            }
            catch (Exception ex)
            {
                // Flattens at most two levels of inner exceptions: with outer > inner > innermost,
                // the innermost message is kept. Anything nested deeper, and the original stack
                // trace, are dropped.
                throw new Exception(ex.InnerException == null ? ex.Message : ex.InnerException.InnerException == null ?
                ex.InnerException.Message : ex.InnerException.InnerException.Message);
            }
        }

        /// <summary>
        /// Removes the attendance rows that a save created. The attendance type comes from general
        /// parameter HR_TM_TRAVEL_ATT_TYPE (column Value2). If that parameter is missing,
        /// attendanceType stays "" and only rows with an empty type match.
        /// </summary>
        public void DeleteAttendance(IDatabase db, IEnumerable<Dictionary<string, object>> header)
        {
            string attendanceType = "";
            List<WhereClause> whereClauses = new List<WhereClause>();
            whereClauses.Add(new WhereClause { FieldName = "Parameter", Operator = WhereClauseOperator.Equal, TargetValue = "HR_TM_TRAVEL_ATT_TYPE" });
            var gen = db.GetData("PCMEPGENPARAM", whereClauses);
            if (gen.Count() > 0)
            {
                Dictionary<string, object> g = gen.FirstOrDefault();
                attendanceType = g["Value2"].ToString();
            }
            
            Dictionary<string, object> dHeader = header.FirstOrDefault();
            // Both dates are converted so the loop can step a day at a time. A header with EndDate
            // before StartDate runs zero iterations and deletes nothing.
            DateTime startdate = DateConverter.Instance.DateStrDB8ToDatetime(dHeader["StartDate"].ToString());
            DateTime enddate = DateConverter.Instance.DateStrDB8ToDatetime(dHeader["EndDate"].ToString());
            
            // Inclusive day loop. A trip from the 1st to the 3rd queries three times, each time
            // for rows whose StartDate and EndDate both equal that single day. Multi-day
            // attendance rows therefore never match.
            while (startdate <= enddate)
            {
                try
                {
                    string start = DateConverter.Instance.DatetimeToDateStrDB8(startdate);
                    // The filter list is rebuilt on each pass, because the parameter filter from
                    // above and the previous day's filters must not carry over.
                    whereClauses.Clear();
                    whereClauses.Add(new WhereClause { FieldName = "StartDate", Operator = WhereClauseOperator.Equal, TargetValue = start });
                    whereClauses.Add(new WhereClause { FieldName = "EndDate", Operator = WhereClauseOperator.Equal, TargetValue = start });
                    whereClauses.Add(new WhereClause { FieldName = "EmployeeID", Operator = WhereClauseOperator.Equal, TargetValue = dHeader["EmployeeID"].ToString() });
                    whereClauses.Add(new WhereClause { FieldName = "AttendanceType", Operator = WhereClauseOperator.Equal, TargetValue = attendanceType });

                    var details = db.GetData("PHRPA0019", whereClauses);
                    var data2 = new SolreraDataTable(db, "PHRPA0019");
                    List<TableStructure> tableStructure2 = data2.FieldStructure = db.GetTableStructure("PHRPA0019").ToList();
                    // An empty result still assigns an empty delete list and calls SaveNonCommit
                    // for that day.
                    data2.DeleteDataRows = details.ToList();
                    data2.SaveNonCommit();

                    startdate = startdate.AddDays(1);
                }
                catch (Exception ex)
                {
                    // A failure on any day rethrows immediately, so later days are not attempted.
                    // The caller's rollback then restores the days already deleted.
                    throw new Exception(ex.InnerException == null ? ex.Message : ex.InnerException.InnerException == null ?
                     ex.InnerException.Message : ex.InnerException.InnerException.Message);
                }
            }
        }

        /// <summary>
        /// Succeeds only if PHRPA0003 holds a row for the employee whose StartDate &lt;= the travel
        /// StartDate &lt;= its EndDate. The comparison is done by the database on the string values
        /// passed in. Otherwise it fails with message TR001 in the user's language.
        /// </summary>
        public SolreraResult CheckRelatedMD(IDatabase db, string EmployeeID, UserData user, string StartDate)
        {
            SolreraResult result = new SolreraResult();

            result.success = true;
            var whereClauses = new List<WhereClause>();
            whereClauses.Add(new WhereClause { FieldName = "StartDate", Operator = WhereClauseOperator.LowThanEqual, TargetValue = StartDate });
            whereClauses.Add(new WhereClause { FieldName = "EndDate", Operator = WhereClauseOperator.HigherThanEqual, TargetValue = StartDate });
            whereClauses.Add(new WhereClause { FieldName = "EmployeeID", Operator = WhereClauseOperator.Equal, TargetValue = EmployeeID });

            var details = db.GetData("PHRPA0003", whereClauses);
            if (details.Count() == 0)
            {
                result.success = false;
                result.message = GetMessage.Get("TR001", user.LangId);
            }
            return result;
        }

        /// <summary>
        /// Inserts or updates the header and returns its HeaderSequence. Every dictionary in data
        /// is stamped and saved, but lookups, the new sequence and the attendance call all use the
        /// first dictionary.
        /// </summary>
        public string SubmitTravelHeader(IDatabase db, IEnumerable<Dictionary<string, object>> data, UserData user)
        {
            string seq = "";
            string tableName = "PHRPA0062";
            try
            {
                var dataTable = new SolreraDataTable(db, tableName);
                List<TableStructure> tableStructure = dataTable.FieldStructure = db.GetTableStructure(tableName).ToList();
                List<TableKey> tableKey = db.GetTableKey(tableName).ToList();
                List<WhereClause> whereClauses = new List<WhereClause>();

                // The table's key columns are filled from the incoming data and become equality
                // filters. If a row with that key already exists, this is an update; otherwise it
                // is an insert.
                var set = SystData.Instance.SetKeyEntity(tableKey, data);
                var dataHeader = data.FirstOrDefault();
                foreach (KeyValuePair<string, object> item in set)
                {
                    whereClauses.Add(new WhereClause
                    {
                        FieldName = item.Key,
                        Operator = WhereClauseOperator.Equal,
                        TargetValue = item.Value
                    });
                }

                var dataWhenSave = db.GetData(tableName, whereClauses);

                if (dataWhenSave.Count() > 0)
                {
                    // Update path: the sequence is taken from the incoming HeaderSequence, and the
                    // last dictionary holding that key wins. If no dictionary has it, seq stays ""
                    // and is returned as such.
                    foreach (Dictionary<string, object> d in data)
                    {

                        if (d.ContainsKey("HeaderSequence"))
                        {
                            seq = d["HeaderSequence"].ToString();
                        }
                        if (d.ContainsKey("ChangeBy"))
                        {
                            d["ChangeBy"] = user.UserName;
                        }
                        if (d.ContainsKey("ChangeDate"))
                        {
                            d["ChangeDate"] = DateConverter.Instance.DatetimeToDateStrDB14(DateTime.Now);
                        }
                    }
                    dataTable.UpdateDataRows = data.ToList();
                    dataTable.SaveNonCommit();
                }
                else
                {
                    //set submission no
                    string HeaderSeqMax = GetMaxHeaderSequence(db, dataHeader["EmployeeID"].ToString());
                    // A new sequence is the employee's current maximum + 1: max "4" gives "5", and
                    // an employee with no travels gets "0" + 1 = "1". A non-numeric maximum makes
                    // int.Parse throw, and the catch below rethrows it.
                    seq = (int.Parse(HeaderSeqMax) + 1).ToString();

                    foreach (Dictionary<string, object> d in data)
                    {
                        if (d.ContainsKey("HeaderSequence"))
                        {
                            // The new sequence is written into each row before saving, so the
                            // inserted header and the returned seq agree. Only dictionaries that
                            // already carry the key are changed.
                            d["HeaderSequence"] = seq;
                        }
                        if (d.ContainsKey("CreateBy"))
                        {
                            d["CreateBy"] = user.UserName;
                        }
                        if (d.ContainsKey("CreateDate"))
                        {
                            d["CreateDate"] = DateConverter.Instance.DatetimeToDateStrDB14(DateTime.Now);
                        }
                        if (d.ContainsKey("ChangeBy"))
                        {
                            d["ChangeBy"] = user.UserName;
                        }
                        if (d.ContainsKey("ChangeDate"))
                        {
                            d["ChangeDate"] = DateConverter.Instance.DatetimeToDateStrDB14(DateTime.Now);
                        }
                    }

                    dataTable.NewDataRows = data.ToList();
                    dataTable.SaveNonCommit();
                }

                // Attendance is written on both insert and update paths, using the first row's
                // dates and TravelReason. It shares this db's connection and transaction.
                if (data.Count() > 0)
                {
                    string employeeid = data.FirstOrDefault()["EmployeeID"].ToString();
                    string startdate = data.FirstOrDefault()["StartDate"].ToString();
                    string enddate = data.FirstOrDefault()["EndDate"].ToString();
                    string TravelReason = data.FirstOrDefault()["TravelReason"].ToString();
                    string username = user.UserName;

                    SaveTravelToAttendance(employeeid,startdate, enddate, username, TravelReason, db);
                }
            }
            catch (Exception ex)
            {
                throw new Exception(ex.InnerException == null ? ex.Message : ex.InnerException.InnerException == null ?
                    ex.InnerException.Message : ex.InnerException.InnerException.Message);
            }
            return seq;
        }

        /// <summary>
        /// Returns the highest HeaderSequence stored for the employee as a string, or "0" when the
        /// aggregate comes back empty or blank. The caller then turns "0" into sequence 1.
        /// </summary>
        public string GetMaxHeaderSequence(IDatabase db, string EmployeeID)
        {
            String Seq = "0";
            var columns = new List<string> { "MAX(HeaderSequence) AS Seq" };
            var whereClauses = new List<WhereClause>();
            whereClauses.Add(new WhereClause { FieldName = "EmployeeID", Operator = WhereClauseOperator.Equal, TargetValue = EmployeeID });

            var seqData = db.GetData("PHRPA0062", columns, whereClauses);
            if (seqData.Count() > 0)
            {
                Dictionary<string, object> seqRow = seqData.ElementAt(0);
                if (!String.IsNullOrWhiteSpace(seqRow["Seq"].ToString()))
                {
                    Seq = seqRow["Seq"].ToString();
                }
            }
            return Seq;
        }

        /// <summary>
        /// Reconciles one detail table against the incoming rows of a single travel by matching
        /// their Sequence values. Example: stored {1,2,3} and incoming {2,3,4} delete 1, update
        /// every incoming row whose HeaderSequence is not "", and insert 4. Deletes, updates and
        /// inserts run in that order as separate SaveNonCommit batches.
        /// </summary>
        public void CRUDTravelDetail(IDatabase db, string EmployeeID, string HeaderSeq, string tableName, IEnumerable<Dictionary<string, object>> detail, UserData user)
        {
            List<Dictionary<string, object>> laDataNew = new List<Dictionary<string, object>>();
            List<Dictionary<string, object>> deleteDataRows = new List<Dictionary<string, object>>();

            try {
                {
                    var whereClauses = new List<WhereClause>();
                    whereClauses.Add(new WhereClause { FieldName = "EmployeeID", Operator = WhereClauseOperator.Equal, TargetValue = EmployeeID });
                    whereClauses.Add(new WhereClause { FieldName = "HeaderSequence", Operator = WhereClauseOperator.Equal, TargetValue = HeaderSeq });

                    var currentDBData = db.GetData(tableName, whereClauses);

                    var dataTable = new SolreraDataTable(db, tableName);
                    List<TableStructure> tableStructure = dataTable.FieldStructure = db.GetTableStructure(tableName).ToList();

                    // Every incoming row must carry each Decimal column of the table, or the
                    // indexer throws KeyNotFoundException. A blank value becomes 0, so the save
                    // and the later Convert.ToDecimal on AmountApproval (when it is a Decimal
                    // column) do not fail on "".
                    foreach (TableStructure column in tableStructure.Where(a => a.FieldDataType == DataType.Decimal))
                    {
                        foreach (Dictionary<string, object> d in detail)
                        {
                            var value = Convert.ToString(d[column.FieldName]);
                           if(value == null || value == "" )
                                d[column.FieldName] = 0;

                        }
                    }

                    // New rows are incoming rows whose Sequence is not stored yet. They are
                    // collected before any save runs, so the comparison is against the table as it
                    // stood on entry.
                    foreach (Dictionary<string, object> d in detail)
                    {
                        string cekSequence = d["Sequence"].ToString();
                        int hasil2 = currentDBData.Where(x => x["Sequence"].ToString() == cekSequence).Count();
                        if (hasil2 == 0)
                        {
                            laDataNew.Add(d);
                        }
                    }

                    {
                        // Stored rows whose Sequence no longer appears in the incoming set are
                        // deleted. An empty incoming set therefore deletes all detail rows of this
                        // travel.
                        foreach (Dictionary<string, object> d in currentDBData)
                        {
                            string cekSequence = d["Sequence"].ToString();
                            int hasil = detail.Where(x => x["Sequence"].ToString() == cekSequence).Count();
                            if (hasil == 0)
                            {
                                deleteDataRows.Add(d);
                            }
                        }
                    }

                    if (deleteDataRows.Count() > 0)
                    {
                        // The same dataTable is reused for all three batches, so each batch first
                        // empties every pending list. Otherwise the next SaveNonCommit would
                        // resend the earlier batch's rows.
                        if ((dataTable.DeleteDataRows) != null)
                            (dataTable.DeleteDataRows).Clear();

                        if ((dataTable.UpdateDataRows) != null)
                            (dataTable.UpdateDataRows).Clear();

                        if ((dataTable.NewDataRows) != null)
                            (dataTable.NewDataRows).Clear();

                        dataTable.DeleteDataRows = deleteDataRows.ToList();
                        dataTable.SaveNonCommit();
                    }

                    // This query is lazy. It is evaluated at Count() and ToList(), both before the
                    // insert loop fills HeaderSequence, so rows arriving with an empty
                    // HeaderSequence are left to the insert batch alone.
                    var updatedDetail = detail.Where(x => x["HeaderSequence"].ToString() != "" || !String.IsNullOrWhiteSpace(x["HeaderSequence"].ToString()) );
                    if (updatedDetail.Count() > 0)
                    {
                        if ((dataTable.DeleteDataRows) != null)
                            (dataTable.DeleteDataRows).Clear();

                        if ((dataTable.UpdateDataRows) != null)
                            (dataTable.UpdateDataRows).Clear();

                        if ((dataTable.NewDataRows) != null)
                            (dataTable.NewDataRows).Clear();

                        foreach (Dictionary<string, object> d in updatedDetail)
                        {
                            if (d.ContainsKey("ChangeBy"))
                            {
                                d["ChangeBy"] = user.UserName;
                            }
                            if (d.ContainsKey("ChangeDate"))
                            {
                                d["ChangeDate"] = DateConverter.Instance.DatetimeToDateStrDB14(DateTime.Now);
                            }
                        }
                        dataTable.UpdateDataRows = updatedDetail.ToList();
                        dataTable.SaveNonCommit();
                    }

                    if (laDataNew.Count() > 0)
                    {
                        if ((dataTable.DeleteDataRows) != null)
                            (dataTable.DeleteDataRows).Clear();

                        if ((dataTable.UpdateDataRows) != null)
                            (dataTable.UpdateDataRows).Clear();

                        if ((dataTable.NewDataRows) != null)
                            (dataTable.NewDataRows).Clear();

                        // EmployeeID and HeaderSequence are overwritten from the arguments. This
                        // attaches rows of a newly created header, which the client could not know
                        // yet, to the sequence returned by SubmitTravelHeader.
                        foreach (Dictionary<string, object> d in laDataNew)
                        {
                            if (d.ContainsKey("EmployeeID"))
                            {
                                d["EmployeeID"] = EmployeeID;
                            }
                            if (d.ContainsKey("HeaderSequence"))
                            {
                                d["HeaderSequence"] = HeaderSeq;
                            }
                            if (d.ContainsKey("CreateBy"))
                            {
                                d["CreateBy"] = user.UserName;
                            }
                            if (d.ContainsKey("CreateDate"))
                            {
                                d["CreateDate"] = DateConverter.Instance.DatetimeToDateStrDB14(DateTime.Now);
                            }
                            if (d.ContainsKey("ChangeBy"))
                            {
                                d["ChangeBy"] = user.UserName;
                            }
                            if (d.ContainsKey("ChangeDate"))
                            {
                                d["ChangeDate"] = DateConverter.Instance.DatetimeToDateStrDB14(DateTime.Now);
                            }
                        }
                        dataTable.NewDataRows = laDataNew.ToList();
                        dataTable.SaveNonCommit();
                    }

                    /// add to payroll
                    if (tableName == "PHRPA0065")
                    {
                        /// get wagetype from master type
                        whereClauses.Clear();
                        whereClauses.Add(new WhereClause { FieldName = "Wagetype", Operator = WhereClauseOperator.NotEqual, TargetValue = "" });
                        var wagetype = db.GetData("PHRTVCOSTYP", whereClauses);
                        // For each cost-type row that has a wage type, sums AmountApproval over
                        // the incoming cost rows whose CostType maps (first match in PHRTVCOSTYP)
                        // to the same wage type. Example: A and B map to W, and C maps to V; rows
                        // A 100, B 50 and C 20 give W a total of 150.
                        foreach (Dictionary<string, object> w in wagetype)
                        {
                            string wt = w["Wagetype"].ToString();
                            decimal total = 0;
                            string costtype = "";
                            string StartDate = "";
                            string EndDate = "";
                            string amountapp = "";
                            foreach (Dictionary<string, object> d in detail)
                            {
                                string wt2 = "";
                                costtype = d["CostType"].ToString();
                                amountapp = d["AmountApproval"].ToString();
                                whereClauses.Clear();
                                whereClauses.Add(new WhereClause { FieldName = "CostType", Operator = WhereClauseOperator.Equal, TargetValue = costtype });
                                whereClauses.Add(new WhereClause { FieldName = "Wagetype", Operator = WhereClauseOperator.NotEqual, TargetValue = "" });
                                var TVWagetype = db.GetData("PHRTVCOSTYP", whereClauses);
                                if (TVWagetype.Count() > 0)
                                {
                                    wt2 = TVWagetype.FirstOrDefault()["Wagetype"].ToString();
                                }
                                if (wt == wt2)
                                {
                                    // The payroll dates come from the last matching cost row, not
                                    // from the earliest or latest dates among them.
                                    StartDate = d["StartDate"].ToString();
                                    EndDate = d["EndDate"].ToString();
                                    total += Convert.ToDecimal(amountapp);
                                }
                            }
                            // Wage types whose total is zero or below post nothing. A payroll
                            // error comes back as text and is turned into an exception, so the
                            // caller rolls back the whole travel save.
                            if (total > 0)
                            {
                                string msg = SaveTravelToPayroll(EmployeeID, wt, StartDate, EndDate, total.ToString(), user.UserName, user.Token, db);
                                if (msg != string.Empty)
                                    throw new Exception(msg);
                            }
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                 throw new Exception(ex.InnerException == null ? ex.Message : ex.InnerException.InnerException == null ?
                               ex.InnerException.Message : ex.InnerException.InnerException.Message);
            }
        }

        public void CRUDTravelRoute(IDatabase db, string EmployeeID, string HeaderSeq, IEnumerable<Dictionary<string, object>> route, UserData user)
        {
            CRUDTravelDetail(db,EmployeeID,HeaderSeq, "PHRPA0063",route, user);
        }

        public void CRUDTravelAccomodation(IDatabase db, string EmployeeID, string HeaderSeq, IEnumerable<Dictionary<string, object>> accomodation, UserData user)
        {
            CRUDTravelDetail(db, EmployeeID, HeaderSeq, "PHRPA0064", accomodation, user);
        }

        public void CRUDTravelCost(IDatabase db, string EmployeeID, string HeaderSeq, IEnumerable<Dictionary<string, object>> cost, UserData user)
        {
            CRUDTravelDetail(db, EmployeeID, HeaderSeq, "PHRPA0065", cost, user);
        }

        /// <summary>
        /// Groups cost rows by Currency and returns one summary dictionary per currency in
        /// result.data. Blank amounts count as 0. Example: IDR rows (plan 100, settle 80, approve
        /// 90) and (50, blank, 50) give TotalPlan 150, TotalSettlement 80, TotalApproval 140,
        /// BalanceSettlement 70 and BalanceApproval 10. Empty input yields an empty list and
        /// success stays true.
        /// </summary>
        public SolreraResult GetCalculatedCostTravel(List<Dictionary<string, object>> Cost)
        {
            SolreraResult result = new SolreraResult();
            result.success = true;

            List<Dictionary<string, object>> Summary_Cost = new List<Dictionary<string, object>>();

            // Each row must have Currency, AmountPlan, AmountSettlement and AmountApproval keys,
            // or the indexers throw. A non-numeric amount makes Convert.ToDecimal throw.
            var CurrencyGroup = Cost.Select(a => a["Currency"].ToString()).Distinct();

            if (CurrencyGroup != null)
            {
                foreach (var item in CurrencyGroup)
                {
                    var dataCurrency = Cost.Where(a => a["Currency"].ToString() == item);

                    decimal TotalPlan = 0, TotalSettlement = 0, TotalApproval = 0;
                    decimal BalanceSettlement = 0, BalanceApproval = 0;
                    decimal plan = 0, settle = 0, approv = 0;

                    foreach (Dictionary<string, object> d in dataCurrency)
                    {
                        var planString = !string.IsNullOrWhiteSpace(d["AmountPlan"].ToString()) ? d["AmountPlan"].ToString() : "0";
                        var settleString = !string.IsNullOrWhiteSpace(d["AmountSettlement"].ToString()) ? d["AmountSettlement"].ToString() : "0";
                        var approvString = !string.IsNullOrWhiteSpace(d["AmountApproval"].ToString()) ? d["AmountApproval"].ToString() : "0";

                        plan = Convert.ToDecimal(planString);
                        settle = Convert.ToDecimal(settleString);
                        approv = Convert.ToDecimal(approvString);

                        TotalPlan = TotalPlan + plan;
                        TotalSettlement = TotalSettlement + settle;
                        TotalApproval = TotalApproval + approv;

                    }

                    // Both balances are measured against the plan, so a negative value means more
                    // was settled or approved than planned.
                    BalanceSettlement = TotalPlan - TotalSettlement;
                    BalanceApproval = TotalPlan - TotalApproval;

                    var dataList = new Dictionary<string, object>();
                    dataList.Add("Currency", item);
                    dataList.Add("TotalPlan", TotalPlan);
                    dataList.Add("TotalSettlement", TotalSettlement);
                    dataList.Add("TotalApproval", TotalApproval);
                    dataList.Add("BalanceSettlement", BalanceSettlement);
                    dataList.Add("BalanceApproval", BalanceApproval);
                    Summary_Cost.Add(dataList);
                }
                result.data = Summary_Cost;
            }
            return result;
        }

        /// <summary>
        /// Writes one PHRPA0005 entry for the wage type through InsertData.SaveTableData in Edit
        /// mode, with simulate off. It returns the error text, or an empty string on success.
        /// Number is fixed at 0 and Currency at IDR.
        /// </summary>
        public string SaveTravelToPayroll(string EmployeeID, string WageType, string startdate, string enddate, string amount,  string user, string token, IDatabase callerDb = null)
        {
            SolreraMessage errorMessage = new SolreraMessage();
            IDatabase db = callerDb ?? DatabaseFactory.Create();
            InsertData insertData = new InsertData(callerDb);
            ActionSave actionSave = ActionSave.Edit;
            string msg = string.Empty;
            string tableName = "PHRPA0005";
            bool forceAction = true;
            bool simulate = false;
            var date = DateConverter.Instance.DatetimeToDateStrDB14(DateTime.Now);
            var data = new List<Dictionary<string, object>>();
            var whereClauses = new List<WhereClause>();

            whereClauses.Add(new WhereClause
            {
                FieldName = "WageTypeDefinition",
                Operator = WhereClauseOperator.Equal,
                TargetValue = WageType.ToString()
            });
            
            // Valuation and Overwrite are copied from the first PHRPYCU0300 row defined for the
            // wage type. With no such row, FirstOrDefault returns null and building the payload
            // throws.
            var typeData = db.GetData("PHRPYCU0300", whereClauses);
            data.AddRange(typeData);
            var payload = new Dictionary<string, object>
                {
                    { "StartDate", startdate.ToString() },
                    { "EndDate", enddate.ToString() },
                    { "EmployeeID", EmployeeID.ToString() },
                    { "WageType", WageType.ToString() },
                    { "Number", 0 },
                    { "Amount", amount },
                    { "Currency", "IDR" },
                    { "Flag", data.FirstOrDefault()["Valuation"].ToString() },
                    { "Overwrite", data.FirstOrDefault()["Overwrite"].ToString() },
                    { "Notes", "Generate from Travel" },
                    { "CreateBy", user.ToString() },
                    { "ChangeBy", user.ToString() },
                    { "CreateDate", date },
                    { "ChangeDate", date }
                };

            var payloads = new List<Dictionary<string, object>>();
            payloads.Add(payload);
            insertData.SaveTableData(tableName, payloads, actionSave, forceAction, simulate, token, ref errorMessage);
            if (errorMessage.type == MessageType.Error)
            {
                msg = errorMessage.text;
            }
            return msg;
        }

        /// <summary>
        /// Runs stored procedure PTVSAVETRAVELTOATTENDANCE on the caller's DbAccess when a database
        /// is given, so the call joins that transaction. Otherwise it opens one from the
        /// SolreraDataAccess config section. It returns "A" on success and throws with the
        /// procedure's error text on failure.
        /// </summary>
        public string SaveTravelToAttendance(string EmployeeID, string StartDate, string EndDate,  string UserID, string TravelReason, IDatabase callerDb = null)
        {
            
            string status        = string.Empty;

            //Get Connection String
            DataConfigSection section = ConfigurationManager.GetSection("SolreraDataAccess") as DataConfigSection;
            string errorMessage = string.Empty;
            DbAccess dbAccess = callerDb == null ? new DbAccess(section.DatabaseType, section.Server, section.Database, section.User, section.Password) : (callerDb as DatabaseBase).Database;

            DbParameter[] param = new DbParameter[0];
            DbParameter[] returnValues = new DbParameter[0];
            
            // The arguments go to the procedure in the order employee, start, end, reason, user,
            // which differs from this method's parameter order. Each value is escaped before it is
            // quoted, because the whole text then passes through string.Format.
            string strSQL = string.Format("EXECUTE PTVSAVETRAVELTOATTENDANCE '" + EscapeSqlLiteral(EmployeeID) + "', '" + EscapeSqlLiteral(StartDate) + "', '" + EscapeSqlLiteral(EndDate) + "', '" + EscapeSqlLiteral(TravelReason) + "', '" + EscapeSqlLiteral(UserID) + "' ");

            dbAccess.ExecuteToDictionary(param, ref returnValues, strSQL, ref errorMessage);
            if (errorMessage != string.Empty)
            {
                throw new Exception(errorMessage);
            }
            status = "A";

            return status;
        }

        /// <summary>
        /// Doubles single quotes for a quoted SQL literal and doubles braces for the string.Format
        /// call that follows. Example: a{b}'c becomes a{{b}}''c, and Format turns it back into
        /// a{b}''c. Null stays null.
        /// </summary>
        private static string EscapeSqlLiteral(string value)
        {
            return value == null ? null : value.Replace("'", "''").Replace("{", "{{").Replace("}", "}}");
        }
    }
}
