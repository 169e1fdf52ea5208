/*
 * Runs the device-side login page: on each load it resolves the calling device from its IP address
 * through the shared ApplicationSettings collections, then, when the hidden action field names a
 * login method, authenticates and redirects by the result. The caller's IP gives the MAC from
 * DeviceIPs, and the MAC gives the device record and capability list that the Receiver web method
 * fills in. Authenticate sends an identify-user request and then, unless cost-centre selection is
 * enabled, a login request, both to the device's WebServiceURL. NetworkCardLogin skips the
 * identify step and uses the user already stored on the device record. Their result strings
 * PrintList, CostCentres, Fail and OtherError choose the next page.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.UI;

namespace ValdaRex
{
    public partial class LdapLogin : System.Web.UI.Page
    {
        /// <summary>
        /// The caller's address, used as the key into DeviceIPs.
        /// </summary>
        protected string IPAddress;
        /// <summary>
        /// MAC resolved from IPAddress; it is the key for Devices and Capabilities.
        /// </summary>
        private string macAddress = "";
        /// <summary>
        /// Capability names of this device, such as DeviceLock or CostCenterSelection, which steer
        /// both the login flow and the redirect target.
        /// </summary>
        protected List<string> capabilities;
        /// <summary>
        /// Device record supplying DeviceID, WebServiceURL and LogonDetails for the outgoing
        /// requests.
        /// </summary>
        private DeviceInformation deviceInfo;
        
        protected void Page_Load(object sender, EventArgs e)
        {
            try
            {
                // The stylesheet is picked per request from the X-BC-Resolution header, e.g. a
                // header value of 800x480 gives Styles/800x480.css.
                stylesheet.Href = "Styles/" + Request.Headers["X-BC-Resolution"] + ".css";
                capabilities = new List<string>();
                IPAddress = Request.UserHostAddress;
                // The lookups chain: the IP must have been recorded by a Discover message for the
                // MAC, and through it the device record and capabilities, to be found.
                ApplicationSettings.DeviceIPs.TryGetValue(IPAddress,out macAddress);
                ApplicationSettings.Devices.TryGetValue(macAddress,out deviceInfo);
                ApplicationSettings.Capabilities.TryGetValue(macAddress, out capabilities);
                // With an empty action the page just renders, and no login is attempted.
                string loginAction = action.Value; //the auth method type
                if (!string.IsNullOrEmpty(loginAction))
                {
                    string result = "";
                    if (loginAction.Equals("UserNamePassword", StringComparison.InvariantCultureIgnoreCase))
                    {
                        string userName = Request.Form["txtUsername"];
                        string password = Request.Form["txtPassword"];
                        result = Authenticate(userName, password, null, "UserNamePassword");
                    }
                    else if (loginAction.Equals("PIN", StringComparison.InvariantCultureIgnoreCase))
                    {
                        string pin = Request.Form["txtPin"];
                        result = Authenticate(null, null, pin, "PIN");
                    }
                    else if (loginAction.Equals("CARD", StringComparison.InvariantCultureIgnoreCase))
                    {
                        string cardNumber = Request.Form["card_number"];
                        // Card numbers are sent with the type name CardNumber, not the action name
                        // CARD.
                        result = Authenticate(null, null, cardNumber, "CardNumber");
                    }
                    else if (loginAction.Equals("NetworkCardReader", StringComparison.InvariantCultureIgnoreCase))
                    {
                        // No credentials are read from the form; the user must already be on the
                        // device record.
                        result = NetworkCardLogin();
                    }
                    if (!string.IsNullOrEmpty(result))
                    {
                        // A fresh random number is appended to each redirect URL, so successive
                        // redirects differ.
                        Random rand = new Random();
                        int rndNum = rand.Next();
                        if (result.Equals("PrintList", StringComparison.InvariantCultureIgnoreCase))
                        {
                            try
                            {
                                // With DeviceLock the device is enabled through Helper instead of
                                // showing the print list; an exception from either path is
                                // swallowed, and the page ends with no redirect.
                                if (capabilities.Contains("DeviceLock"))
                                {
                                    Helper.EnableDevice(IPAddress, macAddress, Context);
                                }
                                else
                                {
                                    // Passing false lets the response continue rather than ending
                                    // it, so the return below is what stops further processing.
                                    Response.Redirect("PrintReleaseScreen.aspx?Random=" + rndNum.ToString(), false); //redirect to print list for document selection
                                }
                                return;
                            }
                            catch
                            {
                            }
                        }
                        else if (result.Equals("CostCentres", StringComparison.InvariantCultureIgnoreCase))
                        {
                           Response.Redirect("CostCentres.aspx?Random=" + rndNum.ToString(), false); //redirect to cost centre selection
                        }
                        else if (result.Equals("Fail", StringComparison.InvariantCultureIgnoreCase)) 
                        {
                            // A failed card login can lead to card learning, but only for the two
                            // card actions and only when a card-training capability is present.
                            if (loginAction.Equals("CARD", StringComparison.InvariantCultureIgnoreCase) || loginAction.Equals("NetworkCardReader", StringComparison.InvariantCultureIgnoreCase))
                            {
                                if (capabilities.Contains("CardTrainingTIC") || capabilities.Contains("CardTrainingUserNamePassword"))
                                    Response.Redirect("AutoLearnCard.aspx?Random=" + rndNum.ToString(), false); //redirect to card learning
                                else
                                    Response.Redirect("ErrorScreen.aspx?Random=" + rndNum.ToString(), false); 
                            }
                            else
                                Response.Redirect("ErrorScreen.aspx?Random=" + rndNum.ToString(), false); //redirect to error screen
                        }
                        else
                        {
                            // OtherError and any other result land on the error screen.
                            Response.Redirect("ErrorScreen.aspx?Random=" + rndNum.ToString(), false); //redirect to error screen
                        }
                    }
                }
            }
            catch (Exception)
            { }

        }

        /// <summary>
        /// Returns Fail, CostCentres, PrintList or OtherError; any exception gives OtherError.
        /// </summary>
        public string Authenticate(string userName, string password, string data, string type) //auth method
        {
            try
            {
                string identifyUserXML = "";
                // Only username/password logins send the credential pair; other types send the
                // single data value.
                if (type.Equals("UserNamePassword", StringComparison.InvariantCultureIgnoreCase))
                    identifyUserXML = XMLCreator.IdentifyUser(deviceInfo.DeviceID, macAddress, type, null, userName, password);
                else 
                    identifyUserXML = XMLCreator.IdentifyUser(deviceInfo.DeviceID, macAddress, type, data, null, null);
                
                string identifyUserResponse = WebRequestHandler.SendRequest(identifyUserXML, deviceInfo.WebServiceURL);
                LogonDetails userInfo = new LogonDetails();
                // An empty response from the device service gives OtherError, not Fail.
                if (!string.IsNullOrEmpty(identifyUserResponse))
                {
                    // The parser gets the device record as well as the response; its result is
                    // only compared with fail here.
                    string identifyResult = XMLParser.UserIdentificationResult(identifyUserResponse, deviceInfo);
                    if (identifyResult.Equals("fail", StringComparison.InvariantCultureIgnoreCase))
                    {
                        return "Fail";
                    }
                    // With cost-centre selection the login request is not sent here; the caller
                    // redirects to the cost-centre page instead.
                    if (capabilities.Contains("CostCenterSelection"))
                    {
                        return "CostCentres";
                    }
                    else
	                {
                        // The login request uses the user id from the device record's LogonDetails
                        // and an empty list.
                        string loginWithBudgetXML = XMLCreator.AttemptLoginWith(deviceInfo.DeviceID, deviceInfo.LogonDetails.UserID, new System.Collections.ArrayList());

                        string loginWithBudgetResponse = WebRequestHandler.SendRequest(loginWithBudgetXML, deviceInfo.WebServiceURL);
                        string loginResult = XMLParser.LoginResultWithBudget(loginWithBudgetResponse);

                        if (loginResult.Equals("success", StringComparison.InvariantCultureIgnoreCase))
                        {
                            return "PrintList";
                        }
                        else
                        {
                            return "Fail";
                        }
	                }
                }
                else
                {
                    return "OtherError";
                }
            }
            catch (Exception)
            {
                return "OtherError";
            }
        }

        /// <summary>
        /// Same login step as the end of Authenticate, with no identify request first; exceptions
        /// give OtherError.
        /// </summary>
        public string NetworkCardLogin() 
        {
            string result = "";            
            try
            {
                if (capabilities.Contains("CostCenterSelection"))
                {
                    return "CostCentres";
                }
                string loginWithBudgetXML = XMLCreator.AttemptLoginWith(deviceInfo.DeviceID, deviceInfo.LogonDetails.UserID, new System.Collections.ArrayList());
                string loginWithBudgetResponse = WebRequestHandler.SendRequest(loginWithBudgetXML, deviceInfo.WebServiceURL);
                string loginResult = XMLParser.LoginResultWithBudget(loginWithBudgetResponse);
                if (loginResult.Equals("success", StringComparison.InvariantCultureIgnoreCase))
                {
                    result = "PrintList";
                }
                else
                {
                    result = "Fail";
                }
            }
            catch (Exception)
            {
                result = "OtherError";
            }
            return result;
        }
 
        /// <summary>
        /// This method does a MessageBox.
        /// </summary>
        /// <param name="message">Text shown in the alert.</param>
        protected void ShowMessageBox(string message)
        {
            // The alert is registered only once per page under the key MessageBox, so a second
            // call in the same request adds nothing; JavaScriptStringEncode keeps quotes in the
            // message from ending the string literal.
            if (!ClientScript.IsStartupScriptRegistered("MessageBox"))
            {
                string script = "<script language=javascript>\n";
                script += "alert('" + HttpUtility.JavaScriptStringEncode(message) + "');\n";
                script += "</script>";
                ClientScript.RegisterStartupScript(typeof(Page), "MessageBox", script);
            } 
        }
        protected void btnASPLogin_Click(object sender, EventArgs e)
        {
        }
    }
}
