// SQL Server stand-in (not SQL Server): the contract between the TDS front end (Tds*.cs) and the
// T-SQL engine on SQLite (Engine*.cs). Values on both sides are CLR values of SQL Server's types:
// int, long, short, byte, bool, decimal (money/decimal), double (float), string (nvarchar),
// DateTime (datetime), byte[], or DBNull.Value.
using System;
using System.Collections.Generic;

namespace SqlServerStandIn
{
    public sealed class Column
    {
        public string Name;
        public Type ClrType;        // typeof(int), typeof(string), … ; typeof(string) when unknown
        public Column(string name, Type clrType) { Name = name; ClrType = clrType; }
    }

    public sealed class ResultSet
    {
        public List<Column> Columns = new List<Column>();
        public List<object[]> Rows = new List<object[]>();
    }

    public sealed class Parameter
    {
        public string Name;         // with the leading '@'
        public object Value;        // DBNull.Value for NULL
        public Type ClrType;
        public bool IsOutput;
    }

    public sealed class SqlError : Exception
    {
        public int Number; public byte Severity; public byte State = 1;
        public SqlError(int number, string message, byte severity = 16) : base(message) { Number = number; Severity = severity; }
    }

    /// <summary>What one batch or RPC produced, in order.</summary>
    public sealed class Outcome
    {
        public List<object> Items = new List<object>();            // ResultSet, int (rows affected by a statement), SqlError
        public List<Parameter> OutputParameters = new List<Parameter>(); // after a procedure or sp_executesql
        public int? ReturnStatus;                                  // after a procedure
        public string NewDatabase;                                 // set when USE changed the session's database
    }

    /// <summary>One client connection's state.</summary>
    public sealed class Session
    {
        public string User;
        public string Database;
        public int TranCount;        // @@TRANCOUNT
        public bool ImplicitTransactions;
        public object EngineState;   // the engine's own per-session data (connection, variables, …)
    }

    /// <remarks>Program.cs constructs the engine as <c>new Engine(string dataDir, string user, string password)</c>: dataDir is
    /// where it keeps its databases, user/password the only login it accepts (the --run-script mode passes "sa" and "" unless
    /// --user/--password are given). Calls come from one thread per connection, so calls on different sessions may overlap.
    /// The front end relies on: ExecuteBatch of <c>USE [db]</c> updating Session.Database (and Outcome.NewDatabase);
    /// <c>CREATE DATABASE [db]</c> from a master session (--run-script on a database that does not exist yet: Login throws 4060);
    /// <c>SAVE TRANSACTION [name]</c> and <c>ROLLBACK TRANSACTION [name]</c> (SqlTransaction.Save/Rollback(name));
    /// TranCount kept current by batches and the three transaction calls (the front end sends the begin/commit ENVCHANGEs from it);
    /// an SqlError with Severity 10 or less in Outcome.Items is an informational message (PRINT), sent as INFO.</remarks>
    public interface IEngine
    {
        /// <summary>Checks the login and opens a session on the database (CoSystem/master when empty). Throws SqlError 18456 on a bad login, 4060 on an unknown database.</summary>
        Session Login(string user, string password, string database);
        /// <summary>A SQL batch (TDS SQLBatch), or the statement of sp_executesql with its parameters.</summary>
        Outcome ExecuteBatch(Session session, string sql, IList<Parameter> parameters);
        /// <summary>An RPC call of a stored procedure by name (may be schema-qualified, may carry trailing spaces).</summary>
        Outcome ExecuteProcedure(Session session, string name, IList<Parameter> parameters);
        /// <summary>TDS transaction-manager requests (SqlConnection.BeginTransaction/Commit/Rollback).</summary>
        void BeginTransaction(Session session);
        void CommitTransaction(Session session);
        void RollbackTransaction(Session session);
        void Logout(Session session);
    }
}
