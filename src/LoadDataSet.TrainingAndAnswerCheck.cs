/*
 * Adds two data-set methods to the partial LoadDataSet class, each returning rows as a list of
 * column-name-to-value dictionaries. PDSTR0001 builds a SQL query that lists training bookings
 * valid on today's date and appends caller-supplied filters. PDSELERCHECKANS scores one answer to
 * a question. It looks up a matching answer key row, computes a score from it, then writes the
 * score and the given answer back to the question bank table. The two methods share no state; each
 * creates its own database objects per call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using SoldeVex.PriveBex.Data.Access;
using SoldeVex.PriveBex.Core.Application.Message;
using System.Configuration;
using SoldeVex.PriveBex.Core.Util;
using SoldeVex.PriveBex.Business.WorkFlow;
using SoldeVex.PriveBex.Data.Element;
using SoldeVex.PriveBex.Core.Web;

namespace SoldeVex.PriveBex.Implementation.Data.Element
{
    public partial class LoadDataSet
    {

        #region Methods
        /// <summary>
        /// แสดงรายการหลักสูตรที่ลงทะเบียนแล้ว
        /// </summary>
        /// <example>
        ///  javascript :LoadDataSet('PDSTR0001',{"TrainingType":"DT0000000001"});
        ///  assembly :cref="SoldeVex.PriveBex.Implementation.Data.Element.LoadDataSet.PDSTR0001(System.String)"/>
        /// </example>
        /// <returns>List<Dictionary<string, object>></returns>
        public List<Dictionary<string, object>> PDSTR0001(string _params)
        {
            IDatabase lvDB = DatabaseFactory.Create();
            List<WhereClause> lvWhere = new List<WhereClause>();
            // The list created on the line above is replaced here; the filters come entirely from
            // the parsed _params string.
            lvWhere = DictionaryData.Instance.GetWhereClauseByString(_params);

            DataConfigSection dataConfig = ConfigurationManager.GetSection("SolreraDataAccess") as DataConfigSection;

            string lc_tbname = string.Empty;
            StringBuilder lcQuery = new StringBuilder();
            // Today's date, as formatted by DateConverter, fills every {0} in the query. Every
            // joined and sub-selected row must therefore have StartDate <= today <= EndDate.
            string lc_cdate = DateConverter.Instance.DatetimeToDateStrDB8(DateTime.Now);

            // The whole select is wrapped as derived table tbl so the appended WHERE clause can
            // filter on computed aliases such as TrainingType and TrainingEvent. Without the
            // wrapper, those aliases could not be used in filters. The LEFT JOINs keep a booking
            // row even when no status, description or parent is valid today; those columns are
            // then null.
            var lc_query = string.Format(@" SELECT * FROM  ( SELECT    md36.StartDate ,
                    md36.EndDate ,
                    om35.Status,
                    md36.BookingStatus ,
                    md36.ObjectClass ,
                    md36.EmployeeID ,
                    md36.ObjectID ,
                    md36.Notes ,
                  ( SELECT    ObjectDescription
                      FROM      dbo.PHROM0001
                      WHERE     ObjectID = RelationshipObject
                            AND ObjectClass='DT'
                            AND StartDate <= '{0}'                                            
                            AND EndDate >= '{0}'
                  ) AS TrainingType ,
                    om1.ObjectDescription AS TrainingEvent,
                    om2.RelationshipObject AS parent,
                    (SELECT DeliveryMethod FROM 
                     PHROM0028 AS md28 WHERE md28.ObjectID = om2.RelationshipObject
                                                    AND md28.ObjectClass = om2.RelationshipClass
                                                    AND md28.DeliveryMethod = '0002'
                                                    AND md28.StartDate <= '{0}'
                                                   AND md28.EndDate >= '{0}'
                                                   )AS DeliveryMethod           
           FROM      PHROM0036 AS md36
                     LEFT JOIN dbo.PHROM0035 AS om35 ON om35.ObjectClass = 'DE'
                                                       AND om35.ObjectID = md36.ObjectID
                                                       AND om35.StartDate <= '{0}'
                                                      AND om35.EndDate >= '{0}'
                    LEFT JOIN dbo.PHROM0001 AS om1 ON om1.ObjectClass = 'DE'
                                                       AND om1.ObjectID = md36.ObjectID
                                                       AND om1.StartDate <= '{0}'
                                                      AND om1.EndDate >= '{0}'
                    LEFT JOIN dbo.PHROM0002 AS om2 ON om2.ObjectClass = 'DE'
                                                      AND om2.ObjectID = md36.ObjectID
                                                       AND om2.RelationshipDirectory = 'B'
                                                       AND om2.RelationshipClass = 'DT'
                                                       AND om2.StartDate <= '{0}'
                                                       AND om2.EndDate >= '{0}'
        
        ) AS tbl", lc_cdate);

            // ar_param starts empty and is filled by ConstructSQLQueryWhereClause through ref. It
            // must exist before that call.
            DbParameter[] ar_param = new DbParameter[]{};
            DbParameter[] ar_param_return = new DbParameter[]{};

            var dbAccess = new DbAccess(dataConfig.DatabaseType, dataConfig.Server, dataConfig.Database, dataConfig.User, dataConfig.Password);

            var lc_whereClause = lvDB.ConstructSQLQueryWhereClause(lvWhere, ref ar_param);
            lcQuery.Append(lc_query);

            // The clause is always built but only appended when filters exist, so an empty _params
            // yields every current booking.
            if (lvWhere.Count > 0)
            {
                lcQuery.Append(lc_whereClause);
            }

            // ar_param carries the values for the clause's parameters. lc_tbname and
            // ar_param_return are passed by ref but not used afterwards.
            List<Dictionary<string, object>> dic_data = dbAccess.ExecuteToDictionary(ar_param, ref ar_param_return, lcQuery.ToString(), ref lc_tbname);
            return dic_data;
        }
              
        public List<Dictionary<string, object>> PDSELERCHECKANS(string _params)
        {
            List<Dictionary<string, object>> dic_data = new List<Dictionary<string, object>>();
            string[] param_list = _params.Split(',');
            IDatabase lvDB = DatabaseFactory.Create();

            // Set to true when the answer key table holds a row matching the chosen answer. In
            // effect, it marks the answer as correct.
            bool lc_be_duplicate_by = false;
            double lc_result_by = 0;
            double lc_option_no = 0;

            List<WhereClause> lvWhere = new List<WhereClause>();
            lvWhere.Add(new WhereClause
            {
                FieldName = "ObjectID",
                TargetValue = param_list[2],
                Operator = WhereClauseOperator.Equal
            });
            lvWhere.Add(new WhereClause
            {
                FieldName = "ObjectClass",
                TargetValue = param_list[3],
                Operator = WhereClauseOperator.Equal
            });
            lvWhere.Add(new WhereClause
            {
                FieldName = "Course",
                TargetValue = param_list[4],
                Operator = WhereClauseOperator.Equal
            });
            lvWhere.Add(new WhereClause
            {
                FieldName = "Sequence",
                TargetValue = param_list[1],
                Operator = WhereClauseOperator.Equal
            });
            lvWhere.Add(new WhereClause
            {
                FieldName = "OptionAnswer",
                TargetValue = param_list[0],
                Operator = WhereClauseOperator.Equal
            });

            // All five filters must match, so a row is found only when param_list[0] is the stored
            // OptionAnswer for this question. Unlike the update below, TrainingEvent is not part
            // of this lookup.
            var get_db = lvDB.GetData("PHROM0042", lvWhere);
            if (get_db.Count() > 0)
            {
                lc_be_duplicate_by = true;                
                // These key rows become the return value. A wrong answer returns an empty list.
                dic_data = get_db.ToList();
            }

            // คำนวณคะแนน
            if (lc_be_duplicate_by == true)
            {
                // The score is one over the option count. For example, param_list[5] = "4" gives 1
                // / 4 = 0.25.
                double.TryParse(param_list[5], out lc_option_no);
                lc_result_by = 1 / lc_option_no;
            }
            else
            {
                // A wrong answer is stored as a zero score rather than left unchanged.
                lc_result_by = 0;
            }

            // update คะแนน และคำตอบ
            List<SolreraDataField> lvDataField = new List<SolreraDataField>();
            lvDataField.Add(new SolreraDataField()
            {
                FieldName = "ValueResult",
                FieldDataType = DataType.Decimal,
                DataValue = lc_result_by
            });
            lvDataField.Add(new SolreraDataField()
            {
                FieldName = "UserAnswer",
                FieldDataType = DataType.String,
                DataValue = param_list[0]
            });

            // The update filter adds TrainingEvent to the lookup keys, except OptionAnswer. The
            // stored answer row is matched by question, not by the answer given.
            List<WhereClause> lvWhere_data = new List<WhereClause>();
            lvWhere_data.Add(new WhereClause
            {
                FieldName = "TrainingEvent",
                TargetValue = param_list[7],
                Operator = WhereClauseOperator.Equal
            });
            lvWhere_data.Add(new WhereClause
            {
                FieldName = "ObjectID",
                TargetValue = param_list[2],
                Operator = WhereClauseOperator.Equal
            });
            lvWhere_data.Add(new WhereClause
            {
                FieldName = "ObjectClass",
                TargetValue = param_list[3],
                Operator = WhereClauseOperator.Equal
            });
            lvWhere_data.Add(new WhereClause
            {
                FieldName = "Course",
                TargetValue = param_list[4],
                Operator = WhereClauseOperator.Equal
            });
            lvWhere_data.Add(new WhereClause
            {
                FieldName = "Sequence",
                TargetValue = param_list[1],
                Operator = WhereClauseOperator.Equal
            });
            // CreateBy is added to the update fields, not to the filter, so the row records
            // param_list[6] alongside the score.
            lvDataField.Add(new SolreraDataField()
            {
                FieldName = "CreateBy",
                FieldDataType = DataType.String,
                DataValue = param_list[6]
            });
            // ValueResult, UserAnswer and CreateBy are written for every row matching the five
            // filters, whether the answer was right or wrong.
            lvDB.UpdateData("PHRTRQUESBANK", lvDataField, lvWhere_data);



            // The caller gets only the answer key rows, not the update result.
            return dic_data;
        }

        #endregion

    }
}
