namespace RenreRia
{
    using System;
    using System.Web;

    /// <summary>
    /// Creates at start the application tables the pages and Receiver share: AppSettings builds
    /// them (and sets the job-list page size), and each is published under the key the pages read.
    /// </summary>
    public class Global : HttpApplication
    {
        protected void Application_Start(object sender, EventArgs e)
        {
            new AppSettings();
            Application["MacByIP"] = AppSettings.deviceMacByIP;
            Application["MacByID"] = AppSettings.deviceMacById;
            Application["DeviceList"] = AppSettings.deviceList;
            Application["DeviceCapabilities"] = AppSettings.capabilities;
            Application["DeviceInfo"] = AppSettings.deviceInfo;
            Application["ServerByIP"] = AppSettings.serverListByIP;
            Application["ServerByName"] = AppSettings.serverListByName;
            Application["ActiveUsers"] = AppSettings.activeUsers;
            Application["LangByID"] = AppSettings.langByDeviceID;
            Application["LangStrings"] = AppSettings.langStrings;
            Application["PrintList"] = AppSettings.printList;
        }
    }
}
