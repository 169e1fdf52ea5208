/*
 * Runs on each visit to the startup page. It resets the paging and job-selection values in the
 * session, finds the calling device from the request's IP address, loads that device's language
 * strings from its web service, and then redirects to the release screen or the login screen. The
 * IP is mapped to a MAC address without colons through ApplicationSettings.DeviceIPs, and that MAC
 * is the key into ApplicationSettings.Devices, so both lookups must succeed before the later steps
 * see a device. Each stage sits in its own try block, so a failure in one stage does not stop the
 * next, which runs with whatever values were already set. When the device cannot be found or its
 * licence status is not Ok, Key and Session["Message"] are set to mark an error.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace PrintRelease_DradeVio
{
    public partial class StartupScreen : System.Web.UI.Page
    {
        protected System.Web.UI.HtmlControls.HtmlForm form1;

        /// <summary>
        /// Becomes "Error" when the device lookup fails or its LicenseStatus is not Ok, and stays
        /// empty otherwise. It is protected, so the page markup can read it.
        /// </summary>
        protected string Key = ""; 

        /// <summary>
        /// Every visit resets the per-session paging and selection state, then finds the device by
        /// the caller's IP, loads the language text and redirects to the next screen.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            // Every load, postbacks included, replaces these values. A return to this page
            // therefore always starts each paged list at page 0, with no jobs selected and
            // SelectAll false.
            Session["CurrentPageCC"] = 0;
            Session["CurrentPage"] = 0;
            Session["CurrentPageDelete"] = 0;
            Session["SelectedJobs"] = new System.Collections.ArrayList();
            Session["SelectedJobsInfo"] = new List<ApplicationSettings.JOB_INFO>();
            Session["SelectAll"] = false;
            Session["TotalElements"] = 0;
            Session["ParentIDs"] = new Stack<string>();

            // Stays empty unless the IP-to-MAC step below completes. The later lookups by this key
            // then find no device.
            String macAddress = "";

            // TryGetValue below replaces this instance and leaves di null when the MAC is not a
            // known device, so this object is never actually used.
            DeviceInformation di = new DeviceInformation();

            //Getting the UUID              
            DRADEVIO.OpenAPISDK.SequenceSetupLibrary.MainControlManagerFacade mmf = ApplicationSettings.GetDeviceInfo(Request.UserHostAddress);

            try
            {
                // The device MAC address with colons removed is the key into Devices. If the
                // device lookup fails, macAddress stays empty and the later lookups fail silently.
                if (!ApplicationSettings.DeviceIPs.ContainsKey(Request.UserHostAddress))
                    ApplicationSettings.DeviceIPs.Add(Request.UserHostAddress,
                        mmf.DeviceInfo.NetworkInformation.MacAddress.Replace(":", ""));
                // The SDK is asked for the MAC only on the first visit from an IP. Later visits
                // from the same IP reuse the cached value and do not read mmf for it.
                ApplicationSettings.DeviceIPs.TryGetValue(Request.UserHostAddress, out macAddress);
            }
            catch (Exception ex)
            {
            }

            // QueryString returns null for a missing parameter, so ToString throws and the empty
            // catch turns that into no action.
            try
            {
                // A return from the static login page clears the stored logon, so the next check
                // sends the user back to login.
                string previousPage = Request.QueryString["previousPage"].ToString();
                if (previousPage.Equals("LoginStatic", StringComparison.InvariantCultureIgnoreCase))
                {
                    ApplicationSettings.Devices[macAddress].LogonDetails = new LogonDetails();
                }
                    
            }
            catch(Exception ex)
            {
            }

            try
            {
                ApplicationSettings.Devices.TryGetValue(macAddress, out di);

                // If the device is missing, di is null and the catch below shows the
                // not-configured message.
                if (di.LicenseStatus.Equals("Ok", StringComparison.InvariantCultureIgnoreCase))
                {
                    // EN stays in place when the panel language cannot be read, for example when
                    // mmf or any object on its DeviceInfo chain is null.
                    String language = "EN";
                    try
                    {
                         string locCode = mmf.DeviceInfo.PanelInformation.PanelLanguageSetting.CurrentLanguage;
                         // A CurrentLanguage of "3", for example, goes through GetLanguageCode and
                         // comes back as "DE".
                         language = GetLanguageCode(locCode);
                         
                    }
                    catch { }

                    // The two lists are index-aligned, and each range takes one entry in each
                    // list. Only one range is requested here.
                    List<int> rangeFrom = new List<int>();
                    List<int> rangeTo = new List<int>();

                    // The bounds 45000 and 45100 are passed to the language-string request as a
                    // pair. The error screen reads its keys from within this range.
                    rangeFrom.Add(45000);
                    rangeTo.Add(45100);

                    String requestString = XMLCreator.GetLanguageStrings(di.DeviceID, language, rangeFrom, rangeTo);

                    // SendRequest returns an empty string on any network or HTTP failure.
                    // SendLanguageStrings then returns "fail" without changing the stored table,
                    // and that result is ignored here.
                    string response = WebRequestHandler.SendRequest(requestString, di.WebServiceURL);
                    // Stores the parsed texts in ApplicationSettings.LangStrings under the reply's
                    // deviceid attribute, replacing that device's earlier table.
                    XMLParser.SendLanguageStrings(response);
                    // Read back from the shared store only after the parse, so these three calls
                    // must stay in this order.
                    Session["Strings"] = ApplicationSettings.GetLangStrings(di.DeviceID);
                }
                else
                {
                    // Reached when the device exists but its LicenseStatus is anything other than
                    // "Ok". The comparison ignores case.
                    Key = "Error";
                    Session["Message"] = "This device is not yet configured.";
                }

            }
            catch (Exception ex)
            {
                // Any exception in the block above lands here with the same message. That includes
                // one thrown by the language request after the licence check has already passed.
                Key = "Error";
                Session["Message"] = "This device is not yet configured.";
            }

            try
            {
                // A missing License query parameter throws here and skips every redirect, so the
                // page renders as it is.
                string licenseStatus = Request.QueryString["License"].ToString();
                Random r = new Random();
                // The random number is appended to each redirect URL, so every redirect carries a
                // different query string.
                int randomKey = r.Next();

                // Only the License query parameter decides whether a redirect happens. The stored
                // LicenseStatus checked above plays no part here, and any other value leaves the
                // page to render.
                if (licenseStatus.Equals("Ok", StringComparison.InvariantCultureIgnoreCase))
                {
                    // With auth setting "4", a user who is already logged on goes straight to the
                    // release screen. Otherwise the user goes to login.
                    if (mmf.DeviceInfo.AuthenticationInformation.AuthSetting.Equals("4", StringComparison.InvariantCultureIgnoreCase))
                    {
                        // Set to true here and to false in the other branch, so it always matches
                        // the device's auth setting from the latest startup visit.
                        Session["AuthEnabled"] = true;
                        // If di is null because the device was not found, this line throws and no
                        // redirect happens.
                        if (di.LogonDetails != null)
                        {
                            if (!string.IsNullOrEmpty(di.LogonDetails.UserID))
                            {
                                // Without false, Redirect ends the response by throwing
                                // ThreadAbortException, which the outer catch swallows.
                                Response.Redirect("PrintReleaseScreen.aspx?RandomKey=" + randomKey);
                            }
                            else
                            {
                                Response.Redirect("Login.aspx?RandomKey=" + randomKey, false);
                            }

                        }
                        else
                        {
                            Response.Redirect("Login.aspx?RandomKey=" + randomKey, false);
                        }
                    }
                    else
                    {
                        Session["AuthEnabled"] = false;
                        // With authentication off, any stored user is logged out on the server and
                        // the logon details are always reset before going to login.
                        try
                        {
                            // If di or its LogonDetails is null, reading UserID throws, and the
                            // catch below still resets the logon details.
                            string logoutUser = di.LogonDetails.UserID;
                            if (string.IsNullOrEmpty(logoutUser))
                            {
                                ApplicationSettings.Devices[macAddress].LogonDetails = new LogonDetails();
                            }
                            else
                            {
                                string requestS = XMLCreator.Logout(di.DeviceID, di.LogonDetails.UserID);
                                // SendResponse ignores the reply and swallows any error, so the
                                // reset on the next line runs even when the logout request fails.
                                WebRequestHandler.SendResponse(requestS, di.WebServiceURL);
                                ApplicationSettings.Devices[macAddress].LogonDetails = new LogonDetails();
                            }
                        }
                        catch
                        {
                            ApplicationSettings.Devices[macAddress].LogonDetails = new LogonDetails();
                        }
                        // Every path through the non-"4" branch that does not throw ends with this
                        // redirect to login.
                        Response.Redirect("Login.aspx?RandomKey=" + randomKey, false);
                    }
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Resets a subset of the keys that Page_Load sets: the release-list page number and both
        /// job-selection collections.
        /// </summary>
        private void SessionsToDefault()
        {
            Session["CurrentPage"] = 0;
            Session["SelectedJobs"] = new System.Collections.ArrayList();
            Session["SelectedJobsInfo"] = new List<ApplicationSettings.JOB_INFO>();
        }

        /// <summary>
        /// Maps the panel language number from the SDK to a two-letter code. Values 17 and 18 both
        /// map to ZH, and unknown values fall back to EN.
        /// </summary>
        private string GetLanguageCode(string id)
        {
            // The switch itself cannot throw, and a null id falls through to default, so both the
            // catch and default give the same EN fallback.
            try
            {
                string code = "";
                // Matching is an exact string comparison. "02" or " 2" does not match "2", so
                // either one returns EN.
                switch (id)
                {
                    case "1":
                        code =
                            "JA";
                        break;
                    case "2":
                        code =
                            "EN";
                        break;
                    case "3":
                        code =
                            "DE";
                        break;
                    case "4":
                        code =
                            "FR";
                        break;
                    case "5":
                        code =
                            "IT";
                        break;
                    case "6":
                        code =
                            "NL";
                        break;
                    case "7":
                        code =
                            "ES";
                        break;
                    case "8":
                        code =
                            "DA";
                        break;
                    case "9":
                        code =
                            "CS";
                        break;
                    case "10":
                        code =
                            "PT";
                        break;
                    case "11":
                        code =
                            "SV";
                        break;
                    case "12":
                        code =
                            "NO";
                        break;
                    case "13":
                        code =
                            "FI";
                        break;
                    case "14":
                        code =
                            "HU";
                        break;
                    case "15":
                        code =
                            "EL";
                        break;
                    case "16":
                        code =
                            "TR";
                        break;
                    case "17":
                        code =
                            "ZH";
                        break;
                    case "18":
                        code =
                            "ZH";
                        break;
                    case "19":
                        code =
                            "KO";
                        break;
                    case "20":
                        code =
                            "RU";
                        break;
                    case "21":
                        code =
                            "HR";
                        break;
                    case "22":
                        code =
                            "UK";
                        break;
                    case "23":
                        code =
                            "RO";
                        break;
                    case "24":
                        code =
                            "SK";
                        break;
                    case "25":
                        code =
                            "AR";
                        break;
                    case "26":
                        code =
                            "TH";
                        break;
                    case "27":
                        code =
                            "MS";
                        break;
                    case "28":
                        code =
                            "PL";
                        break;
                    case "29":
                        code =
                            "CA";
                        break;
                    case "30":
                        code =
                            "SL";
                        break;
                    default:
                        code =
                            "EN"; 
                        break;
                }
                return code;
            }
            catch
            {
                return "EN";
            }
        }
    }
}
