// Stand-in for ComponentArt.Web.UI's ClientTemplate and NavigationCustomTemplate (commercial
// controls, not served here): plain holders of markup that a Grid fills in per row, where
// "## DataItem.GetMember('Field').Value ##" is the row's Field and "## DataItem.ClientId ##" its key.
using System.IO;
using System.Web.UI;

namespace ComponentArt.Web.UI
{
    [ParseChildren(false)]
    public class ClientTemplate : Control
    {
        /// <summary>The held markup.</summary>
        internal string Text
        {
            get
            {
                StringWriter text = new StringWriter();
                RenderChildren(new HtmlTextWriter(text));
                return text.ToString();
            }
        }

        protected override void Render(HtmlTextWriter writer)
        {
        }
    }

    public class NavigationCustomTemplate : ClientTemplate
    {
    }
}
