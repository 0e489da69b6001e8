using System;
using System.IO;
using System.Configuration;
using System.Web;
using System.Web.Hosting;

namespace WebServices
{
    public class Global : eci.stg.api.foundation.ExtendableHttpApplication
    {
        static Object rslv = null;
        Object Stage1()
        {
            if (rslv == null)
            {
                DG.Utils.AsMgr x = new DG.Utils.AsMgr();
                rslv = x;
                x.Hook(AppDomain.CurrentDomain);
                string baseDir = System.Web.HttpContext.Current.Server.MapPath("");
                baseDir = Path.GetDirectoryName(baseDir);
                x.Init0( baseDir );
            }
            return rslv;
        }
        protected override void Application_Start()
        {
            AppDomain.CurrentDomain.SetData("ORIGINATING_APPNAME", AppName);
            Stage1();
            base.Application_Start();
        }

        string AppName
        {
            get { 
                try { return "PIP/PublicAPI (" + HostingEnvironment.SiteName + " on " + Environment.MachineName + ")"; }
                catch { return "PublicAPI"; }
            }
        }

        protected void Application_BeginRequest(Object sender, EventArgs e)
        {
            int commandTimeout = 0;
            if (ConfigurationManager.AppSettings["CommandTimeout"] != null && int.TryParse(ConfigurationManager.AppSettings["CommandTimeout"].ToString(), out commandTimeout))
            {
                DG.DB.Connection.SetCommandTimeout(commandTimeout);
            }
            ReturnValues.Errors.ClearInstance();    // the worker thread's messages belong to its last request
            Stage1();
        }
    }
}
