/*
 * Serves a device panel's posted print-queue action and answers it with a progress dialog.
 * ResultScreen resolves the device's MAC, language strings, device list and active-user record
 * through helpers that read dictionaries kept in Application state. Then, for PRINTKEEP,
 * PRINTDELETE or DELETE, it updates the shared "PrintList" DataTable and hands a release job list
 * built by ContentBuilder, plus the third field of the device entry, to WebRequestHandler. The
 * queue and every lookup table are shared across requests, so each access is wrapped in
 * Application.Lock and UnLock. Within an action the order matters: the user's jobselected flags
 * are cleared, the posted jobs are marked, the list is built and sent, and only then are selected
 * rows deleted. Helpers catch their own exceptions and return null or an empty value, while
 * failures in ResultScreen become an error dialog.
 */
namespace RenreRia
{
	using System;
	using System.Data;
	using System.Collections;
	using System.Collections.Generic;
	using System.Web;
	using System.Web.SessionState;
	using System.Web.Security;
	using System.Web.UI;
	using System.Web.UI.WebControls;
	using System.Web.UI.WebControls.WebParts;
	using System.Web.UI.HtmlControls;
	using System.Xml.Serialization;
	
	/// <summary>
	/// Page_Load is empty, so all request handling lives in the public ResultScreen method.
	/// </summary>
	public class Result : System.Web.UI.Page, System.Web.SessionState.IRequiresSessionState
	{
		protected void Page_Load(object sender, System.EventArgs e)
		{
				
		}
                   
