namespace PrintReleaseServer
{
    public partial class InputQueues
    {
        protected global::ComponentArt.Web.UI.Grid wgInputQueues;
        protected global::ComponentArt.Web.UI.ClientTemplate NameHintTemplate;
        protected global::ComponentArt.Web.UI.ClientTemplate QueueHintTemplate;
        protected global::ComponentArt.Web.UI.ClientTemplate CardReaderHintTemplate;
        protected global::ComponentArt.Web.UI.ClientTemplate EditDeleteTemplate;
        protected global::ComponentArt.Web.UI.ClientTemplate PostFooterTemplate;
        protected global::ComponentArt.Web.UI.ClientTemplate UserWrappingHeader;
        protected global::System.Web.UI.HtmlControls.HtmlInputButton btnParam;
        protected global::ComponentArt.Web.UI.Dialog dlgInputQueue;
        protected global::System.Web.UI.WebControls.Label Label1;
        protected global::System.Web.UI.WebControls.DropDownList cmbInputQueue;
        protected global::System.Web.UI.WebControls.CheckBox cbDeleteAtTime;
        protected global::AjaxControlToolkit.MaskedEditExtender MaskedEditExtender1;
        protected global::System.Web.UI.WebControls.TextBox tbDeleteAtTimeValue;
        protected global::AjaxControlToolkit.MaskedEditValidator MaskedEditValidator1;
        protected global::System.Web.UI.WebControls.CheckBox cbDeleteAfterPeriod;
        protected global::AjaxControlToolkit.MaskedEditExtender MaskedEditExtender2;
        protected global::System.Web.UI.WebControls.TextBox tbDeleteAfterPeriodValue;
        protected global::AjaxControlToolkit.MaskedEditValidator MaskedEditValidator2;
        protected global::System.Web.UI.WebControls.TextBox tbComments;
        protected global::System.Web.UI.HtmlControls.HtmlInputButton Button1;
        protected global::System.Web.UI.HtmlControls.HtmlInputButton Button5;
        protected global::System.Web.UI.HtmlControls.HtmlInputHidden lblInputQueueID;
    }
}
