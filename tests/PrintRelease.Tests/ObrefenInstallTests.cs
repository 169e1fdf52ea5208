/*
 * Runs xUnit integration tests against the app's Install pages and drives them through a Panel
 * client that clicks buttons and posts form fields. ObrefenInstallFixture starts a Devices stub
 * under mono for two device addresses unless the first already answers on port 80, waits for the
 * stub's ready line, and kills the stub on disposal. Each test connects with Connect, creates a
 * registration with Add under a per-test random name, and reads fields back with the Value and
 * Checked regexes. Each test that creates a registration deletes it before it ends, so the shared
 * devices do not collect registrations. The lock test also sets and reads device values directly
 * over SNMP, and Upload builds a multipart post by hand.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using SnmpSharpNet;
using Xunit;

namespace PrintReleaseTests
{
    /// <summary>
    /// The devices the Install pages register the app on (.81, and .82 for the lock), started
    /// here unless their registration service is listening; the app comes from ObrefenFixture.
    /// </summary>
    public class ObrefenInstallFixture : IDisposable
    {
        public const string Device = "127.0.0.81", LockDevice = "127.0.0.82";
        /// <summary>
        /// Stays null when the devices were already listening, so Dispose never kills a process
        /// this fixture did not start.
        /// </summary>
        private readonly Process devices;

        public ObrefenInstallFixture()
        {
            // Only the first address is probed, and if it answers, no process is started for
            // either address.
            if (!ServerFixture.Listening(80, Device))
            {
                // The stub gets a run folder and both addresses as arguments, and its paths are
                // resolved from ServerFixture.RepoRoot.
                ProcessStartInfo info = new ProcessStartInfo("mono",
                    Path.Combine(ServerFixture.RepoRoot, "stubs/Devices/bin/Debug/Devices.exe") + " --folder "
                    + Path.Combine(ServerFixture.RepoRoot, "run/obrefen-install-devices") + " " + Device + " " + LockDevice);
                info.UseShellExecute = false;
                // Standard output is redirected so the loop below can block until the stub reports
                // the lock device; that loop also ends at end of stream.
                info.RedirectStandardOutput = true;
                devices = Process.Start(info);
                // the program names each device once all its services are up
                for (string line = ""; line != null && !line.StartsWith("Device " + LockDevice); line = devices.StandardOutput.ReadLine())
                {
                }
                // Drains the rest of the stub's output in the background so the child never blocks
                // on a full pipe, and the returned task is not awaited.
                devices.StandardOutput.BaseStream.CopyToAsync(Stream.Null);
            }
        }

        public void Dispose()
        {
            if (devices != null && !devices.HasExited)
            {
                devices.Kill();
                // Waits for the kill to finish so the process has exited when disposal returns.
                devices.WaitForExit();
            }
        }
    }

    /// <summary>
    /// The Obrefen app's Install pages served on :2506, used as an administrator's browser
    /// does (form posts with the page's hidden fields and the session cookie): they reach the
    /// device's registration service through the Obrefen app's RegistrationHelper with the device's admin
    /// account, and lock the device over SNMP after a registration.
    /// </summary>
    [Collection("Server")]
    public class ObrefenInstallTests : IClassFixture<ObrefenFixture>, IClassFixture<ObrefenInstallFixture>
    {
        /// <summary>
        /// xUnit builds a new test-class instance for each test, so every test drives its own
        /// Panel.
        /// </summary>
        private readonly Panel browser = new Panel("127.0.0.1");
        /// <summary>
        /// Gives each test its own name, for example "Release3f2a9c1b" built from the first 8 hex
        /// digits of a GUID, so tests sharing a device do not clash.
        /// </summary>
        private readonly string name = "Release" + Guid.NewGuid().ToString("N").Substring(0, 8);

        /// <summary>
        /// Loads the Install page first so the click posts from it, always as user admin; a refused
        /// login surfaces as a WebException, as the first test shows.
        /// </summary>
        private string Connect(string device, string password, bool ssl = false)
        {
            browser.Get("Install/Install.aspx");
            Dictionary<string, string> fields = new Dictionary<string, string>
                { { "DevAddrBox", device }, { "UsernameBox", "admin" }, { "PasswordBox", password } };
            if (ssl)
            {
                // "on" is what a browser posts for a ticked box, and leaving the field out leaves
                // the box unticked.
                fields.Add("chkSSL", "on");
            }
            return browser.Click("ConnectButton", fields);
        }

        /// <summary>New, then the form filled in (the service box left checked or unchecked) and created; returns the list page it ends on.</summary>
        private string Add(string vendor, bool service = true)
        {
            // Opens the empty New form, and the Action click below then creates the registration
            // from the filled fields.
            browser.Click("NewRegButton", new Dictionary<string, string>());
            Dictionary<string, string> fields = new Dictionary<string, string>
            {
                { "RegNameBox", name }, { "RegUrlBox", "http://127.0.0.1:2506/Default.aspx" }, { "VendorBox", vendor },
                { "RegEnabledBox", "on" }, { "ProvidesAuthentBox", "on" }, { "ProvidesAuthentOptionalBox", "on" }
            };
            if (service)
            {
                fields.Add("ProvidesSvcBox", "on");
            }
            return browser.Click("ActionButton", fields);
        }

        /// <summary>
        /// Posts this test's name as the list selection, so the current page must be the
        /// registration list.
        /// </summary>
        private string Select(string button)
        {
            return browser.Click(button, new Dictionary<string, string> { { "RegListView1", name } });
        }

        /// <summary>
        /// The first alternative matches a text input whose optional value attribute comes before
        /// its name, capturing into group 1. The second matches a textarea's content into group 2.
        /// Only one group can match, so the concatenation yields that text, or "" when nothing
        /// matches. The result is HTML-decoded and trimmed, so "BITS &amp;amp; Co " becomes "BITS
        /// &amp; Co".
        /// </summary>
        private static string Value(string page, string id)
        {
            Match m = Regex.Match(page, "<input type=\"text\"(?: value=\"([^\"]*)\")?[^>]* name=\"" + id + "\"|<textarea[^>]* name=\"" + id + "\"[^>]*>([^<]*)");
            return WebUtility.HtmlDecode(m.Groups[1].Value + m.Groups[2].Value).Trim();
        }

        private static bool Checked(string page, string id)
        {
            // Requires the id to be followed directly by the checkbox type, with checked="checked"
            // later in the same tag, and any other layout reads as unticked.
            return Regex.IsMatch(page, "<input id=\"" + id + "\" type=\"checkbox\"[^>]*checked=\"checked\"");
        }

        [Fact]
        public void ConnectRefusesAWrongPasswordAndShowsTheServiceWithTheRightOne()
        {
            // The wrong password must raise a WebException whose message carries the error page's
            // heading.
            WebException refused = Assert.Throws<WebException>(() => Connect(ObrefenInstallFixture.Device, "wrong"));
            // the page catches only a WebException: the device's SOAP fault ends it in an error page
            Assert.Contains("<h1>System.Web.Services.Protocols.SoapException</h1>", refused.Message);

            // a mistyped address is named as such, not taken for a device without the service
            WebException malformed = Assert.Throws<WebException>(() => Connect(ObrefenInstallFixture.Device + ":99999", "12345678"));
            Assert.Contains("Invalid URI: Invalid port specified.", malformed.Message);

            string page = Connect(ObrefenInstallFixture.Device, "12345678");
            Assert.Contains("http://127.0.0.81/webservices/office/cuiregistration/1/", page);
            Assert.Contains("Registration API Version:  1.0.0", page);

            // over SSL to a device whose certificate the app trusts (ObrefenFixture's)
            page = Connect(ObrefenFixture.Panel, "12345678", true);
            Assert.Contains("https://127.0.0.41/webservices/office/cuiregistration/1/", page);
            Assert.Contains("Registration API Version:  1.0.0", page);
        }

        [Fact]
        public void RegistrationIsAddedListedViewedUpdatedAndDeleted()
        {
            Connect(ObrefenInstallFixture.Device, "12345678");
            Assert.Contains(">" + name + "</option>", Add("BITS"));
            Assert.Contains(">" + name + "</option>", browser.Click("ListButton", new Dictionary<string, string>()));

            string view = Select("ViewRegButton");
            Assert.Equal("BITS", Value(view, "VendorBox"));
            Assert.True(Checked(view, "ProvidesAuthentBox") && Checked(view, "ProvidesAuthentOptionalBox") && Checked(view, "ProvidesSvcBox"));
            Assert.False(Checked(view, "ProvidesAcctBox"));

            // Leaves the view page so that the following Select posts from the list.
            browser.Click("ActionButton", new Dictionary<string, string>());
            string update = Select("UpdateRegButton");
            Assert.Contains("value=\"Update\"", update);
            // This update posts only the name, URL, vendor and enabled fields and omits every
            // Provides box.
            browser.Click("ActionButton", new Dictionary<string, string>
                { { "RegNameBox", name }, { "RegUrlBox", "http://127.0.0.1:2506/Default.aspx" }, { "VendorBox", "BITS 2" }, { "RegEnabledBox", "on" } });
            view = Select("ViewRegButton");
            Assert.Equal("BITS 2", Value(view, "VendorBox"));
            // Authentication must still be ticked even though the update post left that box out.
            Assert.True(Checked(view, "ProvidesAuthentBox"));

            browser.Click("ActionButton", new Dictionary<string, string>());
            Assert.DoesNotContain(">" + name + "</option>", Select("DeleteRegButton"));
            Assert.DoesNotContain(">" + name + "</option>", browser.Click("ListButton", new Dictionary<string, string>()));
        }

        [Fact]
        public void AChangeWithAStaleChecksumIsRefused()
        {
            Connect(ObrefenInstallFixture.Device, "12345678");
            Add("BITS");
            // another administrator updates the registration after this list was read
            Panel other = new Panel("127.0.0.1");
            other.Get("Install/Install.aspx");
            other.Click("ConnectButton", new Dictionary<string, string>
                { { "DevAddrBox", ObrefenInstallFixture.Device }, { "UsernameBox", "admin" }, { "PasswordBox", "12345678" } });
            other.Click("ListButton", new Dictionary<string, string>());
            other.Click("UpdateRegButton", new Dictionary<string, string> { { "RegListView1", name } });
            // Changes the URL and vendor, so the list this test read earlier no longer matches the
            // device.
            other.Click("ActionButton", new Dictionary<string, string>
                { { "RegNameBox", name }, { "RegUrlBox", "http://127.0.0.1:2506/Other.aspx" }, { "VendorBox", "Other" } });

            string page = Select("DeleteRegButton");
            // Deleting from the stale list must be refused with an alert that carries a number.
            Assert.Matches("alert\\('Invalid checksum: \\d+'\\)", page);
            // After the list is reread, the registration is still present, and the delete then
            // succeeds.
            Assert.Contains(">" + name + "</option>", browser.Click("ListButton", new Dictionary<string, string>()));
            Assert.DoesNotContain(">" + name + "</option>", Select("DeleteRegButton"));
        }

        [Fact]
        public void RegisteringLocksTheDeviceWithLocalLogon()
        {
            string device = ObrefenInstallFixture.LockDevice;
            // undo an earlier run's lock: services path open, local logon off
            foreach (string setting in new[] { "OI=1.3.6.1.4.1.253.8.74.6.2.1.9.6.101.137.13:OV=non-secure:", "SA=LocalLogon:VL=false:" })
            {
                // Each setting is written with the private community as one SNMP v2 SET of three
                // values, and the last value is the password Connect uses.
                new SimpleSnmp(device, "private").Set(SnmpVersion.Ver2, new[] { new Vb(new Oid(".1.3.6.1.4.1.253.8.74.7.2.1.1.6"), new Integer32(2225)),
                    new Vb(new Oid(".1.3.6.1.4.1.253.8.74.7.2.1.2.6"), new OctetString(setting)),
                    new Vb(new Oid(".1.3.6.1.4.1.253.8.74.7.2.1.8.6"), new OctetString("12345678")) });
            }
            // Reads back over the public community to confirm the reset before registering.
            Assert.Equal("non-secure", Snmp(device, ".1.3.6.1.4.1.253.8.74.6.2.1.9.6.101.137.13"));

            Connect(device, "12345678");
            string page = Add("BITS");
            Assert.DoesNotContain("alert(", page);
            // Registering without an alert must have changed the value reset above to "secure".
            Assert.Equal("secure", Snmp(device, ".1.3.6.1.4.1.253.8.74.6.2.1.9.6.101.137.13"));
            Assert.Equal("1", Snmp(device, ".1.3.6.1.4.1.253.8.74.6.2.1.7.6.157.143.5"));
            // The cleanup runs only when the assertions pass, because there is no finally block
            // here.
            Select("DeleteRegButton");
        }

        /// <summary>
        /// Returns the string form of the first value in the Get result, or null when the result
        /// has no entries.
        /// </summary>
        private static string Snmp(string address, string oid)
        {
            foreach (KeyValuePair<Oid, AsnType> value in new SimpleSnmp(address, "public").Get(SnmpVersion.Ver2, new[] { oid }))
            {
                return value.Value.ToString();
            }
            return null;
        }

        [Fact]
        public void ARegistrationIsSavedAsXmlAndDownloaded()
        {
            Connect(ObrefenInstallFixture.Device, "12345678");
            // Leaves the service box unticked, so the saved XML must not list a service type.
            Add("BITS", false);
            Select("ViewRegButton");
            string file = browser.Click("btnLoadSave", new Dictionary<string, string>());
            try
            {
                XmlDocumentAssert(file, "BITS");
                Assert.DoesNotContain("<Type>xeSERVICE</Type>", file);
                // The separate SaveFile page must return exactly the same content as the save
                // click.
                Assert.Equal(file, browser.Get("Install/SaveFile.aspx"));
            }
            finally
            {
                // Removes the file named after the registration under the site's Install folder,
                // then reconnects, lists and deletes the registration.
                File.Delete(Path.Combine(ServerFixture.RepoRoot, "PrintReleaseObrefen/WebSite/Install", name + ".xml"));
                Connect(ObrefenInstallFixture.Device, "12345678");
                browser.Click("ListButton", new Dictionary<string, string>());
                Select("DeleteRegButton");
            }
        }

        private void XmlDocumentAssert(string file, string vendor)
        {
            System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
            doc.LoadXml(file);
            Assert.Equal("Registration", doc.DocumentElement.LocalName);
            Assert.Equal(name, doc.DocumentElement["Name", "http://www.obrefen.com/webservices/office/cuiregistration/1"].InnerText);
            Assert.Equal(vendor, doc.DocumentElement["VendorName", "http://www.obrefen.com/webservices/office/cuiregistration/1"].InnerText);
            // The type check is a plain text match, so it needs an unprefixed Type element in the
            // file.
            Assert.Contains("<Type>xeAUTHENTICATION</Type>", file);
        }

        [Fact]
        public void ARegistrationIsLoadedFromEitherXmlFormat()
        {
            // One sample uses a prefixed registration namespace, and the other uses a different
            // root and schema; a Provides entry with MustProvide false must tick both accounting
            // boxes.
            const string registration = "<?xml version=\"1.0\"?><Registration xmlns:r=\"http://www.obrefen.com/webservices/office/cuiregistration/1\">"
                + "<r:Name>Saved</r:Name><r:IsNative>false</r:IsNative><r:Url>http://127.0.0.1:2506/Default.aspx</r:Url><r:VendorName>BITS</r:VendorName>"
                + "<r:Provides><r:Type>xeACCOUNTING</r:Type><r:MustProvide>false</r:MustProvide></r:Provides></Registration>";
            const string eip = "<?xml version=\"1.0\"?><Eip_Reg xmlns=\"http://tempuri.org/XMLSchema_EIP_Reg.xsd\"><ApplicationName>Eip</ApplicationName>"
                + "<Description>From EIP</Description><VendorName>EipVendor</VendorName><Urls><ApplicationUrl>http://127.0.0.1:2506/Eip.aspx</ApplicationUrl>"
                + "<SmallIconUrl>http://127.0.0.1:2506/small.png</SmallIconUrl></Urls></Eip_Reg>";
            Connect(ObrefenInstallFixture.Device, "12345678");
            // This New form is kept and passed to every Upload, so each post carries the same
            // hidden fields.
            string form = browser.Click("NewRegButton", new Dictionary<string, string>());

            string page = Upload(form, registration);
            Assert.Equal("Saved", Value(page, "RegNameBox"));
            Assert.Equal("BITS", Value(page, "VendorBox"));
            Assert.True(Checked(page, "ProvidesAcctBox") && Checked(page, "ProvidesAcctOptionalBox"));

            page = Upload(form, eip);
            Assert.Equal("Eip", Value(page, "RegNameBox"));
            Assert.Equal("http://127.0.0.1:2506/Eip.aspx", Value(page, "RegUrlBox"));
            Assert.Equal("http://127.0.0.1:2506/small.png", Value(page, "SmIconUrlBox"));
            Assert.Equal("From EIP", Value(page, "AdminDescBox"));

            // An unknown root element must be rejected with an alert.
            Assert.Contains("alert('Invalid settings file.')", Upload(form, "<Other/>"));
        }

        /// <summary>Posts the form with the file chosen and Load from XML pressed.</summary>
        private string Upload(string form, string xml)
        {
            string boundary = "----" + Guid.NewGuid().ToString("N");
            StringBuilder body = new StringBuilder();
            // Copies the form's double-underscore hidden fields, matched in name, id, value
            // attribute order, and decodes their values because a multipart part carries raw text.
            foreach (Match hidden in Regex.Matches(form, "<input type=\"hidden\" name=\"(__\\w+)\" id=\"\\w+\" value=\"([^\"]*)\""))
            {
                body.Append("--" + boundary + "\r\nContent-Disposition: form-data; name=\"" + hidden.Groups[1].Value + "\"\r\n\r\n"
                    + WebUtility.HtmlDecode(hidden.Groups[2].Value) + "\r\n");
            }
            // Names the pressed button so the page runs its Load from XML handler.
            body.Append("--" + boundary + "\r\nContent-Disposition: form-data; name=\"btnLoadXML\"\r\n\r\nLoad from XML\r\n");
            // The file part comes last and is followed by the closing boundary, which ends with
            // two dashes.
            body.Append("--" + boundary + "\r\nContent-Disposition: form-data; name=\"fileUpload\"; filename=\"registration.xml\"\r\nContent-Type: text/xml\r\n\r\n"
                + xml + "\r\n--" + boundary + "--\r\n");
            // Posts the body to the New details page with the boundary declared in the content
            // type.
            return browser.Send("Install/RegistrationDetails.aspx?action=New", Encoding.UTF8.GetBytes(body.ToString()), "multipart/form-data; boundary=" + boundary);
        }
    }
}
