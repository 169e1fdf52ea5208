using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml;
using PrintReleaseWebService;
using SnmpSharpNet;
using Xunit;

namespace PrintReleaseTests
{
    /// <summary>
    /// What the Obrefen app's jobs need beside the database, the directory and the hosting service
    /// (their own fixtures), each started here unless it is already listening: the device program
    /// with three devices (.41 the panel device, .42 one whose licence is revoked, .43 one locked
    /// to the app's authentication server) and the app itself behind nginx on :2506/:2507. The app's process trusts
    /// the devices' certificates through a trust store of its own (HOME=run/obrefen-home).
    /// </summary>
    public class ObrefenFixture : IDisposable
    {
        public const string Panel = "127.0.0.41", Revoked = "127.0.0.42", Locked = "127.0.0.43";
        /// <summary>
        /// The held-job queue each app device is added with and the submit stub sends to; its
        /// folder is created in the constructor before any job is submitted.
        /// </summary>
        public const string Queue = "ObrefenHeld";
        public static readonly string Root = ServerFixture.RepoRoot;
        /// <summary>
        /// Each device keeps its files in a subfolder named by its address (smart_auth.pem,
        /// smart_auth.user, smart_auth.log, *.prn), and an address + ".copy" file at this folder's
        /// root drives its copy counter.
        /// </summary>
        public readonly string DevicesFolder = Path.Combine(Root, "run/obrefen-devices");
        private readonly DeviceProgram devices;
        private readonly WebApp app;

        public ObrefenFixture()
        {
            // the web service's pushes (sendMessage) leave their responses unread, so each holds a
            // connection to the app; more connections keep later pushes from this process waiting
            ServicePointManager.FindServicePoint(new Uri("http://127.0.0.1:2506/")).ConnectionLimit = 1000;
            Directory.CreateDirectory(ServerFixture.QueueFolder(Queue));
            Directory.CreateDirectory(Path.Combine(Root, "run/obrefen-home"));
            // Must come before the next step, which gathers every smart_auth.pem found anywhere
            // under DevicesFolder into one bundle.
            devices = new DeviceProgram(DevicesFolder, 443, Panel, Revoked, Locked);
            File.WriteAllText(Path.Combine(Root, "run/obrefen-devices.pem"),
                string.Concat(Directory.GetFiles(DevicesFolder, "smart_auth.pem", SearchOption.AllDirectories).Select(File.ReadAllText)));
            // Runs before the app is started, so the store under run/obrefen-home already holds
            // the devices' certificates when the app first reaches a device on 443.
            CertSync(Path.Combine(Root, "run/obrefen-devices.pem"));

            // The app is given the same home folder cert-sync wrote into, which is how it comes to
            // trust the devices.
            app = new WebApp(2506, "PrintReleaseObrefen/WebSite", "PrintReleaseObrefen/deploy/nginx.conf", home: Path.Combine(Root, "run/obrefen-home"));
        }

        /// <summary>Trusts the devices' certificates in the app's own store (HOME=run/obrefen-home).</summary>
        private static void CertSync(string pem)
        {
            // With --user the certificates go into the user's own store, which lives under HOME;
            // that is why HOME is pointed at the app's folder below.
            ProcessStartInfo info = new ProcessStartInfo("cert-sync", "--quiet --user " + pem);
            info.UseShellExecute = false;
            info.EnvironmentVariables["HOME"] = Path.Combine(Root, "run/obrefen-home");
            using (Process process = Process.Start(info))
            {
                process.WaitForExit();
            }
        }

        public void Dispose()
        {
            // Torn down in the reverse order of creation: first the app, then the devices it talks
            // to.
            app.Dispose();
            devices.Dispose();
        }
    }

    /// <summary>
    /// The Obrefen device app served on :2506, tried the way it is used: the web service's
    /// own builders and card-reader event push to Client.aspx, and the panel's requests come from the
    /// device's own address (the app tells devices apart by it), with the panel's session cookie.
    /// The web service answers on :2505 from the same database the test writes to.
    /// </summary>
    [Collection("Server")]
    public class ObrefenAppTests : IClassFixture<DirectoryFixture>, IClassFixture<HostingFixture>, IClassFixture<ObrefenFixture>
    {
        private readonly ObrefenFixture fixture;
        /// <summary>
        /// Used only to build messages and to raise card-reader events in this process; the app's
        /// answers come back over HTTP.
        /// </summary>
        private readonly PrintRelease service = new PrintRelease();

