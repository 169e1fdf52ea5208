/*
 * Drives the console's device and card reader pages end to end. ConsoleDevicesFixture starts the
 * device program when nothing answers on its card reader port, and waits until it reports its
 * devices started. It also runs an HTTP listener on port 2506, whose background thread queues the
 * path and body of each request it gets. A test calls Clear before an action and Pushed after it
 * to find the message that action caused. ConsoleDevicesTests seeds the local admin login in
 * Params, logs in through Browser, and calls the pages' JSON methods and grid postbacks. It checks
 * the results in the database, in the pushed messages and in the returned HTML, and removes the
 * rows it added at the end.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using Xunit;

namespace PrintReleaseTests
{
    /// <summary>
    /// The device program for this class's device (its SNMP agent and card reader on TCP 6320),
    /// unless it runs already, and a listener in place of the device app the console pushes to:
    /// the tests give the device platform 2 (Obrefen 39 Plus, http://ServerIPAddress:2506/Client.aspx)
    /// with the device's own address as the server address, so the pushes come here.
    /// </summary>
    public class ConsoleDevicesFixture : IDisposable
    {
        /// <summary>
        /// Both the device program and the push listener bind this loopback address; the tests send
        /// it as the device address and as the server address.
        /// </summary>
        public const string Address = "127.0.0.141";
        /// <summary>
        /// Null when the device program was already listening; Dispose then leaves that process
        /// alone.
        /// </summary>
        private readonly Process device;
        private readonly HttpListener app = new HttpListener();
        /// <summary>
        /// Filled by the listener thread and drained by Clear and Pushed; each entry is the request
        /// path, a space, then the body.
        /// </summary>
        private readonly BlockingCollection<string> pushes = new BlockingCollection<string>();

        public ConsoleDevicesFixture()
        {
            // No second device program is started when port 6320 already answers on this address,
            // so a program that is already running is shared.
            if (!ServerFixture.Listening(6320, Address))
            {
                // Each run gets a fresh temp folder named by a new GUID, so the program does not
                // pick up state left there by earlier runs.
                ProcessStartInfo info = new ProcessStartInfo("mono", "\"" + Path.Combine(ServerFixture.RepoRoot, "stubs/Devices/bin/Debug/Devices.exe") + "\" --folder "
                    + Path.Combine(Path.GetTempPath(), "printrelease-console-devices-" + Guid.NewGuid().ToString("N")) + " " + Address);
                info.UseShellExecute = false;
                // Output is redirected so start-up can be awaited by reading lines: reading stops
                // at the first line that ends with " started", or at end of output (ReadLine
                // returns null) if the program exits first.
                info.RedirectStandardOutput = true;
                device = Process.Start(info);
                // it names each device once all its faces are up
                while (device.StandardOutput.ReadLine() is string line && !line.EndsWith(" started"))
                {
                }
            }
            // The console sends pushes for platform 2 devices to port 2506 of the server address,
            // which the tests set to this fixture's address.
            app.Prefixes.Add("http://" + Address + ":2506/");
            app.Start();
            // One background thread answers requests one at a time and records them without
            // blocking the tests; IsBackground lets the test run end while GetContext is still
            // waiting.
            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        // Blocks until a request arrives; once Dispose closes the listener it
                        // throws, and the empty catch ends the thread.
                        HttpListenerContext context = app.GetContext();
                        using (StreamReader reader = new StreamReader(context.Request.InputStream))
                        {
                            // Path and body are recorded together, so Pushed can match the target
                            // page and the message fields with one substring test.
                            pushes.Add(context.Request.Url.AbsolutePath + " " + reader.ReadToEnd());
                        }
                        // Closing the response sends the default status, so the console's push
                        // request completes.
                        context.Response.Close();
                    }
                }
                catch (Exception)
                {
                }
            }) { IsBackground = true }.Start();
        }

        /// <summary>Forgets what was pushed so far.</summary>
        public void Clear()
        {
            string push;
            // The non-blocking TryTake empties the queue, so a later Pushed only sees messages
            // sent after this call.
            while (pushes.TryTake(out push))
            {
            }
        }

        /// <summary>Waits up to 10 s for a push holding all the parts.</summary>
        public bool Pushed(params string[] parts)
        {
            string push;
            // Each take waits up to 10 seconds afresh and consumes the push even when it does not
            // match. The call returns false once 10 seconds pass with no push, so the total wait
            // can be longer when several pushes arrive.
            while (pushes.TryTake(out push, 10000))
            {
                // A push matches when every part occurs in it as a plain substring; with no parts,
                // the first push matches.
                if (parts.All(push.Contains))
                    return true;
            }
            return false;
        }

        public void Dispose()
        {
            // Closing the listener makes the pending GetContext throw, which ends the listener
            // thread.
            app.Close();
            // Only a device program this fixture started is killed, and WaitForExit keeps Dispose
            // from returning before the process is gone.
            if (device != null && !device.HasExited)
            {
                device.Kill();
                device.WaitForExit();
            }
        }
    }

    /// <summary>
    /// Being in the Server collection keeps these tests from running in parallel with the other
    /// tests that use the same server and database.
    /// </summary>
    [Collection("Server")]
    public class ConsoleDevicesTests : IClassFixture<ConsoleFixture>, IClassFixture<ConsoleDevicesFixture>
    {
        /// <summary>
        /// The device MAC as saved, and as expected back from SNMP, in the grid and in activation
        /// pushes.
        /// </summary>
        private const string Address = ConsoleDevicesFixture.Address, Mac = "00007F00008D";
        private readonly ConsoleDevicesFixture devices;

        /// <summary>
        /// Both login Params are replaced before each test, so there is a known local
        /// administrator; LoggedIn signs in with these values.
        /// </summary>
        public ConsoleDevicesTests(ServerFixture server, ConsoleFixture console, ConsoleDevicesFixture devices)
        {
            this.devices = devices;
            Database.Run("DELETE FROM Params WHERE Name = 'LocalAdminUser' OR Name = 'LocalAdminPassword'");
            Database.Run("INSERT INTO Params (Name, Value, Description) VALUES ('LocalAdminUser', 'consoleadmin', '')");
            Database.Run("INSERT INTO Params (Name, Value, Description) VALUES ('LocalAdminPassword', 'Console#1', '')");
        }

        // A5: a device is added (its first push carries its new id) and edited (queue, reader,
        // platform, flags) and listed; the page licenses none past the licence count (none: no
        // AuthCode is valid); a device licensed in the database gets ActivateConfigAndLicense on
        // save, and DeactivateConfigAndLicense once unlicensed; Discover is pushed; the check reads
        // MAC and description over SNMP; delete, which needs a login.
        [Fact]
        public void DevicesAreAddedEditedLicensedCheckedAndDeleted()
        {
            Browser b = LoggedIn();
            string name = "Console MFD " + Guid.NewGuid().ToString("N").Substring(0, 8);
            string queue = "ConsoleQueue" + Guid.NewGuid().ToString("N").Substring(0, 8);
            int queueID = Convert.ToInt32(Database.Run("INSERT INTO InputQueues (InputQueue) VALUES (@p0); SELECT SCOPE_IDENTITY()", queue));
            int readerID = Convert.ToInt32(Database.Run("INSERT INTO CardReaders (Description, IPAddress, MACAddress) VALUES (@p0, @p1, '02007F00008D'); SELECT SCOPE_IDENTITY()",
                                                        name + " reader", Address));
            // Composite format for the SaveDevice JSON, with literal braces doubled. Placeholders
            // 0 to 8 take the queue id, PIN entry, release all, device lock, licensed, reader id,
            // comments, platform and device id; a device id of 0 adds a new device.
            string save = "{{\"Name\":\"" + name + "\",\"InputQueueID\":{0},\"IPAddress\":\"" + Address + "\",\"MACAddress\":\"" + Mac + "\",\"AllowPINEntry\":{1}," +
                "\"ReleaseAll\":{2},\"DeviceLock\":{3},\"Licensed\":{4},\"CardReaderID\":{5},\"Comments\":\"{6}\",\"EmbeddedPlatform\":{7}," +
                "\"ServerIPAddress\":\"" + Address + "\",\"DeviceID\":{8}}}";

            devices.Clear();
            // Adds the device with platform 2 and Licensed false; its new id is then read back by
            // name and must appear in the first push.
            Assert.Equal("{\"d\":null}", b.Call("Devices.aspx/SaveDevice", string.Format(save, 0, "true", "false", "false", "false", 0, "added", 2, 0)));
            int id = Convert.ToInt32(Database.Run("SELECT DeviceID FROM Devices WHERE Name = @p0", name));
            Assert.True(devices.Pushed("/Client.aspx", "message=\"DeactivateConfigAndLicense\"", "deviceid=\"" + id + "\""));

            devices.Clear();
            // Edits the same device with a queue, a reader, changed flags and new comments; it is
            // still unlicensed, so deactivation is pushed again.
            b.Call("Devices.aspx/SaveDevice", string.Format(save, queueID, "false", "true", "true", "false", readerID, "edited", 2, id));
            Assert.True(devices.Pushed("/Client.aspx", "message=\"DeactivateConfigAndLicense\"", "deviceid=\"" + id + "\""));

            // Loading the page first gives Post the hidden fields to send back with the grid sort
            // events.
            b.Get("Devices.aspx");
            // newest first: the second sort by DeviceID is descending
            b.Post("Devices.aspx", "__EVENTTARGET", "ctl00$ContentPlaceHolder1$wgDevices", "__EVENTARGUMENT", "sort:DeviceID");
            b.Post("Devices.aspx", "__EVENTTARGET", "ctl00$ContentPlaceHolder1$wgDevices", "__EVENTARGUMENT", "sort:DeviceID");
            // The cells must appear in exactly this order and adjacency, so any change to the
            // grid's columns breaks this check.
            Assert.Contains("<td>" + name + "</td><td>" + Address + "</td><td>" + Mac + "</td><td>" + queue + "</td><td>" + name + " reader</td>" +
                            "<td>False</td><td>False</td><td>True</td><td>True</td><td>edited</td>", b.Html);

            // No valid licence exists, so the licence count check answers false.
            Assert.Equal("{\"d\":false}", b.Call("Devices.aspx/CheckLicenseCount", "{}"));

            // licensed before, as by an earlier licence
            Database.Run("UPDATE Devices SET Licensed = 1 WHERE DeviceID = @p0", id);
            devices.Clear();
            // The device is already licensed in the database, so saving it with Licensed true must
            // push activation carrying the MAC and the enabled PIN, release-all and device-lock
            // settings.
            b.Call("Devices.aspx/SaveDevice", string.Format(save, queueID, "true", "true", "true", "true", readerID, "edited", 2, id));
            Assert.True(devices.Pushed("/Client.aspx", "message=\"ActivateConfigAndLicense\"", "deviceid=\"" + id + "\"", "macAddress=\"" + Mac + "\"", ">PIN<", ">ReleaseAll<", ">DeviceLock<"));
            // Saving again with Licensed false must push deactivation and clear Licensed in the
            // database, as the next two asserts check.
            b.Call("Devices.aspx/SaveDevice", string.Format(save, queueID, "true", "true", "false", "false", readerID, "edited", 2, id));
            Assert.True(devices.Pushed("message=\"DeactivateConfigAndLicense\"", "deviceid=\"" + id + "\""));
            Assert.False((bool)Database.Run("SELECT Licensed FROM Devices WHERE DeviceID = @p0", id));

            // Discover answers an empty string and pushes a Discover message carrying the target
            // address and the web service URL.
            Assert.Equal("{\"d\":\"\"}", b.Call("Devices.aspx/DiscoverDevice", "{\"ipAddress\":\"" + Address + "\",\"ServeripAddress\":\"" + Address + "\",\"PlatformType\":2}"));
            Assert.True(devices.Pushed("message=\"Discover\"", "ipAddress=\"" + Address + "\"", "url=\"http://127.0.0.1:2505/PrintReleaseWebService/PrintRelease.asmx/PrintReleaseFunction\""));

            // The check joins the SNMP MAC and description with "@@"; an address with no device
            // agent gives an empty string.
            Assert.Equal("{\"d\":\"" + Mac + "@@Simulated MFD\"}", b.Call("Devices.aspx/CheckDeviceOK", "{\"IPAddress\":\"" + Address + "\"}"));
            Assert.Equal("{\"d\":\"\"}", b.Call("Devices.aspx/CheckDeviceOK", "{\"IPAddress\":\"127.0.0.142\"}"));

            // A fresh Browser has no page loaded, so it posts only the two event fields without a
            // login; the count of 1 shows the row survived.
            new Browser().Post("Devices.aspx", "__EVENTTARGET", "ctl00$ContentPlaceHolder1$wgDevices", "__EVENTARGUMENT", "delete:" + id);
            Assert.Equal(1, Convert.ToInt32(Database.Run("SELECT COUNT(*) FROM Devices WHERE DeviceID = @p0", id)));
            // The logged-in browser still holds the grid page from the sorts, so its hidden fields
            // go with the delete.
            Assert.Equal(200, b.Post("Devices.aspx", "__EVENTTARGET", "ctl00$ContentPlaceHolder1$wgDevices", "__EVENTARGUMENT", "delete:" + id));
            Assert.DoesNotContain(name + "</td>", b.Html);
            Assert.Equal(0, Convert.ToInt32(Database.Run("SELECT COUNT(*) FROM Devices WHERE DeviceID = @p0", id)));
            // The reader and queue rows are removed only after the device that referred to them.
            Database.Run("DELETE FROM CardReaders WHERE CardReaderID = @p0", readerID);
            Database.Run("DELETE FROM InputQueues WHERE InputQueueID = @p0", queueID);
        }

        // A6: a card reader is added with its MAC stored without colons and assigned to a device
        // (not without a login), edited to move to another device, listed, checked (MAC and firmware
        // from the reader through the GemTag library, each check releasing its reader session), and
        // deleted.
        [Fact]
        public void CardReadersAreAddedMovedCheckedAndDeleted()
        {
            Browser b = LoggedIn();
            string name = "Reader " + Guid.NewGuid().ToString("N").Substring(0, 8);
            // The two devices the reader is moved between; their ids fill CurrentDeviceID and
            // NewDeviceID.
            int first = Database.AddDevice(name + " first", "127.0.0.142", "00007F00008E", false, 0);
            int second = Database.AddDevice(name + " second", "127.0.0.143", "00007F00008F", false, 0);
            // Placeholders take the description, current device, new device and reader id; the MAC
            // is sent with colons to check that it is stored without them.
            string save = "{{\"Description\":\"{0}\",\"IPAddress\":\"" + Address + "\",\"MACAddress\":\"02:00:7F:00:00:8D\",\"CurrentDeviceID\":{1},\"NewDeviceID\":{2},\"CardReaderID\":{3}}}";

            // A save without a login must add nothing, as the count of 0 shows.
            new Browser().Call("CardReaders.aspx/SaveCardReader", string.Format(save, name, 0, first, 0));
            Assert.Equal(0, Convert.ToInt32(Database.Run("SELECT COUNT(*) FROM CardReaders WHERE Description = @p0", name)));

            Assert.Equal("{\"d\":null}", b.Call("CardReaders.aspx/SaveCardReader", string.Format(save, name, 0, first, 0)));
            int id = Convert.ToInt32(Database.Run("SELECT CardReaderID FROM CardReaders WHERE Description = @p0", name));
            Assert.Equal("02007F00008D", Database.Run("SELECT MACAddress FROM CardReaders WHERE CardReaderID = @p0", id));
            // Saving with current device 0 only assigns the reader to the new device.
            Assert.Equal(id, Convert.ToInt32(Database.Run("SELECT CardReaderID FROM Devices WHERE DeviceID = @p0", first)));

            // Moving renames the reader, sets the first device's reader to 0 and sets the second
            // device's reader to this one.
            b.Call("CardReaders.aspx/SaveCardReader", string.Format(save, name + " moved", first, second, id));
            Assert.Equal(0, Convert.ToInt32(Database.Run("SELECT CardReaderID FROM Devices WHERE DeviceID = @p0", first)));
            Assert.Equal(id, Convert.ToInt32(Database.Run("SELECT CardReaderID FROM Devices WHERE DeviceID = @p0", second)));

            b.Get("CardReaders.aspx");
            // Two sorts by CardReaderID, as on the device page, bring the newest row first.
            b.Post("CardReaders.aspx", "__EVENTTARGET", "ctl00$ContentPlaceHolder1$wgCardReaders", "__EVENTARGUMENT", "sort:CardReaderID");
            b.Post("CardReaders.aspx", "__EVENTTARGET", "ctl00$ContentPlaceHolder1$wgCardReaders", "__EVENTARGUMENT", "sort:CardReaderID");
            Assert.Contains("<td>" + name + " moved</td><td>" + Address + "</td><td>02007F00008D</td><td>" + name + " second</td>", b.Html);

            // the firmware text keeps the NULs that pad the library's buffer
            Assert.Matches("^\\{\"d\":\"02:00:7F:00:00:8D@@1\\.5\\.6(\\\\u0000)*\"\\}$", b.Call("CardReaders.aspx/CheckCardReaderOK", "{\"IPAddress\":\"" + Address + "\"}"));
            // An address with no reader answers an empty string.
            Assert.Equal("{\"d\":\"\"}", b.Call("CardReaders.aspx/CheckCardReaderOK", "{\"IPAddress\":\"127.0.0.142\"}"));
            // The console's open file count before the loop is the baseline for the session check.
            int files = ConsoleFiles();
            // Forty checks run, half against a live reader and half against none. If each left a
            // descriptor open, the count would grow by about forty, well past the ten allowed.
            for (int i = 0; i < 20; i++)
            {
                b.Call("CardReaders.aspx/CheckCardReaderOK", "{\"IPAddress\":\"" + Address + "\"}");
                b.Call("CardReaders.aspx/CheckCardReaderOK", "{\"IPAddress\":\"127.0.0.142\"}");
            }
            // The lower bound of 1 also fails when no console process is found, since ConsoleFiles
            // returns 0 then.
            Assert.InRange(ConsoleFiles(), 1, files + 10);

            Assert.Equal(200, b.Post("CardReaders.aspx", "__EVENTTARGET", "ctl00$ContentPlaceHolder1$wgCardReaders", "__EVENTARGUMENT", "delete:" + id));
            Assert.DoesNotContain(name + " moved</td>", b.Html);
            Assert.Equal(0, Convert.ToInt32(Database.Run("SELECT COUNT(*) FROM CardReaders WHERE CardReaderID = @p0", id)));
            // Also removes the card reader rows whose MAC is the two devices' MAC with an R in
            // front.
            Database.Run("DELETE FROM Devices WHERE DeviceID IN (@p0, @p1)", first, second);
            Database.Run("DELETE FROM CardReaders WHERE MACAddress IN ('R00007F00008E', 'R00007F00008F')");
        }

        /// <summary>How many files (sockets among them) this checkout's console process holds open.</summary>
        private static int ConsoleFiles()
        {
            // Scans each /proc entry for the fastcgi server that serves this checkout's
            // PrintReleaseServer folder; the first match wins.
            foreach (string process in Directory.GetDirectories("/proc"))
            {
                try
                {
                    // Entries without a cmdline file, or processes that exit during the scan,
                    // throw an IOException and are skipped; cmdline separates arguments with NULs,
                    // so Contains can match within any argument.
                    string command = File.ReadAllText(Path.Combine(process, "cmdline"));
                    if (command.Contains("fastcgi-mono-server4") && command.Contains(Path.Combine(ServerFixture.RepoRoot, "PrintReleaseServer")))
                        return Directory.GetFileSystemEntries(Path.Combine(process, "fd")).Length;
                }
                catch (IOException)
                {
                }
            }
            // 0 when no matching process is found.
            return 0;
        }

        private static Browser LoggedIn()
        {
            Browser b = new Browser();
            b.Get("Login.aspx");
            // tb7676 and tb8877 are the login page's user and password boxes; 302 means the login
            // succeeded and redirected.
            Assert.Equal(302, b.Post("Login.aspx", "tb7676", "consoleadmin", "tb8877", "Console#1", "Button1", "Login"));
            return b;
        }
    }
}
