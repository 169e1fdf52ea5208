/*
 * Runs the job release screen. Page_Load loads the logged-on user and the device's web service
 * details into fields and picks page sizes and layout dimensions from the device-ui-resolution
 * header. btnPrint_Click collects the selected job ids into the session, then either redirects to
 * a delete confirmation page or sends a release request. btnLogout_Click works out the copies made
 * since login against the first reading stored by LdapLogin and sends a logout. It then clears the
 * device's logon details and the session state, and either asks the AuthServer to force a logout
 * or redirects to the login page.
 */
using System;
using System.Collections;
using System.Web;
using System.Web.Profile;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Collections.Generic;
using PrintRelease;

public class PrintReleaseScreen : System.Web.UI.Page
{
    protected ArrayList joblist;
    /// <summary>
    /// totPages is not changed on this page.
    /// </summary>
    protected int totPages = 1;
    protected int listsize;
    /// <summary>
    /// Set in Page_Load from the screen height: 10, 7 or 3. It stays 0 when the height is above
    /// 600.
    /// </summary>
    protected int pagesize;
    protected int currPage = 0;
    protected List<PrintRelease.ApplicationSettings.JOB_INFO> joblistAll;

    protected string imgsize1 = "";
    protected string imgsize2 = "";
    protected string imgsize3 = "";
    protected string btnHeight = "";
    protected string btnWidth = "";
    protected string width = "";
    protected string cellHeight = "";

    protected bool disableDown;
    /// <summary>
    /// Parsed from the posted totalElements field and passed on to the delete confirmation page.
    /// </summary>
    int totalElements;
    protected Array selectedJobs;
    protected string title = "";
    protected string name = "";
    /// <summary>
    /// userId, deviceId and webService are filled by Page_Load, which runs before the click
    /// handlers, and btnPrint_Click reads them.
    /// </summary>
    protected string userId = "";
    protected string deviceId = "";
    protected string webService = "";
    protected string provider = "";

    protected HtmlInputButton btn_up;
    protected HtmlInputButton btn_down;
    protected Button btnDown;
    protected Button btnUp;
    protected Button btnStore;
    protected Button btnPrint;
    protected Button btnLogout;
    protected Button btnReload;
    protected Button btnClear;
    protected Button btnSelectAll;
    protected HtmlForm form1;

    protected void Page_Load(object sender, EventArgs e)
    {
        try
        {
            string macAddress = "";
            ApplicationSettings.deviceIPs.TryGetValue(Request.UserHostAddress, out macAddress);

            DeviceInformation information = new DeviceInformation();
            ApplicationSettings.devices.TryGetValue(macAddress, out information);

            LogonDetails logonDetails = information.getLogonDetails();
            name = logonDetails.getFullName();
            userId = logonDetails.getUserID();
            deviceId = information.getDeviceID();
            webService = information.getWebServiceURL();
            // A missing "WebService" application value throws here, so the layout fields below
            // keep their defaults.
            provider = Application["WebService"].ToString();

            int screenHeight = 0;
            try
            {
                // For a header such as "800x480", characters 4 to 6 give the height, 480. A
                // missing header, or one whose slice is not a number, takes the fallback below.
                screenHeight = int.Parse(this.Request.Headers["device-ui-resolution"].Substring(4, 3));
            }
            catch (Exception)
            {
                // The fallback cuts the same way from the literal and always gives 480.
                screenHeight = int.Parse("800x480".Substring(4, 3));
            }

            // Exactly 600 gives 10 per page, 480 to 599 gives 7, and below 480 gives 3. A height
            // above 600 matches no branch and leaves the sizes at 0 and the strings empty.
            if (screenHeight == 600)
            {
                this.pagesize = 10;
                this.listsize = 9;
                this.cellHeight = "323px";
                this.imgsize1 = "100x60";
                this.imgsize2 = "120x60";
                this.imgsize3 = "80x50";

                width = "740px";
                btnHeight = "55px";
                btnWidth = "105px";
            }
            else if (screenHeight < 600 && screenHeight >= 480)
            {
                this.pagesize = 7;
                this.listsize = 7;
                this.cellHeight = "206px";
                this.imgsize1 = "100x60";
                this.imgsize2 = "120x60";
                this.imgsize3 = "80x50";

                width = "740px";
                btnHeight = "55px";
                btnWidth = "110px";
            }
            else if (screenHeight < 480)
            {
                this.pagesize = 3;
                this.listsize = 3;
                this.cellHeight = "199px";
                this.imgsize1 = "200x30";
                this.imgsize2 = "100x30";
                this.imgsize3 = "60x30";

                width = "640px";
                btnHeight = "55px";
                btnWidth = "100px";
            }
        }
        catch(Exception)
        {
        }
    }

    protected void btnReload_Click(object sender, EventArgs e)
    {
        // Clears only the selection; nothing is sent to the web service.
        Session["SelectedJobs"] = new ArrayList();
    }

