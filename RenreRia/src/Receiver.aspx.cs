/*
 * Handles XML messages that devices post to this page and keeps per-device state in ASP.NET
 * application-wide dictionaries. Page_Load reads the request body and finds the momeai element,
 * whose message attribute names the command. It then lets the matching section read the rest of
 * the stream: Discover, licence activation or revocation, user identification, job-list results,
 * login and forced logout. Those sections record callback servers, MAC addresses, capabilities,
 * licence status and active users through the AddTo/Get helper pairs, each of which works on one
 * Application entry under Application.Lock. Replies and follow-up requests go out through
 * WebRequestHandler as XML built by ContentBuilder. Each Application entry is cast to an existing
 * dictionary, so it must be created before requests arrive; when one is missing, the helper's
 * catch drops the write or the getter returns null.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.IO;
using System.Net;
using System.Text;
using System.Xml;
using System.Threading;

namespace RenreRia
{
    public partial class Receiver : System.Web.UI.Page
    {
        /// <summary>
        /// Runs once per posted request. Every exception is caught inside it, so the page never
        /// surfaces an error to the device. The outer try covers setup, the middle one covers
        /// reading and parsing the body, and each command section has its own try, so a failure in
        /// one section leaves the others to run.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            try
            {
                /*
                 * local fixes
                 */
                if (string.IsNullOrEmpty(AppSettings.HPServer))
                {
                    // The server name, port and physical path are copied from this request only
                    // while the matching AppSettings value is empty, so a value that is already
                    // set is never overwritten by a later request.
                    AppSettings.HPServer = Request.ServerVariables["SERVER_NAME"];
                }
                if (string.IsNullOrEmpty(AppSettings.HPServerPort))
                {
                    AppSettings.HPServerPort = Request.ServerVariables["SERVER_PORT"];
                }
                // PhysicalApplicationPath is the folder on disk that the web application runs
                // from; it is stored only when physicalAppPath has no value yet.
                string AppPath = Request.PhysicalApplicationPath;
                if (string.IsNullOrEmpty(AppSettings.physicalAppPath))
                {
                    AppSettings.physicalAppPath = AppPath;
                }

                // The body is decoded as UTF-8, although a byte-order mark at its start can still
                // make StreamReader pick another Unicode encoding.
                System.Text.Encoding Encode = System.Text.Encoding.GetEncoding("UTF-8");
                StreamReader sr = new StreamReader(this.Context.Request.InputStream, Encode);
                // The sender's address and REMOTE_HOST are the two keys under which callback
                // servers are stored and later looked up. They also feed IsSenderUrl, which
                // decides whether a posted url is accepted at all.
                string remoteAdress = Request.UserHostAddress;
                string remotehost = Request.ServerVariables["REMOTE_HOST"];
                // The incoming request's port is reused when Discover builds the callback url that
                // is sent back to the device.
                string serverport = Request.ServerVariables["SERVER_PORT"];

                // ReadToEnd consumes the whole request stream, so the XML is parsed from this
                // string and not from the stream.
                string content = sr.ReadToEnd();

                // These start empty so nothing is dispatched until a momeai element supplies a
                // message. Later sections may replace macAddress and ipAddress while they parse.
                string commandType = "";
                string deviceid = "";
                string macAddress = "";
                string ipAddress = "";

                try
                {

                    // An empty body skips all parsing, and the request ends with no state changed
                    // and no reply sent.
                    if (!string.IsNullOrEmpty(content))
                    {
                        using (XmlTextReader reader = new XmlTextReader(new StringReader(content)))
                        {
                            // With no resolver, the reader does not fetch DTDs or external
                            // entities that the posted XML might reference.
                            reader.XmlResolver = null;

                            // Dispatch happens on the momeai node itself. The matching section's
                            // inner loops then read to the end of the document, so after one
                            // command is handled this outer loop finds nothing more to read.
                            while (reader.Read())
                            {
                                // The indexer returns null for an absent attribute. A momeai
                                // element without a message attribute therefore leaves commandType
                                // null, and no section runs.
                                if (reader.Name.Equals("momeai", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    commandType = reader["message"];
                                    deviceid = reader["deviceid"];
                                    macAddress = reader["macAddress"];
                                }

                                // Each section below tests commandType on its own. Only the
                                // section whose name matches reads further, and the sections that
                                // follow it find the reader already at the end.
                                if (!string.IsNullOrEmpty(commandType))
                                {
                                    try
                                    { 
                                        // Discover reads SERVER and DEVICE elements anywhere after
                                        // momeai. It stores the callback url and the device's MAC,
                                        // then answers the sender's server with a device
                                        // capability message.
                                        if (commandType.Equals("Discover", StringComparison.InvariantCultureIgnoreCase))
                                        {
                                            string CallbackUrl = "";
                                            // This loop runs to the end of the document. If
                                            // several SERVER or DEVICE elements appear, the values
                                            // from the last accepted one are the ones used below.
                                            while (reader.Read())
                                            {
                                                // A url is kept only when IsSenderUrl confirms that
                                                // its host resolves to the request's own address. It
                                                // is then stored under both the sender's host name
                                                // and its address, so either key can find it later.
                                                if (reader.Name.Equals("SERVER", StringComparison.InvariantCultureIgnoreCase) && reader["url"] != null && IsSenderUrl(reader["url"], remoteAdress))
                                                {
                                                    CallbackUrl = reader["url"];

                                                    AddToServerByName(remotehost, CallbackUrl);
                                                    AddToServerByIP(remoteAdress, CallbackUrl);



                                                }
                                                // The indexer gives null on an end tag, so only a
                                                // DEVICE start tag that carries an ipAddress
                                                // attribute gets through this check.
                                                if (reader.Name.Equals("DEVICE", StringComparison.InvariantCultureIgnoreCase) && reader["ipAddress"] != null)
                                                {
                                                    ipAddress = reader["ipAddress"];


                                                    // The MAC is looked up from the reported ip address,
                                                    // replacing any macAddress the momeai element
                                                    // supplied. It is then recorded in the MacByIP
                                                    // table.
                                                    macAddress = InfoCollecter.GetDeviceMac(ipAddress);

                                                    AddToMacByIP(ipAddress, macAddress);
                                                }
                                            }

                                            // Send devicecap
                                            if (CallbackUrl != "" && ipAddress != "")
                                            {

                                                // Runs only when both an accepted SERVER url and a
                                                // DEVICE ipAddress were found. The callback points
                                                // at this server's name and the request's port.
                                                string HPServer = Request.ServerVariables["SERVER_NAME"];
                                                string Callback = "http://" + HPServer + ":" + serverport + "/HPService/Receiver.aspx";

                                                Dictionary<string, string> DeviceParam = new Dictionary<string, string>();

                                                // DeviceParam is passed by ref. Whatever the builder
                                                // puts into it is what gets stored as the device's
                                                // info below.
                                                string devicecommand = ContentBuilder.CreateDeviceCapResponseXML(Callback, ipAddress, ref DeviceParam);

                                                // If the MAC is still empty after the DEVICE lookup,
                                                // it is looked up again from the same ip address.
                                                if (string.IsNullOrEmpty(macAddress))
                                                {
                                                    macAddress = InfoCollecter.GetDeviceMac(ipAddress);
                                                }

                                                // GetDeviceInfo returns an empty dictionary both for
                                                // an unknown MAC and when the DeviceInfo entry is
                                                // absent, so Count == 0 covers both cases.
                                                Dictionary<string, string> info = GetDeviceInfo(macAddress);

                                                if (info.Count == 0)
                                                {
                                                    AddToDeviceInfo(macAddress, DeviceParam);
                                                }

                                                // The entry under this MAC is replaced with the
                                                // freshly built parameters, so the device info
                                                // always reflects the latest Discover.
                                                AddToDeviceInfo(macAddress, DeviceParam);

                                                // The capability XML goes to the url the device
                                                // itself reported, which IsSenderUrl already
                                                // checked.
                                                WebRequestHandler.SendRequest(devicecommand, CallbackUrl);
                                            }
                                        }

                                    }
                                    catch (Exception exception)
                                    {
                                        // An exception from the Discover section is caught here
                                        // and not rethrown. Control falls through to the next
                                        // command check, with the reader wherever it stopped.
                                        string MessageChunck = exception.Message + Environment.NewLine + exception.Source + Environment.NewLine + exception.StackTrace + Environment.NewLine + exception.TargetSite;
                                    }

                                    try
                                    {

                                        // Activation waits for a LICENSE element whose text is
                                        // "Ok". It then normalises the MAC, reads the CONFIG
                                        // capabilities, and records the device's licence status
                                        // and server before replying.
                                        if (commandType.Equals("ActivateConfigAndLicense", StringComparison.InvariantCultureIgnoreCase))
                                        {
                                            List<string> deviceislicenseok = new List<string>();

                                            string licensestatus = "";

                                            while (reader.Read())
                                            {

                                                // ReadString returns the element's text and leaves
                                                // the reader on its end tag. Any status other than
                                                // "Ok" is ignored, and the loop keeps looking for
                                                // another LICENSE element.
                                                if (reader.Name.Equals("LICENSE", StringComparison.InvariantCultureIgnoreCase))
                                                {
                                                    licensestatus = reader.ReadString();

                                                    if (licensestatus.Equals("Ok", StringComparison.InvariantCultureIgnoreCase))
                                                    {
                                                        // The device list entry is laid out by index: [0]
                                                        // status, [1] deviceid, [2] server url. The login
                                                        // and logout sections read index 2 as the callback
                                                        // url.
                                                        deviceislicenseok.Add("Ok");
                                                        deviceislicenseok.Add(deviceid);

                                                        // A MAC shorter than 17 characters is regrouped into
                                                        // space-separated pairs. For example, "001122334455"
                                                        // (12 characters) becomes "00 11 22 33 44 55". A
                                                        // 17-character value, which is six pairs plus five
                                                        // separators, is kept as it is. A null macAddress
                                                        // throws here, and the catch below ends the section.
                                                        if(macAddress.Length < 17)
                                                        {
                                                            System.Text.StringBuilder macCompatible = new System.Text.StringBuilder("");

                                                            // Integer division drops an odd trailing character.
                                                            // A space is added after each of the first five
                                                            // pairs only, so no separator follows the sixth.
                                                            for (int n = 0; n < macAddress.Length / 2; n++)
                                                            {
                                                                macCompatible.Append(macAddress.Substring((n * 2), 2));

                                                                if (n < 5)
                                                                {
                                                                    macCompatible.Append(" ");
                                                                }
                                                            }
                                                            macAddress = macCompatible.ToString();
                                                        }
                                                        // Parse current config
                                                        while (reader.Read())
                                                        {

                                                            // This loop and the one inside it run to the end of
                                                            // the document. Everything after the accepted
                                                            // LICENSE element is therefore read as
                                                            // configuration.
                                                            if (reader.Name.Equals("CONFIG", StringComparison.InvariantCultureIgnoreCase))
                                                            {

                                                                // The capability names are gathered from every
                                                                // ENABLE element that follows CONFIG.
                                                                List<string> CapabilitiesDict = new List<string>();

                                                                while (reader.Read())
                                                                {
                                                                    if (reader.Name.Equals("ENABLE", StringComparison.InvariantCultureIgnoreCase))
                                                                    {
                                                                        // Each ENABLE text is kept as one capability. Later
                                                                        // sections test for "AutoSelectJobsOnLogin" and
                                                                        // "CostCenterSelection".
                                                                        CapabilitiesDict.Add(reader.ReadString());
                                                                    }
                                                                    // A SERVER element inside the configuration is
                                                                    // accepted under the same sender check as in
                                                                    // Discover, and it overwrites the stored url for
                                                                    // this sender.
                                                                    if (reader.Name.Equals("SERVER", StringComparison.InvariantCultureIgnoreCase) && reader["url"] != null && IsSenderUrl(reader["url"], remoteAdress))
                                                                    {
                                                                        string CallbackUrl = reader["url"];

                                                                        AddToServerByName(remotehost, CallbackUrl);
                                                                        AddToServerByIP(remoteAdress, CallbackUrl);
                                                                    }
                                                                }

                                                                // The list replaces any earlier capabilities for
                                                                // this MAC. It is keyed by the normalised MAC, which
                                                                // matches the key used for the device list below.
                                                                AddToCapabilities(macAddress, CapabilitiesDict);
                                                            }
                                                        }

                                                        // The url stored under the sender's host name takes
                                                        // precedence over the one stored under its address.
                                                        string serverIp = GetServerByName(remotehost);
                                                        string serverAddress = GetServerByIP(remoteAdress);

                                                        if (!string.IsNullOrEmpty(serverIp))
                                                        {
                                                            deviceislicenseok.Add(serverIp);
                                                        }
                                                        else if (!string.IsNullOrEmpty(serverAddress))
                                                        {
                                                            deviceislicenseok.Add(serverAddress);
                                                        }

                                                        // Both tables use the normalised MAC. MacByID lets
                                                        // the later sections, which only receive a deviceid,
                                                        // find this device's entries.
                                                        AddToDeviceList(macAddress, deviceislicenseok);
                                                        AddToMacByID(deviceid, macAddress);

                                                        // The reply goes to index 2. If no server url was
                                                        // stored for the sender, the list has only two
                                                        // entries, so index 2 throws and the catch below
                                                        // ends the section without a reply.
                                                        string command = ContentBuilder.LicenseStatus(deviceid);
                                                        WebRequestHandler.SendResponse(command, deviceislicenseok[2]);
                                                    }
                                                }
                                            }
                                        }

                                    }
                                    catch (Exception exception)
                                    {
                                        // An exception from activation is caught here, and the
                                        // remaining command checks still run.
                                        string MessageChunck = exception.Message + Environment.NewLine + exception.Source + Environment.NewLine + exception.StackTrace + Environment.NewLine + exception.TargetSite;
                                    }

                                    try
                                    { 
                                        // Revocation waits for a LICENSE element whose text is
                                        // "Revoked", then records that status with the same server
                                        // lookup that activation uses.
                                        if (commandType.Equals("DeactivateConfigAndLicense", StringComparison.InvariantCultureIgnoreCase))
                                        {
                                            string licensestatus = "";

                                            while (reader.Read())
                                            {

                                                if (reader.Name.Equals("LICENSE", StringComparison.InvariantCultureIgnoreCase))
                                                {
                                                    licensestatus = reader.ReadString();

                                                    // A LICENSE element with any other text is skipped.
                                                    if (licensestatus.Equals("Revoked", StringComparison.InvariantCultureIgnoreCase))
                                                    {
                                                        List<string> deviceislicenserevoked = new List<string>();
                                                        deviceislicenserevoked.Add("Revoked");
                                                        deviceislicenserevoked.Add(deviceid);

                                                        // The host-name url is tried first and the address
                                                        // url second, as in activation.
                                                        string serverIp = GetServerByName(remotehost);
                                                        string serverAddress = GetServerByIP(remoteAdress);

                                                        if (!string.IsNullOrEmpty(serverIp))
                                                        {
                                                            deviceislicenserevoked.Add(serverIp);
                                                        }
                                                        else if (!string.IsNullOrEmpty(serverAddress))
                                                        {
                                                            deviceislicenserevoked.Add(serverAddress);
                                                        }

                                                        // The entry is found through the deviceid-to-MAC
                                                        // table. For a deviceid that was never activated,
                                                        // GetMacByID gives null, AddToDeviceList swallows
                                                        // the failed Add, and the reply below is still
                                                        // attempted.
                                                        AddToDeviceList(GetMacByID(deviceid), deviceislicenserevoked);

                                                        // The reply goes to index 2. If no server url is
                                                        // known, the list has two entries and the lookup
                                                        // throws into the catch.
                                                        WebRequestHandler.SendResponse(ContentBuilder.LicenseStatus(deviceid), deviceislicenserevoked[2]);
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    catch (Exception exception)
                                    {
                                        string MessageChunck = exception.Message + Environment.NewLine + exception.Source + Environment.NewLine + exception.StackTrace + Environment.NewLine + exception.TargetSite;
                                    }

                                    try
                                    { 
                                        // The identified user's id, name and email are collected
                                        // into one dictionary and stored as the device's active
                                        // user.
                                        if (commandType.Equals("UserIdentificationResult", StringComparison.InvariantCultureIgnoreCase))
                                        {
                                            string identifieduserid = "";

                                            Dictionary<string, string> userinfos = new Dictionary<string, string>();

                                            while (reader.Read())
                                            {
                                                if (reader.Name.Equals("USER", StringComparison.InvariantCultureIgnoreCase))
                                                {
                                                    identifieduserid = reader["id"];
                                                    // Dictionary.Add throws on a repeated key. A second
                                                    // USER, NAME or EMAIL element therefore aborts this
                                                    // section through its catch.
                                                    userinfos.Add("userid", identifieduserid);

                                                    // This inner loop reads to the end of the document,
                                                    // so the user is stored only after the whole message
                                                    // has been read.
                                                    while (reader.Read())
                                                    {
                                                        if (reader.Name.Equals("NAME", StringComparison.InvariantCultureIgnoreCase))
                                                        {
                                                            string displayname = reader.ReadString();
                                                            userinfos.Add("displayname", displayname);
                                                        }

                                                        if (reader.Name.Equals("EMAIL", StringComparison.InvariantCultureIgnoreCase))
                                                        {
                                                            string email = reader.ReadString();
                                                            userinfos.Add("email", email);
                                                        }
                                                    }

                                                    // The user is keyed by the macAddress attribute of
                                                    // momeai, not by the deviceid-to-MAC table that
                                                    // UserIdentified uses.
                                                    AddToActiveUsers(macAddress, userinfos);
                                                }
                                            }
                                        }
                                    }
                                    catch (Exception exception)
                                    {
                                        string MessageChunck = exception.Message + Environment.NewLine + exception.Source + Environment.NewLine + exception.StackTrace + Environment.NewLine + exception.TargetSite;
                                    }

                                    try
                                    { 
                                        // The job list is parsed into a dictionary. The "info"
                                        // entry holds the counts, and every other entry maps a job
                                        // id to that job's fields.
                                        if (commandType.Equals("GetJobListResult", StringComparison.InvariantCultureIgnoreCase))
                                        {
                                            while (reader.Read())
                                            {

                                                if (reader.Name.Equals("PRINTJOBS", StringComparison.InvariantCultureIgnoreCase))
                                                {
                                                    // A new result dictionary is started at each
                                                    // PRINTJOBS start tag.
                                                    Dictionary<string, Dictionary<string, string>> printoutlist = new Dictionary<string, Dictionary<string,string>>();
                                                    Dictionary<string, string> joblistinfos = new Dictionary<string, string>();
                                                    // Both counts are taken from attributes and are null
                                                    // when an attribute is missing.
                                                    joblistinfos.Add("numElements", reader["numElements"]);
                                                    joblistinfos.Add("totalElements", reader["totalElements"]);
                                                    printoutlist.Add("info", joblistinfos);

                                                    while (reader.Read())
                                                    {
                                                        if (reader.Name.Equals("PRINTJOB", StringComparison.InvariantCultureIgnoreCase))
                                                        {

                                                            string jobid = reader["id"];
                                                            Dictionary<string, string> printDetails = new Dictionary<string, string>();

                                                            // This loop reads the fields of a single job.
                                                            while (reader.Read())
                                                            {
                                                                // Stopping at the closing PRINTJOB tag keeps the
                                                                // next job's fields out of this job's dictionary.
                                                                if (reader.NodeType == XmlNodeType.EndElement && reader.Name.Equals("PRINTJOB", StringComparison.InvariantCultureIgnoreCase))
                                                                {
                                                                    break;
                                                                }

                                                                // Each field is the element's text. A field that is
                                                                // repeated within one job throws on Add and ends the
                                                                // section.
                                                                if (reader.Name.Equals("USER", StringComparison.InvariantCultureIgnoreCase))
                                                                {
                                                                    printDetails.Add("user", reader.ReadString());
                                                                }

                                                                if (reader.Name.Equals("NAME", StringComparison.InvariantCultureIgnoreCase))
                                                                {
                                                                    printDetails.Add("name", reader.ReadString());
                                                                }
                                                                if (reader.Name.Equals("PAGES", StringComparison.InvariantCultureIgnoreCase))
                                                                {
                                                                    printDetails.Add("pages", reader.ReadString());
                                                                }

                                                                if (reader.Name.Equals("COLOR", StringComparison.InvariantCultureIgnoreCase))
                                                                {
                                                                    printDetails.Add("color", reader.ReadString());
                                                                }
                                                                if (reader.Name.Equals("PRICE", StringComparison.InvariantCultureIgnoreCase))
                                                                {

                                                                    printDetails.Add("price", reader.ReadString());


                                                                }
                                                            }

                                                            // The job id comes from the id attribute. Two jobs
                                                            // with the same id make Add throw, and the section
                                                            // stops through its catch.
                                                            printoutlist.Add(jobid, printDetails);
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    catch (Exception exception)
                                    {
                                        string MessageChunck = exception.Message + Environment.NewLine + exception.Source + Environment.NewLine + exception.StackTrace + Environment.NewLine + exception.TargetSite;
                                    }


                                    try
                                    {
                                        // On a successful login, the user is stored as the
                                        // device's active user, with flags taken from the device's
                                        // capabilities. A cost-centre login is attempted when the
                                        // device supports it. A RESULT element instead records an
                                        // unknown user.
                                        if (commandType.Equals("UserIdentified", StringComparison.InvariantCultureIgnoreCase))
                                        {
                                            string loggedinuserid = "";

                                            Dictionary<string, string> loginuser = new Dictionary<string, string>();

                                            while (reader.Read())
                                            {
                                                if (reader.Name.Equals("USER", StringComparison.InvariantCultureIgnoreCase))
                                                {
                                                    loggedinuserid = reader["id"];
                                                    // The id attribute is stored as given, braces
                                                    // included if the device sends them. ForceLogout
                                                    // compares against this stored value.
                                                    loginuser.Add("userid", loggedinuserid);

                                                    // This loop reads the rest of the document for NAME
                                                    // and EMAIL, so the RESULT check below never sees
                                                    // elements that follow a USER element.
                                                    while (reader.Read())
                                                    {
                                                        if (reader.Name.Equals("NAME", StringComparison.InvariantCultureIgnoreCase))
                                                        {
                                                            string displayname = reader.ReadString();
                                                            loginuser.Add("displayname", displayname);
                                                        }

                                                        if (reader.Name.Equals("EMAIL", StringComparison.InvariantCultureIgnoreCase))
                                                        {
                                                            string email = reader.ReadString();
                                                            loginuser.Add("email", email);
                                                        }
                                                    }

                                                    // The MAC comes from the table filled at activation.
                                                    // An unknown deviceid gives null, the store below
                                                    // fails inside its own catch, and no user is
                                                    // recorded.
                                                    string deviceMac = GetMacByID(deviceid);
                                                    // The stored value is this dictionary object itself.
                                                    // The "selectall" and "cclogin" entries added below
                                                    // therefore appear in the active user entry as well.
                                                    AddToActiveUsers(deviceMac, loginuser);

                                                    // GetCapabilities gives an empty list for an unknown
                                                    // MAC, which leads to "selectall" being "false" and
                                                    // skips the cost-centre login.
                                                    List<string> deviceCapabz = GetCapabilities(deviceMac);
                                                    // Index 2 of the device list is the server url
                                                    // stored at activation. For an unknown device, the
                                                    // list is empty, the lookup throws, and the section
                                                    // ends in its catch.
                                                    string callbackUrl = GetDeviceList(deviceMac)[2];

                                                    // The flag is "true" only when the device's
                                                    // configuration enabled AutoSelectJobsOnLogin.
                                                    if (deviceCapabz.Contains("AutoSelectJobsOnLogin"))
                                                    {
                                                        loginuser.Add("selectall", "true");
                                                    }
                                                    else
                                                    {
                                                        loginuser.Add("selectall", "false");
                                                    }

                                                    if (deviceCapabz.Contains("CostCenterSelection"))
                                                    {
                                                        // The login request is sent to the device's callback
                                                        // url, and its response is parsed here. "cclogin" is
                                                        // added only when the parser returns true.
                                                        string cc_login = ContentBuilder.CreateAttemptLoginWith(loginuser["userid"], deviceid);
                                                        string loginresult = WebRequestHandler.SendRequest(cc_login, callbackUrl);
                                                        // The parser receives the macAddress from the momeai
                                                        // attribute, which can differ from the deviceMac
                                                        // used as the key above.
                                                        bool right = XMLParser.LoginResultWithBudget(loginresult, macAddress);

                                                        if (right)
                                                        {
                                                            loginuser.Add("cclogin", "ok");
                                                        }
                                                    }
                                                }

                                                // A RESULT element stands for a failed
                                                // identification. The device's active user is
                                                // replaced with userid "unknown" and selectall
                                                // "false".
                                                if (reader.Name.Equals("RESULT", StringComparison.InvariantCultureIgnoreCase))
                                                {
                                                    // failed login id unknown
                                                    Dictionary<string, string> loginuserunknown = new Dictionary<string, string>();

                                                    string rtype = reader["type"];

                                                    // No name or email is stored for an unknown user.
                                                    loginuserunknown.Add("userid", "unknown");
                                                    loginuserunknown.Add("selectall", "false");
                                                    String deviceMac = GetMacByID(deviceid);
                                                    AddToActiveUsers(deviceMac, loginuserunknown);
                                                }
                                            }
                                        }
                                    }
                                    catch (Exception exception)
                                    {
                                        string MessageChunck = exception.Message + Environment.NewLine + exception.Source + Environment.NewLine + exception.StackTrace + Environment.NewLine + exception.TargetSite;
                                    }


                                    #region logout
                                    try
                                    {
                                        // A forced logout is acted on only when the USER id
                                        // matches the device's current active user. The logout is
                                        // then sent to the device's server, the user's queued
                                        // print rows are deleted, and the active user entry is
                                        // removed.
                                        if (commandType.Equals("ForceLogout", StringComparison.InvariantCultureIgnoreCase))
                                        {
                                            string logoutfromuser = "";

                                            Dictionary<string, string> userinfos = new Dictionary<string, string>();

                                            while (reader.Read())
                                            {
                                                if (reader.Name.Equals("USER", StringComparison.InvariantCultureIgnoreCase))
                                                {
                                                    logoutfromuser = reader["id"];

                                                    string deviceMac = GetMacByID(deviceid);

                                                    // GetActiveUsers returns an empty dictionary for a
                                                    // device with no active user. In that case the
                                                    // "userid" lookup below throws KeyNotFoundException,
                                                    // and the catch ends the section.
                                                    Dictionary<string, string> loggedinUser = GetActiveUsers(deviceMac);

                                                    // The comparison is ordinal and case-sensitive
                                                    // against the id as it was stored at login.
                                                    if (loggedinUser != null && loggedinUser["userid"].Equals(logoutfromuser))
                                                    {
                                                        char[] charsToRemove = new char[] { '{', '}' };

                                                        // The braces are removed only for the print list
                                                        // filter. For example, "{ab12}" becomes "ab12",
                                                        // while the logout request below still uses the
                                                        // stored id with its braces.
                                                        string uid = logoutfromuser.Trim(charsToRemove);

                                                        // Index 2 of the device list is the server url
                                                        // stored at activation.
                                                        string callbackUrl = GetDeviceList(deviceMac)[2];

                                                        string logout = ContentBuilder.CreateLogout(deviceid, loggedinUser["userid"]);

                                                        // The logout result is parsed with the macAddress
                                                        // from the momeai attribute.
                                                        string logoutresult = WebRequestHandler.SendRequest(logout, callbackUrl);
                                                        XMLParser.LogoutResult(logoutresult, macAddress);


                                                        // delete all open jobs of the user

                                                        Application.Lock();
                                                        // PrintList is a DataTable shared by every request.
                                                        // The application lock is held from the read until
                                                        // UnLock, so other requests cannot change the table
                                                        // while rows are removed.
                                                        DataTable printlist = (DataTable)Application["PrintList"];
                                                        // Doubling single quotes keeps an id that contains a
                                                        // quote inside the string literal of the filter
                                                        // expression. For example, O'Neil becomes 'O''Neil'.
                                                        DataRow[] foundRows = printlist.Select("userid = '" + uid.Replace("'", "''") + "'");
                                                        if (foundRows.Length > 0)
                                                        {
                                                            // Delete only marks each matching row. AcceptChanges
                                                            // below then removes the marked rows from the table.
                                                            for (int i = 0; i < foundRows.Length; i++)
                                                            {
                                                                foundRows[i].Delete();
                                                            }
                                                        }
                                                        // Once changes are accepted, the deleted rows are
                                                        // detached, and the table holds only the remaining
                                                        // jobs.
                                                        printlist.AcceptChanges();
                                                        // The same table object is written back under the
                                                        // same key.
                                                        Application["PrintList"] = printlist;
                                                        Application.UnLock();


                                                        // remove active user
                                                        RemoveActiveUsers(deviceMac);
                                                    }
                                                }
                                            }
                                        }

                                    }
                                    catch (Exception exception)
                                    {
                                        // An exception from the logout section is caught here, and
                                        // the request still completes normally.
                                        string MessageChunck = exception.Message + Environment.NewLine + exception.Source + Environment.NewLine + exception.StackTrace + Environment.NewLine + exception.TargetSite;
                                    }
                                    #endregion
                                }
                            }
                        }

                    }
                }
                catch (Exception exception)
                {
                    // Malformed XML raises an XmlException while reading, which ends all parsing
                    // here. Anything already stored or sent by an earlier step stays in place.
                    string MessageChunck = exception.Message + Environment.NewLine + exception.Source + Environment.NewLine + exception.StackTrace + Environment.NewLine + exception.TargetSite;
                }
            }
            catch (Exception exception)
            {

                // Catches anything thrown while the settings are filled in and the body is read,
                // so the request still completes without an error response.
                string MessageChunck = exception.Message + Environment.NewLine + exception.Source + Environment.NewLine + exception.StackTrace + Environment.NewLine + exception.TargetSite;
            }
        }


        /*
         * Application["DeviceList"] --> Key: macaddress, value: license status, deviceid, server
         *      AddToDeviceList(key, data), GetDeviceList(key);
         */
        protected void AddToDeviceList(string key, List<string> data)
        {

            // The lock is taken before the read and released in finally. This keeps the read,
            // replace and write-back from interleaving with another request, and releases the lock
            // even when the cast or Add throws.
            Application.Lock();
            try
            {

                // Application["DeviceList"] must already hold a dictionary. If it is null,
                // ContainsKey throws NullReferenceException, and the catch below drops the write.
                // A null key throws ArgumentNullException, with the same result.
                Dictionary<string, List<string>> deviceList = (Dictionary<string, List<string>>)Application["DeviceList"];

                if (!deviceList.ContainsKey(key))
                {
                    deviceList.Add(key, data);
                }
                else
                {
                    // Remove followed by Add replaces the entry for an existing key. The list
                    // passed in becomes the stored value.
                    deviceList.Remove(key);
                    deviceList.Add(key, data);
                }



                Application["DeviceList"] = deviceList;


            }
            catch (Exception exception)
            {
                string MessageChunck = exception.Message + Environment.NewLine + exception.Source + Environment.NewLine + exception.StackTrace + Environment.NewLine + exception.TargetSite;
            }
            finally
            {
                Application.UnLock();
            }
        }

        /// <summary>
        /// Returns an empty list for an unknown key and null when the lookup fails, for example
        /// when the entry is missing or the key is null. A found list is the stored object itself,
        /// so a caller that changes it changes the shared entry.
        /// </summary>
        protected List<string> GetDeviceList(string key)
        {
            try
            {
                List<string> data = new List<string>();

                // The lock covers only fetching the dictionary reference. ContainsKey and the
                // lookup run after UnLock.
                Application.Lock();
                Dictionary<string, List<string>> deviceList = (Dictionary<string, List<string>>)Application["DeviceList"];

                Application.UnLock();


                if (deviceList.ContainsKey(key))
                {
                    data = deviceList[key];
                }

                return data;

            }
            catch (Exception exception)
            {
                string MessageChunck = exception.Message + Environment.NewLine + exception.Source + Environment.NewLine + exception.StackTrace + Environment.NewLine + exception.TargetSite;
                return null;
            }
        }

        /// <summary>
        /// Maps a device's ip address to its MAC and replaces any earlier MAC for that address. A
        /// missing MacByIP entry or a null key is caught, and nothing is stored.
        /// </summary>
        protected void AddToMacByIP(string key, string data)
        {

            Application.Lock();
            try
            {

                Dictionary<string, string> macDict = (Dictionary<string, string>)Application["MacByIP"];

                if (!macDict.ContainsKey(key))
                {
                    macDict.Add(key, data);
                }
                else
                {
                    macDict.Remove(key);
                    macDict.Add(key, data);
                }
                Application["MacByIP"] = macDict;


            }
            catch (Exception exception)
            {
                string MessageChunck = exception.Message + Environment.NewLine + exception.Source + Environment.NewLine + exception.StackTrace + Environment.NewLine + exception.TargetSite;
            }
            finally
            {
                Application.UnLock();
            }
        }

        /// <summary>
        /// Returns the MAC stored for the ip address, null for an unknown address, and null when
        /// the lookup throws.
        /// </summary>
        protected string GetMacByIP(string key)
        {
            try
            {
                string macAddress = null;

                Application.Lock();
                Dictionary<string, string> macDict = (Dictionary<string, string>)Application["MacByIP"];

                Application.UnLock();


                if (macDict.ContainsKey(key))
                {
                    macAddress = macDict[key];
                }

                return macAddress;

            }
            catch (Exception exception)
            {
                string MessageChunck = exception.Message + Environment.NewLine + exception.Source + Environment.NewLine + exception.StackTrace + Environment.NewLine + exception.TargetSite;
                return null;
            }
        }

        /*
         * Application["MacByID"] --> Key: deviceid, value: macaddress
         *      AddToMacByID(key, data), GetMacByID(key);
         */
        protected void AddToMacByID(string key, string data)
        {
            //Mac by Deviceid

            Application.Lock();
            // Maps a deviceid to the normalised MAC recorded at activation. Login, identification
            // and logout rely on this table to find the device's other entries.
            try
            {

                // The MacByID entry must already exist. A null key throws ArgumentNullException,
                // and the catch turns that into no write.
                Dictionary<string, string> macIdDict = (Dictionary<string, string>)Application["MacByID"];

                if (!macIdDict.ContainsKey(key))
                {
                    macIdDict.Add(key, data);
                }
                else
                {
                    macIdDict.Remove(key);
                    macIdDict.Add(key, data);
                }

                Application["MacByID"] = macIdDict;


            }
            catch (Exception exception)
            {
                string MessageChunck = exception.Message + Environment.NewLine + exception.Source + Environment.NewLine + exception.StackTrace + Environment.NewLine + exception.TargetSite;
            }
            finally
            {
                Application.UnLock();
            }
        }


        /// <summary>
        /// Returns null for an unknown deviceid, and also for a null deviceid, because
        /// ContainsKey(null) throws and the catch returns null.
        /// </summary>
        protected string GetMacByID(string key)
        {
            try
            {
                string macAddress = null;

                Application.Lock();
                Dictionary<string, string> macIdDict = (Dictionary<string, string>)Application["MacByID"];

                Application.UnLock();


                if (macIdDict.ContainsKey(key))
                {
                    macAddress = macIdDict[key];
                }

                return macAddress;

            }
            catch (Exception exception)
            {
                string MessageChunck = exception.Message + Environment.NewLine + exception.Source + Environment.NewLine + exception.StackTrace + Environment.NewLine + exception.TargetSite;
                return null;
            }
        }

        /*
         * A server url is taken only when its host is the address the message came from, so a
         * message cannot point the app's requests at another host.
         */
        protected bool IsSenderUrl(string url, string sender)
        {
            // Returns true only when the url parses, its host resolves, and one of the resolved
            // addresses equals the sender. A relative or malformed url, a failed DNS lookup, or a
            // sender that is not an IP literal all throw into the catch and give false.
            try
            {
                // A host that is already an IP literal comes back as that single address without a
                // DNS query. For example, a url with a name host is accepted only when one of that
                // name's addresses is the request's address.
                foreach (IPAddress address in Dns.GetHostAddresses(new Uri(url).Host))
                {
                    // IPAddress.Equals compares address family and value. An IPv4 sender therefore
                    // does not match the IPv6 form of the same address.
                    if (address.Equals(IPAddress.Parse(sender)))
                    {
                        return true;
                    }
                }
            }
            catch (Exception exception)
            {
                string MessageChunck = exception.Message + Environment.NewLine + exception.Source + Environment.NewLine + exception.StackTrace + Environment.NewLine + exception.TargetSite;
            }
            // Reached when no resolved address matched, or after a caught exception.
            return false;
        }

        /// <summary>
        /// Keys the callback url by the sender's ip address and overwrites any url stored for that
        /// address before.
        /// </summary>
        protected void AddToServerByIP(string key, string data)
        {
            Application.Lock();
            try
            {
                // ServerByIP must already exist. Otherwise the catch drops the write.
                Dictionary<string, string> serverDict = (Dictionary<string, string>)Application["ServerByIP"];




                if (!serverDict.ContainsKey(key))
                {
                    serverDict.Add(key, data);
                }
                else
                {
                    serverDict.Remove(key);
                    serverDict.Add(key, data);
                }



                Application["ServerByIP"] = serverDict;


            }
            catch (Exception exception)
            {
                string MessageChunck = exception.Message + Environment.NewLine + exception.Source + Environment.NewLine + exception.StackTrace + Environment.NewLine + exception.TargetSite;
            }
            finally
            {
                Application.UnLock();
            }
        }

        /// <summary>
        /// Returns the url stored for the address, null for an unknown address, and null when the
        /// lookup throws.
        /// </summary>
        protected string GetServerByIP(string key)
        {
            try
            {
                string Server = null;



                Application.Lock();
                Dictionary<string, string> serverDict = (Dictionary<string, string>)Application["ServerByIP"];

                Application.UnLock();


                if (serverDict.ContainsKey(key))
                {
                    Server = serverDict[key].ToString();
                }

                return Server;

            }
            catch (Exception exception)
            {
                string MessageChunck = exception.Message + Environment.NewLine + exception.Source + Environment.NewLine + exception.StackTrace + Environment.NewLine + exception.TargetSite;
                return null;
            }
        }

        /// <summary>
        /// Keys the callback url by the sender's REMOTE_HOST value, so one device can be found by
        /// either name or address.
        /// </summary>
        protected void AddToServerByName(string key, string data)
        {
            Application.Lock();
            try
            {
                Dictionary<string, string> serverDict = (Dictionary<string, string>)Application["ServerByName"];

                if (!serverDict.ContainsKey(key))
                {
                    serverDict.Add(key, data);
                }
                else
                {
                    serverDict.Remove(key);
                    serverDict.Add(key, data);
                }

                Application["ServerByName"] = serverDict;

            }
            catch (Exception exception)
            {
                string MessageChunck = exception.Message + Environment.NewLine + exception.Source + Environment.NewLine + exception.StackTrace + Environment.NewLine + exception.TargetSite;
            }
            finally
            {
                Application.UnLock();
            }
        }

        /// <summary>
        /// Returns null for an unknown host name, so the activation and revocation code then falls
        /// back to GetServerByIP.
        /// </summary>
        protected string GetServerByName(string key)
        {
            try
            {
                string Server = null;


                Application.Lock();
                Dictionary<string, string> serverDict = (Dictionary<string, string>)Application["ServerByName"];

                Application.UnLock();


                if (serverDict.ContainsKey(key))
                {
                    Server = serverDict[key].ToString();
                }

                return Server;

            }
            catch (Exception exception)
            {
                string MessageChunck = exception.Message + Environment.NewLine + exception.Source + Environment.NewLine + exception.StackTrace + Environment.NewLine + exception.TargetSite;
                return null;
            }
        }


        /*
                  * Application["DeviceInfo"] --> Key: MacAddress, value: deviceinfo
                  *      AddToDeviceInfo(key, data), GetDeviceInfo(key);
                  */
        protected void AddToDeviceInfo(string key, Dictionary<string, string> data)
        {

            // This setter checks the entry for null. A missing DeviceInfo entry stores nothing and
            // raises no exception.
            Application.Lock();
            try
            {

                // The value stored under each MAC is the parameter dictionary that was filled
                // while the capability response was built.
                Dictionary<string, Dictionary<string, string>> DeviceParam = (Dictionary<string, Dictionary<string, string>>)Application["DeviceInfo"];

                if (DeviceParam != null)
                {

                    if (!DeviceParam.ContainsKey(key))
                    {
                        DeviceParam.Add(key, data);
                    }
                    else
                    {
                        DeviceParam.Remove(key);
                        DeviceParam.Add(key, data);
                    }



                    Application["DeviceInfo"] = DeviceParam;
                }


            }
            catch (Exception exception)
            {

                string MessageChunck = exception.Message + Environment.NewLine + exception.Source + Environment.NewLine + exception.StackTrace + Environment.NewLine + exception.TargetSite;
            }
            finally
            {
                Application.UnLock();
            }
        }

        /// <summary>
        /// Returns an empty dictionary for an unknown MAC or a missing DeviceInfo entry, and null
        /// only when something throws.
        /// </summary>
        protected Dictionary<string, string> GetDeviceInfo(string key)
        {
            try
            {
                Dictionary<string, string> data = new Dictionary<string, string>();

                Application.Lock();
                Dictionary<string, Dictionary<string, string>> DeviceParam = (Dictionary<string, Dictionary<string, string>>)Application["DeviceInfo"];

                Application.UnLock();

                if (DeviceParam != null)
                {
                    if (DeviceParam.ContainsKey(key))
                    {
                        data = DeviceParam[key];
                    }

                    return data;
                }

                return data;

            }
            catch (Exception exception)
            {
                string MessageChunck = exception.Message + Environment.NewLine + exception.Source + Environment.NewLine + exception.StackTrace + Environment.NewLine + exception.TargetSite;
                return null;
            }
        }

        /*
         * Application["DeviceCapabilities"] --> Key: macaddress, value: List<string> capabilities
         *      AddToCapabilities(key, data), GetCapabilities(key);
         */
        protected void AddToCapabilities(string key, List<string> data)
        {
            // Replaces the whole capability list for the MAC. Capabilities from an earlier
            // activation are not merged.
            Application.Lock();
            try
            {

                Dictionary<string, List<string>> DeviceCaps = (Dictionary<string, List<string>>)Application["DeviceCapabilities"];

                if (!DeviceCaps.ContainsKey(key))
                {
                    DeviceCaps.Add(key, data);
                }
                else
                {
                    DeviceCaps.Remove(key);
                    DeviceCaps.Add(key, data);
                }



                Application["DeviceCapabilities"] = DeviceCaps;

            }
            catch (Exception exception)
            {
                string MessageChunck = exception.Message + Environment.NewLine + exception.Source + Environment.NewLine + exception.StackTrace + Environment.NewLine + exception.TargetSite;
            }
            finally
            {
                Application.UnLock();
            }
        }

        /// <summary>
        /// Returns an empty list for an unknown MAC and null on failure. A found list is the stored
        /// object, not a copy.
        /// </summary>
        protected List<string> GetCapabilities(string key)
        {
            try
            {
                List<string> data = new List<string>();

                Application.Lock();
                Dictionary<string, List<string>> DeviceCaps = (Dictionary<string, List<string>>)Application["DeviceCapabilities"];

                Application.UnLock();


                if (DeviceCaps.ContainsKey(key))
                {
                    data = DeviceCaps[key];
                }

                return data;

            }
            catch (Exception exception)
            {
                string MessageChunck = exception.Message + Environment.NewLine + exception.Source + Environment.NewLine + exception.StackTrace + Environment.NewLine + exception.TargetSite;
                return null;
            }
        }

        /*
* Application["ActiveUsers"] --> key: macaddress, value: userinfo
*/
        protected void AddToActiveUsers(string key, Dictionary<string, string> data)
        {
            // Each MAC holds at most one active user. A new login or identification replaces the
            // user who was there before.
            Application.Lock();
            try
            {

                Dictionary<string, Dictionary<string, string>> ActiveUsers = (Dictionary<string, Dictionary<string, string>>)Application["ActiveUsers"];

                if (!ActiveUsers.ContainsKey(key))
                {
                    ActiveUsers.Add(key, data);
                }
                else
                {
                    ActiveUsers.Remove(key);
                    ActiveUsers.Add(key, data);
                }



                Application["ActiveUsers"] = ActiveUsers;

            }
            catch (Exception exception)
            {
                string MessageChunck = exception.Message + Environment.NewLine + exception.Source + Environment.NewLine + exception.StackTrace + Environment.NewLine + exception.TargetSite;
            }
            finally
            {
                Application.UnLock();
            }
        }

        /// <summary>
        /// The lock stays held through the lookup and is released in finally, after the return
        /// value has been chosen. A device with no active user gives an empty dictionary.
        /// </summary>
        protected Dictionary<string, string> GetActiveUsers(string key)
        {
            try
            {
                Dictionary<string, string> data = new Dictionary<string, string>();

                Application.Lock();
                Dictionary<string, Dictionary<string, string>> ActiveUsers = (Dictionary<string, Dictionary<string, string>>)Application["ActiveUsers"];

                if (ActiveUsers.ContainsKey(key))
                {
                    data = ActiveUsers[key];
                }

                return data;

            }
            catch (Exception exception)
            {
                string MessageChunck = exception.Message + Environment.NewLine + exception.Source + Environment.NewLine + exception.StackTrace + Environment.NewLine + exception.TargetSite;
                return null;
            }
            finally
            {
                Application.UnLock();
            }
        }

        /// <summary>
        /// Removing a MAC that has no active user does nothing. A missing ActiveUsers entry is
        /// caught.
        /// </summary>
        protected void RemoveActiveUsers(string key)
        {
            Application.Lock();
            try
            {

                Dictionary<string, Dictionary<string, string>> ActiveUsers = (Dictionary<string, Dictionary<string, string>>)Application["ActiveUsers"];

                if (ActiveUsers.ContainsKey(key))
                {

                    ActiveUsers.Remove(key);
                }

                Application["ActiveUsers"] = ActiveUsers;

            }
            catch (Exception exception)
            {
                string MessageChunck = exception.Message + Environment.NewLine + exception.Source + Environment.NewLine + exception.StackTrace + Environment.NewLine + exception.TargetSite;
            }
            finally
            {
                Application.UnLock();
            }
        }
        /*
* Application["LangStrings"] --> key: lang code, Dictionary<string, string>
*/
        protected void AddToLangString(string key, Dictionary<string, string> data)
        {
            // Stores one dictionary of strings per language code and replaces any earlier set for
            // that code.
            Application.Lock();
            try
            {

                Dictionary<string, Dictionary<string, string>> langStrings = (Dictionary<string, Dictionary<string, string>>)Application["LangStrings"];

                if (!langStrings.ContainsKey(key))
                {
                    langStrings.Add(key, data);
                }
                else
                {
                    langStrings.Remove(key);
                    langStrings.Add(key, data);
                }



                Application["LangStrings"] = langStrings;
                Application.UnLock();
            }
            catch (Exception exception)
            {
                string MessageChunck = exception.Message + Environment.NewLine + exception.Source + Environment.NewLine + exception.StackTrace + Environment.NewLine + exception.TargetSite;
            }
            finally
            {
                Application.UnLock();
            }
        }

        /// <summary>
        /// Returns the strings for a language code, an empty dictionary for an unknown code, and
        /// null if the lookup throws.
        /// </summary>
        protected Dictionary<string, string> GetLangString(string key)
        {
            try
            {
                Dictionary<string, string> data = new Dictionary<string, string>();

                Application.Lock();
                Dictionary<string, Dictionary<string, string>> langString = (Dictionary<string, Dictionary<string, string>>)Application["LangStrings"];
                Application.UnLock();

                if (langString.ContainsKey(key))
                {
                    data = langString[key];
                }

                return data;

            }
            catch (Exception exception)
            {
                string MessageChunck = exception.Message + Environment.NewLine + exception.Source + Environment.NewLine + exception.StackTrace + Environment.NewLine + exception.TargetSite;
                return null;
            }
        }


        /*
         * Application["LangByID"] --> Key: deviceid, value: lang
         *      AddToLangByID(key, data), GetLangByID(key);
         */
        protected void AddToLangByID(string key, string data)
        {

            // Maps a deviceid to a language code and overwrites any earlier code for that device.
            Application.Lock();
            try
            {

                Dictionary<string, string> langId = (Dictionary<string, string>)Application["LangByID"];

                if (!langId.ContainsKey(key))
                {
                    langId.Add(key, data);
                }
                else
                {
                    langId.Remove(key);
                    langId.Add(key, data);
                }

                Application["LangByID"] = langId;


            }
            catch (Exception exception)
            {
                string MessageChunck = exception.Message + Environment.NewLine + exception.Source + Environment.NewLine + exception.StackTrace + Environment.NewLine + exception.TargetSite;
            }
            finally
            {
                Application.UnLock();
            }
        }

        /// <summary>
        /// Returns the language code for a deviceid, null for an unknown one, and null when the
        /// lookup throws.
        /// </summary>
        protected string GetLangByID(string key)
        {
            try
            {
                string lang = null;

                Application.Lock();
                Dictionary<string, string> langId = (Dictionary<string, string>)Application["LangByID"];

                Application.UnLock();


                if (langId.ContainsKey(key))
                {
                    lang = langId[key];
                }

                return lang;

            }
            catch (Exception exception)
            {
                string MessageChunck = exception.Message + Environment.NewLine + exception.Source + Environment.NewLine + exception.StackTrace + Environment.NewLine + exception.TargetSite;
                return null;
            }
        }





    }
}
