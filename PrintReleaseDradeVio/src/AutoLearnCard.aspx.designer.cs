namespace PrintRelease_DradeVio
{
    public partial class AutoLearnCard
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;

        protected global::System.Web.UI.ScriptManager ScriptManager1;

        protected global::System.Web.UI.HtmlControls.HtmlInputText txtUsername;

        protected global::System.Web.UI.HtmlControls.HtmlInputPassword txtPassword;

        protected global::System.Web.UI.HtmlControls.HtmlInputPassword txtPIN;
    }
}
