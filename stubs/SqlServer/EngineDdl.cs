// SQL Server stand-in (not SQL Server): the T-SQL engine over SQLite, part 4 of 4 — DDL. Tables are SQLite tables whose
// declared SQL Server types live in the engine's catalog (__objects, __columns in each database file): IDENTITY becomes
// INTEGER PRIMARY KEY AUTOINCREMENT, text columns use the case-insensitive TSQL collation, ALTER TABLE rebuilds the table.
// Procedures are kept as their T-SQL text in __objects and interpreted on EXEC.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Microsoft.SqlServer.TransactSql.ScriptDom;

namespace SqlServerStandIn
{
    public sealed partial class Engine
    {
        /// <summary>Splits a SchemaObjectName into (lower-case attached database, schema, name).</summary>
        (string, string, string) ObjName(Sess st, SchemaObjectName so)
        {
            string db = NullIfEmpty(so.DatabaseIdentifier?.Value), schema = NullIfEmpty(so.SchemaIdentifier?.Value);
            if (schema == ".") schema = null;
            return (db == null ? st.DbL : Attach(st, db), schema ?? "dbo", so.BaseIdentifier.Value);
        }

        bool ObjectExists(Sess st, string dbl, string schema, string name) =>
            Scalar(st, "SELECT 1 FROM " + Q(dbl) + ".__objects WHERE sch = " + QS(schema) + " AND name = " + QS(name)) != null;

        /// <summary>A new, still empty table definition for CREATE TABLE / SELECT INTO (temporary when the name starts with #).</summary>
        TableInfo NewTable(Frame f, SchemaObjectName so)
        {
            var st = f.St;
            string name = so.BaseIdentifier.Value;
            if (name.StartsWith("#"))
            {
                if (st.Temp.ContainsKey(name)) throw new SqlError(2714, "There is already an object named '" + name + "' in the database.");
                return new TableInfo { Db = "temp", Name = name, Id = -(++st.TempSeq) };
            }
            var (dbl, schema, n) = ObjName(st, so);
            if (FindTable(st, dbl, schema, n) != null || ObjectExists(st, dbl, schema, n))
                throw new SqlError(2714, "There is already an object named '" + n + "' in the database.");
            return new TableInfo { Db = dbl, Schema = schema, Name = n };
        }

        void CreateTable(Frame f, CreateTableStatement ct)
        {
            if (ct.SelectStatement != null || ct.AsEdge || ct.AsNode || ct.AsFileTable || ct.Definition == null) throw Tr.NotSupportedPublic(ct);
            Implicit(f.St);
            var t = NewTable(f, ct.SchemaObjectName);
            AddColumns(f, t, ct.Definition, false);
            Atomic(f.St, () => CreatePhysical(f, t));
        }

        /// <summary>Creates the SQLite table and its catalog rows.</summary>
        void CreatePhysical(Frame f, TableInfo t)
        {
            var st = f.St;
            Raw(st, CreateSql(t, t.SqlName));
            if (t.Db == "temp")
            {
                st.Temp[t.Name] = t;
                if (f.InProc) f.Temps.Add(t);
            }
            else
            {
                using (var cmd = st.Conn.CreateCommand())
                {
                    cmd.CommandText = "INSERT INTO " + Q(t.Db) + ".__objects (sch, name, type, definition, created) VALUES (@s, @n, 'U', @d, @c)";
                    cmd.Parameters.AddWithValue("@s", t.Schema); cmd.Parameters.AddWithValue("@n", t.Name); cmd.Parameters.AddWithValue("@d", t.Uniques);
                    cmd.Parameters.AddWithValue("@c", DateTime.Now.ToString(DateFormatText, CultureInfo.InvariantCulture));
                    cmd.ExecuteNonQuery();
                }
                t.Id = Convert.ToInt32(Scalar(st, "SELECT last_insert_rowid()"));
                SaveColumns(st, t);
                Invalidate(st, t.Db);
            }
            var ic = t.IdentityCol;
            if (ic != null && ic.Seed != 1)
                Raw(st, "INSERT INTO " + Q(t.Db) + ".sqlite_sequence (name, seq) VALUES (" + QS(t.SqlName) + ", " + (ic.Seed - 1) + ")");
        }

