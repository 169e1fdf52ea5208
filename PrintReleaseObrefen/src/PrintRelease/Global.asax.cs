using System;using System.Collections;using System.Configuration;
using System.Web;using System.Web.SessionState;using System.Collections.Generic;using Obrefen.EIPSDK.DeviceInfoSchema;using System.Web.Caching;

namespace PrintRelease
{
    public class Global : HttpApplication
    {
        /// <summary>
        /// Runs once per application domain. Both cache dictionaries use a 12-hour sliding expiry,
        /// so they are dropped after 12 hours without access and are not rebuilt here.
        /// </summary>
        void Application_Start(object sender, EventArgs e)
        {
            try
            {
                new ApplicationSettings();

                //add webservice handler to a local variable
                String webService = ConfigurationManager.AppSettings["WebService"].ToString();

                //add webservice handler to the Application. thsi can be accessed from session as application does not exist in session
                Application["WebService"] = webService;
                try
                {
                    // Get then Add keeps an existing entry; Cache.Add never replaces a key that is
                    // already present.
                    if (HttpRuntime.Cache.Get("DeviceInformation") == null)
                    {

                        HttpRuntime.Cache.Add("DeviceInformation", new Dictionary<String, Obrefen.EIPSDK.DeviceInfoSchema.DeviceInformation>(), null, DateTime.MaxValue, TimeSpan.FromHours(12), CacheItemPriority.Normal, null);
                    }
                }
                catch (Exception)
                {
                }

                if (HttpRuntime.Cache.Get("AuthenticationSettings") == null)
                {
                    HttpRuntime.Cache.Add("AuthenticationSettings", new Dictionary<String, Boolean>(), null, DateTime.MaxValue, TimeSpan.FromHours(12), CacheItemPriority.Normal, null);
                }
            }
            catch (Exception)
            {
            }
        }

        void Application_End(object sender, EventArgs e)
        {
            //  Code that runs on application shutdown
        }

        void Application_Error(object sender, EventArgs e)
        {
            // Code that runs when an unhandled error occurs
        }

        /// <summary>
        /// Sets up every session key that pages read, so later casts find the expected type instead
        /// of null.
        /// </summary>
        protected void Session_Start(object sender, EventArgs e)
        {
            try
            {
                //Default variable values for each session
                Session["License"] = "";
                Session["fileName"] = "";
                Session["Reload"] = false;
                Session["ClientServer"] = Request.ServerVariables["SERVER_NAME"];
                Session["Message"] = "";
                Session["DeviceID"] = "";
                // Page counters start at 0, meaning the first page.
                Session["CurrPage"] = 0; //current page of the CC list 
                Session["TotalPages"] = 0; //total number of CC pages
                Session["CurrPageDelete"] = 0;
                Session["ListSize"] = 0;
                Session["CCCurrPage"] = 0;
                Session["CCListSize"] = 0;
                Session["CurrentCCList"] = new ArrayList();
                Session["CurrentJobList"] = new ArrayList();
                Session["SelectedJobs"] = new ArrayList(); //keeps track of the jobs selected to print
                Session["DeleteSelectedJobs"] = new ArrayList(); //keeps track of the jobs selected to delete
                Session["SelectedJobsInfo"] = new List<ApplicationSettings.JOB_INFO>();
                Session["SelectedCCs"] = new ArrayList(); //keeps track of the CCs selected
                // Stack of parent CC ids, so going back pops one level at a time.
                Session["ParentIds"] = new Stack<string>(); //parent CC ids
                Session["Path"] = "";
                Session["PathArray"] = new ArrayList();
                Session["SelectAll"] = "";
                Session["SearchText"] = "";
                Session["FirstReadings"] = new Counters();
                Session["TotalPrintJobs"] = 0;
                Session["userid"] = "";
                Session["RegName"] = new List<String>();
                Session["CheckSums"] = new List<int>();
                Session["LegacyDevice"] = false;
                Session["MAC"] = "";
                Session["Strings"] = new Dictionary<String,String>();
            }
            catch (Exception)
            {
            }
        }

        void Session_End(object sender, EventArgs e)
        {
            //Code that runs when session ends.           
            try
            {
                // Session_End fires only for in-process session state; Clear drops the per-user
                // lists built in Session_Start.
                Session.Clear();
            }
            catch (Exception)
            {
            }
        }
    }
}
