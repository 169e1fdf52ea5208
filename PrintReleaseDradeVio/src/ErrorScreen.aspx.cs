/*
 * Fills the error page's header and body text from the string dictionary kept in
 * Session["Strings"], choosing one of two body entries by the adminLoginConflict query flag.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace PrintRelease_DradeVio
{
    public partial class ErrorScreen : System.Web.UI.Page
    {
        protected System.Web.UI.HtmlControls.HtmlForm form1;

        protected string headerText = "";
        protected string bodyText = "";
        protected string previousPage = "";

        protected void Page_Load(object sender, EventArgs e)
        {
            bool adminLogonConflict = false;
            try
            {
                // A missing previousPage parameter makes ToString throw, and previousPage then
                // stays empty.
                previousPage = Request.QueryString["previousPage"].ToString();
            }
            catch
            {
            }
            try
            {
                // Boolean.Parse accepts true or false in any case; a missing or other value leaves
                // the flag false.
                adminLogonConflict = Boolean.Parse(Request.QueryString["adminLoginConflict"].ToString());
            }
            catch (Exception ex)
            {
            }

            try
            {
                // If the dictionary or a key is absent, the block stops at that lookup and any
                // text not yet set stays empty.
                headerText = (((Dictionary<String, String>)Session["Strings"])["45065"]).ToString();
                if (adminLogonConflict)
                {
                    bodyText = (((Dictionary<String, String>)Session["Strings"])["45067"]).ToString();
                }
                else
                {
                    bodyText = (((Dictionary<String, String>)Session["Strings"])["45052"]).ToString();
                }
            }
            catch { }
            
        }
    }
}
