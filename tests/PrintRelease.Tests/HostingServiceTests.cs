using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Xml;
using Xunit;

namespace PrintReleaseTests
{
    /// <summary>
    /// The hosting service (015) started and stopped under mono-service, as the README does.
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
                doc.LoadXml(Encoding.UTF8.GetString(client.UploadData(Url, Encoding.UTF8.GetBytes(xml))));
                return doc;
            }
        }

        /// <summary>Whether a UDP socket is bound to port (Mono lets a test socket bind beside it).</summary>
        private static bool UdpInUse(int port)
        {
            return File.ReadAllText("/proc/net/udp").Contains(":" + port.ToString("X4") + " ");
        }

        [Fact]
        public void ServiceServesTheWebServiceAndClosesItsPortsOnStop()
        {
            Database.AddDevice("Hosted MFD", "127.0.0.64", "00007F000040", true, 2);
            string dir = Path.Combine(ServerFixture.RepoRoot, "015_PrintReleaseHostingService/bin/Debug");
            string lockFile = Path.Combine(Path.GetTempPath(), "printrelease-hosting-" + Guid.NewGuid().ToString("N") + ".lock");
            Process.Start(new ProcessStartInfo("mono-service", "-l:" + lockFile + " -d:" + dir + " PrintReleaseHostingService.exe") { UseShellExecute = false }).WaitForExit();
            ServerFixture.WaitFor(2505);
            string pid = File.ReadAllText(lockFile).Trim();
            try
            {
                XmlDocument capabilities = Post("<MOMEAI message=\"DeviceCapabilities\" type=\"Request\" deviceid=\"\" macAddress=\"\">" +
                    "<URL>http://127.0.0.1:2506/Client.aspx</URL><MACADDRESS>00:00:7F:00:00:40</MACADDRESS></MOMEAI>");
                XmlDocument strings = Post("<MOMEAI message=\"GetLanguageStrings\" type=\"Request\" deviceid=\"1\" macAddress=\"00007F000040\"><LANGUAGE>gb</LANGUAGE></MOMEAI>");

                Assert.Equal("Licensed", capabilities.SelectSingleNode("/MOMEAI/RESULT").InnerText);
                Assert.Equal("You have been logged out.", strings.SelectSingleNode("/MOMEAI/STRING[@code='45031']").InnerText);
                for (int i = 0; i < 50 && !UdpInUse(6320); i++)
                {
                    Thread.Sleep(200);
                }
                Assert.True(UdpInUse(6320));
            }
            finally
            {
                // mono-service stops the service on SIGTERM; it is not this process's child.
                Process.Start("kill", pid).WaitForExit();
                for (int i = 0; i < 100 && Directory.Exists("/proc/" + pid); i++)
                {
                    Thread.Sleep(200);
                }
            }

            Assert.False(Directory.Exists("/proc/" + pid));
            Assert.False(ServerFixture.Listening(2505));
            Assert.False(UdpInUse(6320));
        }
    }
}
