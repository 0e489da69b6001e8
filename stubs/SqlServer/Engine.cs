// SQL Server stand-in (not SQL Server): the T-SQL engine over SQLite, part 1 of 4 — sessions, databases,
// the catalog of declared SQL Server types, values and conversions. One SQLite file per database
// (<dataDir>/<lower-case name>.db); a session is one SQLite connection on an in-memory main database with the
// database files ATTACHed under their lower-case names, so `Db..Table` and USE are plain schema switches.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Microsoft.Data.Sqlite;

namespace SqlServerStandIn
{
    /// <summary>Kinds of SQL Server types, in ascending data type precedence.</summary>
    internal enum K { Null, Binary, String, Guid, Bit, TinyInt, SmallInt, Int, BigInt, Decimal, Float, DateTime }

    /// <summary>A declared SQL Server type (name and length/precision/scale).</summary>
    internal sealed class TType
    {
        public readonly K Kind; public readonly string Name; public readonly int P1, P2;   // P1: length (-1 = max) or precision; P2: scale
        TType(K kind, string name, int p1, int p2) { Kind = kind; Name = name; P1 = p1; P2 = p2; }

        public static readonly TType Null = new TType(K.Null, "sql_variant", 0, 0), Int = new TType(K.Int, "int", 0, 0),
            BigInt = new TType(K.BigInt, "bigint", 0, 0), SmallInt = new TType(K.SmallInt, "smallint", 0, 0),
            TinyInt = new TType(K.TinyInt, "tinyint", 0, 0), Bit = new TType(K.Bit, "bit", 0, 0),
            Float = new TType(K.Float, "float", 0, 0), DateTime = new TType(K.DateTime, "datetime", 0, 0),
            String = new TType(K.String, "nvarchar", -1, 0), Guid = new TType(K.Guid, "uniqueidentifier", 0, 0),
            Binary = new TType(K.Binary, "varbinary", -1, 0), Money = new TType(K.Decimal, "money", 19, 4),
            RowVersion = new TType(K.Binary, "rowversion", 0, 0), Identity = new TType(K.Decimal, "numeric", 38, 0);

        public static TType Dec(int p, int s) => new TType(K.Decimal, "decimal", p, Math.Max(0, Math.Min(s, 28)));
        public static TType Str(int len) => new TType(K.String, "nvarchar", len, 0);

        public int Scale => Kind == K.Decimal ? P2 : 0;
        public int Length => Kind == K.String || Kind == K.Binary ? P1 : 0;
        public bool IsNum => Kind >= K.Bit && Kind <= K.Float;
        public bool IsInt => Kind >= K.Bit && Kind <= K.BigInt;
        public bool IsStr => Kind == K.String || Kind == K.Guid;
        public bool IsRowVersion => Name == "rowversion" || Name == "timestamp";

        /// <summary>The CLR type a client gets for this type.</summary>
        public Type Clr
        {
            get
            {
                switch (Kind)
                {
                    case K.Bit: return typeof(bool);
                    case K.TinyInt: return typeof(byte);
                    case K.SmallInt: return typeof(short);
                    case K.Int: return typeof(int);
                    case K.BigInt: return typeof(long);
                    case K.Decimal: return typeof(decimal);
                    case K.Float: return typeof(double);
                    case K.DateTime: return typeof(System.DateTime);
                    case K.Binary: return typeof(byte[]);
                    default: return typeof(string);
                }
            }
        }

        /// <summary>The SQLite column declaration (type affinity and collation).</summary>
        public string SqliteDecl
        {
            get
            {
                switch (Kind)
                {
                    case K.Decimal: return "NUMERIC";
                    case K.Float: return "REAL";
                    case K.DateTime: return "TEXT";
                    case K.String: case K.Guid: return "TEXT COLLATE TSQL";
                    case K.Binary: return "BLOB";
                    case K.Null: return "";
                    default: return "INT";
                }
            }
        }

        /// <summary>A type from its T-SQL name; p1/p2 are -2 when not given, -1 for MAX.</summary>
        public static TType FromName(string name, int p1, int p2, int defaultLength)
        {
            string n = name.ToLowerInvariant();
            switch (n)
            {
                case "int": case "integer": return Int;
                case "bigint": return BigInt;
                case "smallint": return SmallInt;
                case "tinyint": return TinyInt;
                case "bit": return Bit;
                case "money": return Money;
                case "smallmoney": return new TType(K.Decimal, "smallmoney", 10, 4);
                case "decimal": case "numeric": case "dec":
                    return new TType(K.Decimal, n == "dec" ? "decimal" : n, p1 > 0 ? p1 : 18, p2 >= 0 ? p2 : 0);
                case "float": case "real": return new TType(K.Float, n, 0, 0);
                case "datetime": case "smalldatetime": case "date": case "datetime2": case "datetimeoffset":
                    return new TType(K.DateTime, n, 0, 0);
                case "char": case "varchar": case "nchar": case "nvarchar":
                    return new TType(K.String, n, p1 == -2 ? defaultLength : p1, 0);
                case "text": case "ntext": case "xml": case "time": return new TType(K.String, n, -1, 0);
                case "sysname": return new TType(K.String, "sysname", 128, 0);
                case "uniqueidentifier": return Guid;
                case "binary": case "varbinary": return new TType(K.Binary, n, p1 == -2 ? defaultLength : p1, 0);
                case "image": return new TType(K.Binary, "image", -1, 0);
                case "rowversion": case "timestamp": return new TType(K.Binary, n, 0, 0);
                case "sql_variant": return Null;
            }
            throw new SqlError(2715, "Column, parameter, or variable #1: Cannot find data type " + name + ".");
        }

        public override string ToString()
        {
            if (Kind == K.Decimal && Name != "money" && Name != "smallmoney" && Name != "numeric" || Name == "numeric")
                return Name + "(" + P1 + "," + P2 + ")";
            if ((Kind == K.String || Kind == K.Binary) && P1 != 0 && Name != "text" && Name != "ntext" && Name != "image" && Name != "xml" && Name != "time" && Name != "sysname")
                return Name + "(" + (P1 < 0 ? "max" : P1.ToString(CultureInfo.InvariantCulture)) + ")";
            return Name;
        }

        /// <summary>Parses what ToString wrote ("decimal(14,9)", "nvarchar(max)", "int").</summary>
        public static TType Parse(string s)
        {
            int i = s.IndexOf('(');
            if (i < 0) return FromName(s, -2, -2, 1);
            var parts = s.Substring(i + 1).TrimEnd(')').Split(',');
            Func<string, int> num = x => x.Trim().Equals("max", StringComparison.OrdinalIgnoreCase) ? -1 : int.Parse(x.Trim(), CultureInfo.InvariantCulture);
            return FromName(s.Substring(0, i), num(parts[0]), parts.Length > 1 ? num(parts[1]) : -2, 1);
        }

