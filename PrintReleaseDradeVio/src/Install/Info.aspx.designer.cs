namespace PrintRelease_DradeVio.Install
{
    public partial class Info
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;

        protected global::System.Web.UI.WebControls.Label Label1;

        protected global::System.Web.UI.WebControls.Label Label4;

        protected global::System.Web.UI.WebControls.TextBox txtName;

        protected global::System.Web.UI.WebControls.Label Label5;

        protected global::System.Web.UI.WebControls.TextBox txtURL;

        protected global::System.Web.UI.WebControls.Label Label6;

        protected global::System.Web.UI.WebControls.TextBox txtAuthApp;

        protected global::System.Web.UI.WebControls.Label Label7;

        protected global::System.Web.UI.WebControls.TextBox txtStaticPage;

        protected global::System.Web.UI.WebControls.Label Label8;

        protected global::System.Web.UI.WebControls.TextBox txtServer;

        protected global::System.Web.UI.WebControls.Label Label9;

        protected global::System.Web.UI.WebControls.TextBox txtPort;

        protected global::System.Web.UI.WebControls.Button btnOk;
    }
}
