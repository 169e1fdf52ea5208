// The Obrefen web services of a simulated device (stand-in for the device's own services):
//   - device_configuration (http://<address>/webservices/office/device_configuration/1):
//     GetDeviceInformation answers the device-information document (name, MAC, serial, model);
//   - smart_auth (https://<address>:443/webservices/office/smart_auth/1): InitiateLogin opens a
//     session: the device asks the external authentication server it was given over SNMP
//     (Settings: address "<ip>.<port>" or name, and path) ValidateAndContinue, from its own address,
//     and is unlocked when the answer is AccessAllowed; ForceLogout ends the session, locks the
//     device and tells the server CloseSession;
//   - on the same HTTPS port, the registration service (ObrefenRegistrationFace) under
//     /webservices/office/cuiregistration/1/.
// The TLS certificate is made at start with openssl (self-signed, for the device's address) and
// kept as <folder>/smart_auth.pem and .pfx; a client trusts the device by adding the .pem to its
// trust store. What the device does is written to <folder>/smart_auth.log, one line a step, and
// <folder>/smart_auth.user holds the user while the device is unlocked.
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Xml;

namespace Devices
{
    public static class ObrefenFace
    {
        private const string Soap = "http://schemas.xmlsoap.org/soap/envelope/";
        private const string SmartAuth = "http://www.obrefen.com/webservices/office/smart_auth/1";
        private const string DeviceConfiguration = "http://www.obrefen.com/webservices/office/device_configuration/1";
        private const string DeviceInformation = "http://schemas.obrefen.com/office/cui/deviceinformation/1";
        private const string AuthEnabled = ".1.3.6.1.4.1.253.8.74.6.2.1.9.6.101.136.1";
        private const string AuthEnabledLegacy = ".1.3.6.1.4.1.253.8.74.6.2.1.7.6.157.120.300";
        private const string ServerName = ".1.3.6.1.4.1.253.8.74.6.2.1.9.6.157.113.300";
        private const string ServerAddress = ".1.3.6.1.4.1.253.8.74.6.2.1.9.6.157.114.300";
        private const string ServerPath = ".1.3.6.1.4.1.253.8.74.6.2.1.9.6.157.118.300";

        public static void Start(Device device)
        {
            HttpListener http = new HttpListener();
            http.Prefixes.Add("http://" + device.Address + ":80/webservices/office/device_configuration/1/");
            http.Start();
            Background(() =>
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
            });

            X509Certificate2 certificate = Certificate(device);
            TcpListener https = new TcpListener(IPAddress.Parse(device.Address), 443);
            https.Start();
            Background(() =>
            {
                while (true)
                {
                    TcpClient client = https.AcceptTcpClient();
                    Background(() => Serve(device, certificate, client));
                }
            });
        }

