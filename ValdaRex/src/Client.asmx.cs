/*
 * Accepts XML messages that devices POST to the Receiver web method and keeps the shared device
 * state in ApplicationSettings up to date. The body is read whole, then scanned node by node until
 * a MOMEAI element supplies the message name, device id and MAC address. The first non-empty
 * message name picks one branch, which reads on in the same reader and then ends the scan, so one
 * request handles one message. Discover answers in the HTTP response itself and records the
 * device's IP-to-MAC mapping, while the license messages reply through
 * WebRequestHandler.SendResponse to a device web service URL. The Devices, Capabilities and
 * DeviceIPs collections are keyed by MAC or IP address and are later read by the login page.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Web;
using System.Web.Caching;
using System.Web.Services;
using System.Web.Services.Protocols;
using System.Xml;

namespace ValdaRex
{
    /// <summary>
    /// Receiver listens to the POST and processes messages.
    /// </summary>
    [WebService(Namespace = "http://tempuri.org/")]
    [WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
    [System.ComponentModel.ToolboxItem(false)]
    public class Client : System.Web.Services.WebService
    {
        [WebMethod]
        public string HelloWorld()
        {
            return "Hello World";
        }

        /// <summary>
        /// Handles one device message per call and writes nothing to the response itself except in
        /// the Discover branch.
        /// </summary>
        [WebMethod]
        public void Receiver()
        {
            // Every exception is rethrown unchanged; the block adds no handling of its own.
            try
            {
                //Read the AMP request in XML format
                Encoding encoding = Encoding.GetEncoding("UTF-8");
                // The whole body is decoded as UTF-8 up front, so an empty body can be detected
                // before any XML parsing is attempted.
                StreamReader stream = new StreamReader(Context.Request.InputStream, encoding);
                string xmlString = stream.ReadToEnd();
                // These start empty and are filled from the MOMEAI attributes; the reader's
                // indexer returns null for an absent attribute, so message and the others may
                // become null.
                string message = "";
                string deviceID = "";
                string macAddress = "";
                string deviceIP = "";
                if (!string.IsNullOrEmpty(xmlString))
                {
                    using (XmlTextReader reader = new XmlTextReader(new StringReader(xmlString)))
                    {
                        // With no resolver, the reader does not fetch external DTDs or entities
                        // named in the incoming document.
                        reader.XmlResolver = null;
                        // Outer scan: each node is tested for MOMEAI, and once message is set, the
                        // branch below takes over the remaining nodes of this same reader.
                        while (reader.Read())
                        {
                            //Get the MOMEAI tag value 
                            if (reader.Name.Equals("MOMEAI", StringComparison.InvariantCultureIgnoreCase))
                            {//Get all the attributes in the MOMEAI tag.
                                message = reader["message"];//Message name
                                deviceID = reader["deviceid"];//Device ID
                                macAddress = reader["macAddress"];//MacAddress of the device
                            }
                            // Checked on every node, not just on MOMEAI, but each branch ends with
                            // a break out of the outer loop, so dispatch happens at most once; an
                            // unknown message name matches no branch and the scan just continues.
                            if (!string.IsNullOrEmpty(message))
                            {
                                if (message.Equals("Discover", StringComparison.InvariantCultureIgnoreCase))
                                {//Discover Request is the initial request received from the devices.
                                    // Both values must be found, in either order, before a reply
                                    // is sent; if the document ends without both, the loop exits
                                    // and no reply is written.
                                    string webServiceURL = "";
                                    string ipAddress = "";
                                    while (reader.Read())
                                    {
                                        if (reader.Name.Equals("SERVER", StringComparison.InvariantCultureIgnoreCase) && reader["url"] != null)
                                        {//Get the URL from which we received this request. This would be required while sending responses to the device.
                                            webServiceURL = reader["url"];
                                        }
                                        if (reader.Name.Equals("DEVICE", StringComparison.InvariantCultureIgnoreCase) && reader["ipAddress"] != null)
                                        {//Get the device IP Address
                                            ipAddress = reader["ipAddress"];
                                        }
                                        if (!string.IsNullOrEmpty(webServiceURL) && !string.IsNullOrEmpty(ipAddress))
                                        {
                                            //Send a response with the Client's URL. Client would send all requests to this URL.
                                            string host = Context.Request.ServerVariables["SERVER_NAME"];
                                            // The receiver URL handed to the device is built from
                                            // the SERVER_NAME server variable plus the fixed port
                                            // 2536 and the path of this Receiver method.
                                            string clientUrl = "http://" + host + ":2536/Client.asmx/Receiver";//Client's receiver URL
                                            string xml = XMLCreator.DeviceCapabilities(clientUrl, ipAddress);//Prepare the response
                                            // Content-Length needs the byte count of the UTF-8
                                            // encoding, not the string length, since multi-byte
                                            // characters make the two differ.
                                            byte[] b = System.Text.Encoding.UTF8.GetBytes(xml);
                                            // Clearing the body, content and headers first means
                                            // the reply carries only this XML and the headers set
                                            // below.
                                            HttpContext.Current.Response.Clear();
                                            HttpContext.Current.Response.ClearContent();
                                            HttpContext.Current.Response.ClearHeaders();
                                            HttpContext.Current.Response.AppendHeader("Content-Length", b.Length.ToString());
                                            HttpContext.Current.Response.ContentEncoding = System.Text.Encoding.UTF8;
                                            HttpContext.Current.Response.ContentType = "text/xml";
                                            HttpContext.Current.Response.Write(xml);
                                            HttpContext.Current.Response.Flush();
                                            // After Close the response is finished, so the mapping
                                            // step below runs after the device already has its
                                            // answer.
                                            HttpContext.Current.Response.Close();//Return the response

                                            // An IP already present keeps its first MAC, and
                                            // GetDeviceInfo is only called for new IPs; colons are
                                            // stripped, so 00:1A:2B:3C:4D:5E is stored as
                                            // 001A2B3C4D5E.
                                            if (!ApplicationSettings.DeviceIPs.ContainsKey(ipAddress))
                                                ApplicationSettings.DeviceIPs.Add(ipAddress, ApplicationSettings.GetDeviceInfo(ipAddress).mac_address.Replace(":",""));//Maintain a list of device IP Address and MAC Address

                                            break;
                                        }
                                    }
                                    // Ends the outer scan whether or not a reply was sent.
                                    break;
                                }
                                else if (message.Equals("ActivateConfigAndLicense", StringComparison.InvariantCultureIgnoreCase))
                                {//This is the request received upon successful license activation.
                                    // Only a LICENSE text of Ok, compared ignoring case, activates
                                    // the device; any other text leaves state unchanged, and the
                                    // scan looks for a later LICENSE element.
                                    string license = "";
                                    string webServiceURL = "";
                                    while (reader.Read())
                                    {
                                        if (reader.Name.Equals("LICENSE", StringComparison.InvariantCultureIgnoreCase))
                                        {//Read license status
                                            // ReadString returns the element's text content and
                                            // moves the reader past it.
                                            license = reader.ReadString();
                                            if (license.Equals("Ok", StringComparison.InvariantCultureIgnoreCase))
                                            {//If license is OK.
                                                DeviceInformation deviceInfo = new DeviceInformation();
                                                // The instance created above is replaced by whatever
                                                // TryGetValue returns; a null result means the MAC
                                                // is new, and a fresh record is added under it.
                                                ApplicationSettings.Devices.TryGetValue(macAddress, out deviceInfo);
                                                if (deviceInfo == null)
                                                {
                                                    deviceInfo = new DeviceInformation();
                                                    ApplicationSettings.Devices.Add(macAddress, deviceInfo);
                                                }
                                                deviceInfo.LicenseStatus = "Ok";
                                                deviceInfo.DeviceID = deviceID;
                                                // Skips ahead to the CONFIG element; nodes before
                                                // it, including any SERVER element, are not used.
                                                while (reader.Read())
                                                {
                                                    if (reader.Name.Equals("CONFIG", StringComparison.InvariantCultureIgnoreCase))
                                                    {
                                                        List<string> capability = new List<string>();
                                                        // This loop has no break, so it reads to the end of
                                                        // the document: every ENABLE text becomes a
                                                        // capability, and the last SERVER url found wins.
                                                        while (reader.Read())
                                                        {
                                                            if (reader.Name.Equals("ENABLE", StringComparison.InvariantCultureIgnoreCase))
                                                            {//List of device capabilities
                                                                capability.Add(reader.ReadString());
                                                            }
                                                            if (reader.Name.Equals("SERVER", StringComparison.InvariantCultureIgnoreCase) && reader["url"] != null)
                                                            {//Webservice URL
                                                                webServiceURL = reader["url"];
                                                                deviceInfo.WebServiceURL = webServiceURL;
                                                            }
                                                        }
                                                        try
                                                        {
                                                            // Drops any earlier capability list for this MAC so
                                                            // the Add below meets no existing entry; an
                                                            // exception from Remove is ignored.
                                                            ApplicationSettings.Capabilities.Remove(macAddress);
                                                        }
                                                        catch (Exception)
                                                        { }
                                                        ApplicationSettings.Capabilities.Add(macAddress, capability);//Maintain a list of device capabilities

                                                        // Once CONFIG has been handled, the reader is at the
                                                        // end, so this break only leaves the search loop.
                                                        break;
                                                    }
                                                }
                                                // Stores the record under the MAC whether it was
                                                // found or newly created.
                                                ApplicationSettings.Devices[macAddress] = deviceInfo;
                                                // The success reply goes to the URL read from SERVER
                                                // inside CONFIG; if no CONFIG element came,
                                                // webServiceURL is still empty here.
                                                WebRequestHandler.SendResponse(XMLCreator.LicenseStatus(deviceID, "success"), webServiceURL);
                                                break;
                                            }
                                        }
                                    }
                                    // Reached after the reply or after the document ends without
                                    // an Ok license; either way the outer scan ends.
                                    break;
                                }
                                else if (message.Equals("DeactivateConfigAndLicense", StringComparison.InvariantCultureIgnoreCase))
                                {//This is the request received upon license deactivation
                                    string license = "";
                                    while (reader.Read())
                                    {
                                        if (reader.Name.Equals("LICENSE", StringComparison.InvariantCultureIgnoreCase))
                                        {
                                            license = reader.ReadString();//Read the license status
                                            // Only Revoked counts; a device with no record is left
                                            // alone and gets no reply.
                                            if (license.Equals("Revoked", StringComparison.InvariantCultureIgnoreCase))
                                            {//If the license status is Revoked
                                                DeviceInformation deviceInfo = new DeviceInformation();
                                                ApplicationSettings.Devices.TryGetValue(macAddress, out deviceInfo);
                                                if (deviceInfo == null)
                                                    break;
                                                deviceInfo.LicenseStatus = "Revoked";
                                                // Replacing LogonDetails with an empty instance
                                                // drops the signed-in user; the reply uses the URL
                                                // stored at activation.
                                                deviceInfo.LogonDetails=new LogonDetails();
                                                ApplicationSettings.Devices[macAddress] = deviceInfo;
                                                WebRequestHandler.SendResponse(XMLCreator.LicenseStatus(deviceID, "success"), deviceInfo.WebServiceURL);
                                                break;
                                            }
                                        }
                                    }
                                    break;
                                }
                                else if (message.Equals("UserIdentified", StringComparison.InvariantCultureIgnoreCase))
                                {//This is the response received when the user identification process is complete.
                                    // LogonDetails is built fresh each time, so this message
                                    // replaces any earlier user details completely, even when it
                                    // only carries an error.
                                    LogonDetails logonDetails = new LogonDetails();
                                    DeviceInformation deviceInfo = new DeviceInformation();
                                    string userId = "";
                                    ApplicationSettings.Devices.TryGetValue(macAddress, out deviceInfo);
                                    if (deviceInfo == null)
                                        deviceInfo = new DeviceInformation();//A device not activated yet keeps the user for when it is
                                    while (reader.Read())
                                    {
                                        // A USER element without an id attribute is ignored, and
                                        // scanning continues.
                                        if (reader.Name.Equals("USER", StringComparison.InvariantCultureIgnoreCase))
                                        {//Get user info
                                            userId = reader["id"];
                                            if (userId != null)
                                            {
                                                logonDetails.UserID = userId;
                                                // This inner loop has no break and reads to the end
                                                // of the document, so NAME, EMAIL and
                                                // FORCECCSELECTION are taken wherever they appear
                                                // after USER, and the RESULT check below only sees a
                                                // RESULT that comes before a USER with an id.
                                                while (reader.Read())
                                                {
                                                    if (reader.Name.Equals("NAME", StringComparison.InvariantCultureIgnoreCase))
                                                    {//Get user name
                                                        logonDetails.FullName = reader.ReadString();
                                                    }
                                                    if (reader.Name.Equals("EMAIL", StringComparison.InvariantCultureIgnoreCase))
                                                    {//Get user email address
                                                        logonDetails.Email = reader.ReadString();
                                                    }
                                                    if (reader.Name.Equals("FORCECCSELECTION", StringComparison.InvariantCultureIgnoreCase))
                                                    {//Get whether to force cost center selection
                                                        logonDetails.ForceCCSelection = reader.ReadString();
                                                    }
                                                }
                                            }
                                        }
                                        // The RESULT text is stored as the error message and ends
                                        // the scan, so elements after it are not read.
                                        if (reader.Name.Equals("RESULT", StringComparison.InvariantCultureIgnoreCase))
                                        {//Get result. If the result is failure, the response doesn't have elements above.
                                            logonDetails.ErrorMsg = reader.ReadString();
                                            break;
                                        }
                                    }
                                    deviceInfo.LogonDetails = logonDetails;
                                    // Stores the record even when it was created above, so a
                                    // UserIdentified message for an unknown MAC adds a Devices
                                    // entry.
                                    ApplicationSettings.Devices[macAddress] = deviceInfo;
                                    break;
                                }
                                else if (message.Equals("ForceLogout", StringComparison.InvariantCultureIgnoreCase))
                                {//This request will be initiated by AMP if that device is found on the session timeout list.
                                    // Each USER element is checked; the logout only applies when
                                    // its id matches, ignoring case, the user id in the device's
                                    // current LogonDetails.
                                    string userID="";
                                    while (reader.Read())
                                    {
                                        if (reader.Name.Equals("USER", StringComparison.InvariantCultureIgnoreCase))
                                        {
                                            userID = reader["id"];
                                            DeviceInformation deviceInfo = new DeviceInformation();
                                            ApplicationSettings.Devices.TryGetValue(macAddress, out deviceInfo);
                                            if (deviceInfo != null && userID.Equals(deviceInfo.LogonDetails.UserID, StringComparison.InvariantCultureIgnoreCase))
                                            {
                                                // A fresh LogonDetails clears the signed-in user; no
                                                // reply is sent for this message.
                                                deviceInfo.LogonDetails = new LogonDetails();
                                                ApplicationSettings.Devices[macAddress] = deviceInfo;
                                                break;
                                            }
                                        }
                                    }
                                    // Ends the outer scan whether or not a matching user was
                                    // found.
                                    break;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                throw;//The sender is answered with the error
            }
        }
    }
}
