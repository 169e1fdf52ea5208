/*
 * Backs a report page. On the first load of a logged-in session it fills dropdowns with the report
 * definition files found in the site's Reports folder, the distinct devices and input queues
 * recorded in the Jobs table, and a first page of user names. The user-name box then pages and
 * filters its list on demand through cmbUserName_DataRequested, which reads the names from the
 * database again on each call. Previewing checks that the chosen path lies inside the Reports
 * folder, points the web report at that file with the PrintRelease connection, and prepares it.
 * WebReport1_StartReport passes the date, user, queue and device filters to the report as
 * parameters, and errors are logged rather than shown.
 */
using System;
using System.Configuration;
using System.Collections;
using System.Data.SqlClient;
using System.Data;
using System.Web;
using SupportFunctions;
using System.IO;

namespace PrintReleaseServer
{
    public partial class Reports : System.Web.UI.Page
    {

        protected void Page_Load(object sender, EventArgs e)
        {
            try
            {
                // A session that is not logged in (or has no "Active" key) goes to the login page,
                // and the request ends there: no postback handler runs.
                if (this.Session["Active"] == null || !bool.Parse(this.Session["Active"].ToString()))
                    Response.Redirect("Login.aspx", true);
                else
                {
                    // Each combo box takes its drop-arrow images from the folder named by the
                    // session's Branding value, so the session must carry that key; if the key is
                    // missing, the exception lands in the general catch, which only logs it.
                    cmbReports.DropHoverImageUrl = "Branding/" + Session["Branding"].ToString() + "/images/Combobox/drop_hover.gif";
                    cmbReports.DropImageUrl = "Branding/" + Session["Branding"].ToString() + "/images/Combobox/drop.gif";

                    cmbDevice.DropHoverImageUrl = "Branding/" + Session["Branding"].ToString() + "/images/Combobox/drop_hover.gif";
                    cmbDevice.DropImageUrl = "Branding/" + Session["Branding"].ToString() + "/images/Combobox/drop.gif";

                    cmbInputQueue.DropHoverImageUrl = "Branding/" + Session["Branding"].ToString() + "/images/Combobox/drop_hover.gif";
                    cmbInputQueue.DropImageUrl = "Branding/" + Session["Branding"].ToString() + "/images/Combobox/drop.gif";

                    cmbUserName.DropHoverImageUrl = "Branding/" + Session["Branding"].ToString() + "/images/Combobox/drop_hover.gif";
                    cmbUserName.DropImageUrl = "Branding/" + Session["Branding"].ToString() + "/images/Combobox/drop.gif";

                    // The lists are filled only on the first, non-postback request.
                    if (!Page.IsPostBack)
                    {
                        cmbReports.Items.Clear();
                        cmbDevice.Items.Clear();

                        // The Reports folder sits under the page's own directory and is created
                        // when absent, so a site with no reports gives an empty list instead of an
                        // error.
                        string inputDir = Path.Combine(this.Server.MapPath(""), "Reports");
                        if (!Directory.Exists(inputDir))
                        {
                            Directory.CreateDirectory(inputDir);
                        }

                        var di = new DirectoryInfo(inputDir);
                        FileInfo[] Files = di.GetFiles("*.frx");
                        string sReportName = "";
                        // One Report instance is reused for every file, and each Load replaces its
                        // contents, so ReportInfo is read right after the load of the file it
                        // belongs to.
                        FastReport.Report rep = new FastReport.Report();
                        ComponentArt.Web.UI.ComboBoxItem cmbItem;

                        foreach (FileInfo file in Files)
                        {
                            cmbItem = new ComponentArt.Web.UI.ComboBoxItem();
                            rep.Load(file.FullName);
                            sReportName = rep.ReportInfo.Name;

                            // A report whose ReportInfo.Name is empty is listed under its file
                            // name, such as Sales.frx, and gets no Description entry.
                            if (sReportName.Length > 0)
                            {
                                cmbItem.Text = sReportName;
                                cmbItem["Description"] = rep.ReportInfo.Description;
                            }
                            else
                            {
                                cmbItem.Text = file.Name;
                            }

                            // The item value is the absolute file path; PreviewReport later reads
                            // it back and checks it against the Reports folder before using it.
                            cmbItem.Value = file.FullName;
                            cmbReports.Items.Add(cmbItem);
                        }

                        if (cmbReports.Items.Count > 0)
                            cmbReports.SelectedIndex = 0;

                        LoadInputQueuesAndOutputDevices();

                        // Loads two drop-down pages of names up front, starting at the first row,
                        // with no filter.
                        LoadUsers(0, cmbUserName.DropDownPageSize * 2, "");
                    }
                }
            }
            catch (System.Threading.ThreadAbortException)
            {
                // the redirect to the login page ends the request here
                throw;
            }
            catch (Exception ex)
            {
                Utils.ErrorLog("Reports:Page_Load - " + ex.Message);
            }
        }

