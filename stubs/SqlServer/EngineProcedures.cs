// SQL Server stand-in (not SQL Server): the T-SQL engine over SQLite, part 3 of 4 — batches and stored procedures:
// control flow (IF/ELSE, BEGIN/END, WHILE, RETURN, TRY/CATCH) and variables are interpreted here, each SELECT/INSERT/
// UPDATE/DELETE is translated (EngineTranslate.cs) and run by SQLite; EXEC binds named/positional arguments, defaults
// and OUTPUT parameters; RAISERROR, PRINT, transactions, SET options and USE are handled here too.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;
using Microsoft.SqlServer.TransactSql.ScriptDom;

namespace SqlServerStandIn
{
    internal sealed class Var { public TType Type; public object Value = DBNull.Value; public TableInfo Table; }

    /// <summary>A batch or procedure invocation: its variables and where its results go.</summary>
    internal sealed class Frame
    {
        public Sess St; public Outcome Out; public string Src, ProcName; public bool InProc; public int? Return;
        public Dictionary<string, Var> Vars = new Dictionary<string, Var>(StringComparer.OrdinalIgnoreCase);
        public List<TableInfo> Temps = new List<TableInfo>();   // dropped when the frame ends
        public Frame(Sess st, Outcome o) { St = st; Out = o; }
    }

    internal sealed class Arg { public string Name; public object Value = DBNull.Value; public TType Type = TType.Null; public bool Output, IsDefault; public object Result; public TType ResultType; public string Target; }

    internal enum Flow { Next, Break, Continue, Return }

    public sealed partial class Engine
    {
        readonly Dictionary<string, TSqlStatement> procCache = new Dictionary<string, TSqlStatement>(StringComparer.Ordinal);

        static string VarName(string n) => n.StartsWith("@") ? n : "@" + n;

        public Outcome ExecuteBatch(Session session, string sql, IList<Parameter> parameters)
        {
            var st = St(session);
            var o = new Outcome();
            var f = new Frame(st, o);
            Guard(f, () =>
            {
                if (parameters != null)
                    foreach (var p in parameters)
                    {
                        if (string.IsNullOrEmpty(p.Name)) continue;
                        var t = TType.Of(p.ClrType, p.Value);
                        f.Vars[VarName(p.Name)] = new Var { Type = t, Value = ConvertValue(p.Value, t, st) };
                    }
                RunText(f, sql);
            });
            if (parameters != null)
                foreach (var p in parameters)
                    if (p.IsOutput && !string.IsNullOrEmpty(p.Name) && f.Vars.TryGetValue(VarName(p.Name), out var v))
                        o.OutputParameters.Add(new Parameter { Name = p.Name, Value = v.Value, ClrType = v.Type.Clr, IsOutput = true });
            return o;
        }

        public Outcome ExecuteProcedure(Session session, string name, IList<Parameter> parameters)
        {
            var st = St(session);
            var o = new Outcome();
            var f = new Frame(st, o);
            var args = (parameters ?? new List<Parameter>()).Select(p => new Arg
            {
                Name = string.IsNullOrEmpty(p.Name) ? null : VarName(p.Name), Value = p.Value ?? DBNull.Value, Type = TType.Of(p.ClrType, p.Value), Output = p.IsOutput
            }).ToList();
            Guard(f, () =>
            {
                var parts = SplitName(name.Trim()).Select(x => x.Trim()).ToList();
                string proc = parts[parts.Count - 1], schema = parts.Count > 1 ? NullIfEmpty(parts[parts.Count - 2]) : null, db = parts.Count > 2 ? NullIfEmpty(parts[parts.Count - 3]) : null;
                o.ReturnStatus = CallProc(f, db, schema, proc, args);
            });
            if (o.ReturnStatus != null)
                foreach (var a in args)
                    if (a.Output)
                        o.OutputParameters.Add(new Parameter { Name = parameters[args.IndexOf(a)].Name, Value = a.Result ?? DBNull.Value, ClrType = (a.ResultType ?? a.Type).Clr, IsOutput = true });
            return o;
        }

        static string NullIfEmpty(string s) => string.IsNullOrEmpty(s) ? null : s;

        void Guard(Frame f, Action a)
        {
            var st = f.St;
            try { a(); }
            catch (SqlError e) { Fail(f, e); }
            catch (SqliteException e) { Fail(f, MapError(st, e)); }
            catch (Exception e) when (!(e is OutOfMemoryException))
            {
                Fail(f, new SqlError(50000, "SQL Server stand-in internal error: " + e.GetType().Name + ": " + e.Message));
            }
            finally { EndFrame(f); }
        }

        void Fail(Frame f, SqlError e)
        {
            var st = f.St;
            f.Out.Items.Add(e);
            st.Error = e.Number;
            SyncTran(st);
            if (st.XactAbort && st.S.TranCount > 0) { try { Rollback(st, null); } catch (Exception) { } }
        }

        void EndFrame(Frame f)
        {
            foreach (var t in f.Temps)
            {
                try { Raw(f.St, "DROP TABLE IF EXISTS " + t.SqlRef); } catch (SqliteException) { }
                f.St.Temp.Remove(t.Name);
            }
            f.Temps.Clear();
        }

        internal static TSqlScript Parse(string sql)
        {
            var parser = new TSql160Parser(true);
            var frag = parser.Parse(new StringReader(sql), out IList<ParseError> errs);
            if (errs.Count > 0) throw new SqlError(102, errs[0].Message + " (line " + errs[0].Line + ")", 15);
            return (TSqlScript)frag;
        }

        void RunText(Frame f, string sql)
        {
            var script = Parse(sql);
            f.Src = sql;
            for (int i = 0; i < script.Batches.Count; i++)
            {
                if (i > 0) f.Vars.Clear();   // variables live for one batch (GO separates batches)
                ExecList(f, script.Batches[i].Statements);
            }
        }