        /// <summary>
        /// One HTTPS request: the SOAP call in, its answer out, then the connection is closed.
        /// </summary>
        private static void Serve(Device device, X509Certificate2 certificate, TcpClient client)
        {
            try
            {
                using (client)
                using (SslStream stream = new SslStream(client.GetStream()))
                {
                    stream.AuthenticateAsServer(certificate, false, SslProtocols.Tls12, false);
                    int length = 0;
                    string line, target = ReadLine(stream);
                    while ((line = ReadLine(stream)) != "")
                    {
                        if (line.StartsWith("Content-Length:", StringComparison.OrdinalIgnoreCase))
                        {
                            length = int.Parse(line.Substring(15).Trim());
                        }
                        if (line.StartsWith("Expect:", StringComparison.OrdinalIgnoreCase) && line.Contains("100-continue"))
                        {
                            Write(stream, "HTTP/1.1 100 Continue\r\n\r\n");
                        }
                    }
                    byte[] body = new byte[length];
                    for (int read = 0; read < length; )
                    {
                        int n = stream.Read(body, read, length - read);
                        if (n <= 0) break;
                        read += n;
                    }
                    string reply = target.Contains(" /webservices/office/cuiregistration/1/") ? ObrefenRegistrationFace.Answer(device, Encoding.UTF8.GetString(body))
                        : Answer(device, Encoding.UTF8.GetString(body));
                    byte[] bytes = Encoding.UTF8.GetBytes(reply);
                    Write(stream, (reply.Contains(":Fault>") ? "HTTP/1.1 500 Internal Server Error" : "HTTP/1.1 200 OK")
                        + "\r\nContent-Type: text/xml; charset=utf-8\r\nContent-Length: " + bytes.Length + "\r\nConnection: close\r\n\r\n");
                    stream.Write(bytes, 0, bytes.Length);
                    stream.Flush();
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("Obrefen " + device.Address + ": " + e.Message);
            }
        }

        /// <summary>
        /// Answers a SOAP request by the element in its body.
        /// </summary>
        private static string Answer(Device device, string request)
        {
            XmlElement call;
            try
            {
                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;
                doc.LoadXml(request);
                XmlNamespaceManager ns = new XmlNamespaceManager(doc.NameTable);
                ns.AddNamespace("s", Soap);
                call = (XmlElement)doc.SelectSingleNode("/s:Envelope/s:Body/*", ns);
            }
            catch (XmlException e)
            {
                return Fault(e.Message);
            }
            if (call == null)
            {
                return Fault("No request");
            }
            string sessionID = Text(call, "SessionID", SmartAuth);
            switch (call.LocalName)
            {
                case "GetDeviceInformationRequest":
                    XmlDocument info = new XmlDocument();
                    XmlElement root = (XmlElement)info.AppendChild(info.CreateElement("DeviceInformation", DeviceInformation));
                    XmlElement dev = (XmlElement)root.AppendChild(info.CreateElement("device", DeviceInformation));
                    dev.AppendChild(info.CreateElement("name", DeviceInformation)).InnerText = "Obrefen " + device.Address;
                    dev.AppendChild(info.CreateElement("mac", DeviceInformation)).InnerText = device.MacAddress;
                    dev.AppendChild(info.CreateElement("serial", DeviceInformation)).InnerText = device.MacAddress.Replace(":", "");
                    dev.AppendChild(info.CreateElement("model", DeviceInformation)).InnerText = device.Description;
                    return Envelope("<DeviceInformationResponse xmlns=\"" + DeviceConfiguration + "\"><Information>"
                        + SecurityElement(info.OuterXml) + "</Information></DeviceInformationResponse>");
                case "InitiateLoginRequest":
                    Log(device, "InitiateLogin " + sessionID);
                    Background(() => Login(device, sessionID));
                    return Envelope("<VoidResponse xmlns=\"" + SmartAuth + "\" />");
                case "ForceLogoutRequest":
                    Log(device, "ForceLogout " + sessionID + ": " + Text(call, "MessageToUser", SmartAuth));
                    File.Delete(Path.Combine(device.Folder, "smart_auth.user"));
                    Background(() => Call(device, "<CloseSessionRequest xmlns=\"" + SmartAuth + "\"><SessionID>" + SecurityElement(sessionID)
                        + "</SessionID><Reason>xeOther</Reason></CloseSessionRequest>"));
                    return Envelope("<VoidResponse xmlns=\"" + SmartAuth + "\" />");
                default:
                    return Fault("Unknown request " + call.LocalName);
            }
        }

        /// <summary>
        /// The session the server opened: the device asks the authentication server to validate it
        /// and unlocks when it is let in. Nobody stands at this panel, so a prompt ends the try.
        /// </summary>
        private static void Login(Device device, string sessionID)
        {
            XmlElement reply = Call(device, "<ValidateAndContinueRequest xmlns=\"" + SmartAuth + "\"><SessionID>" + SecurityElement(sessionID)
                + "</SessionID><LastFieldID></LastFieldID><LastFieldValue></LastFieldValue></ValidateAndContinueRequest>");
            if (reply == null)
            {
                return;
            }
            string user = Text(reply, "NetworkUserName", SmartAuth);
            if (reply.GetElementsByTagName("AccessAllowed", SmartAuth).Count > 0)
            {
                File.WriteAllText(Path.Combine(device.Folder, "smart_auth.user"), user);
                Log(device, "AccessAllowed " + user);
            }
            else
            {
                Log(device, "Prompt " + Text(reply, "FieldID", SmartAuth));
            }
        }

        /// <summary>
        /// Posts a smart_auth request to the authentication server set over SNMP, from the device's
        /// address; the element in the answer's body, or null when the device is not locked or the
        /// call fails.
        /// </summary>
        private static XmlElement Call(Device device, string body)
        {
            string enabled, legacy, name, address, path;
            lock (device.Lock)
            {
                device.Settings.TryGetValue(AuthEnabled, out enabled);
                device.Settings.TryGetValue(AuthEnabledLegacy, out legacy);
                device.Settings.TryGetValue(ServerName, out name);
                device.Settings.TryGetValue(ServerAddress, out address);
                device.Settings.TryGetValue(ServerPath, out path);
            }
            if (enabled != "secure" && legacy != "1")
            {
                Log(device, "Not locked, no authentication server");
                return null;
            }
            // the address is "<ip>.<port>"; 0.0.0.0 stands for the server name
            int dot = (address ?? "").LastIndexOf('.');
            string host = dot > 0 ? address.Substring(0, dot) : address;
            string port = dot > 0 ? address.Substring(dot + 1) : "80";
            if (String.IsNullOrEmpty(host) || host == "0.0.0.0")
            {
                host = name;
            }
            try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create("http://" + host + ":" + port + path);
                request.ServicePoint.BindIPEndPointDelegate = (point, remote, retries) => new IPEndPoint(IPAddress.Parse(device.Address), 0);
                request.Method = "POST";
                request.ContentType = "text/xml; charset=utf-8";
                request.Headers.Add("SOAPAction", "\"\"");
                byte[] bytes = Encoding.UTF8.GetBytes(Envelope(body));
                using (Stream stream = request.GetRequestStream())
                {
                    stream.Write(bytes, 0, bytes.Length);
                }
                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;
                using (WebResponse response = request.GetResponse())
                {
                    doc.Load(response.GetResponseStream());
                }
                XmlNamespaceManager ns = new XmlNamespaceManager(doc.NameTable);
                ns.AddNamespace("s", Soap);
                return (XmlElement)doc.SelectSingleNode("/s:Envelope/s:Body/*", ns);
            }
            catch (Exception e)
            {
                Log(device, "Authentication server " + host + ":" + port + path + " failed: " + e.Message);
                return null;
            }
        }