        /// <summary>The type of a client parameter.</summary>
        public static TType Of(Type clr, object value)
        {
            if (clr == null || clr == typeof(DBNull) || clr == typeof(object)) clr = value == null || value is DBNull ? typeof(string) : value.GetType();
            if (clr == typeof(int)) return Int;
            if (clr == typeof(long)) return BigInt;
            if (clr == typeof(short)) return SmallInt;
            if (clr == typeof(byte)) return TinyInt;
            if (clr == typeof(bool)) return Bit;
            if (clr == typeof(decimal)) return Dec(38, value is decimal d ? ScaleOf(d) : 4);
            if (clr == typeof(double) || clr == typeof(float)) return Float;
            if (clr == typeof(System.DateTime)) return DateTime;
            if (clr == typeof(System.Guid)) return Guid;
            if (clr == typeof(byte[])) return Binary;
            return String;
        }

        public static int ScaleOf(decimal d) => (decimal.GetBits(d)[3] >> 16) & 0xFF;

        /// <summary>The type of higher precedence (the one the other side converts to).</summary>
        public static TType Higher(TType a, TType b)
        {
            if (a == null || a.Kind == K.Null) return b ?? Null;
            if (b == null || b.Kind == K.Null) return a;
            if (a.Kind != b.Kind) return a.Kind > b.Kind ? a : b;
            if (a.Kind == K.Decimal && b.Scale > a.Scale) return b;
            if ((a.Kind == K.String || a.Kind == K.Binary) && a.P1 >= 0 && (b.P1 < 0 || b.P1 > a.P1)) return b;
            return a;
        }
    }

    /// <summary>A column of a table in the catalog.</summary>
    internal sealed class ColInfo
    {
        public string Name; public TType Type; public bool Nullable = true, Identity; public long Seed = 1;
        public int Pk; public string DefSql, DefTsql;
        public ColInfo Clone() => (ColInfo)MemberwiseClone();
    }

    /// <summary>A table of the catalog (__objects/__columns of its database), or a session's temporary table.</summary>
    internal sealed class TableInfo
    {
        public int Id; public string Db, Schema = "dbo", Name, Uniques = "";
        public List<ColInfo> Cols = new List<ColInfo>();
        public string SqlName => Schema.Equals("dbo", StringComparison.OrdinalIgnoreCase) ? Name : Schema + "." + Name;
        public string SqlRef => Engine.Q(Db) + "." + Engine.Q(SqlName);
        public ColInfo Col(string n) => Cols.FirstOrDefault(c => c.Name.Equals(n, StringComparison.OrdinalIgnoreCase));
        public ColInfo IdentityCol => Cols.FirstOrDefault(c => c.Identity);
    }

    /// <summary>The engine's per-session state (Session.EngineState).</summary>
    internal sealed class Sess
    {
        public Session S; public SqliteConnection Conn; public string Db;
        public string DbL => Db.ToLowerInvariant();
        public List<string> Attached = new List<string>();
        public object Identity = DBNull.Value;
        public int RowCount, Error, Spid, TryDepth, TempSeq;
        public bool NoCount, XactAbort;
        public string DateFormat = "mdy";
        public SqlError Caught; public Exception UdfError;
        public List<string> Savepoints = new List<string>();
        public Dictionary<string, TableInfo> Temp = new Dictionary<string, TableInfo>(StringComparer.OrdinalIgnoreCase);
        public Dictionary<string, Cursor> Cursors = new Dictionary<string, Cursor>(StringComparer.OrdinalIgnoreCase);
        public int FetchStatus = -1;
    }

    /// <summary>A T-SQL cursor: its query, and the rows read when it was opened.</summary>
    internal sealed class Cursor { public Microsoft.SqlServer.TransactSql.ScriptDom.SelectStatement Select; public ResultSet Rows; public int Pos = -1; }

    public sealed partial class Engine : IEngine
    {
        readonly string dataDir, user, password;
        readonly object gate = new object();
        readonly Dictionary<string, KeyValuePair<long, Dictionary<string, TableInfo>>> catalogs = new Dictionary<string, KeyValuePair<long, Dictionary<string, TableInfo>>>(StringComparer.OrdinalIgnoreCase);
        readonly Dictionary<string, string> dbNames = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        static long rowVersion = DateTime.UtcNow.Ticks;
        static int spids = 50;
        internal const string DateFormatText = "yyyy-MM-dd HH:mm:ss.fff";
        const int MaxAttached = 9;

        public Engine(string dataDir, string user, string password)
        {
            this.dataDir = Path.GetFullPath(dataDir); this.user = user ?? ""; this.password = password ?? "";
            Directory.CreateDirectory(this.dataDir);
        }

        internal static string Q(string id) => "\"" + id.Replace("\"", "\"\"") + "\"";
        internal static string QS(string s) => "'" + s.Replace("'", "''") + "'";
        string DbFile(string db) => Path.Combine(dataDir, db.ToLowerInvariant() + ".db");
        internal bool DbExists(string db) => !string.IsNullOrEmpty(db) && db.IndexOfAny(new[] { '/', '\\', '\0' }) < 0 && File.Exists(DbFile(db));
        static Sess St(Session s) => (Sess)s.EngineState ?? throw new SqlError(18456, "Session is closed.");

        // ---------------------------------------------------------------- IEngine

        public Session Login(string u, string p, string database)
        {
            if (!string.Equals(u ?? "", user, StringComparison.OrdinalIgnoreCase) || (p ?? "") != password)
                throw new SqlError(18456, "Login failed for user '" + u + "'.", 14);
            if (string.IsNullOrWhiteSpace(database)) database = "CoSystem";
            database = database.Trim();
            if (database.Equals("master", StringComparison.OrdinalIgnoreCase) && !DbExists("master")) CreateDatabaseFile("master");
            if (!DbExists(database))
                throw new SqlError(4060, "Cannot open database \"" + database + "\" requested by the login. The login failed.", 11);
            var st = new Sess { Spid = System.Threading.Interlocked.Increment(ref spids) };
            st.Conn = new SqliteConnection("Data Source=:memory:;Pooling=False;Default Timeout=30");
            st.Conn.Open();
            RegisterFunctions(st);
            Attach(st, database);
            st.Db = CanonicalName(st, database);
            if (DbExists("CoSystem")) Attach(st, "CoSystem");   // so CoSystem..X also works inside a transaction (no ATTACH there)
            var s = new Session { User = u, Database = st.Db, EngineState = st };
            st.S = s;
            return s;
        }

        public void Logout(Session session)
        {
            var st = session.EngineState as Sess;
            if (st == null) return;
            session.EngineState = null;
            try { if (session.TranCount > 0) Raw(st, "ROLLBACK"); } catch (Exception) { }
            session.TranCount = 0;
            st.Conn.Dispose();
        }

        public void BeginTransaction(Session session) { var st = St(session); Begin(st); }
        public void CommitTransaction(Session session) { var st = St(session); Commit(st); }
        public void RollbackTransaction(Session session)
        {
            var st = St(session);
            if (session.TranCount > 0) Rollback(st, null);
        }

        // ---------------------------------------------------------------- transactions (T-SQL counting over one SQLite transaction)

