using System;
using System.Web.Services;
using System.Web.Services.Protocols;
using System.Xml.Serialization;

namespace ValdaRex.MFPWebService {
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute( "System.Xml", "4.0.30319.225" )]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute( Namespace = "urn:schemas-sc-jp:mfp:osa-1-1" )]
    public enum E_EVENT_ID_TYPE {

        /// <remarks/>
        ON_JOB_CREATE,

        /// <remarks/>
        ON_JOB_EXECUTE,

        /// <remarks/>
        ON_JOB_CANCEL,

        /// <remarks/>
        ON_JOB_CLOSE,

        /// <remarks/>
        ON_JOB_STARTED,

        /// <remarks/>
        ON_JOB_COMPLETED,

        /// <remarks/>
        ON_USER_LOGOUT,

        /// <remarks/>
        ON_SYSTEM_ERROR,

        /// <remarks/>
        ON_HKEY_PRESSED,

        /// <remarks/>
        ON_MODE_EXITED,

        /// <remarks/>
        ON_SCAN_COMPLETED,

        /// <remarks/>
        ON_FILE_TRANSFERRED,
    }
}
