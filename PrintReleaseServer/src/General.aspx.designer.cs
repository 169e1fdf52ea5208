namespace PrintReleaseServer
{
    public partial class General
    {
        protected global::System.Web.UI.WebControls.Label lblGeneralGroupName;
        protected global::System.Web.UI.WebControls.CheckBox cbDeleteAtTime;
        protected global::AjaxControlToolkit.MaskedEditExtender MaskedEditExtender1;
        protected global::System.Web.UI.WebControls.TextBox tbDeleteTime;
        protected global::AjaxControlToolkit.MaskedEditValidator MaskedEditValidator1;
        protected global::System.Web.UI.WebControls.CheckBox cbDeleteAfterPeriod;
        protected global::AjaxControlToolkit.MaskedEditExtender MaskedEditExtender2;
        protected global::System.Web.UI.WebControls.TextBox tbHours;
        protected global::AjaxControlToolkit.MaskedEditValidator MaskedEditValidator2;
        protected global::System.Web.UI.WebControls.CheckBox cbAllowPINEntry;
        protected global::System.Web.UI.WebControls.CheckBox cbReleaseAllJobs;
        protected global::System.Web.UI.WebControls.CheckBox cbLogAllPrinting;
        protected global::System.Web.UI.WebControls.TextBox tbAuthCodes;
        protected global::System.Web.UI.WebControls.Button btnSaveGeneral;
        protected global::System.Web.UI.WebControls.Label lblComputerName;
        protected global::System.Web.UI.WebControls.Label lblDomainName;
        protected global::System.Web.UI.WebControls.Label lblNumberofLicenses;
        protected global::System.Web.UI.WebControls.Label lblNumberofUsedLicenses;
        protected global::ComponentArt.Web.UI.Dialog dlgActivateSerial;
        protected global::System.Web.UI.WebControls.TextBox tbSerialNumber;
        protected global::System.Web.UI.WebControls.Label lblResult;
        protected global::System.Web.UI.WebControls.Button btnValidate;
        protected global::System.Web.UI.WebControls.Button btnCancel;
    }
}
