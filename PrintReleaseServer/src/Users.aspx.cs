/*
 * Serves the user administration page: a grid of users with their copy counts and held jobs,
 * editing, hiding and deleting single users, a sync of users from the Active Directory domain and
 * a bulk import from an uploaded CSV file. Each handler opens its own SqlConnection from the
 * connectionString application value and runs parameterised commands. The handlers that change
 * rows on postback rebuild the grid through buildGrid, while the static WebMethods change rows and
 * leave the grid alone. Page_Load fills the OU combo on first load, and btnSyncDomain_Click reads
 * its selected distinguished name. Database and directory errors are logged through
 * SupportFunctions.Utils.ErrorLog and not rethrown.
 */
namespace PrintReleaseServer
{
    using ComponentArt.Web.UI;
    using FastReport.Web;
    using LumenWorks.Framework.IO.Csv;
    using System;
    using System.Data;
    using System.Data.SqlClient;
    using System.DirectoryServices;
    using System.DirectoryServices.AccountManagement;
    using System.IO;
    using System.Linq;
    using System.Web;
    using System.Web.Services;
    using System.Web.UI;
    using System.Web.UI.HtmlControls;
    using System.Web.UI.WebControls;

    public class Users : Page
    {
        protected Grid wgUsers;
        protected ClientTemplate JobHintTemplate;
        protected ClientTemplate PrinterHintTemplate;
        protected ClientTemplate DeviceHintTemplate;
        protected ClientTemplate EditDeleteTemplate;
        protected ClientTemplate PostFooterTemplate;
        protected ClientTemplate UserWrappingHeader;
        protected HtmlInputButton Button2;
        protected HtmlInputButton Button6;
        protected CheckBox cbShowHidden;
        protected FileUpload fiImport;
        protected CheckBox cbAddNonExistantUsers;
        protected Button btnImportUsers;
        protected Label lblResults;
        protected Dialog dlgUser;
        protected Label Label1;
        protected TextBox tbUserName;
        protected TextBox tbFullName;
        protected TextBox tbPIN;
        protected TextBox tbCardSerialNumber;
        protected CheckBox cbIsGroup;
        protected HtmlInputButton Button1;
        protected HtmlInputButton Button5;
        protected HtmlInputHidden lblUserID;
        protected Dialog dlgOUs;
        protected Label Label2;
        protected RadioButton rbDefaultUsersContainer;
        protected RadioButton rbSpecificOU;
        protected ComboBox cmbOUs;
        protected Button btnSyncDomain;
        protected HtmlInputButton Button4;

