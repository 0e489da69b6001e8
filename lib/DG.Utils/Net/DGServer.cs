// Stand-in for the client of the maker's licence server, which cannot be had here: it always refuses.
// No licence key exists, none is made or shipped, so LoadKey finds none and no feature is ever licensed.
namespace DG.Utils.Net
{
    public static class DGServer
    {
        public class LMH
        {
            public delegate void LogEventHandler(string sMsg);

            readonly LogEventHandler _log;
            string _sqlServer;
            string _sqlUser;
            string _sqlPassword;
            string _appName;
            int _versionMajor;
            int _versionMinor;

            public LMH(LogEventHandler log)
            {
                _log = log;
            }

            public void SetClientSqlServerInfo(string server, string user, string password, string appName)
            {
                _sqlServer = server;
                _sqlUser = user;
                _sqlPassword = password;
                _appName = appName;
            }

            public void SetClientVersion(int major, int minor)
            {
                _versionMajor = major;
                _versionMinor = minor;
            }

            /// <summary>Always false: there is no licence key.</summary>
            public bool LoadKey(bool retry, string path)
            {
                if (_log != null)
                    _log("No licence key for " + _appName + " " + _versionMajor + "." + _versionMinor + " on " + _sqlServer + ": the licence server is not available.");
                return false;
            }

            /// <summary>Always false: no feature is licensed.</summary>
            public bool IssueSiteLicense(int feature)
            {
                return false;
            }

            /// <summary>Always "": no feature is licensed.</summary>
            public string GetFeatureData(int feature)
            {
                return "";
            }
        }
    }
}
