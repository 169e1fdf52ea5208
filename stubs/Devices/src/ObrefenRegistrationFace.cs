// The registration service of a simulated Obrefen device (stand-in for the device's own
// cuiregistration service, http://<address>/webservices/office/cuiregistration/1/): the extensible
// service registrations the device keeps, which the Obrefen app's Install pages list, read, add, update and
// delete through the Obrefen app's RegistrationHelper. Every request must carry a WS-Security UsernameToken
// (OASIS UsernameToken Profile 1.0) for the device's admin account: user "admin", password
// Settings["AdminPassword"], sent as a digest (Base64(SHA1(nonce + created + password))) or as text.
// Each registration has a checksum of its content; an update or delete must give the current one.
// Registrations last as long as the device program runs. The service answers over HTTPS as well,
// on the device's TLS port (ObrefenFace).
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Xml;

namespace Devices
{
    public static class ObrefenRegistrationFace
    {
        private const string Soap = "http://schemas.xmlsoap.org/soap/envelope/";
        private const string Registration = "http://www.obrefen.com/webservices/office/cuiregistration/1";
        private const string Wsse = "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-secext-1.0.xsd";
        private const string Wsu = "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-utility-1.0.xsd";
        private const string AdminUser = "admin";

        // the registrations of each device, by its address: the entry element of each, by name
        private static readonly Dictionary<string, SortedDictionary<string, string>> Kept = new Dictionary<string, SortedDictionary<string, string>>();

        public static void Start(Device device)
        {
            lock (Kept)
            {
                Kept[device.Address] = new SortedDictionary<string, string>(StringComparer.Ordinal);
            }
            HttpListener http = new HttpListener();
            http.Prefixes.Add("http://" + device.Address + ":80/webservices/office/cuiregistration/1/");
            http.Start();
            new Thread(() =>
            {
                while (true)
                {
                    HttpListenerContext context = http.GetContext();
                    string reply;
                    using (StreamReader reader = new StreamReader(context.Request.InputStream))
                    {
                        reply = Answer(device, reader.ReadToEnd());
                    }
                    byte[] body = Encoding.UTF8.GetBytes(reply);
                    context.Response.StatusCode = reply.Contains(":Fault>") ? 500 : 200;
                    context.Response.ContentType = "text/xml; charset=utf-8";
                    context.Response.ContentLength64 = body.Length;
                    context.Response.OutputStream.Write(body, 0, body.Length);
                    context.Response.Close();
                }
            }) { IsBackground = true }.Start();
        }

        /// <summary>
        /// Answers a request to the device's registration service, over HTTP or HTTPS.
        /// </summary>
        public static string Answer(Device device, string request)
        {
            SortedDictionary<string, string> registrations;
            lock (Kept)
            {
                registrations = Kept[device.Address];
            }
            lock (registrations)
            {
                return Answer(device, registrations, request);
            }
        }

        /// <summary>
        /// Answers a SOAP request by the element in its body, once its UsernameToken is the admin's.
        /// </summary>
        private static string Answer(Device device, SortedDictionary<string, string> registrations, string request)
        {
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            XmlNamespaceManager ns = new XmlNamespaceManager(doc.NameTable);
            ns.AddNamespace("s", Soap);
            ns.AddNamespace("r", Registration);
            ns.AddNamespace("wsse", Wsse);
            ns.AddNamespace("wsu", Wsu);
            XmlElement call;
            try
            {
                doc.LoadXml(request);
                call = (XmlElement)doc.SelectSingleNode("/s:Envelope/s:Body/*", ns);
            }
            catch (XmlException e)
            {
                return Fault("soap:Client", e.Message, "InvalidArgumentException", "");
            }
            if (call == null)
            {
                return Fault("soap:Client", "No request", "InvalidArgumentException", "");
            }
            if (!Authenticated(device, (XmlElement)doc.SelectSingleNode("/s:Envelope/s:Header/wsse:Security/wsse:UsernameToken", ns), ns))
            {
                return Fault("wsse:FailedAuthentication", "The security token could not be authenticated or authorized", "FailedAuthentication", "");
            }
            string name = Text(call, "r:name", ns);
            XmlElement entry = (XmlElement)call.SelectSingleNode("r:entry", ns);
            string current;
            switch (call.LocalName)
            {
                case "GetInterfaceVersionRequest":
                    return Envelope("<InterfaceVersion xmlns=\"" + Registration + "\"><MajorVersion>1</MajorVersion><MinorVersion>0</MinorVersion><Revision>0</Revision></InterfaceVersion>");
                case "ListRegistrationsRequest":
                    StringBuilder list = new StringBuilder("<ListRegistrationsResponse xmlns=\"" + Registration + "\">");
                    foreach (KeyValuePair<string, string> registration in registrations)
                    {
                        list.Append("<element><name>" + Escape(registration.Key) + "</name><checksum>" + Checksum(registration.Value) + "</checksum></element>");
                    }
                    return Envelope(list.Append("</ListRegistrationsResponse>").ToString());
                case "GetRegistrationRequest":
                    if (!registrations.TryGetValue(name, out current))
                    {
                        return Fault("soap:Client", "Registration " + name + " not found", "RegistrationNotFoundException", "");
                    }
                    return Envelope("<GetRegistrationResponse xmlns=\"" + Registration + "\">" + current + "</GetRegistrationResponse>");
                case "PutRegistrationRequest":
                case "UpdateRegistrationRequest":
                    name = entry == null ? "" : Text(entry, "r:Name", ns).Trim();
                    if (name == "" || Text(entry, "r:Url", ns).Trim() == "")
                    {
                        return Fault("soap:Client", "A registration needs a name and a URL", "InvalidArgumentException", "");
                    }
                    bool exists = registrations.TryGetValue(name, out current);
                    if (call.LocalName == "PutRegistrationRequest" && exists)
                    {
                        return Fault("soap:Client", "Registration " + name + " exists", "RegistrationExistsException", "");
                    }
                    if (call.LocalName == "UpdateRegistrationRequest")
                    {
                        string fault = Check(registrations, name, Text(call, "r:checksum", ns));
                        if (fault != null)
                        {
                            return fault;
                        }
                    }
                    registrations[name] = entry.OuterXml;
                    return Envelope("<ChecksumResponse xmlns=\"" + Registration + "\"><Checksum>" + Checksum(entry.OuterXml) + "</Checksum></ChecksumResponse>");
                case "DeleteRegistrationRequest":
                    string refused = Check(registrations, name, Text(call, "r:checksum", ns));
                    if (refused != null)
                    {
                        return refused;
                    }
                    registrations.Remove(name);
                    return Envelope("");
                default:
                    return Fault("soap:Client", "Unknown request " + call.LocalName, "InvalidArgumentException", "");
            }
        }

