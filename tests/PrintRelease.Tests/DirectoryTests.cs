/*
 * Starts a directory server for the tests and checks the web service's identification calls
 * against it, calling the PrintRelease class in the test process. DirectoryFixture runs the stub's
 * start script only when nothing is listening on the directory port, and only the instance that
 * started it stops it and deletes its run folder. The tests put the database rows they need in
 * place, send IdentifyUser requests by user name and password or by card, and read the USER and
 * RESULT elements of the reply. The auto-learn test depends on order: an unknown card is refused
 * at a device first, then a password login there gives that card to the user.
 */
using System;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Xml;
using PrintReleaseWebService;
using Xunit;

namespace PrintReleaseTests
{
    /// <summary>
    /// Starts the directory (stubs/Directory/slapd.sh) on 127.0.0.1:389 in a temporary run folder,
    /// unless one is listening there already.
    /// </summary>
    public class DirectoryFixture : IDisposable
    {
        /// <summary>
        /// Stays null when a directory was already listening, and then marks that this instance
        /// owns nothing to stop or delete.
        /// </summary>
        private string runDir;

        public DirectoryFixture()
        {
            // Every test class that uses this fixture gets its own instance, so only the first one
            // finds the port free and starts the directory.
            if (!ServerFixture.Listening(389))
            {
                runDir = Path.Combine(Path.GetTempPath(), "printrelease-directory-" + Guid.NewGuid().ToString("N"));
                Slapd("start");
            }
        }

        private void Slapd(string action)
        {
            string script = Path.Combine(ServerFixture.RepoRoot, "stubs/Directory/slapd.sh");
            // The script path and the run folder are quoted so paths with spaces stay single
            // arguments. The action comes first, then the folder.
            ProcessStartInfo info = new ProcessStartInfo("sh", "\"" + script + "\" " + action + " \"" + runDir + "\"");
            info.UseShellExecute = false;
            using (Process slapd = Process.Start(info))
            {
                // Waits for the script to exit, so a start or stop has finished its own steps
                // before the fixture goes on.
                slapd.WaitForExit();
            }
        }

        public void Dispose()
        {
            if (runDir != null)
            {
                Slapd("stop");
                // The folder is removed recursively, and only after the server has been stopped.
                Directory.Delete(runDir, true);
            }
        }
    }

    /// <summary>
    /// S3: a user name and password login at the device (IdentifyUser), checked against the directory;
    /// S4: learning the device's last unknown card for the user who then logs in with a password.
    /// </summary>
    [Collection("Server")]
    public class DirectoryTests : IClassFixture<DirectoryFixture>
    {
        /// <summary>
        /// Kept only for its connection string, which the database helpers use.
        /// </summary>
        private readonly ServerFixture server;

        public DirectoryTests(ServerFixture server, DirectoryFixture directory)
        {
            this.server = server;
        }

        /// <summary>
        /// Returns the identification element followed by the closing root tag. Callers open the
        /// root themselves and append this. The values are inserted as given, with no XML escaping.
        /// </summary>
        private static string Credentials(string userName, string password)
        {
            return "<IDENTIFICATION type=\"UserNamePassword\"><USERNAME>" + userName + "</USERNAME>" +
                "<PASSWORD>" + password + "</PASSWORD></IDENTIFICATION></MOMEAI>";
        }

        /// <summary>
        /// The device ID defaults to "1" and the MAC address is fixed, so a plain login needs no
        /// device row of its own.
        /// </summary>
        private static XmlDocument Identify(string userName, string password, string deviceId = "1")
        {
            return new PrintRelease().IdentifyUser("<MOMEAI message=\"IdentifyUser\" type=\"Request\" deviceid=\"" + deviceId +
                "\" macAddress=\"00007F00000B\">" + Credentials(userName, password));
        }

        private static XmlDocument IdentifyCard(string card, string deviceId)
        {
            return new PrintRelease().IdentifyUser("<MOMEAI message=\"IdentifyUser\" type=\"Request\" deviceid=\"" + deviceId +
                "\" macAddress=\"00007F00000B\"><IDENTIFICATION type=\"CardNumber\"><DATA>" + card + "</DATA></IDENTIFICATION></MOMEAI>");
        }

