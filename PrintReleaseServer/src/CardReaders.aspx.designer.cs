namespace PrintReleaseServer
{
    public partial class CardReaders
    {
        protected global::ComponentArt.Web.UI.Grid wgCardReaders;

        protected global::ComponentArt.Web.UI.ClientTemplate DescriptionHintTemplate;

        protected global::ComponentArt.Web.UI.ClientTemplate NameHintTemplate;

        protected global::ComponentArt.Web.UI.ClientTemplate EditDeleteTemplate;

        protected global::ComponentArt.Web.UI.ClientTemplate PostFooterTemplate;

        protected global::ComponentArt.Web.UI.ClientTemplate UserWrappingHeader;

        protected global::System.Web.UI.HtmlControls.HtmlInputButton btnParam;

        protected global::ComponentArt.Web.UI.Dialog dlgCardReader;

        protected global::System.Web.UI.WebControls.Label Label1;

        protected global::System.Web.UI.WebControls.TextBox tbDescription;

        protected global::System.Web.UI.WebControls.TextBox tbIPAddress;

        protected global::System.Web.UI.HtmlControls.HtmlInputButton Button2;

        protected global::System.Web.UI.WebControls.TextBox tbMACAddress;

        protected global::System.Web.UI.WebControls.DropDownList cmbDevices;

        protected global::System.Web.UI.HtmlControls.HtmlInputButton Button1;

        protected global::System.Web.UI.HtmlControls.HtmlInputButton Button5;

        protected global::System.Web.UI.HtmlControls.HtmlInputHidden lblCardReaderID;

        protected global::System.Web.UI.HtmlControls.HtmlInputHidden lblDeviceID;
    }
}