		/// <summary>
		/// Each of the three branches ends by writing one dialog, and an ACTIONTYPE matching none
		/// of them writes nothing besides the Connection header. Any exception thrown here is
		/// turned into the error dialog in the catch block, including those caused by lookups that
		/// came back null or empty.
		/// </summary>
		public void ResultScreen()
		{
			try {
				
				// The branch tests use ==, so the value must match "PRINTKEEP", "PRINTDELETE" or
				// "DELETE" exactly, including case.
				string actiontype = Request.Form["ACTIONTYPE"];
				
				// Get server Ip
				string serverAdd = Request.ServerVariables["SERVER_NAME"];
				
				// Devicelist owner print and delete all flag
				string selectAll = Request.Form["SELECTALL"];
				
				// If the device ID is not in MacByID, mac becomes null. GetDeviceList then returns
				// an empty list and GetActiveUsers returns null, so reading dict["userid"] throws
				// and control lands in the catch block.
				string mac = "";
				
				string deviceID = Request.Form["DEVICEID"];
				
				// get device mac
				mac = GetMacByID(deviceID);
				
				// printlist is filled from Application inside each branch before use. The language
				// lookups that follow give null for an unknown device, or an empty dictionary for
				// an unknown language, so a later dictLangStrings[...] read would throw into the
				// catch block.
				DataTable printlist;
				
				// Get devices lanauge from device id
				string devlang = GetLangByID(deviceID);
				
				// Get devices language strings from device language ID.
				Dictionary<string,string> dictLangStrings = GetLangString(devlang);
				
				// Printjobs
				string printjobs = Request.Form["PRINTJOBS"];
				
				// deviceList is indexed at [2] when the job list is sent, so a device entry needs
				// at least three elements. Anything shorter, including the empty list returned for
				// an unknown MAC, throws ArgumentOutOfRangeException into the catch block.
				List<String> deviceList = GetDeviceList(mac);
				
				
				// dict is the record object stored under this MAC, not a copy. Its "userid" and
				// "selectall" entries steer the branches below, and changes to it are stored back
				// through AddToActiveUsers.
				Dictionary<string, string> dict = GetActiveUsers(mac);
				
				
				
				// get usersid
				string userid  = dict["userid"];
				
				
				// trim userid
				char[] trim = new char[2]{'{','}' };
				// Strips only leading and trailing braces, e.g. "{ab12}" becomes "ab12"; PrintList
				// rows are filtered on this trimmed value.
				String trimUserID = userid.Trim(trim);
				
				
				// Get pageno for each result screen
				string pageno = Request.Form["PAGENO"];
				int intpageno;
				if (!string.IsNullOrEmpty(pageno))
				{
					// Int32.Parse throws FormatException or OverflowException for a non-numeric or
					// out-of-range PAGENO, which sends the request to the error dialog.
					intpageno = Int32.Parse(pageno);
				}
				
				 // PRINTKEEP selects the posted jobs and sends the release list, but keeps the
				 // rows in PrintList afterwards.
				 if (actiontype == "PRINTKEEP") {
                            
                            // Every jobselected flag for this user is cleared first, so only the
                            // jobs named in this request end up selected, not ones left over from
                            // an earlier request.
                            Application.Lock();
							
							DataTable printList = (System.Data.DataTable)Application["PrintList"];
							
							// printListRows is captured before any job is reselected; its length,
							// the user's row count, is compared with the number of posted jobs
							// below.
							DataRow[] printListRows = printList.Select("userid = '" + trimUserID + "'");
							
							// set jobselected column to false
							for (int j = 0; j <printListRows.Length; j++) {
								printListRows[j]["jobselected"] = false;
							}
							
							// AcceptChanges commits the edited rows so their RowState returns to
							// Unchanged.
							printList.AcceptChanges();
							
							Application["PrintList"] = printList;
							
							Application.UnLock();
							
							// An empty or missing PRINTJOBS skips sending and shows the
							// no-document dialog instead.
							if (! string.IsNullOrEmpty(printjobs)) {
								
								// A "selectall" of "true" in the active-user record means
								// select-all is in effect, and a posted SELECTALL of "FALSE"
								// cancels it. A missing SELECTALL field leaves selectAll null, so
								// Equals throws into the catch block.
								if (dict["selectall"].Equals("true")) {
									
									if (selectAll.Equals("FALSE")) {
										Application.Lock();
										printlist = (System.Data.DataTable)Application["PrintList"];
										foreach (DataRow row in printlist.Select("userid = '" + trimUserID + "' ", "jobkeyno asc")) {
											row["jobselected"] = false;
										}
										printlist.AcceptChanges();
										Application["PrintList"] = printlist;
										Application.UnLock();
	
										// Writing "false" before AddToActiveUsers stores the
										// record, so the next request no longer treats this user
										// as in select-all mode.
										dict["selectall"] = "false";
										AddToActiveUsers(mac, dict);
	
										ParsePrintJobs(printjobs, trimUserID);
									} else {
										// Entries are counted by splitting on ';', so "a;b" gives
										// 2. If the user has 5 rows, 2 < 5 and only a and b are
										// marked; a count equal to or above the row count selects
										// every row of the user.
										string[] val = printjobs.Split(new char[1] {';'});
										if (val.Length < printListRows.Length) {
											ParsePrintJobs(printjobs, trimUserID);
										} else {
											ParseSelectAllJobs(printjobs, trimUserID, pageno);
										}
									}
								} else {
									ParsePrintJobs(printjobs, trimUserID);
								}
								
								
								
								// The lock covers only reading the table reference; the build
								// below uses the same shared DataTable object after UnLock.
								Application.Lock();
								printlist = (System.Data.DataTable)Application["PrintList"];
								Application.UnLock();
		
								string reqStr;
		
								// The release list is built from the whole shared table together
								// with the user, device and action. deviceList[2] is passed as
								// SendResponse's second argument.
								reqStr = ContentBuilder.CreateReleaseJobList(trimUserID, deviceID, actiontype, printlist);
								WebRequestHandler.SendResponse(reqStr, deviceList[2]);
		
								// Capacity 0 only sets the starting size; the dictionary grows as
								// DEVICEID is added.
								Dictionary<string,string> ProgressPars = new Dictionary<string,string>(0);
								
								ProgressPars.Add("DEVICEID", deviceID);
		
								// The dialog points back to PrintQueue.aspx with DEVICEID and
								// shows two language strings joined by a space.
								string ResultInfoStr = ContentBuilder.CreateProgressDialog(serverAdd,
		                                          "PrintQueue.aspx",
		                                          dictLangStrings["45033"] + " " + dictLangStrings["45040"],
		                                          "01",
		                                          ProgressPars);
	
								Response.Write(ResultInfoStr);
							}
							else {
								
								// On the no-job path the dialog also returns to PrintQueue.aspx,
								// carrying only DEVICEID, but joins its two language strings
								// without a space.
								Dictionary<string,string> pars = new Dictionary<string,string>(0);
								
								pars.Add("DEVICEID", deviceID);
								
								//Handle no document selected error in printing
								string ErrInfoStr = ContentBuilder.CreateProgressDialog(Request.ServerVariables["SERVER_NAME"],
			                                          "PrintQueue.aspx",
			                                          dictLangStrings["45055"] + dictLangStrings["45056"],
			                                          "01",
			                                          pars);
	
								Response.Write(ErrInfoStr);
							}

						} // end of Print Keep

                        else if (actiontype == "PRINTDELETE") {
                            
                            		// set jobselect column to false
                                    Application.Lock();
									// PRINTDELETE repeats the PRINTKEEP steps. After sending, it
									// deletes the user's selected rows from PrintList and passes
									// POSTRESULT=TRUE to PrintQueue.aspx.
									DataTable dt = (System.Data.DataTable)Application["PrintList"];
						
									// selectedrows holds the user's rows before reselection; its
									// Length is the row count compared with the posted job count
									// in the select-all case.
									DataRow[] selectedrows = dt.Select("userid = '" + trimUserID + "'");
								
									for (int j = 0; j < selectedrows.Length; j++) {
										selectedrows[j]["jobselected"] = false;
									}
									
									dt.AcceptChanges();
									
								
									Application["PrintList"] = dt;
								
									Application.UnLock();

									if (! string.IsNullOrEmpty(printjobs))
									{
										
										// Select-all is handled as in PRINTKEEP: a posted
										// SELECTALL of "FALSE" resets the flags and stores "false"
										// in the user record before the posted jobs are marked.
										if(dict["selectall"].Equals("true")) {
											
											if(selectAll.Equals("FALSE")) {
						
												Application.Lock();
												printlist = (System.Data.DataTable)Application["PrintList"];
												foreach (DataRow row in printlist.Select("userid = '" + trimUserID + "' ", "jobkeyno asc")) {
													row["jobselected"] = false;
												}
												printlist.AcceptChanges();
												Application["PrintList"] = printlist;
												Application.UnLock();
						
												dict["selectall"] = "false";
												AddToActiveUsers(mac, dict);
												
												ParsePrintJobs(printjobs,trimUserID);
											}
											else {
						
												string[] val = printjobs.Split(new char[1]{';'});
						
												// With 3 posted jobs and 3 user rows, 3 < 3 is
												// false, so every user row is selected rather than
												// only the posted ones.
												if (val.Length < selectedrows.Length){
													ParsePrintJobs(printjobs,trimUserID);							
												}
												else{
													ParseSelectAllJobs(printjobs,trimUserID,pageno);
												}
											}
										} else
											ParsePrintJobs(printjobs,trimUserID);
						
									        Application.Lock();
										printlist = (System.Data.DataTable)Application["PrintList"];
										Application.UnLock();
								
										string reqStr;
								
										// The list is built and sent before the deletion below, so
										// it is produced while the selected rows still exist.
										reqStr = ContentBuilder.CreateReleaseJobList(trimUserID,deviceID,actiontype,printlist);
										WebRequestHandler.SendResponse(reqStr,deviceList[2]);
										
										Application.Lock();
										
										printlist = (System.Data.DataTable)Application["PrintList"];
										
										// Select returns an array, so deleting rows inside the
										// loop does not disturb the enumeration. Delete only marks
										// each row, and AcceptChanges below removes them from the
										// table.
										foreach(DataRow row in printlist.Select("userid = '" + trimUserID + "' AND jobselected = 'true'")) {
											row.Delete();
										}
										
										printlist.AcceptChanges();
										
										Application["PrintList"] = printlist;
										
										Application.UnLock();
								
										Dictionary<string,string> ProgressPars = new Dictionary<string,string>(0);
										
										// POSTRESULT=TRUE is added only on the branches that
										// delete rows; PRINTKEEP sends DEVICEID alone.
										ProgressPars.Add("POSTRESULT", "TRUE");
										ProgressPars.Add("DEVICEID", deviceID);

										string ResultInfoStr = ContentBuilder.CreateProgressDialog(serverAdd,
					                                          "PrintQueue.aspx",
					                                          dictLangStrings["45033"] + " " + dictLangStrings["45040"],
					                                          "01",
					                                          ProgressPars);
			
	
										Response.Write(ResultInfoStr);
										
									}
									else {
										
										Dictionary<string,string> pars = new Dictionary<string,string>(0);
										
										pars.Add("DEVICEID", deviceID);
										string ErrInfoStr = ContentBuilder.CreateProgressDialog(Request.ServerVariables["SERVER_NAME"],
						                                          "PrintQueue.aspx",
						                                          dictLangStrings["45055"] + dictLangStrings["45056"],
						                                          "01",
						                                          pars);
			
										Response.Write(ErrInfoStr);
									}
						} // end of Print Delete
                    
						else if(actiontype == "DELETE") {
                            
						                    // DELETE neither clears flags nor parses PRINTJOBS. It
						                    // acts on whatever rows are already marked jobselected
						                    // for the user, and sends with SendRequest rather than
						                    // SendResponse.
						                    Application.Lock();
									printlist = (System.Data.DataTable)Application["PrintList"];
									Application.UnLock();
						
									string reqStr;
									
									reqStr = ContentBuilder.CreateReleaseJobList(trimUserID,deviceID,actiontype,printlist);
						
									// Delete Request
									WebRequestHandler.SendRequest(reqStr,deviceList[2]);
									
									Application.Lock();
									
									printlist = (System.Data.DataTable)Application["PrintList"];
									
									// Rows are removed in the same two steps as in PRINTDELETE:
									// marked with Delete, then dropped by AcceptChanges.
									foreach(DataRow row in printlist.Select("userid = '" + trimUserID + "' AND jobselected = 'true'")) {
										row.Delete();
									}
									printlist.AcceptChanges();
									Application["PrintList"] = printlist;
									Application.UnLock();
									
									// Display Delete End Message
									
									Dictionary<string,string> ProgressPars = new Dictionary<string,string>(0);
							
									ProgressPars.Add("POSTRESULT", "TRUE");
									ProgressPars.Add("DEVICEID", deviceID);
									string ResultInfoStr = ContentBuilder.CreateProgressDialog(serverAdd,
				                                          "PrintQueue.aspx",
				                                          dictLangStrings["45033"] + " " + dictLangStrings["45040"],
				                                          "01",
				                                          ProgressPars);
	
									Response.Write(ResultInfoStr);
									
						}
                        
						// Reached after any branch, or when none matched, but not when the catch
						// block handles an exception.
						Response.Headers.Add("Connection", "close");
				  }
				
				catch(Exception ex) {
					string error =  ex.Message + Environment.NewLine + ex.Source + Environment.NewLine + ex.StackTrace + Environment.NewLine + ex.TargetSite;

					// Tell the panel, which waits for OK and then quits
					Dictionary<string,string> pars = new Dictionary<string,string>(0);
					// The locals from the try block are out of scope here, so DEVICEID is read
					// from the form again.
					pars.Add("DEVICEID", Request.Form["DEVICEID"]);
					// The error dialog goes to Quit.aspx with "03" instead of PrintQueue.aspx with
					// "01", and shows only ex.Message.
					Response.Write(ContentBuilder.CreateProgressDialog(Request.ServerVariables["SERVER_NAME"], "Quit.aspx", "Error: " + ex.Message, "03", pars));
				}
		}
		
