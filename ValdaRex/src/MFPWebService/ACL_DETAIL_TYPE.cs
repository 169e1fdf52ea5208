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
    public partial class ACL_DETAIL_TYPE {

        private string sysnameField;

        private bool ValueField;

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
        [System.Xml.Serialization.XmlTextAttribute()]
        public bool Value {
            get {
                return this.ValueField;
            }
            set {
                this.ValueField = value;
            }
        }
    }
}
