/*
 * Loads row sets for medical claim and payroll calculation lookups. Each public method takes one
 * parameter string and, except PDSPAMD1, splits it by commas into positional values. It runs SQL
 * through an IDatabase from DatabaseFactory, or in PDSPAMD1 through a DbAccess built from
 * configuration, and returns the rows as a list of column-name dictionaries. The three coverage
 * methods share a chain: read the employee's company and payroll attributes on the enquiry date,
 * find PHRBNMEDTREATCOVER rules matching them where '*' matches any value, then in two of them
 * fetch the family or cost-type rows those rules name. Where SQL text is built by concatenation,
 * split values first pass through EscapeSqlLiterals and values read back from rows pass through
 * EscapeSqlValue.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using SoldeVex.PriveBex.Data.Access;

using SoldeVex.PriveBex.Data.Element;

using System.Configuration;
using System.IO;
using System.Data.SqlClient;


using SoldeVex.PriveBex.Business.WorkFlow;


namespace SoldeVex.PriveBex.Implementation.Data.Element
{
    public partial class LoadDataSet
    {
        /// <summary>
        /// Replaces each element in place with its EscapeSqlValue form and returns the same array,
        /// so callers can wrap Split directly. An array from Split has at least one element, but
        /// each later index read still depends on the caller supplying enough commas.
        /// </summary>
        private static string[] EscapeSqlLiterals(string[] values)
        {
            for (int index = 0; index < values.Length; index++)
            {
                values[index] = EscapeSqlValue(values[index]);
            }
            return values;
        }

        /// <summary>
        /// Expects at least three comma-separated values: employee ID, enquiry date and treatment
        /// type, in that order; fewer makes the tempParams indexing throw IndexOutOfRangeException.
        /// The result is the PHRBNMEDFAMCAT rows valid on the enquiry date for every medical family
        /// that a matching coverage rule names. It is an empty list if the employee, the rules or
        /// the family lookup yields nothing.
        /// </summary>
        public List<Dictionary<string, object>> PDSBNMEDFAMCATCLAIM(string _params)
        {


            List<Dictionary<string, object>> result = new List<Dictionary<string, object>>();

            IDatabase database = DatabaseFactory.Create();





            string MedicalFamilyWhereClause = "";
            string sqlExecuteResult = "";

            // Because the string is split on commas, no single value can contain a comma, so index
            // 2 is always exactly one treatment type inside the IN list.
            string[] tempParams = EscapeSqlLiterals(_params.Split(','));


            // ##CompanyID##,##PayArea##,##PayType##,##PayGrade##,##PayClass##,  EmployeeID,EnquiryDate,TreatmentType


            string StrSQLBasePayroll = @" SELECT DISTINCT
                   md2.CompanyID,
                   md3.PayrollType,
                   md3.PayrollArea,
                   md3.PayrollClass,
                   md3.PayrollGrade
           FROM    dbo.PHRPA0002 AS md2 WITH ( NOLOCK )
                   LEFT JOIN dbo.PHRPA0003 AS md3 WITH ( NOLOCK ) ON md2.EmployeeID = md3.EmployeeID
           WHERE   md2.EmployeeID = '" + tempParams[0] + @"'
                   AND md2.EmployeeStatus = '01'
                   AND md2.StartDate <= '" + tempParams[1] + @"'
                   AND md2.EndDate >= '" + tempParams[1] + @"'";


            // Reads the company and payroll attributes from the PHRPA0002 record with status '01'
            // whose date range contains the enquiry date. The LEFT JOIN keeps the employee even
            // with no PHRPA0003 row, leaving the payroll columns null.
            var tempResultBasePayroll = database.GetDataDictionaryByQuery(StrSQLBasePayroll, out sqlExecuteResult);

            if (tempResultBasePayroll.Count() > 0)
            {
                // DISTINCT can still return several rows, for example when several PHRPA0003
                // records exist. Only the first, in whatever order the server returns them, drives
                // the coverage lookup.
                var BasePayrollResult = tempResultBasePayroll.FirstOrDefault();


                // Each AND pair matches a rule row either by its literal value or by '*'. For
                // example, a rule stored with CompanyID '*' and PayArea 'A1' applies to every
                // company but only to pay area A1.
                string strSQLBaseMedicalCoverage = @"SELECT  *
        FROM    dbo.PHRBNMEDTREATCOVER AS p WITH ( NOLOCK )
        WHERE   ( p.CompanyID = '*'
                  OR p.CompanyID = '" + EscapeSqlValue(BasePayrollResult["CompanyID"]) + @"'
                )
                AND (p.PayArea='*' OR p.PayArea='" + EscapeSqlValue(BasePayrollResult["PayrollArea"]) + @"')
                AND (p.PayType ='*' OR p.PayType ='" + EscapeSqlValue(BasePayrollResult["PayrollType"]) + @"')
                AND (p.PayClass='*' OR p.PayClass='" + EscapeSqlValue(BasePayrollResult["PayrollClass"]) + @"')
                AND (p.PayGrade='*' OR p.PayGrade='" + EscapeSqlValue(BasePayrollResult["PayrollGrade"]) + @"')
                AND (p.TreatmentType IN ('" + tempParams[2] + @"'))";

                var queryResult = database.GetDataDictionaryByQuery(strSQLBaseMedicalCoverage, out sqlExecuteResult);

                // With no matching rule the method skips the family lookup and returns the empty
                // list.
                if (queryResult.Count() > 0)
                {
                    int tempRow = 0;

                    // Builds a quoted, comma-separated IN list from every coverage row's
                    // MedicalFamily. Rows with families F1 and F2 give 'F1','F2' (shown with
                    // values that escaping leaves unchanged). The count check above ensures at
                    // least one entry, so the IN list is never empty.
                    foreach (Dictionary<string, object> d in queryResult)
                    {

                        if (tempRow == 0)
                        {
                            MedicalFamilyWhereClause = "'" + EscapeSqlValue(d["MedicalFamily"]) + "'";
                        }
                        else
                        {
                            MedicalFamilyWhereClause += ",'" + EscapeSqlValue(d["MedicalFamily"]) + "'";
                        }
                        tempRow++;


                    }


                    // The family rows are filtered by the enquiry date as well, so a family named
                    // by a rule but not valid on that day is dropped.
                    strSQLBaseMedicalCoverage = @" SELECT  *
        FROM    dbo.PHRBNMEDFAMCAT AS p WITH ( NOLOCK )
        WHERE   MedicalFamily IN ( " + MedicalFamilyWhereClause + @" )
                AND p.StartDate <= '" + tempParams[1] + @"'
                AND p.EndDate >= '" + tempParams[1] + @"' ";

                    var queryResult1 = database.GetDataDictionaryByQuery(strSQLBaseMedicalCoverage, out sqlExecuteResult);

                    if (queryResult1.Count() > 0)
                    {

                        result = queryResult1.ToList();
                    }



                }
            }




            return result;



        }

        /// <summary>
        /// Here _params is parsed by DictionaryData into WhereClause objects rather than split by
        /// commas. The query runs through a DbAccess built from the data-access configuration
        /// section, so that section must be present and castable to DataConfigSection, or reading
        /// its properties throws NullReferenceException.
        /// </summary>
        public List<Dictionary<string, object>> PDSPAMD1(string _params)
        {

            List<Dictionary<string, object>> result = new List<Dictionary<string, object>>();

            IDatabase database = DatabaseFactory.Create();

            DataConfigSection section = ConfigurationManager.GetSection("SolreraDataAccess") as DataConfigSection;
            DbAccess dbaccess = new DbAccess(section.DatabaseType, section.Server, section.Database, section.User, section.Password);





            List<WhereClause> _params1 = new List<WhereClause>();



            StringBuilder stringBuilder = new StringBuilder();


            string message = "";


            // Wrapping PHRPA0001 in a derived table named tbl lets the appended where clause
            // filter on its columns while only FullName, renamed Name, is returned.
            string strSqlWhereClause = @" SELECT FullName AS Name  from (SELECT * FROM dbo.PHRPA0001 WITH (NOLOCK) ) as tbl";

            DbParameter[] parameters = new DbParameter[0] { };
            DbParameter[] parameterOutputs = new DbParameter[0] { };



            _params1 = DictionaryData.Instance.GetWhereClauseByString(_params);

            // ConstructSQLQueryWhereClause returns the clause text and, through parameters, the
            // values it uses; both are handed together to ExecuteToDictionary.
            string strDBwhere = database.ConstructSQLQueryWhereClause(_params1, out parameters);

            stringBuilder.Append(strSqlWhereClause);

            // With no parsed conditions the clause text is not appended, so every PHRPA0001 name
            // is returned.
            if (_params1.Count > 0)
            {
                stringBuilder.Append(strDBwhere);
            }

            // The message and output parameters from the call are not read, so the list it returns
            // is passed back as it is.
            result = dbaccess.ExecuteToDictionary(parameters, out parameterOutputs, stringBuilder.ToString(), out message);




            return result;
           

        }

        /// <summary>
        /// Follows the same employee-and-coverage chain as PDSBNMEDFAMCATCLAIM, but needs a fourth
        /// value, the medical family, which narrows the coverage rules. The final step returns the
        /// PHRBNMEDCOSTYP rows valid on the enquiry date for the cost types those rules name, or an
        /// empty list if any step finds nothing.
        /// </summary>
        public List<Dictionary<string, object>> PDSBNMEDCOSTYPCLAIM(string _params)
        {



            List<Dictionary<string, object>> result = new List<Dictionary<string, object>>();

            IDatabase database = DatabaseFactory.Create();





            string strSqlWhereClause = "";
            string queryResult = "";

            string[] tempParams = EscapeSqlLiterals(_params.Split(','));


            // ##CompanyID##,##PayArea##,##PayType##,##PayGrade##,##PayClass##,  EmployeeID,EnquiryDate,TreatmentType,MedicalFamily


            string StrSQLBasePayroll = @" SELECT DISTINCT
                   md2.CompanyID,
                   md3.PayrollType,
                   md3.PayrollArea,
                   md3.PayrollClass,
                   md3.PayrollGrade
           FROM    dbo.PHRPA0002 AS md2 WITH ( NOLOCK )
                   LEFT JOIN dbo.PHRPA0003 AS md3 WITH ( NOLOCK ) ON md2.EmployeeID = md3.EmployeeID
           WHERE   md2.EmployeeID = '" + tempParams[0] + @"'
                   AND md2.EmployeeStatus = '01'
                   AND md2.StartDate <= '" + tempParams[1] + @"'
                   AND md2.EndDate >= '" + tempParams[1] + @"'";


            var tempResultBasePayroll = database.GetDataDictionaryByQuery(StrSQLBasePayroll, out queryResult);

            if (tempResultBasePayroll.Count() > 0)
            {
                var BasePayrollResult = tempResultBasePayroll.FirstOrDefault();


                string strSQLBaseMedicalCoverage = @"SELECT  *
        FROM    dbo.PHRBNMEDTREATCOVER AS p WITH ( NOLOCK )
        WHERE   ( p.CompanyID = '*'
                  OR p.CompanyID = '" + EscapeSqlValue(BasePayrollResult["CompanyID"]) + @"'
                )
                AND (p.PayArea='*' OR p.PayArea='" + EscapeSqlValue(BasePayrollResult["PayrollArea"]) + @"')
                AND (p.PayType ='*' OR p.PayType ='" + EscapeSqlValue(BasePayrollResult["PayrollType"]) + @"')
                AND (p.PayClass='*' OR p.PayClass='" + EscapeSqlValue(BasePayrollResult["PayrollClass"]) + @"')
                AND (p.PayGrade='*' OR p.PayGrade='" + EscapeSqlValue(BasePayrollResult["PayrollGrade"]) + @"')
                AND (p.TreatmentType IN ('" + tempParams[2] + @"'))
               AND (p.MedicalFamily IN ('" + tempParams[3] + @"'))";

                var tempResultMedicalCoverage = database.GetDataDictionaryByQuery(strSQLBaseMedicalCoverage, out queryResult);

                if (tempResultMedicalCoverage.Count() > 0)
                {
                    int tempRow = 0;

                    // CostType values from all matching rules become a quoted IN list, built the
                    // same way as the family list; at least one rule exists here, so the list is
                    // never empty.
                    foreach (Dictionary<string, object> d in tempResultMedicalCoverage)
                    {

                        if (tempRow == 0)
                        {
                            strSqlWhereClause = "'" + EscapeSqlValue(d["CostType"]) + "'";
                        }
                        else
                        {
                            strSqlWhereClause += ",'" + EscapeSqlValue(d["CostType"]) + "'";
                        }
                        tempRow++;
                    }


                    // Reuses strSQLBaseMedicalCoverage for the cost-type query; the coverage rows
                    // have already been read, so overwriting the text changes nothing about them.
                    strSQLBaseMedicalCoverage = @" SELECT  *
        FROM    dbo.PHRBNMEDCOSTYP AS p WITH ( NOLOCK )
        WHERE   CostType IN ( " + strSqlWhereClause + @" )
                AND p.StartDate <= '" + tempParams[1] + @"'
                AND p.EndDate >= '" + tempParams[1] + @"' ";

                    var tempResultBaseMedicalCoverage = database.GetDataDictionaryByQuery(strSQLBaseMedicalCoverage, out queryResult);


                    if (tempResultBaseMedicalCoverage.Count() > 0)
                    {

                        result = tempResultBaseMedicalCoverage.ToList();
                    }


                }
            }





            return result;



            
        }

        /// <summary>
        /// Returns the matching PHRBNMEDTREATCOVER rule rows themselves, with no further lookup. It
        /// takes the same four inputs as PDSBNMEDCOSTYPCLAIM: employee ID, enquiry date, treatment
        /// type and medical family.
        /// </summary>
        public List<Dictionary<string, object>> PDSBNMEDTREATCOVER(string _params)
        {


            List<Dictionary<string, object>> result = new List<Dictionary<string, object>>();

            IDatabase database = DatabaseFactory.Create();





            string queryResult = "";

            string[] tempParams = EscapeSqlLiterals(_params.Split(','));


            // ##CompanyID##,##PayArea##,##PayType##,##PayGrade##,##PayClass##,  EmployeeID,EnquiryDate,TreatmentType,MedicalFamily


            string StrSQLBasePayroll = @" SELECT DISTINCT
                   md2.CompanyID,
                   md3.PayrollType,
                   md3.PayrollArea,
                   md3.PayrollClass,
                   md3.PayrollGrade
           FROM    dbo.PHRPA0002 AS md2 WITH ( NOLOCK )
                   LEFT JOIN dbo.PHRPA0003 AS md3 WITH ( NOLOCK ) ON md2.EmployeeID = md3.EmployeeID
           WHERE   md2.EmployeeID = '" + tempParams[0] + @"'
                   AND md2.EmployeeStatus = '01'
                   AND md2.StartDate <= '" + tempParams[1] + @"'
                   AND md2.EndDate >= '" + tempParams[1] + @"'";


            var tempResultBasePayroll = database.GetDataDictionaryByQuery(StrSQLBasePayroll, out queryResult);


            var BasePayrollResult = tempResultBasePayroll.FirstOrDefault();

            // Testing the first row for null gives the same early empty return as the count checks
            // elsewhere when the employee has no status '01' record on the enquiry date.
            if (BasePayrollResult == null)
                return result;


            string strSQLBaseMedicalCoverage = @"SELECT  *
        FROM    dbo.PHRBNMEDTREATCOVER AS p WITH ( NOLOCK )
        WHERE   ( p.CompanyID = '*'
                  OR p.CompanyID = '" + EscapeSqlValue(BasePayrollResult["CompanyID"]) + @"'
                )
                AND (p.PayArea='*' OR p.PayArea='" + EscapeSqlValue(BasePayrollResult["PayrollArea"]) + @"')
                AND (p.PayType ='*' OR p.PayType ='" + EscapeSqlValue(BasePayrollResult["PayrollType"]) + @"')
                AND (p.PayClass='*' OR p.PayClass='" + EscapeSqlValue(BasePayrollResult["PayrollClass"]) + @"')
                AND (p.PayGrade='*' OR p.PayGrade='" + EscapeSqlValue(BasePayrollResult["PayrollGrade"]) + @"')
                AND (p.TreatmentType IN ('" + tempParams[2] + @"'))
               AND (p.MedicalFamily IN ('" + tempParams[3] + @"'))";

            var tempResultMedicalCoverage = database.GetDataDictionaryByQuery(strSQLBaseMedicalCoverage, out queryResult);



            // Unlike the other coverage methods, this returns the query's rows directly without
            // first checking the count.
            return tempResultMedicalCoverage.ToList();


        }

        /// <summary>
        /// Expects eleven comma-separated values by position: 0 and 1 from and to dates, 2 claim
        /// status, 3 company, 4 employee area, 5 and 6 lowest and highest employee ID, 7 office, 8
        /// employee status, 9 subtype and 10 type. Sends one T-SQL batch that first stores matching
        /// employees in a table variable, then lists their PHRPA0042 claims in the period along
        /// with looked-up descriptions.
        /// </summary>
        public List<Dictionary<string, object>> PDSBNMEDCLAIMSTATUSRESULTOLD(string _params)
        {

            List<Dictionary<string, object>> result = new List<Dictionary<string, object>>();

        
            IDatabase database = DatabaseFactory.Create();

      



            string[] tempParams = EscapeSqlLiterals(_params.Split(','));



            // The table variable's columns are VARCHAR(8), so with default SQL Server settings an
            // employee attribute longer than eight characters makes the INSERT fail.
            string strTable = @" DECLARE @temMD2 TABLE
               (
                           EmployeeID VARCHAR(8) ,     
                       EmployeeStatus VARCHAR(8) , 
                   EmployeeArea VARCHAR(8) ,
                     EmployeeOffice VARCHAR(8) ,
                   EmployeeSubType VARCHAR(8) , 
                  EmployeeType VARCHAR(8) , 
                    CompanyID VARCHAR(8)     
                        )  
                     
                                       
           INSERT  INTO @temMD2 
                                  SELECT DISTINCT
                                       md2.EmployeeID ,                            
                              md2.EmployeeStatus ,                         
                           md2.EmployeeArea ,                           
                             md2.EmployeeOffice , 
                              md2.EmployeeSubType ,                          
                             md2.EmployeeType ,                             
                                md2.CompanyID                           
                             FROM    dbo.PHRPA0042 AS md42 WITH ( NOLOCK )
                             INNER JOIN dbo.PHRPA0002 AS md2 ON md42.EmployeeID = md2.EmployeeID
                           LEFT JOIN dbo.PHRPA0003 AS md3 WITH ( NOLOCK ) ON md42.EmployeeID = md3.EmployeeID
                    WHERE   md2.StartDate >= '" + tempParams[0] + @"'
                          AND md2.StartDate <= '" + tempParams[1] + @"'";


            // Each filter from here on is appended only when its value is non-empty. The from and
            // to dates in the base WHERE are inserted whether or not they are empty.
            if (tempParams[8] != "") { strTable += " AND ( md2.EmployeeStatus = '" + tempParams[8] + "' )"; }
            // Together with the next line, this requires the PHRPA0003 start date to fall within
            // the period and the PHRPA0042 record to span it, starting on or before the from date
            // and ending on or after the to date.
            if (tempParams[0] != "") { strTable += " AND md3.StartDate >= '" + tempParams[0] + "'      AND md42.StartDate <= '" + tempParams[0] + "'     "; }
            if (tempParams[1] != "") { strTable += " AND md3.StartDate <= '" + tempParams[1] + "' AND md42.EndDate >= '" + tempParams[1] + "'"; }

            if (tempParams[2] != "") { strTable += " AND ( md42.ClaimStatus = '" + tempParams[2] + "' )"; }
            // Employee ID bounds compare strings and are inclusive, so 'E10' sorts before 'E9' and
            // would fall inside a range of 'E1' to 'E9'.
            if (tempParams[5] != "") { strTable += " AND ( md42.EmployeeID >= '" + tempParams[5] + "' )"; }
            if (tempParams[6] != "") { strTable += " AND ( md42.EmployeeID <= '" + tempParams[6] + "' )"; }
            if (tempParams[4] != "") { strTable += " AND ( md2.EmployeeArea = '" + tempParams[4] + "' )"; }
            if (tempParams[7] != "") { strTable += " AND ( md2.EmployeeOffice = '" + tempParams[7] + "' )"; }
            if (tempParams[10] != "") { strTable += " AND ( md2.EmployeeType = '" + tempParams[10] + "' )"; }
            if (tempParams[9] != "") { strTable += " AND ( md2.EmployeeSubType = '" + tempParams[9] + "' )"; }
            if (tempParams[8] != "") { strTable += " AND ( md2.EmployeeStatus = '" + tempParams[8] + "' )"; }
            if (tempParams[3] != "")
            {
                strTable += " AND ( md2.CompanyID = '" + tempParams[3] + "' )";
            }






            // This second SELECT produces the batch's result set. Each correlated subquery must
            // find at most one description per code, or SQL Server raises an error; a code with no
            // lookup row gives a null description.
            strTable += @"            SELECT  m42.EmployeeID ,                              
                        m42.StartDate ,                               
                        m42.EndDate ,                                 
                        m42.HeaderSequence ,                          
                        m42.Sequence ,                                
                        m42.ClaimType ,                               
                        m42.TreatmentType ,                           
                        m42.MedicalFamily ,                           
                        m42.PatientName ,                             
                        m42.PaymentPlanDate ,                         
                        m42.ClaimStatus ,                             
                        m42.MedicalName ,                             
                        m42.MedicalAddress ,                          
                        m42.Country ,                                 
                        m42.MedicalPhone ,                            
                        m42.BatchNumber ,                             
                        m42.RoomRate ,                                
                        m42.DoctorName ,                              
                        m42.FirstDiagnose ,                           
                        m42.SecondDiagnose ,                          
                        m42.MedicalAction ,                           
                        m42.InvoiceNumber ,                           
                        m42.InvoiceDate ,                             
                        m42.Currency ,                                
                        m42.TotalAmount ,                             
                        m42.MonthlyPeriod ,                           
                        m42.StartDateDeduction ,                      
                        m42.Notes ,                                   
                        m42.CoverageByCompany ,                       
                        m42.CoverageByEmployee ,                      
                        ( SELECT    MedicalClaimStatusDesc              FROM      dbo.PHRBNMEDCLAIMSTAT AS cs                         WHERE     cs.MedicalClaimStatus = m42.ClaimStatus                   ) AS MedicalClaimStatusDesc ,                         ( SELECT    ClaimTypeDescription                                        FROM      dbo.PHRBNMEDCLAIMTYP AS p                                   WHERE     p.ClaimType = m42.ClaimType                               ) AS ClaimTypeDescription ,                           ( SELECT    TreatmentTypeDesc                                           FROM      dbo.PHRBNMEDTREATTYP AS p                                   WHERE     p.TreatmentType = m42.TreatmentType                       ) AS TreatmentTypeDesc ,                              ( SELECT    MedicalFamilyDescription                                    FROM      dbo.PHRBNMEDFAMCAT AS p                                     WHERE     MedicalFamily = m42.MedicalFamily                         ) AS MedicalFamilyDescription                 FROM    @temMD2 AS temmd2                                                     LEFT JOIN dbo.PHRPA0042 AS m42 WITH ( NOLOCK ) ON m42.EmployeeID = temmd2.EmployeeID           WHERE   m42.StartDate >= '" + tempParams[0] + @"'                      AND m42.StartDate <= '" + tempParams[1] + @"'  ";

            // Claim status and employee ID filters are repeated because the first step only
            // chooses employees. Without them, every claim of a chosen employee in the period
            // would be listed, whatever its status.
            if (tempParams[2] != "") { strTable += " AND ( m42.ClaimStatus = '" + tempParams[2] + "' )"; }
            if (tempParams[5] != "") { strTable += " AND ( m42.EmployeeID >= '" + tempParams[5] + "' )"; }
            if (tempParams[6] != "") { strTable += " AND ( m42.EmployeeID <= '" + tempParams[6] + "' )"; }


            // Ordering by employee, claim start date and header sequence groups each employee's
            // claims in date order.
            strTable += @"          ORDER BY EmployeeID ASC ,                                StartDate ASC ,                                  HeaderSequence ASC";


            string queryResult = "";

         

            var tempResult = database.GetDataDictionaryByQuery(strTable, out queryResult);


            if (tempResult.Count() > 0)
            {

                result = tempResult.ToList();
            }

           
                return result;
            
        }

        /// <summary>
        /// Treats the whole parameter string, unsplit, as one employee ID, so an input containing
        /// commas is compared as a single value. Every PHRPA0015 row with that EmployeeID is
        /// deleted. A new empty list is returned whatever the delete does, so the result says
        /// nothing about the outcome.
        /// </summary>
        public List<Dictionary<string, object>> PDSPAWIZDEL(string _params)
        {
            IDatabase database = DatabaseFactory.Create();

           

            List<WhereClause> _params1 = new List<WhereClause>();
            _params1.Add(new WhereClause { FieldName = "EmployeeID", Operator = WhereClauseOperator.Equal, TargetValue = _params });

            List<Dictionary<string, object>> result = new List<Dictionary<string, object>>();



            database.DeleteData("PHRPA0015",_params1);
           

            return result;
        }

        /// <summary>
        /// Expects four values: scenario, first employee ID, last employee ID and payroll date. The
        /// scenario filter is always applied and the others only when not blank. Returns the
        /// PHRCMTRFIXEDCAL rows, or an empty list when none match.
        /// </summary>
        public List<Dictionary<string, object>> PDSCMTRFIXEDCAL(string _params)
        {
            IDatabase database = DatabaseFactory.Create();

            string[] tempParams= EscapeSqlLiterals(_params.Split(','));

            List<Dictionary<string, object>> result = new List<Dictionary<string, object>>();

            string Employeeidrange = tempParams[1];
            string Employeeidrange1 = tempParams[2];
            string PayrollDate = tempParams[3];

            string strSQLwhere = "";

            // When both IDs are given the filter is BETWEEN first AND last. When only one is
            // given, say 'E5', it becomes BETWEEN 'E5' AND 'E5', an exact match. When neither is
            // given no employee condition is added. Whitespace-only values count as absent.
            if (!string.IsNullOrWhiteSpace(Employeeidrange))
            {
                if (!string.IsNullOrWhiteSpace(Employeeidrange1))
                {
                    strSQLwhere = " AND EmployeeID BETWEEN '" + Employeeidrange + "' AND '" + Employeeidrange1 + "'";
                }
                else
                {
                    strSQLwhere = "  AND EmployeeID BETWEEN '" + Employeeidrange + "' AND '" + Employeeidrange + "'";
                }
            }
            else
            {
                if (!string.IsNullOrWhiteSpace(Employeeidrange1))
                {
                    strSQLwhere = "  AND EmployeeID BETWEEN '" + Employeeidrange1 + "' AND '" + Employeeidrange1 + "'";
                }
            }
           





            // The payroll date is an exact match, appended after any employee condition, so it
            // applies alone when no IDs are given.
            if (!string.IsNullOrWhiteSpace(PayrollDate)) strSQLwhere += " AND PayrollDate = '" + PayrollDate + "'";





            string strSQL = string.Format(@" SELECT  *
     FROM    PHRCMTRFIXEDCAL
    WHERE   scenario = '" + tempParams[0] + @"'"+ strSQLwhere +@"");

           



            string queryResult = "";


            var tempResult = database.GetDataDictionaryByQuery(strSQL, out queryResult);


            if (tempResult.Count() > 0)
            {

                result = tempResult.ToList();
            }

            return result;
        }

        /// <summary>
        /// Uses the same four inputs, range cases and payroll-date filter as PDSCMTRFIXEDCAL,
        /// applied to PHRCMTRVARIABLECAL.
        /// </summary>
        public List<Dictionary<string, object>> PDSCMTRVARIABLECAL(string _params)
        {
            IDatabase database = DatabaseFactory.Create();

            string[] tempParams = EscapeSqlLiterals(_params.Split(','));

            List<Dictionary<string, object>> result = new List<Dictionary<string, object>>();

            string Employeeidrange = tempParams[1];
            string Employeeidrange1 = tempParams[2];
            string PayrollDate = tempParams[3];

            string strSQLwhere = "";

            if (!string.IsNullOrWhiteSpace(Employeeidrange))
            {
                if (!string.IsNullOrWhiteSpace(Employeeidrange1))
                {
                    // tempParams[2] is the same value as Employeeidrange1, so this branch builds
                    // the same first-to-last range as the fixed-calendar method.
                    strSQLwhere = " AND EmployeeID BETWEEN '" + Employeeidrange + "' AND '" + tempParams[2] + "'";
                }
                else
                {
                    strSQLwhere = "  AND EmployeeID BETWEEN '" + Employeeidrange + "' AND '" + Employeeidrange + "'";
                }
            }
            else
            {
                if (!string.IsNullOrWhiteSpace(Employeeidrange1))
                {
                    strSQLwhere = "  AND EmployeeID BETWEEN '" + Employeeidrange1 + "' AND '" + Employeeidrange1 + "'";
                }
            }






            // As in the fixed-calendar method, the payroll date is an exact-match filter added
            // only when it is not blank.
            if (!string.IsNullOrWhiteSpace(PayrollDate)) strSQLwhere += " AND PayrollDate = '" + PayrollDate + "'";





            string strSQL = string.Format(@" SELECT  *
     FROM    PHRCMTRVARIABLECAL
    WHERE   scenario = '" + tempParams[0] + @"'" + strSQLwhere + @"");





            string queryResult = "";


            var tempResult = database.GetDataDictionaryByQuery(strSQL, out queryResult);


            if (tempResult.Count() > 0)
            {

                result = tempResult.ToList();
            }

            return result;
        }
    }

}
