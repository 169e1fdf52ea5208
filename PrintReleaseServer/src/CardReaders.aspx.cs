/*
 * Lists card readers in a grid with delete support, and provides two static page methods that
 * client script can call to save a reader or probe one over the network. On the first request
 * Page_Load checks the session's Active flag and points the grid's image folders at the branding
 * folder. It then fills the grid through buildGrid and fills the device drop-down through
 * GetDevices. On later postbacks the grid's NeedDataSource and NeedRebind events rebuild and
 * rebind it. All database work uses the connection string that startup stores in application
 * state. The static methods have no page instance, so they reach session and application state
 * through the current HTTP context.
 */
namespace PrintReleaseServer
{
    using System;
    using System.Data;

    using System.Data.SqlClient;
    using System.Web.UI;
    using System.Web.UI.WebControls;

    using ComponentArt.Web.UI;

    using SupportFunctions;


    public partial class CardReaders : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            try
            {
                // Branding is reset to the default folder on every request, before any path below
                // is built from it, so this page always takes its grid images from
                // Branding/Default.
                Session["Branding"] = "Default";

                // if the user session is not active the redirect to the login page
                if (bool.Parse(Session["Active"].ToString()) == false)
                {
                    // Passing true ends the response by throwing ThreadAbortException, which the
                    // first catch rethrows; the return keeps the rest of the method from running
                    // should the call ever come back.
                    Response.Redirect("Login.aspx", true);
                    return;
                }

                // Paths are relative to the application root and built from the branding name; for
                // example, "Default" gives Branding/Default/images/grid/.
                wgCardReaders.ImagesBaseUrl = "Branding/" + Session["Branding"].ToString() + "/images/grid/";
                wgCardReaders.PagerImagesFolderUrl = "Branding/" + Session["Branding"].ToString() + "/images/pager/";                

                // TabText is set in Application_Start, so it exists for any request after startup.
                Title = Application["TabText"].ToString();

