/*
 * Tests the console's user and report pages by driving them over HTTP, once as a logged-in
 * administrator and once as an anonymous browser. Rows are written straight into the database, the
 * pages are driven through form posts, JSON page methods, the grid data service and a multipart
 * upload, and the results are read back from the database or the returned HTML. The constructor
 * stores the local administrator credentials before each test, and LoggedIn relies on them.
 * Helpers turn raw HTML and JSON into short strings such as "jobs|pages" or "a|b|c" for the
 * assertions.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Text;
using System.Text.RegularExpressions;
using System.Net;
using Xunit;

namespace PrintReleaseTests
{
    /// <summary>
    /// Belongs to the shared "Server" collection, so its tests do not run in parallel with other
    /// classes in that collection and receive its ServerFixture.
    /// </summary>
    [Collection("Server")]
    public class ConsoleUsersReportsTests : IClassFixture<DirectoryFixture>, IClassFixture<ConsoleFixture>
    {
        /// <summary>
        /// The fixtures are taken only so they are running first: the directory is needed for
        /// synchronising and the console for the pages. None of them is stored.
        /// </summary>
        public ConsoleUsersReportsTests(ServerFixture server, DirectoryFixture directory, ConsoleFixture console)
        {
            // xUnit builds the class once per test, so this runs before every test. Deleting first
            // keeps exactly one row for each name, whatever earlier runs left behind.
            Database.Run("DELETE FROM Params WHERE Name = 'LocalAdminUser' OR Name = 'LocalAdminPassword'");
            Database.Run("INSERT INTO Params (Name, Value, Description) VALUES ('LocalAdminUser', 'consoleadmin', '')");
            Database.Run("INSERT INTO Params (Name, Value, Description) VALUES ('LocalAdminPassword', 'Console#1', '')");
        }

        // A2: users are listed with their copy counts (hidden ones only when asked), added and edited,
        // hidden and shown again, deleted with their jobs, synchronised from a directory OU and
        // imported from a CSV file, where unknown users are added only when asked; the grid lists
        // users while a hidden one has jobs; without a login none is listed, changed or imported.
        [Fact]
        public void UsersAreManagedListedSyncedAndImported()
        {
            Browser b = LoggedIn();
            Assert.Equal(200, b.Get("Users.aspx"));
            Assert.Contains("SupplyGridData.asmx/GetUsers\"", b.Html);
            Assert.Contains("<option value=\"ou=Staff,dc=printrelease,dc=local\">Staff</option>", b.Html);

            // The random suffix gives each run its own user, because rows from earlier runs stay
            // in the database.
            string name = "user" + Guid.NewGuid().ToString("N").Substring(0, 8);
            // The doubled braces survive string.Format as literal JSON braces. The placeholders
            // are FullName, PIN, card, IsGroup (unquoted JSON) and UserID, and UserID 0 saves a
            // new user.
            string save = "{{\"UserName\":\"" + name + "\",\"FullName\":\"{0}\",\"PIN\":\"{1}\",\"CardSerialNumber\":\"{2}\",\"IsGroup\":{3},\"UserID\":{4}}}";
            Assert.Equal("{\"d\":null}", b.Call("Users.aspx/SaveUser", string.Format(save, "", "1234", "C-1", "false", 0)));
            // The new user's ID is unknown until saved, so it is read back by name and used by
            // every later call.
            int id = Convert.ToInt32(Database.Run("SELECT UserID FROM Users WHERE UserName = @p0", name));
            // The user was saved with an empty FullName, and the page is expected to fill it with
            // the user name.
            Assert.Equal(name, Database.Run("SELECT FullName FROM Users WHERE UserID = @p0", id));
            b.Call("Users.aspx/SaveUser", string.Format(save, "Dana Doe", "4321", "C-2", "true", id));
            // The second save passes the real ID, so it must edit this row rather than add one.
            // IsGroup is read back as True because Fields formats a bit column as a .NET bool.
            Assert.Equal("Dana Doe|4321|C-2|True", Fields("SELECT FullName, PIN, CardSerialNumber, IsGroup FROM Users WHERE UserID = @p0", id));

            // A new Browser has no login cookie, so the edit, show and delete calls below must all
            // be refused.
            Browser anonymous = new Browser();
            anonymous.Call("Users.aspx/SaveUser", string.Format(save, "Anon", "0000", "C-3", "false", id));
            anonymous.Call("Users.aspx/HideUser", "{\"UserID\":" + id + ",\"Hidden\":false}");
            anonymous.Call("Users.aspx/DeleteUser", "{\"UserID\":" + id + "}");
            // The row still holds the administrator's edit and Hidden is still False, which shows
            // all three anonymous calls changed nothing.
            Assert.Equal("Dana Doe|4321|C-2|True|False", Fields("SELECT FullName, PIN, CardSerialNumber, IsGroup, Hidden FROM Users WHERE UserID = @p0", id));
            Assert.Equal("", ListedUser(anonymous, name, false));

            // copies are counter types 1 and 2
            foreach (int[] counter in new[] { new[] { 1, 5 }, new[] { 2, 2 }, new[] { 3, 9 } })
            {
                // Three counters are inserted: types 1 and 2 with 5 and 2 copies, and type 3 with
                // 9.
                Database.Run("INSERT INTO Counters (UserID, CounterType, Count, ActionDate, DeviceName) VALUES (@p0, @p1, @p2, @p3, 'MFD')", id, counter[0], counter[1], DateTime.Now);
            }
            // Only types 1 and 2 count as copies, so CopyCount is 5 + 2 = 7, with type 3's 9 left
            // out. The match also relies on CopyCount being serialised just before FullName.
            Assert.Contains("\"CopyCount\":7,\"FullName\":\"Dana Doe\"", ListedUser(b, name, false));

            // The test expects a call with Hidden false to hide the user and one with Hidden true
            // to show it again. The user then appears only in the list that includes hidden users.
            b.Call("Users.aspx/HideUser", "{\"UserID\":" + id + ",\"Hidden\":false}");
            Assert.Equal("", ListedUser(b, name, false));
            Assert.Contains("\"Hidden\":true", ListedUser(b, name, true));
            b.Call("Users.aspx/HideUser", "{\"UserID\":" + id + ",\"Hidden\":true}");
            Assert.Contains("\"Hidden\":false", ListedUser(b, name, false));

            // A held job is attached first, so the delete must remove the user's jobs along with
            // the row.
            Database.Run("INSERT INTO Jobs (UserID, JobName, Printer, Pages, Size, ActionType, ActionDate) VALUES (@p0, 'doc', 'Queue', 1, 10, 4, @p1)", id, DateTime.Now);
            b.Call("Users.aspx/DeleteUser", "{\"UserID\":" + id + "}");
            Assert.Equal(0, Convert.ToInt32(Database.Run("SELECT COUNT(*) FROM Users WHERE UserID = @p0", id)));
            Assert.Equal(0, Convert.ToInt32(Database.Run("SELECT COUNT(*) FROM Jobs WHERE UserID = @p0", id)));

            // only the chosen OU's users are synchronised
            Database.Run("UPDATE Users SET FullName = 'Old Name' WHERE UserName = 'bob'");
            // The two directory entries are put out of step with the directory: one gets a stale
            // name and the other loses its row, so a synchronise has something to repair.
            Database.Run("DELETE FROM Users WHERE UserName = 'carol'");
            // The post needs the page's hidden state fields, so the page is fetched first.
            b.Get("Users.aspx");
            b.Post("Users.aspx", "Container", "rbSpecificOU", "cmbOUs", "ou=Groups,dc=printrelease,dc=local", "btnSyncDomain", "Synchronise");
            // Synchronising an OU that does not hold the deleted entry must not bring it back.
            Assert.Null(Database.Run("SELECT UserID FROM Users WHERE UserName = 'carol'"));
            b.Post("Users.aspx", "Container", "rbSpecificOU", "cmbOUs", "ou=Staff,dc=printrelease,dc=local", "btnSyncDomain", "Synchronise");
            // Synchronising the right OU restores the deleted entry with its directory name and
            // overwrites the stale name.
            Assert.Equal("Carol Clark", Database.Run("SELECT FullName FROM Users WHERE UserName = 'carol'"));
            Assert.Equal("Bob Baker", Database.Run("SELECT FullName FROM Users WHERE UserName = 'bob'"));

            string known = "known" + Guid.NewGuid().ToString("N").Substring(0, 8);
            string added = "added" + Guid.NewGuid().ToString("N").Substring(0, 8);
            int knownID = Database.AddUser(known, known, "", "");
            // The known user is hidden and given a job, so the import below must still match and
            // update a hidden user.
            Database.Run("UPDATE Users SET Hidden = 1 WHERE UserID = @p0", knownID);
            Database.Run("INSERT INTO Jobs (UserID, JobName, Printer, Pages, Size, ActionType, ActionDate) VALUES (@p0, 'doc', 'Queue', 1, 10, 4, @p1)", knownID, DateTime.Now);
            // The first data row quotes a FullName that holds a comma and doubled quotes. It
            // should read back as: Doe, "Jo". The SerialNumber column maps to CardSerialNumber.
            string csv = "UserName,FullName,PIN,SerialNumber\r\n" + known + ",\"Doe, \"\"Jo\"\"\",5555,S-1\r\n" + added + ",Al Added,6666,S-2\r\n";
            // PostFile copies hidden fields from b.Html, so the page must be fetched right before
            // each upload.
            b.Get("Users.aspx");
            Assert.Equal(200, PostFile(b, "Users.aspx", "fiImport", "users.csv", csv, "Container", "rbDefaultUsersContainer", "btnImportUsers", "Import"));
            // The reply page shows the grid's table rows even though the only imported user is
            // hidden.
            Assert.Contains("<tr class=\"Row\">", b.Html);
            Assert.Equal("Doe, \"Jo\"|5555|S-1", Fields("SELECT FullName, PIN, CardSerialNumber FROM Users WHERE UserID = @p0", knownID));
            // Without the add-unknown-users box, the second CSV row is skipped.
            Assert.Null(Database.Run("SELECT UserID FROM Users WHERE UserName = @p0", added));
            PostFile(b, "Users.aspx", "fiImport", "users.csv", csv, "Container", "rbDefaultUsersContainer", "cbAddNonExistantUsers", "on", "btnImportUsers", "Import");
            Assert.Equal("Al Added|6666|S-2", Fields("SELECT FullName, PIN, CardSerialNumber FROM Users WHERE UserName = @p0", added));
            // Importing again with the box on adds the unknown user but does not duplicate the one
            // that already exists.
            Assert.Equal(1, Convert.ToInt32(Database.Run("SELECT COUNT(*) FROM Users WHERE UserName = @p0", known)));

            anonymous.Get("Users.aspx");
            // The first user name was deleted above, so an anonymous import that were allowed to
            // add users would recreate it.
            PostFile(anonymous, "Users.aspx", "fiImport", "users.csv", "UserName\r\n" + name + "\r\n", "Container", "rbDefaultUsersContainer", "cbAddNonExistantUsers", "on", "btnImportUsers", "Import");
            Assert.Null(Database.Run("SELECT UserID FROM Users WHERE UserName = @p0", name));
        }

        // A3: the Reports folder's report is listed by its name; its preview counts each user's jobs
        // and pages within the dates (the end date's whole day), the user, the input queue and the
        // device chosen; clearing the filters empties them and the preview counts every job again;
        // without a login the user filter lists no one.
        [Fact]
        public void ReportsPreviewFilteredJobsPerUser()
        {
            // One tag makes every user, queue and device name unique to this run. Per-user counts
            // and the queue and device lists then ignore jobs from earlier runs.
            string tag = Guid.NewGuid().ToString("N").Substring(0, 6);
            string ann = "ann" + tag, ben = "ben" + tag, q1 = "Q1" + tag, q2 = "Q2" + tag, d1 = "D1" + tag, d2 = "D2" + tag;
            int annID = Database.AddUser(ann, "Ann " + tag, "", "");
            int benID = Database.AddUser(ben, "Ben " + tag, "", "");
            // Four jobs: Ann has 2 pages on Q1/D1, 3 pages at 23:30 on the end day on Q2/D2, and 4
            // pages outside the short range on Q1/D1. Ben has 5 pages on Q1/D2.
            AddJob(annID, q1, d1, 2, new DateTime(2026, 11, 2, 9, 0, 0));
            AddJob(annID, q2, d2, 3, new DateTime(2026, 11, 5, 23, 30, 0));
            AddJob(annID, q1, d1, 4, new DateTime(2026, 11, 20, 10, 0, 0));
            AddJob(benID, q1, d2, 5, new DateTime(2026, 11, 3, 12, 0, 0));

            Browser anonymous = new Browser();
            anonymous.Get("Reports.aspx");
            // Typing into the user filter is how the page offers matching users. Without a login,
            // the page must not echo the name back.
            anonymous.Post("Reports.aspx", "cmbUserName$text", ann, "cmbUserName", "");
            Assert.DoesNotContain(ann, anonymous.Html);

            Browser b = LoggedIn();
            Assert.Equal(200, b.Get("Reports.aspx"));
            // The report is found by its path, its selected state, its title and its display name.
            // A failed match yields an empty group, which the next line rejects.
            string report = Regex.Match(b.Html, "<option value=\"([^\"]+/Reports/JobsPerUser\\.frx)\" selected=\"selected\" title=\"Jobs and pages per user[^\"]*\">Jobs per User</option>").Groups[1].Value;
            Assert.NotEqual("", report);
            // The queue and device filters are filled from the values stored on jobs.
            Assert.Contains("<option value=\"" + q2 + "\">", b.Html);
            Assert.Contains("<option value=\"" + d2 + "\">", b.Html);

            // With no other filters, Ann has 2 jobs (2 + 3 pages) in the short range. The 23:30
            // job counts, so the end date covers that whole day.
            Preview(b, report, "2026-11-01", "2026-11-05", "", "", "");
            Assert.Equal("2|5", Row(b, ann));
            Assert.Equal("1|5", Row(b, ben));
            // Filtering on Q1 leaves Ann only the 2-page job.
            Preview(b, report, "2026-11-01", "2026-11-05", "", q1, "");
            Assert.Equal("1|2", Row(b, ann));
            // Filtering on D2 leaves Ann her 3-page job and Ben his 5-page job.
            Preview(b, report, "2026-11-01", "2026-11-05", "", "", d2);
            Assert.Equal("1|3", Row(b, ann));
            Assert.Equal("1|5", Row(b, ben));
            // Over the whole month, filtering on Ann, Q1 and D1 gives the 2 and 4 page jobs, 2|6.
            // Ben is filtered out, so he has no row.
            Preview(b, report, "2026-11-01", "2026-11-30", ann, q1, d1);
            Assert.Equal("2|6", Row(b, ann));
            Assert.Null(Row(b, ben));

            // Every filter is posted as set, so the clear button has something to reset on the
            // page it returns.
            b.Post("Reports.aspx", "cmbReports", report, "cmbUserName$text", ann, "cmbUserName", ann, "tbStartDate", "2026-11-01", "tbEndDate", "2026-11-05",
                "cmbInputQueue", q1, "cmbDevice", d1, "btnClearFilters", "Clear Filters");
            Assert.DoesNotContain("value=\"2026-11-01\"", b.Html);
            Assert.DoesNotContain("selected=\"selected\">" + ann, b.Html);
            Assert.DoesNotContain("selected=\"selected\">" + q1, b.Html);
            // Empty dates and filters count all four jobs: Ann 3|9 (2 + 3 + 4) and Ben 1|5.
            Preview(b, report, "", "", "", "", "");
            Assert.Equal("3|9", Row(b, ann));
            Assert.Equal("1|5", Row(b, ben));
        }

        private static void AddJob(int userID, string queue, string device, int pages, DateTime date)
        {
            // ActionType is fixed at 4 and Size at 100; only user, queue, pages, date and device
            // vary.
            Database.Run("INSERT INTO Jobs (UserID, JobName, Printer, Pages, Size, ActionType, ActionDate, DeviceName) VALUES (@p0, 'doc', @p1, @p2, 100, 4, @p3, @p4)",
                         userID, queue, pages, date, device);
        }

        /// <summary>As a person does: a user is typed into the user filter first, then chosen from the list it gives.</summary>
        private static void Preview(Browser b, string report, string from, string to, string user, string queue, string device)
        {
            // The first post sends only the typed text with nothing selected, so the page can
            // build the user list. The second post selects from that list and presses Preview.
            b.Post("Reports.aspx", "cmbReports", report, "cmbUserName$text", user, "cmbUserName", "", "tbStartDate", from, "tbEndDate", to,
                "cmbInputQueue", queue, "cmbDevice", device);
            b.Post("Reports.aspx", "cmbReports", report, "cmbUserName$text", user, "cmbUserName", user, "tbStartDate", from, "tbEndDate", to,
                "cmbInputQueue", queue, "cmbDevice", device, "btnPreviewReport", "Preview");
        }

        /// <summary>The user's "jobs|pages" in the previewed report, or null when not listed.</summary>
        private static string Row(Browser b, string user)
        {
            // The user name must fill the first cell exactly. The second cell is skipped, and the
            // third and fourth are the job and page counts.
            Match m = Regex.Match(b.Html, "<tr><td>" + user + "</td><td>[^<]*</td><td>(\\d+)</td><td>(\\d+)</td></tr>");
            return m.Success ? m.Groups[1].Value + "|" + m.Groups[2].Value : null;
        }

        /// <summary>The user's JSON object in the grid service's list (hidden users too when asked), or "".</summary>
        private static string ListedUser(Browser b, string name, bool showHidden)
        {
            // CustomParameter carries the show-hidden flag as a lowercase "true" or "false"
            // string. The page size is large enough that every user comes back on page 0.
            string list = b.Call("SupplyGridData.asmx/GetUsers", "{\"request\":{\"CustomParameter\":\"" + showHidden.ToString().ToLower() +
                                 "\",\"SortField\":\"\",\"SortOrder\":\"\",\"PageSize\":100000,\"CurrentPageIndex\":0}}");
            // Each user is a flat JSON object, so no inner braces are allowed. The name is
            // followed by its closing quote, so a longer name with the same start does not match.
            // Match.Value is "" when there is no match.
            return Regex.Match(list, "\\{[^{}]*\"UserName\":\"" + name + "\"[^{}]*\\}").Value;
        }

        /// <summary>As Browser.Post, sent as multipart/form-data with one file in the given control.</summary>
        private static int PostFile(Browser b, string page, string control, string fileName, string content, params string[] fields)
        {
            Dictionary<string, string> form = new Dictionary<string, string>();
            // ASP.NET's hidden state fields (names beginning "__") are copied from the last page
            // fetched. They are HTML-decoded because the page encodes attribute values.
            foreach (Match m in Regex.Matches(b.Html, "<input type=\"hidden\" name=\"(__\\w+)\" id=\"\\w+\" value=\"([^\"]*)\""))
            {
                form[m.Groups[1].Value] = WebUtility.HtmlDecode(m.Groups[2].Value);
            }
            // Fields come as name, value pairs and get the content placeholder's name prefix. A
            // trailing unpaired name is ignored by the i + 1 test.
            for (int i = 0; i + 1 < fields.Length; i += 2)
            {
                form["ctl00$ContentPlaceHolder1$" + fields[i]] = fields[i + 1];
            }
            // A random boundary keeps the separator from appearing inside the field values or the
            // CSV.
            string boundary = "----" + Guid.NewGuid().ToString("N");
            StringBuilder body = new StringBuilder();
            foreach (KeyValuePair<string, string> field in form)
            {
                body.Append("--" + boundary + "\r\nContent-Disposition: form-data; name=\"" + field.Key + "\"\r\n\r\n" + field.Value + "\r\n");
            }
            // The file part comes last and is followed by the closing boundary, which ends in
            // "--".
            body.Append("--" + boundary + "\r\nContent-Disposition: form-data; name=\"ctl00$ContentPlaceHolder1$" + control + "\"; filename=\"" + fileName +
                        "\"\r\nContent-Type: text/csv\r\n\r\n" + content + "\r\n--" + boundary + "--\r\n");
            // Returns the HTTP status of the upload; callers check for 200.
            return b.Send(page, "multipart/form-data; boundary=" + boundary, body.ToString());
        }

        /// <summary>The first row's columns, joined by '|', or null.</summary>
        private static string Fields(string sql, object value)
        {
            using (SqlConnection conn = new SqlConnection(Database.ConnectionString))
            {
                conn.Open();
                SqlCommand cmd = new SqlCommand(sql, conn);
                // Binds only @p0, so callers pass exactly one value.
                cmd.Parameters.AddWithValue("@p0", value);
                using (SqlDataReader reader = cmd.ExecuteReader())
                {
                    // Returns null when no row matches, so a missing user can be told apart from
                    // empty fields.
                    if (!reader.Read())
                    {
                        return null;
                    }
                    object[] values = new object[reader.FieldCount];
                    reader.GetValues(values);
                    // Each column is turned into text by string.Join: a database null becomes ""
                    // and a bit column becomes True or False.
                    return string.Join("|", values);
                }
            }
        }

        private static Browser LoggedIn()
        {
            Browser b = new Browser();
            // The login page is fetched first so the post can carry its state fields.
            b.Get("Login.aspx");
            // A 302 redirect is the sign of a successful login. The user name and password are the
            // ones the constructor stored.
            Assert.Equal(302, b.Post("Login.aspx", "tb7676", "consoleadmin", "tb8877", "Console#1", "Button1", "Login"));
            return b;
        }
    }
}
