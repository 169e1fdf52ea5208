/*
 * Drives the print-release page that a device browser posts back to. Page_Load finds the device
 * from the caller's IP through DeviceIPs and Devices, exposes the logged-on user, device and web
 * service to the markup, and then acts on the posted action: Logout, PrintAndKeep, PrintAndDelete
 * or Delete. Release actions first store the posted job IDs in the session, send a ReleaseJobList
 * request and reset the selection and paging through SessionsToDefault; Delete redirects to the
 * confirmation page instead. Logout waits for the device when copy accounting is enabled, notifies
 * the web service, clears the stored logon and redirects to Login.aspx.
 */
using System;
using System.Collections;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Collections.Generic;

namespace PrintRelease_DradeVio
{
    public partial class PrintReleaseScreen : System.Web.UI.Page
    {
        protected string userId = "";
        protected string deviceId = "";
        protected string webService = "";
        protected string provider = "";
        protected string fullName;
        protected ArrayList selectedJobs = new ArrayList();
        /// <summary>
        /// Fixed at 7 on each load for the markup to use.
        /// </summary>
        protected int pageSize;
        private int totalElements;
        protected string btnHeight = "";
        protected string btnWidth = "";
        protected DeviceInformation deviceInfo;
        /// <summary>
        /// Set on each load from DeviceIPs and used by Logout for its Capabilities and Devices
        /// lookups.
        /// </summary>
        private string MacAddress;
        protected bool selectAll;
        protected HtmlForm PrintListForm;
        protected HtmlInputButton btn_up;
        protected HtmlInputButton btn_down;
        
