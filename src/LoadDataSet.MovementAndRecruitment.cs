/*
 * Serves effective-dated lookup lists, recruitment history views and a few employee-status
 * updates. Each public method takes one string argument and returns rows as column-name-to-value
 * dictionaries. Most build inline SQL and run it in one of two ways: through
 * DatabaseFactory.Create() and GetDataDictionaryByQuery, or through a DbAccess object built from
 * the data-access configuration section and ExecuteToDictionary. CekPosVacant and SendMail use
 * GetData/UpdateData with WhereClause lists instead, and they write data or send mail as a side
 * effect. No state is shared between methods; each call creates its own database objects, so the
 * methods can be called in any order.
 */
#region Using
using SoldeVex.PriveBex.Data.Access;
using SoldeVex.PriveBex.Data.Element;
using System.Collections.Generic;
using System;
using System.Linq;
using System.Text;
using SoldeVex.PriveBex.Core.Util;
using SoldeVex.PriveBex.Business.WorkFlow;
using System.Configuration;
using SoldeVex.PriveBex.Core.MailUtility;
using SoldeVex.PriveBex.Core.Application.Message;

#endregion

namespace SoldeVex.PriveBex.Implementation.Data.Element
{
    public partial class LoadDataSet
    {
        /// <summary>
        /// Returns the area rows whose StartDate..EndDate range contains today, optionally narrowed
        /// to one CompanyID passed in _params.
        /// </summary>
        public List<Dictionary<string, object>> PDSMOVEMPAREA(string _params) {
            var _db = DatabaseFactory.Create();
            string _errorMessage = string.Empty;
            List<Dictionary<string, object>> _res = new List<Dictionary<string, object>>();

            // Today's date is compared as text against the StartDate/EndDate columns, so both
            // sides must use the same fixed-width, most-significant-first date format for the <=
            // and >= tests to hold.
            var _curDate = DateConverter.Instance.DatetimeToDateStrDB8(DateTime.Now);

            var _cmp = "";
            // Only an exact empty string skips the filter; null passes this test and, through the
            // ?? below, becomes a filter on '' that matches only rows with an empty CompanyID.
            if (_params != "")
            {
                // Single quotes are doubled so the value stays inside its SQL literal (A'B becomes
                // 'A''B'); the leading AND works because the filter is appended after the base
                // query's WHERE.
                _cmp = " AND AREA.CompanyID = '" + (_params ?? "").Replace("'", "''") + "' " ;
            }

            StringBuilder _query = new StringBuilder(String.Format(@" SELECT AREA.EmployeeArea  ,
            AREA.EmployeeAreaDescription ,
            AREA.CompanyID  " 
            + " FROM dbo.PCMEPEMPAREA AREA WITH (NOLOCK) "
            + " WHERE AREA.StartDate <= '" + _curDate + "' " +
            " AND AREA.EndDate >= '" + _curDate + "' "
                ));


            // When the query returns no rows, the empty list created at the top is returned rather
            // than the query result.
            var PDSData = _db.GetDataDictionaryByQuery(_query.ToString() + _cmp, ref _errorMessage);
            if (PDSData.Count() > 0) {
                _res = PDSData.ToList();
            }

            return _res;
        }

        /// <summary>
        /// Returns office rows valid today; _params filters on EmployeeArea, the same column name
        /// PDSMOVEMPAREA returns, so an area value from there can be passed straight in.
        /// </summary>
        public List<Dictionary<string, object>> PDSMOVEMPOFFICE(string _params)
        {
            var _db = DatabaseFactory.Create();
            string _errorMessage = string.Empty;
            List<Dictionary<string, object>> _res = new List<Dictionary<string, object>>();

            var _curDate = DateConverter.Instance.DatetimeToDateStrDB8(DateTime.Now);

            var _cmp = "";
            if (_params != "")
            {
                _cmp = " AND OFC.EmployeeArea = '" + (_params ?? "").Replace("'", "''") + "' ";
            }

            StringBuilder _query = new StringBuilder(String.Format(@" SELECT OFC.EmployeeOffice  ,
            OFC.EmployeeOfficeDesc ,
            OFC.EmployeeArea  " 
            + " FROM dbo.PCMEPEMPOFF OFC WITH (NOLOCK) "
            + " WHERE OFC.StartDate <= '" + _curDate + "' " +
            " AND OFC.EndDate >= '" + _curDate + "' "
                ));

            var PDSData = _db.GetDataDictionaryByQuery(_query.ToString() + _cmp, ref _errorMessage);
            if (PDSData.Count() > 0)
            {
                _res = PDSData.ToList();
            }

            return _res;
        }