        Flow ExecList(Frame f, IList<TSqlStatement> list)
        {
            if (list == null) return Flow.Next;
            foreach (var s in list)
            {
                var fl = Exec(f, s);
                if (fl != Flow.Next) return fl;
            }
            return Flow.Next;
        }

        void Implicit(Sess st) { if (st.S.ImplicitTransactions && st.S.TranCount == 0) Begin(st); }

        void Count(Frame f, int n) { f.St.RowCount = n; f.St.Error = 0; if (!f.St.NoCount) f.Out.Items.Add(n); }

        /// <summary>Evaluates an expression outside a query (SET, DECLARE, RETURN, EXEC arguments).</summary>
        internal Tuple<object, TType> EvalX(Frame f, ScalarExpression e)
        {
            if (e is VariableReference vr && f.Vars.TryGetValue(vr.Name, out var v) && v.Table == null) return Tuple.Create(v.Value, v.Type);
            var tr = new Tr(this, f);
            var x = tr.X(e, null);
            if (x.IsLit) return Tuple.Create(x.Lit ?? DBNull.Value, x.Type);
            var rs = Query(f.St, "SELECT " + x.Sql, tr.Ps, new List<OutCol> { new OutCol { Name = "", Type = x.Type } });
            return Tuple.Create(rs.Rows[0][0], x.Type.Kind == K.Null ? TType.Of(rs.Columns[0].ClrType, rs.Rows[0][0]) : x.Type);
        }

        bool EvalCond(Frame f, BooleanExpression b)
        {
            var tr = new Tr(this, f);
            string sql = "SELECT CASE WHEN " + tr.B(b, null) + " THEN 1 ELSE 0 END";
            f.St.UdfError = null;
            try { using (var cmd = Cmd(f.St, sql, tr.Ps)) return Convert.ToInt64(cmd.ExecuteScalar()) == 1; }
            catch (SqliteException e) { throw MapError(f.St, e); }
        }

        Var GetVar(Frame f, string name)
        {
            if (!f.Vars.TryGetValue(name, out var v) || v.Table != null) throw new SqlError(137, "Must declare the scalar variable \"" + name + "\".");
            return v;
        }

        /// <summary>Runs one statement; @@ERROR is 0 after a statement that completes (RAISERROR sets its own).</summary>
        Flow Exec(Frame f, TSqlStatement s)
        {
            var fl = ExecStatement(f, s);
            if (!(s is RaiseErrorStatement || s is BeginEndBlockStatement || s is TryCatchStatement || s is IfStatement || s is WhileStatement || s is ExecuteStatement)) f.St.Error = 0;
            return fl;
        }

        bool Test(Frame f, BooleanExpression b)
        {
            bool r = EvalCond(f, b);
            f.St.Error = 0;
            return r;
        }

