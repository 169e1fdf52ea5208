/*
 * Runs the administrator login form. Each load sets the session branding and the tab title, and a
 * first (non-postback) load marks the session inactive. On submit, the entered name and password
 * are checked against the domain, where Administrators membership is also required, and then
 * against a local admin account held in configuration. Success stores the user in the session and
 * redirects to Users.aspx. Failures raise a browser alert through ShowMessageBox, which registers
 * at most one alert per request.
 */
namespace PrintReleaseServer
{
    using SupportFunctions;
    using System;
    using System.DirectoryServices.AccountManagement;
    using System.Web;
    using System.Web.UI;
    using System.Web.UI.WebControls;

    public class Login : Page
    {
        private bool debug;
        protected TextBox tb7676;
        protected TextBox tb8877;
        protected Button Button1;
        protected Label lblError;

        /// <summary>
        /// Any failure here, such as a missing TabText application value, is logged rather than
        /// shown, so the page still renders.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            try
            {
                Session["Branding"] = "Default";
                Title = Application["TabText"].ToString();
                // Only a fresh GET clears the flag, so a postback from the login button keeps
                // whatever the session already held.
                if (!IsPostBack)
                {
                    Session["Active"] = false;
                }
            }
            catch (Exception ex)
            {
                Utils.ErrorLog("Login:Page_Load - " + ex.Message);
            }
        }

        protected void Button1_Click(object sender, EventArgs e)
        {
            try
            {
                string delimStr = "\\";
                char[] delimiter = delimStr.ToCharArray();
                string[] split = null;
                string sUserName = tb7676.Text;
                string sPassword = tb8877.Text;
                bool bValidated = false;
                string sDomain = "";
                bool bConnected = false;

                // A name like "DOM\alice" splits into domain "DOM" and user "alice". With "a\b\c",
                // only "a" and "b" are used.
                if (sUserName.IndexOf("\\") != -1)
                {
                    split = sUserName.Split(delimiter);
                    sDomain = split[0];
                    sUserName = split[1];
                }

                // only the console's own domain is asked, named in full or by its first label (PRINTRELEASE\user);
                // a user name given under any other domain is checked as the local admin only
                string sOwnDomain = Utils.returnDomain(ref bConnected);
                // An empty domain also falls back to the console's own domain. For example, "DOM"
                // matches an own domain of "dom.example.local" because its first label is compared
                // ignoring case.
                if (sDomain.Length == 0 || sDomain.Equals(sOwnDomain, StringComparison.OrdinalIgnoreCase) || sDomain.Equals(sOwnDomain.Split('.')[0], StringComparison.OrdinalIgnoreCase))
                    sDomain = sOwnDomain;
                else
                    bConnected = false;

                // bConnected comes from returnDomain through the ref argument and is cleared above
                // for any foreign domain.
                if (bConnected == true)
                {
                    try
                    {
                        Utils.DebugLog(debug, "On Domain - " + sDomain);

                        // The context binds with the user's own credentials, so the later group
                        // lookup runs under that account.
                        using (PrincipalContext pc = new PrincipalContext(ContextType.Domain, sDomain, sUserName, sPassword))
                        {
                            bValidated = pc.ValidateCredentials(
                                                    sUserName,
                                                    sPassword,
                                                    ContextOptions.Negotiate);

                            if (bValidated)
                            {
                                UserPrincipal user = UserPrincipal.FindByIdentity(
                                                                    pc,
                                                                    IdentityType.SamAccountName,
                                                                    sUserName);

                                GroupPrincipal groupAdmin = GroupPrincipal.FindByIdentity(pc, "Administrators");

                                // Valid credentials alone are not enough; the account must also be
                                // in the domain's Administrators group.
                                if (!user.IsMemberOf(groupAdmin))
                                {
                                    bValidated = false;
                                    ShowMessageBox("You must be an administrator to access the system");
                                }
                            }
                            else
                            {
                                ShowMessageBox("Incorrect Username or Password");
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        bValidated = false;
                        Utils.ErrorLog("Validating user(Login page): " + ex.Message + " : " + ex.StackTrace);
                    }
                }
                // Reached both when no domain was contacted and when the domain rejected the user,
                // so a domain failure can still succeed locally.
                if (!bValidated)
                {
                    Utils.DebugLog(debug, "Not Domain");
                    string sConnectionString = Application["connectionString"].ToString();
                    string sLocalUser = Utils.GetParam("LocalAdminUser", "", sConnectionString);
                    string sLocalPassword = Utils.GetParam("LocalAdminPassword", "", sConnectionString);
                    Utils.DebugLog(debug, "Local User : " + sLocalUser);

                    // All three conditions must hold: a configured, non-empty local user name and
                    // exact, case-sensitive matches of both name and password.
                    if (sLocalUser.Length > 0 & sLocalUser.Equals(sUserName) & sLocalPassword.Equals(sPassword))
                    {
                        bValidated = true;
                    }
                }

                if (bValidated)
                {
                    Session["Active"] = true;
                    Session["UserName"] = sUserName;
                    Session["Password"] = sPassword;

                    // Passing false skips ending the response, so execution returns here instead
                    // of aborting the request thread.
                    Response.Redirect("Users.aspx", false);
                }
                else
                {
                    // If a domain message was already registered in this request, this alert is
                    // skipped and the earlier one is shown.
                    ShowMessageBox("Incorrect Username or Password, or not an Administrator");
                }
            }
            catch (Exception ex)
            {
                Utils.ErrorLog("Login:Button1_Click - " + ex.Message);
            }
        }

        protected void ShowMessageBox(string message)
        {
            // The fixed "MessageBox" key allows only the first message of a request to reach the
            // browser.
            if (!ClientScript.IsStartupScriptRegistered("MessageBox"))
            {
                string js = "<script language=javascript>\n";
                js = js + "alert('" + message + "');\n";
                js += "</script>";

                ClientScript.RegisterStartupScript(typeof(Page), "MessageBox", js);
            }
        }
    }
}
