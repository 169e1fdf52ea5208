using System;
using System.Collections.Generic;
using System.Data;
using System.Web;
using ValdaRex.MFPWebService;

namespace ValdaRex
{
    /// <summary>
    /// What the app keeps for all requests, made when the class is first used: the devices by MAC
    /// address (without colons), each device's MAC by its IP address, the capabilities the server
    /// enabled for each device, the credentials, ACL and limits each device gave in its Hello, the
    /// counters at the start of each device's session, and the language strings by device ID.
    /// </summary>
    public class ApplicationSettings
    {
        public static Dictionary<string, string> DeviceIPs = new Dictionary<string, string>();
        public static Dictionary<string, DeviceInformation> Devices = new Dictionary<string, DeviceInformation>();
        public static Dictionary<string, List<string>> Capabilities = new Dictionary<string, List<string>>();
        public static Dictionary<string, Dictionary<string, object>> MFPAuthInfo = new Dictionary<string, Dictionary<string, object>>();
        public static Dictionary<string, Counters> SessionStartCounters = new Dictionary<string, Counters>();
        public static Dictionary<string, Dictionary<string, string>> LangStrings = new Dictionary<string, Dictionary<string, string>>();

        /// <summary>
        /// One held print job as the server lists it.
        /// </summary>
        public struct JOB_INFO
        {
            public string JobId;
            public string pUserName;
            public string pDocument;
            public string TotalPages;
            public string Submitted;
        }

        /// <summary>
        /// The device at the address as it described itself in its last Hello, or null when no device
        /// has said Hello from there.
        /// </summary>
        public static DEVICE_INFO_TYPE GetDeviceInfo(string ipAddress)
        {
            try
            {
                DataRow mfp = Helper.GetDataAccessLogicComponent(HttpContext.Current.Application).GetMfp(ipAddress);
                if (mfp == null)
                {
                    return null;
                }
                DEVICE_INFO_TYPE deviceInfo = new DEVICE_INFO_TYPE();
                deviceInfo.uuid = (string)mfp["UUID"];
                deviceInfo.network_address = ipAddress;
                deviceInfo.mac_address = (string)mfp["MAC"];
                deviceInfo.serialnumber = mfp["SERIAL"] as string;
                deviceInfo.modelname = mfp["MODEL"] as string;
                deviceInfo.name = deviceInfo.modelname;
                deviceInfo.location = mfp["LOCATION"] as string;
                return deviceInfo;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// The language strings for the device at the address (by code); empty when none were loaded.
        /// </summary>
        public static Dictionary<string, string> GetLangStrings(string ipAddress)
        {
            Dictionary<string, string> strings = null;
            try
            {
                LangStrings.TryGetValue(Devices[DeviceIPs[ipAddress]].DeviceID, out strings);
            }
            catch (Exception)
            {
            }
            return strings ?? new Dictionary<string, string>();
        }
    }
}
