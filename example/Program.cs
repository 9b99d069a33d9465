using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data.Common;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.Json;
using SoldeVex.PriveBex.Data.Access;
using SoldeVex.PriveBex.Implementation.Data.Element;
using SqlServerStandIn;

namespace Example
{
    /// <summary>
    /// Does the front end's part: calls one dataset by name with its params string and prints the answer as JSON.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            // Any other count of arguments prints the usage line and exits with 2. A params string
            // that contains spaces must be quoted to stay one argument.
            if (args.Length != 2)
            {
                Console.Error.WriteLine("usage: dotnet run --project example -- DATASET \"params\"");
                return 2;
            }

            if (ConfigurationManager.AppSettings["SqlServerStandIn"] == "true")
            {
                DbProviderFactories.RegisterFactory("System.Data.SqlClient", StandInFactory.Instance);
                DataConfigSection config = (DataConfigSection)ConfigurationManager.GetSection("SolreraDataAccess");
                if (!File.Exists(config.Database + ".db"))
                    CreateDatabase(config.Database);
            }

            // GetMethod finds only public methods, so an unknown name gives null and the next line
            // throws. An instance method is called on LoadDataSet.Instance.
            MethodInfo dataset = typeof(LoadDataSet).GetMethod(args[0]);
            object answer = dataset.Invoke(dataset.IsStatic ? null : LoadDataSet.Instance, new object[] { args[1] });
            // A byte[] answer is printed as UTF-8 text already formed. Any other answer must be a
            // sequence of row dictionaries, or the cast throws; DBNull values are written as JSON
            // null.
            byte[] bytes = answer as byte[];
            Console.WriteLine(bytes != null ? Encoding.UTF8.GetString(bytes) : JsonSerializer.Serialize(
                ((IEnumerable<Dictionary<string, object>>)answer).Select(row => row.ToDictionary(f => f.Key, f => f.Value is DBNull ? null : f.Value)),
                new JsonSerializerOptions { WriteIndented = true }));
            return 0;
        }

        private static void CreateDatabase(string database)
        {
            using (DbConnection connection = StandInFactory.Instance.CreateConnection())
            {
                connection.ConnectionString = "Initial Catalog=" + database;
                connection.Open();
                // schema.sql runs before sample.sql. Both are read from the build output folder,
                // not the current one.
                foreach (string file in new[] { "schema.sql", "sample.sql" })
                {
                    DbCommand command = connection.CreateCommand();
                    command.CommandText = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, file));
                    command.ExecuteNonQuery();
                }
            }
        }
    }
}
