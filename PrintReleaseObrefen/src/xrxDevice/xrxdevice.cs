using System;
using System.Diagnostics;
using System.Xml.Serialization;
using System.Web.Services;
using System.Web.Services.Protocols;
using System.Net.Security;
using System.Net;
using System.Security.Cryptography.X509Certificates;

namespace xrxDevice
{
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.42")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
        [System.Web.Services.WebServiceBindingAttribute(Name="SmartAuthDevice", Namespace="http://www.obrefen.com/webservices/office/smart_auth/1")]
    public class SmartAuthDeviceService : System.Web.Services.Protocols.SoapHttpClientProtocol {
        private static System.Net.Security.RemoteCertificateValidationCallback remoteCertificateValidationCallback;
        /// <remarks/>
        public SmartAuthDeviceService() {
            this.Url = "http://localhost/webservices/office/smart_auth/1";
            System.Net.Security.RemoteCertificateValidationCallback t = System.Net.ServicePointManager.ServerCertificateValidationCallback;
            if ((remoteCertificateValidationCallback == null)) {
                remoteCertificateValidationCallback = new System.Net.Security.RemoteCertificateValidationCallback(CheckValidationResult);
            }
            // taken out before it is added, so the callback is in the global list once however many clients are made
            System.Net.ServicePointManager.ServerCertificateValidationCallback = ((System.Net.Security.RemoteCertificateValidationCallback)(System.Delegate.Combine(System.Delegate.Remove(t, remoteCertificateValidationCallback), remoteCertificateValidationCallback)));
        }

        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Bare)]
        [return: System.Xml.Serialization.XmlElementAttribute("VoidResponse", Namespace="http://www.obrefen.com/webservices/office/smart_auth/1")]
        public VoidResponse InitiateLogin([System.Xml.Serialization.XmlElementAttribute(Namespace="http://www.obrefen.com/webservices/office/smart_auth/1")] InitiateLoginRequest InitiateLoginRequest) {
            object[] results = this.Invoke("InitiateLogin", new object[] {
                        InitiateLoginRequest});
            return ((VoidResponse)(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginInitiateLogin(InitiateLoginRequest InitiateLoginRequest, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("InitiateLogin", new object[] {
                        InitiateLoginRequest}, callback, asyncState);
        }
        
        /// <remarks/>
        public VoidResponse EndInitiateLogin(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((VoidResponse)(results[0]));
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Bare)]
        [return: System.Xml.Serialization.XmlElementAttribute("VoidResponse", Namespace="http://www.obrefen.com/webservices/office/smart_auth/1")]
        public VoidResponse ForceLogout([System.Xml.Serialization.XmlElementAttribute(Namespace="http://www.obrefen.com/webservices/office/smart_auth/1")] ForceLogoutRequest ForceLogoutRequest) {
            object[] results = this.Invoke("ForceLogout", new object[] {
                        ForceLogoutRequest});
            return ((VoidResponse)(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginForceLogout(ForceLogoutRequest ForceLogoutRequest, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("ForceLogout", new object[] {
                        ForceLogoutRequest}, callback, asyncState);
        }
        
        /// <remarks/>
        public VoidResponse EndForceLogout(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((VoidResponse)(results[0]));
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Bare)]
        [return: System.Xml.Serialization.XmlElementAttribute("InterfaceVersion", Namespace="http://www.obrefen.com/webservices/office/smart_auth/1")]
        public InterfaceVersion GetInterfaceVersion([System.Xml.Serialization.XmlElementAttribute(Namespace="http://www.obrefen.com/webservices/office/smart_auth/1")] GetInterfaceVersionRequest GetInterfaceVersionRequest) {
            object[] results = this.Invoke("GetInterfaceVersion", new object[] {
                        GetInterfaceVersionRequest});
            return ((InterfaceVersion)(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginGetInterfaceVersion(GetInterfaceVersionRequest GetInterfaceVersionRequest, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("GetInterfaceVersion", new object[] {
                        GetInterfaceVersionRequest}, callback, asyncState);
        }
        
        /// <remarks/>
        public InterfaceVersion EndGetInterfaceVersion(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((InterfaceVersion)(results[0]));
        }
        
        private static bool CheckValidationResult(object sender, System.Security.Cryptography.X509Certificates.X509Certificate certificate, System.Security.Cryptography.X509Certificates.X509Chain chain, System.Net.Security.SslPolicyErrors sslPolicyErrors)
        {
            return sslPolicyErrors == System.Net.Security.SslPolicyErrors.None;
        }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.obrefen.com/webservices/office/smart_auth/1")]
    public class InitiateLoginRequest {
        public string SessionID;
    }

    /// <remarks/>
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.obrefen.com/webservices/office/smart_auth/1")]
    public class InterfaceVersion {
        public short MajorVersion;
        public short MinorVersion;
        public short Revision;
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.obrefen.com/webservices/office/smart_auth/1")]
    public class GetInterfaceVersionRequest {
    }

    /// <remarks/>
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.obrefen.com/webservices/office/smart_auth/1")]
    public class ForceLogoutRequest {
        public string SessionID;
        public bool AllowCurrentJobToComplete;

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool AllowCurrentJobToCompleteSpecified;
        public string MessageToUser;
        public string ResidualText;
        public string LoggedReason;
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.obrefen.com/webservices/office/smart_auth/1")]
    public class VoidResponse {
    }
}
