/*
 * Drives the device's authentication features through the SDK. SetAuthMode turns relay
 * authentication on or off, and RequestLogin and RequestLogout send per-user login and logout
 * requests for an application slot. StartAuthBrowserServer opens a listener whose handlers answer
 * the device's callbacks. The counter callback converts the device's copy counters into a Counters
 * object, posts a logout report to that device's web service URL, and clears the stored logon for
 * the device in ApplicationSettings.Devices. Exceptions are caught throughout: SetAuthMode returns
 * their message through its error string, and the other methods discard them.
 */
using System;
using DRADEVIO.OpenAPISDK.SequenceAuthLibrary.Facade.AppRequests;
using DRADEVIO.OpenAPISDK.SequenceAuthLibrary.Facade.DevRequests;
using DRADEVIO.OpenAPISDK.SequenceAuthLibrary.Facade;
using DRADEVIO.OpenAPISDK.SequenceSetupLibrary.IF.ApplicationSettingNS;
using System.Collections.Generic;
using System.Net.Mail;
using System.Xml.Serialization;
using CommonLibrary = DRADEVIO.OpenAPISDK.CommonLibrary;

namespace PrintRelease_DradeVio.AppCode
{
    public class Authentication
    {
        /// <summary>
        /// Sends a change-authentication request as the browser-authentication application type,
        /// using the version numbers from MFP.FunctionVersion and a 30000 ms timeout. Public users
        /// are always disallowed. Returns true only when a Send reports success.
        /// </summary>
        public static bool SetAuthMode(MFPConfig MFP, bool AuthSetting, out string error)
        {
            bool bResult = false;
            error = "";

            try
            {
                ChangeAuthenticationSettingRequest authRequest = new ChangeAuthenticationSettingRequest();
                authRequest.ClientProtocol.FunctionVersion.ApplicationType = CommonLibrary.Facade.ApplicationType.AuthenticationWithBrowser;
                authRequest.ClientProtocol.FunctionVersion.Major = MFP.FunctionVersion.AuthenticationWithBrowser.Major;
                authRequest.ClientProtocol.FunctionVersion.Minor = MFP.FunctionVersion.AuthenticationWithBrowser.Minor;
                authRequest.ClientProtocol.RequestTimeout = 30000;

                authRequest.RelayAuthentication = AuthSetting;
                authRequest.AllowPublicUser = false;

                bResult = authRequest.Send(MFP.Address, MFP.Password);



                //try other authentication type - MFP-F Authentication
                if (!bResult)
                {
                    // The retry happens only when AuthSetting is false. It reuses the same request
                    // object with only the application type changed, so a failed attempt to enable
                    // authentication is never retried.
                    if (!AuthSetting)
                    {
                        authRequest.ClientProtocol.FunctionVersion.ApplicationType = CommonLibrary.Facade.ApplicationType.MFPFAuthentication;

                        bResult = authRequest.Send(MFP.Address, MFP.Password);
                    }
                }

                if (!bResult)
                {
                    // Only a NACK from the device fills error. A failure without one returns false
                    // with error still empty, so callers must check the bool rather than the
                    // string.
                    if ((authRequest.HasNackError == true))
                    {
                        error = authRequest.NackError.Description + " [Code: " + authRequest.NackError.ErrorCode + "]";
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception here always leaves the result false, because every step after a
                // successful Send is skipped.
                error = ex.Message;
            }

            return bResult;
        }
        /// <summary>
        /// Returns nothing and discards every exception. The user fields come from logonDetails,
        /// while TrackName and TrackID are fixed to "None" and "1".
        /// </summary>
        public static void RequestLogin(int AppNo, string AppID, string MFPAddress, LogonDetails logonDetails)
        {
            try
            {
                AuthenticateUserWithBrowserRequest request = new AuthenticateUserWithBrowserRequest(AppNo, AppID);
                // The inner try lets the request go out even when filling the user fails. For
                // example, MailAddress throws on a null, empty or malformed email, and the request
                // is then sent with only the fields set before that point.
                try
                {
                    request.User.UserName = logonDetails.FullName;
                    request.User.TrackName = "None";
                    request.User.TrackID = "1";

                    request.User.EmailAddress = new MailAddress(logonDetails.Email);
                }
                catch (Exception ex) { }
                request.Send(MFPAddress);


            }
            catch (Exception ex) { }
        }

        /// <summary>
        /// Returns true only when Send returns true. Any exception gives false.
        /// </summary>
        public static bool RequestLogout(int AppNo, string AppID, string MFPAddress)
        {
            bool bResult = false;

            try
            {
                LogoutUserRequest request = new LogoutUserRequest(AppNo, AppID);
                if (request.Send(MFPAddress))
                {
                    bResult = true;
                }
            }
            catch (Exception ex)
            {
                bResult = false;
            }

            return bResult;
        }

        /// <summary>
        /// Starts an SSL listener on port 50005, using cert.p12 from the application's base
        /// directory. Any exception, including one from StartService, is discarded, so callers get
        /// no result to check.
        /// </summary>
        public void StartAuthBrowserServer()
        {
            try
            {
                AuthBrowserServer authServer = new AuthBrowserServer();
                authServer.Port = 50005;
                string certFilePath = AppDomain.CurrentDomain.BaseDirectory + "cert.p12";
                authServer.Ssl = true;
                authServer.CertificateFilePath = certFilePath;

                // All four handlers are attached before StartService is called. They are instance
                // methods of this Authentication object.
                authServer.CreditReturn += new CreditReturnEventHandler(authServer_CreditReturn);
                authServer.CounterNotify += new CounterNotifyEventHandler(authServer_CounterNotify);
                authServer.StartupRequest += new StartupRequestEventHandler(authServer_StartupRequest);
                authServer.DefaultApplicationChange += new DefaultApplicationChangeEventHandler(authServer_DefaultApplicationChange);

                authServer.StartService();
            }
            catch (Exception ex)
            {
            }
        }

        #region Private Methods

        /// <summary>
        /// Accepts every startup request without checking it.
        /// </summary>
        private void  authServer_StartupRequest(object sender, StartupRequestEventArgs e)
        {
            try
            {
                e.Response.Result = true;
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Accepts every change of default application.
        /// </summary>
        private void  authServer_DefaultApplicationChange(object sender, DefaultApplicationChangeEventArgs e)
        {
              e.Response.Result = true;
        }

        /// <summary>
        /// Accepts every credit return.
        /// </summary>
        private void authServer_CreditReturn(object sender, CreditReturnEventArgs e)
        {
            try
            {
                e.Response.Result = true;
                string userId = e.Request.UserID.ToString();
                return;
            }
            catch (Exception ex)
            { }
        }

        /// <summary>
        /// Sets a successful response first. It then builds a logout report for the user currently
        /// stored for this device and forwards it to the device's web service.
        /// </summary>
        private void authServer_CounterNotify(object sender, CounterNotifyEvetArgs e)
        {
            try
            {
                e.Response.Result = true;

                string response = "";
                // The MAC address with its colons removed is the key for both Devices and
                // Capabilities, e.g. "00:11:22:33:44:55" becomes "001122334455".
                string MFP_MacAddress = e.MacAddress.Replace(":","");
                DeviceInformation deviceInfo = ApplicationSettings.Devices[MFP_MacAddress];
                List<string> capabilities = new List<string>();
                // A device with no Capabilities entry gets an empty list. Then no copy counters
                // are filled in and all eight counters are sent as zero.
                if (!ApplicationSettings.Capabilities.TryGetValue(MFP_MacAddress, out capabilities))
                {
                    capabilities = new List<string>();
                }
                Counters counters = new Counters();
                
                CounterInfo mfpCounters = e.Request.Counter;

                // Copy counters are filled only for devices with the "CopyAccounting" capability.
                // The print counters are never set here and stay 0.
                if (capabilities.Contains("CopyAccounting"))
                {
                    counters.copyBWA3 = (int)mfpCounters.CopyBlackLarge;
                    // Each large sheet is subtracted twice from the total, since the total counts
                    // it as two. Example: CopyBlack 10 and CopyBlackLarge 3 give copyBWA3 3 and
                    // copyBWA4 10 − 6 = 4.
                    counters.copyBWA4 = (int)mfpCounters.CopyBlack - (counters.copyBWA3 * 2);
                    counters.copyColorA3 = (int)mfpCounters.CopyFullColorLarge + (int)mfpCounters.CopyBiColorLarge + (int)mfpCounters.CopySingleColorLarge;
                    // Colour sums full, bi and single colour together. Example: large counts 1, 0
                    // and 1 give copyColorA3 2, and totals 5, 1 and 2 then give copyColorA4 8 − 4
                    // = 4.
                    counters.copyColorA4 = (int)mfpCounters.CopyFullColor + (int)mfpCounters.CopyBiColor + (int)mfpCounters.CopySingleColor - (counters.copyColorA3 * 2);
                }

                response = XMLCreator.LogoutWithCounters(deviceInfo.DeviceID, deviceInfo.LogonDetails.UserID, counters, capabilities);

                WebRequestHandler.SendResponse(response, deviceInfo.WebServiceURL);

                // The logon is cleared only after SendResponse returns. If building or sending the
                // report throws, the stored user stays logged on for this device.
                deviceInfo.LogonDetails = new LogonDetails();
                ApplicationSettings.Devices[MFP_MacAddress] = deviceInfo;
                return;
            }
            catch (Exception ex)
            { }
        }

        #endregion
    }
}
