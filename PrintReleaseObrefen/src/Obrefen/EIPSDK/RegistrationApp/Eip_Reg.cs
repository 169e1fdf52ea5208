/*
 * Public fields that XmlSerializer maps to and from an XML document in one schema namespace: a
 * root element with three text fields and one nested element that groups five URL strings.
 */
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Xml.Serialization;

namespace Obrefen.EIPSDK.RegistrationApp
{
    [XmlType(Namespace="http://tempuri.org/XMLSchema_EIP_Reg.xsd")]
    [XmlRoot(Namespace="http://tempuri.org/XMLSchema_EIP_Reg.xsd", IsNullable=false)]
    public class Eip_Reg
    {
        public string ApplicationName;
        public string Description;
        public string VendorName;
        /// <summary>
        /// Serialized as a child element. Its fields are written as that child's inner elements,
        /// using the namespace declared on its type.
        /// </summary>
        public Eip_RegUrls Urls;
    }

    [XmlType(Namespace="http://tempuri.org/XMLSchema_EIP_Reg.xsd")]
    public class Eip_RegUrls
    {
        public string ApplicationUrl;
        public string LargeIconUrl;
        public string ToolsIconUrl;
        public string SmallIconUrl;
        public string DescriptionUrl;
    }

}