        void SaveColumns(Sess st, TableInfo t)
        {
            Raw(st, "DELETE FROM " + Q(t.Db) + ".__columns WHERE tbl_id = " + t.Id);
            for (int i = 0; i < t.Cols.Count; i++)
            {
                var c = t.Cols[i];
                using (var cmd = st.Conn.CreateCommand())
                {
                    cmd.CommandText = "INSERT INTO " + Q(t.Db) + ".__columns (tbl_id, ord, name, type, nullable, ident, seed, pk, defsql, deftsql) VALUES (@t, @o, @n, @ty, @nu, @i, @s, @pk, @d, @dt)";
                    cmd.Parameters.AddWithValue("@t", t.Id); cmd.Parameters.AddWithValue("@o", i + 1); cmd.Parameters.AddWithValue("@n", c.Name);
                    cmd.Parameters.AddWithValue("@ty", c.Type.ToString()); cmd.Parameters.AddWithValue("@nu", c.Nullable ? 1 : 0); cmd.Parameters.AddWithValue("@i", c.Identity ? 1 : 0);
                    cmd.Parameters.AddWithValue("@s", c.Seed); cmd.Parameters.AddWithValue("@pk", c.Pk);
                    cmd.Parameters.AddWithValue("@d", (object)c.DefSql ?? DBNull.Value); cmd.Parameters.AddWithValue("@dt", (object)c.DefTsql ?? DBNull.Value);
                    cmd.ExecuteNonQuery();
                }
            }
            Raw(st, "UPDATE " + Q(t.Db) + ".__objects SET definition = " + QS(t.Uniques) + " WHERE id = " + t.Id);
        }

