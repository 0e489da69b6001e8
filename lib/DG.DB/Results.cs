using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Globalization;
using DG.DB.Utils;

namespace DG.DB
{
    /// <summary>
    /// The rows a query or procedure returned, buffered (every result set is read before the reader closes, so the
    /// connection is free for other commands while the caller walks the rows). Positioned on the first row of the first set.
    /// Fields by name (case-insensitive, the first column of that name wins) or ordinal. FieldValue* throw on NULL where a
    /// cast would; NZ* map NULL to ""/0/false/DateTime.MinValue.
    /// </summary>
    public class Results
    {
        class ResultSet
        {
            public string[] Names;
            public Type[] Types;
            public List<object[]> Rows = new List<object[]>();
        }

        readonly List<ResultSet> _sets = new List<ResultSet>();
        int _set;
        int _row;

        /// <summary>No rows.</summary>
        public Results()
        {
        }

        internal Results(SqlDataReader reader)
        {
            do
            {
                if (reader.FieldCount == 0)
                    continue;
                ResultSet set = new ResultSet();
                set.Names = new string[reader.FieldCount];
                set.Types = new Type[reader.FieldCount];
                for (int i = 0; i < reader.FieldCount; i++)
                {
                    set.Names[i] = reader.GetName(i);
                    set.Types[i] = reader.GetFieldType(i);
                }
                while (reader.Read())
                {
                    object[] row = new object[reader.FieldCount];
                    reader.GetValues(row);
                    set.Rows.Add(row);
                }
                _sets.Add(set);
            }
            while (reader.NextResult());
        }

        internal void Close()
        {
            _sets.Clear();
            _set = 0;
            _row = 0;
        }

        #region Navigation

        /// <summary>True while positioned on a row (not at the end).</summary>
        public bool HasMoreRecords()
        {
            return _set < _sets.Count && _row < _sets[_set].Rows.Count;
        }

        public void MoveNext()
        {
            _row++;
        }

        public void MoveFirst()
        {
            _row = 0;
        }

        /// <summary>Number of rows in the current result set.</summary>
        public int RecordCount()
        {
            return _set < _sets.Count ? _sets[_set].Rows.Count : 0;
        }

        /// <summary>True when another result set follows the current one.</summary>
        public bool HasMoreResults()
        {
            return _set + 1 < _sets.Count;
        }

        /// <summary>Moves to the first row of the next result set.</summary>
        public void NextResults()
        {
            _set++;
            _row = 0;
        }

        #endregion

        #region Raw values

        int Ordinal(string name)
        {
            ResultSet set = CurrentSet();
            for (int i = 0; i < set.Names.Length; i++)
                if (string.Equals(set.Names[i], name, StringComparison.OrdinalIgnoreCase))
                    return i;
            throw new IndexOutOfRangeException("No column named " + name + " in the results.");
        }

        ResultSet CurrentSet()
        {
            if (_set >= _sets.Count)
                throw new InvalidOperationException("No result set.");
            return _sets[_set];
        }

        object Value(int ordinal)
        {
            ResultSet set = CurrentSet();
            if (_row >= set.Rows.Count)
                throw new InvalidOperationException("No current row: the end of the results was reached.");
            return set.Rows[_row][ordinal];
        }

        object Value(string name)
        {
            return Value(Ordinal(name));
        }

        /// <summary>The value, or an InvalidCastException when it is NULL.</summary>
        object NotNull(string name)
        {
            object value = Value(name);
            if (value is DBNull)
                throw new InvalidCastException("Column " + name + " is NULL.");
            return value;
        }

        /// <summary>The empty value of the column's type: "" for text, zero/false/DateTime.MinValue for value types.</summary>
        object NZ(int ordinal)
        {
            object value = Value(ordinal);
            if (!(value is DBNull))
                return value;
            Type type = CurrentSet().Types[ordinal];
            return type.IsValueType ? Activator.CreateInstance(type) : "";
        }

        static int ForceInt(object value)
        {
            return (int)Convert.ToDouble(value, CultureInfo.InvariantCulture);
        }

        #endregion

        #region FieldValue (NULL throws)

        /// <summary>The value as the server typed it; DBNull.Value for NULL.</summary>
        public object FieldValue(string name)
        {
            return Value(name);
        }

        public bool FieldValueIsNull(string name)
        {
            return Value(name) is DBNull;
        }

        public string FieldValueString(string name)
        {
            return Convert.ToString(NotNull(name));
        }

        public int FieldValueInt(string name)
        {
            return Convert.ToInt32(NotNull(name));
        }

        public int FieldValueInt(int ordinal)
        {
            return Convert.ToInt32(Value(ordinal));
        }

        public int FieldValueID(string name)
        {
            return Convert.ToInt32(NotNull(name));
        }

        /// <summary>Any number or numeric text, truncated to an int.</summary>
        public int FieldValueForceInt(string name)
        {
            return ForceInt(NotNull(name));
        }

        public bool FieldValueBool(string name)
        {
            return Convert.ToBoolean(NotNull(name));
        }

        public double FieldValueDouble(string name)
        {
            return Convert.ToDouble(NotNull(name));
        }

        public DateTime FieldValueDateTime(string name)
        {
            return Convert.ToDateTime(NotNull(name));
        }

        #endregion

        #region NZFieldValue (NULL gives the empty value)

        /// <summary>The value as the server typed it; NULL gives the empty value of the column's type.</summary>
        public object NZFieldValue(string name)
        {
            return NZ(Ordinal(name));
        }

        public object NZFieldValue(int ordinal)
        {
            return NZ(ordinal);
        }

        public string NZFieldValueString(string name)
        {
            object value = Value(name);
            return value is DBNull ? "" : Convert.ToString(value);
        }

        public int NZFieldValueInt(string name)
        {
            object value = Value(name);
            return value is DBNull ? 0 : Convert.ToInt32(value);
        }

        /// <summary>Basic.IDNull for NULL.</summary>
        public int NZFieldValueID(string name)
        {
            object value = Value(name);
            return value is DBNull ? Basic.IDNull : Convert.ToInt32(value);
        }

        public int NZFieldValueForceInt(string name)
        {
            object value = Value(name);
            return value is DBNull ? 0 : ForceInt(value);
        }

        public bool NZFieldValueBool(string name)
        {
            object value = Value(name);
            return value is DBNull ? false : Convert.ToBoolean(value);
        }

        public double NZFieldValueDouble(string name)
        {
            object value = Value(name);
            return value is DBNull ? 0 : Convert.ToDouble(value);
        }

        public DateTime NZFieldValueDateTime(string name)
        {
            object value = Value(name);
            return value is DBNull ? DateTime.MinValue : Convert.ToDateTime(value);
        }

        public currency NZFieldValueCurrency(string name)
        {
            object value = Value(name);
            return value is DBNull ? new currency(0m) : new currency(Convert.ToDecimal(value));
        }

        #endregion
    }
}
