/*
 * Lets a user who has been identified pick cost centres and finish logging in with them, either by
 * posting the form with action "Login" or through the static page method. Page_Load finds the
 * caller's device through ApplicationSettings.DeviceIPs and Devices and copies its user ID, device
 * ID and web-service URL into fields that the private Authenticate reads. It then sets button and
 * page sizes from the resolution header. Both login paths send an AttemptLoginWith message
 * carrying the cost-centre path, and both accept only "success" from LoginResultWithBudget. The
 * page method builds that path from the "ParentIDs" stack that StartupScreen leaves in session.
 */
using System.Web.Services;
using System;
namespace ValdaRex
{
    using System;
    using System.Collections;
    using System.Web.UI;
    using System.Web.UI.HtmlControls;
    using System.Web.UI.WebControls;
    using System.Collections.Generic;

    public class CostCentres : System.Web.UI.Page
    {
        protected string IPAddress = "";
        private string MacAddress = "";
        protected ArrayList costCentres;
        protected string userId = "";
        protected string deviceId = "";
        protected string webService = "";
        protected string provider = "";
        protected DeviceInformation deviceInfo;
        protected List<String> capabilities;
        protected string btnHeight = "";
        protected string btnWidth = "";

        protected int currentPage;
        protected int totalPages;
        protected int totalElements;
        /// <summary>
        /// Number of cost centres on one page: 7 for Wide-SVGA and 4 for any other resolution.
        /// </summary>
        protected int pageSize;

        protected HtmlLink stylesheet;
        protected HtmlForm CostCentresForm;
        protected ScriptManager ScriptManager1;
        protected HtmlInputHidden action;
        protected HtmlInputText txtSearch;

        protected void Page_Load(object sender, EventArgs e)
        {
            try
            {
                string res = Request.Headers["X-BC-Resolution"];
                this.stylesheet.Href = "Styles/" + res + ".css";

                IPAddress = Request.UserHostAddress;
                ApplicationSettings.DeviceIPs.TryGetValue(IPAddress, out MacAddress);
                // An unknown IP leaves MacAddress null, so this lookup throws
                // ArgumentNullException; the outer catch swallows it and the page renders with
                // empty fields.
                ApplicationSettings.Devices.TryGetValue(MacAddress, out deviceInfo);
                LogonDetails deviceLogon = deviceInfo.LogonDetails;

                capabilities = new List<string>();
                // TryGetValue overwrites the new list, so a device with no entry ends up with null
                // capabilities, and the DeviceLock check in Authenticate then throws into its
                // empty catch.
                ApplicationSettings.Capabilities.TryGetValue(MacAddress, out capabilities);

                userId = deviceLogon.UserID;
                deviceId =  deviceInfo.DeviceID;
                webService = deviceInfo.WebServiceURL;
                // The WebService value is read from web.config at Application_Start; if it is
                // absent, ToString throws and the button and page sizes below are never set.
                provider = Application["WebService"].ToString();

                // This inner catch keeps a failed login from skipping the size setup that follows.
                try
                {
                    string action = this.action.Value;
                    if (!String.IsNullOrEmpty(action))
                    {
                        if (action.Equals("Login", StringComparison.InvariantCultureIgnoreCase))
                            Authenticate();
                    }
                }
                catch (Exception)
                {

                }
                // A missing X-BC-Resolution header makes res null, so this call throws into the
                // outer catch and the sizes keep their empty and zero defaults.
                if (res.Equals("Wide-SVGA", StringComparison.InvariantCultureIgnoreCase))
                {
                    btnHeight = "55px";
                    btnWidth = "115px";
                    pageSize = 7;
                }
                else
                {
                    btnHeight = "50px";
                    btnWidth = "115px";
                    pageSize = 4;
                }
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Reads the chosen IDs, posted as one string joined with '*', and drops empty pieces and
        /// repeats while keeping first-seen order, so "12*7**12" gives 12, 7. It sends them as the
        /// path. On success the device is unlocked or the user is sent to the print list, any other
        /// result goes to the error screen, and any exception, such as a missing selectedCCs field,
        /// is swallowed.
        /// </summary>
        private void Authenticate()
        {
            String strSelectedCCs = "";
            ArrayList costCentres = new ArrayList();
            try
            {
                strSelectedCCs = Request.Form["selectedCCs"].ToString();

                String[] arrSelectedCCs = strSelectedCCs.Split(new char[] { '*' }, StringSplitOptions.RemoveEmptyEntries);

                for (int i = 0; i < arrSelectedCCs.Length; i++)
                {
                    if (!costCentres.Contains(arrSelectedCCs[i]))
                        costCentres.Add(arrSelectedCCs[i]);
                }

                string xmlToSend = XMLCreator.AttemptLoginWith(deviceId, userId, costCentres);
                string response = WebRequestHandler.SendRequest(xmlToSend, webService);

                string loginResult = XMLParser.LoginResultWithBudget(response);

                if (loginResult.Equals("success", StringComparison.InvariantCultureIgnoreCase))
                {
                    try
                    {
                        if (capabilities.Contains("DeviceLock"))
                            Helper.EnableDevice(IPAddress, MacAddress, Context);
                        else
                            Response.Redirect("PrintReleaseScreen.aspx");
                    }
                    catch
                    {

                    }
                }
                else
                {
                    // No previousPage is passed, so ErrorScreen's back link goes to Login.
                    Response.Redirect("ErrorScreen.aspx");
                }
            }
            catch { }
        }

        /// <summary>
        /// Called from the page with the chosen ID; it answers "PrintList" or "Fail", and any
        /// exception also becomes "Fail".
        /// </summary>
        [WebMethod(EnableSession = true)]
        public static string Authenticate(string currentId, string ipAddress)
        {
            String result = "";
            try
            {
                
                DeviceInformation deviceInfo = new DeviceInformation();
                string MacAddress = "";

                //The device is the one the request comes from, not the address the page passes
                ApplicationSettings.DeviceIPs.TryGetValue(System.Web.HttpContext.Current.Request.UserHostAddress, out MacAddress);
                ApplicationSettings.Devices.TryGetValue(MacAddress, out deviceInfo);

                // Without a ParentIDs stack in session, parentIds is null and Count throws, giving
                // "Fail".
                Stack<String> parentIds = (Stack<String>)System.Web.HttpContext.Current.Session["ParentIDs"];

                ArrayList newParentIds = new ArrayList();

                int tempCount = parentIds.Count;
                if (tempCount > 0)
                {
                    for (int i = 0; i < tempCount; i++)
                    {
                        newParentIds.Add(parentIds.Pop());
                    }
                }
                // Pops return the newest level first, so reversing puts the top level first and
                // the current ID is added last; a stack pushed with A and then B, with current C,
                // sends A, B, C.
                newParentIds.Reverse();

                newParentIds.Add(currentId);

                // Uses the user ID that the earlier identification stored in the device's
                // LogonDetails.
                String xmlToSend = XMLCreator.AttemptLoginWith(deviceInfo.DeviceID, deviceInfo.LogonDetails.UserID, newParentIds);
                String response = WebRequestHandler.SendRequest(xmlToSend, deviceInfo.WebServiceURL);
                String loginResult = XMLParser.LoginResultWithBudget(response);

                if (loginResult.Equals("success", StringComparison.InvariantCultureIgnoreCase))
                {
                    //Authentication passed
                    return "PrintList";
                }
                else
                {
                    return "Fail";
                }
                
            }
            catch (Exception)
            { result = "Fail"; }

            return result;
        }
    }
}
