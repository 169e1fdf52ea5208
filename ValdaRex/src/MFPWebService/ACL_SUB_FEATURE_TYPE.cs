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
    public partial class ACL_SUB_FEATURE_TYPE {

        private ACL_DETAIL_TYPE[] detailsField;

        private string sysnameField;

        private bool allowField;

        /// <remarks/>
        [System.Xml.Serialization.XmlArrayAttribute("details"), System.Xml.Serialization.XmlArrayItemAttribute("detail", IsNullable = false)]
        public ACL_DETAIL_TYPE[] details {
            get {
                return this.detailsField;
            }
            set {
                this.detailsField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute("sys-name")]
        public string sysname {
            get {
                return this.sysnameField;
            }
            set {
                this.sysnameField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute("allow")]
        public bool allow {
            get {
                return this.allowField;
            }
            set {
                this.allowField = value;
            }
        }
    }
}
