using System;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using Xunit;

namespace PrintReleaseTests
{
    /// <summary>
    /// Starts the SQL Server stand-in on 127.0.0.1:1433 with a fresh database for the test run,
    /// unless one is listening there already (scripts/test.sh starts it).
    /// </summary>
    public class ServerFixture : IDisposable
    {
        public static readonly string RepoRoot = FindRoot();
        public readonly string ConnectionString = ConfigurationManager.ConnectionStrings["PrintReleaseConnectionString"].ConnectionString;
        private Process sqlServer;
        private string db;

        public ServerFixture()
        {
            if (!Listening(1433))
            {
                db = Path.Combine(Path.GetTempPath(), "printrelease-tests-" + Guid.NewGuid().ToString("N") + ".db");
                sqlServer = StartMono(Path.Combine(RepoRoot, "stubs/SqlServer/bin/Debug/SqlServer.exe"),
                    "--port 1433 --db " + db + " --schema " + Path.Combine(RepoRoot, "SupportFunctions/Database/PrintRelease.sql"));
                WaitFor(1433);
            }
            // a first connection that fails makes the pool refuse the next ones for a while
            for (int i = 0; i < 60; i++)
            {
                try
                {
                    Database.Run("SELECT COUNT(*) FROM Params");
                    break;
                }
                catch (System.Data.SqlClient.SqlException)
                {
                    System.Data.SqlClient.SqlConnection.ClearAllPools();
                    Thread.Sleep(500);
                }
            }
        }

        /// <summary>The spooler stand-in's folder for a queue (a queue exists when its folder does).</summary>
        public static string QueueFolder(string queue)
        {
            return Path.Combine(Environment.GetEnvironmentVariable("PRINTRELEASE_SPOOL") ?? "/var/spool/printrelease", queue);
        }

        public static Process StartMono(string exe, string args)
        {
            ProcessStartInfo info = new ProcessStartInfo("mono", "\"" + exe + "\" " + args);
            info.UseShellExecute = false;
            return Process.Start(info);
        }

        public static bool Listening(int port, string host = "127.0.0.1")
        {
            try
            {
                using (TcpClient client = new TcpClient())
                {
                    client.Connect(host, port);
                    return true;
                }
            }
            catch (SocketException)
            {
                return false;
            }
        }

        public static void WaitFor(int port, string host = "127.0.0.1")
        {
            for (int i = 0; i < 300 && !Listening(port, host); i++)
            {
                Thread.Sleep(200);
            }
        }

        private static string FindRoot()
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            while (dir != null && !File.Exists(Path.Combine(dir, "PrintRelease.sln")))
            {
                dir = Path.GetDirectoryName(dir.TrimEnd('/'));
            }
            return dir;
        }

        public void Dispose()
        {
            if (sqlServer != null && !sqlServer.HasExited)
            {
                sqlServer.Kill();
                sqlServer.WaitForExit();
                File.Delete(db);
            }
        }
    }

    /// <summary>
    /// Serves a web app with Mono's ASP.NET (fastcgi-mono-server4) behind nginx on port, as its
    /// deploy/nginx.conf says, unless something listens there already; Dispose stops what it started.
    /// </summary>
    public sealed class WebApp : IDisposable
    {
        private readonly int port;
        private readonly string conf;
        private readonly Process fastCgi;

        public WebApp(int port, string webRoot, string conf, string virtualPath = "/", string home = null, string libraryPath = null)
        {
            this.port = port;
            this.conf = conf;
            if (ServerFixture.Listening(port))
            {
                return;
            }
            string socket = "/tmp/printrelease-web-" + port + ".sock";
            Directory.CreateDirectory(Path.Combine(ServerFixture.RepoRoot, "run"));
            // a socket left by an earlier run would keep the new server from listening
            File.Delete(socket);
            ProcessStartInfo info = new ProcessStartInfo("fastcgi-mono-server4",
                "/applications=" + virtualPath + ":" + Path.Combine(ServerFixture.RepoRoot, webRoot) + "/ /socket=unix:" + socket);
            info.UseShellExecute = false;
            if (home != null)
            {
                info.EnvironmentVariables["HOME"] = home;
            }
            if (libraryPath != null)
            {
                info.EnvironmentVariables["LD_LIBRARY_PATH"] = Path.Combine(ServerFixture.RepoRoot, libraryPath);
            }
            fastCgi = Process.Start(info);
            for (int i = 0; i < 100 && !File.Exists(socket); i++)
            {
                Thread.Sleep(100);
            }
            Nginx("-e run/nginx-" + port + ".log");
            ServerFixture.WaitFor(port);
        }

        private void Nginx(string args)
        {
            using (Process nginx = Process.Start(new ProcessStartInfo("nginx", "-p " + ServerFixture.RepoRoot + "/ -c " + conf + " " + args) { UseShellExecute = false }))
            {
                nginx.WaitForExit();
            }
        }

        public void Dispose()
        {
            if (fastCgi == null)
            {
                return;
            }
            Nginx("-s stop");
            // nginx stops in the background; the next app can't bind the port until it has
            for (int i = 0; i < 100 && ServerFixture.Listening(port); i++)
            {
                Thread.Sleep(100);
            }
            if (!fastCgi.HasExited)
            {
                fastCgi.Kill();
                fastCgi.WaitForExit();
            }
        }
    }

    /// <summary>
    /// The device program (stubs/Devices) simulating the devices at addresses, their files in folder,
    /// unless the last of them answers on port already; Dispose stops what it started.
    /// </summary>
    public sealed class DeviceProgram : IDisposable
    {
        private readonly Process devices;

        public DeviceProgram(string folder, int port, params string[] addresses)
        {
            string last = addresses[addresses.Length - 1];
            if (ServerFixture.Listening(port, last))
            {
                return;
            }
            devices = ServerFixture.StartMono(Path.Combine(ServerFixture.RepoRoot, "stubs/Devices/bin/Debug/Devices.exe"),
                "--folder " + folder + " " + string.Join(" ", addresses));
            ServerFixture.WaitFor(port, last);
        }

        public void Dispose()
        {
            if (devices != null && !devices.HasExited)
            {
                devices.Kill();
                devices.WaitForExit();
            }
        }
    }

    [CollectionDefinition("Server")]
    public class ServerCollection : ICollectionFixture<ServerFixture>
    {
    }
}
