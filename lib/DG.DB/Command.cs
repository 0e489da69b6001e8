using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using DG.DB.Utils;

namespace DG.DB
{
    /// <summary>A stored procedure call: its name and typed parameters, run through Connection.ExecuteCommand*.</summary>
    public class Command
    {
        /// <summary>The directions callers pass, in every spelling they use. Output is sent as INPUT OUTPUT (as T-SQL's OUTPUT is), so the caller's value goes in.</summary>
        public enum ParameterDirection
        {
            Input = 1,
            Output = 2,
            cpOutput = Output,
            dpOutput = Output,
            OUTPUT = Output
        }

        /// <summary>Size of a string output parameter whose caller gives none.</summary>
        const int DefaultOutputStringSize = 4000;

        string _procedure;
        readonly List<SqlParameter> _parameters = new List<SqlParameter>();

        internal string ProcedureName
        {
            get
            {
                if (string.IsNullOrEmpty(_procedure))
                    throw new InvalidOperationException("No procedure was set on the command.");
                return _procedure;
            }
        }

        /// <summary>Sets (or replaces) the procedure's name; parameters added before stay.</summary>
        public void SetProcedure(string name)
        {
            _procedure = name.Trim();
        }

        /// <summary>parameterCount: how many parameters the caller is about to add.</summary>
        public void SetProcedure(string name, int parameterCount)
        {
            SetProcedure(name);
            if (_parameters.Capacity < parameterCount)
                _parameters.Capacity = parameterCount;
        }

        /// <summary>Removes the parameters; the procedure's name stays.</summary>
        public void ClearParameters()
        {
            _parameters.Clear();
        }

        #region Parameters

        public void AddInt(string name, int value)
        {
            Add(name, SqlDbType.Int, value, ParameterDirection.Input);
        }

        public void AddInt(string name, int value, ParameterDirection direction)
        {
            Add(name, SqlDbType.Int, value, direction);
        }

        public void AddID(string name, int value)
        {
            Add(name, SqlDbType.Int, value, ParameterDirection.Input);
        }

        public void AddID(string name, int value, ParameterDirection direction)
        {
            Add(name, SqlDbType.Int, value, direction);
        }

        public void AddString(string name, string value)
        {
            Add(name, SqlDbType.NVarChar, value, ParameterDirection.Input);
        }

        public void AddString(string name, string value, int size)
        {
            Add(name, SqlDbType.NVarChar, value, ParameterDirection.Input).Size = size;
        }

        public void AddString(string name, string value, ParameterDirection direction)
        {
            SqlParameter p = Add(name, SqlDbType.NVarChar, value, direction);
            if (direction != ParameterDirection.Input)
                p.Size = DefaultOutputStringSize;
        }

        public void AddString(string name, string value, int size, ParameterDirection direction)
        {
            Add(name, SqlDbType.NVarChar, value, direction).Size = size;
        }

        public void AddDouble(string name, double value)
        {
            Add(name, SqlDbType.Float, value, ParameterDirection.Input);
        }

        public void AddDouble(string name, double value, ParameterDirection direction)
        {
            Add(name, SqlDbType.Float, value, direction);
        }

        /// <summary>Precision and scale come from the value.</summary>
        public void AddDecimal(string name, decimal value)
        {
            _parameters.Add(new SqlParameter(name, value));
        }

        public void AddBool(string name, bool value)
        {
            Add(name, SqlDbType.Bit, value, ParameterDirection.Input);
        }

        public void AddDateTime(string name, DateTime value)
        {
            Add(name, SqlDbType.DateTime, value, ParameterDirection.Input);
        }

        /// <summary>NULL for Basic.IDNull (0).</summary>
        public void AddZNInt(string name, int value)
        {
            Add(name, SqlDbType.Int, value == Basic.IDNull ? (object)null : value, ParameterDirection.Input);
        }

        /// <summary>NULL for "" (and null).</summary>
        public void AddZNString(string name, string value)
        {
            Add(name, SqlDbType.NVarChar, string.IsNullOrEmpty(value) ? null : value, ParameterDirection.Input);
        }

        /// <summary>NULL for 0.</summary>
        public void AddZNDouble(string name, double value)
        {
            Add(name, SqlDbType.Float, value == 0 ? (object)null : value, ParameterDirection.Input);
        }

        /// <summary>NULL for Basic.DateNull (1753-01-01) and earlier.</summary>
        public void AddZNDateTime(string name, DateTime value)
        {
            Add(name, SqlDbType.DateTime, value <= Basic.DateNull ? (object)null : value, ParameterDirection.Input);
        }

        SqlParameter Add(string name, SqlDbType type, object value, ParameterDirection direction)
        {
            SqlParameter p = new SqlParameter(name, type);
            p.Value = value ?? DBNull.Value;
            p.Direction = direction == ParameterDirection.Input ? System.Data.ParameterDirection.Input : System.Data.ParameterDirection.InputOutput;
            _parameters.Add(p);
            return p;
        }

        internal void AttachParameters(SqlCommand cmd)
        {
            foreach (SqlParameter p in _parameters)
                cmd.Parameters.Add(p);
        }

        #endregion

        #region Output values

        public int ParameterInt(string name)
        {
            return Convert.ToInt32(Parameter(name).Value);
        }

        /// <summary>0 when the value is NULL.</summary>
        public int NZParameterInt(string name)
        {
            object value = Parameter(name).Value;
            return value is DBNull ? 0 : Convert.ToInt32(value);
        }

        public double ParameterDouble(string name)
        {
            return Convert.ToDouble(Parameter(name).Value);
        }

        /// <summary>null when the value is NULL.</summary>
        public string ParameterString(string name)
        {
            object value = Parameter(name).Value;
            return value is DBNull ? null : Convert.ToString(value);
        }

        SqlParameter Parameter(string name)
        {
            foreach (SqlParameter p in _parameters)
                if (string.Equals(p.ParameterName, name, StringComparison.OrdinalIgnoreCase))
                    return p;
            throw new ArgumentException("The command has no parameter " + name + ".", "name");
        }

        #endregion
    }
}
