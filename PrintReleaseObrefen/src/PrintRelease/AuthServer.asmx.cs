/*
 * Answers a device's external-authentication SOAP calls and also calls out to the device's own
 * smart_auth service. All state lives in the static dictionaries of ApplicationSettings: deviceIPs
 * turns the caller's IP into a MAC, devices holds each device's LogonDetails, AuthStuff keeps the
 * device URL and current session id, and capabilities chooses the prompts and copy accounting. A
 * user name sent in one ValidateAndContinue step waits in pendingUserNames until the PASSWORD step
 * of the same session uses it. When access is granted, SNMP copy counters are read as a baseline,
 * and CloseSession subtracts that baseline from fresh readings before it sends the logout to the
 * device's web service URL.
 */
using System;using System.Collections.Generic;using System.Web.Services;using System.Web.Services.Protocols;
using System.Xml.Serialization;using xrxServer;

namespace PrintRelease
{
    /// <summary>
    /// The external authentication server a locked device is pointed at (/AuthServer.asmx, set over
    /// SNMP by Client.aspx). The device asks ValidateAndContinue until it gets AccessAllowed and ends
    /// with CloseSession; the app starts and ends device sessions through the device's smart_auth
    /// service (PingFromCardReader, LogoutUser). A device is known by the address it calls from.
    /// </summary>
    [WebService(Namespace = AuthServer.SmartAuthNamespace)]
    [SoapDocumentService(Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Bare, RoutingStyle = SoapServiceRoutingStyle.RequestElement)]
    public class AuthServer : WebService
    {
        /// <summary>
        /// Used both as the service namespace and as the element namespace of every request and
        /// response, so the device's SOAP bodies must be qualified with exactly this value.
        /// </summary>
        public const string SmartAuthNamespace = "http://www.obrefen.com/webservices/office/smart_auth/1";

        // user names entered at the device, by session, waiting for the password
        private static Dictionary<string, string> pendingUserNames = new Dictionary<string, string>();

        public class PingRequest
        {
            public string UserID;
            public string DeviceURL;
            public string MacAddress;
        }

        /// <summary>
        /// Input of LogoutUser: sMacAddress selects the AuthStuff entry whose deviceURL is called,
        /// and the other fields are copied into the device's ForceLogout request.
        /// </summary>
        public class ForceLogoutRequest
        {
            public string sSessionID;
            public string sMacAddress;
            public string sLoggedReason;
            public string sMessageToUser;
            public string sResidualText;
        }