        /// <summary>The SQLite CREATE TABLE for a table definition.</summary>
        static string CreateSql(TableInfo t, string sqlName)
        {
            var idc = t.IdentityCol;
            var pks = t.Cols.Where(c => c.Pk > 0).OrderBy(c => c.Pk).ToList();
            var parts = new List<string>();
            foreach (var c in t.Cols)
            {
                string s = Q(c.Name) + " ";
                if (c == idc) s += "INTEGER PRIMARY KEY AUTOINCREMENT";
                else
                {
                    s += c.Type.SqliteDecl;
                    if (!c.Nullable) s += " NOT NULL";
                    if (c.DefSql != null) s += " DEFAULT (" + c.DefSql + ")";
                }
                parts.Add(s);
            }
            if (pks.Count > 0 && !(pks.Count == 1 && pks[0] == idc))
                parts.Add((idc != null ? "UNIQUE (" : "PRIMARY KEY (") + string.Join(", ", pks.Select(c => Q(c.Name))) + ")");
            foreach (var uq in t.Uniques.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
                parts.Add("UNIQUE (" + string.Join(", ", uq.Split(',').Select(Q)) + ")");
            return "CREATE TABLE " + Q(t.Db) + "." + Q(sqlName) + " (" + string.Join(", ", parts) + ")";
        }

        /// <summary>Adds a TableDefinition's columns and constraints; returns the columns whose existing rows stay NULL.</summary>
        List<ColInfo> AddColumns(Frame f, TableInfo t, TableDefinition def, bool alter)
        {
            var keepNull = new List<ColInfo>();
            foreach (var cd in def.ColumnDefinitions)
            {
                string name = cd.ColumnIdentifier.Value;
                if (t.Col(name) != null)
                    throw new SqlError(alter ? 2705 : 2705, "Column names in each table must be unique. Column name '" + name + "' in table '" + t.Name + "' is specified more than once.");
                if (cd.ComputedColumnExpression != null) throw Tr.NotSupportedPublic(cd);
                var c = new ColInfo { Name = name };
                if (cd.DataType == null)
                {
                    if (!name.Equals("timestamp", StringComparison.OrdinalIgnoreCase)) throw Tr.NotSupportedPublic(cd);
                    c.Type = TType.RowVersion;   // "timestamp" alone declares a rowversion column named timestamp
                }
                else c.Type = Tr.TypeOf(cd.DataType, 1);
                if (cd.IdentityOptions != null)
                {
                    c.Identity = true; c.Nullable = false;
                    if (cd.IdentityOptions.IdentitySeed != null) c.Seed = Convert.ToInt64(ConvertValue(EvalX(f, cd.IdentityOptions.IdentitySeed).Item1, TType.BigInt, f.St));
                    if (t.IdentityCol != null) throw new SqlError(2744, "Multiple identity columns specified for table '" + t.Name + "'. Only one identity column per table is allowed.");
                }
                foreach (var con in cd.Constraints)
                {
                    if (con is NullableConstraintDefinition n) c.Nullable = n.Nullable;
                    else if (con is UniqueConstraintDefinition u)
                    {
                        if (u.IsPrimaryKey) { SetPrimaryKey(t, new List<string>()); c.Pk = 1; c.Nullable = false; }
                        else t.Uniques += c.Name + ";";
                    }
                }
                if (c.Identity) c.Nullable = false;
                if (cd.DefaultConstraint != null) SetDefault(f, c, cd.DefaultConstraint.Expression);
                if (c.Type.IsRowVersion) c.DefSql = "__rowversion()";
                if (alter && c.Nullable && c.DefSql != null && !(cd.DefaultConstraint?.WithValues ?? false) && !c.Type.IsRowVersion) keepNull.Add(c);
                if (alter && !c.Nullable && c.DefSql == null && !c.Identity)
                    throw new SqlError(4901, "ALTER TABLE only allows columns to be added that can contain nulls, or have a DEFAULT definition specified, or the column being added is an identity or timestamp column, or alternatively if none of the previous conditions are satisfied the table must be empty to allow addition of this column. Column '" + c.Name + "' cannot be added to non-empty table '" + t.Name + "' because it does not satisfy these conditions.");
                t.Cols.Add(c);
            }
            foreach (var con in def.TableConstraints)
            {
                if (con is UniqueConstraintDefinition u)
                {
                    var names = u.Columns.Select(cw =>
                    {
                        string n = cw.Column.MultiPartIdentifier.Identifiers.Last().Value;
                        return (t.Col(n) ?? throw new SqlError(1911, "Column name '" + n + "' does not exist in the target table or view.")).Name;
                    }).ToList();
                    if (u.IsPrimaryKey) SetPrimaryKey(t, names);
                    else t.Uniques += string.Join(",", names) + ";";
                }
                else if (con is DefaultConstraintDefinition d && d.Column != null)
                {
                    var c = t.Col(d.Column.Value) ?? throw new SqlError(1752, "Column '" + d.Column.Value + "' in table '" + t.Name + "' is invalid for creating a default constraint.");
                    SetDefault(f, c, d.Expression);
                }
                // CHECK and FOREIGN KEY constraints are not enforced by the stand-in
            }
            return keepNull;
        }

        static void SetPrimaryKey(TableInfo t, List<string> names)
        {
            if (t.Cols.Any(c => c.Pk > 0)) throw new SqlError(8110, "Cannot add multiple PRIMARY KEY constraints to table '" + t.Name + "'.");
            for (int i = 0; i < names.Count; i++) { var c = t.Col(names[i]); c.Pk = i + 1; c.Nullable = false; }
        }

        void SetDefault(Frame f, ColInfo c, ScalarExpression e)
        {
            var tr = new Tr(this, f);
            var x = tr.Coerce(tr.X(e, null), c.Type, true);
            if (tr.Ps.Count > 0) throw new SqlError(128, "Variables are not allowed in DEFAULT definitions (column '" + c.Name + "').");
            c.DefSql = x.Sql; c.DefTsql = e is ParenthesisExpression ? Tr.Text(e) : "(" + Tr.Text(e) + ")";
        }

        TableInfo AlterTarget(Frame f, SchemaObjectName so)
        {
            var st = f.St;
            string name = so.BaseIdentifier.Value;
            TableInfo t;
            if (name.StartsWith("#")) st.Temp.TryGetValue(name, out t);
            else { var (dbl, schema, n) = ObjName(st, so); t = FindTable(st, dbl, schema, n); }
            if (t == null) throw new SqlError(4902, "Cannot find the object \"" + name + "\" because it does not exist or you do not have permissions.");
            Implicit(st);
            return t;
        }

        static TableInfo CloneTable(TableInfo t) =>
            new TableInfo { Id = t.Id, Db = t.Db, Schema = t.Schema, Name = t.Name, Uniques = t.Uniques, Cols = t.Cols.Select(c => c.Clone()).ToList() };

        void AlterAdd(Frame f, AlterTableAddTableElementStatement at)
        {
            var t = AlterTarget(f, at.SchemaObjectName);
            var nt = CloneTable(t);
            var keepNull = AddColumns(f, nt, at.Definition, true);
            Rebuild(f, t, nt, keepNull);
        }

        void AlterColumn(Frame f, AlterTableAlterColumnStatement ac)
        {
            var t = AlterTarget(f, ac.SchemaObjectName);
            var nt = CloneTable(t);
            var c = nt.Col(ac.ColumnIdentifier.Value) ?? throw new SqlError(4924, "ALTER TABLE ALTER COLUMN failed because column '" + ac.ColumnIdentifier.Value + "' does not exist in table '" + t.Name + "'.");
            if (ac.DataType != null) c.Type = Tr.TypeOf(ac.DataType, 1);
            if (ac.AlterTableAlterColumnOption == AlterTableAlterColumnOption.Null) c.Nullable = true;
            else if (ac.AlterTableAlterColumnOption == AlterTableAlterColumnOption.NotNull) c.Nullable = false;
            else if (ac.AlterTableAlterColumnOption == AlterTableAlterColumnOption.NoOptionDefined && ac.DataType != null) c.Nullable = c.Pk == 0 && !c.Identity;
            else if (ac.AlterTableAlterColumnOption != AlterTableAlterColumnOption.NoOptionDefined) return;
            Rebuild(f, t, nt, new List<ColInfo>());
        }

        void AlterDrop(Frame f, AlterTableDropTableElementStatement ad)
        {
            var t = AlterTarget(f, ad.SchemaObjectName);
            var nt = CloneTable(t);
            bool changed = false;
            foreach (var el in ad.AlterTableDropTableElements)
            {
                if (el.TableElementType == TableElementType.Column)
                {
                    var c = nt.Col(el.Name.Value);
                    if (c == null) { if (el.IsIfExists) continue; throw new SqlError(4924, "ALTER TABLE DROP COLUMN failed because column '" + el.Name.Value + "' does not exist in table '" + t.Name + "'."); }
                    nt.Cols.Remove(c);
                    nt.Uniques = string.Join(";", nt.Uniques.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries).Where(u => !u.Split(',').Contains(c.Name, StringComparer.OrdinalIgnoreCase))) + (nt.Uniques.Length > 0 ? ";" : "");
                    changed = true;
                }
                else if (el.TableElementType == TableElementType.Constraint && el.Name.Value.StartsWith("PK", StringComparison.OrdinalIgnoreCase))
                {
                    foreach (var c in nt.Cols) c.Pk = 0;
                    changed = true;
                }
                // other constraints (defaults, checks, foreign keys by name) are not tracked by name
            }
            if (changed) Rebuild(f, t, nt, new List<ColInfo>());
        }

