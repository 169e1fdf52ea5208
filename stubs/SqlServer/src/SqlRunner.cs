// Stand-in for Microsoft SQL Server: the SQL half. Translates the little T-SQL that SQLite
// lacks, runs each statement on SQLite (Mono.Data.Sqlite) and types the result columns the way
// SQL Server would (declared bit -> bit, int -> int, datetime -> datetime, text -> nvarchar).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace SqlServer
{
    enum ColType { Int, BigInt, Bit, Float, DateTime, Numeric, NVarChar, VarBinary }

    class Column
    {
        public string Name;
        public ColType Type;
        public bool Long;   // sent as (max): longer than 4000 characters or 8000 bytes
    }

    /// <summary>What one statement gave: a result set, a row count, or an error.</summary>
    class Result
    {
        public List<Column> Columns;
        public List<object[]> Rows;
        public int Count;
        public bool HasCount;
        public byte CurCmd;
        public int ErrorNumber;
        public string Error;
    }

    class SqlRunner : IDisposable
    {
        // One statement at a time across all connections: SQLite has one writer.
        static readonly object Gate = new object();
        internal const string DateFormat = "yyyy-MM-dd HH:mm:ss.fff";

        readonly SqliteConnection conn;

        public SqlRunner(string connectionString)
        {
            conn = new SqliteConnection(connectionString);
            conn.Open();
        }

        public void Dispose()
        {
            conn.Dispose();
        }

        /// <summary>Runs the script's GO-separated batches on a new database.</summary>
        public static void CreateDatabase(string connectionString, string script)
        {
            using (SqlRunner runner = new SqlRunner(connectionString))
            {
                foreach (string batch in Regex.Split(script, @"^\s*GO\s*$", RegexOptions.Multiline | RegexOptions.IgnoreCase))
                {
                    foreach (Result r in runner.Run(batch, new Dictionary<string, object>()))
                    {
                        if (r.Error != null)
                            throw new Exception(r.Error);
                    }
                }
            }
        }

        /// <summary>Runs a batch; parameter names are "@name" in lower case. Stops at the first error.</summary>
        public List<Result> Run(string tsql, Dictionary<string, object> parameters)
        {
            List<Result> results = new List<Result>();
            // Every statement from every connection waits on this one lock, so sessions never run
            // side by side, unlike SQL Server, which runs connections concurrently.
            lock (Gate)
            {
                foreach (string translated in Translate(tsql))
                {
                    string statement = translated;
                    string verb = Regex.Match(statement, @"^\w+").Value.ToUpperInvariant();
                    // SET and USE are dropped without running, so options such as NOCOUNT have no
                    // effect here, unlike SQL Server.
                    if (verb == "SET" || verb == "USE")
                        continue;
                    if (verb == "CREATE" && Regex.IsMatch(statement, @"^CREATE\s+TABLE", RegexOptions.IgnoreCase))
                        statement = TableDdl(statement);
                    try
                    {
                        results.Add(Execute(statement, verb, parameters));
                    }
                    catch (Exception e)
                    {
                        string message = Regex.Replace(e.Message, @"^SQLite error\s*|\s*[\r\n]+\s*", " ").Trim();
                        Program.Log("error: " + message + " in: " + statement);
                        results.Add(new Result { Error = message, ErrorNumber = e is SqliteException ? ErrorNumber(message) : 245 });
                        // Any error ends the batch here. SQL Server runs on after statement-level
                        // errors such as a constraint violation, unless XACT_ABORT is on.
                        break;
                    }
                }
            }
            return results;
        }

        Result Execute(string statement, string verb, Dictionary<string, object> parameters)
        {
            using (SqliteCommand cmd = new SqliteCommand(statement, conn))
            {
                foreach (KeyValuePair<string, object> p in parameters)
                {
                    if (statement.IndexOf(p.Key, StringComparison.Ordinal) >= 0)
                        cmd.Parameters.Add(new SqliteParameter(p.Key, p.Value ?? DBNull.Value));
                }
                using (SqliteDataReader reader = cmd.ExecuteReader())
                {
                    Result result = new Result();
                    if (reader.FieldCount == 0)
                    {
                        result.Count = reader.RecordsAffected;
                        result.CurCmd = verb == "INSERT" ? (byte)0xC3 : verb == "DELETE" ? (byte)0xC4 : verb == "UPDATE" ? (byte)0xC5 : (byte)0;
                        result.HasCount = result.CurCmd != 0;
                        return result;
                    }
                    List<object[]> raw = new List<object[]>();
                    while (reader.Read())
                    {
                        object[] row = new object[reader.FieldCount];
                        reader.GetValues(row);
                        raw.Add(row);
                    }
                    result.Columns = new List<Column>();
                    for (int i = 0; i < reader.FieldCount; i++)
                        result.Columns.Add(Describe(reader.GetName(i), reader.GetDataTypeName(i), raw, i));
                    result.Rows = new List<object[]>();
                    foreach (object[] row in raw)
                    {
                        for (int i = 0; i < row.Length; i++)
                            row[i] = Convert(row[i], result.Columns[i]);
                        result.Rows.Add(row);
                    }
                    result.Count = raw.Count;
                    result.HasCount = true;
                    result.CurCmd = 0xC1;
                    return result;
                }
            }
        }

        /// <summary>The SQL Server type of a column: its declared type, else what its values are.</summary>
        static Column Describe(string name, string declared, List<object[]> rows, int i)
        {
            Column col = new Column { Name = name };
            string d = (declared ?? "").ToLowerInvariant();
            if (name == "last_insert_rowid()")
            {
                col.Type = ColType.Numeric;   // SCOPE_IDENTITY() is numeric(38,0)
                col.Name = "";
                return col;
            }
            // Declared decimal, numeric and money columns come out as float here, while SQL Server
            // returns them as exact decimals.
            if (d.Contains("bit") || d.Contains("bool")) col.Type = ColType.Bit;
            else if (d.Contains("bigint")) col.Type = ColType.BigInt;
            else if (d.Contains("int")) col.Type = ColType.Int;
            else if (d.Contains("date") || d.Contains("time")) col.Type = ColType.DateTime;
            else if (d.Contains("char") || d.Contains("text") || d.Contains("clob")) col.Type = ColType.NVarChar;
            else if (d.Contains("real") || d.Contains("floa") || d.Contains("doub") || d.Contains("dec") || d.Contains("num") || d.Contains("money")) col.Type = ColType.Float;
            else if (d.Contains("blob") || d.Contains("binary") || d.Contains("image")) col.Type = ColType.VarBinary;
            else
            {
                // An expression: SQL Server would give int for COUNT(*) and SUM of ints.
                int rank = 0;
                // With no rows, rank stays 0 and the expression is typed int, because the type is
                // read from the values rather than from the expression as SQL Server does.
                foreach (object[] row in rows)
                {
                    object v = row[i];
                    int r = v is string || v is DateTime ? 4 : v is byte[] ? 3 : v is double || v is float || v is decimal ? 2
                        : v is long && ((long)v > int.MaxValue || (long)v < int.MinValue) ? 1 : 0;
                    if (r > rank) rank = r;
                }
                col.Type = new[] { ColType.Int, ColType.BigInt, ColType.Float, ColType.VarBinary, ColType.NVarChar }[rank];
                if (rank == 4 && rows.TrueForAll(r => r[i] == null || r[i] is DBNull || r[i] is DateTime || Regex.IsMatch(r[i].ToString(), @"^\d{4}-\d\d-\d\d \d\d:\d\d:\d\d")))
                    col.Type = ColType.DateTime;   // GETDATE() and the like
                if (!Regex.IsMatch(name, @"^\w+$"))
                    col.Name = "";   // SQL Server leaves unnamed expressions without a name
            }
            // Long follows only the lengths of the values, so a (max) column whose values are all
            // short is sent as sized, unlike SQL Server, which reports the declared (max).
            foreach (object[] row in rows)
            {
                if (row[i] is string && ((string)row[i]).Length > 4000 || row[i] is byte[] && ((byte[])row[i]).Length > 8000)
                    col.Long = true;
            }
            return col;
        }

        static object Convert(object v, Column col)
        {
            if (v == null || v is DBNull)
                return null;
            CultureInfo inv = CultureInfo.InvariantCulture;
            switch (col.Type)
            {
                case ColType.Int: return System.Convert.ToInt32(v, inv);
                case ColType.BigInt: return System.Convert.ToInt64(v, inv);
                case ColType.Bit: return v is string ? (string)v == "1" || ((string)v).Equals("true", StringComparison.OrdinalIgnoreCase) : System.Convert.ToBoolean(v, inv);
                case ColType.Float: return System.Convert.ToDouble(v, inv);
                case ColType.Numeric: return System.Convert.ToDecimal(v, inv);
                case ColType.DateTime: return v is DateTime ? (DateTime)v : DateTime.Parse(v.ToString(), inv);
                case ColType.VarBinary: return v is byte[] ? v : Encoding.UTF8.GetBytes(v.ToString());
                default: return v is DateTime ? ((DateTime)v).ToString(DateFormat, inv) : System.Convert.ToString(v, inv);
            }
        }

        static int ErrorNumber(string message)
        {
            if (message.Contains("no such table")) return 208;
            if (message.Contains("no such column")) return 207;
            if (message.Contains("NOT NULL constraint")) return 515;
            if (message.Contains("UNIQUE constraint") || message.Contains("PRIMARY KEY")) return 2627;
            if (message.Contains("syntax error")) return 102;
            return 50000;
        }

        /// <summary>CREATE TABLE: IDENTITY keys become SQLite rowid keys; text compares without case as in SQL Server.</summary>
        static string TableDdl(string sql)
        {
            // The IDENTITY seed and increment are dropped: keys start at 1 and step by 1 whatever
            // is declared, unlike SQL Server.
            sql = Regex.Replace(sql, @"\bint\s+IDENTITY\s*\(\s*\d+\s*,\s*\d+\s*\)\s*(NOT\s+NULL\s+)?PRIMARY\s+KEY(\s+CLUSTERED)?",
                "INTEGER PRIMARY KEY AUTOINCREMENT", RegexOptions.IgnoreCase);
            sql = Regex.Replace(sql, @"\b(NON)?CLUSTERED\b", "", RegexOptions.IgnoreCase);
            sql = Regex.Replace(sql, @"\(\s*max\s*\)", "(1073741823)", RegexOptions.IgnoreCase);
            return Regex.Replace(sql, @"\bn?(var)?char\s*\(\s*\d+\s*\)", "$0 COLLATE NOCASE", RegexOptions.IgnoreCase);
        }

        static bool IsWord(char c)
        {
            return char.IsLetterOrDigit(c) || c == '_' || c == '#' || c == '$';
        }

        /// <summary>
        /// Splits a batch at semicolons and rewrites what SQLite lacks: N'..' literals, TOP n,
        /// GETDATE(), ISNULL, LEN, SCOPE_IDENTITY() and @@IDENTITY; parameter names go to lower case.
        /// </summary>
        static List<string> Translate(string sql)
        {
            List<string> statements = new List<string>();
            StringBuilder sb = new StringBuilder();
            string limit = null;
            int i = 0, n = sql.Length;
            Action flush = () =>
            {
                string s = sb.ToString().Trim();
                if (s.Length > 0)
                    statements.Add(limit == null ? s : s + " LIMIT " + limit);
                sb.Clear();
                limit = null;
            };
            while (i < n)
            {
                char c = sql[i];
                if (c == '\'' || c == '"' || c == '[')
                {
                    char close = c == '[' ? ']' : c;
                    int j = i + 1;
                    while (j < n && (sql[j] != close || (j + 1 < n && sql[j + 1] == close)))
                        j += sql[j] == close ? 2 : 1;
                    j = Math.Min(j + 1, n);
                    sb.Append(sql, i, j - i);
                    i = j;
                }
                else if (c == '-' && i + 1 < n && sql[i + 1] == '-')
                {
                    int j = sql.IndexOf('\n', i);
                    i = j < 0 ? n : j;
                }
                else if (c == '/' && i + 1 < n && sql[i + 1] == '*')
                {
                    int j = sql.IndexOf("*/", i + 2, StringComparison.Ordinal);
                    i = j < 0 ? n : j + 2;
                    sb.Append(' ');
                }
                else if (c == ';')
                {
                    flush();
                    i++;
                }
                else if (c == '@')
                {
                    int j = i + 1;
                    if (j < n && sql[j] == '@') j++;
                    while (j < n && IsWord(sql[j])) j++;
                    string name = sql.Substring(i, j - i);
                    sb.Append(name.Equals("@@IDENTITY", StringComparison.OrdinalIgnoreCase) ? "last_insert_rowid()" : name.ToLowerInvariant());
                    i = j;
                }
                else if (char.IsLetter(c) || c == '_')
                {
                    int j = i;
                    while (j < n && IsWord(sql[j])) j++;
                    string word = sql.Substring(i, j - i);
                    string upper = word.ToUpperInvariant();
                    int k = j;
                    while (k < n && char.IsWhiteSpace(sql[k])) k++;
                    bool call = k < n && sql[k] == '(';
                    Match top;
                    if (upper == "N" && j < n && sql[j] == '\'')
                        word = "";
                    else if (call && (upper == "GETDATE" || upper == "GETUTCDATE" || upper == "SYSDATETIME"))
                    {
                        word = "strftime('%Y-%m-%d %H:%M:%f','now'" + (upper == "GETUTCDATE" ? ")" : ",'localtime')");
                        j = sql.IndexOf(')', k) + 1;
                    }
                    else if (call && upper == "SCOPE_IDENTITY")
                        word = "last_insert_rowid";
                    else if (call && upper == "ISNULL")
                        word = "IFNULL";
                    else if (call && upper == "LEN")
                        word = "LENGTH";
                    else if (upper == "TOP" && (top = Regex.Match(sql.Substring(j), @"^\s*\(?\s*(\d+)\s*\)?")).Success)
                    {
                        // The limit goes on the end of the whole statement, so TOP inside a
                        // subquery limits the outer result here, unlike SQL Server. TOP followed
                        // by a variable is left as written.
                        limit = top.Groups[1].Value;
                        word = "";
                        j += top.Length;
                    }
                    sb.Append(word);
                    i = j;
                }
                else
                {
                    sb.Append(c);
                    i++;
                }
            }
            flush();
            return statements;
        }
    }
}
