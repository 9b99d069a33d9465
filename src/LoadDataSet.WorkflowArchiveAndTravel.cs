/*
 * Builds row sets, as lists of column-to-value dictionaries, for workflow archive screens and for
 * benefit and travel lookups by composing SQL text and running it through the database layer. The
 * archive method reads a token and a result type from a comma-separated parameter string and
 * resolves the logged-in employee. It then collects matching run registration IDs and runs a
 * detail query limited to those IDs plus any leftover filter clauses. The lookup methods read an
 * employee ID and a date from their string; the travel and default methods first fetch the
 * employee's company, grade and class and match them against tables where '*' matches any value.
 */
using SoldeVex.PriveBex.Data.Access;
using SoldeVex.PriveBex.Data.Core;
using SoldeVex.PriveBex.Data.Element;
using SoldeVex.PriveBex.Service.Data.Contract.Workflow;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Text;
using SoldeVex.PriveBex.Core.Util;
using System.IO;
using SoldeVex.PriveBex.Core.Web;
using SoldeVex.PriveBex.Business.WorkFlow;
using SoldeVex.PriveBex.Business.AuthorizationObject;
using SoldeVex.PriveBex.Core.MailUtility;
using SoldeVex.PriveBex.Core.Application.Message;

namespace SoldeVex.PriveBex.Implementation.Data.Element
{
    public partial class LoadDataSet
    {
        /// <summary>
        /// Returns finished (WorkflowStatus 'F') workflow runs for the token's user. Any segment
        /// whose text contains Token or ResultType carries its value after a bracketed part. Every
        /// other segment stays in Params and is later parsed into extra WHERE clauses on the result
        /// set. ResultType "1" selects runs where the user is EmpIDAs; any other value selects runs
        /// the user matched as approver or as PIC.
        /// </summary>
        public List<Dictionary<string, object>> PDSWFARCHIVE0002(string _params)
        {
            IDatabase oDatabase = DatabaseFactory.Create();

            // This is read before the token check, so a missing "SolreraDataAccess" section leaves
            // config null and the next line throws even for calls that would return empty.
            DataConfigSection config = ConfigurationManager.GetSection("SolreraDataAccess") as DataConfigSection;

            // Only the final detail query runs through this object, together with the parameters
            // produced for the filter clauses; the earlier lookups go through oDatabase.
            DbAccess oDBAccess = new DbAccess(config.DatabaseType, config.Server, config.Database, config.User, config.Password);

            List<Dictionary<string, object>> result = new List<Dictionary<string, object>>();

            // Today's date from the DB8 converter; it is placed unquoted into the validity checks
            // so only PHRPA0001 rows valid today are joined.
            string strDateNow = DateConverter.Instance.DatetimeToDateStrDB8(DateTime.Now);

            StringBuilder sb = new StringBuilder();
            StringBuilder sbQry = new StringBuilder();

            // Receives RegIDs from the branch queries; both branches use UNION ALL, so an ID can
            // appear more than once, which the IN list accepts.
            List<string> lstReg = new List<string>();

            IWorkFlow IWorkFlow = new WorkFlowImplementation();

            WorkFlowInbox oWorkFlowInbox = new WorkFlowInbox();

            string Query = string.Empty;

            string Token = string.Empty;
            string ResultType = string.Empty;
            string Params = string.Empty;
            Params = _params;
            // Empty entries are dropped, so "a,,b" yields two segments.
            string[] arrParam = _params.Split(new[] { "," }, StringSplitOptions.RemoveEmptyEntries);
            for (int i = 0; i < arrParam.Length; i++)
            {
                // A matching segment is removed from Params so the rest holds only filter clauses;
                // its comma stays behind. Example: "Token[x]abc" gives start 6, end 7, result2
                // "x", and splitting on "[x]" gives ["Token","abc"], so Token becomes "abc". A
                // segment with no "[" or no "]" gives Substring a negative length and throws
                // ArgumentOutOfRangeException.
                if (arrParam[i].Contains("Token"))
                {
                    string Tokens = arrParam[i];
                    Params = Params.Replace(Tokens, "");
                    var start = Tokens.IndexOf("[") + 1;
                    var end = Tokens.IndexOf("]");
                    var result2 = Tokens.Substring(start, end - start);

                    string[] arrToken = Tokens.Split(new[] { "[" + result2 + "]" }, StringSplitOptions.RemoveEmptyEntries);
                    // Only an exactly two-part split sets the value: "Token[x]" with nothing after
                    // it, or "Token[x]a[x]b", leaves Token unchanged.
                    if (arrToken.Length == 2)
                    {
                        Token = arrToken[1];
                    }
                }

                // Same parsing as the Token branch; both checks run on every segment, so a segment
                // containing both words is read and removed by both.
                if (arrParam[i].Contains("ResultType"))
                {
                    string ResultTypes = arrParam[i];
                    Params = Params.Replace(ResultTypes, "");
                    var start = ResultTypes.IndexOf("[") + 1;
                    var end = ResultTypes.IndexOf("]");
                    var result2 = ResultTypes.Substring(start, end - start);

                    string[] arrResultType = ResultTypes.Split(new[] { "[" + result2 + "]" }, StringSplitOptions.RemoveEmptyEntries);
                    if (arrResultType.Length == 2)
                    {
                        ResultType = arrResultType[1];
                    }
                }
            }

            // Without a token no user can be resolved, so the empty list is returned before any
            // query runs.
            if (string.IsNullOrWhiteSpace(Token)) return result;

            // Together with GetUserLogin this turns the token into the login whose emp_id drives
            // every filter below.
            var userLogin = UserData.GetByToken(Token);

            var loginUser = IWorkFlow.GetUserLogin(userLogin);


            List<WhereClause> lstwhereClauseUser = new List<WhereClause>();
            lstwhereClauseUser.Add(new WhereClause() { FieldName = "EmployeeID", Operator = WhereClauseOperator.Equal, TargetValue = loginUser.emp_id });

            // Custom approver groups of the employee; each non-blank RoleID becomes an extra OR
            // match on runapv.Groups in the approver branch.
            var lstGroup = oDatabase.GetData("PCMWFCUSTGRUPAPPR", lstwhereClauseUser);
            List<string> grouprole = new List<string>();
            foreach (var group in lstGroup)
            {
                grouprole.Add(group["RoleID"].ToString());
            }
            var position = oWorkFlowInbox.GetPositionOfEmp(loginUser.emp_id);
            // The escaped ID and position are built once and reused in every literal of the branch
            // queries.
            string empIdValue = EscapeSqlValue(loginUser.emp_id);
            string positionValue = EscapeSqlValue(position);
            //start checking user

            if (ResultType == "1")
            {
                // Two halves: runs the user created and is also EmpIDAs for, and runs someone else
                // created with the user as EmpIDAs. Together they cover every finished run with
                // EmpIDAs equal to the user.
                sb.Clear();
                sb.Append(" SELECT DISTINCT runmain.RegID ");
                sb.Append("   FROM PCMWFRUNMAIN AS runmain WITH ( NOLOCK ) ");
                sb.AppendFormat("  WHERE runmain.EmpIDCreate = '{0}' ", empIdValue);
                sb.AppendFormat("    AND runmain.EmpIDAs = '{0}' ", empIdValue);
                sb.Append("          AND runmain.WorkflowStatus = 'F' ");
                sb.Append("  UNION ALL ");
                sb.Append(" SELECT DISTINCT runmain.RegID ");
                sb.Append("   FROM PCMWFRUNMAIN AS runmain WITH ( NOLOCK ) ");
                sb.AppendFormat("  WHERE runmain.EmpIDCreate != '{0}' ", empIdValue);
                sb.AppendFormat("    AND runmain.EmpIDAs = '{0}' ", empIdValue);
                sb.Append("          AND runmain.WorkflowStatus = 'F' ");

                var wfregid = oDatabase.GetDataDictionaryByQuery(sb.ToString(), out Query);
                foreach (var regid in wfregid)
                {
                    lstReg.Add(regid["RegID"].ToString());
                }
            }
            else
            {
                // First half: finished runs the user neither created nor is EmpIDAs for, where an
                // approver row of the same task sequence matches the user by employee ID, by
                // position or by one of the group roles. The "'{0}' != ''" terms keep an empty ID
                // or position from matching blank columns.
                sb.Clear();
                sb.Append(" SELECT DISTINCT runtask.RegID ");
                sb.Append("   FROM PCMWFRUNMAIN AS runmain WITH ( NOLOCK ) , ");
                sb.Append("        PCMWFRUNTASK AS runtask WITH ( NOLOCK ) , ");
                sb.Append("        PCMWFRUNAPPR AS runapv WITH ( NOLOCK ) ");
                sb.Append("WHERE   runmain.WorkflowStatus = 'F' ");
                sb.Append("    AND runtask.RegID = runmain.RegID ");
                sb.Append("    AND runapv.RegID = runtask.RegID ");
                sb.Append("    AND runapv.Sequence = runtask.Sequence ");
                sb.AppendFormat(" AND ( runmain.EmpIDCreate != '{0}' ", empIdValue);
                sb.AppendFormat(" AND runmain.EmpIDAs != '{0}' ", empIdValue);
                sb.Append("            ) ");
                sb.AppendFormat("  AND ( ( runapv.EmployeeID = '{0}' ", empIdValue);
                sb.AppendFormat("  AND '{0}' != '' ", empIdValue);
                sb.Append("              ) ");
                sb.AppendFormat("  OR ( runapv.Position = '{0}' ", positionValue);
                sb.AppendFormat("       AND '{0}' != '' ", positionValue);
                sb.Append("                 ) ");
                // Each role adds an OR term inside the parenthesis opened for the approver match;
                // the parenthesis appended after the loop closes that group, so the loop must stay
                // between them.
                foreach (string gr in grouprole)
                {
                    if (!string.IsNullOrWhiteSpace(gr))
                    {
                        sb.AppendFormat(" OR runapv.Groups = '{0}' ", EscapeSqlValue(gr));
                    }
                }
                sb.Append("            ) ");
                // Second half: completed tasks (TaskStatus 'C') in finished runs where the user is
                // the PIC for that sequence, again excluding runs the user created or is EmpIDAs
                // for. Here the approver test is EmployeeID different from the user, or a position
                // or group match.
                sb.Append(" UNION ALL ");
                sb.Append(" SELECT DISTINCT runtask.RegID ");
                sb.Append("  FROM  PCMWFRUNMAIN AS runmain WITH ( NOLOCK ) , ");
                sb.Append("        PCMWFRUNTASK AS runtask WITH ( NOLOCK ) , ");
                sb.Append("        PCMWFRUNAPPR AS runapv WITH ( NOLOCK ) , ");
                sb.Append("        PCMWFRUNPIC AS runpic WITH ( NOLOCK ) ");
                sb.Append(" WHERE  runtask.RegID = runmain.RegID ");
                sb.Append("    AND runmain.WorkflowStatus = 'F' ");
                sb.Append("    AND runapv.RegID = runtask.RegID ");
                sb.Append("    AND runpic.RegID = runapv.RegID ");
                sb.Append("    AND runpic.Sequence = runapv.Sequence ");
                sb.Append("    AND runapv.Sequence = runtask.Sequence ");
                sb.AppendFormat(" AND runmain.EmpIDCreate != '{0}' ", empIdValue);
                sb.AppendFormat(" AND runmain.EmpIDAs != '{0}' ", empIdValue);
                sb.Append("       AND runtask.TaskStatus = 'C' ");
                sb.AppendFormat(" AND runpic.PICEmpID = '{0}' ", empIdValue);
                sb.AppendFormat(" AND ( ( runapv.EmployeeID != '{0}' ", empIdValue);
                sb.AppendFormat("       AND '{0}' != '' ", empIdValue);
                sb.Append("     ) ");
                sb.AppendFormat("   OR ( runapv.Position = '{0}' ", positionValue);
                sb.AppendFormat("       AND '{0}' != '' ", positionValue);
                sb.Append("             ) ");
                foreach (string gr in grouprole)
                {
                    if (!string.IsNullOrWhiteSpace(gr))
                    {
                        sb.AppendFormat(" OR runapv.Groups = '{0}' ", EscapeSqlValue(gr));
                    }
                }
                sb.Append("                    ) ");
                var wfreg = oDatabase.GetDataDictionaryByQuery(sb.ToString(), out Query);
                foreach (var regid in wfreg)
                {
                    lstReg.Add(regid["RegID"].ToString());
                }
            }

            // With no IDs the detail query is skipped and the empty list returned, which also
            // avoids building an empty IN ( ) clause.
            if (lstReg.Count() > 0)
            {
                // Wrapping the select as derived table Tbl lets the appended filter and ORDER BY
                // RegID work on output columns and aliases such as RequesterID. Sequence is the
                // constant 0, and the requester and on-behalf names come from PHRPA0001 rows valid
                // today.
                sbQry.Append(" SELECT  * FROM ( SELECT DISTINCT ");
                sbQry.Append("                        runmain.CreateDate , ");
                sbQry.Append("                        runmain.ChangeDate , ");
                sbQry.Append("                        runmain.BizProcID , ");
                sbQry.Append("                        defproc.BizProcessName , ");
                sbQry.Append("                        runmain.RegID , ");
                sbQry.Append("                        runmain.TaskIDLast AS TaskIDRun , ");
                sbQry.Append("                        runmain.BizflowID AS BizFlowID , ");
                // Correlated TOP (1) lookups return null for a run whose flow or last task has no
                // active definition row.
                sbQry.Append("                        ( SELECT TOP ( 1 ) ");
                sbQry.Append("                                    defwf.BizFlowName ");
                sbQry.Append("                          FROM      PCMWFDEFBIZFLOW AS defwf WITH ( NOLOCK ) ");
                sbQry.Append("                          WHERE     defwf.BizFlowID = runmain.BizflowID ");
                sbQry.Append("                                    AND defwf.Active = '1' ");
                sbQry.Append("                        ) AS BizFlowName , ");
                sbQry.Append("                        0 Sequence , ");
                sbQry.Append("                        runmain.EmpIDCreate AS RequesterID , ");
                sbQry.Append("                        runmain.EmpIDCreate + ' - ' ");
                sbQry.Append("                        + ( SELECT TOP ( 1 ) ");
                sbQry.Append("                                    p.FullName ");
                sbQry.Append("                            FROM    PHRPA0001 AS p WITH ( NOLOCK ) ");
                sbQry.AppendFormat("                      WHERE   p.StartDate <= {0} ", strDateNow);
                sbQry.AppendFormat("                          AND p.EndDate >= {0} ", strDateNow);
                sbQry.Append("                         AND EmployeeID = runmain.EmpIDCreate ) AS RequesterIDName , ");
                sbQry.Append("                        runmain.EmpIDAs AS OnBehalf , ");
                sbQry.Append("                        runmain.EmpIDAs + ' - ' + pers.FullName AS OnBehalfName , ");
                sbQry.Append("                        ( SELECT TOP ( 1 ) ");
                sbQry.Append("                                    deftask.TaskName ");
                sbQry.Append("                          FROM      PCMWFDEFTASK AS deftask WITH ( NOLOCK ) ");
                sbQry.Append("                          WHERE     deftask.TaskID = runmain.TaskIDLast ");
                sbQry.Append("                                AND deftask.BizFlowID = runmain.BizflowID ");
                sbQry.Append("                                    AND deftask.Active = '1' ) AS TaskName , ");
                sbQry.Append("                        runmain.Description , ");
                sbQry.Append("                        runmain.Subject , ");
                // The three LastAction lookups all take the highest-Sequence task of the run with
                // FlowType 200 or 400, giving its task name, executing user and date.
                sbQry.Append("                        ( SELECT TOP ( 1 ) ");
                sbQry.Append("                                    ( SELECT TaskName ");
                sbQry.Append("                                      FROM      PCMWFDEFTASK ");
                sbQry.Append("                                      WHERE     BizFlowID = a.BizFlowID ");
                sbQry.Append("                                                AND TaskID = a.TaskID ");
                sbQry.Append("                                    ) ");
                sbQry.Append("                          FROM      PCMWFRUNTASK a ");
                sbQry.Append("                          WHERE     RegID = runmain.RegID ");
                sbQry.Append("                                    AND a.FlowType IN ( '200', '400' ) ");
                sbQry.Append("                          ORDER BY  a.Sequence DESC ");
                sbQry.Append("                        ) AS LastAction , ");
                sbQry.Append("                        ( SELECT TOP ( 1 ) ");
                sbQry.Append("                                    ExecuteUser ");
                sbQry.Append("                          FROM      PCMWFRUNTASK a ");
                sbQry.Append("                          WHERE     RegID = runmain.RegID ");
                sbQry.Append("                                    AND a.FlowType IN ( '200', '400' ) ");
                sbQry.Append("                          ORDER BY  a.Sequence DESC ");
                sbQry.Append("                        ) AS LastActionPIC , ");
                sbQry.Append("                        ( SELECT TOP ( 1 ) ");
                // Falls back to InboundDate when ExecuteDate is null or empty.
                sbQry.Append("                                    CASE WHEN ( ExecuteDate IS NOT NULL ");
                sbQry.Append("                                                AND ExecuteDate <> '' ");
                sbQry.Append("                                              ) THEN ExecuteDate ");
                sbQry.Append("                                         ELSE InboundDate ");
                sbQry.Append("                                    END ");
                sbQry.Append("                          FROM      PCMWFRUNTASK a ");
                sbQry.Append("                          WHERE     RegID = runmain.RegID ");
                sbQry.Append("                                    AND a.FlowType IN ( '200', '400' ) ");
                sbQry.Append("                          ORDER BY  a.Sequence DESC ");
                sbQry.Append("                        ) AS LastActionDate , ");
                // StartDate and EndDate both take the first eight characters of the run's
                // CreateDate.
                sbQry.Append("                        ( SELECT    SUBSTRING(CreateDate, 1, 8) ");
                sbQry.Append("                          FROM      PCMWFRUNMAIN ");
                sbQry.Append("                          WHERE     RegID = runmain.RegID ");
                sbQry.Append("                        ) AS StartDate , ");
                sbQry.Append("                        ( SELECT    SUBSTRING(CreateDate, 1, 8) ");
                sbQry.Append("                          FROM      PCMWFRUNMAIN ");
                sbQry.Append("                          WHERE     RegID = runmain.RegID ");
                sbQry.Append("                        ) AS EndDate ");
                sbQry.Append("              FROM      PCMWFRUNMAIN AS runmain WITH ( NOLOCK ) , ");
                sbQry.Append("                        PHRPA0001 AS pers WITH ( NOLOCK ) , ");
                sbQry.Append("                        PCMWFRUNBIZDATA AS runbizdata WITH ( NOLOCK ) , ");
                sbQry.Append("                        PCMWFDEFBIZPROC AS defproc WITH ( NOLOCK ) ");
                sbQry.Append("              WHERE     runbizdata.RegID = runmain.RegID ");
                sbQry.Append("                        AND defproc.Active = '1' ");
                sbQry.Append("                        AND defproc.BizProcessID = runbizdata.BizProcessID ");
                sbQry.Append("                        AND ( pers.EmployeeID = runmain.EmpIDAs ) ");
                sbQry.AppendFormat("                        AND pers.StartDate <= {0} ", strDateNow);
                sbQry.AppendFormat("                        AND pers.EndDate >= {0} ", strDateNow);
                sbQry.Append(" AND ");

                // IDs go into the IN list unquoted: ["10","12"] builds ",10,12", and Substring
                // drops the leading comma to give "10,12". lstReg is non-empty here, so the string
                // has at least one character.
                string regID = "";
                foreach (string n in lstReg)
                {
                    regID = regID + "," + n;
                }
                regID = regID.Substring(1, regID.Length - 1);

                sbQry.AppendFormat(" runmain.RegID IN ( {0} ) ", regID);
                sbQry.Append(" ) AS Tbl ");

                List<WhereClause> lstWhereFilter = new List<WhereClause>();
                // Params still holds every segment except the Token and ResultType ones, so these
                // clauses are the caller's extra filters.
                lstWhereFilter = DictionaryData.Instance.GetWhereClauseByString(Params);

                DbParameter[] oDbParameter0 = new DbParameter[0];
                DbParameter[] oDbParameter1 = new DbParameter[0];
                // The clause text is always built, but only appended when at least one filter
                // exists; oDbParameter0 is passed to the execution either way.
                string sqlfilter = oDatabase.ConstructSQLQueryWhereClause(lstWhereFilter, out oDbParameter0);

                if (lstWhereFilter.Count > 0)
                {
                    sbQry.Append(sqlfilter);
                }

                // Ordering applies to the outer table, after the filters.
                sbQry.Append(" ORDER BY RegID DESC ");

                result = oDBAccess.ExecuteToDictionary(oDbParameter0, out oDbParameter1, sbQry.ToString(), out Query);
            }

            return result;
        }


