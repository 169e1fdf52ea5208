using System;

namespace PrintRelease_DradeVio
{
    /// <summary>
    /// Contains the information of the device the application is deployed on
    /// </summary>
    public class DeviceInformation
    {
        /// <summary>
        /// Web Service URL
        /// </summary>
        public String WebServiceURL { get; set; }
       
        public String tempURL { get; set; }

        /// <summary>
        /// License Status
        /// </summary>
        public String LicenseStatus { get; set; }
       
        /// <summary>
        /// Unique ID of the device
        /// </summary>
        public String DeviceID { get; set; }
        
        /// <summary>
        /// Information of the user currently logged on
        /// </summary>
        public LogonDetails LogonDetails { get; set; } = new LogonDetails();

        /// <summary>
        /// IP/Host of the device
        /// </summary>
        public String DeviceIP { get; set; }
    }
}
