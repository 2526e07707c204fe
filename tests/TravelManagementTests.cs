/*
 * Integration tests that drive TravelManagement against a live MariaDB database and check the rows
 * it leaves. xUnit builds a new instance for each test, so the constructor re-seeds before every
 * test: the token user, two cost types sharing wage type T-W100, and that wage type's payroll
 * settings. REPLACE keeps reruns from adding duplicates. Each test first calls NewEmployee to wipe
 * its own employee id, then calls Save, Delete or a TravelManagement method and reads the results
 * back through Rows.
 */
namespace SoldeVex.PriveBex.Business.TR.Tests
{
    using System.Collections.Generic;
    using System.Linq;
    using SoldeVex.PriveBex.Core.Application.Message;
    using SoldeVex.PriveBex.Data.Access;
    using SoldeVex.PriveBex.Data.Core;
    using Xunit;

    /// <summary>
    /// Runs the travel module on the MariaDB database that db/start.sh loads. Each test clears its
    /// employee's rows first, so the tests run again on the same database.
    /// </summary>
    public class TravelManagementTests
    {
        /// <summary>
        /// Matches the PCMUSER row the constructor writes. Its user name, tester, is what the save
        /// test expects in CreateBy.
        /// </summary>
        private const string Token = "tok-tester";
        private readonly TravelManagement travel = new TravelManagement();

        public TravelManagementTests()
        {
            Sql("REPLACE INTO PCMUSER (Token, UserName, LangId) VALUES (@p0, 'tester', 'EN')", Token);
            // Both cost types post to the same wage type. That is why the save test expects a
            // single payroll row of 350: the hotel approval of 300 plus the meal approval of 50.
            Sql("REPLACE INTO PHRTVCOSTYP (CostType, Description, Wagetype) VALUES ('T-HOTEL', 'Hotel', 'T-W100'), ('T-MEAL', 'Meal', 'T-W100')");
            // Valuation A and Overwrite X are the values the payroll test expects back in Flag and
            // Overwrite.
            Sql("REPLACE INTO PHRPYCU0300 (WageTypeDefinition, Valuation, Overwrite) VALUES ('T-W100', 'A', 'X')");
        }

        private static void Sql(string sql, params object[] values)
        {
            string error = string.Empty;
            DbParameter[] returnValues = new DbParameter[0];
            DbParameter[] param = values.Select((v, i) => new DbParameter { Name = "@p" + i, Value = v }).ToArray();
            ((DatabaseBase)DatabaseFactory.Create()).Database.ExecuteToDictionary(param, ref returnValues, sql, ref error);
            Assert.Equal(string.Empty, error);
        }

        /// <summary>
        /// Reads every row of one employee with no ORDER BY, so the sequence assertions take rows
        /// in the order the server returns them.
        /// </summary>
        private static List<Dictionary<string, object>> Rows(string table, string employeeId)
        {
            var whereClauses = new List<WhereClause> { new WhereClause { FieldName = "EmployeeID", Operator = WhereClauseOperator.Equal, TargetValue = employeeId } };
            return DatabaseFactory.Create().GetData(table, whereClauses).ToList();
        }

        private static void NewEmployee(string employeeId, bool withOrgAssignment)
        {
            // Clearing all seven tables lets any test run again on a database that an earlier run
            // left filled.
            foreach (string table in new[] { "PHRPA0003", "PHRPA0062", "PHRPA0063", "PHRPA0064", "PHRPA0065", "PHRPA0005", "PHRPA0019" })
            {
                Sql("DELETE FROM " + table + " WHERE EmployeeID = @p0", employeeId);
            }
            if (withOrgAssignment)
            {
                // The org assignment spans the year of the travel dates Save uses. Without it, the
                // no-org test expects the save to be refused.
                Sql("INSERT INTO PHRPA0003 (EmployeeID, StartDate, EndDate, OrgUnit) VALUES (@p0, '20260101', '20261231', 'FIN')", employeeId);
            }
        }

        /// <summary>
        /// Like Program's Row, but takes the HeaderSequence and object values, so a test can pass a
        /// decimal such as 50m instead of a string.
        /// </summary>
        private static Dictionary<string, object> Row(string employeeId, string headerSeq, params object[] pairs)
        {
            var row = new Dictionary<string, object> { { "EmployeeID", employeeId }, { "HeaderSequence", headerSeq },
                { "CreateBy", "" }, { "CreateDate", "" }, { "ChangeBy", "" }, { "ChangeDate", "" } };
            for (int i = 0; i < pairs.Length; i += 2)
            {
                row[(string)pairs[i]] = pairs[i + 1];
            }
            return row;
        }

