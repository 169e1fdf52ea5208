// Stand-in for FastReport.Web's WebReport (part of FastReport, not served here): a control that
// loads its ReportFile into Report and, once Prepare is called, raises StartReport (where the page
// sets the report's parameters), runs the report and renders its rows as an HTML table.
using System;
using System.Data;
using System.Globalization;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace FastReport.Web
{
    public class WebReport : WebControl
    {
        private Report report = new Report();
        private string reportFile;
        private bool prepared;

        public WebReport()
        {
            Zoom = 1;
        }

        public Report Report
        {
            get { return report; }
        }

        public string ReportFile
        {
            get { return reportFile; }
            set
            {
                reportFile = value;
                report = new Report();
                report.Load(value);
            }
        }

        public float Zoom { get; set; }

        public event EventHandler StartReport;

        public void Prepare()
        {
            if (StartReport != null)
                StartReport(this, EventArgs.Empty);
            prepared = report.Prepare();
        }

        protected override void Render(HtmlTextWriter writer)
        {
            if (!prepared)
                return;
            DataTable rows = report.Result;
            writer.Write("<div id=\"{0}\" class=\"Report\" style=\"zoom:{1}\"><h3>{2}</h3><table class=\"ReportTable\"><tr>", ClientID,
                Zoom.ToString(CultureInfo.InvariantCulture), HttpUtility.HtmlEncode(report.ReportInfo.Name));
            foreach (DataColumn column in rows.Columns)
                writer.Write("<th>{0}</th>", HttpUtility.HtmlEncode(column.ColumnName));
            writer.Write("</tr>");
            foreach (DataRow row in rows.Rows)
            {
                writer.Write("<tr>");
                foreach (object value in row.ItemArray)
                    writer.Write("<td>{0}</td>", HttpUtility.HtmlEncode(value.ToString()));
                writer.Write("</tr>");
            }
            writer.Write("</table></div>");
        }
    }
}
