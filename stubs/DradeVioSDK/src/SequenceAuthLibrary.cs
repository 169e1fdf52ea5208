// Stand-in for the DRADEVIO OpenAPI SDK's authentication library (see Wire.cs): requests to a
// device's authentication (change the setting, log a user in or out) and the AuthBrowserServer the
// device calls back with its events.
using System;
using System.IO;
using System.Net;
using System.Net.Mail;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Xml.Linq;
using DRADEVIO.OpenAPISDK.CommonLibrary.Facade;
using DRADEVIO.OpenAPISDK.SequenceAuthLibrary.Facade.DevRequests;

namespace DRADEVIO.OpenAPISDK.SequenceAuthLibrary.Facade.AppRequests
{
    /// <summary>
    /// A request to the device: its public fields go to the device; a refusal is kept in NackError,
    /// no answer throws.
    /// </summary>
    public abstract class AuthAppRequest
    {
        public OpenAPIClientProtocol ClientProtocol = new OpenAPIClientProtocol();

        public NackError NackError { get; private set; }

        public bool HasNackError
        {
            get { return NackError != null; }
        }

        protected bool Send(string address, string password)
        {
            NackError = null;
            XElement request = Wire.Request(GetType().Name.Replace("Request", ""));
            request.SetAttributeValue("password", password);
            Wire.Write(request, this, "");
            XElement reply = Wire.Send(address, Wire.Port, ClientProtocol.RequestTimeout, request);
            if (!Wire.Ok(reply))
            {
                NackError = new NackError { Description = (string)reply.Attribute("error"), ErrorCode = (string)reply.Attribute("code") };
            }
            return NackError == null;
        }
    }

    /// <summary>Relay authentication on: users log in at the device through the authentication application.</summary>
    public class ChangeAuthenticationSettingRequest : AuthAppRequest
    {
        public bool RelayAuthentication, AllowPublicUser;

        public bool Send(string address, string adminPassword)
        {
            return base.Send(address, adminPassword);
        }
    }

    public class AuthenticateUserWithBrowserRequest : AuthAppRequest
    {
        public int No;
        public string ID;
        public UserInfo User = new UserInfo();

        public AuthenticateUserWithBrowserRequest(int no, string id)
        {
            No = no;
            ID = id;
        }

        public bool Send(string address)
        {
            return Send(address, null);
        }
    }

    public class UserInfo
    {
        public string UserName, TrackName, TrackID;
        public MailAddress EmailAddress;
    }

    public class LogoutUserRequest : AuthAppRequest
    {
        public int No;
        public string ID;

        public LogoutUserRequest(int no, string id)
        {
            No = no;
            ID = id;
        }

        public bool Send(string address)
        {
            return Send(address, null);
        }
    }
}

namespace DRADEVIO.OpenAPISDK.SequenceAuthLibrary.Facade.DevRequests
{
    public delegate void StartupRequestEventHandler(object sender, StartupRequestEventArgs e);
    public delegate void CounterNotifyEventHandler(object sender, CounterNotifyEvetArgs e);
    public delegate void CreditReturnEventHandler(object sender, CreditReturnEventArgs e);
    public delegate void DefaultApplicationChangeEventHandler(object sender, DefaultApplicationChangeEventArgs e);

    /// <summary>An event from the device; the handler sets Response.Result.</summary>
    public abstract class DevEventArgs : EventArgs
    {
        public EventResponse Response = new EventResponse();
    }

    public class EventResponse
    {
        public bool Result;
    }

    /// <summary>The device's authentication application has started.</summary>
    public class StartupRequestEventArgs : DevEventArgs
    {
    }

    public class DefaultApplicationChangeEventArgs : DevEventArgs
    {
    }

    public class CreditReturnEventArgs : DevEventArgs
    {
        public CreditReturnRequest Request = new CreditReturnRequest();
    }

    public class CreditReturnRequest
    {
        public string UserID;
    }

    /// <summary>The pages the session's user copied, sent when the session ends.</summary>
    public class CounterNotifyEvetArgs : DevEventArgs
    {
        public string MacAddress;
        public CounterNotifyRequest Request = new CounterNotifyRequest();
    }

    public class CounterNotifyRequest
    {
        public CounterInfo Counter = new CounterInfo();
    }

    /// <summary>Copied pages by colour; Large counts the A3 pages among them.</summary>
    public class CounterInfo
    {
        public long CopyBlack, CopyBlackLarge, CopyFullColor, CopyFullColorLarge, CopyBiColor, CopyBiColorLarge, CopySingleColor, CopySingleColorLarge;
    }
}

namespace DRADEVIO.OpenAPISDK.SequenceAuthLibrary.Facade
{
    /// <summary>
    /// Listens on 127.0.0.1:Port (TLS with the certificate in CertificateFilePath, a PKCS#12 file with
    /// no password, when Ssl) for the devices' events and raises them.
    /// </summary>
    public class AuthBrowserServer
    {
        public int Port;
        public bool Ssl;
        public string CertificateFilePath;

        public event StartupRequestEventHandler StartupRequest;
        public event CounterNotifyEventHandler CounterNotify;
        public event CreditReturnEventHandler CreditReturn;
        public event DefaultApplicationChangeEventHandler DefaultApplicationChange;

        public void StartService()
        {
            X509Certificate2 certificate = Ssl ? new X509Certificate2(CertificateFilePath, "") : null;
            TcpListener listener = new TcpListener(IPAddress.Loopback, Port);
            listener.Start();
            new Thread(() =>
            {
                while (true)
                {
                    TcpClient client = listener.AcceptTcpClient();
                    ThreadPool.QueueUserWorkItem(state => Serve(client, certificate));
                }
            }) { IsBackground = true }.Start();
        }

        private void Serve(TcpClient client, X509Certificate2 certificate)
        {
            try
            {
                using (client)
                {
                    Stream stream = client.GetStream();
                    if (certificate != null)
                    {
                        SslStream ssl = new SslStream(stream);
                        ssl.AuthenticateAsServer(certificate);
                        stream = ssl;
                    }
                    string line = new StreamReader(stream).ReadLine();
                    DevEventArgs args = Raise(XElement.Parse(line));
                    XElement reply = new XElement("Reply");
                    Wire.Write(reply, args.Response, "Response.");
                    byte[] bytes = System.Text.Encoding.UTF8.GetBytes(reply.ToString(SaveOptions.DisableFormatting) + "\n");
                    stream.Write(bytes, 0, bytes.Length);
                    stream.Flush();
                }
            }
            catch (Exception)
            {
                // a broken connection or message: no answer
            }
        }

        private DevEventArgs Raise(XElement message)
        {
            DevEventArgs args;
            Delegate handler;
            switch ((string)message.Attribute("name"))
            {
                case "StartupRequest":
                    args = new StartupRequestEventArgs();
                    handler = StartupRequest;
                    break;
                case "CounterNotify":
                    args = new CounterNotifyEvetArgs();
                    handler = CounterNotify;
                    break;
                case "CreditReturn":
                    args = new CreditReturnEventArgs();
                    handler = CreditReturn;
                    break;
                case "DefaultApplicationChange":
                    args = new DefaultApplicationChangeEventArgs();
                    handler = DefaultApplicationChange;
                    break;
                default:
                    throw new InvalidDataException("Unknown event");
            }
            Wire.Read(message, args, "");
            if (handler != null)
            {
                handler.DynamicInvoke(this, args);
            }
            return args;
        }
    }
}
