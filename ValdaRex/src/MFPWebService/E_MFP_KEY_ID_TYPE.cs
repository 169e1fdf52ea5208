using System;
using System.Web.Services;
using System.Web.Services.Protocols;
using System.Xml.Serialization;

namespace ValdaRex.MFPWebService {
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute( "System.Xml", "4.0.30319.225" )]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute( Namespace = "urn:schemas-sc-jp:mfp:osa-1-1" )]
    public enum E_MFP_KEY_ID_TYPE {

        /// <remarks/>
        KEY_BW_START,

        /// <remarks/>
        KEY_COLOR_START,

        /// <remarks/>
        KEY_COPY,

        /// <remarks/>
        KEY_IMGSND,

        /// <remarks/>
        KEY_PRINT,

        /// <remarks/>
        KEY_DOC_FILING,

        /// <remarks/>
        KEY_JOB_STATUS,

        /// <remarks/>
        KEY_CLEAR,

        /// <remarks/>
        KEY_CLEAR_ALL,

        /// <remarks/>
        KEY_SPECIAL_FUNCTIONS,

        /// <remarks/>
        KEY_CUSTOM_SETTINGS,

        /// <remarks/>
        KEY_PROGRAM,

        /// <remarks/>
        KEY_STOP,

        /// <remarks/>
        KEY_HOME,

        /// <remarks/>
        KEY_OSA,

        /// <remarks/>
        KEY_MODE,

        /// <remarks/>
        KEY_OTHER,
    }
}