        /// <summary>
        /// An empty headerSeq asks for a new travel, and 1 re-saves the first one. approval goes
        /// into the hotel cost so a test can pass a non-number, while the meal approval stays the
        /// decimal 50m.
        /// </summary>
        private SolreraMessage Save(string employeeId, string headerSeq, string reason, bool simulate, string approval = "300", params string[] cities)
        {
            var header = new[] { Row(employeeId, headerSeq, "StartDate", "20260301", "EndDate", "20260303", "TravelReason", reason) };
            // One route row per city, numbered from 1. For example, Bandung and Surabaya become
            // Sequences 1 and 2.
            var route = cities.Select((c, i) => Row(employeeId, headerSeq, "Sequence", (i + 1).ToString(), "DepartureDate", "20260301", "FromCity", "Jakarta", "ToCity", c)).ToList();
            var accomodation = new[] { Row(employeeId, headerSeq, "Sequence", "1", "CheckInDate", "20260301", "CheckOutDate", "20260303", "Hotel", "Grand") };
            var cost = new[]
            {
                Row(employeeId, headerSeq, "Sequence", "1", "CostType", "T-HOTEL", "StartDate", "20260301", "EndDate", "20260303", "Number", "2", "Currency", "IDR",
                    "AmountPlan", "400", "AmountSettlement", "", "AmountApproval", approval),
                Row(employeeId, headerSeq, "Sequence", "2", "CostType", "T-MEAL", "StartDate", "20260301", "EndDate", "20260303", "Number", "3", "Currency", "IDR",
                    "AmountPlan", "60", "AmountSettlement", "55", "AmountApproval", 50m)
            };
            var errorMessage = new SolreraMessage();
            travel.SaveTravelMaintenance(DatabaseFactory.Create(), header, route, accomodation, cost, true, simulate, Token, ref errorMessage);
            return errorMessage;
        }

        /// <summary>
        /// Always addresses HeaderSequence 1, the first travel the employee was given.
        /// </summary>
        private SolreraMessage Delete(string employeeId, bool simulate)
        {
            var header = new[] { Row(employeeId, "1", "StartDate", "20260301", "EndDate", "20260303") };
            var errorMessage = new SolreraMessage();
            travel.DeleteTravelMaintenance(DatabaseFactory.Create(), header, true, simulate, Token, ref errorMessage);
            return errorMessage;
        }

        [Fact]
        public void SaveTravelMaintenanceSavesTheTravelItsAttendanceAndPayroll()
        {
            NewEmployee("T-SAVE", true);

            Assert.Equal(MessageType.None, Save("T-SAVE", "", "Audit", false, "300", "Bandung", "Surabaya").type);

            var header = Assert.Single(Rows("PHRPA0062", "T-SAVE"));
            // The values are compared as objects, so this passes only when the driver returns
            // HeaderSequence as an Int32.
            Assert.Equal(1, header["HeaderSequence"]);
            Assert.Equal("tester", header["CreateBy"]);
            Assert.Equal(new[] { "Bandung", "Surabaya" }, Rows("PHRPA0063", "T-SAVE").Select(r => r["ToCity"].ToString()));
            Assert.Equal(1, Assert.Single(Rows("PHRPA0064", "T-SAVE"))["HeaderSequence"]);
            Assert.Equal(2, Rows("PHRPA0065", "T-SAVE").Count(r => r["HeaderSequence"].Equals(1)));
            // One attendance row per day from start date to end date, both ends included: three
            // rows for a three-day trip.
            Assert.Equal(new[] { "20260301", "20260302", "20260303" }, Rows("PHRPA0019", "T-SAVE").Select(r => r["StartDate"].ToString()));
            var payroll = Assert.Single(Rows("PHRPA0005", "T-SAVE"));
            Assert.Equal("T-W100", payroll["WageType"]);
            // 350m is compared as a decimal, so Amount must come back as a decimal: 300 from the
            // hotel plus 50 from the meal.
            Assert.Equal(350m, payroll["Amount"]);
        }

