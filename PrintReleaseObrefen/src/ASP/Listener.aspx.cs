/*
 * Answers plain-text status queries from a device, chosen by the Action query value. "Login"
 * reports the logged-on user or a card error, "Startup" reports whether the licence is usable, and
 * "PrintList" tells the device to log out when no user is logged on. The device is found by
 * mapping the client address to a key in deviceIPs, then that key to its DeviceInformation in
 * devices. A case that does not apply leaves the body empty, as does any exception, including one
 * from a missing Action.
 */
namespace ASP
{
    using System;
    using System.Web;
    using System.Web.Profile;
    using System.Web.Security;
    using System.Web.UI;
    using System.Web.UI.HtmlControls;
    using System.Web.UI.WebControls;
    using PrintRelease;

    public class Listener : System.Web.UI.Page, System.Web.SessionState.IRequiresSessionState
    {
        // Methods
        protected void Page_Load(object sender, EventArgs e)
        {
            try
            {
                string action = this.Request.QueryString["Action"].ToString();
                if (action.Equals("Login", StringComparison.InvariantCultureIgnoreCase))
                {
                    // An address that is not in deviceIPs gets an empty reply.
                    if (ApplicationSettings.deviceIPs.ContainsKey(this.Request.UserHostAddress))
                    {
                        string key = "";
                        ApplicationSettings.deviceIPs.TryGetValue(this.Request.UserHostAddress, out key);
                        DeviceInformation information = new DeviceInformation();
                        ApplicationSettings.devices.TryGetValue(key, out information);
                        // A revoked licence answers "Revoked" and skips the user checks.
                        if (information.getLicenseStatus().Equals("Revoked", StringComparison.InvariantCultureIgnoreCase))
                        {
                            this.Response.Write("Revoked");
                        }
                        else
                        {
                            LogonDetails logonDetails = information.getLogonDetails();
                            // The user id and the error text below can both be written, one after
                            // the other, into the same body.
                            if (!string.IsNullOrEmpty(logonDetails.getUserID()))
                            {
                                string userID = logonDetails.getUserID();
                                this.Response.Write(userID);
                            }
                            // "Card Unknown" is cleared before it is reported, so it is sent only
                            // on the first Login query after it is set; the changed details are
                            // written back under the same key.
                            if (logonDetails.getErrorMsg().Equals("Card Unknown", StringComparison.InvariantCultureIgnoreCase))
                            {
                                string errorMsg = logonDetails.getErrorMsg();
                                logonDetails.setErrorMsg("");
                                information.setLogonDetails(logonDetails);
                                ApplicationSettings.devices.Remove(key);
                                ApplicationSettings.devices.Add(key, information);
                                // Devices whose capabilities include either card-training entry
                                // get the "Card Unknown" text itself; others get "User Unknown".
                                if (ApplicationSettings.capabilities[key].Contains("CardTrainingTIC") || ApplicationSettings.capabilities[key].Contains("CardTrainingUserNamePassword"))
                                {
                                    this.Response.Write(errorMsg);
                                }
                                else
                                {
                                    this.Response.Write("User Unknown");
                                }
                            }
                        }
                    }
                }
                else if (action.Equals("Startup", StringComparison.InvariantCultureIgnoreCase))
                {
                    if (ApplicationSettings.deviceIPs.ContainsKey(this.Request.UserHostAddress))
                    {
                        string key = "";
                        ApplicationSettings.deviceIPs.TryGetValue(this.Request.UserHostAddress, out key);
                        DeviceInformation information2 = new DeviceInformation();
                        ApplicationSettings.devices.TryGetValue(key, out information2);
                        // Any status other than "Ok", compared ignoring case, leaves the body
                        // empty.
                        if (information2.getLicenseStatus().Equals("Ok", StringComparison.InvariantCultureIgnoreCase))
                        {
                            this.Response.Write("Ok");
                        }
                    }
                }
                else if (action.Equals("PrintList", StringComparison.InvariantCultureIgnoreCase))
                {
                    string key = "";
                    ApplicationSettings.deviceIPs.TryGetValue(this.Request.UserHostAddress, out key);
                    DeviceInformation information = new DeviceInformation();
                    ApplicationSettings.devices.TryGetValue(key, out information);
                    LogonDetails logonDetails = information.getLogonDetails();
                    // An empty or missing user id means no one is logged on, so the device is told
                    // "ForceLogout"; otherwise the body stays empty.
                    if (string.IsNullOrEmpty(logonDetails.getUserID()))
                    {
                        this.Response.Write("ForceLogout");
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        // Properties
        protected global_asax ApplicationInstance
        {
            get
            {
                // Typed views of the current application instance and profile; each cast throws if
                // the instance is of another type.
                return (global_asax)this.Context.ApplicationInstance;
            }
        }

        protected DefaultProfile Profile
        {
            get
            {
                return (DefaultProfile)this.Context.Profile;
            }
        }
    }
}