        public PrintReleaseScreen()
        {
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            try
            {
                MacAddress = "";
                deviceInfo = new DeviceInformation();
                // An unknown caller IP leaves MacAddress null and the next TryGetValue throws; a
                // missing device leaves deviceInfo null. Either way the outer catch ends the load
                // before any field below is set.
                ApplicationSettings.DeviceIPs.TryGetValue(Request.UserHostAddress, out MacAddress);
                ApplicationSettings.Devices.TryGetValue(MacAddress, out deviceInfo);

                LogonDetails logonDetails = deviceInfo.LogonDetails;
                fullName = logonDetails.FullName;

                userId = logonDetails.UserID;
                deviceId = deviceInfo.DeviceID;
                webService = deviceInfo.WebServiceURL;
                // Throws into the outer catch if the application setting was never stored.
                provider = Application["WebService"].ToString();
                pageSize = 7;
                selectedJobs = (ArrayList)Session["SelectedJobs"];
                selectAll = (bool)Session["SelectAll"];

                btnHeight = "55px";
                btnWidth = "115px";

                // The inner try keeps a failing action from disturbing the values already loaded
                // for rendering.
                try
                {
                    string action = Request.Form["action"];

                    if (!string.IsNullOrEmpty(action))
                    {
                        if (action.Equals("Logout", StringComparison.InvariantCultureIgnoreCase))
                        {
                            Logout();
                        }
                        else
                        {
                            StoreSelectJobs();
                            // With no job IDs posted, nothing is sent and no redirect happens,
                            // even for Delete.
                            if (((ArrayList)Session["SelectedJobs"]).Count > 0)
                            {
                                if (action.Equals("PrintAndKeep", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    string inputxml = XMLCreator.ReleaseJobList(
                                        deviceInfo.DeviceID,"PrintAndKeep",
                                        (ArrayList)Session["SelectedJobs"],
                                        false);
                                    WebRequestHandler.SendRequest(inputxml, deviceInfo.WebServiceURL);
                                    SessionsToDefault();
                                }
                                else if (action.Equals("PrintAndDelete", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    string inputxml = XMLCreator.ReleaseJobList(
                                        deviceInfo.DeviceID,"PrintAndDelete",
                                        (ArrayList)Session["SelectedJobs"],
                                        false);
                                    WebRequestHandler.SendRequest(inputxml, deviceInfo.WebServiceURL);
                                    SessionsToDefault();
                                }
                                else if (action.Equals("Delete", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    // The posted total becomes MaxElements on the confirmation
                                    // page; for example totalElements 12 yields MaxElements=12 in
                                    // the query string, next to the user, device, web service and
                                    // a new random RandomKey.
                                    totalElements = int.Parse(Request.Form["totalElements"].ToString());
                                    Random r = new Random();
                                    int randomkey = r.Next();
                                    Response.Redirect("DeleteConfirmation.aspx?UserID=" + userId
                                        + "&DeviceID=" + deviceId + "&MaxElements=" + totalElements
                                        + "&WebService=" + webService + "&RandomKey=" + randomkey.ToString(),
                                        false);
                                }
                            }
                        }
                    }
                }
                catch
                {
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// A missing Devices entry makes the indexer throw, and a missing Capabilities entry leaves
        /// capabilities null so Contains throws; either way the catch ends Logout with nothing sent
        /// and no redirect.
        /// </summary>
        private void Logout()
        {
            try
            {
                List<string> capabilities = new List<string>();
                ApplicationSettings.Capabilities.TryGetValue(MacAddress, out capabilities);
                DeviceInformation di = ApplicationSettings.Devices[MacAddress];
                string inputxml = "";
                // With CopyAccounting enabled, the page polls SNMPUtility at the caller's IP until
                // the printer no longer reports busy; an exception ends the wait.
                if (capabilities.Contains("CopyAccounting"))
                {
                    try
                    {
                        AppCode.Counters currentReadings = new AppCode.Counters();
                        SNMPUsageTracker.SNMPUtility utility = new SNMPUsageTracker.SNMPUtility();
                        utility.setIPAddress(Request.UserHostAddress);
                        do
                        {
                            //wait until the device is free
                        } while (utility.printerBusy());
                    }
                    catch (Exception)
                    {

                    }
                    inputxml = XMLCreator.Logout(di.DeviceID, di.LogonDetails.UserID);
                }
                else
                {
                    inputxml = XMLCreator.Logout(di.DeviceID, di.LogonDetails.UserID);
                }

                // Both conditions must hold for the device-lock path; there the web service is
                // notified, the logon cleared and the redirect made only when RequestLogout
                // returns false, so a true result leaves the stored logon in place.
                if(capabilities.Contains("DeviceLock") && (bool)Session["AuthEnabled"])
                {
                    bool handlerClosed = AppCode.Authentication.RequestLogout(10, "BITSAuth", Request.UserHostAddress);
                    if (!handlerClosed)
                    {
                        WebRequestHandler.SendResponse(inputxml, di.WebServiceURL);
                        di.LogonDetails = new LogonDetails();
                        ApplicationSettings.Devices[MacAddress] = di;
                        Random r = new Random();
                        int randomkey = r.Next();
                        Response.Redirect("Login.aspx?RandomKey=" + randomkey.ToString(), false);
                    }
                }
                else
                {
                    WebRequestHandler.SendResponse(inputxml, di.WebServiceURL);
                    di.LogonDetails = new LogonDetails();
                    ApplicationSettings.Devices[MacAddress] = di;
                    Random r = new Random();
                    int randomkey = r.Next();
                    Response.Redirect("Login.aspx?RandomKey=" + randomkey.ToString(), false);
                }
                
                // Runs even after a redirect, because Redirect with false does not end the
                // request.
                SessionsToDefault();
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Job IDs arrive as one '*'-separated string; for example "12*7**12*" splits to 12, 7, 12,
        /// and the list keeps 12 and 7 in first-seen order. A missing form field throws and leaves
        /// the session list unchanged.
        /// </summary>
        private void StoreSelectJobs()
        {
            try
            {
                string[] s;
                string jobIDs = Request.Form["selectedJobs"].ToString();
                s = jobIDs.Split(new char[] { '*' }, StringSplitOptions.RemoveEmptyEntries);
                ArrayList jobs = new ArrayList();

                for (int i = 0; i < s.Length; i++)
                {
                    if (!jobs.Contains(s[i]))
                    {
                        jobs.Add(s[i]);
                    }
                }
                Session["SelectedJobs"] = jobs;
            }
            catch { }
        }

        /// <summary>
        /// Resets both the session keys and this page's fields, so the markup rendered after a
        /// release shows no selection; CurrentPageCC, CurrentPageDelete and ParentIDs are not
        /// touched.
        /// </summary>
        private void SessionsToDefault()
        {
            try
            {
                Session["CurrentPage"] = 0;
                Session["SelectedJobs"] = new ArrayList();
                Session["SelectedJobsInfo"] = new List<ApplicationSettings.JOB_INFO>();
                Session["SelectAll"] = false;
                Session["TotalElements"] = 0;
                selectedJobs = new ArrayList();
                selectAll = false;
            }
            catch { }
        }
    }
}
