// Stand-in for AjaxControlToolkit (not served here), with what the console's pages use:
// ToolkitScriptManager is ASP.NET's ScriptManager with page methods on; the extenders set the
// HTML attributes on their target text box that make the browser check and hint its input.
using System.Text;
using System.Text.RegularExpressions;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace AjaxControlToolkit
{
    public class ToolkitScriptManager : ScriptManager
    {
        public ToolkitScriptManager()
        {
            EnablePageMethods = true;
        }
    }

    /// <summary>Base of the extenders: the text box named by TargetControlID.</summary>
    public abstract class TextBoxExtender : Control
    {
        public string TargetControlID { get; set; }

        protected WebControl Target
        {
            get { return NamingContainer.FindControl(TargetControlID) as WebControl; }
        }
    }

    /// <summary>
    /// Mask: 9 a digit, L a letter, anything else itself. MaskType "Number" takes 1 to as many
    /// digits as the mask has.
    /// </summary>
    public class MaskedEditExtender : TextBoxExtender
    {
        public string Mask { get; set; }
        public string MaskType { get; set; }

        internal string Pattern
        {
            get
            {
                if (MaskType == "Number")
                    return "[0-9]{1," + Mask.Length + "}";
                StringBuilder pattern = new StringBuilder();
                foreach (char c in Mask)
                    pattern.Append(c == '9' ? "[0-9]" : c == 'L' ? "[A-Za-z]" : Regex.Escape(c.ToString()));
                return pattern.ToString();
            }
        }

        protected override void OnPreRender(System.EventArgs e)
        {
            base.OnPreRender(e);
            WebControl target = Target;
            if (target != null)
            {
                target.Attributes["pattern"] = Pattern;
                target.Attributes["maxlength"] = Mask.Length.ToString();
                target.Attributes["placeholder"] = Mask.Replace('9', '_');
            }
        }
    }

    /// <summary>Shows InvalidValueMessage when the posted text does not fit the extender's mask.</summary>
    public class MaskedEditValidator : Control
    {
        public string ControlExtender { get; set; }
        public string ControlToValidate { get; set; }
        public string InvalidValueMessage { get; set; }

        protected override void Render(HtmlTextWriter writer)
        {
            MaskedEditExtender extender = NamingContainer.FindControl(ControlExtender) as MaskedEditExtender;
            TextBox box = NamingContainer.FindControl(ControlToValidate) as TextBox;
            if (Page.IsPostBack && extender != null && box != null && box.Text.Length > 0 && !Regex.IsMatch(box.Text, "^" + extender.Pattern + "$"))
                writer.Write("<span class=\"Validator\">{0}</span>", System.Web.HttpUtility.HtmlEncode(InvalidValueMessage));
        }
    }

    /// <summary>Shows the date Format as the target's hint.</summary>
    public class CalendarExtender : TextBoxExtender
    {
        public string Format { get; set; }
        public string PopupButtonID { get; set; }

        protected override void OnPreRender(System.EventArgs e)
        {
            base.OnPreRender(e);
            WebControl target = Target;
            if (target != null)
                target.Attributes["placeholder"] = Format;
        }
    }
}
