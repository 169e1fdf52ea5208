/*
 * Manages the list of input print queues. Page_Load checks the session's Active flag, points the
 * grid at the branding image folders, loads the InputQueues table into the grid, and fills a
 * drop-down with the printers installed on the server. Grid callbacks delete rows and rebuild the
 * data source, while the SaveInputQueue page method inserts or updates a queue together with its
 * deletion schedule. Only when a queue is newly inserted does SetPrinterSpoolDirectory point that
 * printer's spool directory at the default one and restart the Print Spooler service.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using ComponentArt.Web.UI;
using System.Data.SqlClient;
using System.Data;
using SupportFunctions;
using System.Drawing.Printing;
using System.ServiceProcess;
using Microsoft.Win32;

namespace PrintReleaseServer
{
    public partial class InputQueues : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            try
            {
                // Branding is set before the grid URLs are built from it, so both grid folders
                // resolve under Branding/Default.
                Session["Branding"] = "Default";
                // An inactive session is redirected; the ThreadAbortException thrown by the
                // redirect is rethrown by the first catch so it is not logged.
                if (!Boolean.Parse(Session["Active"].ToString()))
                {
                    Response.Redirect("Login.aspx", true);
                }
                else
                {
                    // Set grid item images 
                    wgInputQueues.ImagesBaseUrl = "Branding/" + Session["Branding"].ToString() + "/images/grid/";
                    wgInputQueues.PagerImagesFolderUrl = "Branding/" + Session["Branding"].ToString() + "/images/pager/";

                    // A missing TabText entry throws here and is logged, which leaves the grid
                    // unbound and the drop-down empty on first load.
                    Title = Application["TabText"].ToString();

                    if (!this.Page.IsPostBack)
                    {
                        // buildGrid only assigns the data source; DataBind is needed afterwards to
                        // render the rows.
                        buildGrid();
                        wgInputQueues.DataBind();

                        // The drop-down lists the print queues installed on the server machine, as
                        // reported by PrinterSettings.InstalledPrinters, not those of the browsing
                        // client.
                        foreach (string fPrinter in PrinterSettings.InstalledPrinters)
                        {
                            cmbInputQueue.Items.Add(fPrinter);
                        }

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
                Utils.ErrorLog("SystemSettings:Page_Load - " + ex.Message);
            }
        }

        #region "Grid"
        /// <summary>
        /// Loads every InputQueues row, ordered by queue name, into a new DataSet table named
        /// InputQueues and assigns it as the grid's data source. On a database error the data
        /// source is left unchanged and the error is only logged.
        /// </summary>
        private void buildGrid()
        {
            using (SqlConnection conn = new SqlConnection(Application["connectionString"].ToString()))
            {
                DataSet DS = new DataSet();

                try
                {
                    conn.Open();

                    string strSQL;
                    SqlDataAdapter SqlDA;

                    strSQL = "SELECT  * FROM InputQueues ORDER BY InputQueue ";
                    SqlDA = new SqlDataAdapter(strSQL, conn);
                    SqlDA.Fill(DS, "InputQueues");
                    wgInputQueues.DataSource = DS;
                }
                catch (Exception e)
                {
                    Utils.ErrorLog("InputQueues:BuildGrid - " + e.Message);
                }
                finally
                {
                    conn.Close();
                }
            }
        }

        /// <summary>
        /// Deletes the row whose InputQueueID cell was chosen in the grid; int.Parse throws on a
        /// non-numeric cell, and the error is logged. The finally block rebuilds the data source
        /// whether or not the delete succeeded, so the grid reflects the current table.
        /// </summary>
        protected void wgInputQueues_DeleteCommand(object sender, GridItemEventArgs e)
        {
            using (SqlConnection conn = new SqlConnection(Application["connectionString"].ToString()))
            {
                try
                {
                    conn.Open();
                    int InputQueueID = int.Parse(e.Item["InputQueueID"].ToString());

                    string strSQL = "DELETE FROM InputQueues WHERE InputQueueID = @InputQueueID";
                    SqlCommand cmd = new SqlCommand(strSQL, conn);
                    cmd.Parameters.Add("@InputQueueID", SqlDbType.Int).Value = InputQueueID;
                    cmd.ExecuteNonQuery();
                }
                catch (Exception ex)
                {
                    Utils.ErrorLog("InputQueue:wgInputQueue_DeleteCommand - " + ex.Message);
                }
                finally
                {
                    conn.Close();
                    buildGrid();
                }
            }
        }

        protected void wgInputQueues_NeedRebind(object sender, EventArgs e)
        {
            wgInputQueues.DataBind();
        }

        /// <summary>
        /// Rebuilds the data source from the database each time the grid raises this event.
        /// </summary>
        protected void wgInputQueues_NeedDataSource(object sender, EventArgs e)
        {
            buildGrid();
        }

        protected void wgInputQueues_PageIndexChanged(object sender, GridPageIndexChangedEventArgs e)
        {

            wgInputQueues.CurrentPageIndex = e.NewIndex;

        }
        #endregion 
        #region "Dialog Actions"
        /// <summary>
        /// Page method called from browser script. An InputQueueID above zero updates that row;
        /// zero or below inserts a new one.
        /// </summary>
        [System.Web.Services.WebMethod]
        public static void SaveInputQueue(string InputQueue, bool DeleteAtTime, bool DeleteAfterPeriod, string DeleteAtTimeValue, string DeleteAfterPeriodValue, string Comments, int InputQueueID)
        {
            // as on the page, a caller that is not logged in is sent to the login page and nothing is saved
            if (!Boolean.Parse(System.Web.HttpContext.Current.Session["Active"].ToString()))
            {
                System.Web.HttpContext.Current.Response.Redirect("Login.aspx", true);
            }

            using (SqlConnection conn = new SqlConnection(System.Web.HttpContext.Current.Application["connectionString"].ToString()))
            {
                try
                {
                    conn.Open();

                    // DateTime.MinValue marks that there is no next run, and it is written as a
                    // NULL NextRunAtTime.
                    DateTime NewDate = DateTime.MinValue;

                    // DeleteAtTimeValue is read by position as HH:MM, with characters 0-1 as hours
                    // and 3-4 as minutes, so "07:30" gives 7 and 30. Today's date plus that time
                    // becomes the next run, moved to tomorrow if it has already passed; at 09:00,
                    // the value 07:30 yields 07:30 the next day. A value that is too short or not
                    // numeric is swallowed by the empty catch, leaving MinValue. Out-of-range
                    // hours still produce a date: "25:00" gives tomorrow at 01:00.
                    try
                    {
                        //parse the deletetime as a date
                        int Hours = int.Parse(DeleteAtTimeValue.Substring(0, 2));
                        int Minutes = int.Parse(DeleteAtTimeValue.Substring(3, 2));

                        NewDate = DateTime.Now.Date.AddHours(Hours).AddMinutes(Minutes);

                        //if the newdate is less than now add 1 day , as we add only complete date format
                        if (NewDate.CompareTo(DateTime.Now) < 0)
                        {
                            NewDate = NewDate.AddDays(1);
                        }
                    }
                    catch
                    { }
                    if (InputQueueID > 0)
                    {

                        string strSQL = "UPDATE InputQueues SET InputQueue = @InputQueue, DeleteAtTime=@DeleteAtTime, DeleteAfterPeriod=@DeleteAfterPeriod, DeleteAtTimeValue=@DeleteAtTimeValue, DeleteAfterPeriodValue=@DeleteAfterPeriodValue , NextRunAtTime=@NextRunAtTime, Comments =@Comments WHERE InputQueueID = @InputQueueID";
                        SqlCommand cmd = new SqlCommand(strSQL, conn);

                        cmd.Parameters.Add("@InputQueue", SqlDbType.NVarChar).Value = InputQueue;
                        cmd.Parameters.Add("@DeleteAtTime", SqlDbType.Bit).Value = DeleteAtTime;
                        cmd.Parameters.Add("@DeleteAtTimeValue", SqlDbType.NVarChar).Value = DeleteAtTimeValue;
                        cmd.Parameters.Add("@DeleteAfterPeriod", SqlDbType.Bit).Value = DeleteAfterPeriod;
                        // DeleteAfterPeriodValue arrives as text and is stored as an int, with 0
                        // passed to SafeStrToInt32 as the fallback; DeleteAtTimeValue stays text.
                        cmd.Parameters.Add("@DeleteAfterPeriodValue", SqlDbType.Int).Value = Utils.SafeStrToInt32(DeleteAfterPeriodValue, 0);
                        cmd.Parameters.Add("@InputQueueID", SqlDbType.Int).Value = InputQueueID;
                        cmd.Parameters.Add("@Comments", SqlDbType.NVarChar).Value = Comments;

                        // NextRunAtTime is added last, with either NULL or the computed date;
                        // SqlClient matches parameters by name, so their order in the collection
                        // does not matter.
                        if (NewDate == DateTime.MinValue)
                        {
                            cmd.Parameters.Add("@NextRunAtTime", SqlDbType.DateTime).Value = DBNull.Value;
                        }
                        else
                        {
                            cmd.Parameters.Add("@NextRunAtTime", SqlDbType.DateTime).Value = NewDate;
                        }

                        cmd.ExecuteNonQuery();
                    }
                    else
                    {
                        string strSQL = "INSERT INTO InputQueues (InputQueue, DeleteAtTime, DeleteAfterPeriod, DeleteAtTimeValue, DeleteAfterPeriodValue, NextRunAtTime, Comments)  VALUES ( @InputQueue , @DeleteAtTime, @DeleteAfterPeriod, @DeleteAtTimeValue, @DeleteAfterPeriodValue,@NextRunAtTime, @Comments) ";
                        SqlCommand cmd = new SqlCommand(strSQL, conn);

                        cmd.Parameters.Add("@InputQueue", SqlDbType.NVarChar).Value = InputQueue;
                        cmd.Parameters.Add("@Comments", SqlDbType.NVarChar).Value = Comments;
                        cmd.Parameters.Add("@DeleteAtTime", SqlDbType.Bit).Value = DeleteAtTime;
                        cmd.Parameters.Add("@DeleteAtTimeValue", SqlDbType.NVarChar).Value = DeleteAtTimeValue;
                        cmd.Parameters.Add("@DeleteAfterPeriod", SqlDbType.Bit).Value = DeleteAfterPeriod;
                        cmd.Parameters.Add("@DeleteAfterPeriodValue", SqlDbType.Int).Value = Utils.SafeStrToInt32(DeleteAfterPeriodValue, 0);
                        if (NewDate == DateTime.MinValue)
                        {
                            cmd.Parameters.Add("@NextRunAtTime", SqlDbType.DateTime).Value = DBNull.Value;
                        }
                        else
                        {
                            cmd.Parameters.Add("@NextRunAtTime", SqlDbType.DateTime).Value = NewDate;
                        }

                        cmd.ExecuteNonQuery();
                    

                        // Only a newly inserted queue changes the spooler settings; updating an
                        // existing queue, even to a different printer name, does not.
                        SetPrinterSpoolDirectory(InputQueue);
                    }
                }
                catch (Exception ex)
                {
                    Utils.ErrorLog("InputQueues:SaveInputQueue- " + ex.Message);
                }
                finally
                {
                    conn.Close();
                }
            }
        }


        /// <summary>
        /// Runs only when the ProductOptions ProductType registry value is WinNT, the value Windows
        /// uses for workstation editions. It copies DefaultSpoolDirectory into the printer's own
        /// SpoolDirectory value, then stops and starts the Print Spooler service, waiting for each
        /// state. A missing key or value throws and is logged by the outer catch, while a restart
        /// failure is logged separately, after the registry change has already been made.
        /// </summary>
        public static void SetPrinterSpoolDirectory(string printer)
        {
            try
            {
                String productType = Registry.LocalMachine.OpenSubKey("SYSTEM\\CurrentControlSet\\Control\\ProductOptions").GetValue("ProductType").ToString();
                if (productType.Equals("WinNT", StringComparison.InvariantCultureIgnoreCase))
                {
                    String SpoolDirectory = Registry.LocalMachine.OpenSubKey("SYSTEM\\CurrentControlSet\\Control\\Print\\Printers").GetValue("DefaultSpoolDirectory").ToString();
                    // The printer name must match its key name under Printers. OpenSubKey returns
                    // null for an unknown name, and the resulting exception is caught by the outer
                    // handler.
                    Registry.LocalMachine.OpenSubKey("SYSTEM\\CurrentControlSet\\Control\\Print\\Printers\\" + printer, true).SetValue("SpoolDirectory", SpoolDirectory, RegistryValueKind.String);
                    try
                    {
                        var controller = new ServiceController("Print Spooler");
                        // WaitForStatus is given no timeout here, so the request blocks until the
                        // spooler reaches each state.
                        controller.Stop();
                        controller.WaitForStatus(ServiceControllerStatus.Stopped);
                        controller.Start();
                        controller.WaitForStatus(ServiceControllerStatus.Running);
                    }
                    catch (Exception ex)
                    {
                        Utils.ErrorLog("Error Restarting Print Spooler : " + ex.Message);
                    }
                }
            }
            catch (Exception ex)
            {
                Utils.ErrorLog("Error Disable Server File Pooling : " + ex.Message);
            }
        }


        #endregion

    }
}
