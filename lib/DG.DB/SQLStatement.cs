using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using DG.DB.Utils;

namespace DG.DB
{
    /// <summary>An INSERT or UPDATE of one table built from column values; Where holds the UPDATE's condition.</summary>
    public class SQLStatement
    {
        /// <summary>The kinds callers pass, in every spelling they use.</summary>
        public enum StatementType
        {
            Insert,
            Update,
            stUpdate = Update,
            UPDATE = Update
        }

        string _table;
        readonly List<string> _columns = new List<string>();
        readonly List<string> _values = new List<string>();
        readonly SQLString _where = new SQLString();

        public SQLStatement()
        {
        }

        public SQLStatement(string table)
        {
            Reset(table);
        }

        public SQLString Where
        {
            get { return _where; }
        }

        /// <summary>Starts over on a table: no columns, empty Where.</summary>
        public void Reset(string table)
        {
            _table = table;
            _columns.Clear();
            _values.Clear();
            _where.Reset();
        }

        #region Column values

        /// <summary>N'…' with quotes doubled; NULL for null.</summary>
        public void addString(string column, string value)
        {
            Set(column, SQLString.StringLiteral(value));
        }

        /// <summary>N'…' of at most maxLen characters (the column's width).</summary>
        public void addString(string column, string value, int maxLen)
        {
            Set(column, SQLString.StringLiteral(SQLString.Truncate(value, maxLen)));
        }

        public void addInt(string column, int value)
        {
            Set(column, value.ToString(CultureInfo.InvariantCulture));
        }

        public void addDouble(string column, double value)
        {
            Set(column, SQLString.DoubleLiteral(value));
        }

        public void addBool(string column, bool value)
        {
            Set(column, SQLString.BoolLiteral(value));
        }

        public void addDateTime(string column, DateTime value)
        {
            Set(column, SQLString.DateLiteral(value));
        }

        /// <summary>NULL for Basic.DateNull (1753-01-01) and earlier.</summary>
        public void addZNDateTime(string column, DateTime value)
        {
            Set(column, value <= Basic.DateNull ? "NULL" : SQLString.DateLiteral(value));
        }

        /// <summary>A raw SQL expression: GetDate(), a subquery, a value already quoted.</summary>
        public void addPreparedString(string column, string expression)
        {
            Set(column, expression);
        }

        /// <summary>A column set twice keeps its last value.</summary>
        void Set(string column, string value)
        {
            for (int i = 0; i < _columns.Count; i++)
            {
                if (string.Equals(_columns[i], column, StringComparison.OrdinalIgnoreCase))
                {
                    _values[i] = value;
                    return;
                }
            }
            _columns.Add(column);
            _values.Add(value);
        }

        #endregion

        internal string GetSQL(StatementType type)
        {
            if (string.IsNullOrEmpty(_table))
                throw new InvalidOperationException("The statement has no table.");
            if (_columns.Count == 0 && type == StatementType.Update)
                return null;    // nothing to set: the update is a no-op
            if (_columns.Count == 0)
                throw new InvalidOperationException("The statement on " + _table + " has no columns.");

            StringBuilder sql = new StringBuilder();
            if (type == StatementType.Insert)
            {
                sql.Append("INSERT INTO ").Append(_table).Append(" (").Append(string.Join(", ", _columns));
                sql.Append(") VALUES (").Append(string.Join(", ", _values)).Append(")");
            }
            else
            {
                sql.Append("UPDATE ").Append(_table).Append(" SET ");
                for (int i = 0; i < _columns.Count; i++)
                    sql.Append(i == 0 ? "" : ", ").Append(_columns[i]).Append(" = ").Append(_values[i]);
                if (!_where.IsEmpty)
                    sql.Append(" WHERE ").Append(_where.getSQLString());
            }
            return sql.ToString();
        }
    }
}
