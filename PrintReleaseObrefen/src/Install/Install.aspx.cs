/*
 * Connects to a device's registration web service, lists the registrations on it, and passes view,
 * new and update work to RegistrationDetails.aspx through the session. ConnectButton_Click builds
 * a RegistrationHelper and stores it in the session with the device address, user name, password
 * and SSL flag, because each postback gets a new page instance. ListButton_Click fills the list
 * box and two parallel session lists of names and checksums, which the view, update and delete
 * handlers read at the list box's selected index. When the page is requested with an action query
 * string and the session's Reload flag is true, Page_Load reconnects, applies the stored entry and
 * refreshes the list.
 */
using System;
using System.IO;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using Obrefen.EIPSDK.RegistrationApp;
using System.Collections.Generic;
using RegClient;
public partial class Install_Install : System.Web.UI.Page
{
    /// <summary>
    /// Rebuilt or read back from the session in each handler that uses it, since page fields do not
    /// survive between requests.
    /// </summary>
    RegistrationHelper _proxyHelper;
    LastIPUsed IPUsed;
    /// <summary>
    /// Index i here, index i in checkSums and item i in RegListView1 all describe the same
    /// registration; ListButton_Click rebuilds all three together.
    /// </summary>
    List<string> regNames = new List<string>();
    List<int> checkSums = new List<int>();
    protected void Page_Load(object sender, EventArgs e)
    {
        try
        {
            // Read before any click handler runs, so View, Update and Delete see the names and
            // checksums saved by the last listing.
            regNames = (List<string>)Session["RegName"];
            checkSums = (List<int>)Session["CheckSums"];
            string action = Request.QueryString["action"];

            // The cast of Session["Reload"] throws if the flag was never set; the catch below
            // turns that into an alert.
            if (action != null && (bool)Session["Reload"])
            {
                if (Session["DevIP"] != null)
                {
                    DevAddrBox.Text = Session["DevIP"].ToString();
                    UsernameBox.Text = Session["Devuname"].ToString();
                    PasswordBox.Text = Session["Devpassword"].ToString();
                    chkSSL.Checked = (bool)Session["SSL"];
                }

                // Reconnecting stores a fresh helper in the session, which the next lines pick up.
                ConnectButton_Click(sender, e);

                if (Session["ProxyHelper"] != null)
                {

                    _proxyHelper = (RegistrationHelper)Session["ProxyHelper"];



                    if (action.Equals("OK", StringComparison.InvariantCultureIgnoreCase))
                    {

                        Registration entry = (Registration)Session["RegEntry"];
                        if (entry != null)
                        {
                            _proxyHelper.PutRegistration(entry);
                            // Cleared straight after use so a later request carrying the same
                            // action does not send the entry again.
                            Session["RegEntry"] = null;
                            // Runs only after a new registration is stored; any result other than
                            // "Success" is shown to the user as an alert.
                            string status = EnableLocalLoginAndLockPaths(DevAddrBox.Text);
                            if (!status.Equals("Success", StringComparison.InvariantCultureIgnoreCase))
                            {
                                Response.Write("<script language='javascript'>alert('" + status + "');</script>");
                            }
                        }
                    }

                    if (action.Equals("Update", StringComparison.InvariantCultureIgnoreCase))
                    {

                        Registration entry = (Registration)Session["RegEntry"];
                        if (entry != null)
                        {
                            // The checksum was saved by UpdateRegButton_Click for the selected
                            // registration and is sent with the changed entry.
                            _proxyHelper.UpdateRegistration(entry, int.Parse(Session["Checksum"].ToString()));
                            Session["RegEntry"] = null;
                        }
                    }
                    ListButton_Click(sender, e);

                    // Cleared last, so the action is applied once per Reload and the list shown
                    // already includes the change.
                    Session["Reload"] = false;
                }
            }
        }
        catch (Exception ex)
        {
            Response.Write("<script language='javascript'>alert('" + ex.Message + "');</script>");
            Session["RegEntry"] = null;
        }
    }

