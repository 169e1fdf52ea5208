/*
 * Renders the confirmation step of a device's print queue session. ConfirmationScreen reads the
 * posted action and resolves the device's MAC address, then either logs the user out or marks the
 * chosen print jobs as selected and renders a delete confirmation screen. All shared data lives in
 * ASP.NET application state, keyed by MAC address, device ID or language: the MAC and language
 * lookups, the active-user records, the device list, the localized strings and the PrintList
 * DataTable of jobs. Each helper reads or updates one of these entries between Application.Lock
 * and UnLock. Job selection is held in the boolean jobselected column of PrintList rows filtered
 * by user ID, and the parse methods rewrite that column before the confirmation screen reads the
 * table.
 */
using System;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Xml.Linq;
using System.Collections.Generic;
using System.Data.Linq;
using System.Security.Cryptography;
using System.Threading;

namespace RenreRia
{
    public partial class Confirmation : System.Web.UI.Page
    {
        /// <summary>
        /// Set from the posted form; deviceID is a field so the outer catch in ConfirmationScreen
        /// can still pass it to the fallback dialog.
        /// </summary>
        string actionType = "";
        string deviceID = "";
        /// <summary>
        /// Starts empty rather than null, so the outer catch can index it even when the failure
        /// came before GetLangString ran; a missing key there throws and is swallowed by the inner
        /// catch.
        /// </summary>
        Dictionary<string, string> langStrings = new Dictionary<string, string>();

