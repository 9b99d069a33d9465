/*
 * Supplies data-set loaders that each take one delimited parameter string, split it into
 * positional values, run database queries and return rows as dictionaries keyed by column name.
 * The mass-user method builds candidate accounts for active employees without a login: it picks a
 * password source, keeps employees the caller is authorized for, attaches roles, profiles and
 * passwords, filters by company and drops user names already in SUSER for the requested user type.
 * The next two methods each run one lookup, and the scheduler method lists employees born in a
 * requested month. Caller-supplied strings spliced into SQL text have single quotes doubled.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Text;
using SoldeVex.PriveBex.Business.AuthorizationObject;
using SoldeVex.PriveBex.Core.MailUtility;
using SoldeVex.PriveBex.Core.Util;
using SoldeVex.PriveBex.Data.Access;
using SoldeVex.PriveBex.Data.Core;
using SoldeVex.PriveBex.Data.Element;
using System.IO;
using SoldeVex.PriveBex.Business.WorkFlow;

namespace SoldeVex.PriveBex.Implementation.Data.Element
{
    public partial class LoadDataSet
    {
        #region Methods

        /// <summary>
        /// Positional values after splitting on commas: [0] password pattern code, [1] company ID
        /// or empty, [2] fixed password used with code "0002", [3] user type, [4] and [5] passed to
        /// the authorization lookups, with [5] also the token that resolves the acting user. Fewer
        /// than six values makes indexing throw. When the authorization lookup returns no rows, the
        /// result is an empty list.
        /// </summary>
        public IEnumerable<Dictionary<string, object>> PDSGENERATEMASSUSERNOUSERTYPE(string _params)
        {
            IDatabase db;
            db = DatabaseFactory.Create();
            List<WhereClause> clauses = new List<WhereClause>();
            // Table lookups go through db, while raw SQL text is run through dbAccess, which is
            // built from the "SolreraDataAccess" configuration section.
            DataConfigSection configSection = ConfigurationManager.GetSection("SolreraDataAccess") as DataConfigSection;

            DbAccess dbAccess = new DbAccess(configSection.DatabaseType, configSection.Server, configSection.Database, configSection.User, configSection.Password);            
            StringBuilder strSQLBuilder = new StringBuilder();
            DbParameter[] _outputParameters = new DbParameter[]{};
            DbParameter[] paramStoreProc = new DbParameter[] { };
            // Eight-character current date, compared against the employees' validity windows in
            // the generated SQL.
            string currentdate = DateConverter.Instance.DatetimeToDateStrDB8(DateTime.Now);
            List<Dictionary<string, object>> output = new List<Dictionary<string, object>> ();
            List<Dictionary<string, object>> outputAuth = new List<Dictionary<string, object>>();
            List<Dictionary<string, object>> outputAuthFilterRoleId = new List<Dictionary<string, object>>();
            List<Dictionary<string, object>> outputCompany = new List<Dictionary<string, object>>();
            string roles = "";
            string[] splitParam  = _params.Split(',');
            UserData userData = UserData.GetByToken(splitParam[5]);
            string rquerypass = "";
            // Chooses the password source. "0001" yields the first eight characters of a new GUID,
            // "0002" yields the literal from [2], and any other code looks up a stored query in
            // PCMEPPASSPATT. With no matching row, FirstOrDefault returns null and the indexer
            // throws.
            if (splitParam[0] == "0001")
            {
                rquerypass = "select left(NEWID(),8) AS Password";
            }
            else if (splitParam[0] == "0002")
            {
                rquerypass = "SELECT '" + splitParam[2].Replace("'", "''") + "' AS Password";
            }
            else
            {
                clauses.Add(new WhereClause() { FieldName = "PasswordPattern", Operator = WhereClauseOperator.Equal, TargetValue = splitParam[0] });
                // The stored QueryString runs later once per employee, with @EmployeeID replaced
                // by the quoted employee ID, and must return a Password column.
                rquerypass = db.GetData("PCMEPPASSPATT", clauses).FirstOrDefault()["QueryString"].ToString();
            }
            
            // The clause list is reused for every lookup, so it is emptied before each new set of
            // filters.
            clauses.Clear();

            #region AuthObject
            AuthObject authObject = new AuthObject();
            // The first row's EmployeeID holds all authorized IDs as one string of single-quoted
            // values, which the Contains test further down relies on.
            outputAuth = authObject.ListEmpIDAuth(splitParam[4], splitParam[5]);
            if (outputAuth.Count() > 0)
            {
                // Role candidates are PCMEPGENPARAM rows for this user type, and Value2 is kept
                // only when it equals a RoleID visible in the store authorization. For example,
                // Value2 values R01, R02 and R03 with only R01 and R03 visible give roles
                // "R01,R03".
                clauses.Add(new WhereClause() { FieldName = "Parameter", Operator = WhereClauseOperator.Equal, TargetValue = "PCMEPUSERGENERATE_ROLEID" });
                clauses.Add(new WhereClause() { FieldName = "Value1", Operator = WhereClauseOperator.Equal, TargetValue = splitParam[3] });
                IEnumerable<Dictionary<string, object>> outputFilterRoleId = db.GetData("PCMEPGENPARAM", clauses);
                clauses.Clear();
                if (outputFilterRoleId.Count() > 0)
                {
                    // Counts kept values so that only the first one is written without a leading
                    // comma.
                    int i = 0;
                    var dic = GetData.Instance.GetStoreAuth("PCUSTROLEID", "", splitParam[4], splitParam[5]);
                    foreach (Dictionary<string, object> x in outputFilterRoleId)
                    {
                        List<Dictionary<string, string>> visibleStore = dic.AsParallel().Where(z => z["RoleID"].ToString() == x["Value2"].ToString()).ToList();
                        if (visibleStore.Count() > 0)
                        {
                            if (i == 0)
                            {
                                roles = x["Value2"].ToString();
                            }
                            else
                            {
                                roles = roles + "," + x["Value2"].ToString();
                            }
                            i++;
                        }
                    }
                }
                string IDList = outputAuth.FirstOrDefault()["EmployeeID"].ToString();
                IDList = IDList.Substring(0, IDList.Length - 2);
                // Builds one batch. A table variable first collects employee IDs already tied to a
                // user name. The outer query then returns employees with status '01', valid today
                // in both PHRPA0002 and PHRPA0001, joined to PHRPA0015 and absent from that table
                // variable. Each row uses the employee ID as UserName and carries the requested
                // user type, the role list, an empty hint, and Lock and Active set to '0'.
                strSQLBuilder.Append(" DECLARE @tbluser TABLE ");
                strSQLBuilder.Append(" (");
                strSQLBuilder.Append("   UserName VARCHAR(100) ,");
                strSQLBuilder.Append("   EmployeeID VARCHAR(100)");
                strSQLBuilder.Append(" );");
                strSQLBuilder.Append(" INSERT  INTO @tbluser ");
                strSQLBuilder.Append("   SELECT DISTINCT ");
                strSQLBuilder.Append("                   s.UserName ,");
                strSQLBuilder.Append("                   ug.EmployeeID");
                strSQLBuilder.Append("   FROM    dbo.SUSER AS s WITH ( NOLOCK )");
                strSQLBuilder.Append("           INNER JOIN dbo.SUSERGENERALDATA AS ug WITH ( NOLOCK ) ON s.UserName = ug.UserName");
                strSQLBuilder.Append("   WHERE   ");
                strSQLBuilder.Append("   ( ug.EmployeeID IS NOT NULL");
                strSQLBuilder.Append("                   AND ug.EmployeeID != '' ");
                strSQLBuilder.Append("               )");
                strSQLBuilder.Append("   SELECT  * from ( ");
                strSQLBuilder.Append("   SELECT  DISTINCT ");
                strSQLBuilder.Append("                   md1.FullName ,");
                strSQLBuilder.Append("                   md1.Picture ,");
                strSQLBuilder.Append("                   md2.EmployeeID ,");
                strSQLBuilder.Append("                   md2.EmployeeID AS UserName ,");
                strSQLBuilder.Append("                   md1.ExternalID,");
                strSQLBuilder.Append("                   md2.CompanyID ,");
                strSQLBuilder.Append("                   '" + splitParam[3].Replace("'", "''") + "' AS UserType ,");
                strSQLBuilder.Append("                   '" + roles.Replace("'", "''") + "' AS Roles ,");
                strSQLBuilder.Append("                   '' AS PasswordHint ,");
                strSQLBuilder.Append("                   '0' Lock ,");
                strSQLBuilder.Append("                   '0' AS Active");
                strSQLBuilder.Append(" FROM    dbo.PHRPA0002 AS md2 WITH ( NOLOCK )");
                strSQLBuilder.Append("                   INNER JOIN dbo.PHRPA0001 AS md1 WITH ( NOLOCK ) ON md2.EmployeeID = md1.EmployeeID");
                strSQLBuilder.Append("                   INNER JOIN dbo.PHRPA0015 AS md15 WITH ( NOLOCK ) ON md2.EmployeeID = md15.EmployeeID");
                strSQLBuilder.Append(" WHERE   md2.EmployeeStatus = '01'");
                // Dates are compared as strings, which orders correctly only because both sides
                // share the same fixed-width format.
                strSQLBuilder.Append("        AND md2.StartDate <= '" + currentdate + "'           ");
                strSQLBuilder.Append("        AND md2.EndDate >= '" + currentdate + "'           ");
                strSQLBuilder.Append("        AND md1.StartDate <= '" + currentdate + "'           ");
                strSQLBuilder.Append("        AND md1.EndDate >= '" + currentdate + "'           ");
                strSQLBuilder.Append("        AND md2.EmployeeID NOT IN ( SELECT EmployeeID           ");
                strSQLBuilder.Append("                                       FROM   @tbluser )           ");
                strSQLBuilder.Append("        AND md15.EmployeeID NOT IN ( SELECT EmployeeID           ");
                strSQLBuilder.Append("                                       FROM   @tbluser )           ");
                strSQLBuilder.Append("   ) as tbl ");

                var error = "";
                output = dbAccess.ExecuteToDictionary(_outputParameters, ref paramStoreProc, strSQLBuilder.ToString(), ref error);
                var profiles = "";
                clauses.Clear();
                // Profiles are gathered the same way as roles, matched against ProfileID in the
                // PCUSTPROFILEID store authorization.
                clauses.Add(new WhereClause() { FieldName = "Parameter", Operator = WhereClauseOperator.Equal, TargetValue = "PCMEPUSERGENERATE_PROFILEID" });
                clauses.Add(new WhereClause() { FieldName = "Value1", Operator = WhereClauseOperator.Equal, TargetValue = splitParam[3] });
                IEnumerable<Dictionary<string, object>> outputFilterProfileId = db.GetData("PCMEPGENPARAM", clauses);
                if (outputFilterProfileId.Count() > 0)
                {
                    int i = 0;
                    var dic = GetData.Instance.GetStoreAuth("PCUSTPROFILEID", "", splitParam[4], splitParam[5]);
                    if (dic.Count() > 0) 
                    {
                        foreach (Dictionary<string, object> x in outputFilterProfileId)
                        {
                            List<Dictionary<string, string>> visibleStore = dic.AsParallel().Where(z => z["ProfileID"].ToString() == x["Value2"].ToString()).ToList();

                            if (visibleStore.Count() > 0)
                            {
                                if (i == 0)
                                {
                                    profiles = x["Value2"].ToString();
                                }
                                else
                                {
                                    profiles = profiles + "," + x["Value2"].ToString();
                                }
                                i++;
                            }
                        }
                    }
                }
                // Only rows of active employees without a user reach this loop, and each one must
                // also appear in the authorized list.
                if (output.Count() > 0)
                {
                    foreach (Dictionary<string, object> item in output)
                    {
                        // Spaces are stripped from the authorized list. Each ID is then wrapped in
                        // quotes, with inner quotes doubled, so it matches a whole entry rather
                        // than part of a longer ID.
                        string authorizedEmpId = outputAuth.FirstOrDefault()["EmployeeID"].ToString().Replace(" ", "");
                        string outputAuthEmpID = item["EmployeeID"].ToString();
                        if (authorizedEmpId.Contains("'" + outputAuthEmpID.Replace("'", "''") + "'"))
                        {
                            // A stored pattern is run per employee with that employee's ID. The
                            // fixed queries are also re-run per row, so "0001" gives every
                            // employee a separate random password while "0002" gives all of them
                            // the same literal.
                            if (splitParam[0] != "0001" && splitParam[0] != "0002")
                            {
                                var passwordQuery = rquerypass.Replace("@EmployeeID", "'" + outputAuthEmpID.Replace("'", "''") + "'");
                                List<Dictionary<string, object>> passwordRows = dbAccess.ExecuteToDictionary(_outputParameters, ref paramStoreProc, passwordQuery, ref error);
                                var ModifiedPassword = passwordRows.FirstOrDefault()["Password"].ToString();
                                item.Add("Password", ModifiedPassword);
                            }
                            else
                            {
                                List<Dictionary<string, object>> checkstNamePass = dbAccess.ExecuteToDictionary(_outputParameters, ref paramStoreProc, rquerypass, ref error);
                                var ModifiedPassword = checkstNamePass.FirstOrDefault()["Password"].ToString();
                                item.Add("Password", ModifiedPassword);
                            }

                            // Every kept row gets the same profile list, plus the acting user's
                            // name as ChangeBy.
                            item.Add("Profile", profiles);
                            item.Add("ChangeBy", userData.UserName);
                            outputAuthFilterRoleId.Add(item);
                        }
                    }
                }
            }

            #endregion
            #region CompanyID
            if (outputAuthFilterRoleId.Count() > 0)
            {
                // With no company given, rows are kept whose CompanyID matches any company in the
                // PCMEPCOMPID store authorization. A company listed twice there adds its rows
                // twice. Otherwise rows must match [1] exactly.
                if (splitParam[1] == "")
                {
                    var dicStore = GetData.Instance.GetStoreAuth("PCMEPCOMPID", "", splitParam[4], splitParam[5]);
                    if (dicStore.Count() > 0)
                    {
                        foreach (Dictionary<string, string> s in dicStore)
                        {
                            List<Dictionary<string, object>> visibleStore = outputAuthFilterRoleId.AsParallel().Where(a => a["CompanyID"].ToString() == s["CompanyID"].ToString()).ToList();

                            if (visibleStore.Count() > 0)
                            {
                                outputCompany.AddRange(visibleStore);
                            }
                        }
                    }

                }
                else
                {
                    List<Dictionary<string, object>> visibleStore = outputAuthFilterRoleId.AsParallel().Where(a => a["CompanyID"].ToString() == splitParam[1]).ToList();
                    if (visibleStore.Count() > 0)
                    {
                        outputCompany.AddRange(visibleStore);
                    }
                }
            }
            #endregion		 
            #region remove existing user
            // Collects the company-filtered rows that have no SUSER match, and this list is what
            // the method returns.
            List<Dictionary<string, object>> outputExistingUser = new List<Dictionary<string, object>>();
            if (outputCompany.Count() > 0)
            {
                clauses.Clear();
                clauses.Add(new WhereClause() { FieldName = "UserType", Operator = WhereClauseOperator.Equal, TargetValue = splitParam[3] });
                // SUSER is read once, filtered by user type, and then matched in memory on
                // UserName and UserType. Because UserName was set to the employee ID, an employee
                // already holding that login for this type is left out.
                IEnumerable<Dictionary<string, object>> outputUser = db.GetData("SUSER", clauses);
                
                foreach (Dictionary<string, object> itemUser in outputCompany)
                {
                    IEnumerable<Dictionary<string, object>> outputExistUser = outputUser.Where(x => x["UserName"].ToString() == itemUser["UserName"].ToString() && x["UserType"].ToString() == itemUser["UserType"].ToString());
                    if (outputExistUser.Count() == 0)
                    {
                        outputExistingUser.Add(itemUser);
                    }
                }
            }
            return outputExistingUser;
            #endregion
        }

        /// <summary>
        /// Positional values: [0] employee ID, [1] start date, [2] end date, [3] absence type, [4]
        /// token. Returns a single row whose TotalAbsenceTaken is the "jumlah" column of the first
        /// row from GetTotalTaken, converted to an integer and then to a string.
        /// </summary>
        public List<Dictionary<string, object>> PDSGETQTEKEN(string _params)
        {
            List<Dictionary<string, object>> _return = new List<Dictionary<string, object>>();
            Dictionary<string, object> _obj = new Dictionary<string, object>();
            Dictionary<string, object> _dataEnt = new Dictionary<string, object>();
            Dictionary<string, object> _keyEnt = new Dictionary<string, object>();
            string[] splitParam = _params.Split(',');
            IDatabase db = DatabaseFactory.Create();
            UserData userData = UserData.GetByToken(splitParam[4]);
            _obj.Add("tableName", "PHRPA0018");
            _obj.Add("db", db);
            _keyEnt.Add("EmployeeID", splitParam[0]);
            _keyEnt.Add("StartDate", splitParam[1]);
            _keyEnt.Add("EndDate", splitParam[2]);
            _obj.Add("Token", splitParam[4]);
            _obj.Add("User", userData);
            _dataEnt.Add("StartDate", splitParam[1]);
            _dataEnt.Add("EndDate", splitParam[2]);
            _dataEnt.Add("s_date", splitParam[1]);
            _dataEnt.Add("e_date", splitParam[2]);
            _dataEnt.Add("AbsenceType", splitParam[3]);
            _dataEnt.Add("TotalAbsenceTaken", "0");
            _dataEnt.Add("Token", splitParam[4]);
            _obj.Add("dataEntity", _dataEnt);
            _obj.Add("keyEntity", _keyEnt);
            int TotalAbsenceTaken = 0;
            List<Dictionary<string, object>> dicTotalright = new List<Dictionary<string, object>> ();

             // Calls the stored procedure with employee and date range as N-prefixed literals,
             // with single quotes doubled.
             var strSQLJumlahCuti = string.Format(@"EXEC [dbo].[GetTotalTaken]" +
                        "@EmployeeID = N'" + splitParam[0].Replace("'", "''") + "'," +
                        "@StartDate = N'" + splitParam[1].Replace("'", "''") + "'," +
                        "@EndDate = N'" + splitParam[2].Replace("'", "''") + "'", "");
             string error = "";
             IEnumerable<Dictionary<string, object>> listOfResult = db.GetDataDictionaryByQuery(strSQLJumlahCuti, ref error);

             if (listOfResult.Count() > 0)
             {
                 dicTotalright = listOfResult.ToList();
             }
             // If the procedure returns no rows, the list stays empty and index 0 throws, so at
             // least one row is required.
             TotalAbsenceTaken = Convert.ToInt32(dicTotalright[0]["jumlah"]);
             Dictionary<string, object> ABS = new Dictionary<string, object>();
             ABS.Add("TotalAbsenceTaken", TotalAbsenceTaken.ToString());
             _return.Add(ABS);
             return _return;
        }

        /// <summary>
        /// Returns the PHRTVCOSTYP rows for the cost type in the first comma-separated value, or an
        /// empty list when none match.
        /// </summary>
        public List<Dictionary<string, object>> PDSTVCOSTNUMBER(string _params)
        {
            List<Dictionary<string, object>> _return = new List<Dictionary<string, object>>();
            IDatabase db = DatabaseFactory.Create();

            string error = "";
            string[] splitParam = _params.Split(',');
            var strSQLBuilder = "SELECT CostType, Wagetype, IsCountDay, CountDay FROM dbo.PHRTVCOSTYP WHERE CostType = '" + splitParam[0].Replace("'", "''") + "'";
            IEnumerable<Dictionary<string, object>> listOfResult = db.GetDataDictionaryByQuery(strSQLBuilder, ref error);
            if (listOfResult.Count() > 0)
            {
                _return = listOfResult.ToList();
            }
            return _return;
        }

        #region Scheduler Methods
        /// <summary>
        /// Values are separated by ']' and the month is taken from index 1. A one-digit month is
        /// padded, so "3" becomes "03" while "12" stays as given, matching the two-character Bulan
        /// column.
        /// </summary>
        public IEnumerable<Dictionary<string, object>> GetEmployeeBirthDays(string _params)
        {
            string[] splitParam = _params.Split(']');
            string Month = splitParam[1];
            if (Month.Length == 1)
            {
                Month = "0" + Month;
            }
            string error = string.Empty;
            StringBuilder strSQLBuilder = new StringBuilder();
            DataConfigSection configSection = ConfigurationManager.GetSection("SolreraDataAccess") as DataConfigSection;

            DbAccess dbAccess = new DbAccess(configSection.DatabaseType, configSection.Server, configSection.Database, configSection.User, configSection.Password);
            string Currdate = DateConverter.Instance.DatetimeToDateStrDB8(DateTime.Now);

            string dbtype = configSection.DatabaseType;
            // The NOLOCK hint is added only when the configured database type is "SQLServer". Days
            // are then sorted ascending.
            string isWithNoLock = " WITH (nolock)";
            string isOrder = " order by Tanggal asc";


            if (dbtype != "SQLServer")
            {
                isWithNoLock = "";
            }


            DbParameter[] _outputParameters = new DbParameter[] { };
            DbParameter[] paramStoreProc = new DbParameter[] { };
            // Bulan and Tanggal are characters 5–6 and 7–8 of BirthDate, so "19850312" gives "03"
            // and "12". A missing or empty picture becomes 'nophoto.gif'. Umur uses DATEDIFF in
            // years, which counts year boundaries, so someone born on 19851231 gets 40 on
            // 20250101. The position description comes from PHROM0001 objects of class 'P', and
            // both employee records must be valid on the current date.
            strSQLBuilder.Append(" select * from (select  distinct substring (BirthDate, 5, 2) as Bulan, " +
                                "            substring (BirthDate, 7, 2) as Tanggal, " +
                                "            case when (md1.Picture = '') or (md1.Picture IS NULL) then 'nophoto.gif' " +
                                "            else md1.Picture end as Picture, " +
                                "             (md2.EmployeeID + ' - ' + md1.FullName)as Employee, " +
                                "             om1.ObjectDescription as Position, " +
                                "            md1.BirthDate, " +
                                "            datediff(yy, BirthDate,getdate()) as Umur" +
                                "            from phrpa0002 as md2" + isWithNoLock +
                                "            left join phrpa0001 as md1 " + isWithNoLock + " on md2.EmployeeID=md1.EmployeeID " +
                                "            left join phrom0001 as om1  " + isWithNoLock + " on md2.Position=om1.ObjectID " +
                                " and ObjectClass='P' " +
                                "            where md1.StartDate <= " + Currdate +
                                "            and md1.EndDate >= " + Currdate +
                                "            and md2.StartDate <= " + Currdate +
                                "            and md2.EndDate >= " + Currdate +
                                "            ) as tbl WHERE " +
                                " Bulan ='"+ Month.Replace("'", "''") +"' " +
                                (isOrder)
                                );
            // Returns the matching employees sorted by the two-digit day of month, or an empty
            // list when nobody was born in that month.
            var output = dbAccess.ExecuteToDictionary(_outputParameters, ref paramStoreProc, strSQLBuilder.ToString(), ref error);
            return output;
        }
        #endregion
        #endregion
    }
}
