using System;
using System.Web.Services;
using System.Web.Services.Protocols;
using System.Xml.Serialization;

namespace ValdaRex.MFPWebService {
    /// <remarks>
    /// The device's own web service (its address comes with Hello, in mfp-web-services). Only the
    /// calls the app makes: Subscribe and GetTotalCounters.
    /// </remarks>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.1")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="MFPCoreWSSoap", Namespace="urn:schemas-sc-jp:mfp:osa-1-1")]
    public partial class MFPCoreWS : System.Web.Services.Protocols.SoapHttpClientProtocol {

        /// <remarks/>
        public MFPCoreWS() {
        }

        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("urn:schemas-sc-jp:mfp:osa-1-1/Subscribe", RequestNamespace="urn:schemas-sc-jp:mfp:osa-1-1", ResponseNamespace="urn:schemas-sc-jp:mfp:osa-1-1", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public void Subscribe([System.Xml.Serialization.XmlElementAttribute("job-id", IsNullable=true)] OSA_JOB_ID_TYPE jobid, [System.Xml.Serialization.XmlElementAttribute("event-id")] E_EVENT_ID_TYPE eventid, [System.Xml.Serialization.XmlElementAttribute("access-point")] ACCESS_POINT_TYPE accesspoint, [System.Xml.Serialization.XmlElementAttribute("response-required")] bool responserequired, [System.Xml.Serialization.XmlAttributeAttribute()] ref string generic) {
            object[] results = this.Invoke("Subscribe", new object[] {
                        jobid,
                        eventid,
                        accesspoint,
                        responserequired,
                        generic});
            generic = ((string)(results[0]));
        }

        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("urn:schemas-sc-jp:mfp:osa-1-1/GetTotalCounters", RequestNamespace="urn:schemas-sc-jp:mfp:osa-1-1", ResponseNamespace="urn:schemas-sc-jp:mfp:osa-1-1", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlArrayAttribute("counters")]
        [return: System.Xml.Serialization.XmlArrayItemAttribute("counter", IsNullable=false)]
        public COUNTER_TYPE[] GetTotalCounters([System.Xml.Serialization.XmlAttributeAttribute()] ref string generic) {
            object[] results = this.Invoke("GetTotalCounters", new object[] {
                        generic});
            generic = ((string)(results[1]));
            return ((COUNTER_TYPE[])(results[0]));
        }
    }
}
