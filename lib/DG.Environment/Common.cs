using System;

namespace DG.Environment
{
    /// <summary>What the running program is and who it is working for.</summary>
    public static class Common
    {
        [ThreadStatic] static string _appUserName;

        /// <summary>The name the application gave itself (AppDomain data ORIGINATING_APPNAME), else "PublicAPI".</summary>
        public static string ExecutingAppName
        {
            get { return AppDomain.CurrentDomain.GetData("ORIGINATING_APPNAME") as string ?? "PublicAPI"; }
        }

        /// <summary>The program's version: the version of this assembly (one version for every assembly of the program).</summary>
        public static string ExecutingAppVersion
        {
            get { return typeof(Common).Assembly.GetName().Version.ToString(); }
        }

        /// <summary>The user the current request works for (per thread).</summary>
        public static string AppUserName
        {
            get { return _appUserName; }
            set { _appUserName = value; }
        }
    }
}
