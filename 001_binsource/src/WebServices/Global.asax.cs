using System;
using System.IO;
using System.Configuration;
using System.Web;
using System.Web.Hosting;

namespace WebServices
{
    public class Global : eci.stg.api.foundation.ExtendableHttpApplication
    {
        static Object assemblyResolver = null;
        Object EnsureAssemblyResolver()
        {
            if (assemblyResolver == null)
            {
                DG.Utils.AsMgr resolver = new DG.Utils.AsMgr();
                assemblyResolver = resolver;
                resolver.Hook(AppDomain.CurrentDomain);
                string baseDir = System.Web.HttpContext.Current.Server.MapPath("");
                baseDir = Path.GetDirectoryName(baseDir);
                resolver.Init0( baseDir );
            }
            return assemblyResolver;
        }
        protected override void Application_Start()
        {
            AppDomain.CurrentDomain.SetData("ORIGINATING_APPNAME", AppName);
            EnsureAssemblyResolver();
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
            EnsureAssemblyResolver();
        }
    }
}
