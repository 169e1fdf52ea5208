/*
 * Shows and carries out the deletion of the print jobs whose IDs are held in the SelectedJobs
 * session entry. On the first request it fetches the device's job list from the web service, keeps
 * only those jobs, and picks a page size from the screen resolution header. On postback, the
 * form's action field chooses between Delete and Logout. Delete has StoreSelectJobs parse the
 * posted IDs into the DeleteSelectedJobs session entry before the delete request is sent. Both
 * paths reset the session's paging and selection entries through SessionsToDefault before
 * redirecting.
 */
using System.Web.UI;
using System;
namespace ValdaRex
{
    using System;
    using System.Collections;
    using System.Collections.Generic;

    using System.Web.UI;
    using System.Web.UI.HtmlControls;
    using System.Web.UI.WebControls;

    public class DeleteConfirmation : System.Web.UI.Page
    {
        protected HtmlLink stylesheet;
        protected HtmlForm DeleteListForm;
        protected ScriptManager ScriptManager1;
        /// <summary>
        /// The empty instance is replaced by the out argument of the Devices lookup on every
        /// request that reaches that lookup.
        /// </summary>
        protected DeviceInformation deviceInfo = new DeviceInformation();
        protected string fullName;
        /// <summary>
        /// Filled only on the first, non-postback request, in the order of the session selection.
        /// </summary>
        protected List<ApplicationSettings.JOB_INFO> jobList;
        protected int currentPage;
        protected int totalPages;
        protected int totalElements;
        protected int pageSize;
        protected int listSize;
        protected string provider = "";

        //For Identifying Device
        private string MacAddress;

        protected void Page_Load(object sender, EventArgs e)
        {
            try
            {
                // The resolution header names the stylesheet directly, e.g. Wide-SVGA loads
                // Styles/Wide-SVGA.css. The same value later decides the page size.
                string res = Request.Headers["X-BC-Resolution"];
                this.stylesheet.Href = "Styles/" + res + ".css";

                jobList = new List<ApplicationSettings.JOB_INFO>();

                int beginPage = 0;
                int maxElements = 0;
                string userId = "";
                string deviceId = "";
                string webService = "";

                // beginPage stays 0, so the job list is always requested from its first page.
                // maxElements is later overwritten with the count the parser reports.
                maxElements = int.Parse(Request.QueryString["MaxElements"].ToString());
                ApplicationSettings.DeviceIPs.TryGetValue(Request.UserHostAddress, out MacAddress);
                ApplicationSettings.Devices.TryGetValue(MacAddress, out deviceInfo);
                userId = deviceInfo.LogonDetails.UserID;
                deviceId = deviceInfo.DeviceID;
                webService = deviceInfo.WebServiceURL;
                provider = Application["WebService"].ToString();

                if (!IsPostBack)
                {
                    ArrayList selectedJobs = (ArrayList)Session["SelectedJobs"];
                    string xmlToSend = XMLCreator.GetJobList(deviceId, userId, beginPage, maxElements, maxElements);
                    string response = WebRequestHandler.SendRequest(xmlToSend, webService);

                    List<ApplicationSettings.JOB_INFO> allPrintJobList = XMLParser.GetJobListResult(response, out maxElements);

                    // Each selected ID is compared, ignoring case, with every fetched job. jobList
                    // therefore follows the selection order, a selected ID with no matching job is
                    // skipped, and an ID selected twice adds its job twice.
                    for (int i = 0; i < selectedJobs.Count; i++)
                    {
                        for (int j = 0; j < allPrintJobList.Count; j++)
                        {
                            if (selectedJobs[i].ToString().Equals(allPrintJobList[j].JobId, StringComparison.InvariantCultureIgnoreCase))
                                jobList.Add(allPrintJobList[j]);
                        }
                    }
                    totalElements = jobList.Count;
                    // Page size is 7 for Wide-SVGA and 5 for any other resolution.
                    if (res.Equals("Wide-SVGA", StringComparison.InvariantCultureIgnoreCase))
                        pageSize = 7;
                    else
                        pageSize = 5;
                }
                else
                {
                    try
                    {
                        string action = Request.Form["action"];

                        // A postback without an action field does nothing.
                        if (!String.IsNullOrEmpty(action))
                        {
                            if (action.Equals("Delete", StringComparison.InvariantCultureIgnoreCase))
                            {
                                // StoreSelectJobs must run first, because ReleaseJobList reads the
                                // list it leaves in session.
                                StoreSelectJobs();
                                string xmlToSend = XMLCreator.ReleaseJobList(deviceId, "Delete", (ArrayList)Session["DeleteSelectedJobs"], false);
                                string response = WebRequestHandler.SendRequest(xmlToSend, webService);

                                // The session is reset before the redirect, since Redirect ends
                                // the response.
                                SessionsToDefault();
                                Response.Redirect("PrintReleaseScreen.aspx");
                            }
                            else if (action.Equals("Logout", StringComparison.InvariantCultureIgnoreCase))
                            {
                                Logout();
                            }
                        }
                    }
                    catch { }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Splits the posted selectedjobs field on '*', dropping empty pieces and repeats, e.g.
        /// "12*15**12" becomes 12 and 15, and stores the result as DeleteSelectedJobs. If the field
        /// is absent, the exception is swallowed and the session entry keeps its previous value.
        /// </summary>
        private void StoreSelectJobs()
        {
            try
            {
                String strSelectedJobs = "";
                ArrayList jobIDs = new ArrayList();
                
                strSelectedJobs = Request.Form["selectedjobs"].ToString();

                String[] selectedJobs = strSelectedJobs.Split(new char[] { '*' }, StringSplitOptions.RemoveEmptyEntries);

                for (int i = 0; i < selectedJobs.Length; i++)
                {
                    if (!jobIDs.Contains(selectedJobs[i]))
                        jobIDs.Add(selectedJobs[i]);
                }

                Session["DeleteSelectedJobs"] = jobIDs;

            }
            catch { }
        }

        /// <summary>
        /// Finds the device again from the client IP, this time through the Devices indexer rather
        /// than TryGetValue. It then notifies the service of the logout, clears the session
        /// selections and returns to the login page.
        /// </summary>
        private void Logout()
        {
            try
            {
                ApplicationSettings.DeviceIPs.TryGetValue(Request.UserHostAddress, out MacAddress);
                DeviceInformation thisDevice = ApplicationSettings.Devices[MacAddress];

                string xmlToSend = XMLCreator.Logout(thisDevice.DeviceID, thisDevice.LogonDetails.UserID);
                WebRequestHandler.SendResponse(xmlToSend, thisDevice.WebServiceURL);
                SessionsToDefault();

                // A new random number is appended on each logout, so successive logouts redirect
                // to differing URLs.
                Random r = new Random();
                int randomKey = r.Next();
                Response.Redirect("Login.aspx?RandomKey=" + randomKey);
            }
            catch (Exception)
            { }
        }

        /// <summary>
        /// Sets both page counters back to 0 and replaces the two selection entries with empty
        /// lists. Later reads of SelectedJobs then get an empty list rather than earlier IDs.
        /// </summary>
        private void SessionsToDefault()
        {
            try
            {
                Session["CurrentPageDelete"] = 0;
                Session["CurrentPage"] = 0;
                Session["SelectedJobs"] = new ArrayList();
                Session["SelectedJobsInfo"] = new List<ApplicationSettings.JOB_INFO>();
            }
            catch { }
        }
    }
}
