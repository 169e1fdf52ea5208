/*
 * Code-behind for a page where a user is identified either by PIN or by username and password,
 * logged in through the print release web service, and transferred to the release screen.
 * Page_Load seeds the session path, paging and selection values on the first load, and reads the
 * device's capability list by the caller's IP on every request. btnLogin_Click identifies the user
 * through IdentifyUser. It may read the device's copy counters over SNMP as a starting reading,
 * asks the server to log the user in, and stores that reading on the device's logon details before
 * the transfer. The IP-to-MAC map and the devices table in PrintRelease.ApplicationSettings link
 * these steps.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Collections;

public partial class AutoLearnCard : System.Web.UI.Page
{
    /// <summary>
    /// Variable to represent the current interface the user is on.
    /// </summary>
    protected string Interface = "";

    /// <summary>
    /// To store the username
    /// </summary>
    protected string userName = "";

    /// <summary>
    /// To store the password per session
    /// </summary>
    protected string sessionPassword = "";

    /// <summary>
    /// Entries such as CopyAccounting and CostCenterSelection decide which steps btnLogin_Click
    /// runs. After Page_Load this is never null and falls back to an empty list.
    /// </summary>
    protected List<string> capabilities;

    protected string cardNumber = "";

    private string cardReader = "";

    /// <summary>
    /// To store the various languages supported by each device
    /// </summary>
    protected Dictionary<string, string> Strings = new Dictionary<string, string>();

    /// <summary>
    /// Initialises the session state on first load and reads the capabilities of the device.
    /// </summary>
    /// <param name="sender">The Page</param>
    /// <param name="e">The arguments</param>
    protected void Page_Load(object sender, EventArgs e)
    {
        try
        {
            if (!IsPostBack)
            {
                // Session["Strings"] must already hold a table that contains code 45047. Otherwise
                // the cast or the lookup throws, the catch skips the rest of this setup and the
                // capability lookup, and capabilities ends up empty.
                this.Session["Path"] = ((Dictionary<string, string>)this.Session["Strings"])["45047"].ToString();
                // PathArray starts with one entry, which is the same text as Session["Path"].
                var pathArray = new ArrayList();
                pathArray.Add(this.Session["Path"].ToString());
                this.Session["PathArray"] = pathArray;
                this.Session["ParentIds"] = new Stack<String>();
                this.Session["SelectedCCs"] = new ArrayList();
                this.Session["CurrPage"] = 0;
                this.Session["ListSize"] = 0;

                this.Session["CCCurrPage"] = 0;
                this.Session["CCListSize"] = 0;

                // SelectAll is stored here as a string, while StartupScreen stores a bool under
                // the same key.
                this.Session["SelectAll"] = "";
                this.Session["SelectedJobs"] = new ArrayList();

            }

            String macIP = "";
            // This part also runs on postbacks, so capabilities is read again on every request.
            PrintRelease.ApplicationSettings.deviceIPs.TryGetValue(Request.UserHostAddress, out macIP);
            if (!PrintRelease.ApplicationSettings.capabilities.TryGetValue(macIP, out capabilities))
            {
                capabilities = new List<string>();
            }
        }
        catch (Exception)
        { 
            capabilities = new List<string>();
        }
    }

    /// <summary>
    /// Identification by enetring of username and password.
    /// </summary>
    protected void btnLogin_Click(object sender, EventArgs e)
    {
        try
        {
            #region manual login

            String username = "";
            // A missing loginType makes ToString throw. The outer catch then ends the click with
            // no redirect.
            String mode = Request.Form["loginType"].ToString();

            if (mode.Equals("PIN", StringComparison.InvariantCultureIgnoreCase))
            {
                String PIN = Request.Form["txtPIN"].ToString();
                // IdentifyUser returns the parsed server result, or an empty string on any
                // exception.
                username = IdentifyUser("PIN", PIN, null, null);
            }
            else if (mode.Equals("UserNamePassword", StringComparison.InvariantCultureIgnoreCase))
            {
                // The entered credentials are also kept in the page fields userName and
                // sessionPassword, not only passed on.
                userName = Request.Form["txtUsername"].ToString();
                sessionPassword = Request.Form["txtPassword"].ToString();
                username = IdentifyUser("UserNamePassword", null, userName, sessionPassword);
            }

            String macIP = "";
            PrintRelease.ApplicationSettings.deviceIPs.TryGetValue(Request.UserHostAddress, out macIP);
            // no identification (another login type) or one that gave no user fails as well
            if (username != "fail" && username != "")
            {
                DeviceInformation deviceINFO = new DeviceInformation();
                // If macIP is not a known device, deviceINFO becomes null. The next call then
                // throws into the outer catch, so no error redirect happens.
                PrintRelease.ApplicationSettings.devices.TryGetValue(macIP, out deviceINFO);
                LogonDetails logonDetails = deviceINFO.getLogonDetails();

                // printColor and printBW are never assigned after this line, so any stored first
                // reading always has zero print counts.
                int printColor = 0, printBW = 0, copyColorSingle = 0,
                    copyBWSingle = 0, copyColorDuplex = 0, copyBWDuplex = 0,
                    copyColorLarge = 0, copyBWLarge = 0;

                Counters firstReading = new Counters();
                // counters the device does not give (-1, or an SNMP failure) are no first reading: none is
                // stored, and the logout counts no copies rather than all the device has made
                bool firstReadingTaken = true;

                // Without the CopyAccounting capability, all six copy counters stay 0 and
                // firstReadingTaken stays true, so an all-zero reading is stored.
                if (capabilities.Contains("CopyAccounting"))
                {
                    try
                    {
                        SNMPUsageTracker.SNMPUtility oSNMP = new SNMPUsageTracker.SNMPUtility();
                        oSNMP.setIPAddress(this.Request.UserHostAddress);

                        copyColorSingle = oSNMP.getColorSingleCopyCount();
                        copyBWSingle = oSNMP.getBWSingleCopyCount();

                        copyColorDuplex = oSNMP.getColorDuplexCopyCount();
                        copyBWDuplex = oSNMP.getBWDuplexCopyCount();

                        copyColorLarge = oSNMP.getColorLargeCopyCount();
                        copyBWLarge = oSNMP.getBWLargeCopyCount();
                        // All six counters must be 0 or more. One negative value, such as -1 for
                        // copyColorLarge alone, marks the whole reading as not taken.
                        firstReadingTaken = copyColorSingle >= 0 && copyBWSingle >= 0 && copyColorDuplex >= 0 && copyBWDuplex >= 0 && copyColorLarge >= 0 && copyBWLarge >= 0;
                    }
                    catch (Exception) { firstReadingTaken = false; }
                }

                if (capabilities.Contains("CostCenterSelection"))
                {
                    // A ForceCCSelection of "yes", in any letter case, sends the user to
                    // CostCenters.aspx first. The counters read above are not stored on that path.
                    if (logonDetails.getForceCCSelection().ToString().Equals("yes", StringComparison.InvariantCultureIgnoreCase))
                    {
                        // Without false, Redirect ends the response by throwing
                        // ThreadAbortException, which the outer catch takes.
                        Response.Redirect("CostCenters.aspx?username=" + username);
                    }
                    else
                    {
                        String DevID = deviceINFO.getDeviceID();
                        String userid = logonDetails.getUserID();

                        try
                        {
                            // An empty ArrayList is passed as the third argument, the same as in
                            // the branch without cost centres below.
                            String attemptLoginWithXML = XMLCreator.AttemptLoginWith(DevID, userid, new ArrayList());
                            String webServiceRespose = WebRequestHandler.SendRequest(attemptLoginWithXML, deviceINFO.getWebServiceURL());
                            // An empty or unreadable reply parses as "fail". Nothing is stored, no
                            // transfer happens, and the click ends on this page with no message.
                            string loginResult = XMLParser.LoginResultWithBudget(webServiceRespose);
                            if (loginResult.Equals("success", StringComparison.InvariantCultureIgnoreCase))
                            {
                                firstReading.setPrintColor(printColor);
                                firstReading.setPrintBW(printBW);

                                firstReading.setCopyColorSingle(copyColorSingle);
                                firstReading.setCopyBWSingle(copyBWSingle);

                                firstReading.setCopyColorDuplex(copyColorDuplex);
                                firstReading.setCopyBWDuplex(copyBWDuplex);

                                firstReading.setCopyColorLarge(copyColorLarge);
                                firstReading.setCopyBWLarge(copyBWLarge);
                                try
                                {
                                    // Stored through a new devices[macIP] lookup. Null is stored
                                    // when firstReadingTaken is false.
                                    PrintRelease.ApplicationSettings.devices[macIP].getLogonDetails().setFirstReading(firstReadingTaken ? firstReading : null);
                                }
                                catch { } 

                                // Server.Transfer runs PrintReleaseScreen.aspx within this request
                                // and then ends it by throwing ThreadAbortException, which the
                                // catch below takes.
                                Server.Transfer("PrintReleaseScreen.aspx");
                            }
                        }
                        catch (Exception)
                        { }
                    }
                }
                else
                {
                    // Devices without CostCenterSelection go through the same login, reading and
                    // transfer steps as the branch above, only without the forced cost-centre
                    // check.
                    String DevID = deviceINFO.getDeviceID();
                    String userid = logonDetails.getUserID();

                    try
                    {
                        String attemptLoginWithXML = XMLCreator.AttemptLoginWith(DevID, userid, new ArrayList());
                        String webServiceRespose = WebRequestHandler.SendRequest(attemptLoginWithXML, deviceINFO.getWebServiceURL());
                        string loginResult = XMLParser.LoginResultWithBudget(webServiceRespose);
                        if (loginResult.Equals("success", StringComparison.InvariantCultureIgnoreCase))
                        {
                            firstReading.setPrintColor(printColor);
                            firstReading.setPrintBW(printBW);

                            firstReading.setCopyColorSingle(copyColorSingle);
                            firstReading.setCopyBWSingle(copyBWSingle);

                            firstReading.setCopyColorDuplex(copyColorDuplex);
                            firstReading.setCopyBWDuplex(copyBWDuplex);

                            firstReading.setCopyColorLarge(copyColorLarge);
                            firstReading.setCopyBWLarge(copyBWLarge);

                            try
                            {
                                PrintRelease.ApplicationSettings.devices[macIP].getLogonDetails().setFirstReading(firstReadingTaken ? firstReading : null);
                            }
                            catch { }

                            Server.Transfer("PrintReleaseScreen.aspx");
                        }
                    }
                    catch (Exception)
                    { }
                }
            }
            else
            {
                // Only a failed identification leads to the error screen. A refused login after a
                // successful identification stays on this page.
                Response.Redirect("ErrorScreen.aspx?previousPage=AutoLearnCard");
            }

            #endregion
        }
        catch (Exception)
        { }
    }

    /// <summary>
    /// Goes to the Login screen
    /// </summary>
    public void btnCancel_Click(object sender, EventArgs e)
    {
        try
        {
            // This Redirect also throws ThreadAbortException to end the response, and the empty
            // catch takes it.
            Response.Redirect("LdapLogin.aspx");
        }
        catch (Exception)
        { }
    }

    /// <summary>
    /// Identifies the user in the systems
    /// </summary>
    /// <param name="type">identification type, PIN or UserNamePassword</param>
    /// <param name="data">the entered PIN</param>
    /// <param name="userName">the entered username</param>
    /// <param name="sessionPassword">the entered password</param>
    /// <returns>string userName</returns>
    protected String IdentifyUser(String type, String data, String userName, String sessionPassword)
    {
        // Sends an XMLCreator.AutoLearnCard request to the device's web service, carrying the
        // device ID, the MAC, the type and the entered values. The parsed result goes into
        // Session["userid"] and is also returned. Any exception, such as an unknown device that
        // leaves deviceInformation null, returns an empty string, which btnLogin_Click treats as
        // failure.
        try
        {
            String macIP = "";
            PrintRelease.ApplicationSettings.deviceIPs.TryGetValue(Request.UserHostAddress, out macIP);
            DeviceInformation deviceInformation = new DeviceInformation();
            PrintRelease.ApplicationSettings.devices.TryGetValue(macIP, out deviceInformation);
            string ident = WebRequestHandler.SendRequest(XMLCreator.AutoLearnCard(deviceInformation.getDeviceID(), macIP, type, data, userName, sessionPassword), deviceInformation.getWebServiceURL());
            string userid = XMLParser.UserIdentificationResult(ident);
            Session["userid"] = userid;
            return userid;
        }
        catch (Exception)
        {
            return "";
        }
    }
}
