using System;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Text;

namespace DG.DB
{
    /// <summary>
    /// The data layer's connection: a static facade over System.Data.SqlClient. Each thread has its own
    /// connection and transaction (ASP.NET serves requests on several threads). Every command the layer
    /// runs is enlisted in the open transaction.
    /// </summary>
    public static class Connection
    {
        [ThreadStatic] static SqlConnection _connection;
        [ThreadStatic] static SqlTransaction _transaction;
        [ThreadStatic] static int _transactionDepth;
        static int _commandTimeout = 30;

        #region Connection

        public static void OpenConnection(string server, string database, string user, string password, string appName)
        {
            CloseConnection();
            SqlConnectionStringBuilder csb = new SqlConnectionStringBuilder();
            csb.DataSource = server;
            csb.InitialCatalog = database;
            csb.UserID = user;
            csb.Password = password;
            csb.ApplicationName = appName;
            // A connection is switched to the company database after the login (ChangeDatabase), so it is not pooled:
            // a pooled one would come back on the next request still switched unless the server honours the reset.
            csb.Pooling = false;
            SqlConnection connection = new SqlConnection(csb.ConnectionString);
            connection.Open();
            _connection = connection;
        }

        /// <summary>The flag's meaning is not visible from the callers (CreateConnection passes true); it changes nothing here.</summary>
        public static void OpenConnection(string server, string database, string user, string password, string appName, bool flag)
        {
            OpenConnection(server, database, user, password, appName);
        }

        /// <summary>The flag's meaning is not visible from the callers (CreateConnection passes false); it changes nothing here.</summary>
        public static void ChangeDatabase(string database, bool flag)
        {
            Current().ChangeDatabase(database);
        }

        public static void CloseConnection()
        {
            SqlConnection connection = _connection;
            _connection = null;
            _transaction = null;
            _transactionDepth = 0;
            if (connection != null)
                connection.Dispose();
        }

        /// <summary>The thread's SqlConnection, for callers that run their own SqlCommands on it.</summary>
        public static SqlConnection InternalConnection()
        {
            return _connection;
        }

        /// <summary>Command timeout in seconds for every command the layer runs, in every thread.</summary>
        public static void SetCommandTimeout(int seconds)
        {
            _commandTimeout = seconds;
        }

        static SqlConnection Current()
        {
            if (_connection == null)
                throw new InvalidOperationException("No database connection is open.");
            return _connection;
        }

        static SqlCommand NewCommand(string text, CommandType type)
        {
            SqlCommand cmd = Current().CreateCommand();
            cmd.CommandText = text;
            cmd.CommandType = type;
            cmd.CommandTimeout = _commandTimeout;
            cmd.Transaction = _transaction;
            return cmd;
        }

        #endregion

        #region Transactions

        /// <summary>Begins a transaction; nested calls only count, the outermost CommitTrans commits.</summary>
        public static void BeginTrans(string name)
        {
            if (_transactionDepth == 0)
                _transaction = Current().BeginTransaction();
            _transactionDepth++;
        }

        /// <summary>Commits at the outermost level; a commit with no transaction open does nothing.</summary>
        public static void CommitTrans(string name)
        {
            if (_transactionDepth == 0)
                return;
            _transactionDepth--;
            if (_transactionDepth == 0)
            {
                SqlTransaction transaction = _transaction;
                _transaction = null;
                transaction.Commit();
            }
        }

        /// <summary>Rolls back the whole transaction when one is open, at any level; otherwise does nothing.</summary>
        public static void RollbackTrans(string name)
        {
            SqlTransaction transaction = _transaction;
            _transaction = null;
            _transactionDepth = 0;
            // Connection is null once the server has ended the transaction itself (e.g. after a severe error).
            if (transaction != null && transaction.Connection != null)
                transaction.Rollback();
        }

        #endregion

        #region Execution

        public static void ExecuteSQLString(SQLString ss)
        {
            NonQuery(ss.getSQLString());
        }

        /// <summary>True when a row came back; rs is returned either way, on the first row.</summary>
        public static bool ExecuteSQLStringWithRs(SQLString ss, out Results rs)
        {
            return GetResults(ss.getSQLString(), out rs);
        }

        /// <summary>True when a row came back; rs is returned either way, on the first row.</summary>
        public static bool GetResults(string sql, out Results rs)
        {
            using (SqlCommand cmd = NewCommand(sql, CommandType.Text))
            using (SqlDataReader reader = cmd.ExecuteReader())
                rs = new Results(reader);
            return rs.HasMoreRecords();
        }