        /// <summary>
        /// Lists medical cost types. _params is parsed into WHERE clauses on PHRBNMEDTREATCOVER,
        /// and the CostType of each matching cover row limits PHRBNMEDCOSTYP. When no cover row
        /// matches, costtype stays empty and the query has no WHERE, so every cost type is
        /// returned.
        /// </summary>
        public List<Dictionary<string, object>> PDSBNMEDCOSTYP(string _params)
        {
            List<Dictionary<string, object>> result = new List<Dictionary<string, object>>();
            IDatabase oDatabase = DatabaseFactory.Create();

            List<WhereClause> lstWhereFilter = new List<WhereClause>();
            string costtype = "";

            lstWhereFilter = DictionaryData.Instance.GetWhereClauseByString(_params);

            var listreimbursement = oDatabase.GetData("PHRBNMEDTREATCOVER", lstWhereFilter);

            if (listreimbursement.Count() > 0)
            {
                // The first value gets no leading comma: covers with CostType A and B give
                // "'A','B'". Repeated types repeat in the list, which IN accepts.
                int i = 0;
                foreach (var lx in listreimbursement)
                {
                    if (i == 0)
                    {
                        costtype = "'" + EscapeSqlValue(lx["CostType"].ToString()) + "'";
                    }
                    else
                    {
                        costtype = costtype + ",'" + EscapeSqlValue(lx["CostType"].ToString()) + "'";
                    }
                    i++;
                }
            }
            if (costtype != "")
            {
                costtype = " WHERE CostType IN (" + costtype + ")";
            }

            string query = " SELECT * FROM PHRBNMEDCOSTYP  WITH (NOLOCK) " + costtype;

            string Appr = string.Empty;

            var cost = oDatabase.GetDataDictionaryByQuery(query, out Appr);


            if (cost.Count() > 0)
            {
                result = cost.ToList();
            }

            return result;

        }

