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
    public partial class ACL_MAIN_FEATURE_TYPE {

        private ACL_PROPERTY_TYPE[] settingconstraintsField;

        private ACL_SUB_FEATURE_TYPE[] subfeatureField;

        private string sysnameField;

        private bool allowField;

        /// <remarks/>
        [System.Xml.Serialization.XmlArrayAttribute("setting-constraints"), System.Xml.Serialization.XmlArrayItemAttribute("property", IsNullable = false)]
        public ACL_PROPERTY_TYPE[] settingconstraints {
            get {
                return this.settingconstraintsField;
            }
            set {
                this.settingconstraintsField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("sub-feature")]
        public ACL_SUB_FEATURE_TYPE[] subfeature {
            get {
                return this.subfeatureField;
            }
            set {
                this.subfeatureField = value;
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