        /// <summary>
        /// Returns payroll grade rows valid today, optionally narrowed to the PayrollClass given in
        /// _params, with the same empty-string and null handling as the area lookup.
        /// </summary>
        public List<Dictionary<string, object>> PDSMOVEMPPYGRADE(string _params)
        {
            var _db = DatabaseFactory.Create();
            string _errorMessage = string.Empty;
            List<Dictionary<string, object>> _res = new List<Dictionary<string, object>>();

            var _curDate = DateConverter.Instance.DatetimeToDateStrDB8(DateTime.Now);

            var _cmp = "";
            if (_params != "")
            {
                _cmp = " AND GRAD.PayrollClass = '" + (_params ?? "").Replace("'", "''") + "' ";
            }

            StringBuilder _query = new StringBuilder(String.Format(@"SELECT  GRAD.PayrollGrade , 
                                                            GRAD.PayrollGradeDescription , 
                                                            GRAD.PayrollClass 
                                                    FROM    dbo.PHRPYPGRAD GRAD WITH ( NOLOCK )
                                                    WHERE GRAD.StartDate <= '" + _curDate + "' " +
            " AND GRAD.EndDate >= '" + _curDate + "' "
                ));

            var PDSData = _db.GetDataDictionaryByQuery(_query.ToString() + _cmp, ref _errorMessage);
            if (PDSData.Count() > 0)
            {
                _res = PDSData.ToList();
            }

            return _res;
        }

        /// <summary>
        /// Returns the movement types listed in a general-parameter row, where _params names the
        /// row via its Parameter column.
        /// </summary>
        public List<Dictionary<string, object>> PDSMOVTYPE(string _params)
        {
            var _db = DatabaseFactory.Create();
            string _errorMessage = string.Empty;
            List<Dictionary<string, object>> _res = new List<Dictionary<string, object>>();

            var _curDate = DateConverter.Instance.DatetimeToDateStrDB8(DateTime.Now);

            var _cmp = "";

            // _type stays empty for an empty argument, so the SQL then looks up Parameter = ''.
            var _type = "";
            if (_params != "")
            {
                _type = (_params ?? "").Replace("'", "''");
            }

            // The parameter row's Value1 goes to dbo.fnUtilSplit with ',' as separator, and its
            // rows fill @Temp; only movement types whose code is in @Temp and that are valid today
            // are returned. If no parameter row matches, the subquery yields NULL and the result
            // depends on how that function treats NULL.
            StringBuilder _query = new StringBuilder(String.Format(@"DECLARE @Temp AS TABLE ( Code VARCHAR(8) )
                                                                    INSERT  @Temp                                                                                                       
                                                                    SELECT  *
                                                                    FROM    dbo.fnUtilSplit(( SELECT    PRM.Value1
                                                                                                  FROM      dbo.PCMEPGENPARAM PRM WITH ( NOLOCK )
                                                                                                  WHERE     Parameter = '" + _type + @"'), ',')
                                                                    SELECT  TYP.MovementType,TYP.MovementTypeDescription
                                                                    FROM    PCMEPMOVTYP TYP WITH ( NOLOCK )
                                                                    WHERE   TYP.MovementType IN ( SELECT    *
                                                                                                  FROM      @Temp ) " +
                                                                                                  " AND TYP.StartDate <= '" + _curDate + "' " +
                                                                                                  " AND TYP.EndDate >= '" + _curDate + "' "
                                                    +"")            
                );
            // _cmp is never set in this method, so nothing is added to the query here.
            var PDSData = _db.GetDataDictionaryByQuery(_query.ToString() + _cmp, ref _errorMessage);
            if (PDSData.Count() > 0)
            {
                _res = PDSData.ToList();
            }

            return _res;
        }