        public ObrefenAppTests(ObrefenFixture fixture)
        {
            this.fixture = fixture;
        }

        /// <summary>A fresh device row for the address (licensed, platform 2) and its reader.</summary>
        private static int AddDevice(string address, bool deviceLock)
        {
            return Database.AddAppDevice("Obrefen", address, 2, ObrefenFixture.Queue, deviceLock);
        }

        private static string AddUser(string name, string pin, string card)
        {
            // Removes the user of the same name and any user holding the same non-empty PIN, so a
            // PIN login finds exactly one user; an empty PIN matches no one here, so card-only
            // users never delete each other.
            Database.Run("DELETE FROM Users WHERE UserName = @p0 OR (PIN = @p1 AND PIN <> '')", name, pin);
            Database.AddUser(name, "Obrefen " + name, pin, card);
            return name;
        }

        /// <summary>Discover then activate the device as the server does when it is saved or started.</summary>
        private int Activate(string address, bool deviceLock)
        {
            int id = AddDevice(address, deviceLock);
            // Discover goes first, as it does on the server, so the app knows the device before it
            // is activated.
            Push(service.BuildDiscover("", address));
            if (deviceLock)
            {
                // the app locks a device only when it last left it unlocked; a restarted device
                // program forgets its lock, so unlock it first
                Push(service.BuildActivateConfigAndLicense(Database.Mac(address), id.ToString(), true, false, false));
            }
            // The last argument is the lock flag: with deviceLock true the device is first
            // activated unlocked and then locked, and with false it is activated unlocked only
            // once.
            Push(service.BuildActivateConfigAndLicense(Database.Mac(address), id.ToString(), true, false, deviceLock));
            // no one is left logged on at the device from an earlier test
            string user = new Panel(address).Get("Listener.aspx?Action=Login");
            if (user != "")
            {
                // Only a non-empty answer is logged out, so the next test starts with no session
                // at the device.
                Push(service.createForceLogoutXML(id.ToString(), Database.Mac(address), user));
            }
            return id;
        }

        private static string Push(string xml)
        {
            return new Panel("127.0.0.1").Send("Client.aspx", Encoding.UTF8.GetBytes(xml), "text/xml");
        }

        /// <summary>A card at the device's reader, through the web service's card-reader event.</summary>
        private void Swipe(string address, string card)
        {
            service.ExternalCardReaderEvent("127.0.0.9", "R" + Database.Mac(address), card);
        }

        private static string Until(Func<string> read, Func<string, bool> done)
        {
            // Reads once, then up to 50 more times 200 ms apart, about 10 seconds. The last value
            // is returned even if it never satisfied done, so a caller's assertion reports what
            // was actually seen, and a caller that ignores the result just waits.
            string value = read();
            for (int i = 0; i < 50 && !done(value); i++)
            {
                Thread.Sleep(200);
                value = read();
            }
            return value;
        }

        private static XmlDocument Xml(string text)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(text);
            return doc;
        }

        /// <summary>A smart_auth request to the app's authentication server, from the device's address.</summary>
        private static XmlDocument AuthServer(string address, string request, string fields)
        {
            // The request element is named by request and takes fields as raw inner XML, so values
            // are inserted without escaping.
            return Xml(new Panel(address).Send("http://127.0.0.1:2507/AuthServer.asmx", Encoding.UTF8.GetBytes(
                "<soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\"><soap:Body><" + request + " xmlns=\"http://www.obrefen.com/webservices/office/smart_auth/1\">"
                + fields + "</" + request + "></soap:Body></soap:Envelope>"), "text/xml; charset=utf-8"));
        }

        private static string Snmp(string address, string oid)
        {
            // An SNMP v2 get with the community "public"; a device whose agent does not answer
            // yields null, otherwise the first value is returned as text.
            Dictionary<Oid, AsnType> result = new SimpleSnmp(address, "public").Get(SnmpVersion.Ver2, new[] { oid });
            return result == null ? null : result.Values.First().ToString();
        }

        /// <summary>Logs in at the panel with a PIN; returns the page the login ends on.</summary>
        private static string PinLogin(Panel panel, string pin)
        {
            // Opens the start page, then the login page whose form Click reads its hidden fields
            // from, then posts the PIN with that form.
            panel.Get("Default.aspx?License=Ok");
            panel.Get("LdapLogin.aspx");
            return panel.Click("btnLogin", new Dictionary<string, string> { { "loginType", "PIN" }, { "txtPIN", pin } });
        }

