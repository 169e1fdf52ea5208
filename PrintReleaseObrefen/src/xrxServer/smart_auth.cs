/*
 * Declares the XML-serializable types exchanged in the smart_auth namespace. These are request
 * bodies that carry a SessionID, a response that wraps Prompt, Confirm and AccessAllowed parts,
 * and an empty VoidResponse. XmlSerializer maps each public field to an element of the same name.
 * Each XmlIgnore bool ending in Specified follows the XmlSerializer convention: when it is false
 * the matching value field is left out of the XML, and on reading it reports whether that element
 * was present.
 */
using System.Xml.Serialization;

namespace xrxServer
{
    /// <remarks/>
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.obrefen.com/webservices/office/smart_auth/1")]
    public class ValidateAndContinueRequest
    {
        public string SessionID;
        public string LastFieldID;
        /// <summary>
        /// One request carries a single field ID and its value.
        /// </summary>
        public string LastFieldValue;
    }

    /// <remarks/>
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.obrefen.com/webservices/office/smart_auth/1")]
    public class VoidResponse
    {
    }

    /// <remarks/>
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.obrefen.com/webservices/office/smart_auth/1")]
    public class CloseSessionRequest
    {
        public string SessionID;
        public CloseSessionReasonType Reason;
    }

    /// <remarks/>
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.obrefen.com/webservices/office/smart_auth/1")]
    public class AccessAllowedType
    {
        public string NetworkUserName;
        public string NetworkPassword;
        public AuthenticationType AuthenticationType;

        /// <summary>
        /// Must be true for AuthenticationType to be written; on reading it shows whether the
        /// element was present.
        /// </summary>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool AuthenticationTypeSpecified;
        public string AuthenticationServer;
        public string EmailAddress;
        public string AcctUserID;
        public string AcctAcctID;
    }

    /// <remarks/>
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.obrefen.com/webservices/office/smart_auth/1")]
    public class ConfirmType
    {
        public string WindowTitle;
        public string ShortMessage;
        public string FieldID;
        public string Text;
    }

    /// <remarks/>
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.obrefen.com/webservices/office/smart_auth/1")]
    public class PromptType
    {
        public string WindowTitle;
        /// <summary>
        /// AuthenticationPrompts gives FieldName and FieldID the same text in every prompt.
        /// </summary>
        public string FieldName;
        public string ShortMessage;
        public string FieldID;
        public string DefaultValue;
        public bool MaskInput;

        /// <summary>
        /// AuthenticationPrompts sets this only for masked prompts, so its unmasked prompts carry
        /// no MaskInput element.
        /// </summary>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool MaskInputSpecified;
    }

    /// <remarks/>
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.obrefen.com/webservices/office/smart_auth/1")]
    public class ValidateAndContinueResponse
    {
        /// <summary>
        /// Each part is a reference that may be null. XmlSerializer writes no element for a null
        /// field, so a response can carry any mix of the three.
        /// </summary>
        public PromptType Prompt;
        public ConfirmType Confirm;
        public AccessAllowedType AccessAllowed;
    }
}