        /// <summary>
        /// Answers a step of the device's login: the user already identified for the device (card or
        /// panel) is let in at once; otherwise the prompts ask for a PIN, or a user name then a
        /// password, and each answer is checked with the server.
        /// </summary>
        [WebMethod]
        [SoapDocumentMethod("", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Bare)]
        [return: XmlElement("ValidateAndContinueResponse", Namespace = SmartAuthNamespace)]
        public ValidateAndContinueResponse ValidateAndContinue([XmlElement(Namespace = SmartAuthNamespace)] ValidateAndContinueRequest ValidateAndContinueRequest)
        {
            ValidateAndContinueResponse response = new ValidateAndContinueResponse();
            // Prompts are picked by index: 0 or 1 start a login (0 when the device has PIN
            // enabled), 2 follows a user name, 3 answers a rejected PIN and 4 a rejected password.
            AuthenticationPrompts prompts = new AuthenticationPrompts();
            // The caller's address identifies the device. An IP seen for the first time is
            // resolved to its MAC once and cached in deviceIPs, so later steps skip the
            // device_configuration query.
            string deviceIP = Context.Request.UserHostAddress;
            string macAddress = "";
            if (!ApplicationSettings.deviceIPs.TryGetValue(deviceIP, out macAddress))
            {
                // If the device does not answer, getMacAddress gives "" and that value is cached
                // for this IP like any other MAC.
                macAddress = ApplicationSettings.getMacAddress(deviceIP);
                ApplicationSettings.deviceIPs.Add(deviceIP, macAddress);
            }

            DeviceInformation device;
            // Only devices already registered in ApplicationSettings.devices are served; any other
            // caller gets a SOAP client fault.
            if (!ApplicationSettings.devices.TryGetValue(macAddress, out device))
            {
                throw new SoapException("Unknown device", SoapException.ClientFaultCode);
            }

            ApplicationSettings.AuthInfo authInfo;
            // The first call from a device creates its AuthInfo with a smart_auth URL built from
            // the caller's IP on port 443; an existing entry, such as one made by
            // PingFromCardReader, keeps its URL.
            if (!ApplicationSettings.AuthStuff.TryGetValue(macAddress, out authInfo))
            {
                authInfo = new ApplicationSettings.AuthInfo();
                authInfo.deviceURL = "https://" + deviceIP + ":443/webservices/office/smart_auth/1";
                ApplicationSettings.AuthStuff.Add(macAddress, authInfo);
            }
            // Every step records the device's current session id, which CloseSession later matches
            // to find this device.
            authInfo.sessionID = ValidateAndContinueRequest.SessionID;

            LogonDetails logonDetails = device.getLogonDetails();
            // Null fields become "", so the Equals checks below never throw and a call that
            // submits no field reaches the last branch.
            string fieldID = ValidateAndContinueRequest.LastFieldID ?? "";
            string value = ValidateAndContinueRequest.LastFieldValue ?? "";

            if (fieldID.Equals("PIN", StringComparison.InvariantCultureIgnoreCase))
            {
                logonDetails = Identify(device, macAddress, "PIN", value, null, null);
                if (logonDetails == null)
                {
                    response.Prompt = prompts.properPrompt[3];
                    return response;
                }
            }
            else if (fieldID.Equals("USERNAME", StringComparison.InvariantCultureIgnoreCase))
            {
                // The name is stored under the session id for the PASSWORD step to pick up;
                // sending USERNAME again in the same session overwrites it.
                pendingUserNames[ValidateAndContinueRequest.SessionID] = value;
                response.Prompt = prompts.properPrompt[2];
                return response;
            }
            else if (fieldID.Equals("PASSWORD", StringComparison.InvariantCultureIgnoreCase))
            {
                string userName = "";
                pendingUserNames.TryGetValue(ValidateAndContinueRequest.SessionID, out userName);
                // The name is removed before the check, whatever its result, so a later PASSWORD
                // step in this session finds no name unless USERNAME is sent again; a missing name
                // leaves userName null.
                pendingUserNames.Remove(ValidateAndContinueRequest.SessionID);
                logonDetails = Identify(device, macAddress, "UserNamePassword", null, userName, value);
                if (logonDetails == null)
                {
                    response.Prompt = prompts.properPrompt[4];
                    return response;
                }
            }
            else if (String.IsNullOrEmpty(logonDetails.getUserID()))
            {
                // A device without a capabilities entry leaves enabled null and gets prompt 1.
                List<string> enabled;
                ApplicationSettings.capabilities.TryGetValue(macAddress, out enabled);
                response.Prompt = (enabled != null && enabled.Contains("PIN")) ? prompts.properPrompt[0] : prompts.properPrompt[1];
                return response;
            }

            // the session starts here: the copies counted at logout are those made from now on
            Counters firstReading = new Counters();
            // SNMP failures are swallowed, so access is still granted and the counters not yet
            // read keep the values of a new Counters.
            try
            {
                SNMPUsageTracker.SNMPUtility snmpUtility = new SNMPUsageTracker.SNMPUtility();
                snmpUtility.setIPAddress(deviceIP);

                firstReading.setCopyColorSingle(snmpUtility.getColorSingleCopyCount());
                firstReading.setCopyBWSingle(snmpUtility.getBWSingleCopyCount());
                firstReading.setCopyColorDuplex(snmpUtility.getColorDuplexCopyCount());
                firstReading.setCopyBWDuplex(snmpUtility.getBWDuplexCopyCount());
                firstReading.setCopyColorLarge(snmpUtility.getColorLargeCopyCount());
                firstReading.setCopyBWLarge(snmpUtility.getBWLargeCopyCount());
            }
            catch (Exception)
            {
            }
            // The baseline is kept on the LogonDetails, so it stays until CloseSession replaces
            // them.
            logonDetails.setFirstReading(firstReading);

            response.AccessAllowed = new AccessAllowedType();
            response.AccessAllowed.NetworkUserName = logonDetails.getUserID();
            response.AccessAllowed.EmailAddress = logonDetails.getEmail();
            // The same user id serves as both the network user name and the accounting id.
            response.AccessAllowed.AcctUserID = logonDetails.getUserID();
            return response;
        }

