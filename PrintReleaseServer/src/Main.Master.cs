/*
 * Master page shared by the content pages. On every load it adds the branding style sheets and
 * fills the title, footer and version labels from application state. On the first request of an
 * active session it also builds the top menu. It then registers a script that sends the browser to
 * the login page once the session timeout has passed. Style and menu image paths come from
 * Session["Branding"]; the CardReaders page sets this in its own load, which runs before the
 * master's load.
 */
namespace PrintReleaseServer
{
    using System;
    using System.Web;
    using System.Web.Security;
    using System.Web.UI;
    using System.Web.UI.WebControls;
    using System.Web.UI.WebControls.WebParts;
    using System.Web.UI.HtmlControls;

    using ComponentArt.Web.UI;

    using SupportFunctions;

    using MenuItem = ComponentArt.Web.UI.MenuItem;

    public partial class Main : System.Web.UI.MasterPage
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            // Runs on postbacks too, because header controls added in code are not kept between
            // requests.
            AddStyles();

            // set the title in the header
            lblTitle.Text = this.Application["Title"].ToString();

            // set the footer message 
            lblFooter.Text = this.Application["Footer"].ToString();

            // add version number

            lblVersion.Text = this.Application["Version"].ToString();

            // if the user is logged in then build the menu
            if (!IsPostBack && bool.Parse(this.Session["Active"].ToString()) == true)
            {
                // The menu is built only on non-postback requests with an active session, and
                // BuildMenu checks Active again itself.
                BuildMenu();
            }

            // inject some javascript to redirect to the login page if the session expires

            System.Text.StringBuilder builder = new System.Text.StringBuilder();
            builder.Append("function expireSession(){ \n");
            // The relative URL resolves against the current page's folder.
            builder.AppendFormat(" window.location = '{0}';\n", "Login.aspx");

            builder.Append("} \n");

            // 60000 milliseconds per minute
            builder.AppendFormat("setTimeout('expireSession()', {0}); \n", Session.Timeout * 60000);

