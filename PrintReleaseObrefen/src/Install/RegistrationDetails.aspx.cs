/*
 * Shows one registration entry held in session as a form for viewing, creating or updating, chosen
 * by the "action" query value. Page_Load records that action in _action and sets up the controls,
 * and the button handlers later branch on that same value. PopulateForm copies the entry into the
 * controls, and WriteFormData copies the controls back into the entry and stores it in session
 * before the page redirects to Install.aspx. Entries can also be loaded from an uploaded XML file
 * in either of two formats, or saved as XML under ~/Install/ and handed to SaveFile.aspx for
 * download.
 */
using System;
using System.Collections;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Xml;
using System.Xml.Serialization;
using System.IO;
using Obrefen.EIPSDK.RegistrationApp;

public partial class Install_RegistrationDetails : System.Web.UI.Page
{
    /// <summary>
    /// Set again from the query string on every request; the click handlers run after Page_Load, so
    /// they see the value set there.
    /// </summary>
    string _action = "";
    Registration _regEntry;
    internal Registration RegEntry
    {
        get
        {
            return _regEntry;
        }
    }

    protected void Page_Load(object sender, EventArgs e)
    {
        try
        {
            // The entry chosen on another page, or null when none was stored, as for a new entry;
            // the cast fails only if the session holds a different type.
            _regEntry = (Registration)Session["SelectedService"];
            string action = Request.QueryString["action"];

            if (action != null)
            {
                _action = action;

                switch (_action)
                {
                    case "View":
                        {
                            ActionButton.Text = "OK";
                            // View fills the form on every request, postbacks included, since no
                            // edits are possible.
                            FormIsReadOnly = true;
                            PopulateForm();
                            this.btnLoadSave.Text = "Save as XML";
                            checkboxPanel.Enabled = false;
                            IsNativeCheckBox.Enabled = false;
                            fileLoadDIV.Visible = false;
                            CancelBtn.Visible = false;
                            break;
                        }
                    case "New":
                        {
                            ActionButton.Text = "Create";
                            this.btnLoadSave.Visible = false;
                            // Only on first load, so a user who unchecks the box keeps that choice
                            // across postbacks.
                            if (!IsPostBack)
                            {
                                ProvidesSvcBox.Checked = true;
                            }
                            IsNativeCheckBox.Enabled = false;
                            break;
                        }
                    case "Update":
                        {
                            this.btnLoadSave.Visible = false;
                            ActionButton.Text = "Update";
                            RegNameBox.ReadOnly = true;
                            checkboxPanel.Enabled = false;
                            IsNativeCheckBox.Enabled = false;
                            fileLoadDIV.Visible = false;
                            // The form is filled from the entry only while this flag reads true,
                            // and it is then cleared so later postbacks keep the user's edits
                            // instead of reloading the stored values.
                            if (bool.Parse(Session["Update"].ToString()))
                            {
                                PopulateForm();
                                Session["Update"] = false;
                            }
                            break;
                        }
                }
            }
        }
        catch (Exception) { }
    
    }

    /// <summary>
    /// Write-only switch: true makes the text boxes read-only and disables the enabled box and the
    /// provides group, false reverses them; the foreground colour is set to black in both cases.
    /// </summary>
    private bool FormIsReadOnly
    {
        set
        {
            SvcProvidesGrp.Disabled = value;
            ProvidesSvcBox.ForeColor = System.Drawing.Color.Black;
            RegEnabledBox.Enabled = !value;
            RegNameBox.ReadOnly = value;
            RegUrlBox.ReadOnly = value;
            DescUrlBox.ReadOnly = value;
            AdminDescBox.ReadOnly = value;
            VendorBox.ReadOnly = value;
            SmIconUrlBox.ReadOnly = value;
            LgIconUrlBox.ReadOnly = value;
            ToolsIconUrlBox.ReadOnly = value;
        }
    }

