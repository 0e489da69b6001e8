using System;
using System.Data.SqlClient;

namespace ApplicationCompliance
{
    public enum AppName
    {
        PublicApi
    }

    /// <summary>Checks that a company database's version (CoVersion.Version) is the program's version.</summary>
    public class VersionCompatibility
    {
        readonly string _connectionString;

        public VersionCompatibility(AppName app, string server, string database, string user, string password)
        {
            SqlConnectionStringBuilder csb = new SqlConnectionStringBuilder();
            csb.DataSource = server;
            csb.InitialCatalog = database;
            csb.UserID = user;
            csb.Password = password;
            csb.ApplicationName = app.ToString();
            csb.Pooling = false;
            _connectionString = csb.ConnectionString;
        }

        /// <summary>Throws when Major.Minor.Build of the program's version and the database's differ.</summary>
        public void EnsureCompanyCompatibility(string programVersion)
        {
            string databaseVersion;
            using (SqlConnection connection = new SqlConnection(_connectionString))
            using (SqlCommand cmd = new SqlCommand("SELECT Version FROM CoVersion", connection))
            {
                connection.Open();
                databaseVersion = Convert.ToString(cmd.ExecuteScalar()).Trim();
            }
            if (MajorMinorBuild(programVersion) != MajorMinorBuild(databaseVersion))
                throw new ApplicationException("This version of PIP (" + programVersion + ") does not match the company database version (" + databaseVersion + ").");
        }

        static string MajorMinorBuild(string version)
        {
            string[] parts = version.Split('.');
            return string.Join(".", parts, 0, Math.Min(parts.Length, 3));
        }
    }
}