        internal void Begin(Sess st)
        {
            if (st.S.TranCount == 0)
            {
                // write-lock only the session's own database (BEGIN IMMEDIATE locks every attached file, CoSystem too, so all companies would
                // wait on each other), before any read: a WAL snapshot that fell behind cannot take the write lock later (SQLITE_BUSY_SNAPSHOT)
                Raw(st, "BEGIN");
                try { Raw(st, "DELETE FROM " + Q(st.DbL) + ".__db WHERE 0"); } catch (SqliteException) { Raw(st, "ROLLBACK"); throw; }
                st.Savepoints.Clear();
            }
            st.S.TranCount++;
        }

        internal void Commit(Sess st)
        {
            SyncTran(st);
            if (st.S.TranCount == 0) throw new SqlError(3902, "The COMMIT TRANSACTION request has no corresponding BEGIN TRANSACTION.");
            if (st.S.TranCount == 1) Raw(st, "COMMIT");
            st.S.TranCount--;
        }

        internal void Rollback(Sess st, string name)
        {
            SyncTran(st);
            if (st.S.TranCount == 0) throw new SqlError(3903, "The ROLLBACK TRANSACTION request has no corresponding BEGIN TRANSACTION.");
            if (name != null && st.Savepoints.Contains(name, StringComparer.OrdinalIgnoreCase))
            {
                Raw(st, "ROLLBACK TO " + Q(name));
                return;
            }
            Raw(st, "ROLLBACK");
            st.S.TranCount = 0; st.Savepoints.Clear();
        }

        internal void Save(Sess st, string name)
        {
            if (st.S.TranCount == 0) throw new SqlError(628, "Cannot issue SAVE TRANSACTION when there is no active transaction.");
            Raw(st, "SAVEPOINT " + Q(name));
            st.Savepoints.Add(name);
        }

        /// <summary>SQLite may end a transaction by itself on some errors; keep @@TRANCOUNT honest.</summary>
        internal static void SyncTran(Sess st)
        {
            if (st.S.TranCount > 0 && SQLitePCL.raw.sqlite3_get_autocommit(st.Conn.Handle) != 0) { st.S.TranCount = 0; st.Savepoints.Clear(); }
        }

        // ---------------------------------------------------------------- databases

        /// <summary>Makes the database file reachable as schema "lowername" on the session's connection.</summary>
        internal string Attach(Sess st, string db)
        {
            string l = db.ToLowerInvariant();
            if (st.Attached.Contains(l)) return l;
            if (!DbExists(db)) throw new SqlError(911, "Database '" + db + "' does not exist. Make sure that the name is entered correctly.");
            if (st.S != null && st.S.TranCount > 0)
                throw new SqlError(3906, "Database '" + db + "' cannot be opened inside a transaction (stand-in limitation: open it before BEGIN TRANSACTION).");
            if (st.Attached.Count >= MaxAttached)
                foreach (var other in st.Attached.ToList())
                    if (other != st.Db?.ToLowerInvariant() && st.Attached.Count >= MaxAttached) { Raw(st, "DETACH DATABASE " + Q(other)); st.Attached.Remove(other); }
            Raw(st, "ATTACH DATABASE " + QS(DbFile(db)) + " AS " + Q(l));
            st.Attached.Add(l);
            return l;
        }

        string CanonicalName(Sess st, string db)
        {
            lock (gate) if (dbNames.TryGetValue(db, out var n)) return n;
            string name = db;
            try { name = Scalar(st, "SELECT name FROM " + Q(db.ToLowerInvariant()) + ".__db") as string ?? db; } catch (SqliteException) { }
            lock (gate) dbNames[db] = name;
            return name;
        }

        /// <summary>Creates &lt;name&gt;.db with the engine's catalog tables.</summary>
        void CreateDatabaseFile(string name)
        {
            using (var c = new SqliteConnection("Data Source=" + DbFile(name) + ";Pooling=False"))
            {
                c.Open();
                foreach (var sql in new[] {
                    "PRAGMA journal_mode=WAL",
                    "CREATE TABLE IF NOT EXISTS __db (name TEXT)",
                    "CREATE TABLE IF NOT EXISTS __objects (id INTEGER PRIMARY KEY AUTOINCREMENT, sch TEXT NOT NULL COLLATE NOCASE, name TEXT NOT NULL COLLATE NOCASE, type TEXT NOT NULL, definition TEXT, created TEXT, UNIQUE (sch, name))",
                    "CREATE TABLE IF NOT EXISTS __columns (tbl_id INT NOT NULL, ord INT NOT NULL, name TEXT NOT NULL COLLATE NOCASE, type TEXT NOT NULL, nullable INT NOT NULL, ident INT NOT NULL, seed INT, pk INT NOT NULL, defsql TEXT, deftsql TEXT, PRIMARY KEY (tbl_id, ord))",
                    "DELETE FROM __db", "INSERT INTO __db VALUES (" + QS(name) + ")" })
                {
                    using (var cmd = c.CreateCommand()) { cmd.CommandText = sql; cmd.ExecuteNonQuery(); }
                }
            }
            lock (gate) dbNames[name] = name;
        }

        internal void CreateDatabase(Frame f, string name)
        {
            if (name.Equals("main", StringComparison.OrdinalIgnoreCase) || name.Equals("temp", StringComparison.OrdinalIgnoreCase) || name.IndexOfAny(new[] { '/', '\\', '\0' }) >= 0)
                throw new SqlError(1801, "Database name '" + name + "' is not allowed here.");
            if (DbExists(name)) throw new SqlError(1801, "Database '" + name + "' already exists. Choose a different database name.");
            if (f.St.S.TranCount > 0) throw new SqlError(226, "CREATE DATABASE statement not allowed within multi-statement transaction.");
            CreateDatabaseFile(name);
        }

        internal void DropDatabase(Frame f, string name, bool ifExists)
        {
            var st = f.St;
            if (!DbExists(name)) { if (ifExists) return; throw new SqlError(3701, "Cannot drop the database '" + name + "', because it does not exist or you do not have permission."); }
            if (name.Equals(st.Db, StringComparison.OrdinalIgnoreCase) || name.Equals("master", StringComparison.OrdinalIgnoreCase))
                throw new SqlError(3702, "Cannot drop database \"" + name + "\" because it is currently in use.");
            if (st.S.TranCount > 0) throw new SqlError(226, "DROP DATABASE statement not allowed within multi-statement transaction.");
            string l = name.ToLowerInvariant();
            if (st.Attached.Remove(l)) Raw(st, "DETACH DATABASE " + Q(l));
            foreach (var ext in new[] { "", "-wal", "-shm", "-journal" }) File.Delete(DbFile(name) + ext);
            lock (gate) { catalogs.Remove(l); dbNames.Remove(name); }
        }

        internal void Use(Frame f, string name)
        {
            var st = f.St;
            Attach(st, name);
            st.Db = CanonicalName(st, name);
            st.S.Database = st.Db;
            f.Out.NewDatabase = st.Db;
        }

