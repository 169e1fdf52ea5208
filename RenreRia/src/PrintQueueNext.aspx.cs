/*
 * Handles a device's job-list form posts and writes back the HTML that ContentBuilder builds. The
 * device is found from the requester's IP: InfoCollecter reads its MAC over SNMP, and that MAC is
 * the key into the application tables Global publishes at start (DeviceList, ActiveUsers), while
 * the device ID from DeviceList selects the language. Depending on ACTIONTYPE, rows of the shared
 * PrintList table that belong to the signed-in user get their jobselected flag set or cleared. The
 * user's "selectall" flag in ActiveUsers carries the select-all state from one post to the next.
 * The accessors take Application.Lock while they read or replace a shared table.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Net;
using System.Net.Sockets;
using System.Web.SessionState;
using System.Collections.Generic;


namespace RenreRia
{
    public partial class PrintQueueNext : System.Web.UI.Page, IRequiresSessionState
    {
        /// <summary>
        /// Left empty; the form handling is in PrintQueueNextScreen.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            
        } 

        /// <summary>
        /// The three commands are handled by separate if blocks, and any other ACTIONTYPE writes
        /// nothing. Every failure is swallowed, so the reply is then empty. For example, if the
        /// device does not answer SNMP, the MAC is null and GetDeviceList returns an empty list.
        /// deviceDetails[1] then throws, and the outer catch ends the request.
        /// </summary>
        public void PrintQueueNextScreen()
        {
            try
            {
                string ServerName = Request.ServerVariables["SERVER_NAME"];
                string IPAddress = Request.UserHostAddress;
                // The MAC comes back as spaced hex, the same form under which DeviceList and
                // ActiveUsers entries are keyed.
                string MacAddress = InfoCollecter.GetDeviceMac(IPAddress);
                List<string> deviceDetails = GetDeviceList(MacAddress);
                // Element 1 of the device entry is the device ID, which picks the language and is
                // passed to ContentBuilder.
                string deviceID = deviceDetails[1];
                string printjobs = Request.Form["PRINTJOBS"];
                string cmd = Request.Form["ACTIONTYPE"];
                string SelectAll = Request.Form["SELECTALL"];
                DataTable printList;
                string CurrPageNo = Request.Form["PAGENO"];
                string TotalPages = Request.Form["PAGES"];
                // PAGENO and PAGES must be integer strings. A missing or non-numeric value throws
                // here, and nothing is written.
                int pageNo = int.Parse(CurrPageNo);
                int pageCount = int.Parse(TotalPages);
                bool newPageLoaded = false;
                // The entry holds at least userid, displayname and selectall. A device with no
                // entry gets an empty dictionary, and the userid lookup below then throws
                // KeyNotFoundException.
                Dictionary<string, string> activeUser = GetActiveUsers(MacAddress);
                string LanguageName = GetLangByID(deviceID);
                Dictionary<string, string> LangStrings = GetLangString(LanguageName);
                string uname = activeUser["userid"];
                // Trim strips any number of leading or trailing braces, so "{ab12}" becomes
                // "ab12", the form matched against the userid column of PrintList.
                char[] trims = { '{', '}' };
                string trimUserID = uname.Trim(trims);
                var response = "";
                if (cmd == "NEXT")
                {
                    try
                    {
                        response = "";
                        // The flag is "true" only after a SELECTALL post. SELECTALL is compared
                        // with "FALSE" in upper case, and a missing field throws, which the inner
                        // catch swallows.
                        if (activeUser["selectall"].Equals("true"))
                        {
                            if (SelectAll.Equals("FALSE"))
                            {
                                // Leaving select-all clears every job of this user before the
                                // posted IDs are marked, so only the jobs now posted stay
                                // selected.
                                Application.Lock();
                                printList = (DataTable)Application["PrintList"];
                                foreach (DataRow dr in printList.Select("userid = '" + trimUserID + "' ", "jobkeyno asc"))
                                {
                                    dr["jobselected"] = false;
                                }
                                Application["PrintList"] = printList;
                                Application.UnLock();
                                activeUser["selectall"] = "false";
                                // activeUser is the dictionary stored in ActiveUsers, so the flag
                                // changes there at once; this call re-files it under the MAC.
                                AddToActiveUsers(MacAddress, activeUser);
                                ParsePrintJobs(printjobs, trimUserID);
                            }
                            else
                            {
                                // Select-all stays on: all of the user's rows are marked again,
                                // and newPageLoaded tells ContentBuilder the page came from that
                                // path.
                                newPageLoaded = true;
                                ParseSelectAllJobs(printjobs, trimUserID, CurrPageNo);
                            }
                        }
                        else
                        {
                            // Posted IDs are only added. Rows selected by earlier posts stay
                            // selected because nothing clears them on this path.
                            ParsePrintJobs(printjobs, trimUserID);
                        }
                        Application.Lock();
                        // The table is read after the parse so that the page shows the flags just
                        // set.
                        printList = (DataTable)Application["PrintList"];
                        Application.UnLock();
                        response = ContentBuilder.CreatePrintJobNextForm(pageNo, pageCount, deviceID, trimUserID, activeUser["displayname"], newPageLoaded, LangStrings, printList);
                        Response.Write(response);
                    }
                    catch (Exception printExp)
                    {
                    }
                }
                if (cmd == "SELECTALL")
                {
                    try
                    {
                        // The flag is set before the rows are marked, so a later NEXT post knows
                        // select-all is active.
                        if (activeUser["selectall"].Equals("false"))
                        {
                            activeUser["selectall"] = "true";
                            AddToActiveUsers(MacAddress, activeUser);
                        }
                        Application.Lock();
                        printList = (DataTable)Application["PrintList"];
                        foreach (DataRow dr in printList.Select("userid = '" + trimUserID + "' ", "jobkeyno asc"))
                        {
                            dr["jobselected"] = true;
                        }
                        // AcceptChanges commits the edited rows to Unchanged state. Reassigning
                        // the same table object leaves the Application entry pointing at it.
                        printList.AcceptChanges();
                        Application["PrintList"] = printList;
                        Application.UnLock();
                        // true tells ContentBuilder to render the list with everything selected.
                        response = ContentBuilder.CreatePrintJobListRefer(deviceID, trimUserID, activeUser["displayname"], true, LangStrings, printList);
                        Response.Write(response);
                    }
                    catch (Exception selAllExp)
                    {
                    }
                }
                if (cmd == "DESELECTALL")
                {
                    try
                    {
                        // Mirrors SELECTALL: the flag is cleared, every row of the user is
                        // unmarked, and the list is built with false.
                        if (activeUser["selectall"].Equals("true"))
                        {
                            activeUser["selectall"] = "false";
                            AddToActiveUsers(MacAddress, activeUser);
                        }
                        Application.Lock();
                        printList = (DataTable)Application["PrintList"];
                        foreach (DataRow dr in printList.Select("userid = '" + trimUserID + "' ", "jobkeyno asc"))
                        {
                            dr["jobselected"] = false;
                        }
                        printList.AcceptChanges();
                        Application["PrintList"] = printList;
                        Application.UnLock();
                        response = ContentBuilder.CreatePrintJobListRefer(deviceID, trimUserID, activeUser["displayname"], false, LangStrings, printList);
                        Response.Write(response);
                    }
                    catch (Exception desAllExp)
                    {
                    }
                }
            }
            catch (Exception Exp)
            {
            }
        }

        #region -- Accessors --

        /// <summary>
        /// Returns null for an unknown IP. A null key makes ContainsKey throw, and that also ends
        /// in null.
        /// </summary>
        protected string GetMacByIP(string key)
        {
            try
            {
                string value = null;
                Application.Lock();
                Dictionary<string, string> macByIP = (Dictionary<string, string>)Application["MacByIP"];
                Application.UnLock();
                if (macByIP.ContainsKey(key))
                {
                    value = macByIP[key];
                }
                return value;
            }
            catch (Exception Exp)
            {
                return null;
            }
        }

        /// <summary>
        /// Returns the list stored in the table itself, so a caller's edits change the shared
        /// entry. An unknown or null MAC gives a new empty list.
        /// </summary>
        protected List<string> GetDeviceList(string key)
        {
            try
            {
                List<string> device = new List<string>();
                Application.Lock();
                Dictionary<string, List<string>> deviceByMac = (Dictionary<string, List<string>>)Application["DeviceList"];
                Application.UnLock();
                if (deviceByMac.ContainsKey(key))
                {
                    device = deviceByMac[key];
                }
                return device;
            }
            catch (Exception Exp)
            {
                return new List<string>();
            }
        }

        /// <summary>
        /// Unlike most getters, this one holds the lock through the lookup, and finally releases it
        /// on every return path. The dictionary returned is the shared entry, not a copy.
        /// </summary>
        protected Dictionary<string, string> GetActiveUsers(string key)
        {
            try
            {
                Dictionary<string, string> value = new Dictionary<string, string>();
                Application.Lock();
                Dictionary<string, Dictionary<string, string>> activeUsers = (Dictionary<string, Dictionary<string, string>>)Application["ActiveUsers"];
                if (activeUsers.ContainsKey(key))
                {
                    value = activeUsers[key];
                }
                return value;
            }
            catch (Exception Exp)
            {
                return null;
            }
            finally
            {
                Application.UnLock();
            }
        }

        /// <summary>
        /// An unknown key leaves the table as it was.
        /// </summary>
        protected void RemoveActiveUsers(string key)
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
            catch (Exception Exp)
            {
            }
            finally
            {
                Application.UnLock();
            }
        }

        /// <summary>
        /// Inserts or replaces: an existing key is removed and added again with the new language,
        /// so each device keeps exactly one entry.
        /// </summary>
        protected void AddToLangByID(string key, string data)
        {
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
            catch (Exception Exp)
            {
            }
            finally
            {
                Application.UnLock();
            }
        }

        /// <summary>
        /// Null when the device has no language. GetLangString(null) then throws inside, returns
        /// null, and ContentBuilder receives null strings.
        /// </summary>
        protected string GetLangByID(string key)
        {
            try
            {
                string value = null;
                Application.Lock();
                Dictionary<string, string> langByID = (Dictionary<string, string>)Application["LangByID"];
                Application.UnLock();
                if (langByID.ContainsKey(key))
                {
                    value = langByID[key];
                }
                return value;
            }
            catch (Exception Exp)
            {
                return null;
            }
        }

        /// <summary>
        /// An unknown language gives an empty dictionary; a null key or a missing table gives null.
        /// </summary>
        protected Dictionary<string, string> GetLangString(string key)
        {
            try
            {
                Dictionary<string, string> value = new Dictionary<string, string>();
                Application.Lock();
                Dictionary<string, Dictionary<string, string>> langStrings = (Dictionary<string, Dictionary<string, string>>)Application["LangStrings"];
                Application.UnLock();
                if (langStrings.ContainsKey(key))
                {
                    value = langStrings[key];
                }
                return value;
            }
            catch (Exception Exp)
            {
                return null;
            }
        }

        /// <summary>
        /// An unknown device ID gives an empty list; an error gives null.
        /// </summary>
        protected List<string> GetCapabilities(string key)
        {
            try
            {
                List<string> deviceCaps = new List<string>();
                Application.Lock();
                Dictionary<string, List<string>> deviceCapByID = (Dictionary<string, List<string>>)Application["DeviceCapabilities"];
                Application.UnLock();
                if (deviceCapByID.ContainsKey(key))
                {
                    deviceCaps = deviceCapByID[key];
                }
                return deviceCaps;
            }
            catch (Exception Exp)
            {
                return null;
            }
        }

        /// <summary>
        /// Inserts or replaces the whole entry for the MAC, so fields not in data are lost.
        /// </summary>
        protected void AddToActiveUsers(string key, Dictionary<string, string> data)
        {
            Application.Lock();
            try
            {
                Dictionary<string, Dictionary<string, string>> activeUsers = (Dictionary<string, Dictionary<string, string>>)Application["ActiveUsers"];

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
            catch (Exception Exp)
            {
            }
            finally
            {
                Application.UnLock();
            }
        }
        #endregion

        /// <summary>
        /// Marks every row whose userid matches, whatever job IDs or page number were posted.
        /// </summary>
        protected void ParseSelectAllJobs(string printjobs, string trimUserID, string pageNo)
        {
            try
            {
                Application.Lock();
                DataTable printList = (DataTable)Application["PrintList"];
                foreach (DataRow dr in printList.Select("userid = '" + trimUserID + "'"))
                {
                    dr["jobselected"] = true;
                }
                printList.AcceptChanges();
                Application["PrintList"] = printList;
                Application.UnLock();
            }
            catch (Exception Exp)
            {
            }
        }

        /// <summary>
        /// printjobs is a semicolon-separated list of job IDs. For "a;b;c", the first ';' at 1
        /// gives Substring(0,1) = "a". The next ';' at 3 gives Substring(2,1) = "b", and the tail
        /// after the last separator gives "c".
        /// </summary>
        protected void ParsePrintJobs(string printjobs, string trimUserID)
        {
            try
            {
                DataTable printList;
                string jobID;
                // Without a separator the whole string is one ID. A null printjobs throws here,
                // and nothing is marked.
                if (printjobs.IndexOf(';') != -1)
                {
                    int pos = 0, nextpos = 0;
                    while ((pos = printjobs.IndexOf(';', pos)) != -1)
                    {
                        if (nextpos == 0)
                        {
                            jobID = printjobs.Substring(nextpos, pos - nextpos);
                        }
                        else
                        {
                            jobID = printjobs.Substring(nextpos + 1, pos - (nextpos + 1));
                        }
                        Application.Lock();
                        printList = (DataTable)Application["PrintList"];
                        // Single quotes are doubled so the ID stays one string literal in the
                        // filter. Only the first matching row is marked.
                        DataRow[] dr = printList.Select("userid = '" + trimUserID + "' AND jobid = '" + jobID.Replace("'", "''") + "'");
                        if (dr.Length > 0)
                        {
                            dr[0]["jobselected"] = true;
                        }
                        Application["PrintList"] = printList;
                        Application.UnLock();
                        // nextpos remembers the last ';' so the next ID starts after it, and pos++
                        // moves the search past that separator.
                        nextpos = pos;
                        pos++;
                    }
                    // Handles the text after the last ';', which the loop never reaches because no
                    // separator follows it.
                    jobID = printjobs.Substring(nextpos + 1);
                    Application.Lock();
                    printList = (DataTable)Application["PrintList"];
                    DataRow[] dr1 = printList.Select("userid = '" + trimUserID + "' AND jobid = '" + jobID.Replace("'", "''") + "'");
                    if (dr1.Length > 0)
                    {
                        dr1[0]["jobselected"] = true;
                    }
                    Application["PrintList"] = printList;
                    Application.UnLock();
                }
                else
                {
                    // A single ID goes through the same filter and marks the first matching row of
                    // this user.
                    jobID = printjobs;
                    Application.Lock();
                    printList = (DataTable)Application["PrintList"];
                    DataRow[] dr2 = printList.Select("userid = '" + trimUserID + "' AND jobid = '" + jobID.Replace("'", "''") + "'");
                    if (dr2.Length > 0)
                    {
                        dr2[0]["jobselected"] = true;
                    }
                    Application["PrintList"] = printList;
                    Application.UnLock();
                }
            }
            catch (Exception Exp)
            {
            }
        }
    }
}