        /// <summary>
        /// Expects "employeeId,date"; single quotes in both fields are doubled before they go into
        /// literals. It returns company, payroll grade and class for an employee with
        /// EmployeeStatus '01' whose PHRPA0002 row is valid on the date. The LEFT JOIN keeps that
        /// row with null grade and class when PHRPA0003 has none, and gives one row per PHRPA0003
        /// row since that join has no date limit. Fewer than two fields throws
        /// IndexOutOfRangeException.
        /// </summary>
        public List<Dictionary<string, object>> GetEmployeeGradeClass(string _params)
        {
            List<Dictionary<string, object>> result = new List<Dictionary<string, object>>();
            IDatabase oDatabase = DatabaseFactory.Create();

            string[] datasplit = _params.Replace("'", "''").Split(',');

            string query = " SELECT  md2.CompanyID , " +
                            "          md3.PayrollGrade , " +
                            "          md3.PayrollClass " +
                            "  FROM    dbo.PHRPA0002  AS md2 WITH (NOLOCK) " +
                            "         LEFT JOIN PHRPA0003 AS md3 WITH (NOLOCK) ON md2.EmployeeID = md3.EmployeeID " +
                            " WHERE   md2.EmployeeStatus = '01' " +
                            "         AND md2.StartDate <= '" + datasplit[1] + "' " +
                            "         AND md2.EmployeeID = '" + datasplit[0] + "' " +
                            "         AND md2.EndDate >= '" + datasplit[1] + "'";

            string Appr = string.Empty;

            var grade = oDatabase.GetDataDictionaryByQuery(query, out Appr);


            if (grade.Count() > 0)
            {
                result = grade.ToList();
            }

            return result;
        }