    /// <summary>
    /// Copies the entry into the controls; with no entry the form stays as it is.
    /// </summary>
    private void PopulateForm()
    {
        if (_regEntry == null)
            return;

        RegNameBox.Text = _regEntry.Name;
        IsNativeCheckBox.Checked = _regEntry.IsNative;
        // An unspecified flag leaves the box unchecked; a specified IsDisabled of false checks it,
        // and true unchecks it.
        RegEnabledBox.Checked = (_regEntry.IsDisabledSpecified) ? !_regEntry.IsDisabled : false;
        RegUrlBox.Text = _regEntry.Url;
        DescUrlBox.Text = _regEntry.DescriptionUrl;
        AdminDescBox.Text = _regEntry.Description;
        SmIconUrlBox.Text = _regEntry.SmallIconUrl;
        LgIconUrlBox.Text = _regEntry.LargeIconUrl;
        VendorBox.Text = _regEntry.VendorName;
        ToolsIconUrlBox.Text = _regEntry.ToolsIconUrl;

        // Each listed type checks its box and sets the optional box to the inverse of MustProvide,
        // so MustProvide true leaves it unchecked; boxes for types absent from the list are left
        // as they are.
        if (_regEntry.Provides != null)
        {
            foreach (RegistrationProvides provider in _regEntry.Provides)
            {
                switch (provider.Type)
                {
                    case ApplicationType.Accounting:
                        ProvidesAcctBox.Checked = true;
                        ProvidesAcctOptionalBox.Checked = !provider.MustProvide;
                        break;
                    case ApplicationType.Authentication:
                        ProvidesAuthentBox.Checked = true;
                        ProvidesAuthentOptionalBox.Checked = !provider.MustProvide;
                        break;
                    case ApplicationType.Authorization:
                        ProvidesAuthizBox.Checked = true;
                        ProvidesAuthizOptionalBox.Checked = !provider.MustProvide;
                        break;
                    case ApplicationType.Service:
                        ProvidesSvcBox.Checked = true;
                        ProvideSvcOptionalBox.Checked = !provider.MustProvide;
                        break;
                }
            }
        }
    }

