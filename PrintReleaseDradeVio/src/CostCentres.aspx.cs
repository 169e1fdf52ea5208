/*
 * Handles the cost-centre step of a device login in two ways: a form post whose hidden action
 * field says Login, and a static page method called with one ID. Both find the calling device in
 * two steps. ApplicationSettings.DeviceIPs maps the request's host address to a MAC address, and
 * ApplicationSettings.Devices maps that MAC to a DeviceInformation. Both then build a login
 * request with XMLCreator, send it to the device's web service URL and read the outcome with
 * XMLParser. The post path redirects the browser, while the page method returns a result string.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Collections;
using PrintRelease_DradeVio.AppCode;

namespace PrintRelease_DradeVio
{
    public partial class CostCentres : System.Web.UI.Page
    {
        protected System.Web.UI.HtmlControls.HtmlForm CostCentresForm;
        protected System.Web.UI.ScriptManager ScriptManager1;
        protected System.Web.UI.HtmlControls.HtmlInputHidden action;
        protected System.Web.UI.HtmlControls.HtmlInputText txtSearch;

        protected string IPAddress = "";
        protected ArrayList costCentres;
        protected DeviceInformation deviceInfo;

        private string MacAddress = "";
        protected string userId = "";
        protected string deviceId = "";
        protected string webService = "";
        protected string provider = "";

        protected string btnHeight = "";
        protected string btnWidth = "";

        protected int currentPage;
        protected int totalPages;
        protected int totalElements;
        protected int pageSize;

        protected void Page_Load(object sender, EventArgs e)
        {
            try
            {
                // If the address or the MAC is not registered, deviceInfo ends null and the next
                // line throws. The outer catch then leaves userId, deviceId, webService, provider
                // and pageSize at their starting values.
                ApplicationSettings.DeviceIPs.TryGetValue(Request.UserHostAddress, out MacAddress);

                ApplicationSettings.Devices.TryGetValue(MacAddress, out deviceInfo);

                LogonDetails li = deviceInfo.LogonDetails;
                userId = li.UserID;
                deviceId = deviceInfo.DeviceID;
                webService = deviceInfo.WebServiceURL;
                provider = Application["WebService"].ToString();

                btnHeight = "55px";
                btnWidth = "115px";

                try
                {
                    // The Login comparison ignores case, so "login" also runs Authenticate; an
                    // empty or absent value just renders the page.
                    String action = this.action.Value;
                    if (!string.IsNullOrEmpty(action) && action.Equals("Login", StringComparison.InvariantCultureIgnoreCase))
                    {
                        Authenticate();
                    }
                }
                catch (Exception ex) { }

                // Reached only when every lookup above succeeded, so pageSize stays 0 otherwise.
                pageSize = 5;
            }
            catch(Exception ex)
            {
            }
        }

        private void Authenticate()
        {
            String selectedCCs = "";
            ArrayList selectedIds = new ArrayList();
            try
            {
                // The posted IDs are joined by '*'. Empty pieces and repeats are dropped and
                // first-seen order is kept, so "A*B**A" yields A, B.
                selectedCCs = Request.Form["selectedCCs"].ToString();
                foreach (string s in selectedCCs.Split(new char[] { '*' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    if (!selectedIds.Contains(s))
                        selectedIds.Add(s);
                }


                String requestString = XMLCreator.AttemptLoginWith(deviceId
                    , userId, selectedIds);

                String response = WebRequestHandler.SendRequest(requestString, webService);

                string result = XMLParser.LoginResultWithBudget(response);

                if (result.Equals("success", StringComparison.InvariantCultureIgnoreCase))
                {
                    List<String> capabilities = new List<String>();
                    // If no capabilities are stored for the device, the list stays empty and the
                    // redirect still happens.
                    if (!ApplicationSettings.Capabilities.TryGetValue(MacAddress, out capabilities))
                    {
                        // TryGetValue sets the out list to null when the MAC has no entry. This
                        // fresh list is what keeps the Contains checks below from throwing.
                        capabilities = new List<String>();
                    }

                    //Authentication : Device lock
                    if (capabilities.Contains("DeviceLock"))
                    {
                        // Only devices whose capability list holds DeviceLock also get an
                        // Authentication.RequestLogin call, made with the requester's host address
                        // and the device's stored logon details.
                        Authentication.RequestLogin(10, "BITSAuth", Request.UserHostAddress, deviceInfo.LogonDetails);

                    }

                    //Authentication : CopyAccounting
                    if (capabilities.Contains("CopyAccounting"))
                    {
                    }

                    Response.Redirect("PrintReleaseScreen.aspx");
                }
                else
                {
                    // Any result other than success, compared without case, sends the user to the
                    // error page.
                    Response.Redirect("ErrorScreen.aspx");
                }
            }
            catch (Exception ex)
            {
            }

        }

        /// <summary>
        /// EnableSession lets this static method read the ParentIDs stack from Session. Callers get
        /// "PrintList" on a successful login and "Fail" otherwise, including when a lookup or the
        /// request throws.
        /// </summary>
        [System.Web.Services.WebMethod(EnableSession = true)]
        public static String Authenticate(string currentId, string ipAddress)
        {
            String errorToDisplay = "";
            try
            {
                DeviceInformation deviceInfo = new DeviceInformation();
                String macAddress = "";

                ApplicationSettings.DeviceIPs.TryGetValue(HttpContext.Current.Request.UserHostAddress, out macAddress);

                ApplicationSettings.Devices.TryGetValue(macAddress, out deviceInfo);

                // Popping yields the most recently pushed ID first, so the list is reversed to
                // restore push order before currentId is appended. Pushes A then B with currentId
                // C pop as B, A, reverse to A, B, and are sent as A, B, C. The popping also
                // empties the stack object read from Session.
                Stack<string> parentIds = ((Stack<string>)HttpContext.Current.Session["ParentIDs"]);
                ArrayList selectedIds = new ArrayList();
                int count = parentIds.Count;
                int counter;
                if (count > 0)
                {
                    for (counter = 0; counter < count; counter++)
                    {
                        selectedIds.Add(parentIds.Pop());
                    }
                }
                selectedIds.Reverse();
                selectedIds.Add(currentId);

                String requestString = XMLCreator.AttemptLoginWith(deviceInfo.DeviceID
                    , deviceInfo.LogonDetails.UserID, selectedIds);

                String response = WebRequestHandler.SendRequest(requestString, deviceInfo.WebServiceURL);

                string result = XMLParser.LoginResultWithBudget(response);

                if (result.Equals("success", StringComparison.InvariantCultureIgnoreCase))
                {
                    return "PrintList";
                }
                else
                {
                    return "Fail";
                }

            }
            catch (Exception ex)
            {
                errorToDisplay = "Fail";
            }
            return errorToDisplay;
        }
    }
}
