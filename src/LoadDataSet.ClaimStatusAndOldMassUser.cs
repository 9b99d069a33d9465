/*
 * Builds ad hoc SQL reports and a candidate list for bulk user creation from a comma-separated
 * parameter string. Each method splits its input by position, passes text values through
 * EscapeSqlValue, appends SQL conditions and runs the query through the data layer. Each returns
 * an empty list rather than null when nothing matches. The mass-user method chains several steps:
 * resolve a password rule, read the employees the caller may see, build a role and profile list,
 * run one batched SQL query, attach passwords, filter by company, and finally drop anyone who
 * already has a user name.
 */
using SoldeVex.PriveBex.Business.AuthorizationObject;
using SoldeVex.PriveBex.Core.MailUtility;
using SoldeVex.PriveBex.Core.Util;
using SoldeVex.PriveBex.Data.Access;
using SoldeVex.PriveBex.Data.Core;
using SoldeVex.PriveBex.Data.Element;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Text;

namespace SoldeVex.PriveBex.Implementation.Data.Element
{
    /// <summary>
    /// Load Dataset Services
    /// </summary>
    public partial class LoadDataSet
    {
        #region Medical Claim

    /// <summary>
    /// Loading Dataset of NMEDCLAIMSTATUSRESULT
    /// </summary>
    /// <param name="_params"></param>
    /// <returns></returns>
    public List<Dictionary<string, object>> PDSBNMEDCLAIMSTATUSRESULT(string _params)
    {
            // Stays empty unless the query returns rows, so callers always get a list.
            List<Dictionary<string, object>> dictData = new List<Dictionary<string, object>>();
            var Data = DatabaseFactory.Create();
            String _tablename = "";
            // Positions used: 0 start date, 1 end date, 2 claim status, 3 company, 4 area, 5 and 6
            // employee ID range, 7 office, 8 status, 9 subtype, 10 type. At least 11 parts are
            // needed, or indexing throws, and a comma inside a value shifts every later position.
            String[] parameter = _params.Split(',');
            string stStartDate = EscapeSqlValue(parameter[0]);
            string stEndDate = EscapeSqlValue(parameter[1]);
            string parClaimStatus = EscapeSqlValue(parameter[2]);
            string parCompID = EscapeSqlValue(parameter[3]);
            string stStartEmpID = EscapeSqlValue(parameter[5]);
            string stEndEmpID = EscapeSqlValue(parameter[6]);
            string parEmpArea = EscapeSqlValue(parameter[4]);
            string parEmpOffice = EscapeSqlValue(parameter[7]);
            string parEmpType = EscapeSqlValue(parameter[10]);
            string parEmpSubType = EscapeSqlValue(parameter[9]);
            string parEmpStatus = EscapeSqlValue(parameter[8]);



            // Claim status is always a filter, even when empty. Everything after it narrows md42
            // by date and by employee attributes in dbo.PHRPA0002.
            string sqlQueryString = @"SELECT  md42.*
                                      FROM    dbo.PHRPA0042 AS md42 WITH ( NOLOCK )
                                      WHERE   ClaimStatus = '" + parClaimStatus + @"' ";
            // With only a start date, the end is set to the literal "99991231" so the range branch
            // below can be used with an open upper end.
            if (stStartDate != "" && stEndDate == "")
                {
                    stEndDate = "99991231";
                }
                // Three date cases: start given (range), only end given (upper bound), neither (no
                // date filter). Every branch opens the same IN subquery on md2 with EmployeeID !=
                // '', so the md2 conditions appended below land inside it.
                if (stStartDate != "")
                {
                    sqlQueryString += @" AND md42.StartDate >= '" + stStartDate + @"' 
                                               AND md42.StartDate <= '" + stEndDate + @"'
                                                AND EmployeeID IN ( SELECT  EmployeeID
                                                               FROM    dbo.PHRPA0002 AS md2 WITH ( NOLOCK )
                                                               WHERE   md2.EmployeeID != ''";


                }
                else
                {
                    if (stEndDate != "" && stStartDate == "")
                    {
                        sqlQueryString += @"          AND md42.StartDate <= '" + stEndDate + @"' 
                                                AND EmployeeID IN ( SELECT  EmployeeID
                                                               FROM    dbo.PHRPA0002 AS md2 WITH ( NOLOCK )
                                                               WHERE   md2.EmployeeID != ''";


                    }
                    else
                    {
                        sqlQueryString += @"          AND EmployeeID IN ( SELECT  EmployeeID
                                                               FROM    dbo.PHRPA0002 AS md2 WITH ( NOLOCK )
                                                               WHERE   md2.EmployeeID != ''";


                    }
                }
            // From here on, each condition refers to md2 and is inside the subquery that is still
            // open.
            if (parCompID != "")
            {
                sqlQueryString += @" AND md2.CompanyID = '" + parCompID + @"' ";
            }
            // Employee ID range: both ends use BETWEEN, start only uses >=, end only uses <=. For
            // example, "E100" and "E200" give md2.EmployeeID BETWEEN 'E100' AND 'E200'.
            if (stStartEmpID != "")
            {
                if (stEndEmpID != "")
                {
                    sqlQueryString += @" AND md2.EmployeeID BETWEEN '" + stStartEmpID + @"' AND '" + stEndEmpID + @"'";
                }
                else
                {
                    sqlQueryString += @" AND md2.EmployeeID >= '" + stStartEmpID + @"'";
                }
            }
            else
            {
                if (stEndEmpID != "" && stStartEmpID == "")
                {
                    sqlQueryString += @" AND md2.EmployeeID <= '" + stEndEmpID + @"'";
                }
            }
            if (parEmpArea != "")
            {
                sqlQueryString += @" AND md2.EmployeeArea = '" + parEmpArea + @"' ";
            }
            if (parEmpOffice != "")
            {
                sqlQueryString += @" AND md2.EmployeeOffice = '" + parEmpOffice + @"' ";
            }
            if (parEmpType != "")
            {
                sqlQueryString += @" AND md2.EmployeeType = '" + parEmpType + @"' ";
            }
            if (parEmpSubType != "")
            {
                sqlQueryString += @" AND md2.EmployeeSubType = '" + parEmpSubType + @"' ";
            }
            if (parEmpStatus != "")
            {
                sqlQueryString += @" AND md2.EmployeeStatus = '" + parEmpStatus + @"' ";
            }
            // Closes the IN subquery opened in whichever date branch ran. It must come after all
            // md2 conditions and before ORDER BY.
            sqlQueryString += " ) ";
            sqlQueryString += @"          ORDER BY EmployeeID ASC ,
                                                   StartDate ASC ,  
                                                   HeaderSequence ASC";

            // _tablename is passed by reference to match the data layer signature. Its value is
            // not used afterwards.
            var reader = Data.GetDataDictionaryByQuery(sqlQueryString, ref _tablename);
        if (reader.Count() > 0)
            {
                dictData = reader.ToList();
            }
        return dictData;
    }

        #endregion
        #region OMCHARTCOLOR

        /// <summary>
        /// Loading Dataset of PDSOMCHARTCOLOR
        /// </summary>
        /// <param name="_params"></param>
        /// <returns></returns>
        public List<Dictionary<string, object>> PDSOMCHARTCOLOR(string _params)
        {
            List<Dictionary<string, object>> dictData = new List<Dictionary<string, object>>();

            var Data = DatabaseFactory.Create();

            // The whole parameter is the template name. Colours come back with their organisation
            // level description, ordered by level.
            string sql = string.Format(@"SELECT  Color ,
             b.OrganizationLevelDesc
    FROM    dbo.PHROMCHARTCOLOR AS a
            JOIN PHROMORGLVL AS b ON a.OrganizationLevel = b.OrganizationLevel
    WHERE   Template = '{0}'
    ORDER BY a.OrganizationLevel", EscapeSqlValue(_params));

    string _tablename = "";
    var reader = Data.GetDataDictionaryByQuery(sql, ref _tablename);
    if (reader.Count() > 0)
    {
        dictData = reader.ToList();
    }
    return dictData;
}
        #endregion
        #region MassUser
        /// <summary>
        /// Generate Mass User function
        /// </summary>
        /// <param name="_params"></param>
        /// <returns></returns>
        /// 
        public IEnumerable<Dictionary<string, object>> PDSGENERATEMASSUSERNOUSERTYPEOLD(string _params)
        {
            // Data serves the table-based GetData lookups. dbAccess, built from the configuration
            // section, runs the raw SQL batches and password queries.
            var Data = DatabaseFactory.Create();
            List<WhereClause> args = new List<WhereClause>();
            DataConfigSection dataConfigSection = ConfigurationManager.GetSection("SolreraDataAccess") as DataConfigSection;
            DbAccess dbAccess = new DbAccess(dataConfigSection.DatabaseType, dataConfigSection.Server, dataConfigSection.Database, dataConfigSection.User, dataConfigSection.Password);

            StringBuilder queryString = new StringBuilder();
            DbParameter[] dbCommandArgs = { };
            DbParameter[] dbArgs = { };
            // Today's date in the database's date-string format. It is used to keep only employee
            // and personal records whose StartDate to EndDate period covers today.
            String actionTime = DateConverter.Instance.DatetimeToDateStrDB8(DateTime.Now);
            List<Dictionary<string, object>> listcheck = new List<Dictionary<string, object>>();
            List<Dictionary<string, object>> data2 = new List<Dictionary<string, object>>();
            List<Dictionary<string, object>> data3 = new List<Dictionary<string, object>>();
            // Positions used: 0 password mode, 1 company filter, 2 fixed password, 3 user type, 4
            // and 5 passed to the authorization calls, and 5 is also the token that identifies the
            // acting user.
            string[] splitParam = _params.Split(',');

            var userData = UserData.GetByToken(splitParam[5]);
            string QueryPW = "";
            // Password modes: "0001" uses the first 8 characters of a new GUID, "0002" uses the
            // supplied fixed value, and any other code is looked up as a pattern whose stored
            // query text is run later per employee.
            if (splitParam[0] == "0001")
            {
                QueryPW = "select left(NEWID(),8) AS Password";

            }
            else if (splitParam[0] == "0002")
            {
                QueryPW = "SELECT '" + EscapeSqlValue(splitParam[2]) + "' AS Password";

            }
            else
            {
                args.Add(new WhereClause()
                {
                    FieldName = "PasswordPattern",
                    Operator = WhereClauseOperator.Equal,
                    TargetValue = splitParam[0]
                });
                var dataPCMEPPASSPATT = Data.GetData("PCMEPPASSPATT", args);
                // A matching PCMEPPASSPATT row is required here. With no row, FirstOrDefault
                // yields null and the indexer throws.
                QueryPW = dataPCMEPPASSPATT.FirstOrDefault()["QueryString"].ToString();



            }

            // args is reused for every lookup, so it must be cleared before each new filter set or
            // old conditions would still apply.
            args.Clear();
            var objAuth = new AuthObject();
            // Every later step depends on this result. With no rows, data2 stays empty and the
            // method returns an empty list.
            var dataFirst = objAuth.ListEmpIDAuth(splitParam[4], splitParam[5]);

            if (dataFirst.Count() > 0)
            {
                args.Add(new WhereClause()
                {
                    FieldName = "Parameter",
                    Operator = WhereClauseOperator.Equal,
                    TargetValue = "PCMEPUSERGENERATE_ROLEID"
                });
                args.Add(new WhereClause()
                {
                    FieldName = "Value1",
                    Operator = WhereClauseOperator.Equal,
                    TargetValue = splitParam[3]
                });

                // Rows map the user type (Value1) to candidate role IDs (Value2).
                var dataGenparam = Data.GetData("PCMEPGENPARAM", args);
                args.Clear();
                string value2 = "";
                if (dataGenparam.Count() > 0)
                {
                    int num = 0;
                    // Store-level role authorization for the caller. A candidate role is kept only
                    // if it appears here.
                    var dataCpRoleAuth = GetData.Instance.GetStoreAuth("PCUSTROLEID", "", splitParam[4], splitParam[5]);

                    foreach (var itemGenparam in dataGenparam)
                    {

                        // Builds a comma-separated role list in configuration order. For example,
                        // configured R1, R2, R3 with R1 and R3 authorized gives "R1,R3".
                        var dataCpRoleAuthCheck = dataCpRoleAuth.AsParallel().Where(z => z["RoleID"].ToString() == itemGenparam["Value2"].ToString()).ToList();
                        if (dataCpRoleAuthCheck.Count() > 0)
                        {
                            if (num == 0)
                            {
                                value2 = itemGenparam["Value2"].ToString();
                            }
                            else
                            {
                                value2 += "," + itemGenparam["Value2"].ToString();
                            }
                            num++;
                        }
                    }
                }

                var empID = dataFirst.FirstOrDefault()["EmployeeID"].ToString();
                // Drops the last two characters of the employee ID text before it is placed
                // directly inside the IN list at the end of the query.
                empID = empID.Substring(0, empID.Length - 2);
                queryString.Append(" DECLARE @tbluser TABLE ");

                queryString.Append(" (");
                queryString.Append("   UserName VARCHAR(100) ,");
                queryString.Append("   EmployeeID VARCHAR(100)");
                queryString.Append(" );");

                // Get Current User List
                queryString.Append(" INSERT  INTO @tbluser ");
                queryString.Append("   SELECT DISTINCT ");
                queryString.Append("                   s.UserName ,");
                queryString.Append("                   ug.EmployeeID");
                queryString.Append("   FROM    dbo.SUSER AS s WITH ( NOLOCK )");
                queryString.Append("           INNER JOIN dbo.SUSERGENERALDATA AS ug WITH ( NOLOCK ) ON s.UserName = ug.UserName");
                queryString.Append("   WHERE   s.UserType = '" + EscapeSqlValue(splitParam[3]) + "'");
                queryString.Append("           AND ( ug.EmployeeID IS NOT NULL");
                queryString.Append("                   AND ug.EmployeeID != '' ");
                queryString.Append("               )");

                // Candidates are active employees (status '01') whose 0002 and 0001 records are
                // valid today and who are not yet in @tbluser. UserName is set to EmployeeID, and
                // Lock and Active start as '0'.
                queryString.Append("   SELECT  * from ( ");
                queryString.Append("   SELECT  DISTINCT ");
                queryString.Append("                   md1.FullName ,");
                queryString.Append("                   md1.Picture ,");
                queryString.Append("                   md2.EmployeeID ,");
                queryString.Append("                   md2.EmployeeID AS UserName ,");
                queryString.Append("                   md1.ExternalID,");
                queryString.Append("                   md2.CompanyID ,");
                queryString.Append("                   '" + EscapeSqlValue(splitParam[3]) + "' AS UserType ,");
                // The role list is written as a single literal, so every returned row has the same
                // Roles value.
                queryString.Append("                   '" + value2 + "' AS Roles ,");
                queryString.Append("                   '' AS PasswordHint ,");
                queryString.Append("                   '0' Lock ,");
                queryString.Append("                   '0' AS Active");
                queryString.Append(" FROM    dbo.PHRPA0002 AS md2 WITH ( NOLOCK )");
                queryString.Append("                   INNER JOIN dbo.PHRPA0001 AS md1 WITH ( NOLOCK ) ON md2.EmployeeID = md1.EmployeeID");
                queryString.Append("                   INNER JOIN dbo.PHRPA0015 AS md15 WITH ( NOLOCK ) ON md2.EmployeeID = md15.EmployeeID");
                queryString.Append(" WHERE   md2.EmployeeStatus = '01'");
                queryString.Append("        AND md2.StartDate <= '" + actionTime + "'           ");
                queryString.Append("        AND md2.EndDate >= '" + actionTime + "'           ");
                queryString.Append("        AND md1.StartDate <= '" + actionTime + "'           ");
                queryString.Append("        AND md1.EndDate >= '" + actionTime + "'           ");
                queryString.Append("        AND md2.EmployeeID NOT IN ( SELECT EmployeeID           ");
                queryString.Append("                                       FROM   @tbluser )           ");
                queryString.Append("        AND md15.EmployeeID NOT IN ( SELECT EmployeeID           ");
                queryString.Append("                                       FROM   @tbluser )           ");
                queryString.Append("   ) as tbl ");
                // The outer filter limits candidates to the employee IDs the caller is authorized
                // for.
                queryString.Append("        Where  EmployeeID IN (" + empID + " ) ");

                String tablename = String.Empty;

                // The declaration, insert and select run as one batch. listcheck receives the rows
                // of the final SELECT.
                listcheck = dbAccess.ExecuteToDictionary(dbCommandArgs, ref dbArgs, queryString.ToString(), ref tablename);

                var FullSql = queryString.ToString();

                string Profile = "";
                //Get Profile
                args.Clear();

                // Profiles are resolved like roles, through PCMEPUSERGENERATE_PROFILEID keyed by
                // user type, but only when the caller has any profile authorization.
                args.Add(new WhereClause()
                {
                    FieldName = "Parameter",
                    Operator = WhereClauseOperator.Equal,
                    TargetValue = "PCMEPUSERGENERATE_PROFILEID"
                });
                args.Add(new WhereClause()
                {
                    FieldName = "Value1",
                    Operator = WhereClauseOperator.Equal,
                    TargetValue = splitParam[3]
                });

                var dataGenparamProfile = Data.GetData("PCMEPGENPARAM", args);

                if (dataGenparamProfile.Count() > 0)
                {
                    int num = 0;
                    var dataCPUSTPROFILEIDAuth = GetData.Instance.GetStoreAuth("PCUSTPROFILEID", "", splitParam[4], splitParam[5]);
                    if (dataCPUSTPROFILEIDAuth.Count() > 0)
                    {
                        foreach (var itemGenparamProfile in dataGenparamProfile)
                        {
                            // Same comma joining as the role list. Profile stays empty when
                            // nothing matches.
                            var dataPCUSTPROFILEIDCheck = dataCPUSTPROFILEIDAuth.AsParallel().Where(z => z["ProfileID"].ToString() == itemGenparamProfile["Value2"].ToString()).ToList();
                            if (dataPCUSTPROFILEIDCheck.Count() > 0)
                            {
                                if (num == 0)
                                {
                                    Profile = itemGenparamProfile["Value2"].ToString();
                                }
                                else
                                {
                                    Profile += "," + itemGenparamProfile["Value2"].ToString();
                                }
                                num++;
                            }
                        }
                    }

                }

                if (listcheck.Count() > 0)
                {
                    foreach (var item in listcheck)
                    {
                        // Spaces are removed from the authorized ID text, and a row is kept when
                        // its EmployeeID occurs anywhere in that text.
                        var empID1 = dataFirst.FirstOrDefault()["EmployeeID"].ToString().Replace(" ", "");
                        var empID2 = item["EmployeeID"].ToString();
                        if (empID1.Contains(empID2))
                        {
                            // For pattern-based passwords, the stored query's @EmployeeID
                            // placeholder is replaced with the quoted employee ID, so each
                            // employee can get a different password.
                            if (splitParam[0] != "0001" && splitParam[0] != "0002")
                            {
                                var sqlPw1 = QueryPW.Replace("@EmployeeID", "'" + empID2 + "'");
                                var data1 = dbAccess.ExecuteToDictionary(dbCommandArgs, ref dbArgs, sqlPw1, ref tablename);
                                var pw1 = data1.FirstOrDefault()["Password"].ToString();
                                item.Add("Password", pw1);
                            }
                            else
                            {
                                // Runs once per employee. In mode "0001", each call produces a
                                // fresh GUID prefix. In mode "0002", each employee gets the same
                                // fixed value.
                                var data2Pw = dbAccess.ExecuteToDictionary(dbCommandArgs, ref dbArgs, QueryPW, ref tablename);
                                var pw2 = data2Pw.FirstOrDefault()["Password"].ToString();
                                item.Add("Password", pw2);
                            }
                            // Profile and ChangeBy are shared by all generated rows. ChangeBy is
                            // the acting user resolved from the token.
                            item.Add("Profile", Profile);
                            item.Add("ChangeBy", userData.UserName);
                            data2.Add(item);
                        }
                    }
                }

            }
            if (data2.Count() > 0)
            {
                // With no company given, rows are kept for every company the caller is authorized
                // for. Otherwise, only rows for that one company are kept.
                if (splitParam[1] == "")
                {
                    var dataCmpAuth = GetData.Instance.GetStoreAuth("PCMEPCOMPID", "", splitParam[4], splitParam[5]);
                    if (dataCmpAuth.Count() > 0)
                    {
                        foreach (var itemComp in dataCmpAuth)
                        {
                            // AsParallel without ordering means data3 may not keep the order of
                            // data2.
                            var dataUserAuthComp = data2.AsParallel().Where(a => a["CompanyID"].ToString() == itemComp["CompanyID"].ToString()).ToList();
                            if (dataUserAuthComp.Count() > 0)
                            {
                                data3.AddRange(dataUserAuthComp);
                            }
                        }
                    }
                }
                else
                {
                    var dataUserAuthComp = data2.AsParallel().Where(a => a["CompanyID"].ToString() == splitParam[1]).ToList();
                    if (dataUserAuthComp.Count() > 0)
                    {
                        data3.AddRange(dataUserAuthComp);
                    }
                }
            }
            if (data3.Count() > 0)
            {
                args.Clear();
                args.Add(new WhereClause()
                {
                    FieldName = "UserName",
                    Operator = WhereClauseOperator.NotEqual,
                    TargetValue = ""
                });

                // Loads every existing user name so that candidates whose generated UserName (the
                // employee ID) is already taken can be dropped.
                var dataUser = Data.GetData("SUSER", args);
                List<Dictionary<string, object>> data4 = new List<Dictionary<string, object>>();
                foreach (var itemUser in data3)
                {
                    // A linear scan of all users per candidate. Only candidates with no match go
                    // into data4.
                    var dataUser2 = dataUser.Where(x => x["UserName"].ToString() == itemUser["UserName"].ToString());
                    if (dataUser2.Count() == 0)
                    {
                        data4.Add(itemUser);
                    }
                }
                return data4;
            }
            // Reached when no rows survived the company filter, so this list is empty.
            return data3;
        }
        #endregion
    }
}
