/*
 * Declares two XML-serializable enums in a web-service namespace, listing authentication types and
 * reasons for closing a session; the member names serve as the XML values.
 */
namespace xrxServer {
    using System.Xml.Serialization;

    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.obrefen.com/webservices/office/smart_auth/1")]
    public enum AuthenticationType {
        xeNDS,
        xeKERBEROS,
        xeSMB,
        xeLDAP,
    }
    
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.obrefen.com/webservices/office/smart_auth/1")]
    public enum CloseSessionReasonType {
        
        xeFailedNetworkLogin,
        xeUnusableInformation,
        xeUserInitiated,
        xePowerOn,
        xeOther,
    }
}
