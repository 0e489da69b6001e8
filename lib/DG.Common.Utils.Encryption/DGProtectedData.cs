using System;
using System.Security.Cryptography;
using System.Text;
using DG.DB;

namespace DG.Common.Utils.Encryption
{
    /// <summary>
    /// Checks secrets kept in the company database (the DG.DB connection's current database). The one kind there is:
    /// a user's password, kept in CoUsers.Password as the upper-case hex SHA-256 of UTF-8 "lower(user):password"
    /// (for an admin: printf '%s' 'admin:secret' | sha256sum).
    /// </summary>
    public class DGProtectedData
    {
        public enum RequestContext
        {
            PublicAPI
        }

        static readonly DGProtectedData _instance = new DGProtectedData();

        public static DGProtectedData Instance
        {
            get { return _instance; }
        }

        /// <summary>True when user is an active CoUsers row whose Password is the hash of user and password.</summary>
        public bool TestValue(RequestContext context, string key, DGProtectedDataValue.enmCategory category, string user, string password)
        {
            SQLString ss = new SQLString();
            ss.Append("SELECT Password FROM CoUsers WHERE UserID = [@UserID] AND Active = 1");
            ss.addString("@UserID", user);

            Results rs = null;
            try
            {
                if (!Connection.ExecuteSQLStringWithRs(ss, out rs))
                    return false;
                return string.Equals(rs.NZFieldValueString("Password").Trim(), PasswordHash(user, password), StringComparison.OrdinalIgnoreCase);
            }
            finally
            {
                Connection.CloseResults(rs);
            }
        }

        static string PasswordHash(string user, string password)
        {
            using (SHA256 sha = SHA256.Create())
            {
                byte[] hash = sha.ComputeHash(Encoding.UTF8.GetBytes(user.ToLowerInvariant() + ":" + password));
                return BitConverter.ToString(hash).Replace("-", "");
            }
        }
    }

    public class DGProtectedDataValue
    {
        public enum enmCategory
        {
            xpUser
        }
    }
}