        /// <summary>Recreates a table under its new definition and copies the rows (SQLite's ALTER TABLE is too limited).</summary>
        /// <summary>Runs several SQLite statements as one: all or nothing, inside or outside a transaction.</summary>
        void Atomic(Sess st, Action a)
        {
            Raw(st, "SAVEPOINT __stmt");
            try { a(); }
            catch (Exception)
            {
                try { Raw(st, "ROLLBACK TO __stmt"); Raw(st, "RELEASE __stmt"); } catch (Microsoft.Data.Sqlite.SqliteException) { }
                InvalidateAll(st);
                throw;
            }
            Raw(st, "RELEASE __stmt");
        }

        void Rebuild(Frame f, TableInfo old, TableInfo nt, List<ColInfo> keepNull) => Atomic(f.St, () => RebuildNow(f, old, nt, keepNull));

        void RebuildNow(Frame f, TableInfo old, TableInfo nt, List<ColInfo> keepNull)
        {
            var st = f.St;
            string tmp = "__rebuild_" + nt.SqlName;
            Raw(st, "DROP TABLE IF EXISTS " + Q(nt.Db) + "." + Q(tmp));
            Raw(st, CreateSql(nt, tmp));
            var common = nt.Cols.Where(c => old.Col(c.Name) != null).ToList();
            var cols = common.Concat(keepNull).ToList();
            if (cols.Count > 0)
                Raw(st, "INSERT INTO " + Q(nt.Db) + "." + Q(tmp) + " (" + string.Join(", ", cols.Select(c => Q(c.Name))) + ") SELECT "
                    + string.Join(", ", common.Select(c => Q(old.Col(c.Name).Name)).Concat(keepNull.Select(c => "NULL"))) + " FROM " + old.SqlRef);
            object seq = null;
            try { seq = Scalar(st, "SELECT seq FROM " + Q(nt.Db) + ".sqlite_sequence WHERE name = " + QS(old.SqlName)); } catch (Microsoft.Data.Sqlite.SqliteException) { }
            Raw(st, "DROP TABLE " + old.SqlRef);
            Raw(st, "ALTER TABLE " + Q(nt.Db) + "." + Q(tmp) + " RENAME TO " + Q(nt.SqlName));
            if (seq != null && nt.IdentityCol != null)
            {
                Raw(st, "DELETE FROM " + Q(nt.Db) + ".sqlite_sequence WHERE name = " + QS(nt.SqlName));
                Raw(st, "INSERT INTO " + Q(nt.Db) + ".sqlite_sequence (name, seq) VALUES (" + QS(nt.SqlName) + ", (SELECT max(" + Convert.ToInt64(seq) + ", ifnull(max(rowid), 0)) FROM " + nt.SqlRef + "))");
            }
            if (nt.Db == "temp") { st.Temp[nt.Name] = nt; int i = f.Temps.FindIndex(x => x.Name == nt.Name); if (i >= 0) f.Temps[i] = nt; }
            else { SaveColumns(st, nt); Invalidate(st, nt.Db); }
        }

