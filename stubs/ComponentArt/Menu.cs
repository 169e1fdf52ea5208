// Stand-in for ComponentArt.Web.UI's Menu (a commercial control, not served here): a row of
// links, one per MenuItem, styled by the ItemLook named by the item's LookId (or by a CSS class
// of that name). The items are kept in view state, so the menu stays on postbacks.
using System.Collections.Generic;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace ComponentArt.Web.UI
{
    public enum ItemIconVisibility
    {
        Never,
        Always
    }

    public class ItemLook
    {
        public string LookId { get; set; }
        public string CssClass { get; set; }
        public string LeftIconUrl { get; set; }
        public Unit LeftIconWidth { get; set; }
        public Unit LeftIconHeight { get; set; }
        public Unit LabelPaddingLeft { get; set; }
        public Unit LabelPaddingRight { get; set; }
        public Unit LabelPaddingTop { get; set; }
        public Unit LabelPaddingBottom { get; set; }
        public string HoverCssClass { get; set; }
        public string ExpandedCssClass { get; set; }
        public string ActiveCssClass { get; set; }
        public ItemIconVisibility LeftIconVisibility { get; set; }
    }

    public class MenuItem
    {
        public string Text { get; set; }
        public string LookId { get; set; }
        public string NavigateUrl { get; set; }
        public Unit Width { get; set; }
    }

    public class Menu : WebControl
    {
        private readonly List<MenuItem> items = new List<MenuItem>();
        private readonly List<ItemLook> itemLooks = new List<ItemLook>();

        public string ImagesBaseUrl { get; set; }

        public List<MenuItem> Items
        {
            get { return items; }
        }

        public List<ItemLook> ItemLooks
        {
            get { return itemLooks; }
        }

        protected override object SaveViewState()
        {
            List<string> state = new List<string>();
            foreach (MenuItem item in items)
            {
                state.Add(item.Text);
                state.Add(item.LookId);
                state.Add(item.NavigateUrl);
                state.Add(item.Width.ToString());
            }
            return new Pair(base.SaveViewState(), state.ToArray());
        }

        protected override void LoadViewState(object savedState)
        {
            Pair pair = (Pair)savedState;
            base.LoadViewState(pair.First);
            string[] state = (string[])pair.Second;
            items.Clear();
            for (int i = 0; i + 3 < state.Length; i += 4)
                items.Add(new MenuItem { Text = state[i], LookId = state[i + 1], NavigateUrl = state[i + 2], Width = Unit.Parse(state[i + 3]) });
        }

        /// <summary>
        /// Only the look's CssClass and left icon are used here; HoverCssClass, ActiveCssClass,
        /// ExpandedCssClass, the label paddings and the icon sizes are ignored, while the real Menu
        /// applies them as an item is hovered, pressed or opened.
        /// </summary>
        protected override void Render(HtmlTextWriter writer)
        {
            writer.Write("<div id=\"{0}\" class=\"{1}\">", ClientID, CssClass.Length > 0 ? CssClass : "Menu");
            foreach (MenuItem item in items)
            {
                ItemLook look = itemLooks.Find(l => l.LookId == item.LookId);
                writer.Write("<a class=\"{0}\"", look != null ? look.CssClass : item.LookId);
                if (!string.IsNullOrEmpty(item.NavigateUrl))
                    writer.Write(" href=\"{0}\"", HttpUtility.HtmlAttributeEncode(item.NavigateUrl));
                if (!item.Width.IsEmpty)
                    writer.Write(" style=\"display:inline-block;width:{0}\"", item.Width);
                writer.Write(">");
                if (look != null && look.LeftIconVisibility == ItemIconVisibility.Always && !string.IsNullOrEmpty(look.LeftIconUrl))
                    writer.Write("<img src=\"{0}/{1}\" alt=\"\" />", ImagesBaseUrl, look.LeftIconUrl);
                writer.Write("{0}</a> ", HttpUtility.HtmlEncode(item.Text));
            }
            writer.Write("</div>");
        }
    }
}
