/*
 * Looks up, for the workflow, a user's employee and an employee's position. Each lookup makes a
 * fresh database through DatabaseFactory and takes the first matching row. Both answer an empty
 * string, not null, when no row matches.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SoldeVex.PriveBex.Core.Util;
using SoldeVex.PriveBex.Data.Access;
using SoldeVex.PriveBex.Data.Core;
using SoldeVex.PriveBex.Service.Data.Contract.Workflow;

namespace SoldeVex.PriveBex.Business.WorkFlow
{
    public interface IWorkFlow
    {
        WfUserLogin GetUserLogin(UserData user);
    }

    public class WorkFlowImplementation : IWorkFlow
    {
        /// <summary>
        /// The user's employee, from SUSERGENERALDATA; emp_id is "" when the user has none.
        /// </summary>
        public WfUserLogin GetUserLogin(UserData user)
        {
            // A null user still runs the query, with a null UserName. That is sent as DBNull, and
            // "=" against it matches no row, so emp_id comes back "".
            Dictionary<string, object> generalData = DatabaseFactory.Create()
                .GetData("SUSERGENERALDATA", new List<WhereClause> { WhereClause.Equal("UserName", user == null ? null : user.UserName) })
                .FirstOrDefault();
            return new WfUserLogin { emp_id = generalData == null ? string.Empty : generalData["EmployeeID"].ToString() };
        }
    }

    public class WorkFlowInbox
    {
        /// <summary>
        /// The employee's position (PHRPA0002) valid today; "" when there is none.
        /// </summary>
        public string GetPositionOfEmp(string employeeId)
        {
            List<WhereClause> wheres = new List<WhereClause> { WhereClause.Equal("EmployeeID", employeeId) };
            // Valid today means StartDate <= today <= EndDate, compared as yyyyMMdd text, which
            // sorts in date order. If several rows are valid, whichever the query returns first is
            // used.
            wheres.AddRange(WhereClause.ValidOn(DateConverter.Instance.DatetimeToDateStrDB8(DateTime.Now)));
            Dictionary<string, object> assignment = DatabaseFactory.Create().GetData("PHRPA0002", wheres).FirstOrDefault();
            return assignment == null ? string.Empty : assignment["Position"].ToString();
        }
    }
}
