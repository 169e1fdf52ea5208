using System;
using System.Data;
using System.IO;
using System.Net;
using System.Web;
using ValdaRex.MFPWebService;

namespace ValdaRex
{
    /// <summary>
    /// The app's side of the device: its web service, its counters, and the data kept for it.
    /// </summary>
    public class Helper
    {
        /// <summary>
        /// Unlocks the device for the user who has just logged in: the device's total counters are
        /// kept as the start of the session (the logout sends the difference), and the panel's
        /// browser goes back to the device's own EnableDevice page, after which the device asks
        /// GetUserInfo who is logged in.
        /// </summary>
        public static void EnableDevice(string ipAddress, string macAddress, HttpContext context)
        {
            MFPCoreWS mfpCoreWS = GetConfiguredMfpCoreWs(ipAddress, new CredentialSeralizer(macAddress).GetSavedCredentials());
            string generic = null;
            ApplicationSettings.SessionStartCounters[macAddress] = FilterCounters(mfpCoreWS.GetTotalCounters(ref generic));
            context.Response.Redirect(new Uri(new Uri(mfpCoreWS.Url), "EnableDevice").ToString(), false);
        }

        /// <summary>
        /// The app's data folder: the accounting file, the ACL template and what the devices gave.
        /// </summary>
        public static string GetPathForDataFile()
        {
            return Path.Combine(HttpRuntime.AppDomainAppPath, "data");
        }

        /// <summary>
        /// The address of this sink as the device called it.
        /// </summary>
        public static string GetThisWebServiceUrl()
        {
            return HttpContext.Current.Request.Url.GetLeftPart(UriPartial.Path);
        }

        /// <summary>
        /// The web service of the device at the address, at the URL it gave in its Hello, called with
        /// the credentials it gave there.
        /// </summary>
        public static MFPCoreWS GetConfiguredMfpCoreWs(string address, CREDENTIALS_TYPE credentials)
        {
            MFPCoreWS mfpCoreWS = new MFPCoreWS();
            mfpCoreWS.Url = (string)GetDataAccessLogicComponent(HttpContext.Current.Application).GetMfp(address)["WS_URL"];
            mfpCoreWS.Credentials = new NetworkCredential(credentials.accountid, credentials.password);
            mfpCoreWS.PreAuthenticate = true;
            return mfpCoreWS;
        }

        /// <summary>
        /// Adds up the device's counters into print and copy, black and white (MONOCHROME) and colour
        /// (any other colour mode); other job types are left out.
        /// </summary>
        public static Counters FilterCounters(COUNTER_TYPE[] counters)
        {
            Counters result = new Counters();
            foreach (COUNTER_TYPE counter in counters ?? new COUNTER_TYPE[0])
            {
                bool bw = counter.colormode == OsaAcl._FEATURE_PROP_SETTING_NAME_MONO;
                if (counter.sysname == OsaAcl._FEATURE_NAME_PRINT)
                {
                    if (bw) result.printBW += counter.Value; else result.printColor += counter.Value;
                }
                else if (counter.sysname == OsaAcl._FEATURE_NAME_COPY)
                {
                    if (bw) result.copyBW += counter.Value; else result.copyColor += counter.Value;
                }
            }
            return result;
        }

        /// <summary>
        /// The accounting data of the application, opened on first use.
        /// </summary>
        public static AcctDALC GetDataAccessLogicComponent(HttpApplicationState application)
        {
            lock (application)
            {
                AcctDALC DAL = (AcctDALC)application["AcctDALC"];
                if (DAL == null)
                {
                    DAL = new AcctDALC();
                    DAL.Initialize(GetPathForDataFile());
                    application["AcctDALC"] = DAL;
                }
                return DAL;
            }
        }

        /// <summary>
        /// The limits for the account on the device: the ones the device gave in its Hello.
        /// </summary>
        public static LIMITS_TYPE[] GetLimitsForAccount(HttpApplicationState application, string uuid, AcctDs.ACCOUNTRow account, string macAddress)
        {
            if (account == null)
            {
                return null;
            }
            return new LimitSeralizer(macAddress).GetSavedLimits();
        }
    }
}
