/*
 * Answers two query-string actions, "PrintJobs" and "CostCentres". For each, it builds a request
 * XML for the logged-on user of the calling device, sends it to that device's web service and
 * writes the service's reply unchanged as the response body. Both branches find the device through
 * GetDeviceInformation before building their XML. Any exception, such as a missing or non-numeric
 * parameter, is swallowed and leaves the response without a result.
 */
namespace ASP
{
    using System;
    using System.Web;
    using System.Web.Profile;
    using System.Web.Security;
    using System.Web.UI;
    using System.Web.UI.HtmlControls;
    using System.Web.UI.WebControls;
    using System.Web.UI.WebControls.WebParts;
    using PrintRelease;

    public class AjaxHandler : System.Web.UI.Page, System.Web.SessionState.IRequiresSessionState
    {
        // Methods
        protected void Page_Load(object sender, EventArgs e)
        {
            try
            {
                // Action is compared ignoring case, and any other value writes nothing; a missing
                // Action makes the Equals call throw, which ends in the empty catch.
                string action = this.Request.QueryString["Action"];
                string userID;
                if (action.Equals("PrintJobs", StringComparison.InvariantCultureIgnoreCase))
                {
                    int beginPage = 0;
                    int maxElements = 0;
                    userID = "";
                    string deviceID = "";
                    string webServiceURL = "";
                    // BeginPage and MaxElements must be present and be integers, or int.Parse
                    // throws and the request ends with no body.
                    beginPage = int.Parse(this.Request.QueryString["BeginPage"].ToString());
                    maxElements = int.Parse(this.Request.QueryString["MaxElements"].ToString());
                    DeviceInformation information = this.GetDeviceInformation();
                    userID = information.getLogonDetails().getUserID();
                    deviceID = information.getDeviceID();
                    webServiceURL = information.getWebServiceURL();
                    string xml = XMLCreator.GetJobList(deviceID, userID, beginPage, maxElements, maxElements);
                    string result = WebRequestHandler.SendRequest(xml, webServiceURL);
                    // Clear drops any buffered page output, so the body holds only the service's
                    // reply.
                    this.Response.Clear();
                    this.Response.Write(result);
                }
                else if (action.Equals("CostCentres", StringComparison.InvariantCultureIgnoreCase))
                {
                    int beginIndex = 0;
                    int maxElementsCost = 0;
                    userID = "";
                    string parentId = "";
                    string deviceIDCost = "";
                    string searchCost = "";
                    string webServiceURLCost = "";
                    bool parent = false;
                    beginIndex = int.Parse(this.Request.QueryString["BeginPage"].ToString());
                    maxElementsCost = int.Parse(this.Request.QueryString["MaxElements"].ToString());
                    DeviceInformation informationCost = this.GetDeviceInformation();
                    userID = informationCost.getLogonDetails().getUserID();
                    deviceIDCost = informationCost.getDeviceID();
                    webServiceURLCost = informationCost.getWebServiceURL();
                    // ParentID and Search must both be present, even if empty, since ToString on a
                    // missing value throws; an empty ParentID sends parent as false.
                    parentId = this.Request.QueryString["ParentID"].ToString();
                    searchCost = this.Request.QueryString["Search"].ToString();
                    if (!string.IsNullOrEmpty(parentId))
                    {
                        parent = true;
                    }
                    string requestXml = XMLCreator.BrowseCostCenter(deviceIDCost, userID, parent, parentId, searchCost, maxElementsCost, beginIndex);
                    string resultCost = WebRequestHandler.SendRequest(requestXml, webServiceURLCost);
                    this.Response.Clear();
                    this.Response.Write(resultCost);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Resolves the calling device in two lookups: the client address maps to a device key in
        /// deviceIPs, and that key selects the DeviceInformation in devices. The out argument of
        /// the second lookup replaces the instance created just before it, so the result is
        /// whatever devices returns for the key.
        /// </summary>
        private DeviceInformation GetDeviceInformation()
        {
            string key = "";
            ApplicationSettings.deviceIPs.TryGetValue(this.Request.UserHostAddress, out key);
            DeviceInformation information = new DeviceInformation();
            ApplicationSettings.devices.TryGetValue(key, out information);
            return information;
        }

        // Properties
        protected global_asax ApplicationInstance
        {
            get
            {
                // Typed views of the current request's application instance and profile; each cast
                // throws if the instance is of another type.
                return (global_asax)this.Context.ApplicationInstance;
            }
        }
        
        protected DefaultProfile Profile
        {
            get
            {
                return (DefaultProfile)this.Context.Profile;
            }
        }
    }
}