    protected void ConnectButton_Click(object sender, EventArgs e)
    {
        // All three fields must be non-empty; otherwise nothing is reset and only an alert is
        // written.
        if (DevAddrBox.Text != "" && UsernameBox.Text != ""
            && PasswordBox.Text != "")
        {
            try
            {
                ClearUI();
                // ServicePointManager is process-wide, so this callback applies to every HTTPS
                // request the application makes, not only this page's.
                ServicePointManager.ServerCertificateValidationCallback =
                    new System.Net.Security.RemoteCertificateValidationCallback(
                        SSLCheck);
                _proxyHelper = new RegistrationHelper(DevAddrBox.Text, UsernameBox.Text, PasswordBox.Text, chkSSL.Checked);
                // The first call over the network; if the device cannot be reached, the exception
                // is raised here and nothing is saved to the session.
                InterfaceVersion version = _proxyHelper.GetInterfaceVersion();
                RegUrlLbl.Text = "Url:";
                lblURL.Text = "  " + _proxyHelper.Url;
                // Appends to the label text that ClearUI reset, so version 1.2.0 shows as
                // "Registration API Version:  1.2.0".
                RegVersionLbl.Text += "  " + version.MajorVersion + "." + version.MinorVersion + "." + version.Revision;
                // Only List and New are enabled; View, Update and Delete wait until a listing
                // returns items.
                ListButton.Enabled = NewRegButton.Enabled = true;
                Session["ProxyHelper"] = _proxyHelper;

                Session["DevIP"] = DevAddrBox.Text;
                Session["Devuname"] = UsernameBox.Text;
                Session["Devpassword"] = PasswordBox.Text;
                Session["SSL"] = chkSSL.Checked;
            }
            catch (FileNotFoundException)
            {
                string alertMsg = "";
                alertMsg = "Please install Web Services Enhancements (WSE) 3.0 for Microsoft .NET";
                Response.Write("<script language='javascript'>alert('" + alertMsg + "');</script>");
            }
            catch (WebException excWeb)
            {
                string alertMsg = "";

                // The message is matched exactly, so any other wording, including other connection
                // failures, gets the second message.
                if (excWeb.Message.Equals("Unable to connect to the remote server", StringComparison.InvariantCultureIgnoreCase))
                {
                    alertMsg = "Please check the network connection to the Obrefen device and make sure SSL is enabled on that device";
                }
                else
                {
                    alertMsg = "Please enable the \"Extensible Service Registration\" option in Properties->General Setup->Extensible Service Setup in the device internet services";
                }
                Response.Write("<script language='javascript'>alert('" + alertMsg + "');</script>");
            }
        }
        else
            Response.Write("<script language='javascript'>alert('Please enter all the details');</script>");
    }

    private void ClearUI()
    {
        RegUrlLbl.Text = "Url:";
        RegVersionLbl.Text = "Registration API Version:";
        RegListView1.Items.Clear();
        RegButtonsEnabled = false;
    }

    /// <summary>
    /// Write-only; sets all five registration buttons to the same state.
    /// </summary>
    private bool RegButtonsEnabled
    {
        set
        {
            ListButton.Enabled = ViewRegButton.Enabled = NewRegButton.Enabled = UpdateRegButton.Enabled = DeleteRegButton.Enabled = value;
        }
    }