        private static string Submit(string user, string text)
        {
            string file = Path.GetTempFileName();
            File.WriteAllText(file, text);
            // The stub gets the queue, the user as owner, user + ".txt" as the job name, and the
            // temp file as the data.
            Process submit = Process.Start(new ProcessStartInfo(Path.Combine(ObrefenFixture.Root, "stubs/Spooler/bin/submit"),
                ObrefenFixture.Queue + " " + user + " " + user + ".txt " + file) { UseShellExecute = false, RedirectStandardOutput = true });
            // Standard output is read to the end before WaitForExit, so a full pipe cannot block
            // the stub; the trimmed output is the job id the job list shows.
            string id = submit.StandardOutput.ReadToEnd().Trim();
            submit.WaitForExit();
            return id;
        }

        private string DeviceFile(string address, string name)
        {
            string path = Path.Combine(fixture.DevicesFolder, address, name);
            // Returns null when the file is missing; the lock tests wait for smart_auth.user to
            // become null as the sign that no one is logged on.
            return File.Exists(path) ? File.ReadAllText(path) : null;
        }

        // O1 Client.aspx

        [Fact]
        public void DiscoverAnswersTheDeviceCapabilities()
        {
            AddDevice(ObrefenFixture.Panel, false);

            XmlDocument answer = new XmlDocument();
            answer.LoadXml(Push(service.BuildDiscover("", ObrefenFixture.Panel)));

            Assert.Equal("DeviceCapabilities", answer.DocumentElement.GetAttribute("message"));
            Assert.Equal(Database.Mac(ObrefenFixture.Panel), answer.SelectSingleNode("//MACADDRESS").InnerText);
            Assert.Equal("http://127.0.0.1:2506/Client.aspx", answer.SelectSingleNode("//URL").InnerText);
            Assert.Contains("PrintJobRelease", answer.SelectNodes("//IMPLEMENTS").Cast<XmlNode>().Select(n => n.InnerText));
            // The capabilities answer is handed back to the web service as a device answer would
            // be, and the service reports the device as licensed.
            Assert.Equal("Licensed", service.CheckConnection(answer.OuterXml).SelectSingleNode("/MOMEAI/RESULT").InnerText);

            // a device that does not answer yet is described as the simulator, and as itself once it answers
            const string late = "127.0.0.45";
            Assert.Equal("Simulator", Xml(Push(service.BuildDiscover("", late))).SelectSingleNode("//MODEL").InnerText);
            // The using block keeps the late device running only for the second discover.
            using (new DeviceProgram(Path.Combine(ObrefenFixture.Root, "run/obrefen-late-device"), 443, late))
            {
                Assert.Equal(Database.Mac(late), Xml(Push(service.BuildDiscover("", late))).SelectSingleNode("//MACADDRESS").InnerText);
            }
        }

        [Fact]
        public void ActivateLicensesTheDeviceAndLocksItWhenConfigured()
        {
            Activate(ObrefenFixture.Locked, true);

            // A licensed device's startup poll answers "Ok"; the revoked-licence test below
            // expects "" instead.
            Assert.Equal("Ok", new Panel(ObrefenFixture.Locked).Get("Listener.aspx?Action=Startup"));
            Assert.Equal("secure", Snmp(ObrefenFixture.Locked, ".1.3.6.1.4.1.253.8.74.6.2.1.9.6.101.136.1"));
            Assert.Equal("127.0.0.1.2507", Snmp(ObrefenFixture.Locked, ".1.3.6.1.4.1.253.8.74.6.2.1.9.6.157.114.300"));
            Assert.Equal("/AuthServer.asmx", Snmp(ObrefenFixture.Locked, ".1.3.6.1.4.1.253.8.74.6.2.1.9.6.157.118.300"));
        }

        [Fact]
        public void DeactivateRevokesTheLicence()
        {
            int id = Activate(ObrefenFixture.Revoked, false);
            Assert.Equal("Ok", new Panel(ObrefenFixture.Revoked).Get("Listener.aspx?Action=Startup"));

            // Deactivating the device is expected to change the answers to both polls below.
            Push(service.BuildDeActivateConfigAndLicense(Database.Mac(ObrefenFixture.Revoked), id.ToString()));

            Assert.Equal("Revoked", new Panel(ObrefenFixture.Revoked).Get("Listener.aspx?Action=Login"));
            Assert.Equal("", new Panel(ObrefenFixture.Revoked).Get("Listener.aspx?Action=Startup"));
        }

