/*
 * Receives XML messages that devices post in the request body and updates the shared
 * ApplicationSettings state from them. The MOMEAI element supplies the message kind, device ID and
 * MAC address, and the reader then walks forward through the following nodes to handle Discover,
 * ActivateConfigAndLicense, DeactivateConfigAndLicense, UserIdentified and ForceLogout. Discover
 * answers inline with a capabilities document and registers the device; activation records the
 * device, its capabilities and web service URL, then acknowledges through
 * WebRequestHandler.SendResponse; UserIdentified and ForceLogout set or clear the LogonDetails
 * that the listener and print-release pages poll. Each recognised branch ends the outer read loop,
 * so at most one message is handled per request.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Xml.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Text;
using System.Xml;
using System.IO;

namespace PrintRelease_DradeVio
{
    public partial class Client : System.Web.UI.Page
    {
        protected HtmlForm form1;

        protected void Page_Load(object sender, EventArgs e)
        {
            try
            {
                // The whole body is read as UTF-8 text; an empty body skips all handling and
                // leaves the shared state untouched.
                Encoding encode = Encoding.GetEncoding("UTF-8");
                StreamReader reader = new StreamReader(Context.Request.InputStream, encode);
                string xmlStr = reader.ReadToEnd();
                string message = "";
                string deviceID = "";
                string macAddress = "";
                
                if (!string.IsNullOrEmpty(xmlStr))
                {
                    using (XmlTextReader xmlr = new XmlTextReader(new StringReader(xmlStr)))
                    {
                        // With no resolver the reader fetches no external DTDs or entities
                        // referenced by the posted document.
                        xmlr.XmlResolver = null;
                        while (xmlr.Read())
                        {
                            // The name is checked on every node the reader visits, so a MOMEAI
                            // element anywhere in the body sets the message fields.
                            if (xmlr.Name.Equals("MOMEAI", StringComparison.InvariantCultureIgnoreCase))
                            {
                                // Missing attributes come back as null; message and deviceID then
                                // hold null, and null message skips every branch below.
                                message = xmlr["message"];
                                deviceID = xmlr["deviceid"];
                                // Colons are stripped so the MAC matches the form used as
                                // dictionary key elsewhere, for example "AA:BB" becomes "AABB"; a
                                // missing attribute becomes an empty string rather than null.
                                macAddress = (xmlr["macAddress"] ?? "").Replace(":", "");
                            }
                            // This test runs on the same node that set message, so branch handling
                            // starts right after the MOMEAI start tag and every inner loop reads
                            // on from there.
                            if (!string.IsNullOrEmpty(message))
                            {
                                if (message.Equals("Discover", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    string serverURL = "";
                                    string ipAddress = "";
                                    // SERVER url and DEVICE ipAddress may come in either order;
                                    // the reply is produced as soon as both have been seen, and
                                    // the rest of the body is not read.
                                    while (xmlr.Read())
                                    {
                                        if (xmlr.Name.Equals("SERVER", StringComparison.InvariantCultureIgnoreCase))
                                        {
                                            if (xmlr["url"] != null)
                                            {
                                                serverURL = xmlr["url"];
                                            }
                                        }
                                        if (xmlr.Name.Equals("DEVICE", StringComparison.InvariantCultureIgnoreCase))
                                        {
                                            if (xmlr["ipAddress"] != null)
                                            {
                                                ipAddress = xmlr["ipAddress"];
                                            }
                                        }
                                        if (!string.IsNullOrEmpty(serverURL) && !string.IsNullOrEmpty(ipAddress))
                                        {
                                            string deviceMacAddress = "";
                                            // The callback URL is built from the http scheme, the
                                            // SERVER_NAME the device addressed, the fixed port and
                                            // the Client.aspx path; DeviceCapabilities also
                                            // returns the device's MAC address through its out
                                            // parameter.
                                            string appURL = "http://" + Request.ServerVariables["SERVER_NAME"] + ":2526/Client.aspx";
                                            string inputxml = XMLCreator.DeviceCapabilities(appURL, ipAddress, out deviceMacAddress);

                                            // Content-Length uses the UTF-8 byte count, which
                                            // exceeds the character count whenever the text holds
                                            // non-ASCII characters, so it matches the body written
                                            // with UTF-8 encoding.
                                            byte[] outputbyte = Encoding.UTF8.GetBytes(inputxml);
                                            // All earlier content and headers are cleared so the
                                            // device receives only this XML with these headers;
                                            // Flush and Close then send it and end the response.
                                            HttpContext.Current.Response.Clear();
                                            HttpContext.Current.Response.ClearContent();
                                            HttpContext.Current.Response.ClearHeaders();
                                            HttpContext.Current.Response.AppendHeader("Content-Length", outputbyte.Length.ToString());
                                            HttpContext.Current.Response.ContentEncoding = Encoding.UTF8;
                                            HttpContext.Current.Response.ContentType = "text/xml";
                                            HttpContext.Current.Response.Write(inputxml);
                                            HttpContext.Current.Response.Flush();
                                            HttpContext.Current.Response.Close();

                                            // A new entry holds only the IP address, keyed by the
                                            // MAC that DeviceCapabilities returned; an existing
                                            // entry is left as it is, keeping its license and
                                            // logon state but not updating its IP.
                                            if (!ApplicationSettings.Devices.ContainsKey(deviceMacAddress))
                                            {
                                                DeviceInformation di = new DeviceInformation();
                                                di.DeviceIP = ipAddress;
                                                ApplicationSettings.Devices.Add(deviceMacAddress, di);
                                            }
                                            break;
                                        }
                                    }
                                    break;
                                }
                                else if (message.Equals("ActivateConfigAndLicense", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    string licenseMsg = "";
                                    string webServiceURL = "";

                                    // Only a LICENSE element whose text is Ok, in any letter case,
                                    // changes state; other text keeps the loop scanning for later
                                    // LICENSE elements.
                                    while (xmlr.Read())
                                    {
                                        if (xmlr.Name.Equals("LICENSE", StringComparison.InvariantCultureIgnoreCase))
                                        {
                                            licenseMsg = xmlr.ReadString();
                                            if (licenseMsg.Equals("Ok", StringComparison.InvariantCultureIgnoreCase))
                                            {
                                                // The key is the address this message came from, so
                                                // later page requests from the same address find
                                                // this MAC; an existing mapping for that address is
                                                // kept, not replaced.
                                                if (!ApplicationSettings.DeviceIPs.ContainsKey(Request.UserHostAddress))
                                                {
                                                    ApplicationSettings.DeviceIPs.Add(Request.UserHostAddress, macAddress.Replace(":", ""));
                                                }
                                                DeviceInformation di = new DeviceInformation();
                                                // TryGetValue replaces the new instance with null
                                                // when the MAC is absent, so the null check is what
                                                // creates and registers the entry.
                                                ApplicationSettings.Devices.TryGetValue(macAddress, out di);
                                                if (di == null)
                                                {
                                                    di = new DeviceInformation();
                                                    ApplicationSettings.Devices.Add(macAddress, di);
                                                }
                                                di.LicenseStatus = "Ok";
                                                di.DeviceID = deviceID;

                                                // After CONFIG is found, the inner loop reads to the
                                                // end of the document, collecting the text of every
                                                // later ENABLE element and the URL of the last
                                                // SERVER element seen.
                                                while (xmlr.Read())
                                                {
                                                    if (xmlr.Name.Equals("CONFIG", StringComparison.InvariantCultureIgnoreCase))
                                                    {
                                                        List<string> items = new List<string>();

                                                        while (xmlr.Read())
                                                        {
                                                            if (xmlr.Name.Equals("ENABLE", StringComparison.InvariantCultureIgnoreCase))
                                                            {
                                                                // ReadString advances past the element's text, so
                                                                // the following checks run on the node after it.
                                                                items.Add(xmlr.ReadString());
                                                            }

                                                            if (xmlr.Name.Equals("SERVER", StringComparison.InvariantCultureIgnoreCase))
                                                            {
                                                                if (xmlr["url"] != null)
                                                                {
                                                                    webServiceURL = xmlr["url"];
                                                                    di.WebServiceURL = webServiceURL;
                                                                }
                                                            }
                                                        }

                                                        try
                                                        {
                                                            // Dictionary.Remove returns false instead of
                                                            // throwing for a missing key, so together with the
                                                            // Add below any earlier list for this MAC is
                                                            // replaced.
                                                            ApplicationSettings.Capabilities.Remove(macAddress);
                                                        }
                                                        catch (Exception) { }

                                                        ApplicationSettings.Capabilities.Add(macAddress, items);
                                                        break;
                                                    }
                                                }

                                                // Stores the same object again; entries created
                                                // above are already in the dictionary, so this keeps
                                                // the key pointing at di either way.
                                                ApplicationSettings.Devices[macAddress] = di;

                                                // The acknowledgement goes to the SERVER URL read
                                                // inside the CONFIG scan; when no such URL was read,
                                                // the initial value of webServiceURL is passed.
                                                WebRequestHandler.SendResponse(
                                                    XMLCreator.LicenseStatus(deviceID, "success"),
                                                    webServiceURL
                                                    );
                                                break;
                                            }
                                        }
                                    }
                                    break;
                                }
                                else if (message.Equals("DeactivateConfigAndLicense", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    string licenseMsg = "";

                                    // Only LICENSE text Revoked changes state; an unknown MAC
                                    // leaves through the break below without any reply.
                                    while (xmlr.Read())
                                    {
                                        if (xmlr.Name.Equals("LICENSE", StringComparison.InvariantCultureIgnoreCase))
                                        {
                                            licenseMsg = xmlr.ReadString();
                                            if (licenseMsg.Equals("Revoked", StringComparison.InvariantCultureIgnoreCase))
                                            {
                                                DeviceInformation di = new DeviceInformation();
                                                ApplicationSettings.Devices.TryGetValue(macAddress, out di);
                                                if (di == null)
                                                {
                                                    break;
                                                }
                                                di.LicenseStatus = "Revoked";
                                                // A fresh LogonDetails clears the stored user; the
                                                // listener page reports Revoked for this device
                                                // before it checks for a user.
                                                di.LogonDetails = new LogonDetails();
                                                ApplicationSettings.Devices[macAddress] = di;

                                                // The acknowledgement goes to the URL stored during
                                                // activation.
                                                WebRequestHandler.SendResponse(
                                                    XMLCreator.LicenseStatus(deviceID, "success"),
                                                    di.WebServiceURL
                                                    );
                                                break;
                                            }
                                        }
                                    }
                                    break;
                                }
                                else if (message.Equals("UserIdentified", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    LogonDetails details = new LogonDetails();
                                    DeviceInformation di = new DeviceInformation();
                                    string userId = "";
                                    // An unknown MAC gets a new DeviceInformation that is added to
                                    // Devices at the end of this branch.
                                    ApplicationSettings.Devices.TryGetValue(macAddress, out di);
                                    if (di == null)
                                    {
                                        di = new DeviceInformation();
                                    }
                                    // Once a USER element with an id is found, its inner loop
                                    // consumes the rest of the document, so ErrorMsg is only set
                                    // when RESULT comes before such a USER element.
                                    while (xmlr.Read())
                                    {
                                        if (xmlr.Name.Equals("USER", StringComparison.InvariantCultureIgnoreCase))
                                        {
                                            userId = xmlr["id"];
                                            // A USER without an id attribute leaves UserID null
                                            // and the outer loop keeps scanning.
                                            if (userId != null)
                                            {
                                                details.UserID = userId;
                                                while (xmlr.Read())
                                                {
                                                    if (xmlr.Name.Equals("NAME", StringComparison.InvariantCultureIgnoreCase))
                                                    {
                                                        details.FullName = xmlr.ReadString();
                                                    }
                                                    if (xmlr.Name.Equals("EMAIL", StringComparison.InvariantCultureIgnoreCase))
                                                    {
                                                        details.Email = xmlr.ReadString();
                                                    }
                                                    if (xmlr.Name.Equals("FORCECCSELECTION", StringComparison.InvariantCultureIgnoreCase))
                                                    {
                                                        details.ForceCCSelection = xmlr.ReadString();
                                                    }
                                                }
                                            }
                                        }
                                        if (xmlr.Name.Equals("RESULT", StringComparison.InvariantCultureIgnoreCase))
                                        {                                            
                                            details.ErrorMsg = xmlr.ReadString();
                                            break;
                                        }
                                    }
                                    // The whole LogonDetails is replaced, so fields absent from
                                    // this message revert to the constructor's values, with UserID
                                    // and ErrorMsg null.
                                    di.LogonDetails = details;
                                    ApplicationSettings.Devices[macAddress] = di;
                                    break;
                                }
                                else if (message.Equals("ForceLogout", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    string userId = "";
                                    while (xmlr.Read())
                                    {
                                        // Acts only when this id equals the stored user ignoring
                                        // case; a mismatch keeps scanning later USER elements. An
                                        // unknown MAC or a stored null UserID throws into the
                                        // outer catch.
                                        if (xmlr.Name.Equals("USER", StringComparison.InvariantCultureIgnoreCase))
                                        {
                                            userId = xmlr["id"];
                                            DeviceInformation di = new DeviceInformation();
                                            ApplicationSettings.Devices.TryGetValue(macAddress, out di);
                                            if (di.LogonDetails.UserID.Equals(userId, StringComparison.InvariantCultureIgnoreCase))
                                            {
                                                try
                                                {
                                                    // Polls the device through SNMPUtility until neither
                                                    // the printer nor the scanner reports busy; an
                                                    // exception from the utility ends the wait and the
                                                    // logout goes ahead.
                                                    SNMPUsageTracker.SNMPUtility utility = new SNMPUsageTracker.SNMPUtility();
                                                    utility.setIPAddress(di.DeviceIP);
                                                    do 
                                                    { 
                                                        //wait until the device is free
                                                    }while (utility.printerBusy() || utility.scannerBusy());
                                                }
                                                catch { }
                                                try
                                                {
                                                    // A failure from RequestLogout is ignored, and the
                                                    // stored logon is cleared either way.
                                                    AppCode.Authentication.RequestLogout(10, "BITSAuth", di.DeviceIP);
                                                }
                                                catch (Exception) { }
                                                // With UserID now null, the listener's PrintList and
                                                // CostCentres polls answer ForceLogout for this
                                                // device.
                                                di.LogonDetails = new LogonDetails();
                                                ApplicationSettings.Devices[macAddress] = di;

                                                break; 
                                            }
                                        }
                                    }
                                    break;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception) { }
        }
    }
}