        void DropTables(Frame f, DropTableStatement dt)
        {
            var st = f.St;
            Implicit(st);
            foreach (var so in dt.Objects)
            {
                string name = so.BaseIdentifier.Value;
                TableInfo t;
                if (name.StartsWith("#")) st.Temp.TryGetValue(name, out t);
                else { var (dbl, schema, n) = ObjName(st, so); t = FindTable(st, dbl, schema, n); }
                if (t == null)
                {
                    if (dt.IsIfExists) continue;
                    throw new SqlError(3701, "Cannot drop the table '" + string.Join(".", so.Identifiers.Select(i => i.Value)) + "', because it does not exist or you do not have permission.");
                }
                Raw(st, "DROP TABLE " + t.SqlRef);
                if (t.Db == "temp") { st.Temp.Remove(t.Name); f.Temps.RemoveAll(x => x.Name == t.Name); continue; }
                Raw(st, "DELETE FROM " + Q(t.Db) + ".__columns WHERE tbl_id = " + t.Id);
                Raw(st, "DELETE FROM " + Q(t.Db) + ".__objects WHERE id = " + t.Id);
                Invalidate(st, t.Db);
            }
        }

        void Truncate(Frame f, TruncateTableStatement tt)
        {
            var t = AlterTarget(f, tt.TableName);
            var st = f.St;
            Raw(st, "DELETE FROM " + t.SqlRef);
            var ic = t.IdentityCol;
            if (ic != null)
            {
                Raw(st, "DELETE FROM " + Q(t.Db) + ".sqlite_sequence WHERE name = " + QS(t.SqlName));
                if (ic.Seed != 1) Raw(st, "INSERT INTO " + Q(t.Db) + ".sqlite_sequence (name, seq) VALUES (" + QS(t.SqlName) + ", " + (ic.Seed - 1) + ")");
            }
        }

        void SaveProcedure(Frame f, ProcedureStatementBody pb)
        {
            var st = f.St;
            if (!(pb is CreateProcedureStatement || pb is AlterProcedureStatement || pb is CreateOrAlterProcedureStatement)) throw Tr.NotSupportedPublic(pb);
            if (pb.MethodSpecifier != null) throw Tr.NotSupportedPublic(pb);
            Implicit(st);
            var (dbl, schema, name) = ObjName(st, pb.ProcedureReference.Name);
            name = name.Trim();
            string text = f.Src.Substring(pb.StartOffset, pb.FragmentLength);
            var existing = Scalar(st, "SELECT type FROM " + Q(dbl) + ".__objects WHERE sch = " + QS(schema) + " AND name = " + QS(name)) as string;
            if (pb is CreateProcedureStatement && existing != null) throw new SqlError(2714, "There is already an object named '" + name + "' in the database.");
            if (pb is AlterProcedureStatement && existing != "P") throw new SqlError(208, "Invalid object name '" + name + "'.");
            if (existing != null && existing != "P") throw new SqlError(2714, "There is already an object named '" + name + "' in the database.");
            using (var cmd = st.Conn.CreateCommand())
            {
                cmd.CommandText = existing == null
                    ? "INSERT INTO " + Q(dbl) + ".__objects (sch, name, type, definition, created) VALUES (@s, @n, 'P', @d, @c)"
                    : "UPDATE " + Q(dbl) + ".__objects SET definition = @d WHERE sch = @s AND name = @n";
                cmd.Parameters.AddWithValue("@s", schema); cmd.Parameters.AddWithValue("@n", name); cmd.Parameters.AddWithValue("@d", text);
                cmd.Parameters.AddWithValue("@c", DateTime.Now.ToString(DateFormatText, CultureInfo.InvariantCulture));
                cmd.ExecuteNonQuery();
            }
            ParseProcedure(text);
        }