        private void LoadInputQueuesAndOutputDevices()
        {
            SqlConnection conn = new SqlConnection(HttpContext.Current.Application["connectionString"].ToString());
            try
            {
                string sqlStr = "SELECT DISTINCT DeviceName FROM Jobs";
                SqlCommand cmd = new SqlCommand(sqlStr, conn);
                SqlDataReader dr;

                string sqlStr2 = "SELECT DISTINCT Printer FROM Jobs";
                SqlCommand cmd2 = new SqlCommand(sqlStr2, conn);
               
                using (conn)
                { 
                    //DEVICES (OUTPUT)
                    conn.Open();
                    // Device names come from Jobs.DeviceName, and blank names are skipped.
                    dr = cmd.ExecuteReader();
                    ComponentArt.Web.UI.ComboBoxItem cmbItem;

                    while (dr.Read())
                    {
                        string sName = dr["DeviceName"].ToString();
                        if (sName.Length > 0)
                        {
                            cmbItem = new ComponentArt.Web.UI.ComboBoxItem();
                            cmbItem.Text = sName;
                            cmbItem.Value = sName;

                            cmbDevice.Items.Add(cmbItem);
                        }
                    }
                    // The first reader is closed before the second query runs, because a
                    // connection normally allows only one open reader at a time.
                    dr.Close();

                    //INPUT QUEUES
                    dr = cmd2.ExecuteReader();

                    // Input queue names are not checked for blanks, so an empty Printer value
                    // becomes an empty item.
                    while (dr.Read())
                    {
                        cmbItem = new ComponentArt.Web.UI.ComboBoxItem();
                        cmbItem.Text = dr["Printer"].ToString();
                        cmbItem.Value = dr["Printer"].ToString();

                        cmbInputQueue.Items.Add(cmbItem);
                    }
                    dr.Close();
                }
            }
            catch (Exception ex)
            {
                Utils.ErrorLog("Reports:LoadOutputDevices - " + ex.Message);
            }
            finally
            {
                conn.Close();
            }
        }

        /// <summary>
        /// Raised by the combo box when the user scrolls or types; the start index, item count and
        /// filter come from the control and are passed straight to LoadUsers.
        /// </summary>
        public void cmbUserName_DataRequested(object sender, ComponentArt.Web.UI.ComboBoxDataRequestedEventArgs args)
        {
            LoadUsers(args.StartIndex, args.NumItems, args.Filter);
        }

        protected void btnPreviewReport_OnClick(object sender, EventArgs e)
        {
            PreviewReport();     
        }

        private void PreviewReport()
        {
            try
            {
                // The selection must be non-empty, resolve inside the Reports folder and exist on
                // disk; otherwise nothing is prepared and nothing is logged.
                if (cmbReports.SelectedValue != "" && IsInReportsFolder(cmbReports.SelectedValue) && System.IO.File.Exists(cmbReports.SelectedValue))
                {
                    this.WebReport1.ReportFile = Path.GetFullPath(cmbReports.SelectedValue);
                   
                    string connStr = System.Configuration.ConfigurationManager.ConnectionStrings["PrintReleaseConnectionString"].ConnectionString;
                    // A SQL Server connection is added to the loaded report's dictionary, and the
                    // first connection entry then receives the configured PrintRelease connection
                    // string and a fixed name.
                    this.WebReport1.Report.Dictionary.Connections.Add(new FastReport.Data.MsSqlDataConnection());
                    this.WebReport1.Report.Dictionary.Connections[0].ConnectionString = connStr;
                    this.WebReport1.Report.Dictionary.Connections[0].Name = "PrintRelease Connection";

                    this.WebReport1.Zoom = 0.84F;
                    
                    WebReport1.Prepare();
                }
            }
            catch (Exception ex)
            {
                Utils.ErrorLog("Reports:PreviewReport - " + ex.Message);
            }
        }

        private bool IsInReportsFolder(string sPath)
        {
            // Ending the base path with a separator makes the check match whole folder names: with
            // a base of ...\Reports\, a path in ...\Reports2\ fails the prefix test.
            string baseDir = Path.GetFullPath(Path.Combine(this.Server.MapPath(""), "Reports"));
            if (!baseDir.EndsWith(Path.DirectorySeparatorChar.ToString()))
                baseDir += Path.DirectorySeparatorChar;

            // GetFullPath resolves relative parts such as ..\, so a value like
            // Reports\..\web.config becomes a path outside the folder and is rejected; the
            // comparison ignores case.
            string fullPath = Path.GetFullPath(sPath);
            return fullPath.StartsWith(baseDir, StringComparison.OrdinalIgnoreCase);
        }

