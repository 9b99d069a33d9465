/*
 * Loads lookup lists for travel-cost and medical-treatment screens, each method taking one
 * comma-separated parameter string and returning rows as column-name-to-value dictionaries.
 * Position 1 is always the date that validity windows are checked against, position 0 is the
 * employee ID where the method queries the employee itself, and later positions carry the chosen
 * travel type, treatment type, claim type, currency or cost type. Most methods work in stages:
 * they read the employee's company and grade attributes, find the codes allowed for them in a rule
 * table where '*' matches any value, join those codes into a quoted IN list, and fetch the master
 * rows for that list. A method returns an empty list, not null, when the employee or code lookups
 * find no rows.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Data;
using System.Linq;
using System.Linq.Expressions;
using SoldeVex.PriveBex.Data.Access;

namespace SoldeVex.PriveBex.Implementation.Data.Element
{
    public partial class LoadDataSet
    {
        /// <summary>
        /// Returns the PHRTVCOSTYP rows for cost types an employee may claim for a travel type on a
        /// date. It reads the date at index 1 and the travel type at index 2, and passes the whole
        /// string on to GetEmployeeGradeClassMD. A string with fewer than three values makes the
        /// index lookups throw IndexOutOfRangeException.
        /// </summary>
        public List<Dictionary<string, object>> PDSTVCOSTTYPE(string _params)
        {
            List<Dictionary<string, object>> _result = new List<Dictionary<string, object>>();
            IDatabase _database = DatabaseFactory.Create();

            // Passed by ref to every query in this method, so any value the data layer writes into
            // it carries over to the next call.
            string _database_name = "";

            // Split does no trimming, so "E1, X" gives " X" with a leading space, which then fails
            // the equality tests in the SQL.
            string[] _parameter = _params.Split(',');

            //Class
            // Company, travel grade and class come from this lookup; an employee without a travel
            // grade on the date has no travel costs.
            Dictionary<string, object> dynamicObjClassMD = GetEmployeeGradeClassMD(_params).FirstOrDefault();
            if (dynamicObjClassMD == null)
            {
                return _result;
            }

            // Each attribute filter accepts the employee's exact value or a '*' row, so a rule
            // with CompanyID '*' applies to every company. The date is embedded as a quoted
            // literal and must fall inside StartDate..EndDate inclusive, so its format must be one
            // the database can compare with those columns. GROUP BY returns each cost type once
            // even when several rules grant it, which keeps the IN list below free of duplicates.
            string _query = @" SELECT  CostType
        FROM    dbo.PHRTVTOCOST WITH ( NOLOCK )
       WHERE   (CompanyID = '" + EscapeSqlValue(dynamicObjClassMD["CompanyID"].ToString()) + @"' OR CompanyID='*')
                AND( TravelType = '" + EscapeSqlValue(_parameter[2]) + @"' OR TravelType='*')
                AND( TravelGrade  = '" + EscapeSqlValue(dynamicObjClassMD["TravelGrade"].ToString()) + @"' OR TravelGrade='*')
                AND( TravelClass ='" + EscapeSqlValue(dynamicObjClassMD["TravelClass"].ToString()) + @"' OR TravelClass='*')
                AND StartDate <= '" + EscapeSqlValue(_parameter[1]) + @"'
                AND EndDate >= '" + EscapeSqlValue(_parameter[1]) + @"' GROUP BY CostType ";

            var data = _database.GetDataDictionaryByQuery(_query, ref _database_name);
            // Stays empty when no rule matched; the test further down uses that to skip the second
            // query.
            string _filterValues = "";

            if (data.Count() > 0)
            {
                int _no = 0;
                // Joins the codes into a quoted, comma-separated list: cost types A and B give
                // 'A','B'. _no is 0 only for the first item, which is the one written without a
                // leading comma.
                foreach (var _item in data)
                {
                    if (_no == 0)
                    {
                        _filterValues = "'" + EscapeSqlValue(_item["CostType"].ToString()) + "'";

                    }
                    else
                    {
                        _filterValues = _filterValues + ",'" + EscapeSqlValue(_item["CostType"].ToString()) + "'";

                    }

                    _no++;
                }

            }

            // When no cost type was found, no lookup with an empty IN () is sent and the empty
            // list from the top is returned.
            if (_filterValues != "")
            {
                // No date filter on PHRTVCOSTYP, so every row for an allowed code is returned.
                _query = "SELECT * FROM PHRTVCOSTYP WITH ( NOLOCK ) WHERE CostType IN(" + _filterValues + ")";

                var _data = _database.GetDataDictionaryByQuery(_query, ref _database_name);
                if (_data.Count() > 0)
                {
                    _result = _data.ToList();
                }

            }

            return _result;

        }

        /// <summary>
        /// Follows the same steps as PDSTVCOSTTYPE, with the date at index 1 and travel type at
        /// index 2, but collects the currencies of the matching PHRTVTOCOST rules and returns their
        /// PHRPYCURR rows.
        /// </summary>
        public List<Dictionary<string, object>> PDSTVCOSTCURR(string _params)
        {
            List<Dictionary<string, object>> _result = new List<Dictionary<string, object>>();
            IDatabase _database = DatabaseFactory.Create();

            string _database_name = "";

            string[] _parameter = _params.Split(',');

            //Class
            Dictionary<string, object> dynamicObjClassMD = GetEmployeeGradeClassMD(_params).FirstOrDefault();
            if (dynamicObjClassMD == null)
            {
                return _result;
            }

            // GROUP BY Currency gives each currency once, so two matching rules in the same
            // currency produce one entry in the IN list.
            string _query = @" SELECT  Currency
        FROM    dbo.PHRTVTOCOST WITH ( NOLOCK )
       WHERE   (CompanyID = '" + EscapeSqlValue(dynamicObjClassMD["CompanyID"].ToString()) + @"' OR CompanyID='*')
                AND( TravelType = '" + EscapeSqlValue(_parameter[2]) + @"' OR TravelType='*')
                AND( TravelGrade  = '" + EscapeSqlValue(dynamicObjClassMD["TravelGrade"].ToString()) + @"' OR TravelGrade='*')
                AND( TravelClass ='" + EscapeSqlValue(dynamicObjClassMD["TravelClass"].ToString()) + @"' OR TravelClass='*')
                AND StartDate <= '" + EscapeSqlValue(_parameter[1]) + @"'
                AND EndDate >= '" + EscapeSqlValue(_parameter[1]) + @"' GROUP BY Currency ";

            var data = _database.GetDataDictionaryByQuery(_query, ref _database_name);
            string _filterValues = "";

            if (data.Count() > 0)
            {
                int _no = 0;
                foreach (var _item in data)
                {
                    if (_no == 0)
                    {
                        _filterValues = "'" + EscapeSqlValue(_item["Currency"].ToString()) + "'";

                    }
                    else
                    {
                        _filterValues = _filterValues + ",'" + EscapeSqlValue(_item["Currency"].ToString()) + "'";

                    }

                    _no++;
                }

            }

            // Skipped when the rules name no currency, leaving the result empty.
            if (_filterValues != "")
            {
                // Currency rows are fetched with no date filter.
                _query = "SELECT * FROM PHRPYCURR WITH ( NOLOCK ) WHERE Currency IN(" + _filterValues + ")";

                var _data = _database.GetDataDictionaryByQuery(_query, ref _database_name);
                if (_data.Count() > 0)
                {
                    _result = _data.ToList();
                }

            }

            return _result;

        }

        /// <summary>
        /// Returns the matching PHRTVTOCOST rule rows themselves rather than master data, for one
        /// currency and one cost type. It needs five values: date at 1, travel type at 2, currency
        /// at 3 and cost type at 4.
        /// </summary>
        public List<Dictionary<string, object>> PDSTVCOSTRATE(string _params)
        {
            List<Dictionary<string, object>> _result = new List<Dictionary<string, object>>();
            IDatabase _database = DatabaseFactory.Create();

            string _database_name = "";

            string[] _parameter = _params.Split(',');

            //Class
            Dictionary<string, object> dynamicObjClassMD = GetEmployeeGradeClassMD(_params).FirstOrDefault();
            if (dynamicObjClassMD == null)
            {
                return _result;
            }

            // Currency and CostType must match exactly with no '*' fallback, while company, travel
            // type, grade and class still accept wildcard rules. Several rows can match, for
            // example one company-specific and one '*' rule, and all of them are returned with no
            // ordering.
            string _query = @" SELECT  *
        FROM    dbo.PHRTVTOCOST WITH ( NOLOCK )
       WHERE   (CompanyID = '" + EscapeSqlValue(dynamicObjClassMD["CompanyID"].ToString()) + @"' OR CompanyID='*')
                AND( Currency = '" + EscapeSqlValue(_parameter[3]) + @"')
                AND( TravelType = '" + EscapeSqlValue(_parameter[2]) + @"' OR TravelType='*')
                AND( TravelGrade  = '" + EscapeSqlValue(dynamicObjClassMD["TravelGrade"].ToString()) + @"' OR TravelGrade='*')
                AND( TravelClass ='" + EscapeSqlValue(dynamicObjClassMD["TravelClass"].ToString()) + @"' OR TravelClass='*')
                AND( CostType ='" + EscapeSqlValue(_parameter[4]) + @"' )
                AND StartDate <= '" + EscapeSqlValue(_parameter[1]) + @"'
                AND EndDate >= '" + EscapeSqlValue(_parameter[1]) + @"'";

            var data = _database.GetDataDictionaryByQuery(_query, ref _database_name);

            if (data.Count() > 0)
            {

                _result = data.ToList();

            }

            return _result;

        }


        /// <summary>
        /// Returns the PHRBNMEDTREATTYP rows an active employee may use on a date, with the
        /// employee ID at index 0 and the date at index 1. It reads the employee's company and
        /// payroll attributes, collects the TreatmentType codes allowed for them in
        /// PHRBNMEDTREATPLAF, and loads the treatment rows for those codes.
        /// </summary>
        public List<Dictionary<string, object>> PDSBNMEDTREATTYP(string _params)
        {
            List<Dictionary<string, object>> _result = new List<Dictionary<string, object>>();
            IDatabase _database = DatabaseFactory.Create();

            string _database_name = "";

            string[] _parameter = _params.Split(',');

            // Only PHRPA0002 rows with EmployeeStatus '01' whose window covers the date qualify.
            // The LEFT JOIN keeps the employee even without a PHRPA0003 row; PHRPA0003 has no date
            // filter here, so an employee with several such rows can yield several distinct rows.
            string _query = @" SELECT DISTINCT
                  md2.CompanyID,
                  md3.PayrollType,
                  md3.PayrollArea,
                  md3.PayrollClass,
                  md3.PayrollGrade
          FROM    dbo.PHRPA0002 AS md2 WITH ( NOLOCK )
                  LEFT JOIN dbo.PHRPA0003 AS md3 WITH ( NOLOCK ) ON md2.EmployeeID = md3.EmployeeID
          WHERE   md2.EmployeeID = '" + EscapeSqlValue(_parameter[0]) + @"'
                  AND md2.EmployeeStatus = '01'
                  AND md2.StartDate <= '" + EscapeSqlValue(_parameter[1]) + @"'
                  AND md2.EndDate >= '" + EscapeSqlValue(_parameter[1]) + @"'";

            var data = _database.GetDataDictionaryByQuery(_query, ref _database_name);
            string _filterValues = "";

            if (data.Count() > 0)
            {
                // Only the first employee row is used when the query returns several.
                Dictionary<string, object> _item = data.ToList().FirstOrDefault();

                // Each payroll attribute matches the employee's value or '*', so a
                // PHRBNMEDTREATPLAF row holding '*' in every one of them applies to everyone whose
                // date falls in its window. GROUP BY gives each treatment type once.
                _query = @" SELECT  DISTINCT TreatmentType
     FROM    dbo.PHRBNMEDTREATPLAF AS p WITH ( NOLOCK )
     WHERE (p.CompanyID='*' OR p.CompanyID='" + EscapeSqlValue(_item["CompanyID"]) + @"')
     AND (p.PayType='*' OR p.PayType='" + EscapeSqlValue(_item["PayrollType"]) + @"')
     AND (p.PayArea='*' OR p.PayArea='" + EscapeSqlValue(_item["PayrollArea"]) + @"')
     AND (p.PayClass='*' OR p.PayClass='" + EscapeSqlValue(_item["PayrollClass"]) + @"')
     AND (p.PayGrade='*' OR p.PayGrade='" + EscapeSqlValue(_item["PayrollGrade"]) + @"')
     AND p.StartDate <= '" + EscapeSqlValue(_parameter[1]) + @"'
     AND p.EndDate >= '" + EscapeSqlValue(_parameter[1]) + @"'
     GROUP BY TreatmentType ";

                var _dataTreatmentType = _database.GetDataDictionaryByQuery(_query, ref _database_name);

                // With no matching entitlement rows, _filterValues stays empty and no IN ()
                // query is sent, which would be invalid SQL.
                if (_dataTreatmentType.Count() > 0)
                {
                    int _no = 0;
                    foreach (var _itemTreatmentType in _dataTreatmentType)
                    {
                        if (_no == 0)
                        {
                            _filterValues = "'" + EscapeSqlValue(_itemTreatmentType["TreatmentType"].ToString()) + "'";

                        }
                        else
                        {
                            _filterValues = _filterValues + ",'" + EscapeSqlValue(_itemTreatmentType["TreatmentType"].ToString()) + "'";

                        }

                        _no++;
                    }

                    // Treatment rows are also limited to those valid on the date, so a type
                    // allowed by a rule but outside its own PHRBNMEDTREATTYP window is left out.
                    _query = @" SELECT  *
        FROM    dbo.PHRBNMEDTREATTYP AS p WITH ( NOLOCK )
        WHERE   TreatmentType IN ( " + _filterValues + @" )
                AND p.StartDate <= '" + EscapeSqlValue(_parameter[1]) + @"'
                AND p.EndDate >= '" + EscapeSqlValue(_parameter[1]) + @"' ";

                    var _dataTreat = _database.GetDataDictionaryByQuery(_query, ref _database_name);
                    if (_dataTreat.Count() > 0)
                    {
                        _result = _dataTreat.ToList();
                    }
                }

            }

            return _result;

        }


        /// <summary>
        /// Returns the PHRBNMEDFAMCAT rows available for one treatment type, with the employee ID
        /// at index 0, the date at 1 and the treatment type at 2. It follows the same steps as
        /// PDSBNMEDTREATTYP, but the rule query is narrowed to that treatment type and collects
        /// MedicalFamily codes.
        /// </summary>
        public List<Dictionary<string, object>> PDSBNMEDFAMCAT(string _params)
        {
            List<Dictionary<string, object>> _result = new List<Dictionary<string, object>>();
            IDatabase _database = DatabaseFactory.Create();

            string _database_name = "";

            string[] _parameter = _params.Split(',');

            string _query = @" SELECT DISTINCT
                  md2.CompanyID,
                  md3.PayrollType,
                  md3.PayrollArea,
                  md3.PayrollClass,
                  md3.PayrollGrade
          FROM    dbo.PHRPA0002 AS md2 WITH ( NOLOCK )
                  LEFT JOIN dbo.PHRPA0003 AS md3 WITH ( NOLOCK ) ON md2.EmployeeID = md3.EmployeeID
          WHERE   md2.EmployeeID = '" + EscapeSqlValue(_parameter[0]) + @"'
                  AND md2.EmployeeStatus = '01'
                  AND md2.StartDate <= '" + EscapeSqlValue(_parameter[1]) + @"'
                  AND md2.EndDate >= '" + EscapeSqlValue(_parameter[1]) + @"'";

            var data = _database.GetDataDictionaryByQuery(_query, ref _database_name);
            string _filterValues = "";

            if (data.Count() > 0)
            {
                Dictionary<string, object> _item = data.ToList().FirstOrDefault();

                // TreatmentType must equal index 2 exactly; the '*' fallback applies only to the
                // company and payroll columns.
                _query = @" SELECT  DISTINCT MedicalFamily
     FROM    dbo.PHRBNMEDTREATPLAF AS p WITH ( NOLOCK )
     WHERE (p.CompanyID='*' OR p.CompanyID='" + EscapeSqlValue(_item["CompanyID"]) + @"')
     AND (p.PayType='*' OR p.PayType='" + EscapeSqlValue(_item["PayrollType"]) + @"')
     AND (p.PayArea='*' OR p.PayArea='" + EscapeSqlValue(_item["PayrollArea"]) + @"')
     AND (p.PayClass='*' OR p.PayClass='" + EscapeSqlValue(_item["PayrollClass"]) + @"')
     AND (p.PayGrade='*' OR p.PayGrade='" + EscapeSqlValue(_item["PayrollGrade"]) + @"')
     AND p.StartDate <= '" + EscapeSqlValue(_parameter[1]) + @"'
     AND p.EndDate >= '" + EscapeSqlValue(_parameter[1]) + @"'
     AND p.TreatmentType = '" + EscapeSqlValue(_parameter[2]) + @"'
     GROUP BY MedicalFamily ";

                var _dataMedicalFamily = _database.GetDataDictionaryByQuery(_query, ref _database_name);

                // With no family codes no IN list is built, and the method returns an empty list.
                if (_dataMedicalFamily.Count() > 0)
                {
                    int _no = 0;
                    foreach (var _itemMedicalFamily in _dataMedicalFamily)
                    {
                        if (_no == 0)
                        {
                            _filterValues = "'" + EscapeSqlValue(_itemMedicalFamily["MedicalFamily"].ToString()) + "'";

                        }
                        else
                        {
                            _filterValues = _filterValues + ",'" + EscapeSqlValue(_itemMedicalFamily["MedicalFamily"].ToString()) + "'";

                        }

                        _no++;
                    }

                    // Family rows must also be valid on the date from index 1.
                    _query = @" SELECT  *
        FROM    dbo.PHRBNMEDFAMCAT AS p WITH ( NOLOCK )
        WHERE   MedicalFamily IN ( " + _filterValues + @" )
                AND p.StartDate <= '" + EscapeSqlValue(_parameter[1]) + @"'
                AND p.EndDate >= '" + EscapeSqlValue(_parameter[1]) + @"' ";

                    var _dataTreat = _database.GetDataDictionaryByQuery(_query, ref _database_name);
                    if (_dataTreat.Count() > 0)
                    {
                        _result = _dataTreat.ToList();
                    }
                }

            }

            return _result;

        }

        /// <summary>
        /// Returns the treatment types for a claim type that the employee's coverage allows, then
        /// may drop one treatment code based on gender. Index 0 is the employee ID, 1 the date and
        /// 2 the claim type. An employee with no active PHRPA0002 row on the date gets an empty
        /// list before any coverage lookup.
        /// </summary>
        public List<Dictionary<string, object>> PDSBNMEDTREATTYPCLAIM(string _params)
        {
            List<Dictionary<string, object>> _result = new List<Dictionary<string, object>>();
            IDatabase _database = DatabaseFactory.Create();

            // One list is reused for every GetData call in this method, so each use clears it
            // first; without that, earlier conditions would carry into the next query.
            List<WhereClause> _whereClause = new List<WhereClause>();
            string _database_name = "";

            string[] _parameter = _params.Split(',');

            string _query = @" SELECT DISTINCT
                  md2.CompanyID,
                  md3.PayrollType,
                  md3.PayrollArea,
                  md3.PayrollClass,
                  md3.PayrollGrade
          FROM    dbo.PHRPA0002 AS md2 WITH ( NOLOCK )
                  LEFT JOIN dbo.PHRPA0003 AS md3 WITH ( NOLOCK ) ON md2.EmployeeID = md3.EmployeeID
          WHERE   md2.EmployeeID = '" + EscapeSqlValue(_parameter[0]) + @"'
                  AND md2.EmployeeStatus = '01'
                  AND md2.StartDate <= '" + EscapeSqlValue(_parameter[1]) + @"'
                  AND md2.EndDate >= '" + EscapeSqlValue(_parameter[1]) + @"'";

            var data = _database.GetDataDictionaryByQuery(_query, ref _database_name);


            if (data.Count() > 0)
            {
                _whereClause.Clear();
                // Collects TreatmentType codes of every PHRBNMEDTREATTYP row with this ClaimType;
                // no date filter applies at this stage.
                _whereClause.Add(new WhereClause() { FieldName = "ClaimType", Operator = WhereClauseOperator.Equal, TargetValue = _parameter[2] });

                var _listTreatType = _database.GetData("PHRBNMEDTREATTYP", _whereClause);
                if (_listTreatType.Count() > 0)
                {
                    string _filterValues = "";
                    int _no = 0;
                    foreach (var _item in _listTreatType)
                    {
                        if (_no == 0)
                        {
                            _filterValues = "'" + EscapeSqlValue(_item["TreatmentType"].ToString()) + "'";

                        }
                        else
                        {
                            _filterValues = _filterValues + ",'" + EscapeSqlValue(_item["TreatmentType"].ToString()) + "'";

                        }

                        _no++;
                    }

                    Dictionary<string, object> _dataemployee = data.FirstOrDefault();

                    // PHRBNMEDTREATCOVER narrows the claim's treatment types to those covered for
                    // the employee's company and payroll attributes, each matching the employee's
                    // value or '*'. This query has no date window.
                    _query = @"SELECT  *
        FROM    dbo.PHRBNMEDTREATCOVER AS p WITH ( NOLOCK )
        WHERE   ( p.CompanyID = '*'
                  OR p.CompanyID = '" + EscapeSqlValue(_dataemployee["CompanyID"]) + @"'
                )
                AND (p.PayArea='*' OR p.PayArea='" + EscapeSqlValue(_dataemployee["PayrollArea"]) + @"')
                AND (p.PayType ='*' OR p.PayType ='" + EscapeSqlValue(_dataemployee["PayrollType"]) + @"')
                AND (p.PayClass='*' OR p.PayClass='" + EscapeSqlValue(_dataemployee["PayrollClass"]) + @"')
                AND (p.PayGrade='*' OR p.PayGrade='" + EscapeSqlValue(_dataemployee["PayrollGrade"]) + @"')
                AND (p.TreatmentType IN (" + _filterValues + @"))";
                    var _dataFilter = _database.GetDataDictionaryByQuery(_query, ref _database_name);

                    if (_dataFilter.Count() > 0)
                    {
                        // _filterValues and _no are reset before rebuilding the list from cover
                        // rows; otherwise the loop would append to the claim-type list, since _no
                        // would no longer be 0. A type covered by several rows appears more than
                        // once, which the IN list tolerates.
                        _filterValues = "";
                        _no = 0;
                        foreach (var _item in _dataFilter)
                        {
                            if (_no == 0)
                            {
                                _filterValues = "'" + EscapeSqlValue(_item["TreatmentType"].ToString()) + "'";

                            }
                            else
                            {
                                _filterValues = _filterValues + ",'" + EscapeSqlValue(_item["TreatmentType"].ToString()) + "'";

                            }

                            _no++;
                        }


                        // Only treatment rows valid on the date are returned, so a covered type
                        // outside its window is dropped.
                        _query = @" SELECT  *
        FROM    dbo.PHRBNMEDTREATTYP AS p WITH ( NOLOCK )
        WHERE   TreatmentType IN ( " + _filterValues + @" )
                AND p.StartDate <= '" + EscapeSqlValue(_parameter[1]) + @"'
                AND p.EndDate >= '" + EscapeSqlValue(_parameter[1]) + @"' ";

                        var _dataTreat = _database.GetDataDictionaryByQuery(_query, ref _database_name);
                        if (_dataTreat.Count() > 0)
                        {
                            _result = _dataTreat.ToList();
                        }
                    }
                }


            }


            // The gender check runs only when there are rows to filter; otherwise the empty list
            // is returned as is.
            if (_result.Count() > 0)
            {
                bool _enableCheckGenderforBirth = false;
                string _InBirth = "";

                _whereClause.Clear();
                _whereClause.Add(new WhereClause() { FieldName = "ConfigName", Operator = WhereClauseOperator.Equal, TargetValue = "MEDCEKGENDER" });
                _whereClause.Add(new WhereClause() { FieldName = "Active", Operator = WhereClauseOperator.Equal, TargetValue = "1" });

                // Reads the Value of the active MEDCEKGENDER entry; the check is switched on when
                // it reads "true" in any letter case, so "TRUE" also enables it.
                _InBirth = _database.GetData("PCMEPAPPCONFIG", _whereClause).FirstOrDefault()["Value"].ToString();

                if (_InBirth.ToLower() == "true")
                {
                    _enableCheckGenderforBirth = true;
                }

                if (_enableCheckGenderforBirth)
                {
                    // Check maternity
                    _whereClause.Clear();
                    _whereClause.Add(new WhereClause() { FieldName = "Parameter", Operator = WhereClauseOperator.Equal, TargetValue = "BNTREATMELAHIRKAN" });
                    _whereClause.Add(new WhereClause() { FieldName = "StartDate", Operator = WhereClauseOperator.LessThanOrEqual, TargetValue = _parameter[1] });
                    _whereClause.Add(new WhereClause() { FieldName = "EndDate", Operator = WhereClauseOperator.GreaterThanOrEqual, TargetValue = _parameter[1] });

                    // Value1 of the BNTREATMELAHIRKAN parameter valid on the date gives the
                    // treatment code that may be removed; an empty value skips the rest of the
                    // check.
                    string kodeMelahirkan = _database.GetData("PCMEPGENPARAM", _whereClause).FirstOrDefault()["Value1"].ToString();

                    if (kodeMelahirkan != null && kodeMelahirkan != "")
                    {
                        _whereClause.Clear();
                        _whereClause.Add(new WhereClause() { FieldName = "Parameter", Operator = WhereClauseOperator.Equal, TargetValue = "BNGENDERMELAHIRKAN" });
                        _whereClause.Add(new WhereClause() { FieldName = "StartDate", Operator = WhereClauseOperator.LessThanOrEqual, TargetValue = _parameter[1] });
                        _whereClause.Add(new WhereClause() { FieldName = "EndDate", Operator = WhereClauseOperator.GreaterThanOrEqual, TargetValue = _parameter[1] });

                        // Value1 of BNGENDERMELAHIRKAN, valid on the same date, is the gender
                        // compared with the employee's Gender from PHRPA0001 below.
                        string _tempGender = _database.GetData("PCMEPGENPARAM", _whereClause).FirstOrDefault()["Value1"].ToString();

                        _whereClause.Clear();
                        _whereClause.Add(new WhereClause() { FieldName = "EmployeeID", Operator = WhereClauseOperator.Equal, TargetValue = _parameter[0] });
                        _whereClause.Add(new WhereClause() { FieldName = "StartDate", Operator = WhereClauseOperator.LessThanOrEqual, TargetValue = _parameter[1] });
                        _whereClause.Add(new WhereClause() { FieldName = "EndDate", Operator = WhereClauseOperator.GreaterThanOrEqual, TargetValue = _parameter[1] });

                        string _tempGenderEmployee = _database.GetData("PHRPA0001", _whereClause).FirstOrDefault()["Gender"].ToString();

                        // When the two genders are equal, rows whose TreatmentType equals
                        // kodeMelahirkan are removed: with code T1 and both genders M, a result of
                        // T1 and T2 becomes T2 only. When they differ the list is returned
                        // unchanged.
                        if (_tempGenderEmployee == _tempGender)
                        {
                            var _dataFilter = _result.Where(x => x["TreatmentType"].ToString() != kodeMelahirkan);
                            _result = _dataFilter.ToList();
                        }

                    }

                }
            }

            return _result;
        }
    }
}
