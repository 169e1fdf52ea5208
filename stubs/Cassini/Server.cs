// Stand-in for the Cassini sample web server that the hosting service hosts the web service with (Cassini.Server).
// It listens on http://127.0.0.1:<port>/ with HttpListener and hands each request to
// ASP.NET (System.Web.Hosting) in an application domain made for the physical folder.
// That domain loads Cassini.dll from the folder's bin/, so the build copies it there.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Threading;
using System.Web.Hosting;

namespace Cassini
{
    public class Server
    {
        private int port;
        private string virtualPath;
        private string physicalPath;
        private HttpListener listener;
        private Host host;

        public Server(int port, string virtualPath, string physicalPath)
        {
            this.port = port;
            this.virtualPath = virtualPath;
            this.physicalPath = Path.GetFullPath(physicalPath);
        }

        public void Start()
        {
            this.host = (Host)ApplicationHost.CreateApplicationHost(typeof(Host), this.virtualPath, this.physicalPath);
            this.listener = new HttpListener();
            this.listener.Prefixes.Add("http://127.0.0.1:" + this.port + "/");
            this.listener.Start();
            Thread thread = new Thread(this.Listen);
            thread.IsBackground = true;
            thread.Start();
        }

        public void Stop()
        {
            if (this.listener != null)
            {
                this.listener.Close();
                this.listener = null;
            }
        }

        private void Listen()
        {
            HttpListener myListener = this.listener;
            try
            {
                while (myListener.IsListening)
                {
                    HttpListenerContext context = myListener.GetContext();
                    ThreadPool.QueueUserWorkItem(this.Serve, context);
                }
            }
            catch (Exception)
            {
                // Stop closed the listener.
            }
        }

        private void Serve(object state)
        {
            HttpListenerContext context = (HttpListenerContext)state;
            try
            {
                HttpListenerRequest request = context.Request;
                MemoryStream body = new MemoryStream();
                request.InputStream.CopyTo(body);
                string[] names = request.Headers.AllKeys;
                string[] values = new string[names.Length];
                for (int i = 0; i < names.Length; i++)
                {
                    values[i] = request.Headers[names[i]];
                }

                Response answer = this.host.Process(request.HttpMethod, request.RawUrl, request.ProtocolVersion.ToString(), names, values, body.ToArray(),
                    request.RemoteEndPoint.Address.ToString(), request.RemoteEndPoint.Port, request.LocalEndPoint.Address.ToString(), this.port);

                HttpListenerResponse response = context.Response;
                response.StatusCode = answer.Status;
                response.StatusDescription = answer.StatusText;
                for (int i = 0; i < answer.HeaderNames.Count; i++)
                {
                    string name = answer.HeaderNames[i];
                    if (name.Equals("Content-Type", StringComparison.OrdinalIgnoreCase))
                    {
                        response.ContentType = answer.HeaderValues[i];
                    }
                    else if (!name.Equals("Content-Length", StringComparison.OrdinalIgnoreCase) && !name.Equals("Transfer-Encoding", StringComparison.OrdinalIgnoreCase) &&
                        !name.Equals("Connection", StringComparison.OrdinalIgnoreCase) && !name.Equals("Keep-Alive", StringComparison.OrdinalIgnoreCase))
                    {
                        response.AppendHeader(name, answer.HeaderValues[i]);
                    }
                }
                response.ContentLength64 = answer.Body.Length;
                response.OutputStream.Write(answer.Body, 0, answer.Body.Length);
                response.Close();
            }
            catch (Exception)
            {
                context.Response.Abort();
            }
        }
    }

    /// <summary>
    /// What ASP.NET wrote back for one request, carried out of the application domain.
    /// </summary>
    [Serializable]
    public class Response
    {
        public int Status = 200;
        public string StatusText = "OK";
        public List<string> HeaderNames = new List<string>();
        public List<string> HeaderValues = new List<string>();
        public byte[] Body;
    }

    /// <summary>
    /// Lives in the web application's domain and runs requests through HttpRuntime.
    /// </summary>
    public class Host : MarshalByRefObject
    {
        public override object InitializeLifetimeService()
        {
            // Kept for as long as the server runs.
            return null;
        }

        public Response Process(string verb, string rawUrl, string version, string[] names, string[] values, byte[] body,
            string remoteAddress, int remotePort, string localAddress, int localPort)
        {
            Request request = new Request(verb, rawUrl, version, names, values, body, remoteAddress, remotePort, localAddress, localPort);
            System.Web.HttpRuntime.ProcessRequest(request);
            request.Done.WaitOne();
            request.Answer.Body = request.Output.ToArray();
            return request.Answer;
        }
    }

    /// <summary>
    /// One request as ASP.NET sees it: method, path, query, headers and body in; status,
    /// headers and body out.
    /// </summary>
    public class Request : SimpleWorkerRequest
    {
        private string verb;
        private string version;
        private string uriPath;
        private string filePath;
        private string pathInfo;
        private string query;
        private string rawUrl;
        private string[] names;
        private string[] values;
        private byte[] body;
        private string remoteAddress;
        private int remotePort;
        private string localAddress;
        private int localPort;

        public ManualResetEvent Done = new ManualResetEvent(false);
        public Response Answer = new Response();
        public MemoryStream Output = new MemoryStream();

