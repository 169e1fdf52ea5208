namespace PrintReleaseServer
{
    public partial class Main
    {
        protected global::System.Web.UI.HtmlControls.HtmlHead Head1;

        protected global::System.Web.UI.WebControls.ContentPlaceHolder myPlaceholder;

        protected global::System.Web.UI.HtmlControls.HtmlForm form1;

        protected global::System.Web.UI.WebControls.Label lblTitle;

        protected global::System.Web.UI.WebControls.Label lblTitle2;

        protected global::ComponentArt.Web.UI.Menu Menu1;

        protected global::ComponentArt.Web.UI.ClientTemplate SetMarginsTemplate;

        protected global::ComponentArt.Web.UI.NavigationCustomTemplate MenuTemplate;

        protected global::AjaxControlToolkit.ToolkitScriptManager ToolkitScriptManager1;

        protected global::System.Web.UI.WebControls.ContentPlaceHolder ContentPlaceHolder1;

        protected global::System.Web.UI.WebControls.Label lblFooter;

        protected global::System.Web.UI.WebControls.Label lblVersion;
    }
}
