namespace PrintReleaseServer
{
    public partial class Reports
    {
        protected global::ComponentArt.Web.UI.ComboBox cmbReports;

        protected global::ComponentArt.Web.UI.ClientTemplate smsTemplate;

        protected global::System.Web.UI.WebControls.Button btnPreviewReport;

        protected global::System.Web.UI.WebControls.Button btnClearFilters;

        protected global::System.Web.UI.WebControls.TextBox tbStartDate;

        protected global::System.Web.UI.WebControls.ImageButton ImageButton1;

        protected global::AjaxControlToolkit.CalendarExtender CalendarExtender2;

        protected global::System.Web.UI.WebControls.TextBox tbEndDate;

        protected global::System.Web.UI.WebControls.ImageButton ImageButton2;

        protected global::AjaxControlToolkit.CalendarExtender CalendarExtender1;

        protected global::ComponentArt.Web.UI.ComboBox cmbUserName;

        protected global::ComponentArt.Web.UI.ComboBox cmbInputQueue;

        protected global::ComponentArt.Web.UI.ComboBox cmbDevice;

        protected global::FastReport.Web.WebReport WebReport1;
    }
}
