// The ValdaRex (OSA) side of a simulated device (stand-in for the device's own web service and its
// calls to the external authority application, the ValdaRex app's MFPSink.asmx):
//   - its web service MFPCoreWS, http://<address>:10080/MFPCoreWS (SOAP, HTTP Basic with the
//     account and password the device gives in Hello): Subscribe keeps the event and the address it
//     is sent to; GetTotalCounters answers PrintCount and CopyCount (black and white; colour 0);
//   - GET http://<address>:10080/EnableDevice, where the app sends the panel's browser when a user
//     has logged in: the device asks the sink GetUserInfo who it is and is unlocked for that user;
//   - the device's own calls to the sink, from its own address: Hello (at start when the file
//     <folder>/osa.sink holds the sink's URL), Event ON_JOB_STARTED and ON_JOB_COMPLETED when the
//     device starts and ends a job (it is Busy, see SnmpAgent and RawPrintPort) and ON_USER_LOGOUT,
//     each to the address subscribed for it and carrying the user of the session or the job.
// Commands: one line written to the file <folder>.osa, e.g. echo logout > devices/127.0.0.71.osa:
//   hello <sink URL>   keeps the URL in <folder>/osa.sink and calls Hello
//   logout             the user logs out at the panel (Event ON_USER_LOGOUT); the device locks
//   authenticate       a job from a PC asks Authenticate for the user of the session
//   authorize          a job about to run asks Authorize for it
// Each step and each answer of the sink goes as one line to <folder>/osa.log.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Security;
using System.Text;
using System.Threading;
using System.Xml;

namespace Devices
{
    public static class ValdaRexFace
    {
        private const string Osa = "urn:schemas-sc-jp:mfp:osa-1-1";
        private const string Soap = "http://schemas.xmlsoap.org/soap/envelope/";
        private const int Port = 10080;

        private class State
        {
            public string Password = Guid.NewGuid().ToString("N");
            public string Sink;
            public string User;
            public readonly Dictionary<string, string> Subscribed = new Dictionary<string, string>();
            public readonly BlockingCollection<Action> Calls = new BlockingCollection<Action>();
        }

        public static void Start(Device device)
        {
            State state = new State();
            try
            {
                HttpListener http = new HttpListener();
                http.Prefixes.Add("http://" + device.Address + ":" + Port + "/");
                http.Start();
                Background(() =>
                {
                    while (true)
                    {
                        HttpListenerContext context = http.GetContext();
                        Background(() => Serve(device, state, context));
                    }
                });
            }
            catch (Exception e)
            {
                Console.WriteLine("ValdaRex " + device.Address + ": " + e.Message);
                return;
            }
            // the device's calls to the sink go one at a time, in the order they happen
            Background(() =>
            {
                foreach (Action call in state.Calls.GetConsumingEnumerable())
                {
                    try
                    {
                        call();
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine("ValdaRex " + device.Address + ": " + e.Message);
                    }
                }
            });
            string sink = Path.Combine(device.Folder, "osa.sink");
            if (File.Exists(sink))
            {
                state.Calls.Add(() =>
                {
                    state.Sink = File.ReadAllText(sink).Trim();
                    Hello(device, state);
                });
            }
            Background(() => Commands(device, state));
            Background(() => Jobs(device, state));
        }

