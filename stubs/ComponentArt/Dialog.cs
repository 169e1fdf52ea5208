// Stand-in for ComponentArt.Web.UI's Dialog (a commercial control, not served here): a panel
// holding its child controls, hidden until its client object's Show() and hidden by Close().
using System.Web.UI;
using System.Web.UI.WebControls;

namespace ComponentArt.Web.UI
{
    [ParseChildren(false)]
    public class Dialog : WebControl
    {
        public string Title { get; set; }

        protected override void Render(HtmlTextWriter writer)
        {
            writer.Write("<div id=\"{0}\" class=\"Dialog\" style=\"display:none\">", ClientID);
            if (!string.IsNullOrEmpty(Title))
                writer.Write("<div class=\"DialogTitle\">{0}</div>", System.Web.HttpUtility.HtmlEncode(Title));
            RenderChildren(writer);
            writer.Write("</div><script type=\"text/javascript\">window.{0} = {{ Show: function () {{ document.getElementById('{1}').style.display = 'block'; }}, " +
                "Close: function () {{ document.getElementById('{1}').style.display = 'none'; }} }};</script>", ID, ClientID);
        }
    }
}