        Flow ExecStatement(Frame f, TSqlStatement s)
        {
            var st = f.St;
            switch (s)
            {
                case BeginEndBlockStatement b: return ExecList(f, b.StatementList.Statements);
                case IfStatement i:
                    if (Test(f, i.Predicate)) return Exec(f, i.ThenStatement);
                    return i.ElseStatement != null ? Exec(f, i.ElseStatement) : Flow.Next;
                case WhileStatement w:
                    while (Test(f, w.Predicate))
                    {
                        var fl = Exec(f, w.Statement);
                        if (fl == Flow.Break) break;
                        if (fl == Flow.Return) return fl;
                    }
                    return Flow.Next;
                case BreakStatement _: return Flow.Break;
                case ContinueStatement _: return Flow.Continue;
                case ReturnStatement r:
                    if (r.Expression != null) f.Return = (int)ConvertValue(EvalX(f, r.Expression).Item1, TType.Int, st);
                    return Flow.Return;
                case DeclareVariableStatement d:
                    foreach (var decl in d.Declarations)
                    {
                        var t = Tr.TypeOf(decl.DataType, 1);
                        object val = decl.Value != null ? ConvertValue(EvalX(f, decl.Value).Item1, t, st, true) : DBNull.Value;
                        f.Vars[decl.VariableName.Value] = new Var { Type = t, Value = val };
                    }
                    return Flow.Next;
                case DeclareTableVariableStatement dt:
                    {
                        string vname = dt.Body.VariableName.Value;
                        var t = new TableInfo { Db = "temp", Name = "@tv" + (++st.TempSeq) + "_" + vname.TrimStart('@'), Id = -st.TempSeq };
                        AddColumns(f, t, dt.Body.Definition, false);
                        Raw(st, CreateSql(t, t.Name));
                        f.Temps.Add(t);
                        f.Vars[vname] = new Var { Table = t, Type = TType.Null };
                        return Flow.Next;
                    }
                case SetVariableStatement sv:
                    {
                        if (sv.CursorDefinition != null || sv.FunctionCallExists) throw Tr.NotSupportedPublic(sv);
                        var v = GetVar(f, sv.Variable.Name);
                        var tr = new Tr(this, f);
                        var x = tr.X(sv.Expression, null);
                        if (sv.AssignmentKind != AssignmentKind.Equals) x = tr.Compound(sv.AssignmentKind, tr.X(sv.Variable, null), x);
                        object val = x.IsLit ? x.Lit ?? DBNull.Value : Query(st, "SELECT " + x.Sql, tr.Ps, new List<OutCol> { new OutCol { Name = "", Type = x.Type } }).Rows[0][0];
                        v.Value = ConvertValue(val, v.Type, st, true);
                        st.RowCount = 1; st.Error = 0;
                        return Flow.Next;
                    }
                case SelectStatement sel: Select(f, sel); return Flow.Next;
                case InsertStatement ins: Insert(f, ins.InsertSpecification, ins.WithCtesAndXmlNamespaces); return Flow.Next;
                case UpdateStatement up: Update(f, up.UpdateSpecification, up.WithCtesAndXmlNamespaces); return Flow.Next;
                case DeleteStatement del: Delete(f, del.DeleteSpecification, del.WithCtesAndXmlNamespaces); return Flow.Next;
                case ExecuteStatement ex: Execute(f, ex.ExecuteSpecification, f.Out); return Flow.Next;
                case PrintStatement p:
                    f.Out.Items.Add(new SqlError(0, ToStr(ConvertValue(EvalX(f, p.Expression).Item1, TType.String, st, false, true) is string pv ? pv : ""), 0));
                    return Flow.Next;
                case RaiseErrorStatement re: RaiseError(f, re); return Flow.Next;
                case ThrowStatement th:
                    {
                        if (th.ErrorNumber == null)
                        {
                            if (st.Caught == null) throw new SqlError(10704, "To rethrow an error, a THROW statement must be used inside a CATCH block.");
                            throw st.Caught;
                        }
                        int num = (int)ConvertValue(EvalX(f, th.ErrorNumber).Item1, TType.Int, st);
                        string msg = ToStr(EvalX(f, th.Message).Item1);
                        int state = (int)ConvertValue(EvalX(f, th.State).Item1, TType.Int, st);
                        throw new SqlError(num, msg, 16) { State = (byte)state };
                    }
                case TryCatchStatement tc:
                    {
                        SqlError caught = null; Flow fl;
                        st.TryDepth++;
                        try { fl = ExecList(f, tc.TryStatements.Statements); }
                        catch (SqlError e) { caught = e; fl = Flow.Next; }
                        catch (SqliteException e) { caught = MapError(st, e); fl = Flow.Next; }
                        finally { st.TryDepth--; }
                        if (caught == null) return fl;
                        SyncTran(st);
                        var prev = st.Caught; st.Caught = caught; st.Error = caught.Number;
                        try { return ExecList(f, tc.CatchStatements.Statements); }
                        finally { st.Caught = prev; }
                    }
                case BeginTransactionStatement _: Begin(st); return Flow.Next;
                case CommitTransactionStatement _: Commit(st); return Flow.Next;
                case RollbackTransactionStatement rb: Rollback(st, rb.Name?.Value); ForgetRolledBackTemps(st); return Flow.Next;
                case SaveTransactionStatement sp: Save(st, sp.Name.Value); return Flow.Next;
                case UseStatement u: Use(f, u.DatabaseName.Value); return Flow.Next;
                case CreateDatabaseStatement cd: CreateDatabase(f, cd.DatabaseName.Value); return Flow.Next;
                case DropDatabaseStatement dd:
                    foreach (var db in dd.Databases) DropDatabase(f, db.Value, dd.IsIfExists);
                    return Flow.Next;
                case CreateTableStatement ct: CreateTable(f, ct); return Flow.Next;
                case AlterTableAddTableElementStatement at: AlterAdd(f, at); return Flow.Next;
                case AlterTableAlterColumnStatement ac: AlterColumn(f, ac); return Flow.Next;
                case AlterTableDropTableElementStatement ad: AlterDrop(f, ad); return Flow.Next;
                case AlterTableStatement _: return Flow.Next;   // CHECK/NOCHECK CONSTRAINT and the like: nothing to keep
                case DropTableStatement dt: DropTables(f, dt); return Flow.Next;
                case TruncateTableStatement tt: Truncate(f, tt); return Flow.Next;
                case CreateIndexStatement _: case DropIndexStatement _: return Flow.Next;   // indexes only speed SQL Server up
                case ProcedureStatementBody pb: SaveProcedure(f, pb); return Flow.Next;
                case DropProcedureStatement dp: DropObjects(f, dp.Objects, dp.IsIfExists, "P", "procedure"); return Flow.Next;
                case CreateSchemaStatement cs: CreateSchema(f, cs); return Flow.Next;
                case DeclareCursorStatement _: case CursorStatement _: return CursorStatement(f, s);
                case ViewStatementBody vb: SaveView(f, vb); return Flow.Next;
                case DropViewStatement dv: DropObjects(f, dv.Objects, dv.IsIfExists, "V", "view"); return Flow.Next;
                case PredicateSetStatement ps:
                    if ((ps.Options & SetOptions.NoCount) != 0) st.NoCount = ps.IsOn;
                    if ((ps.Options & SetOptions.ImplicitTransactions) != 0) st.S.ImplicitTransactions = ps.IsOn;
                    if ((ps.Options & SetOptions.XactAbort) != 0) st.XactAbort = ps.IsOn;
                    return Flow.Next;
                case SetCommandStatement sc:
                    foreach (var c in sc.Commands)
                        if (c is GeneralSetCommand g && g.CommandType == GeneralSetCommandType.DateFormat)
                        {
                            string fmt = (g.Parameter is StringLiteral sl ? sl.Value : Tr.Text(g.Parameter)).Trim().ToLowerInvariant();
                            st.DateFormat = fmt == "dmy" || fmt == "ydm" ? "dmy" : fmt == "ymd" ? "ymd" : "mdy";
                        }
                    return Flow.Next;
                case SetRowCountStatement rc:
                    if (Convert.ToInt64(EvalX(f, rc.NumberRows).Item1) != 0) throw Tr.NotSupportedPublic(rc);
                    return Flow.Next;
                case SetOnOffStatement _: case SetTextSizeStatement _: case SetTransactionIsolationLevelStatement _:
                case SetErrorLevelStatement _:
                    return Flow.Next;   // session options that change nothing here
                case GrantStatement _: case DenyStatement _: case RevokeStatement _: case CreateUserStatement _: case CreateLoginStatement _:
                case AlterAuthorizationStatement _: case CreateRoleStatement _:
                    return Flow.Next;   // the stand-in has one login and no permissions to keep
            }
            throw Tr.NotSupportedPublic(s);
        }

        void ForgetRolledBackTemps(Sess st)
        {
            if (st.Temp.Count == 0) return;
            foreach (var t in st.Temp.Values.ToList())
                if (Scalar(st, "SELECT 1 FROM temp.sqlite_master WHERE type = 'table' AND name = " + QS(t.Name)) == null) st.Temp.Remove(t.Name);
        }

