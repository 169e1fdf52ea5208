/*
 * Builds request messages as XML strings, each with a root MOMEAI element carrying message,
 * type="Request" and encryption="plain" attributes. Every method follows the same path: it writes
 * elements through an XmlWriter into a StringBuilder, flushes, and returns the text, or returns an
 * empty string if any step throws. The methods share no state and can be called in any order.
 * DeviceCapabilities is the only one that reads the device, via ApplicationSettings.GetDeviceInfo;
 * it also returns the colon-free MAC address through an out parameter, which callers can pass to
 * IdentifyUser and AutoLearnCard.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using DRADEVIO.OpenAPISDK.SequenceSetupLibrary;

namespace PrintRelease_DradeVio
{
    /// <summary>
    /// Holds only static message builders, so callers never need an instance; each method takes the
    /// values for one message and hands back the finished XML text.
    /// </summary>
    public class XMLCreator
    {
        /// <summary>
        /// Has no fields to set up; since all members are static, constructing the class has no
        /// effect on any message.
        /// </summary>
        public XMLCreator()
        {
        }

        /// <summary>
        /// Describes the device and the fixed feature set to the receiver, with ClientURL placed in
        /// the URL element. The result is an empty string both when no device info is found for
        /// DeviceIP and when any read or write throws. In the throwing case macAddress may already
        /// hold a value while the XML is empty.
        /// </summary>
        public static String DeviceCapabilities(String ClientURL, String DeviceIP, out String macAddress)
        {
            String deviceCapabilities = "";
            // The out parameter must be assigned on every path, so it starts empty and stays empty
            // when the device lookup returns null.
            macAddress = "";
            MainControlManagerFacade deviceAuthMCMF = ApplicationSettings.GetDeviceInfo(DeviceIP);
            // A null facade skips the whole body, so no XML is written and the method returns the
            // empty string set above.
            if (deviceAuthMCMF != null)
            {
                // The MAC address is stored without colons, so "00:1A:2B:3C:4D:5E" becomes
                // "001A2B3C4D5E". A null NetworkInformation or MacAddress throws here and lands in
                // the catch below.
                try
                {
                    //GET MAC ADDRESS
                    macAddress = deviceAuthMCMF.DeviceInfo.NetworkInformation.MacAddress.Replace(":", "");

                    //GET SERIALNUMBER NUMBER
                    String serialNumber = deviceAuthMCMF.DeviceInfo.DeviceInformation.SerialNo;
                    // When the device reports no serial number, the colon-free MAC takes its
                    // place. For a device with SerialNo "" and MAC "00:1A:2B:3C:4D:5E",
                    // SERIALNUMBER becomes "001A2B3C4D5E", the same value as MACADDRESS.
                    if (String.IsNullOrEmpty(serialNumber))
                        serialNumber = macAddress;

                    StringBuilder output = new StringBuilder();
                    XmlWriterSettings settings = new XmlWriterSettings();
                    settings.Encoding = Encoding.UTF8;
                    // The writer only fills the in-memory StringBuilder, so nothing leaves the
                    // method until the text is read out after Flush.
                    XmlWriter w = XmlWriter.Create(output, settings);

                    w.WriteStartDocument();
                    w.WriteStartElement("MOMEAI");
                    w.WriteAttributeString("message", "DeviceCapabilities");
                    w.WriteAttributeString("type", "Request");
                    w.WriteAttributeString("encryption", "plain");

                    w.WriteStartElement("DEVICE");
                    // The name attribute keeps the full ProductName, while MODEL and MODELID below
                    // hold the same name with a fixed vendor prefix removed.
                    w.WriteAttributeString("name", deviceAuthMCMF.DeviceInfo.DeviceInformation.ProductName);

                    w.WriteStartElement("URL");
                    w.WriteValue(ClientURL);
                    w.WriteEndElement();

                    w.WriteStartElement("MANUFACTURER");
                    w.WriteValue("DradeVio");
                    w.WriteEndElement();

                    w.WriteStartElement("MODEL");
                    // Replace removes every occurrence of the prefix, including its trailing
                    // space, and leaves a name without it unchanged. A null ProductName throws
                    // here, after the name attribute has been written, and the method returns an
                    // empty string.
                    w.WriteValue(deviceAuthMCMF.DeviceInfo.DeviceInformation.ProductName.Replace("KONICA MINOLTA ", ""));
                    w.WriteEndElement();

                    w.WriteStartElement("MODELID");
                    w.WriteValue(deviceAuthMCMF.DeviceInfo.DeviceInformation.ProductName.Replace("KONICA MINOLTA ", ""));
                    w.WriteEndElement();

                    // Holds the serial number or the MAC fallback chosen above, so this element is
                    // never null but can be empty when both sources are empty.
                    w.WriteStartElement("SERIALNUMBER");
                    w.WriteValue(serialNumber);
                    w.WriteEndElement();

                    w.WriteStartElement("MACADDRESS");
                    w.WriteValue(macAddress);
                    w.WriteEndElement();

                    // Provider, applet name, version and default language are fixed literals, so
                    // every device reports the same values.
                    w.WriteStartElement("APPLETPROVIDER");
                    w.WriteValue("BITS");
                    w.WriteEndElement();

                    w.WriteStartElement("APPLETNAME");
                    w.WriteValue("uFSecureRelease");
                    w.WriteEndElement();

                    w.WriteStartElement("APPLETVERSION");
                    w.WriteValue("1.0");
                    w.WriteEndElement();

                    w.WriteStartElement("DEFAULTLANGUAGE");
                    w.WriteValue("en");
                    w.WriteEndElement();

                    // Announces nine features in three categories: two General, six Authentication
                    // and one Accounting. The list is constant and does not depend on what the
                    // device reports.
                    w.WriteStartElement("CAPABILITIES");
                    w.WriteStartElement("IMPLEMENTS");
                    w.WriteAttributeString("category", "General");
                    w.WriteValue("PrintJobRelease");
                    w.WriteEndElement();
                    w.WriteStartElement("IMPLEMENTS");
                    w.WriteAttributeString("category", "General");
                    w.WriteValue("DeviceLock");
                    w.WriteEndElement();

                    w.WriteStartElement("IMPLEMENTS");
                    w.WriteAttributeString("category", "Authentication");
                    w.WriteValue("CardReader");
                    w.WriteEndElement();

                    w.WriteStartElement("IMPLEMENTS");
                    w.WriteAttributeString("category", "Authentication");
                    w.WriteValue("PIN");
                    w.WriteEndElement();
                    w.WriteStartElement("IMPLEMENTS");
                    w.WriteAttributeString("category", "Authentication");
                    w.WriteValue("UserNamePassword");
                    w.WriteEndElement();
                    w.WriteStartElement("IMPLEMENTS");
                    w.WriteAttributeString("category", "Authentication");
                    w.WriteValue("CostCenterSelection");
                    w.WriteEndElement();
                    w.WriteStartElement("IMPLEMENTS");
                    w.WriteAttributeString("category", "Authentication");
                    w.WriteValue("CardTrainingUserNamePassword");
                    w.WriteEndElement();
                    w.WriteStartElement("IMPLEMENTS");
                    w.WriteAttributeString("category", "Authentication");
                    w.WriteValue("CardTrainingTIC");
                    w.WriteEndElement();
                    w.WriteStartElement("IMPLEMENTS");
                    w.WriteAttributeString("category", "Accounting");
                    w.WriteValue("CopyAccounting");
                    w.WriteEndElement();
                    // Closes CAPABILITIES. The next two WriteEndElement calls close DEVICE and
                    // then MOMEAI, so removing or moving any of them nests later elements in the
                    // wrong parent.
                    w.WriteEndElement();

                    w.WriteEndElement();

                    w.WriteEndElement();
                    w.WriteEndDocument();
                    // The writer buffers output, and this Flush pushes it into the StringBuilder;
                    // without it ToString could return truncated text.
                    w.Flush();
                    deviceCapabilities = output.ToString();
                }
                catch (Exception)
                { }
            }
            // Any exception inside the try is swallowed, so callers must treat an empty string as
            // failure because no error is raised.
            return deviceCapabilities;
        }

        /// <summary>
        /// Builds the identification request. Which child elements are written depends on type, and
        /// the other credential arguments are ignored for that type.
        /// </summary>
        public static String IdentifyUser(String deviceID, String macAddress, String type, String data, String userName, String password)
        {
            String identifyUser = "";
            try
            {
                StringBuilder output = new StringBuilder();
                XmlWriterSettings settings = new XmlWriterSettings();
                settings.Encoding = Encoding.UTF8;
                XmlWriter w = XmlWriter.Create(output, settings);

                w.WriteStartDocument();
                w.WriteStartElement("MOMEAI");
                w.WriteAttributeString("message", "IdentifyUser");
                w.WriteAttributeString("deviceid", deviceID);
                // The MAC address goes into the root element next to deviceid, a pairing that only
                // this method and AutoLearnCard write.
                w.WriteAttributeString("macAddress", macAddress);
                w.WriteAttributeString("type", "Request");
                w.WriteAttributeString("encryption", "plain");
                w.WriteStartElement("IDENTIFICATION");
                w.WriteAttributeString("type", type);

                // The type test ignores case, so "pin", "Pin" and "PIN" all write DATA. An
                // unrecognised type writes an IDENTIFICATION element with only its type attribute.
                // A null type throws here and the method returns an empty string.
                if (type.Equals("PIN", StringComparison.InvariantCultureIgnoreCase) || type.Equals("CARDNUMBER", StringComparison.InvariantCultureIgnoreCase))
                {
                    w.WriteStartElement("DATA");
                    w.WriteValue(data);
                    w.WriteEndElement();
                }
                else if (type.Equals("USERNAMEPASSWORD", StringComparison.InvariantCultureIgnoreCase))
                {
                    w.WriteStartElement("USERNAME");
                    w.WriteValue(userName);
                    w.WriteEndElement();
                    w.WriteStartElement("PASSWORD");
                    w.WriteValue(password);
                    w.WriteEndElement();
                }

                // Closes IDENTIFICATION and then MOMEAI, the two elements still open from above.
                w.WriteEndElement();
                w.WriteEndElement();
                w.WriteEndDocument();
                w.Flush();
                identifyUser = output.ToString();
            }
            catch (Exception)
            {
                // Repeats the initial empty value so the failure result is the empty string in
                // every case.
                identifyUser = "";
            }

            return identifyUser;
        }

        /// <summary>
        /// Produces the shortest request: the root plus one empty RESULT element whose type
        /// attribute carries the caller's type unchanged.
        /// </summary>
        public static String LicenseStatus(String deviceID, String type)
        {
            String licenseStatus = "";
            try
            {
                StringBuilder output = new StringBuilder();
                XmlWriterSettings settings = new XmlWriterSettings();
                settings.Encoding = Encoding.UTF8;
                XmlWriter w = XmlWriter.Create(output, settings);

                w.WriteStartDocument();
                w.WriteStartElement("MOMEAI");
                w.WriteAttributeString("message", "LicenseStatus");
                w.WriteAttributeString("deviceid", deviceID);
                w.WriteAttributeString("type", "Request");
                w.WriteAttributeString("encryption", "plain");
                w.WriteStartElement("RESULT");
                w.WriteAttributeString("type", type);
                w.WriteEndElement();
                w.WriteEndElement();
                w.WriteEndDocument();
                w.Flush();
                licenseStatus = output.ToString();
            }
            catch (Exception)
            {
                licenseStatus = "";
            }

            return licenseStatus;
        }

        /// <summary>
        /// Asks for string ranges in one language. Each index i of from is paired with the same
        /// index of to to form one range.
        /// </summary>
        public static String GetLanguageStrings(String deviceID, String language, List<Int32> from, List<Int32> to)
        {
            String languageStrings = "";
            try
            {
                StringBuilder output = new StringBuilder();
                XmlWriterSettings settings = new XmlWriterSettings();
                settings.Encoding = Encoding.UTF8;
                XmlWriter w = XmlWriter.Create(output, settings);

                w.WriteStartDocument();
                w.WriteStartElement("MOMEAI");
                w.WriteAttributeString("message", "GetLanguageStrings");
                w.WriteAttributeString("deviceid", deviceID);
                w.WriteAttributeString("type", "Request");
                w.WriteAttributeString("encryption", "plain");
                w.WriteStartElement("LANGUAGE");
                w.WriteValue(language);
                w.WriteEndElement();

                // The loop runs over from.Count only. If to is shorter, indexing it throws and the
                // result is empty; if it is longer, the extra entries are ignored. For from [1,
                // 100] and to [50, 150], the output holds STRINGRANGE from="1" to="50" and then
                // from="100" to="150". An empty from list writes only LANGUAGE.
                for (Int32 i = 0; i < from.Count; i++)
                {
                    w.WriteStartElement("STRINGRANGE");
                    w.WriteAttributeString("from", from[i].ToString());
                    w.WriteAttributeString("to", to[i].ToString());
                    w.WriteEndElement();
                }

                w.WriteEndElement();
                w.WriteEndDocument();
                w.Flush();
                languageStrings = output.ToString();
            }
            catch(Exception)
            {
                languageStrings = "";
            }

            return languageStrings;
        }

        /// <summary>
        /// Requests a page of cost centres whose Name matches searchText, scoped to a user and
        /// optionally to a parent.
        /// </summary>
        public static String BrowseCostCenter(String deviceID, String userID, bool isParent, String parentID, String searchText, Int32 pageSize, Int32 beginPage)
        {
            String browseCostCenter = "";
            try
            {
                StringBuilder output = new StringBuilder();
                XmlWriterSettings settings = new XmlWriterSettings();
                settings.Encoding = Encoding.UTF8;
                XmlWriter w = XmlWriter.Create(output, settings);

                w.WriteStartDocument();
                w.WriteStartElement("MOMEAI");
                w.WriteAttributeString("message", "BrowseCostCenter");
                w.WriteAttributeString("deviceid", deviceID);
                w.WriteAttributeString("type", "Request");
                w.WriteAttributeString("encryption", "plain");
                w.WriteStartElement("USER");
                w.WriteAttributeString("id", userID);
                w.WriteEndElement();
                // PARENT is written only when isParent is true; otherwise parentID is ignored and
                // can be null.
                if (isParent)
                {
                    w.WriteStartElement("PARENT");
                    w.WriteAttributeString("id", parentID);
                    w.WriteEndElement();
                }
                w.WriteStartElement("QUERY");
                w.WriteAttributeString("field", "Name");
                w.WriteValue(searchText);
                w.WriteEndElement();
                // pageSize appears twice, as the BEGINPAGE attribute and as the MAXELEMENTS value.
                // With pageSize 20 and beginPage 2, the output is a BEGINPAGE element with
                // pageSize="20" and text "2", then MAXELEMENTS with text "20". GetJobList takes a
                // separate maximum instead.
                w.WriteStartElement("BEGINPAGE");
                w.WriteAttributeString("pageSize", pageSize.ToString());
                w.WriteValue(beginPage.ToString());
                w.WriteEndElement();
                w.WriteStartElement("MAXELEMENTS");
                w.WriteValue(pageSize.ToString());
                w.WriteEndElement();
                w.WriteEndElement();
                w.WriteEndDocument();
                w.Flush();
                browseCostCenter = output.ToString();
            }
            catch (Exception)
            {
                browseCostCenter = "";
            }

            return browseCostCenter;
        }

        /// <summary>
        /// Sends the chosen cost centre path for a user. Entries keep the ArrayList order, and each
        /// one becomes an id through ToString.
        /// </summary>
        public static String AttemptLoginWith(String deviceID, String userID, ArrayList costCentres)
        {
            String attemptLoginWith = "";
            try
            {
                StringBuilder output = new StringBuilder();
                XmlWriterSettings settings = new XmlWriterSettings();
                settings.Encoding = Encoding.UTF8;
                XmlWriter w = XmlWriter.Create(output, settings);

                w.WriteStartDocument();
                w.WriteStartElement("MOMEAI");
                w.WriteAttributeString("message", "AttemptLoginWith");
                w.WriteAttributeString("deviceid", deviceID);
                w.WriteAttributeString("type", "Request");
                w.WriteAttributeString("encryption", "plain");
                w.WriteStartElement("USER");
                w.WriteAttributeString("id", userID);
                w.WriteEndElement();
                w.WriteStartElement("COSTCENTERPATH");
                // numElements always equals the number of COSTCENTER children written below, so an
                // empty list gives numElements="0" and no children. A null list throws here and
                // the method returns an empty string.
                w.WriteAttributeString("numElements", costCentres.Count.ToString());
                for (Int32 i = 0; i < costCentres.Count; i++)
                {
                    w.WriteStartElement("COSTCENTER");
                    // A null entry throws on ToString, which discards the whole message rather
                    // than skipping that entry.
                    w.WriteAttributeString("id", costCentres[i].ToString());
                    w.WriteEndElement();
                }
                w.WriteEndElement();
                w.WriteEndElement();
                w.WriteEndDocument();
                w.Flush();
                attemptLoginWith = output.ToString();
            }
            catch (Exception)
            {
                attemptLoginWith = "";
            }

            return attemptLoginWith;
        }

        /// <summary>
        /// Requests one page of a user's jobs. Unlike BrowseCostCenter, the page size and the
        /// element limit are separate arguments.
        /// </summary>
        public static String GetJobList(String deviceID, String userID, Int32 beginPage, Int32 pageSize, Int32 maxElements)
        {
            String jobList = "";
            try
            {
                StringBuilder output = new StringBuilder();
                XmlWriterSettings settings = new XmlWriterSettings();
                settings.Encoding = Encoding.UTF8;
                XmlWriter w = XmlWriter.Create(output, settings);

                w.WriteStartDocument();
                w.WriteStartElement("MOMEAI");
                w.WriteAttributeString("message", "GetJobList");
                w.WriteAttributeString("deviceid", deviceID);
                w.WriteAttributeString("type", "Request");
                w.WriteAttributeString("encryption", "plain");
                w.WriteStartElement("USER");
                w.WriteAttributeString("id", userID);
                w.WriteEndElement();
                // The page number is the BEGINPAGE text and the page size is its attribute, the
                // same layout BrowseCostCenter uses.
                w.WriteStartElement("BEGINPAGE");
                w.WriteAttributeString("pageSize", pageSize.ToString());
                w.WriteValue(beginPage.ToString());
                w.WriteEndElement();
                w.WriteStartElement("MAXELEMENTS");
                w.WriteValue(maxElements.ToString());
                w.WriteEndElement();
                w.WriteEndElement();
                w.WriteEndDocument();
                w.Flush();
                jobList = output.ToString();
            }
            catch (Exception)
            {
                jobList = "";
            }

            return jobList;
        }

        /// <summary>
        /// Asks for an action on jobs, either on every job at once or on each listed job. Where the
        /// action attribute is written depends on releaseAll.
        /// </summary>
        public static String ReleaseJobList(String deviceID, String action, ArrayList jobs, Boolean releaseAll)
        {
            String releaseJobList = "";
            try
            {
                StringBuilder output = new StringBuilder();
                XmlWriterSettings settings = new XmlWriterSettings();
                settings.Encoding = Encoding.UTF8;
                XmlWriter w = XmlWriter.Create(output, settings);

                w.WriteStartDocument();
                w.WriteStartElement("MOMEAI");
                w.WriteAttributeString("message", "ReleaseJobList");
                w.WriteAttributeString("deviceid", deviceID);
                w.WriteAttributeString("type", "Request");
                w.WriteAttributeString("encryption", "plain");
                w.WriteStartElement("PRINTJOBS");
                // With releaseAll, numElements is "*" and the action sits on PRINTJOBS itself.
                // jobs is never read in this branch, so it may be null or empty.
                if (releaseAll)
                {
                    w.WriteAttributeString("numElements", "*");
                    w.WriteAttributeString("action", action);
                    // Each branch closes PRINTJOBS itself, so the shared WriteEndElement after the
                    // if closes only MOMEAI.
                    w.WriteEndElement();
                }
                else
                {
                    // Each listed job gets its own PRINTJOB element carrying the same action. For
                    // jobs ["12", "15"] and action "print", numElements is "2" and there are two
                    // children with ids 12 and 15.
                    w.WriteAttributeString("numElements", jobs.Count.ToString());
                    for (Int32 i = 0; i < jobs.Count; i++)
                    {
                        w.WriteStartElement("PRINTJOB");
                        w.WriteAttributeString("id", jobs[i].ToString());
                        w.WriteAttributeString("action", action);
                        w.WriteEndElement();
                    }
                    w.WriteEndElement();
                }
                w.WriteEndElement();
                w.WriteEndDocument();
                w.Flush();
                releaseJobList = output.ToString();
            }
            catch (Exception)
            {
                releaseJobList = "";
            }

            return releaseJobList;
        }

        /// <summary>
        /// Ends a session with only the user id; LogoutWithCounters sends the same message name
        /// with added usage counters.
        /// </summary>
        public static String Logout(String deviceID, String userID)
        {
            String logout = "";
            try
            {
                StringBuilder output = new StringBuilder();
                XmlWriterSettings settings = new XmlWriterSettings();
                settings.Encoding = Encoding.UTF8;
                XmlWriter w = XmlWriter.Create(output, settings);
                
                w.WriteStartDocument();
                w.WriteStartElement("MOMEAI");
                w.WriteAttributeString("message", "Logout");
                w.WriteAttributeString("deviceid", deviceID);
                w.WriteAttributeString("type", "Request");
                w.WriteAttributeString("encryption", "plain");
                w.WriteStartElement("USER");
                w.WriteAttributeString("id", userID);
                w.WriteEndElement();
                w.WriteEndElement();
                w.WriteEndDocument();
                w.Flush();
                logout = output.ToString();
            }
            catch (Exception)
            {
                logout = "";
            }

            return logout;
        }

        /// <summary>
        /// Sends a Logout message that also carries copy counters. Counters are written only when
        /// the feature list passed in includes copy accounting.
        /// </summary>
        public static String LogoutWithCounters(String deviceID, String userID, AppCode.Counters counters, List<String> capabilities)
        {
            String logout = "";
            try
            {
                StringBuilder output = new StringBuilder();
                XmlWriterSettings settings = new XmlWriterSettings();
                settings.Encoding = Encoding.UTF8;
                XmlWriter w = XmlWriter.Create(output, settings);

                w.WriteStartDocument();
                w.WriteStartElement("MOMEAI");
                // Uses the same message name as Logout, so the receiver can tell the two apart
                // only by the SESSIONRESULTS child.
                w.WriteAttributeString("message", "Logout");
                w.WriteAttributeString("deviceid", deviceID);
                w.WriteAttributeString("type", "Request");
                w.WriteAttributeString("encryption", "plain");
                w.WriteStartElement("USER");
                w.WriteAttributeString("id", userID);
                w.WriteEndElement();
                w.WriteStartElement("SESSIONRESULTS");
                // List Contains compares strings exactly and with case, so "copyaccounting" writes
                // no counters and leaves SESSIONRESULTS empty. A null capabilities list throws and
                // the method returns an empty string.
                if (capabilities.Contains("CopyAccounting"))
                {
                    // Four counters are written in a fixed order: color A4, black-and-white A4,
                    // color A3, black-and-white A3. Each takes its value from the matching
                    // counters field.
                    w.WriteStartElement("COUNTER");
                    w.WriteAttributeString("type", "Copy");
                    w.WriteAttributeString("format", "A4");
                    w.WriteAttributeString("color", "color");
                    w.WriteValue(counters.copyColorA4);
                    w.WriteEndElement();
                    w.WriteStartElement("COUNTER");
                    w.WriteAttributeString("type", "Copy");
                    w.WriteAttributeString("format", "A4");
                    w.WriteAttributeString("color", "bw");
                    w.WriteValue(counters.copyBWA4);
                    w.WriteEndElement();
                    w.WriteStartElement("COUNTER");
                    w.WriteAttributeString("type", "Copy");
                    w.WriteAttributeString("format", "A3");
                    w.WriteAttributeString("color", "color");
                    w.WriteValue(counters.copyColorA3);
                    w.WriteEndElement();
                    w.WriteStartElement("COUNTER");
                    w.WriteAttributeString("type", "Copy");
                    w.WriteAttributeString("format", "A3");
                    w.WriteAttributeString("color", "bw");
                    w.WriteValue(counters.copyBWA3);
                    w.WriteEndElement();
                }
                // Closes SESSIONRESULTS only; MOMEAI is still open here, and WriteEndDocument
                // closes it automatically.
                w.WriteEndElement();
                w.WriteEndDocument();
                w.Flush();
                logout = output.ToString();
            }
            catch (Exception)
            {
                logout = "";
            }

            return logout;
        }

        /// <summary>
        /// Builds an AutoLearnCardWithCredentials request with the same layout as IdentifyUser. It
        /// differs in which identification types get child elements.
        /// </summary>
        public static String AutoLearnCard(String deviceID, String macAddress, String type, String data, String userName, String password)
        {
            String autoLearnCard = "";
            try
            {
                StringBuilder output = new StringBuilder();
                XmlWriterSettings settings = new XmlWriterSettings();
                settings.Encoding = Encoding.UTF8;
                XmlWriter w = XmlWriter.Create(output, settings);

                w.WriteStartDocument();
                w.WriteStartElement("MOMEAI");
                w.WriteAttributeString("message", "AutoLearnCardWithCredentials");
                w.WriteAttributeString("deviceid", deviceID);
                w.WriteAttributeString("macAddress", macAddress);
                w.WriteAttributeString("type", "Request");
                w.WriteAttributeString("encryption", "plain");
                w.WriteStartElement("IDENTIFICATION");
                w.WriteAttributeString("type", type);

                // Matching ignores case. UserNamePassword writes USERNAME and PASSWORD, and PIN
                // writes DATA. Any other type, including CARDNUMBER, which IdentifyUser accepts,
                // writes IDENTIFICATION with only its type attribute.
                if(type.Equals("UserNamePassword", StringComparison.InvariantCultureIgnoreCase))
                {
                    w.WriteStartElement("USERNAME");
                    w.WriteValue(userName);
                    w.WriteEndElement();
                    w.WriteStartElement("PASSWORD");
                    w.WriteValue(password);
                    w.WriteEndElement();
                }
                else if(type.Equals("PIN", StringComparison.InvariantCultureIgnoreCase))
                {
                    w.WriteStartElement("DATA");
                    w.WriteValue(data);
                    w.WriteEndElement();
                }

                w.WriteEndElement();
                w.WriteEndElement();
                w.WriteEndDocument();
                w.Flush();
                autoLearnCard = output.ToString();
            }
            catch (Exception)
            {
                autoLearnCard = "";
            }

            return autoLearnCard;
        }
    }
}