        [Fact]
        public void UserIdentifiedAtTheCardReaderLogsTheUserInAtThePanel()
        {
            Activate(ObrefenFixture.Panel, false);
            string user = AddUser("obrefen-card", "", "OBRCARD1");
            Panel panel = new Panel(ObrefenFixture.Panel);
            // Gives the panel a session at the app before the swipe, so the login poll below has a
            // session to report on.
            panel.Get("Default.aspx?License=Ok");

            Swipe(ObrefenFixture.Panel, "OBRCARD1");

            Assert.Equal(user, Until(() => panel.Get("Listener.aspx?Action=Login"), r => r == user));
            panel.Get("LdapLogin.aspx");
            // The card button is posted with no fields of its own; the user already comes from the
            // swipe.
            Assert.Contains("Obrefen obrefen-card", panel.Click("btnCard", new Dictionary<string, string>()));
        }

        [Fact]
        public void ForceLogoutFromTheCardReaderEndsTheSession()
        {
            Activate(ObrefenFixture.Panel, false);
            string user = AddUser("obrefen-force", "", "OBRCARD2");
            Panel panel = new Panel(ObrefenFixture.Panel);
            Swipe(ObrefenFixture.Panel, "OBRCARD2");
            Until(() => panel.Get("Listener.aspx?Action=Login"), r => r == user);

            // Swiping the same card again while its user is logged on ends the session, which the
            // panel sees as ForceLogout on its next print-list poll.
            Swipe(ObrefenFixture.Panel, "OBRCARD2");

            Assert.Equal("ForceLogout", Until(() => panel.Get("Listener.aspx?Action=PrintList"), r => r == "ForceLogout"));
        }

        // O2 panel

        [Fact]
        public void PinLoginShowsTheUsersJobs()
        {
            Activate(ObrefenFixture.Panel, false);
            AddUser("obrefen-pin", "5150", "");

            string page = PinLogin(new Panel(ObrefenFixture.Panel), "5150");

            Assert.Contains("Obrefen obrefen-pin", page);
            Assert.Contains("AjaxHandler.aspx?Action=PrintJobs", page);
        }

        [Fact]
        public void UserNameAndPasswordLoginUsesTheDirectory()
        {
            Activate(ObrefenFixture.Panel, false);
            AddUser("carol", "", "");
            Panel panel = new Panel(ObrefenFixture.Panel);
            panel.Get("Default.aspx?License=Ok");
            panel.Get("LdapLogin.aspx");

            string page = panel.Click("btnLogin", new Dictionary<string, string>
                { { "loginType", "UserNamePassword" }, { "txtUsername", "carol" }, { "txtPassword", "Carol#2026" } });

            Assert.Contains("btnLogout", page);
            Assert.Equal("carol", panel.Get("Listener.aspx?Action=Login"));
        }

        [Fact]
        public void WrongPinGoesToTheErrorScreen()
        {
            Activate(ObrefenFixture.Panel, false);

            // No user is added with this PIN, so the login has no match.
            string page = PinLogin(new Panel(ObrefenFixture.Panel), "000000");

            Assert.Contains("The login failed. Please try again.", page);
        }

        [Fact]
        public void AnUnknownCardIsLearntAtTheNextLogin()
        {
            Activate(ObrefenFixture.Panel, false);
            AddUser("carol", "", "");
            Panel panel = new Panel(ObrefenFixture.Panel);
            panel.Get("Default.aspx?License=Ok");

            Swipe(ObrefenFixture.Panel, "OBRNEWCARD");
            // An unknown card is reported on the login poll as "Card Unknown"; AutoLearnCard.aspx
            // then links the card to the user who logs in next.
            Assert.Equal("Card Unknown", Until(() => panel.Get("Listener.aspx?Action=Login"), r => r == "Card Unknown"));
            panel.Get("AutoLearnCard.aspx");
            string page = panel.Click("btnLogin", new Dictionary<string, string>
                { { "loginType", "UserNamePassword" }, { "txtUsername", "carol" }, { "txtPassword", "Carol#2026" } });

            Assert.Contains("btnLogout", page);
            // The learnt card is stored on the user's row.
            Assert.Equal("OBRNEWCARD", Database.Run("SELECT CardSerialNumber FROM Users WHERE UserName = 'carol'"));
        }