    protected void btnDown_Click(object sender, EventArgs e)
    {
    }

    protected void btnLogout_Click(object sender, EventArgs e)
    {
        try
        {
            string macAddress = "";
            ApplicationSettings.deviceIPs.TryGetValue(Request.UserHostAddress, out macAddress);
            DeviceInformation device = new DeviceInformation();
            ApplicationSettings.devices.TryGetValue(macAddress, out device);
            LogonDetails logon_details = device.getLogonDetails();

            // The indexer throws when the device has no capability list. The outer catch then
            // redirects to the login page without sending a logout or clearing the logon details.
            List<string> capabilities = ApplicationSettings.capabilities[macAddress];

            string response = "";
            if (capabilities.Contains("CopyAccounting"))
            {
                Counters copyCounters = new Counters();
                try
                {
                    SNMPUsageTracker.SNMPUtility snmpUtility = new SNMPUsageTracker.SNMPUtility();
                    snmpUtility.setIPAddress(this.Request.UserHostAddress);
                    while (snmpUtility.printerBusy()) ;

                    int printColor = 0;
                    int printBW = 0;

                    int copyColorSingle = 0;
                    int copyBWSingle = 0;
                    int copyColorDuplex = 0;
                    int copyBWDuplex = 0;
                    int copyColorLarge = 0;
                    int copyBWLarge = 0;

                    // A null first reading, stored when the counters were not usable at login,
                    // makes the subtractions throw. The empty catch then leaves copyCounters as
                    // newly constructed.
                    Counters firstReading = logon_details.getFirstReading();

                    copyColorSingle = snmpUtility.getColorSingleCopyCount();
                    copyBWSingle = snmpUtility.getBWSingleCopyCount();
                    copyColorDuplex = snmpUtility.getColorDuplexCopyCount();
                    copyBWDuplex = snmpUtility.getBWDuplexCopyCount();
                    copyColorLarge = snmpUtility.getColorLargeCopyCount();
                    copyBWLarge = snmpUtility.getBWLargeCopyCount();

                    // Each counter sends the change since login. For example, black-and-white
                    // single copies of 1200 at login and 1235 now send 35. Print counters send 0
                    // minus the stored 0.
                    copyCounters.setPrintColor(printColor - firstReading.getPrintColor());
                    copyCounters.setPrintBW(printBW - firstReading.getPrintBW());
                    copyCounters.setCopyColorSingle(copyColorSingle - firstReading.getCopyColorSingle());
                    copyCounters.setCopyBWSingle(copyBWSingle - firstReading.getCopyBWSingle());
                    copyCounters.setCopyColorDuplex(copyColorDuplex - firstReading.getCopyColorDuplex());
                    copyCounters.setCopyBWDuplex(copyBWDuplex - firstReading.getCopyBWDuplex());
                    copyCounters.setCopyColorLarge(copyColorLarge - firstReading.getCopyColorLarge());
                    copyCounters.setCopyBWLarge(copyBWLarge - firstReading.getCopyBWLarge());
                }
                catch (Exception)
                {
                }

                // The capability list is passed along with the counters into the logout message.
                response = XMLCreator.LogoutWithCounters(device.getDeviceID(), logon_details.getUserID(), copyCounters, capabilities);
            }
            else
            {
                response = XMLCreator.Logout(device.getDeviceID(), logon_details.getUserID());
            }
            // The logout request is sent before the local state is cleared.
            WebRequestHandler.SendRequest(response, device.getWebServiceURL());

            // Clears the user on the shared device entry; Remove then Add puts the same object
            // back under its key.
            device.setLogonDetails(new LogonDetails());
            ApplicationSettings.devices.Remove(macAddress);
            ApplicationSettings.devices.Add(macAddress, device);

            // Resets paging, selection and search. PathArray and ParentIds are reset by the login
            // and entry pages on their first loads.
            Session["CurrPage"] = 0;
            Session["ListSize"] = 0;
            Session["CCCurrPage"] = 0;
            Session["CCListSize"] = 0;
            Session["SelectAll"] = "";
            Session["SelectedJobs"] = new ArrayList();
            Session["SelectedCCs"] = new ArrayList();
            Session["SearchText"] = "";

            // DeviceLock devices are logged out through the AuthServer using the session ID kept
            // in AuthStuff, and no redirect is made on this path. If the first attempt throws, for
            // example because string 45031 is missing, the catch tries again with the message
            // "Logout". An exception there reaches the outer catch, which redirects to the login
            // page.
            if (capabilities.Contains("DeviceLock"))
            {
                try
                {
                    ApplicationSettings.AuthInfo authInfo = new ApplicationSettings.AuthInfo();
                    ApplicationSettings.AuthStuff.TryGetValue(macAddress, out authInfo);

                    AuthServer.ForceLogoutRequest request = new AuthServer.ForceLogoutRequest();
                    request.sSessionID = authInfo.sessionID;
                    request.sMacAddress = macAddress;
                    request.sLoggedReason = "";
                    request.sMessageToUser = ((Dictionary<string, string>)Session["Strings"])["45031"].ToString();
                    request.sResidualText = "";

                    AuthServer authServer = new AuthServer();
                    authServer.LogoutUser(request);
                }
                catch (Exception)
                {
                    ApplicationSettings.AuthInfo authInfo = new ApplicationSettings.AuthInfo();
                    ApplicationSettings.AuthStuff.TryGetValue(macAddress, out authInfo);

                    AuthServer.ForceLogoutRequest request = new AuthServer.ForceLogoutRequest();
                    request.sSessionID = authInfo.sessionID;
                    request.sMacAddress = macAddress;
                    request.sLoggedReason = "";
                    request.sMessageToUser = "Logout";
                    request.sResidualText = "";

                    AuthServer authServer = new AuthServer();
                    authServer.LogoutUser(request);
                }
            }
            else
            {
                // The false argument lets the rest of the page lifecycle run instead of ending the
                // response at once.
                Response.Redirect("LdapLogin.aspx", false);
            }
        }
        catch (Exception)
        {
            Response.Redirect("LdapLogin.aspx", false);
        }
    }