        public static void ExecuteCommand(Command command)
        {
            using (SqlCommand cmd = NewCommand(command.ProcedureName, CommandType.StoredProcedure))
            {
                command.AttachParameters(cmd);
                try
                {
                    cmd.ExecuteNonQuery();
                }
                finally
                {
                    cmd.Parameters.Clear();
                }
            }
        }

        /// <summary>True when a row came back; rs is returned either way, on the first row. Output parameters are set.</summary>
        public static bool ExecuteCommandWithRs(Command command, out Results rs)
        {
            using (SqlCommand cmd = NewCommand(command.ProcedureName, CommandType.StoredProcedure))
            {
                command.AttachParameters(cmd);
                try
                {
                    using (SqlDataReader reader = cmd.ExecuteReader())
                        rs = new Results(reader);
                }
                finally
                {
                    cmd.Parameters.Clear();
                }
            }
            return rs.HasMoreRecords();
        }

        /// <summary>INSERT when Where is empty, UPDATE when it is set.</summary>
        public static int ExecuteStatement(SQLStatement statement)
        {
            return ExecuteStatement(statement, statement.Where.IsEmpty ? SQLStatement.StatementType.Insert : SQLStatement.StatementType.Update, false);
        }

        public static int ExecuteStatement(SQLStatement statement, SQLStatement.StatementType type)
        {
            return ExecuteStatement(statement, type, false);
        }

        /// <summary>Runs the statement; returns the new identity when asked for one, else the number of rows affected.</summary>
        public static int ExecuteStatement(SQLStatement statement, SQLStatement.StatementType type, bool returnIdentity)
        {
            string sql = statement.GetSQL(type);
            if (sql == null)
                return 0;
            if (!returnIdentity)
                return NonQuery(sql);
            return Convert.ToInt32(SingleValue(sql + "\nSELECT SCOPE_IDENTITY()"));
        }

        public static void CloseResults(Results rs)
        {
            if (rs != null)
                rs.Close();
        }

        /// <summary>Runs a script whose batches are separated by GO lines, in the open transaction. False with the error text on failure.</summary>
        public static bool RunScriptFromFile(string path, out string error)
        {
            error = "";
            try
            {
                StringBuilder batch = new StringBuilder();
                foreach (string line in File.ReadAllLines(path))
                {
                    if (line.Trim().Equals("GO", StringComparison.OrdinalIgnoreCase))
                    {
                        RunBatch(batch.ToString());
                        batch.Length = 0;
                    }
                    else
                        batch.AppendLine(line);
                }
                RunBatch(batch.ToString());
                return true;
            }
            catch (Exception e)
            {
                error = e.Message;
                return false;
            }
        }

        static void RunBatch(string sql)
        {
            if (sql.Trim().Length > 0)
                NonQuery(sql);
        }

        static int NonQuery(string sql)
        {
            using (SqlCommand cmd = NewCommand(sql, CommandType.Text))
                return cmd.ExecuteNonQuery();
        }

        #endregion

        #region Single values

        public static int GetSingleDBValueInt(string sql)
        {
            return Convert.ToInt32(SingleValue(sql));
        }

        public static int GetSingleDBValueInt(string field, string table, string where)
        {
            return GetSingleDBValueInt(SelectSQL(field, table, where));
        }

        public static int GetSingleDBValueNZInt(string field, string table, string where)
        {
            object value = ScalarOrNull(SelectSQL(field, table, where));
            return value == null ? 0 : Convert.ToInt32(value);
        }

        public static string GetSingleDBValueString(string sql)
        {
            return Convert.ToString(SingleValue(sql));
        }

        public static string GetSingleDBValueNZString(string sql)
        {
            object value = ScalarOrNull(sql);
            return value == null ? "" : Convert.ToString(value);
        }

        public static string GetSingleDBValueNZString(string field, string table, string where)
        {
            return GetSingleDBValueNZString(SelectSQL(field, table, where));
        }

        static string SelectSQL(string field, string table, string where)
        {
            string sql = "SELECT " + field + " FROM " + table;
            if (!string.IsNullOrEmpty(where) && where.Trim().Length > 0)
                sql += " WHERE " + where;
            return sql;
        }

        /// <summary>The first column of the first row; throws InvalidCastException (as converting a NULL would; callers catch it) when no row came back or the value is NULL.</summary>
        static object SingleValue(string sql)
        {
            object value = ScalarOrNull(sql);
            if (value == null)
                throw new InvalidCastException("The query returned no value: " + sql);
            return value;
        }

        /// <summary>The first column of the first row, or null when no row came back or the value is NULL.</summary>
        static object ScalarOrNull(string sql)
        {
            using (SqlCommand cmd = NewCommand(sql, CommandType.Text))
            {
                object value = cmd.ExecuteScalar();
                return value is DBNull ? null : value;
            }
        }

        #endregion
    }
}