        void DropObjects(Frame f, IList<SchemaObjectName> objects, bool ifExists, string type, string what)
        {
            var st = f.St;
            Implicit(st);
            foreach (var so in objects)
            {
                var (dbl, schema, name) = ObjName(st, so);
                int n;
                using (var cmd = st.Conn.CreateCommand())
                {
                    cmd.CommandText = "DELETE FROM " + Q(dbl) + ".__objects WHERE type = @t AND sch = @s AND name = @n";
                    cmd.Parameters.AddWithValue("@t", type); cmd.Parameters.AddWithValue("@s", schema); cmd.Parameters.AddWithValue("@n", name.Trim());
                    n = cmd.ExecuteNonQuery();
                }
                if (n == 0 && !ifExists)
                    throw new SqlError(3701, "Cannot drop the " + what + " '" + string.Join(".", so.Identifiers.Select(i => i.Value)) + "', because it does not exist or you do not have permission.");
            }
        }

        /// <summary>CREATE/ALTER VIEW: the text is kept and the view is expanded as a derived table where it is used.</summary>
        void SaveView(Frame f, ViewStatementBody vb)
        {
            var st = f.St;
            Implicit(st);
            var (dbl, schema, name) = ObjName(st, vb.SchemaObjectName);
            string text = f.Src.Substring(vb.StartOffset, vb.FragmentLength);
            var existing = Scalar(st, "SELECT type FROM " + Q(dbl) + ".__objects WHERE sch = " + QS(schema) + " AND name = " + QS(name)) as string;
            if (FindTable(st, dbl, schema, name) != null || existing != null && (existing != "V" || vb is CreateViewStatement))
                throw new SqlError(2714, "There is already an object named '" + name + "' in the database.");
            if (vb is AlterViewStatement && existing == null) throw new SqlError(208, "Invalid object name '" + name + "'.");
            new Tr(this, f).Select(vb.SelectStatement.QueryExpression, null);   // checks that it translates
            using (var cmd = st.Conn.CreateCommand())
            {
                cmd.CommandText = existing == null
                    ? "INSERT INTO " + Q(dbl) + ".__objects (sch, name, type, definition, created) VALUES (@s, @n, 'V', @d, @c)"
                    : "UPDATE " + Q(dbl) + ".__objects SET definition = @d WHERE sch = @s AND name = @n";
                cmd.Parameters.AddWithValue("@s", schema); cmd.Parameters.AddWithValue("@n", name); cmd.Parameters.AddWithValue("@d", text);
                cmd.Parameters.AddWithValue("@c", DateTime.Now.ToString(DateFormatText, CultureInfo.InvariantCulture));
                cmd.ExecuteNonQuery();
            }
        }

        void CreateSchema(Frame f, CreateSchemaStatement cs)
        {
            var st = f.St;
            string name = cs.Name.Value;
            if (name.Equals("dbo", StringComparison.OrdinalIgnoreCase) || name.Equals("sys", StringComparison.OrdinalIgnoreCase) || ObjectExists(st, st.DbL, "", name))
                throw new SqlError(2714, "There is already an object named '" + name + "' in the database.");
            Raw(st, "INSERT INTO " + Q(st.DbL) + ".__objects (sch, name, type, created) VALUES ('', " + QS(name) + ", 'SC', " + QS(DateTime.Now.ToString(DateFormatText, CultureInfo.InvariantCulture)) + ")");
            if (cs.StatementList != null) ExecList(f, cs.StatementList.Statements);
        }
    }
}
