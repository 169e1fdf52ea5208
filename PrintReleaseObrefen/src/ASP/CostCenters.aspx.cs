/*
 * Serves the cost-centre selection page for a device's logged-on user. Page_Load maps the client
 * address to the device, copies its user, device and web-service values into fields, and picks a
 * page size and element sizes from the screen height the device reports. btnLogin_Click keeps the
 * posted cost-centre ids in the session and asks the web service to log the user in with them. On
 * success it records a first copy-counter reading taken from the device over SNMP, then transfers
 * to PrintReleaseScreen.aspx. btnLogout_Click clears the device's logon and transfers to
 * LdapLogin.aspx, and every handler swallows its own failures.
 */
namespace ASP
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Web;
    using System.Web.Profile;
    using System.Web.Security;
    using System.Web.UI;
    using System.Web.UI.HtmlControls;
    using System.Web.UI.WebControls;
    using System.Web.UI.WebControls.WebParts;
    using PrintRelease;

    public class CostCenters : System.Web.UI.Page, System.Web.SessionState.IRequiresSessionState
    {
        protected ArrayList costCenters;
        protected int currPage;
        protected int listsize;
        /// <summary>
        /// Rows per page, set by Page_Load from the screen height; it stays 0 when no height branch
        /// matches.
        /// </summary>
        protected int pagesize;
        protected Stack<string> parentIds;
        protected bool disableDown;
        private int totalElements;
        protected HtmlInputButton btn_up;
        protected HtmlInputButton btn_down;
        protected Button btnLogin;
        protected Button btnSearch;
        protected Button btnClear;
        protected Button btnBack;
        protected Button btnCheckChildren;
        protected Button btnLogout;
        protected Button btnDown;
        protected Button btnUp;
        protected Button btnStore;
        protected Button btnChangeCC;
        protected HtmlForm form1;
        protected int totPages = 1;
        protected string imgsize2 = "";
        protected string imgsize3 = "";
        protected string btnHeight = "";
        protected string btnWidth = "";
        protected string width = "";
        protected string cellHeight = "";
        protected string path;
        protected ArrayList pathArray;
        private string parentId;
        private bool parent;
        private string searchText;
        protected string userId;
        protected string deviceId;
        protected string webService;
        protected string provider;

        // Methods
        public CostCenters()
        {
            // The string fields start empty, so a Page_Load that fails early leaves them empty
            // rather than null.
            this.path = "";
            this.pathArray = new ArrayList();
            this.parentId = "";
            this.searchText = "";
            this.userId = "";
            this.deviceId = "";
            this.webService = "";
            this.provider = "";
        }
        
        protected void btnBack_Click(object sender, EventArgs e)
        {
        }
        
        protected void btnCheckChildren_Click(object sender, EventArgs e)
        {
        }
        
        protected void btnClear_Click(object sender, EventArgs e)
        {
        }
        
        protected void btnDown_Click(object sender, EventArgs e)
        {
        }

        protected void btnUp_Click(object sender, EventArgs e)
        {
        }
        
        /// <summary>
        /// Logs the user in with the cost centres chosen on the page and, on success, moves to the
        /// print release screen.
        /// </summary>
        protected void btnLogin_Click(object sender, EventArgs e)
        {
            string selected = "";
            ArrayList list = new ArrayList();
            try
            {
                // selectedCCs holds ids joined by '*'; empty pieces are dropped and repeats kept
                // once, so "12**7*12" gives [12, 7]. If the field is missing, the catch leaves
                // list empty, the session is not updated, and the login below is still sent with
                // no cost centres.
                selected = this.Request.Form["selectedCCs"].ToString();
                char[] separator = new char[] { '*' };
                string[] costCenterIds = selected.Split(separator, StringSplitOptions.RemoveEmptyEntries);
                for (int i = 0; i < costCenterIds.Length; i++)
                {
                    if (!list.Contains(costCenterIds[i]))
                    {
                        list.Add(costCenterIds[i]);
                    }
                }
                this.Session["SelectedCCs"] = list;
            }
            catch (Exception)
            {
            }
            try
            {
                string key = "";
                // This is the same address-to-key-to-device lookup that Page_Load uses.
                ApplicationSettings.deviceIPs.TryGetValue(this.Request.UserHostAddress, out key);
                DeviceInformation information = new DeviceInformation();
                ApplicationSettings.devices.TryGetValue(key, out information);
                LogonDetails logonDetails = information.getLogonDetails();
                string deviceID = information.getDeviceID();
                string userID = logonDetails.getUserID();
                string response = WebRequestHandler.SendRequest(XMLCreator.AttemptLoginWith(deviceID, userID, list), information.getWebServiceURL());
                // Only a reply that LoginResultWithBudget reads as "success", in any case, goes
                // on; any other result stays on this page.
                if (XMLParser.LoginResultWithBudget(response).Equals("success", StringComparison.InvariantCultureIgnoreCase))
                {
                    // The print counters are always stored as 0 here; only the six copy counters
                    // come from the device.
                    int printColor = 0;
                    int printBW = 0;
                    int colorSingleCopyCount = 0;
                    int bWSingleCopyCount = 0;
                    int colorDuplexCopyCount = 0;
                    int bWDuplexCopyCount = 0;
                    int colorLargeCopyCount = 0;
                    int bWLargeCopyCount = 0;
                    Counters counters = new Counters();
                    // counters the device does not give (-1, or an SNMP failure) are no first reading: none is
                    // stored, and the logout counts no copies rather than all the device has made
                    bool firstReadingTaken = true;
                    try
                    {
                        SNMPUsageTracker.SNMPUtility utility = new SNMPUsageTracker.SNMPUtility();
                        // The device is queried at the client address, so the counters belong to
                        // the device that sent this request.
                        utility.setIPAddress(this.Request.UserHostAddress);
                        colorSingleCopyCount = utility.getColorSingleCopyCount();
                        bWSingleCopyCount = utility.getBWSingleCopyCount();
                        colorDuplexCopyCount = utility.getColorDuplexCopyCount();
                        bWDuplexCopyCount = utility.getBWDuplexCopyCount();
                        colorLargeCopyCount = utility.getColorLargeCopyCount();
                        bWLargeCopyCount = utility.getBWLargeCopyCount();
                        // A single negative counter marks the whole reading as not taken.
                        firstReadingTaken = colorSingleCopyCount >= 0 && bWSingleCopyCount >= 0 && colorDuplexCopyCount >= 0 && bWDuplexCopyCount >= 0 && colorLargeCopyCount >= 0 && bWLargeCopyCount >= 0;
                    }
                    catch (Exception)
                    {
                        firstReadingTaken = false;
                    }
                    // The counter values are set even when no reading was taken; only the store
                    // below depends on firstReadingTaken.
                    counters.setPrintColor(printColor);
                    counters.setPrintBW(printBW);
                    counters.setCopyColorSingle(colorSingleCopyCount);
                    counters.setCopyBWSingle(bWSingleCopyCount);
                    counters.setCopyColorDuplex(colorDuplexCopyCount);
                    counters.setCopyBWDuplex(bWDuplexCopyCount);
                    counters.setCopyColorLarge(colorLargeCopyCount);
                    counters.setCopyBWLarge(bWLargeCopyCount);
                    try
                    {
                        // Indexing devices by key can throw where TryGetValue did not; the inner
                        // catch keeps such a failure from stopping the transfer.
                        ApplicationSettings.devices[key].getLogonDetails().setFirstReading(firstReadingTaken ? counters : null);
                    }
                    catch
                    {
                    }
                    base.Server.Transfer("PrintReleaseScreen.aspx");
                }
            }
            catch (Exception)
            {
            }
        }
        
        /// <summary>
        /// Ends the user's session on the device and returns to the LDAP login page.
        /// </summary>
        protected void btnLogout_Click(object sender, EventArgs e)
        {
            try
            {
                string key = "";
                ApplicationSettings.deviceIPs.TryGetValue(this.Request.UserHostAddress, out key);
                DeviceInformation information = new DeviceInformation();
                ApplicationSettings.devices.TryGetValue(key, out information);
                // A fresh LogonDetails replaces the user's, and the entry is removed and added
                // again under the same key so the devices table holds the updated
                // DeviceInformation.
                information.setLogonDetails(new LogonDetails());
                ApplicationSettings.devices.Remove(key);
                ApplicationSettings.devices.Add(key, information);
                base.Server.Transfer("LdapLogin.aspx");
            }
            catch (Exception)
            {
            }
        }
        
        protected void btnSearch_Click(object sender, EventArgs e)
        {
        }

        protected void btnStore_Click(object sender, EventArgs e)
        {
        }
        
        protected void btnChangeCC_Click(object sender, EventArgs e)
        {

        }

        protected void Page_Load(object sender, EventArgs e)
        {
            try
            {
                string key = "";
                ApplicationSettings.deviceIPs.TryGetValue(this.Request.UserHostAddress, out key);
                DeviceInformation information = new DeviceInformation();
                ApplicationSettings.devices.TryGetValue(key, out information);
                LogonDetails logonDetails = information.getLogonDetails();
                this.userId = logonDetails.getUserID();
                this.deviceId = information.getDeviceID();
                this.webService = information.getWebServiceURL();
                // Application["WebService"] must be set; ToString on a missing value throws, which
                // skips the screen sizing below and leaves pagesize at 0.
                this.provider = this.Application["WebService"].ToString();
                int screenHeight = 0;
                try
                {
                    // Reads three characters from index 4 of a header such as "800x480", giving
                    // 480. With a four-digit width the slice starts at the 'x', the parse fails,
                    // and, as with a missing header, the fallback gives 480.
                    screenHeight = int.Parse(this.Request.Headers["device-ui-resolution"].Substring(4, 3));
                }
                catch (Exception)
                {
                    screenHeight = int.Parse("800x480".Substring(4, 3));
                }
                // Height 600 gives 8 rows, 480 to 599 gives 5, and under 480 gives 3; heights over
                // 600 match no branch and keep the field defaults.
                if (screenHeight == 600)
                {
                    this.pagesize = 8;
                    this.cellHeight = "207px";
                    this.imgsize2 = "100x60";
                    this.imgsize3 = "100x50";
                    this.width = "740px";
                    this.btnHeight = "55px";
                    this.btnWidth = "100px";
                }
                else if ((screenHeight < 600) && (screenHeight >= 480))
                {
                    this.pagesize = 5;
                    this.cellHeight = "105px";
                    this.imgsize2 = "100x60";
                    this.imgsize3 = "100x50";
                    this.width = "740px";
                    this.btnHeight = "55px";
                    this.btnWidth = "100px";
                }
                else if (screenHeight < 480)
                {
                    this.pagesize = 3;
                    this.cellHeight = "50px";
                    this.imgsize2 = "100x30";
                    this.imgsize3 = "60x30";
                    this.width = "640px";
                    this.btnHeight = "30px";
                    this.btnWidth = "100px";
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Holds one cost centre's values, all as strings, including the hasChildren and canSelect
        /// flags.
        /// </summary>
        public struct COST_CENTER
        {
            public string id;
            public string name;
            public string description;
            public string number;
            public string hasChildren;
            public string canSelect;
        }

        // Properties
        protected global_asax ApplicationInstance
        {
            get
            {
                // Typed views of the current application instance and profile; each cast throws if
                // the instance is of another type.
                return (global_asax)this.Context.ApplicationInstance;
            }
        }
        
        protected DefaultProfile Profile
        {
            get
            {
                return (DefaultProfile)this.Context.Profile;
            }
        }
    }
}