        // ---------------------------------------------------------------- DML

        void Select(Frame f, SelectStatement sel)
        {
            var st = f.St;
            if (sel.QueryExpression is QuerySpecification qs0 && qs0.FromClause != null || !(sel.QueryExpression is QuerySpecification)) Implicit(st);
            var tr = new Tr(this, f);
            tr.AddCtes(sel.WithCtesAndXmlNamespaces, null);
            var q = tr.Select(sel.QueryExpression, null);
            string sql = tr.CtePrefix() + q.Sql;
            if (sel.Into != null) { SelectInto(f, sel.Into, q, sql, tr.Ps); return; }
            var rs = Query(st, sql, tr.Ps, q.Cols);
            st.Error = 0;
            if (q.Cols.Any(c => c.Var != null))
            {
                if (rs.Rows.Count > 0)
                {
                    var last = rs.Rows[rs.Rows.Count - 1];
                    for (int i = 0; i < q.Cols.Count; i++)
                        if (q.Cols[i].Var != null) { var v = GetVar(f, q.Cols[i].Var.Name); v.Value = ConvertValue(last[i], v.Type, st, true); }
                }
                st.RowCount = rs.Rows.Count;
                return;
            }
            f.Out.Items.Add(rs);
            st.RowCount = rs.Rows.Count;
        }

        void SelectInto(Frame f, SchemaObjectName into, Query q, string sql, List<object> ps)
        {
            var st = f.St;
            Implicit(st);
            var t = NewTable(f, into);
            foreach (var c in q.Cols)
            {
                string n = c.Name == "" ? throw new SqlError(1038, "An object or column name is missing or empty. For SELECT INTO statements, verify each column has a name.") : c.Name;
                var type = c.Type.Kind == K.Null ? TType.Int : c.Type;
                t.Cols.Add(new ColInfo { Name = n, Type = type });
            }
            int n2 = 0;
            Atomic(st, () =>
            {
                CreatePhysical(f, t);
                n2 = NonQuery(st, "INSERT INTO " + t.SqlRef + " (" + string.Join(", ", t.Cols.Select(c => Q(c.Name))) + ") " + sql, ps);
            });
            Count(f, n2);
        }

        TableInfo Target(Frame f, Tr tr, TableReference target, out Source src)
        {
            string sql;
            switch (target)
            {
                case NamedTableReference n: src = tr.Named(n.SchemaObject, n.Alias?.Value, out sql); break;
                case VariableTableReference vt:
                    {
                        var t = tr.TableVariable(vt.Variable.Name);
                        src = new Source { Alias = vt.Alias?.Value ?? vt.Variable.Name, HasAlias = true, Table = vt.Variable.Name, Info = t, Cols = t.Cols.Select(c => new OutCol { Name = c.Name, Type = c.Type }).ToList() };
                        break;
                    }
                default: throw Tr.NotSupportedPublic(target);
            }
            if (src.Info == null) throw new SqlError(4406, "Update or insert of view or function '" + src.Table + "' failed because it contains a derived or constant field.");
            return src.Info;
        }

        void Insert(Frame f, InsertSpecification ins, WithCtesAndXmlNamespaces ctes)
        {
            var st = f.St;
            if (ins.OutputClause != null || ins.OutputIntoClause != null || ins.TopRowFilter != null) throw Tr.NotSupportedPublic(ins);
            Implicit(st);
            var tr = new Tr(this, f);
            tr.AddCtes(ctes, null);
            var t = Target(f, tr, ins.Target, out _);
            var cols = ins.Columns.Count > 0
                ? ins.Columns.Select(c => { string n = c.MultiPartIdentifier.Identifiers.Last().Value; return t.Col(n) ?? throw new SqlError(207, "Invalid column name '" + n + "'."); }).ToList()
                : t.Cols.Where(c => !c.Identity && !c.Type.IsRowVersion).ToList();
            string head = "INSERT INTO " + t.SqlRef + " (" + string.Join(", ", cols.Select(c => Q(c.Name))) + ") ";
            string sql;
            switch (ins.InsertSource)
            {
                case ValuesInsertSource v:
                    if (v.IsDefaultValues) { sql = "INSERT INTO " + t.SqlRef + " DEFAULT VALUES"; break; }
                    sql = head + "VALUES " + string.Join(", ", v.RowValues.Select(rv =>
                    {
                        if (rv.ColumnValues.Count > cols.Count) throw new SqlError(110, "There are fewer columns in the INSERT statement than values specified in the VALUES clause. The number of values in the VALUES clause must match the number of columns specified in the INSERT statement.");
                        if (rv.ColumnValues.Count < cols.Count) throw new SqlError(109, "There are more columns in the INSERT statement than values specified in the VALUES clause. The number of values in the VALUES clause must match the number of columns specified in the INSERT statement.");
                        return "(" + string.Join(", ", rv.ColumnValues.Select((e, i) => e is DefaultLiteral ? cols[i].DefSql ?? "NULL" : tr.Coerce(tr.X(e, null), cols[i].Type, true).Sql)) + ")";
                    }));
                    break;
                case SelectInsertSource s:
                    {
                        var q = tr.Select(s.Select, null, cols.Select(c => c.Type).ToList());
                        if (q.Cols.Count != cols.Count) throw new SqlError(120, "The select list for the INSERT statement contains " + (q.Cols.Count < cols.Count ? "fewer" : "more") + " items than the insert list. The number of SELECT values must match the number of INSERT columns.");
                        sql = head + q.Sql;
                        break;
                    }
                case ExecuteInsertSource es:
                    {
                        var sub = new Outcome();
                        Execute(f, es.Execute, sub);
                        int total = 0;
                        foreach (var item in sub.Items)
                        {
                            if (item is SqlError) f.Out.Items.Add(item);
                            if (!(item is ResultSet rs)) continue;
                            foreach (var row in rs.Rows)
                            {
                                if (row.Length != cols.Count) throw new SqlError(213, "Column name or number of supplied values does not match table definition.");
                                var ps = row.Select((x, i) => ToStorage(ConvertValue(x, cols[i].Type, st))).ToList();
                                total += NonQuery(st, head + "VALUES (" + string.Join(", ", ps.Select((x, i) => "@p" + i)) + ")", ps);
                            }
                        }
                        AfterInsert(f, t, total);
                        return;
                    }
                default: throw Tr.NotSupportedPublic(ins.InsertSource);
            }
            int n = NonQuery(st, tr.CtePrefix() + sql, tr.Ps);
            AfterInsert(f, t, n);
        }

