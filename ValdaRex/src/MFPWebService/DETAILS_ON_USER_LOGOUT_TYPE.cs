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
    public partial class DETAILS_ON_USER_LOGOUT_TYPE {

        private E_LOGOUT_CAUSE_TYPE causeField;

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute("cause")]
        public E_LOGOUT_CAUSE_TYPE cause {
            get {
                return this.causeField;
            }
            set {
                this.causeField = value;
            }
        }
    }
}