        /// <summary>
        /// The fault that stops a change of the registration, or null when it exists and the
        /// checksum given is its current one.
        /// </summary>
        private static string Check(SortedDictionary<string, string> registrations, string name, string checksum)
        {
            string current;
            if (!registrations.TryGetValue(name, out current))
            {
                return Fault("soap:Client", "Registration " + name + " not found", "RegistrationNotFoundException", "");
            }
            if (checksum != Checksum(current).ToString())
            {
                return Fault("soap:Client", "The checksum does not match the registration's", "InvalidChecksumException", "<Checksum>" + Checksum(current) + "</Checksum>");
            }
            return null;
        }

        /// <summary>
        /// True when the token names the admin account and carries its password, as a digest of
        /// nonce, creation time and password, or as text.
        /// </summary>
        private static bool Authenticated(Device device, XmlElement token, XmlNamespaceManager ns)
        {
            if (token == null || Text(token, "wsse:Username", ns) != AdminUser)
            {
                return false;
            }
            string password;
            lock (device.Lock)
            {
                device.Settings.TryGetValue("AdminPassword", out password);
            }
            XmlElement given = (XmlElement)token.SelectSingleNode("wsse:Password", ns);
            if (password == null || given == null)
            {
                return false;
            }
            if (!given.GetAttribute("Type").EndsWith("#PasswordDigest"))
            {
                return given.InnerText == password;
            }
            try
            {
                byte[] nonce = Convert.FromBase64String(Text(token, "wsse:Nonce", ns));
                byte[] tail = Encoding.UTF8.GetBytes(Text(token, "wsu:Created", ns) + password);
                byte[] all = new byte[nonce.Length + tail.Length];
                nonce.CopyTo(all, 0);
                tail.CopyTo(all, nonce.Length);
                using (SHA1 sha1 = SHA1.Create())
                {
                    return Convert.ToBase64String(sha1.ComputeHash(all)) == given.InnerText.Trim();
                }
            }
            catch (FormatException)
            {
                return false;
            }
        }

        /// <summary>
        /// A registration's checksum: the first four bytes of the SHA-1 of its entry, as a
        /// positive number.
        /// </summary>
        private static int Checksum(string entry)
        {
            using (SHA1 sha1 = SHA1.Create())
            {
                return BitConverter.ToInt32(sha1.ComputeHash(Encoding.UTF8.GetBytes(entry)), 0) & int.MaxValue;
            }
        }

        private static string Envelope(string body)
        {
            return "<?xml version=\"1.0\" encoding=\"utf-8\"?><soap:Envelope xmlns:soap=\"" + Soap + "\" xmlns:wsse=\"" + Wsse + "\"><soap:Body>" + body + "</soap:Body></soap:Envelope>";
        }

        /// <summary>
        /// A SOAP fault whose detail is the named exception element; its own elements are unqualified.
        /// </summary>
        private static string Fault(string code, string message, string exception, string detail)
        {
            return Envelope("<soap:Fault><faultcode>" + code + "</faultcode><faultstring>" + Escape(message) + "</faultstring><detail><r:" + exception
                + " xmlns:r=\"" + Registration + "\">" + detail + "</r:" + exception + "></detail></soap:Fault>");
        }

        private static string Escape(string text)
        {
            return System.Security.SecurityElement.Escape(text ?? "");
        }

        private static string Text(XmlElement element, string path, XmlNamespaceManager ns)
        {
            XmlNode node = element.SelectSingleNode(path, ns);
            return node == null ? "" : node.InnerText;
        }
    }
}
