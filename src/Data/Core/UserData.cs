using System.Collections.Generic;
using System.Linq;
using SoldeVex.PriveBex.Data.Access;

namespace SoldeVex.PriveBex.Data.Core
{
    /// <summary>
    /// The user signed in with a token, as the sign-in service records it in SUSERSESSION (Token, UserName).
    /// </summary>
    public class UserData
    {
        public string UserName { get; set; }

        /// <summary>
        /// The user whose sign-in token it is; null for an unknown token.
        /// </summary>
        public static UserData GetByToken(string token)
        {
            Dictionary<string, object> session = DatabaseFactory.Create()
                .GetData("SUSERSESSION", new List<WhereClause> { WhereClause.Equal("Token", token) })
                .FirstOrDefault();
            return session == null ? null : new UserData { UserName = session["UserName"].ToString() };
        }
    }
}