        void AfterInsert(Frame f, TableInfo t, int n)
        {
            if (n > 0 && t.IdentityCol != null) f.St.Identity = Scalar(f.St, "SELECT last_insert_rowid()");
            Count(f, n);
        }

        /// <summary>The source in FROM that an UPDATE/DELETE target names (its alias, or its table name when it has none).</summary>
        static Source TargetInFrom(Scope sc, TableReference target)
        {
            if (!(target is NamedTableReference n) || n.SchemaObject.DatabaseIdentifier != null) return null;
            string name = n.SchemaObject.BaseIdentifier.Value;
            return sc.Sources.FirstOrDefault(s => s.HasAlias && string.Equals(s.Alias, name, StringComparison.OrdinalIgnoreCase))
                ?? sc.Sources.FirstOrDefault(s => !s.HasAlias && string.Equals(s.Table, name, StringComparison.OrdinalIgnoreCase));
        }

        void Update(Frame f, UpdateSpecification u, WithCtesAndXmlNamespaces ctes)
        {
            var st = f.St;
            if (u.TopRowFilter != null || u.OutputClause != null || u.OutputIntoClause != null) throw Tr.NotSupportedPublic(u);
            Implicit(st);
            var tr = new Tr(this, f);
            tr.AddCtes(ctes, null);
            var sc = new Scope();
            var froms = new List<string>();
            if (u.FromClause != null) foreach (var r in u.FromClause.TableReferences) froms.Add(tr.From(r, sc));
            var inFrom = u.FromClause != null ? TargetInFrom(sc, u.Target) : null;
            TableInfo t; string alias; string join = null;
            if (inFrom != null && inFrom.Info != null) { t = inFrom.Info; alias = "__upd"; join = Q(alias) + ".rowid = " + Q(inFrom.Alias) + ".rowid"; }
            else
            {
                t = Target(f, tr, u.Target, out var src);
                alias = src.Alias;
                sc.Sources.Insert(0, src);
            }
            var sets = new List<string>();
            var assigned = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (var clause in u.SetClauses)
            {
                if (!(clause is AssignmentSetClause a) || a.Column == null || a.Variable != null) throw Tr.NotSupportedPublic(clause);
                string cn = a.Column.MultiPartIdentifier.Identifiers.Last().Value;
                var col = t.Col(cn) ?? throw new SqlError(207, "Invalid column name '" + cn + "'.");
                if (col.Identity) throw new SqlError(8102, "Cannot update identity column '" + col.Name + "'.");
                Expr val = a.NewValue is DefaultLiteral ? new Expr(col.DefSql ?? "NULL", col.Type) : tr.X(a.NewValue, sc);
                if (a.AssignmentKind != AssignmentKind.Equals) val = tr.Compound(a.AssignmentKind, new Expr(Q(inFrom != null && inFrom.Info != null ? inFrom.Alias : alias) + "." + Q(col.Name), col.Type), val);
                sets.Add(Q(col.Name) + " = " + tr.Coerce(val, col.Type, true).Sql);
                assigned.Add(col.Name);
            }
            // LastUpdate stands in for the update triggers of the real schema (they set LastUpdate = GETDATE() on every
            // UPDATE): a table with a datetime column named LastUpdate gets it set unless the UPDATE sets it itself.
            var lu = t.Col("LastUpdate");
            if (lu != null && lu.Type.Kind == K.DateTime && !assigned.Contains(lu.Name)) sets.Add(Q(lu.Name) + " = getdate()");
            foreach (var rv in t.Cols.Where(c => c.Type.IsRowVersion)) sets.Add(Q(rv.Name) + " = __rowversion()");
            var conds = new List<string>();
            if (join != null) conds.Add(join);
            if (u.WhereClause != null)
            {
                if (u.WhereClause.SearchCondition == null) throw Tr.NotSupportedPublic(u.WhereClause);
                conds.Add(tr.B(u.WhereClause.SearchCondition, sc));
            }
            string sql = tr.CtePrefix() + "UPDATE " + t.SqlRef + " AS " + Q(alias) + " SET " + string.Join(", ", sets)
                + (froms.Count > 0 ? " FROM " + string.Join(", ", froms) : "") + (conds.Count > 0 ? " WHERE " + string.Join(" AND ", conds) : "");
            Count(f, NonQuery(st, sql, tr.Ps));
        }

