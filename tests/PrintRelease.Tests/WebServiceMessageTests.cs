using System.Linq;
using System.Xml;
using PrintReleaseWebService;
using SupportFunctions;
using Xunit;

namespace PrintReleaseTests
{
    /// <summary>
    /// The pushes the web service builds for the device apps, and the settings rules they rest on.
    /// </summary>
    public class WebServiceMessageTests
    {
        private static XmlDocument Load(string xml)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(xml);
            return doc;
        }

        [Fact]
        public void DiscoverCarriesTheServiceUrlOfTheConfiguredServer()
        {
            XmlDocument doc = Load(new PrintRelease().BuildDiscover("SN1", "127.0.0.11"));

            Assert.Equal("Discover", doc.DocumentElement.GetAttribute("message"));
            Assert.Equal("http://127.0.0.1:2505/PrintReleaseWebService/PrintRelease.asmx/PrintReleaseFunction",
                         ((XmlElement)doc.SelectSingleNode("/MOMEAI/SERVER")).GetAttribute("url"));
            Assert.Equal("127.0.0.11", ((XmlElement)doc.SelectSingleNode("/MOMEAI/DEVICE")).GetAttribute("ipAddress"));
        }

        [Fact]
        public void ActivateEnablesTheCategoriesOfTheDeviceFlags()
        {
            PrintRelease service = new PrintRelease();
            string[] plain = Categories(Load(service.BuildActivateConfigAndLicense("00007F00000B", "3", false, false, false)));
            string[] all = Categories(Load(service.BuildActivateConfigAndLicense("00007F00000B", "3", true, true, true)));

            Assert.Contains("PrintJobRelease", plain);
            Assert.DoesNotContain("PIN", plain);
            Assert.DoesNotContain("DeviceLock", plain);
            Assert.Contains("PIN", all);
            Assert.Contains("DeviceLock", all);
            Assert.Contains("ReleaseAll", all);
        }

        [Fact]
        public void DeactivateRevokesTheLicence()
        {
            XmlDocument doc = Load(new PrintRelease().BuildDeActivateConfigAndLicense("00007F00000B", "3"));

            Assert.Equal("DeactivateConfigAndLicense", doc.DocumentElement.GetAttribute("message"));
            Assert.Equal("Revoked", doc.SelectSingleNode("/MOMEAI/LICENSE").InnerText);
        }

        [Fact]
        public void GetParamFallsBackToTheDefaultWhenTheDatabaseCannotBeRead()
        {
            string unreachable = "Data Source=127.0.0.1,1;Initial Catalog=PrintRelease;User ID=sa;Password=sa;Connect Timeout=2";

            Assert.Equal("false", Utils.GetParam("LogAllPrinting", "false", unreachable));
        }

        private static string[] Categories(XmlDocument doc)
        {
            return doc.SelectNodes("//ENABLE").Cast<XmlElement>().Select(e => e.InnerText).ToArray();
        }
    }
}
