/*
 * Sends the XML file named in Session["fileName"] from ~/Install/ as an attachment, and does
 * nothing when no name is stored or the file is absent.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;

public partial class Install_SaveFile : System.Web.UI.Page
{
    /// <summary>
    /// Sends the registration file that RegistrationDetails saved under ~/Install/ as a download.
    /// </summary>
    protected void Page_Load(object sender, EventArgs e)
    {
        // A missing session value becomes "", and GetFileName drops any folder part.
        string fileName = System.IO.Path.GetFileName(Convert.ToString(Session["fileName"]));
        string filePath = Server.MapPath("~/Install/" + fileName);
        if (fileName == "" || !System.IO.File.Exists(filePath))
            return;
        Response.Clear();
        Response.ContentType = "text/xml";
        Response.AddHeader("Content-Disposition", "attachment; filename=\"" + fileName + "\"");
        // The file is streamed as written to disk; Response.End stops the page's own markup being
        // appended.
        Response.TransmitFile(filePath);
        Response.End();
    }
}