        /// <summary>
        /// Does no work; output is produced only when ConfirmationScreen runs.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// This method handles the Confirmation Screen where the select print jobs are confirmed
        /// </summary>
        public void ConfirmationScreen()
        {
            try
            {
                actionType = Request.Form["ACTIONTYPE"];
                string printjobs = Request.Form["PRINTJOBS"];
                string selectAll = Request.Form["SELECTALL"];
                string pageNo = Request.Form["PAGENO"];

                string macAddress = "";
                deviceID = Request.Form["DEVICEID"];
                string userID = "";
                char[] charsToTrim = { '{', '}' };
                string trimUserID = "";

                //find a mac address with IP
                macAddress = GetMacByIP(Request.UserHostAddress);
                // The MAC address is resolved in order of preference: the client IP map, then the
                // device ID map, then InfoCollecter. Each later source is asked only when the
                // earlier one gave null or an empty string.
                if (string.IsNullOrEmpty(macAddress))
                    macAddress = GetMacByID(deviceID);
                if (string.IsNullOrEmpty(macAddress))
                    macAddress = InfoCollecter.GetDeviceMac(Request.UserHostAddress);

                //Get the active users for current mac address
                Dictionary<string, string> activeUsers = GetActiveUsers(macAddress);

                //Get the device information from Device List
                List<string> deviceList = GetDeviceList(macAddress);

                //Get the language from the deviceID
                string lang = GetLangByID(deviceID);

                //Get the langStrings from the language
                langStrings = GetLangString(lang);

                // GetActiveUsers returns null when the MAC has no record, so Count then throws and
                // control goes to the outer catch, which renders the quit dialog. Braces are
                // trimmed for the table filters, e.g. "{ABC}" becomes "ABC", while the logout XML
                // receives the untrimmed userID.
                if (activeUsers.Count > 0)
                {
                    userID = activeUsers["userid"];
                    trimUserID = userID.Trim(charsToTrim);
                }

                if (actionType == "LOGOUT")
                {
                    try
                    {
                        //second objectcontainer value itself is the info about the ipp device
                        string logoutXML = ContentBuilder.CreateLogout(deviceID, userID);
                        // The entry at index 2 of the device's list is the target passed to
                        // SendResponse. A list with fewer than three entries throws here, and the
                        // inner catch skips the rest of the logout.
                        WebRequestHandler.SendResponse(logoutXML, deviceList[2]);

                        // The lock spans the whole read, delete and store of PrintList. Delete
                        // only marks the user's rows, and AcceptChanges removes them from the
                        // table.
                        Application.Lock();
                        DataTable oTable = (DataTable)Application["PrintList"];
                        DataRow[] foundRows;
                        foundRows = oTable.Select("userid = '" + trimUserID + "'");
                        if (foundRows.Length > 0)
                        {
                            for (int i = 0; i < foundRows.Length; i++)
                            {
                                foundRows[i].Delete();
                            }
                        }
                        oTable.AcceptChanges();
                        Application["PrintList"] = oTable;
                        Application.UnLock();

                        // After the record is removed, a later request from this MAC finds no
                        // active user and ends at the quit dialog.
                        RemoveActiveUsers(macAddress);

                        Dictionary<string, string> logoutHidParams = new Dictionary<string, string>(0);
                        logoutHidParams.Add("DEVICEID", deviceID);
                        string theConfirmationOutput = ContentBuilder.CreateProgressDialog(Request.ServerVariables["SERVER_NAME"], "Quit.aspx", langStrings["45031"], "02", logoutHidParams);

                        Response.Write(theConfirmationOutput);
                    }
                    catch (Exception eex)
                    {
                    }
                }

                // LOGOUT and DELETE are separate checks; any other action type writes nothing to
                // the response.
                if (actionType == "DELETE")
                {
                    try
                    {
                        if (!string.IsNullOrEmpty(printjobs))
                        {
                            // The stored selectall flag is compared with lowercase "true", while
                            // the posted SELECTALL value is compared with uppercase "FALSE".
                            if (activeUsers["selectall"].Equals("true"))
                            {
                                // The session was in select-all mode and the form now reports
                                // FALSE. Every job of the user is cleared, the stored flag is
                                // switched off and written back, and then only the posted job IDs
                                // are selected.
                                if (selectAll.Equals("FALSE"))
                                {
                                    Application.Lock();
                                    DataTable oTable = (DataTable)Application["PrintList"];
                                    DataRow[] foundRows = oTable.Select("userid = '" + trimUserID + "' ", "jobkeyno asc");
                                    foreach (var foundRow in foundRows)
                                    {
                                        foundRow["jobselected"] = false;
                                    }
                                    oTable.AcceptChanges();
                                    Application["PrintList"] = oTable;
                                    Application.UnLock();
                                    activeUsers["selectall"] = "false";
                                    AddToActiveUsers(macAddress, activeUsers);
                                    ParsePrintJobs(printjobs, trimUserID);
                                }
                                else
                                    ParseSelectAllJobs(printjobs, trimUserID, pageNo);
                            }
                            else
                                ParsePrintJobs(printjobs, trimUserID);

                            // The table is read after the selection methods have updated
                            // jobselected, so the confirmation screen shows the posted choice.
                            Application.Lock();
                            DataTable ParsedTable = (DataTable)Application["PrintList"];
                            Application.UnLock();

                            string theDeleteConfirmationOutput = ContentBuilder.CreateDeleteConfirmationScreen(deviceID, trimUserID, actionType, langStrings, ParsedTable);

                            Response.Write(theDeleteConfirmationOutput);
                        }
                        else
                        {
                            // No jobs were posted, so a progress dialog built from strings 45055
                            // and 45056 sends the device back to PrintQueue.aspx.
                            Dictionary<string, string> pHidParams = new Dictionary<string, string>(0);
                            pHidParams.Add("DEVICEID", deviceID);
                            string theDialogOutput = ContentBuilder.CreateProgressDialog(Request.ServerVariables["SERVER_NAME"], "PrintQueue.aspx", langStrings["45055"] + " " + langStrings["45056"], "02", pHidParams);

                            Response.Write(theDialogOutput);
                        }
                    }
                    catch (Exception eex)
                    {
                    }
                }
            }
            catch (Exception eex)
            {
                // Any failure not handled inside, including a missing active-user record, ends in
                // the same Quit.aspx dialog the logout path shows.
                try
                {
                    Dictionary<string, string> logoutHidParams = new Dictionary<string, string>(0);
                    logoutHidParams.Add("DEVICEID", deviceID);
                    string theConfirmationOutput = ContentBuilder.CreateProgressDialog(Request.ServerVariables["SERVER_NAME"], "Quit.aspx", langStrings["45031"], "02", logoutHidParams);

                    Response.Write(theConfirmationOutput);
                }
                catch (Exception ex) { }
            }
        }

        /// <summary>
        /// Returns null both when the IP is not in the map and when the lookup throws, for example
        /// because MacByIP was never stored. The caller treats both cases as a signal to try the
        /// next source.
        /// </summary>
        protected string GetMacByIP(string key)
        {
            try
            {
                string tmpStr = null;

                Application.Lock();
                Dictionary<string, string> tmpHash = (Dictionary<string, string>)Application["MacByIP"];
                Application.UnLock();

                if (tmpHash.ContainsKey(key))
                    tmpStr = tmpHash[key];

                return tmpStr;
            }
            catch (Exception eex)
            {
                return null;
            }
        }