        /// <summary>
        /// Returns PHRTVTOEMP rows matching the employee's company, payroll grade and class, with
        /// '*' matching any value, that are valid on the date in the second field. The raw _params
        /// goes to GetEmployeeGradeClass, which does its own quote doubling. Only the first
        /// returned row is used, and no row gives an empty result.
        /// </summary>
        public List<Dictionary<string, object>> PDSTVDEFAULT(string _params)
        {
            List<Dictionary<string, object>> result = new List<Dictionary<string, object>>();
            IDatabase oDatabase = DatabaseFactory.Create();

            string[] datasplit = _params.Replace("'", "''").Split(',');

            Dictionary<string, object> employeeGrade = GetEmployeeGradeClass(_params).FirstOrDefault();
            if (employeeGrade == null)
            {
                return result;
            }

            string query = " SELECT  *" +
                           "       FROM    PHRTVTOEMP " +
                           "       WHERE   ( PayrollClass = '*' " +
                           "                 OR PayrollClass = '" + EscapeSqlValue(employeeGrade["PayrollClass"].ToString()) + "'" +
                           "               ) " +
                           "               AND ( PayrollGrade = '*' " +
                           "                     OR PayrollGrade = '" + EscapeSqlValue(employeeGrade["PayrollGrade"].ToString()) + "'" +
                           "                   ) " +
                           "                AND ( CompanyID = '*' " +
                           "                     OR CompanyID = '" + EscapeSqlValue(employeeGrade["CompanyID"].ToString()) + "'" +
                           "                   ) " +
                           "                   AND StartDate <= '" + datasplit[1] + "' " +
                           "                   AND EndDate >= '" + datasplit[1] + "'";


            string Appr = string.Empty;

            var costtypefix = oDatabase.GetDataDictionaryByQuery(query, out Appr);

            if (costtypefix.Count() > 0)
            {
                result = costtypefix.ToList();
            }

            return result;
        }

