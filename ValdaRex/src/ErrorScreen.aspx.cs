using System;
using System.Collections.Generic;
using System.Web.UI.HtmlControls;

namespace ValdaRex
{
    /// <summary>
    /// Tells the user the login failed, with the labels StartupScreen loaded for the device; the
    /// markup goes back to previousPage (AutoLearnCard) or to Login.aspx.
    /// </summary>
    public class ErrorScreen : System.Web.UI.Page
    {
        protected HtmlLink stylesheet;
        protected HtmlForm form1;

        protected string headerText = "";
        protected string bodyText = "";
        protected string previousPage = "Login";

        protected void Page_Load(object sender, EventArgs e)
        {
            try { stylesheet.Href = "Styles/" + Request.Headers["X-BC-Resolution"] + ".css"; }
            catch { }

            if (!string.IsNullOrEmpty(Request.QueryString["previousPage"]))
            {
                previousPage = Request.QueryString["previousPage"];
            }
            try
            {
                Dictionary<string, string> strings = (Dictionary<string, string>)Session["Strings"];
                headerText = strings["45065"];
                bodyText = strings["45052"];
            }
            catch { }
        }
    }
}
