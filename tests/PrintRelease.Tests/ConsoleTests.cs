/*
 * Runs the admin console over HTTP and tests its login, General settings and input queue pages.
 * ConsoleFixture hosts the site through WebApp for the life of a test class. Browser keeps cookies
 * across requests, and on each Post it sends back the hidden ASP.NET fields scraped from the last
 * page together with the given form fields; it also sends JSON to page methods. Html and Location
 * are overwritten by every response, so tests read them right after the call they check.
 * ConsoleTests resets the local admin login in Params before each test and checks the outcomes
 * both in the returned HTML and in the database.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using Xunit;

namespace PrintReleaseTests
{
    /// <summary>
    /// Serves the admin console on :2500 through nginx and Mono's fastcgi server, as
    /// PrintReleaseServer/deploy/nginx.conf says, unless something listens there already.
    /// </summary>
    public class ConsoleFixture : IDisposable
    {
        // the input queues it lists come from the spooler stand-in's libcups, as scripts/start.sh gives it
        private readonly WebApp console = new WebApp(2500, "PrintReleaseServer", "PrintReleaseServer/deploy/nginx.conf", libraryPath: "stubs/Spooler/bin/cups");

        /// <summary>
        /// Stops the hosted console once the test class is done.
        /// </summary>
        public void Dispose()
        {
            console.Dispose();
        }
    }

    /// <summary>
    /// What a browser does with the console: keeps the session cookie, posts a page's hidden
    /// fields back with the given form fields, and calls page methods with JSON.
    /// </summary>
    internal class Browser
    {
        /// <summary>
        /// One container is used for all requests, so the session cookie from a login carries over
        /// to later calls.
        /// </summary>
        private readonly CookieContainer cookies = new CookieContainer();
        /// <summary>
        /// Body of the last response, and the page method's JSON after Call; Post scrapes hidden
        /// fields from it, so a page must be fetched before it is posted to.
        /// </summary>
        public string Html = "";
        /// <summary>
        /// Location header of the last response, null when there was none; tests use it to check
        /// redirect targets.
        /// </summary>
        public string Location;

        public int Get(string page)
        {
            return Send(page, null, null);
        }

        /// <summary>Fields are name, value pairs; names not starting with "__" are the content page's controls.</summary>
        public int Post(string page, params string[] fields)
        {
            Dictionary<string, string> form = new Dictionary<string, string>();
            // Only hidden inputs written with type, name, id and value in that order, with a name
            // starting "__", are picked up.
            foreach (Match m in Regex.Matches(Html, "<input type=\"hidden\" name=\"(__\\w+)\" id=\"\\w+\" value=\"([^\"]*)\""))
            {
                // Attribute values are HTML-encoded in the page, so they are decoded before being
                // URL-encoded again below.
                form[m.Groups[1].Value] = WebUtility.HtmlDecode(m.Groups[2].Value);
            }
            // Fields come in name, value pairs, and a trailing unpaired name is ignored; a given
            // field overrides a scraped field of the same name.
            for (int i = 0; i + 1 < fields.Length; i += 2)
            {
                // For example tb7676 is posted as ctl00$ContentPlaceHolder1$tb7676, while
                // __EVENTTARGET keeps its name.
                form[fields[i].StartsWith("__") ? fields[i] : "ctl00$ContentPlaceHolder1$" + fields[i]] = fields[i + 1];
            }
            StringBuilder body = new StringBuilder();
            foreach (KeyValuePair<string, string> field in form)
            {
                // Each name and value is URL-encoded, so the $ in control names and the line
                // breaks in values survive.
                body.Append(WebUtility.UrlEncode(field.Key)).Append('=').Append(WebUtility.UrlEncode(field.Value)).Append('&');
            }
            return Send(page, "application/x-www-form-urlencoded", body.ToString());
        }

        public string Call(string pageMethod, string json)
        {
            // The status code is dropped here; the caller gets the body, a JSON object with the
            // method's result under d.
            Send(pageMethod, "application/json; charset=utf-8", json);
            return Html;
        }

        internal int Send(string page, string contentType, string body)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create("http://127.0.0.1:2500/" + page);
            request.CookieContainer = cookies;
            // Redirects are not followed, so callers can assert the 302 and read Location.
            request.AllowAutoRedirect = false;
            // Allows up to 120 seconds per request.
            request.Timeout = 120000;
            // A null body makes a GET; any other body, even an empty one, makes a POST.
            if (body != null)
            {
                request.Method = "POST";
                request.ContentType = contentType;
                byte[] data = Encoding.UTF8.GetBytes(body);
                using (Stream stream = request.GetRequestStream())
                {
                    stream.Write(data, 0, data.Length);
                }
            }
            HttpWebResponse response;
            try
            {
                response = (HttpWebResponse)request.GetResponse();
            }
            catch (WebException ex) when (ex.Response != null)
            {
                // Error statuses throw a WebException, and their response is read like a success
                // so the status and body reach the caller; failures with no response still throw.
                response = (HttpWebResponse)ex.Response;
            }
            using (response)
            using (StreamReader reader = new StreamReader(response.GetResponseStream()))
            {
                Html = reader.ReadToEnd();
                // Set on every call, so it is null after a response that does not redirect.
                Location = response.Headers["Location"];
                return (int)response.StatusCode;
            }
        }
    }

    /// <summary>
    /// The Server collection keeps these tests from running in parallel with the others that share
    /// the server and database.
    /// </summary>
    [Collection("Server")]
    public class ConsoleTests : IClassFixture<DirectoryFixture>, IClassFixture<ConsoleFixture>
    {
        /// <summary>
        /// The fixtures are taken so that they exist first; each test then starts with a known
        /// local admin in Params.
        /// </summary>
        public ConsoleTests(ServerFixture server, DirectoryFixture directory, ConsoleFixture console)
        {
            Database.Run("DELETE FROM Params WHERE Name = 'LocalAdminUser' OR Name = 'LocalAdminPassword'");
            Database.Run("INSERT INTO Params (Name, Value, Description) VALUES ('LocalAdminUser', 'consoleadmin', '')");
            Database.Run("INSERT INTO Params (Name, Value, Description) VALUES ('LocalAdminPassword', 'Console#1', '')");
        }

        // A1: only administrators get in (the local admin of Params, or a directory administrator);
        // pages asked for without a login, or after logout, go to Login; with no local admin in
        // Params, a blank user name and password get no one in.
        [Fact]
        public void LoginAdmitsAdministratorsOnly()
        {
            Browser b = new Browser();
            // A page asked for without a login redirects, and Location must point at Login.
            Assert.Equal(302, b.Get("General.aspx"));
            Assert.EndsWith("/Login.aspx", b.Location);

            Login(b, "consoleadmin", "wrong");
            Assert.Contains("alert('Incorrect Username or Password", b.Html);
            // A directory user who is not an administrator is refused with its own alert.
            Login(b, "PRINTRELEASE\\alice", "Alice#2026");
            Assert.Contains("alert('You must be an administrator to access the system')", b.Html);

            Assert.Equal(302, Login(b, "consoleadmin", "Console#1"));
            // A successful local admin login redirects to Users.
            Assert.EndsWith("/Users.aspx", b.Location);
            Assert.Equal(200, b.Get("General.aspx"));
            Assert.Contains(">Logout consoleadmin</a>", b.Html);

            // Visiting Login ends the session, so the next page redirects again.
            b.Get("Login.aspx");
            Assert.Equal(302, b.Get("InputQueues.aspx"));

            // A directory administrator logs in here with the domain given in front of the user
            // name.
            Assert.Equal(302, Login(b, "PRINTRELEASE\\administrator", "Admin#2026"));
            Assert.Equal(200, b.Get("InputQueues.aspx"));
            Assert.Contains(">Logout administrator</a>", b.Html);

            Database.Run("DELETE FROM Params WHERE Name = 'LocalAdminUser' OR Name = 'LocalAdminPassword'");
            // With both Params rows gone, blank credentials must not log in: the post answers 200
            // with the login page instead of a 302.
            Assert.Equal(200, Login(new Browser(), "", ""));
        }

        // A directory administrator may leave out the domain: the console's own domain is used, and shown on General.
        [Fact]
        public void DirectoryAdministratorLogsInWithoutTheDomain()
        {
            Browser b = new Browser();
            // Without the domain, a wrong password still gives the incorrect credentials alert.
            Login(b, "administrator", "wrong");
            Assert.Contains("alert('Incorrect Username or Password')", b.Html);

            Assert.Equal(302, Login(b, "administrator", "Admin#2026"));
            Assert.Equal(200, b.Get("General.aspx"));
            // The console's own domain is shown in the domain label on General.
            Assert.Contains("_lblDomainName\">printrelease.local<", b.Html);
        }

        // A7: settings are saved to Params and shown again; the licence counts are shown; a serial
        // number is refused (CodeValidator knows none) and adds no AuthCode.
        [Fact]
        public void GeneralSavesSettingsAndRefusesSerials()
        {
            // Every Params row is copied first, because the test changes settings and the finally
            // block restores them.
            List<string[]> saved = new List<string[]>();
            using (SqlConnection conn = new SqlConnection(Database.ConnectionString))
            {
                conn.Open();
                SqlDataReader reader = new SqlCommand("SELECT Name, Value, Description FROM Params", conn).ExecuteReader();
                while (reader.Read())
                {
                    // Value and Description are read through ToString, so a NULL comes back as an
                    // empty string and is restored that way.
                    saved.Add(new string[] { reader.GetString(0), reader[1].ToString(), reader[2].ToString() });
                }
            }
            try
            {
                Browser b = LoggedIn();
                b.Get("General.aspx");
                // Only the boxes given as on are sent, and the boxes left out save as False, as
                // the DeleteAfterPeriod and ReleaseAllJobs asserts show.
                b.Post("General.aspx", "cbDeleteAtTime", "on", "tbDeleteTime", "04:20", "tbHours", "36", "cbAllowPINEntry", "on",
                    "cbLogAllPrinting", "on", "tbAuthCodes", "TEST-CODE-1\r\nTEST-CODE-2", "btnSaveGeneral", "Save");

                Assert.Equal("True", Param("DeleteAtTime"));
                Assert.Equal("04:20", Param("DeleteAtTimeValue"));
                Assert.Equal("False", Param("DeleteAfterPeriod"));
                Assert.Equal("36", Param("DeleteAfterPeriodHours"));
                Assert.Equal("True", Param("AllowPINEntry"));
                Assert.Equal("False", Param("ReleaseAllJobs"));
                Assert.Equal("True", Param("LogAllPrinting"));
                // Each line of the auth code box becomes its own AuthCode row: two lines give two
                // rows.
                Assert.Equal(2, Convert.ToInt32(Database.Run("SELECT COUNT(*) FROM Params WHERE Name = 'AuthCode'")));

                b.Get("General.aspx");
                Assert.Matches("_cbDeleteAtTime\" type=\"checkbox\" [^>]*checked", b.Html);
                Assert.DoesNotMatch("_cbDeleteAfterPeriod\" type=\"checkbox\" [^>]*checked", b.Html);
                Assert.Contains("value=\"04:20\"", b.Html);
                Assert.Contains("value=\"36\"", b.Html);
                Assert.Contains("TEST-CODE-1\r\nTEST-CODE-2", b.Html);
                // Neither test code is valid, so the licence count is 0.
                Assert.Contains("_lblNumberofLicenses\">0<", b.Html);
                // Used licences must equal the count of Licensed devices in the database, read
                // when the assert runs.
                Assert.Contains("_lblNumberofUsedLicenses\">" + Database.Run("SELECT COUNT(*) FROM Devices WHERE Licensed = 1") + "<", b.Html);

                // A refused serial number must leave the AuthCode rows at two.
                Assert.Equal("{\"d\":\"Invalid Serial Number\"}", b.Call("General.aspx/ActivateSerialNumber", "{\"SerialNumber\":\"PR-1234-5678-9012\"}"));
                Assert.Equal(2, Convert.ToInt32(Database.Run("SELECT COUNT(*) FROM Params WHERE Name = 'AuthCode'")));
            }
            finally
            {
                // The whole table is wiped and rebuilt from the copy, so the settings and AuthCode
                // rows this test added do not reach later tests.
                Database.Run("DELETE FROM Params");
                foreach (string[] row in saved)
                {
                    Database.Run("INSERT INTO Params (Name, Value, Description) VALUES (@p0, @p1, @p2)", row);
                }
            }
        }

        // A4: an input queue is added with its next purge time computed, edited, listed and deleted;
        // without a login nothing is added or deleted.
        [Fact]
        public void InputQueuesAreAddedEditedAndDeleted()
        {
            Browser b = LoggedIn();
            string queue = "Queue" + Guid.NewGuid().ToString("N").Substring(0, 8);
            // Placeholders take delete at time, delete after period, the time value, the period
            // value, comments and id; an id of 0 adds a queue.
            string save = "{{\"InputQueue\":\"" + queue + "\",\"DeleteAtTime\":{0},\"DeleteAfterPeriod\":{1},\"DeleteAtTimeValue\":\"{2}\"," +
                "\"DeleteAfterPeriodValue\":\"{3}\",\"Comments\":\"{4}\",\"InputQueueID\":{5}}}";

            Browser anonymous = new Browser();
            // A save without a login must not create the queue.
            anonymous.Call("InputQueues.aspx/SaveInputQueue", string.Format(save, "true", "false", "00:00", "", "added", 0));
            Assert.Equal(0, Convert.ToInt32(Database.Run("SELECT COUNT(*) FROM InputQueues WHERE InputQueue = @p0", queue)));

            Assert.Equal("{\"d\":null}", b.Call("InputQueues.aspx/SaveInputQueue", string.Format(save, "true", "false", "00:00", "", "added", 0)));
            int id = Convert.ToInt32(Database.Run("SELECT InputQueueID FROM InputQueues WHERE InputQueue = @p0", queue));
            // midnight has passed today, so the first purge is tomorrow's
            Assert.Equal(DateTime.Today.AddDays(1), Database.Run("SELECT NextRunAtTime FROM InputQueues WHERE InputQueueID = @p0", id));

            // Switching to delete after period must clear NextRunAtTime and store the period of
            // 12.
            b.Call("InputQueues.aspx/SaveInputQueue", string.Format(save, "false", "true", "", "12", "edited", id));
            Assert.Equal(DBNull.Value, Database.Run("SELECT NextRunAtTime FROM InputQueues WHERE InputQueueID = @p0", id));
            Assert.Equal(12, Convert.ToInt32(Database.Run("SELECT DeleteAfterPeriodValue FROM InputQueues WHERE InputQueueID = @p0", id)));

            b.Get("InputQueues.aspx");
            // The cells must appear in exactly this order, so a change to the grid's columns
            // breaks this check.
            Assert.Contains("<td>" + queue + "</td><td>False</td><td></td><td>True</td><td>12</td><td></td><td>edited</td>", b.Html);

            // A fresh browser with no page loaded posts only the event fields; the row must
            // survive, as the count of 1 shows.
            anonymous.Post("InputQueues.aspx", "__EVENTTARGET", "ctl00$ContentPlaceHolder1$wgInputQueues", "__EVENTARGUMENT", "delete:" + id);
            Assert.Equal(1, Convert.ToInt32(Database.Run("SELECT COUNT(*) FROM InputQueues WHERE InputQueueID = @p0", id)));

            // The logged-in browser still holds the grid page from the Get above, so its hidden
            // fields go with the delete.
            Assert.Equal(200, b.Post("InputQueues.aspx", "__EVENTTARGET", "ctl00$ContentPlaceHolder1$wgInputQueues", "__EVENTARGUMENT", "delete:" + id));
            Assert.DoesNotContain(queue, b.Html);
            Assert.Equal(0, Convert.ToInt32(Database.Run("SELECT COUNT(*) FROM InputQueues WHERE InputQueue = @p0", queue)));
        }

        // A4: the Input Queue dialog offers the print server's queues.
        [Fact]
        public void InputQueueDialogOffersThePrintServersQueues()
        {
            // Each run uses new GUID-based queue names, so the options found can only come from
            // the folders created here.
            string[] queues = { "Floor" + Guid.NewGuid().ToString("N").Substring(0, 8), "Floor" + Guid.NewGuid().ToString("N").Substring(0, 8) };
            foreach (string queue in queues)
            {
                // Each name gets a folder at ServerFixture.QueueFolder, and the dialog must then
                // offer both names as options.
                Directory.CreateDirectory(ServerFixture.QueueFolder(queue));
            }

            Browser b = LoggedIn();
            b.Get("InputQueues.aspx");
            Assert.Contains(">" + queues[0] + "</option>", b.Html);
            Assert.Contains(">" + queues[1] + "</option>", b.Html);
        }

        private static int Login(Browser b, string user, string password)
        {
            // Fetching Login first gives Post that page's hidden fields.
            b.Get("Login.aspx");
            return b.Post("Login.aspx", "tb7676", user, "tb8877", password, "Button1", "Login");
        }

        private static Browser LoggedIn()
        {
            Browser b = new Browser();
            // The 302 confirms the login before the browser is handed to the test.
            Assert.Equal(302, Login(b, "consoleadmin", "Console#1"));
            return b;
        }

        private static string Param(string name)
        {
            // Values are compared as strings, so booleans read back as True or False.
            return Database.Run("SELECT Value FROM Params WHERE Name = @p0", name).ToString();
        }
    }
}
