using System;using System.Collections.Generic;using System.Xml;
using DeviceConfigProxy;using Obrefen.EIPSDK.DeviceConfigApp;

namespace PrintRelease
{
    /// <summary>
    /// Application-wide device state. Devices are keyed by MAC address (12 upper-case hex digits, the
    /// form the server sends as macAddress); deviceIPs maps a device's IP address to that key.
    /// </summary>
    public class ApplicationSettings
    {
        public static Dictionary<string, string> deviceIPs; //IP -> MAC
        public static Dictionary<string, DeviceInformation> devices; //MAC -> device state
        public static Dictionary<string, List<string>> capabilities; //MAC -> enabled capabilities
        public static Dictionary<string, Dictionary<string, string>> langStrings; //device id -> code -> text
        public static Dictionary<string, AuthInfo> AuthStuff; //MAC -> smart_auth session of the device
        public static string webServiceURL = "";
        public static AuthServer server;

        /// <summary>
        /// The device's smart_auth address and the session it runs against the AuthServer.
        /// </summary>
        public class AuthInfo
        {
            public string deviceURL;
            public string sessionID;
        }

        /// <summary>
        /// One held job as GetJobListResult lists it.
        /// </summary>
        public struct JOB_INFO
        {
            public string JobId;
            public string pUserName;
            public string pDocument;
            public string Format;
            public uint TotalPages;
            public string Color;
            public string Price;
            public string Submitted;
        }

        public ApplicationSettings()
        {
            deviceIPs = new Dictionary<string, string>();
            devices = new Dictionary<string, DeviceInformation>();
            capabilities = new Dictionary<string, List<string>>();
            langStrings = new Dictionary<string, Dictionary<string, string>>();
            AuthStuff = new Dictionary<string, AuthInfo>();
        }

        /// <summary>
        /// Asks the device's device_configuration service for its information document. Returns null
        /// when the device does not answer.
        /// </summary>
        public static Obrefen.EIPSDK.DeviceInfoSchema.DeviceInformation getDeviceInfo(string ipAddress)
        {
            try
            {
                DeviceConfigurationService service = new DeviceConfigurationService();
                service.Url = "http://" + ipAddress + "/webservices/office/device_configuration/1";
                DeviceInformationResponse response = service.GetDeviceInformation(new GetDeviceInformationRequest());

                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;
                doc.LoadXml(response.Information);
                return (Obrefen.EIPSDK.DeviceInfoSchema.DeviceInformation)XmlUtil.Deserialize(doc.DocumentElement, typeof(Obrefen.EIPSDK.DeviceInfoSchema.DeviceInformation), XmlUtil.DeviceInfoTypes);
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// The device's MAC address in the form DeviceCapabilities reports it, or "" when the device
        /// does not answer.
        /// </summary>
        public static string getMacAddress(string ipAddress)
        {
            Obrefen.EIPSDK.DeviceInfoSchema.DeviceInformation info = getDeviceInfo(ipAddress);
            if (info == null || info.device == null || info.device.mac == null)
            {
                return "";
            }
            return info.device.mac.Replace(":", "").ToUpper();
        }

        /// <summary>
        /// The panel strings of a device. A device whose strings were never read gets them from its
        /// server first; unknown devices get an empty table.
        /// </summary>
        public static Dictionary<string, string> GetLangStrings(string deviceID)
        {
            Dictionary<string, string> strings;
            if (deviceID != null && !langStrings.ContainsKey(deviceID))
            {
                foreach (DeviceInformation device in devices.Values)
                {
                    if (device != null && device.getDeviceID() == deviceID && device.getWebServiceURL() != "")
                    {
                        XMLParser.ReadLanguageStrings(WebRequestHandler.SendRequest(XMLCreator.GetLanguageStrings(deviceID, "GB",
                            new List<int> { 45000 }, new List<int> { 45100 }), device.getWebServiceURL()));
                        break;
                    }
                }
            }
            if (deviceID == null || !langStrings.TryGetValue(deviceID, out strings))
            {
                strings = new Dictionary<string, string>();
            }
            return strings;
        }
    }
}