        /// <summary>All databases (name, id) for sys.databases.</summary>
        internal List<KeyValuePair<string, int>> Databases(Sess st)
        {
            var list = new List<KeyValuePair<string, int>>();
            int id = 1;
            foreach (var file in Directory.GetFiles(dataDir, "*.db").OrderBy(x => x, StringComparer.Ordinal))
            {
                string l = Path.GetFileNameWithoutExtension(file);
                string n; lock (gate) dbNames.TryGetValue(l, out n);
                if (n == null)
                    try
                    {
                        using (var c = new SqliteConnection("Data Source=" + file + ";Mode=ReadOnly;Pooling=False"))
                        using (var cmd = c.CreateCommand())
                        {
                            c.Open();
                            cmd.CommandText = "SELECT name FROM __db";
                            n = cmd.ExecuteScalar() as string;
                            if (n != null) lock (gate) dbNames[l] = n;
                        }
                    }
                    catch (SqliteException) { }
                list.Add(new KeyValuePair<string, int>(n ?? l, id++));
            }
            return list;
        }

        // ---------------------------------------------------------------- catalog

        /// <summary>The tables of a database, cached while SQLite's schema_version of that file stays the same
        /// (so DDL from other sessions, or from a --run-script process on the same files, is seen).</summary>
        internal Dictionary<string, TableInfo> Catalog(Sess st, string dbl)
        {
            long version = Convert.ToInt64(Scalar(st, "PRAGMA " + Q(dbl) + ".schema_version"));
            lock (gate) if (catalogs.TryGetValue(dbl, out var c) && c.Key == version) return c.Value;
            var cat = new Dictionary<string, TableInfo>(StringComparer.OrdinalIgnoreCase);
            var byId = new Dictionary<long, TableInfo>();
            using (var cmd = st.Conn.CreateCommand())
            {
                cmd.CommandText = "SELECT id, sch, name, definition FROM " + Q(dbl) + ".__objects WHERE type = 'U'";
                using (var r = cmd.ExecuteReader())
                    while (r.Read())
                    {
                        var t = new TableInfo { Id = (int)r.GetInt64(0), Db = dbl, Schema = r.GetString(1), Name = r.GetString(2), Uniques = r.IsDBNull(3) ? "" : r.GetString(3) };
                        cat[t.SqlName] = t; byId[t.Id] = t;
                    }
                cmd.CommandText = "SELECT tbl_id, name, type, nullable, ident, seed, pk, defsql, deftsql FROM " + Q(dbl) + ".__columns ORDER BY tbl_id, ord";
                using (var r = cmd.ExecuteReader())
                    while (r.Read())
                        if (byId.TryGetValue(r.GetInt64(0), out var t))
                            t.Cols.Add(new ColInfo
                            {
                                Name = r.GetString(1), Type = TType.Parse(r.GetString(2)), Nullable = r.GetInt64(3) != 0, Identity = r.GetInt64(4) != 0,
                                Seed = r.IsDBNull(5) ? 1 : r.GetInt64(5), Pk = (int)r.GetInt64(6), DefSql = r.IsDBNull(7) ? null : r.GetString(7), DefTsql = r.IsDBNull(8) ? null : r.GetString(8)
                            });
            }
            lock (gate) catalogs[dbl] = new KeyValuePair<long, Dictionary<string, TableInfo>>(version, cat);
            return cat;
        }

        internal void Invalidate(Sess st, string dbl) { lock (gate) catalogs.Remove(dbl); }

        void InvalidateAll(Sess st) { lock (gate) foreach (var a in st.Attached) catalogs.Remove(a); }

        /// <summary>A table by database (lower-case schema name on the connection), SQL Server schema and name; null when missing.</summary>
        internal TableInfo FindTable(Sess st, string dbl, string schema, string name)
        {
            if (name.StartsWith("#")) { st.Temp.TryGetValue(name, out var tt); return tt; }
            string key = string.IsNullOrEmpty(schema) || schema.Equals("dbo", StringComparison.OrdinalIgnoreCase) ? name : schema + "." + name;
            for (int attempt = 0; attempt < 2; attempt++)
            {
                if (Catalog(st, dbl).TryGetValue(key, out var t)) return t;
                lock (gate) catalogs.Remove(dbl);   // another session may have created it since the catalog was read
            }
            return null;
        }

        /// <summary>Object id of a table or procedure by a T-SQL name string ('dbo.T', N'[dbo].[P]', 'Db..T'), or null.</summary>
        internal object ObjectId(Sess st, string text, string type)
        {
            var parts = SplitName(text);
            if (parts.Count == 0 || parts.Count > 3) return DBNull.Value;
            string name = parts[parts.Count - 1], schema = parts.Count >= 2 ? parts[parts.Count - 2] : null, db = parts.Count == 3 ? parts[0] : null;
            if (name.StartsWith("#")) return st.Temp.TryGetValue(name, out var tt) ? (object)tt.Id : DBNull.Value;
            if (string.IsNullOrEmpty(schema)) schema = "dbo";
            string dbl;
            if (string.IsNullOrEmpty(db)) dbl = st.DbL;
            else { if (!DbExists(db)) return DBNull.Value; dbl = Attach(st, db); }
            var r = Scalar(st, "SELECT id FROM " + Q(dbl) + ".__objects WHERE sch = " + QS(schema) + " AND name = " + QS(name) + " AND type <> 'SC'"
                + (string.IsNullOrEmpty(type) ? "" : " AND type = " + QS(type.Trim().ToUpperInvariant())));
            return r == null ? DBNull.Value : (object)Convert.ToInt32(r);
        }

        /// <summary>Splits "[a].b..c" into its parts (brackets and quotes removed, empty parts kept).</summary>
        internal static List<string> SplitName(string text)
        {
            var parts = new List<string>(); var cur = new StringBuilder(); int i = 0;
            text = (text ?? "").Trim();
            while (i < text.Length)
            {
                char c = text[i];
                if (c == '[') { int j = i + 1; while (j < text.Length) { if (text[j] == ']') { if (j + 1 < text.Length && text[j + 1] == ']') { cur.Append(']'); j += 2; continue; } break; } cur.Append(text[j++]); } i = j + 1; }
                else if (c == '"') { int j = text.IndexOf('"', i + 1); if (j < 0) j = text.Length; cur.Append(text, i + 1, j - i - 1); i = j + 1; }
                else if (c == '.') { parts.Add(cur.ToString()); cur.Clear(); i++; }
                else { cur.Append(c); i++; }
            }
            parts.Add(cur.ToString().Trim());
            return parts;
        }

        // ---------------------------------------------------------------- SQLite plumbing

        internal void Raw(Sess st, string sql)
        {
            using (var cmd = st.Conn.CreateCommand()) { cmd.CommandText = sql; cmd.ExecuteNonQuery(); }
        }

        internal object Scalar(Sess st, string sql)
        {
            using (var cmd = st.Conn.CreateCommand()) { cmd.CommandText = sql; var r = cmd.ExecuteScalar(); return r is DBNull ? null : r; }
        }

        internal SqliteCommand Cmd(Sess st, string sql, List<object> ps)
        {
            var cmd = st.Conn.CreateCommand();
            cmd.CommandText = sql;
            if (ps != null) for (int i = 0; i < ps.Count; i++) cmd.Parameters.AddWithValue("@p" + i, ps[i] ?? DBNull.Value);
            return cmd;
        }

