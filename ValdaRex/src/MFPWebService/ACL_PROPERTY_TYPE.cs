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
    public partial class ACL_PROPERTY_TYPE {

        private ACL_SETTING_TYPE[] settingField;

        private string sysnameField;

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("setting")]
        public ACL_SETTING_TYPE[] setting {
            get {
                return this.settingField;
            }
            set {
                this.settingField = value;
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
    }
}
