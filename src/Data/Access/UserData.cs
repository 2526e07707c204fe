namespace SoldeVex.PriveBex.Data.Access
{
    using System.Collections.Generic;
    using System.Linq;
    using SoldeVex.PriveBex.Data.Core;

    /// <summary>
    /// The signed-in user that a token names. The tokens come from the user table PCMUSER, which
    /// stands in for the product's sign-in service.
    /// </summary>
    public class UserData
    {
        public string UserName { get; set; }
        public string LangId { get; set; }
        public string Token { get; set; }

        /// <summary>
        /// The user of the token, or null when no user has it.
        /// </summary>
        public static UserData GetByToken(string token)
        {
            var whereClauses = new List<WhereClause>();
            whereClauses.Add(new WhereClause { FieldName = "Token", Operator = WhereClauseOperator.Equal, TargetValue = token });
            Dictionary<string, object> row = DatabaseFactory.Create().GetData("PCMUSER", whereClauses).FirstOrDefault();
            if (row == null)
            {
                return null;
            }
            return new UserData { UserName = row["UserName"].ToString(), LangId = row["LangId"].ToString(), Token = token };
        }
    }
}
