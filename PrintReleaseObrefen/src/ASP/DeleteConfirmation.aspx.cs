/*
 * Shows the jobs the user picked and, on OK, sends the posted action for them to the device's web
 * service. Page_Load fetches the user's job list, keeps only the jobs whose ids are in the
 * session's SelectedJobs list, and sizes the page from the reported screen height. btnOk_Click
 * first stores the ids posted in the form as DeleteSelectedJobs, then sends them with the action
 * through ReleaseJobList. It then resets the job-selection session values and returns to
 * PrintReleaseScreen.aspx. btnCancel_Click returns there without sending anything.
 */
namespace ASP
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Web;
    using System.Web.Profile;
    using System.Web.Security;
    using System.Web.UI;
    using System.Web.UI.HtmlControls;
    using System.Web.UI.WebControls;
    using System.Web.UI.WebControls.WebParts;
    using PrintRelease;

    public class DeleteConfirmation : System.Web.UI.Page, System.Web.SessionState.IRequiresSessionState
    {
        protected HtmlHead Head1;
        protected HtmlInputButton btn_up;
        protected HtmlInputButton btn_down;
        protected Button btnDown;
        protected Button btnUp;
        protected Button btnStore;
        protected Button btnOk;
        protected Button btnCancel;
        protected HtmlForm form1;
        protected int pagesize;
        protected int currPage;
        protected bool disableDown;
        private int totalElements;
        private int height;
        /// <summary>
        /// The jobs shown on the page, filled by Page_Load in the order of the session selection.
        /// </summary>
        protected List<ApplicationSettings.JOB_INFO> joblist = new List<ApplicationSettings.JOB_INFO>();
        protected int totPages = 1;
        protected string imgsize1 = "";
        protected string imgsize2 = "";
        protected string imgsize3 = "";
        protected string btnHeight = "";
        protected string btnWidth = "";
        protected string width = "";
        protected string cellHeight = "";
        protected string col1 = "";
        protected string col2 = "";
        protected string col3 = "";
        protected string col4 = "";
        protected string title = "";
        protected string provider = "";

        // Methods
        protected void btnCancel_Click(object sender, EventArgs e)
        {
            try
            {
                base.Server.Transfer("PrintReleaseScreen.aspx");
            }
            catch (Exception)
            {
            }
        }
        
        protected void btnDown_Click(object sender, EventArgs e)
        {
        }
        
        protected void btnOk_Click(object sender, EventArgs e)
        {
            // sent gates the transfer in finally; it becomes true only after the request and every
            // session reset have run.
            bool sent = false;
            try
            {
                try
                {
                    // This runs first so that the list read from the session on the next lines is
                    // the one just posted; if storing fails, whatever list the session held before
                    // is sent.
                    this.StoreSelectedJobs();
                    string action = "";
                    string selectAll = "";
                    ArrayList list = new ArrayList();
                    list = (ArrayList)this.Session["DeleteSelectedJobs"];
                    // action and selectAll must both be posted; a missing one throws, nothing is
                    // sent, and the page stays.
                    action = this.Request.Form["action"].ToString();
                    selectAll = this.Request.Form["selectAll"].ToString();
                    string deviceKey = "";
                    ApplicationSettings.deviceIPs.TryGetValue(this.Request.UserHostAddress, out deviceKey);
                    DeviceInformation information = new DeviceInformation();
                    ApplicationSettings.devices.TryGetValue(deviceKey, out information);
                    string xml = XMLCreator.ReleaseJobList(information.getDeviceID(), action, list, false);
                    WebRequestHandler.SendResponse(xml, information.getWebServiceURL());
                    // only once the jobs are sent are the selections cleared and the job list shown; a
                    // request that fails stays on this page with its selection
                    this.Session["SelectAll"] = selectAll;
                    this.Session["SelectedJobsInfo"] = new List<ApplicationSettings.JOB_INFO>();
                    this.Session["CurrPageDelete"] = 0;
                    this.Session["SelectAll"] = "";
                    this.Session["SelectedJobs"] = new ArrayList();
                    this.Session["DeleteSelectedJobs"] = new ArrayList();
                    this.Session["CurrPage"] = 0;
                    sent = true;
                }
                catch (Exception)
                {
                }
            }
            finally
            {
                if (sent)
                {
                    base.Server.Transfer("PrintReleaseScreen.aspx");
                }
            }
        }
        
        protected void btnStore_Click(object sender, EventArgs e)
        {
        }
        
        protected void btnUp_Click(object sender, EventArgs e)
        {
        }
        
        protected void Page_Load(object sender, EventArgs e)
        {
            try
            {
                // If the session has no SelectedJobs, list.Count below throws after the request,
                // and the catch leaves joblist empty.
                ArrayList list = (ArrayList)this.Session["SelectedJobs"];
                // beginPage stays 0, so the job list is always requested from its start,
                // MaxElements entries long; a selected job beyond that range is not shown.
                int beginPage = 0;
                int maxElements = 0;
                string userId = "";
                string deviceId = "";
                string webService = "";
                maxElements = int.Parse(this.Request.QueryString["MaxElements"].ToString());
                string deviceKey = "";
                ApplicationSettings.deviceIPs.TryGetValue(this.Request.UserHostAddress, out deviceKey);
                DeviceInformation information = new DeviceInformation();
                ApplicationSettings.devices.TryGetValue(deviceKey, out information);
                userId = information.getLogonDetails().getUserID();
                deviceId = information.getDeviceID();
                webService = information.getWebServiceURL();
                this.provider = this.Application["WebService"].ToString();
                string xml = XMLCreator.GetJobList(deviceId, userId, beginPage, maxElements, maxElements);
                string result = WebRequestHandler.SendRequest(xml, webService);
                List<ApplicationSettings.JOB_INFO> jobs = new List<ApplicationSettings.JOB_INFO>();
                // GetJobListResult parses the reply into jobs and also sets maxElements through
                // its out argument.
                jobs = XMLParser.GetJobListResult(result, out maxElements);
                // Keeps the jobs whose id equals a selected id, ignoring case, in selection order:
                // selection ["7","3"] against jobs 3, 5, 7 gives joblist [7, 3]. A job is added
                // once for each selection entry that matches it.
                for (int i = 0; i < list.Count; i++)
                {
                    for (int j = 0; j < jobs.Count; j++)
                    {
                        if (list[i].ToString().Equals(jobs[j].JobId, StringComparison.InvariantCultureIgnoreCase))
                        {
                            this.joblist.Add(jobs[j]);
                        }
                    }
                }
                // totalElements counts only the jobs shown, not the service's total.
                this.totalElements = this.joblist.Count;
            }
            catch
            {
            }
            try
            {
                try
                {
                    // Reads three characters from index 4 of the resolution header, so "800x480"
                    // gives 480; a missing header or a failed parse also gives 480.
                    this.height = int.Parse(this.Request.Headers["device-ui-resolution"].Substring(4, 3));
                }
                catch (Exception)
                {
                    this.height = int.Parse("800x480".Substring(4, 3));
                }
                // Height 600 gives 10 rows, 480 to 599 gives 7, and under 480 gives 3; heights
                // over 600 match no branch, leaving pagesize at 0 and the size strings empty.
                if (this.height == 600)
                {
                    this.pagesize = 10;
                    this.cellHeight = "313px";
                    this.imgsize1 = "220x70";
                    this.imgsize2 = "120x60";
                    this.imgsize3 = "80x50";
                    this.width = "740px";
                    this.btnHeight = "60px";
                    this.btnWidth = "120px";
                }
                else if ((this.height < 600) && (this.height >= 480))
                {
                    this.pagesize = 7;
                    this.cellHeight = "199px";
                    this.imgsize1 = "220x70";
                    this.imgsize2 = "120x60";
                    this.imgsize3 = "80x50";
                    this.width = "740px";
                    this.btnHeight = "60px";
                    this.btnWidth = "120px";
                }
                else if (this.height < 480)
                {
                    this.pagesize = 3;
                    this.cellHeight = "157px";
                    this.imgsize1 = "200x30";
                    this.imgsize2 = "100x30";
                    this.imgsize3 = "60x30";
                    this.width = "640px";
                    this.btnHeight = "30px";
                    this.btnWidth = "100px";
                }
            }
            catch (Exception)
            {
            }
        }
        
        /// <summary>
        /// Reads the '*'-joined ids from the selectedjobs form field, drops empty pieces and
        /// repeats, and stores the result as DeleteSelectedJobs, so "4*4**9" gives [4, 9]. A
        /// missing field throws inside the try and leaves the session value unchanged.
        /// </summary>
        private void StoreSelectedJobs()
        {
            try
            {
                string selected = "";
                ArrayList list = new ArrayList();
                selected = this.Request.Form["selectedjobs"].ToString();
                char[] separator = new char[] { '*' };
                string[] jobIds = selected.Split(separator, StringSplitOptions.RemoveEmptyEntries);
                for (int i = 0; i < jobIds.Length; i++)
                {
                    if (!list.Contains(jobIds[i]))
                    {
                        list.Add(jobIds[i]);
                    }
                }
                this.Session["DeleteSelectedJobs"] = list;
            }
            catch (Exception)
            {
            }
        }

        // Properties
        protected global_asax ApplicationInstance
        {
            get
            {
                // Typed views of the current application instance and profile; each cast throws if
                // the instance is of another type.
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