        // Gets the Mac address of device from IP
		protected string GetMacByIP(string key)
		{
			// Returns the MAC stored for key in MacByIP, or null when the key is absent. A null
			// key or a missing dictionary throws inside the try and also yields null. The lock
			// guards only fetching the dictionary reference; ContainsKey and the read run after
			// UnLock.
			try {
				string value = null;

				Application.Lock();

				Dictionary<string,string> dict = (Dictionary<string,string>)Application["MacByIP"];

				Application.UnLock();

				if (dict.ContainsKey(key))
					value = dict[key];

				return value;
			} catch (Exception ex) {

				string error =  ex.Message + Environment.NewLine + ex.Source + Environment.NewLine + ex.StackTrace + Environment.NewLine + ex.TargetSite;

			}

			return null;
		}
		


        // Gets the device details from Mac
		protected List<String> GetDeviceList(string key)
		{
			// Returns the list object held in application state, so a caller that changes it
			// changes the shared entry. An absent key or an exception gives a fresh empty list
			// instead.
			try {

				List<String> vals = new List<String>();

				Application.Lock();

				Dictionary<string,List<String>> dict = (Dictionary<string,List<String>>)Application["DeviceList"];

				Application.UnLock();

				if (dict.ContainsKey(key))
					vals = dict[key];

				return vals;
			} catch (Exception ex) {

				string error =  ex.Message + Environment.NewLine + ex.Source + Environment.NewLine + ex.StackTrace + Environment.NewLine + ex.TargetSite;

			}

			return new List<String>();
		}


