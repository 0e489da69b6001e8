// SQL Server stand-in (not SQL Server): the T-SQL engine over SQLite, part 2 of 4 — translation of T-SQL queries and
// expressions (ScriptDom trees) into SQLite SQL, with the SQL Server type of every expression worked out on the way
// (result columns come back with SQL Server's CLR types, strings compare case-insensitively through the TSQL collation,
// string literals compared with or stored into datetime columns are converted to the stored 'yyyy-MM-dd HH:mm:ss.fff').
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Microsoft.SqlServer.TransactSql.ScriptDom;

namespace SqlServerStandIn
{
    internal sealed class OutCol { public string Name; public TType Type; public string Sql; public Expr X; public VariableReference Var; }
    internal sealed class Query { public string Sql; public List<OutCol> Cols = new List<OutCol>(); public List<string> Emitted = new List<string>(); }
    internal sealed class Expr
    {
        public string Sql; public TType Type; public bool IsLit; public object Lit; public string Name;
        public Expr(string sql, TType type) { Sql = sql; Type = type ?? TType.Null; }
    }
    internal sealed class Source
    {
        public string Alias, Table, Schema; public bool HasAlias; public List<OutCol> Cols; public TableInfo Info;
        public OutCol Find(string n) => Cols.FirstOrDefault(c => string.Equals(c.Name, n, StringComparison.OrdinalIgnoreCase));
    }
    internal sealed class Scope { public Scope Parent; public List<Source> Sources = new List<Source>(); }

    public sealed partial class Engine
    {
        /// <summary>Translates one statement; collects the parameter values (variables, @@IDENTITY, …) as @p0, @p1, ….</summary>
        internal sealed class Tr
        {
            readonly Engine E; readonly Frame F; readonly Sess St;
            public readonly List<object> Ps = new List<object>();
            readonly Dictionary<string, Query> ctes = new Dictionary<string, Query>(StringComparer.OrdinalIgnoreCase);
            static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

            public Tr(Engine e, Frame f) { E = e; F = f; St = f.St; }

            string P(object v) { Ps.Add(ToStorage(v)); return "@p" + (Ps.Count - 1); }

            internal static Expr Lit(object v, TType t)
            {
                string sql;
                var s = ToStorage(v);
                switch (s)
                {
                    case DBNull _: sql = "NULL"; break;
                    case long l: sql = l < 0 ? "(" + l.ToString(Inv) + ")" : l.ToString(Inv); break;
                    case double d:
                        sql = d.ToString("R", Inv);
                        if (sql.IndexOfAny(new[] { '.', 'E', 'e' }) < 0) sql += ".0";
                        if (d < 0) sql = "(" + sql + ")";
                        break;
                    case byte[] b: sql = "X'" + Convert.ToHexString(b) + "'"; break;
                    default: sql = QS((string)s); break;
                }
                return new Expr(sql, t) { IsLit = true, Lit = IsNull(v) ? null : v };
            }

            internal static SqlError NotSupportedPublic(TSqlFragment f) => NotSupported(f);

            static SqlError NotSupported(TSqlFragment f) =>
                new SqlError(50000, "The SQL Server stand-in does not support " + f.GetType().Name.Replace("Expression", " expression").Replace("Statement", " statement") + ": " + Text(f));

            internal static string Text(TSqlFragment f)
            {
                if (f.ScriptTokenStream == null || f.FirstTokenIndex < 0) return f.GetType().Name;
                var sb = new System.Text.StringBuilder();
                for (int i = f.FirstTokenIndex; i <= f.LastTokenIndex && i < f.ScriptTokenStream.Count; i++) sb.Append(f.ScriptTokenStream[i].Text);
                var t = sb.ToString();
                return t.Length > 200 ? t.Substring(0, 200) + "…" : t;
            }

            // ------------------------------------------------------------ queries

            public void AddCtes(WithCtesAndXmlNamespaces w, Scope outer)
            {
                if (w == null) return;
                foreach (var cte in w.CommonTableExpressions)
                {
                    var q = Select(cte.QueryExpression, outer);
                    if (cte.Columns.Count > 0)
                    {
                        for (int i = 0; i < cte.Columns.Count && i < q.Cols.Count; i++) q.Cols[i].Name = cte.Columns[i].Value;
                        q.Sql = "SELECT " + string.Join(", ", q.Emitted.Select((n, i) => Q(n) + " AS " + Q(i < cte.Columns.Count ? cte.Columns[i].Value : n))) + " FROM (" + q.Sql + ")";
                        q.Emitted = q.Cols.Select(c => c.Name).ToList();
                    }
                    ctes[cte.ExpressionName.Value] = q;
                }
            }

            public string CtePrefix() => ctes.Count == 0 ? "" : "WITH " + string.Join(", ", ctes.Select(c => Q(c.Key) + " AS (" + c.Value.Sql + ")")) + " ";

            public Query Select(QueryExpression qe, Scope outer, IList<TType> targets = null)
            {
                switch (qe)
                {
                    case QuerySpecification qs: return Spec(qs, outer, targets);
                    case QueryParenthesisExpression qp:
                        {
                            var q = Select(qp.QueryExpression, outer, targets);
                            if (qp.OrderByClause != null || qp.OffsetClause != null) q.Sql = "SELECT * FROM (" + q.Sql + ")" + Compound(qp.OrderByClause, qp.OffsetClause, q);
                            return q;
                        }
                    case BinaryQueryExpression bq:
                        {
                            var a = Select(bq.FirstQueryExpression, outer, targets);
                            var b = Select(bq.SecondQueryExpression, outer, targets);
                            string op = bq.BinaryQueryExpressionType == BinaryQueryExpressionType.Union ? (bq.All ? " UNION ALL " : " UNION ")
                                : bq.BinaryQueryExpressionType == BinaryQueryExpressionType.Except ? " EXCEPT " : " INTERSECT ";
                            for (int i = 0; i < a.Cols.Count && i < b.Cols.Count; i++) a.Cols[i].Type = TType.Higher(a.Cols[i].Type, b.Cols[i].Type);
                            a.Sql = "SELECT * FROM (" + a.Sql + ")" + op + "SELECT * FROM (" + b.Sql + ")" + Compound(bq.OrderByClause, bq.OffsetClause, a);
                            return a;
                        }
                }
                throw NotSupported(qe);
            }

            string Compound(OrderByClause ob, OffsetClause off, Query q)
            {
                string s = "";
                if (ob != null)
                    s += " ORDER BY " + string.Join(", ", ob.OrderByElements.Select(el =>
                    {
                        int idx = -1;
                        if (el.Expression is IntegerLiteral il) idx = int.Parse(il.Value, Inv) - 1;
                        else if (el.Expression is ColumnReferenceExpression cr)
                            idx = q.Cols.FindIndex(c => string.Equals(c.Name, cr.MultiPartIdentifier.Identifiers.Last().Value, StringComparison.OrdinalIgnoreCase));
                        if (idx < 0 || idx >= q.Cols.Count) throw new SqlError(104, "ORDER BY items must appear in the select list if the statement contains a UNION, INTERSECT or EXCEPT operator.");
                        return (idx + 1).ToString(Inv) + (el.SortOrder == SortOrder.Descending ? " DESC" : "");
                    }));
                if (off != null) s += " LIMIT " + X(off.FetchExpression, null).Sql + " OFFSET " + X(off.OffsetExpression, null).Sql;
                return s;
            }