        /// <summary>
        /// Same pattern as GetMacByIP, keyed by device ID in the MacByID map.
        /// </summary>
        protected string GetMacByID(string key)
        {
            try
            {
                string tmpStr = null;

                Application.Lock();
                Dictionary<string, string> tmpHash = (Dictionary<string, string>)Application["MacByID"];
                Application.UnLock();

                if (tmpHash.ContainsKey(key))
                    tmpStr = tmpHash[key];

                return tmpStr;
            }
            catch (Exception eex)
            {
                return null;
            }
        }

        /// <summary>
        /// Unlike the other getters, this one holds the lock until finally, which releases it on
        /// both the return path and the exception path. The inner dictionary returned is the stored
        /// object itself, so the caller's edits change application state directly.
        /// </summary>
        protected Dictionary<string, string> GetActiveUsers(string key)
        {
            try
            {
                Dictionary<string, string> tmpHash = null;

                Application.Lock();
                Dictionary<string, Dictionary<string, string>> tmpDict = (Dictionary<string, Dictionary<string, string>>)Application["ActiveUsers"];

                if (tmpDict.ContainsKey(key))
                    tmpHash = tmpDict[key];

                return tmpHash;
            }
            catch (Exception eex)
            {
                return null;
            }
            finally
            {
                Application.UnLock();
            }
        }

        /// <summary>
        /// Returns the device's list for the MAC, or null when the MAC is absent or the read fails.
        /// </summary>
        protected List<string> GetDeviceList(string key)
        {
            try
            {
                List<string> tmp = null;

                Application.Lock();
                Dictionary<string, List<string>> tmpDict = (Dictionary<string, List<string>>)Application["DeviceList"];
                Application.UnLock();

                if (tmpDict.ContainsKey(key))
                    tmp = tmpDict[key];

                return tmp;
            }
            catch (Exception eex)
            {
                return null;
            }
        }

        /// <summary>
        /// The ContainsKey check skips an absent key. Errors are swallowed, and finally still
        /// releases the lock.
        /// </summary>
        protected void RemoveActiveUsers(string key)
        {
            Application.Lock();
            try
            {
                Dictionary<string, Dictionary<string, string>> tmpDict = (Dictionary<string, Dictionary<string, string>>)Application["ActiveUsers"];
                if (tmpDict.ContainsKey(key))
                    tmpDict.Remove(key);

                Application["ActiveUsers"] = tmpDict;
            }
            catch (Exception eex)
            {
            }
            finally
            {
                Application.UnLock();
            }
        }

        /// <summary>
        /// An unknown language yields an empty dictionary, so lookups such as langStrings["45031"]
        /// then throw KeyNotFoundException inside the caller's try. Null comes back only when
        /// LangStrings itself cannot be read.
        /// </summary>
        protected Dictionary<string, string> GetLangString(string key)
        {
            try
            {
                Dictionary<string, string> tmpHash = new Dictionary<string, string>();

                Application.Lock();
                Dictionary<string, Dictionary<string, string>> tmpDict = (Dictionary<string, Dictionary<string, string>>)Application["LangStrings"];
                Application.UnLock();

                if (tmpDict.ContainsKey(key))
                    tmpHash = tmpDict[key];

                return tmpHash;
            }
            catch (Exception eex)
            {
                return null;
            }
        }

        /// <summary>
        /// Maps a device ID to the language key that GetLangString uses; returns null when the ID
        /// is unknown or the read fails.
        /// </summary>
        protected string GetLangByID(string key)
        {
            try
            {
                string tmpStr = null;

                Application.Lock();
                Dictionary<string, string> tmpHash = (Dictionary<string, string>)Application["LangByID"];
                Application.UnLock();

                if (tmpHash.ContainsKey(key))
                    tmpStr = tmpHash[key];

                return tmpStr;
            }
            catch (Exception eex)
            {
                return null;
            }
        }

        /// <summary>
        /// Inserts or replaces the record for a MAC. Replacement is done as Remove then Add, so the
        /// stored value is always the dictionary passed in.
        /// </summary>
        protected void AddToActiveUsers(string key, Dictionary<string, string> data)
        {
            Application.Lock();
            try
            {
                Dictionary<string, Dictionary<string, string>> tmpDict = (Dictionary<string, Dictionary<string, string>>)Application["ActiveUsers"];

                if (!tmpDict.ContainsKey(key))
                    tmpDict.Add(key, data);
                else
                {
                    tmpDict.Remove(key);
                    tmpDict.Add(key, data);
                }

                Application["ActiveUsers"] = tmpDict;
            }
            catch (Exception eex)
            {
            }
            finally
            {
                Application.UnLock();
            }
        }

