using System;
using System.Globalization;
using DG.DB;
using DG.DB.Utils;

namespace DG.EA.BL
{
    /// <summary>G/L periods of the modules (GLPeriods) and the SQL values the business objects write.</summary>
    public static class CoDBUtilities
    {
        /// <summary>The modules whose post period callers ask for.</summary>
        public enum GL_PERIOD_MODULE_ENUM
        {
            GLPM_GL,
            AR
        }

        /// <summary>The period the module posts into: its first period not closed in GLPeriods (see GetPostPeriod).</summary>
        public static int GL_GetPeriod(GL_PERIOD_MODULE_ENUM module)
        {
            switch (module)
            {
                case GL_PERIOD_MODULE_ENUM.GLPM_GL:
                    return GetPostPeriod("GLClosed");
                case GL_PERIOD_MODULE_ENUM.AR:
                    return GetPostPeriod("ARClosed");
                default:
                    throw new ArgumentOutOfRangeException("module");
            }
        }

        /// <summary>
        /// The first period of GLPeriods that closedColumn does not mark closed; when every period is closed, the period
        /// of the day after the last one; 0 (no period closed) when GLPeriods is empty.
        /// </summary>
        internal static int GetPostPeriod(string closedColumn)
        {
            Results rs;
            Connection.GetResults("SELECT MIN(Period) AS Period FROM GLPeriods WHERE " + closedColumn + " = 0", out rs);
            bool open = rs.HasMoreRecords() && !rs.FieldValueIsNull("Period");
            int period = open ? rs.FieldValueInt("Period") : 0;
            Connection.CloseResults(rs);
            if (open)
                return period;

            Connection.GetResults("SELECT MAX(EndDate) AS EndDate FROM GLPeriods", out rs);
            bool any = rs.HasMoreRecords() && !rs.FieldValueIsNull("EndDate");
            DateTime lastEnd = any ? rs.FieldValueDateTime("EndDate") : Basic.DateNull;
            Connection.CloseResults(rs);
            return any ? DatePeriod(lastEnd.Date.AddDays(1)) : 0;
        }

        /// <summary>The period of GLPeriods that holds the date, else the calendar month's (yyyymm).</summary>
        internal static int DatePeriod(DateTime date)
        {
            SQLString ss = new SQLString();
            ss.Append("SELECT Period FROM GLPeriods WHERE StartDate <= [@Date] AND EndDate >= [@Date]");
            ss.addDateTime("@Date", date.Date);
            Results rs;
            bool found = Connection.ExecuteSQLStringWithRs(ss, out rs);
            int period = found ? rs.FieldValueInt("Period") : date.Year * 100 + date.Month;
            Connection.CloseResults(rs);
            return period;
        }

        /// <summary>True when the module's closed column marks the period closed.</summary>
        internal static bool PeriodClosed(string closedColumn, int period)
        {
            SQLString ss = new SQLString();
            ss.Append("SELECT COUNT(*) FROM GLPeriods WHERE Period = [@Period] AND " + closedColumn + " = 1");
            ss.addInt("@Period", period);
            return Connection.GetSingleDBValueInt(ss.getSQLString()) > 0;
        }

        #region SQL values

        /// <summary>The ID, or NULL for Basic.IDNull.</summary>
        internal static string IDValue(int id)
        {
            return id == Basic.IDNull ? "NULL" : id.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>A money literal (4 places).</summary>
        internal static string MoneyValue(decimal amount)
        {
            return Math.Round(amount, 4, MidpointRounding.AwayFromZero).ToString(CultureInfo.InvariantCulture);
        }

        internal static string MoneyValue(double amount)
        {
            return MoneyValue((decimal)amount);
        }

        /// <summary>The date, or NULL for Basic.DateNull and earlier.</summary>
        internal static string DateValue(DateTime date)
        {
            return date <= Basic.DateNull ? "NULL" : "'" + Basic.GetSQLDateString(date) + "'";
        }

        #endregion
    }
}
