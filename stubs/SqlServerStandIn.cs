// Stand-in for SQL Server, over SQLite: not a database server, and no part of the product.
// A DbProviderFactory to register as "System.Data.SqlClient". Its connection opens the SQLite file named by the
// connection string's database (Initial Catalog) plus ".db" in the current folder; before SQLite runs a command it
// rewrites the SQL Server dialect that the datasets use and SQLite lacks, and nothing more. IF/ELSE batches, cursors,
// EXEC of a stored procedure and table-valued functions are not run: they fail with an error.
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Globalization;
using System.Linq;
using System.Text;
using Microsoft.Data.Sqlite;

namespace SqlServerStandIn
{
    public sealed class StandInFactory : DbProviderFactory
    {
        public static readonly StandInFactory Instance = new StandInFactory();

        public override DbConnection CreateConnection()
        {
            return new StandInConnection();
        }

        public override DbCommand CreateCommand()
        {
            return new StandInCommand();
        }

        public override DbParameter CreateParameter()
        {
            return new SqliteParameter();
        }

        /// <summary>
        /// Gives a plain DbConnectionStringBuilder, unlike SqlClientFactory, which gives a
        /// SqlConnectionStringBuilder that knows and checks SQL Server's keywords.
        /// </summary>
        public override DbConnectionStringBuilder CreateConnectionStringBuilder()
        {
            return new DbConnectionStringBuilder();
        }
    }

    public class StandInConnection : SqliteConnection
    {
        private string sqlServerConnectionString;

        /// <summary>
        /// A SQL Server connection string; the SQLite file opened is its Initial Catalog plus ".db".
        /// </summary>
        public override string ConnectionString
        {
            get { return sqlServerConnectionString; }
            // Only Initial Catalog is read; server, user and password are ignored, unlike SQL
            // Server, which signs in to the named server. With no Initial Catalog, the SQLite
            // connection string is left empty.
            set
            {
                sqlServerConnectionString = value;
                DbConnectionStringBuilder builder = new DbConnectionStringBuilder { ConnectionString = value ?? string.Empty };
                object database;
                base.ConnectionString = builder.TryGetValue("Initial Catalog", out database)
                    ? "Data Source=" + database + ".db;Pooling=False"
                    : string.Empty;
            }
        }

        public override void Open()
        {
            base.Open();
            // GETDATE gives text in the form yyyy-MM-dd HH:mm:ss.fff, not a datetime value as in
            // SQL Server.
            CreateFunction("GETDATE", () => DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture));
            // NEWID gives upper-case GUID text rather than a uniqueidentifier value.
            CreateFunction("NEWID", () => Guid.NewGuid().ToString().ToUpperInvariant());
            CreateFunction("LEFT", (string text, int length) => text == null ? null : text.Substring(0, Math.Min(length, text.Length)));
            // FORMAT reads its value only as a date and takes no culture argument. SQL Server's
            // FORMAT also formats numbers and accepts an optional culture.
            CreateFunction("FORMAT", (object date, string format) => ToDate(date).ToString(format, CultureInfo.InvariantCulture));
            CreateFunction("FN_FORMATDATETIME", (object date, string format) => ToDate(date).ToString(
                format.ToLowerInvariant().Replace("mm", "MM").Replace("mi", "mm").Replace("hh", "HH"), CultureInfo.InvariantCulture));
            // Only year, month and day parts are counted, as boundaries crossed, like SQL Server.
            // Any other part, such as hour, throws NotSupportedException where SQL Server answers.
            CreateFunction("DATEDIFF", (string part, object start, object end) => DateDiff(part, ToDate(start), ToDate(end)));
        }

        protected override DbCommand CreateDbCommand()
        {
            return new StandInCommand { Connection = this };
        }

        private static DateTime ToDate(object value)
        {
            string text = Convert.ToString(value, CultureInfo.InvariantCulture);
            DateTime date;
            if (DateTime.TryParseExact(text, new[] { "yyyyMMdd", "yyyyMMddHHmmss" }, CultureInfo.InvariantCulture, DateTimeStyles.None, out date))
                return date;
            return DateTime.Parse(text, CultureInfo.InvariantCulture);
        }