        void Delete(Frame f, DeleteSpecification d, WithCtesAndXmlNamespaces ctes)
        {
            var st = f.St;
            if (d.TopRowFilter != null || d.OutputClause != null || d.OutputIntoClause != null) throw Tr.NotSupportedPublic(d);
            Implicit(st);
            var tr = new Tr(this, f);
            tr.AddCtes(ctes, null);
            var sc = new Scope();
            string sql;
            if (d.FromClause == null)
            {
                var t = Target(f, tr, d.Target, out var src);
                sc.Sources.Add(src);
                sql = "DELETE FROM " + t.SqlRef + " AS " + Q(src.Alias) + (d.WhereClause != null ? " WHERE " + tr.B(d.WhereClause.SearchCondition, sc) : "");
            }
            else
            {
                var froms = d.FromClause.TableReferences.Select(r => tr.From(r, sc)).ToList();
                var inFrom = TargetInFrom(sc, d.Target);
                if (inFrom == null || inFrom.Info == null)
                {
                    Target(f, tr, d.Target, out inFrom);
                    froms.Insert(0, inFrom.Info.SqlRef + " AS " + Q(inFrom.Alias));
                    sc.Sources.Insert(0, inFrom);
                }
                sql = "DELETE FROM " + inFrom.Info.SqlRef + " WHERE rowid IN (SELECT " + Q(inFrom.Alias) + ".rowid FROM " + string.Join(", ", froms)
                    + (d.WhereClause != null ? " WHERE " + tr.B(d.WhereClause.SearchCondition, sc) : "") + ")";
            }
            Count(f, NonQuery(st, tr.CtePrefix() + sql, tr.Ps));
        }

        // ---------------------------------------------------------------- EXEC, procedures

        void Execute(Frame f, ExecuteSpecification es, Outcome into)
        {
            var st = f.St;
            if (es.LinkedServer != null || es.ExecuteContext != null) throw Tr.NotSupportedPublic(es);
            switch (es.ExecutableEntity)
            {
                case ExecutableStringList sl:
                    {
                        if (sl.Parameters.Count > 0) throw Tr.NotSupportedPublic(sl);
                        string text = string.Concat(sl.Strings.Select(x => ToStr(ConvertValue(EvalX(f, x).Item1, TType.String, st))));
                        var nf = new Frame(st, into);
                        try { RunText(nf, text); } finally { EndFrame(nf); }
                        return;
                    }
                case ExecutableProcedureReference pr:
                    {
                        string db = null, schema = null, name;
                        if (pr.ProcedureReference.ProcedureVariable != null)
                        {
                            var parts = SplitName(ToStr(GetVar(f, pr.ProcedureReference.ProcedureVariable.Name).Value));
                            name = parts[parts.Count - 1]; schema = parts.Count > 1 ? NullIfEmpty(parts[parts.Count - 2]) : null; db = parts.Count > 2 ? NullIfEmpty(parts[parts.Count - 3]) : null;
                        }
                        else
                        {
                            var so = pr.ProcedureReference.ProcedureReference.Name;
                            name = so.BaseIdentifier.Value; schema = NullIfEmpty(so.SchemaIdentifier?.Value); db = NullIfEmpty(so.DatabaseIdentifier?.Value);
                            if (schema == ".") schema = null;
                        }
                        var args = new List<Arg>();
                        foreach (var p in pr.Parameters)
                        {
                            var a = new Arg { Name = p.Variable?.Name, Output = p.IsOutput };
                            if (p.ParameterValue is DefaultLiteral) a.IsDefault = true;
                            else if (p.ParameterValue is ColumnReferenceExpression cr && cr.MultiPartIdentifier?.Count == 1) { a.Value = cr.MultiPartIdentifier.Identifiers[0].Value; a.Type = TType.String; }
                            else { var ev = EvalX(f, p.ParameterValue); a.Value = ev.Item1; a.Type = ev.Item2; }
                            if (p.IsOutput && p.ParameterValue is VariableReference vr) a.Target = vr.Name;
                            args.Add(a);
                        }
                        var cf = into == f.Out ? f : new Frame(st, into) { Vars = f.Vars, InProc = f.InProc, ProcName = f.ProcName, Src = f.Src };
                        int rc = CallProc(cf, db, schema, name, args);
                        foreach (var a in args)
                            if (a.Target != null && a.ResultType != null) { var v = GetVar(f, a.Target); v.Value = ConvertValue(a.Result, v.Type, st, true); }
                        if (es.Variable != null) GetVar(f, es.Variable.Name).Value = ConvertValue(rc, GetVar(f, es.Variable.Name).Type, st);
                        return;
                    }
            }
            throw Tr.NotSupportedPublic(es);
        }

        ProcedureStatementBody ParseProcedure(string definition) => ParseStored<ProcedureStatementBody>(definition);

        /// <summary>The parsed statement of a stored procedure or view text (cached by text).</summary>
        T ParseStored<T>(string definition) where T : TSqlStatement
        {
            lock (gate) if (procCache.TryGetValue(definition, out var p) && p is T tp) return tp;
            var script = Parse(definition);
            var body = script.Batches.SelectMany(b => b.Statements).OfType<T>().FirstOrDefault()
                ?? throw new SqlError(50000, "Stored object text is not a " + typeof(T).Name + ".");
            lock (gate) procCache[definition] = body;
            return body;
        }

        /// <summary>A view's definition, or null when there is no such view.</summary>
        internal ViewStatementBody ViewBody(Sess st, string dbl, string schema, string name)
        {
            string def;
            using (var cmd = st.Conn.CreateCommand())
            {
                cmd.CommandText = "SELECT definition FROM " + Q(dbl) + ".__objects WHERE type = 'V' AND sch = @s AND name = @n";
                cmd.Parameters.AddWithValue("@s", schema); cmd.Parameters.AddWithValue("@n", name);
                def = cmd.ExecuteScalar() as string;
            }
            return def == null ? null : ParseStored<ViewStatementBody>(def);
        }

        // ---------------------------------------------------------------- cursors (rows are read when the cursor is opened)