    /// <summary>
    /// Only the first flag that is set decides the result, checked in this order: chain, name,
    /// availability. With chain and name errors both set, TrustCABox alone decides, so a checked
    /// TrustCABox accepts even when TrustCNBox is unchecked.
    /// </summary>
    public bool SSLCheck(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
    {
        try
        {
            if ((sslPolicyErrors & SslPolicyErrors.RemoteCertificateChainErrors) == SslPolicyErrors.RemoteCertificateChainErrors)
            {
                return TrustCABox.Checked;
            }

            if ((sslPolicyErrors & SslPolicyErrors.RemoteCertificateNameMismatch) == SslPolicyErrors.RemoteCertificateNameMismatch)
            {
                return TrustCNBox.Checked;
            }

            if ((sslPolicyErrors & SslPolicyErrors.RemoteCertificateNotAvailable) == SslPolicyErrors.RemoteCertificateNotAvailable)
            {
                return TrustExpirBox.Checked;
            }

            // Reached only when none of the three flags is set; accepts just a certificate with no
            // errors.
            return sslPolicyErrors == SslPolicyErrors.None;
        }
        catch (Exception)
        {
            return false;
        }
    }

    protected void ListButton_Click(object sender, EventArgs e)
    {
        try
        {
            _proxyHelper = (RegistrationHelper)Session["ProxyHelper"];
            ListRegistrationsResponseElement[] regList = _proxyHelper.ListRegistrations();

            // A null list is turned into an exception so the catch shows it as an alert, and the
            // previous list is left in place.
            if (regList == null)
            {
                throw new Exception("Null registration list returned!");
            }
            RegListView1.Items.Clear();

            // New lists rather than cleared ones, so the lists already stored in the session stay
            // whole until they are replaced.
            regNames = new List<string>();
            checkSums = new List<int>();

            foreach (ListRegistrationsResponseElement reg in regList)
            {
                RegListView1.Items.Add(new ListItem(reg.name));
                regNames.Add(reg.name);
                checkSums.Add(reg.checksum);
            }

            lblTotalCount.Text = RegListView1.Items.Count.ToString();

            // With no items, the three selection buttons keep whatever state they had before.
            if (RegListView1.Items.Count > 0)
            {
                RegListView1.SelectedIndex = 0;
                DeleteRegButton.Enabled = true;
                ViewRegButton.Enabled = true;
                UpdateRegButton.Enabled = true;
            }

            Session["RegName"] = regNames;
            Session["CheckSums"] = checkSums;
        }
        catch (Exception exc)
        {
            Response.Write("<script language='javascript'>alert('" + exc.Message + "');</script>");
        }
    }

    protected void NewRegButton_Click(object sender, EventArgs e)
    {
        // Passing false lets the current request finish instead of ending it with an exception.
        Response.Redirect("RegistrationDetails.aspx?action=New", false);
    }

    protected void ViewRegButton_Click(object sender, EventArgs e)
    {
        try
        {
            // If nothing is selected, index -1 throws and the empty catch leaves the page as it
            // is, without redirecting.
            int index = RegListView1.SelectedIndex;
            string name = regNames[index];
            int checksum = checkSums[index];
            _proxyHelper = (RegistrationHelper)Session["ProxyHelper"];
            GetRegistrationResponse response = _proxyHelper.GetRegistration(name);

            Session["SelectedService"] = response.entry;
            Session["Checksum"] = checksum;

            Response.Redirect("RegistrationDetails.aspx?action=View", false);
        }
        catch (Exception) { }
    }

    protected void UpdateRegButton_Click(object sender, EventArgs e)
    {
        try
        {
            int index = RegListView1.SelectedIndex;
            string name = regNames[index];
            int checksum = checkSums[index];
            _proxyHelper = (RegistrationHelper)Session["ProxyHelper"];
            GetRegistrationResponse response = _proxyHelper.GetRegistration(name);

            Session["SelectedService"] = response.entry;
            Session["Checksum"] = checksum;
            // The Update flag and the saved checksum are there for the update round trip, which
            // Page_Load finishes with UpdateRegistration.
            Session["Update"] = true;
            Response.Redirect("RegistrationDetails.aspx?action=Update", false);
        }
        catch (Exception) { }
    }

    protected void DeleteRegButton_Click(object sender, EventArgs e)
    {
        try
        {
            _proxyHelper = (RegistrationHelper)Session["ProxyHelper"];
            int index = RegListView1.SelectedIndex;
            string name = regNames[index];
            int checksum = checkSums[index];
            // The checksum comes from the last listing and is sent with the name.
            _proxyHelper.DeleteRegistration(name, checksum);
            // The list is emptied and the selection buttons are disabled before the refresh, which
            // turns them on again only if items remain.
            ClearList();
            ListButton_Click(sender, e);
        }
        catch (Exception ex)
        {
            Response.Write("<script language='javascript'>alert('" + ex.Message + "');</script>");
        }
    }

    private void ClearList()
    {
        try
        {
            RegListView1.Items.Clear();
            ViewRegButton.Enabled = UpdateRegButton.Enabled = DeleteRegButton.Enabled = false;
        }
        catch (Exception) { }
    }

    protected void dropDownSecureAccess_SelectedIndexChanged(object sender, EventArgs e)
    {
        try
        {
            // Only the first option turns on the server IP and path boxes.
            if (dropDownSecureAccess.SelectedIndex == 0)
            {
                txtServerIP.Enabled = true;
                txtServerPath.Enabled = true;
            }
            else
            {
                txtServerIP.Enabled = false;
                txtServerPath.Enabled = false;
            }
        }
        catch (Exception)
        {
        }
    }

    protected void btnSave_Click(object sender, EventArgs e)
    {
        try
        {
            SNMPUsageTracker.SNMPUtility util = new SNMPUsageTracker.SNMPUtility();
            util.setIPAddress(DevAddrBox.Text);
            // The two status queries are made only for the first option.
            if (dropDownSecureAccess.SelectedIndex == 0)
            {
                util.GetLocalLogon();
                util.GetFeaturesAccess();
            }
        }
        catch (Exception)
        {
        }
    }

    private string EnableLocalLoginAndLockPaths(string deviceIP)
    {
        try
        {
            SNMPUsageTracker.SNMPUtility util = new SNMPUsageTracker.SNMPUtility();
            util.setIPAddress(deviceIP);
            bool localLoginStatus = util.GetLocalLogon();
            bool servicesPathStatus = util.GetFeaturesAccess();

            // If either status query returns false, the settings are not changed and the
            // manual-change message is returned.
            if (localLoginStatus)
            {
                if (servicesPathStatus)
                {
                    // Locking is tried before enabling local logon; both use the device password
                    // saved by ConnectButton_Click.
                    Boolean lockStatus = util.LockFeaturesAccess(Session["Devpassword"].ToString());
                    Boolean enableLocalLoginStatus = util.EnableLocalLogon(Session["Devpassword"].ToString());

                    // "Success" is returned only when both changes report true.
                    if (lockStatus == true && enableLocalLoginStatus == true)
                    {
                        return ("Success");
                    }
                    else
                    {
                        return ("Unable to change the settings, to allow Local Login and to lock Services Path. Please change them via the web interface of the device");
                    }
                }
            }

            return ("Please change the setting from the device web interface, to allow Local Login and to lock Services Path");
        }
        catch (Exception e)
        {
            // Errors come back as text rather than being thrown, so Page_Load shows them as an
            // alert like any other status.
            return ("Error: " + e.Message);
        }
    }
}