        private static long DateDiff(string part, DateTime start, DateTime end)
        {
            switch (part.ToLowerInvariant())
            {
                case "yy": case "yyyy": case "year":
                    return end.Year - start.Year;
                case "mm": case "m": case "month":
                    return (end.Year - start.Year) * 12 + end.Month - start.Month;
                case "dd": case "d": case "day":
                    return (long)(end.Date - start.Date).TotalDays;
                default:
                    throw new NotSupportedException("DATEDIFF part " + part);
            }
        }
    }

    public class StandInCommand : SqliteCommand
    {
        public override string CommandText
        {
            get { return base.CommandText; }
            set { base.CommandText = SqlServerDialect.Rewrite(value); }
        }
    }

    /// <summary>
    /// Rewrites a SQL Server batch into SQLite statements.
    /// </summary>
    public static class SqlServerDialect
    {
        private static readonly string[] StatementKeywords = { "SELECT", "INSERT", "UPDATE", "DELETE", "DECLARE", "DROP", "CREATE", "EXEC", "IF", "WHILE" };

        public static string Rewrite(string sql)
        {
            if (string.IsNullOrEmpty(sql))
                return sql;

            List<string> tokens = DropHints(Tokenize(sql));
            Dictionary<string, string> tableVariables = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            Dictionary<string, string> scalarVariables = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            List<string> statements = new List<string>();
            foreach (List<string> statement in Split(tokens))
            {
                List<string> rewritten = Substitute(statement, tableVariables, scalarVariables);
                int declared = Next(rewritten, -1), name = Next(rewritten, declared);
                if (Is(rewritten, declared, "DECLARE") && name < rewritten.Count && rewritten[name].StartsWith("@"))
                {
                    int table = Next(rewritten, name);
                    if (Is(rewritten, table, "AS"))
                        table = Next(rewritten, table);
                    if (Is(rewritten, table, "TABLE"))
                    {
                        // Unlike a SQL Server table variable, which lasts only its batch, this
                        // temp table stays for the rest of the connection.
                        tableVariables[rewritten[name]] = "[" + rewritten[name].Substring(1) + "]";
                        statements.Add("CREATE TEMP TABLE " + tableVariables[rewritten[name]] + Join(rewritten, table + 1, rewritten.Count));
                        continue;
                    }
                    int equals = rewritten.FindIndex(name, t => t == "=");
                    if (equals >= 0)
                    {
                        // The value is not computed at the DECLARE, as SQL Server does. Its
                        // expression text is pasted in parentheses at every later use, so
                        // something like NEWID() gives a new value at each use.
                        scalarVariables[rewritten[name]] = "(" + Join(rewritten, equals + 1, rewritten.Count) + " )";
                        continue;
                    }
                }
                statements.Add(Rewrite(rewritten));
            }
            return string.Join(";\n", statements);
        }

        private static string Rewrite(List<string> statement)
        {
            string text = Join(statement, 0, statement.Count);
            text = InsertInto(Tokenize(text));
            text = SelectInto(Tokenize(text));
            text = Top(Tokenize(text));
            text = Convert(Tokenize(text));
            text = Concatenation(Tokenize(text));
            return DateDiffPart(Tokenize(text));
        }

        /// <summary>
        /// Tokens: white space, string literals, -- comments, [quoted] names, words (with their dots and @), single characters.
        /// </summary>
        private static List<string> Tokenize(string sql)
        {
            List<string> tokens = new List<string>();
            int i = 0;
            while (i < sql.Length)
            {
                int start = i;
                char c = sql[i];
                if (char.IsWhiteSpace(c))
                {
                    while (i < sql.Length && char.IsWhiteSpace(sql[i]))
                        i++;
                }
                else if (c == '\'')
                {
                    i++;
                    while (i < sql.Length && !(sql[i] == '\'' && (i + 1 == sql.Length || sql[i + 1] != '\'')))
                        i += sql[i] == '\'' ? 2 : 1;
                    i = Math.Min(i + 1, sql.Length);
                }
                else if (c == '-' && i + 1 < sql.Length && sql[i + 1] == '-')
                {
                    int end = sql.IndexOf('\n', i);
                    i = end < 0 ? sql.Length : end;
                }
                else if (c == '[')
                {
                    int end = sql.IndexOf(']', i);
                    i = end < 0 ? sql.Length : end + 1;
                }
                else if (char.IsLetterOrDigit(c) || c == '_' || c == '@' || c == '#')
                {
                    while (i < sql.Length && (char.IsLetterOrDigit(sql[i]) || "_@#$.".IndexOf(sql[i]) >= 0))
                        i++;
                }
                else
                {
                    i++;
                }
                tokens.Add(sql.Substring(start, i - start));
            }
            return tokens;
        }

        /// <summary>
        /// Drops the table hint WITH ( NOLOCK ) and the dbo. prefix; a #temporary table becomes one of SQLite's temp schema.
        /// </summary>
        private static List<string> DropHints(List<string> tokens)
        {
            List<string> result = new List<string>();
            for (int i = 0; i < tokens.Count; i++)
            {
                int open = Next(tokens, i), hint = Next(tokens, open), close = Next(tokens, hint);
                if (Is(tokens, i, "WITH") && Is(tokens, open, "(") && Is(tokens, hint, "NOLOCK") && Is(tokens, close, ")"))
                {
                    i = close;
                    continue;
                }
                result.Add(tokens[i].StartsWith("dbo.", StringComparison.OrdinalIgnoreCase) ? tokens[i].Substring(4)
                    : tokens[i].StartsWith("#") ? "temp." + tokens[i].Substring(1) : tokens[i]);
            }
            return result;
        }

        /// <summary>
        /// Splits a batch into its statements: at ';', and where a statement keyword starts a new one outside parentheses.
        /// A SELECT continues its statement after UNION, EXCEPT or INTERSECT, and as the source of an INSERT.
        /// </summary>
        private static List<List<string>> Split(List<string> tokens)
        {
            List<List<string>> statements = new List<List<string>>();
            List<string> current = new List<string>();
            bool insertAwaitsSelect = false;
            string previous = null;
            int depth = 0;
            foreach (string token in tokens)
            {
                string word = token.ToUpperInvariant();
                bool starts = depth == 0 && StatementKeywords.Contains(word);
                if (starts && word == "SELECT" && (insertAwaitsSelect || previous == "UNION" || previous == "ALL" || previous == "EXCEPT" || previous == "INTERSECT"))
                    starts = false;
                if (token == ";" && depth == 0 || starts)
                {
                    if (current.Any(t => !IsBlank(t)))
                        statements.Add(current);
                    current = new List<string>();
                    insertAwaitsSelect = word == "INSERT";
                    if (token == ";")
                        continue;
                }
                else if (depth == 0 && (word == "SELECT" || word == "VALUES"))
                {
                    insertAwaitsSelect = false;
                }
                depth += Step(token);
                if (!IsBlank(token))
                    previous = word;
                current.Add(token);
            }
            if (current.Any(t => !IsBlank(t)))
                statements.Add(current);
            return statements;
        }

        /// <summary>
        /// Puts the temporary table of each declared table variable, and ( expr ) of each declared scalar variable, where it is read.
        /// </summary>
        private static List<string> Substitute(List<string> statement, Dictionary<string, string> tables, Dictionary<string, string> scalars)
        {
            return statement.Select(t => tables.ContainsKey(t) ? tables[t] : scalars.ContainsKey(t) ? scalars[t] : t).ToList();
        }

        /// <summary>
        /// INSERT @t becomes INSERT INTO t.
        /// </summary>
        private static string InsertInto(List<string> tokens)
        {
            int insert = Next(tokens, -1);
            if (Is(tokens, insert, "INSERT") && !Is(tokens, Next(tokens, insert), "INTO"))
                tokens.Insert(insert + 1, " INTO");
            return Join(tokens, 0, tokens.Count);
        }

        /// <summary>
        /// SELECT … INTO t FROM … becomes CREATE TABLE t AS SELECT … FROM ….
        /// </summary>
        private static string SelectInto(List<string> tokens)
        {
            int select = Next(tokens, -1);
            if (!Is(tokens, select, "SELECT"))
                return Join(tokens, 0, tokens.Count);
            int depth = 0;
            for (int i = select; i < tokens.Count; i++)
            {
                depth += Step(tokens[i]);
                if (depth == 0 && Is(tokens, i, "FROM"))
                    break;
                if (depth == 0 && Is(tokens, i, "INTO"))
                {
                    int name = Next(tokens, i);
                    return "CREATE TABLE " + tokens[name] + " AS " + Join(tokens, 0, i) + Join(tokens, name + 1, tokens.Count);
                }
            }
            return Join(tokens, 0, tokens.Count);
        }

        /// <summary>
        /// TOP ( n ) becomes LIMIT n at the end of its own SELECT.
        /// </summary>
        private static string Top(List<string> tokens)
        {
            int top;
            while ((top = tokens.FindIndex(t => t.Equals("TOP", StringComparison.OrdinalIgnoreCase))) >= 0)
            {
                int open = Next(tokens, top), count = Next(tokens, open), close = Next(tokens, count);
                // Only TOP ( n ) is accepted; SQL Server's TOP n without parentheses throws here.
                if (!Is(tokens, open, "(") || !Is(tokens, close, ")"))
                    throw new NotSupportedException("TOP without ( n )");
                string limit = " LIMIT " + tokens[count] + " ";
                tokens.RemoveRange(top, close - top + 1);
                int end = top, depth = 0;
                while (end < tokens.Count && (depth += Step(tokens[end])) >= 0)
                    end++;
                tokens.Insert(end, limit);
            }
            return Join(tokens, 0, tokens.Count);
        }

        /// <summary>
        /// CONVERT(type, x) becomes CAST(x AS type).
        /// </summary>
        private static string Convert(List<string> tokens)
        {
            int convert;
            while ((convert = tokens.FindIndex(t => t.Equals("CONVERT", StringComparison.OrdinalIgnoreCase))) >= 0)
            {
                int open = Next(tokens, convert);
                int close = Close(tokens, open);
                int comma = open + 1;
                for (int depth = 0; comma < close && !(depth == 0 && tokens[comma] == ","); comma++)
                    depth += Step(tokens[comma]);
                string cast = "CAST(" + Join(tokens, comma + 1, close) + " AS " + Join(tokens, open + 1, comma) + ")";
                tokens.RemoveRange(convert, close - convert + 1);
                tokens.Insert(convert, cast);
                tokens = Tokenize(Join(tokens, 0, tokens.Count));
            }
            return Join(tokens, 0, tokens.Count);
        }

        /// <summary>
        /// + beside a string literal becomes ||.
        /// </summary>
        private static string Concatenation(List<string> tokens)
        {
            for (int i = 0; i < tokens.Count; i++)
            {
                // Between two string columns, + stays +, which SQLite takes as numeric addition
                // where SQL Server concatenates.
                if (tokens[i] == "+" && (IsString(tokens, Previous(tokens, i)) || IsString(tokens, Next(tokens, i))))
                    tokens[i] = "||";
            }
            return Join(tokens, 0, tokens.Count);
        }

        /// <summary>
        /// DATEDIFF's bare part word becomes a string for the registered function.
        /// </summary>
        private static string DateDiffPart(List<string> tokens)
        {
            for (int i = 0; i < tokens.Count; i++)
            {
                int open = Next(tokens, i), part = Next(tokens, open);
                if (Is(tokens, i, "DATEDIFF") && Is(tokens, open, "(") && part < tokens.Count && !IsString(tokens, part))
                    tokens[part] = "'" + tokens[part] + "'";
            }
            return Join(tokens, 0, tokens.Count);
        }

        private static int Next(List<string> tokens, int i)
        {
            do
                i++;
            while (i < tokens.Count && IsBlank(tokens[i]));
            return i;
        }

        private static int Previous(List<string> tokens, int i)
        {
            do
                i--;
            while (i >= 0 && IsBlank(tokens[i]));
            return i;
        }

        private static int Close(List<string> tokens, int open)
        {
            int depth = 0;
            for (int i = open; i < tokens.Count; i++)
            {
                depth += Step(tokens[i]);
                if (depth == 0)
                    return i;
            }
            throw new NotSupportedException("Unbalanced parentheses");
        }

        private static bool IsBlank(string token)
        {
            return string.IsNullOrWhiteSpace(token) || token.StartsWith("--");
        }

        private static int Step(string token)
        {
            return token == "(" ? 1 : token == ")" ? -1 : 0;
        }

        private static bool Is(List<string> tokens, int i, string word)
        {
            return i >= 0 && i < tokens.Count && tokens[i].Equals(word, StringComparison.OrdinalIgnoreCase);
        }

        private static bool IsString(List<string> tokens, int i)
        {
            return i >= 0 && i < tokens.Count && tokens[i].StartsWith("'");
        }

        private static string Join(List<string> tokens, int start, int end)
        {
            StringBuilder text = new StringBuilder();
            for (int i = start; i < end; i++)
                text.Append(tokens[i]);
            return text.ToString();
        }
    }
}