        // Gets the Users details from Mac
		protected Dictionary<string,string> GetActiveUsers(string key)
		{

			// Unlike the other getters, this one holds the lock for the whole lookup and releases
			// it in finally on every path. It returns null when the dictionary is empty, the key
			// is absent, or an exception occurs, for example on a null key.
			try {
				
				Dictionary<string,string> vals = null;

				Application.Lock();

				Dictionary<string,Dictionary<string,string>> dict = (Dictionary<string,Dictionary<string,string>>)Application["ActiveUsers"];

				if (dict.Count > 0) {

					if (dict.ContainsKey(key))
						vals = dict[key];

					return vals;
				}

				return null;

			} catch (Exception ex) {

				string error =  ex.Message + Environment.NewLine + ex.Source + Environment.NewLine + ex.StackTrace + Environment.NewLine + ex.TargetSite;

			} finally {

				Application.UnLock();
			}

			return null;
		}


        // Removes Users from the Mac dictionary
		protected void RemoveActiveUsers(string key)
		{
			// The lock is taken before try, so the finally UnLock always pairs with it. Removing
			// an absent key changes nothing, and the same dictionary object is stored back.
			Application.Lock();

			try {

				Dictionary<string,Dictionary<string,string>> dict = (Dictionary<string,Dictionary<string,string>>)Application["ActiveUsers"];

				if (dict.ContainsKey(key)) {
					dict.Remove(key);
				}

				Application["ActiveUsers"] = dict;

			} catch (Exception ex) {

				string error =  ex.Message + Environment.NewLine + ex.Source + Environment.NewLine + ex.StackTrace + Environment.NewLine + ex.TargetSite;

			} finally {

				Application.UnLock();
			}

		}

