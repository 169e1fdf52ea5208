/*
 * Serves as the entry page for a device. Page_Load first finds a device key for the client IP,
 * calling ApplicationSettings.getMacAddress only on that IP's first visit. It then loads that
 * device's DeviceInformation and LogonDetails from the shared static dictionaries, puts the
 * device's language strings into the session, and on a first load resets the session's navigation
 * and selection state. SNMP settings on the device decide what happens next. With device
 * authentication and a known user, the page tries a web-service login and transfers to the release
 * screen. Otherwise it clears the stored logon, checks the license to set Key and
 * Session["Message"], and redirects to LdapLogin when License=Ok is in the query string. Most
 * steps have their own empty catch, so a failing step leaves its defaults and the page still
 * renders.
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


public class _Default : System.Web.UI.Page
{
    protected string Interface = "";
    /// <summary>
    /// Page_Load sets this to "Error" when the license status is "Revoked" or empty, or when the
    /// device has no entry; btnExit_Click clears it.
    /// </summary>
    protected string Key = "";
    protected string errBITS = "";
    protected string errUF = "";

    protected Button btnLicense;
    protected Button btnExit;
    protected HtmlForm form1;

    protected void Page_Load(object sender, EventArgs e)
    {
        try
        {
            // Kept to record on the device entry as its current IP in the branch without device
            // authentication.
            String ipAddress = Request.UserHostAddress.ToString();
            // Becomes the value cached in deviceIPs for this client. That value is the key into
            // devices and capabilities, and it stays "" if the cache step throws.
            String deviceIP = "";

            try
            {
                if (ApplicationSettings.deviceIPs == null)
                {
                    ApplicationSettings.deviceIPs = new Dictionary<string, string>();
                }

                // Only the first request from an IP calls getMacAddress; later requests reuse the
                // cached value for as long as the application runs.
                if (!ApplicationSettings.deviceIPs.ContainsKey(Request.UserHostAddress))
                {
                    ApplicationSettings.deviceIPs.Add(Request.UserHostAddress, ApplicationSettings.getMacAddress(Request.UserHostAddress));
                }

                ApplicationSettings.deviceIPs.TryGetValue(Request.UserHostAddress, out deviceIP);
            }
            catch(Exception)
            {
            }

            // TryGetValue replaces this object and sets it to null for an unknown key.
            // getLogonDetails then throws into the empty catch, so logonDetails stays the fresh
            // empty LogonDetails below.
            DeviceInformation information = new DeviceInformation();
            LogonDetails logonDetails = new LogonDetails();

            try
            {
                ApplicationSettings.devices.TryGetValue(deviceIP, out information);
                logonDetails = information.getLogonDetails();
            }
            catch(Exception)
            {
            }

            try
            {
                // getLangCode("en-GB,en;q=0.9") gives "GB". A missing header makes getLangCode
                // return null, which this check turns into "GB".
                string language = getLangCode(Request.Headers["accept-language"]);
                if (string.IsNullOrEmpty(language))
                {
                    language = "GB";
                }

                List<int> stringIdList = new List<int>();
                List<int> imageIdList = new List<int>();

                stringIdList.Add(45000);
                imageIdList.Add(45100);

                // Retreive Language Strings
                ApplicationSettings.devices.TryGetValue(deviceIP, out information);

                // The request goes to the device's own web service URL. The parsed strings are
                // copied into Session["Strings"], which the other pages index by numeric id; if
                // any step throws, the session keeps its earlier strings.
                string languageResponse = WebRequestHandler.SendRequest(XMLCreator.GetLanguageStrings(information.getDeviceID(),
                    language, stringIdList, imageIdList), information.getWebServiceURL());

                XMLParser.ReadLanguageStrings(languageResponse);
                Session["Strings"] = ApplicationSettings.GetLangStrings(information.getDeviceID());
            }
            catch(Exception)
            {
            }

            // Session["Path"] must already be set, as LdapLogin does. If it is null, ToString
            // throws to the outer catch and nothing after this block runs.
            if (!IsPostBack)
            {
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

            // SNMP is addressed at the client IP, which is the device itself.
            SNMPUsageTracker.SNMPUtility snmpUtility = new SNMPUsageTracker.SNMPUtility();
            snmpUtility.setIPAddress(this.Request.UserHostAddress);

            bool mDeviceAuthentication = false;
            bool mBadgeAuthentication = false;
            bool mNetworkAuthentication = false;
            List<string> authenticationType = new List<string>();

            // Of the returned flags, only mDeviceAuthentication is used on this page.
            snmpUtility.GetAuthenticationSettings(out mBadgeAuthentication, out mDeviceAuthentication,
                                                    out mNetworkAuthentication, out authenticationType);

            if (mDeviceAuthentication)
            {
                // Only acts when the logon details already carry a user ID; with none, the page
                // just renders.
                if (!string.IsNullOrEmpty(logonDetails.getUserID()))
                {
                    List<string> capabilities = new List<string>();
                    // With no capability list stored for the device, the list is empty and the
                    // plain login path is taken.
                    if (!ApplicationSettings.capabilities.TryGetValue(deviceIP, out capabilities))
                    {
                        capabilities = new List<string>();
                    }

                    if (capabilities.Contains("CostCenterSelection"))
                    {
                        if (logonDetails.getForceCCSelection().ToString().Equals("yes", StringComparison.InvariantCultureIgnoreCase))
                        {
                            // Server.Transfer ends the request with a ThreadAbortException, which
                            // the empty catch blocks cannot swallow, so no code after a transfer
                            // runs.
                            Server.Transfer("CostCenters.aspx" + "?username=");
                        }
                        else
                        {
                            // just attempt a login anyway...
                            string deviceId = information.getDeviceID();
                            string userId = logonDetails.getUserID();

                            try
                            {
                                // Logs in with an empty cost centre list; any result other than
                                // "success" leaves the user on this page.
                                string request = XMLCreator.AttemptLoginWith(deviceId, userId, new ArrayList());
                                string response = WebRequestHandler.SendRequest(request, information.getWebServiceURL());
                                string result = XMLParser.LoginResultWithBudget(response);

                                if (result.Equals("success", StringComparison.InvariantCultureIgnoreCase))
                                {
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
                        // just attempt a login anyway...
                        string deviceId = information.getDeviceID();
                        string userId = logonDetails.getUserID();

                        try
                        {
                            string request = XMLCreator.AttemptLoginWith(deviceId, userId, new ArrayList());
                            string response = WebRequestHandler.SendRequest(request, information.getWebServiceURL());
                            string result = XMLParser.LoginResultWithBudget(response);

                            if (result.Equals("success", StringComparison.InvariantCultureIgnoreCase))
                            {
                                Server.Transfer("PrintReleaseScreen.aspx");
                            }
                        }
                        catch(Exception)
                        {
                        }
                    }
                }
            }
            else
            {
                try
                {
                    // Creates the shared maps on first use so that the Remove and Add below have a
                    // dictionary to work on.
                    if (ApplicationSettings.devices == null)
                    {
                        ApplicationSettings.devices = new Dictionary<string, DeviceInformation>();
                    }
                    if (ApplicationSettings.capabilities == null)
                    {
                        ApplicationSettings.capabilities = new Dictionary<string, List<string>>();
                    }

                    string webServiceURL = information.getWebServiceURL();

                    // Clears any logged-on user and records the current IP. Remove then Add puts
                    // the same object back under its key. A null information makes setLogonDetails
                    // throw first, so nothing is stored.
                    information.setLogonDetails(new LogonDetails());
                    information.setDeviceIP(ipAddress);

                    ApplicationSettings.devices.Remove(deviceIP);
                    ApplicationSettings.devices.Add(deviceIP, information);
                }
                catch (Exception)
                {
                }

                try
                {
                    ApplicationSettings.devices.TryGetValue(deviceIP, out information);

                    // An empty status counts as not activated, the same as "Revoked". A device
                    // with no entry throws here, and the catch gives the "not yet configured"
                    // message instead.
                    if (information.getLicenseStatus().Equals("Revoked", StringComparison.InvariantCultureIgnoreCase) ||
                       information.getLicenseStatus().Equals("", StringComparison.InvariantCultureIgnoreCase))
                    {
                        Key = "Error";
                        Session["Message"] = "The device license is not activated.";
                    }
                }
                catch (Exception)
                {
                    Key = "Error";
                    Session["Message"] = "The device is not yet configured.";
                }

                try
                {
                    // Without a License parameter, ToString on null throws and the empty catch
                    // skips the redirect.
                    string activate = Request.QueryString["License"].ToString();
                    Random rand = new Random();
                    int randNumber = rand.Next();

                    if (activate.Equals("Ok", StringComparison.InvariantCultureIgnoreCase))
                    {
                        // The random number makes each redirect URL different.
                        Response.Redirect("LdapLogin.aspx" + "?RandomKey=" + randNumber.ToString());
                    }
                }
                catch (Exception)
                {
                }
            }
        }
        catch (Exception)
        {
        }
    }

    protected void btnLicense_Click(object sender, EventArgs e)
    {
        // Goes to the login page without checking the license again.
        Response.Redirect("LdapLogin.aspx");
    }

    protected void btnExit_Click(object sender, EventArgs e)
    {
        Key = "";
    }

    /// <summary>
    /// Maps an Accept-Language value to a code. "en-GB" gives "GB", "en-US" and "en" give "EN", and
    /// "fr-FR" gives "fr" as sent. A value too short to cut, such as "en-G", makes Substring throw,
    /// and the catch returns the input unchanged; a null input is returned as null.
    /// </summary>
    private string getLangCode(string language)
    {
        try
        {
            string languageCode = language.Substring(0, 2);
            if (languageCode.Equals("en", StringComparison.InvariantCultureIgnoreCase))
            {
                if (language.Length > 3)
                {
                    string countryCode = language.Substring(3, 2);
                    if (countryCode.Equals("gb", StringComparison.InvariantCultureIgnoreCase))
                    {
                        return "GB";
                    }
                    else
                    {
                        return "EN";
                    }
                }
                else
                {
                    return "EN";
                }
            }
            else
            {
                return languageCode;
            }
        }
        catch (Exception)
        {
            return language;
        }
    }

    /// <summary>
    /// Typed accessor that casts Context.Profile to DefaultProfile.
    /// </summary>
    protected new DefaultProfile Profile
    {
        get
        {
            return ((DefaultProfile)(this.Context.Profile));
        }
    }
    /// <summary>
    /// Typed accessor that casts Context.ApplicationInstance to the application's global class.
    /// </summary>
    protected new ASP.global_asax ApplicationInstance
    {
        get
        {
            return ((ASP.global_asax)(this.Context.ApplicationInstance));
        }
    }
}
