/*
 * Exercises the RenreRia device app over HTTP, the way a device and the print server reach it.
 * RenreRiaFixture creates the held-jobs folder, starts the device program and the app, and
 * disposes them in reverse order. Tests push server messages built with PrintRelease's own
 * builders to Receiver.aspx. They post panel forms through At, which sends from the device's
 * address and carries the deviceID that Activate last stored, so Activate must run before any
 * panel post. Results are read from the returned HTML with small regex helpers, from printed .prn
 * files and from database rows. Until polls wherever the app acts after it has answered.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using PrintReleaseWebService;
using Xunit;

namespace PrintReleaseTests
{
    /// <summary>
    /// What the RenreRia app's jobs need, each started here unless it is listening already: the
    /// device program with .51 (the panel device) and .52 (one whose licence is revoked), the
    /// hosting service with the web service on :2505, and the app itself at :2516/HPService
    /// (fastcgi-mono-server4 behind nginx, as RenreRia/deploy/nginx.conf says). Jobs wait in
    /// the spool folder's queue RenreRiaHeld.
    /// </summary>
    public class RenreRiaFixture : IDisposable
    {
        /// <summary>
        /// Panel is the device the panel tests use, and only the deactivation test uses Revoked.
        /// Queue names both the spool folder and the queue that every test device is put on.
        /// </summary>
        public const string Panel = "127.0.0.51", Revoked = "127.0.0.52", Queue = "RenreRiaHeld";
        public static readonly string Root = ServerFixture.RepoRoot;
        /// <summary>
        /// DeviceProgram is given this folder, and Printed looks for .prn files in a subfolder
        /// named after the panel address.
        /// </summary>
        public readonly string DevicesFolder = Path.Combine(Root, "run/renreria-devices");
        private readonly DeviceProgram devices;
        private readonly WebApp app;

        public RenreRiaFixture()
        {
            // The spool directory comes from the local machine registry's printers key. The queue
            // folder is created there before the device program starts, and CreateDirectory does
            // nothing if the folder already exists.
            string spool = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Control\Print\Printers")
                .GetValue("DefaultSpoolDirectory").ToString();
            Directory.CreateDirectory(Path.Combine(spool, Queue));
            // Started with port 9100 and both device addresses.
            devices = new DeviceProgram(DevicesFolder, 9100, Panel, Revoked);
            app = new WebApp(2516, "RenreRia", "RenreRia/deploy/nginx.conf", "/HPService");
        }

        public void Dispose()
        {
            // The app is disposed first, then the device program, the reverse of their start
            // order.
            app.Dispose();
            devices.Dispose();
        }
    }

    /// <summary>
    /// The RenreRia device app served at :2516/HPService, tried the way it is used: the
    /// web service's own builders and card-reader event push to Receiver.aspx, the panel's requests
    /// come from the device's own address (the app tells devices apart by it, and reads the
    /// device's MAC from it over SNMP), and the web service answers on :2505 from the database the
    /// test writes to. The app keeps its state per device across tests, so each panel test
    /// activates its device afresh and logs out whoever was left at the panel.
    /// </summary>
    [Collection("Server")]
    public class RenreRiaAppTests : IClassFixture<DirectoryFixture>, IClassFixture<HostingFixture>, IClassFixture<RenreRiaFixture>
    {
        /// <summary>
        /// The web service endpoint that Discover messages carry; the discover test swaps it for
        /// its own listener's URL.
        /// </summary>
        private const string ServiceUrl = "http://127.0.0.1:2505/PrintReleaseWebService/PrintRelease.asmx/PrintReleaseFunction";
        private readonly RenreRiaFixture fixture;
        /// <summary>
        /// Static, so every test instance draws its PIN from one generator.
        /// </summary>
        private static readonly Random Random = new Random();
        /// <summary>
        /// An in-process instance of the web service class. Its Build methods produce the XML
        /// pushed to the app, and ExternalCardReaderEvent raises the swipes.
        /// </summary>
        private readonly PrintRelease service = new PrintRelease();
        // Held jobs and users of earlier runs stay in the queue and the database, so each test's
        // job owners and PINs are new.
        private readonly string tag = Guid.NewGuid().ToString("N").Substring(0, 6);
        /// <summary>
        /// Six digits from 100000 to 999998, because the upper bound of Random.Next is exclusive.
        /// </summary>
        private readonly string pin = Random.Next(100000, 999999).ToString();
        /// <summary>
        /// Activate sets it and At sends it as DEVICEID; before any Activate it is null and the
        /// field goes out empty.
        /// </summary>
        private string deviceID;

        public RenreRiaAppTests(RenreRiaFixture fixture)
        {
            this.fixture = fixture;
        }

        /// <summary>A fresh licensed platform-5 device row for the address, with its own reader.</summary>
        private static int AddDevice(string address)
        {
            return Database.AddAppDevice("RenreRia", address, 5, RenreRiaFixture.Queue);
        }

        private static string AddUser(string name, string pin, string card)
        {
            // Deleting first lets the same name be reused across runs without a duplicate row; a
            // null PIN or card is passed on as given.
            Database.Run("DELETE FROM Users WHERE UserName = @p0", name);
            Database.AddUser(name, "RenreRia " + name, pin, card);
            return name;
        }

        /// <summary>Discover and activate (PIN allowed) as the server does, and clear the panel.</summary>
        private string Activate(string address, bool releaseAll = false)
        {
            // Each activation adds a new device row for the address, so deviceID names the newest
            // row.
            deviceID = AddDevice(address).ToString();
            // Discover is pushed before ActivateConfigAndLicense, and the latter gets the MAC the
            // database holds for the address. Of its three flags, only releaseAll varies between
            // tests.
            Push(service.BuildDiscover("", address));
            Push(service.BuildActivateConfigAndLicense(Database.Mac(address), deviceID, true, releaseAll, false));
            // Logging out at once clears any user a previous test left at the panel, since the app
            // keeps its state per device.
            At(address, "Confirmation.aspx", "ACTIONTYPE", "LOGOUT");
            return deviceID;
        }

        private static string Push(string xml, string from = "127.0.0.1")
        {
            return Send(from, "http://127.0.0.1:2516/HPService/Receiver.aspx", Encoding.UTF8.GetBytes(xml), "text/xml");
        }

        /// <summary>Posts a panel form from the device's address with DEVICEID and name, value pairs.</summary>
        private string At(string address, string page, params string[] fields)
        {
            // Builds a urlencoded body: DEVICEID first, then the fields as name, value pairs, with
            // only the values escaped. With deviceID 7 and fields LOGINTYPE, PINONLY, PIN, 123456
            // it gives DEVICEID=7&LOGINTYPE=PINONLY&PIN=123456. An odd number of fields makes
            // fields[i + 1] throw.
            StringBuilder form = new StringBuilder("DEVICEID=" + deviceID);
            for (int i = 0; i < fields.Length; i += 2)
            {
                form.Append("&" + fields[i] + "=" + Uri.EscapeDataString(fields[i + 1]));
            }
            return Send(address, "http://127.0.0.1:2516/HPService/" + page, Encoding.UTF8.GetBytes(form.ToString()), "application/x-www-form-urlencoded");
        }

        private static string Send(string from, string url, byte[] body, string contentType)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            // Binds the outgoing socket to the source address on any free port, so the app sees
            // the request arrive from that device's address.
            request.ServicePoint.BindIPEndPointDelegate = (point, remote, retries) => new IPEndPoint(IPAddress.Parse(from), 0);
            // Requests to the same host share a ServicePoint. A separate connection group per
            // source, with keep-alive off, makes each request open a fresh connection through the
            // bind delegate rather than reuse one opened from another address.
            request.ConnectionGroupName = from;
            request.KeepAlive = false;
            request.Timeout = 60000;
            request.Method = "POST";
            request.ContentType = contentType;
            using (Stream stream = request.GetRequestStream())
            {
                stream.Write(body, 0, body.Length);
            }
            // GetResponse throws on an error status, so an app error fails the test at this call.
            using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
            using (StreamReader reader = new StreamReader(response.GetResponseStream()))
            {
                return reader.ReadToEnd();
            }
        }

        /// <summary>Where a screen's first form posts to.</summary>
        private static string Action(string html)
        {
            // Only the first match counts; with no such form the group is empty and the result is
            // an empty string.
            return Regex.Match(html, "<form method=\"post\" action=\"([^\"]*)\"").Groups[1].Value;
        }

        private static string Hidden(string html, string name)
        {
            // The value of the first element whose name attribute is directly followed by value;
            // empty when there is none.
            return Regex.Match(html, "name=\"" + name + "\" value=\"([^\"]*)\"").Groups[1].Value;
        }

        private static string[] Ticked(string html)
        {
            // Values of the checkboxes written with checked right after value, in page order.
            return Regex.Matches(html, "type=\"checkbox\" value=\"([^\"]*)\" checked").Cast<Match>().Select(m => m.Groups[1].Value).ToArray();
        }

        /// <summary>
        /// Calls read up to 51 times, 200 ms apart (about 10 s). It returns the last value even
        /// when done never held, so the caller's assertion reports the failure.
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

        /// <summary>A card at the device's reader, through the web service's card-reader event.</summary>
        private void Swipe(string address, string card)
        {
            service.ExternalCardReaderEvent("127.0.0.9", "R" + Database.Mac(address), card);
        }

        /// <summary>Holds a job for user in the device's queue; returns its id.</summary>
        private static string Submit(string user, string document, string text)
        {
            // The job body goes through a temp file, which is removed once submit exits.
            string file = Path.GetTempFileName();
            File.WriteAllText(file, text);
            // Arguments are joined with spaces and not quoted, so user and document names must
            // contain no spaces. The job id is whatever submit prints, trimmed.
            Process submit = Process.Start(new ProcessStartInfo(Path.Combine(RenreRiaFixture.Root, "stubs/Spooler/bin/submit"),
                RenreRiaFixture.Queue + " " + user + " " + document + " " + file) { UseShellExecute = false, RedirectStandardOutput = true });
            string id = submit.StandardOutput.ReadToEnd().Trim();
            submit.WaitForExit();
            File.Delete(file);
            return id;
        }

        /// <summary>Whether the device's print port received text within 10 s.</summary>
        private bool Printed(string text)
        {
            // Printed jobs land as .prn files in a folder named after the panel address, and the
            // folder may not exist until the first job arrives.
            string folder = Path.Combine(fixture.DevicesFolder, RenreRiaFixture.Panel);
            // Compares whole files, so the trailing form feed in each test's text must match too.
            // A false result takes the full 10 s of Until.
            return Until(() => Directory.Exists(folder) && Directory.GetFiles(folder, "*.prn").Any(f => File.ReadAllText(f) == text) ? "yes" : "",
                         r => r == "yes") == "yes";
        }

        /// <summary>Logs in at the panel with the test's PIN and opens the job list.</summary>
        private string PinLogin(string user, bool releaseAll = false)
        {
            // The user gets a PIN and no card; the random per-instance PIN keeps this user apart
            // from users of earlier runs.
            AddUser(user, pin, null);
            Activate(RenreRiaFixture.Panel, releaseAll);
            At(RenreRiaFixture.Panel, "Configuration.aspx", "LANG", "en-US");
            // The PIN login must land on the job list, so any other answer fails here rather than
            // later.
            Assert.Equal("PrintQueue.aspx", Action(At(RenreRiaFixture.Panel, "Login.aspx", "LOGINTYPE", "PINONLY", "PIN", pin)));
            return At(RenreRiaFixture.Panel, "PrintQueue.aspx");
        }

        // R1 Receiver.aspx

        [Fact]
        public void DiscoverPostsTheDeviceCapabilitiesBack()
        {
            // A device row is needed so the web service can answer Licensed with this id; no
            // activation is pushed.
            string id = AddDevice(RenreRiaFixture.Panel).ToString();
            HttpListener server = new HttpListener();
            // Stands in for the web service at an address of its own, so the app's reply can be
            // caught.
            server.Prefixes.Add("http://127.0.0.59:2516/");
            server.Start();
            // Reads the first request's body and closes the response, so the app's post completes.
            Task<string> posted = server.GetContextAsync().ContinueWith(t =>
            {
                string body = new StreamReader(t.Result.Request.InputStream).ReadToEnd();
                t.Result.Response.Close();
                return body;
            });

            // The Discover message names where the app must post its capabilities, so replacing
            // the service URL sends that post to the listener.
            Push(service.BuildDiscover("", RenreRiaFixture.Panel).Replace(ServiceUrl, "http://127.0.0.59:2516/PrintReleaseFunction"), "127.0.0.59");
            // Waits up to 30 s for the capabilities post.
            Assert.True(posted.Wait(30000));
            server.Stop();

            XmlDocument capabilities = new XmlDocument();
            capabilities.LoadXml(posted.Result);
            Assert.Equal("DeviceCapabilities", capabilities.DocumentElement.GetAttribute("message"));
            Assert.Equal(Database.Mac(RenreRiaFixture.Panel), capabilities.SelectSingleNode("//MACADDRESS").InnerText);
            // The app gives its own Receiver.aspx as the URL for later pushes.
            Assert.Equal("http://127.0.0.1:2516/HPService/Receiver.aspx", capabilities.SelectSingleNode("//URL").InnerText);
            XmlDocument answer = new XmlDocument();
            // Forwarding the captured post unchanged to the real service checks that the service
            // accepts it as sent.
            answer.LoadXml(Send("127.0.0.1", ServiceUrl, Encoding.UTF8.GetBytes(posted.Result), "text/xml"));
            Assert.Equal("Licensed", answer.SelectSingleNode("/MOMEAI/RESULT").InnerText);
            Assert.Equal(id, answer.DocumentElement.GetAttribute("deviceid"));
        }

        [Fact]
        public void ActivateLetsThePanelLogIn()
        {
            Activate(RenreRiaFixture.Panel);

            string start = At(RenreRiaFixture.Panel, "Configuration.aspx", "LANG", "en-US");
            string login = At(RenreRiaFixture.Panel, "Login.aspx");

            // Once activated, the start page shows a wait screen and posts on to Login.aspx.
            Assert.Equal("Login.aspx", Action(start));
            Assert.Contains("Please wait...", start);
            Assert.Contains("name=\"USERNAME\"", login);
            Assert.Contains("name=\"PIN\"", login);
        }

        [Fact]
        public void DeactivateMakesTheDeviceRefuse()
        {
            string id = Activate(RenreRiaFixture.Revoked);
            // Checks that the device works before deactivation, so the later refusal comes from
            // the push.
            Assert.Equal("Login.aspx", Action(At(RenreRiaFixture.Revoked, "Configuration.aspx", "LANG", "en-US")));

            Push(service.BuildDeActivateConfigAndLicense(Database.Mac(RenreRiaFixture.Revoked), id));

            string start = At(RenreRiaFixture.Revoked, "Configuration.aspx", "LANG", "en-US");
            // A refused device's start page posts back to itself with RETRIES=1, and its login
            // page has no form.
            Assert.Equal("Configuration.aspx", Action(start));
            Assert.Equal("1", Hidden(start, "RETRIES"));
            Assert.DoesNotContain("<form", At(RenreRiaFixture.Revoked, "Login.aspx"));
            // The retry finds it still revoked and quits.
            Assert.Contains("window.close()", At(RenreRiaFixture.Revoked, "Configuration.aspx", "LANG", "en-US", "RETRIES", "1"));

            // No device answers at .53: one dialog, on to Quit.
            string unknown = At("127.0.0.53", "Configuration.aspx", "LANG", "en-US");
            // The app reads the MAC from the requesting address, and nothing answers at .53, so it
            // shows one form that posts to Quit.aspx.
            Assert.Contains("Unable to retrieve MAC Address", unknown);
            Assert.Equal(1, Regex.Matches(unknown, "<form").Count);
            Assert.Equal("Quit.aspx", Action(unknown));
        }

        [Fact]
        public void UserIdentifiedAtTheCardReaderLogsTheUserIn()
        {
            AddUser("rr-card", null, "RRCARD1");
            Activate(RenreRiaFixture.Panel);

            // The identification reaches the app after the swipe call returns, so the start page
            // is polled until it moves on to the job list.
            Swipe(RenreRiaFixture.Panel, "RRCARD1");

            Assert.Equal("PrintQueue.aspx", Action(Until(() => At(RenreRiaFixture.Panel, "Configuration.aspx", "LANG", "en-US"),
                                                         r => Action(r) == "PrintQueue.aspx")));
        }

        [Fact]
        public void ForceLogoutFromTheCardReaderEndsTheSession()
        {
            AddUser("rr-force", null, "RRCARD2");
            Activate(RenreRiaFixture.Panel);
            Swipe(RenreRiaFixture.Panel, "RRCARD2");
            Until(() => At(RenreRiaFixture.Panel, "Configuration.aspx", "LANG", "en-US"), r => Action(r) == "PrintQueue.aspx");

            // A second swipe of the same card while logged in ends the session.
            Swipe(RenreRiaFixture.Panel, "RRCARD2");

            Assert.Equal("Login.aspx", Action(Until(() => At(RenreRiaFixture.Panel, "Configuration.aspx", "LANG", "en-US"),
                                                      r => Action(r) == "Login.aspx")));
        }

        // R2 the panel

        [Fact]
        public void UserNameAndPasswordLoginListsTheUsersJobs()
        {
            // No PIN or card, so only the user name and password identify this user.
            AddUser("alice", null, null);
            Submit("alice", "rr-alice.txt", "alice's job");
            Activate(RenreRiaFixture.Panel);
            At(RenreRiaFixture.Panel, "Configuration.aspx", "LANG", "en-US");

            // Posts USERPASS credentials; the answer's form leads to the job list, which is then
            // opened.
            string login = At(RenreRiaFixture.Panel, "Login.aspx", "LOGINTYPE", "USERPASS", "USERNAME", "alice", "PASSWORD", "Alice#2026");
            string list = At(RenreRiaFixture.Panel, Action(login));

            Assert.Equal("PrintQueue.aspx", Action(login));
            // The full name that AddUser wrote is shown on the list.
            Assert.Contains("RenreRia alice", list);
            Assert.Contains("rr-alice.txt", list);
        }

        [Fact]
        public void PinLoginListsTheUsersJobs()
        {
            string user = "rr-pin-" + tag;
            Submit(user, "rr-pin.txt", "pin job");

            Assert.Contains("rr-pin.txt", PinLogin(user));
        }

        [Fact]
        public void CardLoginListsTheCardOwnersJobs()
        {
            string user = AddUser("rr-card-" + tag, null, "RRCARD3");
            Submit(user, "rr-card.txt", "card job");
            Activate(RenreRiaFixture.Panel);
            Swipe(RenreRiaFixture.Panel, "RRCARD3");

            string start = Until(() => At(RenreRiaFixture.Panel, "Configuration.aspx", "LANG", "en-US"), r => Action(r) == "PrintQueue.aspx");

            Assert.Contains("rr-card.txt", At(RenreRiaFixture.Panel, Action(start)));
        }

        [Fact]
        public void AnUnknownCardIsLearnedForTheUserWhoLogsIn()
        {
            // This user has no card, so the swipe's new card is free to be learned for them.
            AddUser("carol", null, null);
            Activate(RenreRiaFixture.Panel);
            Swipe(RenreRiaFixture.Panel, "RRNEWCARD");
            // An unknown card sets USERUNKNOWN on the start page, and the polling waits for it.
            string start = Until(() => At(RenreRiaFixture.Panel, "Configuration.aspx", "LANG", "en-US"), r => Hidden(r, "USERUNKNOWN") == "TRUE");

            // Following the start form with USERUNKNOWN=TRUE gives the learning login, whose
            // LOGINTYPE is USERLEARN.
            string learn = At(RenreRiaFixture.Panel, Action(start), "USERUNKNOWN", "TRUE");
            Assert.Equal("USERLEARN", Hidden(learn, "LOGINTYPE"));
            // bob is in the directory but not a user here, so his login after learning fails.
            Database.Run("DELETE FROM Users WHERE UserName = @p0", "bob");
            // A failed learning login returns to Login.aspx with an error, and the card is still
            // there for the next user's login.
            string refused = At(RenreRiaFixture.Panel, "Login.aspx", "LOGINTYPE", "USERLEARN", "USERNAME", "bob", "PASSWORD", "Bob#2026");
            Assert.Contains("The login failed", refused);
            Assert.Equal("Login.aspx", Action(refused));
            string login = At(RenreRiaFixture.Panel, "Login.aspx", "LOGINTYPE", "USERLEARN", "USERNAME", "carol", "PASSWORD", "Carol#2026");

            Assert.Equal("PrintQueue.aspx", Action(login));
            // The learned card is stored on the user who logged in.
            Assert.Equal("RRNEWCARD", Database.Run("SELECT CardSerialNumber FROM Users WHERE UserName = @p0", "carol"));
        }

        [Fact]
        public void TheJobListSpansPagesWithNextPageAndSelectAll()
        {
            // 53 jobs, each id as submit printed it, in submit order.
            string[] ids = Enumerable.Range(1, 53).Select(i => Submit("rr-pages-" + tag, "rr-page" + i + ".txt", "page job " + i)).ToArray();

            string first = PinLogin("rr-pages-" + tag);
            // Page 1 is posted with only the first job ticked, and the next page carries that
            // selection as others.
            string next = At(RenreRiaFixture.Panel, "PrintQueueNext.aspx", "ACTIONTYPE", "NEXT", "PRINTJOBS", ids[0],
                             "SELECTALL", "FALSE", "PAGENO", "1", "PAGES", Hidden(first, "PAGES"));
            string all = At(RenreRiaFixture.Panel, "PrintQueueNext.aspx", "ACTIONTYPE", "SELECTALL", "SELECTALL", "FALSE",
                            "PAGENO", "2", "PAGES", "11");

            // Five jobs fit on a screen: 53 jobs give 11 pages because 53 / 5 rounds up to 11, and
            // the first screen ends with job 5.
            Assert.Equal("11", Hidden(first, "PAGES"));
            Assert.Contains("rr-page5.txt", first);
            Assert.DoesNotContain("rr-page6.txt", first);
            Assert.Equal("2", Hidden(next, "PAGENO"));
            Assert.Contains("rr-page6.txt", next);
            // The selection from page 1 travels into page 2's script, so it survives the page
            // change.
            Assert.Contains("var others = '" + ids[0] + "'", next);
            Assert.Equal("TRUE", Hidden(all, "SELECTALL"));
            // This select-all post ticks exactly the first five jobs, in order.
            Assert.Equal(ids.Take(5), Ticked(all));
        }

        [Fact]
        public void AJobUntickedBeforeADeleteStaysUnticked()
        {
            // The device selects every job at login; the sixth is on the second screen.
            string[] ids = Enumerable.Range(1, 6).Select(i => Submit("rr-untick-" + tag, "rr-untick" + i + ".txt", "untick job " + i)).ToArray();
            PinLogin("rr-untick-" + tag, true);
            // The first five ids, joined by ';' as the app posts selections; the sixth is left out
            // as unticked.
            string kept = string.Join(";", ids.Take(5));

            // Unticked on the second screen, Delete, then Cancel back to the first and Next page.
            At(RenreRiaFixture.Panel, "Confirmation.aspx", "ACTIONTYPE", "DELETE", "PRINTJOBS", kept, "SELECTALL", "FALSE", "PAGENO", "2");
            // POSTRESULT TRUE returns to the first screen, as a Cancel from the confirmation does.
            string first = At(RenreRiaFixture.Panel, "PrintQueue.aspx", "POSTRESULT", "TRUE");
            // SELECTALL is passed on exactly as the first screen gives it.
            string second = At(RenreRiaFixture.Panel, "PrintQueueNext.aspx", "ACTIONTYPE", "NEXT", "PRINTJOBS", kept,
                                "SELECTALL", Hidden(first, "SELECTALL"), "PAGENO", "1", "PAGES", "2");

            Assert.Contains("rr-untick6.txt", second);
            // The sixth job is listed but nothing on the second screen is ticked, so the untick
            // survived the Delete and the Cancel.
            Assert.Empty(Ticked(second));
        }

        [Fact]
        public void PrintAndKeepSendsTheJobToTheDeviceAndKeepsIt()
        {
            // The tag in the text makes the printed file this test's own.
            string id = Submit("rr-keep-" + tag, "rr-keep.txt", "kept job " + tag + "\f");
            PinLogin("rr-keep-" + tag);

            // Page 1, this job only, with select-all off.
            string result = At(RenreRiaFixture.Panel, "Result.aspx", "ACTIONTYPE", "PRINTKEEP", "PRINTJOBS", id, "SELECTALL", "FALSE", "PAGENO", "1");

            Assert.Contains("Your jobs have been sent to the printer.", result);
            Assert.True(Printed("kept job " + tag + "\f"));
            // The result's form leads back to the list, which still holds the kept job.
            Assert.Contains("rr-keep.txt", At(RenreRiaFixture.Panel, Action(result)));
        }

        [Fact]
        public void PrintAndDeleteSendsTheJobToTheDeviceAndRemovesIt()
        {
            string id = Submit("rr-print-" + tag, "rr-print.txt", "printed job " + tag + "\f");
            PinLogin("rr-print-" + tag);

            string result = At(RenreRiaFixture.Panel, "Result.aspx", "ACTIONTYPE", "PRINTDELETE", "PRINTJOBS", id, "SELECTALL", "FALSE", "PAGENO", "1");

            Assert.True(Printed("printed job " + tag + "\f"));
            // Removal can lag behind the print, so the list is read again until the job is gone.
            Assert.DoesNotContain("rr-print.txt", Until(() => At(RenreRiaFixture.Panel, "PrintQueue.aspx"), r => !r.Contains("rr-print.txt")));

            // A screen from before still lists the printed job beside a new one.
            string next = Submit("rr-print-" + tag, "rr-print2.txt", "next job " + tag + "\f");
            At(RenreRiaFixture.Panel, "PrintQueue.aspx");
            // The first id no longer exists, yet the post still prints the new job.
            At(RenreRiaFixture.Panel, "Result.aspx", "ACTIONTYPE", "PRINTDELETE", "PRINTJOBS", id + ";" + next, "SELECTALL", "FALSE", "PAGENO", "1");
            Assert.True(Printed("next job " + tag + "\f"));
        }

        [Fact]
        public void DeleteAfterConfirmationRemovesTheJob()
        {
            string id = Submit("rr-delete-" + tag, "rr-delete.txt", "deleted job " + tag + "\f");
            PinLogin("rr-delete-" + tag);

            string confirm = At(RenreRiaFixture.Panel, "Confirmation.aspx", "ACTIONTYPE", "DELETE", "PRINTJOBS", id, "SELECTALL", "FALSE", "PAGENO", "1");
            Assert.Contains("<li>rr-delete.txt</li>", confirm);
            Assert.Equal("Result.aspx", Action(confirm));
            // ACTIONTYPE is taken from the confirmation page, as its form would post it.
            At(RenreRiaFixture.Panel, "Result.aspx", "ACTIONTYPE", Hidden(confirm, "ACTIONTYPE"));

            Assert.DoesNotContain("rr-delete.txt", Until(() => At(RenreRiaFixture.Panel, "PrintQueue.aspx"), r => !r.Contains("rr-delete.txt")));
            // Waits the full 10 s of Printed to show that nothing was printed.
            Assert.False(Printed("deleted job " + tag + "\f"));

            // A screen from before still lists the deleted job beside a new one.
            string next = Submit("rr-delete-" + tag, "rr-delete2.txt", "next job");
            At(RenreRiaFixture.Panel, "PrintQueue.aspx");
            // Only the new job is asserted; the deleted id in the selection does not stop the
            // confirmation.
            Assert.Contains("<li>rr-delete2.txt</li>", At(RenreRiaFixture.Panel, "Confirmation.aspx", "ACTIONTYPE", "DELETE", "PRINTJOBS", id + ";" + next, "SELECTALL", "FALSE", "PAGENO", "1"));
        }

        [Fact]
        public void LogoutEndsTheSessionAndQuits()
        {
            PinLogin("rr-logout-" + tag);

            string logout = At(RenreRiaFixture.Panel, "Confirmation.aspx", "ACTIONTYPE", "LOGOUT");

            Assert.Contains("You have been logged out.", logout);
            Assert.Equal("Quit.aspx", Action(logout));
            // Quit.aspx closes the panel window.
            Assert.Contains("window.close()", At(RenreRiaFixture.Panel, "Quit.aspx"));
            // The device is back at its login page.
            Assert.Equal("Login.aspx", Action(At(RenreRiaFixture.Panel, "Configuration.aspx", "LANG", "en-US")));
            // Print on a list still shown after the logout is answered, not left blank.
            Assert.Equal("Quit.aspx", Action(At(RenreRiaFixture.Panel, "Result.aspx", "ACTIONTYPE", "PRINTKEEP", "PRINTJOBS", "1", "SELECTALL", "FALSE", "PAGENO", "1")));
        }

        [Fact]
        public void AnUnknownUserIsToldAndSentBackToLogin()
        {
            Activate(RenreRiaFixture.Panel);
            At(RenreRiaFixture.Panel, "Configuration.aspx", "LANG", "en-US");

            // A PIN that no user in this test has.
            string answer = At(RenreRiaFixture.Panel, "Login.aspx", "LOGINTYPE", "PINONLY", "PIN", "990099");

            Assert.Contains("The user is not known", answer);
            Assert.Equal("Login.aspx", Action(answer));
        }

        // R3 Install.aspx

        [Fact]
        public void InstallWritesTheButtonFileAndGetFileSendsIt()
        {
            // Keeps the app's session cookie, so each post continues the same page session.
            CookieContainer cookies = new CookieContainer();
            // Sends a GET when form is null and a urlencoded POST otherwise; redirects are
            // followed by default.
            Func<string, string, HttpWebResponse> open = (url, form) =>
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create("http://127.0.0.1:2516/HPService/" + url);
                request.CookieContainer = cookies;
                if (form != null)
                {
                    byte[] body = Encoding.UTF8.GetBytes(form);
                    request.Method = "POST";
                    request.ContentType = "application/x-www-form-urlencoded";
                    using (Stream stream = request.GetRequestStream())
                    {
                        stream.Write(body, 0, body.Length);
                    }
                }
                return (HttpWebResponse)request.GetResponse();
            };
            Func<HttpWebResponse, string> read = response =>
            {
                using (response)
                using (StreamReader reader = new StreamReader(response.GetResponseStream()))
                {
                    return reader.ReadToEnd();
                }
            };
            // Collects the page's hidden __ fields, HTML-decoded and then URL-escaped, each as
            // &name=value for posting back. The Replace below needs __EVENTTARGET's value to be
            // empty so that it becomes ModelList.
            Func<string, string> state = html => string.Concat(Regex.Matches(html, "name=\"(__\\w+)\" id=\"\\w+\" value=\"([^\"]*)\"").Cast<Match>()
                .Select(m => "&" + m.Groups[1].Value + "=" + Uri.EscapeDataString(WebUtility.HtmlDecode(m.Groups[2].Value))));

            string page = read(open("Install.aspx", null));
            // Posting with __EVENTTARGET=ModelList acts as choosing model 2 from the list, and the
            // page that comes back must enable Button1.
            page = read(open("Install.aspx", "ModelList=2" + state(page).Replace("__EVENTTARGET=", "__EVENTTARGET=ModelList")));
            Assert.DoesNotContain("disabled", Regex.Match(page, "<input type=\"submit\" name=\"Button1\"[^>]*>").Value);
            // Write answers with a redirect to GetFile.aspx, which HttpWebRequest follows, so the
            // response URI and headers are GetFile's.
            HttpWebResponse file = open("Install.aspx", "ModelList=2&Button1=Write" + state(page));

            Assert.Equal("/HPService/GetFile.aspx", file.ResponseUri.AbsolutePath);
            Assert.Equal("attachment; filename=HPConfig(Class2).xml", file.Headers["Content-Disposition"]);
            XmlDocument button = new XmlDocument();
            button.LoadXml(read(file));
            // The written file points the device's button at Configuration.aspx.
            Assert.Equal("http://127.0.0.1:2516/HPService/Configuration.aspx", button.SelectSingleNode("//httpServer/url").InnerText);
        }
    }
}
