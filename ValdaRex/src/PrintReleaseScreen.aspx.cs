/*
 * The page resolves its device from the caller's address through the shared ApplicationSettings
 * maps, then reads the posted action. That action leads to a plain render, a logout, a redirect to
 * delete confirmation, or a release request sent to the device's web service. Selection and paging
 * live in the session under SelectedJobs, SelectedJobsInfo and CurrentPage. StoreSelectJobs must
 * run before the selection is read, because the Delete and print branches take the jobs from the
 * session rather than the form. SessionsToDefault returns the list to page zero with nothing
 * chosen after a print or logout.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Web.UI;
using System.Web.UI.HtmlControls;

namespace ValdaRex
{
    /// <summary>
    /// The user's held jobs (the markup loads them page by page through AjaxHandler): the selected
    /// jobs are printed (and deleted or kept), or deleted after DeleteConfirmation; or the user logs
    /// out. The device is identified by the caller's IP address.
    /// </summary>
    public class PrintReleaseScreen : System.Web.UI.Page
    {
        protected HtmlLink stylesheet;
        protected HtmlForm PrintListForm;
        protected string fullName;
        protected int pageSize;
        protected DeviceInformation deviceInfo;
        private string MacAddress;

        protected void Page_Load(object sender, EventArgs e)
        {
            try
            {
                string res = Request.Headers["X-BC-Resolution"];
                stylesheet.Href = "Styles/" + res + ".css";
                // Wide-SVGA, in any letter case, shows 7 jobs per page; any other or missing
                // resolution shows 5.
                pageSize = "Wide-SVGA".Equals(res, StringComparison.InvariantCultureIgnoreCase) ? 7 : 5;

                // Two chained lookups take the caller's IP to a MAC address, then that MAC address
                // to the device record, whose logged-on user supplies the name shown.
                ApplicationSettings.DeviceIPs.TryGetValue(Request.UserHostAddress, out MacAddress);
                ApplicationSettings.Devices.TryGetValue(MacAddress, out deviceInfo);
                fullName = deviceInfo.LogonDetails.FullName;

                string action = Request.Form["action"];
                if (string.IsNullOrEmpty(action))
                {
                    return;
                }
                if (action.Equals("Logout", StringComparison.InvariantCultureIgnoreCase))
                {
                    Logout();
                    return;
                }
                StoreSelectJobs();
                ArrayList selectedJobs = (ArrayList)Session["SelectedJobs"];
                // With nothing selected, no action is taken and the list simply renders again.
                if (selectedJobs.Count == 0)
                {
                    return;
                }
                if (action.Equals("Delete", StringComparison.InvariantCultureIgnoreCase))
                {
                    Random r = new Random();
                    // The random number makes each redirect URL distinct, and passing false lets
                    // the method return normally instead of ending the response at once.
                    Response.Redirect("DeleteConfirmation.aspx?MaxElements=" + int.Parse(Request.Form["totalElements"]) + "&RandomKey=" + r.Next(), false);
                }
                else if (action.Equals("PrintAndKeep", StringComparison.InvariantCultureIgnoreCase) || action.Equals("PrintAndDelete", StringComparison.InvariantCultureIgnoreCase))
                {
                    string xmlToSend = XMLCreator.ReleaseJobList(deviceInfo.DeviceID, action, selectedJobs, false);
                    WebRequestHandler.SendRequest(xmlToSend, deviceInfo.WebServiceURL);
                    // The selection is cleared only after the release request has been sent.
                    SessionsToDefault();
                }
            }
            catch (Exception) { }
        }

        private void Logout()
        {
            List<string> capabilities = new List<string>();
            ApplicationSettings.Capabilities.TryGetValue(MacAddress, out capabilities);
            // a locked device logs the user out itself (ON_USER_LOGOUT, with the session's counters)
            if (!capabilities.Contains("DeviceLock"))
            {
                string xmlToSend = XMLCreator.Logout(deviceInfo.DeviceID, deviceInfo.LogonDetails.UserID);
                WebRequestHandler.SendResponse(xmlToSend, deviceInfo.WebServiceURL);
                // Resetting to an empty logon leaves the device record with no user for later
                // requests.
                deviceInfo.LogonDetails = new LogonDetails();
            }
            SessionsToDefault();

            Random r = new Random();
            Response.Redirect("Login.aspx?RandomKey=" + r.Next(), false);
        }

        private void StoreSelectJobs()
        {
            ArrayList jobs = new ArrayList();
            // Ids arrive joined by '*'; for example "12*7**12" gives 12 and 7, with duplicates
            // dropped in first-seen order, and a missing field gives an empty list.
            string[] jobIDs = (Request.Form["selectedjobs"] ?? "").Split(new char[] { '*' }, StringSplitOptions.RemoveEmptyEntries);
            foreach (string jobID in jobIDs)
            {
                if (!jobs.Contains(jobID))
                    jobs.Add(jobID);
            }
            Session["SelectedJobs"] = jobs;
        }

        private void SessionsToDefault()
        {
            Session["CurrentPage"] = 0;
            Session["SelectedJobs"] = new ArrayList();
            Session["SelectedJobsInfo"] = new List<ApplicationSettings.JOB_INFO>();
        }
    }
}
