/*
 * Drives the device app the way devices and the server use it. The app runs behind a web server,
 * and a device program simulates the devices' panels, card readers, printing and app installation.
 * DradeVioFixture starts both once per class. Each test first recreates a device row for its
 * address with AddDevice or Activate, then pushes server messages built by the web service, raises
 * card-reader events, and calls the panel pages from the device's address using a Panel that keeps
 * the session cookie. Outcomes are checked in what the app's listener answers when the panel polls
 * it, in database rows, and in the files the device program writes per device. Results that appear
 * later are polled with Until.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Xml;
using PrintReleaseWebService;
using Xunit;

namespace PrintReleaseTests
{
    /// <summary>
    /// What the DradeVio app's jobs need, each started here unless it is already listening: the
    /// device program with five devices (.60 the panel device, .61 one whose licence is revoked, .62
    /// one locked to the app's authentication server, .63 and .64 for the install pages) and the app
    /// itself behind nginx on :2526 (with its SDK server on :50005). The hosting service with the web
    /// service on :2505 comes from HostingFixture.
    /// </summary>
    public class DradeVioFixture : IDisposable
    {
        /// <summary>
        /// Each scenario has its own device address, so a revoked licence, a device lock or cleared
        /// install state stays on that address and does not leak into other tests.
        /// </summary>
        public const string Panel = "127.0.0.60", Revoked = "127.0.0.61", Locked = "127.0.0.62", Install = "127.0.0.63", Startup = "127.0.0.64";
        /// <summary>
        /// The held queue that Submit sends jobs to. Its folder is created before the device
        /// program starts.
        /// </summary>
        public const string Queue = "DradeVioHeld";
        public static readonly string Root = ServerFixture.RepoRoot;
        /// <summary>
        /// Holds one folder per device address. The device program writes the printed .prn files,
        /// the user and log files and the uploaded app contents there.
        /// </summary>
        public readonly string DevicesFolder = Path.Combine(Root, "run/dradevio-devices");
        private readonly DeviceProgram devices;
        private readonly WebApp app;

        public DradeVioFixture()
        {
            Directory.CreateDirectory(ServerFixture.QueueFolder(Queue));
            // The device program listens on one port for all five addresses.
            devices = new DeviceProgram(DevicesFolder, 50001, Panel, Revoked, Locked, Install, Startup);
            app = new WebApp(2526, "PrintReleaseDradeVio", "PrintReleaseDradeVio/deploy/nginx.conf");
        }

        public void Dispose()
        {
            // Stops the app before the devices, the reverse of the order they were started in.
            app.Dispose();
            devices.Dispose();
        }
    }

    /// <summary>
    /// The DradeVio device app served on :2526, tried the way it is used: the web service's own
    /// builders and card-reader event push to Client.aspx; the panel's pages and page methods are
    /// asked from the device's own address (the app tells devices apart by it) with the panel's
    /// session cookie; the app reaches the device through the SDK stand-in, and the device calls the
    /// app's SDK server back. The web service answers on :2505 from the database the test writes to.
    /// </summary>
    [Collection("Server")]
    public class DradeVioAppTests : IClassFixture<DirectoryFixture>, IClassFixture<HostingFixture>, IClassFixture<DradeVioFixture>
    {
        private const string App = "http://127.0.0.1:2526/";
        private const string WebService = "http://127.0.0.1:2505/PrintReleaseWebService/PrintRelease.asmx/PrintReleaseFunction";
        private readonly DradeVioFixture fixture;
        /// <summary>
        /// Runs in the test process and writes to the same database, so it builds messages and
        /// raises card events just as the server would.
        /// </summary>
        private readonly PrintRelease service = new PrintRelease();

        public DradeVioAppTests(DradeVioFixture fixture)
        {
            this.fixture = fixture;
        }

        /// <summary>A fresh device row for the address (licensed, platform 6) and its reader.</summary>
        private static int AddDevice(string address, bool deviceLock)
        {
            // Database.AddAppDevice deletes the address's old device and reader rows first, so
            // every call returns a new DeviceID.
            return Database.AddAppDevice("DradeVio", address, 6, DradeVioFixture.Queue, deviceLock);
        }

        private static string AddUser(string name, string pin, string card)
        {
            // Deleting first keeps one row per name. The names and PINs differ between tests, so a
            // PIN login finds exactly one user.
            Database.Run("DELETE FROM Users WHERE UserName = @p0", name);
            Database.AddUser(name, "DradeVio " + name, pin, card);
            return name;
        }

        /// <summary>Discover then activate the device as the server does, and open the panel's start page.</summary>
        private int Activate(string address, bool deviceLock)
        {
            // The device row must exist before Discover, and its new ID goes into the activation
            // message.
            int id = AddDevice(address, deviceLock);
            Push(service.BuildDiscover("", address));
            // Returns the DeviceID so a test can later push a deactivation for the same device.
            Push(service.BuildActivateConfigAndLicense(Database.Mac(address), id.ToString(), true, false, deviceLock));
            return id;
        }

        private static string Push(string xml)
        {
            // Pushes come from the loopback address, not from a device address, because the app
            // tells devices apart by the address a request comes from.
            return new Panel("127.0.0.1").Send(App + "Client.aspx", Encoding.UTF8.GetBytes(xml), "text/xml");
        }

        /// <summary>The panel as the device's browser opens it: the start page, then on to login.</summary>
        private static Panel Start(string address)
        {
            Panel panel = new Panel(address);
            // Opening the start page with License=Ok gives the panel its session cookie, which the
            // later login and listener calls need.
            panel.Get(App + "StartupScreen.aspx?License=Ok");
            return panel;
        }

        /// <summary>Calls a page method of the page as its script does; returns what it answered.</summary>
        private static string PageMethod(Panel panel, string page, string method, string json)
        {
            // Page methods answer JSON such as {"d":"PrintList"}.
            string answer = panel.Send(App + page + "/" + method, Encoding.UTF8.GetBytes(json), "application/json; charset=utf-8");
            // Takes everything after the first :" and trims the closing quote and brace. For
            // example, {"d":"PrintList"} gives PrintList.
            return answer.Substring(answer.IndexOf(":\"") + 2).TrimEnd('}', '"');
        }

        private static string PinLogin(Panel panel, string address, string pin)
        {
            // The PIN goes in the password field with an empty user name. The caller may leave
            // ipAddress empty, and the login must still work.
            return PageMethod(panel, "Login.aspx", "Authenticate", "{\"userName\":\"\",\"password\":\"" + pin + "\",\"ipAddress\":\"" + address + "\",\"type\":\"PIN\"}");
        }

        private static string Form(Panel panel, string page, string fields)
        {
            // The fields are sent as given, without URL encoding, so callers pass only plain
            // values such as *id*.
            return panel.Send(App + page, Encoding.UTF8.GetBytes(fields), "application/x-www-form-urlencoded");
        }

        private string JobList(Panel panel, string user)
        {
            // Always uses the Panel device's ID, whichever panel is passed. The web service
            // address is escaped because it is itself a URL inside the query.
            return panel.Get(App + "AjaxHandler.aspx?Action=PrintJobs&BeginPage=0&MaxElements=100&UserID=" + user + "&DeviceID="
                + Database.Run("SELECT DeviceID FROM Devices WHERE MACAddress = @p0", Database.Mac(DradeVioFixture.Panel)) + "&WebService=" + Uri.EscapeDataString(WebService));
        }

        /// <summary>A card at the device's reader, through the web service's card-reader event.</summary>
        private void Swipe(string address, string card)
        {
            // The reader is found by its MAC, "R" plus the device MAC, which matches the reader
            // row that AddDevice creates.
            service.ExternalCardReaderEvent("127.0.0.9", "R" + Database.Mac(address), card);
        }

        /// <summary>
        /// Reads once and then up to 50 more times, 200 ms apart, so about ten seconds in all. The
        /// last value is returned even if done never holds, so the caller's assertion shows what
        /// was actually seen.
        /// </summary>
        private static string Until(Func<string> read, Func<string, bool> done)
        {
            string value = read();
            for (int i = 0; i < 50 && !done(value); i++)
            {
                Thread.Sleep(200);
                value = read();
            }
            return value;
        }

        private string Submit(string user, string text)
        {
            // The job's text goes into a temporary file that the spooler stub submits.
            string file = Path.GetTempFileName();
            File.WriteAllText(file, text);
            // The arguments are the queue, the owner, a document name of user plus ".txt", and the
            // file.
            Process submit = Process.Start(new ProcessStartInfo(Path.Combine(DradeVioFixture.Root, "stubs/Spooler/bin/submit"),
                DradeVioFixture.Queue + " " + user + " " + user + ".txt " + file) { UseShellExecute = false, RedirectStandardOutput = true });
            // The stub prints the new job's ID. The output is read to the end before WaitForExit,
            // so a full pipe cannot block the stub.
            string id = submit.StandardOutput.ReadToEnd().Trim();
            submit.WaitForExit();
            return id;
        }

        private string Printed(string text)
        {
            // Waits for a .prn file in the Panel device's folder that contains the text. The text
            // is unique per test, so older prints do not match. Returns null if none appears.
            return Until(() => Directory.GetFiles(Path.Combine(fixture.DevicesFolder, DradeVioFixture.Panel), "*.prn")
                .Select(File.ReadAllText).FirstOrDefault(t => t.Contains(text)), t => t != null);
        }

        private string DeviceFile(string address, string name)
        {
            string path = Path.Combine(fixture.DevicesFolder, address, name);
            // A missing file reads as "", which is what the polling checks compare against.
            return File.Exists(path) ? File.ReadAllText(path) : "";
        }

        /// <summary>The install page for the device, its applications listed.</summary>
        private static Panel InstallPage(string address)
        {
            // The install page is opened from the loopback address with the device's address and
            // password in the query.
            Panel admin = new Panel("127.0.0.1");
            admin.Get(App + "Install/Install.aspx?IP=" + address + "&Pass=12345678");
            return admin;
        }

        /// <summary>Deletes the device's applications one by one through the install page.</summary>
        private static void Clear(string address)
        {
            Panel admin = new Panel("127.0.0.1");
            admin.Get(App + "Install/Install.aspx");
            // Lists the device's applications before deleting anything.
            string page = admin.Click("btnGetApps", new Dictionary<string, string> { { "txtIpAddress", address }, { "txtPassword", "12345678" } });
            // Where is evaluated lazily and captures the variable page. The check for the second
            // application therefore reads the page returned by the first delete, not the first
            // listing.
            foreach (string app in new[] { "Print Release - Authentication", "Print Release" }.Where(a => page.Contains("value=\"" + a + "\"")))
            {
                page = admin.Click("btnDelete", new Dictionary<string, string> { { "txtIpAddress", address }, { "txtPassword", "12345678" }, { "appList", app } });
            }
        }

        private static string Register(string address)
        {
            // Registering the main application's start URL also adds the authentication
            // application, as the install test shows.
            return InstallPage(address).Click("btnRegister", new Dictionary<string, string>
                { { "txtName", "Print Release" }, { "txtURL", App + "StartupScreen.aspx" } });
        }

        /// <summary>Both applications on the device and its authentication relayed to them.</summary>
        private static void Lock(string address)
        {
            // The authentication application is registered only when it is missing, because
            // relaying authentication needs it.
            if (!InstallPage(address).Click("btnGetApps", new Dictionary<string, string>()).Contains("Print Release - Authentication"))
            {
                Register(address);
            }
            InstallPage(address).Click("btnUpdate", new Dictionary<string, string> { { "cmbAuth", "Relay" } });
        }

        // D1 Client.aspx

        [Fact]
        public void DiscoverAnswersTheDevicesCapabilities()
        {
            // Discover needs the device row to be there before the app can answer for the address.
            AddDevice(DradeVioFixture.Panel, false);

            XmlDocument answer = new XmlDocument();
            answer.LoadXml(Push(service.BuildDiscover("", DradeVioFixture.Panel)));

            Assert.Equal("DeviceCapabilities", answer.DocumentElement.GetAttribute("message"));
            Assert.Equal(Database.Mac(DradeVioFixture.Panel), answer.SelectSingleNode("//MACADDRESS").InnerText);
            // The serial number is the MAC with a fixed prefix.
            Assert.Equal("DV" + Database.Mac(DradeVioFixture.Panel), answer.SelectSingleNode("//SERIALNUMBER").InnerText);
            Assert.Equal(App + "Client.aspx", answer.SelectSingleNode("//URL").InnerText);
            // Passing the app's capabilities answer back to the web service shows that the device
            // row is licensed.
            Assert.Equal("Licensed", service.CheckConnection(answer.OuterXml).SelectSingleNode("/MOMEAI/RESULT").InnerText);
        }

        [Fact]
        public void ActivateLicensesTheDevice()
        {
            Activate(DradeVioFixture.Panel, false);

            Panel panel = new Panel(DradeVioFixture.Panel);
            Assert.Contains("Please wait", panel.Get(App + "StartupScreen.aspx"));
            // After activation, the listener's Startup poll reports Ok, so the panel can go on.
            Assert.Equal("Ok", panel.Get(App + "listener.aspx?Source=Startup"));
        }

        [Fact]
        public void DeactivateRevokesTheLicence()
        {
            int id = Activate(DradeVioFixture.Revoked, false);
            Panel panel = new Panel(DradeVioFixture.Revoked);
            panel.Get(App + "StartupScreen.aspx");

            // Deactivation is pushed after the panel has opened its start page, so the session has
            // to notice the revoked licence.
            Push(service.BuildDeActivateConfigAndLicense(Database.Mac(DradeVioFixture.Revoked), id.ToString()));

            // The open session reads Revoked at its Login poll, and the Startup poll no longer
            // answers Ok.
            Assert.Equal("Revoked", panel.Get(App + "listener.aspx?Source=Login"));
            Assert.Equal("", panel.Get(App + "listener.aspx?Source=Startup"));
        }

        [Fact]
        public void UserIdentifiedAtTheCardReaderLogsInThroughTheNetworkCardLogin()
        {
            Activate(DradeVioFixture.Panel, false);
            string user = AddUser("dradevio-card", "", "DVCARD1");
            Panel panel = Start(DradeVioFixture.Panel);

            Swipe(DradeVioFixture.Panel, "DVCARD1");

            // The card event reaches the panel some time later, so the Login poll is repeated
            // until it names the user.
            Assert.Equal(user, Until(() => panel.Get(App + "listener.aspx?Source=Login"), r => r == user));
            Assert.Equal("PrintList", PageMethod(panel, "Login.aspx", "NetworkCardLogin", "{\"ipAddress\":\"\"}"));
            // The print screen shows the full name that AddUser gave the user.
            Assert.Contains("DradeVio dradevio-card", panel.Get(App + "PrintReleaseScreen.aspx"));

            // a card read before the app has been told of the device is kept for its panel
            string early = AddUser("dradevio-early", "", "DVCARD6");
            // This device row exists, but the app has not yet been sent Discover or activation for
            // this address when the card is read.
            AddDevice(DradeVioFixture.Startup, false);
            Swipe(DradeVioFixture.Startup, "DVCARD6");
            // Activate recreates the device and reader rows, and the earlier card read must still
            // reach this panel.
            Activate(DradeVioFixture.Startup, false);
            Panel startup = new Panel(DradeVioFixture.Startup);
            startup.Get(App + "StartupScreen.aspx");
            Assert.Equal(early, Until(() => startup.Get(App + "listener.aspx?Source=Login"), r => r == early));
        }

        [Fact]
        public void ForceLogoutFromTheCardReaderEndsTheSession()
        {
            Activate(DradeVioFixture.Panel, false);
            string user = AddUser("dradevio-force", "", "DVCARD2");
            Panel panel = Start(DradeVioFixture.Panel);
            Swipe(DradeVioFixture.Panel, "DVCARD2");
            Until(() => panel.Get(App + "listener.aspx?Source=Login"), r => r == user);

            // A second read of the same card while its user is logged in forces a logout.
            Swipe(DradeVioFixture.Panel, "DVCARD2");

            Assert.Equal("ForceLogout", Until(() => panel.Get(App + "listener.aspx?Source=PrintList"), r => r == "ForceLogout"));
        }

        // D2 panel

        [Fact]
        public void StartupGoesOnToLoginAndAPinLogsIn()
        {
            Activate(DradeVioFixture.Panel, false);
            string user = AddUser("dradevio-pin", "6160", "");
            Panel panel = new Panel(DradeVioFixture.Panel);

            // The start page writes the address the request came from into its script.
            Assert.Contains("var ip = \"" + DradeVioFixture.Panel + "\"", panel.Get(App + "StartupScreen.aspx?License=Ok"));
            Assert.Equal("PrintList", PinLogin(panel, DradeVioFixture.Panel, "6160"));
            // After a PIN login, the Login poll returns the user name.
            Assert.Equal(user, panel.Get(App + "listener.aspx?Source=Login"));
            // An empty ipAddress still logs in, because the app goes by the request's source
            // address.
            Assert.Equal("PrintList", PinLogin(panel, "", "6160"));
        }

        [Fact]
        public void UserNameAndPasswordLoginUsesTheDirectory()
        {
            Activate(DradeVioFixture.Panel, false);
            // The user row must exist as well as the directory entry for the directory login to
            // succeed.
            AddUser("carol", "", "");
            Panel panel = Start(DradeVioFixture.Panel);

            Assert.Equal("PrintList", PageMethod(panel, "Login.aspx", "Authenticate",
                "{\"userName\":\"carol\",\"password\":\"Carol#2026\",\"ipAddress\":\"" + DradeVioFixture.Panel + "\",\"type\":\"UserNamePassword\"}"));
            Assert.Equal("carol", panel.Get(App + "listener.aspx?Source=Login"));
        }

        [Fact]
        public void AWrongPinShowsTheLoginFailedError()
        {
            Activate(DradeVioFixture.Panel, false);
            Panel panel = Start(DradeVioFixture.Panel);

            Assert.Equal("Fail", PinLogin(panel, DradeVioFixture.Panel, "000000"));
            string page = panel.Get(App + "ErrorScreen.aspx");
            Assert.Contains("<h1>Error</h1>", page);
            Assert.Contains("The login failed. Please try again.", page);
            // The adminLoginConflict query flag makes the error page show a different message.
            Assert.Contains("An administrator is logged in at the device.", panel.Get(App + "ErrorScreen.aspx?adminLoginConflict=true"));
        }

        [Fact]
        public void AnUnknownCardIsLearntAtTheNextLogin()
        {
            Activate(DradeVioFixture.Panel, false);
            AddUser("carol", "", "");
            Panel panel = Start(DradeVioFixture.Panel);

            Swipe(DradeVioFixture.Panel, "DVNEWCARD");
            // A card no user has is reported to the panel as unknown.
            Assert.Equal("Card Unknown", Until(() => panel.Get(App + "listener.aspx?Source=Login"), r => r == "Card Unknown"));
            // Logging in with directory credentials on the auto-learn page gives the pending card
            // to that user.
            Assert.Equal("PrintList", PageMethod(panel, "AutoLearnCard.aspx", "Authenticate",
                "{\"userName\":\"carol\",\"password\":\"Carol#2026\",\"ipAddress\":\"\",\"type\":\"UserNamePassword\"}"));

            Assert.Equal("DVNEWCARD", Database.Run("SELECT CardSerialNumber FROM Users WHERE UserName = 'carol'"));
        }

        [Fact]
        public void CostCentreChoiceLogsTheUserIn()
        {
            Activate(DradeVioFixture.Panel, false);
            AddUser("dradevio-cc", "7171", "");
            Panel panel = Start(DradeVioFixture.Panel);
            PinLogin(panel, DradeVioFixture.Panel, "7171");

            panel.Get(App + "CostCentres.aspx");
            // The cost-centre form lists its choice as *CC1*. Its reply page is the user's screen,
            // showing their name.
            Assert.Contains("DradeVio dradevio-cc", panel.Click("login", new Dictionary<string, string> { { "action", "Login" }, { "selectedCCs", "*CC1*" } }));
            Assert.Equal("PrintList", PageMethod(panel, "CostCentres.aspx", "Authenticate", "{\"currentId\":\"CC2\",\"ipAddress\":\"\"}"));
        }

        [Fact]
        public void TheJobListShowsTheUsersHeldJobs()
        {
            Activate(DradeVioFixture.Panel, false);
            string user = AddUser("dradevio-list", "8181", "");
            // Submitting before login means the job is already held when the list is asked for.
            string job = Submit(user, "held job for the list");
            Panel panel = Start(DradeVioFixture.Panel);
            PinLogin(panel, DradeVioFixture.Panel, "8181");

            Assert.Contains("AjaxHandler.aspx?Action=PrintJobs", panel.Get(App + "PrintReleaseScreen.aspx"));
            XmlDocument list = new XmlDocument();
            list.LoadXml(JobList(panel, user));

            // The job is found by the ID the stub printed, and its name is the document name given
            // to the stub.
            Assert.Equal(user + ".txt", list.SelectSingleNode("//PRINTJOB[@id='" + job + "']/NAME").InnerText);
        }

        [Fact]
        public void PrintAndKeepPrintsTheJobAndKeepsIt()
        {
            Activate(DradeVioFixture.Panel, false);
            string user = AddUser("dradevio-keep", "9191", "");
            string text = "print and keep " + Guid.NewGuid();
            string job = Submit(user, text);
            Panel panel = Start(DradeVioFixture.Panel);
            PinLogin(panel, DradeVioFixture.Panel, "9191");

            // selectedJobs lists job IDs between asterisks, and totalElements is the count the
            // form sends with them.
            Form(panel, "PrintReleaseScreen.aspx", "action=PrintAndKeep&selectedJobs=*" + job + "*&totalElements=1");

            Assert.NotNull(Printed(text));
            // Print and keep leaves the job in the list after printing.
            Assert.Contains("PRINTJOB id=\"" + job + "\"", JobList(panel, user));
        }

        [Fact]
        public void PrintAndDeletePrintsTheJobAndRemovesIt()
        {
            Activate(DradeVioFixture.Panel, false);
            string user = AddUser("dradevio-print", "9292", "");
            string text = "print and delete " + Guid.NewGuid();
            string job = Submit(user, text);
            Panel panel = Start(DradeVioFixture.Panel);
            PinLogin(panel, DradeVioFixture.Panel, "9292");

            Form(panel, "PrintReleaseScreen.aspx", "action=PrintAndDelete&selectedJobs=*" + job + "*&totalElements=1");

            Assert.NotNull(Printed(text));
            // Print and delete removes the job, but not at once, so the list is polled until the
            // job is gone.
            Assert.DoesNotContain("PRINTJOB id=\"" + job + "\"", Until(() => JobList(panel, user), r => !r.Contains("PRINTJOB id=\"" + job + "\"")));
        }

        [Fact]
        public void DeletingAJobGoesThroughTheConfirmation()
        {
            Activate(DradeVioFixture.Panel, false);
            string user = AddUser("dradevio-delete", "2121", "");
            string job = Submit(user, "held job to delete");
            Panel panel = Start(DradeVioFixture.Panel);
            PinLogin(panel, DradeVioFixture.Panel, "2121");

            XmlDocument list = new XmlDocument();
            list.LoadXml(JobList(panel, user));
            // The confirmation form is sent with the list's own total, as the page would send it.
            string total = ((XmlElement)list.SelectSingleNode("//PRINTJOBS")).GetAttribute("totalElements");

            string confirm = Form(panel, "PrintReleaseScreen.aspx", "action=Delete&selectedJobs=*" + job + "*&totalElements=" + total);
            // Delete first shows a confirmation page that names the job's document.
            Assert.Contains(user + ".txt", confirm);
            // Only the confirm button actually deletes the job.
            panel.Click("btn_confirm", new Dictionary<string, string> { { "action", "Delete" }, { "selectedjobs", "*" + job + "*" } });

            Assert.DoesNotContain("PRINTJOB id=\"" + job + "\"", Until(() => JobList(panel, user), r => !r.Contains("PRINTJOB id=\"" + job + "\"")));
            Form(panel, "PrintReleaseScreen.aspx", "action=Delete&selectedJobs=*" + job + "*&totalElements=" + total);
            // Confirming with the Logout action ends the session, so the Login poll then returns
            // "".
            panel.Click("btn_confirm", new Dictionary<string, string> { { "action", "Logout" } });
            Assert.Equal("", panel.Get(App + "listener.aspx?Source=Login"));
        }

        [Fact]
        public void LogoutEndsTheSession()
        {
            Activate(DradeVioFixture.Panel, false);
            AddUser("dradevio-logout", "3131", "");
            Panel panel = Start(DradeVioFixture.Panel);
            PinLogin(panel, DradeVioFixture.Panel, "3131");
            panel.Get(App + "PrintReleaseScreen.aspx");

            Form(panel, "PrintReleaseScreen.aspx", "action=Logout");

            Assert.Equal("", panel.Get(App + "listener.aspx?Source=Login"));
            // After logout, the PrintList poll answers ForceLogout, so a panel still on the list
            // goes back.
            Assert.Equal("ForceLogout", panel.Get(App + "listener.aspx?Source=PrintList"));

            // with copy accounting on a device that does not relay its authentication, the server ends the card's session
            Activate(DradeVioFixture.Panel, true);
            string card = AddUser("dradevio-logoutcard", "", "DVCARD7");
            panel = Start(DradeVioFixture.Panel);
            Swipe(DradeVioFixture.Panel, "DVCARD7");
            Until(() => panel.Get(App + "listener.aspx?Source=Login"), r => r == card);
            Assert.Equal("PrintList", PageMethod(panel, "Login.aspx", "NetworkCardLogin", "{\"ipAddress\":\"\"}"));
            Form(panel, "PrintReleaseScreen.aspx", "action=Logout");
            // Convert.ToString turns both a null and a database null into "", so this checks that
            // the reader no longer holds a current card.
            Assert.Equal("", Convert.ToString(Database.Run("SELECT CurrentCardSerialNumber FROM CardReaders WHERE MACAddress = @p0", "R" + Database.Mac(DradeVioFixture.Panel))));
        }

        [Fact]
        public void ListenerAnswersThePanelsPolls()
        {
            Activate(DradeVioFixture.Panel, false);
            AddUser("dradevio-poll", "4141", "");
            Panel panel = Start(DradeVioFixture.Panel);

            Assert.Equal("Ok", panel.Get(App + "listener.aspx?Source=Startup"));
            PinLogin(panel, DradeVioFixture.Panel, "4141");
            // While logged in, the Login poll names the user and the PrintList poll answers "".
            Assert.Equal("dradevio-poll", panel.Get(App + "listener.aspx?Source=Login"));
            Assert.Equal("", panel.Get(App + "listener.aspx?Source=PrintList"));
            // A source address with no device gets "" even from the Startup poll.
            Assert.Equal("", new Panel("127.0.0.69").Get(App + "listener.aspx?Source=Startup"));
        }

        [Fact]
        public void ARevokedLicenceStopsAtTheStartPage()
        {
            int id = Activate(DradeVioFixture.Revoked, false);
            // The deactivation is pushed before any panel opens, so the start page itself must
            // stop.
            Push(service.BuildDeActivateConfigAndLicense(Database.Mac(DradeVioFixture.Revoked), id.ToString()));
            Panel panel = new Panel(DradeVioFixture.Revoked);

            Assert.Contains("This device is not yet configured.", panel.Get(App + "StartupScreen.aspx"));
            Assert.Equal("Revoked", panel.Get(App + "listener.aspx?Source=PrintList"));
        }

        // D3 device events

        [Fact]
        public void CopiesMadeInTheSessionAreCountedAtLogout()
        {
            // The Locked device gets both applications and relayed authentication before
            // activation with device lock on. Copies are then tied to the logged-in user.
            Lock(DradeVioFixture.Locked);
            Activate(DradeVioFixture.Locked, true);
            string user = AddUser("dradevio-copies", "5151", "");
            Panel panel = Start(DradeVioFixture.Locked);
            Assert.Equal("PrintList", PinLogin(panel, DradeVioFixture.Locked, "5151"));
            // The device program writes the logged-in user's name to its user file, which shows
            // the device knows who is logged in.
            Assert.Equal("DradeVio " + user, Until(() => DeviceFile(DradeVioFixture.Locked, "dradevio.user"), u => u != ""));

            string copy = Path.Combine(fixture.DevicesFolder, DradeVioFixture.Locked + ".copy");
            // Writing a count to the address's .copy file asks the device program to make that
            // many copies. The file disappears once they are made.
            File.WriteAllText(copy, "3");
            Until(() => File.Exists(copy) ? "copying" : "", r => r == "");
            // Copies are counted only when the user logs out, so logout comes after the copying
            // has finished.
            Form(panel, "PrintReleaseScreen.aspx", "action=Logout");

            // The user is new on each run, so the sum covers only this session's 3 copies. SUM is
            // null, read as "", until the counter row is written.
            Assert.Equal("3", Until(() => Convert.ToString(Database.Run("SELECT SUM(Count) FROM Counters WHERE UserID = (SELECT UserID FROM Users WHERE UserName = @p0)", user)), c => c == "3"));
            // After logout, the device's user file is emptied.
            Assert.Equal("", DeviceFile(DradeVioFixture.Locked, "dradevio.user"));
            Assert.Equal("", panel.Get(App + "listener.aspx?Source=Login"));
        }

        [Fact]
        public void StartupRequestIsAnswered()
        {
            Clear(DradeVioFixture.Startup);
            // The log keeps lines from earlier runs, so the count before registering is the
            // baseline.
            int before = DeviceFile(DradeVioFixture.Startup, "dradevio.log").Split('\n').Count(l => l.Contains("StartupRequest true"));

            Register(DradeVioFixture.Startup);

            // Registering must add exactly one startup request line. Until polls the count as
            // text, which is then parsed back for the comparison.
            Assert.Equal(before + 1, int.Parse(Until(() => DeviceFile(DradeVioFixture.Startup, "dradevio.log").Split('\n').Count(l => l.Contains("StartupRequest true")).ToString(),
                n => n == (before + 1).ToString())));
        }

        // D4 Install

        [Fact]
        public void InstallRegistersBothAppsWithTheirUploads()
        {
            Clear(DradeVioFixture.Install);
            // After Clear the device has no applications, so registering starts from nothing.
            Assert.Contains("No Registered Applications", InstallPage(DradeVioFixture.Install).Click("btnGetApps", new Dictionary<string, string>()));

            string page = Register(DradeVioFixture.Install);

            Assert.Contains("alert('Registration Successful')", page);
            Assert.Contains(">Print Release</option>", page);
            Assert.Contains(">Print Release - Authentication</option>", page);
            // Registering uploads the authentication application's files to the device. Its login
            // page points at the app's start URL.
            Assert.Contains("var start = \"" + App + "StartupScreen.aspx\";", DeviceFile(DradeVioFixture.Install, "contents/BITSAuth/LoginStatic.htm"));
            Assert.NotEqual("", DeviceFile(DradeVioFixture.Install, "contents/BITSAuth/MidPageStyle.css"));
            Assert.True(File.Exists(Path.Combine(fixture.DevicesFolder, DradeVioFixture.Install, "contents/BITSAuth/logo.gif")));
            // The device log records the button that registering adds.
            Assert.Contains("ExternalAppsButton Secure Queue", DeviceFile(DradeVioFixture.Install, "dradevio.log"));
        }

        [Fact]
        public void DeviceLockNeedsTheAuthenticationApp()
        {
            Clear(DradeVioFixture.Install);
            // With no authentication application on the device, setting relayed authentication
            // must fail.
            Assert.Contains("Update Failed - No authentication application uses authentication",
                InstallPage(DradeVioFixture.Install).Click("btnUpdate", new Dictionary<string, string> { { "cmbAuth", "Relay" } }));
            Register(DradeVioFixture.Install);
            // The log keeps earlier lines, so the count before the update is the baseline.
            int before = DeviceFile(DradeVioFixture.Install, "dradevio.log").Split('\n').Count(l => l.EndsWith("AuthSetting 4"));

            Assert.Contains("alert('Device Lock Configuration Updated')", InstallPage(DradeVioFixture.Install).Click("btnUpdate", new Dictionary<string, string> { { "cmbAuth", "Relay" } }));
            // A successful update writes exactly one more AuthSetting 4 line.
            Assert.Equal(before + 1, DeviceFile(DradeVioFixture.Install, "dradevio.log").Split('\n').Count(l => l.EndsWith("AuthSetting 4")));
        }

        [Fact]
        public void SettingsShowTheRegisteredApps()
        {
            Clear(DradeVioFixture.Install);
            Register(DradeVioFixture.Install);
            Panel admin = InstallPage(DradeVioFixture.Install);

            // The authentication application has no settings page of its own, so the page asks for
            // the main application instead.
            Assert.Contains("Please select the Print Release application", admin.Click("btnSettings", new Dictionary<string, string> { { "appList", "Print Release - Authentication" } }));
            string info = admin.Click("btnSettings", new Dictionary<string, string> { { "appList", "Print Release" } });

            // The settings show the start URL, the authentication application, its login page, and
            // the address and port of the app's SDK server.
            Assert.Contains("value=\"" + App + "StartupScreen.aspx\"", info);
            Assert.Contains("value=\"Print Release - Authentication\"", info);
            Assert.Contains("value=\"LoginStatic.htm\"", info);
            Assert.Contains("value=\"127.0.0.1\"", info);
            Assert.Contains("value=\"50005\"", info);
            // Neither the settings page nor the list page after OK may echo the install password
            // from the query.
            Assert.DoesNotContain("Pass=", info);
            string back = admin.Click("btnOk", new Dictionary<string, string>());
            Assert.Contains(">Print Release - Authentication</option>", back);
            Assert.DoesNotContain("Pass=", back);
        }

        [Fact]
        public void DeleteRemovesTheApp()
        {
            Clear(DradeVioFixture.Install);
            Register(DradeVioFixture.Install);
            Panel admin = new Panel("127.0.0.1");
            admin.Get(App + "Install/Install.aspx");
            // The list is fetched with address and password first, so the delete below applies to
            // that device.
            admin.Click("btnGetApps", new Dictionary<string, string> { { "txtIpAddress", DradeVioFixture.Install }, { "txtPassword", "12345678" } });

            string page = admin.Click("btnDelete", new Dictionary<string, string>
                { { "txtIpAddress", DradeVioFixture.Install }, { "txtPassword", "12345678" }, { "appList", "Print Release - Authentication" } });

            Assert.Contains("alert('Application Deleted Successfully')", page);
            Assert.Contains(">Print Release</option>", page);
            // Deleting the authentication application leaves the main one registered.
            Assert.DoesNotContain("Print Release - Authentication", page);
        }

        [Fact]
        public void CopiesAreCountedAtACardForceLogout()
        {
            Lock(DradeVioFixture.Locked);
            Activate(DradeVioFixture.Locked, true);
            string user = AddUser("dradevio-cardcopies", "", "DVCARD5");
            Panel panel = Start(DradeVioFixture.Locked);
            Swipe(DradeVioFixture.Locked, "DVCARD5");
            Until(() => panel.Get(App + "listener.aspx?Source=Login"), r => r == user);
            Assert.Equal("PrintList", PageMethod(panel, "Login.aspx", "NetworkCardLogin", "{\"ipAddress\":\"\"}"));

            string copy = Path.Combine(fixture.DevicesFolder, DradeVioFixture.Locked + ".copy");
            File.WriteAllText(copy, "3");
            Until(() => File.Exists(copy) ? "copying" : "", r => r == "");
            // A second read of the card forces a logout, and the copies made in the session must
            // be counted then, as at a normal logout.
            Swipe(DradeVioFixture.Locked, "DVCARD5");

            // The poll waits for any sum to appear, and the assertion then requires it to be
            // exactly 3.
            Assert.Equal("3", Until(() => Convert.ToString(Database.Run("SELECT SUM(Count) FROM Counters WHERE UserID = (SELECT UserID FROM Users WHERE UserName = @p0)", user)), c => c != ""));
        }
    }
}
