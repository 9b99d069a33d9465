using System.Collections.Generic;

namespace SoldeVex.PriveBex.Data.Access
{
    public enum WhereClauseOperator
    {
        Equal,
        NotEqual,
        LessThanOrEqual,
        GreaterThanOrEqual
    }

    /// <summary>
    /// One condition of a where-clause: FieldName Operator TargetValue, the value sent as a parameter.
    /// </summary>
    public class WhereClause
    {
        public string FieldName { get; set; }

        public WhereClauseOperator Operator { get; set; }

        public object TargetValue { get; set; }

        internal static WhereClause Equal(string fieldName, object targetValue)
        {
            return new WhereClause { FieldName = fieldName, Operator = WhereClauseOperator.Equal, TargetValue = targetValue };
        }

        /// <summary>
        /// The conditions of a row valid on the date (yyyyMMdd): StartDate on or before it, EndDate on or after it.
        /// </summary>
        internal static IEnumerable<WhereClause> ValidOn(string date)
        {
            yield return new WhereClause { FieldName = "StartDate", Operator = WhereClauseOperator.LessThanOrEqual, TargetValue = date };
            yield return new WhereClause { FieldName = "EndDate", Operator = WhereClauseOperator.GreaterThanOrEqual, TargetValue = date };
        }
    }

    public enum DataType
    {
        String,
        Varchar,
        Decimal
    }

    /// <summary>
    /// A field to write: its name, its declared type and the value.
    /// </summary>
    public class SolreraDataField
    {
        public string FieldName { get; set; }

        public DataType FieldDataType { get; set; }

        public object DataValue { get; set; }
    }

    /// <summary>
    /// The data access layer's own parameter: a name as the SQL reads it (@p0) and its value.
    /// </summary>
    public class DbParameter
    {
        public DbParameter(string name, object value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; private set; }

        public object Value { get; private set; }
    }
}
