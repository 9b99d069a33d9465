/*
 * Runs read-only SQL lookups and returns each result row as a dictionary from column name to
 * value, gathered into a list. Every lookup other than the workflow outbox formats today's date
 * from DateConverter and the caller's value, escaped by EscapeSqlValue, into literal SQL text. It
 * runs that text on a fresh IDatabase from DatabaseFactory and hands back an empty list when no
 * rows come back. The outbox method works in two stages: it parses Token and ResultType entries
 * out of a comma-separated parameter string and resolves the user's employee ID, position and
 * approval groups. It then collects matching RegID values with one query and loads their details
 * with a second query, filtered by whatever parameter text is left. The only shared state is the
 * lazily created singleton.
 */
using SoldeVex.PriveBex.Data.Access;
using SoldeVex.PriveBex.Business.WorkFlow;
using SoldeVex.PriveBex.Data.Element;
using SoldeVex.PriveBex.Service.Data.Contract.Workflow;
using System.Linq;
using System;
using System.Collections.Generic;
using System.Text;
using System.Data;
using SoldeVex.PriveBex.Core.Util;
using System.Configuration;
using System.Data.SqlClient;
using SoldeVex.PriveBex.Data.Core;

namespace SoldeVex.PriveBex.Implementation.Data.Element
{
    public partial class LoadDataSet
    {
        /// <summary>
        /// Backing field for the singleton; it stays null until Instance is first read and is then
        /// reused for later calls.
        /// </summary>
        private static LoadDataSet instance;

        public static LoadDataSet Instance
        {
            get
            {
                // A new LoadDataSet is built only on the first read, while the field is still
                // null.
                if (instance == null)
                    instance = new LoadDataSet();
                return instance;
            }
        }

        /// <summary>
        /// Converts the value with Convert.ToString and doubles every single quote so it can be
        /// placed between quotes in SQL text, e.g. a'b becomes a''b. A null value becomes an empty
        /// string, so the query then compares against ''.
        /// </summary>
        private static string EscapeSqlValue(object value)
        {
            return Convert.ToString(value).Replace("'", "''");
        }

        /// <summary>
        /// Takes an employee ID and returns the absence types from PHRTMABSTYP that deduct quota
        /// (QuotaDeduction 'Y') and are valid today. A type is kept only if its AbsenceQuotaType
        /// appears in one of that employee's PHRPA0017 rows that is also valid today.
        /// </summary>
        public List<Dictionary<string, object>> PDSTMABSENTYPE(string _params)
        {
            IDatabase DB = DatabaseFactory.Create();
            string exception = string.Empty;
            List<Dictionary<string, object>> _tmpres = new List<Dictionary<string, object>>();

            // Today's date as text. The queries compare it as a string against the StartDate and
            // EndDate columns, so it has to be in the same text form those columns use.
            string Datenow = DateConverter.Instance.DatetimeToDateStrDB8(DateTime.Now);

            // {0} is the escaped employee ID. {1} is today's date and is reused for both the
            // PHRPA0017 window and the PHRTMABSTYP window.
            string _query = string.Format(@" SELECT  a.AbsenceType ,
                                             a.AbsenceTypeDesc ,
                                             a.AbsenceQuotaType ,
                                             a.LeaveQuota ,
                                             a.QuotaDeduction,
                                             a.PaidType  FROM    PHRTMABSTYP a  WHERE   a.QuotaDeduction = 'Y'
                                             AND a.AbsenceQuotaType IN ( SELECT  b.AbsenceQuotaType
                                                                         FROM    PHRPA0017 b
                                                                         WHERE   b.EmployeeID = '{0}'
                                                                                 AND b.StartDate <= '{1}'
                                                                                 AND b.EndDate >= '{1}' )
                                             AND a.StartDate <= '{1}'
                                             AND a.EndDate >= '{1}' "
                                             , EscapeSqlValue(_params)
                                             , Datenow
                                             );

            var data = DB.GetDataDictionaryByQuery(_query, out exception);
            // The rows are copied into the list only when some exist; otherwise the list created
            // above is returned, so callers get an empty list rather than null.
            if (data.Count() > 0)
            {
                _tmpres = data.ToList();
            }

            return _tmpres;
        }

