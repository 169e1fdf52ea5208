/*
 * Integration tests drive the ValdaRex app over HTTP, through simulated devices steered by files,
 * and through the database. ValdaRexFixture runs the device program for seven loopback addresses
 * and the app on :2536 for the whole class. The tests share helpers: Activate says Hello, adds a
 * device row, then pushes the Discover and Activate messages the service builds. Command drops a
 * command file that a device acts on, and Log reads that device's osa.log. Until polls for slow
 * results. Addresses .70 and .71 are reused by several tests, so device logs and rows carry over
 * between tests; helpers therefore count log lines before acting, and AddUser clears a user before
 * recreating it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Xml;
using PrintReleaseWebService;
using Xunit;

namespace PrintReleaseTests
{
    /// <summary>
    /// What the ValdaRex app's jobs need, each started here unless it is already listening: the
    /// device program with the ValdaRex devices (127.0.0.70-76), the hosting service with the web
    /// service on :2505, and the app itself behind nginx on :2536.
    /// </summary>
    public class ValdaRexFixture : IDisposable
    {
        /// <summary>
        /// Taken from ServerFixture so that the device folder and the spooler stub resolve against
        /// the same repository root.
        /// </summary>
        public static readonly string Root = ServerFixture.RepoRoot;
        /// <summary>
        /// Each device address has files here: a command file ADDRESS.osa, a copy trigger
        /// ADDRESS.copy, and a folder holding its osa.log and the .prn files it prints.
        /// </summary>
        public readonly string DevicesFolder = Path.Combine(Root, "run/valdarex-devices");
        private readonly DeviceProgram devices;
        private readonly WebApp app;

        public ValdaRexFixture()
        {
            // The held queue's folder is created before anything starts; CreateDirectory does
            // nothing when the folder already exists, so a rerun does not fail here.
            Directory.CreateDirectory(ServerFixture.QueueFolder(ValdaRexAppTests.Queue));
            devices = new DeviceProgram(DevicesFolder, 10080, "127.0.0.70", "127.0.0.71", "127.0.0.72", "127.0.0.73", "127.0.0.74", "127.0.0.75", "127.0.0.76");
            // The port matches the App constant that every request and Hello URL is built from.
            app = new WebApp(2536, "ValdaRex/WebSite", "ValdaRex/deploy/nginx.conf");
        }

        public void Dispose()
        {
            // Torn down in the reverse order of creation: the app first, then the devices.
            app.Dispose();
            devices.Dispose();
        }
    }

    /// <summary>
    /// The ValdaRex device app served on :2536, tried the way it is used: the web service's own
    /// builders and card-reader events push to Client.asmx/Receiver, the panel's requests come from
    /// the device's own address with the panel's session cookie, and the simulated devices call
    /// MFPSink.asmx when told to (a command in run/valdarex-devices/ADDRESS.osa, their steps in
    /// ADDRESS/osa.log). The panel's browser is ObrefenAppTests' Panel, given full URLs. The app
    /// learns a device from its Hello, so each test's device says Hello before it is discovered.
    /// </summary>
    [Collection("Server")]
    public class ValdaRexAppTests : IClassFixture<DirectoryFixture>, IClassFixture<HostingFixture>, IClassFixture<ValdaRexFixture>
    {
        /// <summary>
        /// Base of every panel and Receiver URL and of the MFPSink URL handed to devices in Hello,
        /// so device log lines end with App + "MFPSink.asmx".
        /// </summary>
        private const string App = "http://127.0.0.1:2536/";
        /// <summary>
        /// Public and const so the fixture can create the queue folder before any test instance
        /// exists.
        /// </summary>
        public const string Queue = "ValdaRexHeld";
        private readonly ValdaRexFixture fixture;
        /// <summary>
        /// Used only to build outgoing XML messages and to raise card-reader events, never called
        /// over HTTP.
        /// </summary>
        private readonly PrintRelease service = new PrintRelease();

        public ValdaRexAppTests(ValdaRexFixture fixture)
        {
            this.fixture = fixture;
        }

        /// <summary>
        /// The device says Hello, gets a fresh licensed row (platform 4) with its card reader, and is
        /// discovered and activated as the server does when the device is saved.
        /// </summary>
        private int Activate(string address, bool deviceLock = false)
        {
            // Steps run in this order: Hello, then a database row, then Discover, then Activate.
            // The Activate message carries the row's id and the MAC that Database.Mac gives for
            // the address.
            Hello(address);
            int id = Database.AddAppDevice("ValdaRex", address, 4, Queue, deviceLock);
            Push(service.BuildDiscover("", address));
            // deviceLock goes both into the row and into the activation message; the tests that
            // need the lock (.71 and .74) pass true.
            Push(service.BuildActivateConfigAndLicense(Database.Mac(address), id.ToString(), true, false, deviceLock));
            return id;
        }

        private void Hello(string address)
        {
            // Hello lines already in the log are counted first, so the wait sees a new Hello even
            // if this device greeted in an earlier test.
            int hellos = Log(address).Count(l => l.Contains(" Hello "));
            Command(address, "hello " + App + "MFPSink.asmx");
            // The result of Until is ignored: if no new Hello appears within about 15 s, Hello
            // returns anyway and a later assertion fails instead.
            Until(() => Log(address), l => l.Count(s => s.Contains(" Hello ")) > hellos);
        }

        private static string Push(string xml)
        {
            return new Panel("127.0.0.1").Send(App + "Client.asmx/Receiver", Encoding.UTF8.GetBytes(xml), "text/xml");
        }

        private static string AddUser(string name, string pin, string card)
        {
            // Counters are removed while the Users row still exists, because the subquery finds
            // the UserID through that row; once the user is deleted, that user's counters could no
            // longer be matched. Clearing both makes AddUser repeatable, so a name used in two
            // tests (carol) or on a rerun starts with no copies.
            Database.Run("DELETE FROM Counters WHERE UserID IN (SELECT UserID FROM Users WHERE UserName = @p0)", name);
            Database.Run("DELETE FROM Users WHERE UserName = @p0", name);
            // The full name is "ValdaRex " + name, which is the text the panel assertions look
            // for.
            Database.AddUser(name, "ValdaRex " + name, pin, card);
            return name;
        }

        private void Command(string address, string command)
        {
            // Overwrites any command still waiting for this address, so a device holds one pending
            // command at a time. The deferred-logout test treats the file's disappearance as the
            // device having taken it.
            File.WriteAllText(Path.Combine(fixture.DevicesFolder, address + ".osa"), command);
        }

        private List<string> Log(string address)
        {
            string file = Path.Combine(fixture.DevicesFolder, address, "osa.log");
            // A device that has never logged yields an empty list, so counts of earlier lines
            // start at zero.
            return File.Exists(file) ? File.ReadAllLines(file).ToList() : new List<string>();
        }

        /// <summary>
        /// Reads once, then up to 75 more times at 200 ms intervals (about 15 s). It returns the
        /// last value whether or not done holds, so callers assert on what it returns.
        /// </summary>
        private static T Until<T>(Func<T> read, Func<T, bool> done)
        {
            T value = read();
            for (int i = 0; i < 75 && !done(value); i++)
            {
                Thread.Sleep(200);
                value = read();
            }
            return value;
        }

        /// <summary>Starts at the panel and logs in with the fields of the login form; the page it ends on.</summary>
        private static string Login(Panel panel, Dictionary<string, string> fields)
        {
            // The startup screen is fetched first, with License=Ok, so that the Login click acts
            // on the login page in this panel's session.
            panel.Get(App + "StartupScreen.aspx?License=Ok");
            return panel.Click("Login", fields);
        }

        private static Dictionary<string, string> Pin(string pin)
        {
            // The PIN login form: action PIN with the PIN in txtPIN.
            return new Dictionary<string, string> { { "action", "PIN" }, { "txtPIN", pin } };
        }

        private string Submit(string user, string text)
        {
            // The job body goes into a temp file. The stub gets the queue, the user twice, the
            // document name user + ".txt", and that file, and prints the job id on stdout.
            string file = Path.GetTempFileName();
            File.WriteAllText(file, text);
            Process submit = Process.Start(new ProcessStartInfo(Path.Combine(ValdaRexFixture.Root, "stubs/Spooler/bin/submit"),
                Queue + " " + user + " " + user + ".txt " + file) { UseShellExecute = false, RedirectStandardOutput = true });
            // Standard output is read to the end before WaitForExit, so a full pipe cannot block
            // the child while the test waits for it.
            string id = submit.StandardOutput.ReadToEnd().Trim();
            submit.WaitForExit();
            return id;
        }

        private static int Copies(string user)
        {
            object sum = Database.Run("SELECT SUM(Count) FROM Counters WHERE UserID = (SELECT UserID FROM Users WHERE UserName = @p0)", user);
            // When a user has no Counters rows, SUM gives NULL, which comes back as DBNull and is
            // counted as 0; rows of 3 and 5 would give 8.
            return sum is DBNull ? 0 : Convert.ToInt32(sum);
        }

        // V1 Client.asmx Receiver

        [Fact]
        public void DiscoverAnswersTheDeviceCapabilities()
        {
            // The device greets first so the app knows it when Discover arrives.
            Hello("127.0.0.70");

            XmlDocument answer = new XmlDocument();
            // Receiver answers the pushed Discover with an XML document, which is parsed here.
            answer.LoadXml(Push(service.BuildDiscover("", "127.0.0.70")));

            Assert.Equal("DeviceCapabilities", answer.DocumentElement.GetAttribute("message"));
            // The capabilities name the app's own Receiver as the URL to reach the device through.
            Assert.Equal("http://127.0.0.1:2536/Client.asmx/Receiver", answer.SelectSingleNode("//URL").InnerText);
            Assert.Equal(Database.Mac("127.0.0.70"), answer.SelectSingleNode("//MACADDRESS").InnerText);
            Assert.Contains("CopyAccounting", answer.SelectNodes("//IMPLEMENTS").Cast<XmlNode>().Select(n => n.InnerText));
        }

        [Fact]
        public void ActivateLicensesTheDevice()
        {
            Activate("127.0.0.70");

            // After activation the startup screen offers the PIN field, the sign that the licence
            // took.
            Assert.Contains("id=\"txtPIN\"", new Panel("127.0.0.70").Get(App + "StartupScreen.aspx?License=Ok"));
        }

        [Fact]
        public void DeactivateRevokesTheLicence()
        {
            int id = Activate("127.0.0.72");

            // Deactivation uses the same MAC and row id that activation used.
            Push(service.BuildDeActivateConfigAndLicense(Database.Mac("127.0.0.72"), id.ToString()));

            Assert.Contains("This device is not yet configured.", new Panel("127.0.0.72").Get(App + "StartupScreen.aspx"));
        }

        [Fact]
        public void UserIdentifiedAtTheCardReaderLogsTheUserIn()
        {
            Activate("127.0.0.70");
            AddUser("valdarex-reader", "", "VRCARD1");
            Panel panel = new Panel("127.0.0.70");
            // The panel opens its session before the swipe, so the swipe has a session to log in.
            panel.Get(App + "StartupScreen.aspx?License=Ok");

            // The card reader is addressed as "R" plus the device's MAC.
            service.ExternalCardReaderEvent("127.0.0.9", "R" + Database.Mac("127.0.0.70"), "VRCARD1");

            // The NetworkCardReader action logs in the user whose card was swiped at the reader.
            Assert.Contains("ValdaRex valdarex-reader", panel.Click("Login", new Dictionary<string, string> { { "action", "NetworkCardReader" } }));

            // a swipe at a device the app has not been activated for yet (127.0.0.76) is kept for it
            Hello("127.0.0.76");
            int id = Database.AddAppDevice("ValdaRex", "127.0.0.76", 4, Queue);
            AddUser("valdarex-early", "", "VRCARD6");
            // This swipe happens before Discover and Activate; the print list must still show the
            // user once the device is activated, with no Login click.
            service.ExternalCardReaderEvent("127.0.0.9", "R" + Database.Mac("127.0.0.76"), "VRCARD6");
            Push(service.BuildDiscover("", "127.0.0.76"));
            Push(service.BuildActivateConfigAndLicense(Database.Mac("127.0.0.76"), id.ToString(), true, false, false));

            Assert.Contains("ValdaRex valdarex-early", new Panel("127.0.0.76").Get(App + "PrintReleaseScreen.aspx"));
        }

        [Fact]
        public void ForceLogoutFromTheCardReaderEndsTheSession()
        {
            Activate("127.0.0.70");
            AddUser("valdarex-force", "", "VRCARD2");
            Panel panel = new Panel("127.0.0.70");
            service.ExternalCardReaderEvent("127.0.0.9", "R" + Database.Mac("127.0.0.70"), "VRCARD2");
            // The first swipe alone logs the user in; the print release page is fetched directly.
            Assert.Contains("ValdaRex valdarex-force", panel.Get(App + "PrintReleaseScreen.aspx"));

            // A second swipe of the same card at the same reader is expected to end the session.
            service.ExternalCardReaderEvent("127.0.0.9", "R" + Database.Mac("127.0.0.70"), "VRCARD2");

            Assert.DoesNotContain("ValdaRex valdarex-force", panel.Get(App + "PrintReleaseScreen.aspx"));
        }

        [Fact]
        public void ForceLogoutForAnotherUserKeepsTheSession()
        {
            int id = Activate("127.0.0.70");
            AddUser("valdarex-stays", "", "VRCARD4");
            Panel panel = new Panel("127.0.0.70");
            service.ExternalCardReaderEvent("127.0.0.9", "R" + Database.Mac("127.0.0.70"), "VRCARD4");

            // The force-logout message names a different user, so the logged-in session must
            // survive it.
            Push(service.createForceLogoutXML(id.ToString(), Database.Mac("127.0.0.70"), "someone-else"));

            Assert.Contains("ValdaRex valdarex-stays", panel.Get(App + "PrintReleaseScreen.aspx"));
        }

        // V2 panel

        [Fact]
        public void UserNameAndPasswordLoginUsesTheDirectory()
        {
            Activate("127.0.0.70");
            // carol has no PIN or card; the password is checked against the directory.
            AddUser("carol", "", "");

            string page = Login(new Panel("127.0.0.70"), new Dictionary<string, string>
                { { "action", "UserNamePassword" }, { "txtUsername", "carol" }, { "txtPassword", "Carol#2026" } });

            Assert.Contains("<p id=\"fullName\">ValdaRex carol</p>", page);
        }

        [Fact]
        public void PinLoginShowsThePrintList()
        {
            Activate("127.0.0.70");
            AddUser("valdarex-pin", "5251", "");

            string page = Login(new Panel("127.0.0.70"), Pin("5251"));

            Assert.Contains("<p id=\"fullName\">ValdaRex valdarex-pin</p>", page);
            // The print list page loads the jobs through AjaxHandler's PrintJobs action.
            Assert.Contains("AjaxHandler.aspx?Action=PrintJobs", page);
        }

        [Fact]
        public void CardLoginShowsThePrintList()
        {
            Activate("127.0.0.70");
            AddUser("valdarex-card", "", "VRCARD3");

            string page = Login(new Panel("127.0.0.70"), new Dictionary<string, string> { { "action", "CARD" }, { "card_number", "VRCARD3" } });

            Assert.Contains("<p id=\"fullName\">ValdaRex valdarex-card</p>", page);
        }

        [Fact]
        public void AnUnknownCardIsLearntWithTheUsersPassword()
        {
            Activate("127.0.0.70");
            AddUser("carol", "", "");
            Panel panel = new Panel("127.0.0.70");

            // An unknown card first gets the "not known" page. A username and password login in
            // the same session then ties that card to the user, which the database check confirms.
            string learn = Login(panel, new Dictionary<string, string> { { "action", "CARD" }, { "card_number", "VRNEWCARD" } });
            Assert.Contains("Your card is not known.", learn);
            string page = panel.Click("Login", new Dictionary<string, string>
                { { "action", "UserNamePassword" }, { "txtUsername", "carol" }, { "txtPassword", "Carol#2026" } });

            Assert.Contains("<p id=\"fullName\">ValdaRex carol</p>", page);
            Assert.Equal("VRNEWCARD", Database.Run("SELECT CardSerialNumber FROM Users WHERE UserName = 'carol'"));
        }

        [Fact]
        public void CostCentreChoiceLogsTheUserIn()
        {
            Activate("127.0.0.70");
            AddUser("valdarex-cc", "5252", "");
            Panel panel = new Panel("127.0.0.70");
            Login(panel, Pin("5252"));

            panel.Get(App + "CostCentres.aspx");
            // List values are sent with a leading "*", as selectedjobs is in the print and delete
            // tests.
            string page = panel.Click("OK", new Dictionary<string, string> { { "action", "Login" }, { "selectedCCs", "*CC1" } });

            Assert.Contains("<p id=\"fullName\">ValdaRex valdarex-cc</p>", page);
        }

        [Fact]
        public void TheJobListShowsTheUsersHeldJobs()
        {
            Activate("127.0.0.70");
            string user = AddUser("valdarex-list", "5253", "");
            string job = Submit(user, "held job for the list");
            Panel panel = new Panel("127.0.0.70");
            Login(panel, Pin("5253"));

            XmlDocument list = new XmlDocument();
            list.LoadXml(panel.Get(App + "AjaxHandler.aspx?Action=PrintJobs&BeginPage=0&MaxElements=100"));

            // The job is found by the PRINTJOB id equal to the id the spooler stub printed, and
            // its NAME is the document name given to submit.
            Assert.Equal(user + ".txt", list.SelectSingleNode("//PRINTJOB[@id='" + job + "']/NAME").InnerText);
        }

        [Fact]
        public void PrintingAJobSendsItToTheDevice()
        {
            Activate("127.0.0.70");
            string user = AddUser("valdarex-print", "5254", "");
            // A Guid makes the text unique, so a .prn left by an earlier run cannot match.
            string text = "print me at the ValdaRex device " + Guid.NewGuid();
            string job = Submit(user, text);
            Panel panel = new Panel("127.0.0.70");
            Login(panel, Pin("5254"));

            panel.Click("Print", new Dictionary<string, string> { { "selectedjobs", "*" + job }, { "action", "PrintAndDelete" }, { "totalElements", "1" } });

            // Polls the device's .prn files until one contains the text; Until returns null if
            // none does within about 15 s.
            Assert.NotNull(Until(() => Directory.GetFiles(Path.Combine(fixture.DevicesFolder, "127.0.0.70"), "*.prn")
                .Select(File.ReadAllText).FirstOrDefault(t => t.Contains(text)), t => t != null));
        }

        [Fact]
        public void DeletingAJobGoesThroughTheConfirmation()
        {
            Activate("127.0.0.70");
            string user = AddUser("valdarex-delete", "5255", "");
            string job = Submit(user, "held job to delete");
            Panel panel = new Panel("127.0.0.70");
            Login(panel, Pin("5255"));

            XmlDocument list = new XmlDocument();
            // A short page of the list is fetched only to read the totalElements attribute of
            // PRINTJOBS for the Delete form. The print release page is then loaded so the Delete
            // click acts from it.
            list.LoadXml(panel.Get(App + "AjaxHandler.aspx?Action=PrintJobs&BeginPage=0&MaxElements=7"));
            panel.Get(App + "PrintReleaseScreen.aspx");
            // The first Delete, sent with totalElements, returns a confirmation naming the
            // document; the second Delete, sent without it, confirms.
            string confirm = panel.Click("Delete", new Dictionary<string, string>
                { { "selectedjobs", "*" + job }, { "action", "Delete" }, { "totalElements", ((XmlElement)list.SelectSingleNode("//PRINTJOBS")).GetAttribute("totalElements") } });
            Assert.Contains("Delete these documents?", confirm);
            Assert.Contains(user + ".txt", confirm);
            panel.Click("Delete", new Dictionary<string, string> { { "selectedjobs", "*" + job }, { "action", "Delete" } });

            // Polls until the job leaves the list; the assertion checks the final read, so a job
            // still listed after about 15 s fails the test.
            Assert.DoesNotContain("PRINTJOB id=\"" + job + "\"", Until(() => panel.Get(App + "AjaxHandler.aspx?Action=PrintJobs&BeginPage=0&MaxElements=100"), r => !r.Contains("PRINTJOB id=\"" + job + "\"")));
        }

        [Fact]
        public void AFailedLoginShowsTheErrorScreen()
        {
            Activate("127.0.0.70");

            // No user added in these tests has this PIN.
            string page = Login(new Panel("127.0.0.70"), Pin("000000"));

            Assert.Contains("The login failed. Please try again.", page);
        }

        // V3 MFPSink

        [Fact]
        public void HelloSubscribesTheEventsOnTheDevice()
        {
            // Hello alone, with no activation, is enough for the subscriptions.
            Hello("127.0.0.73");

            List<string> log = Log("127.0.0.73");
            foreach (string eventId in new[] { "ON_USER_LOGOUT", "ON_JOB_STARTED", "ON_JOB_COMPLETED" })
            {
                // Each of the three events must be subscribed with the app's MFPSink URL.
                Assert.Contains(log, l => l.EndsWith("Subscribe " + eventId + " " + App + "MFPSink.asmx"));
            }
        }

        [Fact]
        public void GetUserInfoAnswersTheLoggedInUser()
        {
            Activate("127.0.0.71", true);
            AddUser("valdarex-info", "5256", "");

            string page = Login(new Panel("127.0.0.71"), Pin("5256"));

            Assert.Contains("Enabled for ValdaRex valdarex-info", page);
            // Under the device lock, logging in enables the device with the user name and full
            // name, as the device log records.
            Assert.Contains(Log("127.0.0.71"), l => l.EndsWith("EnableDevice valdarex-info ValdaRex valdarex-info"));
        }

        [Fact]
        public void LogoutAfterACopyRecordsTheCopies()
        {
            Activate("127.0.0.71", true);
            string user = AddUser("valdarex-copies", "5257", "");
            Login(new Panel("127.0.0.71"), Pin("5257"));

            // Completed-job events are counted before copying, so the wait below detects the new
            // one.
            int jobs = Log("127.0.0.71").Count(l => l.Contains(" Event ON_JOB_COMPLETED"));
            // Writing a count to ADDRESS.copy makes the device copy; the test expects that many
            // copies to be booked.
            File.WriteAllText(Path.Combine(fixture.DevicesFolder, "127.0.0.71.copy"), "3");
            Until(() => Log("127.0.0.71"), l => l.Count(s => s.Contains(" Event ON_JOB_COMPLETED")) > jobs);
            // The logout is sent only after the job has completed, so the copies are already known
            // when the user leaves.
            Command("127.0.0.71", "logout");

            Assert.Equal(3, Until(() => Copies(user), c => c > 0));
        }

        [Fact]
        public void LogoutWhileAJobRunsIsSentWhenItEnds()
        {
            Activate("127.0.0.74", true);
            string user = AddUser("valdarex-deferred", "5258", "");
            Login(new Panel("127.0.0.74"), Pin("5258"));

            File.WriteAllText(Path.Combine(fixture.DevicesFolder, "127.0.0.74.copy"), "8");
            // The .copy file vanishing marks the copy as started; the logout is sent while it is
            // still running.
            Until(() => File.Exists(Path.Combine(fixture.DevicesFolder, "127.0.0.74.copy")), copying => !copying);
            Command("127.0.0.74", "logout");
            Until(() => File.Exists(Path.Combine(fixture.DevicesFolder, "127.0.0.74.osa")), waiting => !waiting);
            // After the device has taken the logout, no copies may be booked yet, because the job
            // is still running. The eight are expected only once the job ends.
            Thread.Sleep(500);

            Assert.Equal(0, Copies(user));
            Assert.Equal(8, Until(() => Copies(user), c => c > 0));
        }

        [Fact]
        public void AuthenticateAnswersTheApplicationsAcl()
        {
            Hello("127.0.0.75");

            Command("127.0.0.75", "authenticate");

            // The answer line is the latest one containing " Authenticate " but not " Authenticate
            // to ", which tells it apart from the request line.
            string answer = Until(() => Log("127.0.0.75").LastOrDefault(l => l.Contains(" Authenticate ") && !l.Contains(" Authenticate to ")), l => l != null);
            Assert.Contains("<account-id>1</account-id>", answer);
            // The ACL gives account 1 and allows COPY only in monochrome.
            Assert.Contains("<mfp-feature sys-name=\"COPY\" allow=\"true\"><setting-constraints><property sys-name=\"color-mode\"><setting sys-name=\"MONOCHROME\">true</setting><setting sys-name=\"FULL-COLOR\">false</setting>", answer);
        }

        [Fact]
        public void AuthorizeAnswersTheDevicesLimits()
        {
            Hello("127.0.0.75");

            Command("127.0.0.75", "authorize");

            string answer = Until(() => Log("127.0.0.75").LastOrDefault(l => l.Contains(" Authorize ") && !l.Contains(" Authorize to ")), l => l != null);
            // The limits allow 500 monochrome copies.
            Assert.Contains("<limits sys-name=\"COPY\" color-mode=\"MONOCHROME\">500</limits>", answer);
        }

        [Fact]
        public void UnderTheLockThePanelsLogoutLeavesTheCopiesToTheDevice()
        {
            Activate("127.0.0.71", true);
            string user = AddUser("valdarex-panel-logout", "5259", "");
            Panel panel = new Panel("127.0.0.71");
            Login(panel, Pin("5259"));

            int jobs = Log("127.0.0.71").Count(l => l.Contains(" Event ON_JOB_COMPLETED"));
            File.WriteAllText(Path.Combine(fixture.DevicesFolder, "127.0.0.71.copy"), "2");
            Until(() => Log("127.0.0.71"), l => l.Count(s => s.Contains(" Event ON_JOB_COMPLETED")) > jobs);
            // The panel's own logout is posted as a form body. Under the lock the copies are still
            // booked, here through the device's logout that follows.
            panel.Send(App + "PrintReleaseScreen.aspx", Encoding.UTF8.GetBytes("action=Logout"), "application/x-www-form-urlencoded");
            Command("127.0.0.71", "logout");

            Assert.Equal(2, Until(() => Copies(user), c => c > 0));
        }

        [Fact]
        public void TheNetworkCardButtonLogsInTheUserSwipedAtTheReader()
        {
            Activate("127.0.0.70");
            AddUser("valdarex-network", "", "VRCARD5");
            Panel panel = new Panel("127.0.0.70");
            Dictionary<string, string> network = new Dictionary<string, string> { { "action", "NetworkCardReader" } };
            // The button is offered, but pressing it before any swipe gets the "not known" page.
            Assert.Contains("setAction('NetworkCardReader')", panel.Get(App + "StartupScreen.aspx?License=Ok"));
            Assert.Contains("Your card is not known.", panel.Click("Login", network));

            panel.Get(App + "StartupScreen.aspx?License=Ok");
            using (UdpClient reader = new UdpClient(new IPEndPoint(IPAddress.Parse("127.0.0.70"), 0)))
            {
                byte[] swipe = Encoding.ASCII.GetBytes("SNVRCARD5,R" + Database.Mac("127.0.0.70"));
                reader.Send(swipe, swipe.Length, "127.0.0.1", 6320);
            }
            // A new Panel, and so a new session, polls until the swipe has been taken; the first
            // panel then presses the network button.
            Until(() => new Panel("127.0.0.70").Get(App + "PrintReleaseScreen.aspx"), p => p.Contains("ValdaRex valdarex-network"));

            Assert.Contains("AjaxHandler.aspx?Action=PrintJobs", panel.Click("Login", network));
        }
    }
}
