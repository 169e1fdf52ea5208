namespace PrintReleaseServer
{
    public partial class Devices
    {
        protected global::ComponentArt.Web.UI.Grid wgDevices;
        protected global::ComponentArt.Web.UI.ClientTemplate NameHintTemplate;
        protected global::ComponentArt.Web.UI.ClientTemplate QueueHintTemplate;
        protected global::ComponentArt.Web.UI.ClientTemplate CardReaderHintTemplate;
        protected global::ComponentArt.Web.UI.ClientTemplate EditDeleteTemplate;
        protected global::ComponentArt.Web.UI.ClientTemplate PostFooterTemplate;
        protected global::ComponentArt.Web.UI.ClientTemplate UserWrappingHeader;
        protected global::System.Web.UI.HtmlControls.HtmlInputButton btnParam;
        protected global::ComponentArt.Web.UI.Dialog dlgDevice;
        protected global::System.Web.UI.WebControls.Label Label1;
        protected global::System.Web.UI.WebControls.TextBox tbName;
        protected global::System.Web.UI.WebControls.DropDownList cmbInputQueue;
        protected global::System.Web.UI.WebControls.TextBox tbIPAddress;
        protected global::System.Web.UI.HtmlControls.HtmlInputButton Button2;
        protected global::System.Web.UI.WebControls.DropDownList cmbEmbeddedPlatform;
        protected global::System.Web.UI.HtmlControls.HtmlInputButton btnDiscover;
        protected global::System.Web.UI.WebControls.TextBox tbServerIPAddress;
        protected global::System.Web.UI.WebControls.TextBox tbMACAddress;
        protected global::System.Web.UI.WebControls.DropDownList cmbCardReader;
        protected global::System.Web.UI.WebControls.CheckBox cbAllowPINEntry;
        protected global::System.Web.UI.WebControls.CheckBox cbReleaseAll;
        protected global::System.Web.UI.WebControls.CheckBox cbDeviceLock;
        protected global::System.Web.UI.HtmlControls.HtmlInputCheckBox cbLicensed;
        protected global::System.Web.UI.WebControls.TextBox tbComments;
        protected global::System.Web.UI.HtmlControls.HtmlInputButton Button1;
        protected global::System.Web.UI.HtmlControls.HtmlInputButton Button5;
        protected global::System.Web.UI.HtmlControls.HtmlInputHidden lblDeviceID;
    }
}