        // Adds Device Language string to the Language by ID dictionary
		protected void AddToLangByID(string key, string data)
		{
			// An existing key is removed and re-added, so the entry ends up holding the latest
			// data.
			Application.Lock();

			try {

				Dictionary<string,string> dict = (Dictionary<string,string>)Application["LangByID"];

				if (!dict.ContainsKey(key)) {
					dict.Add(key, data);
				}
				else {
					dict.Remove(key);
					dict.Add(key, data);
				}

				Application["LangByID"] = dict;
			} catch (Exception ex) {

				string error =  ex.Message + Environment.NewLine + ex.Source + Environment.NewLine + ex.StackTrace + Environment.NewLine + ex.TargetSite;

			} finally {

				Application.UnLock();
			}
		}

        // Gets Device Language string from the Language by ID dictionary
		protected string GetLangByID(string key)
		{
			// Returns the language stored for a device ID, or null when the ID is absent or null,
			// or the dictionary is missing.
			try {

				string vals = null;

				Application.Lock();

				Dictionary<string,string> dict = (Dictionary<string,string>)Application["LangByID"];

				Application.UnLock();

				if (dict.ContainsKey(key))
					vals = dict[key];

				return vals;
			} catch (Exception ex) {

				string error =  ex.Message + Environment.NewLine + ex.Source + Environment.NewLine + ex.StackTrace + Environment.NewLine + ex.TargetSite;

			}

			return null;
		}



