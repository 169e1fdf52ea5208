/*
 * Runs the hosting service as a separate daemon through mono-service and checks it from outside:
 * through a request to the web service on port 2505, through the card reader's UDP port 6320 as
 * listed in /proc/net/udp, and through the service's own log. Start launches the daemon with a
 * fresh lock file and reads its process id back from that file. Stop signals that id and waits for
 * it to leave /proc, so every Start here is paired with a Stop. Both tests use port 6320 and sit
 * in the Server collection, so xUnit runs them one at a time with the rest of that collection.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Xml;
using Xunit;

namespace PrintReleaseTests
{
    /// <summary>
    /// The hosting service started and stopped under mono-service, as the README does.
    /// </summary>
    [Collection("Server")]
    public class HostingServiceTests
    {
        private const string Url = "http://127.0.0.1:2505/PrintReleaseWebService/PrintRelease.asmx/PrintReleaseFunction";

        private static XmlDocument Post(string xml)
        {
            using (WebClient client = new WebClient())
            {
                client.Headers[HttpRequestHeader.ContentType] = "text/xml";
                XmlDocument doc = new XmlDocument();
                // The request body is encoded as UTF-8 and the reply is decoded as UTF-8; a reply
                // that is not well-formed XML makes LoadXml throw.
                doc.LoadXml(Encoding.UTF8.GetString(client.UploadData(Url, Encoding.UTF8.GetBytes(xml))));
                return doc;
            }
        }

        /// <summary>Whether a UDP socket is bound to port (Mono lets a test socket bind beside it).</summary>
        private static bool UdpInUse(int port)
        {
            // /proc/net/udp lists each socket's local address as hex address, colon, four-digit
            // hex port and a space, so port 6320 is searched for as ":18B0 ".
            return File.ReadAllText("/proc/net/udp").Contains(":" + port.ToString("X4") + " ");
        }

        /// <summary>Starts the service under mono-service; returns its process id.</summary>
        private static string Start()
        {
            // Each start gets its own lock file, so a file left over from an earlier run is never
            // read as this run's process id.
            string lockFile = Path.Combine(Path.GetTempPath(), "printrelease-hosting-" + Guid.NewGuid().ToString("N") + ".lock");
            // The launcher is waited on only until it has put the service in the background; the
            // service keeps running after this returns and is then waited on through its port.
            Process.Start(new ProcessStartInfo("mono-service", "-l:" + lockFile + " -d:" + HostingFixture.ServiceDir + " PrintReleaseHostingService.exe") { UseShellExecute = false }).WaitForExit();
            ServerFixture.WaitFor(2505);
            // mono-service writes the daemon's process id into the -l file; Trim drops the
            // surrounding whitespace before the id is handed to kill.
            return File.ReadAllText(lockFile).Trim();
        }

        private static void Stop(string pid)
        {
            // mono-service stops the service on SIGTERM; it is not this process's child.
            Process.Start("kill", pid).WaitForExit();
            // Waits up to 100 × 200 ms, about 20 seconds, for the process's /proc directory to
            // disappear; a process still running after that is left to the caller's assertions.
            for (int i = 0; i < 100 && Directory.Exists("/proc/" + pid); i++)
            {
                Thread.Sleep(200);
            }
        }

        [Fact]
        public void ServiceServesTheWebServiceAndClosesItsPortsOnStop()
        {
            Database.AddDevice("Hosted MFD", "127.0.0.64", "00007F000040", true, 2);
            string pid = Start();
            try
            {
                XmlDocument capabilities = Post("<MOMEAI message=\"DeviceCapabilities\" type=\"Request\" deviceid=\"\" macAddress=\"\">" +
                    "<URL>http://127.0.0.1:2506/Client.aspx</URL><MACADDRESS>00:00:7F:00:00:40</MACADDRESS></MOMEAI>");
                XmlDocument strings = Post("<MOMEAI message=\"GetLanguageStrings\" type=\"Request\" deviceid=\"1\" macAddress=\"00007F000040\"><LANGUAGE>gb</LANGUAGE></MOMEAI>");

                Assert.Equal("Licensed", capabilities.SelectSingleNode("/MOMEAI/RESULT").InnerText);
                Assert.Equal("You have been logged out.", strings.SelectSingleNode("/MOMEAI/STRING[@code='45031']").InnerText);
                // The UDP listener can bind after port 2505 already answers, so this polls for up
                // to 50 × 200 ms, about 10 seconds.
                for (int i = 0; i < 50 && !UdpInUse(6320); i++)
                {
                    Thread.Sleep(200);
                }
                Assert.True(UdpInUse(6320));
            }
            finally
            {
                // Stopping in finally frees ports 2505 and 6320 for later tests even when an
                // assertion above fails.
                Stop(pid);
            }

            // These checks run after Stop: the process is gone, and neither its HTTP port nor its
            // UDP port is still bound.
            Assert.False(Directory.Exists("/proc/" + pid));
            Assert.False(ServerFixture.Listening(2505));
            Assert.False(UdpInUse(6320));
        }

        [Fact]
        public void ACardReaderPortInUseIsLogged()
        {
            string log = Path.Combine(HostingFixture.ServiceDir, "Logs/PrintRelease.log");
            // Only text appended after this offset is searched, so a message an earlier run left
            // in the same log does not count; a missing log counts as length zero.
            long logged = File.Exists(log) ? new FileInfo(log).Length : 0;
            string added = "";
            // This socket holds port 6320 for the whole service run, so the service's own bind on
            // that port is expected to fail.
            using (Socket taken = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp) { ExclusiveAddressUse = true })
            {
                taken.Bind(new IPEndPoint(IPAddress.Any, 6320));
                string pid = Start();
                // Polls up to 50 × 200 ms for a card reader line; Stop runs whether or not one
                // appeared.
                for (int i = 0; i < 50 && !added.Contains("Card reader"); i++)
                {
                    Thread.Sleep(200);
                    added = File.ReadAllText(log).Substring((int)logged);
                }
                Stop(pid);
            }

            Assert.Contains("Card reader listener on port 6320 stopped", added);
        }
    }
}
