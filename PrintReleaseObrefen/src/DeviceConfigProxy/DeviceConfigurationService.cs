/*
 * Client-side SOAP proxy for a device configuration web service, built on SoapHttpClientProtocol,
 * together with the XML-serializable message types it exchanges. Each of the two operations is
 * offered as a blocking call and as a Begin/End pair. All three forms name the same operation
 * string and hand a one-element object array to the base class, which sends it as document/literal
 * bare XML, so the request object itself becomes the SOAP body element. The request classes have
 * no members and serialize to empty elements. Replies carry either a version triple of shorts or
 * one information string.
 */
#pragma warning disable 1591

namespace DeviceConfigProxy {
    using System;
    using System.Web.Services;
    using System.Diagnostics;
    using System.Web.Services.Protocols;
    using System.Xml.Serialization;
    using System.ComponentModel;
    
    
    /// <remarks/>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="DeviceConfigurationBinding", Namespace="http://www.obrefen.com/webservices/office/device_configuration/1")]
    public class DeviceConfigurationService : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        /// <remarks/>
        public DeviceConfigurationService() {
            // The default endpoint is the local machine; to reach a device, a caller must assign
            // Url after construction and before any call.
            this.Url = "http://localhost/webservices/office/device_configuration/1";
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Bare)]
        [return: System.Xml.Serialization.XmlElementAttribute("InterfaceVersion", Namespace="http://www.obrefen.com/webservices/office/device_configuration/1")]
        public InterfaceVersion GetInterfaceVersion([System.Xml.Serialization.XmlElementAttribute(Namespace="http://www.obrefen.com/webservices/office/device_configuration/1")] GetInterfaceVersionRequest GetInterfaceVersionRequest) {
            // Invoke serializes the argument array into the SOAP body and sends it synchronously;
            // a SOAP fault or transport error is thrown rather than returned.
            object[] results = this.Invoke("GetInterfaceVersion", new object[] {
                        GetInterfaceVersionRequest});
            // The deserialized return value of the operation sits at index 0 of the result array.
            return ((InterfaceVersion)(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginGetInterfaceVersion(GetInterfaceVersionRequest GetInterfaceVersionRequest, System.AsyncCallback callback, object asyncState) {
            // Starts the same operation without blocking; the returned IAsyncResult must be passed
            // to EndGetInterfaceVersion, which waits for the reply.
            return this.BeginInvoke("GetInterfaceVersion", new object[] {
                        GetInterfaceVersionRequest}, callback, asyncState);
        }
        
        /// <remarks/>
        public InterfaceVersion EndGetInterfaceVersion(System.IAsyncResult asyncResult) {
            // EndInvoke completes the call started by BeginGetInterfaceVersion and throws any
            // fault raised during it.
            object[] results = this.EndInvoke(asyncResult);
            return ((InterfaceVersion)(results[0]));
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Bare)]
        [return: System.Xml.Serialization.XmlElementAttribute("DeviceInformationResponse", Namespace="http://www.obrefen.com/webservices/office/device_configuration/1")]
        public DeviceInformationResponse GetDeviceInformation([System.Xml.Serialization.XmlElementAttribute(Namespace="http://www.obrefen.com/webservices/office/device_configuration/1")] GetDeviceInformationRequest GetDeviceInformationRequest) {
            // Same request pattern as GetInterfaceVersion, but the reply's only payload is the
            // Information string.
            object[] results = this.Invoke("GetDeviceInformation", new object[] {
                        GetDeviceInformationRequest});
            return ((DeviceInformationResponse)(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginGetDeviceInformation(GetDeviceInformationRequest GetDeviceInformationRequest, System.AsyncCallback callback, object asyncState) {
            // Pair each IAsyncResult returned here with EndGetDeviceInformation, whose cast
            // expects a DeviceInformationResponse.
            return this.BeginInvoke("GetDeviceInformation", new object[] {
                        GetDeviceInformationRequest}, callback, asyncState);
        }
        
        /// <remarks/>
        public DeviceInformationResponse EndGetDeviceInformation(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((DeviceInformationResponse)(results[0]));
        }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.obrefen.com/webservices/office/device_configuration/1")]
    public class GetInterfaceVersionRequest {
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.obrefen.com/webservices/office/device_configuration/1")]
    public class DeviceInformationResponse {
        
        /// <remarks/>
        public string Information;
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.obrefen.com/webservices/office/device_configuration/1")]
    public class GetDeviceInformationRequest {
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.obrefen.com/webservices/office/device_configuration/1")]
    public class InterfaceVersion {
        
        /// <remarks/>
        public short MajorVersion;
        
        /// <remarks/>
        public short MinorVersion;
        
        /// <remarks/>
        public short Revision;
    }
}

#pragma warning restore 1591
