/*
 * Parses filter strings such as CompanyID[=]C01,Active[!=]0 into WhereClauses, which the SQL
 * builder joins with AND. Each value is kept as a string.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using SoldeVex.PriveBex.Data.Access;

namespace SoldeVex.PriveBex.Data.Element
{
    public class DictionaryData
    {
        private static readonly DictionaryData instance = new DictionaryData();
        /// <summary>
        /// The lazy first group stops at the first bracketed operator, so in A[=]B[=]C the field is
        /// A and the value is B[=]C. Spaces around the field name are kept, and Singleline lets a
        /// value span line breaks.
        /// </summary>
        private static readonly Regex piece = new Regex(@"^(.*?)\[(=|!=|<=|>=)\](.*)$", RegexOptions.Singleline);

        public static DictionaryData Instance
        {
            get { return instance; }
        }

        /// <summary>
        /// Reads comma-separated Field[op]Value pieces (op one of =, !=, &lt;=, &gt;=) as WhereClauses; empty pieces are skipped.
        /// </summary>
        public List<WhereClause> GetWhereClauseByString(string text)
        {
            List<WhereClause> clauses = new List<WhereClause>();
            // Splitting at every comma means no value can contain one, and a null text throws
            // here.
            foreach (string part in text.Split(','))
            {
                if (string.IsNullOrWhiteSpace(part))
                    continue;
                Match match = piece.Match(part);
                if (!match.Success)
                    throw new ArgumentException("Not a Field[op]Value piece: " + part);
                // The lookup cannot miss, because the regex admits only the four operators listed
                // below.
                clauses.Add(new WhereClause { FieldName = match.Groups[1].Value, Operator = Operators[match.Groups[2].Value], TargetValue = match.Groups[3].Value });
            }
            return clauses;
        }

        private static readonly Dictionary<string, WhereClauseOperator> Operators = new Dictionary<string, WhereClauseOperator>
        {
            { "=", WhereClauseOperator.Equal },
            { "!=", WhereClauseOperator.NotEqual },
            { "<=", WhereClauseOperator.LessThanOrEqual },
            { ">=", WhereClauseOperator.GreaterThanOrEqual }
        };
    }
}
