/*
 * Drives the print server's job handling end to end: MOMEAI XML posted to the hosting service on
 * port 2505, UDP card swipes, and direct calls into the built assemblies. HostingFixture starts
 * the service once per test class when nothing answers on that port. It stops the service on
 * dispose only if it started it. PushListener stands in for a device app and takes one pushed
 * message per Next call. Each test seeds spooler queues and database rows and triggers one server
 * path. It then checks the reply, the spooler's held jobs, the pushed messages or the rows
 * written.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Xml;
using SupportFunctions;
using Xunit;

namespace PrintReleaseTests
{
    /// <summary>
    /// Runs the hosting service under mono-service for a class's tests, unless one answers on :2505.
    /// </summary>
    public class HostingFixture : IDisposable
    {
        /// <summary>
        /// Post and the tests that send from a device address through Panel both use this endpoint,
        /// and its port must match the one the constructor checks.
        /// </summary>
        public const string Url = "http://127.0.0.1:2505/PrintReleaseWebService/PrintRelease.asmx/PrintReleaseFunction";
        /// <summary>
        /// The built service folder under the repository root. It is mono-service's working
        /// directory, the activation test loads the executable from it, and the swipe test reads
        /// Logs/PrintRelease.log under it.
        /// </summary>
        public static readonly string ServiceDir = Path.Combine(ServerFixture.RepoRoot, "PrintReleaseHostingService/bin/Debug");
        /// <summary>
        /// Set only when this fixture started the service. It stays null when something already
        /// answered on 2505, and that tells Dispose not to stop a service it does not own.
        /// </summary>
        private readonly string lockFile;

        public HostingFixture()
        {
            if (!ServerFixture.Listening(2505))
            {
                // A fresh name on every start, so two runs never share a lock file; Dispose reads
                // the process id back from it.
                lockFile = Path.Combine(Path.GetTempPath(), "printrelease-hosting-" + Guid.NewGuid().ToString("N") + ".lock");
                // WaitForExit waits only for the mono-service command to return; the WaitFor call
                // on the same port is what holds the tests until the service answers.
                Process.Start(new ProcessStartInfo("mono-service", "-l:" + lockFile + " -d:" + ServiceDir + " PrintReleaseHostingService.exe") { UseShellExecute = false }).WaitForExit();
                ServerFixture.WaitFor(2505);
            }
        }

        /// <summary>
        /// Sends the request as a UTF-8 POST with text/xml and parses the reply. A reply that is
        /// not XML makes LoadXml throw, which fails the calling test. Each call gets its own
        /// WebClient, so calls share no headers.
        /// </summary>
        public static XmlDocument Post(string xml)
        {
            using (WebClient client = new WebClient())
            {
                client.Headers[HttpRequestHeader.ContentType] = "text/xml";
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(Encoding.UTF8.GetString(client.UploadData(Url, Encoding.UTF8.GetBytes(xml))));
                return doc;
            }
        }

        public void Dispose()
        {
            // There is nothing to stop when the service was already running or the lock file is
            // gone.
            if (lockFile != null && File.Exists(lockFile))
            {
                string pid = File.ReadAllText(lockFile).Trim();
                // After the kill, the loop polls /proc/<pid> every 200 ms, up to 100 times (about
                // 20 s), so the process has gone before the fixture is finished.
                Process.Start("kill", pid).WaitForExit();
                for (int i = 0; i < 100 && Directory.Exists("/proc/" + pid); i++)
                {
                    Thread.Sleep(200);
                }
            }
        }
    }

    /// <summary>
    /// Receives what the service pushes to a device app, on address:port, as the app would.
    /// </summary>
    public sealed class PushListener : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();

        public PushListener(string address, int port)
        {
            // The prefix fixes both address and port, so only pushes sent to that exact address
            // arrive here; tests use the address they wrote as the device's ServerIPAddress.
            listener.Prefixes.Add("http://" + address + ":" + port + "/");
            listener.Start();
        }

        /// <summary>The next pushed message's XML, or null after the timeout.</summary>
        public XmlDocument Next(int timeoutSeconds = 15)
        {
            // Begins one accept and waits on its handle. If no request comes within timeoutSeconds
            // × 1000 ms, it returns null, so a missing push shows up as a null document.
            IAsyncResult wait = listener.BeginGetContext(null, null);
            if (!wait.AsyncWaitHandle.WaitOne(timeoutSeconds * 1000))
            {
                return null;
            }
            HttpListenerContext context = listener.EndGetContext(wait);
            string body = new StreamReader(context.Request.InputStream, Encoding.UTF8).ReadToEnd();
            // The response is closed before the body is parsed, so the pushing service gets its
            // answer even when LoadXml then throws on a body that is not XML.
            context.Response.Close();
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(body);
            return doc;
        }

        public void Dispose()
        {
            listener.Close();
        }
    }

    /// <summary>
    /// The print server's jobs, through the running hosting service: job lists, releases, card
    /// swipes, the purge and the activation timer.
    /// </summary>
    [Collection("Server")]
    public class PrintServerJobTests : IClassFixture<SpoolerFixture>, IClassFixture<DirectoryFixture>, IClassFixture<HostingFixture>
    {
        /// <summary>
        /// Only the spooler fixture is injected, but xUnit still constructs the directory and
        /// hosting fixtures for the class through IClassFixture, and that constructor is what
        /// starts the service.
        /// </summary>
        private readonly SpoolerFixture spooler;

        public PrintServerJobTests(SpoolerFixture spooler)
        {
            this.spooler = spooler;
        }

        /// <summary>A queue with an InputQueues row and the fixture's device on it; returns the DeviceID.</summary>
        private int DeviceOnNewQueue(string queue, string mac)
        {
            // SCOPE_IDENTITY returns the new InputQueues row's identity, which AddDevice takes as
            // the device's queue. Any device already at the fixture address is deleted first, so
            // only one device row holds that address.
            int queueID = Convert.ToInt32(Database.Run("INSERT INTO InputQueues (InputQueue) VALUES (@p0); SELECT SCOPE_IDENTITY()", queue));
            Database.Run("DELETE FROM Devices WHERE IPAddress = @p0", SpoolerFixture.Address);
            return Database.AddDevice("Release MFD " + queue, SpoolerFixture.Address, mac, true, 2, queueID);
        }

        /// <summary>
        /// The request is concatenated without escaping, so user names must contain no XML special
        /// characters. BEGINPAGE is a zero-based page index and MAXELEMENTS repeats the page size.
        /// With three jobs and size 2, page 0 holds the first two jobs and page 1 the third.
        /// </summary>
        private static XmlDocument GetJobList(int device, string user, int page, int size)
        {
            return HostingFixture.Post("<MOMEAI message=\"GetJobList\" type=\"Request\" deviceid=\"" + device + "\" macAddress=\"\"><USER id=\"" + user + "\"/>" +
                "<BEGINPAGE pageSize=\"" + size + "\">" + page + "</BEGINPAGE><MAXELEMENTS>" + size + "</MAXELEMENTS></MOMEAI>");
        }

        /// <summary>
        /// Document names in reply order; the array is empty when the reply has no PRINTJOB
        /// elements.
        /// </summary>
        private static string[] Documents(XmlDocument list)
        {
            return list.SelectNodes("//PRINTJOB/NAME").Cast<XmlNode>().Select(n => n.InnerText).ToArray();
        }

        /// <summary>
        /// True while the spooler still lists the job id among the user's jobs in that queue.
        /// </summary>
        private static bool Held(string queue, string user, int id)
        {
            PrintAPI api = new PrintAPI();
            api.GetJobs(queue, user);
            return api.jobInfoList.Cast<PrintAPI.JOB_INFO_2>().Any(j => j.JobId == id);
        }

        [Fact]
        public void GetJobListPagesAUsersJobsInTheDevicesQueue()
        {
            string queue = spooler.NewQueue();
            int device = DeviceOnNewQueue(queue, "00007F00005B");
            // Three jobs for one user and one for another, so both paging and the per-user filter
            // show in the results.
            spooler.Submit(queue, "dora", "one.txt", "1");
            spooler.Submit(queue, "dora", "two.txt", "2");
            spooler.Submit(queue, "dora", "three.txt", "3");
            spooler.Submit(queue, "eric", "other.txt", "4");

            XmlDocument first = GetJobList(device, "dora", 0, 2);
            XmlDocument second = GetJobList(device, "dora", 1, 2);

            Assert.Equal(new[] { "one.txt", "two.txt" }, Documents(first));
            Assert.Equal(new[] { "three.txt" }, Documents(second));
            // totalElements counts all three of the user's jobs, not only the two on this page.
            Assert.Equal("3", ((XmlElement)first.SelectSingleNode("//PRINTJOBS")).GetAttribute("totalElements"));
            // A user with no jobs gets an empty list.
            Assert.Empty(Documents(GetJobList(device, "nojobs", 0, 2)));
        }

        [Fact]
        public void GetJobListForAGroupUserListsTheMembersJobs()
        {
            string queue = spooler.NewQueue();
            int device = DeviceOnNewQueue(queue, "00007F00005C");
            // The test writes no group membership, yet it expects the first two submitters' jobs
            // and not the third's.
            Database.Run("INSERT INTO Users (UserName, FullName, IsGroup) VALUES ('Print Group', 'Print Group', 1)");
            spooler.Submit(queue, "alice", "alice.txt", "a");
            spooler.Submit(queue, "bob", "bob.txt", "b");
            spooler.Submit(queue, "carol", "carol.txt", "c");

            // The names are sorted before comparing, so the order the group list returns does not
            // matter.
            Assert.Equal(new[] { "alice.txt", "bob.txt" }, Documents(GetJobList(device, "Print Group", 0, 10)).OrderBy(d => d).ToArray());
        }

        [Fact]
        public void ReleaseJobListPrintsKeepsAndDeletesAndLogsEachAction()
        {
            string queue = spooler.NewQueue();
            int device = DeviceOnNewQueue(queue, "00007F00005D");
            // Each body ends in a form feed and Arrived matches it whole, so the three contents
            // must differ.
            int keep = spooler.Submit(queue, "frank", "keep.txt", "keep me\f");
            int print = spooler.Submit(queue, "frank", "print.txt", "print me\f");
            int delete = spooler.Submit(queue, "frank", "delete.txt", "delete me\f");

            XmlDocument reply = HostingFixture.Post("<MOMEAI message=\"ReleaseJobList\" type=\"Request\" deviceid=\"" + device + "\" macAddress=\"\">" +
                "<PRINTJOBS numElements=\"3\"><PRINTJOB id=\"" + keep + "\" action=\"PrintAndKeep\"/><PRINTJOB id=\"" + print + "\" action=\"PrintAndDelete\"/>" +
                "<PRINTJOB id=\"" + delete + "\" action=\"Delete\"/></PRINTJOBS></MOMEAI>");

            Assert.Equal("success", ((XmlElement)reply.SelectSingleNode("//RESULT")).GetAttribute("type"));
            Assert.True(spooler.Arrived("keep me\f"));
            Assert.True(spooler.Arrived("print me\f"));
            // Deletion can lag behind the reply, so this polls up to 50 × 200 ms before the held
            // checks.
            for (int i = 0; i < 50 && Held(queue, "frank", delete); i++)
            {
                Thread.Sleep(200);
            }
            // PrintAndKeep leaves the job held, while PrintAndDelete and Delete both remove it.
            Assert.True(Held(queue, "frank", keep));
            Assert.False(Held(queue, "frank", print));
            Assert.False(Held(queue, "frank", delete));
            // Expects exactly one log row per action, limited to this queue. The two printing
            // actions must carry the device's MAC and their own ActionType; the delete is matched
            // by its ActionType alone. A missing row, or one with the wrong type, drops the count
            // below 3.
            Assert.Equal(3, Convert.ToInt32(Database.Run("SELECT COUNT(*) FROM Jobs WHERE Printer = @p0 AND ((JobName = 'keep.txt' AND ActionType = 3 AND DeviceMACAddress = '00007F00005D') " +
                "OR (JobName = 'print.txt' AND ActionType = 4 AND DeviceMACAddress = '00007F00005D') OR (JobName = 'delete.txt' AND ActionType = 2))", queue)));
        }

        [Fact]
        public void PurgeRemovesJobsPastTheQueuesPeriodAndAtItsTime()
        {
            string afterPeriod = spooler.NewQueue();
            string atTime = spooler.NewQueue();
            string untouched = spooler.NewQueue();
            // Three queues with one job each: one is purged by age, one by the time rule, and one
            // has neither rule due.
            int old = spooler.Submit(afterPeriod, "gina", "old.txt", "old");
            int due = spooler.Submit(atTime, "gina", "due.txt", "due");
            int kept = spooler.Submit(untouched, "gina", "kept.txt", "kept");
            // a period of 0 hours makes every held job old enough; the time rule is due a minute ago
            Database.Run("INSERT INTO InputQueues (InputQueue, DeleteAfterPeriod, DeleteAfterPeriodValue) VALUES (@p0, 1, 0)", afterPeriod);
            Database.Run("INSERT INTO InputQueues (InputQueue, DeleteAtTime, DeleteAtTimeValue, NextRunAtTime) VALUES (@p0, 1, @p1, @p2)",
                         atTime, DateTime.Now.AddMinutes(-1).ToString("HH:mm"), DateTime.Now.AddMinutes(-1));
            // Both rules are on, but the time rule is an hour away and the period is 24 hours, so
            // a job just submitted survives this run.
            Database.Run("INSERT INTO InputQueues (InputQueue, DeleteAtTime, DeleteAtTimeValue, NextRunAtTime, DeleteAfterPeriod, DeleteAfterPeriodValue) VALUES (@p0, 1, '00:00', @p1, 1, 24)",
                         untouched, DateTime.Now.AddHours(1));

            // Runs the purge once, in-process, against the test database, without waiting for the
            // service's timer.
            Utils.CheckJobsToDelete(Database.ConnectionString);

            Assert.False(Held(afterPeriod, "gina", old));
            Assert.False(Held(atTime, "gina", due));
            Assert.True(Held(untouched, "gina", kept));
            // Once the time rule has fired, its next run is moved into the future, so it does not
            // fire again at once.
            Assert.True((DateTime)Database.Run("SELECT NextRunAtTime FROM InputQueues WHERE InputQueue = @p0", atTime) > DateTime.Now);
            // One purge row for each removed job: the old job and the due job give 2.
            Assert.Equal(2, Convert.ToInt32(Database.Run("SELECT COUNT(*) FROM Jobs WHERE ActionType = 1 AND (Printer = @p0 OR Printer = @p1)", afterPeriod, atTime)));
        }

        [Fact]
        public void CardSwipeAtANetworkReaderPushesTheUserOrAFailToTheDeviceApp()
        {
            // The last argument is the card serial that the known swipe below sends.
            Database.AddUser("hanna", "Hanna Card", "", "SCARD9001");
            int device = Database.AddDevice("Swipe MFD", "127.0.0.94", "00007F00005E", true, 2);
            // Pushes for this device go to its ServerIPAddress, which is the PushListener's
            // address here.
            Database.Run("UPDATE Devices SET ServerIPAddress = '127.0.0.95' WHERE DeviceID = @p0", device);
            // The reader's MAC is the device's MAC with an R in front, the same form Swipe builds
            // in RenreRiaAppTests.
            string readerMac = "R00007F00005E";

            // the listener binds a moment after :2505 and ignores swipes in its first 2 s
            for (int i = 0; i < 50 && !File.ReadAllText("/proc/net/udp").Contains(":18B0 "); i++)
            {
                Thread.Sleep(200);
            }
            // /proc/net/udp lists local ports in hex, and 18B0 is 6320, the port the swipes go to.
            // The loop above waits up to 10 s for that socket; this sleep adds 2.5 s to get past
            // the listener's first 2 s.
            Thread.Sleep(2500);
            // A swipe datagram is ASCII: SN, the card serial, a comma, then the reader MAC.
            byte[] known = Encoding.ASCII.GetBytes("SNSCARD9001," + readerMac);
            byte[] unknown = Encoding.ASCII.GetBytes("SNNOSUCHCARD," + readerMac);
            using (UdpClient reader = new UdpClient())
            using (PushListener app = new PushListener("127.0.0.95", 2506))
            {
                reader.Send(known, known.Length, "127.0.0.1", 6320);
                XmlDocument identified = app.Next();
                // Read right after the first push, while the card is still the reader's current
                // one.
                string currentCard = (string)Database.Run("SELECT CurrentCardSerialNumber FROM CardReaders WHERE MACAddress = @p0", readerMac);
                Thread.Sleep(2500);
                // The same card again, 2.5 s later, ends the session with ForceLogout instead of
                // identifying the user again.
                reader.Send(known, known.Length, "127.0.0.1", 6320);
                XmlDocument loggedOut = app.Next();
                Thread.Sleep(2500);
                // A card that no user holds gets a fail result pushed instead of a user.
                reader.Send(unknown, unknown.Length, "127.0.0.1", 6320);
                XmlDocument failed = app.Next();

                Assert.Equal("UserIdentified", identified.DocumentElement.GetAttribute("message"));
                Assert.Equal("Hanna Card", identified.SelectSingleNode("//USER/NAME").InnerText);
                Assert.Equal("SCARD9001", currentCard);
                Assert.Equal("ForceLogout", loggedOut.DocumentElement.GetAttribute("message"));
                Assert.Equal("fail", ((XmlElement)failed.SelectSingleNode("//RESULT")).GetAttribute("type"));
            }

            // where no app listens the push fails, and the service says so
            Database.Run("UPDATE Devices SET ServerIPAddress = '127.0.0.99' WHERE DeviceID = @p0", device);
            // Only log text written after this point counts. The length is taken before the swipe
            // and the loop reads from that offset, so lines from earlier runs cannot satisfy the
            // check.
            string log = Path.Combine(HostingFixture.ServiceDir, "Logs/PrintRelease.log");
            long logged = new FileInfo(log).Length;
            Thread.Sleep(2500);
            using (UdpClient reader = new UdpClient())
            {
                reader.Send(known, known.Length, "127.0.0.1", 6320);
            }
            string added = "";
            for (int i = 0; i < 50 && !added.Contains("sendMessage"); i++)
            {
                Thread.Sleep(200);
                // Polls up to 50 × 200 ms for the failed push to appear in the log.
                added = File.ReadAllText(log).Substring((int)logged);
            }
            // The push target is built from the changed ServerIPAddress, port 2506 and
            // Client.aspx.
            Assert.Contains("sendMessage to http://127.0.0.99:2506/Client.aspx", added);
        }

        [Fact]
        public void CheckForCardKeepsAnUnknownCardAtTheDevicesReaderForLearning()
        {
            int device = Database.AddDevice("Check MFD", "127.0.0.98", "00007F000062", true, 2);
            // Puts a card on the device's own reader, found through the device's CardReaderID.
            Database.Run("UPDATE CardReaders SET CurrentCardSerialNumber = 'CHECK9001' WHERE CardReaderID = (SELECT CardReaderID FROM Devices WHERE DeviceID = @p0)", device);

            // Panel is given the device's own address, the same one stored on the device row.
            new Panel("127.0.0.98").Send(HostingFixture.Url, Encoding.UTF8.GetBytes("<MOMEAI message=\"CheckForCard\" type=\"Request\" deviceid=\"" + device + "\" macAddress=\"\"/>"), "text/xml");

            // The reader's current card is copied to the device's LastCardNumber, the column the
            // auto-learn test below seeds directly.
            Assert.Equal("CHECK9001", Database.Run("SELECT LastCardNumber FROM Devices WHERE DeviceID = @p0", device));
        }

        [Fact]
        public void ActivationIsBehindTheLicenceCountAndPushesDiscoverThenActivate()
        {
            // the timer pushes to every licensed device: this test's is the only one
            Database.Run("UPDATE Devices SET Licensed = 0");
            Database.AddDevice("Activated MFD", "127.0.0.92", "00007F00005F", true, 2);
            // Pushes go to the listener's address below, and PIN entry is allowed on the device.
            Database.Run("UPDATE Devices SET ServerIPAddress = '127.0.0.93', AllowPinEntry = 1 WHERE MACAddress = '00007F00005F'");
            // Loads the built service executable so the licence check and the activation method
            // can be called directly, without waiting for the timer.
            Assembly service = Assembly.LoadFrom(Path.Combine(HostingFixture.ServiceDir, "PrintReleaseHostingService.exe"));
            Type hosting = service.GetType("PrintReleaseHostingService.HostingService");

            // the refusing licence validator leaves no licences for the licensed devices
            Assert.False((bool)hosting.GetMethod("CheckLicenseCount").Invoke(null, new object[] { Database.ConnectionString }));

            using (PushListener app = new PushListener("127.0.0.93", 2506))
            {
                object instance = Activator.CreateInstance(hosting);
                // ActivateDevices is private and runs on its own thread, so this thread can take
                // the pushes as they arrive: Discover first, then ActivateConfigAndLicense.
                Thread activate = new Thread(() => hosting.GetMethod("ActivateDevices", BindingFlags.NonPublic | BindingFlags.Instance)
                                                          .Invoke(instance, new object[] { Database.ConnectionString }));
                activate.Start();
                XmlDocument discover = app.Next();
                XmlDocument activation = app.Next();
                // Waits at most 60 s; the assertions read only the two messages already received.
                activate.Join(60000);

                Assert.Equal("Discover", discover.DocumentElement.GetAttribute("message"));
                Assert.Equal("ActivateConfigAndLicense", activation.DocumentElement.GetAttribute("message"));
                Assert.Equal("00007F00005F", activation.DocumentElement.GetAttribute("macAddress"));
                // The comparison is ordered, so the enabled features must come in exactly this
                // order.
                Assert.Equal(new[] { "PrintJobRelease", "CardReader", "UserNamePassword", "PIN", "CardTrainingUserNamePassword" }, activation.SelectNodes("//ENABLE").Cast<XmlNode>().Select(n => n.InnerText));
            }
        }

        [Fact]
        public void LogoutRecordsA4AndA3CopiesTogether()
        {
            Database.AddUser("ida", "Ida Copies", "", "");
            int device = Database.AddDevice("Copy MFD", "127.0.0.96", "00007F000060", true, 2);

            // Two Copy counters in different paper formats are sent in one logout.
            new Panel("127.0.0.96").Send(HostingFixture.Url, Encoding.UTF8.GetBytes("<MOMEAI message=\"Logout\" type=\"Request\" deviceid=\"" + device + "\"><USER id=\"ida\"/><SESSIONRESULTS>" +
                "<COUNTER type=\"Copy\" format=\"A4\" color=\"bw\">3</COUNTER><COUNTER type=\"Copy\" format=\"A3\" color=\"bw\">1</COUNTER></SESSIONRESULTS></MOMEAI>"), "text/xml");

            // 3 A4 copies plus 1 A3 copy sum to 4, so both counters are stored, not just one per
            // type.
            Assert.Equal(4, Convert.ToInt32(Database.Run("SELECT SUM(Count) FROM Counters WHERE UserID = (SELECT UserID FROM Users WHERE UserName = 'ida')")));
        }

        [Fact]
        public void AutoLearnWithADomainUserNameLearnsTheCardForTheUser()
        {
            // Removes any earlier row, so the card check below reads this run's user.
            Database.Run("DELETE FROM Users WHERE UserName = 'alice'");
            Database.AddUser("alice", "Alice", "", "");
            int device = Database.AddDevice("Learn MFD", "127.0.0.97", "00007F000061", true, 2);
            // The card waiting to be learned is the device's LastCardNumber.
            Database.Run("UPDATE Devices SET LastCardNumber = 'LEARN9001' WHERE DeviceID = @p0", device);

            new Panel("127.0.0.97").Send(HostingFixture.Url, Encoding.UTF8.GetBytes("<MOMEAI message=\"AutoLearnCardWithCredentials\" type=\"Request\" deviceid=\"" + device + "\" macAddress=\"\">" +
                "<IDENTIFICATION type=\"UserNamePassword\"><USERNAME>PRINTRELEASE\\alice</USERNAME><PASSWORD>Alice#2026</PASSWORD></IDENTIFICATION></MOMEAI>"), "text/xml");

            // The user name was sent with a domain prefix, yet the card lands on the user stored
            // without it.
            Assert.Equal("LEARN9001", Database.Run("SELECT CardSerialNumber FROM Users WHERE UserName = 'alice'"));
        }
    }
}
