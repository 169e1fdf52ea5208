// The DradeVio OpenAPI of a simulated device (stand-in for the device's own OpenAPI and its
// authentication application), as the DRADEVIO SDK stand-in talks to it on <address>:50001 (the
// wire protocol is described in stubs/DradeVioSDK/src/Wire.cs). Requests, by name:
//   - GetDeviceDescription: the OpenAPI port, the product name, the functions and their versions;
//   - IsSupportedFunctionVersion: OK for the Setup function (application type 6) in 1.0 to 1.2;
//   - GetDeviceInfo: MAC, serial number, product name, panel language (2, English) and AuthSetting
//     ("4" while relay authentication is on, else "0");
//   - with the administrator password (Settings["AdminPassword"], 12345678 unless set): Login,
//     Logout, GetApplicationList, SetApplication (a BrowserLauncher or AuthBrowser application,
//     numbered from 1 or as given; an ID already registered is refused), GetApplication,
//     SetApplicationLogoIcon, DeleteApplication, SetPrintWithoutAuthSetting,
//     SetExternalAppsButtonName, UploadContent (into <folder>/contents/<FolderID>/, for a registered
//     application) and ChangeAuthenticationSetting (relay on needs an AuthBrowser application that
//     uses authentication; deleting that application turns relay off);
//   - AuthenticateUserWithBrowser: while relay is on, the registered authentication application
//     logs the user in at the panel, and the copies made from then on are the session's;
//   - LogoutUser: ends the session.
// The device calls the AuthBrowser application's server (PrimaryServer, a 127.x address, over TLS,
// taking any certificate): StartupRequest when the application is registered, and CounterNotify
// with the session's copies (all black, A4) when a session ends, if the application asks for it,
// before the device answers the LogoutUser that ended it.
// What the device does is written to <folder>/dradevio.log, one line a step; <folder>/dradevio.user
// holds the user while one is logged in.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Xml.Linq;

namespace Devices
{
    public static class DradeVioFace
    {
        public const int Port = 50001;

        private class State
        {
            public string AuthSetting = "0";
            public readonly SortedDictionary<int, XElement> Apps = new SortedDictionary<int, XElement>();
            public string User;
            public int CopiesAtLogin;
        }

        public static void Start(Device device)
        {
            State state = new State();
            TcpListener listener = new TcpListener(IPAddress.Parse(device.Address), Port);
            listener.Start();
            Background(() =>
            {
                while (true)
                {
                    TcpClient client = listener.AcceptTcpClient();
                    Background(() => Serve(device, state, client));
                }
            });
        }

        private static void Serve(Device device, State state, TcpClient client)
        {
            try
            {
                using (client)
                {
                    NetworkStream stream = client.GetStream();
                    XElement request = XElement.Parse(new StreamReader(stream, Encoding.UTF8).ReadLine());
                    XElement reply;
                    lock (device.Lock)
                    {
                        reply = Answer(device, state, request);
                    }
                    Write(stream, reply);
                }
            }
            catch (Exception)
            {
                // not a request: no answer
            }
        }