        [Fact]
        public void SaveTravelMaintenanceNumbersNewTravelsAndUpdatesOrDeletesDetailRowsBySequence()
        {
            NewEmployee("T-RESAVE", true);
            Save("T-RESAVE", "", "Audit", false, "300", "Bandung", "Surabaya");

            // A blank HeaderSequence takes the next number, 2, while 1 re-saves the first travel.
            Assert.Equal(MessageType.None, Save("T-RESAVE", "", "Second", false, "300", "Medan").type);
            Assert.Equal(MessageType.None, Save("T-RESAVE", "1", "Audit again", false, "300", "Bogor").type);

            Assert.Equal(new[] { "1:Audit again", "2:Second" }, Rows("PHRPA0062", "T-RESAVE").Select(r => r["HeaderSequence"] + ":" + r["TravelReason"]));
            // Re-saving travel 1 with only Bogor at Sequence 1 is expected to delete Surabaya at
            // Sequence 2 rather than keep it.
            Assert.Equal(new[] { "1:1:Bogor", "2:1:Medan" }, Rows("PHRPA0063", "T-RESAVE").Select(r => r["HeaderSequence"] + ":" + r["Sequence"] + ":" + r["ToCity"]));

            UserData user = UserData.GetByToken(Token);
            var route = new[] { Row("T-RESAVE", "1", "Sequence", "2", "DepartureDate", "20260302", "FromCity", "Bogor", "ToCity", "Depok") };
            // CRUDTravelRoute is expected to replace travel 1's routes with the given list: Bogor
            // at Sequence 1 goes, Depok at Sequence 2 appears, and travel 2 is untouched.
            travel.CRUDTravelRoute(DatabaseFactory.Create(), "T-RESAVE", "1", route, user);
            Assert.Equal(new[] { "1:2:Depok", "2:1:Medan" }, Rows("PHRPA0063", "T-RESAVE").Select(r => r["HeaderSequence"] + ":" + r["Sequence"] + ":" + r["ToCity"]));
            // An empty list is expected to remove every route of travel 1.
            travel.CRUDTravelRoute(DatabaseFactory.Create(), "T-RESAVE", "1", new Dictionary<string, object>[0], user);
            Assert.Equal(new[] { "2:1:Medan" }, Rows("PHRPA0063", "T-RESAVE").Select(r => r["HeaderSequence"] + ":" + r["Sequence"] + ":" + r["ToCity"]));
        }

        [Fact]
        public void SaveTravelMaintenanceWithoutOrgAssignmentGivesTR001AndSavesNothing()
        {
            NewEmployee("T-NOORG", false);

            // Expected to come back as an Error with the TR001 text and to write no header.
            SolreraMessage errorMessage = Save("T-NOORG", "", "Audit", false, "300", "Bandung");

            Assert.Equal(MessageType.Error, errorMessage.type);
            Assert.Equal("The employee has no org assignment at the start date of the travel.", errorMessage.text);
            Assert.Empty(Rows("PHRPA0062", "T-NOORG"));
        }

        [Fact]
        public void SimulateRollsBackTheSaveAndTheDelete()
        {
            NewEmployee("T-SIM", true);

            // Simulate must report success yet leave the header, route, attendance and payroll
            // tables empty.
            Assert.Equal(MessageType.None, Save("T-SIM", "", "Audit", true, "300", "Bandung").type);
            Assert.Empty(Rows("PHRPA0062", "T-SIM"));
            Assert.Empty(Rows("PHRPA0063", "T-SIM"));
            Assert.Empty(Rows("PHRPA0019", "T-SIM"));
            Assert.Empty(Rows("PHRPA0005", "T-SIM"));

            Save("T-SIM", "", "Audit", false, "300", "Bandung");
            // A simulated delete of the real save leaves the header and its three attendance days
            // in place.
            Assert.Equal(MessageType.None, Delete("T-SIM", true).type);
            Assert.Single(Rows("PHRPA0062", "T-SIM"));
            Assert.Equal(3, Rows("PHRPA0019", "T-SIM").Count);
        }

        [Fact]
        public void SaveTravelMaintenanceFailureComesBackInErrorMessageAndSavesNoTravel()
        {
            NewEmployee("T-FAIL", true);

            // The non-numeric approval abc is expected to fail the save with a message naming that
            // value. No header or attendance rows may remain, so earlier writes of the same save
            // must be undone.
            SolreraMessage errorMessage = Save("T-FAIL", "", "Audit", false, "abc", "Bandung");

            Assert.Equal(MessageType.Error, errorMessage.type);
            Assert.Contains("abc", errorMessage.text);
            Assert.Empty(Rows("PHRPA0062", "T-FAIL"));
            Assert.Empty(Rows("PHRPA0019", "T-FAIL"));
        }

