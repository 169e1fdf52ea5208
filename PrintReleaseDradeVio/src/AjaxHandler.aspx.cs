/*
 * Forwards query-string requests from the page's script to a print web service and returns the
 * reply text unchanged. For Action PrintJobs or CostCentres it reads paging, user, device and
 * web-service parameters, builds a request document with XMLCreator, sends it with
 * WebRequestHandler.SendRequest and writes the result as the response body. The target URL must
 * first pass IsKnownWebService, which compares it with Application["WebService"] and the
 * WebServiceURL of each device in ApplicationSettings.Devices. Any exception, such as a missing or
 * non-numeric parameter, ends in the empty catch with no body written by this code.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;

namespace PrintRelease_DradeVio
{
    public partial class AjaxHandler : System.Web.UI.Page
    {
        /// <summary>
        /// Any Action other than the two handled values falls through both branches and writes
        /// nothing; a missing Action is null, so the Equals call throws into the catch.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            try
            {
                string action = Request.QueryString["Action"];

                if (action.Equals("PrintJobs", StringComparison.InvariantCultureIgnoreCase))
                {
                    int beginPage = 0;                    
                    int maxElements = 0;
                    string userID = "";                    
                    string deviceID = "";
                    string webService = "";

                    // A missing key returns null from QueryString, so ToString throws, and
                    // int.Parse throws on non-numeric text; either way the catch below ends the
                    // request with no output.
                    beginPage = int.Parse(Request.QueryString["BeginPage"].ToString());                    
                    maxElements = int.Parse(Request.QueryString["MaxElements"].ToString());
                    userID = Request.QueryString["UserID"].ToString();                    
                    deviceID = Request.QueryString["DeviceID"].ToString();
                    webService = Request.QueryString["WebService"].ToString();

                    // Returning here writes nothing, so a request only reaches a web service when
                    // its URL is already known to the application.
                    if (!IsKnownWebService(webService))
                    {
                        return;
                    }

                    // maxElements fills both of the last two arguments of GetJobList.
                    string strInputXML = XMLCreator.GetJobList(deviceID, userID, beginPage, maxElements, maxElements);
                    string jobListRes = WebRequestHandler.SendRequest(strInputXML, webService);
                    // Clear drops any page output buffered so far, so the body holds only the
                    // web-service reply.
                    Response.Clear();
                    Response.Write(jobListRes);
                }
                else if (action.Equals("CostCentres", StringComparison.InvariantCultureIgnoreCase))
                {
                    int beginPage = 0;
                    int maxElements = 0;
                    string userID = "";
                    string parentID = "";
                    string deviceID = "";
                    string search = "";
                    string webService = "";
                    bool getChildren = false;

                    beginPage = int.Parse(Request.QueryString["BeginPage"].ToString());
                    maxElements = int.Parse(Request.QueryString["MaxElements"].ToString());
                    userID = Request.QueryString["UserID"].ToString();
                    deviceID = Request.QueryString["DeviceID"].ToString();
                    webService = Request.QueryString["WebService"].ToString();
                    parentID = Request.QueryString["ParentID"].ToString();
                    search = Request.QueryString["Search"].ToString();

                    if (!IsKnownWebService(webService))
                    {
                        return;
                    }
                    
                    // A non-empty ParentID asks for that node's children; an empty ParentID (for
                    // example "ParentID=") leaves getChildren false and browses without a parent.
                    if(!string.IsNullOrEmpty(parentID))
                    {
                        getChildren = true;
                    }

                    string strInputXML = XMLCreator.BrowseCostCenter(deviceID, userID, getChildren, parentID, search, maxElements, beginPage);
                    string costRes = WebRequestHandler.SendRequest(strInputXML, webService);
                    Response.Clear();
                    Response.Write(costRes);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Ordinal comparison means a URL that differs only in letter case or a trailing slash is
        /// treated as unknown; null DeviceInformation entries are skipped rather than throwing.
        /// </summary>
        private bool IsKnownWebService(string url)
        {
            if (string.IsNullOrEmpty(url))
            {
                return false;
            }
            // Global.Application_Start copies this value from web.config; the as cast yields null
            // for a non-string value, which fails the match.
            if (string.Equals(Application["WebService"] as string, url, StringComparison.Ordinal))
            {
                return true;
            }
            foreach (DeviceInformation di in ApplicationSettings.Devices.Values)
            {
                if (di != null && string.Equals(di.WebServiceURL, url, StringComparison.Ordinal))
                {
                    return true;
                }
            }
            return false;
        }
    }
}
