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
    public partial class DETAILS_ON_JOB_STARTED_TYPE {

        private MFP_JOB_ID_TYPE mfpjobidField;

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
    }
}
