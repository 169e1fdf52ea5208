namespace ValdaRex
{
    using System.Web;

    /// <summary>
    /// Used to store a device's information including user's login details
    /// </summary>
    public class DeviceInformation
    {
        public string WebServiceURL { get; set; }
        public string tempURL { get; set; }
        public string LicenseStatus { get; set; }
        public string DeviceID { get; set; }
        public LogonDetails LogonDetails { get; set; } = new LogonDetails();
        public string DeviceIP { get; set; }      
    }// Class: DeviceInformation
}// Namespace: ValdaRex
