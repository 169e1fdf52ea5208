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
    public partial class EVENT_DATA_TYPE {

        private DEVICE_INFO_TYPE deviceinfoField;

        private CREDENTIALS_BASE_TYPE userinfoField;

        private object detailsField;

        private E_EVENT_ID_TYPE eventidField;

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("device-info")]
        public DEVICE_INFO_TYPE deviceinfo {
            get {
                return this.deviceinfoField;
            }
            set {
                this.deviceinfoField = value;
            }
        }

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
        [System.Xml.Serialization.XmlElementAttribute("on-user-logout", typeof( DETAILS_ON_USER_LOGOUT_TYPE )), System.Xml.Serialization.XmlElementAttribute("on-job-started", typeof( DETAILS_ON_JOB_STARTED_TYPE )), System.Xml.Serialization.XmlElementAttribute("on-job-completed", typeof( DETAILS_ON_JOB_COMPLETED_TYPE ))]
        public object details {
            get {
                return this.detailsField;
            }
            set {
                this.detailsField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute("event-id")]
        public E_EVENT_ID_TYPE eventid {
            get {
                return this.eventidField;
            }
            set {
                this.eventidField = value;
            }
        }
    }
}