        // Gets Device Language strings from Language string dictionary
		protected Dictionary<string, string> GetLangString(string key)
		{
			// An unknown language gives an empty dictionary, while an exception gives null, such
			// as the null key passed when GetLangByID found nothing. Callers indexing the result
			// then fail with different exceptions in the two cases.
			try {

				Dictionary<string,string> vals = new Dictionary<string,string>();

				Application.Lock();

				Dictionary<string,Dictionary<string,string>> dict = (Dictionary<string,Dictionary<string,string>>)Application["LangStrings"];

				Application.UnLock();

				if (dict.ContainsKey(key))
					vals = dict[key];

				return vals;
			} catch (Exception ex) {

				string error =  ex.Message + Environment.NewLine + ex.Source + Environment.NewLine + ex.StackTrace + Environment.NewLine + ex.TargetSite;

			}

			return null;
		}


        // Gets the device capabilities from Mac id
		protected List<String> GetCapabilities(string key)
		{
			// Follows the pattern of GetDeviceList, except that an exception returns null rather
			// than an empty list.
			try {

				List<String> vals = new List<String>();

				Application.Lock();

				Dictionary<string,List<String>> dict = (Dictionary<string,List<String>>)Application["DeviceCapabilities"];

				Application.UnLock();

				if (dict.ContainsKey(key))
					vals = dict[key];

				return vals;
			} catch (Exception ex) {

				string error =  ex.Message + Environment.NewLine + ex.Source + Environment.NewLine + ex.StackTrace + Environment.NewLine + ex.TargetSite;

			}

			return null;
		}


        // Adds User details to the Active Users dictionary
		protected void AddToActiveUsers(string key, Dictionary<string,string> data)
		{

			// Replaces any existing record for key with data under the lock. ResultScreen passes
			// back the record it read earlier, after setting its "selectall" entry.
			Application.Lock();

			try {

				Dictionary<string,Dictionary<string,string>> dict = (Dictionary<string,Dictionary<string,string>>)Application["ActiveUsers"];

				if (!dict.ContainsKey(key)) {
					dict.Add(key, data);
				}
				else {
					dict.Remove(key);
					dict.Add(key, data);
				}

				Application["ActiveUsers"] = dict;
			} catch (Exception ex) {

				string error =  ex.Message + Environment.NewLine + ex.Source + Environment.NewLine + ex.StackTrace + Environment.NewLine + ex.TargetSite;

			} finally {

				Application.UnLock();
			}

		}


        // Gets the Mac id from Device ID
        protected string GetMacByID(string key)
		{
			// Returns the MAC stored for a device ID, or null when it is absent or the lookup
			// throws. ResultScreen uses this MAC as the key for the device list and user record.
			try {

				string vals = null;

				Application.Lock();

				Dictionary<string,string> dict = (Dictionary<string,string>)Application["MacByID"];

				Application.UnLock();

				if (dict.ContainsKey(key))
					vals = dict[key];

				return vals;
			} catch (Exception ex) {

				string error =  ex.Message + Environment.NewLine + ex.Source + Environment.NewLine + ex.StackTrace + Environment.NewLine + ex.TargetSite;

			}

			return null;
		}


