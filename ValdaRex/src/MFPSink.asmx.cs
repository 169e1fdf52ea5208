/*
 * SOAP endpoint that an MFP calls to register itself, report events and ask for user information,
 * authentication and limits. Hello caches the device's credentials and limits under its colon-free
 * MAC address, rebuilds the device and per-account ACL records through the AcctDALC kept in
 * Application state, and then subscribes to logout, job-started and job-completed events with this
 * service's URL as the callback. Event uses those callbacks to track running job ids per device in
 * ApplicationSettings.Devices. On logout it computes counter differences against
 * ApplicationSettings.SessionStartCounters and posts a logout message to the device's
 * WebServiceURL, holding that message back until the last running job completes. GetUserInfo,
 * Authenticate and Authorize answer from stored logon details, an ACL file and Helper's limits,
 * and each returns null when anything fails.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.Services;
using System.Xml;
using ValdaRex.MFPWebService;
using System.Xml.Serialization;
using System.Configuration;

namespace ValdaRex
{
    /// <summary>
    /// ASMX service class; every MFP-facing method below uses document/literal wrapped binding with
    /// the same request and response namespace, so the MFP's SOAP elements map directly onto the
    /// parameter lists.
    /// </summary>
    [WebService(Namespace = "http://tempuri.org/")]
    [WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
    [System.ComponentModel.ToolboxItem(false)]
    public class MFPSink : System.Web.Services.WebService
    {

        /// <summary>
        /// Returns a fixed string; no other method in this class calls it.
        /// </summary>
        [WebMethod]
        public string HelloWorld()
        {
            return "Hello World";
        }

        #region IMFPSink Members

        /// <summary>
        /// Registration call. The ref generic attribute is passed into each Subscribe call below,
        /// so whatever those calls leave in it is what goes back to the MFP.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("urn:schemas-sc-jp:mfp:osa-1-1/Hello", RequestNamespace = "urn:schemas-sc-jp:mfp:osa-1-1", ResponseNamespace = "urn:schemas-sc-jp:mfp:osa-1-1", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [WebMethod(Description = @"
			Hello() is called by the MFP when it powers up. 
			The MFP sends the information about itself so 
			that the server can store the information.
			Upon receiving the Hello method, 
			the MfpSink object will call the MFP to subscribe 
			to certain events so that the MFP will be able 
			to send event information when events occur.
			")]
        public void Hello([System.Xml.Serialization.XmlElementAttribute("device-info")] MFPWebService.DEVICE_INFO_TYPE deviceinfo,
            [XmlElement(IsNullable = true)] MFPWebService.CREDENTIALS_TYPE Credentials, [XmlArrayItem("osa-reg-app", IsNullable = false), XmlArray("osa-reg-applications", IsNullable = true)] MFPWebService.OSA_REG_APPLICATION_TYPE[] osaregapplications, [XmlArray("mfp-web-services", IsNullable = true), XmlArrayItem("web-service", IsNullable = false)] MFPWebService.MFP_WEBSERVICE_TYPE[] mfpwebservices, [XmlElement("xml-doc-acl", IsNullable = true)] MFPWebService.ACL_DOC_TYPE xmldocacl, [XmlArray("xml-doc-limits", IsNullable = true), XmlArrayItem("limits", IsNullable = false)] MFPWebService.LIMITS_TYPE[] xmldoclimits, [XmlArray(IsNullable = true), XmlArrayItem("counter", IsNullable = false)] MFPWebService.COUNTER_TYPE[] counters,
            [System.Xml.Serialization.XmlAttributeAttribute()] ref string generic, [XmlAttribute("product-family", DataType = "positiveInteger")] string productfamily, [XmlAttribute("product-version")] string productversion, [XmlAttribute("operation-version")] string operationversion)
        {
            E_EVENT_ID_TYPE eventType = E_EVENT_ID_TYPE.ON_JOB_CREATE;
            ACCESS_POINT_TYPE accessPointType = null;
            // A null job id and responseReq set to true are passed to all three subscriptions
            // below, so the subscriptions are not tied to any one job.
            OSA_JOB_ID_TYPE jobId = null;
            bool responseReq = true;

            // Normalises the MAC to the form used as a key throughout this class: for example,
            // aa:bb:cc:dd:ee:ff becomes aabbccddeeff.
            string macAdd = deviceinfo.mac_address.Replace(":", "");

            if (deviceinfo == null)
            {
                throw new Exception();
            }
            // Only element 0 of mfpwebservices is used later, where AddMfpToDataSource stores its
            // Value and port, so the call is refused unless that element exists.
            if (mfpwebservices == null || mfpwebservices.Length == 0 || mfpwebservices[0] == null)
            {
                throw new Exception();
            }

            try
            {
                // The data access component is created once, initialised from the data file path
                // and kept in Application state; later requests reuse that instance.
                AcctDALC DAL = (AcctDALC)Application["AcctDALC"];
                if (DAL == null)
                {
                    DAL = new AcctDALC();
                    string currPath = Helper.GetPathForDataFile();
                    DAL.Initialize(currPath);
                    Application.Add("AcctDALC", DAL);
                }
            }
            catch (Exception)
            {
                throw;
            }

            try
            {
                Dictionary<string, object> StoredVarsForDevice;
                CredentialSeralizer CredentialSaver;
                LimitSeralizer LimitSaver;
                // Failures while caching credentials and limits are swallowed, so registration
                // still goes on to the database update and the event subscriptions.
                try
                {
                    StoredVarsForDevice = new Dictionary<string, object>();
                    // Any reader of ApplicationSettings.MFPAuthInfo must look up these exact key
                    // strings.
                    StoredVarsForDevice.Add("Credentials", Credentials);
                    StoredVarsForDevice.Add("xmldocacl", xmldocacl);
                    StoredVarsForDevice.Add("xmldoclimits", xmldoclimits);

                    // Both serializers are keyed by the colon-free MAC. Event later builds a
                    // CredentialSeralizer with the same key and calls GetSavedCredentials, so the
                    // key format must stay the same here and there.
                    CredentialSaver = new CredentialSeralizer(macAdd);
                    CredentialSaver.SaveCredentials(Credentials);

                    LimitSaver = new LimitSeralizer(macAdd);
                    LimitSaver.SaveLimits(xmldoclimits);

                    // A repeated Hello from the same device replaces its earlier entry instead of
                    // adding a second one.
                    if (ApplicationSettings.MFPAuthInfo.ContainsKey(macAdd))
                    {
                        ApplicationSettings.MFPAuthInfo[macAdd] = StoredVarsForDevice;
                    }
                    else
                    {
                        ApplicationSettings.MFPAuthInfo.Add(macAdd, StoredVarsForDevice);
                    }
                }
                catch
                { 
                }

                // The device row and its ACLs are written before subscribing; any exception from
                // this step propagates out of Hello.
                AddMfpToDataSource(deviceinfo, mfpwebservices, xmldocacl, Credentials, xmldoclimits, counters);

                eventType = E_EVENT_ID_TYPE.ON_USER_LOGOUT;
                // The access point tells the MFP where to deliver events: this service's own URL,
                // using SOAP.
                accessPointType = new ACCESS_POINT_TYPE();
                accessPointType.URLType = E_ADDRESSPOINT_TYPE.SOAP;
                accessPointType.Value = Helper.GetThisWebServiceUrl();

                // The client is built from the device's network address and the credentials sent
                // in this Hello.
                MFPCoreWS mfpCoreWS = Helper.GetConfiguredMfpCoreWs(deviceinfo.network_address, Credentials);
                // These three subscriptions match the three detail types that Event handles: user
                // logout, job started and job completed.
                mfpCoreWS.Subscribe(jobId, eventType, accessPointType, responseReq, ref generic);
                mfpCoreWS.Subscribe(jobId, E_EVENT_ID_TYPE.ON_JOB_STARTED, accessPointType, responseReq, ref generic);
                mfpCoreWS.Subscribe(jobId, E_EVENT_ID_TYPE.ON_JOB_COMPLETED, accessPointType, responseReq, ref generic);


                if (ApplicationSettings.Devices.ContainsKey(macAdd))//A device the server has not activated yet has no session to end
                    ApplicationSettings.Devices[macAdd].LogonDetails = new LogonDetails();


            }
            catch (Exception)
            {
                //Exception occurred, this means that the UUID we have in our database is invalid, which means the
                //device has been reset to original settings. The MFP is told that it was not registered.
                throw;
            }
        }

        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("urn:schemas-sc-jp:mfp:osa-1-1/GetUserInfo", RequestNamespace = "urn:schemas-sc-jp:mfp:osa-1-1", ResponseNamespace = "urn:schemas-sc-jp:mfp:osa-1-1", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [WebMethod(Description = @"
			GetUserInfo() method is implemented by 
            external authority applications. It retrieves 
            information about the user identified by account-id.
            When the MFP needs information about the user, 
            it calls the GetUserInfo method exposed by the external 
            authority application's web service, passing the account-id. 
            This can occur just after EnableDevice or AuthenticateResponse.
            The CREDENTIALS_TYPE value returned tells the MFP information 
            about the user specified. Besides account-id, it contains metadata, 
            which in turn typically contains login-name, display-name and 
            email-address of the user.
			")]
        [return: System.Xml.Serialization.XmlElementAttribute("user-info")]
        public MFPWebService.CREDENTIALS_TYPE GetUserInfo(GETUSERINFO_ARG_TYPE arg, [System.Xml.Serialization.XmlAttributeAttribute()] ref string generic, [XmlAttribute("product-family", DataType = "positiveInteger")] string productfamily, [XmlAttribute("product-version")] string productversion, [XmlAttribute("operation-version")] string operationversion)
        {            
            // Any exception in this block, including a device that has no logon details, makes the
            // method return null.
            try
            {
                string deviceMac = arg.deviceinfo.mac_address.Replace(":", "");
                
                DeviceInformation currDevice = new DeviceInformation();
                // An out argument is always assigned by the callee, so the new DeviceInformation
                // above is replaced by whatever TryGetValue writes and does not act as a fallback.
                ApplicationSettings.Devices.TryGetValue(deviceMac, out currDevice);

                CREDENTIALS_TYPE returnValue = new ValdaRex.MFPWebService.CREDENTIALS_TYPE();
                returnValue.accountid = "1"; //Currently not relevant but metadata needs it.
                returnValue.metadata = new MFPWebService.OPAQUE_DATA_TYPE();
                // Three property elements are built in a fixed order: login-name, display-name and
                // email-address. Each is a property element with a sys-name attribute, and its
                // text comes from the device's current LogonDetails.
                XmlElement[] userAttr = new XmlElement[3];

                // The XmlDocument only serves as a factory for the elements; they are never
                // appended to it.
                XmlDocument tmp = new XmlDocument();
                XmlElement xLoginName = tmp.CreateElement("property");
                XmlAttribute xAttributeLoggin = tmp.CreateAttribute("sys-name");
                xAttributeLoggin.Value = "login-name";
                xLoginName.Attributes.Append(xAttributeLoggin);
                xLoginName.InnerText = currDevice.LogonDetails.UserID;                

                userAttr[0] = xLoginName;

                XmlElement xDisplayName = tmp.CreateElement("property");
                XmlAttribute xAttributeDisplay = tmp.CreateAttribute("sys-name");
                xAttributeDisplay.Value = "display-name";
                xDisplayName.Attributes.Append(xAttributeDisplay);
                xDisplayName.InnerText = currDevice.LogonDetails.FullName;
                
                userAttr[1] = xDisplayName;
                
                XmlElement xEMailAdd = tmp.CreateElement("property");
                XmlAttribute xAttributeEMail = tmp.CreateAttribute("sys-name");
                xAttributeEMail.Value = "email-address";
                xEMailAdd.Attributes.Append(xAttributeEMail);
                xEMailAdd.InnerText = currDevice.LogonDetails.Email;

                userAttr[2] = xEMailAdd;

                // The raw elements go into the opaque metadata's Any array and are serialised as
                // they are.
                returnValue.metadata.Any = userAttr;
               
                return returnValue;
            }
            catch (Exception)
            {
                return null;
            }
        }


        

        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("urn:schemas-sc-jp:mfp:osa-1-1/Event", RequestNamespace = "urn:schemas-sc-jp:mfp:osa-1-1", ResponseNamespace = "urn:schemas-sc-jp:mfp:osa-1-1", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [WebMethod(Description = @"
			Event() is called by the MFP whenever events occur that
			we have  subscribed to. In this case, it is ON_USER_LOGOUT
			that we are interested in.
			")]
        public void Event([System.Xml.Serialization.XmlElementAttribute("event-data")] MFPWebService.EVENT_DATA_TYPE eventdata, [System.Xml.Serialization.XmlAttributeAttribute()] ref string generic, [XmlAttribute("product-family", DataType = "positiveInteger")] string productfamily, [XmlAttribute("product-version")] string productversion, [XmlAttribute("operation-version")] string operationversion)
        {
            // Created up front so the catch block below still has an object to read and store if
            // the lookup fails.
            DeviceInformation thisDevice = new DeviceInformation();
            string passingmessage = "";
            string LogoutUserID = "";
            try
            {
                //Find the device of the event
                string deviceMac = eventdata.deviceinfo.mac_address.Replace(":", "");
                string deviceAddress = eventdata.deviceinfo.network_address;

                List<string> thisDeviceCapabilities = new List<string>();               

                // The out argument replaces the new list, so if no capabilities are recorded, the
                // Contains checks later can throw and send control to the catch block.
                ApplicationSettings.Capabilities.TryGetValue(deviceMac, out thisDeviceCapabilities);

                // Any failure in this lookup or in the steps below ends in the catch block, which
                // sends a plain logout.
                thisDevice = ApplicationSettings.Devices[deviceMac];

                try
                {
                    // The first metadata element's text is taken as the user id. If it is missing,
                    // LogoutUserID stays empty. The job-completed path uses this value because
                    // LogonDetails has already been reset by then.
                    LogoutUserID = eventdata.userinfo.metadata.Any[0].InnerText;
                }
                catch
                {}

                // deviceJobs refers to the same list object as LogonDetails.CurrentJobIds, which
                // lets the running job ids survive the LogonDetails reset after logout.
                List<string> deviceJobs = thisDevice.LogonDetails.CurrentJobIds;

                // Logout. With accounting enabled and jobs still running, nothing is sent here;
                // the counter logout is sent later from the job-completed branch, once the list is
                // empty.
                if (eventdata.details is DETAILS_ON_USER_LOGOUT_TYPE)
                {
                    if (thisDeviceCapabilities.Contains("CopyAccounting") || thisDeviceCapabilities.Contains("PrintAccounting"))
                    {
                        //Only get counter if there are no more jobs in queue, otherwise totals will be wrong
                        if (deviceJobs.Count == 0)
                        {
                            //Get the total counter now
                            CredentialSeralizer CredSaver = new CredentialSeralizer(deviceMac);
                            // Uses the credentials that Hello saved under the same MAC key.
                            MFPCoreWS mfpCoreWS = Helper.GetConfiguredMfpCoreWs(deviceAddress, CredSaver.GetSavedCredentials());
                            COUNTER_TYPE[] allCounters = mfpCoreWS.GetTotalCounters(ref generic);

                            Counters sessionUsage = new Counters();
                            
                            // The session usage is the difference between the counters now and the
                            // snapshot taken at session start.
                            Counters oldCounters = ApplicationSettings.SessionStartCounters[deviceMac];

                            Counters newCounters = Helper.FilterCounters(allCounters);

                            if (thisDeviceCapabilities.Contains("CopyAccounting"))
                            {
                                // Example: a snapshot copyBW of 1200 and a current value of 1215
                                // give 15 copies for this session. Fields for a capability the
                                // device lacks are left unset.
                                sessionUsage.copyBW = newCounters.copyBW - oldCounters.copyBW;
                                sessionUsage.copyColor = newCounters.copyColor - oldCounters.copyColor;
                            }

                            if (thisDeviceCapabilities.Contains("PrintAccounting"))
                            {
                                sessionUsage.printBW = newCounters.printBW - oldCounters.printBW;
                                sessionUsage.printColor = newCounters.printColor - oldCounters.printColor;
                            }

                            // LogonDetails.UserID is still intact here because the reset comes
                            // after the message is sent.
                            passingmessage = XMLCreator.LogoutWithCounters(thisDevice.DeviceID, thisDevice.LogonDetails.UserID, sessionUsage, thisDeviceCapabilities);

                            string url = thisDevice.WebServiceURL;
                            WebRequestHandler.SendResponse(passingmessage, url);
                        }
                    }
                    else
                    {
                        // Without copy or print accounting, the logout is sent at once, whether or
                        // not jobs are still running.
                        passingmessage = XMLCreator.Logout(thisDevice.DeviceID, thisDevice.LogonDetails.UserID);
                        string url = thisDevice.WebServiceURL;
                        WebRequestHandler.SendResponse(passingmessage, url);
                    }

                    // The details are reset, but LoggedOut is set and the running job list is
                    // carried over, so the job-completed branch knows a logout is pending.
                    thisDevice.LogonDetails = new LogonDetails();
                    thisDevice.LogonDetails.LoggedOut = true;
                    thisDevice.LogonDetails.CurrentJobIds = deviceJobs; 

                    ApplicationSettings.Devices[deviceMac] = thisDevice;
                }
                else if (eventdata.details is DETAILS_ON_JOB_STARTED_TYPE)
                {
                    DETAILS_ON_JOB_STARTED_TYPE eventDetails = (DETAILS_ON_JOB_STARTED_TYPE)eventdata.details;

                    // The job id is the uid of mfpjobid.Item, cast to OSA_JOB_ID_TYPE; any other
                    // Item type throws and goes to the catch block.
                    string currJobID = ((OSA_JOB_ID_TYPE)eventDetails.mfpjobid.Item).uid;

                    // A repeated start event for the same job does not add the id twice.
                    if (!thisDevice.LogonDetails.CurrentJobIds.Contains(currJobID))
                    {
                        thisDevice.LogonDetails.CurrentJobIds.Add(currJobID);
                    }

                    ApplicationSettings.Devices[deviceMac] = thisDevice;
                }
                else if (eventdata.details is DETAILS_ON_JOB_COMPLETED_TYPE)
                {
                    DETAILS_ON_JOB_COMPLETED_TYPE eventDetails = (DETAILS_ON_JOB_COMPLETED_TYPE)eventdata.details;

                    JOB_RESULTS_BASE_TYPE jobDetails = eventDetails.JobResults;

                    string currJobID = ((OSA_JOB_ID_TYPE)jobDetails.mfpjobid.Item).uid;

                    // Completion events for ids that were never recorded as started are ignored.
                    if (thisDevice.LogonDetails.CurrentJobIds.Contains(currJobID))
                    {
                        //Job exists in job queue
                        thisDevice.LogonDetails.CurrentJobIds.Remove(currJobID);

                        //If no more jobs in queue and the user has logged out, send logout with counter information. If user is still logged in, logged in will have been sent at login so nothing needs to be done
                        if (thisDevice.LogonDetails.LoggedOut && thisDevice.LogonDetails.CurrentJobIds.Count == 0)
                        {
                            // Same counter difference as in the logout branch, taken now that the
                            // last job has finished, so those jobs' pages are included.
                            if (thisDeviceCapabilities.Contains("CopyAccounting") || thisDeviceCapabilities.Contains("PrintAccounting"))
                            {
                                //Get the total counter now
                                CredentialSeralizer CredSaver = new CredentialSeralizer(deviceMac);
                                MFPCoreWS mfpCoreWS = Helper.GetConfiguredMfpCoreWs(deviceAddress, CredSaver.GetSavedCredentials());

                                COUNTER_TYPE[] sessionEndCounters = mfpCoreWS.GetTotalCounters(ref generic);
                                Counters sessionUsage = new Counters();

                                Counters sessionStartCounters = ApplicationSettings.SessionStartCounters[deviceMac];

                                Counters sessionEndCountersFiltered = Helper.FilterCounters(sessionEndCounters);

                                if (thisDeviceCapabilities.Contains("CopyAccounting"))
                                {
                                    sessionUsage.copyBW = sessionEndCountersFiltered.copyBW - sessionStartCounters.copyBW;
                                    sessionUsage.copyColor = sessionEndCountersFiltered.copyColor - sessionStartCounters.copyColor;
                                }

                                if (thisDeviceCapabilities.Contains("PrintAccounting"))
                                {
                                    sessionUsage.printBW = sessionEndCountersFiltered.printBW - sessionStartCounters.printBW;
                                    sessionUsage.printColor = sessionEndCountersFiltered.printColor - sessionStartCounters.printColor;
                                }

                                // The event's own user id is used because LogonDetails.UserID was
                                // cleared when the logout was recorded.
                                passingmessage = XMLCreator.LogoutWithCounters(thisDevice.DeviceID, LogoutUserID, sessionUsage, thisDeviceCapabilities);
                            }
                            else
                            {
                                passingmessage = XMLCreator.Logout(thisDevice.DeviceID, LogoutUserID);
                            }
                            
                            string url = thisDevice.WebServiceURL;
                            WebRequestHandler.SendResponse(passingmessage, url);
                            
                            // A full reset clears LoggedOut as well, so later completions do not
                            // send a second logout.
                            thisDevice.LogonDetails = new LogonDetails();
                            
                            ApplicationSettings.Devices[deviceMac] = thisDevice; 
                        }
                    }
                }
            }
            catch (Exception)
            {
                //Exception occurred, this means that the UUID we have in our database is invalid, which means the
                //device has been reset to original settings. If the device is reset while the user is logged in,
                //the logout command needs to be sent
                try
                {
                    // A plain logout is sent with whatever thisDevice holds; failures here are
                    // swallowed, so Event never returns a fault to the MFP.
                    passingmessage = XMLCreator.Logout(thisDevice.DeviceID, thisDevice.LogonDetails.UserID);
                    string url = thisDevice.WebServiceURL;
                    WebRequestHandler.SendResponse(passingmessage, url);
                    thisDevice.LogonDetails = new LogonDetails();
                    ApplicationSettings.Devices[eventdata.deviceinfo.mac_address.Replace(":", "")] = thisDevice;
                }
                catch
                { }
            }
        }
        #endregion IMFPSink Members
        #region IMFPSink Members
        [WebMethod(Description = @"
        		Authenticate() is called by the MFP when 
        		it receives a job request from another device (such as 
        		a print request from a PC). This is the MFP asking 
        		external authority to authenticate this device.
        		Authenticate() is NOT called during walk-up jobs 
        		where the user has logged on via the MFP on front panel. 
        		This is because the user is already authenticated 
        		through methods called from the UI channel.
        		")]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("urn:schemas-sc-jp:mfp:osa-1-1/Authenticate", RequestNamespace = "urn:schemas-sc-jp:mfp:osa-1-1", ResponseNamespace = "urn:schemas-sc-jp:mfp:osa-1-1", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("xml-doc-acl")]
        public MFPWebService.ACL_DOC_TYPE Authenticate([XmlElement("user-info")] MFPWebService.CREDENTIALS_TYPE userinfo, [XmlElement("device-info")] MFPWebService.DEVICE_INFO_TYPE deviceinfo, [System.Xml.Serialization.XmlAttributeAttribute()] ref string generic, [XmlAttribute("product-family", DataType = "positiveInteger")] string productfamily, [XmlAttribute("product-version")] string productversion, [XmlAttribute("operation-version")] string operationversion)
        {
            // Stays null unless every step below succeeds.
            MFPWebService.ACL_DOC_TYPE returnValue = null;
            try
            {
                AcctDALC DAL = Helper.GetDataAccessLogicComponent(Application);
                uint accountId = 1;
                // The account id is fixed at 1 for every caller.
                AcctDs.ACCOUNTRow account = DAL.GetAccountRow(accountId);

                // Load xml acl file as string
                string xmlFile="";
                try
                {
                // Reads the ACL template from data/AclDocType.xml under the application's physical
                // root. If the read fails, an empty string is handed to OsaAcl.aclFromString.
                xmlFile = System.IO.File.ReadAllText(Path.Combine(Context.Request.PhysicalApplicationPath, "data", "AclDocType.xml"));
                }
                catch
                {}
                //Serialize the xml to a AclDocType object
                returnValue = OsaAcl.aclFromString(xmlFile);

                // The fixed account id is stamped into the returned ACL's user info; if that
                // object is null, the exception leaves returnValue null.
                returnValue.userinfo.accountid = accountId.ToString();

            }
            catch
            {
                //This error should occur if the code is not properly set up
            }
         
            return returnValue;
        }
        #endregion IMFPSink Members

        #region IMFPSink Members
        [WebMethod(Description = @"
			Authorize() is called by the MFP 
			when any job is about to start executing.
			It checks to see if the  account is authorized for the required 
			job settings, as determined by the function account balances.
			The MFP provides user_info and configdata 
			in order to be authorized. 
			The return is an array of TARGET_TYPE 
			which consists of page limits 
			for various job settings.
			")]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("urn:schemas-sc-jp:mfp:osa-1-1/Authorize", RequestNamespace = "urn:schemas-sc-jp:mfp:osa-1-1", ResponseNamespace = "urn:schemas-sc-jp:mfp:osa-1-1", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlArrayItem("limits", IsNullable = false), XmlArray("xml-doc-limits")]
        public MFPWebService.LIMITS_TYPE[] Authorize([XmlElement("mfp-job-id")] MFPWebService.MFP_JOB_ID_TYPE mfpjobid, [XmlElement("user-info")] MFPWebService.CREDENTIALS_BASE_TYPE userinfo, [XmlElement("device-info")] MFPWebService.DEVICE_INFO_TYPE deviceinfo, [XmlElement("job-settings")] MFPWebService.JOBSETTINGS_TYPE jobsettings, [System.Xml.Serialization.XmlAttributeAttribute()] ref string generic, [XmlAttribute("product-family", DataType = "positiveInteger")] string productfamily, [XmlAttribute("product-version")] string productversion, [XmlAttribute("operation-version")] string operationversion)
        {
            MFPWebService.LIMITS_TYPE[] returnValue = null;        
            try
            {
                AcctDALC DAL = Helper.GetDataAccessLogicComponent(Application);
                uint accountId = 1;
                AcctDs.ACCOUNTRow account = DAL.GetAccountRow(accountId);

                // Limits come from Helper for the device's uuid, the fixed account row and the MAC
                // in the same colon-free form that Hello uses as a key.
                returnValue = Helper.GetLimitsForAccount(Application, deviceinfo.uuid, account, deviceinfo.mac_address.Replace(":", ""));

            }
            catch 
            { 
                //This error should occur if the code is not properly set up
            }



            // Null when the data component, the account lookup or Helper throws.
            return returnValue;
        }
        #endregion IMFPSink Members

        #region Private Methods

        /// <summary>
        /// Replaces the device's stored record and then writes its per-account ACLs; every
        /// exception is rethrown to Hello.
        /// </summary>
        private void AddMfpToDataSource(MFPWebService.DEVICE_INFO_TYPE deviceinfo, MFPWebService.MFP_WEBSERVICE_TYPE[] mfpwebservices, MFPWebService.ACL_DOC_TYPE xmldocacl, MFPWebService.CREDENTIALS_TYPE Credentials, MFPWebService.LIMITS_TYPE[] xmldoclimits, MFPWebService.COUNTER_TYPE[] counters)
        {
            try
            {
                // Add the new MFP to the database
                AcctDALC DAL = Helper.GetDataAccessLogicComponent(Application);
                // Deleting by uuid first makes a repeated Hello replace the old record rather than
                // add a second one.
                DAL.DeleteMfp(deviceinfo.uuid);

                // Construct the default ACL XML
                OsaAcl acl = new OsaAcl(xmldocacl);
				// Check if we should set the ACLs to the defaults
				bool setDefaultAcl = true;	// Default is true
				// If SetAclDefaults is absent, defaults are applied. If it is present, bool.Parse
				// accepts true or false in any letter case; any other text throws, and Hello
				// fails.
				if( System.Configuration.ConfigurationManager.AppSettings["SetAclDefaults"] != null)
				{
					setDefaultAcl = bool.Parse(ConfigurationManager.AppSettings["SetAclDefaults"]);
				}

				if(setDefaultAcl)
				{
					acl.setToDefaults();
				}
				// The ACL string stored with the device reflects the defaults when they were
				// applied.
				string strAcl = acl.ToString();

                // Serialize the credential type
                OsaCredentials creds = new OsaCredentials(Credentials);
                string strCreds = creds.ToString();

                // Serialyze the Limit type
                OsaLimits limits = new OsaLimits(xmldoclimits);
                string strLimits = limits.ToString();

                // Serialize the counter type
                OsaCounters cntrs = new OsaCounters(counters);
                string strCounters = cntrs.ToString();

                // Add the MFP
                DAL.AddMfp(deviceinfo.uuid, deviceinfo.network_address, mfpwebservices[0].Value,
                    mfpwebservices[0].port, deviceinfo.modelname, deviceinfo.location, deviceinfo.mac_address,
                    deviceinfo.serialnumber, strAcl, strLimits, strCreds, strCounters);

                // Add the ACLs for this MFP
                AddAclsForMfp(deviceinfo, xmldocacl);
            }
            catch(Exception e)
            { 
                throw e;
            }
        }

        /// <summary>
        /// For each account row, writes the account number into the shared ACL template, serialises
        /// it and stores one ACL for that uuid and account. The template is changed in place, so
        /// after the loop its userinfo.accountid holds the last account's number. With no accounts,
        /// nothing is stored; a null template or user info throws back to the caller.
        /// </summary>
        private void AddAclsForMfp(MFPWebService.DEVICE_INFO_TYPE deviceinfo, MFPWebService.ACL_DOC_TYPE xmldocacl)
        {
            try
            {
                AcctDALC DAL = Helper.GetDataAccessLogicComponent(Application);
                AcctDs accts = DAL.GetAccounts();

                OsaAcl acl;
                string strAclXml;
                // For each accout, get the ACl
                foreach (AcctDs.ACCOUNTRow acct in accts.ACCOUNT.Rows)
                {
                    // Fill the account id in the template
                    xmldocacl.userinfo.accountid = acct.ACCOUNT_NB.ToString();

                    // Serialize the XML
                    acl = new OsaAcl(xmldocacl);
                    strAclXml = acl.ToString();

                    // One stored ACL for each pair of device uuid and account number.
                    DAL.AddAcl(deviceinfo.uuid, acct.ACCOUNT_NB, strAclXml);
                }
            }
            catch (Exception e)
            {
                throw e;
            }
        }
        #endregion

    }
}
