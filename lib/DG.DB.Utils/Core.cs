using System;
using System.Globalization;

namespace DG.DB.Utils
{
    /// <summary>
    /// The company registry: rows of CoRegValues (ParentID, SubKey, Name, Type, Value) in the current database.
    /// Type 'D' holds a number (read back as an int), any other type text.
    /// </summary>
    public static class Core
    {
        /// <summary>
        /// Sub keys of the registry. Both members stand for the A/R settings: every name the callers read through
        /// RSK_GENERAL (ARGLID, ARCashGLID, ARUnappliedGLID, ARTermDiscountGLID, ARTermDiscountDeptID, the receipt counter R)
        /// is an A/R setting that is also read through AR, so both name one sub key and one receipt counter.
        /// </summary>
        public enum REG_SUBKEY_ENUM
        {
            RSK_GENERAL,
            AR
        }

        static string SubKey(REG_SUBKEY_ENUM key)
        {
            switch (key)
            {
                case REG_SUBKEY_ENUM.RSK_GENERAL:
                case REG_SUBKEY_ENUM.AR:
                    return @"Config\A/R";
                default:
                    throw new ArgumentOutOfRangeException("key");
            }
        }

        /// <summary>The value (int for type 'D', else string), or null when there is none. No parent (NULL) is 0, no sub key (NULL) is "", as in Co_GetRegValue.</summary>
        public static object GetRegValue(int parentID, string subKey, string name)
        {
            SQLString ss = new SQLString();
            ss.Append("SELECT Type, Value FROM CoRegValues ");
            ss.Append("WHERE ISNULL(ParentID, 0) = [@ParentID] AND ISNULL(SubKey, '') = [@SubKey] AND Name = [@Name]");
            ss.addInt("@ParentID", parentID);
            ss.addString("@SubKey", subKey ?? "");
            ss.addString("@Name", name);

            Results rs = null;
            try
            {
                if (!Connection.ExecuteSQLStringWithRs(ss, out rs) || rs.FieldValueIsNull("Value"))
                    return null;
                string value = rs.FieldValueString("Value");
                if (rs.NZFieldValueString("Type").Trim().ToUpperInvariant() == "D")
                    return Convert.ToInt32(value, CultureInfo.InvariantCulture);
                return value;
            }
            finally
            {
                Connection.CloseResults(rs);
            }
        }

        /// <summary>The value as text; "" when there is none.</summary>
        public static string GetRegValueEZ(REG_SUBKEY_ENUM key, string name)
        {
            return Convert.ToString(GetRegValue(Basic.IDNull, SubKey(key), name), CultureInfo.InvariantCulture);
        }

        /// <summary>The value as an int; 0 when there is none.</summary>
        public static int GetRegValueEZInt(REG_SUBKEY_ENUM key, string name)
        {
            return Convert.ToInt32(GetRegValue(Basic.IDNull, SubKey(key), name), CultureInfo.InvariantCulture);
        }

        /// <summary>The next number of a registry counter (Co_GetRegCounter hands it out and advances it).</summary>
        public static string GetRegCounterEZ(REG_SUBKEY_ENUM key, string name)
        {
            Command cmd = new Command();
            cmd.SetProcedure("Co_GetRegCounter");
            cmd.AddString("@vs_UserID", DG.Environment.Common.AppUserName);
            cmd.AddZNInt("@vi_ParentID", Basic.IDNull);
            cmd.AddString("@vs_SubKey", SubKey(key));
            cmd.AddString("@vs_Name", name);
            cmd.AddString("@rs_Counter", "", 255, Command.ParameterDirection.Output);
            Connection.ExecuteCommand(cmd);
            return cmd.ParameterString("@rs_Counter").Trim();
        }

        /// <summary>A value of the system database's Config table.</summary>
        public static string GetCoSystemRegValueString(string name)
        {
            SQLString ss = new SQLString();
            ss.Append("SELECT Value FROM CoSystem..Config WHERE Name = [@Name]");
            ss.addString("@Name", name);
            return Connection.GetSingleDBValueString(ss.getSQLString());
        }
    }
}