        /// <summary>
        /// The device's certificate: self-signed for its address, made once with openssl.
        /// </summary>
        private static X509Certificate2 Certificate(Device device)
        {
            string pem = Path.Combine(device.Folder, "smart_auth.pem");
            string key = Path.Combine(device.Folder, "smart_auth.key");
            string pfx = Path.Combine(device.Folder, "smart_auth.pfx");
            if (!File.Exists(pfx))
            {
                Run("req -x509 -newkey rsa:2048 -nodes -days 3650 -subj /CN=" + device.Address + " -addext subjectAltName=IP:" + device.Address
                    + " -keyout " + key + " -out " + pem);
                // Mono reads only the older PKCS#12 encryption
                Run("pkcs12 -export -in " + pem + " -inkey " + key + " -out " + pfx + " -passout pass:device -certpbe PBE-SHA1-3DES -keypbe PBE-SHA1-3DES -macalg sha1");
            }
            return new X509Certificate2(pfx, "device");
        }

        private static void Run(string arguments)
        {
            ProcessStartInfo start = new ProcessStartInfo("openssl", arguments);
            start.UseShellExecute = false;
            start.RedirectStandardError = true;
            using (Process process = Process.Start(start))
            {
                process.StandardError.ReadToEnd();
                process.WaitForExit();
            }
        }

        private static string Envelope(string body)
        {
            return "<?xml version=\"1.0\" encoding=\"utf-8\"?><soap:Envelope xmlns:soap=\"" + Soap + "\"><soap:Body>" + body + "</soap:Body></soap:Envelope>";
        }

        private static string Fault(string message)
        {
            return Envelope("<soap:Fault><faultcode>soap:Client</faultcode><faultstring>" + SecurityElement(message) + "</faultstring></soap:Fault>");
        }

        private static string SecurityElement(string text)
        {
            return System.Security.SecurityElement.Escape(text ?? "");
        }

        private static string Text(XmlElement element, string name, string ns)
        {
            XmlNodeList nodes = element.GetElementsByTagName(name, ns);
            return nodes.Count > 0 ? nodes[0].InnerText : "";
        }

        private static void Log(Device device, string line)
        {
            lock (device.Lock)
            {
                File.AppendAllText(Path.Combine(device.Folder, "smart_auth.log"), DateTime.Now.ToString("s") + " " + line + Environment.NewLine);
            }
        }

        private static string ReadLine(Stream stream)
        {
            StringBuilder line = new StringBuilder();
            int b;
            while ((b = stream.ReadByte()) >= 0 && b != '\n')
            {
                if (b != '\r') line.Append((char)b);
            }
            return line.ToString();
        }

        private static void Write(Stream stream, string text)
        {
            byte[] bytes = Encoding.ASCII.GetBytes(text);
            stream.Write(bytes, 0, bytes.Length);
        }

        private static void Background(ThreadStart work)
        {
            new Thread(work) { IsBackground = true }.Start();
        }
    }
}