        private static void Serve(Device device, State state, HttpListenerContext context)
        {
            string reply;
            int status = 200;
            string type = "text/xml; charset=utf-8";
            try
            {
                if (context.Request.HttpMethod == "GET" && context.Request.Url.AbsolutePath == "/EnableDevice")
                {
                    XmlElement user = Call(device, state, "GetUserInfo", "<arg>" + DeviceInfo(device) + "</arg>");
                    user = user == null ? null : user["user-info", Osa];
                    state.User = user == null ? null : user.OuterXml;
                    Log(device, "EnableDevice " + (user == null ? "no user" : Property(user, "login-name") + " " + Property(user, "display-name")));
                    reply = "<html><body><p>" + SecurityElement.Escape(user == null ? "Locked" : "Enabled for " + Property(user, "display-name")) + "</p></body></html>";
                    type = "text/html; charset=utf-8";
                }
                else if (context.Request.Headers["Authorization"] != "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes("osa:" + state.Password)))
                {
                    context.Response.AddHeader("WWW-Authenticate", "Basic realm=\"MFPCoreWS\"");
                    status = 401;
                    reply = "";
                }
                else
                {
                    reply = Answer(device, state, new StreamReader(context.Request.InputStream).ReadToEnd());
                    status = reply.Contains(":Fault>") ? 500 : 200;
                }
            }
            catch (Exception e)
            {
                reply = Envelope("<soap:Fault><faultcode>soap:Client</faultcode><faultstring>" + SecurityElement.Escape(e.Message) + "</faultstring></soap:Fault>");
                status = 500;
            }
            try
            {
                byte[] body = Encoding.UTF8.GetBytes(reply);
                context.Response.StatusCode = status;
                context.Response.ContentType = type;
                context.Response.ContentLength64 = body.Length;
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            }
            catch (Exception e)
            {
                Console.WriteLine("ValdaRex " + device.Address + ": " + e.Message);
            }
        }

        /// <summary>
        /// Answers an MFPCoreWS call by the element in its body.
        /// </summary>
        private static string Answer(Device device, State state, string request)
        {
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.LoadXml(request);
            XmlNamespaceManager ns = new XmlNamespaceManager(doc.NameTable);
            ns.AddNamespace("s", Soap);
            XmlElement call = (XmlElement)doc.SelectSingleNode("/s:Envelope/s:Body/*", ns);
            switch (call.LocalName)
            {
                case "Subscribe":
                    string eventId = call["event-id", Osa].InnerText;
                    lock (state.Subscribed)
                    {
                        state.Subscribed[eventId] = call["access-point", Osa].InnerText;
                    }
                    Log(device, "Subscribe " + eventId + " " + call["access-point", Osa].InnerText);
                    return Envelope("<SubscribeResponse xmlns=\"" + Osa + "\" generic=\"\" />");
                case "GetTotalCounters":
                    int print, copy;
                    lock (device.Lock)
                    {
                        print = device.PrintCount;
                        copy = device.CopyCount;
                    }
                    Log(device, "GetTotalCounters PRINT " + print + " COPY " + copy);
                    return Envelope("<GetTotalCountersResponse xmlns=\"" + Osa + "\" generic=\"\"><counters>"
                        + "<counter sys-name=\"PRINT\" color-mode=\"MONOCHROME\">" + print + "</counter><counter sys-name=\"PRINT\" color-mode=\"FULL-COLOR\">0</counter>"
                        + "<counter sys-name=\"COPY\" color-mode=\"MONOCHROME\">" + copy + "</counter><counter sys-name=\"COPY\" color-mode=\"FULL-COLOR\">0</counter>"
                        + "</counters></GetTotalCountersResponse>");
                default:
                    throw new Exception("Unknown request " + call.LocalName);
            }
        }

        private static void Commands(Device device, State state)
        {
            string file = device.Folder + ".osa";
            while (true)
            {
                Thread.Sleep(200);
                string[] command;
                try
                {
                    if (!File.Exists(file))
                    {
                        continue;
                    }
                    command = File.ReadAllText(file).Trim().Split(new[] { ' ' }, 2);
                    File.Delete(file);
                }
                catch (IOException)
                {
                    continue;
                }
                switch (command[0])
                {
                    case "hello":
                        if (command.Length < 2)
                        {
                            break;
                        }
                        state.Sink = command[1];
                        state.Calls.Add(() =>
                        {
                            File.WriteAllText(Path.Combine(device.Folder, "osa.sink"), state.Sink);
                            Hello(device, state);
                        });
                        break;
                    case "logout":
                        string user = state.User;
                        state.User = null;
                        state.Calls.Add(() => Event(device, state, "ON_USER_LOGOUT", user, "<on-user-logout cause=\"HKEY\" />"));
                        break;
                    case "authenticate":
                        state.Calls.Add(() => Call(device, state, "Authenticate", (state.User ?? "<user-info />") + DeviceInfo(device)));
                        break;
                    case "authorize":
                        state.Calls.Add(() => Call(device, state, "Authorize", "<mfp-job-id><osa-job-id uid=\"authorize\" /></mfp-job-id>"
                            + (state.User ?? "<user-info />") + DeviceInfo(device) + "<job-settings />"));
                        break;
                }
            }
        }

        /// <summary>
        /// Each job the device runs (it is Busy) is told to the sink when it starts and ends, with
        /// the user logged in when it started.
        /// </summary>
        private static void Jobs(Device device, State state)
        {
            int number = 0;
            while (true)
            {
                Thread.Sleep(50);
                if (!device.Busy)
                {
                    continue;
                }
                string job = "<mfp-job-id><osa-job-id uid=\"" + device.Address + "-" + (++number) + "\" /></mfp-job-id>";
                string user = state.User;
                state.Calls.Add(() => Event(device, state, "ON_JOB_STARTED", user, "<on-job-started>" + job + "</on-job-started>"));
                while (device.Busy)
                {
                    Thread.Sleep(50);
                }
                state.Calls.Add(() => Event(device, state, "ON_JOB_COMPLETED", user, "<on-job-completed><job-results status=\"FINISHED\">" + job + "</job-results></on-job-completed>"));
            }
        }

        private static void Hello(Device device, State state)
        {
            Call(device, state, "Hello", DeviceInfo(device)
                + "<Credentials><account-id>osa</account-id><password>" + state.Password + "</password></Credentials>"
                + "<osa-reg-applications><osa-reg-app name=\"ValdaRex\">" + SecurityElement.Escape(state.Sink) + "</osa-reg-app></osa-reg-applications>"
                + "<mfp-web-services><web-service port=\"" + Port + "\">http://" + device.Address + ":" + Port + "/MFPCoreWS</web-service></mfp-web-services>"
                + "<xml-doc-acl><user-info><account-id>0</account-id></user-info>"
                + "<mfp-feature sys-name=\"COPY\" allow=\"false\"><setting-constraints><property sys-name=\"color-mode\"><setting sys-name=\"MONOCHROME\">false</setting>"
                + "<setting sys-name=\"FULL-COLOR\">false</setting></property></setting-constraints></mfp-feature>"
                + "<mfp-feature sys-name=\"PRINT\" allow=\"false\" /></xml-doc-acl>"
                + "<xml-doc-limits><limits sys-name=\"COPY\" color-mode=\"MONOCHROME\">500</limits><limits sys-name=\"PRINT\" color-mode=\"MONOCHROME\">500</limits></xml-doc-limits>"
                + "<counters><counter sys-name=\"COPY\" color-mode=\"MONOCHROME\">" + device.CopyCount + "</counter></counters>");
        }

        private static void Event(Device device, State state, string eventId, string user, string details)
        {
            string sink;
            lock (state.Subscribed)
            {
                if (!state.Subscribed.TryGetValue(eventId, out sink))
                {
                    return;
                }
            }
            Call(device, state, "Event", "<event-data event-id=\"" + eventId + "\">" + DeviceInfo(device) + (user ?? "") + details + "</event-data>", sink, "Event " + eventId);
        }

        /// <summary>
        /// Calls the sink from the device's address; the element in the answer's body, or null when
        /// the call fails.
        /// </summary>
        private static XmlElement Call(Device device, State state, string method, string parameters, string url = null, string step = null)
        {
            step = step ?? method;
            url = url ?? state.Sink;
            try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
                request.ServicePoint.BindIPEndPointDelegate = (point, remote, retries) => new IPEndPoint(IPAddress.Parse(device.Address), 0);
                request.ConnectionGroupName = device.Address;
                request.Method = "POST";
                request.ContentType = "text/xml; charset=utf-8";
                request.Headers.Add("SOAPAction", "\"" + Osa + "/" + method + "\"");
                byte[] bytes = Encoding.UTF8.GetBytes(Envelope("<" + method + " xmlns=\"" + Osa
                    + "\" generic=\"\" product-family=\"1\" product-version=\"1.0\" operation-version=\"1.0\">" + parameters + "</" + method + ">"));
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
                XmlElement answer = (XmlElement)doc.GetElementsByTagName("Body", Soap)[0].FirstChild;
                Log(device, step + " " + answer.InnerXml);
                return answer;
            }
            catch (Exception e)
            {
                Log(device, step + " to " + url + " failed: " + e.Message);
                return null;
            }
        }

