/*
 * Answers the device browser's polling with a short status word taken from the shared device state
 * for the calling IP. Source=Startup writes Ok when the device's license is Ok. Login writes
 * Revoked, or the logged-on user ID and, for a Card Unknown error, either that error or User
 * Unknown depending on card-training capabilities. PrintList and CostCentres write Revoked, or
 * ForceLogout when no user is stored. An empty response means no change, and any exception, such
 * as for an unknown device, also ends with no output from this code.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;

namespace PrintRelease_DradeVio
{
    public partial class Listener : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            try
            {
                // A missing Source parameter makes ToString throw into the catch, leaving the
                // response empty.
                string source = Request.QueryString["Source"].ToString();

                if (source.Equals("Startup", StringComparison.InvariantCultureIgnoreCase))
                {
                    string macAddress = "";
                    ApplicationSettings.DeviceIPs.TryGetValue(Request.UserHostAddress, out macAddress);
                    // A caller IP with no registered MAC gets an empty response for every Source
                    // value.
                    if (!string.IsNullOrEmpty(macAddress))
                    {
                        DeviceInformation di = new DeviceInformation();
                        ApplicationSettings.Devices.TryGetValue(macAddress, out di);
                        // Any license status other than Ok writes nothing.
                        if (di.LicenseStatus.Equals("Ok", StringComparison.InvariantCultureIgnoreCase))
                        {
                            Response.Write("Ok");
                            return;
                        }
                    }
                }
                else if (source.Equals("Login", StringComparison.InvariantCultureIgnoreCase))
                {
                    string macAddress = "";
                    ApplicationSettings.DeviceIPs.TryGetValue(Request.UserHostAddress, out macAddress);
                    if (!string.IsNullOrEmpty(macAddress))
                    {
                        DeviceInformation di = new DeviceInformation();
                        ApplicationSettings.Devices.TryGetValue(macAddress, out di);
                        if (di.LicenseStatus.Equals("Revoked", StringComparison.InvariantCultureIgnoreCase))
                        {
                            Response.Write("Revoked");
                            return;
                        }
                        // Both the user ID and the error text can be written in one response, one
                        // after the other with no separator.
                        string userID = di.LogonDetails.UserID;
                        string error = di.LogonDetails.ErrorMsg;
                        if (!string.IsNullOrEmpty(userID))
                        {
                            Response.Write(userID);
                        }
                        // The error is consumed: the logon is reset before the capability check,
                        // so the next poll no longer sees it. With CardTrainingTIC or
                        // CardTrainingUserNamePassword enabled the reply is the error text,
                        // otherwise User Unknown; a device with no Capabilities entry makes the
                        // indexer throw, so nothing more is written.
                        if (!string.IsNullOrEmpty(error) && error.Equals("Card Unknown", StringComparison.InvariantCultureIgnoreCase))
                        {
                            di.LogonDetails = new LogonDetails();
                            ApplicationSettings.Devices[macAddress] = di;
                            List<string> capabilities = new List<string>();
                            capabilities = ApplicationSettings.Capabilities[macAddress];
                            if(capabilities.Contains("CardTrainingTIC") || capabilities.Contains("CardTrainingUserNamePassword"))
                            {
                                Response.Write(error);
                            }
                            else
                            {
                                Response.Write("User Unknown");
                            }
                        }
                    }
                }
                else if (source.Equals("PrintList", StringComparison.InvariantCultureIgnoreCase) || 
                    source.Equals("CostCentres", StringComparison.InvariantCultureIgnoreCase))
                {
                    string macAddress = "";
                    ApplicationSettings.DeviceIPs.TryGetValue(Request.UserHostAddress, out macAddress);
                    if (!string.IsNullOrEmpty(macAddress))
                    {
                        DeviceInformation di = new DeviceInformation();
                        ApplicationSettings.Devices.TryGetValue(macAddress, out di);
                        if (di.LicenseStatus.Equals("Revoked", StringComparison.InvariantCultureIgnoreCase))
                        {
                            Response.Write("Revoked");
                            return;
                        }
                        // An empty stored user is what the clearing done by Client's ForceLogout
                        // and by PrintReleaseScreen's Logout produces, so either one makes this
                        // poll answer ForceLogout.
                        if (string.IsNullOrEmpty(di.LogonDetails.UserID))
                        {
                            Response.Write("ForceLogout");
                            return;
                        }
                    }
                }
            }
            catch (Exception) { }
        }
    }
}
