/*
 * Starts a device's panel session. It resets the paging, selection and cost-centre state in
 * session and maps the caller's IP to the device's MAC address the first time that IP is seen.
 * When the device's LicenseStatus is "Ok", it logs out any user still set on devices without
 * DeviceLock and loads the device's language strings into session. A device with no record or with
 * another status sets Key to "Error" and stores a message. Last, a License=Ok query value
 * redirects to the print list when a user ID remains and to Login.aspx otherwise.
 */
using System;
using System.Collections;
using System.Globalization;
using System.Collections.Generic;
using System.Web.UI.HtmlControls;
namespace ValdaRex
{
    public class StartupScreen : System.Web.UI.Page
    {
        protected HtmlLink stylesheet;
        protected HtmlForm form1;
        protected List<string> capabilities;
        protected string Key = "";

        protected void Page_Load(object sender, EventArgs e)
        {
            try { stylesheet.Href = "Styles/" + Request.Headers["X-BC-Resolution"] + ".css"; }
            catch { }

            Session["CurrentPageCC"] = 0;
            Session["CurrentPage"] = 0;
            Session["CurrentPageDelete"] = 0;
            Session["SelectedJobs"] = new ArrayList();
            Session["SelectedJobsInfo"] = new List<ApplicationSettings.JOB_INFO>();
            Session["SelectAll"] = false;
            Session["TotalElements"] = 0;
            // CostCentres pops this stack to build the cost-centre path, so the stack starts empty
            // on every visit here.
            Session["ParentIDs"] = new Stack<String>();

            string macAddress = "";
            DeviceInformation deviceInfo = new DeviceInformation();

            try
            {
                // The mapping is added once per IP and is not refreshed here; the MAC is stored
                // without colons, so "0A:1B:2C:3D:4E:5F" becomes "0A1B2C3D4E5F". When the device
                // has no record, GetDeviceInfo returns null and this line throws, so macAddress
                // stays "", the lookup below finds no device, and the page shows the
                // not-configured message.
                if (!ApplicationSettings.DeviceIPs.ContainsKey(Request.UserHostAddress))
                    ApplicationSettings.DeviceIPs.Add(Request.UserHostAddress, ApplicationSettings.GetDeviceInfo(Request.UserHostAddress).mac_address.Replace(":", ""));

                ApplicationSettings.DeviceIPs.TryGetValue(Request.UserHostAddress, out macAddress);
            }
            catch (Exception) { }

            try
            {
                ApplicationSettings.Devices.TryGetValue(macAddress, out deviceInfo);

                if (deviceInfo.LicenseStatus.Equals("Ok", StringComparison.InvariantCultureIgnoreCase))
                {
                    ApplicationSettings.Devices.TryGetValue(macAddress, out deviceInfo);

                    try
                    {
                        capabilities = new List<string>();
                        ApplicationSettings.Capabilities.TryGetValue(macAddress, out capabilities);

                        // Devices with DeviceLock are not logged out here, and their LogonDetails
                        // are kept.
                        if (!capabilities.Contains("DeviceLock"))
                        {
                            string userId = deviceInfo.LogonDetails.UserID;

                            if (String.IsNullOrEmpty(userId))
                            {
                                ApplicationSettings.Devices[macAddress].LogonDetails = new LogonDetails();
                            }
                            else
                            {
                                string xmlToSend = XMLCreator.Logout(deviceInfo.DeviceID, deviceInfo.LogonDetails.UserID);
                                WebRequestHandler.SendResponse(xmlToSend, deviceInfo.WebServiceURL);

                                ApplicationSettings.Devices[macAddress].LogonDetails = new LogonDetails();
                            }
                        }
                    }
                    catch
                    {
                        // deviceInfo points at the same object as Devices[macAddress], so clearing
                        // LogonDetails here or above also clears what the redirect below reads,
                        // and the user is sent to Login.
                        ApplicationSettings.Devices[macAddress].LogonDetails = new LogonDetails();
                    }

                    string language = "";
                    try
                    {
                        // The first browser language picks the code. Exactly "en" becomes "gb",
                        // and other values become their two-letter code, so "de-DE" gives "de" and
                        // "en-US" gives "en". A missing header or an unknown culture gives "en".
                        language = Request.UserLanguages[0];

                        if (language.Equals("en", StringComparison.InvariantCultureIgnoreCase)) { language = "gb"; }
                        else
                        {
                            CultureInfo lang = new CultureInfo(language);
                            language = lang.TwoLetterISOLanguageName;
                        }
                    }
                    catch { language = "en"; }

                    List<int> stringIds = new List<int>();
                    List<int> contextIds = new List<int>();

                    // A single range is requested, from 45000 to 45100.
                    stringIds.Add(45000);
                    contextIds.Add(45100);

                    string xmlStrings = XMLCreator.GetLanguageStrings(deviceInfo.DeviceID, language, stringIds, contextIds);
                    string responseStrings = WebRequestHandler.SendRequest(xmlStrings, deviceInfo.WebServiceURL);
                    XMLParser.SendLanguageStrings(responseStrings);

                    // GetLangStrings returns an empty dictionary when nothing is stored for the
                    // device, so Session["Strings"] is never null on this path.
                    Session["Strings"] = ApplicationSettings.GetLangStrings(Request.UserHostAddress);
                }
                else
                {
                    Key = "Error";
                    Session["Message"] = "This device is not yet configured.";
                }
            }
            catch
            {
                Key = "Error";
                Session["Message"] = "This device is not yet configured.";
            }

            try
            {
                // Without a License query value this throws, so no redirect happens and the page
                // renders; only "Ok", in any case, redirects.
                string licenseStatus = Request.QueryString["License"].ToString();
                Random r = new Random();
                int randomKey = r.Next();

                if (licenseStatus.Equals("Ok", StringComparison.InvariantCultureIgnoreCase))
                {
                    if (deviceInfo.LogonDetails != null)
                    {
                        if (!String.IsNullOrEmpty(deviceInfo.LogonDetails.UserID))
                            Response.Redirect("PrintReleaseScreen.aspx?RandomKey=" + randomKey);
                        else
                            Response.Redirect("Login.aspx?RandomKey=" + randomKey, false);
                    }
                    else
                        Response.Redirect("Login.aspx?RandomKey=" + randomKey, false);
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Resets only the job-list page and selection, not the cost-centre, select-all or
        /// ParentIDs values that Page_Load also sets.
        /// </summary>
        private void SessionsToDefault()
        {
            Session["CurrentPage"] = 0;
            Session["SelectedJobs"] = new ArrayList();
            Session["SelectedJobsInfo"] = new List<ApplicationSettings.JOB_INFO>();
        }
    }
}