            Query Spec(QuerySpecification qs, Scope outer, IList<TType> targets)
            {
                var sc = new Scope { Parent = outer };
                var from = new List<string>();
                if (qs.FromClause != null) foreach (var tr in qs.FromClause.TableReferences) from.Add(From(tr, sc));
                var q = new Query();
                foreach (var el in qs.SelectElements)
                {
                    switch (el)
                    {
                        case SelectStarExpression star:
                            {
                                IEnumerable<Source> srcs = sc.Sources;
                                if (star.Qualifier != null)
                                {
                                    var ids = star.Qualifier.Identifiers.Select(i => i.Value).ToList();
                                    var src = FindSource(sc, ids[ids.Count - 1], ids.Count > 1 ? ids[ids.Count - 2] : null, false);
                                    if (src == null) throw new SqlError(4104, "The multi-part identifier \"" + string.Join(".", ids) + "\" could not be bound.");
                                    srcs = new[] { src };
                                }
                                else if (sc.Sources.Count == 0) throw new SqlError(263, "Must specify table to select from.");
                                foreach (var s in srcs)
                                    foreach (var c in s.Cols)
                                        q.Cols.Add(new OutCol { Name = c.Name, Type = c.Type, Sql = Q(s.Alias) + "." + Q(c.Name) });
                                break;
                            }
                        case SelectScalarExpression ss:
                            {
                                var x = X(ss.Expression, sc);
                                string name = ss.ColumnName != null ? ss.ColumnName.Value : x.Name ?? "";
                                q.Cols.Add(new OutCol { Name = name, Type = x.Type, Sql = x.Sql, X = x });
                                break;
                            }
                        case SelectSetVariable sv:
                            {
                                var x = X(sv.Expression, sc);
                                if (sv.AssignmentKind != AssignmentKind.Equals)
                                {
                                    var cur = X(sv.Variable, sc);
                                    x = Arith(CompoundOp(sv.AssignmentKind), cur, x);
                                }
                                q.Cols.Add(new OutCol { Name = "", Type = x.Type, Sql = x.Sql, X = x, Var = sv.Variable });
                                break;
                            }
                        default: throw NotSupported(el);
                    }
                }
                if (targets != null)
                    for (int i = 0; i < q.Cols.Count && i < targets.Count; i++)
                    {
                        var c = q.Cols[i];
                        var x = Coerce(c.X ?? new Expr(c.Sql, c.Type), targets[i], true);
                        c.Sql = x.Sql; c.Type = x.Type;
                    }
                for (int i = 0; i < q.Cols.Count; i++) q.Emitted.Add(q.Cols[i].Name == "" ? "__c" + i : q.Cols[i].Name);
                var sql = new System.Text.StringBuilder("SELECT ");
                if (qs.UniqueRowFilter == UniqueRowFilter.Distinct) sql.Append("DISTINCT ");
                sql.Append(string.Join(", ", q.Cols.Select((c, i) => c.Sql + " AS " + Q(q.Emitted[i]))));
                if (from.Count > 0) sql.Append(" FROM ").Append(string.Join(", ", from));
                if (qs.WhereClause != null) sql.Append(" WHERE ").Append(B(qs.WhereClause.SearchCondition, sc));
                if (qs.GroupByClause != null)
                    sql.Append(" GROUP BY ").Append(string.Join(", ", qs.GroupByClause.GroupingSpecifications.Select(g =>
                        g is ExpressionGroupingSpecification eg ? X(eg.Expression, sc).Sql : throw NotSupported(g))));
                if (qs.HavingClause != null) sql.Append(" HAVING ").Append(B(qs.HavingClause.SearchCondition, sc));
                if (qs.OrderByClause != null)
                {
                    sql.Append(" ORDER BY ");
                    sql.Append(string.Join(", ", qs.OrderByClause.OrderByElements.Select(el =>
                    {
                        string s; TType t;
                        OutCol item = null;
                        if (el.Expression is ColumnReferenceExpression cr && cr.MultiPartIdentifier != null && cr.MultiPartIdentifier.Count == 1)
                            item = q.Cols.FirstOrDefault(c => string.Equals(c.Name, cr.MultiPartIdentifier.Identifiers[0].Value, StringComparison.OrdinalIgnoreCase) && c.Var == null);
                        else if (el.Expression is IntegerLiteral il)
                        {
                            int k = int.Parse(il.Value, Inv) - 1;
                            if (k < 0 || k >= q.Cols.Count) throw new SqlError(108, "The ORDER BY position number " + il.Value + " is out of range of the number of items in the select list.");
                            item = q.Cols[k];
                        }
                        if (item != null) { s = item.Sql; t = item.Type; }
                        else { var x = X(el.Expression, sc); s = x.Sql; t = x.Type; }
                        if (t.IsStr) s = "(" + s + ") COLLATE TSQL";
                        return s + (el.SortOrder == SortOrder.Descending ? " DESC" : "");
                    })));
                }
                if (qs.TopRowFilter != null)
                {
                    if (qs.TopRowFilter.Percent || qs.TopRowFilter.WithTies) throw NotSupported(qs.TopRowFilter);
                    sql.Append(" LIMIT ").Append(X(qs.TopRowFilter.Expression, sc).Sql);
                }
                else if (qs.OffsetClause != null)
                    sql.Append(" LIMIT ").Append(qs.OffsetClause.FetchExpression != null ? X(qs.OffsetClause.FetchExpression, sc).Sql : "-1")
                       .Append(" OFFSET ").Append(X(qs.OffsetClause.OffsetExpression, sc).Sql);
                q.Sql = sql.ToString();
                return q;
            }

            /// <summary>The source a qualifier names: an alias, or the table name of a source without alias (innermost scope first);
            /// failing that, leniently, a table's own name even when it has an alias.</summary>
            static Source FindSource(Scope sc, string qual, string schema, bool outer)
            {
                for (var s = sc; s != null; s = outer ? s.Parent : null)
                    foreach (var src in s.Sources)
                        if (src.HasAlias ? string.Equals(src.Alias, qual, StringComparison.OrdinalIgnoreCase) : string.Equals(src.Table, qual, StringComparison.OrdinalIgnoreCase)
                            && (string.IsNullOrEmpty(schema) || src.Schema == null || string.Equals(schema, src.Schema, StringComparison.OrdinalIgnoreCase)))
                            return src;
                for (var s = sc; s != null; s = outer ? s.Parent : null)
                    foreach (var src in s.Sources)
                        if (src.HasAlias && string.Equals(src.Table, qual, StringComparison.OrdinalIgnoreCase)) return src;
                return null;
            }

            // ------------------------------------------------------------ FROM

            public string From(TableReference tr, Scope sc)
            {
                switch (tr)
                {
                    case NamedTableReference n:
                        {
                            var src = Named(n.SchemaObject, n.Alias?.Value, out string sql);
                            sc.Sources.Add(src);
                            return sql;
                        }
                    case QualifiedJoin j:
                        {
                            string l = From(j.FirstTableReference, sc), r = From(j.SecondTableReference, sc);
                            string kind = j.QualifiedJoinType == QualifiedJoinType.Inner ? " JOIN " : j.QualifiedJoinType == QualifiedJoinType.LeftOuter ? " LEFT JOIN "
                                : j.QualifiedJoinType == QualifiedJoinType.RightOuter ? " RIGHT JOIN " : " FULL JOIN ";
                            return l + kind + r + " ON " + B(j.SearchCondition, sc);
                        }
                    case UnqualifiedJoin u:
                        {
                            if (u.UnqualifiedJoinType != UnqualifiedJoinType.CrossJoin) throw NotSupported(u);
                            return From(u.FirstTableReference, sc) + " CROSS JOIN " + From(u.SecondTableReference, sc);
                        }
                    case JoinParenthesisTableReference p: return "(" + From(p.Join, sc) + ")";
                    case QueryDerivedTable d:
                        {
                            var q = Select(d.QueryExpression, sc.Parent);
                            string alias = d.Alias.Value, sql = "(" + q.Sql + ")";
                            var cols = q.Cols.Select((c, i) => new OutCol { Name = q.Emitted[i], Type = c.Type }).ToList();
                            if (d.Columns.Count > 0)
                            {
                                sql = "(SELECT " + string.Join(", ", q.Emitted.Select((n, i) => Q(n) + " AS " + Q(i < d.Columns.Count ? d.Columns[i].Value : n))) + " FROM " + sql + ")";
                                for (int i = 0; i < d.Columns.Count && i < cols.Count; i++) cols[i].Name = d.Columns[i].Value;
                            }
                            sc.Sources.Add(new Source { Alias = alias, HasAlias = true, Table = alias, Cols = cols });
                            return sql + " AS " + Q(alias);
                        }
                    case InlineDerivedTable iv:
                        {
                            var rows = iv.RowValues.Select(r => r.ColumnValues.Select(v => X(v, sc.Parent)).ToList()).ToList();
                            int n = rows[0].Count;
                            var cols = Enumerable.Range(0, n).Select(i => new OutCol
                            {
                                Name = i < iv.Columns.Count ? iv.Columns[i].Value : "column" + (i + 1),
                                Type = rows.Aggregate(TType.Null, (a, r) => TType.Higher(a, r[i].Type))
                            }).ToList();
                            string values = string.Join(", ", rows.Select(r => "(" + string.Join(", ", r.Select((x, i) => Coerce(x, cols[i].Type, false).Sql)) + ")"));
                            sc.Sources.Add(new Source { Alias = iv.Alias.Value, HasAlias = true, Table = iv.Alias.Value, Cols = cols });
                            return "(SELECT " + string.Join(", ", cols.Select((c, i) => "column" + (i + 1) + " AS " + Q(c.Name))) + " FROM (VALUES " + values + ")) AS " + Q(iv.Alias.Value);
                        }
                    case VariableTableReference vt:
                        {
                            var t = TableVariable(vt.Variable.Name);
                            string alias = vt.Alias?.Value ?? vt.Variable.Name;
                            sc.Sources.Add(new Source { Alias = alias, HasAlias = true, Table = vt.Variable.Name, Info = t, Cols = t.Cols.Select(c => new OutCol { Name = c.Name, Type = c.Type }).ToList() });
                            return t.SqlRef + " AS " + Q(alias);
                        }
                }
                throw NotSupported(tr);
            }

            internal TableInfo TableVariable(string name)
            {
                if (!F.Vars.TryGetValue(name, out var v) || v.Table == null) throw new SqlError(1087, "Must declare the table variable \"" + name + "\".");
                return v.Table;
            }