        /// <summary>
        /// Lists the requirement rows for vacant, published positions of the job given in _params;
        /// the job value is quote-escaped and inlined, so no DbParameters are passed.
        /// </summary>
        public List<Dictionary<string, object>> GetAllJobReq(string _params)
        {

            string _errorMessage = string.Empty;
            string _nolock = " WITH (nolock)";
            // The section must exist in the application configuration; if it does not, _Settings
            // is null and the next line throws.
            DataConfigSection _Settings = ConfigurationManager.GetSection("SolreraDataAccess") as DataConfigSection;

            var _databasetype = _Settings.DatabaseType;

            // The WITH (nolock) hint is added only for SQL Server; for any other DatabaseType the
            // hint text is left out of every join.
            if (_databasetype != "SQLServer")
            {
                _nolock = "";
            }

           

            var _curDate = DateConverter.Instance.DatetimeToDateStrDB8(DateTime.Now);

            // ** combine the script
            StringBuilder _query = new StringBuilder();
            // A position row is kept when VacancyStatus is 'V', RecPublish is '1' and it is valid
            // today. It is then joined to its job's qualification rows (ObjectClass 'J', QualType
            // '0001', valid today) and their 'Q' descriptions. This gives one row per requirement,
            // or a single row with null Sequence and description when the job has none.
            string _scriptComb = String.Format(@" SELECT  p.ObjectID AS PositionID, 
  p.Job AS JobID ,
  req.Sequence ,
  des_q.ObjectDescription 
           FROM    PHROM0006 AS p" + _nolock
            + @"
                    LEFT JOIN PHROM0001 AS des_p " + _nolock + @"ON p.ObjectID = des_p.ObjectID 
                                                    AND des_p.ObjectClass = 'P'
                    LEFT JOIN PHROM0008 AS req ON req.ObjectID = p.Job 
                                                  AND req.StartDate <= '" + _curDate + @"'
                                                  AND req.EndDate >= '" + _curDate + @"'
                                                  AND req.ObjectClass = 'J'
                                                  AND req.QualType = '0001'
                   LEFT JOIN PHROM0001 AS des_q ON req.ObjectID = des_q.ObjectID 
                                                   AND des_q.ObjectClass = 'Q'
           WHERE   p.VacancyStatus = 'V'
                    AND p.Job = '" + (_params ?? "").Replace("'", "''") + @"'
                    AND p.RecPublish = '1'
                    AND p.StartDate <= '" + _curDate + @"'
                    AND p.EndDate >= '" + _curDate + "' " +
                "");
            DbParameter[] _dbParameters = { };
            DbParameter[] _references = { };
            // The connection is built from the configured server, database and credentials, and
            // both parameter arrays stay empty because every value is already inlined.
            DbAccess _dbAccess = new DbAccess(_Settings.DatabaseType, _Settings.Server, _Settings.Database, _Settings.User, _Settings.Password);
            _query.Append(_scriptComb);

            var _data = _dbAccess.ExecuteToDictionary(_dbParameters, ref _references, _query.ToString(), ref _errorMessage);




            return _data;
        }

