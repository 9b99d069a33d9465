/*
 * Gathers several staff, user-account and time-management lookups, each returned as rows of
 * column-name-to-value dictionaries. Each method splits its single parameter string by position,
 * then either builds SQL text with the values inlined (quotes doubled) or passes where-clauses to
 * a database object from DatabaseFactory. Direct SQL runs through a DbAccess built from the
 * "SolreraDataAccess" configuration section. The methods share no state and can be called in any
 * order, but each needs its parameter string to carry the expected number of fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using SoldeVex.PriveBex.Data.Access;
using SoldeVex.PriveBex.Data.Element;
using SoldeVex.PriveBex.Data.Core;
using System.Configuration;
using SoldeVex.PriveBex.Core.Util;
using SoldeVex.PriveBex.Business.AuthorizationObject;

namespace SoldeVex.PriveBex.Implementation.Data.Element
{
    public partial class LoadDataSet
    {
        /// <summary>
        /// Returns current staff up to three reporting levels below one employee: direct reports,
        /// their reports when the direct report has isHead '1', and the next level under heads
        /// found there.
        /// </summary>
        public List<Dictionary<string, object>> PDSPALOOKUPSTAFF(string _params)
        {
            List<Dictionary<string, object>> result = new List<Dictionary<string, object>>();
            // If the "SolreraDataAccess" section is missing, the cast yields null and the next
            // line throws.
            DataConfigSection configSection = ConfigurationManager.GetSection("SolreraDataAccess") as DataConfigSection;
            DbAccess dbAccess = new DbAccess(configSection.DatabaseType, configSection.Server, configSection.Database, configSection.User, configSection.Password);
            string count = "";
            StringBuilder query = new StringBuilder();

            // The employee ID is the text after the first ']' and before any second one; without a
            // ']' the index throws. Example: with X as the employee, A reporting to X and a head,
            // B under A and a head, and C under B, @TblC gets the row (A, B, C). Each supervisor
            // check covers all three DirectSupervisor columns. LEFT JOIN leaves NULL in B or C
            // where the upper person is not a head or has no reports.
            string tBLA = "DECLARE @EmployeeID VARCHAR(8) = '" + _params.Split(']')[1].Replace("'", "''") + "' "
                    + "DECLARE @now VARCHAR(8) = dbo.fn_formatdatetime(GETDATE(), 'yyyymmdd') "
                    + "DECLARE @TblA TABLE ( EmployeeID VARCHAR(8) , FullName VARCHAR(100) , isHead VARCHAR(1) ) "
                    + "INSERT  INTO @TblA SELECT  EmployeeID , FullName , isHead FROM    dbo.PCMEPOMRECAP WITH ( NOLOCK ) "
                    + "WHERE   ( DirectSupervisor1 = @EmployeeID OR DirectSupervisor2 = @EmployeeID OR DirectSupervisor3 = @EmployeeID ) "
                    + "AND EmployeeID <> @EmployeeID DECLARE @TblB TABLE ( AEmployeeID VARCHAR(8) , AFullName VARCHAR(100) , AisHead VARCHAR(1) , BEmployeeID VARCHAR(8) , BFullName VARCHAR(100) , BisHead VARCHAR(1) ) "
                    + "INSERT  INTO @TblB SELECT  a.EmployeeID , a.FullName , a.isHead , omrecap.EmployeeID , omrecap.FullName , omrecap.isHead FROM    @TblA AS a "
                    + "LEFT JOIN dbo.PCMEPOMRECAP AS omrecap WITH ( NOLOCK ) "
                    + "ON (a.EmployeeID = omrecap.DirectSupervisor1 "
                    + "OR a.EmployeeID = omrecap.DirectSupervisor2 "
                    + "OR a.EmployeeID = omrecap.DirectSupervisor3) "
                    + "AND a.isHead = '1' "
                    + "DECLARE @TblC TABLE ( AEmployeeID VARCHAR(8) , BEmployeeID VARCHAR(8) , CEmployeeID VARCHAR(8) ) "
                    + "INSERT INTO @TblC "
                    + "SELECT  b.AEmployeeID , b.BEmployeeID , omrecap.EmployeeID "
                    + "FROM    @TblB AS b LEFT JOIN dbo.PCMEPOMRECAP AS omrecap WITH ( NOLOCK ) "
                    + "ON (b.BEmployeeID = omrecap.DirectSupervisor1 "
                    + "OR b.BEmployeeID = omrecap.DirectSupervisor2 "
                    + "OR b.BEmployeeID = omrecap.DirectSupervisor3) "
                    + "AND b.BisHead = '1' "
                    + "DECLARE @TblD TABLE ( EmployeeID VARCHAR(8) ) "
                    + "INSERT  INTO @TblD "
                    + "SELECT DISTINCT "
                    + "AEmployeeID AS EmployeeID FROM    @TblC "
                    + "UNION ALL "
                    + "SELECT DISTINCT "
                    + "BEmployeeID AS EmployeeID FROM    @TblC "
                    + "UNION ALL "
                    + "SELECT DISTINCT "
                    + "CEmployeeID AS EmployeeID FROM    @TblC ";

            // NULL IDs from @TblD get no PHRPA0002 row, so the pa2 date filter is false for them
            // and they drop out; it also keeps only people with a PHRPA0002 record valid today.
            // DISTINCT merges IDs that UNION ALL repeated across levels.
            string query2 = "SELECT * FROM ( SELECT DISTINCT "
                    + "d.EmployeeID , pa1.FullName AS EmployeeName , pa2.Position , pa2.Organization , pa1.ExternalID , om4.OrganizationLevel FROM      @TblD AS d "
                    + "LEFT JOIN dbo.PHRPA0001 AS pa1 ON d.EmployeeID = pa1.EmployeeID "
                    + "LEFT JOIN dbo.PHRPA0002 AS pa2 ON d.EmployeeID = pa2.EmployeeID "
                    + "LEFT JOIN dbo.PHROM0004 AS om4 ON om4.ObjectID = pa2.Organization WHERE     pa2.StartDate <= @now "
                    + "AND pa2.EndDate >= @now ) AS tbl";

            // The parameter arrays stay empty because every value is already inlined into the SQL
            // text.
            DbParameter[] parameterIn = new DbParameter[] { };
            DbParameter[] parameterOut = new DbParameter[] { };
            List<WhereClause> wheres = DictionaryData.Instance.GetWhereClauseByString(_params);
            query.Append(tBLA + query2);
            result = dbAccess.ExecuteToDictionary(parameterIn, ref parameterOut, query.ToString(), ref count);

            return result;
        }

        /// <summary>
        /// Builds candidate user accounts for employees the caller is authorized for who have no
        /// user of the requested type yet. Fields by position: [0] password pattern code, [1]
        /// company ID ("" means all authorized companies), [2] fixed password for code 0002, [3]
        /// user type, [4] and [5] passed to the authorization calls, with [5] also used as the
        /// caller's token. Fewer than six comma-separated fields throws IndexOutOfRangeException.
        /// </summary>
        public IEnumerable<Dictionary<string, object>> PDSGENERATEMASSUSER(string _params)
        {
            IDatabase db = DatabaseFactory.Create();
            List<WhereClause> wheres = new List<WhereClause>();
            DataConfigSection configSection = ConfigurationManager.GetSection("SolreraDataAccess") as DataConfigSection;
            DbAccess dbAccess = new DbAccess(configSection.DatabaseType, configSection.Server, configSection.Database, configSection.User, configSection.Password);
            StringBuilder query = new StringBuilder();
            DbParameter[] parameterIn = new DbParameter[] { };
            DbParameter[] parameterOut = new DbParameter[] { };
            string now = DateConverter.Instance.DatetimeToDateStrDB8(DateTime.Now);
            List<Dictionary<string, object>> data2 = new List<Dictionary<string, object>>();
            List<Dictionary<string, object>> data3 = new List<Dictionary<string, object>>();
            List<Dictionary<string, object>> data4 = new List<Dictionary<string, object>>();
            string listRoleID = "";
            string[] splitParam = _params.Split(',');

            // The caller's user name from this token is stamped as ChangeBy on each returned row.
            UserData ud = UserData.GetByToken(splitParam[5]);
            string passdef = "";
            // passdef is SQL whose first row's Password column supplies each generated password.
            if (splitParam[0] == "0001")
            {
                // Run once per employee, so each row gets its own eight characters cut from a new
                // GUID.
                passdef = "select left(NEWID(),8) AS Password";
            }
            else if (splitParam[0] == "0002")
            {
                passdef = "SELECT '" + splitParam[2].Replace("'", "''") + "' AS Password";
            }
            else
            {
                wheres.Add(new WhereClause()
                {
                    FieldName = "PasswordPattern",
                    Operator = WhereClauseOperator.Equal,
                    TargetValue = splitParam[0]
                });
                // Other codes load a stored query from PCMEPPASSPATT; if no row matches the code,
                // FirstOrDefault returns null and indexing it throws.
                passdef = db.GetData("PCMEPPASSPATT", wheres).FirstOrDefault()["QueryString"].ToString();
            }

            // wheres is reused for the later lookups, so the password-pattern filter must be
            // removed first.
            wheres.Clear();

            AuthObject auth = new AuthObject();
            // get list auth
            List<Dictionary<string, object>> listAuth = auth.ListEmpIDAuth(splitParam[4], splitParam[5]);
            // With no authorized rows, data2 stays empty and the method returns an empty list.
            if (listAuth.Count() > 0)
            {
                #region Role

                // PCMEPGENPARAM rows for this user type list candidate role IDs in Value2.
                wheres.Add(new WhereClause()
                {
                    FieldName = "Parameter",
                    Operator = WhereClauseOperator.Equal,
                    TargetValue = "PCMEPUSERGENERATE_ROLEID"
                });
                wheres.Add(new WhereClause()
                {
                    FieldName = "Value1",
                    Operator = WhereClauseOperator.Equal,
                    TargetValue = splitParam[3]
                });

                var RoleID = db.GetData("PCMEPGENPARAM", wheres);
                wheres.Clear();
                if (RoleID.Count() > 0)
                {
                    // query role
                    int iter = 0;
                    // Only roles also present in the caller's authorized RoleID set are kept.
                    IEnumerable<Dictionary<string, string>> dataRoleAuth = GetData.Instance.GetStoreAuth("PCUSTROLEID", "", splitParam[4], splitParam[5]);
                    foreach (var itemRole in RoleID)
                    {
                        List<Dictionary<string, string>> listRole = dataRoleAuth.AsParallel().Where(z => z["RoleID"].ToString() == itemRole["Value2"].ToString()).ToList();
                        if (listRole.Count() > 0)
                        {
                            // iter counts kept roles so only the first one has no leading comma.
                            // Example: Value2 values R1, R2, R3 with R1 and R3 authorized give
                            // "R1,R3".
                            if (iter == 0)
                            {
                                listRoleID = itemRole["Value2"].ToString();
                            }
                            else
                            {
                                listRoleID = listRoleID + "," + itemRole["Value2"].ToString();
                            }
                            iter++;
                        }
                    }
                }

                #endregion

                // Get all user by auth
                string en = listAuth.FirstOrDefault()["EmployeeID"].ToString();
                // Only the first authorization row is used; its EmployeeID text becomes the body
                // of the final IN ( ... ) filter. Dropping the last two characters and a leading
                // comma turns, for example, ",'1001','1002', " into "'1001','1002'". Text shorter
                // than three characters throws in Substring here or on the next line.
                en = en.Substring(0, en.Length - 2);
                string firstChar = en.Substring(0, 1);
                if (firstChar == ",")
                {
                    en = en.Substring(1, en.Length - 1);
                }
                // @tbluser holds employees who already have a user of this type, so they are
                // excluded. UserName is the employee ID followed by the user type with spaces
                // removed, while UserType keeps the original spacing. Rows need status '01',
                // PHRPA0001 and PHRPA0002 records valid today and a PHRPA0015 row; DISTINCT merges
                // repeats from several PHRPA0015 rows. Lock and Active are both '0'.
                query.Append(
                               " DECLARE @tbluser TABLE "
                            + " ("
                            + "   UserName VARCHAR(100) ,"
                            + "   EmployeeID VARCHAR(100)"
                            + " );"
                            + " INSERT  INTO @tbluser "
                            + "   SELECT DISTINCT "
                            + "                   s.UserName ,"
                            + "                   ug.EmployeeID"
                            + "   FROM    dbo.SUSER AS s WITH ( NOLOCK )"
                            + "           INNER JOIN dbo.SUSERGENERALDATA AS ug WITH ( NOLOCK ) ON s.UserName = ug.UserName"
                            + "   WHERE   s.UserType = '" + splitParam[3].Replace("'", "''") + "'"
                            + "           AND ( ug.EmployeeID IS NOT NULL"
                            + "                   AND ug.EmployeeID != '' "
                            + "               )"
                            + "   SELECT  * from ( "
                            + "   SELECT  DISTINCT "
                            + "                   md1.FullName ,"
                            + "                   md1.Picture ,"
                            + "                   md2.EmployeeID ,"
                            + "                   md2.EmployeeID+'" + splitParam[3].Replace(" ", "").Replace("'", "''") + "' AS UserName ,"
                            + "                   md1.ExternalID,"
                            + "                   md2.CompanyID ,"
                            + "                   '" + splitParam[3].Replace("'", "''") + "' AS UserType ,"
                            + "                   '" + listRoleID.Replace("'", "''") + "' AS Roles ,"
                            + "                   '' AS PasswordHint ,"
                            + "                   '0' Lock ,"
                            + "                   '0' AS Active"
                            + " FROM    dbo.PHRPA0002 AS md2 WITH ( NOLOCK )"
                            + "                   INNER JOIN dbo.PHRPA0001 AS md1 WITH ( NOLOCK ) ON md2.EmployeeID = md1.EmployeeID"
                            + "                   INNER JOIN dbo.PHRPA0015 AS md15 WITH ( NOLOCK ) ON md2.EmployeeID = md15.EmployeeID"
                            + " WHERE   md2.EmployeeStatus = '01'"
                            + "        AND md2.StartDate <= '" + now + "'           "
                            + "        AND md2.EndDate >= '" + now + "'           "
                            + "        AND md1.StartDate <= '" + now + "'           "
                            + "        AND md1.EndDate >= '" + now + "'           "
                            + "        AND md2.EmployeeID NOT IN ( SELECT EmployeeID           "
                            + "                                       FROM   @tbluser )           "
                            + "        AND md15.EmployeeID NOT IN ( SELECT EmployeeID           "
                            + "                                       FROM   @tbluser )           "
                            + "   ) as tbl "
                            + "        Where  EmployeeID IN (" + en + " ) "
                        );

                string count = string.Empty;

                List<Dictionary<string, object>> data = dbAccess.ExecuteToDictionary(parameterIn, ref parameterOut, query.ToString(), ref count);

                // The profile list is built like the role list, from PCMEPGENPARAM Value2 values
                // filtered by the caller's authorized profiles.
                string profileid = "";
                wheres.Clear();
                wheres.Add(new WhereClause()
                {
                    FieldName = "Parameter",
                    Operator = WhereClauseOperator.Equal,
                    TargetValue = "PCMEPUSERGENERATE_PROFILEID"
                });
                wheres.Add(new WhereClause()
                {
                    FieldName = "Value1",
                    Operator = WhereClauseOperator.Equal,
                    TargetValue = splitParam[3]
                });

                var ProfileID = db.GetData("PCMEPGENPARAM", wheres);
                if (ProfileID.Count() > 0)
                {
                    // query profile
                    int iter = 0;
                    IEnumerable<Dictionary<string, string>> dataProfileAuth = GetData.Instance.GetStoreAuth("PCUSTPROFILEID", "", splitParam[4], splitParam[5]);
                    // If the caller has no authorized profiles, profileid stays "" on every row.
                    if (dataProfileAuth.Count() > 0)
                    {
                        foreach (var itemProfile in ProfileID)
                        {
                            List<Dictionary<string, string>> listProfile = dataProfileAuth.AsParallel().Where(z => z["ProfileID"].ToString() == itemProfile["Value2"].ToString()).ToList();
                            if (listProfile.Count() > 0)
                            {
                                if (iter == 0)
                                {
                                    profileid = itemProfile["Value2"].ToString();
                                }
                                else
                                {
                                    profileid = profileid + "," + itemProfile["Value2"].ToString();
                                }
                                iter++;
                            }
                        }
                    }
                }
                if (data.Count() > 0)
                {
                    foreach (var item in data)
                    {
                        // Contains is a substring test against the whitespace-free ID list text,
                        // not an exact match on one list entry.
                        var empid = listAuth.FirstOrDefault()["EmployeeID"].ToString().Replace(" ", "");
                        var itemempid = item["EmployeeID"].ToString();
                        if (empid.Contains(itemempid))
                        {
                            // Stored pattern queries may contain the token @EmployeeID, which is
                            // replaced with the quoted ID so each row's password can depend on the
                            // employee.
                            if (splitParam[0] != "0001" && splitParam[0] != "0002")
                            {
                                var passquery = passdef.Replace("@EmployeeID", "'" + itemempid.Replace("'", "''") + "'");
                                var temppass = dbAccess.ExecuteToDictionary(parameterIn, ref parameterOut, passquery, ref count);
                                // If the password query returns no row, FirstOrDefault yields null
                                // and this line throws.
                                var pass = temppass.FirstOrDefault()["Password"].ToString();
                                item.Add("Password", pass);
                            }
                            else
                            {
                                var temppass = dbAccess.ExecuteToDictionary(parameterIn, ref parameterOut, passdef, ref count);
                                var pass = temppass.FirstOrDefault()["Password"].ToString();
                                item.Add("Password", pass);
                            }
                            item.Add("Profile", profileid);
                            item.Add("ChangeBy", ud.UserName);
                            data2.Add(item);
                        }
                    }
                }
            }

            if (data2.Count() > 0)
            {
                // An empty company field keeps rows whose CompanyID matches any company the caller
                // is authorized for; otherwise only rows for that exact company remain.
                if (splitParam[1] == "")
                {

                    IEnumerable<Dictionary<string, string>> dataCompId = GetData.Instance.GetStoreAuth("PCMEPCOMPID", "", splitParam[4], splitParam[5]);
                    if (dataCompId.Count() > 0)
                    {
                        foreach (var item in dataCompId)
                        {
                            var TempData = data2.AsParallel().Where(a => a["CompanyID"].ToString() == item["CompanyID"].ToString()).ToList();
                            if (TempData.Count() > 0)
                            {
                                data3.AddRange(TempData);
                            }
                        }
                    }
                }
                else
                {
                    var TempData = data2.AsParallel().Where(a => a["CompanyID"].ToString() == splitParam[1]).ToList();
                    if (TempData.Count() > 0)
                    {
                        data3.AddRange(TempData);
                    }
                }
            }
            // Existing SUSER rows of this type are loaded once, and any candidate whose UserName
            // and UserType already match one is dropped.
            if (data3.Count() > 0)
            {
                var user = db.GetData("SUSER", new List<WhereClause>()
                {
                    new WhereClause()
                    {
                        FieldName = "UserType",
                        Operator = WhereClauseOperator.Equal,
                        TargetValue = splitParam[3]
                    }
                });
                foreach (var itemUser in data3)
                {
                    var tempData4 = user.Where(x => x["UserName"].ToString() == itemUser["UserName"].ToString() && x["UserType"].ToString() == itemUser["UserType"].ToString());
                    if (tempData4.Count() == 0)
                    {
                        data4.Add(itemUser);
                    }
                }

                return data4;
            }
            else
            {
                // Reaching here means data3 is empty, so an empty list is returned.
                return data3;
            }
        }

        /// <summary>
        /// Expects "first,date". Returns PHROM0001 rows of class 'P' flagged PositionHead '1' and
        /// still valid on date, whose ObjectID is a RelationshipObject of PHROM0002 links from the
        /// first field as an 'O' object with class 'P' and subclass 'O002', also valid on date.
        /// Dates compare as strings, so date must share the stored format for ordering to hold. An
        /// empty result gives an empty list.
        /// </summary>
        public List<Dictionary<string, object>> PHROMCEKHEAD(string _params)
        {
            IDatabase db = DatabaseFactory.Create();
            string count = string.Empty;
            string[] splitParam = _params.Split(',');
            List<Dictionary<string, object>> listEmp = new List<Dictionary<string, object>>();
            string PosCode = splitParam[0], date = splitParam[1];
            string query = string.Format(@" SELECT  *
                                            FROM    dbo.PHROM0001  with (nolock)
                                            WHERE   ObjectID IN ( SELECT    RelationshipObject
                                                                  FROM      dbo.PHROM0002  with (nolock)
                                                                  WHERE     ObjectID = '{0}'
                                                                            AND ObjectClass = 'O'
                                                                            AND RelationshipClass = 'P'
                                                                            AND RelationshipSubClass = 'O002'
                                                                            AND EndDate >= '{1}' )
                                            AND dbo.PHROM0001.ObjectClass = 'P'
                                            AND PositionHead='1'
                                            AND EndDate >= '{1}'", PosCode.Replace("'", "''"), date.Replace("'", "''"));

            IEnumerable<Dictionary<string, object>> dataPa2 = db.GetDataDictionaryByQuery(query, ref count);

            if (dataPa2.Count() > 0)
            {
                listEmp = dataPa2.ToList();
            }

            return listEmp;
        }

        /// <summary>
        /// Filters PHRPA0125 by where-clauses parsed from the parameter string. When that finds
        /// nothing, it falls back to the work-schedule calendar for the employee's schedule type on
        /// the requested start date.
        /// </summary>
        public IEnumerable<Dictionary<string, object>> PDSTMDAYTYPE(string _params)
        {
            IDatabase db = DatabaseFactory.Create();
            List<WhereClause> wheres = new List<WhereClause>();

            wheres = DictionaryData.Instance.GetWhereClauseByString(_params);

            IEnumerable<Dictionary<string, object>> data = db.GetData("PHRPA0125", wheres);

            if (data.Count() == 0)
            {
                // The same parsed clauses query PHRPA0025, so their fields must exist in both
                // tables; only the first matching row is used.
                Dictionary<string, object> workSchedule = db.GetData("PHRPA0025", wheres).FirstOrDefault();
                if (workSchedule == null)
                {
                    // No work schedule either: the empty PHRPA0125 result is returned.
                    return data;
                }
                string wsType = workSchedule["WorkScheduleType"].ToString();
                // A StartDate clause must be in the parameters; otherwise FirstOrDefault yields
                // null and reading TargetValue throws.
                string startDate = wheres.Where(x => x.FieldName == "StartDate").ToList().FirstOrDefault().TargetValue.ToString();

                wheres.Clear();

                wheres.Add(new WhereClause()
                {
                    Operator = WhereClauseOperator.Equal,
                    FieldName = "WorkScheduleType",
                    TargetValue = wsType
                });
                wheres.Add(new WhereClause()
                {
                    Operator = WhereClauseOperator.Equal,
                    FieldName = "DateSpecified",
                    TargetValue = startDate
                });

                // PHRTMWSCAL is searched by schedule type and DateSpecified equal to that start
                // date.
                data = db.GetData("PHRTMWSCAL", wheres);

            }



            return data;
        }

        /// <summary>
        /// Expects "employee,start,end" and returns absence types whose validity covers the whole
        /// range: those with QuotaDeduction 'N', then those with 'Y' whose quota type the employee
        /// holds for the range in PHRPA0017.
        /// </summary>
        public List<Dictionary<string, object>> PDSHRTMABSTYP(string _params)
        {
            IDatabase db = DatabaseFactory.Create();
            string count = string.Empty;
            string[] splitParam = _params.Split(',');
            List<Dictionary<string, object>> dataAbsCat = new List<Dictionary<string, object>>();
            string EmpID = splitParam[0].Replace("'", "''"), startDate = splitParam[1].Replace("'", "''"), endDate = splitParam[2].Replace("'", "''");

            // StartDate is checked against the range start and EndDate against its end, so a type
            // valid for only part of the range is left out.
            string query = string.Format(@" SELECT  *
                                            FROM    dbo.PHRTMABSTYP
                                            WHERE   QuotaDeduction = 'N'
                                                    AND StartDate <= '{0}'
                                                    AND EndDate >= '{1}' ", startDate, endDate);

            IEnumerable<Dictionary<string, object>> dataAbsCatN = db.GetDataDictionaryByQuery(query, ref count);

            // The 'Y' query runs only when some 'N' types exist; with none, the method returns an
            // empty list even if quota types would match.
            if (dataAbsCatN.Count() > 0)
            {
                List<Dictionary<string, object>> dataAbsCatTemp = dataAbsCatN.ToList();

                query = @" SELECT  *
                                FROM    dbo.PHRTMABSTYP
                                WHERE   QuotaDeduction = 'Y'
                                        AND AbsenceQuotaType IN ( SELECT    AbsenceQuotaType
                                                                  FROM      dbo.PHRPA0017
                                                                  WHERE     EmployeeID = '" + EmpID + @"'
                                                                            AND StartDate <= '" + startDate + @"'
                                                                            AND EndDate >= '" + endDate + @"' )";

                IEnumerable<Dictionary<string, object>> dataAbsCatY = db.GetDataDictionaryByQuery(query, ref count);

                // The 'N' rows come first, followed by the 'Y' rows.
                dataAbsCat = dataAbsCatTemp; dataAbsCat.AddRange(dataAbsCatY);
            }

            return dataAbsCat;
        }

    }
}