        // Parses the print jobs and stores them in the Print Queue
        protected void ParsePrintJobs(string printjobs, string trimUserID)
		{
			// Marks jobselected on the user's row for each ID in printjobs, a ';'-separated list.
			// For "a; b;c", the first ';' at 1 gives Substring(0,1) "a". The next at 4 gives
			// Substring(2,2), trimmed to "b". The text after the last ';', Substring(5), gives
			// "c".
			try {

				DataTable printlist;
				string jobid;
				int pos ,nextpos;

				if (printjobs.IndexOf(';') != -1) {
					pos = 0; nextpos = 0;
					while ((pos = printjobs.IndexOf(';', pos)) != -1) {

						// nextpos 0 means no ';' has been consumed yet, so the segment starts at
						// index 0 instead of just past the previous ';'.
						if (nextpos == 0)
							jobid = printjobs.Substring(nextpos, pos - nextpos).Trim();
						else
							jobid = printjobs.Substring(nextpos + 1, pos - ((nextpos + 1))).Trim();

						Application.Lock();

						printlist = (System.Data.DataTable)Application["PrintList"];

						// Doubling single quotes keeps an ID like O'x a valid literal in the
						// filter expression. Only the first matching row is marked, and the lock
						// is taken and released once per job.
						DataRow[] row = printlist.Select("userid = '" + trimUserID + "' AND jobid = '" + jobid.Replace("'", "''") + "'");

						if (row.Length > 0)
							row[0]["jobselected"] = true;

						Application["PrintList"] = printlist;

						Application.UnLock();

						nextpos = pos;
						pos++;
					}

					// The segment after the last ';' has no terminator, so it is handled after the
					// loop.
					jobid = printjobs.Substring(nextpos + 1).Trim();

					Application.Lock();

					printlist = (System.Data.DataTable)Application["PrintList"];

					DataRow[] row2 = printlist.Select("userid = '" + trimUserID + "' AND jobid = '" + jobid.Replace("'", "''") + "'");

					if (row2.Length > 0)
						row2[0]["jobselected"] = true;

					Application["PrintList"] = printlist;

					Application.UnLock();
				}
				else {
					// With no ';', the whole trimmed string is one job ID.
					jobid = printjobs.Trim();

					Application.Lock();

					printlist = (System.Data.DataTable)Application["PrintList"];

					DataRow[] row3 = printlist.Select("userid = '" + trimUserID + "' AND jobid = '" + jobid.Replace("'", "''") + "'");

					if (row3.Length > 0)
						row3[0]["jobselected"] = true;

					Application["PrintList"] = printlist;

					Application.UnLock();
				}

			} catch (Exception ex) {

				string error =  ex.Message + Environment.NewLine + ex.Source + Environment.NewLine + ex.StackTrace + Environment.NewLine + ex.TargetSite;

			}
		}


        // Select all print jobs from the print queue for printing or deleting
        protected void ParseSelectAllJobs(string printjobs, string trimUserID, string pageNo)
		{
			// Marks every PrintList row of the user as selected and commits, so the release covers
			// the user's whole queue whatever jobs were posted.
			try {

				Application.Lock();

				DataTable printlist = (DataTable)Application["PrintList"];

				foreach (DataRow row in printlist.Select("userid = '" + trimUserID + "'")) {
					row["jobselected"] = true;
				}

				printlist.AcceptChanges();

				Application["PrintList"] = printlist;

				Application.UnLock();
			} catch (Exception ex) {

				string error =  ex.Message + Environment.NewLine + ex.Source + Environment.NewLine + ex.StackTrace + Environment.NewLine + ex.TargetSite;

			}
		}



	}
}