            /// <summary>Resolves a table name: the database's tables, a CTE, a temporary table, or a system view.</summary>
            internal Source Named(SchemaObjectName so, string alias, out string sql)
            {
                if (so.ServerIdentifier != null) throw new SqlError(7202, "Could not find server '" + so.ServerIdentifier.Value + "' in sys.servers.");
                string name = so.BaseIdentifier.Value, schema = NonEmpty(so.SchemaIdentifier?.Value), db = NonEmpty(so.DatabaseIdentifier?.Value);
                if (db == null && schema == null && ctes.TryGetValue(name, out var cq))
                {
                    sql = Q(name) + (alias != null ? " AS " + Q(alias) : "");
                    return new Source { Alias = alias ?? name, HasAlias = alias != null, Table = name, Cols = cq.Cols.Select((c, i) => new OutCol { Name = cq.Emitted[i], Type = c.Type }).ToList() };
                }
                string dbl = db == null ? St.DbL : E.Attach(St, db);
                var t = E.FindTable(St, dbl, schema, name);
                if (t != null)
                {
                    sql = t.SqlRef + " AS " + Q(alias ?? t.Name);
                    return new Source { Alias = alias ?? t.Name, HasAlias = alias != null, Table = t.Name, Schema = t.Schema, Info = t, Cols = t.Cols.Select(c => new OutCol { Name = c.Name, Type = c.Type }).ToList() };
                }
                var view = E.ViewBody(St, dbl, schema ?? "dbo", name);
                if (view != null)
                {
                    var vtr = new Tr(E, F);
                    var vq = vtr.Select(view.SelectStatement.QueryExpression, null);
                    var vcols = vq.Cols.Select((c, i) => new OutCol { Name = i < view.Columns.Count ? view.Columns[i].Value : vq.Emitted[i], Type = c.Type }).ToList();
                    string vsql = "SELECT " + string.Join(", ", vq.Emitted.Select((n, i) => Q(n) + " AS " + Q(vcols[i].Name))) + " FROM (" + vq.Sql + ")";
                    if (vtr.Ps.Count > 0) throw new SqlError(4508, "Views or functions are not allowed on temporary tables or with variables (view '" + name + "').");
                    sql = "(" + vsql + ") AS " + Q(alias ?? name);
                    return new Source { Alias = alias ?? name, HasAlias = alias != null, Table = name, Schema = schema, Cols = vcols };
                }
                var sys = SysTable(dbl, db ?? St.Db, schema, name);
                if (sys != null)
                {
                    sql = "(" + sys.Item1 + ") AS " + Q(alias ?? name);
                    return new Source { Alias = alias ?? name, HasAlias = alias != null, Table = name, Schema = schema, Cols = sys.Item2 };
                }
                throw new SqlError(208, "Invalid object name '" + string.Join(".", so.Identifiers.Select(i => i.Value)) + "'.");
            }

            static string NonEmpty(string s) => string.IsNullOrEmpty(s) || s == "." ? null : s;

            static List<OutCol> Cols(params object[] nt)
            {
                var l = new List<OutCol>();
                for (int i = 0; i < nt.Length; i += 2) l.Add(new OutCol { Name = (string)nt[i], Type = (TType)nt[i + 1] });
                return l;
            }

            /// <summary>sysobjects, syscolumns, sys.objects/tables/columns/indexes/procedures/schemas/databases and
            /// INFORMATION_SCHEMA.TABLES/COLUMNS/ROUTINES, built from the engine's catalog of that database.</summary>
            Tuple<string, List<OutCol>> SysTable(string dbl, string dbName, string schema, string name)
            {
                string D = Q(dbl), s = (schema ?? "dbo").ToLowerInvariant(), n = name.ToLowerInvariant();
                TType S = TType.Str(128), I = TType.Int, Bt = TType.Bit, Dt = TType.DateTime;
                string schemaId = "(CASE WHEN o.sch = 'dbo' THEN 1 ELSE 1000000 + ifnull((SELECT x.id FROM " + D + ".__objects x WHERE x.type = 'SC' AND x.name = o.sch), 0) END)";
                string objects = "SELECT o.id AS object_id, o.name AS name, " + schemaId + " AS schema_id, o.type AS type, CASE o.type WHEN 'U' THEN 'USER_TABLE' WHEN 'V' THEN 'VIEW' ELSE 'SQL_STORED_PROCEDURE' END AS type_desc, "
                    + "o.created AS create_date, o.created AS modify_date, 0 AS parent_object_id FROM " + D + ".__objects o WHERE o.type ";
                var objCols = Cols("object_id", I, "name", S, "schema_id", I, "type", TType.Str(2), "type_desc", S, "create_date", Dt, "modify_date", Dt, "parent_object_id", I);
                if ((s == "dbo" || s == "sys") && (n == "sysobjects"))
                    return Tuple.Create("SELECT o.id AS id, o.name AS name, o.type AS xtype, o.type AS type, 1 AS uid, 0 AS parent_obj, o.created AS crdate FROM " + D + ".__objects o WHERE o.type IN ('U','P','V')",
                        Cols("id", I, "name", S, "xtype", TType.Str(2), "type", TType.Str(2), "uid", TType.SmallInt, "parent_obj", I, "crdate", Dt));
                if ((s == "dbo" || s == "sys") && n == "syscolumns")
                    return Tuple.Create("SELECT c.tbl_id AS id, c.name AS name, c.ord AS colid, c.nullable AS isnullable FROM " + D + ".__columns c",
                        Cols("id", I, "name", S, "colid", TType.SmallInt, "isnullable", I));
                if ((s == "dbo" || s == "sys") && (n == "sysdatabases") || s == "sys" && n == "databases")
                {
                    var dbs = E.Databases(St);
                    string rows = dbs.Count == 0 ? "SELECT NULL AS name, NULL AS database_id, NULL AS dbid WHERE 0"
                        : string.Join(" UNION ALL ", dbs.Select(x => "SELECT " + QS(x.Key) + " AS name, " + x.Value + " AS database_id, " + x.Value + " AS dbid"));
                    return Tuple.Create(rows, Cols("name", S, "database_id", I, "dbid", TType.SmallInt));
                }
                if (s == "sys")
                    switch (n)
                    {
                        case "objects": return Tuple.Create(objects + "IN ('U','P','V')", objCols);
                        case "views": return Tuple.Create(objects + "= 'V'", objCols);
                        case "tables": return Tuple.Create(objects + "= 'U'", objCols);
                        case "procedures": return Tuple.Create(objects + "= 'P'", objCols);
                        case "columns":
                            return Tuple.Create("SELECT c.tbl_id AS object_id, c.name AS name, c.ord AS column_id, c.nullable AS is_nullable, c.ident AS is_identity FROM " + D + ".__columns c",
                                Cols("object_id", I, "name", S, "column_id", I, "is_nullable", Bt, "is_identity", Bt));
                        case "indexes":
                            return Tuple.Create("SELECT o.id AS object_id, 'PK_' || o.name AS name, 1 AS index_id, 1 AS type, 1 AS is_primary_key, 1 AS is_unique FROM " + D + ".__objects o "
                                + "WHERE o.type = 'U' AND EXISTS (SELECT 1 FROM " + D + ".__columns c WHERE c.tbl_id = o.id AND c.pk > 0)",
                                Cols("object_id", I, "name", S, "index_id", I, "type", TType.TinyInt, "is_primary_key", Bt, "is_unique", Bt));
                        case "schemas":
                            return Tuple.Create("SELECT 1 AS schema_id, 'dbo' AS name UNION ALL SELECT 4, 'sys' UNION ALL SELECT 1000000 + id, name FROM " + D + ".__objects WHERE type = 'SC'",
                                Cols("schema_id", I, "name", S));
                    }
                if (s == "information_schema")
                {
                    string cat = QS(dbName);
                    switch (n)
                    {
                        case "tables":
                            return Tuple.Create("SELECT " + cat + " AS TABLE_CATALOG, o.sch AS TABLE_SCHEMA, o.name AS TABLE_NAME, CASE o.type WHEN 'V' THEN 'VIEW' ELSE 'BASE TABLE' END AS TABLE_TYPE FROM " + D + ".__objects o WHERE o.type IN ('U','V')",
                                Cols("TABLE_CATALOG", S, "TABLE_SCHEMA", S, "TABLE_NAME", S, "TABLE_TYPE", TType.Str(10)));
                        case "columns":
                            return Tuple.Create("SELECT " + cat + " AS TABLE_CATALOG, o.sch AS TABLE_SCHEMA, o.name AS TABLE_NAME, c.name AS COLUMN_NAME, c.ord AS ORDINAL_POSITION, c.deftsql AS COLUMN_DEFAULT, "
                                + "CASE c.nullable WHEN 1 THEN 'YES' ELSE 'NO' END AS IS_NULLABLE, CASE WHEN instr(c.type, '(') > 0 THEN substr(c.type, 1, instr(c.type, '(') - 1) ELSE c.type END AS DATA_TYPE "
                                + "FROM " + D + ".__columns c JOIN " + D + ".__objects o ON o.id = c.tbl_id",
                                Cols("TABLE_CATALOG", S, "TABLE_SCHEMA", S, "TABLE_NAME", S, "COLUMN_NAME", S, "ORDINAL_POSITION", I, "COLUMN_DEFAULT", TType.String, "IS_NULLABLE", TType.Str(3), "DATA_TYPE", S));
                        case "routines":
                            return Tuple.Create("SELECT " + cat + " AS ROUTINE_CATALOG, o.sch AS ROUTINE_SCHEMA, o.name AS ROUTINE_NAME, 'PROCEDURE' AS ROUTINE_TYPE, o.definition AS ROUTINE_DEFINITION FROM " + D + ".__objects o WHERE o.type = 'P'",
                                Cols("ROUTINE_CATALOG", S, "ROUTINE_SCHEMA", S, "ROUTINE_NAME", S, "ROUTINE_TYPE", TType.Str(20), "ROUTINE_DEFINITION", TType.String));
                    }
                }
                return null;
            }