        private static XElement Answer(Device device, State state, XElement r)
        {
            string name = (string)r.Attribute("name");
            XElement reply = new XElement("Reply", new XAttribute("result", "OK"));
            XElement app = null;
            if (r.Attribute("No") != null)
            {
                state.Apps.TryGetValue((int)r.Attribute("No"), out app);
            }
            switch (name)
            {
                case "GetDeviceDescription":
                    reply.Add(new XAttribute("Configuration.OpenApiConfiguration.PortNo", Port), new XAttribute("Configuration.OpenApiConfiguration.Ssl", "false"),
                        new XAttribute("Configuration.DeviceConfiguration.ProductName", Product(device)),
                        Function("Setup", 1, 0), Function("Setup", 1, 1), Function("Setup", 1, 2), Function("Browser Launcher", 1, 0), Function("Authentication with Browser", 1, 0));
                    return reply;
                case "IsSupportedFunctionVersion":
                    return (string)r.Attribute("ApplicationType") == "6" && (string)r.Attribute("Major") == "1" && new[] { "0", "1", "2" }.Contains((string)r.Attribute("Minor"))
                        ? reply : Refuse("The function version is not supported", 3);
                case "GetDeviceInfo":
                    reply.Add(new XAttribute("NetworkInformation.MacAddress", device.MacAddress), new XAttribute("DeviceInformation.SerialNo", "DV" + device.MacAddress.Replace(":", "")),
                        new XAttribute("DeviceInformation.ProductName", Product(device)), new XAttribute("PanelInformation.PanelLanguageSetting.CurrentLanguage", "2"),
                        new XAttribute("AuthenticationInformation.AuthSetting", state.AuthSetting));
                    return reply;
                case "AuthenticateUserWithBrowser":
                    if (state.AuthSetting != "4" || !IsApp(app, "AuthBrowser", (string)r.Attribute("ID")))
                    {
                        return Refuse("The authentication application does not log users in", 4);
                    }
                    state.User = (string)r.Attribute("User.UserName") ?? "";
                    state.CopiesAtLogin = device.CopyCount;
                    File.WriteAllText(Path.Combine(device.Folder, "dradevio.user"), state.User);
                    Log(device, "Login " + state.User);
                    return reply;
                case "LogoutUser":
                    if (state.User == null || !IsApp(app, "AuthBrowser", (string)r.Attribute("ID")))
                    {
                        return Refuse("No user is logged in", 5);
                    }
                    EndSession(device, state, app);
                    return reply;
            }

            string password;
            if (!device.Settings.TryGetValue("AdminPassword", out password))
            {
                password = "12345678";
            }
            if ((string)r.Attribute("password") != password)
            {
                return Refuse("The administrator password is wrong", 1);
            }
            switch (name)
            {
                case "Login":
                case "Logout":
                    Log(device, name + " Admin");
                    return reply;
                case "GetApplicationList":
                    reply.Add(state.Apps.Values.Select(a => new XElement("Application", a.Attribute("No"), a.Attribute("Name"))));
                    return reply;
                case "SetApplication":
                    int no = (bool)r.Attribute("AutoNumbering") ? Enumerable.Range(1, 100).First(n => !state.Apps.ContainsKey(n)) : (int?)r.Attribute("No") ?? 0;
                    if (no < 1 || state.Apps.ContainsKey(no) || state.Apps.Values.Any(a => (string)a.Attribute("ID") == (string)r.Attribute("ID")))
                    {
                        return Refuse("The application is registered already", 2);
                    }
                    app = new XElement("Application", r.Attributes().Where(a => a.Name != "name" && a.Name != "user" && a.Name != "password"));
                    app.SetAttributeValue("No", no);
                    state.Apps[no] = app;
                    reply.SetAttributeValue("No", no);
                    Log(device, "SetApplication " + no + " " + (string)app.Attribute("ID"));
                    if ((string)app.Attribute("Kind") == "AuthBrowser")
                    {
                        Background(() => Raise(device, app, "StartupRequest"));
                    }
                    return reply;
                case "GetApplication":
                    if (!IsApp(app, (string)r.Attribute("Kind"), (string)r.Attribute("ID")))
                    {
                        return Refuse("No such application", 6);
                    }
                    reply.Add(app.Attributes());
                    return reply;
                case "SetApplicationLogoIcon":
                    if (!IsApp(app, (string)app?.Attribute("Kind"), (string)r.Attribute("ID")))
                    {
                        return Refuse("No such application", 6);
                    }
                    Keep(device, "icon-" + (int)r.Attribute("No") + ".pnl", (string)r.Attribute("data"));
                    return reply;
                case "DeleteApplication":
                    if (app == null)
                    {
                        return Refuse("No such application", 6);
                    }
                    state.Apps.Remove((int)r.Attribute("No"));
                    if ((string)app.Attribute("Kind") == "AuthBrowser")
                    {
                        state.AuthSetting = "0";
                    }
                    Log(device, "DeleteApplication " + (string)app.Attribute("No") + " " + (string)app.Attribute("ID"));
                    return reply;
                case "SetPrintWithoutAuthSetting":
                    Log(device, "PrintWithoutAuth " + (string)r.Attribute("Enable"));
                    return reply;
                case "SetExternalAppsButtonName":
                    Log(device, "ExternalAppsButton " + (string)r.Attribute("Name"));
                    return reply;
                case "UploadContent":
                    if (!state.Apps.Values.Any(a => (string)a.Attribute("ID") == (string)r.Attribute("ID")))
                    {
                        return Refuse("No such application", 6);
                    }
                    Keep(device, Path.Combine(Path.GetFileName((string)r.Attribute("FolderID")), Path.GetFileName((string)r.Attribute("Name"))), (string)r.Attribute("data"));
                    return reply;
                case "ChangeAuthenticationSetting":
                    if ((bool)r.Attribute("RelayAuthentication"))
                    {
                        if ((string)r.Attribute("ClientProtocol.FunctionVersion.ApplicationType") != "AuthenticationWithBrowser"
                            || !state.Apps.Values.Any(a => (string)a.Attribute("Kind") == "AuthBrowser" && (string)a.Attribute("Function.UseAuthentication") == "true"))
                        {
                            return Refuse("No authentication application uses authentication", 7);
                        }
                        state.AuthSetting = "4";
                    }
                    else
                    {
                        state.AuthSetting = "0";
                    }
                    Log(device, "AuthSetting " + state.AuthSetting);
                    return reply;
            }
            return Refuse("Unknown request", 9);
        }

