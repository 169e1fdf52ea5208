/*
 * Builds the print-job list page for a device and writes it to the response. The caller's IP leads
 * to a MAC address, which is the key for the device entry, capabilities and signed-in user. The
 * device ID is the key for the language and its string table. All of these are held as
 * dictionaries in application state. On a plain request, the user's cached rows in the shared
 * PrintList DataTable are replaced by the device's job list, read page by page, and the page is
 * rendered from a copy of that table. With POSTRESULT set, rendering uses the cache alone.
 * PrintQueueScreen must fill deviceCapabilities before either parser runs, and each fetch from
 * application state is wrapped in Application.Lock and UnLock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.IO;
using System.Xml;
using System.Data;
namespace RenreRia
{
    public partial class PrintQueue : System.Web.UI.Page
    {
        /// <summary>
        /// Capability names for the current device, assigned by PrintQueueScreen from
        /// GetCapabilities. Both job-list parsers read it to decide whether new rows start
        /// selected, so calling a parser before it is set fails on the null field.
        /// </summary>
        private List<string> deviceCapabilities;
        protected void Page_Load(object sender, EventArgs e)
        {
        }
        /// <summary>
        /// Writes one page body: the job list, a progress dialog toward Login.aspx, or a logout
        /// dialog toward Confirmation.aspx. It writes nothing when no user is active for the
        /// device's MAC, or when an exception occurs before output.
        /// </summary>
        public void PrintQueueScreen()
        {
            String ServerName;
            try
            {
                ServerName = Request.ServerVariables["SERVER_NAME"];
                String strMacIP = "";
                  string deviceID = Request.Form["DEVICEID"];
                //fetc the mac for the user
                strMacIP = GetMacByIP(Request.UserHostAddress);
                DataTable printDataTable;
                // Language is keyed by device ID rather than MAC. An unknown ID gives null,
                // GetLangString then returns null, and the dialog branches' langDict["45010"]
                // lookups fail.
                string langType = GetLangByID(deviceID);
                Dictionary<string, string> langDict = GetLangString(langType);
                
                //need to get the decvice parameters also
                List<string> deviceList = GetDeviceList(strMacIP);
                deviceCapabilities = GetCapabilities(strMacIP);
                var postResult = Request.Form["POSTRESULT"];
                bool bAutoSelect = false;
                // bAutoSelect goes to the renderer. The parsers test the same capability again for
                // each new row's jobselected value.
                if (deviceCapabilities.Contains("AutoSelectJobsOnLogin"))
                    bAutoSelect = true;

                int numberOfelements=0;
                int totalElements=0;
                String strContentString;
                // A non-empty POSTRESULT renders from rows already cached, without asking the
                // device again.
                if (!(string.IsNullOrEmpty(postResult)))
                {
                   
                        // GetActiveUsers returns null only when its lookup throws; .Count then
                        // throws into the outer catch. An empty dictionary, meaning no user for
                        // this MAC, writes nothing at all.
                        Dictionary<string, string> activeUserDetails = GetActiveUsers(strMacIP);
                        if (activeUserDetails.Count > 0)
                        {
                            string strXmlUserId = activeUserDetails["userid"];
                            char[] charsToTrim = { '{', '}' };
                            // Trim removes braces only at either end, so "{ABC}" becomes "ABC".
                            // Cached rows store this trimmed form, while the device request in the
                            // other branch is sent the untrimmed ID.
                            string trimUserID = strXmlUserId.Trim(charsToTrim);
                            // The rows are copied under the lock, so the filtering below does not
                            // race another request's parser adding or deleting rows.
                            Application.Lock();
                            printDataTable = ((DataTable)Application["PrintList"]).Copy();
                            Application.UnLock();
                            // Doubling apostrophes escapes them inside the filter's quoted
                            // literal, so an ID such as a'b becomes 'a''b' instead of ending the
                            // string early. The rows found only decide which branch runs; the
                            // renderer gets the whole copied table.
                            DataRow[] userRows = printDataTable.Select("userid = '" + trimUserID.Replace("'", "''") + "' ");
                            if (userRows.Length > 0)
                            {
                                strContentString = ContentBuilder.CreatePrintJobListRefer(deviceID, trimUserID, activeUserDetails["displayname"], bAutoSelect, langDict, printDataTable);

                            }
                            else
                            {
                                
                                // No cached rows for this user, so a progress dialog pointing at
                                // Login.aspx is built instead, posting back only DEVICEID.
                                Dictionary<string, string> postData = new Dictionary<string, string>(0);
                                postData.Add("DEVICEID", deviceID);
                                strContentString = ContentBuilder.CreateProgressDialog(Request.ServerVariables["SERVER_NAME"],
                                                                                                "Login.aspx",
                                                                                                langDict["45010"],
                                                                                                "02", postData);

                            }
                            Response.Write(strContentString);

                        }
                   }
                else
                {
                 
                    Dictionary<string, string> activeUserDetails = GetActiveUsers(strMacIP);
                    if (activeUserDetails.Count > 0)
                    {
                        string strXmlUserId = activeUserDetails["userid"];
                        char[] charsToTrim = { '{', '}' };
                        string trimUserID = strXmlUserId.Trim(charsToTrim);
                        // The first request asks for page 0 with AppSettings.itemsPerPage entries
                        // and sends the user ID with its braces intact.
                        String strListJobs = ContentBuilder.CreateGetJobList(strXmlUserId, deviceID, 0, AppSettings.itemsPerPage);
                        // The third entry of the device's list goes to SendRequest together with
                        // the request XML. A list with fewer than three entries, such as the empty
                        // list returned for an unknown MAC, throws here into the outer catch.
                        string strResponse1 = WebRequestHandler.SendRequest(strListJobs, deviceList[2]);
                        Dictionary<string,int> printDetails = new Dictionary<string,int>();
                        // GetJobListResult deletes this user's cached rows before parsing, so the
                        // cache then holds only what this reply and the later pages supply. It
                        // always sets printDetails, leaving it empty when the reply has no
                        // PRINTJOBS element or parsing fails before the counts are read.
                        GetJobListResult(strResponse1, strXmlUserId, out printDetails);

                        
                        // A dictionary holding totalElements but not numElements can occur when
                        // the second attribute failed to parse. It passes this check, and the
                        // numElements lookup below then throws into the outer catch.
                        if (printDetails.Count > 0)
                        {
                            numberOfelements = printDetails["numElements"];
                            totalElements = printDetails["totalElements"];
                        }
                        else
                        {
                            numberOfelements = 0;
                            totalElements = 0;
                        }
                        // The device holds more jobs than the first reply carried, so the rest are
                        // fetched before rendering.
                        if (totalElements > numberOfelements)
                        {
                            int remainingElements = totalElements - numberOfelements;
                            // Ceiling division of the remaining jobs by page size. For example,
                            // total 25 with 10 received and 10 per page leaves 15; 15 / 10 is 1,
                            // the remainder 5 raises it to 2, so pages 1 and 2 follow page 0.
                            int noOfPages = remainingElements / AppSettings.itemsPerPage;
                            if ((remainingElements % AppSettings.itemsPerPage) > 0)
                                noOfPages++;

                            for (int i = 1; i <= noOfPages; i++)
                            {
                                string strListRemainingJobs = ContentBuilder.CreateGetJobList(strXmlUserId, deviceID, i, AppSettings.itemsPerPage);
                                string strResponse2 = WebRequestHandler.SendRequest(strListRemainingJobs, deviceList[2]);
                                // Each later page is appended without clearing. An exception here
                                // leaves the pages already appended in the cache and skips
                                // rendering.
                                GetMoreJobListResult(strResponse2, strXmlUserId);
                            }
                            // The copy is taken only after every page is appended, so the rendered
                            // list covers all of them.
                            Application.Lock();
                            printDataTable = ((DataTable)Application["PrintList"]).Copy();
                            Application.UnLock();
                            strContentString = ContentBuilder.CreatePrintJobListRefer(deviceID, trimUserID, activeUserDetails["displayname"], bAutoSelect, langDict, printDataTable);
                            Response.Write(strContentString);
                        }
                        else if (totalElements == numberOfelements && totalElements != 0)
                        {
                            Application.Lock();
                            printDataTable = ((DataTable)Application["PrintList"]).Copy();
                            Application.UnLock();
                            strContentString = ContentBuilder.CreatePrintJobListRefer(deviceID, trimUserID, activeUserDetails["displayname"], bAutoSelect, langDict, printDataTable);

                            Response.Write(strContentString);
                             
                        }
                        else
                        {
                            // This branch is reached when the device reports no jobs, when no
                            // counts were parsed, or when totalElements is below numElements. It
                            // builds a progress dialog to Confirmation.aspx that posts
                            // ACTIONTYPE=LOGOUT with the device ID.
                            Dictionary<string, string> postData=new Dictionary<string,string>(0);
                            postData.Add("ACTIONTYPE","LOGOUT");
                            postData.Add("DEVICEID", deviceID);
                            strContentString = ContentBuilder.CreateProgressDialog(Request.ServerVariables["SERVER_NAME"],
                                                                                        "Confirmation.aspx",
                                                                                        langDict["45010"],
                                                                                        "02", postData);

                            Response.Write(strContentString);

                        }
                    }
                }
                // Added only on the success path; any exception above skips it.
                Response.Headers.Add("Connection", "close");
            }
            catch (Exception exception)
            {
                // Any failure above ends the request here with no further output and nothing
                // rethrown.
                String exMessage;
                exMessage = exception.Message + Environment.NewLine + exception.Source +
                            Environment.NewLine + exception.StackTrace +
                            Environment.NewLine + exception.TargetSite;
            }
        }
        private void fetchPrintJobs()
        {
        }
        #region Private Methods
        /// <summary>
        /// Looks up the MAC registered for a client IP. The shared dictionary is fetched under the
        /// lock, but the lookup runs after UnLock. It returns null for an unknown IP or when the
        /// lookup throws, as it does for a null key or a missing MacByIP entry.
        /// </summary>
        protected string GetMacByIP(string key)
        {
            try
            {
                String strMac = null;
                Application.Lock();
                Dictionary<string, string> macByIP = (Dictionary<string, string>)Application["MacByIP"];
                Application.UnLock();
                if (macByIP.ContainsKey(key))
                {
                    strMac = macByIP[key];
                }
                return strMac;
            }
            catch (Exception exception)
            {
                String exMessage;
                exMessage = exception.Message + Environment.NewLine + exception.Source +
                            Environment.NewLine + exception.StackTrace +
                            Environment.NewLine + exception.TargetSite;
                return null;
            }
        }
        /// <summary>
        /// Returns the list stored for a MAC in DeviceList, which is the List object held in
        /// application state rather than a copy. It returns an empty list when the MAC is unknown
        /// or the lookup throws; PrintQueueScreen reads index 2 of it.
        /// </summary>
        protected List<string> GetDeviceList(string key)
        {
            try
            {
                List<string> device = new List<string>();
                Application.Lock();
                Dictionary<string, List<string>> deviceList = (Dictionary<string, List<string>>)Application["DeviceList"];
                Application.UnLock();
                if (deviceList.ContainsKey(key))
                {
                    device = deviceList[key];
                }
                return device;
            }
            catch (Exception exception)
            {
                String exMessage;
                exMessage = exception.Message + Environment.NewLine + exception.Source +
                            Environment.NewLine + exception.StackTrace +
                            Environment.NewLine + exception.TargetSite;
                return new List<string>();
            }
        }

        /// <summary>
        /// Unlike the other getters, this one holds the lock for the whole lookup and releases it
        /// in finally, which also runs after either return. The result is the dictionary stored in
        /// ActiveUsers, which is read for userid and displayname. It is empty for an unknown MAC
        /// and null when the lookup throws.
        /// </summary>
        protected Dictionary<string, string> GetActiveUsers(string key)
        {

            try
            {
                Dictionary<string, string> userDetails = new Dictionary<string, string>();
                Application.Lock();
                Dictionary<string, Dictionary<string, string>> activeUsers = (Dictionary<string, Dictionary<string, string>>)Application["ActiveUsers"];
                if (activeUsers.ContainsKey(key))
                {
                    userDetails = activeUsers[key];
                }
                return userDetails;
            }
            catch (Exception exception)
            {
                String exMessage;
                exMessage = exception.Message + Environment.NewLine + exception.Source +
                            Environment.NewLine + exception.StackTrace +
                            Environment.NewLine + exception.TargetSite;
                return null;
            }
            finally
            {
                Application.UnLock();
            }
        }

        /// <summary>
        /// Removes a MAC's active user under the lock; an absent key changes nothing. Writing back
        /// stores the same dictionary that was read. The lock is taken before the try, so finally
        /// always releases exactly the lock taken.
        /// </summary>
        protected void RemoveActiveUsers(String key)
        {
            Application.Lock();
            try
            {

                Dictionary<string, Dictionary<string, string>> activeUsers = (Dictionary<string, Dictionary<string, string>>)Application["ActiveUsers"];
                if (activeUsers.ContainsKey(key))
                {
                    activeUsers.Remove(key);
                }
                Application["ActiveUsers"] = activeUsers;
            }
            catch (Exception exception)
            {
                String exMessage;
                exMessage = exception.Message + Environment.NewLine + exception.Source +
                            Environment.NewLine + exception.StackTrace +
                            Environment.NewLine + exception.TargetSite;
            }
            finally
            {
                Application.UnLock();
            }
        }

        /// <summary>
        /// Inserts or replaces the language for a device ID. Removing an existing key first avoids
        /// the duplicate-key exception Dictionary.Add throws.
        /// </summary>
        protected void AddToLangByID(string key, string data)
        {
            Application.Lock();
            try
            {
                Dictionary<string, string> langbyID;
                langbyID = (Dictionary<string, string>)Application["LangByID"];
                if (!langbyID.ContainsKey(key))
                {
                    langbyID.Add(key, data);
                }
                else
                {
                    langbyID.Remove(key);
                    langbyID.Add(key, data);
                }
                Application["LangByID"] = langbyID;
            }
            catch (Exception exception)
            {
                String exMessage;
                exMessage = exception.Message + Environment.NewLine + exception.Source +
                    Environment.NewLine + exception.StackTrace +
                    Environment.NewLine + exception.TargetSite;
            }
            finally
            {
                Application.UnLock();
            }
        }

        /// <summary>
        /// Returns the language stored for a device ID. It returns null when the ID is unknown or
        /// the lookup throws, which includes a null key.
        /// </summary>
        protected String GetLangByID(string key)
        {
            try
            {
                String strlangString = null;
                Application.Lock();
                Dictionary<string, string> langbyID;
                langbyID = (Dictionary<string, string>)Application["LangByID"];
                Application.UnLock();
                if (langbyID.ContainsKey(key))
                {
                    strlangString = langbyID[key];
                }
                return strlangString;
            }
            catch (Exception exception)
            {
                String exMessage;
                exMessage = exception.Message + Environment.NewLine + exception.Source +
                           Environment.NewLine + exception.StackTrace +
                           Environment.NewLine + exception.TargetSite;
                return null;
            }
        }

        /// <summary>
        /// Returns the stored string table for a language key. It is empty for an unknown language
        /// and null when the lookup throws, as it does for the null language an unknown device
        /// gives.
        /// </summary>
        protected Dictionary<string, string> GetLangString(string key)
        {
            try
            {
                Dictionary<string, string> langStrings = new Dictionary<string, string>();
                Application.Lock();
                Dictionary<string, Dictionary<string, string>> langStore = (Dictionary<string, Dictionary<string, string>>)Application["LangStrings"];
                Application.UnLock();
                if (langStore.ContainsKey(key))
                {
                    langStrings = langStore[key];
                }
                return langStrings;
            }
            catch (Exception exception)
            {
                String exMessage;
                exMessage = exception.Message + Environment.NewLine + exception.Source +
                            Environment.NewLine + exception.StackTrace +
                            Environment.NewLine + exception.TargetSite;
                return null;
            }
        }

        /// <summary>
        /// Returns capability names for a MAC, or an empty list for an unknown MAC. It returns null
        /// when the lookup throws, after which PrintQueueScreen's Contains check throws into its
        /// catch.
        /// </summary>
        protected List<string> GetCapabilities(string key)
        {
            try
            {
                List<string> capabilities = new List<string>();
                Application.Lock();
                Dictionary<string, List<string>> capabilitiesByMac = (Dictionary<string, List<string>>)Application["DeviceCapabilities"];
                Application.UnLock();
                if (capabilitiesByMac.ContainsKey(key))
                {
                    capabilities = capabilitiesByMac[key];
                }
                return capabilities;
            }
            catch (Exception exception)
            {
                String exMessage;
                exMessage = exception.Message + Environment.NewLine + exception.Source +
                            Environment.NewLine + exception.StackTrace +
                            Environment.NewLine + exception.TargetSite;
                return null;
            }
        }

        /// <summary>
        /// Inserts or replaces the active-user entry for a MAC, using the same remove-then-add step
        /// as AddToLangByID.
        /// </summary>
        protected void AddToActiveUsers(string key, Dictionary<string, string> data)
        {
            Application.Lock();
            try
            {
                Dictionary<string, Dictionary<string, string>> activeUsers;
                activeUsers = (Dictionary<string, Dictionary<string, string>>)Application["ActiveUsers"];
                if (!activeUsers.ContainsKey(key))
                {
                    activeUsers.Add(key, data);
                }
                else
                {
                    activeUsers.Remove(key);
                    activeUsers.Add(key, data);
                }
                Application["ActiveUsers"] = activeUsers;
            }
            catch (Exception exception)
            {
                String exMessage;
                exMessage = exception.Message + Environment.NewLine + exception.Source +
                    Environment.NewLine + exception.StackTrace +
                    Environment.NewLine + exception.TargetSite;
            }
            finally
            {
                Application.UnLock();
            }
        }

        /// <summary>
        /// Parses a device's first-page job-list reply into PrintList rows for one user and returns
        /// its totalElements and numElements counts. The user's old rows are deleted before
        /// parsing, so a reply that fails to parse still leaves that user with no cached rows.
        /// Exceptions during parsing are swallowed, and rows added before the failure stay in the
        /// table.
        /// </summary>
        protected void GetJobListResult(string input, string userID,out Dictionary<string,int> printDetails)
        {
            XmlTextReader reader = new XmlTextReader(new StringReader(input));
            reader.WhitespaceHandling = WhitespaceHandling.None;
            // A null resolver stops the reader from fetching external resources, such as a DTD
            // named in the reply.
            reader.XmlResolver = null;
            string strMessageType = "";
            char[] charsToTrim = { '{', '}' };
            string trimUserID = userID.Trim(charsToTrim);
            // The delete and commit act on the shared table itself, so the lock is held across
            // both.
            Application.Lock();
            DataTable printJobTable = (DataTable)Application["PrintList"];
            DataRow[] foundRows1 = printJobTable.Select("userid = '" + trimUserID.Replace("'", "''") + "'");
            if (foundRows1.Length > 0)
            {
                for (int i = 0; i < foundRows1.Length; i++)
                {
                    foundRows1[i].Delete();
                }
            }
            // Deleted rows are only marked until AcceptChanges removes them; it also commits every
            // other pending change in the table.
            printJobTable.AcceptChanges();
            
            Application["PrintList"] = printJobTable;
            Application.UnLock();
            Dictionary<string, int> jobCounts = new Dictionary<string, int>();
            try
            {
                while (reader.Read())
                {
                    // Nothing is parsed until a MOMEAI element whose message attribute is
                    // GetJobListResult has been read. Any other message type leaves the loop
                    // reading to the end with no rows added.
                    if (reader.Name.Equals("MOMEAI", StringComparison.InvariantCultureIgnoreCase))
                    {
                        strMessageType = reader["message"];
                        string deviceId = reader["deviceid"];
                    }
                    if (!string.IsNullOrEmpty(strMessageType) && (strMessageType.Equals("GetJobListResult", StringComparison.InvariantCultureIgnoreCase)))
                    {
                        // This loop and those nested in it read to the end of the document, so the
                        // outer loops exit once it finishes.
                        while (reader.Read())
                        {
                            if (reader.Name.Equals("PRINTJOBS", StringComparison.InvariantCultureIgnoreCase))
                            {
                                // A missing or non-numeric attribute throws here. Because
                                // totalElements is added first, a failure on numElements leaves a
                                // one-entry dictionary. A second PRINTJOBS element throws on the
                                // duplicate key.
                                jobCounts.Add("totalElements", Int32.Parse(reader["totalElements"]));
                                jobCounts.Add("numElements", Int32.Parse(reader["numElements"]));
                                while (reader.Read())
                                {
                                    if (reader.Name.Equals("PRINTJOB", StringComparison.InvariantCultureIgnoreCase))
                                    {
                                        // The name check alone also matches the closing PRINTJOB
                                        // tag; IsStartElement excludes it.
                                        if (reader.IsStartElement())
                                        {
                                            string strID = reader["id"];
                                            char[] charspId = { '{', '}' };
                                            // A PRINTJOB without an id attribute leaves strID
                                            // null, so Trim throws and ends the parse.
                                            string trimpId = strID.Trim(charspId);
                                            string strUser = "";
                                            string strName = "";
                                            string strForamt = "";
                                            string strPages = "";
                                            string strColor = "";
                                            string strPrice = "";
                                            bool bJobSelected = false;
                                            int iJobDisplayed = 0;
                                            if (deviceCapabilities.Contains("AutoSelectJobsOnLogin"))
                                                bJobSelected = true;
                                            // Children are matched only in the order USER, NAME,
                                            // FORMAT, PAGES, COLOR, PRICE, and each check sees the
                                            // node the previous one left. A missing or
                                            // out-of-order child leaves its field empty, and the
                                            // row is still added.
                                            if (reader.Read())
                                            {
                                                if (reader.Name.Equals("USER", StringComparison.InvariantCultureIgnoreCase))
                                                {
                                                    if (!(reader.IsEmptyElement))
                                                    {
                                                        // For an element with text, ReadString returns the
                                                        // text and stops on the end tag. ReadEndElement then
                                                        // consumes that tag, so the next check sees the
                                                        // following sibling.
                                                        strUser = reader.ReadString();
                                                        reader.ReadEndElement();
                                                    }
                                                    else
                                                    {
                                                        // An empty element such as <USER/> has no end tag; a
                                                        // single Read moves past it.
                                                        reader.Read();
                                                    }
                                                }
                                                if (reader.Name.Equals("NAME", StringComparison.InvariantCultureIgnoreCase))
                                                {
                                                    if (!(reader.IsEmptyElement))
                                                    {
                                                        strName = reader.ReadString();
                                                        reader.ReadEndElement();
                                                    }
                                                    else
                                                    {
                                                        reader.Read();
                                                    }
                                                }
                                                // Unlike the USER, NAME and PAGES checks, this one
                                                // also accepts any empty element whatever its name,
                                                // consuming it and leaving the field empty; the
                                                // COLOR and PRICE checks behave the same way.
                                                if ((reader.Name.Equals("FORMAT", StringComparison.InvariantCultureIgnoreCase)) || reader.IsEmptyElement)
                                                {
                                                    if (!(reader.IsEmptyElement))
                                                    {
                                                        strForamt = reader.ReadString();
                                                        reader.ReadEndElement();
                                                    }
                                                    else
                                                    {
                                                        reader.Read();
                                                    }
                                                    
                                                }


                                                if (reader.Name.Equals("PAGES", StringComparison.InvariantCultureIgnoreCase))
                                                {
                                                    if (!(reader.IsEmptyElement))
                                                    {
                                                        strPages = reader.ReadString();
                                                        reader.ReadEndElement();
                                                    }
                                                    else
                                                    {
                                                        reader.Read();
                                                    }
                                                }


                                                if ((reader.Name.Equals("COLOR", StringComparison.InvariantCultureIgnoreCase) || reader.IsEmptyElement))
                                                {
                                                    if (!(reader.IsEmptyElement))
                                                    {
                                                        strColor = reader.ReadString();
                                                        reader.ReadEndElement();
                                                    }
                                                    else
                                                    {
                                                        reader.Read();
                                                    }
                                                }

                                                if ((reader.Name.Equals("PRICE", StringComparison.InvariantCultureIgnoreCase) || reader.IsEmptyElement))
                                                {
                                                    if (!(reader.IsEmptyElement))
                                                    {
                                                        strPrice = reader.ReadString();
                                                        reader.ReadEndElement();
                                                    }
                                                    else
                                                    {
                                                        reader.Read();
                                                    }
                                                }

                                                // The row is built from the table reference taken
                                                // earlier, then added under the lock to whatever
                                                // table PrintList holds at that moment, and stored
                                                // back. jobdisplayedonpage always starts at 0.
                                                DataRow jobRow = printJobTable.NewRow();
                                                jobRow["userid"] = trimUserID;
                                                jobRow["jobid"] = trimpId;
                                                jobRow["jobuser"] = strUser;
                                                jobRow["jobname"] = strName;
                                                jobRow["jobformat"] = strForamt;
                                                jobRow["jobpages"] = strPages;
                                                jobRow["jobcolor"] = strColor;
                                                jobRow["jobprice"] = strPrice;
                                                jobRow["jobselected"] = bJobSelected;
                                                jobRow["jobdisplayedonpage"] = iJobDisplayed;
                                                Application.Lock();
                                                printJobTable = (DataTable)Application["PrintList"];
                                                printJobTable.Rows.Add(jobRow);
                                                Application["PrintList"] = printJobTable;
                                                Application.UnLock();
                                                
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {

            }
            // Assigned after the try, so the out parameter is set even when parsing threw.
            printDetails = jobCounts;
        }
         
        /// <summary>
        /// Parses a later page and appends its rows to the cache without clearing anything first.
        /// ReadElementString takes a child's text whether or not the element is empty. Unlike the
        /// first-page parser, its exceptions reach the caller's catch.
        /// </summary>
        protected void GetMoreJobListResult(String inputXML, string userID)
        {
            XmlTextReader reader = new XmlTextReader(new StringReader(inputXML));
            reader.WhitespaceHandling = WhitespaceHandling.None;
            reader.XmlResolver = null;
            string strMessageType = "";
            char[] charsToTrim = { '{', '}' };
            string trimUserID = userID.Trim(charsToTrim);
            // Only the table reference is read under the lock. Nothing is deleted, so these rows
            // add to those the first-page parse left.
            Application.Lock();
            DataTable printJobTable = (DataTable)Application["PrintList"];
            Application.UnLock();
            Dictionary<string, int> jobCounts = new Dictionary<string, int>();

            while (reader.Read())
            {
                if (reader.Name.Equals("MOMEAI", StringComparison.InvariantCultureIgnoreCase))
                {
                    strMessageType = reader["message"];
                    string deviceId = reader["deviceid"];
                }
                if (!string.IsNullOrEmpty(strMessageType) && (strMessageType.Equals("GetJobListResult", StringComparison.InvariantCultureIgnoreCase)))
                {
                    while (reader.Read())
                    {
                        if (reader.Name.Equals("PRINTJOBS", StringComparison.InvariantCultureIgnoreCase))
                        {
                            jobCounts.Add("totalElements", Int32.Parse(reader["totalElements"]));
                            jobCounts.Add("numElements", Int32.Parse(reader["numElements"]));
                            while (reader.Read())
                            {
                                // As in the first-page parser, only a start tag begins a
                                // job.
                                if (reader.Name.Equals("PRINTJOB", StringComparison.InvariantCultureIgnoreCase) && reader.IsStartElement())
                                {

                                    string strID = reader["id"];
                                    char[] charspId = { '{', '}' };
                                    string trimpId = strID.Trim(charspId);
                                    string strUser = "";
                                    string strName = "";
                                    string strForamt = "";
                                    string strPages = "";
                                    string strColor = "";
                                    string strPrice = "";
                                    bool bJobSelected = false;
                                    int iJobDisplayed = 0;
                                    if (deviceCapabilities.Contains("AutoSelectJobsOnLogin"))
                                        bJobSelected = true;
                                    if (reader.Read())
                                    {
                                        if (reader.Name.Equals("USER", StringComparison.InvariantCultureIgnoreCase))
                                        {
                                            strUser = reader.ReadElementString();

                                        }
                                        if (reader.Name.Equals("NAME", StringComparison.InvariantCultureIgnoreCase))
                                        {
                                            strName = reader.ReadElementString();
                                        }
                                        if (reader.Name.Equals("FORMAT", StringComparison.InvariantCultureIgnoreCase))
                                        {
                                            strForamt = reader.ReadElementString();
                                        }


                                        if (reader.Name.Equals("PAGES", StringComparison.InvariantCultureIgnoreCase))
                                        {
                                            strPages = reader.ReadElementString();
                                        }


                                        if (reader.Name.Equals("COLOR", StringComparison.InvariantCultureIgnoreCase))
                                        {
                                            strColor = reader.ReadElementString();
                                        }

                                        if (reader.Name.Equals("PRICE", StringComparison.InvariantCultureIgnoreCase))
                                        {
                                            strPrice = reader.ReadElementString();
                                        }

                                        // Rows carry the trimmed user ID, which is the form
                                        // PrintQueueScreen filters on.
                                        DataRow jobRow = printJobTable.NewRow();
                                        jobRow["userid"] = trimUserID;
                                        jobRow["jobid"] = trimpId;
                                        jobRow["jobuser"] = strUser;
                                        jobRow["jobname"] = strName;
                                        jobRow["jobformat"] = strForamt;
                                        jobRow["jobpages"] = strPages;
                                        jobRow["jobcolor"] = strColor;
                                        jobRow["jobprice"] = strPrice;
                                        jobRow["jobselected"] = bJobSelected;
                                        jobRow["jobdisplayedonpage"] = iJobDisplayed;
                                        Application.Lock();
                                        printJobTable = (DataTable)Application["PrintList"];
                                        printJobTable.Rows.Add(jobRow);
                                        Application["PrintList"] = printJobTable;
                                        Application.UnLock();
                                        
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
        
        protected void DeletePrintRows(System.Data.DataRow[] rowsToDelete, string trimUserID)
        {
        }

        protected void AddPrintRows(System.Data.DataRow[] rowsToAdd, string trimUserID)
        {
        }
        #endregion
    }
}