        internal int NonQuery(Sess st, string sql, List<object> ps)
        {
            st.UdfError = null;
            try { using (var cmd = Cmd(st, sql, ps)) return cmd.ExecuteNonQuery(); }
            catch (SqliteException e) { throw MapError(st, e, sql.StartsWith("UPDATE", StringComparison.Ordinal) ? "UPDATE" : "INSERT"); }
        }

        /// <summary>Runs a query and converts its rows to the columns' SQL Server types.</summary>
        internal ResultSet Query(Sess st, string sql, List<object> ps, List<OutCol> cols)
        {
            st.UdfError = null;
            var rows = new List<object[]>();
            try
            {
                using (var cmd = Cmd(st, sql, ps))
                using (var r = cmd.ExecuteReader())
                    while (r.Read())
                    {
                        var row = new object[cols.Count];
                        for (int i = 0; i < cols.Count; i++) row[i] = r.GetValue(i);
                        rows.Add(row);
                    }
            }
            catch (SqliteException e) { throw MapError(st, e); }
            var rs = new ResultSet();
            for (int i = 0; i < cols.Count; i++)
            {
                var t = cols[i].Type;
                if (t.Kind == K.Null) t = InferType(rows, i);
                rs.Columns.Add(new Column(cols[i].Name ?? "", t.Clr));
                foreach (var row in rows) row[i] = ConvertValue(row[i], t, st);
            }
            rs.Rows = rows;
            return rs;
        }

        static TType InferType(List<object[]> rows, int i)
        {
            bool allInt = true, any = false;
            foreach (var row in rows)
            {
                var v = row[i];
                if (v == null || v is DBNull) continue;
                any = true;
                if (v is string) return TType.String;
                if (v is byte[]) return TType.Binary;
                if (v is double) return TType.Float;
                if (v is long l && (l > int.MaxValue || l < int.MinValue)) allInt = false;
            }
            return !any ? TType.String : allInt ? TType.Int : TType.BigInt;
        }

        internal SqlError MapError(Sess st, SqliteException e, string verb = "INSERT")
        {
            if (st.UdfError is SqlError se) { st.UdfError = null; return se; }
            st.UdfError = null;
            string m = e.Message;
            string msg = m.Contains(": '") ? m.Substring(m.IndexOf(": '", StringComparison.Ordinal) + 3).TrimEnd('.', '\'') : m;
            if (e.SqliteErrorCode == 19)
            {
                if (msg.StartsWith("NOT NULL constraint failed: "))
                {
                    var tc = msg.Substring(28).Split('.');
                    return new SqlError(515, "Cannot insert the value NULL into column '" + tc.Last() + "', table '" + st.Db + ".dbo." + tc[0] + "'; column does not allow nulls. " + verb + " fails.");
                }
                if (msg.StartsWith("UNIQUE constraint failed: "))
                {
                    var tc = msg.Substring(26).Split(',')[0].Trim().Split('.');
                    return new SqlError(2627, "Violation of PRIMARY KEY constraint 'PK_" + tc[0] + "'. Cannot insert duplicate key in object 'dbo." + tc[0] + "'.", 14);
                }
                return new SqlError(547, "The statement conflicted with a constraint: " + msg);
            }
            if (e.SqliteErrorCode == 5 || e.SqliteErrorCode == 6) return new SqlError(1222, "Lock request time out period exceeded.");
            if (msg.StartsWith("no such column: ")) return new SqlError(207, "Invalid column name '" + msg.Substring(16) + "'.");
            if (msg.StartsWith("no such table: ")) return new SqlError(208, "Invalid object name '" + msg.Substring(15) + "'.");
            if (msg.StartsWith("ambiguous column name: ")) return new SqlError(209, "Ambiguous column name '" + msg.Substring(23) + "'.");
            return new SqlError(50000, "SQLite: " + msg);
        }

        // ---------------------------------------------------------------- SQLite functions and collation

        static int CompareText(string a, string b) => string.Compare(a.TrimEnd(' '), b.TrimEnd(' '), StringComparison.OrdinalIgnoreCase);

