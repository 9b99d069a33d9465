/*
 * Base class for the database tests. xUnit builds a new instance for each test, so this
 * constructor runs every time: it registers the provider, deletes BACKENDTEST.db and replays
 * schema.sql, and only then does a derived constructor add its rows. The static helpers then run
 * SQL and read rows back, opening a connection of their own for each call.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.IO;
using System.Linq;
using SqlServerStandIn;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BackEnd.Tests
{
    /// <summary>
    /// Each test starts on a new database of the stand-in, made from db/schema.sql, with the rows it inserts.
    /// </summary>
    public abstract class DatabaseTest
    {
        /// <summary>
        /// Matches the yyyyMMdd text of the seeded date columns; being static readonly, it is fixed
        /// when the class is first used.
        /// </summary>
        protected static readonly string Today = DateTime.Now.ToString("yyyyMMdd");

        protected DatabaseTest()
        {
            // Code that resolves the System.Data.SqlClient provider by name gets this factory.
            DbProviderFactories.RegisterFactory("System.Data.SqlClient", StandInFactory.Instance);
            // File.Delete ignores a missing file, so the first test needs no special case.
            File.Delete("BACKENDTEST.db");
            Run(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "schema.sql")));
        }

        protected static void Run(string sql)
        {
            using (DbConnection connection = Open())
            {
                DbCommand command = connection.CreateCommand();
                command.CommandText = sql;
                command.ExecuteNonQuery();
            }
        }

        protected static List<Dictionary<string, object>> Query(string sql)
        {
            using (DbConnection connection = Open())
            {
                DbCommand command = connection.CreateCommand();
                command.CommandText = sql;
                List<Dictionary<string, object>> rows = new List<Dictionary<string, object>>();
                using (DbDataReader reader = command.ExecuteReader())
                {
                    // ToDictionary keys each row by column name and throws if two columns share a
                    // name.
                    while (reader.Read())
                        rows.Add(Enumerable.Range(0, reader.FieldCount).ToDictionary(reader.GetName, reader.GetValue));
                }
                return rows;
            }
        }

        private static DbConnection Open()
        {
            DbConnection connection = StandInFactory.Instance.CreateConnection();
            connection.ConnectionString = "Initial Catalog=BACKENDTEST";
            connection.Open();
            return connection;
        }

        protected static List<string> Column(IEnumerable<Dictionary<string, object>> rows, string name)
        {
            // A missing column throws KeyNotFoundException, and null becomes an empty string.
            return rows.Select(row => Convert.ToString(row[name])).ToList();
        }
    }
}
