using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using DG.DB.Utils;

namespace DG.DB
{
    /// <summary>
    /// SQL text with [@Name] markers. The add* binders give a marker its SQL literal (before or after the Append that
    /// holds it); getSQLString() replaces every bound marker in one pass (substituted text is not scanned again).
    /// Marker names are exact-case; unbound markers stay as written.
    /// </summary>
    public class SQLString
    {
        readonly StringBuilder _text = new StringBuilder();
        readonly Dictionary<string, string> _values = new Dictionary<string, string>(StringComparer.Ordinal);

        public SQLString()
        {
        }

        public SQLString(string text)
        {
            Append(text);
        }

        /// <summary>The text, with value bound as a string to its first marker.</summary>
        public SQLString(string text, string value)
        {
            Append(text);
            int start = text.IndexOf("[@", StringComparison.Ordinal);
            int end = start < 0 ? -1 : text.IndexOf(']', start);
            if (end > 0)
                addString(text.Substring(start + 1, end - start - 1), value);
        }

        internal bool IsEmpty
        {
            get { return _text.ToString().Trim().Length == 0; }
        }

        public void Append(string text)
        {
            _text.Append(text);
        }

        /// <summary>Clears the text and the bindings.</summary>
        public void Reset()
        {
            _text.Length = 0;
            _values.Clear();
        }

        #region Binders (name with the @)

        /// <summary>N'…' with quotes doubled; NULL for null.</summary>
        public void addString(string name, string value)
        {
            _values[name] = StringLiteral(value);
        }

        /// <summary>N'…' of at most maxLen characters.</summary>
        public void addString(string name, string value, int maxLen)
        {
            _values[name] = StringLiteral(Truncate(value, maxLen));
        }

        public void addInt(string name, int value)
        {
            _values[name] = value.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>NULL for Basic.IDNull.</summary>
        public void addID(string name, int value)
        {
            _values[name] = value == Basic.IDNull ? "NULL" : value.ToString(CultureInfo.InvariantCulture);
        }

        public void addDouble(string name, double value)
        {
            _values[name] = DoubleLiteral(value);
        }

        public void addBool(string name, bool value)
        {
            _values[name] = BoolLiteral(value);
        }

        /// <summary>'yyyy-MM-dd HH:mm:ss.fff'.</summary>
        public void addDateTime(string name, DateTime value)
        {
            _values[name] = DateLiteral(value);
        }

        /// <summary>Inserted verbatim (identifiers, expressions, values already quoted).</summary>
        public void addPreparedString(string name, string value)
        {
            _values[name] = value;
        }

        #endregion

        public string getSQLString()
        {
            string text = _text.ToString();
            StringBuilder sql = new StringBuilder(text.Length);
            int pos = 0;
            while (pos < text.Length)
            {
                int start = text.IndexOf("[@", pos, StringComparison.Ordinal);
                int end = start < 0 ? -1 : text.IndexOf(']', start);
                if (end < 0)
                    break;
                string value;
                sql.Append(text, pos, start - pos);
                if (_values.TryGetValue(text.Substring(start + 1, end - start - 1), out value))
                    sql.Append(value);
                else
                    sql.Append(text, start, end - start + 1);
                pos = end + 1;
            }
            sql.Append(text, pos, text.Length - pos);
            return sql.ToString();
        }

        public override string ToString()
        {
            return getSQLString();
        }

        #region SQL literals (shared with SQLStatement and Basic)

        internal static string StringLiteral(string value)
        {
            return value == null ? "NULL" : "N'" + value.Replace("'", "''") + "'";
        }

        internal static string Truncate(string value, int maxLen)
        {
            return value != null && value.Length > maxLen ? value.Substring(0, maxLen) : value;
        }

        internal static string DoubleLiteral(double value)
        {
            return value.ToString("R", CultureInfo.InvariantCulture);
        }

        internal static string BoolLiteral(bool value)
        {
            return value ? "1" : "0";
        }

        internal static string DateLiteral(DateTime value)
        {
            return "'" + Basic.GetSQLDateString(value) + "'";
        }

        #endregion
    }
}