        void RegisterFunctions(Sess st)
        {
            var c = st.Conn;
            c.CreateCollation("TSQL", CompareText);
            Func<Func<object>, object> guard = fn => { try { return fn(); } catch (SqlError e) { st.UdfError = e; throw; } };
            c.CreateFunction("getdate", () => DateTime.Now.ToString(DateFormatText, CultureInfo.InvariantCulture), false);
            c.CreateFunction("getutcdate", () => DateTime.UtcNow.ToString(DateFormatText, CultureInfo.InvariantCulture), false);
            c.CreateFunction("__rowversion", () => BitConverter.GetBytes(System.Threading.Interlocked.Increment(ref rowVersion)).Reverse().ToArray(), false);
            c.CreateFunction("__newid", () => Guid.NewGuid().ToString().ToUpperInvariant(), false);
            c.CreateFunction<object, object>("__dt", v => guard(() => ToStorage(ConvertValue(v, TType.DateTime, st))), true);
            c.CreateFunction<object, string, string, object>("__conv", (v, target, source) => guard(() =>
            {
                object x = v;
                if (!string.IsNullOrEmpty(source)) x = ConvertValue(x, TType.Parse(source), st);
                if (x is decimal m && (source == "money" || source == "smallmoney") && TType.Parse(target).IsStr)
                    x = m.ToString("0.00", CultureInfo.InvariantCulture);   // money to text, style 0: two places
                return ToStorage(ConvertValue(x, TType.Parse(target), st, true, true));
            }), true);
            c.CreateFunction<object, object>("__nz", v => guard(() =>
            {
                if (!IsNull(v) && Convert.ToDouble(v is string vs ? (object)double.Parse(vs, CultureInfo.InvariantCulture) : v, CultureInfo.InvariantCulture) == 0)
                    throw new SqlError(8134, "Divide by zero error encountered.");
                return v;
            }), true);
            c.CreateFunction<object, string, long, object>("__datestyle", (v, target, style) => guard(() =>
            {
                if (IsNull(v)) return DBNull.Value;
                var d = (DateTime)ConvertValue(v, TType.DateTime, st);
                string f;
                switch (style % 100)
                {
                    case 1: f = "MM/dd/yy"; break;
                    case 2: f = "yy.MM.dd"; break;
                    case 3: f = "dd/MM/yy"; break;
                    case 4: f = "dd.MM.yy"; break;
                    case 5: f = "dd-MM-yy"; break;
                    case 8: case 24: f = "HH:mm:ss"; break;
                    case 10: f = "MM-dd-yy"; break;
                    case 11: f = "yy/MM/dd"; break;
                    case 12: f = "yyMMdd"; break;
                    case 14: f = "HH:mm:ss.fff"; break;
                    case 20: f = "yyyy-MM-dd HH:mm:ss"; break;
                    case 21: case 25: f = "yyyy-MM-dd HH:mm:ss.fff"; break;
                    case 26: f = "yyyy-MM-ddTHH:mm:ss.fff"; break;
                    default: return ToStorage(ConvertValue(d, TType.Parse(target), st, true, true));
                }
                if (style >= 100 && style < 120) f = f.Replace("yy", "yyyy");
                return ToStorage(ConvertValue(d.ToString(f, CultureInfo.InvariantCulture), TType.Parse(target), st, true));
            }), true);
            c.CreateFunction<object, string, string, object>("__tryconv", (v, target, source) =>
            {
                try
                {
                    object x = v;
                    if (!string.IsNullOrEmpty(source)) x = ConvertValue(x, TType.Parse(source), st);
                    return ToStorage(ConvertValue(x, TType.Parse(target), st, true, true));
                }
                catch (SqlError) { return DBNull.Value; }
            }, true);
            c.CreateFunction<string, object, object, object>("__dateadd", (part, n, d) => guard(() =>
            {
                if (IsNull(n) || IsNull(d)) return DBNull.Value;
                var dt = (DateTime)ConvertValue(d, TType.DateTime, st);
                double k = Convert.ToDouble(n, CultureInfo.InvariantCulture);
                int ki = (int)Math.Truncate(k);
                switch (DatePart(part))
                {
                    case "year": dt = dt.AddYears(ki); break;
                    case "quarter": dt = dt.AddMonths(3 * ki); break;
                    case "month": dt = dt.AddMonths(ki); break;
                    case "week": dt = dt.AddDays(7 * ki); break;
                    case "day": dt = dt.AddDays(ki); break;
                    case "hour": dt = dt.AddHours(ki); break;
                    case "minute": dt = dt.AddMinutes(ki); break;
                    case "second": dt = dt.AddSeconds(ki); break;
                    case "millisecond": dt = dt.AddMilliseconds(ki); break;
                    default: throw new SqlError(155, "'" + part + "' is not a recognized dateadd option.");
                }
                return dt.ToString(DateFormatText, CultureInfo.InvariantCulture);
            }), true);
            c.CreateFunction<string, object, object, object>("__datediff", (part, a, b) => guard(() =>
            {
                if (IsNull(a) || IsNull(b)) return DBNull.Value;
                var x = (DateTime)ConvertValue(a, TType.DateTime, st); var y = (DateTime)ConvertValue(b, TType.DateTime, st);
                switch (DatePart(part))
                {
                    case "year": return (long)(y.Year - x.Year);
                    case "quarter": return (long)((y.Year * 4 + (y.Month - 1) / 3) - (x.Year * 4 + (x.Month - 1) / 3));
                    case "month": return (long)((y.Year * 12 + y.Month) - (x.Year * 12 + x.Month));
                    case "week": return (long)((y.Date.AddDays(-(int)y.DayOfWeek) - x.Date.AddDays(-(int)x.DayOfWeek)).TotalDays / 7);
                    case "day": return (long)(y.Date - x.Date).TotalDays;
                    case "hour": return (long)(Trunc(y, TimeSpan.TicksPerHour) - Trunc(x, TimeSpan.TicksPerHour)) / TimeSpan.TicksPerHour;
                    case "minute": return (long)(Trunc(y, TimeSpan.TicksPerMinute) - Trunc(x, TimeSpan.TicksPerMinute)) / TimeSpan.TicksPerMinute;
                    case "second": return (long)(Trunc(y, TimeSpan.TicksPerSecond) - Trunc(x, TimeSpan.TicksPerSecond)) / TimeSpan.TicksPerSecond;
                    case "millisecond": return (long)(y - x).TotalMilliseconds;
                    default: throw new SqlError(155, "'" + part + "' is not a recognized datediff option.");
                }
            }), true);
            c.CreateFunction<string, object, object>("__datepart", (part, d) => guard(() =>
            {
                if (IsNull(d)) return DBNull.Value;
                var x = (DateTime)ConvertValue(d, TType.DateTime, st);
                switch (DatePart(part))
                {
                    case "year": return (long)x.Year;
                    case "quarter": return (long)((x.Month - 1) / 3 + 1);
                    case "month": return (long)x.Month;
                    case "dayofyear": return (long)x.DayOfYear;
                    case "day": return (long)x.Day;
                    case "week": return (long)CultureInfo.InvariantCulture.Calendar.GetWeekOfYear(x, CalendarWeekRule.FirstDay, DayOfWeek.Sunday);
                    case "weekday": return (long)x.DayOfWeek + 1;
                    case "hour": return (long)x.Hour;
                    case "minute": return (long)x.Minute;
                    case "second": return (long)x.Second;
                    case "millisecond": return (long)x.Millisecond;
                    default: throw new SqlError(155, "'" + part + "' is not a recognized datepart option.");
                }
            }), true);
            c.CreateFunction<object, object, object, object>("__replace", (s, a, b) =>
            {
                if (IsNull(s) || IsNull(a) || IsNull(b)) return DBNull.Value;
                string x = ToStr(s), y = ToStr(a);
                if (y.Length == 0) return x;
                return System.Text.RegularExpressions.Regex.Replace(x, System.Text.RegularExpressions.Regex.Escape(y), ToStr(b).Replace("$", "$$"), System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            }, true);
            c.CreateFunction<object, object, object>("__right", (s, n) =>
            {
                if (IsNull(s) || IsNull(n)) return DBNull.Value;
                string x = ToStr(s); long k = Convert.ToInt64(n, CultureInfo.InvariantCulture);
                if (k < 0) throw new SqlError(536, "Invalid length parameter passed to the right function.");
                return k >= x.Length ? x : x.Substring(x.Length - (int)k);
            }, true);
            c.CreateFunction<object, object, object, object>("__charindex", (a, b, start) =>
            {
                if (IsNull(a) || IsNull(b)) return DBNull.Value;
                string x = ToStr(a), y = ToStr(b);
                int s0 = IsNull(start) ? 0 : Math.Max(0, Convert.ToInt32(start, CultureInfo.InvariantCulture) - 1);
                if (s0 > y.Length) return 0L;
                return (long)(y.IndexOf(x, s0, StringComparison.OrdinalIgnoreCase) + 1);
            }, true);
            c.CreateFunction<object, object, object>("__replicate", (s, n) =>
                IsNull(s) || IsNull(n) || Convert.ToInt64(n, CultureInfo.InvariantCulture) < 0 ? (object)DBNull.Value : string.Concat(Enumerable.Repeat(ToStr(s), (int)Convert.ToInt64(n, CultureInfo.InvariantCulture))), true);
            c.CreateFunction<object, object>("__reverse", s => IsNull(s) ? (object)DBNull.Value : new string(ToStr(s).Reverse().ToArray()), true);
            c.CreateFunction<object, object, object, object, object>("__stuff", (s, start, len, ins) =>
            {
                if (IsNull(s) || IsNull(start) || IsNull(len)) return DBNull.Value;
                string x = ToStr(s); int a = Convert.ToInt32(start, CultureInfo.InvariantCulture) - 1, l = Convert.ToInt32(len, CultureInfo.InvariantCulture);
                if (a < 0 || a >= x.Length || l < 0) return DBNull.Value;
                return x.Substring(0, a) + (IsNull(ins) ? "" : ToStr(ins)) + x.Substring(Math.Min(x.Length, a + l));
            }, true);
            c.CreateFunction<object, object>("__floor", v => IsNull(v) ? (object)DBNull.Value : v is long ? v : (object)Math.Floor(Convert.ToDouble(v, CultureInfo.InvariantCulture)), true);
            c.CreateFunction<object, object>("__ceiling", v => IsNull(v) ? (object)DBNull.Value : v is long ? v : (object)Math.Ceiling(Convert.ToDouble(v, CultureInfo.InvariantCulture)), true);
            c.CreateFunction<object, object, object>("__power", (a, b) => IsNull(a) || IsNull(b) ? (object)DBNull.Value : Math.Pow(Convert.ToDouble(a, CultureInfo.InvariantCulture), Convert.ToDouble(b, CultureInfo.InvariantCulture)), true);
            c.CreateFunction<object, object>("__sqrt", a => IsNull(a) ? (object)DBNull.Value : Math.Sqrt(Convert.ToDouble(a, CultureInfo.InvariantCulture)), true);
            c.CreateFunction<object, object>("__sign", a => IsNull(a) ? (object)DBNull.Value : (long)Math.Sign(Convert.ToDouble(a, CultureInfo.InvariantCulture)), true);
            c.CreateFunction<object, object>("__isnumeric", a => !IsNull(a) && (a is long || a is double || double.TryParse(ToStr(a), NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out _)) ? 1L : 0L, true);
            c.CreateFunction<object, object>("__isdate", a => { if (IsNull(a)) return 0L; try { ConvertValue(a, TType.DateTime, st); return 1L; } catch (SqlError) { return 0L; } }, true);
            c.CreateFunction<object, object, object>("__like", (s, p) =>
            {
                if (IsNull(s) || IsNull(p)) return DBNull.Value;
                return System.Text.RegularExpressions.Regex.IsMatch(ToStr(s), LikeRegex(ToStr(p)), System.Text.RegularExpressions.RegexOptions.IgnoreCase | System.Text.RegularExpressions.RegexOptions.Singleline) ? 1L : 0L;
            }, true);
        }

        static long Trunc(DateTime d, long unit) => d.Ticks / unit * unit;

        static string LikeRegex(string p)
        {
            var sb = new StringBuilder("^");
            for (int i = 0; i < p.Length; i++)
            {
                char ch = p[i];
                if (ch == '%') sb.Append(".*");
                else if (ch == '_') sb.Append('.');
                else if (ch == '[')
                {
                    int j = p.IndexOf(']', i + 1);
                    if (j < 0) { sb.Append("\\["); continue; }
                    string set = p.Substring(i + 1, j - i - 1);
                    sb.Append('[').Append(set.StartsWith("^") ? "^" + set.Substring(1).Replace("\\", "\\\\") : set.Replace("\\", "\\\\")).Append(']');
                    i = j;
                }
                else sb.Append(System.Text.RegularExpressions.Regex.Escape(ch.ToString()));
            }
            return sb.Append('$').ToString();
        }

        internal static string DatePart(string p)
        {
            switch ((p ?? "").Trim().ToLowerInvariant())
            {
                case "yy": case "yyyy": case "year": return "year";
                case "qq": case "q": case "quarter": return "quarter";
                case "mm": case "m": case "month": return "month";
                case "dy": case "y": case "dayofyear": return "dayofyear";
                case "dd": case "d": case "day": return "day";
                case "wk": case "ww": case "week": return "week";
                case "dw": case "w": case "weekday": return "weekday";
                case "hh": case "hour": return "hour";
                case "mi": case "n": case "minute": return "minute";
                case "ss": case "s": case "second": return "second";
                case "ms": case "millisecond": return "millisecond";
                default: return p;
            }
        }

        // ---------------------------------------------------------------- values

        internal static bool IsNull(object v) => v == null || v is DBNull;

        /// <summary>The value as SQLite stores it: long, double, string (datetimes as 'yyyy-MM-dd HH:mm:ss.fff'), byte[] or DBNull.</summary>
        internal static object ToStorage(object v)
        {
            switch (v)
            {
                case null: return DBNull.Value;
                case DBNull _: return DBNull.Value;
                case bool b: return b ? 1L : 0L;
                case int i: return (long)i;
                case short s: return (long)s;
                case byte by: return (long)by;
                case long l: return l;
                case decimal d: return (double)d;
                case double db: return db;
                case float f: return (double)f;
                case DateTime dt: return dt.ToString(DateFormatText, CultureInfo.InvariantCulture);
                case Guid g: return g.ToString().ToUpperInvariant();
                case byte[] bytes: return bytes;
                case char ch: return ch.ToString();
                default: return Convert.ToString(v, CultureInfo.InvariantCulture);
            }
        }

        /// <summary>Converts any value (SQLite storage or CLR) to the CLR value of a SQL Server type, with T-SQL's conversion rules.
        /// truncate: cut strings to the type's length (CONVERT, variables); style0: datetime to string as CONVERT style 0 does.</summary>
        internal static object ConvertValue(object v, TType t, Sess st, bool truncate = false, bool style0 = false)
        {
            if (IsNull(v)) return DBNull.Value;
            switch (t.Kind)
            {
                case K.Null:
                    if (v is long l0 && l0 >= int.MinValue && l0 <= int.MaxValue) return (int)l0;
                    return v;
                case K.Bit:
                    if (v is bool) return v;
                    if (v is string sb)
                    {
                        sb = sb.Trim();
                        if (sb.Equals("true", StringComparison.OrdinalIgnoreCase)) return true;
                        if (sb.Equals("false", StringComparison.OrdinalIgnoreCase)) return false;
                    }
                    return ToDecimal(v, t) != 0m;
                case K.TinyInt: return (byte)Range(ToLong(v, t), 0, 255, t);
                case K.SmallInt: return (short)Range(ToLong(v, t), short.MinValue, short.MaxValue, t);
                case K.Int: return (int)Range(ToLong(v, t), int.MinValue, int.MaxValue, t);
                case K.BigInt: return ToLong(v, t);
                case K.Decimal:
                    {
                        decimal d = ToDecimal(v, t);
                        int s = t.Scale;
                        d = Math.Round(d, s, MidpointRounding.AwayFromZero);
                        return d + new decimal(0, 0, 0, false, (byte)s);   // gives the value the declared scale
                    }
                case K.Float:
                    if (v is double) return v;
                    if (v is string fs) { if (fs.Trim().Length == 0) return 0.0; if (double.TryParse(fs.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out var dd)) return dd; throw ConvErr(v, t); }
                    if (v is DateTime) throw ConvErr(v, t);
                    return Convert.ToDouble(v is bool bf ? (bf ? 1 : 0) : v, CultureInfo.InvariantCulture);
                case K.DateTime:
                    {
                        DateTime d;
                        if (v is DateTime dt) d = dt;
                        else if (v is string s) d = ParseDate(s, st?.DateFormat ?? "mdy");
                        else if (v is long || v is int || v is double || v is decimal) d = new DateTime(1900, 1, 1).AddDays(Convert.ToDouble(v, CultureInfo.InvariantCulture));
                        else throw ConvErr(v, t);
                        if (t.Name == "date") d = d.Date;
                        else if (t.Name == "smalldatetime") d = new DateTime(d.Year, d.Month, d.Day, d.Hour, d.Minute, 0).AddMinutes(d.Second >= 30 ? 1 : 0);
                        return d;
                    }
                case K.Guid:
                    return v is byte[] gb && gb.Length == 16 ? new Guid(gb).ToString().ToUpperInvariant() : ToStr(v);
                case K.Binary:
                    if (v is byte[]) return v;
                    if (v is string bs) return Encoding.Unicode.GetBytes(bs);
                    if (v is long bl) return BitConverter.GetBytes(bl).Reverse().ToArray();
                    throw ConvErr(v, t);
                default:
                    {
                        string s = v is DateTime d && style0 ? Style0(d) : ToStr(v);
                        if (truncate && t.Length > 0 && s.Length > t.Length) s = s.Substring(0, t.Length);
                        return s;
                    }
            }
        }

        static string Style0(DateTime d)
        {
            int h = d.Hour % 12; if (h == 0) h = 12;
            return d.ToString("MMM", CultureInfo.InvariantCulture) + " " + d.Day.ToString(CultureInfo.InvariantCulture).PadLeft(2) + " " + d.Year.ToString("0000", CultureInfo.InvariantCulture)
                + " " + h.ToString(CultureInfo.InvariantCulture).PadLeft(2) + ":" + d.Minute.ToString("00", CultureInfo.InvariantCulture) + (d.Hour < 12 ? "AM" : "PM");
        }

        internal static string ToStr(object v)
        {
            switch (v)
            {
                case string s: return s;
                case DateTime d: return d.ToString(DateFormatText, CultureInfo.InvariantCulture);
                case bool b: return b ? "1" : "0";
                case double db: return db.ToString("R", CultureInfo.InvariantCulture);
                case byte[] bytes: return Encoding.Unicode.GetString(bytes);
                case Guid g: return g.ToString().ToUpperInvariant();
                default: return Convert.ToString(v, CultureInfo.InvariantCulture);
            }
        }

        static SqlError ConvErr(object v, TType t)
        {
            if (t.Kind == K.DateTime) return new SqlError(241, "Conversion failed when converting date and/or time from character string.");
            if (v is string) return new SqlError(245, "Conversion failed when converting the varchar value '" + v + "' to data type " + t.Name + ".");
            return new SqlError(8114, "Error converting data type " + (v is DateTime ? "datetime" : "value") + " to " + t.Name + ".");
        }

        static long Range(long x, long lo, long hi, TType t)
        {
            if (x < lo || x > hi) throw new SqlError(8115, "Arithmetic overflow error converting expression to data type " + t.Name + ".");
            return x;
        }

        static long ToLong(object v, TType t)
        {
            switch (v)
            {
                case long l: return l;
                case int i: return i;
                case short s: return s;
                case byte b: return b;
                case bool bo: return bo ? 1 : 0;
                case double d: if (d > long.MaxValue || d < long.MinValue) throw ConvErr(v, t); return (long)Math.Truncate(d);
                case decimal m: return (long)Math.Truncate(m);
                case string str:
                    if (str.Trim().Length == 0) return 0;   // T-SQL: '' converts to 0
                    if (long.TryParse(str.Trim(), NumberStyles.AllowLeadingSign | NumberStyles.AllowLeadingWhite | NumberStyles.AllowTrailingWhite, CultureInfo.InvariantCulture, out var r)) return r;
                    throw ConvErr(v, t);
                default: throw ConvErr(v, t);
            }
        }

        static decimal ToDecimal(object v, TType t)
        {
            try
            {
                switch (v)
                {
                    case decimal m: return m;
                    case long l: return l;
                    case int i: return i;
                    case short s: return s;
                    case byte b: return b;
                    case bool bo: return bo ? 1 : 0;
                    case double d: return (decimal)d;
                    case string str:
                        if (decimal.TryParse(str.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out var r)) return r;
                        throw ConvErr(v, t);
                    default: throw ConvErr(v, t);
                }
            }
            catch (OverflowException) { throw new SqlError(8115, "Arithmetic overflow error converting expression to data type " + t.Name + "."); }
        }

        static readonly string[] IsoFormats = {
            DateFormatText, "yyyy-MM-dd HH:mm:ss", "yyyy-MM-dd HH:mm", "yyyy-MM-dd", "yyyy-MM-ddTHH:mm:ss.FFFFFFF", "yyyy-MM-ddTHH:mm:ss",
            "yyyy-MM-ddTHH:mm", "yyyy-MM-dd HH:mm:ss.FFFFFFF", "yyyyMMdd", "yyyyMMdd HH:mm:ss", "yyyyMMdd HH:mm:ss.fff", "yyyyMMdd HH:mm",
            "yyyy/MM/dd", "yyyy/MM/dd HH:mm:ss", "yyyy/MM/dd HH:mm:ss.fff", "yyyy.MM.dd",
            "MMM d yyyy h:mmtt", "MMM d yyyy h:mm tt", "MMM d yyyy", "MMM d yyyy h:mm:ss:ffftt", "d MMM yyyy", "d MMM yyyy HH:mm:ss", "MMMM d, yyyy", "MMMM d yyyy" };
        static readonly string[] TimeParts = { "", " h:mm:ss tt", " h:mm tt", " H:mm:ss", " H:mm", " H:mm:ss.FFFFFFF", " h:mm:ss.FFFFFFF tt", " h:mmtt", " h:mm:sstt" };

        /// <summary>T-SQL's string to datetime: ISO forms, the session's DATEFORMAT order for a/b/c, then the usual culture strings.</summary>
        internal static DateTime ParseDate(string s, string order)
        {
            s = s.Trim();
            DateTime d;
            if (s.Length == 0) return new DateTime(1900, 1, 1);   // T-SQL: '' converts to 1900-01-01
            if (s.Length == 23 && DateTime.TryParseExact(s, DateFormatText, CultureInfo.InvariantCulture, DateTimeStyles.None, out d)) return d;
            var styles = DateTimeStyles.AllowWhiteSpaces;
            if (DateTime.TryParseExact(s, IsoFormats, CultureInfo.InvariantCulture, styles, out d)) return d;
            string dmy = order == "dmy" ? "d/M/yyyy" : order == "ymd" ? "yyyy/M/d" : "M/d/yyyy";
            foreach (var sep in new[] { "/", "-", "." })
                foreach (var tp in TimeParts)
                {
                    string f = dmy.Replace("/", sep) + tp;
                    if (DateTime.TryParseExact(s, f, CultureInfo.InvariantCulture, styles, out d)) return d;
                    if (DateTime.TryParseExact(s, f.Replace("yyyy", "yy"), CultureInfo.InvariantCulture, styles, out d)) return d;
                }
            if (DateTime.TryParse(s, CultureInfo.InvariantCulture, styles, out d)) return d;
            if (DateTime.TryParse(s, CultureInfo.CurrentCulture, styles, out d)) return d;
            throw new SqlError(241, "Conversion failed when converting date and/or time from character string.");
        }
    }
}