            // ------------------------------------------------------------ conditions

            public string B(BooleanExpression b, Scope sc)
            {
                switch (b)
                {
                    case BooleanComparisonExpression c:
                        {
                            var (l, r) = Pair(X(c.FirstExpression, sc), X(c.SecondExpression, sc));
                            string op;
                            switch (c.ComparisonType)
                            {
                                case BooleanComparisonType.Equals: op = " = "; break;
                                case BooleanComparisonType.GreaterThan: op = " > "; break;
                                case BooleanComparisonType.LessThan: op = " < "; break;
                                case BooleanComparisonType.GreaterThanOrEqualTo: case BooleanComparisonType.NotLessThan: op = " >= "; break;
                                case BooleanComparisonType.LessThanOrEqualTo: case BooleanComparisonType.NotGreaterThan: op = " <= "; break;
                                case BooleanComparisonType.NotEqualToBrackets: case BooleanComparisonType.NotEqualToExclamation: op = " <> "; break;
                                case BooleanComparisonType.IsDistinctFrom: op = " IS NOT "; break;
                                case BooleanComparisonType.IsNotDistinctFrom: op = " IS "; break;
                                default: throw NotSupported(c);
                            }
                            return l + op + r;
                        }
                    case BooleanBinaryExpression bb:
                        return "(" + B(bb.FirstExpression, sc) + (bb.BinaryExpressionType == BooleanBinaryExpressionType.And ? " AND " : " OR ") + B(bb.SecondExpression, sc) + ")";
                    case BooleanNotExpression n: return "NOT (" + B(n.Expression, sc) + ")";
                    case BooleanParenthesisExpression p: return "(" + B(p.Expression, sc) + ")";
                    case BooleanIsNullExpression isn: return "(" + X(isn.Expression, sc).Sql + (isn.IsNot ? " IS NOT NULL)" : " IS NULL)");
                    case BooleanTernaryExpression t:
                        {
                            var x = X(t.FirstExpression, sc);
                            var lo = X(t.SecondExpression, sc); var hi = X(t.ThirdExpression, sc);
                            var target = TType.Higher(TType.Higher(x.Type, lo.Type), hi.Type);
                            if (Converts(x.Type, target)) x = Coerce(x, target, false);
                            lo = Coerce(lo, target, false); hi = Coerce(hi, target, false);
                            string xs = target.IsStr ? "(" + x.Sql + ") COLLATE TSQL" : x.Sql;
                            return "(" + xs + (t.TernaryExpressionType == BooleanTernaryExpressionType.NotBetween ? " NOT BETWEEN " : " BETWEEN ") + lo.Sql + " AND " + hi.Sql + ")";
                        }
                    case LikePredicate lk:
                        {
                            var x = X(lk.FirstExpression, sc); var p = X(lk.SecondExpression, sc);
                            string s;
                            if (lk.EscapeExpression == null && (!p.IsLit || (p.Lit as string ?? "").Contains("[")))
                                s = "__like(" + x.Sql + ", " + p.Sql + ") = 1";
                            else
                                s = x.Sql + " LIKE " + p.Sql + (lk.EscapeExpression != null ? " ESCAPE " + X(lk.EscapeExpression, sc).Sql : "");
                            return lk.NotDefined ? "NOT (" + s + ")" : "(" + s + ")";
                        }
                    case InPredicate ip:
                        {
                            var x = X(ip.Expression, sc);
                            if (ip.Subquery != null)
                            {
                                var q = Select(ip.Subquery.QueryExpression, sc);
                                var qt = q.Cols.Count > 0 ? q.Cols[0].Type : TType.Null;
                                var target = TType.Higher(x.Type, qt);
                                if (Converts(x.Type, target)) x = Coerce(x, target, false);
                                string xs = target.IsStr ? "(" + x.Sql + ") COLLATE TSQL" : x.Sql;
                                return "(" + xs + (ip.NotDefined ? " NOT IN (" : " IN (") + q.Sql + "))";
                            }
                            var vals = ip.Values.Select(v => X(v, sc)).ToList();
                            var tt = vals.Aggregate(x.Type, (a, v) => TType.Higher(a, v.Type));
                            if (Converts(x.Type, tt)) x = Coerce(x, tt, false);
                            vals = vals.Select(v => Converts(v.Type, tt) ? Coerce(v, tt, false) : v).ToList();
                            string xv = tt.IsStr ? "(" + x.Sql + ") COLLATE TSQL" : x.Sql;
                            return "(" + xv + (ip.NotDefined ? " NOT IN (" : " IN (") + string.Join(", ", vals.Select(v => v.Sql)) + "))";
                        }
                    case ExistsPredicate ex: return "EXISTS (" + Select(ex.Subquery.QueryExpression, sc).Sql + ")";
                    case SubqueryComparisonPredicate sq:
                        {
                            var x = X(sq.Expression, sc);
                            var q = Select(sq.Subquery.QueryExpression, sc);
                            string op = sq.ComparisonType == BooleanComparisonType.Equals ? "=" : sq.ComparisonType == BooleanComparisonType.GreaterThan ? ">"
                                : sq.ComparisonType == BooleanComparisonType.LessThan ? "<" : sq.ComparisonType == BooleanComparisonType.GreaterThanOrEqualTo ? ">="
                                : sq.ComparisonType == BooleanComparisonType.LessThanOrEqualTo ? "<=" : "<>";
                            string col = "__s." + Q(q.Emitted[0]), xs = x.Type.IsStr ? "(" + x.Sql + ") COLLATE TSQL" : x.Sql;
                            if (sq.SubqueryComparisonPredicateType == SubqueryComparisonPredicateType.All)
                                return "NOT EXISTS (SELECT 1 FROM (" + q.Sql + ") AS __s WHERE NOT (" + xs + " " + op + " " + col + "))";
                            return "EXISTS (SELECT 1 FROM (" + q.Sql + ") AS __s WHERE " + xs + " " + op + " " + col + ")";
                        }
                }
                throw NotSupported(b);
            }

            /// <summary>True when a value of type a must be converted to compare with a value of type target (different families).</summary>
            static bool Converts(TType a, TType target) =>
                a.Kind != K.Null && target.Kind != K.Null && (target.Kind == K.DateTime ? a.Kind != K.DateTime : target.IsNum ? !a.IsNum : false);

            /// <summary>Both sides of a comparison: the lower-precedence side converted, strings compared with the TSQL collation.</summary>
            (string, string) Pair(Expr a, Expr b)
            {
                var target = TType.Higher(a.Type, b.Type);
                if (Converts(a.Type, target)) a = Coerce(a, target, false);
                if (Converts(b.Type, target)) b = Coerce(b, target, false);
                bool str = (a.Type.IsStr || b.Type.IsStr) && !a.Type.IsNum && !b.Type.IsNum && a.Type.Kind != K.DateTime && b.Type.Kind != K.DateTime;
                return (a.Sql, str ? "(" + b.Sql + ") COLLATE TSQL" : b.Sql);
            }

            /// <summary>An expression converted to a type: literals at translation time, the rest in SQL.</summary>
            public Expr Coerce(Expr e, TType t, bool assign)
            {
                if (t == null || t.Kind == K.Null) return e;
                if (e.IsLit)
                {
                    if (e.Lit == null) return new Expr("NULL", t) { IsLit = true };
                    if (e.Type.IsStr && t.IsStr) return e;
                    if (e.Type.Kind == t.Kind && t.Kind != K.Decimal) return e;
                    try { return Lit(ConvertValue(e.Lit, t, St, true), t); }
                    catch (SqlError) { return new Expr("__conv(" + e.Sql + ", " + QS(t.ToString()) + ", " + QS(e.Type.ToString()) + ")", t); }   // fails only if evaluated
                }
                if (e.Type.Kind == K.Null) return e;
                switch (t.Kind)
                {
                    case K.DateTime: return e.Type.Kind == K.DateTime ? e : new Expr("__dt(" + e.Sql + ")", t);
                    case K.Bit:
                        if (e.Type.Kind == K.Bit) return e;
                        if (e.Type.IsNum) return new Expr("(CASE WHEN " + e.Sql + " IS NULL THEN NULL WHEN " + e.Sql + " <> 0 THEN 1 ELSE 0 END)", t);
                        return new Expr("__conv(" + e.Sql + ", 'bit', '')", t);
                    case K.TinyInt: case K.SmallInt: case K.Int: case K.BigInt:
                        if (e.Type.IsStr) return new Expr("__conv(" + e.Sql + ", " + QS(t.ToString()) + ", '')", t);
                        if (assign && (e.Type.Kind == K.Decimal || e.Type.Kind == K.Float)) return new Expr("CAST(" + e.Sql + " AS INTEGER)", t);
                        return e;
                    case K.Decimal: case K.Float:
                        if (e.Type.IsStr) return new Expr("__conv(" + e.Sql + ", " + QS(t.ToString()) + ", '')", t);
                        return e;
                    case K.String:
                        if (assign && e.Type.Kind == K.DateTime) return new Expr("__conv(" + e.Sql + ", 'nvarchar(max)', 'datetime')", t);
                        return e;
                }
                return e;
            }

