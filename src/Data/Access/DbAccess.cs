using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;

namespace SoldeVex.PriveBex.Data.Access
{
    /// <summary>
    /// The one place that opens connections to the product's SQL Server database and runs commands on it,
    /// through the DbProviderFactory registered as "System.Data.SqlClient", else SqlClient's own.
    /// </summary>
    public class DbAccess
    {
        private readonly DbProviderFactory factory;
        private readonly string connectionString;

        public DbAccess(string databaseType, string server, string database, string user, string password)
        {
            DbProviderFactory registered;
#pragma warning disable CS0618 // System.Data.SqlClient is the provider the product names
            factory = DbProviderFactories.TryGetFactory("System.Data.SqlClient", out registered) ? registered : SqlClientFactory.Instance;
#pragma warning restore CS0618
            DbConnectionStringBuilder builder = factory.CreateConnectionStringBuilder() ?? new DbConnectionStringBuilder();
            builder["Data Source"] = server;
            builder["Initial Catalog"] = database;
            builder["User ID"] = user;
            builder["Password"] = password;
            connectionString = builder.ConnectionString;
        }

        /// <summary>
        /// Runs the SQL with its parameters and answers the rows of its first result set, each a dictionary whose column
        /// names, as in SQL Server, are read in any letter case; the statements after it still run.
        /// A failing statement leaves its error message in message and answers no rows.
        /// </summary>
        public List<Dictionary<string, object>> ExecuteToDictionary(DbParameter[] parameters, out DbParameter[] outputParameters, string sql, out string message)
        {
            outputParameters = new DbParameter[0];
            message = string.Empty;
            try
            {
                return Execute(sql, parameters, CommandBehavior.Default, ReadRows);
            }
            catch (Exception ex)
            {
                message = ex.Message;
                return new List<Dictionary<string, object>>();
            }
        }

        internal T Execute<T>(string sql, IEnumerable<DbParameter> parameters, CommandBehavior behavior, Func<DbDataReader, T> read)
        {
            using (DbConnection connection = factory.CreateConnection())
            {
                connection.ConnectionString = connectionString;
                connection.Open();
                using (DbCommand command = connection.CreateCommand())
                {
                    command.CommandText = sql;
                    foreach (DbParameter parameter in parameters)
                    {
                        System.Data.Common.DbParameter providerParameter = command.CreateParameter();
                        providerParameter.ParameterName = parameter.Name;
                        providerParameter.Value = parameter.Value ?? DBNull.Value;
                        command.Parameters.Add(providerParameter);
                    }
                    using (DbDataReader reader = command.ExecuteReader(behavior))
                    {
                        T result = read(reader);
                        while (reader.NextResult())
                        {
                        }
                        return result;
                    }
                }
            }
        }

        internal static List<Dictionary<string, object>> ReadRows(DbDataReader reader)
        {
            List<Dictionary<string, object>> rows = new List<Dictionary<string, object>>();
            while (reader.Read())
            {
                Dictionary<string, object> row = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
                for (int i = 0; i < reader.FieldCount; i++)
                {
                    row[reader.GetName(i)] = reader.GetValue(i);
                }
                rows.Add(row);
            }
            return rows;
        }
    }

    public static class DbAccessExtensions
    {
        /// <summary>
        /// ExecuteToDictionary with ref arguments in place of out ones.
        /// </summary>
        public static List<Dictionary<string, object>> ExecuteToDictionary(this DbAccess dbAccess, DbParameter[] parameters, ref DbParameter[] outputParameters, string sql, ref string message)
        {
            return dbAccess.ExecuteToDictionary(parameters, out outputParameters, sql, out message);
        }
    }
}
