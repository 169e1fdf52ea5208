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
    [System.Xml.Serialization.XmlInclude( typeof( CREDENTIALS_TYPE ) )]
    public partial class CREDENTIALS_BASE_TYPE {

        private string accountidField;

        private OPAQUE_DATA_TYPE metadataField;

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("account-id")]
        public string accountid {
            get {
                return this.accountidField;
            }
            set {
                this.accountidField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("metadata")]
        public OPAQUE_DATA_TYPE metadata {
            get {
                return this.metadataField;
            }
            set {
                this.metadataField = value;
            }
        }
    }
}