        /// <summary>
        /// Returns applicant status history rows with their descriptions, filtered by conditions
        /// parsed from _params.
        /// </summary>
        public List<Dictionary<string, object>> PDSRC002(string _params)
        {
            var _db = DatabaseFactory.Create();           
            var _WhereClause = new List<WhereClause>();
            // The initial empty list is replaced by the parsed conditions; an empty list means no
            // WHERE clause is added and every row is returned.
            _WhereClause = DictionaryData.Instance.GetWhereClauseByString(_params);
            string _errorMessage = string.Empty;
            string _nolock = " WITH (nolock)";
            DataConfigSection _Settings = ConfigurationManager.GetSection("SolreraDataAccess") as DataConfigSection;

            var _databasetype = _Settings.DatabaseType;

            if (_databasetype != "SQLServer")
            {
                _nolock = "";
            }

            // ** combine the script
            StringBuilder _query = new StringBuilder();
            // Dates are reformatted in SQL: for StartDate '20240315', SUBSTRING(x,7,8) gives '15',
            // SUBSTRING(x,5,2) gives '03', and SUBSTRING(x,0,5) gives '2024' (start 0 drops one
            // character from the length), so the result is '15/03/2024'. A lookup description is
            // joined only when its validity range covers the row's whole StartDate..EndDate span;
            // otherwise that column is null.
            string _scriptComb = String.Format(@" SELECT  * 
    FROM    ( SELECT DISTINCT 
                          r2.EmployeeID ,
     SUBSTRING(r2.StartDate, 7, 8) + '/' + SUBSTRING(r2.StartDate, 5, 2) + '/' 
     + SUBSTRING(r2.StartDate, 0, 5) AS StartDate ,
     SUBSTRING( r2.EndDate, 7, 8) + '/' + SUBSTRING( r2.EndDate, 5, 2) + '/'
    + SUBSTRING( r2.EndDate, 0, 5) AS EndDate ,
                         p.ObjectDescription AS Position , 
                         j.ObjectDescription AS Job , 
                         ast.ApplicantStatusDescription AS ApplicantStatus , 
                         aac.ApplicantActionDescription AS ApplicantAction
               FROM      PHRRC0002 AS r2 " + _nolock + @"
                         LEFT JOIN PHRRCAPPSTAT AS ast " + _nolock + @"ON r2.ApplicantStatus = ast.ApplicantStatus 
                                                           AND ast.StartDate <= r2.StartDate 
                                                           AND ast.EndDate >= r2.EndDate
                         LEFT JOIN PHRRCAPPACT AS aac " + _nolock + @" ON r2.ApplicantAction = aac.ApplicantAction
                                                          AND aac.StartDate <= r2.StartDate 
                                                          AND aac.EndDate >= r2.EndDate
                         LEFT JOIN dbo.PHROM0001 AS p " + _nolock + @" ON r2.Position = p.ObjectID 
                                                           AND p.StartDate <= r2.StartDate
                                                          AND p.EndDate >= r2.EndDate 
                                                          AND p.ObjectClass = 'P'
                         LEFT JOIN dbo.PHROM0001 AS j " + _nolock + @"ON r2.Job = j.ObjectID 
                                                          AND j.StartDate <= r2.StartDate 
                                                          AND j.EndDate >= r2.EndDate 
                                                          AND j.ObjectClass = 'J'
             ) AS tbl");
            DbParameter[] _dbParameters = { };
            DbParameter[] _references = { };
            DbAccess _dbAccess = new DbAccess(_Settings.DatabaseType, _Settings.Server, _Settings.Database, _Settings.User, _Settings.Password);
            // The where text is built against the outer alias tbl, so conditions use the output
            // column names, and a StartDate or EndDate condition compares against the dd/mm/yyyy
            // text. The call fills _dbParameters by ref, which must happen before execution.
            var _strWhere = _db.ConstructSQLQueryWhereClause(_WhereClause, ref _dbParameters);
            _query.Append(_scriptComb);
            // The clause is only appended when at least one condition was parsed, although the
            // parameters were built either way.
            if (_WhereClause.Count > 0) {
                _query.Append(_strWhere);
            }



            var _data = _dbAccess.ExecuteToDictionary(_dbParameters, ref _references, _query.ToString(), ref _errorMessage);




            return _data;
        }

        /// <summary>
        /// Returns recruitment activity rows with activity type and status descriptions, filtered
        /// by conditions parsed from _params in the same way as PDSRC002.
        /// </summary>
        public List<Dictionary<string, object>> PDSRC009(string _params)
        {
            var _db = DatabaseFactory.Create();
            var _WhereClause = new List<WhereClause>();
            _WhereClause = DictionaryData.Instance.GetWhereClauseByString(_params);
            string _errorMessage = string.Empty;
            string _nolock = " WITH (nolock)";
            DataConfigSection _Settings = ConfigurationManager.GetSection("SolreraDataAccess") as DataConfigSection;

            var _databasetype = _Settings.DatabaseType;

            if (_databasetype != "SQLServer")
            {
                _nolock = "";
            }

            // ** combine the script
            StringBuilder _query = new StringBuilder();
            // Unlike PDSRC002, dates are returned as stored and the lookup joins have no
            // date-range conditions. If a lookup table holds several rows for one code, DISTINCT
            // only merges rows whose columns are all identical.
            string _scriptComb = String.Format(@"SELECT  * FROM (SELECT DISTINCT 
    a.EmployeeID ,
    a.StartDate ,
    a.EndDate ,
    a.StartTime ,
    a.EndTime ,
    ad.ActivityTypeDesc ,
    st.ActivityStatusDescription ,
    a.PersonInChargeInternal ,
    a.PersonInChargeExternal ,
    a.Address ,
    a.Score ,
    a.Result ,
    a.Notes ,
    a.CreateBy ,
    a.CreateDate ,
    a.ChangeBy ,
    a.ChangeDate
  FROM    PHRRC0027 AS a " + _nolock + @"
          LEFT JOIN PHRRCACTIVTYP AS ad " + _nolock + @" ON a.ActivityType = ad.ActivityType
          LEFT JOIN PHRRCACTIVSTAT AS st " + _nolock + @" ON a.ActivityStatus = st.ActivityStatus) AS tbl");
            DbParameter[] _dbParameters = { };
            DbParameter[] _references = { };
            DbAccess _dbAccess = new DbAccess(_Settings.DatabaseType, _Settings.Server, _Settings.Database, _Settings.User, _Settings.Password);
            // Conditions refer to the output columns of tbl; the parameters produced here are
            // passed to ExecuteToDictionary below.
            var _strWhere = _db.ConstructSQLQueryWhereClause(_WhereClause, ref _dbParameters);
            _query.Append(_scriptComb);
            if (_WhereClause.Count > 0) {
                _query.Append(_strWhere);
            }



            var _data = _dbAccess.ExecuteToDictionary(_dbParameters, ref _references, _query.ToString(), ref _errorMessage);




            return _data;
        }

        /// <summary>
        /// Returns the custom-role rows for one menu that belong to any role of one user, taking
        /// both values from a comma-separated _params.
        /// </summary>
        public List<Dictionary<string, object>> PDSCUSTROLE(string _params)
        {
            List<Dictionary<string, object>> pResult = new List<Dictionary<string, object>>();
            var _db = DatabaseFactory.Create();
            // The first part is the menu and the second the user name; parts after the second are
            // ignored. Fewer than two parts throw IndexOutOfRangeException, and a null argument
            // throws on Split.
            string[] arrParams = _params.Split(',');  
            string _errorMessage = string.Empty;

            // ** combine the script
            StringBuilder _query = new StringBuilder();
            // Both values are inlined with doubled quotes; the user's RoleIds come from SUSERROLE,
            // and the IN subquery returns each matching PCUSTROLE row once even if the user has
            // the role more than once.
            string _scriptComb = String.Format(@"SELECT  *
    FROM    ( SELECT    *
              FROM      PCUSTROLE 
              WHERE     Menu = '" + arrParams[0].Replace("'", "''") + @"' 
                        AND RoleId IN ( SELECT  RoleId
                                        FROM    dbo.SUSERROLE 
                                        WHERE   UserName = '" + arrParams[1].Replace("'", "''") + @"' )
            ) AS tbl");
            _query.Append(_scriptComb);
 

            var PDSData = _db.GetDataDictionaryByQuery(_query.ToString(), ref _errorMessage);
            if (PDSData.Count() > 0)
            {
                pResult = PDSData.ToList();
            }

            return pResult;
        }

        /// <summary>
        /// Lists vacant, published positions valid today with position, job, job level and job
        /// function descriptions, optionally filtered by conditions parsed from _params.
        /// </summary>
        public List<Dictionary<string, object>> GetAllJobTitle(string _params)
        {
            var _db = DatabaseFactory.Create();

            string _errorMessage = string.Empty;
            string _nolock = " WITH (nolock)";
            DataConfigSection _Settings = ConfigurationManager.GetSection("SolreraDataAccess") as DataConfigSection;

            var _databasetype = _Settings.DatabaseType;

            if (_databasetype != "SQLServer")
            {
                _nolock = "";
            }

           

            var _curDate = DateConverter.Instance.DatetimeToDateStrDB8(DateTime.Now);

            // ** combine the script
            StringBuilder _query = new StringBuilder();
            // Level and function come through PHROM0018 for the position's job. Each lookup join
            // requires validity today, so an expired lookup row leaves its column null rather than
            // dropping the position.
            string _scriptComb = String.Format(@" SELECT  p.ObjectID AS PositionID , 
   p.Job AS JobID ,
   des_p.ObjectDescription AS Position ,
   lv.JobLevelDescription AS JobLevel ,
   od.ObjectDescription  AS Job,
   f.JobFunctionDesc AS JobDescription 
           FROM    PHROM0006 AS p" + _nolock
            + @"
                    LEFT JOIN PHROM0001 AS des_p " + _nolock + @"ON p.ObjectID = des_p.ObjectID 
                                                    AND des_p.ObjectClass = 'P'
                    LEFT JOIN PHROM0018 AS jlv " + _nolock + @" ON jlv.ObjectID = p.Job 
                                                  AND jlv.StartDate <= '" + _curDate + @"'
                                                  AND jlv.EndDate >= '" + _curDate + @"'
                    LEFT JOIN PHROMJOBLVL AS lv " + _nolock + @" ON jlv.JobLevel = lv.JobLevel 
                                                   AND lv.StartDate <= '" + _curDate + @"'
                                                   AND lv.EndDate >= '" + _curDate + @"'
                    LEFT JOIN PHROMJOBFUNCT AS f " + _nolock + @" ON f.JobFunction = jlv.JobFunction 
                                                    AND f.StartDate <= '" + _curDate + @"'
                                                    AND f.EndDate >= '" + _curDate + @"'
                    LEFT JOIN PHROM0001 AS od " + _nolock + @" ON od.ObjectID = p.Job
                                                    AND od.ObjectClass='J'
                                                    AND od.StartDate <= '" + _curDate + @"'
                                                    AND od.EndDate >= '" + _curDate + @"'
            WHERE   p.VacancyStatus = 'V'
                    AND p.RecPublish = '1'
                    AND p.StartDate <= '" + _curDate + @"'
                   AND p.EndDate >= '" + _curDate + "' " +
                "");
            DbParameter[] _dbParameters = { };
            // When filters are given, the query is wrapped as tbl so the conditions can use the
            // aliases (PositionID, JobID, Position, JobLevel, Job, JobDescription); _dbParameters
            // is filled here and must match the appended text.
            if (_params != "") {
                _scriptComb = "SELECT * FROM (" + _scriptComb + ") AS tbl" + _db.ConstructSQLQueryWhereClause(DictionaryData.Instance.GetWhereClauseByString(_params), ref _dbParameters);
            }
            DbParameter[] _references = { };
            DbAccess _dbAccess = new DbAccess(_Settings.DatabaseType, _Settings.Server, _Settings.Database, _Settings.User, _Settings.Password);
            _query.Append(_scriptComb);

            var _data = _dbAccess.ExecuteToDictionary(_dbParameters, ref _references, _query.ToString(), ref _errorMessage);




            return _data;
        }

        /// <summary>
        /// Updates the retro date and correction status of one employee's status row. The table
        /// name, employee ID and dates come from the locals below, not from _params, and the
        /// returned list is always empty, so the database writes are the only effect.
        /// </summary>
        public List<Dictionary<string, object>> CekPosVacant(string _params)
        {

            var _db = DatabaseFactory.Create();
            var _PDSData = new List<Dictionary<string, object>>();
            

            var _WhereClause = new List<WhereClause>();
            string _payroll = "0";
            string _table = "PHRPA0002";
            string _empID = "00000004";
            string _date = "20170901";
            string _enddate = "99991231";

            _WhereClause.Add(new WhereClause
            {
                FieldName = "TableName",
                Operator = WhereClauseOperator.Equal,
                TargetValue = _table
            });
            // The module configuration row for the table decides whether payroll handling applies;
            // with no row, _payroll keeps its default and nothing is changed.
            var _PDSModConf = _db.GetData("PCMEPMDCON", _WhereClause);
            if (_PDSModConf.Count() > 0)
            {
                _payroll = _PDSModConf.FirstOrDefault()["Payroll"].ToString();
            }

            // Only a Payroll value of exactly "1" leads to any update.
            if (_payroll == "1") {
                _WhereClause.Clear();
                _WhereClause.Add(new WhereClause
                {
                    FieldName = "EmployeeID",
                    Operator = WhereClauseOperator.Equal,
                    TargetValue = _empID
                });              

                // Without a status row for the employee, the method returns at once and writes
                // nothing.
                var _empStat = _db.GetData("PHRPA0015", _WhereClause).FirstOrDefault();
                if (_empStat == null)
                {
                    return _PDSData;
                }
                _WhereClause.Clear();

                var _mfields = new List<SolreraDataField>();

                // A non-empty PaymentUpTo selects this branch; otherwise the payroll group's
                // period is used as the limit in the else branch.
                if (_empStat["PaymentUpTo"].ToString() != "") {
                    // Compares the first six characters of _date as text: "201709" against
                    // PaymentUpTo "201710" is not greater, so the retro step runs; against
                    // "201708" it is greater and the step is skipped.
                    if (!(_date.Substring(0, 6).CompareTo(_empStat["PaymentUpTo"].ToString()) > 0)) {
                        // RetroDate only moves earlier: an empty value or one later than _date
                        // (for example "20171001") is replaced, while an earlier one such as
                        // "20170801" is kept.
                        if ((_empStat["RetroDate"].ToString() == "") || (_empStat["RetroDate"].ToString().CompareTo(_date) > 0) ) {
                            _empStat["RetroDate"] = _date;
                            _mfields.Clear();
                            
                            _mfields.Add(new SolreraDataField
                            {
                                FieldName = "RetroDate",
                                FieldDataType = DataType.String,
                                DataValue = _date
                            });

                            _WhereClause.Clear();
                            _WhereClause.Add(new WhereClause
                            {
                                FieldName = "EmployeeID",
                                Operator = WhereClauseOperator.Equal,
                                TargetValue = _empID
                            });

                            _db.UpdateData("PHRPA0015", _mfields, _WhereClause);
                        }
                    }                    

                    // CorrectStatus is set to "1" whenever this branch runs, whether or not
                    // RetroDate changed.
                    _mfields.Clear();                    
                    _mfields.Add(new SolreraDataField
                    {
                        FieldName = "CorrectStatus",
                        FieldDataType = DataType.String,
                        DataValue = "1"
                    });

                    _WhereClause.Clear();
                    _WhereClause.Add(new WhereClause
                    {
                        FieldName = "EmployeeID",
                        Operator = WhereClauseOperator.Equal,
                        TargetValue = _empID
                    });

                    _db.UpdateData("PHRPA0015", _mfields, _WhereClause);
                } else {
                    // PaymentUpTo is empty, so the employee's payroll group is read from the
                    // PHRPA0002 row that starts on or before _date and ends on or after _enddate.
                    _WhereClause.Clear();
                    _WhereClause.Add(new WhereClause
                    {
                        FieldName = "EmployeeID",
                        Operator = WhereClauseOperator.Equal,
                        TargetValue = _empID
                    });

                    _WhereClause.Add(new WhereClause
                    {
                        FieldName = "StartDate",
                        Operator = WhereClauseOperator.LessThanOrEqual,
                        TargetValue = _date
                    });

                    _WhereClause.Add(new WhereClause
                    {
                        FieldName = "EndDate",
                        Operator = WhereClauseOperator.GreaterThanOrEqual,
                        TargetValue = _enddate
                    });

                    // With no matching PHRPA0002 row the method returns without writing anything.
                    var _payStat = _db.GetData("PHRPA0002", _WhereClause).FirstOrDefault();
                    if (_payStat == null)
                    {
                        return _PDSData;
                    }

                    var _pyGrp = _payStat["PayrollGroup"].ToString();

                    
                    _WhereClause.Clear();
                    _WhereClause.Add(new WhereClause
                    {
                        FieldName = "PayrollGroup",
                        Operator = WhereClauseOperator.Equal,
                        TargetValue = _pyGrp
                    });

                    // The group's control row supplies PayrollPeriod; if there is none, the method
                    // returns before any update.
                    var _pyGrpCtrl = _db.GetData("PHRPYPGCTRL", _WhereClause).FirstOrDefault();
                    if (_pyGrpCtrl == null)
                    {
                        return _PDSData;
                    }

                    // Same six-character text comparison as above, now against PayrollPeriod;
                    // unlike the other branch, RetroDate is written without checking its existing
                    // value.
                    if (!(_date.Substring(0, 6).CompareTo(_pyGrpCtrl["PayrollPeriod"].ToString()) > 0)) {
                        _pyGrpCtrl["RetroDate"] = _date;
                        _mfields.Clear();

                        _mfields.Add(new SolreraDataField
                        {
                            FieldName = "RetroDate",
                            FieldDataType = DataType.String,
                            DataValue = _date
                        });

                        _WhereClause.Clear();
                        _WhereClause.Add(new WhereClause
                        {
                            FieldName = "EmployeeID",
                            Operator = WhereClauseOperator.Equal,
                            TargetValue = _empID
                        });

                        // The update targets the employee's PHRPA0015 row, keyed by EmployeeID,
                        // like every other update in this method.
                        _db.UpdateData("PHRPA0015", _mfields, _WhereClause);
                    }

                    // As in the other branch, CorrectStatus becomes "1" regardless of whether the
                    // retro step ran.
                    _mfields.Clear();
                    _mfields.Add(new SolreraDataField
                    {
                        FieldName = "CorrectStatus",
                        FieldDataType = DataType.String,
                        DataValue = "1"
                    });

                    _WhereClause.Clear();
                    _WhereClause.Add(new WhereClause
                    {
                        FieldName = "EmployeeID",
                        Operator = WhereClauseOperator.Equal,
                        TargetValue = _empID
                    });

                    _db.UpdateData("PHRPA0015", _mfields, _WhereClause);
                }
            }
                       

            return _PDSData;
        }

        /// <summary>
        /// Emails the employee's recruitment user about a change and returns one row holding the
        /// employee ID; _params is a table name and an employee ID separated by a comma.
        /// </summary>
        public List<Dictionary<string, object>> SendMail(string _params)
        {
            var _db = DatabaseFactory.Create();
            var _res = new List<Dictionary<string, object>>();


            var _WhereClause = new List<WhereClause>();
            // A null argument throws on Split, and a single part throws IndexOutOfRangeException
            // when the second part is read below.
            string[] ArrParams = _params.Split(',');

            _WhereClause.Add(new WhereClause
            {
                FieldName = "EmployeeID",
                Operator = WhereClauseOperator.Equal,
                TargetValue = ArrParams[1]
            });

            // If no PHRERECUSER row has this EmployeeID, no mail is sent, but the method still
            // returns the ID row.
            var _PDSData = _db.GetData("PHRERECUSER", _WhereClause);

            {
                //create email
                if (_PDSData.Count() > 0) {
                    var _subjectMessage = "";
                    var _mailUtility = new MailUtility(_db);
                    // The table name is compared after ToUpper, so case does not matter. Each of
                    // the two recognised tables selects its own message code in English; any other
                    // name leaves the message text empty.
                    if (ArrParams[0].ToUpper() == "PHRRC0002")
                    {
                        _subjectMessage = GetMessage.GetMessageWithParam("ERECUSTT", "EN", "").text;
                    }
                    if (ArrParams[0].ToUpper() == "PHRRC0027") {
                        _subjectMessage = GetMessage.GetMessageWithParam("ERECUACT", "EN", "").text;
                    }
                    
                    // The first matching user row's Email is used; the fixed text and the message
                    // text are passed to MailUtility.SendMail in that order.
                    _mailUtility.SendMail(_PDSData.FirstOrDefault()["Email"].ToString(), "create/ Update Data", _subjectMessage);
                }
            }

            
            {
                // The result always has exactly one row with the EmployeeID key set to the second
                // part of _params, whether or not mail was sent.
                Dictionary<string, object> _d = new Dictionary<string, object>();
                _d.Add("EmployeeID", ArrParams[1]);
                _res.Add(_d);
            }
            return _res;
        }
    }
}
