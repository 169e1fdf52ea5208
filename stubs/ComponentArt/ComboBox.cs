// Stand-in for ComponentArt.Web.UI's ComboBox (a commercial control, not served here): a select
// list of its items (kept in view state) with a blank choice for "none", and, when the page
// handles DataRequested, a text box whose typed filter raises DataRequested on the next postback.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace ComponentArt.Web.UI
{
    public delegate void ComboBoxDataRequestedEventHandler(object sender, ComboBoxDataRequestedEventArgs args);

    public class ComboBoxItem
    {
        private readonly Dictionary<string, string> attributes = new Dictionary<string, string>();

        public ComboBoxItem()
        {
        }

        public ComboBoxItem(string text)
        {
            Text = text;
        }

        public string Text { get; set; }
        public string Value { get; set; }

        /// <summary>A named attribute of the item, e.g. its description.</summary>
        public string this[string name]
        {
            get { string value; return attributes.TryGetValue(name, out value) ? value : null; }
            set { attributes[name] = value; }
        }

        internal Dictionary<string, string> Attributes
        {
            get { return attributes; }
        }
    }

    public class ComboBoxDataRequestedEventArgs : EventArgs
    {
        public int StartIndex { get; set; }
        public int NumItems { get; set; }
        public string Filter { get; set; }
    }

    [ParseChildren(false)]
    public class ComboBox : WebControl, IPostBackDataHandler
    {
        private readonly List<ComboBoxItem> items = new List<ComboBoxItem>();

        public List<ComboBoxItem> Items
        {
            get { return items; }
        }

        public string DropImageUrl { get; set; }
        public string DropHoverImageUrl { get; set; }

        public int DropDownPageSize
        {
            get { return (int)(ViewState["DropDownPageSize"] ?? 10); }
            set { ViewState["DropDownPageSize"] = value; }
        }

        /// <summary>How many items the source holds in all (more than Items may hold).</summary>
        public int ItemCount
        {
            get { return (int)(ViewState["ItemCount"] ?? items.Count); }
            set { ViewState["ItemCount"] = value; }
        }

        public int SelectedIndex
        {
            get { return (int)(ViewState["SelectedIndex"] ?? -1); }
            set { ViewState["SelectedIndex"] = value; }
        }

        public string SelectedValue
        {
            get { return SelectedIndex >= 0 && SelectedIndex < items.Count ? items[SelectedIndex].Value : ""; }
        }

        /// <summary>The typed text, or else the selected item's text.</summary>
        public string Text
        {
            get
            {
                string text = (string)ViewState["Text"];
                if (!string.IsNullOrEmpty(text))
                    return text;
                return SelectedIndex >= 0 && SelectedIndex < items.Count ? items[SelectedIndex].Text : "";
            }
            set { ViewState["Text"] = value; }
        }

        public event ComboBoxDataRequestedEventHandler DataRequested;

        public bool LoadPostData(string postDataKey, NameValueCollection postCollection)
        {
            string value = postCollection[postDataKey];
            SelectedIndex = items.FindIndex(i => (i.Value ?? i.Text) == value);
            string filter = postCollection[postDataKey + "$text"];
            if (filter == null || filter == ((string)ViewState["Text"] ?? ""))
                return false;
            ViewState["Text"] = filter;
            return true;
        }

        public void RaisePostDataChangedEvent()
        {
            if (DataRequested != null)
                DataRequested(this, new ComboBoxDataRequestedEventArgs { StartIndex = 0, NumItems = DropDownPageSize * 2, Filter = Text });
        }

        protected override object SaveViewState()
        {
            List<string[]> state = new List<string[]>();
            foreach (ComboBoxItem item in items)
            {
                List<string> one = new List<string> { item.Text, item.Value };
                foreach (KeyValuePair<string, string> a in item.Attributes)
                {
                    one.Add(a.Key);
                    one.Add(a.Value);
                }
                state.Add(one.ToArray());
            }
            return new Pair(base.SaveViewState(), state.ToArray());
        }

        protected override void LoadViewState(object savedState)
        {
            Pair pair = (Pair)savedState;
            base.LoadViewState(pair.First);
            items.Clear();
            foreach (string[] one in (string[][])pair.Second)
            {
                ComboBoxItem item = new ComboBoxItem(one[0]);
                item.Value = one[1];
                for (int i = 2; i + 1 < one.Length; i += 2)
                    item[one[i]] = one[i + 1];
                items.Add(item);
            }
        }

        protected override void Render(HtmlTextWriter writer)
        {
            // The typed filter here is a separate text box that raises DataRequested only on a
            // full postback, while the real ComboBox requests items by callback as the user types.
            if (DataRequested != null)
                writer.Write("<input type=\"text\" name=\"{0}$text\" value=\"{1}\" class=\"ComboBoxFilter\" />", UniqueID, HttpUtility.HtmlAttributeEncode((string)ViewState["Text"] ?? ""));
            // A native select is drawn here, and DropImageUrl and DropHoverImageUrl are never
            // used, while the real ComboBox draws its own drop-down, opened by that image.
            writer.Write("<select id=\"{0}\" name=\"{1}\" class=\"{2}\"><option value=\"\"></option>", ClientID, UniqueID, CssClass.Length > 0 ? CssClass : "ComboBox");
            for (int i = 0; i < items.Count; i++)
            {
                writer.Write("<option value=\"{0}\"{1}{2}>{3}</option>", HttpUtility.HtmlAttributeEncode(items[i].Value ?? items[i].Text),
                    i == SelectedIndex ? " selected=\"selected\"" : "",
                    items[i]["Description"] != null ? " title=\"" + HttpUtility.HtmlAttributeEncode(items[i]["Description"]) + "\"" : "",
                    HttpUtility.HtmlEncode(items[i].Text));
            }
            writer.Write("</select>");
        }
    }
}
