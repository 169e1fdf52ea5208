namespace PrintRelease_DradeVio
{
    public partial class DeleteConfirmation
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm DeleteListForm;

        protected global::System.Web.UI.ScriptManager ScriptManager1;

        protected global::System.Web.UI.HtmlControls.HtmlInputButton btn_up;

        protected global::System.Web.UI.HtmlControls.HtmlInputButton btn_down;
    }
}
