/*
 * Message and result types that report outcomes, plus a lookup of message text by id and language
 * in PCMMESSAGE. Get filters on MessageID and LangId, takes the first match, and falls back to an
 * Error message whose text is the id itself.
 */
namespace SoldeVex.PriveBex.Core.Application.Message
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using SoldeVex.PriveBex.Data.Access;
    using SoldeVex.PriveBex.Data.Core;

    public enum MessageType
    {
        /// <summary>
        /// This is the first value, so it is the type of any SolreraMessage whose type was never
        /// set.
        /// </summary>
        None,
        Error
    }

    public class SolreraMessage
    {
        public MessageType type { get; set; }
        public string text { get; set; }
    }

    /// <summary>
    /// data is typed object, so callers must cast it to the shape the producing method returns.
    /// </summary>
    public class SolreraResult
    {
        public bool success { get; set; }
        public SolreraMessage message { get; set; }
        public object data { get; set; }
    }

    public static class GetMessage
    {
        /// <summary>
        /// Reads a message in the given language from the message table PCMMESSAGE.
        /// </summary>
        public static SolreraMessage Get(string id, string langId)
        {
            var whereClauses = new List<WhereClause>();
            whereClauses.Add(new WhereClause { FieldName = "MessageID", Operator = WhereClauseOperator.Equal, TargetValue = id });
            whereClauses.Add(new WhereClause { FieldName = "LangId", Operator = WhereClauseOperator.Equal, TargetValue = langId });
            Dictionary<string, object> row = DatabaseFactory.Create().GetData("PCMMESSAGE", whereClauses).FirstOrDefault();
            if (row == null)
            {
                return new SolreraMessage { type = MessageType.Error, text = id };
            }
            // Enum.Parse is case-sensitive here, so a MessageType cell other than None, Error or a
            // number throws ArgumentException.
            return new SolreraMessage
            {
                type = (MessageType)Enum.Parse(typeof(MessageType), row["MessageType"].ToString()),
                text = row["MessageText"].ToString()
            };
        }
    }
}