            // ------------------------------------------------------------ scalar expressions

            public Expr X(ScalarExpression e, Scope sc)
            {
                switch (e)
                {
                    case ColumnReferenceExpression c: return Column(c, sc);
                    case IntegerLiteral i:
                        {
                            if (!long.TryParse(i.Value, NumberStyles.None, Inv, out long v)) return Lit(decimal.Parse(i.Value, Inv), TType.Dec(38, 0));
                            return v <= int.MaxValue ? Lit((int)v, TType.Int) : Lit(v, TType.BigInt);
                        }
                    case NumericLiteral n:
                        {
                            decimal d = decimal.Parse(n.Value, NumberStyles.Float, Inv);
                            int scale = n.Value.Contains('.') ? n.Value.Length - n.Value.IndexOf('.') - 1 : 0;
                            return new Expr(n.Value.StartsWith(".") ? "0" + n.Value : n.Value, TType.Dec(38, scale)) { IsLit = true, Lit = d };
                        }
                    case RealLiteral r: return Lit(double.Parse(r.Value, NumberStyles.Float, Inv), TType.Float);
                    case MoneyLiteral m: return Lit(decimal.Parse(m.Value.TrimStart('$', '£', '€', '¥'), NumberStyles.Float, Inv), TType.Money);
                    case StringLiteral s: return new Expr(QS(s.Value), TType.Str(Math.Max(1, s.Value.Length))) { IsLit = true, Lit = s.Value };
                    case NullLiteral _: return new Expr("NULL", TType.Null) { IsLit = true };
                    case BinaryLiteral bl:
                        {
                            string hex = bl.Value.StartsWith("0x", StringComparison.OrdinalIgnoreCase) ? bl.Value.Substring(2) : bl.Value;
                            if (hex.Length % 2 == 1) hex = "0" + hex;
                            return new Expr("X'" + hex + "'", TType.Binary) { IsLit = true, Lit = Convert.FromHexString(hex) };
                        }
                    case IdentifierLiteral il: return Lit(il.Value, TType.String);
                    case VariableReference v:
                        {
                            if (!F.Vars.TryGetValue(v.Name, out var var) || var.Table != null) throw new SqlError(137, "Must declare the scalar variable \"" + v.Name + "\".");
                            return new Expr(P(var.Value), var.Type);
                        }
                    case GlobalVariableExpression g: return Global(g.Name);
                    case ParenthesisExpression p:
                        {
                            var x = X(p.Expression, sc);
                            return new Expr("(" + x.Sql + ")", x.Type) { IsLit = x.IsLit, Lit = x.Lit };
                        }
                    case UnaryExpression u:
                        {
                            var x = X(u.Expression, sc);
                            if (u.UnaryExpressionType == UnaryExpressionType.Positive) return x;
                            if (u.UnaryExpressionType == UnaryExpressionType.Negative)
                            {
                                if (x.IsLit && x.Lit != null)
                                    switch (x.Lit)
                                    {
                                        case int iv: return Lit(-iv, x.Type);
                                        case long lv: return Lit(-lv, x.Type);
                                        case decimal dv: return new Expr("(-" + x.Sql + ")", x.Type) { IsLit = true, Lit = -dv };
                                        case double fv: return Lit(-fv, x.Type);
                                    }
                                return new Expr("(-" + x.Sql + ")", x.Type);
                            }
                            return x.Type.Kind == K.Bit ? new Expr("(1 - " + x.Sql + ")", x.Type) : new Expr("(~" + x.Sql + ")", x.Type);
                        }
                    case BinaryExpression be: return Arith(be.BinaryExpressionType, X(be.FirstExpression, sc), X(be.SecondExpression, sc));
                    case FunctionCall fc: return Func(fc, sc);
                    case LeftFunctionCall lf:
                        return new Expr("substr(" + X(lf.Parameters[0], sc).Sql + ", 1, " + X(lf.Parameters[1], sc).Sql + ")", TType.String);
                    case RightFunctionCall rf:
                        return new Expr("__right(" + X(rf.Parameters[0], sc).Sql + ", " + X(rf.Parameters[1], sc).Sql + ")", TType.String);
                    case ConvertCall cv:
                        {
                            var x = X(cv.Parameter, sc);
                            if (cv.Style != null && x.Type.Kind == K.DateTime)
                            {
                                var t = TypeOf(cv.DataType, 30);
                                if (t.IsStr) return new Expr("__datestyle(" + x.Sql + ", " + QS(t.ToString()) + ", " + X(cv.Style, sc).Sql + ")", t);
                            }
                            return Conv(cv.DataType, x, false);
                        }
                    case CastCall ca: return Conv(ca.DataType, X(ca.Parameter, sc), false);
                    case TryConvertCall tc: return Conv(tc.DataType, X(tc.Parameter, sc), true);
                    case TryCastCall tca: return Conv(tca.DataType, X(tca.Parameter, sc), true);
                    case CoalesceExpression co:
                        {
                            var xs = co.Expressions.Select(a => X(a, sc)).ToList();
                            var t = xs.Aggregate(TType.Null, (a, x) => TType.Higher(a, x.Type));
                            return new Expr("coalesce(" + string.Join(", ", xs.Select(x => Converts(x.Type, t) || x.IsLit ? Coerce(x, t, false).Sql : x.Sql)) + ")", t);
                        }
                    case NullIfExpression ni:
                        {
                            var a = X(ni.FirstExpression, sc); var b = X(ni.SecondExpression, sc);
                            var (l, r) = Pair(a, b);
                            return new Expr("(CASE WHEN " + l + " = " + r + " THEN NULL ELSE " + a.Sql + " END)", a.Type);
                        }
                    case IIfCall ii:
                        return Case(new[] { Tuple.Create(B(ii.Predicate, sc), X(ii.ThenExpression, sc)) }, X(ii.ElseExpression, sc));
                    case SearchedCaseExpression sce:
                        return Case(sce.WhenClauses.Select(w => Tuple.Create(B(w.WhenExpression, sc), X(w.ThenExpression, sc))).ToList(),
                            sce.ElseExpression != null ? X(sce.ElseExpression, sc) : null);
                    case SimpleCaseExpression sce:
                        {
                            var input = X(sce.InputExpression, sc);
                            return Case(sce.WhenClauses.Select(w =>
                            {
                                var (l, r) = Pair(input, X(w.WhenExpression, sc));
                                return Tuple.Create(l + " = " + r, X(w.ThenExpression, sc));
                            }).ToList(), sce.ElseExpression != null ? X(sce.ElseExpression, sc) : null);
                        }
                    case ScalarSubquery sq:
                        {
                            var q = Select(sq.QueryExpression, sc);
                            if (q.Cols.Count != 1) throw new SqlError(116, "Only one expression can be specified in the select list when the subquery is not introduced with EXISTS.");
                            return new Expr("(" + q.Sql + ")", q.Cols[0].Type);
                        }
                    case ParameterlessCall pc:
                        switch (pc.ParameterlessCallType)
                        {
                            case ParameterlessCallType.CurrentTimestamp: return new Expr("getdate()", TType.DateTime);
                            case ParameterlessCallType.CurrentDate: return new Expr("__conv(getdate(), 'date', '')", TType.FromName("date", -2, -2, 1));
                            case ParameterlessCallType.SystemUser: return Lit(St.S.User, TType.Str(128));
                            default: return Lit("dbo", TType.Str(128));
                        }
                }
                throw NotSupported(e);
            }

            Expr Case(IList<Tuple<string, Expr>> whens, Expr els)
            {
                var t = whens.Aggregate(els?.Type ?? TType.Null, (a, w) => TType.Higher(a, w.Item2.Type));
                Func<Expr, string> v = x => x.IsLit || Converts(x.Type, t) ? Coerce(x, t, false).Sql : x.Sql;
                return new Expr("(CASE" + string.Concat(whens.Select(w => " WHEN " + w.Item1 + " THEN " + v(w.Item2))) + (els != null ? " ELSE " + v(els) : "") + " END)", t);
            }

            static BinaryExpressionType CompoundOp(AssignmentKind k)
            {
                switch (k)
                {
                    case AssignmentKind.AddEquals: case AssignmentKind.ConcatEquals: return BinaryExpressionType.Add;
                    case AssignmentKind.SubtractEquals: return BinaryExpressionType.Subtract;
                    case AssignmentKind.MultiplyEquals: return BinaryExpressionType.Multiply;
                    case AssignmentKind.DivideEquals: return BinaryExpressionType.Divide;
                    case AssignmentKind.ModEquals: return BinaryExpressionType.Modulo;
                    case AssignmentKind.BitwiseAndEquals: return BinaryExpressionType.BitwiseAnd;
                    case AssignmentKind.BitwiseOrEquals: return BinaryExpressionType.BitwiseOr;
                    default: return BinaryExpressionType.BitwiseXor;
                }
            }

