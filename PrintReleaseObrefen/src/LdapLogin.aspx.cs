/*
 * Handles login on the device. Page_Load resets the session navigation state on a first load,
 * rooting the path at language string 45047, and loads the device's capability list.
 * btnLogin_Click identifies the user by PIN or by username and password through the web service,
 * and btnCard_Click uses the logon details already stored for the device. When the device has the
 * CopyAccounting capability, both handlers read its copy counters over SNMP as a first reading.
 * They then either transfer to CostCenters or attempt a login; on success they store the reading
 * on the device's logon details, which PrintReleaseScreen's logout subtracts, and transfer to the
 * release screen.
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

public class LdapLogin : System.Web.UI.Page
{
    protected string Interface = "";
    protected string userName = "";
    protected string sessionPassword = "";
    private string cardReader = "";
    /// <summary>
    /// Set from the posted value of the card button; the login requests themselves use the user ID
    /// from the stored logon details.
    /// </summary>
    protected string cardNumber = "";
    protected Dictionary<string, string> Strings = new Dictionary<string, string>();
    /// <summary>
    /// Page_Load leaves this non-null on every path, and the click handlers depend on that because
    /// they run after Page_Load on a postback.
    /// </summary>
    protected List<string> capabilities;

    protected Button btnLogin;
    protected Button btnCard;
    protected Button btnNetwork;
    protected HtmlForm form1;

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

    protected void Page_Load(object sender, EventArgs e)
    {
        try
        {
            if (!IsPostBack)
            {
                // Sets the root path that Default's first-load reset later reads. If the strings
                // are not in the session, this throws, the rest of the reset is skipped and
                // capabilities becomes empty.
                Session["Path"] = ((Dictionary<string, string>)Session["Strings"])["45047"].ToString();
                ArrayList pathArray = new ArrayList();
                pathArray.Add(Session["Path"].ToString());
                Session["PathArray"] = pathArray;
                Session["ParentIds"] = new Stack<string>();
                Session["SelectedCCs"] = new ArrayList();

                Session["CurrPage"] = 0;
                Session["ListSize"] = 0;
                Session["CCCurrPage"] = 0;
                Session["CCListSize"] = 0;
                Session["SelectAll"] = "";
                Session["SelectedJobs"] = new ArrayList();
                Session["SearchText"] = "";
            }

            string macAddress = "";
            // An IP missing from deviceIPs gives a null key. capabilities.TryGetValue then throws
            // ArgumentNullException, and the catch below sets an empty list.
            ApplicationSettings.deviceIPs.TryGetValue(Request.UserHostAddress, out macAddress);
            if (!ApplicationSettings.capabilities.TryGetValue(macAddress, out capabilities))
            {
                capabilities = new List<string>();
            }
        }
        catch(Exception)
        {
            capabilities = new List<string>();
        }
    }

    protected void btnLogin_Click(object sender, EventArgs e)
    {
        try
        {
            string userId = "";
            // Without a loginType field, ToString on null throws to the outer catch and the page
            // simply renders again.
            string loginType = Request.Form["loginType"].ToString();

            if (loginType.Equals("PIN", StringComparison.InvariantCultureIgnoreCase))
            {
                string pin = Request.Form["txtPIN"].ToString();
                // For a PIN, the PIN goes in the data argument and the name and password arguments
                // are null.
                userId = IdentifyUser("PIN", pin, null, null);
            }
            else if (loginType.Equals("UserNamePassword", StringComparison.InvariantCultureIgnoreCase))
            {
                userName = Request.Form["txtUsername"].ToString();
                sessionPassword = Request.Form["txtPassword"].ToString();
                userId = IdentifyUser("UserNamePassword", null, userName, sessionPassword);
            }

            string macAddress = "";
            ApplicationSettings.deviceIPs.TryGetValue(Request.UserHostAddress, out macAddress);

            // no identification (another login type) or one that gave no user fails as well
            if (userId != "fail" && userId != "")
            {
                // An unknown device leaves information null, so getLogonDetails throws to the
                // outer catch with no redirect.
                DeviceInformation information = new DeviceInformation();
                ApplicationSettings.devices.TryGetValue(macAddress, out information);

                LogonDetails logonDetails = information.getLogonDetails();

                // The print counters are never read on this page, so every stored first reading
                // has 0 for both.
                int printColor = 0;
                int printBW = 0;

                int copyColorSingle = 0;
                int copyBWSingle = 0;
                int copyColorDuplex = 0;
                int copyBWDuplex = 0;
                int copyColorLarge = 0;
                int copyBWLarge = 0;

                Counters firstReading = new Counters();
                // counters the device does not give (-1, or an SNMP failure) are no first reading: none is
                // stored, and the logout counts no copies rather than all the device has made
                bool firstReadingTaken = true;

                // Without CopyAccounting, all six copy counters stay 0 and firstReadingTaken stays
                // true, so a reading of all zeros is stored.
                if (capabilities.Contains("CopyAccounting"))
                {
                    try
                    {
                        SNMPUsageTracker.SNMPUtility snmpUtility = new SNMPUsageTracker.SNMPUtility();
                        snmpUtility.setIPAddress(this.Request.UserHostAddress);

                        copyColorSingle = snmpUtility.getColorSingleCopyCount();
                        copyBWSingle = snmpUtility.getBWSingleCopyCount();
                        copyColorDuplex = snmpUtility.getColorDuplexCopyCount();
                        copyBWDuplex = snmpUtility.getBWDuplexCopyCount();
                        copyColorLarge = snmpUtility.getColorLargeCopyCount();
                        copyBWLarge = snmpUtility.getBWLargeCopyCount();
                        firstReadingTaken = copyColorSingle >= 0 && copyBWSingle >= 0 && copyColorDuplex >= 0 && copyBWDuplex >= 0 && copyColorLarge >= 0 && copyBWLarge >= 0;
                    }
                    catch(Exception)
                    {
                        firstReadingTaken = false;
                    }
                }

                if (capabilities.Contains("CostCenterSelection"))
                {
                    if (logonDetails.getForceCCSelection().ToString().Equals("yes", StringComparison.InvariantCultureIgnoreCase))
                    {
                        // The CostCenters query carries the user ID returned by identification.
                        Server.Transfer("CostCenters.aspx" + "?username=" + userId);
                    }
                    else
                    {
                        // Just attempt a login anyway...
                        string deviceId = information.getDeviceID();
                        // The login uses the user ID in the device's logon details, not the
                        // identification result, which only decides whether this block runs.
                        string employeeNumber = logonDetails.getUserID();

                        try
                        {
                            // Logs in with an empty cost centre list; any result other than
                            // "success" leaves the user on the login page with nothing stored.
                            string reqMessage = XMLCreator.AttemptLoginWith(deviceId, employeeNumber, new ArrayList());
                            string respMessage = WebRequestHandler.SendRequest(reqMessage, information.getWebServiceURL());
                            string result = XMLParser.LoginResultWithBudget(respMessage);

                            if (result.Equals("success", StringComparison.InvariantCultureIgnoreCase))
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
                                    // The indexer throws KeyNotFoundException if the entry is
                                    // gone. The empty catch lets the transfer still happen, only
                                    // without a first reading.
                                    ApplicationSettings.devices[macAddress].getLogonDetails().setFirstReading(firstReadingTaken ? firstReading : null);
                                }
                                catch
                                { }

                                // The transfer ends the request with a ThreadAbortException, so
                                // the catch below does not stop it.
                                Server.Transfer("PrintReleaseScreen.aspx");
                            }
                        }
                        catch(Exception)
                        {
                        }
                    }
                }
                else
                {
                    // Just attempt a login anyway...
                    string deviceId = information.getDeviceID();
                    string employeeNumber = logonDetails.getUserID();

                    try
                    {
                        string reqMessage = XMLCreator.AttemptLoginWith(deviceId, employeeNumber, new ArrayList());
                        string respMessage = WebRequestHandler.SendRequest(reqMessage, information.getWebServiceURL());
                        string result = XMLParser.LoginResultWithBudget(respMessage);

                        if (result.Equals("success", StringComparison.InvariantCultureIgnoreCase))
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
                                ApplicationSettings.devices[macAddress].getLogonDetails().setFirstReading(firstReadingTaken ? firstReading : null);
                            }
                            catch
                            { }

                            Server.Transfer("PrintReleaseScreen.aspx");
                        }
                    }
                    catch(Exception)
                    {
                    }
                }
            }
            else
            {
                // Redirect without a second argument ends the response at once.
                Response.Redirect("ErrorScreen.aspx");
            }
        }
        catch(Exception)
        {
        }
    }

    public void btnCard_Click(object sender, EventArgs e)
    {
        try
        {
            string macAddress = "";
            ApplicationSettings.deviceIPs.TryGetValue(Request.UserHostAddress, out macAddress);
            // Reads the posted value of the card button.
            cardNumber = Request.Form["btnCard"].ToString();

            DeviceInformation information = new DeviceInformation();
            ApplicationSettings.devices.TryGetValue(macAddress, out information);

            // This handler sends nothing to the identification service; it relies on a user ID
            // already stored in the device's logon details.
            LogonDetails logonDetails = information.getLogonDetails();

            int printColor = 0;
            int printBW = 0;

            int copyColorSingle = 0;
            int copyBWSingle = 0;
            int copyColorDuplex = 0;
            int copyBWDuplex = 0;
            int copyColorLarge = 0;
            int copyBWLarge = 0;

            Counters firstReading = new Counters();
            // counters the device does not give (-1, or an SNMP failure) are no first reading: none is
            // stored, and the logout counts no copies rather than all the device has made
            bool firstReadingTaken = true;

            if (capabilities.Contains("CopyAccounting"))
            {
                try
                {
                    SNMPUsageTracker.SNMPUtility snmpUtility = new SNMPUsageTracker.SNMPUtility();
                    snmpUtility.setIPAddress(this.Request.UserHostAddress);

                    copyColorSingle = snmpUtility.getColorSingleCopyCount();
                    copyBWSingle = snmpUtility.getBWSingleCopyCount();
                    copyColorDuplex = snmpUtility.getColorDuplexCopyCount();
                    copyBWDuplex = snmpUtility.getBWDuplexCopyCount();
                    copyColorLarge = snmpUtility.getColorLargeCopyCount();
                    copyBWLarge = snmpUtility.getBWLargeCopyCount();
                    firstReadingTaken = copyColorSingle >= 0 && copyBWSingle >= 0 && copyColorDuplex >= 0 && copyBWDuplex >= 0 && copyColorLarge >= 0 && copyBWLarge >= 0;
                }
                catch (Exception)
                {
                    firstReadingTaken = false;
                }
            }

            // Puts the stored user ID into the session, as IdentifyUser does for the other login
            // types.
            Session["userid"] = logonDetails.getUserID();

            if (capabilities.Contains("CostCenterSelection"))
            {
                if (logonDetails.getForceCCSelection().ToString().Equals("yes", StringComparison.InvariantCultureIgnoreCase))
                {
                    // Forced cost centre selection goes to CostCenters with the stored user ID,
                    // and no first reading is stored on this path.
                    Server.Transfer("CostCenters.aspx" + "?username=" + logonDetails.getUserID());
                }
                else
                {
                    // Just attempt a login anyway...
                    string deviceId = information.getDeviceID();
                    string employeeNumber = logonDetails.getUserID();

                    try
                    {
                        string reqMessage = XMLCreator.AttemptLoginWith(deviceId, employeeNumber, new ArrayList());
                        string respMessage = WebRequestHandler.SendRequest(reqMessage, information.getWebServiceURL());
                        string result = XMLParser.LoginResultWithBudget(respMessage);

                        if (result.Equals("success", StringComparison.InvariantCultureIgnoreCase))
                        {
                            firstReading.setPrintColor(printColor);
                            firstReading.setPrintBW(printBW);
                            firstReading.setCopyColorSingle(copyColorSingle);
                            firstReading.setCopyBWSingle(copyBWSingle);
                            firstReading.setCopyColorDuplex(copyColorDuplex);
                            firstReading.setCopyBWDuplex(copyBWDuplex);
                            firstReading.setCopyColorLarge(copyColorLarge);
                            firstReading.setCopyBWLarge(copyBWLarge);

                            // Same storage as in btnLogin_Click: a null reading is stored when the
                            // counters were not usable, and a missing device entry is ignored.
                            try
                            {
                                ApplicationSettings.devices[macAddress].getLogonDetails().setFirstReading(firstReadingTaken ? firstReading : null);
                            }
                            catch
                            { }

                            Server.Transfer("PrintReleaseScreen.aspx");
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            else
            {
                // just attempt a login anyway...
                string deviceId = information.getDeviceID();
                string employeeNumber = logonDetails.getUserID();

                try
                {
                    string reqMessage = XMLCreator.AttemptLoginWith(deviceId, employeeNumber, new ArrayList());
                    string respMessage = WebRequestHandler.SendRequest(reqMessage, information.getWebServiceURL());
                    string result = XMLParser.LoginResultWithBudget(respMessage);

                    if (result.Equals("success", StringComparison.InvariantCultureIgnoreCase))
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
                            ApplicationSettings.devices[macAddress].getLogonDetails().setFirstReading(firstReadingTaken ? firstReading : null);
                        }
                        catch
                        { }

                        Server.Transfer("PrintReleaseScreen.aspx");
                    }
                }
                catch (Exception)
                {
                }
            }
        }
        catch(Exception)
        {
        }
    }

    /// <summary>
    /// Builds an identification request from the device ID, the device key, the login type and
    /// whichever credentials apply, and sends it to the device's web service. The parsed result is
    /// stored in Session["userid"] and returned. Any exception, such as an unknown device or a
    /// failed request, returns "fail" and leaves the session value unchanged.
    /// </summary>
    protected string IdentifyUser(string type, string data, string userName, string sessionPassword)
    {
        try
        {
            string macAddress = "";
            ApplicationSettings.deviceIPs.TryGetValue(Request.UserHostAddress, out macAddress);

            DeviceInformation information = new DeviceInformation();
            ApplicationSettings.devices.TryGetValue(macAddress, out information);

            string request = XMLCreator.IdentifyUser(information.getDeviceID(), macAddress, type, data, userName, sessionPassword);
            string response = WebRequestHandler.SendRequest(request, information.getWebServiceURL());
            string result = XMLParser.UserIdentificationResult(response);

            Session["userid"] = result;
            return result;
        }
        catch (Exception)
        {
            return "fail";
        }
    }

    public void btnNetwork_Click(object sender, EventArgs e)
    {
    }
}
