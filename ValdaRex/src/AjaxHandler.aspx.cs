/*
 * Serves two query-string actions, PrintJobs and CostCentres. Each one builds an XML request,
 * sends it to the web service of the device making the call, and writes the service's raw reply as
 * the response body. CurrentDevice finds that device from the client IP and supplies the user ID,
 * device ID and service URL that both actions need. An unrecognised action writes nothing. A
 * missing or non-numeric parameter, or a failed device lookup, throws into the blanket catch,
 * which also leaves the body unwritten.
 */
using System;
namespace ValdaRex
{
    using System;

    public class AjaxHandler : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            try
            {
                // Action is matched ignoring case, so printjobs and PRINTJOBS both work. If the
                // Action parameter is absent, the value is null and the Equals call throws into
                // the catch.
                string action = Request.QueryString["Action"];

                if ((action.Equals("PrintJobs", StringComparison.InvariantCultureIgnoreCase)))
                {
                    int beginPage = 0;
                    int maxElements = 0;
                    string userId = "";
                    string deviceId = "";
                    string webService = "";

                    beginPage = int.Parse(Request.QueryString["BeginPage"].ToString());
                    maxElements = int.Parse(Request.QueryString["MaxElements"].ToString());
                    DeviceInformation deviceInfo = CurrentDevice();
                    userId = deviceInfo.LogonDetails.UserID;
                    deviceId = deviceInfo.DeviceID;
                    webService = deviceInfo.WebServiceURL;

                    string xmlToSend = XMLCreator.GetJobList(deviceId, userId, beginPage, maxElements, maxElements);
                    string response = WebRequestHandler.SendRequest(xmlToSend, webService);

                    // Clear drops anything already buffered, so the body holds only the service's
                    // reply.
                    Response.Clear();
                    Response.Write(response);
                }
                else if ((action.Equals("CostCentres", StringComparison.InvariantCultureIgnoreCase)))
                {
                    int beginPage = 0;
                    int maxElements = 0;
                    string userId = "";
                    string parentId = "";
                    string deviceId = "";
                    string webService = "";
                    string search = "";
                    bool haveParent = false;

                    beginPage = int.Parse(Request.QueryString["BeginPage"].ToString());
                    maxElements = int.Parse(Request.QueryString["MaxElements"].ToString());
                    DeviceInformation deviceInfo = CurrentDevice();
                    userId = deviceInfo.LogonDetails.UserID;
                    deviceId = deviceInfo.DeviceID;
                    webService = deviceInfo.WebServiceURL;
                    parentId = Request.QueryString["ParentID"].ToString();
                    search = Request.QueryString["Search"].ToString();

                    // haveParent is true only for a non-empty ParentID, e.g. ParentID=42 gives
                    // true and an empty ParentID gives false. BrowseCostCenter receives both the
                    // flag and the ID.
                    if (!String.IsNullOrEmpty(parentId))
                        haveParent = true;

                    string xmlToSend = XMLCreator.BrowseCostCenter(deviceId, userId, haveParent, parentId, search, maxElements, beginPage);
                    string response = WebRequestHandler.SendRequest(xmlToSend, webService);

                    Response.Clear();
                    Response.Write(response);
                }
            }
            catch { }
        }

        /// <summary>
        /// Resolves the caller in two lookups: the client IP maps to a MAC address through
        /// DeviceIPs, then the MAC maps to a device record through Devices. When either lookup
        /// finds nothing, no device comes back, and the caller's use of its fields throws into
        /// Page_Load's catch.
        /// </summary>
        private DeviceInformation CurrentDevice()
        {
            string macAddress;
            DeviceInformation deviceInfo;
            ApplicationSettings.DeviceIPs.TryGetValue(Request.UserHostAddress, out macAddress);
            ApplicationSettings.Devices.TryGetValue(macAddress, out deviceInfo);
            return deviceInfo;
        }
    }
}
