/*
 * Builds the login page for the device behind each request and carries each posted login attempt
 * through to the back end. LoginScreen finds the device by the MAC address obtained for the
 * request's IP, reads its device list, capabilities and language strings from application state,
 * and then checks the posted fields one block after another: unknown-card flag, card swipe, card
 * learning, name and password, PIN, card-only, and finally the default login screen. Replies to
 * identify and learn requests are parsed from XML by LearnCardResult and UserIdentificationResult
 * into small dictionaries with userid, selectall, displayname and email entries. Those
 * dictionaries are stored per MAC in the shared ActiveUsers table. The state helpers all read or
 * write dictionaries held in HttpApplicationState around Application.Lock, so those tables are
 * shared by every request and must already exist for any lookup to succeed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.IO;
using System.Xml;

namespace RenreRia
{
    public partial class Login : System.Web.UI.Page
    {
        ////////////////////////////////////////////////////////////////////
        // Display The User Login Screen
        ///////////////////////////////////////////////////////////////////
        public void LoginScreen()
        {
            // Any exception in the steps below lands in the empty catch at the end of this method,
            // such as a device list with fewer than three entries or a null capability list. The
            // response then keeps whatever was written before the failure, and no later block
            // runs.
            try
            {
                // Get The Posted User Name And Password, A PIN, And A Flag
                // For A SignIn Card
                string uname = Request.Form["USERNAME"];
                // Request.Form yields null for a field that was not posted, so each of these
                // locals may be null rather than empty.
                string pword = Request.Form["PASSWORD"];
                string pin = Request.Form["PIN"];
                // Only whether CARDONLY is non-empty matters; its value is never compared to
                // anything.
                string cardonly = Request.Form["CARDONLY"];

                // Generate The Server Name
                string servername = Request.ServerVariables["SERVER_NAME"];

                // Get The Device's Mac Address
                string macAddress = InfoCollecter.GetDeviceMac(Request.UserHostAddress);

                // Get The DeviceID That The Request Came From
                List<string> devicelist = GetDeviceList(macAddress);
                // The MAC address is the key for every per-device table read here: the device
                // list, the capabilities and, further down, the active user entry. GetCapabilities
                // returns null when its table cannot be read, and the Contains call just below
                // then throws into the outer catch.
                List<string> capabilities = this.GetCapabilities(macAddress);
                // devicelist[1] is the device ID. For a MAC that is not registered, GetDeviceList
                // returns an empty list and this index throws, so an unknown device gets no page
                // at all. A device with no language mapping gets a null ID here, and
                // GetLangString(null) then returns null because ContainsKey rejects a null key
                // inside its try.
                string _LangID = GetLangByID(devicelist[1]);

                // Load The Language Strings
                Dictionary<string, string> langstrings = GetLangString(_LangID);

                // Set Device ID And User Request URI Variables
                string deviceid = devicelist[1];
                // devicelist[2] is the back-end address that every WebRequestHandler.SendRequest
                // call below posts to. devicelist[0] is read only by the default-screen branch at
                // the end.
                string userrequesturi = devicelist[2];

                // Get The Posted Signin Card Numbers
                string cardswipe = Request.Form["CARDSWIPE"];

                // Get The Unknown Card User Flag And The Login Type Flag
                string carduserunknown = Request.Form["USERUNKNOWN"];
                // LOGINTYPE selects a learning branch (USERLEARN, PINLEARN) or a manual branch
                // (USERPASS, PINONLY), matched ignoring case; the unknown-card and swipe blocks
                // run whether it is set or not.
                string logintype = Request.Form["LOGINTYPE"];

                // Create Booleans To Indicate If We Need To Use Card Training
                bool usernamepasstraining = false;
                // These two flags are set only in the card-only branch, where they record that a
                // learn page was written so that the fallback dialog to Quit.aspx is skipped.
                bool pintraining = false;

                // selectAllJobs is handed to both XML parsers, which store it as the text true or
                // false under selectall in the user dictionary.
                bool selectAllJobs = false;
                if (capabilities.Contains("AutoSelectJobsOnLogin"))
                {
                    selectAllJobs = true;
                }

                // Create A Boolean To Indicate That The User Was Authenticated
                bool authenticated = false;
                // && binds tighter than ||, so this reads as (name and password) or PIN. A PIN
                // alone, or a name with its password, sets the flag; a name without a password
                // does not. While the flag stays false, the final else-if writes the default login
                // screen, so the branches below set it after writing their own page.
                if (!string.IsNullOrEmpty(uname) && !string.IsNullOrEmpty(pword) || !string.IsNullOrEmpty(pin))
                {
                    authenticated = true;
                }

                // If The User Was Unknown To A Card, Then Determin What Menu Fields
                // To Show
                if (!string.IsNullOrEmpty(carduserunknown) && capabilities.Count > 0)
                {
                    // Each matching capability writes its own learn page, so a list holding both
                    // card-training names writes both pages, in list order.
                    for (int c = 0; c < capabilities.Count; c++)
                    {
                        if (capabilities[c].Equals("CardTrainingUserNamePassword", StringComparison.InvariantCultureIgnoreCase))
                        {
                            // Get The Active User Information
                            Dictionary<string, string> activeusers = GetActiveUsers(macAddress);
                            // Dictionary.Add throws on a duplicate key, so every insertion of
                            // remove is guarded. GetActiveUsers returns the stored dictionary
                            // itself, so the Add already changes the shared entry and
                            // AddToActiveUsers stores that same object again under the lock. When
                            // the MAC has no entry, a fresh empty dictionary comes back and this
                            // stores one that holds only remove.
                            if (!activeusers.ContainsKey("remove"))
                            {
                                activeusers.Add("remove", "true");
                                AddToActiveUsers(macAddress, activeusers);
                            }

                            string loginpagewithcardpassword = ContentBuilder.CreateUserPassLoginLearnCard(servername, deviceid, langstrings);
                            authenticated = true;
                            Response.Write(loginpagewithcardpassword);
                        }

                        // This is a separate if, not an else-if; it differs from the block above
                        // only in building the page with CreatePINLoginLearnCard.
                        if (capabilities[c].Equals("CardTrainingTIC", StringComparison.InvariantCultureIgnoreCase))
                        {
                            // Get The Active User Information
                            Dictionary<string, string> activeusers = GetActiveUsers(macAddress);
                            // Same guarded insert as above; if the name-and-password block already
                            // ran in this loop, the fetched entry holds remove and nothing is
                            // stored again.
                            if (!activeusers.ContainsKey("remove"))
                            {
                                activeusers.Add("remove", "true");
                                AddToActiveUsers(macAddress, activeusers);
                            }

                            string loginpagewithcardpin = ContentBuilder.CreatePINLoginLearnCard(servername, deviceid, langstrings);
                            authenticated = true;
                            Response.Write(loginpagewithcardpin);
                        }
                    }
                }

                // If The CardSignInSwipe Says Something, Then Query The Back End
                // To See If The User Wants To Learn The User Through Card Training
                if (!string.IsNullOrEmpty(cardswipe))
                {
                    // Check To Make Sure The Card Is Associated With A Known User
                    Dictionary<string, string> activeusers = GetActiveUsers(macAddress);
                    // An empty dictionary means no active user is recorded for this MAC; the else
                    // at the bottom handles that case with the 45062 string. A null dictionary,
                    // returned when the ActiveUsers table cannot be read, throws on Count into the
                    // outer catch.
                    if (activeusers.Count > 0)
                    {
                        // An entry whose userid is unknown, compared ignoring case, gets a learn
                        // page. An entry without a userid key throws KeyNotFoundException into the
                        // outer catch.
                        if (activeusers["userid"].Equals("unknown", StringComparison.InvariantCultureIgnoreCase))
                        {
                            // Determine Which Card Training Field To Show
                            for (int c = 0; c < capabilities.Count; c++)
                            {
                                if (capabilities[c].Equals("CardTrainingUserNamePassword", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    // As in the unknown-card block, each learn page found marks
                                    // and stores the entry, and a list with both card-training
                                    // names writes both pages.
                                    if (!activeusers.ContainsKey("remove"))
                                    {
                                        activeusers.Add("remove", "true");
                                        AddToActiveUsers(macAddress, activeusers);
                                    }
                                    string loginpagewithcardpassword = ContentBuilder.CreateUserPassLoginLearnCard(servername, deviceid, langstrings);

                                    authenticated = true;
                                    Response.Write(loginpagewithcardpassword);
                                }
                                if (capabilities[c].Equals("CardTrainingTIC", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    if (!activeusers.ContainsKey("remove"))
                                    {
                                        activeusers.Add("remove", "true");
                                        AddToActiveUsers(macAddress, activeusers);
                                    }
                                    string loginpagewithcardpin = ContentBuilder.CreatePINLoginLearnCard(servername, deviceid, langstrings);

                                    authenticated = true;
                                    Response.Write(loginpagewithcardpin);
                                }
                            }
                        }
                        else
                        {
                            // A card mapped to a known user: the entry is given the remove key and
                            // stored before the code chooses between cost-center selection and a
                            // direct login.
                            if (!activeusers.ContainsKey("remove"))
                            {
                                activeusers.Add("remove", "true");
                                AddToActiveUsers(macAddress, activeusers);
                            }

                            authenticated = true;

                            // Determine If We Need To Do Cost Center Selection, Send Directly
                            // To The Cost Center Page
                            if (capabilities.Contains("CostCenterSelection"))
                            {
                                Dictionary<string, string> costcenterDic = new Dictionary<string, string>();
                                // Cost-center selection defers the login. Only the device ID is
                                // handed to the dialog that targets CostCenter.aspx, and this path
                                // sends no request to the back end.
                                costcenterDic.Add("DEVICEID", devicelist[1]);

                                // The arguments are the server name, the target page, the message
                                // text, a two-digit code and extra values. Here they are the
                                // language string under 45025 and code 01. If langstrings lacks
                                // that key the indexer throws KeyNotFoundException, and if
                                // langstrings is null a NullReferenceException is thrown; both go
                                // to the outer catch.
                                string progressScreenCC = ContentBuilder.CreateProgressDialog(servername, "CostCenter.aspx", langstrings["45025"], "01", costcenterDic);
                                Response.Write(progressScreenCC);
                            }

                            else
                            {
                                // Else, Send The Print Request
                                string requestToSendToBackend = ContentBuilder.CreateAttemptLoginWith(activeusers["userid"], devicelist[1]);

                                // Send The Request To The BackEnd
                                string BackendResponse = WebRequestHandler.SendRequest(requestToSendToBackend, userrequesturi);

                                // Parse The Response To Get The Data Needed
                                bool loginWBudget = XMLParser.LoginResultWithBudget(BackendResponse, macAddress);

                                // The boolean from LoginResultWithBudget alone picks the next
                                // page. True writes a dialog to PrintQueue.aspx with the 45025
                                // string and code 01; false writes one back to Login.aspx with the
                                // 45052 string and code 02.
                                if (loginWBudget)
                                {
                                    // Show The Progress Page While We Log In Then Send The User
                                    // To The Print Page
                                    if (!activeusers.ContainsKey("remove"))
                                    {
                                        activeusers.Add("remove", "true");
                                        AddToActiveUsers(macAddress, activeusers);
                                    }
                                    Dictionary<string, string> ddic = new Dictionary<string, string>();
                                    ddic.Add("DEVICEID", deviceid);
                                    string progressScreen = ContentBuilder.CreateProgressDialog(servername, "PrintQueue.aspx", langstrings["45025"], "01", ddic);
                                    Response.Write(progressScreen);
                                }
                                else
                                {
                                    // The argument 0 only sets the initial capacity; the single
                                    // DEVICEID entry still fits because the table grows on Add.
                                    Dictionary<string, string> ddic = new Dictionary<string, string>(0);
                                    ddic.Add("DEVICEID", deviceid);
                                    string progresserror = ContentBuilder.CreateProgressDialog(servername, "Login.aspx", langstrings["45052"], "02", ddic);
                                    Response.Write(progresserror);
                                }
                            }
                        }
                    }
                    else
                    {
                        authenticated = true;
                        // If NO Active User, Tell The Uesr That There Was An Error
                        Dictionary<string, string> ddic = new Dictionary<string, string>();
                        ddic.Add("DEVICEID", deviceid);
                        // A swipe with no recorded active user ends in a dialog back to Login.aspx
                        // with the 45062 string.
                        string progresserror = ContentBuilder.CreateProgressDialog(servername, "Login.aspx", langstrings["45062"], "02", ddic);
                        Response.Write(progresserror);
                    }
                }

                // LOGINTYPE is checked for null here, so a request without it skips both learning
                // branches.
                if (!string.IsNullOrEmpty(logintype))
                {
                    if (logintype.Equals("USERLEARN", StringComparison.InvariantCultureIgnoreCase))
                    {
                        /////////////////////////////////
                        // Send AutoLearnUserPass Request To The backend
                        string requestToSend = ContentBuilder.CreateAutoLearnCardUserPass(uname, pword, deviceid);

                        // Send The Request To The BackEnd
                        string backendresponse = WebRequestHandler.SendRequest(requestToSend, userrequesturi);

                        // Parse The Response To Get The Data Needed
                        string autolearnerror = "";
                        // The reply is not checked before parsing. LearnCardResult builds its
                        // StringReader outside its own try, so a null reply throws into the outer
                        // catch. An empty reply ends with an empty dictionary and the message
                        // Unable to Read Response.
                        Dictionary<string, string> alcardinfo = LearnCardResult(backendresponse, macAddress, selectAllJobs, out autolearnerror);

                        // A non-empty dictionary means a USER element was found. A RESULT element
                        // or an unreadable reply gives an empty dictionary, and autolearnerror
                        // then holds the text shown by the 03 dialog below.
                        if (alcardinfo.Count > 0)
                        {
                            if (capabilities.Contains("CostCenterSelection"))
                            {
                                // A dictionary fresh from the parser never holds remove, so on
                                // this path the learned user is first stored here, before the page
                                // moves to cost-center selection.
                                if (!alcardinfo.ContainsKey("remove"))
                                {
                                    alcardinfo.Add("remove", "true");
                                    AddToActiveUsers(macAddress, alcardinfo);
                                }
                                Dictionary<string, string> costcenterDic = new Dictionary<string, string>();
                                costcenterDic.Add("DEVICEID", deviceid);

                                string progressScreenCC = ContentBuilder.CreateProgressDialog(servername, "CostCenter.aspx", langstrings["45025"], "01", costcenterDic);
                                Response.Write(progressScreenCC);
                            }
                            else
                            {
                                // Get User ID And Perform Login
                                string requestToSendToBackend = ContentBuilder.CreateAttemptLoginWith(alcardinfo["userid"], deviceid);

                                // Send The Request To The BackEnd
                                string BackendResponse = WebRequestHandler.SendRequest(requestToSendToBackend, userrequesturi);

                                // Parse The Response To Get The Data Needed
                                bool loginWBudget = XMLParser.LoginResultWithBudget(BackendResponse, macAddress);

                                // On this path the learned user is stored only when the login
                                // succeeds; on failure the parsed dictionary is dropped and
                                // ActiveUsers is left unchanged.
                                if (loginWBudget)
                                {
                                    if (!alcardinfo.ContainsKey("remove"))
                                    {
                                        alcardinfo.Add("remove", "true");
                                        AddToActiveUsers(macAddress, alcardinfo);
                                    }

                                    Dictionary<string, string> ddic = new Dictionary<string, string>();
                                    ddic.Add("DEVICEID", deviceid);
                                    string progressScreen = ContentBuilder.CreateProgressDialog(servername, "PrintQueue.aspx", langstrings["45025"], "01", ddic);
                                    Response.Write(progressScreen);
                                }
                                else
                                {
                                    // A failed login after a successful learn returns to
                                    // Login.aspx with the 45052 string and code 02; no USERUNKNOWN
                                    // value is added.
                                    Dictionary<string, string> ddic = new Dictionary<string, string>(0);
                                    ddic.Add("DEVICEID", deviceid);
                                    string progresserror = ContentBuilder.CreateProgressDialog(servername, "Login.aspx", langstrings["45052"], "02", ddic);
                                    Response.Write(progresserror);
                                }
                            }
                        }
                        else
                        {
                            authenticated = true;
                            Dictionary<string, string> ddic = new Dictionary<string, string>();
                            ddic.Add("DEVICEID", deviceid);
                            // USERUNKNOWN is the same name that the top of this method reads from
                            // the form to choose the unknown-card block.
                            ddic.Add("USERUNKNOWN", "true");
                            // The message is the parser's text as it stands. For example, a RESULT
                            // element with type Error and text Card unknown gives Error:Card
                            // unknown; otherwise it is Unable to Read Response.
                            string autolearnerrorconstructed = ContentBuilder.CreateProgressDialog(servername, "Login.aspx", autolearnerror, "03", ddic);
                            Response.Write(autolearnerrorconstructed);
                        }
                    }
                    // This is a separate if, so after a USERLEARN match it is simply false.
                    // PINLEARN repeats the USERLEARN steps but sends the posted PIN through
                    // CreateAutoLearnCardTIC.
                    if (logintype.Equals("PINLEARN", StringComparison.InvariantCultureIgnoreCase))
                    {
                        /////////////////////////////////
                        // Send AutoLearnTIC Request To The backend
                        string requestToSend = ContentBuilder.CreateAutoLearnCardTIC(pin, deviceid);

                        // Send The Request To The BackEnd
                        string backendresponse = WebRequestHandler.SendRequest(requestToSend, userrequesturi);

                        // Parse The Response To Get The Data Needed
                        string autolearnerror = "";
                        Dictionary<string, string> alcardinfo = LearnCardResult(backendresponse, macAddress, selectAllJobs, out autolearnerror);

                        if (alcardinfo.Count > 0)
                        {
                            // Unlike the USERLEARN branch, the learned user is stored at once,
                            // before any login attempt, so the entry stays in ActiveUsers even if
                            // the login below fails. The guarded inserts that follow then store it
                            // again with the remove key.
                            AddToActiveUsers(macAddress, alcardinfo);

                            if (capabilities.Contains("CostCenterSelection"))
                            {
                                if (!alcardinfo.ContainsKey("remove"))
                                {
                                    alcardinfo.Add("remove", "true");
                                    AddToActiveUsers(macAddress, alcardinfo);
                                }
                                Dictionary<string, string> costcenterDic = new Dictionary<string, string>();
                                costcenterDic.Add("DEVICEID", deviceid);

                                string progressScreenCC = ContentBuilder.CreateProgressDialog(servername, "CostCenter.aspx", langstrings["45025"], "01", costcenterDic);
                                Response.Write(progressScreenCC);
                            }
                            else
                            {
                                // Get User ID And Perform Login
                                string requestToSendToBackend = ContentBuilder.CreateAttemptLoginWith(alcardinfo["userid"], deviceid);

                                // Send The Request To The BackEnd
                                string BackendResponse = WebRequestHandler.SendRequest(requestToSendToBackend, userrequesturi);

                                // Parse The Response To Get The Data Needed
                                bool loginWBudget = XMLParser.LoginResultWithBudget(BackendResponse, macAddress);

                                // Same outcome split as the other login attempts: the print queue
                                // dialog with code 01 on true, and a dialog back to Login.aspx
                                // with the 45052 string on false.
                                if (loginWBudget)
                                {
                                    if (!alcardinfo.ContainsKey("remove"))
                                    {
                                        alcardinfo.Add("remove", "true");
                                        AddToActiveUsers(macAddress, alcardinfo);
                                    }

                                    Dictionary<string, string> ddic = new Dictionary<string, string>();
                                    ddic.Add("DEVICEID", deviceid);
                                    string progressScreen = ContentBuilder.CreateProgressDialog(servername, "PrintQueue.aspx", langstrings["45025"], "01", ddic);
                                    Response.Write(progressScreen);
                                }
                                else
                                {
                                    Dictionary<string, string> ddic = new Dictionary<string, string>(0);
                                    ddic.Add("DEVICEID", deviceid);
                                    string progresserror = ContentBuilder.CreateProgressDialog(servername, "Login.aspx", langstrings["45052"], "02", ddic);
                                    Response.Write(progresserror);
                                }
                            }
                        }
                        else
                        {
                            authenticated = true;
                            Dictionary<string, string> ddic = new Dictionary<string, string>();
                            ddic.Add("DEVICEID", deviceid);
                            // As in USERLEARN, the failure dialog carries USERUNKNOWN together
                            // with the parser's error text and code 03.
                            ddic.Add("USERUNKNOWN", "true");
                            string autolearnerrorconstructed = ContentBuilder.CreateProgressDialog(servername, "Login.aspx", autolearnerror, "03", ddic);
                            Response.Write(autolearnerrorconstructed);
                        }
                    }
                }

                //////////////////
                // if the username and password are set then this is a manual login, so send the identify user request
                if (!string.IsNullOrEmpty(uname) && !string.IsNullOrEmpty(pword) && logintype.Equals("USERPASS", StringComparison.InvariantCultureIgnoreCase))
                {
                    // This inner try keeps a failure of the identify exchange inside this block,
                    // so the card-only check below still runs.
                    try
                    {
                        /////////////////////////////////
                        // Send UserIdentification Request To The backend
                        string requestToSend = ContentBuilder.CreateIdentifyUserPass(uname, pword, deviceid);

                        // Send The Request To The BackEnd
                        string backendresponse = WebRequestHandler.SendRequest(requestToSend, userrequesturi);

                        // Parse The Response To Get The Data Needed
                        if (!string.IsNullOrEmpty(backendresponse))
                        {
                            // This point is reached only for a non-empty reply. A null or empty
                            // reply writes nothing in this branch, unlike the PIN branch below,
                            // which shows the 45052 dialog.
                            string error = "";
                            // UserIdentificationResult returns an empty dictionary for a RESULT
                            // element, for any other message, or when parsing fails. It sets error
                            // to type:text in the first case and to Unable to Read Response in the
                            // others.
                            Dictionary<string, string> userinfo = UserIdentificationResult(backendresponse, macAddress, selectAllJobs, out error);

                            if (userinfo.Count > 0)
                            {
                                if (capabilities.Contains("CostCenterSelection"))
                                {
                                    if (!userinfo.ContainsKey("remove"))
                                    {
                                        userinfo.Add("remove", "true");
                                        AddToActiveUsers(macAddress, userinfo);
                                    }
                                    Dictionary<string, string> costcenterDic = new Dictionary<string, string>();
                                    costcenterDic.Add("DEVICEID", deviceid);

                                    // This path shows the fixed English text Sending Login
                                    // Information rather than a language string, as do the PIN and
                                    // card-only cost-center paths.
                                    string progressScreenCC = ContentBuilder.CreateProgressDialog(servername, "CostCenter.aspx", "Sending Login Information", "01", costcenterDic);
                                    Response.Write(progressScreenCC);
                                }
                                else
                                {
                                    // Get User ID And Perform Login
                                    string requestToSendToBackend = ContentBuilder.CreateAttemptLoginWith(userinfo["userid"], deviceid);

                                    // Send The Request To The BackEnd
                                    string BackendResponse = WebRequestHandler.SendRequest(requestToSendToBackend, userrequesturi);

                                    // Parse The Response To Get The Data Needed
                                    bool loginWBudget = XMLParser.LoginResultWithBudget(BackendResponse, macAddress);

                                    // On success the identified user is stored with remove before
                                    // the print queue dialog; on failure it is not stored at all.
                                    if (loginWBudget)
                                    {
                                        if (!userinfo.ContainsKey("remove"))
                                        {
                                            userinfo.Add("remove", "true");
                                            AddToActiveUsers(macAddress, userinfo);
                                        }
                                        Dictionary<string, string> ddic = new Dictionary<string, string>();
                                        ddic.Add("DEVICEID", deviceid);
                                        string progressScreen = ContentBuilder.CreateProgressDialog(servername, "PrintQueue.aspx", langstrings["45025"], "02", ddic);
                                        Response.Write(progressScreen);
                                    }
                                    else
                                    {
                                        Dictionary<string, string> ddic = new Dictionary<string, string>(0);
                                        ddic.Add("DEVICEID", deviceid);
                                        string progresserror = ContentBuilder.CreateProgressDialog(servername, "Login.aspx", langstrings["45052"], "02", ddic);
                                        Response.Write(progresserror);
                                    }
                                }
                            }
                            else
                            {
                                // An unidentified name and password show the parser's error text
                                // on a dialog back to Login.aspx.
                                Dictionary<string, string> ddic = new Dictionary<string, string>(0);
                                ddic.Add("DEVICEID", deviceid);
                                string progresserror = ContentBuilder.CreateProgressDialog(servername, "Login.aspx", error, "02", ddic);
                                Response.Write(progresserror);
                            }
                        }
                    }
                    catch (Exception)
                    {
                    }
                }

                // if the pin is set then this is a PIN login, so send the PIN identify request
                if (!string.IsNullOrEmpty(pin) && logintype.Equals("PINONLY", StringComparison.InvariantCultureIgnoreCase))
                {
                    // Same sequence as the name-and-password block, with the PIN sent through
                    // CreateIdentifyUserPin. LOGINTYPE must be PINONLY, and it is read only once
                    // the PIN is known to be non-empty.
                    try
                    {
                        /////////////////////////////////
                        // Send UserIdentification Request To The backend
                        string requestToSend = ContentBuilder.CreateIdentifyUserPin(pin, deviceid);

                        // Send The Request To The BackEnd
                        string backendresponse = WebRequestHandler.SendRequest(requestToSend, userrequesturi);

                        // Parse The Response To Get The Data Needed
                        if (!string.IsNullOrEmpty(backendresponse))
                        {
                            string error = "";
                            Dictionary<string, string> userinfo = UserIdentificationResult(backendresponse, macAddress, selectAllJobs, out error);

                            // A PIN that maps to a user follows the same cost-center or
                            // direct-login choice as the name-and-password branch.
                            if (userinfo.Count > 0)
                            {
                                if (capabilities.Contains("CostCenterSelection"))
                                {
                                    if (!userinfo.ContainsKey("remove"))
                                    {
                                        userinfo.Add("remove", "true");
                                        AddToActiveUsers(macAddress, userinfo);
                                    }
                                    Dictionary<string, string> costcenterDic = new Dictionary<string, string>();
                                    costcenterDic.Add("DEVICEID", deviceid);

                                    string progressScreenCC = ContentBuilder.CreateProgressDialog(servername, "CostCenter.aspx", "Sending Login Information", "01", costcenterDic);
                                    Response.Write(progressScreenCC);
                                }
                                else
                                {
                                    // Get User ID And Perform Login
                                    string requestToSendToBackend = ContentBuilder.CreateAttemptLoginWith(userinfo["userid"], deviceid);

                                    // Send The Request To The BackEnd
                                    string BackendResponse = WebRequestHandler.SendRequest(requestToSendToBackend, userrequesturi);

                                    // Parse The Response To Get The Data Needed
                                    bool loginWBudget = XMLParser.LoginResultWithBudget(BackendResponse, macAddress);

                                    if (loginWBudget)
                                    {
                                        if (!userinfo.ContainsKey("remove"))
                                        {
                                            userinfo.Add("remove", "true");
                                            AddToActiveUsers(macAddress, userinfo);
                                        }
                                        Dictionary<string, string> ddic = new Dictionary<string, string>();
                                        ddic.Add("DEVICEID", deviceid);
                                        string progressScreen = ContentBuilder.CreateProgressDialog(servername, "PrintQueue.aspx", langstrings["45025"], "01", ddic);
                                        Response.Write(progressScreen);
                                    }
                                    else
                                    {
                                        // On a failed login this branch still stores the
                                        // identified user with the remove key, which the
                                        // name-and-password branch does not do.
                                        if (!userinfo.ContainsKey("remove"))
                                        {
                                            userinfo.Add("remove", "true");
                                            AddToActiveUsers(macAddress, userinfo);
                                        }

                                        Dictionary<string, string> ddic = new Dictionary<string, string>(0);
                                        ddic.Add("DEVICEID", deviceid);
                                        string progresserror = ContentBuilder.CreateProgressDialog(servername, "Login.aspx", langstrings["45052"], "02", ddic);
                                        Response.Write(progresserror);
                                    }
                                }
                            }
                            else
                            {
                                // A PIN the back end rejects shows the parser's type:text message,
                                // or Unable to Read Response, on the dialog back to Login.aspx.
                                Dictionary<string, string> ddic = new Dictionary<string, string>(0);
                                ddic.Add("DEVICEID", deviceid);
                                string progresserror = ContentBuilder.CreateProgressDialog(servername, "Login.aspx", error, "02", ddic);
                                Response.Write(progresserror);
                            }
                        }
                        else
                        {
                            // A null or empty reply to the PIN request shows the 45052 dialog back
                            // to Login.aspx.
                            Dictionary<string, string> ddic = new Dictionary<string, string>();
                            ddic.Add("DEVICEID", deviceid);
                            string progresserror = ContentBuilder.CreateProgressDialog(servername, "Login.aspx", langstrings["45052"], "02", ddic);
                            Response.Write(progresserror);
                        }
                    }
                    catch (Exception)
                    {
                    }
                }


                // if cardonly is posted, then check the active users to see if we
                // can log in with a card, or do CC Selection
                if (!string.IsNullOrEmpty(cardonly))
                {
                    // CARDONLY acts on whatever active user entry is already stored for this MAC;
                    // this branch sends no identify request of its own.
                    try
                    {
                        Dictionary<string, string> userinfo = GetActiveUsers(macAddress);
                        // GetActiveUsers returns null when its table cannot be read; Count then
                        // throws into this branch's empty catch, and nothing is written.
                        if (userinfo.Count > 0)
                        {
                            // An unknown userid offers card learning as in the swipe branch, but
                            // here the entry does not get the remove key while a learn page is
                            // shown.
                            if (userinfo["userid"].Equals("unknown", StringComparison.InvariantCultureIgnoreCase))
                            {
                                // Determine Which Card Training Field To Show
                                for (int c = 0; c < capabilities.Count; c++)
                                {
                                    if (capabilities[c].Equals("CardTrainingUserNamePassword", StringComparison.InvariantCultureIgnoreCase))
                                    {
                                        string loginpagewithcardpassword = ContentBuilder.CreateUserPassLoginLearnCard(servername, deviceid, langstrings);

                                        authenticated = true;
                                        usernamepasstraining = true;
                                        Response.Write(loginpagewithcardpassword);
                                    }
                                    if (capabilities[c].Equals("CardTrainingTIC", StringComparison.InvariantCultureIgnoreCase))
                                    {
                                        string loginpagewithcardpin = ContentBuilder.CreatePINLoginLearnCard(servername, deviceid, langstrings);

                                        authenticated = true;
                                        pintraining = true;
                                        Response.Write(loginpagewithcardpin);
                                    }
                                }

                                // With neither card-training capability present, the unknown entry
                                // is marked and stored, and a dialog to Quit.aspx with the 45052
                                // string is written.
                                if (!usernamepasstraining && !pintraining)
                                {
                                    if (!userinfo.ContainsKey("remove"))
                                    {
                                        userinfo.Add("remove", "true");
                                        AddToActiveUsers(macAddress, userinfo);
                                    }
                                    Dictionary<string, string> ddic = new Dictionary<string, string>();
                                    ddic.Add("DEVICEID", deviceid);
                                    string progresserror = ContentBuilder.CreateProgressDialog(servername, "Quit.aspx", langstrings["45052"], "02", ddic);
                                    Response.Write(progresserror);
                                }

                            }
                            else if (userinfo.ContainsKey("cclogin"))
                            {
                                // An entry holding a cclogin key goes straight to the PrintQueue
                                // dialog with no further login request. This test comes before the
                                // cost-center test, so such an entry skips cost-center selection
                                // even on a device that lists it.
                                if (!userinfo.ContainsKey("remove"))
                                {
                                    userinfo.Add("remove", "true");
                                    AddToActiveUsers(macAddress, userinfo);
                                }
                                Dictionary<string, string> ddic = new Dictionary<string, string>();
                                ddic.Add("DEVICEID", deviceid);
                                string progresserror = ContentBuilder.CreateProgressDialog(servername, "PrintQueue.aspx", langstrings["45025"], "01", ddic);
                                Response.Write(progresserror);
                            }
                            else if (capabilities.Contains("CostCenterSelection"))
                            {
                                // A known user on a cost-center device is marked and sent to
                                // CostCenter.aspx without a login request from this page.
                                if (!userinfo.ContainsKey("remove"))
                                {
                                    userinfo.Add("remove", "true");
                                    AddToActiveUsers(macAddress, userinfo);
                                }
                                Dictionary<string, string> costcenterDic = new Dictionary<string, string>();
                                costcenterDic.Add("DEVICEID", deviceid);

                                string progressScreenCC = ContentBuilder.CreateProgressDialog(servername, "CostCenter.aspx", "Sending Login Information", "01", costcenterDic);
                                Response.Write(progressScreenCC);
                            }
                            else
                            {
                                // Get User ID And Perform Login
                                string requestToSendToBackend = ContentBuilder.CreateAttemptLoginWith(userinfo["userid"], deviceid);

                                // Send The Request To The BackEnd
                                string BackendResponse = WebRequestHandler.SendRequest(requestToSendToBackend, userrequesturi);

                                // Parse The Response To Get The Data Needed
                                bool loginWBudget = XMLParser.LoginResultWithBudget(BackendResponse, macAddress);

                                // Only success stores the remove key here; the failure dialog
                                // leaves the stored entry unchanged.
                                if (loginWBudget)
                                {
                                    if (!userinfo.ContainsKey("remove"))
                                    {
                                        userinfo.Add("remove", "true");
                                        AddToActiveUsers(macAddress, userinfo);
                                    }
                                    Dictionary<string, string> ddic = new Dictionary<string, string>();
                                    ddic.Add("DEVICEID", deviceid);
                                    string progressScreen = ContentBuilder.CreateProgressDialog(servername, "PrintQueue.aspx", langstrings["45025"], "01", ddic);
                                    Response.Write(progressScreen);
                                }
                                else
                                {
                                    Dictionary<string, string> ddic = new Dictionary<string, string>(0);
                                    ddic.Add("DEVICEID", deviceid);
                                    string progresserror = ContentBuilder.CreateProgressDialog(servername, "Login.aspx", langstrings["45052"], "02", ddic);
                                    Response.Write(progresserror);
                                }
                            }
                        }
                        else
                        {
                            // No stored entry for this MAC gives the same 45062 dialog back to
                            // Login.aspx as a swipe without an active user.
                            Dictionary<string, string> ddic = new Dictionary<string, string>();
                            ddic.Add("DEVICEID", deviceid);
                            string progresserror = ContentBuilder.CreateProgressDialog(servername, "Login.aspx", langstrings["45062"], "02", ddic);
                            Response.Write(progresserror);
                        }
                    }
                    catch (Exception)
                    {
                    }
                }

                // else if the username and pin and authenticated are all empty, then show the button to provide user name and pin or the Swap screen
                else if (!authenticated)
                {
                    // This else belongs to the CARDONLY if, so the default screen is built only
                    // when CARDONLY is absent and authenticated is still false. If the first
                    // device-list entry is not Ok, or the capability list is empty, this branch
                    // writes nothing.
                    try
                    {
                        // If Security Is Enabled Then Display The Login Screen,
                        // Else, Display The Normal Print Interface
                        if (devicelist.Count > 0)
                        {
                            // Check The Enforce Authentication Variable
                            if (devicelist[0].Equals("Ok", StringComparison.InvariantCultureIgnoreCase))
                            {
                                // Check If We Are Using Printer Authentication.  If This Is
                                // The Case Then Check To See If We Are Sending Login Data Only
                                if (capabilities.Count > 0)
                                {
                                    // The five flags are collected in one pass over the capability
                                    // list. Names are matched ignoring case, and names not tested
                                    // here are ignored.
                                    bool pinEnabled = false;
                                    bool usernamepassEnabled = false;
                                    bool ticEnabled = false;
                                    bool usernamepasscardEnabled = false;
                                    bool cardreaderEnabled = false;

                                    // The if blocks that follow cover every combination of the
                                    // PIN, name/password and CardReader flags without overlap, so
                                    // exactly one page is written. For example, {UserNamePassword,
                                    // CardReader} gives only CreateUserPassLoginWithCard.
                                    for (int c = 0; c < capabilities.Count; c++)
                                    {
                                        if (capabilities[c].Equals("PIN", StringComparison.InvariantCultureIgnoreCase))
                                            pinEnabled = true;
                                        if (capabilities[c].Equals("UserNamePassword", StringComparison.InvariantCultureIgnoreCase))
                                            usernamepassEnabled = true;
                                        if (capabilities[c].Equals("CardTrainingTIC", StringComparison.InvariantCultureIgnoreCase))
                                            ticEnabled = true;
                                        if (capabilities[c].Equals("CardTrainingUserNamePassword", StringComparison.InvariantCultureIgnoreCase))
                                            usernamepasscardEnabled = true;
                                        if (capabilities[c].Equals("CardReader", StringComparison.InvariantCultureIgnoreCase))
                                            cardreaderEnabled = true;
                                    }

                                    // Check If PIN And UserName Are Enabled
                                    if (pinEnabled && usernamepassEnabled)
                                    {
                                        // Name/password together with PIN gives one combined page,
                                        // and no card variant is offered.
                                        string loginpage = ContentBuilder.CreateUserPassPINLogin(servername, deviceid, langstrings);
                                        Response.Write(loginpage);
                                    }

                                    // Check If Only PIN Is Enabled
                                    if (pinEnabled && !usernamepassEnabled)
                                    {
                                        // PIN without name/password: any of the three card
                                        // capabilities selects the PIN page with card support;
                                        // otherwise the plain PIN page is used.
                                        if (ticEnabled || usernamepasscardEnabled || cardreaderEnabled)
                                        {
                                            string loginpagewithcard = ContentBuilder.CreatePINLoginWithCard(servername, deviceid, langstrings);
                                            Response.Write(loginpagewithcard);
                                        }
                                        else
                                        {
                                            string loginpagePINonly = ContentBuilder.CreatePINLogin(servername, deviceid, langstrings);
                                            Response.Write(loginpagePINonly);
                                        }
                                    }

                                    // Check If Only Username And Password
                                    if (!pinEnabled)
                                    {
                                        // Without PIN, name/password with any card capability uses
                                        // the card variant of the form; otherwise the plain form
                                        // is used.
                                        if (usernamepassEnabled)
                                        {
                                            if (usernamepasscardEnabled || ticEnabled || cardreaderEnabled)
                                            {
                                                string loginpageuserpasscard = ContentBuilder.CreateUserPassLoginWithCard(servername, deviceid, langstrings);
                                                Response.Write(loginpageuserpasscard);
                                            }
                                            else
                                            {
                                                string loginpageuserpass = ContentBuilder.CreateUserPassLogin(servername, deviceid, langstrings);
                                                Response.Write(loginpageuserpass);
                                            }
                                        }
                                    }

                                    // Check If Only Card Reader
                                    if (!pinEnabled && !usernamepassEnabled)
                                    {
                                        // CardReader alone gives the card page. The card-training
                                        // capabilities without CardReader do not, and they fall
                                        // through to the Quit.aspx dialog below.
                                        if (cardreaderEnabled)
                                        {
                                            string logincard = ContentBuilder.CreateCardLogin(servername, deviceid, langstrings);
                                            Response.Write(logincard);
                                        }
                                    }

                                    // None Of The Best Options Are Enabled, Show The User A Message And Do A LogOut
                                    if (!pinEnabled && !usernamepassEnabled && !cardreaderEnabled)
                                    {
                                        // With none of PIN, name/password or CardReader, a dialog
                                        // to Quit.aspx with the 45020 string is written. For
                                        // example, a list holding only CardTrainingTIC ends here.
                                        Dictionary<string, string> ddic = new Dictionary<string, string>(0);
                                        ddic.Add("DEVICEID", deviceid);
                                        string progresserror = ContentBuilder.CreateProgressDialog(servername, "Quit.aspx", langstrings["45020"], "02", ddic);
                                        Response.Write(progresserror);
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Trim The User Information
        /// </summary>
        /// <param name="userID">User ID To Trim</param>
        /// <returns></returns>
        public String UserTrimmer(String userID)
        {
            // String.Trim with a character array removes every leading and trailing { or }, not
            // just one pair. For example, {abc} and {{abc}} both become abc, while braces inside
            // the text stay. A null argument throws inside the try, and the method returns null.
            try
            {
                // Create A Char Array Of The Characters To Trim
                char[] trimmingCharacters = { '{', '}' };

                string trimmedUserID = userID.Trim(trimmingCharacters);
                return trimmedUserID;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /////////////////////////////////////////////////////////
        // Mac By IP Tools
        /////////////////////////////////////////////////////////
        protected string GetMacByIP(string key)
        {
            // Returns the value stored for the key in the MacByIP table. It returns null when the
            // key is absent, when the table is missing, or when any step throws. The lock is held
            // only while the table reference is fetched; the lookup itself runs after UnLock.
            try
            {
                string macaddress = null;
                Application.Lock();

                Dictionary<string, string> macbyip = (Dictionary<string, string>)Application["MacByIP"];
                Application.UnLock();
                if (macbyip.ContainsKey(key))
                {
                    macaddress = macbyip[key];
                }
                return macaddress;
            }
            catch (Exception)
            {
                return null;
            }
        }

        //////////////////////////////////////////////////////
        // DeviceID CRUD Functions
        //////////////////////////////////////////////////////
        // This Function Will Return The Device ID
        protected List<string> GetDeviceList(string key)
        {
            // The list returned is the one stored in DeviceList, not a copy, so a change made by a
            // caller would be seen by every request. LoginScreen compares index 0 to Ok and uses
            // index 1 as the device ID and index 2 as the back-end address. A missing key or any
            // failure returns a new empty list, never null.
            try
            {
                List<string> idlist = new List<string>();
                Application.Lock();
                Dictionary<string, List<string>> devicelist = (Dictionary<string, List<string>>)Application["DeviceList"];
                Application.UnLock();
                if (devicelist.ContainsKey(key))
                {
                    idlist = devicelist[key];
                }
                return idlist;
            }
            catch (Exception)
            {
                return new List<string>();
            }
        }

        ///////////////////////////////////
        // Active User CRUD Functions
        ///////////////////////////////////
        protected Dictionary<string, string> GetActiveUsers(string key)
        {
            // The lock is held for the whole lookup and is released in finally, on the exception
            // path as well. The stored inner dictionary itself is returned, so the remove inserts
            // in LoginScreen change the shared entry directly. A missing key returns a new empty
            // dictionary that is not stored, and a failure returns null.
            try
            {
                Dictionary<string, string> userids = new Dictionary<string, string>();
                Application.Lock();
                Dictionary<string, Dictionary<string, string>> activeusers = (Dictionary<string, Dictionary<string, string>>)Application["ActiveUsers"];
                if (activeusers.ContainsKey(key))
                {
                    userids = activeusers[key];
                }
                return userids;
            }
            catch (Exception)
            {
                return null;
            }
            finally
            {
                Application.UnLock();
            }
        }

        protected void RemoveActiveUsers(string key)
        {
            // Lock is taken before the try, so the finally always pairs it with UnLock. Removing
            // an absent key does nothing, and the write back stores the same dictionary object. A
            // missing ActiveUsers table throws inside the try and is ignored.
            Application.Lock();
            try
            {
                Dictionary<string, Dictionary<string, string>> activeusers = (Dictionary<string, Dictionary<string, string>>)Application["ActiveUsers"];
                if (activeusers.ContainsKey(key))
                {
                    activeusers.Remove(key);
                }
                Application["ActiveUsers"] = activeusers;
            }
            catch (Exception)
            {
            }
            finally
            {
                Application.UnLock();
            }

        }

        /////////////////////////////////////
        // Lang By ID Tools
        ////////////////////////////////////
        protected void AddToLangByID(string key, string data)
        {
            // Removing an existing key and adding it again leaves the same table that
            // langByID[key] = data would. A missing LangByID table throws inside the try and is
            // ignored, so nothing is stored.
            Application.Lock();
            try
            {
                Dictionary<string, string> langByID = (Dictionary<string, string>)Application["LangByID"];
                if (!langByID.ContainsKey(key))
                {
                    langByID.Add(key, data);
                }
                else
                {
                    langByID.Remove(key);
                    langByID.Add(key, data);
                }
                Application["LangByID"] = langByID;
            }
            catch (Exception)
            {
            }
            finally
            {
                Application.UnLock();
            }

        }

        protected string GetLangByID(string key)
        {
            // Returns the language ID stored for a device ID, or null if it is absent or cannot be
            // read. LoginScreen passes that value straight to GetLangString.
            try
            {
                string langByID = null;
                Application.Lock();

                Dictionary<string, string> langbyiddictionary = (Dictionary<string, string>)Application["LangByID"];
                Application.UnLock();

                if (langbyiddictionary.ContainsKey(key))
                {
                    langByID = langbyiddictionary[key];
                }
                return langByID;
            }
            catch (Exception)
            {
                return null;
            }
        }

        //////////////////////////////////////
        // Lang Strings Tools
        ////////////////////////////////////
        protected Dictionary<string, string> GetLangString(string key)
        {
            // Returns the stored string table for one language ID, a new empty table when the ID
            // is not present, or null on failure. A null ID counts as a failure, because
            // ContainsKey throws ArgumentNullException for it. LoginScreen indexes the result with
            // keys such as 45025, so an empty table makes those lookups throw.
            try
            {
                Dictionary<string, string> stringStore = new Dictionary<string, string>();
                Application.Lock();
                Dictionary<string, Dictionary<string, string>> langStore = (Dictionary<string, Dictionary<string, string>>)Application["LangStrings"];
                Application.UnLock();
                if (langStore.ContainsKey(key))
                {
                    stringStore = langStore[key];
                }
                return stringStore;
            }
            catch (Exception)
            {
                return null;
            }
        }

        //////////////////////////////////////////////////////
        // Capabilities CRUD Functions
        //////////////////////////////////////////////////////
        // This Function Will Return The Device Capabilities
        protected List<string> GetCapabilities(string key)
        {
            // Returns the capability names for a MAC, the list in which LoginScreen looks for PIN,
            // CardReader, CostCenterSelection and the rest. An unknown MAC gives a new empty list,
            // and a failure gives null, which LoginScreen does not check for.
            try
            {
                List<string> capabilitieslist = new List<string>();
                Application.Lock();
                Dictionary<string, List<string>> devicecapabilities = (Dictionary<string, List<string>>)Application["DeviceCapabilities"];
                Application.UnLock();
                if (devicecapabilities.ContainsKey(key))
                {
                    capabilitieslist = devicecapabilities[key];
                }
                return capabilitieslist;
            }
            catch (Exception)
            {
                return null;
            }
        }

        ////////////////////////////////////
        // Active Users Tools
        ////////////////////////////////////
        protected void AddToActiveUsers(string key, Dictionary<string, string> data)
        {
            // Stores data as the active user entry for a MAC, replacing any earlier entry. The
            // caller's dictionary object itself becomes the stored value, so later changes to it
            // by the caller appear in the table.
            Application.Lock();
            try
            {
                Dictionary<string, Dictionary<string, string>> activeusers = (Dictionary<string, Dictionary<string, string>>)Application["ActiveUsers"];
                if (!activeusers.ContainsKey(key))
                {
                    activeusers.Add(key, data);
                }
                else
                {
                    activeusers.Remove(key);
                    activeusers.Add(key, data);
                }
                Application["ActiveUsers"] = activeusers;
            }
            catch (Exception)
            {
            }
            finally
            {
                Application.UnLock();
            }
        }

        /// <summary>

        /// Gets The Contents Of The XML Reply From The BackEnd Server Request

        /// </summary>

        /// <param name="input">Response From The Server</param>

        /// <returns>List Of String Containing The Response.  Variables Of The

        /// Response From The Server Are Available Within This List</returns>

        public static Dictionary<string, string> LearnCardResult(string input, string macAddress, bool selectAllJobs, out string errorMessage)
        {
            // The StringReader is built before the try, so a null input throws
            // ArgumentNullException to the caller instead of returning the Unable to Read Response
            // result.
            XmlTextReader reader = new XmlTextReader(new StringReader(input));
            // message holds the message attribute of the most recent MOMEAI node and stays set for
            // every later node until another MOMEAI node is reached.
            string message = "";
            string userID = "";
            string diplayname = "";

            // result is filled only on the USER path; every other exit returns an empty
            // dictionary.
            Dictionary<string, string> result = new Dictionary<string, string>();

            try
            {
                // One forward pass finds a MOMEAI node whose message is AutoLearnResults and then
                // the first USER or RESULT element after it. For example, <MOMEAI
                // message="AutoLearnResults"><USER id="42"><NAME>Front Desk</NAME></USER></MOMEAI>
                // gives userid 42, selectall and displayname Front Desk. Any other message lets
                // the loop run to the end.
                while (reader.Read())
                {
                    if (reader.Name.Equals("MOMEAI", StringComparison.InvariantCultureIgnoreCase))
                    {
                        // A MOMEAI node without a message attribute makes the indexer return null,
                        // which the IsNullOrEmpty check below treats as no message.
                        message = reader["message"];
                        string deviceID = reader["deviceid"];
                    }
                    if (!string.IsNullOrEmpty(message))
                    {
                        if (message.Equals("AutoLearnResults", StringComparison.InvariantCultureIgnoreCase))
                        {
                            while (reader.Read())
                            {
                                // Get The UserID
                                if (reader.Name.Equals("USER", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    // The indexer returns null when USER has no id attribute, and
                                    // that null is stored as the userid value because Dictionary
                                    // accepts null values.
                                    userID = reader["id"];
                                    result.Add("userid", userID);

                                    if (selectAllJobs)
                                        result.Add("selectall", "true");
                                    else
                                        result.Add("selectall", "false");
                                    string email = "";
                                    // This loop reads to the end of the reply, so it picks up
                                    // every NAME and EMAIL after USER, not only those inside it. A
                                    // second NAME or EMAIL makes Add throw on the duplicate key,
                                    // and the catch then turns the whole reply into Unable to Read
                                    // Response with an empty dictionary.
                                    while (reader.Read())
                                    {
                                        if (reader.Name.Equals("NAME", StringComparison.InvariantCultureIgnoreCase))
                                        {
                                            // ReadString returns the element's text and leaves the
                                            // reader on its end tag, so the next Read moves past
                                            // that tag.
                                            diplayname = reader.ReadString();
                                            result.Add("displayname", diplayname);
                                        }


                                        // Get The Email Address
                                        if (reader.Name.Equals("EMAIL", StringComparison.InvariantCultureIgnoreCase))
                                        {
                                            email = reader.ReadString();
                                            result.Add("email", email);
                                        }
                                    }

                                    // A null errorMessage together with a non-empty dictionary is
                                    // how success is reported to LoginScreen.
                                    errorMessage = null;
                                    return result;
                                }
                                else if (reader.Name.Equals("RESULT", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    // Return Error Message(s)
                                    errorMessage = reader["type"] + ":" + reader.ReadString();
                                    // A RESULT element found before any USER ends the parse.
                                    // errorMessage joins its type attribute and its text with a
                                    // colon, and result is still empty here because the USER path
                                    // returns on its own.
                                    return result;
                                }
                            }
                        }
                    }
                }

                // Unable To Read The Response From The BackEnd Server
                errorMessage = "Unable to Read Response";
                // Reached when the reply ends without a matching MOMEAI message, or without a USER
                // or RESULT element after it.
                return new Dictionary<string, string>();
            }
            catch (Exception)
            {
                // Malformed XML or a duplicate key during the parse ends here with the same
                // message as a reply that has no usable content.
                errorMessage = "Unable to Read Response";
                return new Dictionary<string, string>();
            }
        }

        /// <summary>
        /// Gets The Contents Of The XML Reply From The BackEnd Server Request
        /// </summary>
        /// <param name="input">Response From The Server</param>
        /// <returns>List Of String Containing The Response.  Variables Of The
        /// Response From The Server Are Available Within This List</returns>
        public static Dictionary<string, string> UserIdentificationResult(string input, string macAddress, bool selectAllJobs, out string errorMessage)
        {
            // Walks the reply the same way as LearnCardResult, but looks for the
            // UserIdentificationResult message. The reader is likewise created before the try;
            // LoginScreen calls this only after checking that the reply is non-empty.
            XmlTextReader reader = new XmlTextReader(new StringReader(input));
            string message = "";
            string userID = "";
            string diplayname = "";

            Dictionary<string, string> result = new Dictionary<string, string>();

            try
            {
                while (reader.Read())
                {
                    if (reader.Name.Equals("MOMEAI", StringComparison.InvariantCultureIgnoreCase))
                    {
                        message = reader["message"];
                        string deviceID = reader["deviceid"];
                    }
                    if (!string.IsNullOrEmpty(message))
                    {
                        if (message.Equals("UserIdentificationResult", StringComparison.InvariantCultureIgnoreCase))
                        {
                            while (reader.Read())
                            {
                                // Get The UserID
                                if (reader.Name.Equals("USER", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    userID = reader["id"];
                                    // The id attribute, which may be null, becomes userid,
                                    // followed by selectall as the text true or false.
                                    result.Add("userid", userID);

                                    if (selectAllJobs)
                                        result.Add("selectall", "true");
                                    else
                                        result.Add("selectall", "false");

                                    string email = "";
                                    // As in LearnCardResult, reading continues to the end of the
                                    // reply, and a repeated NAME or EMAIL ends in the catch with
                                    // an empty dictionary.
                                    while (reader.Read())
                                    {
                                        // Get The Displayname
                                        if (reader.Name.Equals("NAME", StringComparison.InvariantCultureIgnoreCase))
                                        {
                                            diplayname = reader.ReadString();
                                            result.Add("displayname", diplayname);
                                        }


                                        // Get The Email Address
                                        if (reader.Name.Equals("EMAIL", StringComparison.InvariantCultureIgnoreCase))
                                        {
                                            email = reader.ReadString();
                                            result.Add("email", email);
                                        }
                                    }

                                    // Success is reported by a null errorMessage and the filled
                                    // dictionary.
                                    errorMessage = null;
                                    return result;
                                }
                                else if (reader.Name.Equals("RESULT", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    // Return Error Message(s)
                                    errorMessage = reader["type"] + ":" + reader.ReadString();
                                    // A RESULT element returns a new empty dictionary, with
                                    // errorMessage set to type:text, which LoginScreen shows on
                                    // its failure dialog.
                                    return new Dictionary<string, string>();
                                }
                            }
                        }
                    }
                }

                // Unable To Read The Response From The BackEnd Server
                errorMessage = "Unable to Read Response";
                // A reply without a matching message, or without a USER or RESULT element after
                // it, is reported the same way as a parse failure.
                return new Dictionary<string, string>();
            }
            catch (Exception)
            {
                errorMessage = "Unable to Read Response";
                return new Dictionary<string, string>();
            }
        }
    }
}
