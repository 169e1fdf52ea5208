/*
 * Shows the jobs a user picked for deletion and carries out the confirmed action. On first load it
 * fetches the user's job list from the device's web service and keeps only the jobs whose IDs are
 * in Session["SelectedJobs"], with a page size of 7. On postback a posted "action" field chooses
 * Delete or Logout. Delete stores the posted selection in Session["DeleteSelectedJobs"], sends a
 * release request with "Delete", resets the paging and selection session keys, and redirects to
 * the print release screen. The device is found by mapping the caller's IP address to a MAC
 * address in ApplicationSettings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Messaging;

namespace PrintRelease_DradeVio
{
    public partial class DeleteConfirmation : System.Web.UI.Page
    {
        protected DeviceInformation deviceInfo = new DeviceInformation();
        protected String provider = "";
        protected String fullName;
        protected List<ApplicationSettings.JOB_INFO> jobList;
        protected int currentPage, totalPages, totalElements, pageSize, listSize;
        /// <summary>
        /// The device key for this request, resolved from the caller's IP address in Page_Load and
        /// reused by Logout.
        /// </summary>
        private String MacAddress;

        protected void Page_Load(object sender, EventArgs e)
        {
            try
            {
                jobList = new List<ApplicationSettings.JOB_INFO>();
                // On a miss MacAddress stays null, so the Devices lookup below throws and the
                // outer catch leaves the page with an empty job list.
                ApplicationSettings.DeviceIPs.TryGetValue(Request.UserHostAddress, out MacAddress);
                int startPosition = 0;
                int maxElements = 0;
                String userID = "";
                String deviceID = "";
                String webService = "";

                // MaxElements, UserID and DeviceID must all be in the query string; a missing one
                // throws and ends the load with nothing to show.
                maxElements = int.Parse(Request.QueryString["MaxElements"].ToString());
                userID = Request.QueryString["UserID"].ToString();
                deviceID = Request.QueryString["DeviceID"].ToString();
                webService = ApplicationSettings.Devices[MacAddress].WebServiceURL;

                provider = Application["WebService"].ToString();
                if (!IsPostBack)
                {
                    System.Collections.ArrayList jobs = (System.Collections.ArrayList)Session["SelectedJobs"];
                    // The request starts at position 0 and asks for up to maxElements jobs, so
                    // selected jobs beyond that count are not matched.
                    String xml = XMLCreator.GetJobList(deviceID, userID, startPosition, maxElements, maxElements);
                    String response = WebRequestHandler.SendRequest(xml, webService);

                    List<ApplicationSettings.JOB_INFO> serverJobs = new List<ApplicationSettings.JOB_INFO>();
                    serverJobs = XMLParser.GetJobListResult(response, out maxElements);

                    // Output follows the session's selection order and IDs compare
                    // case-insensitively. For example, selection ["a1","B2"] against server jobs
                    // [B2, C3, A1] yields [A1, B2].
                    for (int i = 0; i < jobs.Count; i++)
                    {
                        for (int j = 0; j < serverJobs.Count; j++)
                        {
                            if (jobs[i].ToString().Equals(serverJobs[j].JobId, StringComparison.InvariantCultureIgnoreCase))
                            {
                                jobList.Add(serverJobs[j]);
                            }
                        }
                    }
                    // totalElements counts only the matched jobs, not every job on the server.
                    totalElements = jobList.Count;
                    pageSize = 7;
                }
                else
                {
                    try
                    {
                        String action = Request.Form["action"];

                        if (!String.IsNullOrEmpty(action))
                        {
                            if (action.Equals("Delete", StringComparison.InvariantCultureIgnoreCase))
                            {
                                // This must run first because the release request reads the
                                // Session["DeleteSelectedJobs"] value it writes.
                                StoreSelectJobs();

                                String xml = XMLCreator.ReleaseJobList(deviceID, "Delete", (System.Collections.ArrayList)Session["DeleteSelectedJobs"], false);
                                WebRequestHandler.SendRequest(xml, webService);

                                // The selection and paging keys are cleared before leaving so the
                                // next screen does not see the deleted jobs as still selected.
                                SessionsToDefault();
                                Response.Redirect("PrintReleaseScreen.aspx");
                            }
                            else if (action.Equals("Logout", StringComparison.InvariantCultureIgnoreCase))
                            {
                                Logout();
                            }
                        }
                    }
                    catch
                    {
                        // All good
                    }
                }
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Splits the posted '*'-separated IDs, dropping empty entries and repeats; "J1*J2**J1"
        /// becomes [J1, J2]. When the field is missing, the session value is left as it was.
        /// </summary>
        private void StoreSelectJobs()
        {
            try
            {
                String selected = "";
                System.Collections.ArrayList selectedJobs = new System.Collections.ArrayList();

                selected = Request.Form["selectedjobs"].ToString();

                String[] temp = selected.Split(new Char[] { '*' },StringSplitOptions.RemoveEmptyEntries);

                for (int i = 0; i < temp.Length; i++)
                {
                    if (!selectedJobs.Contains(temp[i]))
                    {
                        selectedJobs.Add(temp[i]);
                    }
                }

                Session["DeleteSelectedJobs"] = selectedJobs;
            }
            catch
            {
                // No jobs were selected just leave current page
            }
        }

        /// <summary>
        /// Sends a logout for the device's current user, then replaces the LogonDetails on the
        /// shared device entry, so any later request for this device finds no logged-on user.
        /// </summary>
        private void Logout()
        {
            try
            {
                DeviceInformation deviceInfo = ApplicationSettings.Devices[MacAddress];

                String xml = XMLCreator.Logout(deviceInfo.DeviceID, deviceInfo.LogonDetails.UserID);
                WebRequestHandler.SendResponse(xml, deviceInfo.WebServiceURL);
                deviceInfo.LogonDetails = new LogonDetails();

                SessionsToDefault();

                // The random number only makes each login redirect URL differ.
                Random randomKey = new Random();
                int rNo = randomKey.Next();

                Response.Redirect("Login.aspx?RandomKey=" + rNo.ToString());
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Resets both page counters to 0 and replaces both selection collections with empty ones
        /// instead of clearing the old objects.
        /// </summary>
        private void SessionsToDefault()
        {
            try
            {
                Session["CurrentPageDelete"] = 0;
                Session["CurrentPage"] = 0;
                Session["SelectedJobs"] = new System.Collections.ArrayList();
                Session["SelectedJobsInfo"] = new List<ApplicationSettings.JOB_INFO>();
            }
            catch
            {
                // No Info
            }
        }
    }
}
