/*
 * Provides data-source methods named like tables that take a parameter string and return rows as
 * lists of dictionaries. PDSPELERCALRES scores a finished exam from its answer rows in
 * PHRTRQUESBANK and deletes those rows. It then closes the running PHRTRTIMER entry, stores the
 * last sequence in PHRELERLOG, and writes the pre-test or post-test result to PHROM0036. PDSTRRES
 * and PHRTRRES turn the same kind of parameter string into a WHERE clause, append it to fixed SQL,
 * and run it through a DbAccess built from the "SolreraDataAccess" config section. PDSMOVREASON
 * lists movement reasons valid today, filtered by the movement type passed in. The methods share
 * no state, and each creates its own database objects.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Linq.Expressions;
using SoldeVex.PriveBex.Core.Application.Message;
using SoldeVex.PriveBex.Core.Util;
using SoldeVex.PriveBex.Core.Web;
using SoldeVex.PriveBex.Data.Access;
using SoldeVex.PriveBex.Data.Element;
using System.IO;
using System.Data.SqlTypes;
using System.Text;
using System.Configuration;

namespace SoldeVex.PriveBex.Implementation.Data.Element
{
    public partial class LoadDataSet
    {
        /// <summary>
        /// Returns a one-element list whose dictionary holds either "Error" or "NilaiUjian", plus
        /// "HasiliUjian" when a passing score applies. The parameters must supply CreateBy, Course,
        /// DT, TrainingEvent, StartExam and LasSeq. Those lookups and the employee lookup run
        /// before the try block, so a failure there is not turned into an "Error" entry.
        /// </summary>
        public List<Dictionary<string, object>> PDSPELERCALRES(string _params)
        {

            IDatabase database = DatabaseFactory.Create();
            String _error = "";

            decimal _nilaiUjian = 0;
            string sNilaiUjian = "";
            decimal _nilaiPerSoal = 0;

            List<Dictionary<string, object>> _results = new List<Dictionary<string, object>>();
            Dictionary<string, object> _result = new Dictionary<string, object>();
            var whereClauses = new List<WhereClause>();

            whereClauses = DictionaryData.Instance.GetWhereClauseByString(_params);
            // CreateBy holds the user name, which SUSERGENERALDATA maps to the EmployeeID used by
            // every later update.
            var _UserName = whereClauses.Where(x => x.FieldName == "CreateBy").ToList().FirstOrDefault().TargetValue.ToString();

            List<WhereClause> _tempwhereClauses = new List<WhereClause>();
            _tempwhereClauses.Add(new WhereClause { FieldName = "UserName", Operator = WhereClauseOperator.Equal, TargetValue = _UserName });
            var _EmployeeId = database.GetData("SUSERGENERALDATA", _tempwhereClauses).FirstOrDefault()["EmployeeID"].ToString();

            whereClauses.Clear();
            whereClauses = DictionaryData.Instance.GetWhereClauseByString(_params);

            var _CourseId = whereClauses.Where(x => x.FieldName == "Course").ToList().FirstOrDefault().TargetValue.ToString();
            var _TrainingType = whereClauses.Where(x => x.FieldName == "DT").ToList().FirstOrDefault().TargetValue.ToString();
            var _TrainingEvent = whereClauses.Where(x => x.FieldName == "TrainingEvent").ToList().FirstOrDefault().TargetValue.ToString();
            var _TimeStart = whereClauses.Where(x => x.FieldName == "StartExam").ToList().FirstOrDefault().TargetValue.ToString();
            var _LasSeq = whereClauses.Where(x => x.FieldName == "LasSeq").ToList().FirstOrDefault().TargetValue.ToString();

            // The filters left after this (CreateBy, Course and any other passed fields) select
            // the answer rows in PHRTRQUESBANK.
            whereClauses = whereClauses.Where(x => x.FieldName != "EmployeeID").ToList();
            whereClauses = whereClauses.Where(x => x.FieldName != "DT").ToList();
            whereClauses = whereClauses.Where(x => x.FieldName != "TrainingEvent").ToList();
            whereClauses = whereClauses.Where(x => x.FieldName != "StartExam").ToList();
            whereClauses = whereClauses.Where(x => x.FieldName != "LasSeq").ToList();

            try
            {
                if (!String.IsNullOrEmpty(_error))
                {
                    _result.Add("Error", _error);
                }
                else
                {

                    // The score is the sum of ValueResult over all matching rows, times 100.
                    var _datas = database.GetData("PHRTRQUESBANK", whereClauses);
                    if (_datas.Count() > 0)
                    {
                        foreach (var _data in _datas)
                        {
                            if (_data.ContainsKey("ValueResult"))
                            {
                                sNilaiUjian = _data["ValueResult"].ToString();
                                // A value that does not parse sets _nilaiPerSoal to 0, so that row
                                // adds nothing. Example: values 0.2, 0.3 and 0.25 sum to 0.75,
                                // which becomes 75 below.
                                decimal.TryParse(sNilaiUjian, out _nilaiPerSoal);

                                _nilaiUjian = _nilaiUjian + _nilaiPerSoal;
                            }
                        }

                        _nilaiUjian = _nilaiUjian * 100;

                        // The answer rows are deleted with the same filters used to read them. A
                        // second call for the same exam finds no rows and scores 0.
                        database.DeleteData("PHRTRQUESBANK", whereClauses);
                    }
                    else
                    {
                        _nilaiUjian = 0;
                    }
                    _result.Add("NilaiUjian", _nilaiUjian);

                }
            }
            catch (Exception ex)
            {
                // If an exception is caught, "Error" is set and the whole follow-up block below is
                // skipped, so no timer, log or result row is touched.
                _result.Add("Error", ex.Message);
            }

            if (!_result.ContainsKey("Error"))
            {
                var _datafield = new List<SolreraDataField>();
                // The timer lookup drops CreateBy and adds the employee and CourseType "E", so it
                // matches on Course and the remaining passed filters.
                whereClauses = whereClauses.Where(x => x.FieldName != "CreateBy").ToList();
                whereClauses.Add(new WhereClause { FieldName = "EmployeeID", Operator = WhereClauseOperator.Equal, TargetValue = _EmployeeId });
                whereClauses.Add(new WhereClause { FieldName = "CourseType", Operator = WhereClauseOperator.Equal, TargetValue = "E" });
                var _dataTimerRequests = database.GetData("PHRTRTIMER", whereClauses);

                // Only a timer not yet in status "F" is taken. Setting it to "F" below means a
                // repeated call finds nothing to close.
                var _dataTimerRequest = _dataTimerRequests.Where(x => x["Status"].ToString() != "F");
                var _TimerRequest = _dataTimerRequest.FirstOrDefault();

                if (_TimerRequest != null)
                {
                    // Adding the row's ID restricts the update to that single timer record.
                    whereClauses.Add(new WhereClause { FieldName = "ID", Operator = WhereClauseOperator.Equal, TargetValue = _TimerRequest["ID"].ToString() });

                    // TimeEnd is now in the DB14 string form, while TimeStart is the StartExam
                    // value exactly as the caller sent it.
                    var _timeEnd = DateConverter.Instance.DatetimeToDateStrDB14(DateTime.Now);

                    _datafield.Add(new SolreraDataField() { FieldName = "Status", FieldDataType = DataType.Varchar, DataValue = "F" });
                    _datafield.Add(new SolreraDataField() { FieldName = "TimeStart", FieldDataType = DataType.Varchar, DataValue = _TimeStart });
                    _datafield.Add(new SolreraDataField() { FieldName = "TimeEnd", FieldDataType = DataType.Varchar, DataValue = _timeEnd });
                    _datafield.Add(new SolreraDataField() { FieldName = "Score", FieldDataType = DataType.Decimal, DataValue = _nilaiUjian });


                    database.UpdateData("PHRTRTIMER", _datafield, whereClauses);
                }

                whereClauses.Clear();

                whereClauses.Add(new WhereClause { FieldName = "TrainingType", Operator = WhereClauseOperator.Equal, TargetValue = _TrainingType });
                whereClauses.Add(new WhereClause { FieldName = "EmployeeID", Operator = WhereClauseOperator.Equal, TargetValue = _EmployeeId });
                whereClauses.Add(new WhereClause { FieldName = "TrainingEvent", Operator = WhereClauseOperator.Equal, TargetValue = _TrainingEvent });
                // Updates LastSequence on the first log row for this training type, employee and
                // event. If no row exists, nothing is created.
                var _timerLogs = database.GetData("PHRELERLOG", whereClauses);
                if (_timerLogs.Count() > 0)
                {
                    var _timerLog = _timerLogs.FirstOrDefault();
                    // Dictionary.Add throws on an existing key, so the old value is removed first.
                    // The same pattern is used for PreTest, PostTest and Status.
                    _timerLog.Remove("LastSequence");
                    _timerLog.Add("LastSequence", _LasSeq);

                    // The row is saved through SolreraDataTable as an update, using the table
                    // structure read from the database.
                    var _dtTable = new SolreraDataTable(database, "PHRELERLOG");
                    _dtTable.FieldStructure = database.GetTableStructure("PHRELERLOG").ToList();

                    var _updateDtRows = new List<Dictionary<string, object>>();
                    _updateDtRows.Add(_timerLog);
                    _dtTable.UpdateDataRows = _updateDtRows.ToList();
                    _dtTable.Save();
                }

                // Today's date as a DB8 string, compared against StartDate and EndDate to keep
                // only records valid now.
                var _currDate = DateConverter.Instance.DatetimeToDateStrDB8(System.DateTime.Now);
                whereClauses.Clear();
                whereClauses.Add(new WhereClause { FieldName = "ObjectID", Operator = WhereClauseOperator.Equal, TargetValue = _TrainingEvent });
                whereClauses.Add(new WhereClause { FieldName = "EmployeeID", Operator = WhereClauseOperator.Equal, TargetValue = _EmployeeId });
                whereClauses.Add(new WhereClause { FieldName = "ObjectClass", Operator = WhereClauseOperator.Equal, TargetValue = "DE" });
                whereClauses.Add(new WhereClause { FieldName = "StartDate", Operator = WhereClauseOperator.LessThanOrEqual, TargetValue = _currDate });
                whereClauses.Add(new WhereClause { FieldName = "EndDate", Operator = WhereClauseOperator.GreaterThanOrEqual, TargetValue = _currDate });
                // The employee's PHROM0036 record for this training event (ObjectClass "DE") that
                // is valid today. Only the first match is updated.
                var _dataTraineEventEmployees = database.GetData("PHROM0036", whereClauses);
                if (_dataTraineEventEmployees.Count() > 0)
                {
                    var _dataTraineEventEmployee = _dataTraineEventEmployees.FirstOrDefault();

                    //Parameter Value
                    _tempwhereClauses.Clear();
                    _tempwhereClauses.Add(new WhereClause { FieldName = "ObjectID", Operator = WhereClauseOperator.Equal, TargetValue = _TrainingType });
                    _tempwhereClauses.Add(new WhereClause { FieldName = "Course", Operator = WhereClauseOperator.Equal, TargetValue = _CourseId });
                    _tempwhereClauses.Add(new WhereClause { FieldName = "StartDate", Operator = WhereClauseOperator.LessThanOrEqual, TargetValue = _currDate });
                    _tempwhereClauses.Add(new WhereClause { FieldName = "EndDate", Operator = WhereClauseOperator.GreaterThanOrEqual, TargetValue = _currDate });
                    // PHROM0042 supplies the course's TestType, which decides below whether the
                    // score is a pre-test or a post-test.
                    var _dataTrainingCourse = database.GetData("PHROM0042", _tempwhereClauses);

                    whereClauses.Clear();
                    whereClauses.Add(new WhereClause { FieldName = "Parameter", Operator = WhereClauseOperator.Equal, TargetValue = "ELERTESTTYPE" });
                    // The ELERTESTTYPE parameter gives the code for a pre-test in Value1 and for a
                    // post-test in Value2.
                    var _dataParameters = database.GetData("PCMEPGENPARAM", whereClauses);

                    // If either the parameter or the course row is missing, no score is written
                    // and "HasiliUjian" is not set.
                    if (_dataParameters.Count() > 0 && _dataTrainingCourse.Count() > 0)
                    {
                        var _dataParameter = _dataParameters.FirstOrDefault();
                        var _valuePreTest = _dataParameter["Value1"].ToString();
                        var _valuePostTest = _dataParameter["Value2"].ToString();
                        var _courseType = _dataTrainingCourse.FirstOrDefault()["TestType"].ToString();

                        // A pre-test stores the score in PreTest and reports Pass or Failed, but
                        // leaves the employee's Status unchanged.
                        if (_courseType == _valuePreTest)
                        {
                            _dataTraineEventEmployee.Remove("PreTest");
                            _dataTraineEventEmployee.Add("PreTest", _nilaiUjian);

                            whereClauses.Clear();
                            whereClauses.Add(new WhereClause { FieldName = "ObjectID", Operator = WhereClauseOperator.Equal, TargetValue = _TrainingType });
                            whereClauses.Add(new WhereClause { FieldName = "StartDate", Operator = WhereClauseOperator.LessThanOrEqual, TargetValue = _currDate });
                            whereClauses.Add(new WhereClause { FieldName = "EndDate", Operator = WhereClauseOperator.GreaterThanOrEqual, TargetValue = _currDate });
                            whereClauses.Add(new WhereClause { FieldName = "Course", Operator = WhereClauseOperator.Equal, TargetValue = _CourseId });
                            var _dataTrainingCourses = database.GetData("PHROM0041", whereClauses);
                            if (_dataTrainingCourses.Count() > 0)
                            {
                                decimal _nilaiMinimal = 0;
                                // A MinimumPassingScore that does not parse becomes 0. Example: a
                                // minimum of 70 and a score of 75 gives "Pass"; a score of 60
                                // gives "Failed".
                                decimal.TryParse(_dataTrainingCourses.FirstOrDefault()["MinimumPassingScore"].ToString(), out _nilaiMinimal);
                                if (_nilaiUjian >= _nilaiMinimal)
                                {
                                    _result.Add("HasiliUjian", "Pass");
                                }
                                else
                                {
                                    _result.Add("HasiliUjian", "Failed");
                                }
                            }
                        }
                        // This check is a separate if, not an else, so it is evaluated even after
                        // the pre-test branch ran.
                        if (_courseType == _valuePostTest)
                        {
                            _dataTraineEventEmployee.Remove("PostTest");
                            _dataTraineEventEmployee.Add("PostTest", _nilaiUjian);

                            whereClauses.Clear();
                            whereClauses.Add(new WhereClause { FieldName = "ObjectID", Operator = WhereClauseOperator.Equal, TargetValue = _TrainingType });
                            whereClauses.Add(new WhereClause { FieldName = "StartDate", Operator = WhereClauseOperator.LessThanOrEqual, TargetValue = _currDate });
                            whereClauses.Add(new WhereClause { FieldName = "EndDate", Operator = WhereClauseOperator.GreaterThanOrEqual, TargetValue = _currDate });
                            whereClauses.Add(new WhereClause { FieldName = "Course", Operator = WhereClauseOperator.Equal, TargetValue = _CourseId });
                            var _dataTrainingCourses = database.GetData("PHROM0041", whereClauses);
                            if (_dataTrainingCourses.Count() > 0)
                            {
                                decimal _nilaiMinimal = 0;
                                // Status is set only when a PHROM0041 row exists: "01" when the
                                // score reaches the minimum, "02" otherwise.
                                _dataTraineEventEmployee.Remove("Status");
                                decimal.TryParse(_dataTrainingCourses.FirstOrDefault()["MinimumPassingScore"].ToString(), out _nilaiMinimal);
                                if (_nilaiUjian >= _nilaiMinimal)
                                {
                                    _dataTraineEventEmployee.Add("Status", "01");
                                    _result.Add("HasiliUjian", "Pass");
                                }
                                else
                                {
                                    _dataTraineEventEmployee.Add("Status", "02");
                                    _result.Add("HasiliUjian", "Failed");
                                }

                            }
                        }
                        // The PHROM0036 row is saved whenever both lookups succeeded, even if
                        // TestType matched neither code and the row is unchanged.
                        var _dtTablePHROM0036 = new SolreraDataTable(database, "PHROM0036");
                        _dtTablePHROM0036.FieldStructure = database.GetTableStructure("PHROM0036").ToList();
                        var _updateDtRows1 = new List<Dictionary<string, object>>();
                        _updateDtRows1.Add(_dataTraineEventEmployee);
                        _dtTablePHROM0036.UpdateDataRows = _updateDtRows1.ToList();
                        _dtTablePHROM0036.Save();
                    }
                }
            }
            // The single result dictionary is returned even when it holds only "Error".
            _results.Add(_result);

            return _results;
        }

        /// <summary>
        /// Returns resources with their instructor's name by joining PHROM0034 to PHRTRRES. The
        /// join sits in a subquery so the caller's filters can use its aliases: ResourceID,
        /// StartDate, EndDate, ResourceName and Instrutor.
        /// </summary>
        public List<Dictionary<string, object>> PDSTRRES(string _params)
        {
            IDatabase database = DatabaseFactory.Create();
            String _error = "";

            StringBuilder _sqlQryStrng = new StringBuilder();

            // The query runs on a DbAccess built from this config section's connection settings.
            // The IDatabase instance is used only to build the WHERE clause.
            DataConfigSection configsection = ConfigurationManager.GetSection("SolreraDataAccess") as DataConfigSection;
            DbAccess dbAccess = new DbAccess(configsection.DatabaseType, configsection.Server, configsection.Database, configsection.User, configsection.Password);

            var _dbparamsi = new DbParameter[] { };
            var _dbparamso = new DbParameter[] { };


            string _Qry = string.Format(@"  SELECT  * FROM    ( SELECT DISTINCT
                    md33.ObjectID AS ResourceID ,
                    md33.StartDate ,
                    md33.EndDate ,
                    p.ResourceName,
                    p.ResourceID AS Instrutor
           FROM      PHROM0034 AS md33
                    INNER JOIN PHRTRRES AS p ON p.ResourceID = md33.Instructor
         ) AS tbl ");

            List<WhereClause> whereClauses = DictionaryData.Instance.GetWhereClauseByString(_params);
            // ConstructSQLQueryWhereClause fills _dbparamsi through ref, and those parameters are
            // passed with the SQL to ExecuteToDictionary.
            string strWhere = database.ConstructSQLQueryWhereClause(whereClauses, ref _dbparamsi);
            _sqlQryStrng.Append(_Qry);
            // The WHERE text is appended only when the parameter string produced at least one
            // filter. Otherwise all rows are returned.
            if (whereClauses.Count > 0)
            {
                _sqlQryStrng.Append(strWhere);
            }
            // Any error text is written to _error, which is not returned; the caller sees only the
            // list ExecuteToDictionary gives back.
            List<Dictionary<string, object>> _result = dbAccess.ExecuteToDictionary(_dbparamsi, ref _dbparamso, _sqlQryStrng.ToString(), ref _error);
            return _result;
        }

        /// <summary>
        /// Same build-and-execute pattern as PDSTRRES, run directly on PHRTRRES with the caller's
        /// filters.
        /// </summary>
        public List<Dictionary<string, object>> PHRTRRES(string _params)
        {
            IDatabase database = DatabaseFactory.Create();
            String _error = "";

            StringBuilder _sqlQryStrng = new StringBuilder();

            DataConfigSection configsection = ConfigurationManager.GetSection("SolreraDataAccess") as DataConfigSection;
            DbAccess dbAccess = new DbAccess(configsection.DatabaseType, configsection.Server, configsection.Database, configsection.User, configsection.Password);

            var _dbparamsi = new DbParameter[] { };
            var _dbparamso = new DbParameter[] { };

            string _Qry = string.Format(@"SELECT StartDate, EndDate, ResourceID, ResourceName FROM PHRTRRES ");

            List<WhereClause> whereClauses = DictionaryData.Instance.GetWhereClauseByString(_params);
            string strWhere = database.ConstructSQLQueryWhereClause(whereClauses, ref _dbparamsi);

            _sqlQryStrng.Append(_Qry);
            if (whereClauses.Count > 0)
            {
                _sqlQryStrng.Append(strWhere);
            }
            List<Dictionary<string, object>> _result = dbAccess.ExecuteToDictionary(_dbparamsi, ref _dbparamso, _sqlQryStrng.ToString(), ref _error);
            return _result;
        }

        //List Combox Movment Reason
        public List<Dictionary<string, object>> PDSMOVREASON(string _params)
        {
            // Unlike the other methods, _params here is a raw movement type, not a filter string.
            IDatabase database = DatabaseFactory.Create();
            string _error = string.Empty;
            var _result = new List<Dictionary<string, object>>();

            // The DB8 date string is placed in the SQL as a literal, so only reasons whose
            // StartDate to EndDate range covers today are listed.
            var _currDate = DateConverter.Instance.DatetimeToDateStrDB8(System.DateTime.Now);

            string paramType = "";

            // Single quotes in _params are doubled before it is placed inside the literal. A null
            // value passes this check and becomes an empty string, giving MovementType = '' rather
            // than no type filter.
            if (_params != "")
            {
                paramType = " AND REA.MovementType = '" + (_params ?? string.Empty).Replace("'", "''") + "' ";
            }

            string _QryPages = string.Format(@" SELECT     REA.MovementReason  ,
                                                        REA.MovementReasonDesc ,
                                                        REA.MovementType  FROM dbo.PCMEPMOVR REA
                                            WHERE REA.StartDate <= '" + _currDate + "'" +
                                          " AND REA.EndDate >= '" + _currDate + "'");
            // The optional type condition is appended after the date conditions, extending the
            // same WHERE.
            var _relems = (database.GetDataDictionaryByQuery(_QryPages + paramType, ref _error));

            // With no matching rows, the empty list created at the start is returned.
            if (_relems.Count() > 0)
            {
                _result = _relems.ToList();
            }

            return _result;
        }
    }
}
