/*
 * Calls PrintRelease's database-backed message handlers directly, without HTTP, using hand-built
 * MOMEAI requests. Each test checks both the XML answer and the rows that the call leaves in the
 * database.
 */
using System;
using System.Xml;
using PrintReleaseWebService;
using Xunit;

namespace PrintReleaseTests
{
    /// <summary>
    /// The web service's database messages.
    /// </summary>
    [Collection("Server")]
    public class WebServiceDatabaseTests
    {
        /// <summary>
        /// The envelope for a request, with an empty macAddress; the body is inserted as given, so
        /// callers pass well-formed XML.
        /// </summary>
        private static string Request(string message, int deviceID, string body)
        {
            return "<MOMEAI message=\"" + message + "\" type=\"Request\" deviceid=\"" + deviceID + "\" macAddress=\"\">" + body + "</MOMEAI>";
        }

        /// <summary>
        /// The identification element with its type attribute, wrapping the given inner XML.
        /// </summary>
        private static string Identification(string type, string inner)
        {
            return "<IDENTIFICATION type=\"" + type + "\">" + inner + "</IDENTIFICATION>";
        }

        [Fact]
        public void IdentifyUserByPinAndByCard()
        {
            Database.AddUser("pinuser", "Pin User", "4711", "CARD4711");
            int device = Database.AddDevice("Identify MFD", "127.0.0.31", "00007F00001F", true, 2);
            PrintRelease service = new PrintRelease();

            // PIN and CardNumber identifications are tried, each with a known value and an unknown
            // one.
            XmlDocument byPin = service.IdentifyUser(Request("IdentifyUser", device, Identification("PIN", "<DATA>4711</DATA>")));
            XmlDocument byCard = service.IdentifyUser(Request("IdentifyUser", device, Identification("CardNumber", "<DATA>CARD4711</DATA>")));
            XmlDocument unknownPin = service.IdentifyUser(Request("IdentifyUser", device, Identification("PIN", "<DATA>0000</DATA>")));
            XmlDocument unknownCard = service.IdentifyUser(Request("IdentifyUser", device, Identification("CardNumber", "<DATA>NOCARD</DATA>")));

            Assert.Equal("pinuser", ((XmlElement)byPin.SelectSingleNode("/MOMEAI/USER")).GetAttribute("id"));
            Assert.Equal("Pin User", byPin.SelectSingleNode("/MOMEAI/USER/NAME").InnerText);
            // The answer carries the device's stored MAC, even though the request's macAddress was
            // empty.
            Assert.Equal("00007F00001F", byPin.DocumentElement.GetAttribute("macAddress"));
            Assert.Equal("pinuser", ((XmlElement)byCard.SelectSingleNode("/MOMEAI/USER")).GetAttribute("id"));
            // A card identification records the card as current on the device's card reader.
            Assert.Equal("CARD4711", Database.Run("SELECT CurrentCardSerialNumber FROM CardReaders WHERE CardReaderID = (SELECT CardReaderID FROM Devices WHERE DeviceID = @p0)", device));
            Assert.Equal("fail", ((XmlElement)unknownPin.SelectSingleNode("/MOMEAI/RESULT")).GetAttribute("type"));
            Assert.Equal("fail", ((XmlElement)unknownCard.SelectSingleNode("/MOMEAI/RESULT")).GetAttribute("type"));
            // An unknown card is kept as the device's LastCardNumber.
            Assert.Equal("NOCARD", Database.Run("SELECT LastCardNumber FROM Devices WHERE DeviceID = @p0", device));
        }

        [Fact]
        public void DeviceCapabilitiesTellLicensedUnlicensedAndUnknownDevices()
        {
            Database.AddDevice("Licensed MFD", "127.0.0.32", "00007F000020", true, 2);
            Database.AddDevice("Unlicensed MFD", "127.0.0.33", "00007F000021", false, 2);
            PrintRelease service = new PrintRelease();
            // Builds a DeviceCapabilities request with deviceid 0, a URL and the given MAC.
            Func<string, XmlDocument> ask = mac => service.CheckConnection(Request("DeviceCapabilities", 0,
                "<URL>http://127.0.0.1:2506/Client.aspx</URL><MACADDRESS>" + mac + "</MACADDRESS>"));

            // The MAC is written with colons, yet it matches the device stored as 00007F000020.
            XmlDocument licensed = ask("00:00:7F:00:00:20");

            Assert.Equal("Licensed", licensed.SelectSingleNode("/MOMEAI/RESULT").InnerText);
            Assert.Equal("PIN", licensed.SelectSingleNode("/MOMEAI/LOGINTYPE").InnerText);
            // The three cases are a licensed device, a device stored as unlicensed, and a MAC that
            // no device has.
            Assert.Equal("Device is not licensed", ask("00007F000021").SelectSingleNode("/MOMEAI/RESULT").InnerText);
            Assert.Equal("Device is not added to the configuration tool", ask("00007F0000FF").SelectSingleNode("/MOMEAI/RESULT").InnerText);
        }

        [Fact]
        public void AttemptLoginWithSucceedsOnlyForAKnownUser()
        {
            Database.AddUser("attempter", "Attempt User", "", "");
            PrintRelease service = new PrintRelease();

            // Only the user id is checked: a known user succeeds, an unknown one fails.
            XmlDocument known = service.AttemptLoginWith(Request("AttemptLoginWith", 1, "<USER id=\"attempter\"/>"));
            XmlDocument unknown = service.AttemptLoginWith(Request("AttemptLoginWith", 1, "<USER id=\"nobody\"/>"));

            Assert.Equal("success", ((XmlElement)known.SelectSingleNode("//RESULT")).GetAttribute("type"));
            Assert.Equal("fail", ((XmlElement)unknown.SelectSingleNode("//RESULT")).GetAttribute("type"));
        }
    }
}