                // Only the first request builds and binds the grid and fills the drop-down; on
                // postbacks the grid asks for its data through NeedDataSource instead.
                if (Page.IsPostBack == false)
                {
                    // buildGrid only assigns DataSource, and DataBind on the next line is what
                    // turns it into rows, so the two calls must stay in this order.
                    buildGrid();
                    wgCardReaders.DataBind();
                    GetDevices();
                }
            }
            catch (System.Threading.ThreadAbortException)
            {
                // the redirect to the login page ends the request here
                throw;
            }
            catch (Exception ex)
            {
                // Any other failure, such as a missing session or application value, is logged,
                // and the page still renders with whatever was set up before it.
                Utils.ErrorLog("CardReaders:Page_Load - " + ex.Message);
            }
        }

        /// <summary>
        /// Fills the device drop-down with a blank first entry of value 0, then one entry per
        /// Devices row, using DeviceID as the value and Name as the text. The 0 entry lines up with
        /// SaveCardReader, which skips device IDs of 0 or less.
        /// </summary>
        private void GetDevices()
        {
            string connectionString = Application["connectionString"].ToString();
            SqlConnection sConnection = new SqlConnection(connectionString);

            try
            {
                // Clearing first keeps a repeated call from duplicating entries.
                cmbDevices.Items.Clear();
                ListItem newItem = new ListItem();
                newItem.Text = "";
                newItem.Value = "0";
                cmbDevices.Items.Add(newItem);

                sConnection.Open();

                string sqlQuery = "SELECT * FROM Devices";
                SqlCommand cmd = new SqlCommand(sqlQuery, sConnection);
                SqlDataReader reader = cmd.ExecuteReader();

                while (reader.Read())
                {
                    newItem = new ListItem();
                    newItem.Value = reader["DeviceID"].ToString();
                    newItem.Text = reader["Name"].ToString();
                    cmbDevices.Items.Add(newItem);
                }
            }
            catch (Exception ex)
            {
                // On failure the list keeps the blank entry and any rows read before the error.
                Utils.ErrorLog("CardReaders:GetDevices - " + ex.Message);
            }
            finally
            {
                sConnection.Close();
            }
        }

        /// <summary>
        /// Loads each card reader together with the device that points at it into a table named
        /// CardReaders and assigns it as the grid's data source without binding; callers bind
        /// afterwards or let the grid bind itself.
        /// </summary>
        private void buildGrid()
        {
            // Build the grids dynamically                          

            string strConnectionString = Application["connectionString"].ToString();

            SqlConnection objConnection = new SqlConnection(strConnectionString);
            DataSet objDataSet = new DataSet();

            try
            {
                objConnection.Open();
                // The LEFT OUTER JOIN keeps readers that no device references, with a null Name
                // and DeviceID; a reader referenced by two devices shows up as two rows.
                string strSQL = "SELECT     Devices.Name, DeviceID, CardReaders.* FROM CardReaders LEFT OUTER JOIN  Devices ON CardReaders.CardReaderID = Devices.CardReaderID";
                SqlDataAdapter objDataAdapter = new SqlDataAdapter(strSQL, objConnection);
                objDataAdapter.Fill(objDataSet, "CardReaders");
                wgCardReaders.DataSource = objDataSet;
            }
            catch (Exception ex)
            {
                // On failure DataSource is left as it was, so the grid shows earlier data or none.
                Utils.ErrorLog("CardReaders:BuildGrid - " +ex.Message);
            }
            finally
            {
                objConnection.Close();
            }
        }

        /// <summary>
        /// Deletes the reader in the clicked row, using that row's CardReaderID column. The finally
        /// block then reloads the data source, so the grid reflects the database whether or not the
        /// delete succeeded.
        /// </summary>
        protected void wgCardReaders_DeleteCommand(object sender, GridItemEventArgs e)
        {
            SqlConnection conn = new SqlConnection(Application["connectionString"].ToString());

            try
            {
                conn.Open();

                // get the id of the record to be deleted from the grid column

                int rowID = int.Parse(e.Item["CardReaderID"].ToString());

                string updateSQL = "DELETE FROM CardReaders WHERE CardReaderID = @CardReaderID";
                SqlCommand updateCommand = new SqlCommand(updateSQL, conn);
                updateCommand.Parameters.Add("@CardReaderID", SqlDbType.Int).Value = rowID;

                updateCommand.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                Utils.ErrorLog("CardReaders:wgCardReaders_DeleteCommand - " + ex.Message);
            }
            finally
            {
                conn.Close();
                // This only resets DataSource; binding happens through the grid's own rebind path.
                buildGrid();
            }
        }

        protected void wgCardReaders_NeedRebind(object sender, EventArgs e)
        {
            // Raised by the grid when it must render its rows again, for example after a delete or
            // a page change.
            wgCardReaders.DataBind();
        }

        protected void wgCardReaders_NeedDataSource(object sender, EventArgs e)
        {
            // On postbacks the grid has no data of its own, so it requests it here.
            buildGrid();
        }

        protected void wgCardReaders_PageIndexChanged(object sender, GridPageIndexChangedEventArgs e)
        {
            // Without storing the new index the grid would stay on the old page.
            wgCardReaders.CurrentPageIndex = e.NewIndex;
        }

        /// <summary>
        /// Creates a reader when CardReaderID is 0 or less and updates it otherwise, then moves the
        /// device link if the selected device changed. Errors are logged and rethrown to the
        /// caller.
        /// </summary>
        [System.Web.Services.WebMethod]
        public static void SaveCardReader(string Description, string IPAddress, string MACAddress, int CurrentDeviceID, int NewDeviceID, int CardReaderID)
        {
            // as on the page, a caller that is not logged in is sent to the login page and nothing is saved
            if (bool.Parse(System.Web.HttpContext.Current.Session["Active"].ToString()) == false)
            {
                System.Web.HttpContext.Current.Response.Redirect("Login.aspx", true);
            }

            SqlConnection conn = new SqlConnection(System.Web.HttpContext.Current.Application["connectionString"].ToString());

            try
            {
                conn.Open();

                // Colons are removed and the value is trimmed before it is stored, so " AA:BB:CC "
                // is saved as AABBCC.
                MACAddress = MACAddress.Trim().Replace(":", "");

                if (CardReaderID > 0)
                {
                    // update existing card reader
                    string updateSQL = "UPDATE CardReaders SET Description = @Description, IPAddress = @IPAddress, MACAddress = @MACAddress" +
                                    " WHERE CardReaderID = @CardReaderID";
                    SqlCommand updateCommand = new SqlCommand(updateSQL, conn);

                    updateCommand.Parameters.Add("@Description", SqlDbType.NVarChar).Value = Description;
                    updateCommand.Parameters.Add("@IPAddress", SqlDbType.NVarChar).Value = IPAddress;
                    updateCommand.Parameters.Add("@MACAddress", SqlDbType.NVarChar).Value = MACAddress;
                    updateCommand.Parameters.Add("@CardReaderID", SqlDbType.Int).Value = CardReaderID;

                    updateCommand.ExecuteNonQuery();
                }
                else
                {
                    // insert new card reader
                    string insertCommand = "INSERT INTO CardReaders (Description, IPAddress, MACAddress) " + 
                                            " VALUES (@Description,  @IPAddress, @MACAddress) ; SELECT SCOPE_IDENTITY();";
                    SqlCommand cmdInsert = new SqlCommand(insertCommand, conn);

                    cmdInsert.Parameters.Add("@Description", SqlDbType.NVarChar).Value = Description;
                    cmdInsert.Parameters.Add("@IPAddress", SqlDbType.NVarChar).Value = IPAddress;
                    cmdInsert.Parameters.Add("@MACAddress", SqlDbType.NVarChar).Value = MACAddress;

                    // SCOPE_IDENTITY returns the identity created by the INSERT in the same batch;
                    // it is parsed to int so the device link below uses the new reader's id.
                    object insertID = cmdInsert.ExecuteScalar();
                    if (insertID != null)
                    {
                        CardReaderID = int.Parse(insertID.ToString());
                    }
                }

                // Nothing changes when the selection is the same. Otherwise one command is reused
                // with its parameters reassigned: for current 3, new 5 and reader 7, device 3 gets
                // 0 and device 5 gets 7; with new 0 only the unlink runs.
                if (CurrentDeviceID != NewDeviceID)
                {
                    string updateSQL = "UPDATE Devices SET CardReaderID = @CardReaderID WHERE DeviceID = @DeviceID";
                    SqlCommand updateCommand = new SqlCommand(updateSQL, conn);
                    updateCommand.Parameters.Add("@CardReaderID", SqlDbType.Int);
                    updateCommand.Parameters.Add("@DeviceID", SqlDbType.Int);

                    if (CurrentDeviceID > 0)
                    {
                        updateCommand.Parameters["@DeviceID"].Value = CurrentDeviceID;
                        updateCommand.Parameters["@CardReaderID"].Value = 0;
                        updateCommand.ExecuteNonQuery();
                    }

                    if (NewDeviceID > 0)
                    {
                        updateCommand.Parameters["@DeviceID"].Value = NewDeviceID;
                        updateCommand.Parameters["@CardReaderID"].Value = CardReaderID;
                        updateCommand.ExecuteNonQuery();
                    }
                }

            }
            catch (Exception ex)
            {
                Utils.ErrorLog("CardReaders:SaveCardReader - " +ex.Message );
                // Rethrowing lets the client call see the failure, and the connection still closes
                // in finally.
                throw;
            }
            finally
            {
                conn.Close();
            }
        }

        // check that we can connect to the Card Reader and query it's firmware version and MAC address
        [System.Web.Services.WebMethod]
        public static string CheckCardReaderOK(string IPAddress)
        {
            if (bool.Parse(System.Web.HttpContext.Current.Session["Active"].ToString()) == false)
            {
                System.Web.HttpContext.Current.Response.Redirect("Login.aspx", true);
            }

            // An empty string is the failure result, returned when the connection fails or
            // anything throws.
            string returnString = "";

            try
            {
                CardReader reader = new CardReader();
                // The port is appended to whatever host text the caller passed.
                if (reader.Connect(IPAddress + ":6320"))
                {
                    reader.RetrieveConfig();

                    // On success the two values are joined by "@@".
                    returnString = reader.MacAddress + "@@" + reader.FirmwareVersionString;

                    reader.Disconnect();

                }
            }
            catch
            {
            }
            return returnString;
        }

    }
}
