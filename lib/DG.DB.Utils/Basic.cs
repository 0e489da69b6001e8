using System;
using System.Globalization;

namespace DG.DB.Utils
{
    /// <summary>The data layer's null markers and SQL text helpers.</summary>
    public static class Basic
    {
        /// <summary>"No ID": what NZFieldValueInt gives for NULL, sent as NULL by AddZNInt/addID.</summary>
        public const int IDNull = 0;

        /// <summary>"No date": 1753-01-01, the smallest SQL Server datetime (an invalid DateTime_ex's value).</summary>
        public static readonly DateTime DateNull = new DateTime(1753, 1, 1);

        /// <summary>The date as 'yyyy-MM-dd HH:mm:ss.fff' text, without quotes (callers put it inside '…').</summary>
        public static string GetSQLDateString(DateTime value)
        {
            return value.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture);
        }

        /// <summary>A string literal: N'…' with quotes doubled; NULL for null.</summary>
        public static string SQLQuotedString(string value)
        {
            return SQLString.StringLiteral(value);
        }

        /// <summary>A string literal ready for addPreparedString: N'…' with quotes doubled; NULL for null.</summary>
        public static string PrepareStringSQL(string value)
        {
            return SQLString.StringLiteral(value);
        }
    }
}
