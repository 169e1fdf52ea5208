/*
 * Sets up application-wide state at startup and per-session defaults. Application_Start stores the
 * title, tab text, footer and assembly version, and copies the PrintReleaseConnectionString
 * connection string into application state, where pages read it. It then loads settings from the
 * Params table through SetDefaults and refreshes lookups. Session_Start and Session_End set the
 * Active flag to false, so pages that parse it send the user to login. The remaining handlers are
 * empty.
 */
namespace PrintReleaseServer
{
    using System;
    using System.Configuration;
    using System.Web;
    using System.Web.SessionState;
    using System.Web.Security;
    using System.Data.SqlClient;
    using System.Reflection;
    using System.DirectoryServices;

    using SupportFunctions;

    /// <summary>
    /// Startup code
    /// </summary>
    public class Global : System.Web.HttpApplication
    {

        protected void Application_Start(object sender, EventArgs e)
        {

            // set the title
            
            Application["Title"] = "Contoso Print Release" ;

            // Pages copy this into their browser title.
            Application["TabText"] = "Contoso Print Release";

            // footer

            Application["Footer"] = "Copyright © Contoso 2013" ;
            Application["Version"] = "Version " + AssemblyVersion();

            // The indexer returns null for an unknown name, so a missing entry throws here and
            // startup fails.
            string sConnectionString = ConfigurationManager.ConnectionStrings["PrintReleaseConnectionString"].ConnectionString;
            Application["connectionString"] = sConnectionString;

            // set deafult params
            SetDefaults(sConnectionString);

            // load the lookup table
            Utils.UpdateLookups(sConnectionString);
        }


        protected void Session_Start(object sender, EventArgs e)
        {
            // Pages read this flag with bool.Parse, so it must always hold a boolean.
            Session["Active"] = false;
            Session["UserName"] = "";
        }

        protected void Application_BeginRequest(object sender, EventArgs e)
        {

        }

        protected void Application_AuthenticateRequest(object sender, EventArgs e)
        {

        }

        protected void Application_Error(object sender, EventArgs e)
        {

        }

        protected void Session_End(object sender, EventArgs e)
        {
            // These values are cleared along with the ending session.
            Session["Active"] = false;
            Session["Branding"] = "Default";
            Session["UserName"] = "";
        }

        protected void Application_End(object sender, EventArgs e)
        {

        }

        // Get default properties and put them into application variables for use by the service
        private void SetDefaults(string connectionString)
        {
            // Defaults are written before the database is read, so every key exists even if the
            // query fails; matching rows then overwrite them.
            SqlConnection conn = new SqlConnection(connectionString);

            try
            {
                // default properties

                Application["DeleteAfterPeriod"] = false;
                // This starts as the int 0 but is replaced by the string value of a
                // DeleteAfterPeriodHours row.
                Application["DeleteAfterPeriodValue"] = 0;

                Application["DeleteAtTime"] = false;
                Application["DeleteAtTimeValue"] = "00:00";

                // The key carries a cb prefix while the Params row it comes from is named
                // LogAllPrinting.
                Application["cbLogAllPrinting"] = false;

                Application["AllowPINEntry"] = false;

                Application["ReleaseAllJobs"] = false;

                // No Params row sets DeviceLock here, so it stays false.
                Application["DeviceLock"] = false;


                // get the database values

                conn.Open();

                string selectSQL = "SELECT * FROM Params";
                SqlCommand selectCommand = new SqlCommand(selectSQL, conn);
                SqlDataReader paramReader = selectCommand.ExecuteReader();

                // Names are compared case-insensitively, and a later row with the same name
                // overwrites an earlier one.
                while (paramReader.Read())
                {
                    if (paramReader["Name"].ToString().Equals("DeleteAfterPeriod", StringComparison.InvariantCultureIgnoreCase))
                    {
                        Application["DeleteAfterPeriod"] = paramReader["Value"].ToString().SafeStrToBoolean();
                    }

                    if (paramReader["Name"].ToString().Equals("DeleteAfterPeriodHours", StringComparison.InvariantCultureIgnoreCase))
                    {
                        Application["DeleteAfterPeriodValue"] = paramReader["Value"].ToString();
                    }
                    if (paramReader["Name"].ToString().Equals("DeleteAtTime", StringComparison.InvariantCultureIgnoreCase))
                    {
                        Application["DeleteAtTime"] = paramReader["Value"].ToString().SafeStrToBoolean();
                    }

                    if (paramReader["Name"].ToString().Equals("DeleteAtTimeValue", StringComparison.InvariantCultureIgnoreCase))
                    {
                        Application["DeleteAtTimeValue"] = paramReader["Value"].ToString();
                    }

                    if (paramReader["Name"].ToString().Equals("LogAllPrinting", StringComparison.InvariantCultureIgnoreCase))
                    {
                        Application["cbLogAllPrinting"] = paramReader["Value"].ToString().SafeStrToBoolean();
                    }

                    if (paramReader["Name"].ToString().Equals("AllowPINEntry", StringComparison.InvariantCultureIgnoreCase))
                    {
                        Application["AllowPINEntry"] = paramReader["Value"].ToString().SafeStrToBoolean();
                    }
                    
                    if (paramReader["Name"].ToString().Equals("ReleaseAllJobs", StringComparison.InvariantCultureIgnoreCase))
                    {
                        Application["ReleaseAllJobs"] = paramReader["Value"].ToString().SafeStrToBoolean();
                    }
                }


            }
            catch (Exception ex)
            {
                // The failure is logged, and the defaults set above stay in place.
                Utils.ErrorLog("GeneralSettings_PageLoad - " + ex.Message);
            }
            finally
            {
                conn.Close();
            }
        }


        private string AssemblyVersion()
        {
            return Assembly.GetExecutingAssembly().GetName().Version.ToString();
        }
    }
}
