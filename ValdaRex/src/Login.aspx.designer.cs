namespace ValdaRex
{
    public partial class LdapLogin
    {
        protected System.Web.UI.HtmlControls.HtmlLink stylesheet;
        protected System.Web.UI.HtmlControls.HtmlForm Login_Form;
        protected System.Web.UI.ScriptManager ScriptManager1;
        protected System.Web.UI.HtmlControls.HtmlInputHidden action;
        protected System.Web.UI.HtmlControls.HtmlInputPassword card_number;
        protected System.Web.UI.HtmlControls.HtmlInputText txtUsername;
        protected System.Web.UI.HtmlControls.HtmlInputPassword txtPassword;
        protected System.Web.UI.HtmlControls.HtmlInputPassword txtPIN;
        protected System.Web.UI.WebControls.Button btnASPLogin;
    }
}
