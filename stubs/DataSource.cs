// 替身: 外部库 DYH.Data.Source 的 SQL Server 数据源 (IDataSource / MSsqlSource)。
// 这里没有 SQL Server: 语句经 Npgsql 交给 PostgreSQL (见 stubs/db)，中间件发出的 T-SQL 写法在此转换:
// DELETE t WHERE、INSERT t(…)/INSERT t VALUES、不以分号分隔的多条语句、
// 以及(可嵌套的) IF [NOT] EXISTS (…) BEGIN … END [ELSE BEGIN … END] (转为 PL/pgSQL 的 DO 块)。
namespace DYH.Data.Source
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.Common;
    using System.Linq;
    using System.Text.RegularExpressions;
    using Npgsql;
    using NpgsqlTypes;

    public interface IDataSource
    {
        void Open(string server, string user, string password, string database, int timeout);
        string CommandText { get; set; }
        object ExecuteScalar(bool closeConnection);
    }

    /// <summary>
    /// 连接在 Dispose 时关闭; Execute… 的 closeConnection 调用方都传 false, 这里不用.
    /// </summary>
    public class MSsqlSource : IDataSource, IDisposable
    {
        private NpgsqlConnection connection;
        private NpgsqlTransaction transaction;
        private string commandText;
        private List<NpgsqlParameter> parameters = new List<NpgsqlParameter>();

        public CommandType CommandType { get; set; } = CommandType.Text;

        /// <summary>
        /// 设置语句即开始新的参数表.
        /// </summary>
        public string CommandText
        {
            get { return commandText; }
            set { commandText = value; parameters = new List<NpgsqlParameter>(); }
        }

        void IDataSource.Open(string server, string user, string password, string database, int timeout)
        {
            var builder = new NpgsqlConnectionStringBuilder { Host = server, Username = user, Password = password, Database = database, Timeout = timeout };
            connection = new NpgsqlConnection(builder.ConnectionString);
            connection.Open();
        }

        /// <summary>
        /// 添加参数: 字符串以未定类型交给 PostgreSQL 推断(如同 SQL Server 的隐式转换), 其它值的类型由 Npgsql 决定.
        /// </summary>
        public void addParameter(string name, object value, SqlDbType type, ParameterDirection direction, int size = 0)
        {
            // This stub does not use the SqlDbType and size, whereas SQL Server receives a
            // parameter typed as given.
            var parameter = new NpgsqlParameter(name.TrimStart('@'), value ?? DBNull.Value) { Direction = direction };
            if (value is string)
            {
                parameter.NpgsqlDbType = NpgsqlDbType.Unknown;
            }
            parameters.Add(parameter);
        }

        /// <summary>
        /// 执行后读回的参数值(输出参数).
        /// </summary>
        public object getParameter(string name)
        {
            return parameters.First(p => p.ParameterName == name.TrimStart('@')).Value;
        }

        public void BeginTransaction()
        {
            transaction = connection.BeginTransaction();
        }

        public void CommitTransaction()
        {
            transaction.Commit();
            transaction = null;
        }

        public void RollBackTransaction()
        {
            transaction.Rollback();
            transaction = null;
        }

        public int ExecuteNonQuery(bool closeConnection)
        {
            // In this stub a stored procedure is called as a PostgreSQL function over the input
            // parameters only. Output parameters are copied from same-named columns of its first
            // row, and keep their added value when no row comes back. SQL Server instead returns
            // output parameters through the parameters themselves.
            if (CommandType == CommandType.StoredProcedure)
            {
                using (DbDataReader reader = ExecuteReader(closeConnection))
                {
                    if (reader.Read())
                    {
                        foreach (var p in parameters.Where(p => p.Direction != ParameterDirection.Input))
                        {
                            p.Value = reader[p.ParameterName];
                        }
                    }
                    return reader.RecordsAffected;
                }
            }
            return CreateCommand().ExecuteNonQuery();
        }

        public object ExecuteScalar(bool closeConnection)
        {
            return CreateCommand().ExecuteScalar();
        }

        public DbDataReader ExecuteReader(bool closeConnection)
        {
            return CreateCommand().ExecuteReader();
        }

        public void Dispose()
        {
            transaction?.Dispose();
            connection?.Dispose();
        }

        private NpgsqlCommand CreateCommand()
        {
            var inputs = parameters.Where(p => p.Direction == ParameterDirection.Input).ToList();
            // Text commands are first rewritten from T-SQL. A batch the rewriter cannot parse
            // throws NotSupportedException instead of running as it would on SQL Server.
            string sql = CommandType == CommandType.StoredProcedure
                ? "SELECT * FROM " + commandText + "(" + string.Join(", ", inputs.Select(p => p.ParameterName + " => @" + p.ParameterName)) + ")"
                : TSql.Translate(commandText);
            var command = new NpgsqlCommand(sql, connection, transaction);
            command.Parameters.AddRange(inputs.ToArray());
            return command;
        }
    }

    /// <summary>
    /// 把中间件发出的 T-SQL 批语句转为 PostgreSQL 语句.
    /// </summary>
    internal static class TSql
    {
        private static readonly Regex Tokens = new Regex(@"'(?:[^']|'')*'|[\w@#$.]+|\S");
        private static readonly string[] StatementWords = { "insert", "update", "delete", "if", "begin", "end", "else", ";" };

        public static string Translate(string sql)
        {
            List<Match> tokens = Tokens.Matches(sql).Cast<Match>().ToList();
            int pos = 0;
            List<string> statements = Block(sql, tokens, ref pos);
            if (pos < tokens.Count)
            {
                throw new NotSupportedException("无法转换的语句: " + sql.Substring(tokens[pos].Index));
            }
            return tokens.Any(t => Word(t) == "if")
                ? "DO $tsql$ BEGIN " + string.Join(" ", statements.Select(s => s + ";")) + " END $tsql$"
                : string.Join(";\n", statements);
        }

        private static string Word(Match token)
        {
            return token.Value.ToLowerInvariant();
        }

        private static bool At(List<Match> tokens, int pos, string word)
        {
            return pos < tokens.Count && Word(tokens[pos]) == word;
        }

        // 语句序列, 止于 END、ELSE 或结尾
        private static List<string> Block(string sql, List<Match> tokens, ref int pos)
        {
            var statements = new List<string>();
            while (pos < tokens.Count && !At(tokens, pos, "end") && !At(tokens, pos, "else"))
            {
                if (At(tokens, pos, ";"))
                {
                    pos++;
                }
                else if (At(tokens, pos, "if"))
                {
                    int start = ++pos;
                    Skip(tokens, ref pos, "begin");
                    string condition = Text(sql, tokens, start, pos);
                    string result = "IF " + condition + " THEN " + Branch(sql, tokens, ref pos);
                    if (At(tokens, pos, "else"))
                    {
                        pos++;
                        result += " ELSE " + Branch(sql, tokens, ref pos);
                    }
                    statements.Add(result + " END IF");
                }
                else
                {
                    int start = pos++;
                    Skip(tokens, ref pos, StatementWords);
                    string text = Text(sql, tokens, start, pos);
                    string first = Word(tokens[start]);
                    if ((first == "insert" && !At(tokens, start + 1, "into")) || (first == "delete" && !At(tokens, start + 1, "from")))
                    {
                        text = first + (first == "insert" ? " into" : " from") + text.Substring(first.Length);
                    }
                    statements.Add(text);
                }
            }
            return statements;
        }

        // BEGIN … END
        private static string Branch(string sql, List<Match> tokens, ref int pos)
        {
            if (!At(tokens, pos, "begin"))
            {
                // A single statement after IF or ELSE without BEGIN … END is refused here,
                // although T-SQL accepts it.
                throw new NotSupportedException("IF/ELSE 之后应为 BEGIN … END");
            }
            pos++;
            string body = string.Join(" ", Block(sql, tokens, ref pos).Select(s => s + ";"));
            if (!At(tokens, pos, "end"))
            {
                throw new NotSupportedException("缺少 END");
            }
            pos++;
            return body;
        }

        // 前进到括号外的某个关键字
        private static void Skip(List<Match> tokens, ref int pos, params string[] words)
        {
            for (int depth = 0; pos < tokens.Count && (depth > 0 || !words.Contains(Word(tokens[pos]))); pos++)
            {
                depth += tokens[pos].Value == "(" ? 1 : tokens[pos].Value == ")" ? -1 : 0;
            }
        }

        private static string Text(string sql, List<Match> tokens, int start, int end)
        {
            return sql.Substring(tokens[start].Index, tokens[end - 1].Index + tokens[end - 1].Length - tokens[start].Index);
        }
    }
}
