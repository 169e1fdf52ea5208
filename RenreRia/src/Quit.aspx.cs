/*
 * Writes the quit XML built by ContentBuilder.QuitApp to the response; an exception is caught and
 * nothing further is written.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace RenreRia
{
    public partial class Quit : System.Web.UI.Page
    {
        protected void Quitapp()
        {
            try
            {
                String strQuitXML = ContentBuilder.QuitApp();
                Response.Write(strQuitXML);
            }
            catch (Exception exception)
            {
                String exMessage;
                exMessage = exception.Message + Environment.NewLine + exception.Source +
                            Environment.NewLine + exception.StackTrace +
                            Environment.NewLine + exception.TargetSite;
            }
        }
        
    }
}