            internal Expr Compound(AssignmentKind k, Expr cur, Expr x) => k == AssignmentKind.Equals ? x : Arith(CompoundOp(k), cur, x);

            /// <summary>Arithmetic, string concatenation (+ on strings becomes ||), date + days, bitwise operators.</summary>
            public Expr Arith(BinaryExpressionType op, Expr a, Expr b)
            {
                bool sa = a.Type.IsStr, sb = b.Type.IsStr;
                if (op == BinaryExpressionType.Add || op == BinaryExpressionType.Concat)
                {
                    if (op == BinaryExpressionType.Concat || (sa || sb) && !a.Type.IsNum && !b.Type.IsNum && a.Type.Kind != K.DateTime && b.Type.Kind != K.DateTime)
                        return new Expr("(" + a.Sql + " || " + b.Sql + ")", TType.String);
                    if (a.Type.Kind == K.DateTime && (b.Type.IsNum || b.Type.Kind == K.Null)) return new Expr("__dateadd('day', " + b.Sql + ", " + a.Sql + ")", TType.DateTime);
                    if (b.Type.Kind == K.DateTime && (a.Type.IsNum || a.Type.Kind == K.Null)) return new Expr("__dateadd('day', " + a.Sql + ", " + b.Sql + ")", TType.DateTime);
                }
                if (op == BinaryExpressionType.Subtract && a.Type.Kind == K.DateTime && b.Type.IsNum)
                    return new Expr("__dateadd('day', -(" + b.Sql + "), " + a.Sql + ")", TType.DateTime);
                var t = TType.Higher(a.Type, b.Type);
                if (Converts(a.Type, t)) a = Coerce(a, t, false);
                if (Converts(b.Type, t)) b = Coerce(b, t, false);
                switch (op)
                {
                    case BinaryExpressionType.BitwiseAnd: return new Expr("(" + a.Sql + " & " + b.Sql + ")", t);
                    case BinaryExpressionType.BitwiseOr: return new Expr("(" + a.Sql + " | " + b.Sql + ")", t);
                    case BinaryExpressionType.BitwiseXor: return new Expr("((" + a.Sql + " | " + b.Sql + ") - (" + a.Sql + " & " + b.Sql + "))", t);
                    case BinaryExpressionType.LeftShift: return new Expr("(" + a.Sql + " << " + b.Sql + ")", t);
                    case BinaryExpressionType.RightShift: return new Expr("(" + a.Sql + " >> " + b.Sql + ")", t);
                }
                if (t.Kind == K.Bit || t.Kind == K.TinyInt || t.Kind == K.SmallInt) t = TType.Int;
                if (t.Kind == K.Decimal)
                {
                    int s1 = a.Type.Scale, s2 = b.Type.Scale;
                    int s = op == BinaryExpressionType.Multiply ? (a.Type.Name == "money" && b.Type.Name == "money" ? 4 : Math.Min(s1 + s2, 12))
                        : op == BinaryExpressionType.Divide ? Math.Max(6, s1) : Math.Max(s1, s2);
                    t = t.Name == "money" && s == 4 ? TType.Money : TType.Dec(38, s);
                }
                string o = op == BinaryExpressionType.Add ? " + " : op == BinaryExpressionType.Subtract ? " - " : op == BinaryExpressionType.Multiply ? " * "
                    : op == BinaryExpressionType.Divide ? " / " : " % ";
                string bs = op == BinaryExpressionType.Divide || op == BinaryExpressionType.Modulo ? "__nz(" + b.Sql + ")" : b.Sql;
                if (op == BinaryExpressionType.Divide && (t.Kind == K.Decimal || t.Kind == K.Float))   // whole decimals are stored as SQLite integers
                    return new Expr("(CAST(" + a.Sql + " AS REAL) / " + bs + ")", t);
                return new Expr("(" + a.Sql + o + bs + ")", t);
            }

            Expr Global(string name)
            {
                switch (name.ToUpperInvariant())
                {
                    case "@@IDENTITY": return new Expr(P(St.Identity), TType.Identity);
                    case "@@ROWCOUNT": return Lit(St.RowCount, TType.Int);
                    case "@@TRANCOUNT": return Lit(St.S.TranCount, TType.Int);
                    case "@@ERROR": return Lit(St.Error, TType.Int);
                    case "@@SPID": return Lit((short)St.Spid, TType.SmallInt);
                    case "@@VERSION": return Lit("Microsoft SQL Server 2005 - 9.00.5000.00 (stand-in over SQLite)", TType.Str(300));
                    case "@@SERVERNAME": return Lit("localhost", TType.Str(128));
                    case "@@SERVICENAME": return Lit("MSSQLSERVER", TType.Str(128));
                    case "@@LANGUAGE": return Lit("us_english", TType.Str(128));
                    case "@@FETCH_STATUS": return Lit(St.FetchStatus, TType.Int);
                    case "@@OPTIONS": return Lit(0, TType.Int);
                    case "@@MAX_PRECISION": return Lit((byte)38, TType.TinyInt);
                    case "@@NESTLEVEL": return Lit(F.InProc ? 1 : 0, TType.Int);
                    case "@@PROCID": return Lit(0, TType.Int);
                    case "@@DATEFIRST": return Lit((byte)7, TType.TinyInt);
                    case "@@DBTS": return Lit(BitConverter.GetBytes(System.Threading.Interlocked.Read(ref rowVersion)).Reverse().ToArray(), TType.Binary);
                }
                throw new SqlError(137, "Must declare the scalar variable \"" + name + "\".");
            }

            /// <summary>CONVERT/CAST: literals converted now, the rest by SQL or by __conv (T-SQL's conversion rules in C#).</summary>
            Expr Conv(DataTypeReference dt, Expr x, bool isTry)
            {
                var t = TypeOf(dt, 30);
                if (x.IsLit && !isTry) return x.Lit == null ? new Expr("NULL", t) { IsLit = true } : Lit(ConvertValue(x.Lit, t, St, true, true), t);
                if (!isTry)
                {
                    if (x.Type.Kind == t.Kind && t.Kind != K.Decimal && t.Kind != K.String && t.Kind != K.DateTime) return new Expr(x.Sql, t);
                    if (t.IsInt && t.Kind != K.Bit && (x.Type.IsNum || x.Type.Kind == K.Null)) return new Expr("CAST(" + x.Sql + " AS INTEGER)", t);
                    if (t.Kind == K.Float && (x.Type.IsNum || x.Type.Kind == K.Null)) return new Expr("CAST(" + x.Sql + " AS REAL)", t);
                    if (t.Kind == K.Decimal && (x.Type.IsNum || x.Type.Kind == K.Null)) return new Expr("round(CAST(" + x.Sql + " AS REAL), " + t.Scale + ")", t);
                    if (t.Kind == K.Bit && (x.Type.IsNum || x.Type.Kind == K.Null)) return Coerce(x, t, true);
                    if (t.Kind == K.DateTime && x.Type.Kind == K.DateTime && t.Name == "datetime") return new Expr(x.Sql, t);
                }
                return new Expr((isTry ? "__tryconv(" : "__conv(") + x.Sql + ", " + QS(t.ToString()) + ", " + QS(x.Type.Kind == K.Null ? "" : x.Type.ToString()) + ")", t);
            }

            internal static TType TypeOf(DataTypeReference dt, int defaultLength)
            {
                if (dt is ParameterizedDataTypeReference p)
                {
                    int a = -2, b = -2;
                    if (p.Parameters.Count > 0) a = p.Parameters[0] is MaxLiteral ? -1 : int.Parse(p.Parameters[0].Value, Inv);
                    if (p.Parameters.Count > 1) b = int.Parse(p.Parameters[1].Value, Inv);
                    return TType.FromName(p.Name.BaseIdentifier.Value, a, b, defaultLength);
                }
                throw new SqlError(2715, "Cannot find data type " + Text(dt) + ".");
            }

            Expr Column(ColumnReferenceExpression c, Scope sc)
            {
                if (c.ColumnType == ColumnType.IdentityCol)
                {
                    for (var s = sc; s != null; s = s.Parent)
                        foreach (var src in s.Sources)
                        {
                            var ic = src.Info?.IdentityCol;
                            if (ic != null) return new Expr(Q(src.Alias) + "." + Q(ic.Name), ic.Type) { Name = ic.Name };
                        }
                    throw new SqlError(207, "Invalid column name '$IDENTITY'.");
                }
                if (c.MultiPartIdentifier == null) throw NotSupported(c);
                var ids = c.MultiPartIdentifier.Identifiers.Select(i => i.Value).ToList();
                string col = ids[ids.Count - 1];
                if (ids.Count == 1)
                {
                    for (var s = sc; s != null; s = s.Parent)
                        foreach (var src in s.Sources)
                        {
                            var oc = src.Find(col);
                            if (oc != null) return new Expr(Q(src.Alias) + "." + Q(oc.Name), oc.Type) { Name = col };
                        }
                    throw new SqlError(207, "Invalid column name '" + col + "'.");
                }
                var source = FindSource(sc, ids[ids.Count - 2], ids.Count >= 3 ? ids[ids.Count - 3] : null, true);
                if (source == null) throw new SqlError(4104, "The multi-part identifier \"" + string.Join(".", ids) + "\" could not be bound.");
                var found = source.Find(col);
                if (found == null) throw new SqlError(207, "Invalid column name '" + col + "'.");
                return new Expr(Q(source.Alias) + "." + Q(found.Name), found.Type) { Name = col };
            }

