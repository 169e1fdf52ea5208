/*
 * Registers and manages applications on a multifunction device through the setup library's facade.
 * Every handler reads the device address and admin password from the text boxes, queries the
 * device into an MFPConfig and builds a facade from it. Registration adds a browser launcher
 * application and then an authentication browser application. It uploads the login page and its
 * assets, enables printing without authentication, renames the External Apps button, logs out and
 * refreshes the list. Other handlers delete applications by name, change the authentication mode
 * and open the settings page. The settings page works from the list that GetApplicationList keeps
 * in session.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using DRADEVIO.OpenAPISDK.SequenceSetupLibrary;
using DRADEVIO.OpenAPISDK.SequenceSetupLibrary.IF.ApplicationInfoNS;
using DRADEVIO.OpenAPISDK.SequenceSetupLibrary.IF.ApplicationSettingNS;
using DRADEVIO.OpenAPISDK.SequenceSetupLibrary.IF.Common.FunctionVersionNS;
using DRADEVIO.OpenAPISDK.SequenceSetupLibrary.IF.DeviceSettingNS;
using System.IO;
using System.Text;
using DRADEVIO.OpenAPISDK.SequenceSetupLibrary.IF.DeviceContentsNS;
using PrintRelease_DradeVio.AppCode;

namespace PrintRelease_DradeVio.Install
{
    public partial class Install : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            try
            {
                // A missing IP parameter makes ToString throw, and the empty catch then leaves the
                // form blank.
                string ip = Request.QueryString["IP"].ToString();
                // A Pass value in the query string wins over Session["Pass"]. A request that
                // carries only IP is still filled from the password stored by btnSettings_Click.
                string pw = (Request.QueryString["Pass"] ?? Session["Pass"]).ToString();
                if (!string.IsNullOrEmpty(ip) && !string.IsNullOrEmpty(pw))
                {
                    txtIpAddress.Text = ip;
                    txtPassword.Text = pw;
                    // The list is loaded only on the first request, so a button postback does not
                    // query the device before its own handler runs.
                    if (!IsPostBack)
                    {
                        btnGetApps_Click(sender, e);
                    }
                }
            }
            catch
            {
            }
            // Copying the text into the value attribute makes the rendered box carry the password
            // again after each postback.
            txtPassword.Attributes.Add("value", txtPassword.Text);
        }

        protected void btnRegister_Click(object sender, EventArgs e)
        {
            try
            {
                //Get Values
                string ip = txtIpAddress.Text;
                string pw = txtPassword.Text;
                string name = txtName.Text;
                string url = txtURL.Text;

                // All four fields must be filled, or nothing is sent to the device.
                if (!string.IsNullOrEmpty(ip) && !string.IsNullOrEmpty(pw) && !string.IsNullOrEmpty(name) && !string.IsNullOrEmpty(url))
                {
                    //Get the Device information
                    MFPConfig mCfg = new MFPConfig();
                    mCfg.Address = ip;
                    mCfg.Password = pw;

                    mCfg.QueryMFP();

                    //Prepare App Info
                    AppConfig aCfg = new AppConfig();
                    aCfg.Name = name;
                    aCfg.ID = "BITSPR";
                    aCfg.FunctionVersionMajor = 1;
                    aCfg.FunctionVersionMinor = 0;
                    aCfg.Url = url;
                    // A malformed URL makes the Uri constructor throw, and the outer catch shows
                    // that message. The host is taken from this Uri below.
                    Uri u = new Uri(aCfg.Url);

                    MainControlManagerFacade mcmFacade = Common.CreateSetupManager(mCfg, true);

                    //Create the Browser Launcher application setting.
                    BrowserLauncherApplicationSetting browserLauncherSetting = new BrowserLauncherApplicationSetting();
                    // The launcher is numbered by the device, and the number comes back through
                    // applicationNo when it is registered.
                    browserLauncherSetting.AutoNumbering = true;
                    browserLauncherSetting.FunctionVersion = new FunctionVersion(ApplicationType.BrowserLauncher, aCfg.FunctionVersionMajor.ToString(), aCfg.FunctionVersionMinor.ToString());
                    browserLauncherSetting.ID = aCfg.ID;
                    browserLauncherSetting.Name = aCfg.Name;   //Add the application name here 
                    browserLauncherSetting.Url = u;
                    browserLauncherSetting.ShowToolBar = false;
                    browserLauncherSetting.ShowStatusBar = false;
                    browserLauncherSetting.Node = "Device";

                    AuthBrowserApplicationSetting authBrowserSetting = new AuthBrowserApplicationSetting();
                    authBrowserSetting.AutoNumbering = false;
                    // Number 10 is fixed. btnSettings_Click refuses number 10, and AutoLearnCard
                    // passes 10 with the ID "BITSAuth" when it requests a login.
                    authBrowserSetting.No = 10; // Set App No such that it appears at the end of the list
                    authBrowserSetting.FunctionVersion = new FunctionVersion(ApplicationType.AuthBrowser, aCfg.FunctionVersionMajor.ToString(), aCfg.FunctionVersionMinor.ToString());
                    authBrowserSetting.ID = "BITSAuth";
                    authBrowserSetting.Name = aCfg.Name + " - Authentication";   //Add the application name here 
                    // The Node is the launcher's name, so the authentication application is placed
                    // under the application registered just before it.
                    authBrowserSetting.Node = aCfg.Name;

                    authBrowserSetting.Browser.EnableStatusBar = false;
                    authBrowserSetting.Browser.Timeout = 60;
                    authBrowserSetting.Browser.Cookie = CookieType.Secure;
                    authBrowserSetting.Browser.PrimaryLocalContents = "LoginStatic.htm";
                    authBrowserSetting.Browser.SecondaryLocalContents = "LoginStatic.htm";
                    authBrowserSetting.Browser.FolderID = "BITSAuth";

                    authBrowserSetting.PrimaryServer.Address = u.Host;
                    authBrowserSetting.PrimaryServer.Port = 50005;
                    authBrowserSetting.PrimaryServer.Timeout = 60;

                    authBrowserSetting.SecondaryServer.Address = u.Host;
                    authBrowserSetting.SecondaryServer.Port = 50005;
                    authBrowserSetting.SecondaryServer.Timeout = 60;

                    authBrowserSetting.Function.UseAuthentication = true;
                    authBrowserSetting.Function.UseDefaultApplication = true;
                    authBrowserSetting.Function.UseCounterNotify = true;

                    int applicationNo, authnumber;
                    ConnectionResult cRes;

                    // Only a Failed result stops registration. Any other result goes on to
                    // register the applications.
                    cRes = mcmFacade.Login();
                    if (cRes == ConnectionResult.Failed)
                    {
                        throw new Exception("Failed to log in to MFP");
                    }

                    // The launcher is registered first. The authentication application is added
                    // only if this call succeeds.
                    cRes = mcmFacade.SetApplication(browserLauncherSetting, out applicationNo);

                    if (cRes == ConnectionResult.Success)
                    {
                        // A failed icon upload does not stop registration. The authentication
                        // application is still registered next.
                        if (mcmFacade.SetApplicationLogoIcon(applicationNo, aCfg.ID, AppDomain.CurrentDomain.BaseDirectory + "Install/AppIcon.pnl") == ConnectionResult.Failed)
                        {
                            string message = "";
                            try
                            {
                                message = message + " - " + GetLastConnectionError(mcmFacade) + Environment.NewLine;
                            }
                            catch
                            {
                            }
                        }

                        // When this call fails, no content is uploaded and the device is logged
                        // out before the error is read.
                        cRes = mcmFacade.SetApplication(authBrowserSetting, out authnumber);

                        if (cRes == ConnectionResult.Success)
                        {
                            string basePath = AppDomain.CurrentDomain.BaseDirectory;

                            // Upload Content to the Target Device
                            if (File.Exists(basePath + "LoginStatic.htm"))
                            {
                                // The page is read as UTF-8 and every "[KM_Client_URL]"
                                // placeholder is replaced by the entered URL. If LoginStatic.htm
                                // is missing, nothing is uploaded and no success message is shown,
                                // but the later steps still run.
                                string html = File.ReadAllText(basePath + "LoginStatic.htm", System.Text.Encoding.UTF8);
                                html = html.Replace("[KM_Client_URL]", url);

                                UTF8Encoding encoding = new UTF8Encoding();
                                MemoryStream htmlStream = new MemoryStream(encoding.GetBytes(html));

                                // This is called once, before the three uploads into the
                                // authentication application's folder.
                                mcmFacade.InitDeviceContentsSetting(false, 60000);

                                // The edited page is uploaded from memory under the name
                                // LoginStatic.htm, the same name set as the primary and secondary
                                // local contents above. The stream is closed once that upload
                                // returns.
                                HttpResultInfo httpresultInfo = mcmFacade.UploadContent(authBrowserSetting.ID, authBrowserSetting.Browser.FolderID, "LoginStatic.htm", htmlStream);
                                htmlStream.Close();
                                httpresultInfo = mcmFacade.UploadContent(authBrowserSetting.ID, authBrowserSetting.Browser.FolderID, basePath + "MidPageStyle.css"); //Upload CSS File
                                httpresultInfo = mcmFacade.UploadContent(authBrowserSetting.ID, authBrowserSetting.Browser.FolderID, basePath + "Images/logo.gif"); //Upload Image   

                                // httpresultInfo is reassigned by each upload, so this test sees
                                // only the result of the logo upload.
                                if (httpresultInfo.TotalStatus == true)
                                {
                                    txtName.Text = "";
                                    // After a successful upload the name is cleared, and the URL
                                    // box goes back to a template whose "[IPAddress]" is left for
                                    // the user to replace.
                                    txtURL.Text = "http://[IPAddress]:2526/StartupScreen.aspx";
                                    ShowMessageBox("Registration Successful");
                                }
                                else
                                {
                                    string info = " - " + httpresultInfo.ErrorInfomation.ErrorMessage + " (" + httpresultInfo.ErrorInfomation.ErrorResource + ")";
                                    ShowMessageBox("Content upload failed" + info);
                                }
                            }

                            //Enable print without authentication
                            try
                            {
                                // This step has its own try, so a failure here still lets the
                                // button rename and the logout run.
                                PrintWithoutAuthSetting pwoaSetting = new PrintWithoutAuthSetting(true);
                                cRes = mcmFacade.SetPrintWithoutAuthSetting(pwoaSetting);
                                if (cRes == ConnectionResult.Failed)
                                {
                                    ShowMessageBox("Failed to Enable \"Print Without Authentication\" : " + GetLastConnectionError(mcmFacade));
                                }
                            }
                            catch (Exception) { }

                            //Change the name of the ExternalApps button so that it opens only the Print Release App and Secure Queue
                            ChangeExternalAppButtonText(mcmFacade, "Secure Queue");

                            // The device is logged out before the list is read, and
                            // GetApplicationList makes no login call of its own.
                            mcmFacade.Logout();
                            GetApplicationList(mcmFacade);
                        }
                        else
                        {
                            // The error is read after the logout, from the facade's last
                            // connection error.
                            mcmFacade.Logout();
                            string message = GetLastConnectionError(mcmFacade);
                            ShowMessageBox("Registration failed (Authentication App)" + message);
                        }
                    }
                    else
                    {
                        mcmFacade.Logout();
                        string message = GetLastConnectionError(mcmFacade);
                        ShowMessageBox("Registration failed" + message);
                    }
                }
                else
                {
                    ShowMessageBox("Please Fill All Details");
                }
            }
            catch (Exception ex)
            {
                ShowMessageBox(ex.Message);
            }
        }

        protected void btnDelete_Click(object sender, EventArgs e)
        {
            try
            {
                //Get Values
                string ip = txtIpAddress.Text;
                string pw = txtPassword.Text;

                if (!string.IsNullOrEmpty(ip) && !string.IsNullOrEmpty(pw))
                {
                    // The selected entry's name alone picks which applications are deleted.
                    string appName = appList.SelectedValue;

                    //Get the Device information
                    MFPConfig mCfg = new MFPConfig();
                    mCfg.Address = ip;
                    mCfg.Password = pw;

                    mCfg.QueryMFP();

                    //Prepare App Info
                    AppConfig aCfg = new AppConfig();
                    aCfg.Name = appName;
                    aCfg.ID = "PrintRelease";
                    aCfg.FunctionVersionMajor = 1;
                    aCfg.FunctionVersionMinor = 0;

                    MainControlManagerFacade mcmFacade = Common.CreateSetupManager(mCfg, true);

                    ApplicationInfoCollection applist = new ApplicationInfoCollection();
                    if (mcmFacade.GetApplicationList(out applist) == ConnectionResult.Success)
                    {
                        foreach (ApplicationInfo item in applist)
                        {
                            // Every application whose name matches, ignoring case, is deleted.
                            // ShowMessageBox registers only one alert per request, so repeated
                            // matches show a single message.
                            if (item.Name.Equals(aCfg.Name, StringComparison.InvariantCultureIgnoreCase))
                            {
                                if (mcmFacade.DeleteApplication(item.No) == ConnectionResult.Failed)
                                {
                                    // The throw ends the loop, and the outer catch shows the
                                    // reason, so matches after this one are not tried.
                                    throw new Exception("Failed to delete " + aCfg.Name + " [Reason: " + GetLastConnectionError(mcmFacade) + "]");
                                }
                                else
                                {
                                    //Change the name of the ExternalApps button to APP so that it opens all the KM AppHub that are selected to be visible in the ExternalApp list
                                    if (!appName.Contains("Authentication"))
                                    {
                                        ChangeExternalAppButtonText(mcmFacade, "APP");
                                    }

                                    GetApplicationList(mcmFacade);
                                    ShowMessageBox("Application Deleted Successfully");
                                }
                            }
                        }
                    }
                }
                else
                {
                    ShowMessageBox("Please Fill MFP IP Address and Admin Password");
                }
            }
            catch (Exception ex)
            {
                ShowMessageBox(ex.Message);
            }
        }

        protected void btnGetApps_Click(object sender, EventArgs e)
        {
            try
            {
                //Get Values
                string ip = txtIpAddress.Text;
                string pw = txtPassword.Text;

                if (!string.IsNullOrEmpty(ip) && !string.IsNullOrEmpty(pw))
                {
                    //Get the Device information
                    MFPConfig mCfg = new MFPConfig();
                    mCfg.Address = ip;
                    mCfg.Password = pw;

                    mCfg.QueryMFP();

                    MainControlManagerFacade mcmFacade = Common.CreateSetupManager(mCfg, true);

                    GetApplicationList(mcmFacade);
                }
                else
                {
                    ShowMessageBox("Please Fill MFP IP Address and Admin Password");
                }
            }
            catch (Exception ex)
            {
                ShowMessageBox(ex.Message);
            }
        }

        /// <summary>
        /// Returns true when the device answered, even with an empty list, and false on a failed
        /// call or an exception.
        /// </summary>
        private bool GetApplicationList(MainControlManagerFacade mcmFacade)
        {
            try
            {
                appList.Items.Clear();

                ApplicationInfoCollection apList = new ApplicationInfoCollection();

                ConnectionResult cRes = mcmFacade.GetApplicationList(out apList);

                if (cRes == ConnectionResult.Success)
                {
                    // For an empty list, Session["ApplicationList"] is not updated and keeps
                    // whatever an earlier call stored.
                    if (apList.Count == 0)
                    {
                        appList.Items.Add("No Registered Applications");
                        appList.Enabled = false;
                        btnDelete.Enabled = false;
                        btnSettings.Enabled = false;
                        return true;
                    }

                    foreach (ApplicationInfo item in apList)
                    {
                        appList.Items.Add(item.Name);
                    }
                    // The drop-down items are added in collection order, so btnSettings_Click can
                    // use the selected index to pick the same entry from this stored list.
                    Session["ApplicationList"] = apList;

                    appList.Enabled = true;
                    btnDelete.Enabled = true;
                    btnSettings.Enabled = true;
                    // The first application is selected, so btnDelete_Click and btnSettings_Click
                    // always have a selection after a non-empty load.
                    appList.SelectedIndex = 0;
                    return true;
                }
                else
                {
                    string info = GetLastConnectionError(mcmFacade);
                    ShowMessageBox("Operation Failed" + info);
                    return false;
                }
            }
            catch (Exception ex)
            {
                ShowMessageBox(ex.Message);
                return false;
            }
        }

        protected void ShowMessageBox(string message)
        {
            // Only the first message in a request is shown. Later calls in the same request find
            // the key already registered and are dropped.
            if (!ClientScript.IsStartupScriptRegistered("MessageBox"))
            {
                String cstext = "<script language=javascript>\n";
                // JavaScriptStringEncode escapes quotes and line breaks, so the message cannot end
                // the alert's string early.
                cstext += "alert('" + HttpUtility.JavaScriptStringEncode(message) + "');\n";
                cstext += "</script>";
                ClientScript.RegisterStartupScript(typeof(Page), "MessageBox", cstext);
            }
        }

        protected void btnUpdate_Click(object sender, EventArgs e)
        {
            try
            {
                //Get Values
                string ip = txtIpAddress.Text;
                string pw = txtPassword.Text;

                if (!string.IsNullOrEmpty(ip) && !string.IsNullOrEmpty(pw))
                {
                    //Get the Device information
                    MFPConfig mCfg = new MFPConfig();
                    mCfg.Address = ip;
                    mCfg.Password = pw;

                    mCfg.QueryMFP();

                    bool IsClassicMode = false;
                    // Index 0 of cmbAuth selects classic mode. Any other index passes false.
                    if (cmbAuth.SelectedIndex == 0)
                    {
                        IsClassicMode = true;
                    }

                    string result = "";

                    // The outcome comes back as a bool, with the reason for a failure in result.
                    bool done = AppCode.Authentication.SetAuthMode(mCfg, IsClassicMode, out result);
                    if (done)
                    {
                        ShowMessageBox("Device Lock Configuration Updated");
                    }
                    else
                    {
                        ShowMessageBox("Update Failed - " + result);
                    }
                }
                else
                {
                    ShowMessageBox("Please enter the IP Address and the Admin Password of the device");
                }
            }
            catch (Exception ex)
            {
                ShowMessageBox(ex.Message);
            }
        }

        private string GetLastConnectionError(MainControlManagerFacade mcmFacade)
        {
            string message = "";
            try
            {
                // Takes the description of the first status error, prefixed with " - ". If any
                // part of that chain is missing, the throw is caught and "" is returned, so
                // callers can always append the value.
                message = " - " + mcmFacade.LastConnectionError.ErrorInfoList.StatusErrorInfo[0].Result.ErrorInfo.Description;
            }
            catch
            {

            }
            return message;
        }

        private void ChangeExternalAppButtonText(MainControlManagerFacade mcmFacade, string name)
        {
            try
            {
                // Any exception is swallowed, so a failed rename never stops registration or
                // deletion.
                mcmFacade.SetExternalAppsButtonName(name);
            }
            catch (Exception) { }
        }

        protected void btnSettings_Click(object sender, EventArgs e)
        {
            try
            {
                //Get Values
                string ip = txtIpAddress.Text;
                string pw = txtPassword.Text;
                int index = appList.SelectedIndex;

                if (!string.IsNullOrEmpty(ip) && !string.IsNullOrEmpty(pw))
                {
                    // The index refers to the list stored by the last successful
                    // GetApplicationList. With no stored list the cast gives null, and the indexer
                    // throws into the empty catch.
                    ApplicationInfoCollection apps = (ApplicationInfoCollection)Session["ApplicationList"];

                    int appno = apps[index].No;

                    // Number 10 is the authentication application registered in btnRegister_Click,
                    // which has no settings page here.
                    if (appno == 10)
                    {
                        ShowMessageBox("Please select the Print Release application and try again");
                        return;
                    }
                    // The password is kept in session so Page_Load can fill it again when a
                    // request brings only the IP.
                    Session["Pass"] = pw;
                    // The IP is URL-encoded. Response.Redirect ends the request with a
                    // ThreadAbortException, which the empty catch below absorbs.
                    Response.Redirect("/Install/Info.aspx?IP=" + HttpUtility.UrlEncode(ip) + "&AppNo=" + appno);
                }
                else
                {
                    ShowMessageBox("Please Fill MFP IP Address and Admin Password");
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