    protected void btnUp_Click(object sender, EventArgs e)
    {
    }

    protected void btnClear_Click(object sender, EventArgs e)
    {
    }

    /// <summary>
    /// Splits the posted selectedjobs field on '*' and keeps each id once, in first-seen order, so
    /// "12*15**12" becomes ["12","15"]. A missing field throws into the empty catch and leaves
    /// Session["SelectedJobs"] as it was.
    /// </summary>
    void StoreSelectedJobs()
    {
        try
        {
            string selectedJobs = "";
            ArrayList selectedJobsArray = new ArrayList();
            selectedJobs = Request.Form["selectedjobs"].ToString();

            string[] selectedJobList = selectedJobs.Split(
            new[] {
                    '*'
            },StringSplitOptions.RemoveEmptyEntries);

            for (int jobId = 0; jobId < selectedJobList.Length; jobId++)
            {
                if (!selectedJobsArray.Contains(selectedJobList[jobId]))
                {
                    selectedJobsArray.Add(selectedJobList[jobId]);
                }
            }

            Session["SelectedJobs"] = selectedJobsArray;
        }
        catch(Exception)
        {
        }
    }

    protected void btnStore_Click(object sender, EventArgs e)
    {
    }

    protected void btnSelectAll_Click(object sender, EventArgs e)
    {

    }

    protected void btnPrint_Click(object sender, EventArgs e)
    {
        try
        {
            // Cleared first so that a failed parse leaves an empty selection rather than the
            // previous one.
            Session["SelectedJobs"] = new ArrayList();
            StoreSelectedJobs();
            string selectedAction = "";
            ArrayList selectedJobs = new ArrayList();
            selectedJobs = (ArrayList)Session["SelectedJobs"];

            selectedAction = Request.Form["action"].ToString();
            // A missing or non-numeric totalElements throws, and the click ends with neither a
            // release nor a redirect.
            totalElements = int.Parse(Request.Form["totalElements"].ToString());

            if (selectedAction.Equals("DELETE", StringComparison.InvariantCultureIgnoreCase))
            {
                // The delete entry holds the same ArrayList object as the selection, not a copy.
                Session["DeleteSelectedJobs"] = Session["SelectedJobs"];

                Random rand = new Random();
                int randNumber = rand.Next();

                // The random number makes each redirect URL different. The false argument keeps
                // the response from ending at once.
                Response.Redirect("DeleteConfirmation.aspx" +
                    "?UserID=" + userId +
                    "&DeviceID=" + deviceId +
                    "&MaxElements=" + totalElements +
                    "&WebService=" + webService +
                    "&RandomKey=" + randNumber.ToString(), false);
            }
            else
            {
                // Any action other than DELETE is passed as the action of the release request, and
                // the selection is cleared after sending.
                string releaseJobListXML = XMLCreator.ReleaseJobList(this.deviceId, selectedAction, selectedJobs, false);
                WebRequestHandler.SendResponse(releaseJobListXML, this.webService);
                Session["SelectedJobs"] = new ArrayList();
            }
        }
        catch (Exception)
        {
        }
    }

    /// <summary>
    /// Typed accessors that cast the context's profile and application instance.
    /// </summary>
    protected new DefaultProfile Profile
    {
        get
        {
            return ((DefaultProfile)(this.Context.Profile));
        }
    }
    protected new ASP.global_asax ApplicationInstance
    {
        get
        {
            return ((ASP.global_asax)(this.Context.ApplicationInstance));
        }
    }
}
