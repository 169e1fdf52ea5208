using System;
using System.Web.Services;
using System.Web.Services.Protocols;
using System.Xml.Serialization;

namespace ValdaRex.MFPWebService {
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute( "System.Xml", "4.0.30319.225" )]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute( Namespace = "urn:schemas-sc-jp:mfp:osa-1-1" )]
    public enum ELEMENT_VALUE_TYPE_TYPE {

        /// <remarks/>
        @bool,

        /// <remarks/>
        integer,

        /// <remarks/>
        @string,

        /// <remarks/>
        list,

        /// <remarks/>
        sequence,

        /// <remarks/>
        choice,

        /// <remarks/>
        all,

        /// <remarks/>
        operation,
    }
}