        /// <summary>
        /// The device ended its session. A user still logged on there is logged out at the server, with
        /// the copies of the session where the device counts them.
        /// </summary>
        [WebMethod]
        [SoapDocumentMethod("", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Bare)]
        [return: XmlElement("VoidResponse", Namespace = SmartAuthNamespace)]
        public xrxServer.VoidResponse CloseSession([XmlElement(Namespace = SmartAuthNamespace)] CloseSessionRequest CloseSessionRequest)
        {
            // The ?? "" keeps Remove from throwing when the device sends no session id.
            pendingUserNames.Remove(CloseSessionRequest.SessionID ?? "");
            foreach (KeyValuePair<string, ApplicationSettings.AuthInfo> entry in ApplicationSettings.AuthStuff)
            {
                // Only the first matching entry is handled before the break. Setting its sessionID
                // changes the AuthInfo object, not the dictionary, so the enumeration stays valid.
                if (entry.Value.sessionID == CloseSessionRequest.SessionID)
                {
                    entry.Value.sessionID = null;
                    DeviceInformation device;
                    if (ApplicationSettings.devices.TryGetValue(entry.Key, out device) && !String.IsNullOrEmpty(device.getLogonDetails().getUserID()))
                    {
                        LogonDetails logonDetails = device.getLogonDetails();
                        List<string> capabilities;
                        string logoutXML;
                        // Counters are sent only when the device's capability list contains
                        // CopyAccounting; otherwise a plain logout is sent.
                        if (ApplicationSettings.capabilities.TryGetValue(entry.Key, out capabilities) && capabilities.Contains("CopyAccounting"))
                        {
                            // the copies made in this session: the counters now less the first reading
                            Counters counter = new Counters();
                            try
                            {
                                SNMPUsageTracker.SNMPUtility snmpUtility = new SNMPUsageTracker.SNMPUtility();
                                snmpUtility.setIPAddress(device.getDeviceIP());
                                while (snmpUtility.printerBusy()) ;

                                Counters firstReading = logonDetails.getFirstReading();
                                // Each figure is the current reading less the baseline: 130 copies
                                // now and 100 at login give 30 for the session.
                                counter.setCopyColorSingle(snmpUtility.getColorSingleCopyCount() - firstReading.getCopyColorSingle());
                                counter.setCopyBWSingle(snmpUtility.getBWSingleCopyCount() - firstReading.getCopyBWSingle());
                                counter.setCopyColorDuplex(snmpUtility.getColorDuplexCopyCount() - firstReading.getCopyColorDuplex());
                                counter.setCopyBWDuplex(snmpUtility.getBWDuplexCopyCount() - firstReading.getCopyBWDuplex());
                                counter.setCopyColorLarge(snmpUtility.getColorLargeCopyCount() - firstReading.getCopyColorLarge());
                                counter.setCopyBWLarge(snmpUtility.getBWLargeCopyCount() - firstReading.getCopyBWLarge());
                            }
                            catch (Exception)
                            {
                            }
                            logoutXML = XMLCreator.LogoutWithCounters(device.getDeviceID(), logonDetails.getUserID(), counter, capabilities);
                        }
                        else
                        {
                            logoutXML = XMLCreator.Logout(device.getDeviceID(), logonDetails.getUserID());
                        }
                        // The logout reply is not checked; the device's LogonDetails are reset
                        // either way, so the next ValidateAndContinue prompts again.
                        WebRequestHandler.SendRequest(logoutXML, device.getWebServiceURL());
                        device.setLogonDetails(new LogonDetails());
                    }
                    break;
                }
            }
            return new xrxServer.VoidResponse();
        }

        /// <summary>
        /// A user was identified at the device's card reader: open a session on the device, which then
        /// asks ValidateAndContinue and is let in.
        /// </summary>
        public void PingFromCardReader(PingRequest request)
        {
            ApplicationSettings.AuthInfo authInfo;
            if (!ApplicationSettings.AuthStuff.TryGetValue(request.MacAddress, out authInfo))
            {
                authInfo = new ApplicationSettings.AuthInfo();
                ApplicationSettings.AuthStuff.Add(request.MacAddress, authInfo);
            }
            // The URL from the request replaces any stored one, including one built from the
            // caller's IP.
            authInfo.deviceURL = request.DeviceURL;
            // The new GUID is stored as the session id before InitiateLogin sends it, so the entry
            // already holds it when the device calls back.
            authInfo.sessionID = Guid.NewGuid().ToString();

            xrxDevice.SmartAuthDeviceService device = new xrxDevice.SmartAuthDeviceService();
            device.Url = request.DeviceURL;
            xrxDevice.InitiateLoginRequest initiate = new xrxDevice.InitiateLoginRequest();
            initiate.SessionID = authInfo.sessionID;
            device.InitiateLogin(initiate);
        }

        /// <summary>
        /// Ends the user's session on the device, which locks it again.
        /// </summary>
        public void LogoutUser(ForceLogoutRequest request)
        {
            // The indexer throws KeyNotFoundException when the MAC has no AuthInfo, so
            // ValidateAndContinue or PingFromCardReader must have seen the device first.
            ApplicationSettings.AuthInfo authInfo = ApplicationSettings.AuthStuff[request.sMacAddress];

            xrxDevice.SmartAuthDeviceService device = new xrxDevice.SmartAuthDeviceService();
            device.Url = authInfo.deviceURL;
            xrxDevice.ForceLogoutRequest logout = new xrxDevice.ForceLogoutRequest();
            logout.SessionID = request.sSessionID;
            logout.MessageToUser = request.sMessageToUser;
            logout.ResidualText = request.sResidualText;
            logout.LoggedReason = request.sLoggedReason;
            device.ForceLogout(logout);
            // With the session id cleared, a later CloseSession carrying that id matches no entry,
            // so no logout is sent to the server from there.
            authInfo.sessionID = null;
        }

        /// <summary>
        /// Identifies the user with the server; the parser stores the user on the device. Null when
        /// the server does not know the user.
        /// </summary>
        private static LogonDetails Identify(DeviceInformation device, string macAddress, string type, string data, string userName, string password)
        {
            string request = XMLCreator.IdentifyUser(device.getDeviceID(), macAddress, type, data, userName, password);
            string userID = XMLParser.UserIdentificationResult(WebRequestHandler.SendRequest(request, device.getWebServiceURL()));
            LogonDetails logonDetails = device.getLogonDetails();
            // A user is accepted only when the server's result is a non-empty id equal to the one
            // now on the device's LogonDetails; an empty result, or any other id, gives null.
            if (String.IsNullOrEmpty(userID) || userID != logonDetails.getUserID())
            {
                return null;
            }
            return logonDetails;
        }
    }
}
