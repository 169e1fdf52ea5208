// Stand-in for WSE 3.0's client protocol (Microsoft.Web.Services3.dll, Microsoft Web Services
// Enhancements 3.0), with the addressing, policy and token members the Obrefen app's RegistrationHelper calls.
// A proxy derived from WebServicesClientProtocol sends its SOAP requests to Destination; when its
// policy holds a UsernameOverTransportAssertion, each request carries a WS-Security header
// (OASIS WSS 1.0) with the client's UsernameToken, the password sent as a digest:
// Base64(SHA1(nonce + created + password)).
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Web.Services.Protocols;
using System.Xml;
using Microsoft.Web.Services3.Addressing;
using Microsoft.Web.Services3.Design;
using Microsoft.Web.Services3.Security.Tokens;

namespace Microsoft.Web.Services3
{
    public class WebServicesClientProtocol : SoapHttpClientProtocol
    {
        private EndpointReference destination;
        private Policy policy;
        private UsernameToken credential;

        /// <summary>
        /// Where requests go; setting it sets Url.
        /// </summary>
        public EndpointReference Destination
        {
            get { return destination; }
            set
            {
                destination = value;
                Url = value.Address.Value.AbsoluteUri;
            }
        }

        public void SetPolicy(Policy policy)
        {
            this.policy = policy;
        }

        public void SetClientCredential<TSecurityToken>(TSecurityToken token) where TSecurityToken : UsernameToken
        {
            credential = token;
        }

        protected override XmlWriter GetWriterForMessage(SoapClientMessage message, int bufferSize)
        {
            // Only UsernameOverTransportAssertion has any effect here; WSE 3.0 also acts on its
            // other security assertions, which this stub ignores.
            if (policy == null || credential == null || !policy.Assertions.Exists(a => a is UsernameOverTransportAssertion))
            {
                return base.GetWriterForMessage(message, bufferSize);
            }
            return new SecurityWriter(new StreamWriter(message.Stream, RequestEncoding ?? new UTF8Encoding(false), Math.Max(bufferSize, 512)), credential);
        }

        /// <summary>
        /// Writes the envelope as the base protocol does, with the Security header put in before the
        /// Body.
        /// </summary>
        private class SecurityWriter : XmlTextWriter
        {
            private const string Wsse = "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-secext-1.0.xsd";
            private const string Wsu = "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-utility-1.0.xsd";
            private const string Profile = "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-username-token-profile-1.0";
            private readonly UsernameToken token;
            private bool written;

            public SecurityWriter(TextWriter writer, UsernameToken token) : base(writer)
            {
                this.token = token;
            }

            public override void WriteStartElement(string prefix, string localName, string ns)
            {
                if (!written && localName == "Body")
                {
                    written = true;
                    byte[] nonce = new byte[16];
                    using (RandomNumberGenerator random = RandomNumberGenerator.Create())
                    {
                        random.GetBytes(nonce);
                    }
                    // Unlike WSE 3.0, this stub writes no Timestamp element and no WS-Addressing
                    // headers; it writes only the UsernameToken.
                    string created = DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ssZ");
                    byte[] tail = Encoding.UTF8.GetBytes(created + token.Password);
                    byte[] digest;
                    using (SHA1 sha1 = SHA1.Create())
                    {
                        byte[] all = new byte[nonce.Length + tail.Length];
                        nonce.CopyTo(all, 0);
                        tail.CopyTo(all, nonce.Length);
                        digest = sha1.ComputeHash(all);
                    }
                    base.WriteStartElement(prefix, "Header", ns);
                    base.WriteStartElement("wsse", "Security", Wsse);
                    WriteAttributeString(prefix, "mustUnderstand", ns, "1");
                    base.WriteStartElement("wsse", "UsernameToken", Wsse);
                    WriteAttributeString("wsu", "Id", Wsu, "SecurityToken-" + Guid.NewGuid());
                    WriteElementString("wsse", "Username", Wsse, token.Username);
                    base.WriteStartElement("wsse", "Password", Wsse);
                    WriteAttributeString("Type", Profile + "#PasswordDigest");
                    WriteString(Convert.ToBase64String(digest));
                    WriteEndElement();
                    base.WriteStartElement("wsse", "Nonce", Wsse);
                    WriteAttributeString("EncodingType", "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-soap-message-security-1.0#Base64Binary");
                    WriteString(Convert.ToBase64String(nonce));
                    WriteEndElement();
                    WriteElementString("wsu", "Created", Wsu, created);
                    WriteEndElement();
                    WriteEndElement();
                    WriteEndElement();
                }
                base.WriteStartElement(prefix, localName, ns);
            }
        }
    }
}

namespace Microsoft.Web.Services3.Addressing
{
    public class Address
    {
        public readonly Uri Value;

        public Address(Uri value)
        {
            Value = value;
        }
    }

    public class EndpointReference
    {
        public readonly Address Address;

        public EndpointReference(Uri address)
        {
            Address = new Address(address);
        }
    }
}

namespace Microsoft.Web.Services3.Design
{
    public class PolicyAssertion
    {
    }

    /// <summary>
    /// The client sends its UsernameToken in the Security header; the transport keeps it secret.
    /// </summary>
    public class UsernameOverTransportAssertion : PolicyAssertion
    {
    }

    public class Policy
    {
        public readonly List<PolicyAssertion> Assertions = new List<PolicyAssertion>();
    }
}

namespace Microsoft.Web.Services3.Security.Tokens
{
    public enum PasswordOption
    {
        /// <summary>
        /// Only SendHashed exists here, while WSE 3.0 also has SendNone and SendPlainText; the
        /// option is stored, and the password is always sent as a digest.
        /// </summary>
        SendHashed,
    }

    public class UsernameToken
    {
        public readonly string Username;
        public readonly string Password;
        public readonly PasswordOption PasswordOption;

        public UsernameToken(string username, string password, PasswordOption passwordOption)
        {
            Username = username;
            Password = password;
            PasswordOption = passwordOption;
        }
    }
}