        private static string DeviceInfo(Device device)
        {
            string mac = device.MacAddress.Replace(":", "");
            return "<device-info><name>ValdaRex " + device.Address + "</name><model-name>" + SecurityElement.Escape(device.Description)
                + "</model-name><serial-number>" + mac + "</serial-number><uuid>uuid-" + mac + "</uuid><location></location><network-address>"
                + device.Address + "</network-address><mac-address>" + device.MacAddress + "</mac-address></device-info>";
        }

        private static string Property(XmlElement user, string name)
        {
            foreach (XmlElement property in user.GetElementsByTagName("property"))
            {
                if (property.GetAttribute("sys-name") == name)
                {
                    return property.InnerText;
                }
            }
            return "";
        }

        private static string Envelope(string body)
        {
            return "<?xml version=\"1.0\" encoding=\"utf-8\"?><soap:Envelope xmlns:soap=\"" + Soap + "\"><soap:Body>" + body + "</soap:Body></soap:Envelope>";
        }

        private static void Log(Device device, string line)
        {
            lock (device.Lock)
            {
                File.AppendAllText(Path.Combine(device.Folder, "osa.log"), DateTime.Now.ToString("s") + " " + line.Replace("\n", " ").Replace("\r", "") + Environment.NewLine);
            }
        }

        private static void Background(ThreadStart work)
        {
            new Thread(work) { IsBackground = true }.Start();
        }
    }
}