        [Fact]
        public void CostCentreChoiceLogsTheUserIn()
        {
            Activate(ObrefenFixture.Panel, false);
            AddUser("obrefen-cc", "7170", "");
            Panel panel = new Panel(ObrefenFixture.Panel);
            PinLogin(panel, "7170");

            panel.Get("CostCenters.aspx");
            // Picking a cost centre completes the login that the PIN started.
            string page = panel.Click("btnLogin", new Dictionary<string, string> { { "selectedCCs", "*CC1" } });

            Assert.Contains("Obrefen obrefen-cc", page);
        }

        [Fact]
        public void TheJobListShowsTheUsersHeldJobs()
        {
            Activate(ObrefenFixture.Panel, false);
            string user = AddUser("obrefen-list", "8180", "");
            string job = Submit(user, "held job for the list");
            Panel panel = new Panel(ObrefenFixture.Panel);
            PinLogin(panel, "8180");

            XmlDocument list = new XmlDocument();
            // The list is XML whose PRINTJOB elements carry the spooler's job id as their id, so
            // the submitted job can be found by that id.
            list.LoadXml(panel.Get("AjaxHandler.aspx?Action=PrintJobs&BeginPage=0&MaxElements=100"));

            Assert.Equal(user + ".txt", list.SelectSingleNode("//PRINTJOB[@id='" + job + "']/NAME").InnerText);
        }

        [Fact]
        public void PrintingAJobSendsItToTheDevice()
        {
            Activate(ObrefenFixture.Panel, false);
            string user = AddUser("obrefen-print", "9190", "");
            // The Guid makes the text unique, so a .prn file left by an earlier run cannot satisfy
            // the search below.
            string text = "print me at the device " + Guid.NewGuid();
            string job = Submit(user, text);
            Panel panel = new Panel(ObrefenFixture.Panel);
            PinLogin(panel, "9190");

            // The job id is sent with a star in front, the same form the delete test uses.
            panel.Click("btnPrint", new Dictionary<string, string> { { "selectedjobs", "*" + job }, { "action", "PrintAndDelete" }, { "totalElements", "1" } });

            // Waits until some .prn file in the device's folder holds the text; until then the
            // lambda yields null.
            Assert.NotNull(Until(() => Directory.GetFiles(Path.Combine(fixture.DevicesFolder, ObrefenFixture.Panel), "*.prn")
                .Select(File.ReadAllText).FirstOrDefault(t => t.Contains(text)), t => t != null));
        }

        [Fact]
        public void DeletingAJobGoesThroughTheConfirmation()
        {
            Activate(ObrefenFixture.Panel, false);
            string user = AddUser("obrefen-delete", "2120", "");
            string job = Submit(user, "held job to delete");
            Panel panel = new Panel(ObrefenFixture.Panel);
            PinLogin(panel, "2120");

            // The list's totalElements attribute is read and sent back with the delete request, as
            // the panel's own page would send it.
            string total = ((XmlElement)Xml(panel.Get("AjaxHandler.aspx?Action=PrintJobs&BeginPage=0&MaxElements=7")).SelectSingleNode("//PRINTJOBS")).GetAttribute("totalElements");
            // Loads the screen whose form holds btnPrint, so Click posts that form's hidden
            // fields.
            panel.Get("PrintReleaseScreen.aspx");

            // DELETE only brings up the confirmation page, which names the job; the job is removed
            // by btnOk.
            string confirm = panel.Click("btnPrint", new Dictionary<string, string> { { "selectedjobs", "*" + job }, { "action", "DELETE" }, { "totalElements", total } });
            Assert.Contains(user + ".txt", confirm);
            panel.Click("btnOk", new Dictionary<string, string> { { "selectedjobs", "*" + job }, { "action", "Delete" }, { "selectAll", "" } });

            // Waits until the job id, in quotes, no longer appears in the list, then checks the
            // parsed list as well.
            Assert.Null(Xml(Until(() => panel.Get("AjaxHandler.aspx?Action=PrintJobs&BeginPage=0&MaxElements=100"), r => !r.Contains("\"" + job + "\"")))
                .SelectSingleNode("//PRINTJOB[@id='" + job + "']"));
        }

