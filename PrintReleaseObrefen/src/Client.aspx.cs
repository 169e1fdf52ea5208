/*
 * Handles XML messages that multifunction devices and card readers post to this page, keeping
 * per-device state in the shared PrintRelease.ApplicationSettings collections. A message is picked
 * by the "message" attribute of a "momeai" element. Each branch then reads the rest of the same
 * XmlTextReader forward-only. Discover records a device's web service URL and IP and answers with
 * a capabilities document. UserIdentified stores the logged-on user. ActivateConfigAndLicense and
 * DeactivateConfigAndLicense set the license status, and activation also stores enabled
 * capabilities and locks or unlocks the device through ChangeAuthenticationSettings. ForceLogout
 * reports usage counters and clears the user.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Web.UI;
using System.Xml;

public partial class Client : System.Web.UI.Page
{
    /// <summary>
    /// Holds the AuthServer used for the current request. UserIdentified and ForceLogout assign it
    /// a fresh instance just before calling it, so nothing carries over between requests through
    /// this field.
    /// </summary>
    private PrintRelease.AuthServer server;

    /// <summary>
    /// Processes all incoming requests from the card reader and MFP devices.
    /// </summary>
    protected void Page_Load(object sender, EventArgs e)
    {
        // The whole request is handled inside this try with an empty catch. Any exception, such as
        // a missing dictionary entry, silently ends processing, and whatever was already stored in
        // the shared settings stays in place.
        try
        {
            // Reads the entire request body as UTF-8 text so it can be parsed from a string. An
            // empty body skips all processing.
            System.Text.Encoding enc = System.Text.Encoding.GetEncoding("UTF-8");
            System.IO.StreamReader sr = new System.IO.StreamReader(Context.Request.InputStream, enc);
            string requestXML = sr.ReadToEnd();
            string message = "", deviceID = "", macAddress = "";
            if (!String.IsNullOrEmpty(requestXML))
            {
                using (XmlTextReader reader = new XmlTextReader(new System.IO.StringReader(requestXML)))
                {
                    // With no resolver, external DTDs and entities named in the posted XML are not
                    // fetched while parsing.
                    reader.XmlResolver = null;
                    // Walks every node in document order. Element and end-element nodes both carry
                    // a Name, so the name checks below can match either, but attribute lookups
                    // return null on end tags.
                    while (reader.Read())
                    {
                        // Captures the three routing attributes from the "momeai" element. An
                        // attribute that is not present comes back as null, which is why message
                        // is checked for null before use.
                        if (reader.Name.Equals("momeai", StringComparison.InvariantCultureIgnoreCase))
                        {
                            message = reader["message"];
                            deviceID = reader["deviceid"];
                            macAddress = reader["macAddress"];
                        }

                        // message starts as "" and matches no branch, so nodes before "momeai" are
                        // passed over. Once a branch runs, its inner loops consume the reader from
                        // that point on.
                        if (message != null)
                        {
                            // Discover carries a SERVER element with a url attribute and a DEVICE
                            // element with an ipAddress attribute, in either order. The reply is
                            // sent only once both have been seen.
                            if (message.Equals("Discover", StringComparison.InvariantCultureIgnoreCase))
                            {

                                #region discover

                                // These values persist across iterations of the inner loop, so the
                                // SERVER and DEVICE elements may arrive on separate nodes.
                                string webServiceURL = "", deviceIP = "";
                                while (reader.Read())
                                {
                                    // Besides the local copy, the URL is written to the shared
                                    // ApplicationSettings.webServiceURL, so the last Discover from
                                    // any device sets that value.
                                    if (reader.Name.Equals("SERVER", StringComparison.InvariantCultureIgnoreCase))
                                    {
                                        if (reader["url"] != null)
                                        {
                                            webServiceURL = reader["url"];
                                            PrintRelease.ApplicationSettings.webServiceURL = webServiceURL;
                                        }
                                    }
                                    if (reader.Name.Equals("DEVICE", StringComparison.InvariantCultureIgnoreCase))
                                    {
                                        if (reader["ipAddress"] != null)
                                        {
                                            deviceIP = reader["ipAddress"];
                                        }
                                    }
                                    // Runs at most once per request because of the return at the
                                    // end. If the document ends before both values are found,
                                    // nothing is sent back or stored.
                                    if (!String.IsNullOrEmpty(webServiceURL) && !String.IsNullOrEmpty(deviceIP))
                                    {
                                        string serverName = Request.ServerVariables["SERVER_NAME"];
                                        string discoveryURL = "http://" + serverName + ":2506/Client.aspx";
                                        string capabilities = XMLCreator.DeviceCapabilities(discoveryURL, deviceIP);
                                        // Content-Length is taken from the UTF-8 byte count rather
                                        // than the string length, so it matches the bytes produced
                                        // once ContentEncoding is set to UTF-8.
                                        byte[] data = System.Text.Encoding.UTF8.GetBytes(capabilities);
                                        System.Web.HttpContext.Current.Response.Clear();
                                        System.Web.HttpContext.Current.Response.ClearContent();
                                        System.Web.HttpContext.Current.Response.ClearHeaders();
                                        // Second we set the character output encoding for the content we'll be returning to the client.
                                        System.Web.HttpContext.Current.Response.AppendHeader("Content-Length", data.Length.ToString());
                                        System.Web.HttpContext.Current.Response.ContentEncoding = System.Text.Encoding.UTF8;
                                        System.Web.HttpContext.Current.Response.ContentType = "text/xml";
                                        System.Web.HttpContext.Current.Response.Write(capabilities);
                                        // Third we send the client the response data.
                                        System.Web.HttpContext.Current.Response.Flush();
                                        // And finally we close this response.
                                        System.Web.HttpContext.Current.Response.Close();

                                        // deviceIPs maps a device IP to the key used for the
                                        // devices dictionary, as returned by getMacAddress. An IP
                                        // is resolved once and then reused on later Discover
                                        // messages.
                                        if (!PrintRelease.ApplicationSettings.deviceIPs.ContainsKey(deviceIP))
                                        {
                                            PrintRelease.ApplicationSettings.deviceIPs.Add(deviceIP, PrintRelease.ApplicationSettings.getMacAddress(deviceIP));
                                        }

                                        // macIP is the devices key for this device. Later messages
                                        // identify the device by their macAddress attribute, so
                                        // the two must match for state to line up.
                                        string macIP = "";
                                        PrintRelease.ApplicationSettings.deviceIPs.TryGetValue(deviceIP, out macIP);

                                        DeviceInformation deviceInfo = new DeviceInformation();
                                        try
                                        {
                                            // When there is no entry, TryGetValue leaves
                                            // deviceInfo null, and the next check replaces it with
                                            // an empty DeviceInformation.
                                            PrintRelease.ApplicationSettings.devices.TryGetValue(macIP, out deviceInfo);
                                        }
                                        catch (Exception) { }

                                        if (deviceInfo == null)
                                        {
                                            deviceInfo = new DeviceInformation();
                                        }
                                        // The URL is kept as a temporary URL only.
                                        // ActivateConfigAndLicense later promotes it to the web
                                        // service URL when its CONFIG gives no SERVER url.
                                        deviceInfo.setTempURL(webServiceURL);
                                        deviceInfo.setDeviceIP(deviceIP);

                                        try
                                        {
                                            // Removing before Add replaces any existing entry for
                                            // this key. Add is given the same object that was
                                            // fetched, now carrying the updated URL and IP.
                                            PrintRelease.ApplicationSettings.devices.Remove(macIP);
                                        }
                                        catch (Exception) { }
                                        PrintRelease.ApplicationSettings.devices.Add(macIP, deviceInfo);


                                        // Returns straight away because the response has already
                                        // been flushed and closed. Nothing more may be written to
                                        // it.
                                        return;
                                    }
                                }

                                #endregion

                            }
                            else if (message.Equals("UserIdentified", StringComparison.InvariantCultureIgnoreCase))
                            {

                                #region userIdentified

                                // Makes sure the shared AuthServer exists. The ping below,
                                // however, goes through a new instance held in the page field.
                                if (PrintRelease.ApplicationSettings.server == null)
                                {
                                    PrintRelease.ApplicationSettings.server = new PrintRelease.AuthServer();
                                }

                                server = new PrintRelease.AuthServer();

                                string userId = "", fullName = "", email = "", isForceCCSel = "";
                                DeviceInformation deviceInformation = new DeviceInformation();
                                // The device must already be registered under the posted
                                // macAddress. If it is not, deviceInformation stays null,
                                // getLogonDetails throws, and the outer catch ends the request
                                // with nothing stored.
                                PrintRelease.ApplicationSettings.devices.TryGetValue(macAddress, out deviceInformation);
                                // logonDetails is changed in place and written back to the device
                                // entry after the loop, at the setLogonDetails call.
                                LogonDetails logonDetails = deviceInformation.getLogonDetails();
                                while (reader.Read())
                                {
                                    if (reader.Name.Equals("USER", StringComparison.InvariantCultureIgnoreCase))
                                    {
                                        userId = reader["id"];
                                        if (userId != null)
                                        {
                                            logonDetails.setUserID(userId);

                                            // This inner loop reads to the end of the document and
                                            // copies NAME, EMAIL and FORCECCSELECTION text into
                                            // logonDetails. As a result, the outer RESULT check
                                            // only sees a RESULT element that comes before USER.
                                            while (reader.Read())
                                            {
                                                if (reader.Name.Equals("NAME", StringComparison.InvariantCultureIgnoreCase))
                                                {
                                                    fullName = reader.ReadString();
                                                    logonDetails.setFullName(fullName);
                                                }
                                                if (reader.Name.Equals("EMAIL", StringComparison.InvariantCultureIgnoreCase))
                                                {
                                                    email = reader.ReadString();
                                                    logonDetails.setEmail(email);
                                                }
                                                if (reader.Name.Equals("FORCECCSELECTION", StringComparison.InvariantCultureIgnoreCase))
                                                {
                                                    isForceCCSel = reader.ReadString();
                                                    logonDetails.setForceCCSelection(isForceCCSel);
                                                }
                                            }
                                        }
                                    }
                                    // A RESULT element stores its text as the logon error message
                                    // and ends reading for this branch.
                                    if (reader.Name.Equals("RESULT", StringComparison.InvariantCultureIgnoreCase))
                                    {
                                        string result = reader.ReadString();
                                        logonDetails.setErrorMsg(result);
                                        // break leaves only this inner loop. The outer loop then
                                        // reads on with message still "UserIdentified" and
                                        // re-enters this branch on any remaining nodes.
                                        break;
                                    }
                                }
                                // Stores the updated logon details and replaces the device entry,
                                // using the same Remove then Add pattern as elsewhere.
                                deviceInformation.setLogonDetails(logonDetails);
                                PrintRelease.ApplicationSettings.devices.Remove(macAddress);
                                PrintRelease.ApplicationSettings.devices.Add(macAddress, deviceInformation);
                                try
                                {
                                    // The indexer throws if ActivateConfigAndLicense never stored
                                    // capabilities for this device. The catch below then skips the
                                    // DeviceLock ping while the logon data stays saved.
                                    List<string> cap = PrintRelease.ApplicationSettings.capabilities[macAddress];

                                    // Only devices activated with the "DeviceLock" capability are
                                    // told about the identified user through the smart-auth ping.
                                    if (cap.Contains("DeviceLock"))
                                    {
                                        xrxDevice.SmartAuthDeviceService ssWs = new xrxDevice.SmartAuthDeviceService();
                                        // Formats an HTTPS URL on port 443 of the device IP
                                        // recorded at Discover. The same URL is saved in AuthInfo
                                        // so later calls can reach the device.
                                        string ssURL = string.Format("http{0}://{1}{2}/webservices/office/smart_auth/1", "s", deviceInformation.getDeviceIP(), ":443");
                                        ssWs.Url = ssURL;
                                        PrintRelease.ApplicationSettings.AuthInfo oAuthInfo = new PrintRelease.ApplicationSettings.AuthInfo();
                                        oAuthInfo.deviceURL = ssURL;
                                        // Replaces any earlier AuthInfo for this device, so only
                                        // the newest device URL is kept. The session ID read at
                                        // ForceLogout comes from this store.
                                        if (PrintRelease.ApplicationSettings.AuthStuff.ContainsKey(macAddress))
                                        {
                                            PrintRelease.ApplicationSettings.AuthStuff.Remove(macAddress);
                                        }
                                        PrintRelease.ApplicationSettings.AuthStuff.Add(macAddress, oAuthInfo);
                                        // The ping carries the user ID read from USER, the device
                                        // URL and the MAC key. A failure here is swallowed and
                                        // does not undo the stored logon details.
                                        PrintRelease.AuthServer.PingRequest pr = new PrintRelease.AuthServer.PingRequest();
                                        pr.UserID = userId;
                                        pr.DeviceURL = ssURL;
                                        pr.MacAddress = macAddress;
                                        try
                                        {
                                            server.PingFromCardReader(pr);
                                        }
                                        catch (Exception)
                                        {
                                        }
                                    }
                                }
                                catch (Exception) { }

                                #endregion
                            }
                            else if (message.Equals("ActivateConfigAndLicense", StringComparison.InvariantCultureIgnoreCase))
                            {
                                #region license

                                // webServiceURL stays empty unless CONFIG holds a SERVER element
                                // with a url. That empty value decides the fallback to the
                                // Discover temp URL further down.
                                string licenseStatus = "", webServiceURL = "";
                                while (reader.Read())
                                {
                                    if (reader.Name.Equals("LICENSE", StringComparison.InvariantCultureIgnoreCase))
                                    {
                                        licenseStatus = reader.ReadString();

                                        // Only a LICENSE text of "Ok", in any letter case,
                                        // activates the device. Any other value is ignored and
                                        // reading continues.
                                        if (licenseStatus.Equals("Ok", StringComparison.InvariantCultureIgnoreCase))
                                        {
                                            DeviceInformation deviceInformation = new DeviceInformation();
                                            try
                                            {
                                                PrintRelease.ApplicationSettings.devices.TryGetValue(macAddress, out deviceInformation);
                                            }
                                            catch (Exception) { }

                                            // Registers an empty entry when the device never sent
                                            // Discover, so the steps below still have an object to
                                            // update. The ContainsKey check that follows guards
                                            // the case where this Add failed.
                                            try
                                            {
                                                if (deviceInformation == null)
                                                {
                                                    deviceInformation = new DeviceInformation();
                                                    PrintRelease.ApplicationSettings.devices.Add(macAddress, deviceInformation);
                                                }
                                            }
                                            catch (Exception) { }

                                            if (PrintRelease.ApplicationSettings.devices.ContainsKey(macAddress))
                                            {
                                                try
                                                {
                                                    PrintRelease.ApplicationSettings.devices.TryGetValue(macAddress, out deviceInformation);
                                                    string tmpWebServiceURL = deviceInformation.getTempURL();
                                                    // Marks the device licensed and records the deviceid
                                                    // attribute from "momeai". The entry is stored at
                                                    // once, and again after CONFIG with any URL changes.
                                                    deviceInformation.setLicenseStatus("Ok");
                                                    deviceInformation.setDeviceID(deviceID);
                                                    PrintRelease.ApplicationSettings.devices.Remove(macAddress);
                                                    PrintRelease.ApplicationSettings.devices.Add(macAddress, deviceInformation);

                                                    // Looks for the CONFIG element after LICENSE.
                                                    // Everything inside CONFIG is handled by the nested
                                                    // loop, which runs to the end of the document.
                                                    while (reader.Read())
                                                    {
                                                        if (reader.Name.Equals("CONFIG", StringComparison.InvariantCultureIgnoreCase))
                                                        {
                                                            List<string> enabledCapabilities = new List<string>();
                                                            #region Options

                                                            // Gathers the text of every ENABLE element into the
                                                            // capability list. A SERVER url found here becomes
                                                            // both the device's web service URL and the shared
                                                            // ApplicationSettings.webServiceURL.
                                                            while (reader.Read())
                                                            {
                                                                if (reader.Name.Equals("ENABLE", StringComparison.InvariantCultureIgnoreCase))
                                                                {
                                                                    enabledCapabilities.Add(reader.ReadString());
                                                                }

                                                                try
                                                                {
                                                                    if (reader.Name.Equals("SERVER", StringComparison.InvariantCultureIgnoreCase))
                                                                    {
                                                                        if (reader["url"] != null)
                                                                        {
                                                                            webServiceURL = reader["url"];
                                                                            PrintRelease.ApplicationSettings.webServiceURL = webServiceURL;
                                                                            if (!String.IsNullOrEmpty(webServiceURL))
                                                                            {
                                                                                deviceInformation.setWebServiceURL(webServiceURL);
                                                                            }
                                                                        }
                                                                    }

                                                                }
                                                                catch (Exception) { }
                                                            }
                                                            #endregion

                                                            // Replaces this device's capability list as a whole.
                                                            // A capability left out of this CONFIG is therefore
                                                            // turned off for UserIdentified and ForceLogout too.
                                                            try
                                                            {
                                                                PrintRelease.ApplicationSettings.capabilities.Remove(macAddress);
                                                            }
                                                            catch (Exception) { }
                                                            PrintRelease.ApplicationSettings.capabilities.Add(macAddress, enabledCapabilities);

                                                            try
                                                            {
                                                                string deviceIP = deviceInformation.getDeviceIP();
                                                                bool cardReader;
                                                                cardReader = false;
                                                                // The "CardReader" capability chooses the card
                                                                // reader prompt over the LDAP one when the device is
                                                                // locked.
                                                                if (enabledCapabilities.Contains("CardReader"))
                                                                {
                                                                    cardReader = true;
                                                                }

                                                                // The cache entry maps each MAC key to whether the
                                                                // device was last set to locked. It uses a 12-hour
                                                                // sliding expiration with no absolute expiry, so it
                                                                // is dropped after 12 hours without access.
                                                                if (System.Web.HttpRuntime.Cache.Get("AuthenticationSettings") == null)
                                                                {
                                                                    System.Web.HttpRuntime.Cache.Add("AuthenticationSettings", new Dictionary<string, bool>(), null, DateTime.MaxValue, TimeSpan.FromHours(12), System.Web.Caching.CacheItemPriority.Normal, null);
                                                                }

                                                                Dictionary<string, bool> AuthenticationSettings = (Dictionary<string, bool>)System.Web.HttpRuntime.Cache["AuthenticationSettings"];

                                                                bool lockDevice = false;
                                                                bool stateChanged = false;

                                                                // Calls the device only when the wanted state
                                                                // differs from the cached one. For example, cached
                                                                // true with no "DeviceLock" unlocks, and cached
                                                                // false with "DeviceLock" locks. A device not yet in
                                                                // the cache always gets the wanted state applied.
                                                                if (AuthenticationSettings.ContainsKey(macAddress))
                                                                {
                                                                    bool currentSettings = bool.Parse(AuthenticationSettings[macAddress].ToString());
                                                                    if (currentSettings)
                                                                    {
                                                                        if (!enabledCapabilities.Contains("DeviceLock"))
                                                                        {
                                                                            stateChanged = ChangeAuthenticationSettings(deviceIP, false, cardReader);
                                                                            lockDevice = false;
                                                                        }
                                                                    }
                                                                    else
                                                                    {
                                                                        if (enabledCapabilities.Contains("DeviceLock"))
                                                                        {
                                                                            stateChanged = ChangeAuthenticationSettings(deviceIP, true, cardReader);
                                                                            lockDevice = true;
                                                                        }
                                                                    }
                                                                }
                                                                else
                                                                {
                                                                    if (enabledCapabilities.Contains("DeviceLock"))
                                                                    {
                                                                        stateChanged = ChangeAuthenticationSettings(deviceIP, true, cardReader);
                                                                        lockDevice = true;
                                                                    }
                                                                    else
                                                                    {
                                                                        stateChanged = ChangeAuthenticationSettings(deviceIP, false, cardReader);
                                                                        lockDevice = false;
                                                                    }
                                                                }
                                                                // The cache is updated only when
                                                                // ChangeAuthenticationSettings returns true. If it
                                                                // returns false, the same change is tried again on
                                                                // the next activation.
                                                                if (stateChanged)
                                                                {
                                                                    AuthenticationSettings[macAddress] = lockDevice;
                                                                    System.Web.HttpRuntime.Cache.Insert("AuthenticationSettings", AuthenticationSettings, null, DateTime.MaxValue, TimeSpan.FromHours(12));
                                                                }
                                                            }
                                                            catch (Exception) { }
                                                        }
                                                    }
                                                    // Without a SERVER url in CONFIG, the temporary URL
                                                    // saved at Discover becomes the address used for
                                                    // replies and later requests.
                                                    if (String.IsNullOrEmpty(webServiceURL))
                                                    {
                                                        deviceInformation.setWebServiceURL(deviceInformation.getTempURL());
                                                    }

                                                    PrintRelease.ApplicationSettings.devices.Remove(macAddress);
                                                    PrintRelease.ApplicationSettings.devices.Add(macAddress, deviceInformation);

                                                    // Reports success for this deviceid to the device's
                                                    // web service URL. Any failure in the steps above is
                                                    // caught first, so no reply is sent then.
                                                    WebRequestHandler.SendResponse(XMLCreator.LicenseStatus(deviceID, "success"), deviceInformation.getWebServiceURL());
                                                }
                                                catch (Exception) { }
                                            }
                                        }
                                    }
                                }

                                #endregion
                            }
                            else if (message.Equals("DeactivateConfigAndLicense", StringComparison.InvariantCultureIgnoreCase))
                            {
                                #region license
                                string licenseStatus = "";
                                // Scans for LICENSE. Only the text "Revoked", in any letter case,
                                // changes state. Each matching LICENSE element repeats the update
                                // and the reply.
                                while (reader.Read())
                                {
                                    if (reader.Name.Equals("LICENSE", StringComparison.InvariantCultureIgnoreCase))
                                    {
                                        licenseStatus = reader.ReadString();

                                        DeviceInformation deviceInformation = new DeviceInformation();
                                        if (licenseStatus.Equals("Revoked", StringComparison.InvariantCultureIgnoreCase))
                                        {
                                            // Unlike activation, a missing device gets a new
                                            // DeviceInformation here. That object is stored too,
                                            // so the revoked status is recorded even for an
                                            // unknown MAC.
                                            if (!PrintRelease.ApplicationSettings.devices.TryGetValue(macAddress, out deviceInformation))
                                            {
                                                deviceInformation = new DeviceInformation();
                                            }
                                            deviceInformation.setLicenseStatus("Revoked");
                                            deviceInformation.setDeviceID(deviceID);
                                            PrintRelease.ApplicationSettings.devices.Remove(macAddress);
                                            PrintRelease.ApplicationSettings.devices.Add(macAddress, deviceInformation);

                                            // The reply goes to the stored web service URL. For a
                                            // device created just above, that is whatever a new
                                            // DeviceInformation returns.
                                            WebRequestHandler.SendResponse(XMLCreator.LicenseStatus(deviceID, "success"), deviceInformation.getWebServiceURL());
                                        }
                                    }
                                }
                                #endregion
                            }
                            else if (message.Equals("ForceLogout", StringComparison.InvariantCultureIgnoreCase))
                            {
                                #region logout

                                string userIdentification = "";
                                while (reader.Read())
                                {
                                    // Each USER element's id is compared with the user currently
                                    // logged on to the device under this MAC. The device entry and
                                    // its capabilities must both exist, or the lookups throw into
                                    // the outer catch.
                                    if (reader.Name.Equals("USER", StringComparison.InvariantCultureIgnoreCase))
                                    {
                                        userIdentification = reader["id"];

                                        DeviceInformation deviceINFO = new DeviceInformation();
                                        PrintRelease.ApplicationSettings.devices.TryGetValue(macAddress, out deviceINFO);
                                        LogonDetails logonDetails = deviceINFO.getLogonDetails();

                                        List<string> enabledCapabilities = PrintRelease.ApplicationSettings.capabilities[macAddress];
                                        string logoutXML = "";
                                        // The comparison ignores case. A logout for a different
                                        // user is ignored, and the loop goes on to any further
                                        // USER elements.
                                        if (logonDetails.getUserID().Equals(userIdentification, StringComparison.InvariantCultureIgnoreCase))
                                        {
                                            // With "CopyAccounting" enabled, the logout message
                                            // carries the copies made during the session. These
                                            // are the differences between the device counters now
                                            // and the first reading saved in the logon details.
                                            if (enabledCapabilities.Contains("CopyAccounting"))
                                            {
                                                Counters counter = new Counters();
                                                try
                                                {
                                                    SNMPUsageTracker.SNMPUtility oSNMP = new SNMPUsageTracker.SNMPUtility();
                                                    // The SNMP utility polls printerBusy until the
                                                    // device reports it is idle, so the counters read
                                                    // below include the last job.
                                                    oSNMP.setIPAddress(deviceINFO.getDeviceIP());

                                                    //wait till copy done
                                                    while (oSNMP.printerBusy()) ;

                                                    int printColor = 0, printBW = 0, copyColorSingle = 0, copyBWSingle = 0, copyColorDuplex = 0, copyBWDuplex = 0, copyColorLarge = 0, copyBWLarge = 0;
                                                    // firstReading is the baseline stored for this
                                                    // session. For example, a black-and-white single
                                                    // copy count of 1235 against a baseline of 1200
                                                    // records 35.
                                                    Counters firstReading = logonDetails.getFirstReading();

                                                    copyColorSingle = oSNMP.getColorSingleCopyCount();
                                                    copyBWSingle = oSNMP.getBWSingleCopyCount();

                                                    copyColorDuplex = oSNMP.getColorDuplexCopyCount();
                                                    copyBWDuplex = oSNMP.getBWDuplexCopyCount();

                                                    copyColorLarge = oSNMP.getColorLargeCopyCount();
                                                    copyBWLarge = oSNMP.getBWLargeCopyCount();

                                                    counter.setPrintColor(printColor - firstReading.getPrintColor());
                                                    counter.setPrintBW(printBW - firstReading.getPrintBW());



                                                    // Each category is the current SNMP count minus the
                                                    // baseline. If an SNMP read throws, the catch leaves
                                                    // the remaining categories at whatever a new
                                                    // Counters holds, and the logout is still sent.
                                                    counter.setCopyColorSingle(copyColorSingle - firstReading.getCopyColorSingle());
                                                    counter.setCopyBWSingle(copyBWSingle - firstReading.getCopyBWSingle());



                                                    counter.setCopyColorDuplex(copyColorDuplex - firstReading.getCopyColorDuplex());
                                                    counter.setCopyBWDuplex(copyBWDuplex - firstReading.getCopyBWDuplex());



                                                    counter.setCopyColorLarge(copyColorLarge - firstReading.getCopyColorLarge());
                                                    counter.setCopyBWLarge(copyBWLarge - firstReading.getCopyBWLarge());
                                                }
                                                catch (Exception) { }
                                                // The counter-based logout also passes the
                                                // capability list, so the XML can reflect which
                                                // features are on.
                                                logoutXML = XMLCreator.LogoutWithCounters(deviceINFO.getDeviceID(), logonDetails.getUserID(), counter, enabledCapabilities);
                                            }
                                            else
                                            {
                                                logoutXML = XMLCreator.Logout(deviceINFO.getDeviceID(), logonDetails.getUserID());
                                            }

                                            // The logout is posted to the device's web service URL
                                            // before the local session is cleared.
                                            String webServiceResponse = WebRequestHandler.SendRequest(logoutXML, deviceINFO.getWebServiceURL());

                                            // Replaces the session with an empty LogonDetails, so
                                            // the user ID and first reading no longer apply to
                                            // this device.
                                            logonDetails = new LogonDetails();
                                            deviceINFO.setLogonDetails(logonDetails);

                                            PrintRelease.ApplicationSettings.devices.Remove(macAddress);
                                            PrintRelease.ApplicationSettings.devices.Add(macAddress, deviceINFO);
                                            // For locked devices, the smart-auth session saved in
                                            // AuthStuff is also ended, with a message shown to the
                                            // user.
                                            if (enabledCapabilities.Contains("DeviceLock"))
                                            {
                                                try
                                                {
                                                    PrintRelease.ApplicationSettings.AuthInfo oAuthInfo = new PrintRelease.ApplicationSettings.AuthInfo();
                                                    // The session ID comes from the AuthInfo stored for
                                                    // this MAC, which was created at UserIdentified and
                                                    // filled in elsewhere.
                                                    PrintRelease.ApplicationSettings.AuthStuff.TryGetValue(macAddress, out oAuthInfo);
                                                    PrintRelease.AuthServer.ForceLogoutRequest logout = new PrintRelease.AuthServer.ForceLogoutRequest();
                                                    logout.sSessionID = oAuthInfo.sessionID;
                                                    logout.sMacAddress = macAddress;
                                                    logout.sLoggedReason = "";
                                                    // The message text is looked up by key for this
                                                    // deviceid. When the lookup returns the key itself,
                                                    // the plain text "Logout" is used.
                                                    string complete = PrintRelease.ApplicationSettings.GetLangStrings(deviceID)["45031"].ToString();
                                                    if (complete.Equals("45031"))
                                                    {
                                                        logout.sMessageToUser = "Logout";
                                                    }
                                                    else
                                                    {
                                                        logout.sMessageToUser = complete;
                                                    }
                                                    logout.sResidualText = "";
                                                    if (PrintRelease.ApplicationSettings.server == null)
                                                    {
                                                        PrintRelease.ApplicationSettings.server = new PrintRelease.AuthServer();
                                                    }
                                                    server = new PrintRelease.AuthServer();
                                                    server.LogoutUser(logout);
                                                }
                                                catch (Exception)
                                                {
                                                    // If building or sending the localized logout
                                                    // throws, the request is rebuilt with the fixed
                                                    // "Logout" text and sent once more. A second failure
                                                    // falls through to the outer catch.
                                                    PrintRelease.ApplicationSettings.AuthInfo oAuthInfo = new PrintRelease.ApplicationSettings.AuthInfo();
                                                    PrintRelease.ApplicationSettings.AuthStuff.TryGetValue(macAddress, out oAuthInfo);
                                                    PrintRelease.AuthServer.ForceLogoutRequest logout = new PrintRelease.AuthServer.ForceLogoutRequest();
                                                    logout.sSessionID = oAuthInfo.sessionID;
                                                    logout.sMacAddress = macAddress;
                                                    logout.sLoggedReason = "";
                                                    logout.sMessageToUser = "Logout";
                                                    logout.sResidualText = "";
                                                    if (PrintRelease.ApplicationSettings.server == null)
                                                    {
                                                        PrintRelease.ApplicationSettings.server = new PrintRelease.AuthServer();
                                                    }
                                                    server = new PrintRelease.AuthServer();
                                                    server.LogoutUser(logout);
                                                }
                                            }
                                            // Stops scanning USER elements after a matching user
                                            // has been logged out. The outer loop may still
                                            // re-enter this branch on any nodes left.
                                            break;

                                        }
                                    }
                                }
                                #endregion
                            }
                        }
                    }
                }

            }
        }
        catch (Exception) { }
    }

    /// <summary>
    /// Change the authentication settings of the smart devices
    /// </summary>
    /// <param name="deviceIP">address of the device</param>
    /// <param name="lockDevice">lock or unlock</param>
    /// <param name="cardReader">configure for card reader or ldap</param>
    private bool ChangeAuthenticationSettings(string deviceIP, bool lockDevice, bool cardReader)
    {
        // Returns false on any exception. This includes a device IP missing from deviceIPs or
        // devices, which is needed to look up the prompt language.
        try
        {
            SNMPUsageTracker.SNMPUtility oSNMP = new SNMPUsageTracker.SNMPUtility();
            oSNMP.setIPAddress(deviceIP);
            bool deviceSupported = false;
            bool authenticationEnabled = false;
            bool legacyDevice = false;
            System.Collections.Generic.List<String> serverSettings = new System.Collections.Generic.List<String>();

            // Reads the current settings first. Whether the device is supported and is a legacy
            // device decide what can be written, and legacyDevice is passed back into the set
            // calls.
            bool result = oSNMP.GetAuthenticationSettings(out deviceSupported, out authenticationEnabled, out legacyDevice, out serverSettings);
            if (result)
            {
                // When the read succeeds but the device is not supported, result stays true. The
                // caller then still records the requested lock state in its cache.
                if (deviceSupported)
                {
                    if (lockDevice)
                    {
                        // The device is pointed back at this server's /AuthServer.asmx. The server
                        // is addressed by the host name the current request used.
                        string serverName = Request.ServerVariables["SERVER_NAME"];
                        IPAddress serverIP;

                        // An IP-literal server name goes into the address argument with an empty
                        // host name. Otherwise the address argument is "0.0.0.0.2507" and the name
                        // is passed as the host name.
                        if (IPAddress.TryParse(serverName, out serverIP))
                        {
                            result = oSNMP.SetAuthenticationSettings(serverName + ".2507", "", "/AuthServer.asmx", true, legacyDevice, out serverSettings);
                        }
                        else
                        {
                            result = oSNMP.SetAuthenticationSettings("0.0.0.0" + ".2507", serverName + "", "/AuthServer.asmx", true, legacyDevice, out serverSettings);
                        }

                        // The prompt language follows the deviceid of the device entry reached
                        // through deviceIPs[deviceIP]. The prompt result overwrites result, so the
                        // return value reflects only this last step when locking.
                        if (cardReader)
                        {
                            result = oSNMP.SetDefaultAuthenticationPrompt(PrintRelease.ApplicationSettings.GetLangStrings(PrintRelease.ApplicationSettings.devices[PrintRelease.ApplicationSettings.deviceIPs[deviceIP]].getDeviceID())[Languages.Mapping.GetEnumStringValue(Languages.Strings.CardReaderAuthFields)].ToString(), "IDENTIFICATION");
                        }
                        else
                        {
                            result = oSNMP.SetDefaultAuthenticationPrompt(PrintRelease.ApplicationSettings.GetLangStrings(PrintRelease.ApplicationSettings.devices[PrintRelease.ApplicationSettings.deviceIPs[deviceIP]].getDeviceID())[Languages.Mapping.GetEnumStringValue(Languages.Strings.LdapAuthFields)].ToString(), "IDENTIFICATION");
                        }
                    }
                    else
                    {
                        // Unlocking clears the server address, host name and path and turns
                        // authentication off, keeping the legacy flag read above.
                        result = oSNMP.SetAuthenticationSettings("", "", "", false, legacyDevice, out serverSettings);
                    }
                }
            }
            // The lock path returns the prompt step's outcome, the unlock path returns the clear
            // step's outcome, and a failed read returns false.
            return result;
        }
        catch (Exception) 
        {
            // Any SNMP or lookup failure is reported as no change, so the caller leaves its cached
            // lock state as it was.
            return false;
        }
    }

}
