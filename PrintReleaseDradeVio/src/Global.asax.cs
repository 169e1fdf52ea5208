/*
 * Sets up application and session state. Application_Start creates the ApplicationSettings
 * instance that allocates the shared device dictionaries, copies the WebService setting from
 * web.config into Application["WebService"] for the pages that read it, and starts the
 * authentication browser server, ignoring any failure. Session_Start seeds the session keys that
 * pages cast when they read them.
 */
using System;
using System.Collections;
using System.Configuration;
using System.Web;
using System.Web.Security;
using System.Web.SessionState;
using System.Collections.Generic;
using PrintRelease_DradeVio.AppCode;

namespace PrintRelease_DradeVio
{
    public class Global : System.Web.HttpApplication
    {
        protected void Application_Start(object sender, EventArgs e)
        {
            // The instance is not kept; constructing it is what creates the static dictionaries
            // every page uses.
            ApplicationSettings appSettings = new ApplicationSettings();

            //Read out the WebService url from the web.config.
            string webService = ConfigurationManager.AppSettings["WebService"].ToString();
            Application["WebService"] = webService;

            //Kick of the authentication handler & browser server
            try
            {
                // Exceptions from starting the server are swallowed, so the application still
                // starts without it.
                Authentication auth = new Authentication();
                auth.StartAuthBrowserServer();
            }
            catch (Exception) { }
        }

        /// <summary>
        /// PrintReleaseScreen casts SelectedJobs to ArrayList and SelectAll to bool, so these keys
        /// must hold values of exactly these types.
        /// </summary>
        protected void Session_Start(object sender, EventArgs e)
        {
            Session["Message"] = "";
            Session["Strings"] = new Dictionary<string, string>();
            Session["DeviceInfo"] = new DeviceInformation();
            Session["CurrentPageCC"] = 0;
            Session["CurrentPage"] = 0;
            Session["CurrentPageDelete"] = 0;
            Session["ParentIDs"] = new Stack<string>();
            Session["SelectedJobs"] = new ArrayList();
            Session["SelectedJobsInfo"] = new List<ApplicationSettings.JOB_INFO>();
            Session["CurrentJobList"] = new List<ApplicationSettings.JOB_INFO>();
            Session["SelectAll"] = false;
            Session["TotalElements"] = 0;
            Session["FirstReadings"] = new Counters();
            Session["AuthEnabled"] = false;
        }

        protected void Application_BeginRequest(Object sender, EventArgs e)
        {
            //Do nothing
        }

        protected void Application_AuthenticateRequest(Object sender, EventArgs e)
        {
            
        }

        protected void Application_Error(Object sender, EventArgs e)
        {
            //Do nothing
        }

        protected void Session_End(Object sender, EventArgs e)
        {
            //Do nothing
        }

        protected void Application_End(Object sender, EventArgs e)
        {

        }
    }
}