        [Fact]
        public void LogoutRecordsTheCopiesMade()
        {
            Activate(ObrefenFixture.Locked, true);
            string user = AddUser("obrefen-copies", "3130", "");
            Panel panel = new Panel(ObrefenFixture.Locked);
            PinLogin(panel, "3130");

            // The device program counts the copies written here and removes the file once done,
            // which the poll below waits for.
            File.WriteAllText(Path.Combine(fixture.DevicesFolder, ObrefenFixture.Locked + ".copy"), "3");
            Until(() => File.Exists(Path.Combine(fixture.DevicesFolder, ObrefenFixture.Locked + ".copy")) ? "copying" : "", r => r == "");
            panel.Click("btnLogout", new Dictionary<string, string>());

            // The copies made during the session are expected to be recorded against the user when
            // they log out.
            Assert.Equal(3, Convert.ToInt32(Database.Run("SELECT SUM(Count) FROM Counters WHERE UserID = (SELECT UserID FROM Users WHERE UserName = @p0)", user)));
        }

        [Fact]
        public void ALoginWithoutTheDevicesCountersRecordsNoCopies()
        {
            // An address outside the fixture, so this test controls when its device program runs.
            const string address = "127.0.0.44";
            string user = AddUser("obrefen-unread", "6160", "");
            using (new DeviceProgram(fixture.DevicesFolder, 443, address))
            {
                // The device program runs only while the device is activated and is gone again
                // before the login.
                Activate(address, true);
            }
            // the device's SNMP agent is away at the login and back for the logout
            Panel panel = new Panel(address);
            PinLogin(panel, "6160");
            // The device is back only for the logout, so its counters were never read at the
            // login.
            using (new DeviceProgram(fixture.DevicesFolder, 443, address))
            {
                panel.Click("btnLogout", new Dictionary<string, string>());
            }

            // No counter rows at all are expected, not rows with a count of zero.
            Assert.Equal(0, Convert.ToInt32(Database.Run("SELECT COUNT(*) FROM Counters WHERE UserID = (SELECT UserID FROM Users WHERE UserName = @p0)", user)));
        }

        [Fact]
        public void ListenerAnswersThePanelsPolls()
        {
            Activate(ObrefenFixture.Panel, false);
            AddUser("obrefen-poll", "4140", "");
            Panel panel = new Panel(ObrefenFixture.Panel);

            Assert.Equal("Ok", panel.Get("Listener.aspx?Action=Startup"));
            PinLogin(panel, "4140");
            Assert.Equal("obrefen-poll", panel.Get("Listener.aspx?Action=Login"));
            Assert.Equal("", panel.Get("Listener.aspx?Action=PrintList"));
            // An address with no device row gets an empty startup answer.
            Assert.Equal("", new Panel("127.0.0.99").Get("Listener.aspx?Action=Startup"));
        }

        [Fact]
        public void ARevokedLicenceStopsAtTheLicenceMessage()
        {
            int id = Activate(ObrefenFixture.Revoked, false);
            Push(service.BuildDeActivateConfigAndLicense(Database.Mac(ObrefenFixture.Revoked), id.ToString()));

            // Requested without License=Ok, so the app checks the licence and shows its message.
            string page = new Panel(ObrefenFixture.Revoked).Get("Default.aspx");

            Assert.Contains("The device license is not activated.", page);
        }

        // O3 device lock

        [Fact]
        public void ACardUnlocksTheLockedDeviceAndLogoutLocksIt()
        {
            Activate(ObrefenFixture.Locked, true);
            string user = AddUser("obrefen-lock", "", "OBRCARD3");

            Swipe(ObrefenFixture.Locked, "OBRCARD3");
            // Under the lock the swipe shows up in the device's own smart_auth.user file rather
            // than on the app's listener.
            Assert.Equal(user, Until(() => DeviceFile(ObrefenFixture.Locked, "smart_auth.user"), u => u == user));

            Swipe(ObrefenFixture.Locked, "OBRCARD3");
            // A second swipe clears that file, and the device's log records the ForceLogout.
            Assert.Null(Until(() => DeviceFile(ObrefenFixture.Locked, "smart_auth.user"), u => u == null));
            Assert.Contains("ForceLogout", DeviceFile(ObrefenFixture.Locked, "smart_auth.log"));
        }