        protected void WebReport1_StartReport(object sender, EventArgs e)
        {
            try
            {
                // The defaults give an open date range: the start is 1 January 1755 (year 1 plus
                // 1754) and the end is the largest DateTime, and a date box that is empty or
                // cannot be parsed keeps its default.
                DateTime dtStartDate = DateTime.MinValue.AddYears(1754);
                DateTime dtEndDate = DateTime.MaxValue;

                try
                {
                    dtStartDate = DateTime.Parse(tbStartDate.Text);
                }
                catch 
                { 
                }

                try
                {
                    DateTime dt = DateTime.Parse(tbEndDate.Text);
                    // The end date covers the chosen day up to its last minute: a date parsed as
                    // midnight of day D becomes D plus one day minus one minute, that is 23:59 on
                    // D.
                    dtEndDate = dt.AddDays(1).AddMinutes(-1);
                }
                catch 
                { 
                }

                string sUserName = cmbUserName.SelectedValue;
                string sInputQueue = cmbInputQueue.SelectedValue;
                string sDevice = cmbDevice.SelectedValue;

                // Combo boxes with nothing selected give null or empty values, and all three are
                // passed on as empty strings.
                if(string.IsNullOrEmpty(sUserName))
                    sUserName = "";

                if (string.IsNullOrEmpty(sInputQueue))
                    sInputQueue = "";

                if (string.IsNullOrEmpty(sDevice))
                    sDevice = "";

                // The report parameters are set by name, and any exception in this handler is
                // swallowed without logging.
                WebReport1.Report.SetParameterValue("ConnectionString", Application["connectionString"].ToString());
                WebReport1.Report.SetParameterValue("StartDate", dtStartDate);
                WebReport1.Report.SetParameterValue("EndDate", dtEndDate);
                WebReport1.Report.SetParameterValue("UserName", sUserName);
                WebReport1.Report.SetParameterValue("InputQueue", sInputQueue);
                WebReport1.Report.SetParameterValue("Device", sDevice);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Returns the distinct names of users who have at least one job; after a database error,
        /// which is logged, the table is returned empty or partly filled.
        /// </summary>
        private DataTable LoadUserNames()
        {
            SqlConnection conn = new SqlConnection(HttpContext.Current.Application["connectionString"].ToString());
            DataTable ds = new DataTable();

            try
            {
                string sqlStr = " SELECT DISTINCT Users.UserName FROM Jobs INNER JOIN Users ON Jobs.UserID = Users.UserID";

                using (conn)
                {
                    conn.Open();
                    SqlDataAdapter myDataAdapter = new SqlDataAdapter(sqlStr, conn);
                    myDataAdapter.Fill(ds);
                }
            }
            catch (Exception ex)
            {
                Utils.ErrorLog("ReportSelection:LoadDevices - " + ex.Message);
            }
            finally
            {
                conn.Close();
            }

            return ds;
        }

        /// <summary>
        /// Prepares text for a DataTable.Select LIKE pattern: bracket and wildcard characters are
        /// wrapped in brackets so they match literally, and a single quote is doubled so it stays
        /// inside the quoted literal; for example, O'a%b becomes O''a[%]b.
        /// </summary>
        private static string EscapeLikeValue(string sValue)
        {
            var sb = new System.Text.StringBuilder();
            foreach (char c in sValue)
            {
                if (c == '[' || c == ']' || c == '*' || c == '%')
                    sb.Append('[').Append(c).Append(']');
                else if (c == '\'')
                    sb.Append("''");
                else
                    sb.Append(c);
            }
            return sb.ToString();
        }

        public void LoadUsers(int iStartIndex, int iNumItems, string sFilter)
        {
            // A filter longer than 12 characters or containing a semicolon makes the call return
            // without touching the list, so the previous items stay.
            if (sFilter.Length > 12 || sFilter.IndexOf(";") >= 0)
                return;

            cmbUserName.Items.Clear();

            DataTable dt = this.LoadUserNames();
            // With a filter, only names that start with the escaped text are kept; without one,
            // every row is used.
            var NewTable = (sFilter.Length > 0) ? new System.Collections.ArrayList(dt.Select("Username LIKE '" + EscapeLikeValue(sFilter) + "%'")) : new System.Collections.ArrayList(dt.Rows);
            // The page ends at the start index plus the count, capped at the number of rows: a
            // start of 20, a count of 10 and 25 rows give items 20 to 24.
            int newNumItems = System.Math.Min(iStartIndex + iNumItems, NewTable.Count);

            for (int i = iStartIndex; i < newNumItems && i < NewTable.Count; i++)
            {
                DataRow OneRow = (DataRow)NewTable[i];
                ComponentArt.Web.UI.ComboBoxItem item = new ComponentArt.Web.UI.ComboBoxItem(OneRow["UserName"].ToString());
                item.Value = OneRow["UserName"].ToString();
                cmbUserName.Items.Add(item);
            }

            // ItemCount tells the control how many items exist; it is set one page beyond the
            // loaded items, capped at the total, so the control asks for more as the user scrolls:
            // with 25 rows, a page ending at 20 and a page size of 10, it is 25.
            cmbUserName.ItemCount = System.Math.Min(NewTable.Count, newNumItems + cmbUserName.DropDownPageSize);
        }

        /// <summary>
        /// Clears every filter control, so the next report run uses the open date range and empty
        /// strings; exceptions are ignored.
        /// </summary>
        protected void btnClearFilters_Click(object sender, EventArgs e)
        {
            try
            {
                tbStartDate.Text = "";
                tbEndDate.Text = "";
                cmbUserName.SelectedIndex = -1;
                cmbUserName.Text = "";
                cmbDevice.SelectedIndex = -1;
                cmbDevice.Text = "";
                cmbInputQueue.SelectedIndex = -1;
                cmbInputQueue.Text = "";
            }
            catch
            {
            }
        }
    }
}