        private static bool IsApp(XElement app, string kind, string id)
        {
            return app != null && (string)app.Attribute("Kind") == kind && (string)app.Attribute("ID") == id;
        }

        /// <summary>Ends the user's session and tells the application the copies made in it.</summary>
        private static void EndSession(Device device, State state, XElement app)
        {
            int copies = device.CopyCount - state.CopiesAtLogin;
            Log(device, "Logout " + state.User + " " + copies + " copies");
            state.User = null;
            File.Delete(Path.Combine(device.Folder, "dradevio.user"));
            if ((string)app.Attribute("Function.UseCounterNotify") == "true")
            {
                Raise(device, app, "CounterNotify",
                    new XAttribute("MacAddress", device.MacAddress), new XAttribute("Request.Counter.CopyBlack", copies));
            }
        }

        /// <summary>Sends an event to the application's server and logs its answer.</summary>
        private static void Raise(Device device, XElement app, string name, params object[] content)
        {
            string result;
            try
            {
                IPAddress address = IPAddress.Parse((string)app.Attribute("PrimaryServer.Address"));
                if (!IPAddress.IsLoopback(address))
                {
                    throw new IOException("not a loopback address");
                }
                using (TcpClient client = new TcpClient())
                {
                    client.ReceiveTimeout = 30000;
                    client.Connect(address, (int)app.Attribute("PrimaryServer.Port"));
                    SslStream ssl = new SslStream(client.GetStream(), false, (sender, certificate, chain, errors) => true);
                    ssl.AuthenticateAsClient(address.ToString());
                    Write(ssl, new XElement("Event", new XAttribute("name", name), content));
                    result = (string)XElement.Parse(new StreamReader(ssl, Encoding.UTF8).ReadLine()).Attribute("Response.Result");
                }
            }
            catch (Exception e)
            {
                result = "no answer (" + e.Message + ")";
            }
            Log(device, name + " " + result);
        }

        private static XElement Function(string name, int major, int minor)
        {
            return new XElement("Function", new XAttribute("FunctionName", name), new XAttribute("FunctionVersion.Major", major), new XAttribute("FunctionVersion.Minor", minor));
        }

        private static XElement Refuse(string error, int code)
        {
            return new XElement("Reply", new XAttribute("result", "NG"), new XAttribute("error", error), new XAttribute("code", code));
        }

        private static string Product(Device device)
        {
            return "DradeVio " + device.Description;
        }

        private static void Keep(Device device, string name, string data)
        {
            string path = Path.Combine(device.Folder, "contents", name);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllBytes(path, Convert.FromBase64String(data));
            Log(device, "Content " + name);
        }

        private static void Log(Device device, string line)
        {
            lock (device.Lock)
            {
                File.AppendAllText(Path.Combine(device.Folder, "dradevio.log"), DateTime.Now.ToString("s") + " " + line + Environment.NewLine);
            }
        }

        private static void Write(Stream stream, XElement message)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(message.ToString(SaveOptions.DisableFormatting) + "\n");
            stream.Write(bytes, 0, bytes.Length);
            stream.Flush();
        }

        private static void Background(ThreadStart work)
        {
            new Thread(work) { IsBackground = true }.Start();
        }
    }
}