        Flow CursorStatement(Frame f, TSqlStatement s)
        {
            var st = f.St;
            if (s is DeclareCursorStatement dc)
            {
                st.Cursors[dc.Name.Value] = new Cursor { Select = dc.CursorDefinition.Select };
                return Flow.Next;
            }
            var cs = (CursorStatement)s;
            string name = cs.Cursor.Name.Value;
            if (cs.Cursor.Name.ValueExpression is VariableReference) throw Tr.NotSupportedPublic(s);
            if (!st.Cursors.TryGetValue(name, out var c)) throw new SqlError(16916, "A cursor with the name '" + name + "' does not exist.");
            switch (s)
            {
                case OpenCursorStatement _:
                    {
                        if (c.Rows != null) throw new SqlError(16905, "The cursor is already open.");
                        var tr = new Tr(this, f);
                        tr.AddCtes(c.Select.WithCtesAndXmlNamespaces, null);
                        var q = tr.Select(c.Select.QueryExpression, null);
                        c.Rows = Query(st, tr.CtePrefix() + q.Sql, tr.Ps, q.Cols);
                        c.Pos = -1;
                        break;
                    }
                case FetchCursorStatement fc:
                    {
                        if (c.Rows == null) throw new SqlError(16917, "Cursor is not open.");
                        int n = c.Rows.Rows.Count, pos = c.Pos;
                        var o = fc.FetchType?.Orientation ?? FetchOrientation.Next;
                        int off = fc.FetchType?.RowOffset != null ? (int)ConvertValue(EvalX(f, fc.FetchType.RowOffset).Item1, TType.Int, st) : 0;
                        switch (o)
                        {
                            case FetchOrientation.First: pos = 0; break;
                            case FetchOrientation.Last: pos = n - 1; break;
                            case FetchOrientation.Prior: pos = Math.Max(-1, pos - 1); break;
                            case FetchOrientation.Absolute: pos = off > 0 ? off - 1 : n + off; break;
                            case FetchOrientation.Relative: pos += off; break;
                            default: pos = Math.Min(n, pos + 1); break;
                        }
                        c.Pos = pos;
                        if (pos < 0 || pos >= n) { st.FetchStatus = -1; break; }
                        st.FetchStatus = 0;
                        var row = c.Rows.Rows[pos];
                        if (fc.IntoVariables.Count == 0)
                        {
                            var rs = new ResultSet { Columns = c.Rows.Columns };
                            rs.Rows.Add(row);
                            f.Out.Items.Add(rs);
                            break;
                        }
                        if (fc.IntoVariables.Count != row.Length) throw new SqlError(16924, "Cursorfetch: The number of variables declared in the INTO list must match that of selected columns.");
                        for (int i = 0; i < row.Length; i++) { var v = GetVar(f, fc.IntoVariables[i].Name); v.Value = ConvertValue(row[i], v.Type, st, true); }
                        break;
                    }
                case CloseCursorStatement _: c.Rows = null; c.Pos = -1; break;
                case DeallocateCursorStatement _: st.Cursors.Remove(name); break;
                default: throw Tr.NotSupportedPublic(s);
            }
            return Flow.Next;
        }

        /// <summary>Runs a stored procedure (or one of the few system procedures) and returns its RETURN status.</summary>
        int CallProc(Frame caller, string db, string schema, string name, List<Arg> args)
        {
            var st = caller.St;
            name = name.Trim();
            if (name.StartsWith("sp_", StringComparison.OrdinalIgnoreCase) && SysProc(caller, name, args, out int src)) return src;
            string dbl = db != null ? Attach(st, db) : st.DbL;
            string sch = schema ?? "dbo";
            string def;
            using (var cmd = st.Conn.CreateCommand())
            {
                cmd.CommandText = "SELECT definition FROM " + Q(dbl) + ".__objects WHERE type = 'P' AND sch = @s AND name = @n";
                cmd.Parameters.AddWithValue("@s", sch); cmd.Parameters.AddWithValue("@n", name);
                def = cmd.ExecuteScalar() as string;
            }
            string shown = (schema != null ? schema + "." : "") + name;
            if (def == null) throw new SqlError(2812, "Could not find stored procedure '" + shown + "'.");
            var body = ParseProcedure(def);
            var pf = new Frame(st, caller.Out) { InProc = true, ProcName = shown, Src = def };
            var prms = body.Parameters;
            var given = new object[prms.Count]; var isSet = new bool[prms.Count];
            int pos = 0; bool named = false;
            foreach (var a in args)
            {
                int idx;
                if (string.IsNullOrEmpty(a.Name))
                {
                    if (named) throw new SqlError(119, "Must pass parameter number " + (pos + 1) + " and subsequent parameters as '@name = value'. After the form '@name = value' has been used, all subsequent parameters must be passed in the form '@name = value'.");
                    idx = pos++;
                    if (idx >= prms.Count) throw new SqlError(8144, "Procedure or function " + shown + " has too many arguments specified.");
                }
                else
                {
                    named = true;
                    idx = -1;
                    for (int i = 0; i < prms.Count; i++) if (string.Equals(prms[i].VariableName.Value, a.Name, StringComparison.OrdinalIgnoreCase)) idx = i;
                    if (idx < 0) throw new SqlError(8145, a.Name + " is not a parameter for procedure " + shown + ".");
                }
                a.Name = a.Name ?? prms[idx].VariableName.Value;
                if (!a.IsDefault) { isSet[idx] = true; given[idx] = a.Value; }
            }
            for (int i = 0; i < prms.Count; i++)
            {
                var p = prms[i];
                var t = Tr.TypeOf(p.DataType, 1);
                object v;
                if (isSet[i]) v = ConvertValue(given[i], t, st, true);
                else if (p.Value != null) v = ConvertValue(EvalX(pf, p.Value).Item1, t, st, true);
                else throw new SqlError(201, "Procedure or function '" + shown + "' expects parameter '" + p.VariableName.Value + "', which was not supplied.");
                pf.Vars[p.VariableName.Value] = new Var { Type = t, Value = v };
            }
            bool noCount = st.NoCount; string db0 = st.Db;
            if (db != null) st.Db = CanonicalName(st, db);
            try { ExecList(pf, body.StatementList?.Statements); }
            finally
            {
                st.NoCount = noCount; st.Db = db0; st.S.Database = db0;
                EndFrame(pf);
            }
            foreach (var a in args)
                if (a.Output && a.Name != null && pf.Vars.TryGetValue(a.Name, out var ov)) { a.Result = ov.Value; a.ResultType = ov.Type; }
            return pf.Return ?? 0;
        }