        /// <summary>
        /// Marks every PrintList row of the user as selected, whatever job IDs were posted.
        /// </summary>
        protected void ParseSelectAllJobs(string printjobs, string trimUserID, string pageNo)
        {
            try
            {
                Application.Lock();
                DataTable oTable = (DataTable)Application["PrintList"];
                DataRow[] foundRows = oTable.Select("userid = '" + trimUserID + "'");
                foreach (var foundRow in foundRows)
                {
                    foundRow["jobselected"] = true;
                }
                oTable.AcceptChanges();
                Application["PrintList"] = oTable;
                Application.UnLock();
            }
            catch (Exception eex)
            {
            }
        }

        /// <summary>
        /// First clears jobselected on all of the user's rows, then sets it on the first row
        /// matching each ';'-separated job ID, so the final state follows the posted list.
        /// </summary>
        protected void ParsePrintJobs(string printjobs, string trimUserID)
        {
            try
            {
                Application.Lock();

                DataTable tmpTable = (DataTable)Application["PrintList"];
                DataRow[] foundUnSelectedRows = tmpTable.Select("userid = '" + trimUserID + "'");
                foreach (var foundUnSelectedRow in foundUnSelectedRows)
                {
                    foundUnSelectedRow["jobselected"] = false;
                }
                tmpTable.AcceptChanges();
                Application["PrintList"] = tmpTable;

                Application.UnLock();

                string jobId = null;

                // k holds the index of the previous ';' (0 before the first), so the first token
                // starts at 0 and later ones at k + 1. For "12;34;56", j=2 gives "12", j=5 gives
                // "34", and after the loop Substring(6) gives "56".
                if (printjobs.IndexOf(';') != -1)
                {
                    int j = 0, k = 0;
                    while ((j = printjobs.IndexOf(';', j)) != -1)
                    {
                        if (k == 0)
                        {
                            jobId = printjobs.Substring(k, j - k).Trim();
                        }
                        else
                        {
                            jobId = printjobs.Substring(k + 1, j - (k + 1)).Trim();
                        }

                        Application.Lock();
                        tmpTable = (DataTable)Application["PrintList"];
                        // Each job ID is escaped for the quoted filter literal, and only the first
                        // matching row is marked.
                        DataRow[] foundSelectedRows = tmpTable.Select("userid = '" + trimUserID + "' AND jobid = '" + EscapeFilterValue(jobId) + "'");
                        if (foundSelectedRows.Length > 0)
                            foundSelectedRows[0]["jobselected"] = true;
                        Application["PrintList"] = tmpTable;
                        Application.UnLock();

                        // j++ moves past the ';' just found, so the next IndexOf starts after it
                        // instead of finding the same index again.
                        k = j;
                        j++;
                    }
                    // The text after the last ';' is the final ID; the loop never reaches it
                    // because no ';' follows it. A trailing ';' makes this an empty ID.
                    jobId = printjobs.Substring(k + 1).Trim();
                    Application.Lock();
                    tmpTable = (DataTable)Application["PrintList"];
                    DataRow[] foundSelectedRows1 = tmpTable.Select("userid = '" + trimUserID + "' AND jobid = '" + EscapeFilterValue(jobId) + "'");
                    if (foundSelectedRows1.Length > 0)
                        foundSelectedRows1[0]["jobselected"] = true;
                    Application["PrintList"] = tmpTable;
                    Application.UnLock();
                }
                else
                {
                    // A single ID with no ';' is trimmed and matched the same way.
                    jobId = printjobs.Trim();
                    Application.Lock();
                    tmpTable = (DataTable)Application["PrintList"];
                    DataRow[] foundSelectedRows2 = tmpTable.Select("userid = '" + trimUserID + "' AND jobid = '" + EscapeFilterValue(jobId) + "'");
                    if (foundSelectedRows2.Length > 0)
                        foundSelectedRows2[0]["jobselected"] = true;
                    Application["PrintList"] = tmpTable;
                    Application.UnLock();
                }
            }
            catch (Exception eex)
            {
            }

        }

        //Escapes a value for use inside a quoted DataTable filter literal
        private static string EscapeFilterValue(string value)
        {
            // null passes through unchanged; otherwise each ' is doubled, so a'b becomes a''b
            // inside the quoted literal.
            if (value == null)
                return value;
            return value.Replace("'", "''");
        }

    }
}