            static string PartName(ScalarExpression e) =>
                e is ColumnReferenceExpression c ? c.MultiPartIdentifier.Identifiers[0].Value : e is Literal s ? s.Value : throw NotSupported(e);

            Expr Func(FunctionCall fc, Scope sc)
            {
                string name = fc.FunctionName.Value.ToUpperInvariant();
                if (fc.CallTarget != null)
                {
                    string target = Text(fc.CallTarget).TrimEnd('.');
                    throw new SqlError(4121, "Cannot find either column \"" + target + "\" or the user-defined function or aggregate \"" + target + "." + fc.FunctionName.Value + "\", or the name is ambiguous.");
                }
                var ps = fc.Parameters;
                Func<int, Expr> A = i => X(ps[i], sc);
                Action<int> N = n => { if (ps.Count != n) throw new SqlError(174, "The " + name.ToLowerInvariant() + " function requires " + n + " argument(s)."); };
                string distinct = fc.UniqueRowFilter == UniqueRowFilter.Distinct ? "DISTINCT " : "";
                Expr r;
                switch (name)
                {
                    case "GETDATE": case "SYSDATETIME": case "CURRENT_TIMESTAMP": return new Expr("getdate()", TType.DateTime);
                    case "GETUTCDATE": case "SYSUTCDATETIME": return new Expr("getutcdate()", TType.DateTime);
                    case "ISNULL":
                        {
                            N(2);
                            var a = A(0); var b = A(1);
                            var t = a.Type.Kind == K.Null ? b.Type : a.Type;
                            return new Expr("ifnull(" + a.Sql + ", " + Coerce(b, t, true).Sql + ")", t);
                        }
                    case "COALESCE":
                        {
                            var xs = ps.Select(p => X(p, sc)).ToList();
                            var t = xs.Aggregate(TType.Null, (a, x) => TType.Higher(a, x.Type));
                            return new Expr("coalesce(" + string.Join(", ", xs.Select(x => Coerce(x, t, false).Sql)) + ")", t);
                        }
                    case "LEN": N(1); return new Expr("length(rtrim(" + A(0).Sql + "))", TType.Int);
                    case "DATALENGTH": N(1); { var a = A(0); return new Expr(a.Type.Kind == K.String && a.Type.Name.StartsWith("n") ? "(2 * length(" + a.Sql + "))" : "length(CAST(" + a.Sql + " AS BLOB))", TType.Int); }
                    case "SUBSTRING": N(3); return new Expr("substr(" + A(0).Sql + ", " + A(1).Sql + ", " + A(2).Sql + ")", TType.String);
                    case "LEFT": N(2); return new Expr("substr(" + A(0).Sql + ", 1, " + A(1).Sql + ")", TType.String);
                    case "RIGHT": N(2); return new Expr("__right(" + A(0).Sql + ", " + A(1).Sql + ")", TType.String);
                    case "LOWER": N(1); return new Expr("lower(" + A(0).Sql + ")", TType.String);
                    case "UPPER": N(1); return new Expr("upper(" + A(0).Sql + ")", TType.String);
                    case "LTRIM": return new Expr("ltrim(" + A(0).Sql + (ps.Count > 1 ? ", " + A(1).Sql : ", ' '") + ")", TType.String);
                    case "RTRIM": return new Expr("rtrim(" + A(0).Sql + (ps.Count > 1 ? ", " + A(1).Sql : ", ' '") + ")", TType.String);
                    case "TRIM": return new Expr("trim(" + A(0).Sql + ", ' ')", TType.String);
                    case "REPLACE": N(3); return new Expr("__replace(" + A(0).Sql + ", " + A(1).Sql + ", " + A(2).Sql + ")", TType.String);
                    case "CHAR": case "NCHAR": N(1); return new Expr("char(" + A(0).Sql + ")", TType.Str(1));
                    case "ASCII": case "UNICODE": N(1); return new Expr("unicode(" + A(0).Sql + ")", TType.Int);
                    case "CHARINDEX": return new Expr("__charindex(" + A(0).Sql + ", " + A(1).Sql + ", " + (ps.Count > 2 ? A(2).Sql : "NULL") + ")", TType.Int);
                    case "SPACE": N(1); return new Expr("__replicate(' ', " + A(0).Sql + ")", TType.String);
                    case "REPLICATE": N(2); return new Expr("__replicate(" + A(0).Sql + ", " + A(1).Sql + ")", TType.String);
                    case "REVERSE": N(1); return new Expr("__reverse(" + A(0).Sql + ")", TType.String);
                    case "STUFF": N(4); return new Expr("__stuff(" + A(0).Sql + ", " + A(1).Sql + ", " + A(2).Sql + ", " + A(3).Sql + ")", TType.String);
                    case "CONCAT": return new Expr("(" + string.Join(" || ", ps.Select(p => "ifnull(" + Coerce(X(p, sc), TType.String, true).Sql + ", '')")) + ")", TType.String);
                    case "ABS": N(1); r = A(0); return new Expr("abs(" + r.Sql + ")", r.Type);
                    case "ROUND":
                        {
                            r = A(0);
                            string s = "round(" + r.Sql + ", " + A(1).Sql + ")";
                            if (ps.Count > 2) s = "(CASE WHEN " + A(2).Sql + " <> 0 THEN (CASE WHEN " + r.Sql + " < 0 THEN -1 ELSE 1 END) * __floor(abs(" + r.Sql + ") * __power(10, " + A(1).Sql + ")) / __power(10, " + A(1).Sql + ") ELSE " + s + " END)";
                            return new Expr(r.Type.IsInt ? "CAST(" + s + " AS INTEGER)" : s, r.Type);
                        }
                    case "FLOOR": N(1); r = A(0); return new Expr("__floor(" + r.Sql + ")", r.Type.Kind == K.Decimal ? TType.Dec(38, 0) : r.Type);
                    case "CEILING": N(1); r = A(0); return new Expr("__ceiling(" + r.Sql + ")", r.Type.Kind == K.Decimal ? TType.Dec(38, 0) : r.Type);
                    case "POWER": N(2); r = A(0); return new Expr("__power(" + r.Sql + ", " + A(1).Sql + ")", r.Type.IsInt ? TType.Int : r.Type.Kind == K.Decimal ? r.Type : TType.Float);
                    case "SQRT": N(1); return new Expr("__sqrt(" + A(0).Sql + ")", TType.Float);
                    case "SIGN": N(1); r = A(0); return new Expr("__sign(" + r.Sql + ")", r.Type);
                    case "PI": return Lit(Math.PI, TType.Float);
                    case "RAND": return new Expr("((random() & 9007199254740991) / 9007199254740992.0)", TType.Float);
                    case "NEWID": return new Expr("__newid()", TType.Guid);
                    case "SUM":
                        {
                            r = A(0);
                            var t = r.Type.Kind == K.BigInt ? TType.BigInt : r.Type.IsInt || r.Type.Kind == K.Null ? TType.Int : r.Type.Kind == K.Decimal ? TType.Dec(38, r.Type.Scale) : r.Type.Kind == K.Float ? TType.Float : r.Type;
                            if (r.Type.Name == "money") t = TType.Money;
                            return new Expr("sum(" + distinct + r.Sql + ")" + Over(fc, sc), t);
                        }
                    case "COUNT": case "COUNT_BIG":
                        {
                            var t = name == "COUNT" ? TType.Int : TType.BigInt;
                            if (ps.Count == 1 && ps[0] is ColumnReferenceExpression star && star.ColumnType == ColumnType.Wildcard) return new Expr("count(*)" + Over(fc, sc), t);
                            return new Expr("count(" + distinct + A(0).Sql + ")" + Over(fc, sc), t);
                        }
                    case "MIN": case "MAX": r = A(0); return new Expr(name.ToLowerInvariant() + "(" + r.Sql + ")" + Over(fc, sc), r.Type);
                    case "AVG":
                        {
                            r = A(0);
                            string s = "avg(" + distinct + r.Sql + ")" + Over(fc, sc);
                            if (r.Type.IsInt) return new Expr("CAST(" + s + " AS INTEGER)", r.Type.Kind == K.BigInt ? TType.BigInt : TType.Int);
                            return new Expr(s, r.Type.Name == "money" ? TType.Money : r.Type.Kind == K.Decimal ? TType.Dec(38, Math.Max(6, r.Type.Scale)) : TType.Float);
                        }
                    case "ROW_NUMBER": case "RANK": case "DENSE_RANK":
                        if (fc.OverClause == null) throw NotSupported(fc);
                        return new Expr(name.ToLowerInvariant() + "()" + Over(fc, sc), TType.BigInt);
                    case "DATEADD":
                        N(3);
                        return new Expr("__dateadd(" + QS(DatePart(PartName(ps[0]))) + ", " + A(1).Sql + ", " + Coerce(A(2), TType.DateTime, false).Sql + ")", TType.DateTime);
                    case "DATEDIFF":
                        N(3);
                        return new Expr("__datediff(" + QS(DatePart(PartName(ps[0]))) + ", " + Coerce(A(1), TType.DateTime, false).Sql + ", " + Coerce(A(2), TType.DateTime, false).Sql + ")", TType.Int);
                    case "DATEPART": N(2); return new Expr("__datepart(" + QS(DatePart(PartName(ps[0]))) + ", " + Coerce(A(1), TType.DateTime, false).Sql + ")", TType.Int);
                    case "DATENAME": N(2); return new Expr("CAST(__datepart(" + QS(DatePart(PartName(ps[0]))) + ", " + Coerce(A(1), TType.DateTime, false).Sql + ") AS TEXT)", TType.String);
                    case "YEAR": case "MONTH": case "DAY": N(1); return new Expr("__datepart(" + QS(name.ToLowerInvariant()) + ", " + Coerce(A(0), TType.DateTime, false).Sql + ")", TType.Int);
                    case "ISDATE": N(1); return new Expr("__isdate(" + A(0).Sql + ")", TType.Int);
                    case "ISNUMERIC": N(1); return new Expr("__isnumeric(" + A(0).Sql + ")", TType.Int);
                    case "OBJECT_ID":
                        {
                            var a = Eval(ps[0], sc);
                            string type = ps.Count > 1 ? Eval(ps[1], sc) as string : null;
                            return Lit(IsNull(a) ? DBNull.Value : E.ObjectId(St, ToStr(a), type), TType.Int);
                        }
                    case "OBJECTPROPERTY":
                        {
                            N(2);
                            string prop = (Eval(ps[1], sc) as string ?? "").ToLowerInvariant();
                            string type = prop == "isprocedure" ? "'P'" : prop == "isusertable" || prop == "istable" ? "'U'" : prop == "isview" ? "'V'" : null;
                            if (type == null) return Lit(DBNull.Value, TType.Int);
                            return new Expr("(SELECT CASE WHEN type = " + type + " THEN 1 ELSE 0 END FROM " + Q(St.DbL) + ".__objects WHERE id = " + A(0).Sql + ")", TType.Int);
                        }
                    case "COL_LENGTH":
                        {
                            N(2);
                            var parts = SplitName(ToStr(Eval(ps[0], sc)));
                            string col = ToStr(Eval(ps[1], sc));
                            string tdb = parts.Count > 2 && parts[0] != "" ? E.Attach(St, parts[0]) : St.DbL;
                            var t = E.FindTable(St, tdb, parts.Count > 1 ? parts[parts.Count - 2] : null, parts[parts.Count - 1]);
                            var c = t?.Col(col);
                            if (c == null) return Lit(DBNull.Value, TType.SmallInt);
                            int len = c.Type.Kind == K.String ? (c.Type.P1 < 0 ? -1 : c.Type.P1 * (c.Type.Name.StartsWith("n") ? 2 : 1)) : c.Type.Kind == K.BigInt || c.Type.Kind == K.Float || c.Type.Kind == K.DateTime ? 8
                                : c.Type.Kind == K.SmallInt ? 2 : c.Type.Kind == K.TinyInt || c.Type.Kind == K.Bit ? 1 : c.Type.Kind == K.Decimal ? 9 : c.Type.Kind == K.Guid ? 16 : 4;
                            return Lit((short)len, TType.SmallInt);
                        }
                    case "SCHEMA_ID":
                        {
                            if (ps.Count == 0) return Lit(1, TType.Int);
                            string n = ToStr(Eval(ps[0], sc));
                            if (n.Equals("dbo", StringComparison.OrdinalIgnoreCase)) return Lit(1, TType.Int);
                            if (n.Equals("sys", StringComparison.OrdinalIgnoreCase)) return Lit(4, TType.Int);
                            return new Expr("(SELECT 1000000 + id FROM " + Q(St.DbL) + ".__objects WHERE type = 'SC' AND name = " + QS(n) + ")", TType.Int);
                        }
                    case "OBJECT_NAME": N(1); return new Expr("(SELECT name FROM " + Q(St.DbL) + ".__objects WHERE id = " + A(0).Sql + ")", TType.Str(128));
                    case "DB_NAME": return Lit(St.Db, TType.Str(128));
                    case "DB_ID":
                        {
                            string n = ps.Count > 0 ? Eval(ps[0], sc) as string : St.Db;
                            var d = E.Databases(St).FirstOrDefault(x => string.Equals(x.Key, n, StringComparison.OrdinalIgnoreCase));
                            return Lit(d.Key == null ? (object)DBNull.Value : (short)d.Value, TType.SmallInt);
                        }
                    case "SCHEMA_NAME": return Lit("dbo", TType.Str(128));
                    case "SERVERPROPERTY":
                        {
                            string p = (Eval(ps[0], sc) as string ?? "").ToLowerInvariant();
                            // Reported as SQL Server 2005 (9.x): DGISupport.UpdateInfo picks its catalog query by the major version (8 or 9).
                            string v = p == "productversion" ? "9.00.5000.00" : p == "productlevel" ? "RTM" : p == "edition" ? "Developer Edition (64-bit)"
                                : p == "servername" || p == "machinename" ? "localhost" : p == "collation" ? "SQL_Latin1_General_CP1_CI_AS" : p == "engineedition" ? "3" : null;
                            return Lit(v == null ? (object)DBNull.Value : v, TType.Str(128));
                        }
                    case "SCOPE_IDENTITY": return new Expr(P(St.Identity), TType.Identity);
                    case "IDENT_CURRENT":
                        {
                            var parts = SplitName(Eval(ps[0], sc) as string ?? "");
                            return new Expr("(SELECT seq FROM " + Q(St.DbL) + ".sqlite_sequence WHERE name = " + QS(parts[parts.Count - 1]) + " COLLATE NOCASE)", TType.Identity);
                        }
                    case "USER_NAME": case "CURRENT_USER": case "SESSION_USER": return Lit("dbo", TType.Str(128));
                    case "SUSER_SNAME": case "SUSER_NAME": case "SYSTEM_USER": return Lit(St.S.User, TType.Str(128));
                    case "HOST_NAME": return Lit(Environment.MachineName, TType.Str(128));
                    case "APP_NAME": return Lit("", TType.Str(128));
                    case "ERROR_MESSAGE": return Lit(St.Caught?.Message ?? (object)DBNull.Value, TType.Str(4000));
                    case "ERROR_NUMBER": return Lit(St.Caught != null ? (object)St.Caught.Number : DBNull.Value, TType.Int);
                    case "ERROR_SEVERITY": return Lit(St.Caught != null ? (object)(int)St.Caught.Severity : DBNull.Value, TType.Int);
                    case "ERROR_STATE": return Lit(St.Caught != null ? (object)(int)St.Caught.State : DBNull.Value, TType.Int);
                    case "ERROR_LINE": return Lit(St.Caught != null ? (object)0 : DBNull.Value, TType.Int);
                    case "ERROR_PROCEDURE": return Lit(St.Caught != null ? (object)(F.ProcName ?? "") : DBNull.Value, TType.Str(128));
                    case "XACT_STATE": return Lit(St.S.TranCount > 0 ? 1 : 0, TType.SmallInt);
                    case "IIF": throw NotSupported(fc);
                }
                throw new SqlError(195, "'" + fc.FunctionName.Value + "' is not a recognized built-in function name.");
            }

