/*
 * Each data method takes a parameter string, opens its own IDatabase from DatabaseFactory and
 * returns rows as lists of string-keyed dictionaries, with nothing kept between calls. The first
 * method lists an employee's rows in every PA table named in PCMEPMDLIST and can delete them. Two
 * methods pass a company and period to tax-report stored procedures, and a static helper builds
 * the semicolon-separated header of the monthly report file. The rest turn a lookup code into its
 * description, look for an ID card and birth date among applicants and employees, and list staff
 * up to two supervisor levels below an employee. Parameter values are passed through
 * EscapeSqlValue before they are joined into SQL text.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using SoldeVex.PriveBex.Business.AuthorizationObject;
using SoldeVex.PriveBex.Data.Access;
using SoldeVex.PriveBex.Data.Core;
using SoldeVex.PriveBex.Data.Element;
using SoldeVex.PriveBex.Core.Application.Message;
using SoldeVex.PriveBex.Core.Util;
using SoldeVex.PriveBex.Business.WorkFlow;
using System.IO;
using System.Text;

namespace SoldeVex.PriveBex.Implementation.Data.Element
{
    public partial class LoadDataSet
    {

        /// <summary>
        /// Reads "employeeId,flag" from _params. It returns one row per table from PCMEPMDLIST,
        /// giving the table's row count for the employee and a status. A flag of "1" also deletes
        /// those rows and the employee's PHROM0002 links; any other flag only previews them. For
        /// example, "E1,0" previews the deletion and "E1,1" carries it out.
        /// </summary>
        public List<Dictionary<string, object>> PDSPA0020(string _params)
        {
            List<Dictionary<string, object>> PA00 = new List<Dictionary<string, object>>();
            // The split is not checked for length. param[1] is read only once the PHRPYTR0300
            // check below passes, so a string without a comma fails with an index error only in
            // that case.
            String[] param = _params.Split(',');
            string pEmployeeID = param[0];
          
            IDatabase db = DatabaseFactory.Create();
            string lastSQLExecuted = string.Empty;
            //PCMEPMD DATA
            string queryPCMEPMD = string.Format("select distinct row_number() OVER(ORDER BY a.TableName, a.LabelName ASC) Number, a.TableName , a.LabelName from PCMEPMDLIST as a  where language = 'EN' and moduletype <> 'RC' AND TableName LIKE '%PA%' order by tablename ASC");
            IEnumerable<Dictionary<string, object>> listPCMEPMD = db.GetDataDictionaryByQuery(queryPCMEPMD, out lastSQLExecuted);

            // This single EmployeeID filter is reused for the PHRPYTR0300 check, for every table
            // read and for every delete. Every table returned by the list query must therefore
            // have an EmployeeID column.
            List<WhereClause> w = new List<WhereClause>();
            w.Add(new WhereClause()
            {
                FieldName = "EmployeeID",
                Operator = WhereClauseOperator.Equal,
                TargetValue = pEmployeeID
            });
            IEnumerable<Dictionary<string, object>> Delete = db.GetData("PHRPYTR0300", w);


            // If any PHRPYTR0300 row exists for the employee, nothing is read or deleted and the
            // method returns an empty list. The caller sees the same empty result as when the
            // table list itself is empty.
            if (Delete.Count() == 0)
            {

                foreach (Dictionary<string, object> dict in listPCMEPMD)
                {
                    Dictionary<string, object> dict1 = new Dictionary<string, object>();
                    string TableName = dict["TableName"].ToString();
                    string LabelName = dict["LabelName"].ToString();
                    string number = dict["Number"].ToString();
                    
                    // Rows are counted before any delete, so the Record text always shows how many
                    // rows the table held before this call.
                    List<Dictionary<string, object>> PA00data = db.GetData(TableName, w).ToList();
                    int record = PA00data.Count();

                    string Recordval = record.ToString();
                    // A count of 1 gives "1 Record" and a count of 3 gives "3 Records". A count of
                    // 0 replaces the number with " No Record Found", which keeps its leading
                    // space.
                    if (PA00data.Count() == 1)
                    {
                        Recordval += " Record";
                    }
                    else if (PA00data.Count() > 1)
                    {
                        Recordval += " Records";
                    }
                    else
                    {
                        Recordval = " No Record Found";
                    }
                    dict1.Add("Number", number);
                    dict1.Add("TableName", TableName);
                    dict1.Add("LabelName", LabelName);
                    dict1.Add("Record", Recordval);

                    string actstatus = "Will be Deleted";
                    // The delete runs inside the loop, so each table is emptied right after it is
                    // counted. An exception partway through leaves the earlier tables already
                    // deleted.
                    if (param[1] == "1")
                    {
                        db.DeleteData(TableName, w);

                        actstatus = "Deleted";
                    }

                    dict1.Add("Status", actstatus);
                    PA00.Add(dict1);
                }

                // PHROM0002 is cleared only in delete mode, after all PA tables have been
                // processed. It is cleared in two passes, one for each direction of the employee–P
                // relationship.
                if (param[1] == "1")
                {
                // Delete Employee Structure PNO
                List <WhereClause> zw = new List<WhereClause>();
                string lpnoTableName = "PHROM0002";
                zw.Clear();
                // First pass: removes rows where the employee is the object, with class E, and the
                // related object has class P.
                zw.Add(new WhereClause()
                {
                    FieldName = "ObjectID",
                    Operator = WhereClauseOperator.Equal,
                    TargetValue = pEmployeeID
                });
                zw.Add(new WhereClause()
                {
                    FieldName = "ObjectClass",
                    Operator = WhereClauseOperator.Equal,
                    TargetValue = "E"
                });
                zw.Add(new WhereClause()
                {
                    FieldName = "RelationshipClass",
                    Operator = WhereClauseOperator.Equal,
                    TargetValue = "P"
                });
                db.DeleteData(lpnoTableName,zw);
               
                // Second pass: reverses the roles. It removes rows where the employee ID is the
                // RelationshipObject, the object class is P and the relationship class is E.
                zw.Clear();
                zw.Add(new WhereClause()
                {
                    FieldName = "RelationshipObject",
                    Operator = WhereClauseOperator.Equal,
                    TargetValue = pEmployeeID
                });
                zw.Add(new WhereClause()
                {
                    FieldName = "ObjectClass",
                    Operator = WhereClauseOperator.Equal,
                    TargetValue = "P"
                });
                zw.Add(new WhereClause()
                {
                    FieldName = "RelationshipClass",
                    Operator = WhereClauseOperator.Equal,
                    TargetValue = "E"
                });
                db.DeleteData(lpnoTableName, zw);
                }

            }



            return PA00;
        }

        /// <summary>
        /// Expects five comma-separated values: company, pay period, payroll group, area and
        /// office. Note that index 1 is the period and index 2 is the payroll group. The method
        /// runs dbo.RptSPTbulan and returns its rows, or an empty list when there are none.
        /// </summary>
        public List<Dictionary<string, object>> PDSPYCSVSPT(string _params)
        {
            List<Dictionary<string, object>> ret = new List<Dictionary<string, object>>();

            String[] param = _params.Split(',');
            string CompanyID = param[0];
            string PayrollGroup = param[2];
            string PayPeriod= param[1];
            string AreaCode= param[3];
            string OfficeCode= param[4];

 
            IDatabase db = DatabaseFactory.Create();
            string lastSQLExecuted = string.Empty;
            // Each value is escaped and wrapped in single quotes, so the procedure receives every
            // argument as a string literal.
            string query = "EXEC dbo.RptSPTbulan @CompanyID = '" + EscapeSqlValue(CompanyID) + "', @Period = '" + EscapeSqlValue(PayPeriod) + "', @PayrollGroup = '" + EscapeSqlValue(PayrollGroup) + "', @EmployeeArea = '" + EscapeSqlValue(AreaCode) + "', @EmployeeOffice = '" + EscapeSqlValue(OfficeCode) + "'";
            IEnumerable<Dictionary<string, object>> listWorkFlowStep = db.GetDataDictionaryByQuery(query, out lastSQLExecuted);
            if (listWorkFlowStep.Count() > 0)
            {
                ret = listWorkFlowStep.ToList();
            }
            return ret;
        }

        /// <summary>
        /// Static and independent of any database. _params is not read, and the result holds only
        /// the header line of the monthly file. It returns the encoded bytes, or null when writing
        /// throws, which is different from the empty array the method starts with.
        /// </summary>
        public static byte[] GetCSVFileSPTBulanan (string _params)
        {
            byte[] success = new byte[0];
            try
            {
                MemoryStream s = new MemoryStream();
                TextWriter csvFile = new StreamWriter(s);
                // Only the keys are written, as column captions. The values such as "bulan" or
                // "TGI" are not used in this method.
                Dictionary<string, string> template = new Dictionary<string, string>();

                template.Add("Masa Pajak", "bulan");
                template.Add("Tahun Pajak", "tahun");
                template.Add("Pembetulan", "pembetulan");
                template.Add("NPWP", "npwp_no");
                template.Add("Nama", "emp_name");
                template.Add("Kode Pajak", "kode_pajak");
                template.Add("Jumlah Bruto", "TGI");
                template.Add("Jumlah PPh", "MT");

                StringBuilder columnBuilder = new StringBuilder();
                foreach (string k in template.Keys)
                {
                    columnBuilder.AppendFormat("{0};", k);
                }
                // The result is one line: each template key followed by ";", and then "Kode
                // Negara" and a newline. An example is "Masa Pajak;Tahun Pajak;…;Jumlah PPh;Kode
                // Negara".
                columnBuilder.AppendFormat("Kode Negara{0}", Environment.NewLine);

                csvFile.Write(columnBuilder.ToString());
                // Closing the writer flushes its buffer into the MemoryStream. ToArray must come
                // after this, or the bytes would be missing. MemoryStream.ToArray still works
                // after the stream is closed.
                csvFile.Close();
                success = s.ToArray();

            }
            catch (Exception)
            {
                success = null;
            }
            return success;
        }


        /// <summary>
        /// Expects seven comma-separated values in order: company, year, tax office, employee
        /// status, payroll group, and the first and last employee ID of a range. The method runs
        /// dbo.RptSPTahun and returns its rows, or an empty list.
        /// </summary>
        public List<Dictionary<string, object>> PDSPYCSVSPTYEAR(string _params)
        {
            List<Dictionary<string, object>> ret = new List<Dictionary<string, object>>();

            String[] param = _params.Split(',');
            string CompanyID = param[0];
            string Year = param[1];
            string TaxOffice = param[2];
            string EmployeeStatus = param[3];
            string PayrollGroup = param[4];
            string EmployeeIDFrom = param[5];
            string EmployeeIDTo = param[6];

            IDatabase db = DatabaseFactory.Create();
            string lastSQLExecuted = string.Empty;
            string query = "EXEC dbo.RptSPTahun @CompanyID = '" + EscapeSqlValue(CompanyID) + "', @Year = '" + EscapeSqlValue(Year) + "', @TaxOffice = '" + EscapeSqlValue(TaxOffice) + "', @EmployeeStatus = '" + EscapeSqlValue(EmployeeStatus) + "', @PayrollGroup = '" + EscapeSqlValue(PayrollGroup) + "',@EmployeeIDFrom = '" + EscapeSqlValue(EmployeeIDFrom) + "',@EmployeeIDTo = '" + EscapeSqlValue(EmployeeIDTo) + "'";
            IEnumerable<Dictionary<string, object>> listWorkFlowStep = db.GetDataDictionaryByQuery(query, out lastSQLExecuted);
            if (listWorkFlowStep.Count() > 0)
            {
                ret = listWorkFlowStep.ToList();
            }
            return ret;
        }

        /// <summary>
        /// Expects "table,value,key". It finds the physical table behind the logical name, reads
        /// the value and description columns from SDATATABLEFIELD, and looks up the row whose value
        /// column equals value. It returns a single dictionary {key: description}, or an empty list
        /// when nothing matches.
        /// </summary>
        public IEnumerable<Dictionary<string, object>> PDSCMTABLE(string _params)
        {
            IDatabase db = DatabaseFactory.Create();
            List<WhereClause> whereclause = new List<WhereClause>();
            string lastSQLExecuted = string.Empty;

            String[] param = _params.Split(',');
            List<Dictionary<string, object>> result = new List<Dictionary<string, object>>();
            Dictionary<string, object> resultitem = new Dictionary<string, object>();
            string tablename = param[0];
            string value = param[1];
            string key = param[2];
            string tableuse = tablename;
            // Maps a logical name in SDATATABLE to the table of its data source in SDATASOURCE.
            // When there is no mapping, the name passed in is used unchanged.
            string sqlbantu = " SELECT  ss.TableName,st.TableType  FROM    dbo.SDATATABLE AS st  INNER JOIN dbo.SDATASOURCE AS ss ON st.StoreTable = ss.DataSourceName  WHERE st.TableName='"+EscapeSqlValue(tablename)+"'";

            IEnumerable<Dictionary<string, object>> realtable = db.GetDataDictionaryByQuery(sqlbantu, out lastSQLExecuted);
            if (realtable.Count() > 0)
            {
                tableuse = realtable.FirstOrDefault()["TableName"].ToString(); //real table used
            }



            // tableuse is empty only when param[0] is empty and no mapping was found. In that case
            // an empty list is returned.
            if (tableuse!="")
            {
                whereclause.Add(new WhereClause()
                {
                    FieldName = "TableName",
                    Operator = WhereClauseOperator.Equal,
                    TargetValue = tableuse
                });
                IEnumerable<Dictionary<string, object>> ltablefield = db.GetData("SDATATABLEFIELD", whereclause);

                // The flags are compared as text, so only a value whose ToString is exactly "1"
                // marks a column. When several columns are flagged, the first one returned wins.
                IEnumerable<Dictionary<string, object>> ltablefieldValue = ltablefield.Where(a => a["ValueField"].ToString() == "1");
                string fieldkeyValue = "";
                if (ltablefieldValue.Count() > 0)
                {
                    fieldkeyValue = ltablefieldValue.FirstOrDefault()["FieldName"].ToString();
                }
                
                IEnumerable<Dictionary<string, object>> ltablefieldDesc = ltablefield.Where(a => a["DisplayValue"].ToString() == "1");
                string fieldkeyDesc = "";
                if (ltablefieldDesc.Count() > 0)
                {
                    fieldkeyDesc = ltablefieldDesc.FirstOrDefault()["FieldName"].ToString();
                }
             
                whereclause.Clear();
                whereclause.Add(new WhereClause()
                {
                    FieldName = fieldkeyValue,
                    Operator = WhereClauseOperator.Equal,
                    TargetValue = value
                });
                // Only the first row of the filtered table is used. Its description column
                // supplies the value stored under the caller's key.
                IEnumerable<Dictionary<string, object>> ltable = db.GetData(tableuse, whereclause);
                
                if (ltable.Count() > 0)
                {
                    resultitem.Add(key, ltable.FirstOrDefault()[fieldkeyDesc].ToString());
             
                    result.Add(resultitem);
                }
            }
            return result;
            
        }

        /// <summary>
        /// _params is decoded into where clauses and must contain WizardFunction, BirthDate and
        /// IDCard. A missing entry makes FirstOrDefault return null and the read fails. Rows are
        /// matched only if their StartDate–EndDate range covers today's date in DB8 form.
        /// </summary>
        public IEnumerable<Dictionary<string, object>> PDSPAEMPIDCARD(string _params)
        {
            IDatabase db = DatabaseFactory.Create();
            string lastSQLExecuted = string.Empty;
            String now = DateConverter.Instance.DatetimeToDateStrDB8(DateTime.Now);
            List<WhereClause> lwhereclause = new List<WhereClause>();
            List<Dictionary<string, object>> result = new List<Dictionary<string, object>>();
            lwhereclause = DictionaryData.Instance.GetWhereClauseByString(_params);
            string modestate = lwhereclause.Where(x => x.FieldName == "WizardFunction").ToList().FirstOrDefault().TargetValue.ToString();
            string midbirthday = lwhereclause.Where(x => x.FieldName == "BirthDate").ToList().FirstOrDefault().TargetValue.ToString();
            string midIDCard = lwhereclause.Where(x => x.FieldName == "IDCard").ToList().FirstOrDefault().TargetValue.ToString();

            lwhereclause.Clear();
            lwhereclause.Add(new WhereClause()
            {
                FieldName = "IDCard",
                Operator = WhereClauseOperator.Equal,
                TargetValue = midIDCard
            });
            lwhereclause.Add(new WhereClause()
            {
                FieldName = "BirthDate",
                Operator = WhereClauseOperator.Equal,
                TargetValue = midbirthday
            });

            // Mode APPI returns current applicant records followed by current employee records for
            // the same ID card and birth date.
            if (modestate == "APPI")
            {
                // Applicant rows carry the literal Type 'Applicant', the company description and
                // the applicant status description. They come from PHRRC0002 rows of persons whose
                // PHRRC0001 record matches both identifiers.
                string sql = "SELECT 'Applicant' as Type, c.CompanyDescription AS Company, b.ApplicantStatusDescription AS Status " +
                          " FROM   dbo.PHRRC0002 AS a " +
                          " LEFT JOIN dbo.PHRRCAPPSTAT AS b ON b.ApplicantStatus = a.ApplicantStatus" +
                      " LEFT JOIN dbo.PCMEPCOMPID AS c ON c.CompanyID = a.CompanyID" +
                      " WHERE EmployeeID IN (SELECT  EmployeeID FROM dbo.PHRRC0001 " +
                      " WHERE BirthDate = '" + EscapeSqlValue(midbirthday) + "' " +
                      " AND IDCard = '" + EscapeSqlValue(midIDCard) + "') " +
                      " AND a.StartDate <= '" + now + "' " +
                      " AND a.EndDate >= '" + now + "'";

                IEnumerable<Dictionary<string, object>> appexsist = db.GetDataDictionaryByQuery(sql, out lastSQLExecuted);
                List<Dictionary<string, object>> applicant = appexsist.ToList();


                string EMPsql = " SELECT 'Employee' as Type, d.CompanyDescription AS Company, b.EmployeeStatusDescription as Status, c.MovementReasonDesc as Reason " +
                " FROM    dbo.PHRPA0002 AS a " +
                " LEFT JOIN dbo.PCMEPEMPSTAT AS b ON b.EmployeeStatus = a.EmployeeStatus " +
                " LEFT JOIN dbo.PCMEPMOVR AS c ON c.MovementReason = a.MovementReason " +
                " LEFT JOIN dbo.PCMEPCOMPID AS d ON d.CompanyID = a.CompanyID" +
                " WHERE   EmployeeID IN ( SELECT  EmployeeID FROM dbo.PHRPA0001 " +
                " WHERE   BirthDate = '" + EscapeSqlValue(midbirthday) + "' AND IDCard = '" + EscapeSqlValue(midIDCard) + "') " +
                " AND a.StartDate <= '" + now + "' AND a.EndDate >= '" + now + "'";
                IEnumerable<Dictionary<string, object>> assemployexsist = db.GetDataDictionaryByQuery(EMPsql, out lastSQLExecuted);
                // The applicant list itself becomes the result, so employee rows are appended
                // after applicant rows. Employee rows also carry a Reason column.
                result = applicant;
                result.AddRange(assemployexsist);
            }

            // Modes APPT and EMPI return only current employee rows. Any other mode returns an
            // empty list.
            if (modestate == "APPT" || modestate == "EMPI")
            {
                string sql = " SELECT 'Employee' as Type, d.CompanyDescription AS Company, b.EmployeeStatusDescription as Status, c.MovementReasonDesc as Reason " +
                          " FROM    dbo.PHRPA0002 AS a " +
                          " LEFT JOIN dbo.PCMEPEMPSTAT AS b ON b.EmployeeStatus = a.EmployeeStatus " +
                          " LEFT JOIN dbo.PCMEPMOVR AS c ON c.MovementReason = a.MovementReason " +
                          " LEFT JOIN dbo.PCMEPCOMPID AS d ON d.CompanyID = a.CompanyID" +
                          " WHERE   EmployeeID IN ( SELECT  EmployeeID FROM dbo.PHRPA0001 " +
                          " WHERE   BirthDate = '" + EscapeSqlValue(midbirthday) + "' AND IDCard = '" + EscapeSqlValue(midIDCard) + "') " +
                          " AND a.StartDate <= '" + now + "' AND a.EndDate >= '" + now + "'";
                IEnumerable<Dictionary<string, object>> assemployexsist = db.GetDataDictionaryByQuery(sql, out lastSQLExecuted);

                if (assemployexsist.Count() > 0)
                {
                    result = assemployexsist.ToList();
                }
            }

            return result;
        }

        /// <summary>
        /// _params is decoded into where clauses. EmpID is required and names the supervisor.
        /// LOOKEmployeeID and LOOKFullName are optional filters that default to empty, and an empty
        /// value does not filter. The method returns the distinct employees who report to EmpID
        /// directly or through one of them.
        /// </summary>
        public List<Dictionary<string, object>> PDSAUTHEMPMOV(string _params)
        {
            IDatabase db = DatabaseFactory.Create();
            string lastSQLExecuted = string.Empty;
           
            List<WhereClause> lwhereclause = new List<WhereClause>();
            lwhereclause = DictionaryData.Instance.GetWhereClauseByString(_params);
                  
            List<Dictionary<string, object>> ret= new List<Dictionary<string, object>>();
            string sysempid = lwhereclause.Where(x => x.FieldName == "EmpID").ToList().FirstOrDefault().TargetValue.ToString();
            
            string empid = "";
            string fullName = "";

            List<WhereClause> lookempid = lwhereclause.Where(x => x.FieldName == "LOOKEmployeeID").ToList();
            if (lookempid.Count > 0)
            {
                empid = lookempid.FirstOrDefault().TargetValue.ToString();
            }
            List<WhereClause> lookfullname = lwhereclause.Where(x => x.FieldName == "LOOKFullName").ToList();
            if (lookfullname.Count > 0)
            {
                fullName = lookfullname.FirstOrDefault().TargetValue.ToString();
            }


            string sql = null;
            lwhereclause.Clear();
            lwhereclause.Add(new WhereClause()
            {
                FieldName = "LOOKEmployeeID",
                Operator = WhereClauseOperator.Equal,
                TargetValue = empid
            });           
            lwhereclause.Add(new WhereClause()
            {
                FieldName = "LOOKFUllName",
                Operator = WhereClauseOperator.Equal,
                TargetValue = fullName
            });

            List<WhereClause> lfilter = lwhereclause.Where(x => x.FieldName != "EmpID").ToList();

            string now = DateConverter.Instance.DatetimeToDateStrDB8(DateTime.Now);            
            // The first INSERT fills @temp with employees whose DirectSupervisor1, 2 or 3 is
            // @empid. The second INSERT adds employees supervised by anyone already in @temp, so
            // the inserts must run in this order and the search stops at two levels. The IDs are
            // VARCHAR(8), and SQL Server truncates longer values on assignment. For example, with
            // A supervising B and B supervising C, an EmpID of A returns B and C.
            string subquery = 
            " DECLARE @empid VARCHAR(8) ='" + EscapeSqlValue(sysempid) + "'" +
            " DECLARE @LOOKEmployeeID VARCHAR(8) ='" + EscapeSqlValue(empid) + "'" +
            " DECLARE @LOOKFullName VARCHAR(MAX) ='" + EscapeSqlValue(fullName) + "'" +
            " DECLARE @temp TABLE" +
            "     (" +
            "      empid VARCHAR(8) , " +
            "      fullname VARCHAR(300)" +
            "     )" +
            " INSERT @temp " +
            "        SELECT  EmployeeID , " +
            "                FullName " +
            "        FROM    dbo.PCMEPOMRECAP REC WITH ( NOLOCK ) " +
            "        WHERE   ( REC.DirectSupervisor1 = @empid " +
            "                  OR REC.DirectSupervisor2 = @empid " +
            "                  OR REC.DirectSupervisor3 = @empid " +
            "                ) " +

            "INSERT @temp" +
            "        SELECT  CAP.EmployeeID ," +
            "                CAP.FullName" +
            "        FROM    PCMEPOMRECAP CAP WITH ( NOLOCK )" +
            "        WHERE   ( CAP.DirectSupervisor1 IN ( SELECT empid" +
            "                                             FROM   @temp )" +
            "                  OR CAP.DirectSupervisor2 IN ( SELECT  empid" +
            "                                                FROM    @temp )" +
            "                  OR CAP.DirectSupervisor3 IN ( SELECT  empid" +
            "                                                FROM    @temp )" +
            "                )" +

            " SELECT *" +
            " FROM   ( SELECT DISTINCT  TMP.empid AS LOOKEmployeeID , " +
            "TMP.FullName AS LOOKFullName" +
            "          FROM      @temp as TMP" +
            "        ) AS tbl " +
            "WHERE" +
            " ( tbl.LOOKEmployeeID = @LOOKEmployeeID OR @LOOKEmployeeID = '')" +
            " AND ( tbl.LOOKFullName = @LOOKFullName OR @LOOKFullName = '')";

            DbParameter[] parameters = new DbParameter[] { };

            string whereClause = db.ConstructSQLQueryWhereClause(lfilter, out parameters); 
            // lwhereclause always holds the two entries added above at this point, so sql is
            // always set to the script.
            if (lwhereclause.Count>0)
            {
                sql = subquery;
                       
            }

            // Returns an empty list when the script yields no rows.
            IEnumerable<Dictionary<string, object>> lret = db.GetDataDictionaryByQuery(sql.ToString(), out lastSQLExecuted);
            if (lret.Count() > 0)
            {
                ret = lret.ToList();
            }
            return ret;

        }
    }
}
