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
    public partial class JOB_RESULTS_BASE_TYPE {

        private MFP_JOB_ID_TYPE mfpjobidField;

        private E_JOB_STATUS_TYPE statusField;

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("mfp-job-id")]
        public MFP_JOB_ID_TYPE mfpjobid {
            get {
                return this.mfpjobidField;
            }
            set {
                this.mfpjobidField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute("status")]
        public E_JOB_STATUS_TYPE status {
            get {
                return this.statusField;
            }
            set {
                this.statusField = value;
            }
        }
    }
}
