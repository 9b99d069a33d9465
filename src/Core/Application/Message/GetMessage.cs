using System.Collections.Generic;
using System.Linq;
using SoldeVex.PriveBex.Data.Access;

namespace SoldeVex.PriveBex.Core.Application.Message
{
    /// <summary>
    /// The product's messages, from SMESSAGE (MessageCode, Language, MessageText).
    /// </summary>
    public static class GetMessage
    {
        /// <summary>
        /// The text of the message code in the language, with param in its placeholder {0}; "" for an unknown code.
        /// </summary>
        public static ApplicationMessage GetMessageWithParam(string code, string language, string param)
        {
            List<WhereClause> wheres = new List<WhereClause> { WhereClause.Equal("MessageCode", code), WhereClause.Equal("Language", language) };
            Dictionary<string, object> message = DatabaseFactory.Create().GetData("SMESSAGE", wheres).FirstOrDefault();
            return new ApplicationMessage { text = message == null ? string.Empty : message["MessageText"].ToString().Replace("{0}", param) };
        }
    }

    public class ApplicationMessage
    {
        public string text { get; set; }
    }
}
