using System;
using System.Linq;
using System.Web;

/// <summary>
/// Per-device state kept in ApplicationSettings.devices, keyed by MAC address in the parser.
/// </summary>
public class DeviceInformation
{
    private String webServiceURL; //Original URL which device should echo back after authentication/Authorization
    /// <summary>
    /// Legacy devices use tempURL for data fetches and the success reply, while webServiceURL is
    /// the address echoed back after authentication.
    /// </summary>
    private String tempURL; //URL to use when getting the data from the device and returning success message to it - changes in case of legacy devices.
    private String licenseStatus;//License Status
    private String deviceID; //Device Id
    private LogonDetails logonDetails;
    private String deviceIP;

    /// <summary>
    /// All strings start empty, never null, so callers can compare them without a null check.
    /// </summary>
    public DeviceInformation()
    {
        webServiceURL = "";
        tempURL = "";
        licenseStatus = "";
        deviceID = "";
        logonDetails = new LogonDetails();
        deviceIP = "";
    }

    

    public String getWebServiceURL()
    {
        return webServiceURL;
    }

    public void setTempURL(String tempURL)
    {
        this.tempURL = tempURL;
    }

    public String getTempURL()
    {
        return tempURL;
    }

    public void setWebServiceURL(String webServiceURL)
    {
        this.webServiceURL = webServiceURL;
    }

    public String getLicenseStatus()
    {
        return licenseStatus;
    }

    public void setLicenseStatus(String licenseStatus)
    {
        this.licenseStatus = licenseStatus;
    }

    public String getDeviceID()
    {
        return deviceID;
    }

    public void setDeviceID(String deviceID)
    {
        this.deviceID = deviceID;
    }

    public LogonDetails getLogonDetails()
    {
        return logonDetails;
    }

    public void setLogonDetails(LogonDetails logonDetails)
    {
        this.logonDetails = logonDetails;
    }

    public String getDeviceIP()
    {
        return deviceIP;
    }

    public void setDeviceIP(String deviceIP)
    {
        this.deviceIP = deviceIP;
    }
}
