/*
 * Provides the data access layer's query surface: IDatabase and its SQL Server form, SqlDatabase.
 * SqlDatabase turns table names, WhereClauses and SolreraDataFields into SQL text, sends every
 * value as a numbered parameter, and runs the result through DbAccess. Table and field names go
 * into the text as given. DatabaseFactory builds a new SqlDatabase over a new DbAccess on each
 * call, so calls share no connection or state. The extension methods offer ref forms of the two
 * out methods.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Linq;

namespace SoldeVex.PriveBex.Data.Access
{
    public interface IDatabase
    {
        IEnumerable<Dictionary<string, object>> GetDataDictionaryByQuery(string sql, out string message);

        IEnumerable<Dictionary<string, object>> GetData(string tableName, List<WhereClause> whereClauses);

        string ConstructSQLQueryWhereClause(List<WhereClause> whereClauses, out DbParameter[] parameters);

        void DeleteData(string tableName, List<WhereClause> whereClauses);

        void UpdateData(string tableName, List<SolreraDataField> fields, List<WhereClause> whereClauses);

        IEnumerable<TableStructure> GetTableStructure(string tableName);
    }

    public static class DatabaseFactory
    {
        /// <summary>
        /// The database of the application config's section "SolreraDataAccess".
        /// </summary>
        public static IDatabase Create()
        {
            // The "as" cast yields null when the section is missing or of another type, and the
            // next line then throws NullReferenceException.
            DataConfigSection config = ConfigurationManager.GetSection("SolreraDataAccess") as DataConfigSection;
            return new SqlDatabase(new DbAccess(config.DatabaseType, config.Server, config.Database, config.User, config.Password));
        }
    }

    /// <summary>
    /// IDatabase on SQL Server: builds its SQL from WhereClauses and SolreraDataFields, every value a parameter, and runs it through DbAccess.
    /// </summary>
    public class SqlDatabase : IDatabase
    {
        private readonly DbAccess dbAccess;

        public SqlDatabase(DbAccess dbAccess)
        {
            this.dbAccess = dbAccess;
        }

        /// <summary>
        /// Runs the caller's whole SQL with no parameters. A failure comes back in message with no
        /// rows, whereas GetData, DeleteData and UpdateData let Execute's exception through.
        /// </summary>
        public IEnumerable<Dictionary<string, object>> GetDataDictionaryByQuery(string sql, out string message)
        {
            DbParameter[] outputParameters;
            return dbAccess.ExecuteToDictionary(new DbParameter[0], out outputParameters, sql, out message);
        }

        public IEnumerable<Dictionary<string, object>> GetData(string tableName, List<WhereClause> whereClauses)
        {
            DbParameter[] parameters;
            string where = ConstructSQLQueryWhereClause(whereClauses, out parameters);
            return dbAccess.Execute("SELECT * FROM " + tableName + where, parameters, CommandBehavior.Default, DbAccess.ReadRows);
        }

        /// <summary>
        /// The text that follows a query, " WHERE [f] = @p0 AND …", with the values as parameters; "" for no conditions.
        /// </summary>
        public string ConstructSQLQueryWhereClause(List<WhereClause> whereClauses, out DbParameter[] parameters)
        {
            List<string> conditions = new List<string>();
            List<DbParameter> values = new List<DbParameter>();
            foreach (WhereClause clause in whereClauses)
            {
                // Names follow the clauses' order. For example, CompanyID Equal then StartDate
                // LessThanOrEqual gives " WHERE [CompanyID] = @p0 AND [StartDate] <= @p1".
                string name = "@p" + values.Count;
                conditions.Add("[" + clause.FieldName + "] " + SqlOperator(clause.Operator) + " " + name);
                values.Add(new DbParameter(name, clause.TargetValue));
            }
            parameters = values.ToArray();
            return conditions.Count == 0 ? string.Empty : " WHERE " + string.Join(" AND ", conditions);
        }

        public void DeleteData(string tableName, List<WhereClause> whereClauses)
        {
            DbParameter[] parameters;
            string where = ConstructSQLQueryWhereClause(whereClauses, out parameters);
            // An empty clause list leaves no WHERE, so every row is deleted. The reader function
            // only satisfies Execute; the affected-row count is not returned.
            dbAccess.Execute("DELETE FROM " + tableName + where, parameters, CommandBehavior.Default, reader => reader.RecordsAffected);
        }

        public void UpdateData(string tableName, List<SolreraDataField> fields, List<WhereClause> whereClauses)
        {
            DbParameter[] parameters;
            string where = ConstructSQLQueryWhereClause(whereClauses, out parameters);
            // Set values are named @v0, @v1… and kept apart from the where-clause's @p0, @p1…, so
            // both lists share one command without clashing. For example, fields A and B with key
            // Id give "UPDATE t SET [A] = @v0, [B] = @v1 WHERE [Id] = @p0".
            List<DbParameter> values = fields.Select((field, i) => new DbParameter("@v" + i, field.DataValue)).ToList();
            string set = string.Join(", ", fields.Select((field, i) => "[" + field.FieldName + "] = @v" + i));
            dbAccess.Execute("UPDATE " + tableName + " SET " + set + where, parameters.Concat(values), CommandBehavior.Default, reader => reader.RecordsAffected);
        }

        /// <summary>
        /// The table's columns in order, with those of its key marked.
        /// </summary>
        public IEnumerable<TableStructure> GetTableStructure(string tableName)
        {
            // WHERE 1 = 0 returns no rows, only the result's shape. KeyInfo asks the provider to
            // add key columns to the schema table, and a column with no IsKey value counts as not
            // key.
            return dbAccess.Execute("SELECT * FROM " + tableName + " WHERE 1 = 0", new DbParameter[0], CommandBehavior.KeyInfo, reader =>
                reader.GetSchemaTable().Rows.Cast<DataRow>()
                    .Select(column => new TableStructure { FieldName = (string)column["ColumnName"], IsKey = column["IsKey"] as bool? ?? false })
                    .ToList());
        }

        /// <summary>
        /// Any operator value without a case here throws. So a new WhereClauseOperator also needs
        /// its SQL symbol added here.
        /// </summary>
        private static string SqlOperator(WhereClauseOperator whereClauseOperator)
        {
            switch (whereClauseOperator)
            {
                case WhereClauseOperator.Equal: return "=";
                case WhereClauseOperator.NotEqual: return "<>";
                case WhereClauseOperator.LessThanOrEqual: return "<=";
                case WhereClauseOperator.GreaterThanOrEqual: return ">=";
                default: throw new ArgumentOutOfRangeException("whereClauseOperator");
            }
        }
    }

    public static class DatabaseExtensions
    {
        /// <summary>
        /// GetDataDictionaryByQuery with a ref argument in place of the out one.
        /// </summary>
        public static IEnumerable<Dictionary<string, object>> GetDataDictionaryByQuery(this IDatabase database, string sql, ref string message)
        {
            return database.GetDataDictionaryByQuery(sql, out message);
        }

        /// <summary>
        /// ConstructSQLQueryWhereClause with a ref argument in place of the out one.
        /// </summary>
        public static string ConstructSQLQueryWhereClause(this IDatabase database, List<WhereClause> whereClauses, ref DbParameter[] parameters)
        {
            return database.ConstructSQLQueryWhereClause(whereClauses, out parameters);
        }
    }
}