        bool SysProc(Frame f, string name, List<Arg> args, out int rc)
        {
            var st = f.St;
            rc = 0;
            switch (name.ToLowerInvariant())
            {
                case "sp_executesql":
                    {
                        if (args.Count == 0) throw new SqlError(201, "Procedure or function 'sp_executesql' expects parameter '@statement', which was not supplied.");
                        string sql = ToStr(args[0].Value);
                        bool hasDecl = args.Count > 1 && (args[1].Name == null || args[1].Name.Equals("@params", StringComparison.OrdinalIgnoreCase));
                        string decl = hasDecl ? ToStr(args[1].Value) : "";
                        var rest = args.Skip(hasDecl ? 2 : 1).ToList();
                        var nf = new Frame(st, f.Out);
                        IList<ProcedureParameter> prms = new List<ProcedureParameter>();
                        if (!string.IsNullOrWhiteSpace(decl)) prms = ParseProcedure("CREATE PROCEDURE __sp_executesql " + decl + " AS RETURN").Parameters;
                        int pos = 0;
                        foreach (var p in prms)
                        {
                            var t = Tr.TypeOf(p.DataType, 1);
                            var a = rest.FirstOrDefault(x => string.Equals(x.Name, p.VariableName.Value, StringComparison.OrdinalIgnoreCase)) ?? (pos < rest.Count && rest[pos].Name == null ? rest[pos] : null);
                            pos++;
                            nf.Vars[p.VariableName.Value] = new Var { Type = t, Value = a == null || a.IsDefault ? (p.Value != null ? ConvertValue(EvalX(nf, p.Value).Item1, t, st, true) : DBNull.Value) : ConvertValue(a.Value, t, st, true) };
                            if (a != null) a.Name = a.Name ?? p.VariableName.Value;
                        }
                        foreach (var a in rest) if (a.Name != null && !nf.Vars.ContainsKey(a.Name)) throw new SqlError(8145, a.Name + " is not a parameter for procedure sp_executesql.");
                        try { RunText(nf, sql); } finally { EndFrame(nf); }
                        foreach (var a in rest)
                            if (a.Output && a.Name != null && nf.Vars.TryGetValue(a.Name, out var ov)) { a.Result = ov.Value; a.ResultType = ov.Type; }
                        return true;
                    }
                case "sp_pkeys":
                    {
                        var a = args.FirstOrDefault(x => x.Name == null || x.Name.Equals("@table_name", StringComparison.OrdinalIgnoreCase));
                        string table = a == null ? "" : ToStr(a.Value);
                        var rs = new ResultSet();
                        foreach (var c in new[] { "TABLE_QUALIFIER", "TABLE_OWNER", "TABLE_NAME", "COLUMN_NAME" }) rs.Columns.Add(new Column(c, typeof(string)));
                        rs.Columns.Add(new Column("KEY_SEQ", typeof(short)));
                        rs.Columns.Add(new Column("PK_NAME", typeof(string)));
                        var t = FindTable(st, st.DbL, null, table);
                        if (t != null)
                            foreach (var c in t.Cols.Where(c => c.Pk > 0 || c.Identity && !t.Cols.Any(x => x.Pk > 0)).OrderBy(c => c.Pk))
                                rs.Rows.Add(new object[] { st.Db, t.Schema, t.Name, c.Name, (short)Math.Max(1, c.Pk), "PK_" + t.Name });
                        f.Out.Items.Add(rs);
                        return true;
                    }
                case "sp_reset_connection": case "sp_addextendedproperty": case "sp_updateextendedproperty": case "sp_dropextendedproperty":
                    return true;
            }
            return false;
        }

        void RaiseError(Frame f, RaiseErrorStatement re)
        {
            var st = f.St;
            var first = EvalX(f, re.FirstParameter).Item1;
            int num = 50000; string msg;
            if (first is int || first is long || first is short || first is byte)
            {
                num = Convert.ToInt32(first);
                msg = "Error " + num + ", severity, state (message text is not kept by the SQL Server stand-in).";
            }
            else msg = ToStr(first);
            int sev = (int)ConvertValue(EvalX(f, re.SecondParameter).Item1, TType.Int, st);
            int state = (int)ConvertValue(EvalX(f, re.ThirdParameter).Item1, TType.Int, st);
            var args = re.OptionalParameters.Select(p => EvalX(f, p).Item1).ToList();
            int ai = 0;
            msg = Regex.Replace(msg, @"%([-+ #0]*)(\d+|\*)?(?:\.(\d+|\*))?(?:hh|h|l|ll|I64)?([disuoxX%])", m =>
            {
                if (m.Groups[4].Value == "%") return "%";
                if (m.Groups[2].Value == "*") ai++;
                if (m.Groups[3].Value == "*") ai++;
                if (ai >= args.Count) return "(null)";
                var a = args[ai++];
                string s = IsNull(a) ? "(null)" : m.Groups[4].Value == "x" ? Convert.ToInt64(a).ToString("x") : m.Groups[4].Value == "X" ? Convert.ToInt64(a).ToString("X") : ToStr(a);
                if (m.Groups[3].Success && m.Groups[3].Value != "*" && m.Groups[4].Value == "s") s = s.Substring(0, Math.Min(s.Length, int.Parse(m.Groups[3].Value)));
                if (m.Groups[2].Success && m.Groups[2].Value != "*") { int w = int.Parse(m.Groups[2].Value); s = m.Groups[1].Value.Contains("-") ? s.PadRight(w) : s.PadLeft(w); }
                return s;
            });
            var err = new SqlError(num, msg, (byte)Math.Max(0, Math.Min(25, sev))) { State = (byte)Math.Max(0, Math.Min(255, state)) };
            if (sev > 10 && st.TryDepth > 0) throw err;
            f.Out.Items.Add(err);
            st.Error = sev > 10 ? num : 0;
        }
    }
}