        public Request(string verb, string rawUrl, string version, string[] names, string[] values, byte[] body,
            string remoteAddress, int remotePort, string localAddress, int localPort)
            : base(string.Empty, string.Empty, null)
        {
            this.verb = verb;
            this.rawUrl = rawUrl;
            this.version = "HTTP/" + version;
            this.names = names;
            this.values = values;
            this.body = body;
            this.remoteAddress = remoteAddress;
            this.remotePort = remotePort;
            this.localAddress = localAddress;
            this.localPort = localPort;

            int mark = rawUrl.IndexOf('?');
            this.uriPath = Uri.UnescapeDataString(mark < 0 ? rawUrl : rawUrl.Substring(0, mark));
            this.query = mark < 0 ? string.Empty : rawUrl.Substring(mark + 1);

            // The file path ends at the first segment that is a file in the application folder;
            // the rest is path info (e.g. /PrintRelease.asmx/PrintReleaseFunction).
            this.filePath = this.uriPath;
            this.pathInfo = string.Empty;
            string appPath = HostingEnvironment.ApplicationVirtualPath.TrimEnd('/');
            if (this.uriPath.StartsWith(appPath + "/", StringComparison.OrdinalIgnoreCase))
            {
                string physical = HostingEnvironment.ApplicationPhysicalPath;
                string[] parts = this.uriPath.Substring(appPath.Length + 1).Split('/');
                for (int i = 0; i < parts.Length - 1; i++)
                {
                    physical = Path.Combine(physical, parts[i]);
                    if (File.Exists(physical))
                    {
                        this.filePath = appPath + "/" + string.Join("/", parts, 0, i + 1);
                        this.pathInfo = this.uriPath.Substring(this.filePath.Length);
                        break;
                    }
                }
            }
        }

        public override string GetHttpVerbName() { return this.verb; }
        public override string GetHttpVersion() { return this.version; }
        public override string GetUriPath() { return this.uriPath; }
        public override string GetFilePath() { return this.filePath; }
        public override string GetPathInfo() { return this.pathInfo; }
        public override string GetQueryString() { return this.query; }
        public override string GetRawUrl() { return this.rawUrl; }
        public override string GetRemoteAddress() { return this.remoteAddress; }
        public override int GetRemotePort() { return this.remotePort; }
        public override string GetLocalAddress() { return this.localAddress; }
        public override int GetLocalPort() { return this.localPort; }

        public override string GetFilePathTranslated()
        {
            return HostingEnvironment.MapPath(this.filePath);
        }

        public override string GetKnownRequestHeader(int index)
        {
            return this.GetHeader(GetKnownRequestHeaderName(index));
        }

        public override string GetUnknownRequestHeader(string name)
        {
            return this.GetHeader(name);
        }

        public override string[][] GetUnknownRequestHeaders()
        {
            List<string[]> unknown = new List<string[]>();
            for (int i = 0; i < this.names.Length; i++)
            {
                if (GetKnownRequestHeaderIndex(this.names[i]) < 0)
                {
                    unknown.Add(new string[] { this.names[i], this.values[i] });
                }
            }
            return unknown.ToArray();
        }

        private string GetHeader(string name)
        {
            for (int i = 0; i < this.names.Length; i++)
            {
                if (this.names[i].Equals(name, StringComparison.OrdinalIgnoreCase))
                {
                    return this.values[i];
                }
            }
            return null;
        }

        public override byte[] GetPreloadedEntityBody() { return this.body; }
        public override int GetPreloadedEntityBodyLength() { return this.body.Length; }
        public override int GetTotalEntityBodyLength() { return this.body.Length; }
        public override bool IsEntireEntityBodyIsPreloaded() { return true; }
        /// <summary>
        /// Always 0, because Serve hands over the whole body preloaded; Cassini's own Request reads
        /// any body not yet received from its connection here.
        /// </summary>
        public override int ReadEntityBody(byte[] buffer, int size) { return 0; }

        public override void SendStatus(int statusCode, string statusDescription)
        {
            this.Answer.Status = statusCode;
            this.Answer.StatusText = statusDescription;
        }

        public override void SendKnownResponseHeader(int index, string value)
        {
            this.SendUnknownResponseHeader(GetKnownResponseHeaderName(index), value);
        }

        public override void SendUnknownResponseHeader(string name, string value)
        {
            this.Answer.HeaderNames.Add(name);
            this.Answer.HeaderValues.Add(value);
        }

        public override void SendResponseFromMemory(byte[] data, int length)
        {
            this.Output.Write(data, 0, length);
        }

        public override void SendResponseFromFile(string filename, long offset, long length)
        {
            using (FileStream file = File.OpenRead(filename))
            {
                if (length < 0)
                {
                    length = file.Length - offset;
                }
                byte[] data = new byte[length];
                file.Position = offset;
                file.Read(data, 0, data.Length);
                this.Output.Write(data, 0, data.Length);
            }
        }

        /// <summary>
        /// Empty, unlike Cassini, where FlushResponse writes the status, headers and body gathered
        /// so far to the client. Here nothing reaches the client until EndOfRequest sets Done and
        /// Serve copies the Response out.
        /// </summary>
        public override void FlushResponse(bool finalFlush) { }

        public override void EndOfRequest()
        {
            this.Done.Set();
        }
    }
}