    /// <summary>
    /// Copies the controls into the entry, creating a new one when none exists, and publishes it
    /// under Session["RegEntry"] for the page that is redirected to next.
    /// </summary>
    private void WriteFormData()
    {
        if (_regEntry == null)
            _regEntry = new Registration();

        _regEntry.Name = RegNameBox.Text;
        _regEntry.IsNative = IsNativeCheckBox.Checked;
        _regEntry.IsDisabled = !RegEnabledBox.Checked;
        // Marks IsDisabled as present so the XmlSerializer writes it out, even when its value is
        // false.
        _regEntry.IsDisabledSpecified = true;
        _regEntry.Url = RegUrlBox.Text;
        _regEntry.DescriptionUrl = DescUrlBox.Text;
        _regEntry.Description = AdminDescBox.Text;
        _regEntry.SmallIconUrl = SmIconUrlBox.Text;
        _regEntry.LargeIconUrl = LgIconUrlBox.Text;
        _regEntry.VendorName = VendorBox.Text;
        _regEntry.ToolsIconUrl = ToolsIconUrlBox.Text;

        // Provides is rebuilt from the checkboxes in a fixed order: Accounting, Authentication,
        // Authorization, Service. With only Accounting and Service checked the result has two
        // items; with none checked it is an empty array.
        ArrayList registeredList = new ArrayList();

        if (ProvidesAcctBox.Checked)
        {
            RegistrationProvides acctProvider = new RegistrationProvides();
            acctProvider.Type = ApplicationType.Accounting;
            acctProvider.MustProvide = !ProvidesAcctOptionalBox.Checked;
            registeredList.Add(acctProvider);
        }

        if (ProvidesAuthentBox.Checked)
        {
            RegistrationProvides authentProvider = new RegistrationProvides();
            authentProvider.Type = ApplicationType.Authentication;
            authentProvider.MustProvide = !ProvidesAuthentOptionalBox.Checked;
            registeredList.Add(authentProvider);
        }

        if (ProvidesAuthizBox.Checked)
        {
            RegistrationProvides authizProvider = new RegistrationProvides();
            authizProvider.Type = ApplicationType.Authorization;
            authizProvider.MustProvide = !ProvidesAuthizOptionalBox.Checked;
            registeredList.Add(authizProvider);
        }

        if (ProvidesSvcBox.Checked)
        {
            RegistrationProvides svcProvider = new RegistrationProvides();
            svcProvider.Type = ApplicationType.Service;
            svcProvider.MustProvide = !ProvideSvcOptionalBox.Checked;
            registeredList.Add(svcProvider);
        }

        _regEntry.Provides = (RegistrationProvides[])registeredList.ToArray(typeof(RegistrationProvides));

        // Reads through the RegEntry property, which returns the same _regEntry just filled in.
        Session["RegEntry"] = RegEntry;
    }
    protected void ActionButton_Click(object sender, EventArgs e)
    {
        try
        {
            switch (_action)
            {
                case "New":
                {
                    // Only a new entry needs these three fields; the test is made before trimming.
                    if (RegNameBox.Text != "" && RegUrlBox.Text != "" && VendorBox.Text != "")
                    {
                        RegNameBox.Text = RegNameBox.Text.Trim();
                        RegUrlBox.Text = RegUrlBox.Text.Trim();
                        DescUrlBox.Text = DescUrlBox.Text.Trim();
                        SmIconUrlBox.Text = SmIconUrlBox.Text.Trim();
                        LgIconUrlBox.Text = LgIconUrlBox.Text.Trim();
                        VendorBox.Text = VendorBox.Text.Trim();
                        AdminDescBox.Text = AdminDescBox.Text.Trim();
                        ToolsIconUrlBox.Text = ToolsIconUrlBox.Text.Trim();

                        WriteFormData();
                        Session["Reload"] = true;
                        // Passing false lets the current request finish normally instead of being
                        // aborted at the redirect.
                        Response.Redirect("Install.aspx?action=OK", false);
                    }
                    else
                    {
                        Response.Write("<script language='javascript'>alert('Registration, Service Url and Vendor are required fields.');</script>");
                    }
                    break;
                }
                // Update has no required-field test, and the name box is read-only in this mode.
                case "Update":
                {
                    RegNameBox.Text = RegNameBox.Text.Trim();
                    RegUrlBox.Text = RegUrlBox.Text.Trim();
                    DescUrlBox.Text = DescUrlBox.Text.Trim();
                    SmIconUrlBox.Text = SmIconUrlBox.Text.Trim();
                    LgIconUrlBox.Text = LgIconUrlBox.Text.Trim();
                    VendorBox.Text = VendorBox.Text.Trim();
                    AdminDescBox.Text = AdminDescBox.Text.Trim();
                    ToolsIconUrlBox.Text = ToolsIconUrlBox.Text.Trim();

                    WriteFormData();
                    Session["Reload"] = true;
                    Response.Redirect("Install.aspx?action=Update", false);
                    break;
                }
                // Viewing changes nothing; it only returns with the reload flag set.
                case "View":
                {
                    Session["Reload"] = true;
                    Response.Redirect("Install.aspx?action=View", false);
                    break;
                }
            }
        }
        catch (Exception) { }
    }
    protected void CancelBtn_Click(object sender, EventArgs e)
    {
        Session["Reload"] = true;        
        Response.Redirect("Install.aspx?action=Cancel", false);
    }
    /// <summary>
    /// Fills the form from an uploaded XML file, first read as a Registration and, if that fails,
    /// read again as an Eip_Reg document.
    /// </summary>
    protected void btnLoadXML_Click(object sender, EventArgs e)
    {
        if (fileUpload.HasFile)
        {
            try
            {
                Registration readRegEntry = new Registration();
                XmlSerializer regDeserializer = new XmlSerializer(typeof(Registration));
                Stream targetFile = fileUpload.FileContent;
                XmlReaderSettings readerSettings = new XmlReaderSettings();
                // The reader refuses any DTD and resolves no external resources.
                readerSettings.DtdProcessing = DtdProcessing.Prohibit;
                readerSettings.XmlResolver = null;
                try
                {
                    readRegEntry = (Registration)regDeserializer.Deserialize(XmlReader.Create(targetFile, readerSettings));
                }
                catch
                {
                    // The failed first attempt may have consumed the stream, so it is rewound
                    // before the second format is read.
                    targetFile.Position = 0;
                    regDeserializer = new XmlSerializer(typeof(Obrefen.EIPSDK.RegistrationApp.Eip_Reg));
                    Obrefen.EIPSDK.RegistrationApp.Eip_Reg eIP = new Obrefen.EIPSDK.RegistrationApp.Eip_Reg();
                    // This object is replaced by the deserialized result on the next line.
                    eIP.Urls = new Obrefen.EIPSDK.RegistrationApp.Eip_RegUrls();
                    eIP = (Obrefen.EIPSDK.RegistrationApp.Eip_Reg)regDeserializer.Deserialize(XmlReader.Create(targetFile, readerSettings));
                    
                    // Only names, URLs, description and vendor are mapped, and Provides stays
                    // null, so an Eip_Reg file leaves the provides checkboxes unchanged.
                    readRegEntry.Name = eIP.ApplicationName;
                    readRegEntry.Url = eIP.Urls.ApplicationUrl;
                    readRegEntry.DescriptionUrl = eIP.Urls.DescriptionUrl;
                    readRegEntry.SmallIconUrl = eIP.Urls.SmallIconUrl;
                    readRegEntry.LargeIconUrl = eIP.Urls.LargeIconUrl;
                    readRegEntry.ToolsIconUrl = eIP.Urls.ToolsIconUrl;
                    readRegEntry.Description = eIP.Description;
                    readRegEntry.VendorName = eIP.VendorName;
                }

                targetFile.Close();
                    
                // A field missing from the file leaves its box untouched instead of clearing it.
                if (readRegEntry.Name != null)
                    RegNameBox.Text = readRegEntry.Name.Trim();
                if (readRegEntry.Url != null)
                    RegUrlBox.Text = readRegEntry.Url.Trim();
                if (readRegEntry.DescriptionUrl != null)
                    DescUrlBox.Text = readRegEntry.DescriptionUrl.Trim();
                if (readRegEntry.SmallIconUrl != null)
                    SmIconUrlBox.Text = readRegEntry.SmallIconUrl.Trim();
                if (readRegEntry.LargeIconUrl != null)
                    LgIconUrlBox.Text = readRegEntry.LargeIconUrl.Trim();
                if (readRegEntry.VendorName != null)
                    VendorBox.Text = readRegEntry.VendorName.Trim();
                if (readRegEntry.Description != null)
                    AdminDescBox.Text = readRegEntry.Description.Trim();
                if (readRegEntry.ToolsIconUrl != null)
                    ToolsIconUrlBox.Text = readRegEntry.ToolsIconUrl.Trim();

                if (readRegEntry.Provides != null)
                {
                    foreach (RegistrationProvides provider in readRegEntry.Provides)
                    {
                        switch (provider.Type)
                        {
                            case ApplicationType.Accounting:
                                ProvidesAcctBox.Checked = true;
                                ProvidesAcctOptionalBox.Checked = !provider.MustProvide;
                                break;
                            case ApplicationType.Authentication:
                                ProvidesAuthentBox.Checked = true;
                                ProvidesAuthentOptionalBox.Checked = !provider.MustProvide;
                                break;
                            case ApplicationType.Authorization:
                                ProvidesAuthizBox.Checked = true;
                                ProvidesAuthizOptionalBox.Checked = !provider.MustProvide;
                                break;
                            case ApplicationType.Service:
                                ProvidesSvcBox.Checked = true;
                                ProvideSvcOptionalBox.Checked = !provider.MustProvide;
                                break;
                        }
                    }
                }
            }
            catch (Exception)
            {
                // Shown when neither format can be read or any later step throws.
                Response.Write("<script language='javascript'>alert('Invalid settings file.');</script>");
            }
        }
        else
            Response.Write("<script language='javascript'>alert('Please browse a settings file.');</script>");
    }
    /// <summary>
    /// Writes the current entry to ~/Install/ as XML and redirects to SaveFile.aspx, which sends it
    /// as a download.
    /// </summary>
    protected void btnLoadSave_Click(object sender, EventArgs e)
    {
        try
        {
            // For an entry named "Scan" this gives "Scan.xml"; a null name gives ".xml".
            string fileName = _regEntry.Name + ".xml";
            XmlSerializer regSerializer = new XmlSerializer(typeof(Registration));
            // The trailing separator keeps the prefix test below from matching a sibling folder
            // whose name only begins with "Install".
            string installDir = Path.GetFullPath(Server.MapPath("~/Install/"));
            if (!installDir.EndsWith(Path.DirectorySeparatorChar.ToString()))
                installDir += Path.DirectorySeparatorChar;
            string filePath = Path.GetFullPath(Path.Combine(installDir, fileName));
            // The full path has to lie directly inside the install folder: a name that resolves
            // elsewhere, or into a subfolder, leaves this method without writing anything.
            if (!filePath.StartsWith(installDir, StringComparison.OrdinalIgnoreCase)
                || filePath.IndexOf(Path.DirectorySeparatorChar, installDir.Length) >= 0)
                return;
            // FileMode.Create replaces any existing file of the same name.
            FileStream targetFile = new FileStream(filePath, FileMode.Create);
            regSerializer.Serialize(targetFile, _regEntry);
            targetFile.Close();
            // SaveFile.aspx reads this name to find the file to send.
            Session["fileName"] = fileName;
           
		   Response.Redirect("SaveFile.aspx");
        }
        catch (Exception) { }
    }
}
