/*
 * Runs the travel module from start to finish against the configured database and prints what each
 * step leaves behind. Main saves two travel requests for employee E1001 and costs the first one
 * with GetCalculatedCostTravel. It then prints that travel's attendance and payroll rows, tries a
 * save for E2002 and prints the message it gets back, and finally deletes travel 1 and prints the
 * headers and attendance again. Save builds one header, route and accommodation row and two cost
 * rows through Row. Every Save, Read and delete call opens its own database through
 * DatabaseFactory.Create, so no transaction spans two steps.
 */
namespace TravelExample
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using SoldeVex.PriveBex.Business.TR;
    using SoldeVex.PriveBex.Core.Application.Message;
    using SoldeVex.PriveBex.Data.Access;
    using SoldeVex.PriveBex.Data.Core;

    /// <summary>
    /// A caller of the travel module: saves, costs and deletes travel requests of the sample data in
    /// example/sample.sql and prints what the database holds after each step.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Passed on every save and delete. UserData.GetByToken resolves tokens by looking them up
        /// in the PCMUSER table.
        /// </summary>
        private const string Token = "tok-example";
        /// <summary>
        /// One module instance is shared by every call in Main.
        /// </summary>
        private static readonly TravelManagement travel = new TravelManagement();

        public static void Main()
        {
            Save("E1001", "20260310", "20260312", "Audit Surabaya", "Surabaya");
            Print("Travels of E1001 after the first save", Read("PHRPA0062", "E1001"), "HeaderSequence", "StartDate", "EndDate", "TravelReason");
            Save("E1001", "20260420", "20260421", "Training Medan", "Medan");
            Print("Travels of E1001 after the second save", Read("PHRPA0062", "E1001"), "HeaderSequence", "StartDate", "EndDate", "TravelReason");

            // Read returns every cost row of E1001. Comparing HeaderSequence through ToString
            // picks out travel 1 whether the driver hands the column back as a number or as a
            // string.
            var cost = Read("PHRPA0065", "E1001").Where(r => r["HeaderSequence"].ToString() == "1").ToList();
            // The result's data is typed object, so the summary list is recovered by a cast. The
            // cast throws InvalidCastException if data holds any other type.
            var summary = (List<Dictionary<string, object>>)travel.GetCalculatedCostTravel(cost).data;
            Print("Cost summary of travel 1", summary, "Currency", "TotalPlan", "TotalSettlement", "TotalApproval", "BalanceSettlement", "BalanceApproval");
            Print("Attendance days", Read("PHRPA0019", "E1001"), "StartDate", "EndDate", "AttendanceType", "Notes");
            Print("Payroll entries", Read("PHRPA0005", "E1001"), "WageType", "StartDate", "EndDate", "Amount", "Flag", "Overwrite", "Notes");

            SolreraMessage message = Save("E2002", "20260310", "20260311", "Visit", "Bandung");
            Console.WriteLine("Save for E2002, who has no org assignment: " + message.type + ": " + message.text);

            var errorMessage = new SolreraMessage();
            var header = Read("PHRPA0062", "E1001").Where(r => r["HeaderSequence"].ToString() == "1");
            // header is a lazy filter over the list Read already fetched, so the filter is
            // evaluated inside the delete. The false sits in the position the tests use for
            // simulate, so the delete is kept.
            travel.DeleteTravelMaintenance(DatabaseFactory.Create(), header, true, false, Token, ref errorMessage);
            Print("Travels of E1001 after deleting travel 1", Read("PHRPA0062", "E1001"), "HeaderSequence", "StartDate", "EndDate", "TravelReason");
            Print("Attendance days after deleting travel 1", Read("PHRPA0019", "E1001"), "StartDate", "EndDate", "AttendanceType", "Notes");
        }

        private static SolreraMessage Save(string employeeId, string startDate, string endDate, string reason, string city)
        {
            var header = new[] { Row(employeeId, "StartDate", startDate, "EndDate", endDate, "TravelReason", reason) };
            var route = new[] { Row(employeeId, "Sequence", "1", "DepartureDate", startDate, "FromCity", "Jakarta", "ToCity", city) };
            var accomodation = new[] { Row(employeeId, "Sequence", "1", "CheckInDate", startDate, "CheckOutDate", endDate, "Hotel", "Hotel " + city) };
            var cost = new[]
            {
                Row(employeeId, "Sequence", "1", "CostType", "HOTEL", "StartDate", startDate, "EndDate", endDate, "Number", "2", "Currency", "IDR",
                    "AmountPlan", "1500000", "AmountSettlement", "", "AmountApproval", "1200000"),
                Row(employeeId, "Sequence", "2", "CostType", "MEAL", "StartDate", startDate, "EndDate", endDate, "Number", "3", "Currency", "USD",
                    "AmountPlan", "90", "AmountSettlement", "75", "AmountApproval", "80")
            };
            // A new message has type None, the enum's first value, and null text. It changes only
            // if the module fills it in, which is how Main tells success from failure for E2002.
            var errorMessage = new SolreraMessage();
            travel.SaveTravelMaintenance(DatabaseFactory.Create(), header, route, accomodation, cost, true, false, Token, ref errorMessage);
            return errorMessage;
        }

        /// <summary>
        /// Starts from EmployeeID, an empty HeaderSequence and empty audit fields, then reads pairs
        /// as name, value, name, value. A later name overwrites a default, and an odd number of
        /// pairs throws IndexOutOfRangeException at pairs[i + 1]. For example, Row("E1001",
        /// "Sequence", "1") gives the six defaults plus Sequence = "1".
        /// </summary>
        private static Dictionary<string, object> Row(string employeeId, params string[] pairs)
        {
            var row = new Dictionary<string, object> { { "EmployeeID", employeeId }, { "HeaderSequence", "" },
                { "CreateBy", "" }, { "CreateDate", "" }, { "ChangeBy", "" }, { "ChangeDate", "" } };
            for (int i = 0; i < pairs.Length; i += 2)
            {
                row[pairs[i]] = pairs[i + 1];
            }
            return row;
        }

        private static List<Dictionary<string, object>> Read(string tableName, string employeeId)
        {
            var whereClauses = new List<WhereClause> { new WhereClause { FieldName = "EmployeeID", Operator = WhereClauseOperator.Equal, TargetValue = employeeId } };
            return DatabaseFactory.Create().GetData(tableName, whereClauses).ToList();
        }

        private static void Print(string title, List<Dictionary<string, object>> rows, params string[] columns)
        {
            Console.WriteLine(title + ":");
            foreach (Dictionary<string, object> row in rows)
            {
                // row[c] throws KeyNotFoundException when a listed column is not in the row, so
                // the column names must match the table's names exactly.
                Console.WriteLine("  " + string.Join(", ", columns.Select(c => c + "=" + row[c])));
            }
        }
    }
}
