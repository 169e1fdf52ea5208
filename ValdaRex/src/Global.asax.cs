using System;
using System.Configuration;

namespace ValdaRex
{
    public class Global : System.Web.HttpApplication
    {
        protected void Application_Start(object sender, EventArgs e)
        {
            //Read out the WebService url from the web.config.
            Application["WebService"] = ConfigurationManager.AppSettings["WebService"];
        }
    }
}
