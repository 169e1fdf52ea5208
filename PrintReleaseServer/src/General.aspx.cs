/*
 * Serves the general settings page of the print release server. On first load it checks the
 * session's Active flag and fills the controls from application-wide settings, license counts and
 * stored authorization codes. The save button writes each setting back to the Params table and to
 * Application state, and a page method activates a serial number against a remote authorization
 * service. Settings live in two places: Params rows keyed by Name, and Application entries. The
 * save handler keeps both in step, so later Page_Load calls see the new values without rereading
 * the database. Authorization codes are the exception: they exist only as Params rows and are
 * reread on every first load.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Data.SqlClient;
using System.Data;
using System.Management;
using SupportFunctions;
using CodeValidator;
using PrintReleaseServer.AuthService;

namespace PrintReleaseServer
{
    public partial class General : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {

            // Branding is set to the default folder on every request, before the login check runs.
            Session["Branding"] = "Default";
            string connectionString = Application["connectionString"].ToString();
            SqlConnection conn = new SqlConnection(System.Web.HttpContext.Current.Application["connectionString"].ToString());

            try
            {

                bool test = false;
                DateTime cTime;
                // A session whose Active flag is false is sent to the login page.
                // Response.Redirect with true ends the request by throwing ThreadAbortException,
                // which the first catch rethrows so it is not logged as an error. A missing Active
                // entry throws a NullReferenceException and lands in the general catch instead.
                if (!Boolean.Parse(Session["Active"].ToString()))
                {
                    Response.Redirect("Login.aspx", true);
                }
                else
                {
                    // Controls are filled only on the first request. On postbacks, view state
                    // keeps the values the user edited, and refilling here would overwrite them
                    // before the save handler reads them.
                    if (!this.Page.IsPostBack)
                    {
                        lblDomainName.Text = Utils.returnDomain(ref test);
                        lblComputerName.Text = Environment.MachineName;

                        // After a save, Application holds these flags as bool objects, so ToString
                        // yields "True" or "False", which Boolean.Parse accepts. An entry missing
                        // from Application throws here, and the controls after it stay unfilled.
                        cbDeleteAfterPeriod.Checked = Boolean.Parse(Application["DeleteAfterPeriod"].ToString());
                        tbHours.Text = Application["DeleteAfterPeriodValue"].ToString();

                        cbDeleteAtTime.Checked = Boolean.Parse(Application["DeleteAtTime"].ToString());
                        tbDeleteTime.Text = Application["DeleteAtTimeValue"].ToString();

                        // The Application key here is cbLogAllPrinting, while the Params row is
                        // named LogAllPrinting; btnSaveGeneral_Click writes both names, so a
                        // change to one must be matched in the other.
                        cbLogAllPrinting.Checked = Boolean.Parse(Application["cbLogAllPrinting"].ToString());
                        cbAllowPINEntry.Checked = Boolean.Parse(Application["AllowPINEntry"].ToString());
                        cbReleaseAllJobs.Checked = Boolean.Parse(Application["ReleaseAllJobs"].ToString());
                
                        // The DateTime that GetLicensedDevices returns through cTime is not shown
                        // on the page.
                        lblNumberofLicenses.Text =  Utils.GetLicensedDevices(out cTime, connectionString).ToString();

                        lblNumberofUsedLicenses.Text = Utils.GetLicensedDeviceCount(connectionString).ToString();


                        // The using block disposes the connection once the codes are read; the
                        // Close in finally then runs on a disposed or never-opened connection,
                        // which SqlConnection permits.
                        using (conn)
                        {
                            conn.Open();
                            // DISTINCT collapses duplicate AuthCode rows, so a code stored twice
                            // appears once. Each code is followed by CRLF, the separator the save
                            // handler splits on; for example, rows A and B give "A\r\nB\r\n".
                            string strSQL = "SELECT DISTINCT Value FROM Params WHERE Name='AuthCode'";
                            SqlCommand cmd = new SqlCommand(strSQL, conn);

                            SqlDataReader reader = cmd.ExecuteReader();
                            while (reader.Read())
                            {
                                tbAuthCodes.Text += reader["Value"].ToString() + "\r\n";
                            }
                        }
                        // Returning false from the client handler stops these buttons from posting
                        // back; the validate button passes 'S' to toggleSerialNumber and the
                        // cancel button passes 'C'.
                        btnValidate.Attributes.Add("onClick", "javascript:toggleSerialNumber('S'); return false;");
                        btnCancel.Attributes.Add("onClick", "javascript:toggleSerialNumber('C'); return false;");

                    }

                }
            }
            catch (System.Threading.ThreadAbortException)
            {
                // the redirect to the login page ends the request here
                throw;
            }
            catch (Exception except)
            {
                // Errors are only logged, so a failure leaves the page with whatever controls were
                // filled before it.
                Utils.ErrorLog("GeneralSettings_PageLoad - " + except.Message);
            }
            finally
            {
                conn.Close();
            }
        }

        /// <summary>
        /// Each setting is saved by deleting every Params row with its name, inserting one new row,
        /// and then mirroring the value into Application. No transaction wraps these steps, so an
        /// exception partway through is logged and leaves the settings written before it in place.
        /// </summary>
        protected void btnSaveGeneral_Click(object sender, EventArgs e)
        {
            string connectionString = Application["connectionString"].ToString();
            using (SqlConnection conn = new SqlConnection(connectionString))
            {
                try
                {
                    conn.Open();
                    // One delete command and one insert command are reused for every setting; only
                    // the parameter values change between executions, and Description is always
                    // stored as an empty string.
                    string strSQL = "DELETE FROM params WHERE Name = @Name";
                    SqlCommand cmd = new SqlCommand(strSQL, conn);
                    cmd.Parameters.Add("@Name", SqlDbType.NVarChar);

                    string strInsertSQL = "INSERT INTO params (Name,Value,Description)  VALUES (@Name,@Value,@Description )";        
                    SqlCommand cmd_Insert = new SqlCommand(strInsertSQL, conn);
                    cmd_Insert.Parameters.Add("@Name", SqlDbType.NVarChar);
                    cmd_Insert.Parameters.Add("@Value", SqlDbType.NVarChar);
                    cmd_Insert.Parameters.Add("@Description", SqlDbType.NVarChar).Value ="";

                    //Delete after period

                    cmd.Parameters["@Name"].Value = "DeleteAfterPeriod";
                    cmd.ExecuteNonQuery();

                    // Booleans are stored in Params as "True" or "False" text, while Application
                    // receives the bool itself; Page_Load reads both forms back through ToString
                    // and Boolean.Parse.
                    Boolean valueBool = cbDeleteAfterPeriod.Checked;
                    cmd_Insert.Parameters["@Name"].Value = "DeleteAfterPeriod";
                    cmd_Insert.Parameters["@Value"].Value = valueBool.ToString();
                    cmd_Insert.ExecuteNonQuery();
                    Application["DeleteAfterPeriod"] = valueBool;


                    // The Params row is DeleteAfterPeriodHours, but the Application key is
                    // DeleteAfterPeriodValue. The hours text is stored exactly as typed, with no
                    // parsing here, and the same holds for the delete time below.
                    cmd.Parameters["@Name"].Value = "DeleteAfterPeriodHours";
                    cmd.ExecuteNonQuery();

                    string value = tbHours.Text;

                    cmd_Insert.Parameters["@Name"].Value = "DeleteAfterPeriodHours";
                    cmd_Insert.Parameters["@Value"].Value = value;
                    cmd_Insert.ExecuteNonQuery();
                    Application["DeleteAfterPeriodValue"] = value;


                    //Delete At TIme
                    cmd.Parameters["@Name"].Value = "DeleteAtTime";
                    cmd.ExecuteNonQuery();

                    valueBool = cbDeleteAtTime.Checked;

                    cmd_Insert.Parameters["@Name"].Value = "DeleteAtTime";
                    cmd_Insert.Parameters["@Value"].Value = valueBool.ToString();
                    cmd_Insert.ExecuteNonQuery();
                    Application["DeleteAtTime"] = valueBool;



                    cmd.Parameters["@Name"].Value = "DeleteAtTimeValue";
                    cmd.ExecuteNonQuery();

                    value = tbDeleteTime.Text;

                    cmd_Insert.Parameters["@Name"].Value = "DeleteAtTimeValue";
                    cmd_Insert.Parameters["@Value"].Value = value;
                    cmd_Insert.ExecuteNonQuery();

                    Application["DeleteAtTimeValue"] = value;

                    //Log all printing

                    cmd.Parameters["@Name"].Value = "LogAllPrinting";
                    cmd.ExecuteNonQuery();

                    valueBool = cbLogAllPrinting.Checked;

                    cmd_Insert.Parameters["@Name"].Value = "LogAllPrinting";
                    cmd_Insert.Parameters["@Value"].Value = valueBool.ToString();
                    cmd_Insert.ExecuteNonQuery();
                    Application["cbLogAllPrinting"] = valueBool;





                    cmd.Parameters["@Name"].Value = "AllowPINEntry";
                    cmd.ExecuteNonQuery();

                    valueBool = cbAllowPINEntry.Checked;

                    cmd_Insert.Parameters["@Name"].Value = "AllowPINEntry";
                    cmd_Insert.Parameters["@Value"].Value = valueBool.ToString();
                    cmd_Insert.ExecuteNonQuery();
                    Application["AllowPINEntry"] = valueBool;

                    //release all jobs on card swipe 
                    cmd.Parameters["@Name"].Value = "ReleaseAllJobs";
                    cmd.ExecuteNonQuery();

                    valueBool = cbReleaseAllJobs.Checked;

                    cmd_Insert.Parameters["@Name"].Value = "ReleaseAllJobs";
                    cmd_Insert.Parameters["@Value"].Value = valueBool.ToString();
                    cmd_Insert.ExecuteNonQuery();
                    Application["ReleaseAllJobs"] = valueBool;

                    // save AuthCodes , we separate them into multiple records cause it is easier to process
                    cmd.Parameters["@Name"].Value = "AuthCode";
                    // All existing AuthCode rows are removed first, so the text box becomes the
                    // complete list; a code inserted by ActivateSerialNumber is kept only if it is
                    // in the box when this runs.
                    cmd.ExecuteNonQuery();

                    char[] splitCharacters = new char[] { '\r', '\n' };
                    // Splitting on both CR and LF with empty entries removed drops blank lines and
                    // handles CRLF, LF or CR line ends alike; for example, "A\r\n\r\nB" gives A
                    // and B. An empty box leaves no AuthCode rows, and codes are neither trimmed
                    // nor deduplicated.
                    string[] authCodes = tbAuthCodes.Text.Split(splitCharacters, StringSplitOptions.RemoveEmptyEntries);


                    foreach (string s in authCodes)
                    {
                        cmd_Insert.Parameters["@Name"].Value = "AuthCode";
                        cmd_Insert.Parameters["@Value"].Value = s;
                        cmd_Insert.ExecuteNonQuery();
                    }

                }
                catch (Exception except)
                {
                    // The user gets no message on failure, and Application keeps only the values
                    // set before the exception.
                    Utils.ErrorLog("btnSaveGeneral_Click - " + except.Message);
                }
                finally
                {
                    conn.Close();
                }
            }
        }



        /// <summary>
        /// Page method called from browser script. Being static, it has no page instance and
        /// reaches the connection string through HttpContext.
        /// </summary>
        [System.Web.Services.WebMethod]
        public static string ActivateSerialNumber(string SerialNumber)
        {
            string result = "";
            SqlConnection conn = new SqlConnection(System.Web.HttpContext.Current.Application["connectionString"].ToString());

            try
            {

                // Domain and machine names are uppercased before they are sent to the
                // authorization service.
                string DomainName = returnDomain().ToUpper();
                string ComputerName = Environment.MachineName.ToUpper();

                string resultParam="";
                // A null result from the validator means the serial was not recognized. A
                // recognized serial for any product other than Analog_Series_Netware is rejected
                // with the same message.
                ShortCodeDetails ReturnCode = Validator.ValidateSerialCode(SerialNumber);
                if (ReturnCode != null)
                {
                    if (ReturnCode.ProductCode == ProductId.ProductType.Analog_Series_Netware)
                    {
                        AuthService.AuthService test = new AuthService.AuthService();
                        string ReturnValue = test.GetCode(SerialNumber, ReturnCode.ProductCode, DomainName, ComputerName);

                        // A reply of the form "0:code" counts as success: the two-character prefix
                        // is removed, the code is stored as an AuthCode row and returned with a
                        // leading @, so "0:XYZ" stores XYZ and returns "@XYZ". Any other reply is
                        // returned with its first two characters removed, so "1:Expired" returns
                        // "Expired".
                        if (ReturnValue.StartsWith("0:"))
                        {
                            //response is correct , store the returned code
                            resultParam = ReturnValue.Substring(2, ReturnValue.Length - 2);

                            result = "@" + resultParam;

                            //insert to database
                            string strSQL = "INSERT INTO params (Name,Value,Description)  VALUES (@Name,@Value,@Description )";
                            SqlCommand cmd = new SqlCommand(strSQL, conn);

                            cmd.Parameters.Add("@Name", SqlDbType.NVarChar).Value = "AuthCode";
                            cmd.Parameters.Add("@Value", SqlDbType.NVarChar).Value = resultParam;
                            cmd.Parameters.Add("@Description", SqlDbType.NVarChar).Value = "";

                            // The insert adds a row without deleting existing ones, so repeated
                            // activations add more AuthCode rows, which Page_Load shows once each
                            // through DISTINCT.
                            using (conn)
                            {
                                conn.Open();
                                cmd.ExecuteNonQuery();
                            }
                        }
                        else
                        {
                            result = ReturnValue.Substring(2, ReturnValue.Length - 2);
                        }
                    }
                    else
                    {
                        result = "Invalid Serial Number";
                    }
                }
                else
                {
                    result = "Invalid Serial Number";
                   
                }
                
            }
            catch (Exception ex)
            {
                // Any exception, including a reply shorter than two characters, leaves result
                // empty, so the caller receives an empty string.
                Utils.ErrorLog("General : ActivateSerialNumber - " + ex.Message);
            }
            finally
            {
                conn.Close();
            }
            return result;
        }

        /// <summary>
        /// Reads the domain property of this machine's Win32_ComputerSystem WMI object. Any
        /// failure, including a null property whose ToString throws, is logged and yields an empty
        /// string.
        /// </summary>
        private static string returnDomain()
        {
            string result = "";
            try
            {
                using (ManagementObject managementObject = new ManagementObject
                ("Win32_ComputerSystem.Name='" +
                    Environment.MachineName + "'"))
                {
                    managementObject.Get();

                    result = managementObject["domain"].ToString();

                    if (String.IsNullOrEmpty(result))
                    {
                        result = "";
                    }
                }
            }
            catch (Exception ex)
            {
                Utils.ErrorLog("General : ReturnDomain- " + ex.Message);
               
            }

            return result;
        }
    }
}
