#pragma warning disable 1591

namespace Obrefen.EIPSDK.RegistrationApp {
    using System;
    using System.Web.Services;
    using System.Diagnostics;
    using System.Web.Services.Protocols;
    using System.Xml.Serialization;
    using System.ComponentModel;
    
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.42")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="CUIRegistrationBinding", Namespace="http://www.obrefen.com/webservices/office/cuiregistration/1")]
    public class CUIRegistrationService : Microsoft.Web.Services3.WebServicesClientProtocol {
        
        /// <remarks/>
        public CUIRegistrationService() {
            // Only a default endpoint: RegistrationHelper sets Destination to the device.
            this.Url = "http://localhost/webservices/office/cuiregistration/1/";
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Bare)]
        [return: System.Xml.Serialization.XmlElementAttribute("InterfaceVersion", Namespace="http://www.obrefen.com/webservices/office/cuiregistration/1")]
        public InterfaceVersion GetInterfaceVersion([System.Xml.Serialization.XmlElementAttribute(Namespace="http://www.obrefen.com/webservices/office/cuiregistration/1")] GetInterfaceVersionRequest GetInterfaceVersionRequest) {
            object[] results = this.Invoke("GetInterfaceVersion", new object[] {
                        GetInterfaceVersionRequest});
            return ((InterfaceVersion)(results[0]));
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Bare)]
        [return: System.Xml.Serialization.XmlArrayAttribute("ListRegistrationsResponse", Namespace="http://www.obrefen.com/webservices/office/cuiregistration/1")]
        [return: System.Xml.Serialization.XmlArrayItemAttribute("element", IsNullable=false)]
        public ListRegistrationsResponseElement[] ListRegistrations([System.Xml.Serialization.XmlElementAttribute(Namespace="http://www.obrefen.com/webservices/office/cuiregistration/1")] ListRegistrationsRequest ListRegistrationsRequest) {
            // One element (name and checksum) for each registration on the device.
            object[] results = this.Invoke("ListRegistrations", new object[] {
                        ListRegistrationsRequest});
            return ((ListRegistrationsResponseElement[])(results[0]));
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Bare)]
        [return: System.Xml.Serialization.XmlElementAttribute("GetRegistrationResponse", Namespace="http://www.obrefen.com/webservices/office/cuiregistration/1")]
        public GetRegistrationResponse GetRegistration([System.Xml.Serialization.XmlElementAttribute(Namespace="http://www.obrefen.com/webservices/office/cuiregistration/1")] GetRegistrationRequest GetRegistrationRequest) {
            object[] results = this.Invoke("GetRegistration", new object[] {
                        GetRegistrationRequest});
            return ((GetRegistrationResponse)(results[0]));
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Bare)]
        public void DeleteRegistration([System.Xml.Serialization.XmlElementAttribute(Namespace="http://www.obrefen.com/webservices/office/cuiregistration/1")] DeleteRegistrationRequest DeleteRegistrationRequest) {
            // The reply body is empty.
            this.Invoke("DeleteRegistration", new object[] {
                        DeleteRegistrationRequest});
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Bare)]
        [return: System.Xml.Serialization.XmlElementAttribute("ChecksumResponse", Namespace="http://www.obrefen.com/webservices/office/cuiregistration/1")]
        public ChecksumResponse PutRegistration([System.Xml.Serialization.XmlElementAttribute(Namespace="http://www.obrefen.com/webservices/office/cuiregistration/1")] PutRegistrationRequest PutRegistrationRequest) {
            object[] results = this.Invoke("PutRegistration", new object[] {
                        PutRegistrationRequest});
            return ((ChecksumResponse)(results[0]));
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Bare)]
        [return: System.Xml.Serialization.XmlElementAttribute("ChecksumResponse", Namespace="http://www.obrefen.com/webservices/office/cuiregistration/1")]
        public ChecksumResponse UpdateRegistration([System.Xml.Serialization.XmlElementAttribute(Namespace="http://www.obrefen.com/webservices/office/cuiregistration/1")] UpdateRegistrationRequest UpdateRegistrationRequest) {
            object[] results = this.Invoke("UpdateRegistration", new object[] {
                        UpdateRegistrationRequest});
            return ((ChecksumResponse)(results[0]));
        }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.obrefen.com/webservices/office/cuiregistration/1")]
    public class GetInterfaceVersionRequest {
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.obrefen.com/webservices/office/cuiregistration/1")]
    public class InterfaceVersion {
        
        /// <remarks/>
        public short MajorVersion;
        
        /// <remarks/>
        public short MinorVersion;
        
        /// <remarks/>
        public short Revision;
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.obrefen.com/webservices/office/cuiregistration/1")]
    public class ListRegistrationsRequest {
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.obrefen.com/webservices/office/cuiregistration/1")]
    public class ListRegistrationsResponseElement {
        
        /// <remarks/>
        public string name;
        
        /// <remarks/>
        public int checksum;
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.obrefen.com/webservices/office/cuiregistration/1")]
    public class GetRegistrationRequest {
        
        /// <remarks/>
        public string name;
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.obrefen.com/webservices/office/cuiregistration/1")]
    public class GetRegistrationResponse {
        
        /// <remarks/>
        public Registration entry;
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.obrefen.com/webservices/office/cuiregistration/1")]
    public class DeleteRegistrationRequest {
        
        /// <remarks/>
        public string name;
        
        /// <remarks/>
        public int checksum;
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.obrefen.com/webservices/office/cuiregistration/1")]
    public class PutRegistrationRequest {
        
        /// <remarks/>
        public Registration entry;
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.obrefen.com/webservices/office/cuiregistration/1")]
    public class UpdateRegistrationRequest {
        
        /// <remarks/>
        public Registration entry;
        
        /// <remarks/>
        public int checksum;
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.obrefen.com/webservices/office/cuiregistration/1")]
    public class ChecksumResponse {
        
        /// <remarks/>
        public int Checksum;
    }
    
    /// <remarks/>
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.obrefen.com/webservices/office/cuiregistration/1")]
    public class Registration {
        
        /// <remarks/>
        public string Name;
        
        /// <remarks/>
        public bool IsNative;
        
        /// <remarks/>
        public bool IsDisabled;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool IsDisabledSpecified;
        
        /// <remarks/>
        public string Url;
        
        /// <remarks/>
        public string DescriptionUrl;
        
        /// <remarks/>
        public string Description;
        
        /// <remarks/>
        public string SmallIconUrl;
        
        /// <remarks/>
        public string LargeIconUrl;
        
        /// <remarks/>
        public string ToolsIconUrl;
        
        /// <remarks/>
        public string VendorName;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("Provides")]
        public RegistrationProvides[] Provides;
    }
    
    /// <remarks/>
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.obrefen.com/webservices/office/cuiregistration/1")]
    public class RegistrationProvides {
        
        /// <remarks/>
        public ApplicationType Type;
        
        /// <remarks/>
        public bool MustProvide;
    }
}

#pragma warning restore 1591