        [Fact]
        public void TheLockedDeviceAsksForAPinAndLetsOnlyTheRightOneIn()
        {
            Activate(ObrefenFixture.Locked, true);
            AddUser("obrefen-prompt", "5250", "");
            // Each call posts one step of the device's prompt dialogue for the same session id.
            Func<string, string, XmlDocument> validate = (field, value) => AuthServer(ObrefenFixture.Locked, "ValidateAndContinueRequest",
                "<SessionID>panel-1</SessionID><LastFieldID>" + field + "</LastFieldID><LastFieldValue>" + value + "</LastFieldValue>");

            // An empty first step gets the PIN prompt.
            Assert.Equal("Please Enter Your PIN", validate("", "").GetElementsByTagName("ShortMessage")[0].InnerText);
            // A wrong PIN is refused and a right one returns the user's name.
            Assert.Equal("User authentication failed. Please try again.", validate("PIN", "0000").GetElementsByTagName("ShortMessage")[0].InnerText);
            Assert.Equal("obrefen-prompt", validate("PIN", "5250").GetElementsByTagName("NetworkUserName")[0].InnerText);
        }

        [Fact]
        public void UnderTheLockOnlyTheSessionsCopiesAreRecorded()
        {
            Activate(ObrefenFixture.Locked, true);
            string user = AddUser("obrefen-session", "", "OBRCARD4");
            string copy = Path.Combine(fixture.DevicesFolder, ObrefenFixture.Locked + ".copy");
            // While the copy file exists this yields "copying"; after that it yields the device's
            // SNMP counter value, which the waits below compare with "503".
            Func<string> copied = () => File.Exists(copy) ? "copying" : Snmp(ObrefenFixture.Locked, ".1.3.6.1.4.1.253.8.53.3.2.1.5.1");
            // Two copies are made before anyone logs on, so they must not count for the user.
            File.WriteAllText(copy, "2");
            Until(copied, r => r == "503");

            Swipe(ObrefenFixture.Locked, "OBRCARD4");
            Until(() => DeviceFile(ObrefenFixture.Locked, "smart_auth.user"), u => u == user);
            // Three copies are made inside the session; the expected total of 3 leaves out the
            // earlier 2.
            File.WriteAllText(copy, "3");
            Until(copied, r => r == "503");
            Panel panel = new Panel(ObrefenFixture.Locked);
            // Loading a page first gives Click the form that holds btnLogout.
            panel.Get("Default.aspx?License=Ok");
            panel.Click("btnLogout", new Dictionary<string, string>());

            Assert.Equal(3, Convert.ToInt32(Database.Run("SELECT SUM(Count) FROM Counters WHERE UserID = (SELECT UserID FROM Users WHERE UserName = @p0)", user)));
        }