        /// <summary>
        /// Like GetEmployeeGradeClass, but returns TravelClass and TravelGrade from PHRPA0060. The
        /// md60 date tests in the WHERE reject the null columns a missing join produces. So an
        /// employee with no PHRPA0060 row valid on the date yields no row despite the LEFT JOIN.
        /// </summary>
        public List<Dictionary<string, object>> GetEmployeeGradeClassMD(string _params)
        {
            List<Dictionary<string, object>> result = new List<Dictionary<string, object>>();
            IDatabase oDatabase = DatabaseFactory.Create();

            string[] datasplit = _params.Replace("'", "''").Split(',');

            string query = " SELECT  md2.CompanyID , " +
                           "          md60.TravelClass , " +
                           "         md60.TravelGrade " +
                           "   FROM    dbo.PHRPA0002 AS md2 WITH ( NOLOCK ) " +
                           "           LEFT JOIN PHRPA0060 AS md60 WITH ( NOLOCK ) ON md2.EmployeeID = md60.EmployeeID " +
                           "   WHERE   md2.EmployeeStatus = '01' " +
                           "          AND md2.StartDate <= '" + datasplit[1] + "' " +
                           "          AND md2.EmployeeID = '" + datasplit[0] + "' " +
                           "          AND md2.EndDate >= '" + datasplit[1] + "' " +
                           "          AND md60.StartDate <= '" + datasplit[1] + "' " +
                           "          AND md60.EndDate >= '" + datasplit[1] + "'";

            string Appr = string.Empty;

            var travelGradeClass = oDatabase.GetDataDictionaryByQuery(query, out Appr);


            if (travelGradeClass.Count() > 0)
            {
                result = travelGradeClass.ToList();
            }

            return result;
        }


