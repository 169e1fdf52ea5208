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
    public partial class GETUSERINFO_ARG_TYPE {

        private DEVICE_INFO_TYPE deviceinfoField;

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
    }
}
