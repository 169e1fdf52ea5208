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
    public partial class ACL_DOC_TYPE {

        private CREDENTIALS_BASE_TYPE userinfoField;

        private ACL_MAIN_FEATURE_TYPE[] mfpfeatureField;

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("user-info")]
        public CREDENTIALS_BASE_TYPE userinfo {
            get {
                return this.userinfoField;
            }
            set {
                this.userinfoField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("mfp-feature")]
        public ACL_MAIN_FEATURE_TYPE[] mfpfeature {
            get {
                return this.mfpfeatureField;
            }
            set {
                this.mfpfeatureField = value;
            }
        }
    }
}
