/*
 * Tests how a comma-separated Field[op]Value filter string becomes a list of WhereClause objects,
 * and how those become a parameterised SQL WHERE clause. Empty pieces are skipped, and an operator
 * outside the four shown throws ArgumentException. Each value becomes a numbered @p parameter in
 * clause order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SoldeVex.PriveBex.Data.Access;
using SoldeVex.PriveBex.Data.Element;
using Xunit;

namespace BackEnd.Tests
{
    public class WhereClauseTests
    {
        [Fact]
        public void WhereClauseFormIsReadPieceByPieceSkippingEmptyOnes()
        {
            // The double comma and the trailing comma produce empty pieces that must yield no
            // clause.
            List<WhereClause> clauses = DictionaryData.Instance.GetWhereClauseByString("EmployeeID[=]00000001,,Status[!=]F,StartDate[<=]20261214,EndDate[>=]20261214,");

            Assert.Equal(new[] { "EmployeeID", "Status", "StartDate", "EndDate" }, clauses.Select(c => c.FieldName));
            Assert.Equal(new[] { WhereClauseOperator.Equal, WhereClauseOperator.NotEqual, WhereClauseOperator.LessThanOrEqual, WhereClauseOperator.GreaterThanOrEqual }, clauses.Select(c => c.Operator));
            Assert.Equal(new object[] { "00000001", "F", "20261214", "20261214" }, clauses.Select(c => c.TargetValue));
            Assert.Empty(DictionaryData.Instance.GetWhereClauseByString(""));
            Assert.Throws<ArgumentException>(() => DictionaryData.Instance.GetWhereClauseByString("EmployeeID[<>]1"));
        }

        [Fact]
        public void WhereClausesBecomeSqlWithEveryValueAParameter()
        {
            IDatabase database = DatabaseFactory.Create();
            DbParameter[] parameters;

            // The quote in x' stays inside the parameter value, so the SQL text holds only
            // bracketed field names, operators and placeholders.
            string sql = database.ConstructSQLQueryWhereClause(DictionaryData.Instance.GetWhereClauseByString("A[=]x',B[!=]2,C[<=]3,D[>=]4"), out parameters);

            Assert.Equal(" WHERE [A] = @p0 AND [B] <> @p1 AND [C] <= @p2 AND [D] >= @p3", sql);
            Assert.Equal(new[] { "@p0", "@p1", "@p2", "@p3" }, parameters.Select(p => p.Name));
            Assert.Equal(new object[] { "x'", "2", "3", "4" }, parameters.Select(p => p.Value));
            // An empty clause list gives an empty string rather than a bare WHERE, and leaves the
            // parameter array empty.
            Assert.Equal(string.Empty, database.ConstructSQLQueryWhereClause(new List<WhereClause>(), ref parameters));
            Assert.Empty(parameters);
        }
    }
}
