/*
 * Runs the device panel's login page and two page methods that client script calls. Both methods
 * resolve the device from the caller's IP address through ApplicationSettings (IP to MAC, then MAC
 * to device info and capability list) and ignore the ipAddress argument they receive. Authenticate
 * first sends a user identification request for either a username/password pair or a PIN.
 * NetworkCardLogin skips that step and uses the logon details already held on the shared device
 * entry. Both then share the same flow: an admin conflict check on DeviceLock devices, a
 * "CostCentres" answer when cost centre selection applies, and otherwise a login attempt that
 * yields "PrintList" or "Fail".
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Net;
using System.Xml.Serialization;
using System.ServiceModel;
using PrintRelease_DradeVio.AppCode;
using System.Messaging;
using System.Web.Services;
using DRADEVIO.OpenAPISDK.SequenceAuthLibrary;

namespace PrintRelease_DradeVio
{
    public partial class LdapLogin : System.Web.UI.Page
    {
        protected string IPAddress;
        /// <summary>
        /// Set per request in Page_Load; it is null when the device's MAC has no capability entry.
        /// </summary>
        protected List<string> capabilities;
        protected void Page_Load(object sender, EventArgs e)
        {
            try
            {
                capabilities = new List<string>();
                IPAddress = Request.UserHostAddress;
                DeviceInformation deviceInfo = new DeviceInformation();
                String MAC_ADDRESS = "";
                // TryGetValue sets its out value to null on a miss, so an unknown IP leaves
                // MAC_ADDRESS null and the next lookup throws into the catch.
                ApplicationSettings.DeviceIPs.TryGetValue(IPAddress, out MAC_ADDRESS);
                ApplicationSettings.Devices.TryGetValue(MAC_ADDRESS, out deviceInfo);
                ApplicationSettings.Capabilities.TryGetValue(MAC_ADDRESS, out capabilities);
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// A static page method has no page instance, so it reads everything from the request
        /// context and ApplicationSettings instead of the page fields.
        /// </summary>
        [WebMethod]
        public static string Authenticate(string userName, string password, string ipAddress,string type)
        {
            try
            {
                // The supplied argument is replaced with the real request address, which is also
                // what is passed to RequestLogin later.
                ipAddress = HttpContext.Current.Request.UserHostAddress;
                DeviceInformation deviceInfo = new DeviceInformation();
                String MAC_ADDRESS = "";
                List<String> capabilities = new List<string>();
                ApplicationSettings.DeviceIPs.TryGetValue(ipAddress, out MAC_ADDRESS);
                ApplicationSettings.Devices.TryGetValue(MAC_ADDRESS, out deviceInfo);
                ApplicationSettings.Capabilities.TryGetValue(MAC_ADDRESS, out capabilities);

                String sXML = "";
                // Only "UserNamePassword" (any case) sends a user name and password; any other
                // type sends the password value as a PIN.
                if (type.Equals("UserNamePassword", StringComparison.InvariantCultureIgnoreCase))
                {
                    sXML = XMLCreator.IdentifyUser(deviceInfo.DeviceID, MAC_ADDRESS, type, null, userName, password);
                }
                else
                {
                    sXML = XMLCreator.IdentifyUser(deviceInfo.DeviceID, MAC_ADDRESS, "PIN", password, null, null);
                }

                String sResponse = WebRequestHandler.SendRequest(sXML, deviceInfo.WebServiceURL);

                if (!String.IsNullOrEmpty(sResponse))
                {
                    // After this call the code reads deviceInfo.LogonDetails, which is the same
                    // object held in ApplicationSettings.Devices.
                    String userIdentifyResult = XMLParser.UserIdentificationResult(sResponse, deviceInfo);

                    if (userIdentifyResult.Equals("fail", StringComparison.InvariantCultureIgnoreCase))
                    {
                        return "Fail";
                    }
                    else
                    {
                        // On a DeviceLock device, a user whose full name is "admin" is refused:
                        // the shared entry's logon details are reset and the client gets
                        // "adminLoginConflict".
                        if (capabilities.Contains("DeviceLock") && deviceInfo.LogonDetails.FullName.Equals("admin", StringComparison.InvariantCultureIgnoreCase))
                        {
                            ApplicationSettings.Devices[MAC_ADDRESS].LogonDetails = new LogonDetails();
                            return "adminLoginConflict";
                        }
                        // With cost centre selection the method stops before any login attempt and
                        // leaves the next step to the client.
                        if (capabilities.Contains("CostCenterSelection"))
                        {
                            return "CostCentres";
                        }

                        // An empty list is sent, so this login attempt names no cost centres.
                        String xml = XMLCreator.AttemptLoginWith(deviceInfo.DeviceID, deviceInfo.LogonDetails.UserID, new System.Collections.ArrayList());
                        String xmlResponse = WebRequestHandler.SendRequest(xml, deviceInfo.WebServiceURL);
                        String loginResult = XMLParser.LoginResultWithBudget(xmlResponse);

                        if (loginResult.Equals("success", StringComparison.InvariantCultureIgnoreCase))
                        {
                            // RequestLogin is called only when the device has the DeviceLock
                            // capability; other devices go straight to the print list.
                            if (capabilities.Contains("DeviceLock"))
                            {
                                Authentication.RequestLogin(10, "BITSAuth", ipAddress, deviceInfo.LogonDetails);
                            }

                            return "PrintList";
                        }
                        else
                            return "Fail";
                    }
                }

                return "Fail";
            }
            catch (Exception ex)
            {
                // Any exception, including an unknown device or a missing capability list, is
                // reported as "Fail".
                return "Fail";
            }
        }

        /// <summary>
        /// Follows the same post-identification flow as Authenticate but without an identification
        /// request, using the UserID already on the device entry.
        /// </summary>
        [WebMethod]
        public static string NetworkCardLogin( string ipAddress)
        {
            string returnValue = "";
            try
            {
                ipAddress = HttpContext.Current.Request.UserHostAddress;
                DeviceInformation deviceInfo = new DeviceInformation();
                String MAC_ADDRESS = "";
                List<String> capabilities = new List<string>();
                ApplicationSettings.DeviceIPs.TryGetValue(ipAddress, out MAC_ADDRESS);
                ApplicationSettings.Devices.TryGetValue(MAC_ADDRESS, out deviceInfo);
                ApplicationSettings.Capabilities.TryGetValue(MAC_ADDRESS, out capabilities);

                // Unlike Authenticate, the conflict result is stored in returnValue and returned
                // at the end.
                if (capabilities.Contains("DeviceLock") && deviceInfo.LogonDetails.FullName.Equals("admin", StringComparison.InvariantCultureIgnoreCase))
                {
                    ApplicationSettings.Devices[MAC_ADDRESS].LogonDetails = new LogonDetails();
                    returnValue = "adminLoginConflict";
                }
                else
                {
                    if (capabilities.Contains("CostCenterSelection"))
                    {
                        // This branch returns at once, unlike the other outcomes, which go through
                        // returnValue.
                        return "CostCentres";
                    }

                    String xml = XMLCreator.AttemptLoginWith(deviceInfo.DeviceID, deviceInfo.LogonDetails.UserID, new System.Collections.ArrayList());
                    String xmlResponse = WebRequestHandler.SendRequest(xml, deviceInfo.WebServiceURL);
                    String loginResult = XMLParser.LoginResultWithBudget(xmlResponse);

                    if (loginResult.Equals("success", StringComparison.InvariantCultureIgnoreCase))
                    {
                        if (capabilities.Contains("DeviceLock"))
                        {
                            Authentication.RequestLogin(10, "BITSAuth", ipAddress, deviceInfo.LogonDetails);
                        }

                        returnValue = "PrintList";
                    }
                    else
                        returnValue = "Fail";
                }
            }
            catch (Exception ex)
            {
                returnValue = "Fail";
            }
            return returnValue;
        }

        /// <summary>
        /// The "MessageBox" key lets only the first call per response register its alert; later
        /// calls in the same request are ignored.
        /// </summary>
        protected void ShowMessageBox(string message)
        {
            if (!ClientScript.IsStartupScriptRegistered("MessageBox"))
            {
                String script = "<script language=javascript>\n";
                script += "alert('" + message + "');\n";
                script += "</script>";

                // Place to put the message box HTML code
                ClientScript.RegisterStartupScript(typeof(System.Web.UI.Page), "MessageBox", script);
            }
        }

        /// <summary>
        /// Shows a fixed alert text and performs no login.
        /// </summary>
        protected void btnASPLogin_Click(object sender, EventArgs e)
        {
            ShowMessageBox("code behind");
        }
    }
}