        /// <summary>
        /// Needs at least four fields: employee ID, date, travel type and currency, or datasplit[3]
        /// throws. It returns phrtvtoroute rows for the employee's company, travel grade and class,
        /// each also matching '*', plus the given travel type or '*', all valid on the date.
        /// Returns empty when the employee has no travel grade row.
        /// </summary>
        public List<Dictionary<string, object>> PDSTVTOROUTE(string _params)
        {
            List<Dictionary<string, object>> result = new List<Dictionary<string, object>>();
            IDatabase oDatabase = DatabaseFactory.Create();

            string[] datasplit = _params.Replace("'", "''").Split(',');

            Dictionary<string, object> employeeGradeclass = GetEmployeeGradeClassMD(_params).FirstOrDefault();
            if (employeeGradeclass == null)
            {
                return result;
            }

            // Currency must match exactly; unlike the other columns it has no '*' alternative.
            string query = " SELECT  *" +
                         "        FROM    dbo.phrtvtoroute WITH ( NOLOCK )" +
                         "        WHERE   (CompanyID = '" + EscapeSqlValue(employeeGradeclass["CompanyID"].ToString()) + "' OR CompanyID='*')" +
                         "                AND( Currency = '" + datasplit[3] + "')" +
                         "                AND( TravelType = '" + datasplit[2] + "' OR TravelType='*')" +
                         "                AND( TravelGrade  = '" + EscapeSqlValue(employeeGradeclass["TravelGrade"].ToString()) + "' OR TravelGrade='*')" +
                         "                AND( TravelClass ='" + EscapeSqlValue(employeeGradeclass["TravelClass"].ToString()) + "' OR TravelClass='*')" +
                         "                AND StartDate <= '" + datasplit[1] + "'" +
                         "                AND EndDate >= '" + datasplit[1] + "'";

            string Appr = string.Empty;

            var travelroute = oDatabase.GetDataDictionaryByQuery(query, out Appr);

            if (travelroute.Count() > 0)
            {
                result = travelroute.ToList();
            }

            return result;
        }

