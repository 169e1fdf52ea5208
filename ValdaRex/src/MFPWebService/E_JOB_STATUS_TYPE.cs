using System;
using System.Web.Services;
using System.Web.Services.Protocols;
using System.Xml.Serialization;

namespace ValdaRex.MFPWebService {
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute( "System.Xml", "4.0.30319.225" )]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute( Namespace = "urn:schemas-sc-jp:mfp:osa-1-1" )]
    public enum E_JOB_STATUS_TYPE {

        /// <remarks/>
        READY,

        /// <remarks/>
        QUEUED,

        /// <remarks/>
        STARTED,

        /// <remarks/>
        CANCELED,

        /// <remarks/>
        SUSPENDED,

        /// <remarks/>
        FINISHED,

        /// <remarks/>
        ERROR,

        /// <remarks/>
        SCANNED,
    }
}
