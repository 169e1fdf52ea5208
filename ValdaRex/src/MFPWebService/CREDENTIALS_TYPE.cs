using System;
using System.Web.Services;
using System.Web.Services.Protocols;
using System.Xml.Serialization;

namespace ValdaRex.MFPWebService {
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute( "System.Xml", "4.0.30319.225" )]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute( "code" )]
    [System.Xml.Serialization.XmlTypeAttribute( Namespace = "urn:schemas-sc-jp:mfp:osa-1-1" )]
    public partial class CREDENTIALS_TYPE : CREDENTIALS_BASE_TYPE {

        private string passwordField;

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("password")]
        public string password {
            get {
                return this.passwordField;
            }
            set {
                this.passwordField = value;
            }
        }
    }
}