        /// <summary>
        /// Adds the row only if the name is missing. Tests and runs can then share a user without
        /// making duplicates, and an existing FullName is left alone.
        /// </summary>
        private void AddUser(string userName, string fullName)
        {
            using (SqlConnection conn = new SqlConnection(server.ConnectionString))
            {
                conn.Open();
                SqlCommand find = new SqlCommand("SELECT COUNT(*) FROM Users WHERE UserName=@UserName", conn);
                find.Parameters.AddWithValue("@UserName", userName);
                if (Convert.ToInt32(find.ExecuteScalar()) == 0)
                {
                    SqlCommand add = new SqlCommand("INSERT INTO Users (UserName, FullName) VALUES (@UserName, @FullName)", conn);
                    add.Parameters.AddWithValue("@UserName", userName);
                    add.Parameters.AddWithValue("@FullName", fullName);
                    add.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Each call inserts a new device row and returns its ID as text, ready for the deviceid
        /// attribute.
        /// </summary>
        private string AddDevice()
        {
            using (SqlConnection conn = new SqlConnection(server.ConnectionString))
            {
                conn.Open();
                // SCOPE_IDENTITY returns the new row's ID from the same batch.
                SqlCommand add = new SqlCommand("INSERT INTO Devices (Name, IPAddress, MACAddress) VALUES (@Name, '127.0.0.11', '00007F00000B'); SELECT SCOPE_IDENTITY()", conn);
                add.Parameters.AddWithValue("@Name", "Directory tests");
                return Convert.ToInt32(add.ExecuteScalar()).ToString();
            }
        }

        /// <summary>
        /// A refusal has no USER element, and its RESULT has type "fail" with the unknown-user
        /// text.
        /// </summary>
        private static void AssertRefused(XmlDocument reply)
        {
            Assert.Null(reply.SelectSingleNode("/MOMEAI/USER"));
            XmlElement result = (XmlElement)reply.SelectSingleNode("/MOMEAI/RESULT");
            Assert.Equal("fail", result.GetAttribute("type"));
            Assert.Equal("The user is not known", result.InnerText);
        }

        [Fact]
        public void RightPasswordIdentifiesTheUserWithNameAndMail()
        {
            AddUser("alice", "Alice Archer");

            // The user must exist both in the database and in the directory for a password login
            // to succeed.
            XmlDocument reply = Identify("alice", "Alice#2026");

            Assert.Equal("UserIdentificationResult", reply.DocumentElement.GetAttribute("message"));
            Assert.Equal("alice", ((XmlElement)reply.SelectSingleNode("/MOMEAI/USER")).GetAttribute("id"));
            Assert.Equal("Alice Archer", reply.SelectSingleNode("/MOMEAI/USER/NAME").InnerText);
            Assert.Equal("alice@printrelease.local", reply.SelectSingleNode("/MOMEAI/USER/EMAIL").InnerText);
        }

        [Fact]
        public void WrongPasswordIsRefused()
        {
            AssertRefused(Identify("alice", "Bob#2026"));
        }

        [Fact]
        public void AutoLearnGivesTheLastUnknownCardToTheUser()
        {
            AddUser("bob", "Bob Baker");
            string deviceId = AddDevice();
            string card = "C" + Guid.NewGuid().ToString("N").Substring(0, 12);
            // The card is random, so it is unknown on every run. The refusal makes it the device's
            // last unknown card, which the auto-learn call below takes up.
            AssertRefused(IdentifyCard(card, deviceId));

            // The request names the same device as the refused card, so the learnt card is the one
            // read there.
            XmlDocument learnt = new PrintRelease().IdentifyUserWithAutoLearnCard("<MOMEAI message=\"AutoLearnCardWithCredentials\" type=\"Request\" deviceid=\"" +
                deviceId + "\" macAddress=\"00007F00000B\">" + Credentials("bob", "Bob#2026"));

            Assert.Equal("bob", ((XmlElement)learnt.SelectSingleNode("/MOMEAI/USER")).GetAttribute("id"));
            // The same card now identifies the user at that device, with the mail address in the
            // reply.
            XmlDocument reply = IdentifyCard(card, deviceId);
            Assert.Equal("bob", ((XmlElement)reply.SelectSingleNode("/MOMEAI/USER")).GetAttribute("id"));
            Assert.Equal("bob@printrelease.local", reply.SelectSingleNode("/MOMEAI/USER/EMAIL").InnerText);
        }
    }
}
