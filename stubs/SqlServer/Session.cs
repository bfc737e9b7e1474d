// Part of the SQL Server stand-in: one client session. It splits a T-SQL batch into statements,
// runs the control statements itself (USE, IF, BEGIN...END, CREATE/DROP DATABASE, transactions)
// and hands the rest on to SQLite, after turning the T-SQL the configurator sends into SQLite's
// dialect ([names], isNull, N'' literals, int identity, sysobjects, sysdatabases, OBJECT_ID).
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace SqlServerStandIn
{
    public class Session : IDisposable
    {
        private static readonly HashSet<string> StatementStarts = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "SELECT", "INSERT", "UPDATE", "DELETE", "CREATE", "DROP", "ALTER", "USE", "IF", "BEGIN",
            "DECLARE", "SET", "PRINT", "EXEC", "EXECUTE", "COMMIT", "ROLLBACK", "TRUNCATE", "ELSE", "END",
        };

        private readonly string _dataFolder;
        private string _loginDatabase;
        private string _database;
        private SqliteConnection _connection;
        private SqliteTransaction _transaction;
        private long _transactionCount;

        public Session(string dataFolder)
        {
            _dataFolder = dataFolder;
        }

        public byte[] TransactionId
        {
            get { return BitConverter.GetBytes(_transaction == null ? 0L : _transactionCount); }
        }

        public void Dispose()
        {
            Close();
        }

        private void Close()
        {
            if (_transaction != null)
            {
                _transaction.Dispose();
                _transaction = null;
            }
            if (_connection != null)
            {
                _connection.Dispose();
                _connection = null;
            }
        }

        private string DatabaseFile(string name)
        {
            return Path.Combine(_dataFolder, name.ToLowerInvariant() + ".sqlite");
        }

        /// <summary>
        /// Switches to a database; returns an error text when it does not exist.
        /// </summary>
        public string Use(string database)
        {
            bool master = string.Equals(database, "master", StringComparison.OrdinalIgnoreCase);
            if (!master && !File.Exists(DatabaseFile(database)))
            {
                return string.Format("Database '{0}' does not exist. Make sure that the name is entered correctly.", database);
            }
            Close();
            // master is an in-memory SQLite database here, so what is made in it lasts only until
            // the next Use, unlike SQL Server's persistent master database.
            _connection = new SqliteConnection(master ? "Data Source=:memory:" : "Data Source=" + DatabaseFile(database) + ";FailIfMissing=True");
            _connection.Open();
            _database = master ? "master" : database;
            if (_loginDatabase == null)
            {
                _loginDatabase = _database;
            }
            return null;
        }

        /// <summary>
        /// A pooled connection's reset: back to the login database with no open transaction.
        /// </summary>
        public void Reset()
        {
            Use(_loginDatabase);
        }

        public string Begin()
        {
            if (_transaction != null)
            {
                return "This stand-in does not nest transactions.";
            }
            _transaction = _connection.BeginTransaction();
            _transactionCount++;
            return null;
        }

        public string Commit()
        {
            if (_transaction == null)
            {
                return "The COMMIT TRANSACTION request has no corresponding BEGIN TRANSACTION.";
            }
            _transaction.Commit();
            _transaction = null;
            return null;
        }

        public string Rollback()
        {
            if (_transaction == null)
            {
                return "The ROLLBACK TRANSACTION request has no corresponding BEGIN TRANSACTION.";
            }
            _transaction.Rollback();
            _transaction = null;
            return null;
        }

        /// <summary>
        /// Runs a batch; the first failing statement ends it with an error.
        /// </summary>
        public void RunBatch(string sql, TokenWriter reply)
        {
            List<Token> tokens = Tokenize(sql);
            int at = 0;
            List<Statement> statements = new List<Statement>();
            while (at < tokens.Count)
            {
                Statement statement = Parse(sql, tokens, ref at, false);
                if (statement != null)
                {
                    statements.Add(statement);
                }
            }
            try
            {
                // All statements are parsed before any runs; here the first error skips the rest
                // of the batch, while SQL Server goes on after the many errors that end only one
                // statement.
                foreach (Statement statement in statements)
                {
                    Run(statement, reply);
                }
                reply.Done(0, 0, 0);
            }
            catch (SqliteException e)
            {
                // Every SQLite error is sent as number 50000 with severity 16, rather than one of
                // SQL Server's specific error numbers.
                reply.Error(50000, 16, e.Message.Replace(Environment.NewLine, " "));
                reply.Done(0x0002, 0, 0);
            }
            catch (StatementException e)
            {
                reply.Error(e.Number, 16, e.Message);
                reply.Done(0x0002, 0, 0);
            }
        }

        private class StatementException : Exception
        {
            public readonly int Number;

            public StatementException(int number, string message) : base(message)
            {
                Number = number;
            }
        }

        private class Token
        {
            public int Start;
            public int End;
            public string Text;
            public bool Word;
        }

        private class Statement
        {
            public string Text;
            public List<Token> Tokens;
            public string Condition;
            public List<Statement> Body;
            public List<Statement> Else;
        }

        private static List<Token> Tokenize(string sql)
        {
            List<Token> tokens = new List<Token>();
            int i = 0;
            while (i < sql.Length)
            {
                char c = sql[i];
                int start = i;
                if (char.IsWhiteSpace(c))
                {
                    i++;
                    continue;
                }
                if (c == '-' && i + 1 < sql.Length && sql[i + 1] == '-')
                {
                    while (i < sql.Length && sql[i] != '\n')
                    {
                        i++;
                    }
                    continue;
                }
                if (c == '/' && i + 1 < sql.Length && sql[i + 1] == '*')
                {
                    int close = sql.IndexOf("*/", i + 2, StringComparison.Ordinal);
                    i = close < 0 ? sql.Length : close + 2;
                    continue;
                }
                bool word = false;
                if (c == '\'' || c == '[' || c == '"')
                {
                    char end = c == '[' ? ']' : c;
                    i++;
                    while (i < sql.Length)
                    {
                        if (sql[i] == end)
                        {
                            if (i + 1 < sql.Length && sql[i + 1] == end)
                            {
                                i += 2;
                                continue;
                            }
                            break;
                        }
                        i++;
                    }
                    i++;
                }
                else if (char.IsLetterOrDigit(c) || c == '_' || c == '@' || c == '#')
                {
                    while (i < sql.Length && (char.IsLetterOrDigit(sql[i]) || sql[i] == '_' || sql[i] == '@' || sql[i] == '#' || sql[i] == '.'))
                    {
                        i++;
                    }
                    word = true;
                }
                else
                {
                    i++;
                }
                i = Math.Min(i, sql.Length);
                tokens.Add(new Token { Start = start, End = i, Text = sql.Substring(start, i - start), Word = word });
            }
            return tokens;
        }

        private static bool Is(List<Token> tokens, int at, string word)
        {
            return at < tokens.Count && tokens[at].Word && string.Equals(tokens[at].Text, word, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Parses one statement: IF with its condition, body and ELSE; a BEGIN ... END block; or a
        /// plain statement, which ends at a semicolon or where the next statement starts.
        /// </summary>
        private Statement Parse(string sql, List<Token> tokens, ref int at, bool inBlock)
        {
            while (at < tokens.Count && tokens[at].Text == ";")
            {
                at++;
            }
            if (at >= tokens.Count)
            {
                return null;
            }
            if (Is(tokens, at, "IF"))
            {
                at++;
                int conditionStart = at;
                int depth = 0;
                while (at < tokens.Count && (depth > 0 || !(tokens[at].Word && StatementStarts.Contains(tokens[at].Text)) || at == conditionStart))
                {
                    depth += tokens[at].Text == "(" ? 1 : tokens[at].Text == ")" ? -1 : 0;
                    at++;
                }
                Statement conditional = new Statement();
                conditional.Condition = Span(sql, tokens, conditionStart, at);
                conditional.Body = Single(Parse(sql, tokens, ref at, inBlock));
                int next = at;
                while (next < tokens.Count && tokens[next].Text == ";")
                {
                    next++;
                }
                if (Is(tokens, next, "ELSE"))
                {
                    at = next + 1;
                    conditional.Else = Single(Parse(sql, tokens, ref at, inBlock));
                }
                return conditional;
            }
            if (Is(tokens, at, "BEGIN") && !Is(tokens, at + 1, "TRAN") && !Is(tokens, at + 1, "TRANSACTION"))
            {
                at++;
                Statement block = new Statement();
                block.Body = new List<Statement>();
                while (at < tokens.Count && !Is(tokens, at, "END"))
                {
                    Statement inner = Parse(sql, tokens, ref at, true);
                    if (inner != null)
                    {
                        block.Body.Add(inner);
                    }
                }
                at++;
                return block;
            }
            int start = at;
            string first = tokens[at].Text.ToUpperInvariant();
            int parens = 0;
            int cases = 0;
            at++;
            while (at < tokens.Count)
            {
                Token token = tokens[at];
                if (token.Text == "(")
                {
                    parens++;
                }
                else if (token.Text == ")")
                {
                    parens--;
                }
                else if (parens == 0 && token.Text == ";")
                {
                    break;
                }
                else if (parens == 0 && token.Word)
                {
                    string word = token.Text.ToUpperInvariant();
                    if (word == "CASE")
                    {
                        cases++;
                    }
                    else if (word == "END" && cases > 0)
                    {
                        cases--;
                    }
                    else if (StatementStarts.Contains(word) && !ContinuesStatement(first, word, tokens[at - 1].Text.ToUpperInvariant()))
                    {
                        break;
                    }
                }
                at++;
            }
            return new Statement { Text = Span(sql, tokens, start, at), Tokens = tokens.GetRange(start, at - start) };
        }

        /// <summary>
        /// Keywords that start a statement elsewhere but continue this one: INSERT ... SELECT,
        /// UNION SELECT, UPDATE ... SET, ON DELETE/UPDATE, CREATE VIEW ... AS SELECT.
        /// </summary>
        private static bool ContinuesStatement(string first, string word, string previous)
        {
            if (word == "SELECT")
            {
                return first == "INSERT" || first == "CREATE" || previous == "UNION" || previous == "ALL" || previous == "EXCEPT" || previous == "INTERSECT";
            }
            if (word == "SET")
            {
                return first == "UPDATE";
            }
            if (word == "DELETE" || word == "UPDATE")
            {
                return previous == "ON";
            }
            return false;
        }

        private static List<Statement> Single(Statement statement)
        {
            List<Statement> list = new List<Statement>();
            if (statement != null)
            {
                list.Add(statement);
            }
            return list;
        }

        private static string Span(string sql, List<Token> tokens, int from, int to)
        {
            if (to <= from)
            {
                return string.Empty;
            }
            return sql.Substring(tokens[from].Start, tokens[to - 1].End - tokens[from].Start);
        }

        private void Run(Statement statement, TokenWriter reply)
        {
            if (statement.Condition != null)
            {
                bool holds = Convert.ToInt64(Scalar("SELECT CASE WHEN " + statement.Condition + " THEN 1 ELSE 0 END")) == 1;
                foreach (Statement inner in (holds ? statement.Body : statement.Else) ?? new List<Statement>())
                {
                    Run(inner, reply);
                }
                return;
            }
            if (statement.Body != null)
            {
                foreach (Statement inner in statement.Body)
                {
                    Run(inner, reply);
                }
                return;
            }
            List<Token> t = statement.Tokens;
            string verb = t[0].Text.ToUpperInvariant();
            string second = t.Count > 1 ? t[1].Text.ToUpperInvariant() : string.Empty;
            if (verb == "USE")
            {
                string previous = _database;
                string error = Use(Unquote(t[1].Text));
                if (error != null)
                {
                    throw new StatementException(911, error);
                }
                reply.EnvChange(1, TokenWriter.BVarChar(_database), TokenWriter.BVarChar(previous));
                return;
            }
            if ((verb == "CREATE" || verb == "DROP") && second == "DATABASE")
            {
                Database(verb == "CREATE", Unquote(t[2].Text));
                reply.Done(0x0001, 0, 0);
                return;
            }
            if (verb == "BEGIN" || verb == "COMMIT" || verb == "ROLLBACK")
            {
                string error = verb == "BEGIN" ? Begin() : verb == "COMMIT" ? Commit() : Rollback();
                if (error != null)
                {
                    // Errors from BEGIN, COMMIT and ROLLBACK all carry number 3902 here; SQL
                    // Server sends 3903 for a ROLLBACK with no open transaction.
                    throw new StatementException(3902, error);
                }
                reply.Done(0x0001, 0, 0);
                return;
            }
            // PRINT and SET option statements are dropped with no reply, where SQL Server sends
            // the PRINT text as an informational message and applies the option.
            if (verb == "PRINT" || (verb == "SET" && t.Count == 3 && (Is(t, 2, "ON") || Is(t, 2, "OFF"))))
            {
                return;
            }
            Execute(statement.Text, verb, reply);
        }

        private static string Unquote(string name)
        {
            if (name.StartsWith("[") || name.StartsWith("\""))
            {
                return name.Substring(1, name.Length - 2).Replace("]]", "]");
            }
            return name;
        }

        private void Database(bool create, string name)
        {
            string file = DatabaseFile(name);
            if (create)
            {
                if (File.Exists(file))
                {
                    throw new StatementException(1801, string.Format("Database '{0}' already exists. Choose a different database name.", name));
                }
                using (SqliteConnection created = new SqliteConnection("Data Source=" + file))
                {
                    created.Open();
                    using (SqliteCommand cmd = new SqliteCommand("PRAGMA user_version = 1", created))
                    {
                        cmd.ExecuteNonQuery();
                    }
                }
            }
            else
            {
                if (!File.Exists(file))
                {
                    throw new StatementException(3701, string.Format("Cannot drop the database '{0}', because it does not exist or you do not have permission.", name));
                }
                // No check is made for other sessions using this database, whereas SQL Server
                // refuses to drop a database that is in use.
                SqliteConnection.ClearAllPools();
                File.Delete(file);
            }
        }

        private object Scalar(string tsql)
        {
            using (SqliteCommand cmd = Command(tsql))
            {
                return cmd.ExecuteScalar();
            }
        }

        private static readonly Regex ObjectId = new Regex(@"OBJECT_ID\s*\(\s*N?'([^']*)'\s*\)", RegexOptions.IgnoreCase);
        private static readonly Regex Identity = new Regex(@"\b(int|bigint)\s+identity\s*(\(\s*\d+\s*,\s*\d+\s*\))?", RegexOptions.IgnoreCase);

        /// <summary>
        /// Turns T-SQL into SQLite's dialect; values met on the way become parameters.
        /// </summary>
        private SqliteCommand Command(string tsql)
        {
            SqliteCommand cmd = _connection.CreateCommand();
            cmd.Transaction = _transaction;
            int n = 0;
            string sql = ObjectId.Replace(tsql, m =>
            {
                string parameter = "@object" + n++;
                cmd.Parameters.AddWithValue(parameter, Unquote(m.Groups[1].Value.Replace("[dbo].", string.Empty).Replace("dbo.", string.Empty)).ToLowerInvariant());
                // OBJECT_ID here yields the lowercased name as text, or null when no such table,
                // view or trigger exists, not SQL Server's integer object id.
                return "(SELECT id FROM sysobjects WHERE id = " + parameter + ")";
            });
            // The seed and step of identity(seed, step) are dropped, so numbering follows SQLite's
            // AUTOINCREMENT whatever start and step SQL Server would use.
            sql = Identity.Replace(sql, "INTEGER PRIMARY KEY AUTOINCREMENT");
            sql = Regex.Replace(sql, @"\bisnull\s*\(", "ifnull(", RegexOptions.IgnoreCase);
            sql = Regex.Replace(sql, @"(?<![\w'])N'", "'");
            sql = Regex.Replace(sql, @"\(\s*max\s*\)", string.Empty, RegexOptions.IgnoreCase);
            sql = Regex.Replace(sql, @"\[dbo\]\.|\bdbo\.", string.Empty, RegexOptions.IgnoreCase);
            sql = Regex.Replace(sql, @"\b(NON)?CLUSTERED\b|\bON\s+\[PRIMARY\]|\bTEXTIMAGE_ON\s+\[PRIMARY\]", string.Empty, RegexOptions.IgnoreCase);
            if (Regex.IsMatch(sql, @"\bsysobjects\b|\bOBJECT_ID\b", RegexOptions.IgnoreCase))
            {
                // This sysobjects has only id, name and xtype columns, with text ids and only
                // tables, views and triggers; SQL Server's view has many more columns and object
                // kinds.
                Catalog("sysobjects", "SELECT lower(name), name, CASE type WHEN 'table' THEN 'U' WHEN 'view' THEN 'V' ELSE 'TR' END FROM main.sqlite_master WHERE type IN ('table', 'view', 'trigger') AND name NOT LIKE 'sqlite_%'");
            }
            if (Regex.IsMatch(sql, @"\bsysdatabases\b", RegexOptions.IgnoreCase))
            {
                Catalog("sysdatabases", null);
            }
            cmd.CommandText = sql;
            return cmd;
        }

        /// <summary>
        /// Fills the TEMP table that stands for a system view from what exists now.
        /// </summary>
        private void Catalog(string name, string select)
        {
            using (SqliteCommand cmd = _connection.CreateCommand())
            {
                cmd.Transaction = _transaction;
                cmd.CommandText = "DROP TABLE IF EXISTS temp." + name + "; CREATE TEMP TABLE " + name + " (id TEXT COLLATE NOCASE, name TEXT COLLATE NOCASE, xtype TEXT)";
                cmd.ExecuteNonQuery();
                if (select != null)
                {
                    cmd.CommandText = "INSERT INTO temp." + name + " " + select;
                    cmd.ExecuteNonQuery();
                    return;
                }
                // Databases are listed from the .sqlite files, with the file name as id, so master
                // is absent, unlike SQL Server's sysdatabases, which lists it with an integer
                // dbid.
                cmd.CommandText = "INSERT INTO temp." + name + " VALUES (@id, @name, 'D')";
                foreach (string file in Directory.GetFiles(_dataFolder, "*.sqlite"))
                {
                    cmd.Parameters.Clear();
                    cmd.Parameters.AddWithValue("@id", Path.GetFileNameWithoutExtension(file));
                    cmd.Parameters.AddWithValue("@name", Path.GetFileNameWithoutExtension(file));
                    cmd.ExecuteNonQuery();
                }
            }
        }

        private void Execute(string tsql, string verb, TokenWriter reply)
        {
            if (verb == "INSERT")
            {
                tsql = FillColumnList(tsql);
            }
            using (SqliteCommand cmd = Command(tsql))
            using (SqliteDataReader reader = cmd.ExecuteReader())
            {
                if (reader.FieldCount == 0)
                {
                    bool counted = verb == "INSERT" || verb == "UPDATE" || verb == "DELETE";
                    int command = verb == "INSERT" ? 0xC3 : verb == "DELETE" ? 0xC4 : verb == "UPDATE" ? 0xC5 : 0;
                    reply.Done(counted ? 0x0011 : 0x0001, command, counted ? reader.RecordsAffected : 0);
                    return;
                }
                List<object[]> rows = new List<object[]>();
                while (reader.Read())
                {
                    object[] values = new object[reader.FieldCount];
                    reader.GetValues(values);
                    rows.Add(values);
                }
                List<ResultColumn> columns = new List<ResultColumn>();
                for (int i = 0; i < reader.FieldCount; i++)
                {
                    columns.Add(Describe(reader.GetName(i), DeclaredType(reader, i), rows, i));
                }
                reply.ColumnMetadata(columns);
                foreach (object[] row in rows)
                {
                    reply.Row(columns, row);
                }
                reply.Done(0x0011, 0xC1, rows.Count);
            }
        }

        private static string DeclaredType(SqliteDataReader reader, int i)
        {
            try
            {
                return reader.GetDataTypeName(i) ?? string.Empty;
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// A column's wire type from its declared type, or from its values where it has none.
        /// </summary>
        private static ResultColumn Describe(string name, string declared, List<object[]> rows, int i)
        {
            // Columns declared as dates, text or blobs all go out as nvarchar here, where SQL
            // Server would send each with its own wire type.
            ResultColumn column = new ResultColumn { Name = name, Type = WireType.NVarChar };
            string type = declared.ToLowerInvariant();
            Match numeric = Regex.Match(type, @"^(decimal|numeric|money)\s*(\(\s*(\d+)\s*(,\s*(\d+)\s*)?\))?");
            if (type.StartsWith("bit"))
            {
                column.Type = WireType.Bit;
            }
            else if (type.StartsWith("bigint"))
            {
                column.Type = WireType.BigInt;
            }
            else if (type.StartsWith("int") || type.StartsWith("smallint") || type.StartsWith("tinyint"))
            {
                column.Type = WireType.Int;
            }
            else if (type.StartsWith("float") || type.StartsWith("real") || type.StartsWith("double"))
            {
                column.Type = WireType.Float;
            }
            else if (numeric.Success)
            {
                column.Type = WireType.Decimal;
                column.Precision = numeric.Groups[3].Success ? byte.Parse(numeric.Groups[3].Value) : (byte)(type.StartsWith("money") ? 19 : 18);
                column.Scale = numeric.Groups[5].Success ? byte.Parse(numeric.Groups[5].Value) : (byte)(type.StartsWith("money") ? 4 : 0);
            }
            else if (type.Length == 0)
            {
                bool any = false;
                bool integers = true;
                bool numbers = true;
                foreach (object[] row in rows)
                {
                    object value = row[i];
                    if (value == null || value is DBNull)
                    {
                        continue;
                    }
                    any = true;
                    integers &= value is long || value is int;
                    numbers &= value is long || value is int || value is double;
                }
                if (any && integers)
                {
                    column.Type = WireType.Int;
                    foreach (object[] row in rows)
                    {
                        if (row[i] is long && ((long)row[i] > int.MaxValue || (long)row[i] < int.MinValue))
                        {
                            column.Type = WireType.BigInt;
                        }
                    }
                }
                else if (any && numbers)
                {
                    column.Type = WireType.Float;
                }
            }
            return column;
        }

        /// <summary>
        /// T-SQL fills an identity column itself, so an INSERT without a column list gives values
        /// for the other columns only; SQLite needs the list then.
        /// </summary>
        private string FillColumnList(string tsql)
        {
            Match insert = Regex.Match(tsql, @"^\s*INSERT\s+(INTO\s+)?(?<table>\[[^\]]+\]|[\w.#]+)\s+VALUES\s*\(", RegexOptions.IgnoreCase);
            if (!insert.Success)
            {
                return tsql;
            }
            string table = Unquote(insert.Groups["table"].Value.Replace("dbo.", string.Empty));
            List<string> columns = new List<string>();
            string identity = null;
            using (SqliteCommand cmd = _connection.CreateCommand())
            {
                cmd.Transaction = _transaction;
                cmd.CommandText = "SELECT name, type, pk FROM pragma_table_info(@table)";
                cmd.Parameters.AddWithValue("@table", table);
                using (SqliteDataReader reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        string column = reader.GetString(0);
                        if (identity == null && reader.GetInt64(2) == 1 && string.Equals(reader.GetString(1), "INTEGER", StringComparison.OrdinalIgnoreCase))
                        {
                            identity = column;
                            continue;
                        }
                        columns.Add("[" + column + "]");
                    }
                }
            }
            int values = CountValues(tsql, insert.Index + insert.Length);
            if (identity == null || values != columns.Count)
            {
                return tsql;
            }
            return tsql.Substring(0, insert.Groups["table"].Index + insert.Groups["table"].Length)
                + " (" + string.Join(", ", columns.ToArray()) + ")"
                + tsql.Substring(insert.Groups["table"].Index + insert.Groups["table"].Length);
        }

        private static int CountValues(string sql, int from)
        {
            int depth = 1;
            int count = 1;
            bool quoted = false;
            for (int i = from; i < sql.Length && depth > 0; i++)
            {
                char c = sql[i];
                if (c == '\'')
                {
                    quoted = !quoted;
                }
                else if (!quoted && c == '(')
                {
                    depth++;
                }
                else if (!quoted && c == ')')
                {
                    depth--;
                }
                else if (!quoted && c == ',' && depth == 1)
                {
                    count++;
                }
            }
            return count;
        }
    }
}