            // The key and type make the block register once per page, and the true argument wraps
            // it in script tags. Session.Timeout is in minutes, so a 20 minute timeout gives
            // 1200000 ms.
            Page.ClientScript.RegisterClientScriptBlock(this.GetType(), "expirescript", builder.ToString(), true);

        }

        /// <summary>
        /// Adds nine style sheets, each from Branding/&lt;name&gt;/Style/. If Branding is missing
        /// the first ToString throws, the error is logged, and no sheet is added; a later failure
        /// keeps the sheets added before it.
        /// </summary>
        private void AddStyles()
        {
            try
            {
                // Add the css style sheets                      

                HtmlLink stylelink;

                stylelink = new HtmlLink();
                // For the branding name "Default" this gives Branding/Default/Style/Combobox.css.
                stylelink.Href = "Branding/" + this.Session["Branding"].ToString() + "/Style/Combobox.css";
                stylelink.Attributes["rel"] = "stylesheet";
                stylelink.Attributes["type"] = "text/css";

                this.Page.Header.Controls.Add(stylelink);

                stylelink = new HtmlLink();
                stylelink.Href = "Branding/" + this.Session["Branding"].ToString() + "/Style/GridStyle.css";
                stylelink.Attributes["rel"] = "stylesheet";
                stylelink.Attributes["type"] = "text/css";
                this.Page.Header.Controls.Add(stylelink);

                stylelink = new HtmlLink();
                stylelink.Href = "Branding/" + this.Session["Branding"].ToString() + "/Style/MainStyle.css";
                stylelink.Attributes["rel"] = "stylesheet";
                stylelink.Attributes["type"] = "text/css";
                this.Page.Header.Controls.Add(stylelink);

                stylelink = new HtmlLink();
                stylelink.Href = "Branding/" + this.Session["Branding"].ToString() + "/Style/MenuStyle.css";
                stylelink.Attributes["rel"] = "stylesheet";
                stylelink.Attributes["type"] = "text/css";
                this.Page.Header.Controls.Add(stylelink);

                stylelink = new HtmlLink();
                stylelink.Href = "Branding/" + this.Session["Branding"].ToString() + "/Style/MultiPage.css";
                stylelink.Attributes["rel"] = "stylesheet";
                stylelink.Attributes["type"] = "text/css";
                this.Page.Header.Controls.Add(stylelink);

                stylelink = new HtmlLink();
                stylelink.Href = "Branding/" + this.Session["Branding"].ToString() + "/Style/tabStyle.css";
                stylelink.Attributes["rel"] = "stylesheet";
                stylelink.Attributes["type"] = "text/css";
                this.Page.Header.Controls.Add(stylelink);

                stylelink = new HtmlLink();
                stylelink.Href = "Branding/" + this.Session["Branding"].ToString() + "/Style/treeStyle.css";
                stylelink.Attributes["rel"] = "stylesheet";
                stylelink.Attributes["type"] = "text/css";
                this.Page.Header.Controls.Add(stylelink);

                stylelink = new HtmlLink();
                stylelink.Href = "Branding/" + this.Session["Branding"].ToString() + "/Style/toolbar.css";
                stylelink.Attributes["rel"] = "stylesheet";
                stylelink.Attributes["type"] = "text/css";
                this.Page.Header.Controls.Add(stylelink);

                stylelink = new HtmlLink();
                stylelink.Href = "Branding/" + this.Session["Branding"].ToString() + "/Style/dialog.css";
                stylelink.Attributes["rel"] = "stylesheet";
                stylelink.Attributes["type"] = "text/css";
                this.Page.Header.Controls.Add(stylelink);

            }
            catch (Exception ex)
            {
                Utils.ErrorLog("Main.Master:AddStyles - " + ex.Message);
            }
        }



        /// <summary>
        /// Rebuilds the top menu from scratch: two item looks, one link per admin page, a wide
        /// spacer, then a logout item that shows the user name.
        /// </summary>
        public void BuildMenu()
        {
            try
            {
                // if the user session is not active the redirect to the login page
                if (bool.Parse(Session["Active"].ToString()) == false)
                {
                    // Passing false does not end the response, so the return is what stops the
                    // menu from being built.
                    Response.Redirect("Login.aspx", false);
                    return;
                }

                Menu1.ImagesBaseUrl = "Branding/" + this.Session["Branding"].ToString() + "/Images/Menu";
                // Clearing first keeps a repeated call from duplicating items.
                Menu1.Items.Clear();

                MenuItem wgMenuItem;

                // separator item 
                ItemLook look = new ItemLook();
                // The BreakItem and CheckBoxItemLook looks are registered here, while the items
                // below refer to TopItemLook and SpacerItemLook.
                look.LookId = "BreakItem";
                look.CssClass = "MenuBreak";
                Menu1.ItemLooks.Add(look);

                // checkbox item
                look = new ItemLook();
                look.LookId = "CheckBoxItemLook";
                look.CssClass = "MenuItem";
                look.LeftIconUrl = "check.gif";
                look.LeftIconWidth = Unit.Pixel(15);
                look.LeftIconHeight = Unit.Pixel(10);
                look.LabelPaddingLeft = Unit.Pixel(2);
                look.LabelPaddingRight = Unit.Pixel(10);
                look.LabelPaddingTop = Unit.Pixel(3);
                look.LabelPaddingBottom = Unit.Pixel(3);
                look.HoverCssClass = "MenuItemHover";
                look.ExpandedCssClass = "MenuItemExpanded";
                look.ActiveCssClass = "MenuItemActive";
                look.LeftIconVisibility = ItemIconVisibility.Always;
                Menu1.ItemLooks.Add(look);

                // users menu
                wgMenuItem = new MenuItem();
                wgMenuItem.Text = "Users";
                wgMenuItem.LookId = "TopItemLook";
                wgMenuItem.NavigateUrl = "Users.aspx";
                Menu1.Items.Add(wgMenuItem);

                // reports
                wgMenuItem = new MenuItem();
                wgMenuItem.Text = "Reports";
                wgMenuItem.LookId = "TopItemLook";
                wgMenuItem.NavigateUrl = "Reports.aspx";
                Menu1.Items.Add(wgMenuItem);

                // input queues menu
                wgMenuItem = new MenuItem();
                wgMenuItem.Text = "Input Queues";
                wgMenuItem.LookId = "TopItemLook";
                wgMenuItem.NavigateUrl = "InputQueues.aspx";
                Menu1.Items.Add(wgMenuItem);

                // devices
                wgMenuItem = new MenuItem();
                wgMenuItem.Text = "Devices";
                wgMenuItem.LookId = "TopItemLook";
                wgMenuItem.NavigateUrl = "Devices.aspx";
                Menu1.Items.Add(wgMenuItem);

                // card readers
                wgMenuItem = new MenuItem();
                wgMenuItem.Text = "Card Readers";
                wgMenuItem.LookId = "TopItemLook";
                wgMenuItem.NavigateUrl = "CardReaders.aspx";
                Menu1.Items.Add(wgMenuItem);

                // settings
                wgMenuItem = new MenuItem();
                wgMenuItem.Text = "General Settings";
                wgMenuItem.LookId = "TopItemLook";
                wgMenuItem.NavigateUrl = "General.aspx";
                Menu1.Items.Add(wgMenuItem);

                // spacer
                MenuItem spacer = new MenuItem();
                spacer.LookId = "SpacerItemLook";
                // The Unit(int) constructor measures in pixels, so this spacer is 1000 pixels wide
                // and sits before the logout item.
                spacer.Width = new Unit(1000);
                Menu1.Items.Add(spacer);

                // logout
                wgMenuItem = new MenuItem();
                // The logout item leads back to Login.aspx and shows the current session's user
                // name.
                wgMenuItem.Text = "Logout " + this.Session["UserName"].ToString();
                wgMenuItem.NavigateUrl = "Login.aspx";
                wgMenuItem.LookId = "TopItemLook";
                Menu1.Items.Add(wgMenuItem);
            }
            catch(Exception ex)
            {
                // The error is logged, and the menu keeps whatever items were added before the
                // failure.
                Utils.ErrorLog("Main.Master:BuildMenu - " + ex.Message);
            }
        }
        
    }
}
