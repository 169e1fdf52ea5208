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
    public partial class DETAILS_ON_JOB_COMPLETED_TYPE {

        private JOB_RESULTS_BASE_TYPE JobResultsField;

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("job-results")]
        public JOB_RESULTS_BASE_TYPE JobResults {
            get {
                return this.JobResultsField;
            }
            set {
                this.JobResultsField = value;
            }
        }
    }
}
