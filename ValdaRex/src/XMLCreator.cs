/*
 * Builds each request the app sends to the print server as an XML string, with one static method
 * per message. Every builder writes a MOMEAI root with message, type "Request" and encryption
 * "plain" attributes; all of them except DeviceCapabilities also carry deviceid. Each builder
 * fills child elements from its arguments and returns the text, or an empty string if writing
 * throws. AutoLearnCard, CostCentres and StartupScreen pass the string with the device's
 * web-service URL to WebRequestHandler and hand the reply to XMLParser. The user and cost-centre
 * builders rely on the device ID and user ID kept in the device's DeviceInformation.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;

namespace ValdaRex
{
    /// <summary>
    /// All builders are static, and each call creates its own StringBuilder and XmlWriter, so calls
    /// share no state.
    /// </summary>
    public class XMLCreator
    {
        public XMLCreator()
        {
        }

        //This is to provide the endpoint URL to the mobile printer
        public static String DeviceCapabilities(String ClientURL, String DeviceIP)
        {
            // An empty string is the only failure signal: it is returned when no device info is
            // found and when any write step throws.
            String returnVal = "";
            // Without device info there is nothing to describe, so the method returns the empty
            // string rather than a partial message.
            MFPWebService.DEVICE_INFO_TYPE device_info = ApplicationSettings.GetDeviceInfo(DeviceIP);
            // GetDeviceInfo returns null both when the accounting data has no row for the address
            // and when reading that row throws, and the two cases are handled the same way.
            if (device_info != null)
            {
                try
                {
                    // The colons are removed from the MAC address so it can also serve as a serial
                    // number. For example, "00:11:22:33:44:55" becomes "001122334455". If
                    // mac_address is null this line throws, and the empty catch turns that into an
                    // empty result.
                    string macaddress = device_info.mac_address.Replace(":", "");
                    // The value comes from the SERIAL column through "as string", so a database
                    // null arrives here as null and takes the fallback below.
                    string serialnumber = device_info.serialnumber;
                    // Some devices report no serial number; the MAC without colons fills
                    // SERIALNUMBER so the element is never empty.
                    if (string.IsNullOrEmpty(serialnumber))
                        serialnumber = macaddress;

                    StringBuilder sb = new StringBuilder();

                    XmlWriterSettings settings = new XmlWriterSettings();
                    settings.Encoding = Encoding.UTF8;
                    // Because the writer targets a StringBuilder, the Encoding setting does not
                    // govern the output. The XML declaration reflects the UTF-16 .NET string, not
                    // UTF-8.
                    XmlWriter writer = XmlWriter.Create(sb, settings);

                    writer.WriteStartDocument();
                    {
                        // Every message shares one root: MOMEAI, with message, type and encryption
                        // attributes. The other builders in this class follow the same shape.
                        writer.WriteStartElement("MOMEAI");
                        writer.WriteAttributeString("message", "DeviceCapabilities");
                        writer.WriteAttributeString("type", "Request");
                        writer.WriteAttributeString("encryption", "plain");
                        {
                            // GetDeviceInfo copies the model name into name, so the name
                            // attribute, MODEL and MODELID all carry the same text.
                            writer.WriteStartElement("DEVICE");

                            // I have taken device name from result of get printer info - 
                            writer.WriteAttributeString("name", device_info.name);
                            {
                                // ClientURL is written exactly as passed; nothing here checks its
                                // form.
                                writer.WriteStartElement("URL");
                                writer.WriteValue(ClientURL);
                                writer.WriteEndElement();
                            }
                            {
                                writer.WriteStartElement("MANUFACTURER");
                                writer.WriteValue("Sharp");
                                writer.WriteEndElement();
                            }
                            {
                                writer.WriteStartElement("MODEL");
                                writer.WriteValue(device_info.modelname);
                                writer.WriteEndElement();
                            }
                            {
                                writer.WriteStartElement("MODELID");
                                // We are taking value of modelId  equals to the value of new modelname
                                writer.WriteValue(device_info.modelname);
                                writer.WriteEndElement();
                            }
                            {
                                writer.WriteStartElement("SERIALNUMBER");
                                // serialnumber is either the device's own serial or the colon-free
                                // MAC, so SERIALNUMBER and MACADDRESS can hold the same text.
                                writer.WriteValue(serialnumber);
                                writer.WriteEndElement();
                            }
                            {
                                writer.WriteStartElement("MACADDRESS");
                                writer.WriteValue(macaddress);
                                writer.WriteEndElement();
                            }
                            {
                                // The applet fields and the default language below are constants,
                                // the same for every device.
                                writer.WriteStartElement("APPLETPROVIDER");
                                writer.WriteValue("BITS");
                                writer.WriteEndElement();
                            }
                            {
                                writer.WriteStartElement("APPLETNAME");
                                writer.WriteValue("uFSecureRelease");
                                writer.WriteEndElement();
                            }
                            {
                                writer.WriteStartElement("APPLETVERSION");
                                writer.WriteValue("1.0");
                                writer.WriteEndElement();
                            }
                            {
                                writer.WriteStartElement("DEFAULTLANGUAGE");
                                writer.WriteValue("en");
                                writer.WriteEndElement();
                            }
                            {
                                // Each IMPLEMENTS entry advertises one feature to the server.
                                // LogoutWithCounters only emits counters for the accounting names
                                // that appear in its capabilities list.
                                writer.WriteStartElement("CAPABILITIES");
                                {
                                    // The pages test ApplicationSettings.Capabilities with exact,
                                    // case-sensitive Contains calls, so these names must keep
                                    // their spelling.
                                    writer.WriteStartElement("IMPLEMENTS");
                                    writer.WriteAttributeString("category", "General");
                                    writer.WriteValue("PrintJobRelease");
                                    writer.WriteEndElement();
                                }
                                {
                                    // With this name, AutoLearnCard and CostCentres unlock the
                                    // device in place instead of redirecting to the print list,
                                    // and StartupScreen skips its logout.
                                    writer.WriteStartElement("IMPLEMENTS");
                                    writer.WriteAttributeString("category", "General");
                                    writer.WriteValue("DeviceLock");
                                    writer.WriteEndElement();
                                }
                                {
                                    // Of the Authentication entries, PIN and UserNamePassword are
                                    // the two types the AutoLearnCard page sends.
                                    writer.WriteStartElement("IMPLEMENTS");
                                    writer.WriteAttributeString("category", "Authentication");
                                    writer.WriteValue("CardReader");
                                    writer.WriteEndElement();
                                }
                                {
                                    writer.WriteStartElement("IMPLEMENTS");
                                    writer.WriteAttributeString("category", "Authentication");
                                    writer.WriteValue("PIN");
                                    writer.WriteEndElement();
                                }
                                {
                                    writer.WriteStartElement("IMPLEMENTS");
                                    writer.WriteAttributeString("category", "Authentication");
                                    writer.WriteValue("UserNamePassword");
                                    writer.WriteEndElement();
                                }
                                {
                                    // AutoLearnCard sends a user to CostCentres, instead of
                                    // logging in directly, only when this name is among the
                                    // device's capabilities.
                                    writer.WriteStartElement("IMPLEMENTS");
                                    writer.WriteAttributeString("category", "Authentication");
                                    writer.WriteValue("CostCenterSelection");
                                    writer.WriteEndElement();
                                }
                                {
                                    writer.WriteStartElement("IMPLEMENTS");
                                    writer.WriteAttributeString("category", "Authentication");
                                    writer.WriteValue("CardTrainingUserNamePassword");
                                    writer.WriteEndElement();
                                }
                                {
                                    writer.WriteStartElement("IMPLEMENTS");
                                    writer.WriteAttributeString("category", "Authentication");
                                    writer.WriteValue("CardTrainingTIC");
                                    writer.WriteEndElement();
                                }
                                {
                                    writer.WriteStartElement("IMPLEMENTS");
                                    writer.WriteAttributeString("category", "Accounting");
                                    writer.WriteValue("CopyAccounting");
                                    writer.WriteEndElement();
                                }
                                // These three closes end CAPABILITIES, DEVICE and MOMEAI in that
                                // order; the braces in this method only mirror the nesting and do
                                // not drive the writer.
                                writer.WriteEndElement();
                            }
                            writer.WriteEndElement();
                        }
                        writer.WriteEndElement();
                    }
                    writer.WriteEndDocument();
                    // Flush must run before sb is read; otherwise buffered output may be missing
                    // from the returned string.
                    writer.Flush();

                    returnVal = sb.ToString();
                }
                catch (Exception ex)
                { }
            }
            // A missing device and a failed build both return the same empty string, so callers
            // cannot tell them apart.
            return returnVal;
        }   // end of DeviceCapabilities

        //Identify user with card (pin) / username password
        public static String IdentifyUser(String deviceID, String macAddress, String type, string data, string userName, string password)
        {
            // Has the same shape as AutoLearnCard below, apart from the message name and the extra
            // CardNumber branch.
            String returnVal = "";
            try
            {
                StringBuilder sb = new StringBuilder();

                XmlWriterSettings settings = new XmlWriterSettings();
                settings.Encoding = Encoding.UTF8;
                XmlWriter writer = XmlWriter.Create(sb, settings);

                writer.WriteStartDocument();
                {
                    writer.WriteStartElement("MOMEAI");
                    writer.WriteAttributeString("message", "IdentifyUser");
                    // Unlike DeviceCapabilities, the root carries the device ID and also the MAC
                    // address as attributes.
                    writer.WriteAttributeString("deviceid", deviceID);

                    //fix to enable remote printing
                    writer.WriteAttributeString("macAddress", macAddress);

                    writer.WriteAttributeString("type", "Request");
                    writer.WriteAttributeString("encryption", "plain");
                    {
                        writer.WriteStartElement("IDENTIFICATION");
                        // The attribute keeps type exactly as passed, so "pin" is sent in lower
                        // case even though it matches the PIN branch.
                        writer.WriteAttributeString("type", type);
                        // The comparison ignores case, so "pin" and "PIN" both select DATA. Any
                        // other type still writes IDENTIFICATION, but it stays empty. A null type
                        // throws here and yields the empty string.
                        if (type.Equals("PIN", StringComparison.InvariantCultureIgnoreCase) || type.Equals("CardNumber", StringComparison.InvariantCultureIgnoreCase))
                        {
                            writer.WriteStartElement("DATA");
                            writer.WriteValue(data);
                            writer.WriteEndElement();
                        }
                        else if (type.Equals("UserNamePassword", StringComparison.InvariantCultureIgnoreCase))
                        {
                            writer.WriteStartElement("USERNAME");
                            writer.WriteValue(userName);
                            writer.WriteEndElement();
                            // The password goes out as element text in a message whose encryption
                            // attribute says "plain".
                            writer.WriteStartElement("PASSWORD");
                            writer.WriteValue(password);
                            writer.WriteEndElement();
                        }
                        writer.WriteEndElement();
                    }
                    writer.WriteEndElement();
                    //END Identification
                }
                writer.WriteEndDocument();
                writer.Flush();
                returnVal = sb.ToString();
            }
            catch (Exception ex)
            {
                // Any writer failure, such as a null type, collapses to the empty-string signal.
                returnVal = "";
            }

            return returnVal;
        }   //End of IdentifyUser

        //License Status
        public static String LicenseStatus(String deviceID, String type)
        {
            // The message body is one empty RESULT element whose only content is the type
            // attribute.
            String returnVal = "";
            try
            {
                StringBuilder sb = new StringBuilder();

                XmlWriterSettings settings = new XmlWriterSettings();
                settings.Encoding = Encoding.UTF8;
                XmlWriter writer = XmlWriter.Create(sb, settings);

                writer.WriteStartDocument();
                {
                    writer.WriteStartElement("MOMEAI");
                    writer.WriteAttributeString("message", "LicenseStatus");
                    writer.WriteAttributeString("deviceid", deviceID);
                    writer.WriteAttributeString("type", "Request");
                    writer.WriteAttributeString("encryption", "plain");
                    {
                        writer.WriteStartElement("RESULT");
                        // type is written into the attribute as passed, and its value is not
                        // checked.
                        writer.WriteAttributeString("type", type);
                        writer.WriteEndElement();
                    }
                    writer.WriteEndElement();
                }
                writer.WriteEndDocument();
                writer.Flush();
                returnVal = sb.ToString();
            }
            catch (Exception ex)
            {
                returnVal = "";
            }

            return returnVal;
        }

        //Get Translatable Strings
        public static String GetLanguageStrings(String deviceID, String language, List<int> from, List<int> to)
        {

            // StartupScreen passes the reply to this request to XMLParser.SendLanguageStrings.
            String returnVal = "";
            try
            {
                StringBuilder sb = new StringBuilder();

                XmlWriterSettings settings = new XmlWriterSettings();
                settings.Encoding = Encoding.UTF8;
                XmlWriter writer = XmlWriter.Create(sb, settings);

                writer.WriteStartDocument();
                {
                    writer.WriteStartElement("MOMEAI");
                    writer.WriteAttributeString("message", "GetLanguageStrings");
                    writer.WriteAttributeString("deviceid", deviceID);
                    writer.WriteAttributeString("type", "Request");
                    writer.WriteAttributeString("encryption", "plain");
                    {
                        writer.WriteStartElement("LANGUAGE");
                        // language is written as given; StartupScreen passes a two-letter code,
                        // "gb" or "en".
                        writer.WriteValue(language);
                        writer.WriteEndElement();
                        // The loop runs over from.Count. If to is shorter, an index exception
                        // drops the whole message to an empty string; extra entries in to are
                        // ignored. For example, from {1, 50} with to {10, 60} gives ranges 1–10
                        // and 50–60.
                        for (int i = 0; i < from.Count; i++)
                        {
                            // Each pair becomes one empty STRINGRANGE element; StartupScreen sends
                            // a single pair, 45000 to 45100.
                            writer.WriteStartElement("STRINGRANGE");
                            writer.WriteAttributeString("from", from[i].ToString());
                            writer.WriteAttributeString("to", to[i].ToString());
                            writer.WriteEndElement();
                        }
                    }
                    writer.WriteEndElement();
                }
                writer.WriteEndDocument();
                writer.Flush();
                returnVal = sb.ToString();
            }
            catch (Exception ex)
            {
                returnVal = "";
            }
            return returnVal;
        }   //End of GetLanguageStrings

        //Fetch Cost Centers
        public static String BrowseCostCenter(String deviceID, String userID, bool isParent, String parentID, String searchText, int pageSize, int beginPage)
        {
            // Asks for one page of the user's cost centres, optionally under one parent and
            // filtered by name text.
            String returnVal = "";
            try
            {
                StringBuilder sb = new StringBuilder();

                XmlWriterSettings settings = new XmlWriterSettings();
                settings.Encoding = Encoding.UTF8;
                XmlWriter writer = XmlWriter.Create(sb, settings);

                writer.WriteStartDocument();
                {
                    writer.WriteStartElement("MOMEAI");
                    writer.WriteAttributeString("message", "BrowseCostCenter");
                    writer.WriteAttributeString("deviceid", deviceID);
                    writer.WriteAttributeString("type", "Request");
                    writer.WriteAttributeString("encryption", "plain");
                    {
                        writer.WriteStartElement("USER");
                        // userID goes into an attribute of an empty USER element, as in
                        // AttemptLoginWith, GetJobList and both Logout builders.
                        writer.WriteAttributeString("id", userID);
                        writer.WriteEndElement();
                    }
                    // Leaving out PARENT is what separates a top-level browse from browsing the
                    // children of one cost centre.
                    if (isParent)
                    {
                        writer.WriteStartElement("PARENT");
                        // parentID is read only when isParent is true; otherwise it is ignored
                        // whatever its value.
                        writer.WriteAttributeString("id", parentID);
                        writer.WriteEndElement();
                    }
                    {
                        writer.WriteStartElement("QUERY");
                        writer.WriteAttributeString("field", "Name");
                        // searchText is always sent inside QUERY on the Name field, even when it
                        // is empty.
                        writer.WriteValue(searchText);
                        writer.WriteEndElement();
                    }
                    {
                        writer.WriteStartElement("BEGINPAGE");
                        // pageSize is written twice: as the BEGINPAGE attribute and as
                        // MAXELEMENTS. Changing one without the other is not possible here. For
                        // example, pageSize 20 with beginPage 2 gives BEGINPAGE pageSize="20" with
                        // value 2, and MAXELEMENTS 20.
                        writer.WriteAttributeString("pageSize", pageSize.ToString());
                        writer.WriteValue(beginPage.ToString());
                        writer.WriteEndElement();
                    }
                    {
                        writer.WriteStartElement("MAXELEMENTS");
                        writer.WriteValue(pageSize.ToString());
                        writer.WriteEndElement();
                    }
                    writer.WriteEndElement();
                }
                writer.WriteEndDocument();
                writer.Flush();
                returnVal = sb.ToString();
            }
            catch (Exception ex)
            {
                returnVal = "";
            }
            return returnVal;
        }

        //Attempt Login
        public static String AttemptLoginWith(String deviceID, String userID, System.Collections.ArrayList costCentres)
        {
            // The list order becomes the COSTCENTER order, so the path A, B, C gives
            // numElements="3" and three elements in that order. AutoLearnCard passes an empty
            // list, the CostCentres form post passes the '*'-split selection, and the CostCentres
            // page method passes the parent path ending with the chosen ID.
            String returnVal = "";
            try
            {
                StringBuilder sb = new StringBuilder();

                XmlWriterSettings settings = new XmlWriterSettings();
                settings.Encoding = Encoding.UTF8;
                XmlWriter writer = XmlWriter.Create(sb, settings);

                writer.WriteStartDocument();
                {
                    writer.WriteStartElement("MOMEAI");
                    writer.WriteAttributeString("message", "AttemptLoginWith");
                    writer.WriteAttributeString("deviceid", deviceID);
                    writer.WriteAttributeString("type", "Request");
                    writer.WriteAttributeString("encryption", "plain");
                    {
                        writer.WriteStartElement("USER");
                        // The pages take this ID from the device's DeviceInformation.LogonDetails,
                        // where the earlier identification left it.
                        writer.WriteAttributeString("id", userID);
                        writer.WriteEndElement();
                    }
                    {
                        writer.WriteStartElement("COSTCENTERPATH");
                        // numElements always equals the number of COSTCENTER children written
                        // below. An empty list gives numElements="0" with no children.
                        writer.WriteAttributeString("numElements", costCentres.Count.ToString());
                        for (int i = 0; i < costCentres.Count; i++)
                        {
                            writer.WriteStartElement("COSTCENTER");
                            // Each entry is turned into text with ToString; a null entry or a null
                            // list throws, and the whole message becomes the empty string.
                            writer.WriteAttributeString("id", costCentres[i].ToString());
                            writer.WriteEndElement();
                        }
                        writer.WriteEndElement();
                    }
                    writer.WriteEndElement();
                }
                writer.WriteEndDocument();
                writer.Flush();
                returnVal = sb.ToString();
            }
            catch (Exception ex)
            {
                returnVal = "";
            }

            return returnVal;
        }

        //Get Job List
        public static String GetJobList(String deviceID, String userID, int beginPage, int pageSize, int maxElements)
        {
            // Unlike BrowseCostCenter, maxElements is separate from pageSize and there is no
            // search text. For example, beginPage 1, pageSize 4 and maxElements 100 give BEGINPAGE
            // pageSize="4" with value 1, and MAXELEMENTS 100.
            String returnVal = "";
            try
            {
                StringBuilder sb = new StringBuilder();

                XmlWriterSettings settings = new XmlWriterSettings();
                settings.Encoding = Encoding.UTF8;
                XmlWriter writer = XmlWriter.Create(sb, settings);

                writer.WriteStartDocument();
                {
                    writer.WriteStartElement("MOMEAI");
                    writer.WriteAttributeString("message", "GetJobList");
                    writer.WriteAttributeString("deviceid", deviceID);
                    writer.WriteAttributeString("type", "Request");
                    writer.WriteAttributeString("encryption", "plain");
                    {
                        writer.WriteStartElement("USER");
                        writer.WriteAttributeString("id", userID);
                        writer.WriteEndElement();
                    }
                    {
                        writer.WriteStartElement("BEGINPAGE");
                        writer.WriteAttributeString("pageSize", pageSize.ToString());
                        writer.WriteValue(beginPage.ToString());
                        writer.WriteEndElement();
                    }
                    {
                        writer.WriteStartElement("MAXELEMENTS");
                        writer.WriteValue(maxElements.ToString());
                        writer.WriteEndElement();
                    }
                    writer.WriteEndElement();
                }
                writer.WriteEndDocument();
                writer.Flush();
                returnVal = sb.ToString();
            }
            catch (Exception ex)
            {
                returnVal = "";
            }
            return returnVal;
        }

        //Release Jobs
        public static String ReleaseJobList(String deviceID, String action, System.Collections.ArrayList jobs, bool releaseAll)
        {
            // jobs is read only when releaseAll is false, so it may be null when releasing all
            // jobs; in the per-job form a null list throws and the result is empty. For example,
            // two job IDs give numElements="2" and two PRINTJOB elements carrying the same action.
            String returnVal = "";
            try
            {
                StringBuilder sb = new StringBuilder();

                XmlWriterSettings settings = new XmlWriterSettings();
                settings.Encoding = Encoding.UTF8;
                XmlWriter writer = XmlWriter.Create(sb, settings);

                writer.WriteStartDocument();
                {
                    writer.WriteStartElement("MOMEAI");
                    writer.WriteAttributeString("message", "ReleaseJobList");
                    writer.WriteAttributeString("deviceid", deviceID);
                    writer.WriteAttributeString("type", "Request");
                    writer.WriteAttributeString("encryption", "plain");

                    {
                        writer.WriteStartElement("PRINTJOBS");
                        // Each branch closes PRINTJOBS exactly once, so the MOMEAI close below
                        // always matches.
                        if (releaseAll)
                        {
                            // "*" stands in for a count to mean all jobs, and action sits on
                            // PRINTJOBS itself instead of on each job.
                            writer.WriteAttributeString("numElements", "*");
                            writer.WriteAttributeString("action", action);
                            writer.WriteEndElement();
                        }
                        else
                        {
                            // In the per-job form, every PRINTJOB repeats the same action and
                            // numElements matches jobs.Count.
                            writer.WriteAttributeString("numElements", jobs.Count.ToString());
                            for (int i = 0; i < jobs.Count; i++)
                            {
                                writer.WriteStartElement("PRINTJOB");
                                writer.WriteAttributeString("id", jobs[i].ToString());
                                writer.WriteAttributeString("action", action);
                                writer.WriteEndElement();
                            }
                            writer.WriteEndElement();
                        }
                    }
                    writer.WriteEndElement();
                }
                writer.WriteEndDocument();
                writer.Flush();
                returnVal = sb.ToString();
            }
            catch (Exception ex)
            {
                returnVal = "";
            }

            return returnVal;
        }

        //Logout
        public static String Logout(String deviceID, String userID)
        {
            // Sends only the user; StartupScreen uses this form to end a user left logged in on a
            // device without DeviceLock.
            String returnVal = "";
            try
            {
                StringBuilder sb = new StringBuilder();

                XmlWriterSettings settings = new XmlWriterSettings();
                settings.Encoding = Encoding.UTF8;
                XmlWriter writer = XmlWriter.Create(sb, settings);

                writer.WriteStartDocument();
                {
                    writer.WriteStartElement("MOMEAI");
                    writer.WriteAttributeString("message", "Logout");
                    writer.WriteAttributeString("deviceid", deviceID);
                    writer.WriteAttributeString("type", "Request");
                    writer.WriteAttributeString("encryption", "plain");
                    {
                        writer.WriteStartElement("USER");
                        writer.WriteAttributeString("id", userID);
                        writer.WriteEndElement();
                    }
                    writer.WriteEndElement();
                }
                writer.WriteEndDocument();
                writer.Flush();
                returnVal = sb.ToString();
            }
            catch (Exception ex)
            {
                returnVal = "";
            }
            return returnVal;
        }
        //Logout with couters
        public static String LogoutWithCounters(String deviceID, String userID, Counters counters, List<string> capabilities)
        {

            // With an empty capabilities list the result is a Logout with an empty SESSIONRESULTS
            // element; a null list throws and gives the empty string.
            String returnVal = "";
            try
            {
                StringBuilder sb = new StringBuilder();

                XmlWriterSettings settings = new XmlWriterSettings();
                settings.Encoding = Encoding.UTF8;
                XmlWriter writer = XmlWriter.Create(sb, settings);

                writer.WriteStartDocument();
                {
                    writer.WriteStartElement("MOMEAI");
                    // The message name is the same "Logout" that the plain builder uses; only
                    // SESSIONRESULTS tells the two apart.
                    writer.WriteAttributeString("message", "Logout");
                    writer.WriteAttributeString("deviceid", deviceID);
                    writer.WriteAttributeString("type", "Request");
                    writer.WriteAttributeString("encryption", "plain");
                    {
                        writer.WriteStartElement("USER");
                        writer.WriteAttributeString("id", userID);
                        writer.WriteEndElement();
                    }
                    {
                        writer.WriteStartElement("SESSIONRESULTS");
                        // List.Contains is an exact, case-sensitive match, so "CopyAccounting"
                        // must be spelled exactly as it appears in DeviceCapabilities.
                        if (capabilities.Contains("CopyAccounting"))
                        {
                            // counters is read only inside the two accounting blocks, so a null
                            // counters throws only when at least one of them is listed.
                            writer.WriteStartElement("COUNTER");
                            writer.WriteAttributeString("type", "Copy");
                            // Every counter is reported under format A4; no other paper size is
                            // ever sent.
                            writer.WriteAttributeString("format", "A4");
                            writer.WriteAttributeString("color", "color");
                            // Each pair of counters is written as element text, colour first and
                            // then black and white; for example, copyColor 12 and copyBW 30 give
                            // two Copy COUNTER elements holding 12 and 30.
                            writer.WriteValue(counters.copyColor);
                            writer.WriteEndElement();

                            writer.WriteStartElement("COUNTER");
                            writer.WriteAttributeString("type", "Copy");
                            writer.WriteAttributeString("format", "A4");
                            writer.WriteAttributeString("color", "bw");
                            writer.WriteValue(counters.copyBW);
                            writer.WriteEndElement();
                        }
                        // "PrintAccounting" is not among the capabilities DeviceCapabilities
                        // announces, so this block runs only if the caller's list includes it from
                        // elsewhere.
                        if (capabilities.Contains("PrintAccounting"))
                        {
                            writer.WriteStartElement("COUNTER");
                            writer.WriteAttributeString("type", "Print");
                            writer.WriteAttributeString("format", "A4");
                            writer.WriteAttributeString("color", "color");
                            writer.WriteValue(counters.printColor);
                            writer.WriteEndElement();

                            writer.WriteStartElement("COUNTER");
                            writer.WriteAttributeString("type", "Print");
                            writer.WriteAttributeString("format", "A4");
                            writer.WriteAttributeString("color", "bw");
                            writer.WriteValue(counters.printBW);
                            writer.WriteEndElement();
                        }

                        // This closes SESSIONRESULTS only. MOMEAI stays open until
                        // WriteEndDocument, which closes all remaining open elements.
                        writer.WriteEndElement();
                    }
                }
                writer.WriteEndDocument();
                writer.Flush();
                returnVal = sb.ToString();
            }
            catch (Exception ex)
            {
                returnVal = "";
            }
            return returnVal;
        }
        //Auto learn card
        public static String AutoLearnCard(String deviceID, String macAddress, String type, string data, string userName, string password)
        {
            // The AutoLearnCard page's Authenticate passes whatever this returns to
            // WebRequestHandler, including the empty string.
            String returnVal = "";
            try
            {
                StringBuilder sb = new StringBuilder();

                XmlWriterSettings settings = new XmlWriterSettings();
                settings.Encoding = Encoding.UTF8;
                XmlWriter writer = XmlWriter.Create(sb, settings);

                writer.WriteStartDocument();
                {
                    writer.WriteStartElement("MOMEAI");
                    writer.WriteAttributeString("message", "AutoLearnCardWithCredentials");
                    // Besides the device ID, the root carries the MAC address; the AutoLearnCard
                    // page passes the colon-free form kept in ApplicationSettings.DeviceIPs.
                    writer.WriteAttributeString("deviceid", deviceID);

                    //fix to enable remote printing
                    writer.WriteAttributeString("macAddress", macAddress);

                    writer.WriteAttributeString("type", "Request");
                    writer.WriteAttributeString("encryption", "plain");
                    {
                        writer.WriteStartElement("IDENTIFICATION");
                        // As in IdentifyUser, type is echoed as passed, and a null type throws,
                        // giving the empty string.
                        writer.WriteAttributeString("type", type);
                        // Unlike IdentifyUser, CardNumber is not handled here, so that type sends
                        // an empty IDENTIFICATION element.
                        if (type.Equals("UserNamePassword", StringComparison.InvariantCultureIgnoreCase))
                        {
                            writer.WriteStartElement("USERNAME");
                            writer.WriteValue(userName);
                            writer.WriteEndElement();
                            writer.WriteStartElement("PASSWORD");
                            writer.WriteValue(password);
                            writer.WriteEndElement();
                        }
                        else if (type.Equals("PIN", StringComparison.InvariantCultureIgnoreCase))
                        {
                            // The PIN goes in DATA; the AutoLearnCard page passes null user name
                            // and password in this case, and they are not written.
                            writer.WriteStartElement("DATA");
                            writer.WriteValue(data);
                            writer.WriteEndElement();
                        }
                        // IDENTIFICATION is closed here whether or not a branch wrote children.
                        writer.WriteEndElement();
                    }
                    writer.WriteEndElement();
                }
                writer.WriteEndDocument();
                writer.Flush();
                returnVal = sb.ToString();
            }
            catch (Exception ex)
            {
                returnVal = "";
            }

            return returnVal;
        }
    } // End of class
} // End of namespace
