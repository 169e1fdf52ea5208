// Stand-in for ComponentArt.Web.UI's Grid (a commercial control, not served here), with the
// members the console's pages call. It renders the first table of its DataSource as an HTML table: one
// page of rows, sortable headings and pager links that post back and raise PageIndexChanged and
// SortCommand, cells filled from ClientTemplates, and a client object whose deleteItem(key) posts
// back and raises DeleteCommand with that row. After each of its postbacks it asks the page for
// data again (NeedDataSource) and to bind it (NeedRebind), as the pages expect. With WebService
// set and no rows bound, the browser fills the rows instead: it posts a GridWebServiceSelectRequest
// as JSON to WebService/WebServiceSelectMethod and shows the response's page of Items, paging and
// sorting through the same service.
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace ComponentArt.Web.UI
{
    public delegate void GridItemEventHandler(object sender, GridItemEventArgs e);
    public delegate void GridPageIndexChangedEventHandler(object sender, GridPageIndexChangedEventArgs e);
    public delegate void GridSortCommandEventHandler(object sender, GridSortCommandEventArgs e);

    /// <summary>
    /// Markup: GridLevel children (the first for the rows, a second for the child rows of the
    /// DataSet's first relation), each holding GridColumn children, and ClientTemplate children.
    /// </summary>
    [ParseChildren(false)]
    public class Grid : WebControl, IPostBackEventHandler
    {
        private DataView rows;

        /// <summary>
        /// ImagesBaseUrl, PagerImagesFolderUrl and TreeLineImagesFolderUrl are only held here, and
        /// no image is drawn from them, while the real Grid takes its pager and tree-line images
        /// from these folders.
        /// </summary>
        public string ImagesBaseUrl { get; set; }
        public string PagerImagesFolderUrl { get; set; }
        public string TreeLineImagesFolderUrl { get; set; }
        public object DataSource { get; set; }
        public string WebService { get; set; }
        public string WebServiceSelectMethod { get; set; }
        public string WebServiceCustomParameter { get; set; }

        public int PageSize
        {
            get { return (int)(ViewState["PageSize"] ?? 20); }
            set { ViewState["PageSize"] = value; }
        }

        public int CurrentPageIndex
        {
            get { return (int)(ViewState["CurrentPageIndex"] ?? 0); }
            set { ViewState["CurrentPageIndex"] = value; }
        }

        /// <summary>Sort expression, e.g. "UserName DESC".</summary>
        public string Sort
        {
            get { return (string)ViewState["Sort"] ?? ""; }
            set { ViewState["Sort"] = value; }
        }

        public event GridItemEventHandler DeleteCommand;
        public event EventHandler NeedRebind;
        public event EventHandler NeedDataSource;
        public event GridPageIndexChangedEventHandler PageIndexChanged;
        public event GridSortCommandEventHandler SortCommand;

        public override void DataBind()
        {
            base.DataBind();
            DataTable table = DataSource is DataSet ? ((DataSet)DataSource).Tables[0] : DataSource as DataTable;
            rows = null;
            if (table != null)
            {
                rows = new DataView(table);
                rows.Sort = Sort;
                ViewState["Bound"] = true;
            }
        }

        public void RaisePostBackEvent(string eventArgument)
        {
            string[] command = eventArgument.Split(new char[] { ':' }, 2);
            if (command[0] == "page")
            {
                int index = int.Parse(command[1]);
                if (PageIndexChanged != null)
                    PageIndexChanged(this, new GridPageIndexChangedEventArgs(index));
                else
                    CurrentPageIndex = index;
            }
            else if (command[0] == "sort")
            {
                string expression = command[1] + (Sort == command[1] + " ASC" ? " DESC" : " ASC");
                if (SortCommand != null)
                    SortCommand(this, new GridSortCommandEventArgs(expression));
                else
                    Sort = expression;
            }
            else if (command[0] == "delete" && DeleteCommand != null)
            {
                Rebind();
                if (rows != null)
                {
                    string key = Levels.Count > 0 ? Levels[0].DataKeyField : rows.Table.Columns[0].ColumnName;
                    foreach (DataRowView row in rows)
                    {
                        if (row[key].ToString() == command[1])
                        {
                            DeleteCommand(this, new GridItemEventArgs(new GridItem(row.Row)));
                            break;
                        }
                    }
                }
            }
            Rebind();
        }

        private void Rebind()
        {
            if (NeedDataSource != null)
                NeedDataSource(this, EventArgs.Empty);
            if (NeedRebind != null)
                NeedRebind(this, EventArgs.Empty);
            else
                DataBind();
        }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            // a postback that was not the grid's own still shows the rows bound before
            if (rows == null && Page.IsPostBack && ViewState["Bound"] != null)
                Rebind();
        }

        private List<GridLevel> Levels
        {
            get
            {
                List<GridLevel> levels = new List<GridLevel>();
                foreach (Control c in Controls)
                    if (c is GridLevel)
                        levels.Add((GridLevel)c);
                return levels;
            }
        }

        private string PostBack(string argument)
        {
            return Page.ClientScript.GetPostBackClientHyperlink(this, argument);
        }

        protected override void Render(HtmlTextWriter writer)
        {
            List<GridLevel> levels = Levels;
            List<GridColumn> columns = levels.Count > 0 ? levels[0].Columns : new List<GridColumn>();
            if (columns.Count == 0 && rows != null)
                foreach (DataColumn dc in rows.Table.Columns)
                    columns.Add(new GridColumn { DataField = dc.ColumnName });

            writer.Write("<table id=\"{0}\" class=\"{1}\">", ClientID, CssClass.Length > 0 ? CssClass : "Grid");
            writer.Write("<tr class=\"GridHeader\">");
            foreach (GridColumn col in columns)
            {
                if (!col.Visible) continue;
                // Without WebService, every heading posts back to sort here; the real Grid does
                // that only in its Server running mode and sorts in the browser or by callback in
                // its other modes.
                writer.Write("<th><a href=\"{0}\">{1}</a></th>", HttpUtility.HtmlAttributeEncode(string.IsNullOrEmpty(WebService) ? PostBack("sort:" + col.DataField)
                    : "javascript:" + ID + ".sort('" + col.DataField + "')"),
                    HttpUtility.HtmlEncode(col.HeadingText ?? col.DataField));
            }
            writer.Write("</tr>");

            int pages = 1;
            if (rows != null)
            {
                pages = Math.Max(1, (rows.Count + PageSize - 1) / PageSize);
                int page = Math.Min(CurrentPageIndex, pages - 1);
                DataRelation relation = rows.Table.ChildRelations.Count > 0 && levels.Count > 1 ? rows.Table.ChildRelations[0] : null;
                for (int i = page * PageSize; i < Math.Min(rows.Count, (page + 1) * PageSize); i++)
                {
                    writer.Write("<tr class=\"Row\">");
                    RenderCells(writer, columns, rows[i].Row, levels.Count > 0 ? levels[0].DataKeyField : null);
                    writer.Write("</tr>");
                    // Child rows are always drawn open here, while the real Grid lets each row's
                    // child level be expanded and collapsed.
                    if (relation != null)
                    {
                        DataRow[] children = rows[i].Row.GetChildRows(relation);
                        if (children.Length > 0)
                        {
                            writer.Write("<tr class=\"ChildRows\"><td colspan=\"{0}\"><table class=\"ChildGrid\">", columns.Count);
                            foreach (DataRow child in children)
                            {
                                writer.Write("<tr class=\"Row\">");
                                RenderCells(writer, levels[1].Columns, child, levels[1].DataKeyField);
                                writer.Write("</tr>");
                            }
                            writer.Write("</table></td></tr>");
                        }
                    }
                }
            }

            writer.Write("<tr class=\"GridFooter\"><td colspan=\"{0}\">", columns.Count);
            for (int p = 0; p < pages; p++)
            {
                if (p == CurrentPageIndex)
                    writer.Write(" <b>{0}</b>", p + 1);
                else
                    writer.Write(" <a href=\"{0}\">{1}</a>", HttpUtility.HtmlAttributeEncode(PostBack("page:" + p)), p + 1);
            }
            writer.Write("</td></tr></table>");
            writer.Write("<script type=\"text/javascript\">window.{0} = {{ deleteItem: function (key) {{ __doPostBack('{1}', 'delete:' + key); }} }};</script>",
                ID, UniqueID);
            if (!string.IsNullOrEmpty(WebService))
                RenderWebServiceClient(writer, columns, levels.Count > 0 ? levels[0].DataKeyField : null);
        }

        private void RenderWebServiceClient(HtmlTextWriter writer, List<GridColumn> columns, string key)
        {
            List<string> cols = new List<string>();
            foreach (GridColumn col in columns)
            {
                if (!col.Visible) continue;
                ClientTemplate template = col.DataCellClientTemplateId == null ? null : NamingContainer.FindControl(col.DataCellClientTemplateId) as ClientTemplate;
                cols.Add("{ f: " + HttpUtility.JavaScriptStringEncode(col.DataField, true) + ", t: " + (template == null ? "null" : HttpUtility.JavaScriptStringEncode(template.Text, true)) + " }");
            }
            writer.Write(@"<script type=""text/javascript"">(function (grid) {
    var columns = [" + string.Join(", ", cols) + @"], key = " + HttpUtility.JavaScriptStringEncode(key ?? "", true) + @", pageSize = " + PageSize + @";
    function html(s) { return String(s).replace(/&/g, '&amp;').replace(/</g, '&lt;').replace(/>/g, '&gt;').replace(/""/g, '&quot;').replace(/'/g, '&#39;'); }
    function js(s) { return String(s).replace(/\\/g, '\\\\').replace(/'/g, ""\\'"").replace(/""/g, '\\""').replace(/\r/g, '\\r').replace(/\n/g, '\\n'); }
    grid.customParameter = " + HttpUtility.JavaScriptStringEncode(WebServiceCustomParameter ?? "", true) + @";
    grid.pageIndex = 0; grid.sortField = ''; grid.sortOrder = 'ASC';
    grid.set_webServiceCustomParameter = function (value) { grid.customParameter = value; grid.pageIndex = 0; };
    grid.page = function (index) { grid.pageIndex = index; grid.webServiceSelect(); };
    grid.sort = function (field) { grid.sortOrder = grid.sortField == field && grid.sortOrder == 'ASC' ? 'DESC' : 'ASC'; grid.sortField = field; grid.webServiceSelect(); };
    grid.webServiceSelect = function () {
        var request = new XMLHttpRequest();
        request.open('POST', " + HttpUtility.JavaScriptStringEncode(ResolveUrl(WebService) + "/" + WebServiceSelectMethod, true) + @");
        request.setRequestHeader('Content-Type', 'application/json; charset=utf-8');
        request.onload = function () {
            var result = JSON.parse(request.responseText).d, table = document.getElementById('" + ClientID + @"'), pager = '', i;
            while (table.rows.length > 1) table.deleteRow(1);
            (result.Items || []).forEach(function (item) {
                var cells = '';
                columns.forEach(function (c) {
                    var v = item[c.f] == null ? '' : item[c.f];
                    cells += '<td>' + (c.t == null ? html(v) : c.t.replace(/##\s*DataItem\.(ClientId|GetMember\('(\w+)'\)\.Value)\s*##/g, function (m, a, f) {
                        var w = item[f || key]; return html(js(w == null ? '' : w)); })) + '</td>';
                });
                var row = table.insertRow(-1); row.className = 'Row'; row.innerHTML = cells;
            });
            for (i = 0; i < Math.max(1, Math.ceil(result.RecordCount / pageSize)); i++)
                pager += i == grid.pageIndex ? ' <b>' + (i + 1) + '</b>' : ' <a href=""javascript:" + ID + @".page(' + i + ')"">' + (i + 1) + '</a>';
            var footer = table.insertRow(-1); footer.className = 'GridFooter'; footer.innerHTML = '<td colspan=""' + columns.length + '"">' + pager + '</td>';
        };
        request.send(JSON.stringify({ request: { CustomParameter: grid.customParameter, SortField: grid.sortField, SortOrder: grid.sortOrder, PageSize: pageSize, CurrentPageIndex: grid.pageIndex } }));
    };
" + (rows == null ? "    grid.webServiceSelect();\n" : "") + "})(window." + ID + ");</script>");
        }

        private void RenderCells(HtmlTextWriter writer, List<GridColumn> columns, DataRow row, string key)
        {
            foreach (GridColumn col in columns)
            {
                if (!col.Visible) continue;
                ClientTemplate template = col.DataCellClientTemplateId == null ? null : NamingContainer.FindControl(col.DataCellClientTemplateId) as ClientTemplate;
                string cell;
                if (template != null)
                {
                    cell = Regex.Replace(template.Text, @"##\s*DataItem\.(ClientId|GetMember\('(\w+)'\)\.Value)\s*##", m =>
                        HttpUtility.HtmlAttributeEncode(HttpUtility.JavaScriptStringEncode(
                            Value(row, m.Groups[2].Success ? m.Groups[2].Value : key ?? row.Table.Columns[0].ColumnName))));
                }
                else
                {
                    cell = HttpUtility.HtmlEncode(Value(row, col.DataField));
                }
                writer.Write("<td>{0}</td>", cell);
            }
        }

        private static string Value(DataRow row, string field)
        {
            return field != null && row.Table.Columns.Contains(field) ? row[field].ToString() : "";
        }
    }

    /// <summary>One level of a Grid: the key field and GridColumn children.</summary>
    public class GridLevel : Control
    {
        public string DataKeyField { get; set; }

        internal List<GridColumn> Columns
        {
            get
            {
                List<GridColumn> columns = new List<GridColumn>();
                foreach (Control c in Controls)
                    if (c is GridColumn)
                        columns.Add((GridColumn)c);
                return columns;
            }
        }
    }

    /// <summary>A column: its field, heading, and optionally the ClientTemplate its cells show.</summary>
    public class GridColumn : Control
    {
        public string DataField { get; set; }
        public string HeadingText { get; set; }
        public string DataCellClientTemplateId { get; set; }
    }

    /// <summary>A row given to the grid's events; this[field] is the row's value.</summary>
    public class GridItem
    {
        private readonly DataRow row;

        public GridItem(DataRow row)
        {
            this.row = row;
        }

        public object this[string field]
        {
            get { return row[field]; }
        }
    }

    public class GridItemEventArgs : EventArgs
    {
        public GridItemEventArgs(GridItem item)
        {
            Item = item;
        }

        public GridItem Item { get; private set; }
    }

    public class GridPageIndexChangedEventArgs : EventArgs
    {
        public GridPageIndexChangedEventArgs(int newIndex)
        {
            NewIndex = newIndex;
        }

        public int NewIndex { get; private set; }
    }

    public class GridSortCommandEventArgs : EventArgs
    {
        public GridSortCommandEventArgs(string sortExpression)
        {
            SortExpression = sortExpression;
        }

        public string SortExpression { get; private set; }
    }

    /// <summary>What a grid's client asks of a web service (SupplyGridData.GetUsers).</summary>
    public class GridWebServiceSelectRequest
    {
        public string CustomParameter { get; set; }
        public string SortField { get; set; }
        public string SortOrder { get; set; }
        public int PageSize { get; set; }
        public int CurrentPageIndex { get; set; }
    }

    /// <summary>A page of rows for a grid's client, and how many rows there are in all.</summary>
    public class GridWebServiceSelectResponse
    {
        public object Items { get; set; }
        public int RecordCount { get; set; }
    }
}