            string Over(FunctionCall fc, Scope sc)
            {
                var o = fc.OverClause;
                if (o == null) return "";
                if (o.WindowFrameClause != null || o.WindowName != null) throw NotSupported(o);
                var parts = new List<string>();
                if (o.Partitions.Count > 0) parts.Add("PARTITION BY " + string.Join(", ", o.Partitions.Select(p => X(p, sc).Sql)));
                if (o.OrderByClause != null)
                    parts.Add("ORDER BY " + string.Join(", ", o.OrderByClause.OrderByElements.Select(el =>
                    {
                        var x = X(el.Expression, sc);
                        return (x.Type.IsStr ? "(" + x.Sql + ") COLLATE TSQL" : x.Sql) + (el.SortOrder == SortOrder.Descending ? " DESC" : "");
                    })));
                return " OVER (" + string.Join(" ", parts) + ")";
            }

            /// <summary>Evaluates an argument now (OBJECT_ID, SERVERPROPERTY take constants or variables).</summary>
            object Eval(ScalarExpression e, Scope sc)
            {
                var x = X(e, sc);
                if (x.IsLit) return x.Lit ?? (object)DBNull.Value;
                if (e is VariableReference v) return F.Vars[v.Name].Value;
                using (var cmd = E.Cmd(St, "SELECT " + x.Sql, Ps)) return cmd.ExecuteScalar() ?? DBNull.Value;
            }
        }
    }
}
