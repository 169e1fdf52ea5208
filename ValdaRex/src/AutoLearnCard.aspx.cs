/*
 * Handles a device login form that authenticates either by username and password or by PIN through
 * the device's web service. Page_Load first identifies the calling device from the request's IP
 * address, looking up its MAC address, device record and capability list in ApplicationSettings.
 * Authenticate reads those fields, so it only works after that lookup has run. It sends an XML
 * request to the device's web service URL and reduces the reply to PrintList, CostCentres or Fail.
 * Page_Load turns that outcome into a device enable call or a redirect.
 */
using System;
using System.Collections.Generic;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

namespace ValdaRex
{    
    public class AutoLearnCard : System.Web.UI.Page
    {
        protected HtmlLink stylesheet;
        protected HtmlForm Login_Form;
        protected ScriptManager ScriptManager1;
        protected HtmlInputHidden action;
        protected HtmlInputText txtUsername;
        protected HtmlInputPassword txtPassword;
        protected HtmlInputPassword txtPIN;

        protected string IPAddress;
        protected List<string> capabilities;
        /// <summary>
        /// Device record found for the caller's MAC address. Authenticate reads its DeviceID,
        /// WebServiceURL and LogonDetails, so Page_Load must fill it before Authenticate runs.
        /// </summary>
        private DeviceInformation deviceInfo;

        /// <summary>
        /// MAC address matched to the request's IP. It is sent in the XML request and is the key
        /// for both the device and the capability lookups.
        /// </summary>
        string macAddress = "";
        protected void Page_Load(object sender, EventArgs e)
        {
            try
            {
                // The stylesheet is chosen from a request header. For example, a header value of
                // 800x600 gives Styles/800x600.css.
                stylesheet.Href = "Styles/" + Request.Headers["X-BC-Resolution"] + ".css";

                capabilities = new List<string>();
                IPAddress = Request.UserHostAddress;
                ApplicationSettings.DeviceIPs.TryGetValue(IPAddress, out macAddress);              
                ApplicationSettings.Devices.TryGetValue(macAddress, out deviceInfo);
                // The out parameter replaces the empty list created above. The DeviceLock and
                // CostCenterSelection entries in it decide the outcome below.
                ApplicationSettings.Capabilities.TryGetValue(macAddress, out capabilities);               

                string sAction = action.Value;
                // With no action value the page only renders. An action other than the two handled
                // below leaves sReturnValue empty and does nothing either.
                if (!string.IsNullOrEmpty(sAction))
                {
                    string sReturnValue = "";
                    if (sAction.Equals("UserNamePassword", StringComparison.InvariantCultureIgnoreCase))
                    {                      
                        string userName = Request.Form["txtUsername"];
                        string password = Request.Form["txtPassword"];
                      
                        sReturnValue = Authenticate(userName, password, null, "UserNamePassword");
                    }
                    else if (sAction.Equals("PIN", StringComparison.InvariantCultureIgnoreCase))
                    {
                        string PIN = Request.Form["txtPin"];
                        sReturnValue = Authenticate(null, null, PIN, "PIN");
                    }

                    if (!string.IsNullOrEmpty(sReturnValue))
                    {
                        Random r = new Random();
                        // The random number is appended to each redirect URL, so successive
                        // redirects get different URLs.
                        int randomKey = r.Next();

                        if (sReturnValue.Equals("PrintList", StringComparison.InvariantCultureIgnoreCase))
                        {
                            try
                            {
                                // With the DeviceLock capability the device is enabled in place
                                // and no redirect happens. Otherwise the user is sent to the print
                                // release screen.
                                if (capabilities.Contains("DeviceLock"))
                                {
                                    Helper.EnableDevice(IPAddress, macAddress, Context);
                                }
                                else
                                {
                                    // Passing false keeps the response open, so no
                                    // ThreadAbortException is raised and the rest of Page_Load
                                    // still runs.
                                    Response.Redirect("PrintReleaseScreen.aspx?Random=" + randomKey.ToString(),false);
                                }
                            }
                            catch
                            { }
                        }

                        // This check runs even after the PrintList branch, but the three outcome
                        // values differ, so at most one of them acts.
                        if (sReturnValue.Equals("CostCentres", StringComparison.InvariantCultureIgnoreCase))
                        {
                            Response.Redirect("CostCentres.aspx?Random=" + randomKey.ToString(),false);
                        }
                        else if (sReturnValue.Equals("Fail", StringComparison.InvariantCultureIgnoreCase))
                        {
                            Response.Redirect("ErrorScreen.aspx?previousPage=AutoLearnCard&Random=" + randomKey.ToString(),false);
                        }
                    }
                }
            }
            catch (Exception exp)
            {

            }
        }

        /// <summary>
        /// Always returns PrintList, CostCentres or Fail. An empty response and every exception
        /// become Fail.
        /// </summary>
        public string Authenticate(string userName, string password, string data, string type)
        {
            try
            {
                string request = "";

                if (type.Equals("UserNamePassword", StringComparison.InvariantCultureIgnoreCase))
                {
                    request = XMLCreator.AutoLearnCard(deviceInfo.DeviceID, macAddress, "UserNamePassword", null, userName, password);
                }
                else
                {
                    // Any type other than UserNamePassword is sent as a PIN request, with data as
                    // the PIN.
                    request = XMLCreator.AutoLearnCard(deviceInfo.DeviceID, macAddress, "PIN", data, null, null);
                }               

                string response = WebRequestHandler.SendRequest(request, deviceInfo.WebServiceURL);
                LogonDetails logonDetails = new LogonDetails();                
               
                if (!string.IsNullOrEmpty(response))
                {                    
                    // Any parsed result other than fail, compared case-insensitively, counts as
                    // success.
                    string result = XMLParser.AutoLearnResults(response, deviceInfo);
                    if (result.Equals("fail", StringComparison.InvariantCultureIgnoreCase))
                    {
                        return "Fail";
                    }                  
                    else
                    {
                        // With cost centre selection the login is left to the next page. Otherwise
                        // a login is attempted here with the user ID held in
                        // deviceInfo.LogonDetails, not with the credentials typed on this page.
                        if (capabilities.Contains("CostCenterSelection"))
                        {
                            return "CostCentres";
                        }
                        else
                        {                           
                            string loginRequest = XMLCreator.AttemptLoginWith(deviceInfo.DeviceID, deviceInfo.LogonDetails.UserID, new System.Collections.ArrayList());
                            string loginResponse = WebRequestHandler.SendRequest(loginRequest, deviceInfo.WebServiceURL);
                            string status = XMLParser.LoginResultWithBudget(loginResponse);
                            if (status.Equals("success", StringComparison.InvariantCultureIgnoreCase))
                            {
                                return "PrintList";
                            }                           
                        }

                        return "Fail";
                    }
                }
                return "Fail";
            }
            catch(Exception ex)
            {
                return "Fail";
            }
        }               
    }
}