        /// <summary>
        /// Same parameters, employee lookup and matching rules as PDSTVTOROUTE, applied to
        /// PHRTVTOACCOM.
        /// </summary>
        public List<Dictionary<string, object>> PDSTVTOACCOM(string _params)
        {
            List<Dictionary<string, object>> result = new List<Dictionary<string, object>>();
            IDatabase oDatabase = DatabaseFactory.Create();

            string[] datasplit = _params.Replace("'", "''").Split(',');

            Dictionary<string, object> employeeGradeclass = GetEmployeeGradeClassMD(_params).FirstOrDefault();
            if (employeeGradeclass == null)
            {
                return result;
            }

            string query = " SELECT  *" +
                          "        FROM    dbo.PHRTVTOACCOM WITH ( NOLOCK )" +
                          "       WHERE   (CompanyID = '" + EscapeSqlValue(employeeGradeclass["CompanyID"].ToString()) + "' OR CompanyID='*')" +
                          "                AND( Currency = '" + datasplit[3] + "')" +
                          "                AND( TravelType = '" + datasplit[2] + "' OR TravelType='*')" +
                          "                AND( TravelGrade  = '" + EscapeSqlValue(employeeGradeclass["TravelGrade"].ToString()) + "' OR TravelGrade='*')" +
                          "                AND( TravelClass ='" + EscapeSqlValue(employeeGradeclass["TravelClass"].ToString()) + "' OR TravelClass='*')" +
                          "                AND StartDate <= '" + datasplit[1] + "'" +
                          "                AND EndDate >= '" + datasplit[1] + "'";

            string Appr = string.Empty;

            var travelacco = oDatabase.GetDataDictionaryByQuery(query, out Appr);

            if (travelacco.Count() > 0)
            {
                result = travelacco.ToList();
            }

            return result;
        }




    }
}