        [Fact]
        public void DeleteTravelMaintenanceRemovesTheTravelAndItsAttendance()
        {
            NewEmployee("T-DEL", true);
            Save("T-DEL", "", "Audit", false, "300", "Bandung");

            Assert.Equal(MessageType.None, Delete("T-DEL", false).type);

            foreach (string table in new[] { "PHRPA0062", "PHRPA0063", "PHRPA0064", "PHRPA0065", "PHRPA0019" })
            {
                Assert.Empty(Rows(table, "T-DEL"));
            }
        }

        [Fact]
        public void GetCalculatedCostTravelSumsAndBalancesPerCurrency()
        {
            // Worked numbers for IDR: plan 400 + 60 = 460, settlement empty + 55 = 55, approval
            // 300 + 50 = 350. Then BalanceSettlement is 460 - 55 = 405 and BalanceApproval is 460
            // - 350 = 110; the empty settlement counts as zero. No database is used.
            var cost = new List<Dictionary<string, object>>
            {
                new Dictionary<string, object> { { "Currency", "IDR" }, { "AmountPlan", "400" }, { "AmountSettlement", "" }, { "AmountApproval", "300" } },
                new Dictionary<string, object> { { "Currency", "USD" }, { "AmountPlan", "20" }, { "AmountSettlement", "15" }, { "AmountApproval", "10" } },
                new Dictionary<string, object> { { "Currency", "IDR" }, { "AmountPlan", "60" }, { "AmountSettlement", "55" }, { "AmountApproval", "50" } }
            };

            var summary = (List<Dictionary<string, object>>)travel.GetCalculatedCostTravel(cost).data;

            // Currencies are expected in order of first appearance.
            Assert.Equal(new[] { "IDR", "USD" }, summary.Select(s => s["Currency"]));
            Assert.Equal(new object[] { 460m, 55m, 350m, 405m, 110m },
                new[] { "TotalPlan", "TotalSettlement", "TotalApproval", "BalanceSettlement", "BalanceApproval" }.Select(k => summary[0][k]));
        }

        [Fact]
        public void SaveTravelToPayrollWritesOneEntryAndUpdatesItWhenPostedAgain()
        {
            NewEmployee("T-PAY", false);

            travel.SaveTravelToPayroll("T-PAY", "T-W100", "20260301", "20260303", "100", "tester", Token);
            // Posting the same employee, wage type and dates again is expected to update the one
            // entry to 250 rather than add a second.
            travel.SaveTravelToPayroll("T-PAY", "T-W100", "20260301", "20260303", "250", "tester", Token);

            var payroll = Assert.Single(Rows("PHRPA0005", "T-PAY"));
            Assert.Equal(new object[] { 250m, "A", "X", "Generate from Travel" }, new[] { "Amount", "Flag", "Overwrite", "Notes" }.Select(k => payroll[k]));
            // A non-numeric amount comes back as a returned string mentioning Amount, not as an
            // exception.
            Assert.Contains("Amount", travel.SaveTravelToPayroll("T-PAY", "T-W100", "20260301", "20260303", "abc", "tester", Token));
        }

        [Fact]
        public void SaveTravelToAttendanceRecordsEachDayOnceWithTheTravelAttendanceType()
        {
            NewEmployee("T-ATT", false);

            // The range crosses a month end and covers three days.
            travel.SaveTravelToAttendance("T-ATT", "20260228", "20260302", "tester", "Audit");
            // Recording the same range again returns A and still leaves three rows, one per day.
            Assert.Equal("A", travel.SaveTravelToAttendance("T-ATT", "20260228", "20260302", "tester", "Audit"));

            var days = Rows("PHRPA0019", "T-ATT");
            Assert.Equal(new[] { "20260228", "20260301", "20260302" }, days.Select(r => r["StartDate"].ToString()));
            // Each row covers a single day, with EndDate equal to StartDate and attendance type
            // TRV.
            Assert.All(days, r => Assert.Equal(new object[] { r["StartDate"], "TRV" }, new[] { r["EndDate"], r["AttendanceType"] }));
            // An over-long employee id is expected to throw rather than return a value.
            Assert.ThrowsAny<System.Exception>(() => travel.SaveTravelToAttendance("T-ATT-TOO-LONG-EMPLOYEE", "20260301", "20260301", "tester", "Audit"));
        }
    }
}
