using System;
using System.Collections.Generic;
using System.Linq;
using SoldeVex.PriveBex.Core.Util;
using SoldeVex.PriveBex.Data.Access;
using SoldeVex.PriveBex.Data.Core;
using SoldeVex.PriveBex.Data.Element;

namespace SoldeVex.PriveBex.Business.AuthorizationObject
{
    public class GetData
    {
        private static readonly GetData instance = new GetData();

        public static GetData Instance
        {
            get { return instance; }
        }

        /// <summary>
        /// The rows of table store (narrowed by filter, read as where-clauses) as strings, when one of the token user's
        /// roles (SUSERROLE) is granted the authorization object (PCUSTROLE.Menu); none otherwise.
        /// </summary>
        public IEnumerable<Dictionary<string, string>> GetStoreAuth(string store, string filter, string authObject, string token)
        {
            IDatabase database = DatabaseFactory.Create();
            UserData user = UserData.GetByToken(token);
            if (user == null)
                return new List<Dictionary<string, string>>();

            List<string> roles = database.GetData("SUSERROLE", new List<WhereClause> { WhereClause.Equal("UserName", user.UserName) })
                .Select(role => role["RoleId"].ToString()).ToList();
            bool granted = database.GetData("PCUSTROLE", new List<WhereClause> { WhereClause.Equal("Menu", authObject) })
                .Any(grant => roles.Contains(grant["RoleId"].ToString()));
            if (!granted)
                return new List<Dictionary<string, string>>();

            return database.GetData(store, DictionaryData.Instance.GetWhereClauseByString(filter ?? string.Empty))
                .Select(row => row.ToDictionary(field => field.Key, field => Convert.ToString(field.Value), StringComparer.OrdinalIgnoreCase))
                .ToList();
        }
    }

    public class AuthObject
    {
        /// <summary>
        /// One row whose "EmployeeID" lists the employees valid today (PHRPA0002) of the companies the token user may see,
        /// each quoted and followed by ", "; an empty list where there are none.
        /// </summary>
        public List<Dictionary<string, object>> ListEmpIDAuth(string authObject, string token)
        {
            IDatabase database = DatabaseFactory.Create();
            string today = DateConverter.Instance.DatetimeToDateStrDB8(DateTime.Now);
            List<string> employees = new List<string>();
            foreach (Dictionary<string, string> company in GetData.Instance.GetStoreAuth("PCMEPCOMPID", "", authObject, token))
            {
                List<WhereClause> wheres = new List<WhereClause> { WhereClause.Equal("CompanyID", company["CompanyID"]) };
                wheres.AddRange(WhereClause.ValidOn(today));
                employees.AddRange(database.GetData("PHRPA0002", wheres).Select(employee => employee["EmployeeID"].ToString()));
            }

            List<Dictionary<string, object>> result = new List<Dictionary<string, object>>();
            if (employees.Count > 0)
            {
                string list = string.Concat(employees.Distinct().Select(id => "'" + id.Replace("'", "''") + "', "));
                result.Add(new Dictionary<string, object> { { "EmployeeID", list } });
            }
            return result;
        }
    }
}
