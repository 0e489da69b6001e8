using System;
using DG.DB;
using DG.DB.Utils;

namespace DG.EA.BL
{
    /// <summary>Out-cost rates (ICOutCostRates): what is added to an item's cost when a sales rep sells it.</summary>
    public class CoICOutCostManager
    {
        /// <summary>
        /// The rate (a fraction) of the out-cost group in force on the date: the sales rep's own rate when the group has one,
        /// else the group's rate for every rep, in which case salesRepID is set to Basic.IDNull. 0 when the group has no rate.
        /// </summary>
        public double CalcOutCostRate(ref int salesRepID, int outCostGroupID, DateTime date)
        {
            SQLString ss = new SQLString();
            ss.Append("SELECT TOP 1 Rate, ISNULL(SalesRepID, 0) AS SalesRepID FROM ICOutCostRates ");
            ss.Append("WHERE OutCostGroupID = [@GroupID] AND EffectiveDate <= [@Date] AND (SalesRepID = [@RepID] OR SalesRepID IS NULL) ");
            ss.Append("ORDER BY CASE WHEN SalesRepID IS NULL THEN 1 ELSE 0 END, EffectiveDate DESC");
            ss.addInt("@GroupID", outCostGroupID);
            ss.addDateTime("@Date", date);
            ss.addInt("@RepID", salesRepID);
            Results rs = null;
            try
            {
                if (!Connection.ExecuteSQLStringWithRs(ss, out rs))
                {
                    salesRepID = Basic.IDNull;
                    return 0;
                }
                salesRepID = rs.FieldValueInt("SalesRepID");
                return rs.FieldValueDouble("Rate");
            }
            finally
            {
                Connection.CloseResults(rs);
            }
        }
    }
}
