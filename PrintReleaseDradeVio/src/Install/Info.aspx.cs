/*
 * Shows the current settings of two device applications. Page_Load reads the device IP and
 * application number from the query string and the admin password from the session.
 * GetApplicationSettings then fetches the browser-launcher application at that number and the
 * authentication-browser application at fixed slot 10, and copies their names, addresses and
 * server details into the text boxes. Every failure is reported through a JavaScript alert, and
 * the OK button returns to the install page for the same IP.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using PrintRelease_DradeVio.AppCode;
using SequenceSetupLibrary = DRADEVIO.OpenAPISDK.SequenceSetupLibrary;

namespace PrintRelease_DradeVio.Install
{
    public partial class Info : System.Web.UI.Page
    {
        string ipAddress = "";
        string password = "";
        int appNo;

        /// <summary>
        /// A missing IP, AppNo or session password makes ToString or int.Parse throw, which is
        /// shown as an alert. Settings are fetched only on requests that are not callbacks.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            try
            {
                this.ipAddress = Request.QueryString["IP"].ToString();
                this.password = Session["Pass"].ToString();
                this.appNo = int.Parse(Request.QueryString["AppNo"].ToString());
                if (!IsCallback)
                {
                    GetApplicationSettings(this.ipAddress, this.password, this.appNo);
                }
            }
            catch (Exception ex)
            {
                this.ShowMessageBox(ex.Message);
            }
        }

        /// <summary>
        /// The two fetches sit in separate try blocks, so a failure fetching the launcher
        /// application does not stop the authentication-browser fetch.
        /// </summary>
        private void GetApplicationSettings(string ipAddress, string password, int appNo)
        {
            try
            {
                // Check MFP
                if (!String.IsNullOrEmpty(ipAddress) && !String.IsNullOrEmpty(password))
                {
                    MFPConfig mfp = new MFPConfig();
                    mfp.Address = ipAddress;
                    mfp.Password = password;


                    //Browser Launcher ----

                    SequenceSetupLibrary.MainControlManagerFacade mainControl = Common.CreateSetupManager(mfp, true);

                    try
                    {
                        SequenceSetupLibrary.IF.ApplicationSettingNS.BrowserLauncherApplicationSetting appSettings = new SequenceSetupLibrary.IF.ApplicationSettingNS.BrowserLauncherApplicationSetting();
                        SequenceSetupLibrary.ConnectionResult res = mainControl.GetBrowserLauncherApplication(appNo, "BITSPR", out appSettings);
                        //if OK get the current settings
                        if (res == SequenceSetupLibrary.ConnectionResult.OK)
                        {
                            this.txtName.Text = appSettings.Name;
                            this.txtURL.Text = appSettings.Url.AbsoluteUri;
                        }
                        else
                        {
                            string error = this.GetLastConnectionError(mainControl);
                            this.ShowMessageBox("Operation Failed" + error);
                        }
                    }
                    catch (Exception settingsEx)
                    {
                        this.ShowMessageBox("Get Application Settings Error: " + settingsEx.Message);
                    }

                    //Authentication Browser ----

                    try
                    {
                        //query the mfp for currently selected settings
                        mfp.QueryMFP();
                        // QueryMFP runs first, and the setup manager is then created again from
                        // the queried mfp, replacing the one used for the launcher fetch.
                        mainControl = Common.CreateSetupManager(mfp, true);


                        SequenceSetupLibrary.IF.ApplicationSettingNS.AuthBrowserApplicationSetting appSettings = new SequenceSetupLibrary.IF.ApplicationSettingNS.AuthBrowserApplicationSetting();
                        // Unlike the launcher fetch, the slot number 10 and the name "BITSAuth"
                        // are fixed here rather than taken from appNo.
                        SequenceSetupLibrary.ConnectionResult res = mainControl.GetAuthBrowserApplication(10, "BITSAuth", out appSettings);
                        //if OK get the current settings
                        if (res == SequenceSetupLibrary.ConnectionResult.OK)
                        {
                            this.txtAuthApp.Text = appSettings.Name;
                            this.txtStaticPage.Text = appSettings.Browser.PrimaryLocalContents;
                            this.txtServer.Text = appSettings.PrimaryServer.Address;
                            this.txtPort.Text = appSettings.PrimaryServer.Port.ToString();
                        }
                        else
                        {
                            string error = this.GetLastConnectionError(mainControl);
                            this.ShowMessageBox("Operation Failed" + error);
                        }

                    }
                    catch (Exception settingsEx)
                    {
                        this.ShowMessageBox("Get Authentication Application Settings Error: " + settingsEx.Message);
                    }

                }
                else
                    this.ShowMessageBox("MFP IP Address and Admin Password are empty");
            }
            catch (Exception ex)
            {
                this.ShowMessageBox("Get Settings Error: " + ex.Message);
            }
        }


        /// <summary>
        /// Only the first message in a request is registered under the key "MessageBox", and later
        /// calls are ignored. So when both fetches fail, only the first error appears.
        /// JavaScriptStringEncode escapes quotes so the message cannot break out of the alert
        /// string.
        /// </summary>
        protected void ShowMessageBox(string message)
        {
            if (!ClientScript.IsStartupScriptRegistered("MessageBox"))
            {
                string sMessage = "<script language=javascript>\n";
                sMessage += "alert('" + HttpUtility.JavaScriptStringEncode(message) + "');\n";
                sMessage += "</script>";

                ClientScript.RegisterStartupScript(typeof(System.Web.UI.Page), "MessageBox", sMessage);
            }
        }

        /// <summary>
        /// Returns " - " followed by the first status error description, or an empty string when
        /// any link in that chain is missing or throws. Callers therefore show either "Operation
        /// Failed - …" or just "Operation Failed".
        /// </summary>
        private string GetLastConnectionError(SequenceSetupLibrary.MainControlManagerFacade mcmFacade)
        {
            string error = "";
            try
            {
                error = " - " + mcmFacade.LastConnectionError.ErrorInfoList.StatusErrorInfo[0].Result.ErrorInfo.Description;
            }
            catch
            {
            }

            return error;

        }

        protected void btnOk_Click(object sender, EventArgs e)
        {
            // The IP is URL-encoded so it travels intact in the query string.
            Response.Redirect("/Install/Install.aspx?IP=" + HttpUtility.UrlEncode(this.ipAddress));
        }
}
}
