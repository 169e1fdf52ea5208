/*
 * Wraps a WSE SOAP client for a device's CUI registration service, giving callers list, get, put,
 * update and delete of registrations plus an interface version query. The constructor builds the
 * client once from the device address, an SSL flag and a hashed username token. Each registration
 * call wraps its arguments in a request object and calls the client; on a SoapException, it throws
 * whatever ParseSoapException builds from the fault detail.
 */
using System;
using System.Text;
using System.Web.Services.Protocols;
using System.Xml;
using Microsoft.Web.Services3;
using Microsoft.Web.Services3.Addressing;
using Microsoft.Web.Services3.Security.Tokens;
using Microsoft.Web.Services3.Design;
using System.Net;
using System.Net.NetworkInformation;

namespace Obrefen.EIPSDK.RegistrationApp
{
    public class RegistrationHelper
    {
        const string Fmt_Url = "http{1}://{0}/webservices/office/cuiregistration/1/";

        CUIRegistrationService _proxy;

        /// <summary>
        /// Sets up the actual CUIRegistrationService objecct with the needed 
        /// security mechanisms to talk to the device.
        /// </summary>
        public RegistrationHelper(string deviceAddr, string username, string password, bool useSSL)
        {
            // A failure while building the client (a malformed device address, say) reaches the
            // caller, so no half-built helper is left to fail later for another reason.
            try
            {
                _proxy = new CUIRegistrationService();
                // An address that does not form a valid URI makes the Uri constructor throw here,
                // before any credential is set.
                _proxy.Destination = new EndpointReference(new Uri(string.Format(Fmt_Url, deviceAddr, (useSSL ? "s" : ""))));

                // SendHashed puts a password digest, not the plain password, into the username
                // token.
                UsernameToken userTok = new UsernameToken(username, password, PasswordOption.SendHashed);
                Policy policy = new Policy();
                // Under this assertion the username token travels in the message and the transport
                // carries it; the token set just below is the one it uses.
                policy.Assertions.Add(new UsernameOverTransportAssertion());
                _proxy.SetPolicy(policy);
                _proxy.SetClientCredential<UsernameToken>(userTok);

                // A WebProxy with no address sends requests straight to the device instead of
                // through a system-configured proxy.
                WebProxy wp = new WebProxy();
                _proxy.Proxy = wp;
            }
            catch (Exception)
            {
                throw;
            }
        }
        public string Url
        {
            get
            {
                if (_proxy != null)
                    return _proxy.Destination.Address.Value.AbsoluteUri;
                else return "";
            }
        }

        #region Methods

        public InterfaceVersion GetInterfaceVersion()
        {
            // Unlike the registration calls, a SOAP fault here reaches the caller as the raw
            // SoapException.
            return _proxy.GetInterfaceVersion(new GetInterfaceVersionRequest());
        }

        public ListRegistrationsResponseElement[] ListRegistrations() {
            try {
                return _proxy.ListRegistrations(new ListRegistrationsRequest());
            }
            catch (SoapException soapExc) {
                // Listing has no registration name, so null is passed and any name-based message
                // shows an empty name.
                throw RegistrationHelper.ParseSoapException(soapExc, null);
            }
        }

        public GetRegistrationResponse GetRegistration(string regName) {
            GetRegistrationRequest getRegReq = new GetRegistrationRequest();
            getRegReq.name = regName;

            try {
                return _proxy.GetRegistration(getRegReq);
            }
            catch (SoapException soapExc) {
                throw RegistrationHelper.ParseSoapException(soapExc, regName);
            }
        }

        public void DeleteRegistration(string regName, int checksum) {
            DeleteRegistrationRequest delRegReq = new DeleteRegistrationRequest();
            // An InvalidChecksumException fault from the device is turned into an "Invalid
            // checksum" message by ParseSoapException.
            delRegReq.checksum = checksum;
            delRegReq.name = regName;

            try {
                _proxy.DeleteRegistration(delRegReq);
            }
            catch (SoapException soapExc) {
                throw RegistrationHelper.ParseSoapException(soapExc, regName);
            }
        }

        public int PutRegistration(Registration regEntry) {
            PutRegistrationRequest request = new PutRegistrationRequest();
            request.entry = regEntry;
            try {
                ChecksumResponse response = _proxy.PutRegistration(request);
                // Only the checksum from the reply is kept and returned.
                return response.Checksum;
            }
            catch (SoapException soapExc) {
                throw RegistrationHelper.ParseSoapException(soapExc, regEntry.Name);
            }
        }

        public int UpdateRegistration(Registration regEntry, int checksum) {
            UpdateRegistrationRequest request = new UpdateRegistrationRequest();
            request.entry = regEntry;
            request.checksum = checksum;
            
            try {
                ChecksumResponse response = _proxy.UpdateRegistration(request);
                return response.Checksum;
            }
            catch (SoapException soapExc) {
                throw RegistrationHelper.ParseSoapException(soapExc, regEntry.Name);
            }
        }
        #endregion

        /// <summary>
        /// Picks an exception by the local name of the fault detail's root element. Known names
        /// become plain Exceptions and unknown ones return the original fault; for example,
        /// RegistrationNotFoundException with regName Scan gives "Registration Scan not found."
        /// </summary>
        private static Exception ParseSoapException(SoapException soapExc, string regName) {
            try {
                if (soapExc.Detail == null || soapExc.Detail.InnerXml == null)
                    return soapExc; //can't get any more detail from the exception

                XmlDocument soapDoc;
                try {
                    soapDoc = new XmlDocument();
                    // Detail inner XML that is not a single well-formed element is wrapped in an
                    // XmlException, with the SOAP exception as its inner exception.
                    soapDoc.LoadXml(soapExc.Detail.InnerXml);
                }
                catch (Exception) {
                    return new XmlException("Unable to parse soap exception detail!", soapExc);
                }

                switch (soapDoc.DocumentElement.LocalName) {
                    case "RegistrationExistsException":
                        return new Exception(String.Format("Registration {0} exists.", regName));

                    case "RegistryFullException":
                        return new Exception(soapExc.Message);

                    case "RegistrationNotFoundException":
                        return new Exception(String.Format("Registration {0} not found.", regName));

                    case "UnsupportedArgumentException":
                        StringBuilder detailStr = new StringBuilder("Unsupported App Type(s): ");
                        foreach (XmlElement appTypeElem in soapDoc.SelectNodes("ApplicationType")) {
                            detailStr.Append(appTypeElem.InnerText + " ");
                        }
                        return new Exception(detailStr.ToString());

                    case "InvalidArgumentException":
                        return new Exception(soapExc.Message);

                    case "InvalidChecksumException":
                        try {
                            // //Checksum searches the whole detail; a missing node or non-numeric
                            // text throws, and the catch below gives the unparsed message instead.
                            string checkStr = soapDoc.SelectSingleNode("//Checksum").InnerText;
                            int check = Int32.Parse(checkStr);
                            return new Exception("Invalid checksum: " + check);
                        }
                        catch (Exception) {
                            return new Exception("Invalid checksum (unable to parse).");
                        }

                    case "FailedAuthentication":
                        return new Exception(soapExc.Message);

                    case "InvalidStateException":
                        return new Exception(soapExc.Message);

                    default:
                        // Fault names not listed above pass through as the original SoapException.
                        return soapExc;
                }
            }
            catch (Exception) {
                return null;
            }
        }
    }

}
