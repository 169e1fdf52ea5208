/*
 * Shows an error page. Page_Load reads previousPage from the query string and the header and body
 * texts from the session language strings under ids 45065 and 45052. A missing parameter, session
 * dictionary or key leaves the matching field as "".
 */
using System;
using System.Web;
using System.Web.Profile;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Collections.Generic;
using PrintRelease;

public class ErrorScreen : System.Web.UI.Page
{
    protected string headerText = "";
    protected string bodyText = "";
    protected string previousPage = "";

    protected HtmlForm form1;

    protected void Page_Load(object sender, EventArgs e)
    {
        try
        {
            // Without the parameter, ToString on null throws and previousPage stays "".
            this.previousPage = Request.QueryString["previousPage"].ToString();
        }
        catch
        {
        }

        try
        {
            this.headerText = ((Dictionary<string, string>)Session["Strings"])["45065"].ToString();
            this.bodyText = ((Dictionary<string, string>)Session["Strings"])["45052"].ToString();
        }
        catch
        {
        }
    }

    protected new DefaultProfile Profile
    {
        get
        {
            return ((DefaultProfile)(this.Context.Profile));
        }
    }
    protected new ASP.global_asax ApplicationInstance
    {
        get
        {
            return ((ASP.global_asax)(this.Context.ApplicationInstance));
        }
    }
}