        /// <summary>
        /// Takes an employee ID and returns Code/Desc pairs naming the employee and the medical
        /// family members who are valid today. The employee's own row carries the fixed code
        /// '0001'.
        /// </summary>
        public List<Dictionary<string,object>> CPDSMEDPATIENTNAME(string _params)
        {
            IDatabase DB = DatabaseFactory.Create();
            string exception = string.Empty;
            List<Dictionary<string, object>> _tmpres = new List<Dictionary<string, object>>(); 
            string Datenow = DateConverter.Instance.DatetimeToDateStrDB8(DateTime.Now);                        

            // @fam_type is declared as '' right before the IF. With it empty, the batch unions the
            // employee's full name from PHRPA0001 with the PHRPA0007 rows whose MedicalFlag is
            // 'y'. With '0001' it returns just the employee's name. With any other value it
            // returns family rows for that code, plus a Sequence column. The [Desc] aliases give
            // both halves of the union the same column names, and UNION drops duplicate rows.
            string _query = string.Format(@"DECLARE @fam_type VARCHAR(MAX)= ''
                                          IF ( @fam_type = '' )
                                              BEGIN
                                                  SELECT  '0001' Code ,
                                               FullName [Desc]
                                   FROM    dbo.PHRPA0001
                                       WHERE   EmployeeID = '{0}'
                                        AND  '{1}' BETWEEN StartDate AND EndDate
                            UNION
                            SELECT  MedicalFamilyCode [code] ,
                               Name [desc]
                    FROM    dbo.PHRPA0007 WITH ( NOLOCK )
                    WHERE   MedicalFlag = 'y'
                           AND EmployeeID = '{0}'
                           AND ( MedicalFamilyCode = @fam_type
                               OR @fam_type = ''
                               )
                           AND '{1}' BETWEEN StartDate AND EndDate
                              END
                          ELSE
                              IF ( @fam_type = '0001' )
                                  BEGIN
                                      SELECT TOP ( 1 )
                                              @fam_type Code ,
                                              FullName [Desc]
                                      FROM    dbo.PHRPA0001
                                      WHERE   EmployeeID = '{0}'
                                              AND '{1}' BETWEEN StartDate
                                                        AND     EndDate
                                  END
                              ELSE
                                  SELECT  MedicalFamilyCode [Code] ,
                                          Name [Desc] ,
                                          Sequence
                                  FROM    dbo.PHRPA0007 WITH ( NOLOCK )
                                  WHERE   MedicalFlag = 'y'
                                          AND EmployeeID = '{0}'
                                          AND MedicalFamilyCode = @fam_type
                                          AND '{1}' BETWEEN StartDate
                                                    AND     EndDate
                        OR MedicalFamilyCode = ''", EscapeSqlValue(_params), Datenow);

            var data = DB.GetDataDictionaryByQuery(_query, out exception);
            if (data.Count() > 0)
            {
                _tmpres = data.ToList();
            }

            return _tmpres;
        }

        /// <summary>
        /// Returns the PHROM0002 relationships from class DT to class DG with direction B that are
        /// valid today, along with the DT object's description from PHROM0001. A non-empty argument
        /// limits the rows to one RelationshipObject; an empty string returns them all.
        /// </summary>
        public List<Dictionary<string, object>> CPDSTRNTYPE(string _params)
        {
            IDatabase DB = DatabaseFactory.Create();
            string exception = string.Empty;
            List<Dictionary<string, object>> _tmpres = new List<Dictionary<string, object>>();
            string Datenow = DateConverter.Instance.DatetimeToDateStrDB8(DateTime.Now);
            string _filtertyp = "";
             // Only the empty string skips the filter. A null argument passes this check, and
             // EscapeSqlValue turns it into an empty-string comparison.
             if(_params != "")
            {
                _filtertyp = " AND DT.RelationshipObject = '" + EscapeSqlValue(_params) + "' ";
            }


            // The format string has no placeholders; the date is joined in by concatenation. The
            // text ends inside the WHERE clause, so the filter appended later simply adds one more
            // AND condition.
            string _query = string.Format(@" SELECT    DT.ObjectID ObjectId ,
            DT.RelationshipObject RelObject ,
            Obj.ObjectDescription ObjectDesc
            FROM dbo.PHROM0002 DT
            INNER JOIN dbo.PHROM0001 Obj ON DT.ObjectID = Obj.ObjectID
            AND Obj.ObjectClass = 'DT'
            WHERE DT.ObjectClass = 'DT'
            AND DT.RelationshipClass = 'DG'
            AND DT.RelationshipDirectory = 'B'
            AND DT.StartDate <= '" + Datenow + @"'
            AND DT.EndDate >= '" + Datenow + "' ");

            // The optional filter goes on the end of the query, which works only because the
            // SELECT has no ORDER BY or GROUP BY after its WHERE.
            var data = DB.GetDataDictionaryByQuery(_query + _filtertyp, out exception);
            if(data.Count() > 0)
                {
                    _tmpres = data.ToList();
                 }

            return _tmpres;
        }

        /// <summary>
        /// Returns the PHROM0002 links from class DE to class DT with direction B that are valid
        /// today, with their PHROM0001 descriptions. A DE row is kept only if a PHROM0035 row for
        /// it has Status 'P' and its parent DT is valid today in PHROM0028. A non-empty argument
        /// restricts the rows to one parent DT through RelationshipObject.
        /// </summary>
        public List<Dictionary<string, object>> CPDSTRNEVENT(string _params)
        {
            IDatabase DB = DatabaseFactory.Create();
            string exception = string.Empty;
            List<Dictionary<string, object>> _tmpres = new List<Dictionary<string, object>>();
            string Datenow = DateConverter.Instance.DatetimeToDateStrDB8(DateTime.Now);
            string _filtertyp = "";
            // Same rule as in CPDSTRNTYPE: an empty string means no filter, and null becomes a
            // filter on ''.
            if (_params != "")
            {
                _filtertyp = " AND DE.RelationshipObject = '" + EscapeSqlValue(_params) + "' ";
            }

            string _query = string.Format(
            @" SELECT    DE.ObjectID ObjectId ,
            DE.RelationshipObject RelObject ,
            Obj.ObjectDescription ObjectDesc
            FROM dbo.PHROM0002 DE
            INNER JOIN dbo.PHROM0001 Obj ON DE.ObjectID = Obj.ObjectID
            AND Obj.ObjectClass = 'DE'
            INNER JOIN dbo.PHROM0035 Det ON Det.ObjectID = Obj.ObjectID
            AND Det.Status = 'P'
            INNER JOIN dbo.PHROM0028 DT ON DT.ObjectID = DE.RelationshipObject
            AND DT.StartDate <= '" + Datenow + @"'
            AND DT.EndDate >= '" + Datenow + @"'
            AND Det.Status = 'P'
            WHERE DE.ObjectClass = 'DE'
            AND DE.RelationshipClass = 'DT'
            AND DE.RelationshipDirectory = 'B'
            AND DE.StartDate <= '" + Datenow + @"'
            AND DE.EndDate >= '" + Datenow + "' ");

            // As in CPDSTRNTYPE, the filter is appended after the WHERE conditions, which end the
            // query text.
            var data = DB.GetDataDictionaryByQuery(_query+_filtertyp, out exception);
            if (data.Count() > 0)
            {
                _tmpres = data.ToList();
            }
            return _tmpres;
        }

        /// <summary>
        /// Takes an employee ID and returns the absence types usable in a workflow. All types that
        /// do not deduct quota are included. Types that do deduct quota are included only when the
        /// employee has a PHRPA0017 row for that quota type whose deduction window covers today.
        /// UNION removes any duplicates between the two halves.
        /// </summary>
        public List<Dictionary<string, object>> PDSTMABSENCETYPEWF(string _params)
        {
            IDatabase DB = DatabaseFactory.Create();
            string exception = string.Empty;
            List<Dictionary<string, object>> _tmpres = new List<Dictionary<string, object>>();

            string Datenow = DateConverter.Instance.DatetimeToDateStrDB8(DateTime.Now);

            // In the second half, the RIGHT JOIN keeps every PHRPA0017 row, filling in nulls where
            // the ON conditions fail. The WHERE test on tabsence.quotadeduction then removes those
            // null rows, so only PHRPA0017 rows that match the employee and date survive. The date
            // is concatenated in directly, not passed through {1}.
            string _query = string.Format(@" SELECT  tabsence.AbsenceType ,
                                             tabsence.AbsenceTypeDesc ,
                                             tquota.AbsenceQuotaType ,
                                             tabsence.QuotaDeduction
                                            FROM    dbo.PHRTMABSTYP AS tabsence
                                            LEFT JOIN dbo.PHRTMQUOTYP AS tquota ON tquota.AbsenceQuotaType = tabsence.AbsenceQuotaType
                                            WHERE   tabsence.QuotaDeduction = 'N'
                                            UNION
                                            SELECT  tabsence.AbsenceType ,
                                                    tabsence.AbsenceTypeDesc ,
                                                    tquota.AbsenceQuotaType ,
                                                    tabsence.QuotaDeduction
                                            FROM    dbo.PHRTMABSTYP AS tabsence
                                                    LEFT JOIN dbo.PHRTMQUOTYP AS tquota
                                                        ON tquota.AbsenceQuotaType = tabsence.AbsenceQuotaType
                                                    RIGHT JOIN dbo.PHRPA0017 AS md17
                                                        ON md17.AbsenceQuotaType = tabsence.AbsenceQuotaType
                                                            AND md17.EmployeeID = '{0}'
                                                            AND md17.StartDeduction <= '" + Datenow + "' AND md17.EndDeduction >= '" + Datenow + @"'
                                            WHERE   tabsence.quotadeduction = 'Y' ", EscapeSqlValue(_params), Datenow
                                             );

            var data = DB.GetDataDictionaryByQuery(_query, out exception);
            if (data.Count() > 0)
            {
                _tmpres = data.ToList();
            }

            return _tmpres;
        }

        /// <summary>
        /// Takes a user name and lists reminder tasks from PHRPA0052. Each row carries the
        /// employee's picture, name, organization, position, task type and status descriptions, and
        /// the PIC fields, and the list is ordered by DateOfTask.
        /// </summary>
        public List<Dictionary<string, object>> GetEmployeeReminder(string _params)
        {
            IDatabase DB = DatabaseFactory.Create();
            string exception = string.Empty;
            List<Dictionary<string, object>> _tmpres = new List<Dictionary<string, object>>();

            string Datenow = DateConverter.Instance.DatetimeToDateStrDB8(DateTime.Now);

            // Bulan and Tanggal are two-character slices of DateOfTask, starting at positions 5
            // and 7. Picture falls back to 'nophoto.gif' when it is null or empty. The
            // PCMEPGROUPPICREMINDER join matches only that user's own group row, so UserName is
            // null unless the user belongs to the task's group. SQL evaluates AND before OR, so
            // the outer StartDate/EndDate tests group with the PIC1 test only. The inner query's
            // date filters on md1, md2 and md52 still apply to every row.
            string _query = string.Format(@" SELECT *
                                              FROM   ( SELECT    SUBSTRING(DateOfTask, 5, 2) AS Bulan ,
                        SUBSTRING(DateOfTask, 7, 2) AS Tanggal ,
                        CASE WHEN ( md1.Picture = '' )
                                 OR ( md1.Picture IS NULL )
                             THEN 'nophoto.gif'
                             ELSE md1.Picture
                        END AS Picture ,
                        ( md52.EmployeeID + ' - ' + md1.FullName ) AS Employee ,
                        md52.StartDate ,
                        md52.EndDate ,
                        om11.ObjectDescription AS Organization ,
                        om1.ObjectDescription AS Position ,
                        md52.DateOfTask ,
                        pc.TaskTypeDescription ,
                        md52.TaskStatus ,
		                stat.TaskStatusDescription,
                        md52.Notes ,
                        md52.GroupID ,
                        md52.PIC1 ,
                        md52.PIC2 ,
                        md52.PIC3 ,
                        md52.PIC4 ,
                        pic.UserName
                 FROM      phrpa0052 AS md52 with (nolock)
                        LEFT JOIN phrpa0001 AS md1 with (nolock) ON md52.EmployeeID = md1.EmployeeID
                        LEFT JOIN phrpa0002 AS md2 with (nolock) ON md52.EmployeeID = md2.EmployeeID
                        LEFT JOIN PHRPATASKTYP AS pc with (nolock) ON md52.TaskType = pc.TaskType
                        LEFT JOIN PHRPATASKSTAT AS stat with (nolock) ON md52.TaskStatus = stat.TaskStatus
                        LEFT JOIN phrom0001 AS om1 with (nolock) ON md2.Position = om1.ObjectID
                                                         AND ObjectClass = 'P'
                        LEFT JOIN phrom0001 AS om11 with (nolock) ON md2.Organization = om11.ObjectID
                                                          AND om11.ObjectClass = 'O'
                        LEFT JOIN PCMEPGROUPPICREMINDER AS pic with (nolock) ON md52.GroupID = pic.GroupID AND pic.UserName = '{1}'
                 WHERE md1.StartDate <= '{0}'
                     AND md1.EndDate >= '{0}'
                     AND md2.StartDate <= '{0}'
                     AND md2.EndDate >= '{0}'
                     AND md52.StartDate <= '{0}'
                     AND md52.EndDate >= '{0}'
                      ) AS tbl
              WHERE  StartDate <= '{0}'
                     AND EndDate >= '{0}'
                     AND PIC1 = '{1}' OR PIC2 = '{1}' OR PIC3 = '{1}' OR PIC4 = '{1}' OR UserName = '{1}'
               ORDER BY DateOfTask ASC ", Datenow, EscapeSqlValue(_params));

            var data = DB.GetDataDictionaryByQuery(_query, out exception);
            if (data.Count() > 0)
            {
                _tmpres = data.ToList();
            }

            return _tmpres;
        }

        /// <summary>
        /// Builds a workflow list for the user named by the token inside _params. With ResultType 1
        /// it lists unfinished runs where the user is EmpIDAs; otherwise it lists runs awaiting the
        /// user's approval or handled by the user as PIC. Every other entry in _params becomes an
        /// extra filter on the final result. It returns an empty list when no token is given or no
        /// run matches.
        /// </summary>
        public List<Dictionary<string, object>> PDSWFOUTBOX0002(string _params)
        {
            IDatabase DB = DatabaseFactory.Create();
            // The SolreraDataAccess section supplies the connection for DBWF, which runs the final
            // parameterized query. If the section is missing or has another type, the as-cast
            // gives null and the next line throws.
            DataConfigSection dataConfig = ConfigurationManager.GetSection("SolreraDataAccess") as DataConfigSection;
            DbAccess DBWF = new DbAccess(dataConfig.DatabaseType, dataConfig.Server, dataConfig.Database, dataConfig.User, dataConfig.Password);
            List<Dictionary<string, object>> _tmpres = new List<Dictionary<string, object>>();
            string Datenow = DateConverter.Instance.DatetimeToDateStrDB8(DateTime.Now);

            StringBuilder _querywhr = new StringBuilder();
            StringBuilder _root = new StringBuilder();
            List<string> results = new List<string>();

            IWorkFlow iwork = new WorkFlowImplementation();
            WorkFlowInbox resultWorkFlow = new WorkFlowInbox();

            WfUserLogin resultUserByToken;

            string exception = string.Empty;
            string QueryToken = string.Empty;
            string ResultType = string.Empty;
            string Token = string.Empty;


            // QueryToken starts as the whole parameter string. The Token and ResultType entries
            // are cut out of it below, so only the remaining entries are turned into filters
            // later.
            QueryToken = _params;

            // Entries are split on commas, with empty ones dropped. A matching entry is read as a
            // name, a bracketed part and a value: for Token[op]abc, strbetween is op, splitting on
            // [op] gives Token and abc, and Token becomes abc.
            string[] param = _params.Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries);
            for (int i = 0; i < param.Length; i++)
            {
                // Contains matches anywhere in the entry, so any entry with Token in its text is
                // treated as the token entry. An entry that matches but has no brackets gives a
                // negative length to Substring and throws.
                if (param[i].Contains("Token"))
                {
                    string a = param[i];
                    // Replace removes every occurrence of this entry's text from QueryToken, but
                    // the commas around it stay.
                    QueryToken = QueryToken.Replace(a, "");

                    int index1 = a.IndexOf("[") + 1;
                    int index2 = a.IndexOf("]");
                    string strbetween = a.Substring(index1, (index2 - index1));
                    string[] a1 = a.Split(new string[] { "[" + strbetween + "]" }, StringSplitOptions.RemoveEmptyEntries);
                    // Token is set only when the split gives exactly two pieces. An entry with an
                    // empty value, such as Token[op], yields one piece and leaves Token unset.
                    if (a1.Length == 2)
                    {
                        Token = a1[1];
                    }

                }

                // ResultType is parsed the same way as Token. An entry containing both words goes
                // through both blocks.
                if (param[i].Contains("ResultType"))
                {
                    string b = param[i];
                    QueryToken = QueryToken.Replace(b, "");

                    int index11 = b.IndexOf("[") + 1;
                    int index22 = b.IndexOf("]");
                    string strbetween2 = b.Substring(index11, (index22 - index11));
                    string[] b2 = b.Split(new string[] { "[" + strbetween2 + "]" }, StringSplitOptions.RemoveEmptyEntries);
                    if (b2.Length == 2)
                    {
                        ResultType = b2[1];
                    }

                }
            }

            // Without a token the method returns the empty list before running any query.
            if (string.IsNullOrWhiteSpace(Token))
                return _tmpres;

            // The token is resolved to a user, and the workflow login for that user provides
            // emp_id, which every later query filters on.
            UserData user = UserData.GetByToken(Token);

            resultUserByToken = iwork.GetUserLogin(user);

            // The RoleID values from PCMWFCUSTGRUPAPPR for this employee are the approval groups
            // used in the approver conditions below.
            List<WhereClause> wcGr = new List<WhereClause>();
            wcGr.Add(new WhereClause() { FieldName = "EmployeeID", Operator = WhereClauseOperator.Equal, TargetValue = resultUserByToken.emp_id });
            var dsGr = DB.GetData("PCMWFCUSTGRUPAPPR", wcGr);

            List<string> Group = new List<string>();
            foreach (var item in dsGr)
            {
                Group.Add(item["RoleID"].ToString());
            }

            string Position = resultWorkFlow.GetPositionOfEmp(resultUserByToken.emp_id);

            // ResultType 1 lists runs with WorkflowStatus 'U' where the user is EmpIDAs. The two
            // halves split them by whether the user is also EmpIDCreate. Because the halves cannot
            // overlap, UNION ALL adds no duplicates between them.
            if (ResultType == "1")
            {
                _querywhr.Clear();
                _querywhr.Append(" SELECT DISTINCT runmain.RegID ");
                _querywhr.Append("   FROM PCMWFRUNMAIN AS runmain WITH ( NOLOCK ) ");
                _querywhr.AppendFormat(@"  WHERE runmain.EmpIDCreate = '{0}' ", resultUserByToken.emp_id);
                _querywhr.AppendFormat(@"    AND runmain.EmpIDAs = '{0}' ", resultUserByToken.emp_id);
                _querywhr.Append(@"          AND runmain.WorkflowStatus = 'U' ");
                _querywhr.Append(" UNION ALL ");
                _querywhr.Append(" SELECT DISTINCT runmain.RegID ");
                _querywhr.Append("   FROM PCMWFRUNMAIN AS runmain WITH ( NOLOCK ) ");
                _querywhr.AppendFormat(" WHERE runmain.EmpIDCreate != '{0}' ", resultUserByToken.emp_id);
                _querywhr.AppendFormat(" AND runmain.EmpIDAs = '{0}' ", resultUserByToken.emp_id);
                _querywhr.Append(" AND runmain.WorkflowStatus = 'U' ");

                IEnumerable<Dictionary<string, object>> data = DB.GetDataDictionaryByQuery(_querywhr.ToString(), out exception);
                foreach (var item in data)
                {
                    results.Add(item["RegID"].ToString());
                }

            }
            else
            {
                // This branch finds unfinished runs the user neither created nor acts for. The
                // approver row at the task's current Sequence must match the user's employee ID,
                // the user's position, or one of the user's groups.
                _querywhr.Clear();
                _querywhr.Append(" SELECT DISTINCT runtask.RegID ");
                _querywhr.Append("   FROM PCMWFRUNMAIN AS runmain WITH ( NOLOCK ) , ");
                _querywhr.Append("        PCMWFRUNTASK AS runtask WITH ( NOLOCK ) , ");
                _querywhr.Append("        PCMWFRUNAPPR AS runapv WITH ( NOLOCK ) ");
                _querywhr.Append("  WHERE runmain.WorkflowStatus = 'U' ");
                _querywhr.Append("    AND runtask.RegID = runmain.RegID ");
                _querywhr.Append("    AND runapv.RegID = runtask.RegID ");
                _querywhr.Append("    AND runapv.Sequence = runtask.Sequence ");
                _querywhr.AppendFormat("   AND ( runmain.EmpIDCreate != '{0}' ", resultUserByToken.emp_id);
                _querywhr.AppendFormat("     AND runmain.EmpIDAs != '{0}' ) ", resultUserByToken.emp_id);
                _querywhr.AppendFormat("   AND ( ( runapv.EmployeeID = '{0}' ", resultUserByToken.emp_id);
                // The != '' guards stop an empty employee ID or Position from matching approver
                // rows whose EmployeeID or Position is blank.
                _querywhr.AppendFormat("      AND '{0}' != '' ) ", resultUserByToken.emp_id);
                _querywhr.AppendFormat(" OR ( runapv.Position = '{0}' AND '{0}' != '' ) ", Position);
                // Blank group names are skipped for the same reason, so they cannot match blank
                // Groups values.
                foreach (var item in Group)
                {
                    if (!string.IsNullOrWhiteSpace(item))
                    {
                        _querywhr.AppendFormat(" OR runapv.Groups = '{0}' ", item);
                    }
                }
                _querywhr.Append("                           ) ");
                // The second half adds runs whose task at that Sequence has TaskStatus 'C' and
                // lists the user as PICEmpID in PCMWFRUNPIC. Here the approver must be a different
                // employee, or must match the user's position or one of the user's groups.
                _querywhr.Append(" UNION ALL ");
                _querywhr.Append(" SELECT DISTINCT runtask.RegID ");
                _querywhr.Append("   FROM PCMWFRUNMAIN AS runmain WITH ( NOLOCK ) , ");
                _querywhr.Append("        PCMWFRUNTASK AS runtask WITH ( NOLOCK ) , ");
                _querywhr.Append("        PCMWFRUNAPPR AS runapv WITH ( NOLOCK ) , ");
                _querywhr.Append("        PCMWFRUNPIC AS runpic WITH ( NOLOCK ) ");
                _querywhr.Append("  WHERE runmain.WorkflowStatus = 'U' ");
                _querywhr.Append("    AND runtask.RegID = runmain.RegID ");
                _querywhr.Append("    AND runapv.RegID = runtask.RegID ");
                _querywhr.Append("    AND runpic.RegID = runapv.RegID ");
                _querywhr.Append("    AND runpic.Sequence = runapv.Sequence ");
                _querywhr.Append("    AND runapv.Sequence = runtask.Sequence ");
                _querywhr.AppendFormat("  AND runmain.EmpIDCreate != '{0}' ", resultUserByToken.emp_id);
                _querywhr.AppendFormat("  AND runmain.EmpIDAs != '{0}' ", resultUserByToken.emp_id);
                _querywhr.Append("  AND runtask.TaskStatus = 'C' ");
                _querywhr.AppendFormat(" AND runpic.PICEmpID = '{0}' ", resultUserByToken.emp_id);
                _querywhr.AppendFormat(" AND ( ( runapv.EmployeeID != '{0}' ", resultUserByToken.emp_id);
                _querywhr.AppendFormat("     AND '{0}' != '' ) ", resultUserByToken.emp_id);
                _querywhr.AppendFormat(" OR ( runapv.position = '{0}' AND '{0}' != '' ) ", Position);
                foreach (var item in Group)
                {
                    if (!string.IsNullOrWhiteSpace(item))
                    {
                        _querywhr.AppendFormat(" OR runapv.Groups = '{0}' ", item);
                    }
                }
                _querywhr.Append("                           ) ");

                IEnumerable<Dictionary<string, object>> data = DB.GetDataDictionaryByQuery(_querywhr.ToString(), out exception);
                foreach (var item in data)
                {
                    results.Add(item["RegID"].ToString());
                }
            }

            // The detail query runs only when at least one RegID was found; otherwise the empty
            // list is returned.
            if (results.Count() > 0)
            {
                // The inner SELECT is wrapped as Tbl so the filters built from QueryToken and the
                // ORDER BY can use the output column names. LastAction, LastActionPIC and
                // LastActionDate come from the run's PCMWFRUNTASK row with the highest Sequence
                // among FlowType 200 or 400. That date is ExecuteDate, or InboundDate when
                // ExecuteDate is null or empty. StartDate and EndDate both take the first eight
                // characters of CreateDate.
                _root.Append(" SELECT  * FROM ( SELECT DISTINCT ");
                _root.Append("                        runmain.CreateDate , ");
                _root.Append("                        runmain.ChangeDate , ");
                _root.Append("                        runmain.BizProcID , ");
                _root.Append("                        defproc.BizProcessName , ");
                _root.Append("                        runmain.RegID , ");
                _root.Append("                        runmain.TaskIDLast AS TaskIDRun , ");
                _root.Append("                        runmain.BizflowID AS BizFlowID , ");
                _root.Append("                        ( SELECT TOP ( 1 ) ");
                _root.Append("                                    defwf.BizFlowName ");
                _root.Append("                          FROM      PCMWFDEFBIZFLOW AS defwf WITH ( NOLOCK ) ");
                _root.Append("                          WHERE     defwf.BizFlowID = runmain.BizflowID ");
                _root.Append("                                    AND defwf.Active = '1' ");
                _root.Append("                        ) AS BizFlowName , ");
                _root.Append("                        0 Sequence , ");
                _root.Append("                        runmain.EmpIDCreate AS RequesterID , ");
                _root.Append("                        runmain.EmpIDCreate + ' - ' ");
                _root.Append("                        + ( SELECT TOP ( 1 ) ");
                _root.Append("                                    p.FullName ");
                _root.Append("                            FROM    PHRPA0001 AS p WITH ( NOLOCK ) ");
                _root.AppendFormat("                      WHERE   p.StartDate <= {0} ", Datenow);
                _root.AppendFormat("                          AND p.EndDate >= {0} ", Datenow);
                _root.Append("                         AND EmployeeID = runmain.EmpIDCreate ) AS RequesterIDName , ");
                _root.Append("                        runmain.EmpIDAs AS OnBehalf , ");
                _root.Append("                        runmain.EmpIDAs + ' - ' + pers.FullName AS OnBehalfName , ");
                _root.Append("                        ( SELECT TOP ( 1 ) ");
                _root.Append("                                    deftask.TaskName ");
                _root.Append("                          FROM      PCMWFDEFTASK AS deftask WITH ( NOLOCK ) ");
                _root.Append("                          WHERE     deftask.TaskID = runmain.TaskIDLast ");
                _root.Append("                                AND deftask.BizFlowID = runmain.BizflowID ");
                _root.Append("                                    AND deftask.Active = '1' ) AS TaskName , ");
                _root.Append("                        runmain.Description , ");
                _root.Append("                        runmain.Subject , ");
                _root.Append("                        ( SELECT TOP ( 1 ) ");
                _root.Append("                                    ( SELECT TaskName ");
                _root.Append("                                      FROM      PCMWFDEFTASK ");
                _root.Append("                                      WHERE     BizFlowID = a.BizFlowID ");
                _root.Append("                                                AND TaskID = a.TaskID ");
                _root.Append("                                    ) ");
                _root.Append("                          FROM      PCMWFRUNTASK a ");
                _root.Append("                          WHERE     RegID = runmain.RegID ");
                _root.Append("                                    AND a.FlowType IN ( '200', '400' ) ");
                _root.Append("                          ORDER BY  a.Sequence DESC ");
                _root.Append("                        ) AS LastAction , ");
                _root.Append("                        ( SELECT TOP ( 1 ) ");
                _root.Append("                                    ExecuteUser ");
                _root.Append("                          FROM      PCMWFRUNTASK a ");
                _root.Append("                          WHERE     RegID = runmain.RegID ");
                _root.Append("                                    AND a.FlowType IN ( '200', '400' ) ");
                _root.Append("                          ORDER BY  a.Sequence DESC ");
                _root.Append("                        ) AS LastActionPIC , ");
                _root.Append("                        ( SELECT TOP ( 1 ) ");
                _root.Append("                                    CASE WHEN ( ExecuteDate IS NOT NULL ");
                _root.Append("                                                AND ExecuteDate <> '' ");
                _root.Append("                                              ) THEN ExecuteDate ");
                _root.Append("                                         ELSE InboundDate ");
                _root.Append("                                    END ");
                _root.Append("                          FROM      PCMWFRUNTASK a ");
                _root.Append("                          WHERE     RegID = runmain.RegID ");
                _root.Append("                                    AND a.FlowType IN ( '200', '400' ) ");
                _root.Append("                          ORDER BY  a.Sequence DESC ");
                _root.Append("                        ) AS LastActionDate , ");
                _root.Append("                        ( SELECT    SUBSTRING(CreateDate, 1, 8) ");
                _root.Append("                          FROM      PCMWFRUNMAIN ");
                _root.Append("                          WHERE     RegID = runmain.RegID ");
                _root.Append("                        ) AS StartDate , ");
                _root.Append("                        ( SELECT    SUBSTRING(CreateDate, 1, 8) ");
                _root.Append("                          FROM      PCMWFRUNMAIN ");
                _root.Append("                          WHERE     RegID = runmain.RegID ");
                _root.Append("                        ) AS EndDate ");
                // pers supplies the name of the EmpIDAs employee, valid today. runbizdata and
                // defproc restrict the runs to those linked to an active business process.
                _root.Append("              FROM      PCMWFRUNMAIN AS runmain WITH ( NOLOCK ) , ");
                _root.Append("                        PHRPA0001 AS pers WITH ( NOLOCK ) , ");
                _root.Append("                        PCMWFRUNBIZDATA AS runbizdata WITH ( NOLOCK ) , ");
                _root.Append("                        PCMWFDEFBIZPROC AS defproc WITH ( NOLOCK ) ");
                _root.Append("              WHERE     runbizdata.RegID = runmain.RegID ");
                _root.Append("                        AND defproc.Active = '1' ");
                _root.Append("                        AND defproc.BizProcessID = runbizdata.BizProcessID ");
                _root.Append("                        AND ( pers.EmployeeID = runmain.EmpIDAs ) ");
                _root.AppendFormat("                        AND pers.StartDate <= {0} ", Datenow);
                _root.AppendFormat("                        AND pers.EndDate >= {0} ", Datenow);
                _root.Append(" AND ");
                // The RegIDs are joined with a leading comma, which is then cut off: 12 and 15
                // give ,12,15 and then 12,15. The values go into the IN list without quotes.
                string allmember = "";
                foreach (string f in results)
                {
                    allmember = allmember + "," + f;
                }

                // Safe to index because results is non-empty here, so allmember starts with a
                // comma and has at least one character.
                allmember = allmember.Substring(1, (allmember.Length - 1));
                _root.AppendFormat(" runmain.RegID IN ( {0} ) ", allmember);
                _root.Append(" ) AS Tbl ");
                List<WhereClause> _wc = new List<WhereClause>();
                // The leftover parameter text becomes WhereClause entries.
                // ConstructSQLQueryWhereClause turns them into SQL text plus the DbParameter
                // values it refers to.
                _wc = DictionaryData.Instance.GetWhereClauseByString(QueryToken);

                DbParameter[] _prm = new DbParameter[0];
                DbParameter[] _prmout = new DbParameter[0];
                string _strwhr = DB.ConstructSQLQueryWhereClause(_wc, out _prm);
                // The filter text is appended after the Tbl alias only when there are clauses, so
                // it applies to the columns of the wrapped result.
                if (_wc.Count > 0)
                {
                    _root.Append(_strwhr);
                }

                _root.Append(" ORDER BY RegID DESC ");

                // The final query runs on DBWF, not DB, so the parameters from
                // ConstructSQLQueryWhereClause are bound to their placeholders there.
                _tmpres = DBWF.ExecuteToDictionary(_prm, out _prmout, _root.ToString(), out exception);

            }

            return _tmpres;
        }
    }
}