        [Fact]
        public void ASessionTheDeviceEndsRecordsItsCopies()
        {
            Activate(ObrefenFixture.Locked, true);
            string user = AddUser("obrefen-closed", "", "OBRCARD5");
            string copy = Path.Combine(fixture.DevicesFolder, ObrefenFixture.Locked + ".copy");
            Swipe(ObrefenFixture.Locked, "OBRCARD5");
            Until(() => DeviceFile(ObrefenFixture.Locked, "smart_auth.user"), u => u == user);
            File.WriteAllText(copy, "3");
            Until(() => File.Exists(copy) ? "copying" : "", r => r == "");

            // the device's logout key: it ends the session it was given and tells the server
            string session = Regex.Matches(DeviceFile(ObrefenFixture.Locked, "smart_auth.log"), "InitiateLogin (\\S+)").Cast<Match>().Last().Groups[1].Value;
            // The same request the device sends when its own logout key ends a session.
            AuthServer(ObrefenFixture.Locked, "CloseSessionRequest", "<SessionID>" + session + "</SessionID><Reason>xeOther</Reason>");

            Assert.Equal(3, Convert.ToInt32(Database.Run("SELECT SUM(Count) FROM Counters WHERE UserID = (SELECT UserID FROM Users WHERE UserName = @p0)", user)));
            // The session is closed at the app too, so the login poll reports no one.
            Assert.Equal("", new Panel(ObrefenFixture.Locked).Get("Listener.aspx?Action=Login"));
        }
    }

    /// <summary>
    /// The device's panel browser: its requests leave from the device's address and keep the
    /// session cookie; a button click posts the page's hidden ASP.NET fields back with the form.
    /// </summary>
    public class Panel
    {
        private readonly string address;
        private readonly CookieContainer cookies = new CookieContainer();
        /// <summary>
        /// The last response's body and final URL; Click reads both to find the form and to resolve
        /// its action, so a Click must follow a Get or Send on the same Panel.
        /// </summary>
        private string page = "", url = "";

        public Panel(string address)
        {
            this.address = address;
        }

        public string Get(string path)
        {
            return Send(path, null, null);
        }

        public string Click(string button, Dictionary<string, string> fields)
        {
            // The clicked button goes first, posted with its name as its value.
            StringBuilder form = new StringBuilder(Uri.EscapeDataString(button) + "=" + button);
            // as a browser, post the fields of the button's form only (Mono may render a transferred page before the caller's)
            int at = page.IndexOf("name=\"" + button + "\"");
            // Takes the nearest "<form" before the button; if the button is not on the page, it
            // takes the first post form instead.
            int start = at >= 0 ? page.LastIndexOf("<form", at) : page.IndexOf("<form method=\"post\"");
            int end = start >= 0 ? page.IndexOf("</form>", start) : -1;
            // Falls back to the whole page when no form end is found after the start.
            string scope = end > start ? page.Substring(start, end - start) : page;
            // Only hidden fields named with a leading double underscore and written in this exact
            // attribute order are posted.
            foreach (Match hidden in Regex.Matches(scope, "<input type=\"hidden\" name=\"(__\\w+)\" id=\"\\w+\" value=\"([^\"]*)\""))
            {
                // Values arrive HTML-encoded in the page, so they are decoded and then URL-escaped
                // for the form body.
                form.Append("&" + hidden.Groups[1].Value + "=" + Uri.EscapeDataString(WebUtility.HtmlDecode(hidden.Groups[2].Value)));
            }
            foreach (KeyValuePair<string, string> field in fields)
            {
                // Caller field values are URL-escaped, but their names are posted as given.
                form.Append("&" + field.Key + "=" + Uri.EscapeDataString(field.Value));
            }
            Match action = Regex.Match(scope, "<form method=\"post\" action=\"([^\"]*)\"");
            // The action is resolved against the last response's URL; a form with no action gives
            // an empty string, which resolves to that URL itself.
            return Send(new Uri(new Uri(url), WebUtility.HtmlDecode(action.Groups[1].Value)).ToString(), Encoding.UTF8.GetBytes(form.ToString()), "application/x-www-form-urlencoded");
        }

        public string Send(string path, byte[] body, string contentType)
        {
            // Mono's ASP.NET now and then fails a request after an earlier Server.Transfer on the
            // same thread ("Unable to reset abort"): the panel's browser asks again, once
            try
            {
                // The retry is only for this one message; any other failure, or a second failure,
                // propagates.
                return SendOnce(path, body, contentType);
            }
            catch (WebException e) when (e.Message.Contains("Unable to reset abort"))
            {
                return SendOnce(path, body, contentType);
            }
        }

        private string SendOnce(string path, byte[] body, string contentType)
        {
            // A relative path is taken to be on the app at :2506; a full URL, such as the :2507
            // authentication server, is used as given.
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(path.StartsWith("http") ? path : "http://127.0.0.1:2506/" + path);
            // Binds the local end to the device's address on any free port, so the app sees the
            // request as coming from that device.
            request.ServicePoint.BindIPEndPointDelegate = (point, remote, retries) => new IPEndPoint(IPAddress.Parse(address), 0);
            // Connections are grouped per address, so a pooled connection bound to one device's
            // address is never reused for another Panel's requests.
            request.ConnectionGroupName = address;
            request.KeepAlive = false;
            request.CookieContainer = cookies;
            request.Timeout = 60000;
            if (body != null)
            {
                request.Method = "POST";
                request.ContentType = contentType;
                // Every POST carries an empty SOAPAction header, form posts included.
                request.Headers["SOAPAction"] = "\"\"";
                using (Stream stream = request.GetRequestStream())
                {
                    stream.Write(body, 0, body.Length);
                }
            }
            try
            {
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                using (StreamReader reader = new StreamReader(response.GetResponseStream()))
                {
                    page = reader.ReadToEnd();
                    // The final URL after redirects becomes the base for the next Click's form
                    // action.
                    url = response.ResponseUri.ToString();
                    return page;
                }
            }
            catch (WebException e) when (e.Response != null)
            {
                // The server's error page is appended to the message, and the original exception
                // is kept as the inner exception.
                throw new WebException(e.Message + ": " + new StreamReader(e.Response.GetResponseStream()).ReadToEnd(), e);
            }
        }
    }
}
