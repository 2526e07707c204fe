/*
 * Declares the travel-maintenance contract: saving and deleting travel headers together with their
 * route, accommodation and cost rows, plus helpers for attendance, header sequences, cost
 * calculation and payroll entries. Rows are passed as sequences of string-keyed dictionaries, and
 * most members take an IDatabase first, so the caller supplies the connection.
 */
using System.Collections.Generic;
using SoldeVex.PriveBex.Core.Application.Message;
using SoldeVex.PriveBex.Data.Access;
using SoldeVex.PriveBex.Data.Core;

namespace SoldeVex.PriveBex.Business.TR
{
    public interface ITravelManagement
    {
        /// <summary>
        /// Since the method returns void, any error comes back through the ref message; C# requires
        /// that argument to be assigned before the call.
        /// </summary>
        void SaveTravelMaintenance(IDatabase db, IEnumerable<Dictionary<string, object>> header, IEnumerable<Dictionary<string, object>> route, IEnumerable<Dictionary<string, object>> accomodation, IEnumerable<Dictionary<string, object>> cost, bool forceAction, bool simulate, string Token, ref SolreraMessage errorMessage);
        /// <summary>
        /// Takes only header rows, with the same force, simulate and token flags as the save.
        /// </summary>
        void DeleteTravelMaintenance(IDatabase db, IEnumerable<Dictionary<string,object>> header, bool forceAction, bool simulate, string Token, ref SolreraMessage errorMessage);
        void DeleteTravel(IDatabase db, string EmployeeID, string HeaderSeq);
        void DeleteAttendance(IDatabase db, IEnumerable<Dictionary<string, object>> header);
        SolreraResult CheckRelatedMD(IDatabase db, string EmployeeID, UserData user, string StartDate);
        string SubmitTravelHeader(IDatabase db, IEnumerable<Dictionary<string, object>> data, UserData user);
        string GetMaxHeaderSequence(IDatabase db, string EmployeeID);
        /// <summary>
        /// Its signature matches the route, accommodation and cost variants except for the extra
        /// table name.
        /// </summary>
        void CRUDTravelDetail(IDatabase db, string EmployeeID, string HeaderSeq, string tableName, IEnumerable<Dictionary<string, object>> detail, UserData user);
        void CRUDTravelRoute(IDatabase db, string EmployeeID, string HeaderSeq, IEnumerable<Dictionary<string, object>> route, UserData user);
        void CRUDTravelAccomodation(IDatabase db, string EmployeeID, string HeaderSeq, IEnumerable<Dictionary<string, object>> accomodation, UserData user);
        void CRUDTravelCost(IDatabase db, string EmployeeID, string HeaderSeq, IEnumerable<Dictionary<string, object>> cost, UserData user);
        /// <summary>
        /// Has no database parameter and takes a List rather than an IEnumerable.
        /// </summary>
        SolreraResult GetCalculatedCostTravel(List<Dictionary<string, object>> Cost);

        /// <summary>
        /// Takes every value, including the amount and the dates, as a string, and returns a string
        /// result to the caller: empty, or the message of the failure. Given callerDb, the entry is
        /// saved within the caller's transaction.
        /// </summary>
        string SaveTravelToPayroll(string EmployeeID, string WageType, string startdate, string enddate, string amount, string user, string token, IDatabase callerDb = null);
    }
}