        protected void Page_Load(object sender, EventArgs e)
        {
            try
            {
                // Branding is set to Default on every request, so the image paths below always
                // point under Branding/Default.
                Session["Branding"] = "Default";
                // Session Active must hold text that bool.Parse accepts. A missing or false value
                // sends the browser to Login.aspx, and any other text makes Parse throw, which the
                // general catch logs.
                if (Session["Active"] == null || bool.Parse(Session["Active"].ToString()) == false)
                {
                    // Redirect with endResponse true raises ThreadAbortException, and the catch
                    // below rethrows it so that leaving for the login page is not logged as an
                    // error.
                    Response.Redirect("Login.aspx", true);
                }
                else
                {
                    wgUsers.ImagesBaseUrl = "Branding/" + Session["Branding"].ToString() + "/images/grid/";
                    wgUsers.PagerImagesFolderUrl = "Branding/" + Session["Branding"].ToString() + "/images/pager/";
                    wgUsers.TreeLineImagesFolderUrl = "Branding/" + Session["Branding"].ToString() + "/images/lines";
                    cmbOUs.DropHoverImageUrl = "Branding/" + Session["Branding"].ToString() + "/images/Combobox/drop_hover.gif";
                    cmbOUs.DropImageUrl = "Branding/" + Session["Branding"].ToString() + "/images/Combobox/drop.gif";

                    // Application TabText must be set before a request reaches this page. A null
                    // value throws here, the exception is logged and the OUs are not loaded.
                    Title = Application["TabText"].ToString();

                    // OUs are loaded only on the first request, so a postback does not clear
                    // cmbOUs and reset its selection before btnSyncDomain_Click reads it.
                    if (!Page.IsPostBack)
                    {
                        // Load the OUs
                        GetOUs();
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
                SupportFunctions.Utils.ErrorLog("SystemSettings:Page_Load - " + ex.Message);
            }
        }

        private void GetOUs()
        {
            try
            {
                var defaultNamingContext = "";
                // Mono has no serverless binding: appSettings DirectoryServer (host:port) names the directory
                string server = System.Configuration.ConfigurationManager.AppSettings["DirectoryServer"];
                DirectoryEntry rootDSE = new DirectoryEntry(server == null ? "LDAP://RootDSE" : "LDAP://" + server);
                // If the directory cannot be reached or the attribute is missing, the exception is
                // logged here, before anything is cleared.
                defaultNamingContext = rootDSE.Properties["defaultNamingContext"].Value.ToString();

                DirectoryEntry searchRoot = new DirectoryEntry("LDAP://" + (server == null ? "" : server + "/") + defaultNamingContext);
                DirectorySearcher search = new DirectorySearcher(searchRoot);
                search.Filter = "(objectClass=organizationalUnit)";
                search.SearchScope = SearchScope.Subtree;
                // The list is cleared only after the directory has answered, so a failed bind
                // leaves the old items. A failure during FindAll leaves a partly filled list.
                cmbOUs.Items.Clear();
                foreach (SearchResult result in search.FindAll())
                {
                    ComboBoxItem cbi = new ComboBoxItem();
                    // An OU with no name or distinguishedname value throws on [0] and ends the
                    // listing at that OU, with the error logged.
                    cbi.Text = result.Properties["name"][0].ToString();
                    cbi.Value = result.Properties["distinguishedname"][0].ToString();
                    cmbOUs.Items.Add(cbi);
                }
            }
            catch (Exception ex)
            {
                SupportFunctions.Utils.ErrorLog("SystemSettings:GetOUs - " + ex.Message);
            }
        }

        /// <summary>
        /// Binds wgUsers to a two-table DataSet: Users, where each row carries CopyCount, and Jobs
        /// from JobsWithAction, linked by UserID so the grid can show each user's jobs beneath
        /// them.
        /// </summary>
        private void buildGrid()
        {
            SqlConnection cnPrintRelease = new SqlConnection(Application["connectionString"].ToString());

            DataSet ds = new DataSet();

            try
            {
                using (cnPrintRelease)
                {
                    cnPrintRelease.Open();
                    string queryString;
                    if (cbShowHidden.Checked)
                    {
                        // CopyCount sums Counters.Count over counter types 1 and 2 for each user.
                        // For example, counts of 10 of type 1, 5 of type 2 and 7 of type 3 give
                        // 15. The LEFT JOIN keeps users with no such counters, and their CopyCount
                        // is DBNull, not 0.
                        queryString = "SELECT * FROM Users LEFT JOIN  (SELECT Counters.UserID as tempUserId,SUM(Counters.Count) as CopyCount FROM Counters WHERE (Counters.CounterType=1 OR Counters.CounterType=2) GROUP BY Counters.UserID) temp ON temp.tempUserId=users.userid ORDER BY users.UserName";
                    }
                    else
                    {
                        // When cbShowHidden is unchecked, the filter hidden = 0 leaves hidden
                        // users out of the grid.
                        queryString = "SELECT * FROM Users LEFT JOIN  (SELECT Counters.UserID as tempUserId,SUM(Counters.Count) as CopyCount FROM Counters WHERE (Counters.CounterType=1 OR Counters.CounterType=2) GROUP BY Counters.UserID) temp ON temp.tempUserId=users.userid WHERE hidden =0 ORDER BY users.UserName";
                    }

                    SqlDataAdapter dataAdapter = new SqlDataAdapter(queryString, cnPrintRelease);
                    DataTable dt = new DataTable("Users");
                    dataAdapter.Fill(dt);

                    // All jobs are read, not only those of the listed users, and the relation
                    // below attaches them to users by UserID.
                    queryString = " SELECT * FROM JobsWithAction ORDER BY ActionDate";
                    dataAdapter = new SqlDataAdapter(queryString, cnPrintRelease);
                    DataTable dtJobs = new DataTable("Jobs");
                    dataAdapter.Fill(dtJobs);

                    ds.Tables.Add(dt);
                    ds.Tables.Add(dtJobs);
                    // no constraint: the jobs of users not listed (hidden ones) have no parent row here
                    ds.Relations.Add("UserJobs", ds.Tables["Users"].Columns["UserID"], ds.Tables["Jobs"].Columns["UserID"], false);

                    wgUsers.DataSource = ds;
                    wgUsers.DataBind();
                }
            }
            catch (Exception ex)
            {
                // On failure the grid is not rebound and keeps what it showed before. The error is
                // only logged.
                SupportFunctions.Utils.ErrorLog("Devices:BuildGrid - " + ex.Message);
            }
            finally
            {
                cnPrintRelease.Close();
            }
        }

        /// <summary>
        /// Removes the user of the grid row together with their jobs, then rebuilds the grid from
        /// the database even if the deletion failed.
        /// </summary>
        protected void wgUsers_DeleteCommand(object sender, GridItemEventArgs e)
        {
            SqlConnection cnPrintRelease = new SqlConnection(Application["connectionString"].ToString());

            try
            {
                using (cnPrintRelease)
                {
                    cnPrintRelease.Open();
                    // UserID comes from the grid row. A value that is not an integer makes Parse
                    // throw, and nothing is deleted.
                    Int32 iUserID = Int32.Parse(e.Item["UserID"].ToString());
                    // Jobs are deleted before the user, so no job row is left with the UserID of a
                    // user who is gone.
                    string deleteStringJobs = "DELETE FROM Jobs WHERE UserID = @UserID";
                    SqlCommand deleteCommandJobs = new SqlCommand(deleteStringJobs, cnPrintRelease);
                    deleteCommandJobs.Parameters.Add("@UserID", SqlDbType.Int).Value = iUserID;
                    deleteCommandJobs.ExecuteNonQuery();

                    string deleteString = "DELETE FROM Users WHERE UserID = @UserID";
                    SqlCommand deleteCommand = new SqlCommand(deleteString, cnPrintRelease);
                    deleteCommand.Parameters.Add("@UserID", SqlDbType.Int).Value = iUserID;
                    deleteCommand.ExecuteNonQuery();
                }
            }
            catch (Exception ex)
            {
                SupportFunctions.Utils.ErrorLog("Users:wgUsers_DeleteCommand - " + ex.Message);
            }
            finally
            {
                cnPrintRelease.Close();
                buildGrid();
            }
        }

        /// <summary>
        /// Rebinds to the DataSource already set and, unlike NeedDataSource, runs no query.
        /// </summary>
        protected void wgUsers_NeedRebind(object sender, EventArgs e)
        {
            wgUsers.DataBind();
        }

        /// <summary>
        /// buildGrid reruns both queries using the current state of cbShowHidden.
        /// </summary>
        protected void wgUsers_NeedDataSource(object sender, EventArgs e)
        {
            buildGrid();
        }

        /// <summary>
        /// Only stores the new page index; no query runs here.
        /// </summary>
        protected void wgUsers_PageIndexChanged(object sender, GridPageIndexChangedEventArgs e)
        {
            wgUsers.CurrentPageIndex = e.NewIndex;
        }

        /// <summary>
        /// Copies the users of the domain, or of the OU picked in cmbOUs, into Users. Existing user
        /// names get their full name refreshed, and new ones are inserted with only a user name and
        /// a full name. Rows for accounts missing from the directory are left as they are.
        /// </summary>
        protected void btnSyncDomain_Click(object sender, EventArgs e)
        {
            SqlConnection cnPrintRelease = new SqlConnection(Application["connectionString"].ToString());

            // The three commands are prepared once and reused for every directory user. Only their
            // parameter values change from one user to the next.
            string CheckUserString = "SELECT UserID FROM Users WHERE UserName= @USerName";
            SqlCommand CheckUserCommand = new SqlCommand(CheckUserString, cnPrintRelease);
            CheckUserCommand.Parameters.Add("@UserName", SqlDbType.NVarChar);

            string updateString = "UPDATE Users SET FullName = @FullName WHERE UserID = @UserID";
            SqlCommand updateCommand = new SqlCommand(updateString, cnPrintRelease);
            updateCommand.Parameters.Add("@FullName", SqlDbType.NVarChar);
            updateCommand.Parameters.Add("@UserID", SqlDbType.Int);

            string insertString = "INSERT INTO  Users (UserName , FullName) VALUES (@UserName, @FullName)";
            SqlCommand inSertCommand = new SqlCommand(insertString, cnPrintRelease);
            inSertCommand.Parameters.Add("@FullName", SqlDbType.NVarChar);
            inSertCommand.Parameters.Add("@UserName", SqlDbType.NVarChar);

            Boolean Connected = false;

            try
            {
                using (cnPrintRelease)
                {
                    cnPrintRelease.Open();
                    // This domain name is used to bind the PrincipalContext below.
                    string domain = SupportFunctions.Utils.returnDomain(ref Connected);

                    PrincipalContext AD;
                    // The directory is bound with the Session UserName and Password of the
                    // logged-on user. With the default-container option, no container is passed
                    // and the context's default applies. Otherwise the selected OU's distinguished
                    // name is the container searched.
                    if (rbDefaultUsersContainer.Checked == true)
                    {
                        AD = new PrincipalContext(ContextType.Domain, domain, Session["UserName"].ToString(), Session["Password"].ToString());
                    }
                    else
                    {
                        string selectedOU = cmbOUs.SelectedValue;
                        AD = new PrincipalContext(ContextType.Domain, domain, selectedOU, Session["UserName"].ToString(), Session["Password"].ToString());
                    }

                    // A UserPrincipal with no properties set acts as the query filter, so
                    // PrincipalSearcher returns every user in the context.
                    using (UserPrincipal ADUser = new UserPrincipal(AD))
                    {
                        using (PrincipalSearcher ADUsers = new PrincipalSearcher(ADUser))
                        {
                            foreach (var result in ADUsers.FindAll())
                            {
                                // Find this user in the table
                                CheckUserCommand.Parameters["@UserName"].Value = ((UserPrincipal)result).SamAccountName;
                                // ExecuteScalar returns the UserID of the first row with this
                                // SamAccountName, or null when there is none, and that choice
                                // selects the update or the insert below.
                                var UserExists = CheckUserCommand.ExecuteScalar();

                                string FullName;
                                // The full name is DisplayName, falling back to Name. For example,
                                // an account with no display name and Name "Test User" is stored
                                // as "Test User".
                                if (((UserPrincipal)result).DisplayName != null)
                                    FullName = ((UserPrincipal)result).DisplayName;
                                else
                                    FullName = ((UserPrincipal)result).Name;

                                if (UserExists != null)
                                {
                                    updateCommand.Parameters["@FullName"].Value = FullName;
                                    updateCommand.Parameters["@UserID"].Value = UserExists;
                                    updateCommand.ExecuteNonQuery();
                                }
                                else
                                {
                                    // If we got here no record is found
                                    inSertCommand.Parameters["@FullName"].Value = FullName;
                                    inSertCommand.Parameters["@UserName"].Value = ((UserPrincipal)result).SamAccountName;
                                    inSertCommand.ExecuteNonQuery();
                                }
                            }
                        }
                    }
                }
            }
            catch (System.Security.Authentication.AuthenticationException)
            {
                // An authentication failure only shows the alert. Any other failure shows the same
                // alert and also logs the message and stack trace.
                ShowMessageBox("You do not have permission to Synchronise the Domain");
            }
            catch (Exception ex)
            {
                ShowMessageBox("You do not have permission to Synchronise the Domain");
                SupportFunctions.Utils.ErrorLog("Users:wgUsers_SyncDomain - " + ex.Message + " : " + ex.StackTrace);
            }
            finally
            {
                cnPrintRelease.Close();
                // The grid is rebuilt whether or not the sync finished, so rows written before a
                // failure are shown.
                buildGrid();
            }
        }

        /// <summary>
        /// Page method called from the client script to insert or update one user. It does not run
        /// the page life cycle and does not rebuild the grid.
        /// </summary>
        [WebMethod]
        public static void SaveUser(string UserName, string FullName, string PIN, string CardSerialNumber, bool IsGroup, Int32 UserID)
        {
            // as on the page, a caller that is not logged in is sent to the login page and nothing is changed
            if (HttpContext.Current.Session["Active"] == null || bool.Parse(HttpContext.Current.Session["Active"].ToString()) == false)
            {
                HttpContext.Current.Response.Redirect("Login.aspx", true);
            }

            SqlConnection cnPrintRelease = new SqlConnection(HttpContext.Current.Application["connectionString"].ToString());

            try
            {
                using (cnPrintRelease)
                {
                    // A blank full name is stored as the user name: UserName "user1" with FullName
                    // "" saves FullName "user1".
                    if (FullName == "")
                        FullName = UserName;

                    string updateString = "UPDATE Users SET FullName = @FullName, UserName=@UserName, PIN=@PIN, CardSerialNumber=@CardSerialNumber ,IsGroup=@IsGroup WHERE UserID = @UserID";
                    SqlCommand updateCommand = new SqlCommand(updateString, cnPrintRelease);
                    updateCommand.Parameters.Add("@UserName", SqlDbType.NVarChar).Value = UserName;
                    updateCommand.Parameters.Add("@FullName", SqlDbType.NVarChar).Value = FullName;
                    updateCommand.Parameters.Add("@PIN", SqlDbType.NVarChar).Value = PIN;
                    updateCommand.Parameters.Add("@CardSerialNumber", SqlDbType.NVarChar).Value = CardSerialNumber;
                    updateCommand.Parameters.Add("@IsGroup", SqlDbType.Bit).Value = IsGroup;
                    updateCommand.Parameters.Add("@UserID", SqlDbType.Int).Value = UserID;

                    string insertString = "INSERT INTO  Users (UserName , FullName, Pin, CardSerialNumber,IsGroup) VALUES (@UserName, @FullName, @Pin, @CardSerialNumber,@IsGroup)";
                    SqlCommand inSertCommand = new SqlCommand(insertString, cnPrintRelease);
                    inSertCommand.Parameters.Add("@FullName", SqlDbType.NVarChar).Value = FullName;
                    inSertCommand.Parameters.Add("@UserName", SqlDbType.NVarChar).Value = UserName;
                    inSertCommand.Parameters.Add("@PIN", SqlDbType.NVarChar).Value = PIN;
                    inSertCommand.Parameters.Add("@CardSerialNumber", SqlDbType.NVarChar).Value = CardSerialNumber;
                    inSertCommand.Parameters.Add("@IsGroup", SqlDbType.Bit).Value = IsGroup;

                    cnPrintRelease.Open();
                    // UserID 0 marks a new user and runs the INSERT. Any other value updates that
                    // row, and an ID with no matching row changes nothing and raises no error.
                    if (UserID == 0)
                        inSertCommand.ExecuteNonQuery();
                    else
                        updateCommand.ExecuteNonQuery();
                }
            }
            catch (Exception ex)
            {
                // The error is only logged, and the client call still completes normally.
                SupportFunctions.Utils.ErrorLog("Users:SaveUser - " + ex.Message);
            }
            finally
            {
                cnPrintRelease.Close();
            }
        }

        /// <summary>
        /// Sets the Hidden bit of one user. The stored value is the negation of the Hidden
        /// argument, so Hidden true writes 0 and Hidden false writes 1. buildGrid without
        /// cbShowHidden lists only rows with 0.
        /// </summary>
        [WebMethod]
        public static void HideUser(Int32 UserID, Boolean Hidden)
        {
            if (HttpContext.Current.Session["Active"] == null || bool.Parse(HttpContext.Current.Session["Active"].ToString()) == false)
            {
                HttpContext.Current.Response.Redirect("Login.aspx", true);
            }

            SqlConnection cnPrintRelease = new SqlConnection(HttpContext.Current.Application["connectionString"].ToString());

            string updateString = "UPDATE Users SET Hidden = @Hidden WHERE UserID = @UserID";
            SqlCommand updateCommand = new SqlCommand(updateString, cnPrintRelease);
            updateCommand.Parameters.Add("@Hidden", SqlDbType.Bit).Value = !Hidden;
            updateCommand.Parameters.Add("@UserID", SqlDbType.Int).Value = UserID;

            try
            {
                using (cnPrintRelease)
                {
                    cnPrintRelease.Open();
                    updateCommand.ExecuteNonQuery();
                }
            }
            catch (Exception ex)
            {
                SupportFunctions.Utils.ErrorLog("Users:HideUser- " + ex.Message);
            }
            finally
            {
                cnPrintRelease.Close();
            }
        }

        /// <summary>
        /// Page-method form of wgUsers_DeleteCommand: it runs the same two deletes, jobs first, for
        /// the given UserID, without rebuilding the grid.
        /// </summary>
        [WebMethod]
        public static void DeleteUser(Int32 UserID)
        {
            if (HttpContext.Current.Session["Active"] == null || bool.Parse(HttpContext.Current.Session["Active"].ToString()) == false)
            {
                HttpContext.Current.Response.Redirect("Login.aspx", true);
            }

            SqlConnection cnPrintRelease = new SqlConnection(HttpContext.Current.Application["connectionString"].ToString());

            try
            {
                using (cnPrintRelease)
                {
                    cnPrintRelease.Open();
                    string deleteStringJobs = "DELETE FROM Jobs WHERE UserID = @UserID";
                    SqlCommand deleteCommandJobs = new SqlCommand(deleteStringJobs, cnPrintRelease);
                    deleteCommandJobs.Parameters.Add("@UserID", SqlDbType.Int).Value = UserID;
                    deleteCommandJobs.ExecuteNonQuery();

                    string deleteString = "DELETE FROM Users WHERE UserID = @UserID";
                    SqlCommand deleteCommand = new SqlCommand(deleteString, cnPrintRelease);
                    deleteCommand.Parameters.Add("@UserID", SqlDbType.Int).Value = UserID;
                    deleteCommand.ExecuteNonQuery();
                }
            }
            catch (Exception ex)
            {
                SupportFunctions.Utils.ErrorLog("Users:DeleteUser- " + ex.Message);
            }
            finally
            {
                cnPrintRelease.Close();
            }
        }

        /// <summary>
        /// Only hands the sort expression to the grid; no query runs here.
        /// </summary>
        protected void wgUsers_SortCommand(object sender, GridSortCommandEventArgs e)
        {
            wgUsers.Sort = e.SortExpression;
        }

        /// <summary>
        /// Updates or adds users from an uploaded CSV file with a header row. Nothing is written
        /// unless there is a UserName column. The optional FullName, PIN and SerialNumber columns
        /// decide which fields the UPDATE and INSERT statements carry. Records for unknown users
        /// are inserted only when cbAddNonExistantUsers is ticked, and other records are skipped.
        /// </summary>
        protected void btnImportUsers_Click(object sender, EventArgs e)
        {
            SqlConnection cnPrintRelease = new SqlConnection(Application["connectionString"].ToString());

            bool UpdateName = false;
            bool UpdatePin = false;
            bool UpdateCardSerialNumber = false;
            bool Update = false;
            try
            {
                if (fiImport.HasFile)
                {
                    // open the uploaded CSV file, which has headers
                    using (CsvReader csv = new CsvReader(new StreamReader(fiImport.FileContent), true))
                    {
                        string[] headers = csv.GetFieldHeaders();
                        // Header names are matched ignoring case. A file without a UserName column
                        // is read no further, and the grid is just rebuilt.
                        if (headers.Contains("UserName", StringComparer.InvariantCultureIgnoreCase))
                        {
                            // The statements grow one column at a time. For example, headers
                            // UserName and PIN give the update "UPDATE Users SET  PIN = @PIN WHERE
                            // UserID = @UserID" once the trailing comma is cut and the WHERE is
                            // added, and the insert "INSERT INTO  Users (UserName , PIN ) VALUES
                            // (@UserName , @PIN )".
                            string updateString = "UPDATE Users SET ";
                            string insertString = "INSERT INTO  Users (UserName ";
                            string valueString = " ) VALUES (@UserName ";
                            if (headers.Contains("FullName", StringComparer.InvariantCultureIgnoreCase))
                            {
                                updateString += " FullName = @FullName, ";
                                insertString += " , FullName ";
                                valueString += " ,@FullName ";
                                UpdateName = true;
                                Update = true;
                            }
                            if (headers.Contains("PIN", StringComparer.InvariantCultureIgnoreCase))
                            {
                                updateString += " PIN = @PIN,";
                                insertString += " , PIN ";
                                valueString += " , @PIN ";
                                UpdatePin = true;
                                Update = true;
                            }
                            if (headers.Contains("SerialNumber", StringComparer.InvariantCultureIgnoreCase))
                            {
                                updateString += " CardSerialNumber = @CardSerialNumber,";
                                insertString += " , CardSerialNumber ";
                                valueString += " , @CardSerialNumber ";
                                Update = true;
                                UpdateCardSerialNumber = true;
                            }

                            string CheckUserString = "SELECT UserID FROM Users WHERE UserName= @USerName";
                            SqlCommand CheckUserCommand = new SqlCommand(CheckUserString, cnPrintRelease);
                            CheckUserCommand.Parameters.Add("@UserName", SqlDbType.NVarChar);
                            // remove the final comma
                            if (updateString.LastIndexOf(",") >= 0)
                                updateString = updateString.Remove(updateString.LastIndexOf(","));
                            updateString += " WHERE UserID = @UserID";

                            insertString += valueString + " )";

                            SqlCommand updateCommand = new SqlCommand(updateString, cnPrintRelease);
                            SqlCommand inSertCommand = new SqlCommand(insertString, cnPrintRelease);

                            // Parameters are added only for the columns present, matching the
                            // placeholders built above.
                            updateCommand.Parameters.Add("@UserID", SqlDbType.Int);
                            if (UpdateName)
                            {
                                updateCommand.Parameters.Add("@FullName", SqlDbType.NVarChar);
                                inSertCommand.Parameters.Add("@FullName", SqlDbType.NVarChar);
                            }
                            if (UpdatePin)
                            {
                                updateCommand.Parameters.Add("@Pin", SqlDbType.NVarChar);
                                inSertCommand.Parameters.Add("@Pin", SqlDbType.NVarChar);
                            }
                            if (UpdateCardSerialNumber)
                            {
                                updateCommand.Parameters.Add("@CardSerialNumber", SqlDbType.NVarChar);
                                inSertCommand.Parameters.Add("@CardSerialNumber", SqlDbType.NVarChar);
                            }
                            inSertCommand.Parameters.Add("@UserName", SqlDbType.NVarChar);
                            using (cnPrintRelease)
                            {
                                cnPrintRelease.Open();
                                // Each record's user name is looked up in Users, and the
                                // connection stays open for the whole file.
                                while (csv.ReadNextRecord())
                                {
                                    // Find this user in the table
                                    CheckUserCommand.Parameters["@UserName"].Value = csv["UserName"];
                                    var UserExists = CheckUserCommand.ExecuteScalar();
                                    // With only a UserName column, Update stays false and the SET
                                    // list is empty, so existing users are never updated and that
                                    // UPDATE never runs.
                                    if (UserExists != null && Update)
                                    {
                                        if (UpdateName)
                                            updateCommand.Parameters["@FullName"].Value = csv["fullname"];
                                        if (UpdatePin)
                                            updateCommand.Parameters["@PIN"].Value = csv["Pin"];
                                        if (UpdateCardSerialNumber)
                                            updateCommand.Parameters["@CardSerialNumber"].Value = csv["SerialNumber"];
                                        updateCommand.Parameters["@UserID"].Value = UserExists;
                                        updateCommand.ExecuteNonQuery();
                                    }
                                    else
                                    {
                                        if (UserExists == null && cbAddNonExistantUsers.Checked)
                                        {
                                            // If we got here no record is found
                                            inSertCommand.Parameters["@UserName"].Value = csv["UserName"];
                                            if (UpdateName)
                                                inSertCommand.Parameters["@FullName"].Value = csv["FullName"];
                                            if (UpdatePin)
                                                inSertCommand.Parameters["@PIN"].Value = csv["Pin"];
                                            if (UpdateCardSerialNumber)
                                                inSertCommand.Parameters["@CardSerialNumber"].Value = csv["SerialNumber"];
                                            inSertCommand.ExecuteNonQuery();
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                SupportFunctions.Utils.ErrorLog("ImportUsers:wgUsers_Import - " + ex.Message);
            }
            finally
            {
                cnPrintRelease.Close();
                // The grid is rebuilt even after a failure, so records written before it appear.
                buildGrid();
            }
        }

        /// <summary>
        /// Adds an alert to the page's startup scripts. The key MessageBox lets only the first
        /// message of a request through, and later calls in the same request are dropped.
        /// </summary>
        protected void ShowMessageBox(string message)
        {
            if (!ClientScript.IsStartupScriptRegistered("MessageBox"))
            {
                string js = "<script language=javascript>\n";
                js = js + "alert('" + message + "');\n";
                js += "</script>";

                ClientScript.RegisterStartupScript(typeof(Page), "MessageBox", js);
            }
        }

        /// <summary>
        /// Registers a script that, after 50 milliseconds, sends the top-level window, not just
        /// this frame, to Login.aspx. The final argument true makes ASP.NET wrap it in script tags.
        /// </summary>
        public void TimeOut()
        {
            ClientScript.RegisterStartupScript(typeof(Page), "TimeoutScript", "setTimeout(\"top.location.href = 'Login.aspx'\",\"50\");", true);
        }
    }
}
