/*
 * Implements an ASMX web service that print devices call with XML messages, each rooted in a
 * MOMEAI element whose message and deviceid attributes say what is wanted. PrintReleaseFunction
 * reads the raw request body, picks a handler by message name and returns that handler's
 * XmlDocument. Each handler parses the same text again, identifies users through the domain or the
 * Users table, reads device settings from SQL Server and writes its reply with an XmlWriter. Card
 * swipes from network readers arrive through ExternalCardReaderEvent, which keeps the card
 * currently held by each reader in CardReaders and POSTs UserIdentified or ForceLogout requests to
 * a device URL. Job listing and release go through PrintAPI, with release running on
 * BackgroundWorker threads. Most failures are caught and logged, giving an empty document, an
 * empty string or a default value.
 */
namespace PrintReleaseWebService
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Configuration;
    using System.Data;
    using System.Data.SqlClient;
    using System.DirectoryServices;
    using System.DirectoryServices.AccountManagement;
    using System.Globalization;
    using System.IO;
    using System.Net;
    using System.Text;
    using System.Threading;
    using System.Web;
    using System.Web.Services;
    using System.Xml;
    using SupportFunctions;

    /// <summary>
    /// Only HelloWorld and PrintReleaseFunction carry WebMethod, so they are the only operations
    /// exposed at the service endpoint; the other public methods can be reached only from code.
    /// ASP.NET creates a new instance of this class for each web method call, so instance fields
    /// start fresh on every request.
    /// </summary>
    [WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
    [WebService(Namespace = "http://www.printvendor.example/PrintReleaseLite", Name = "Print Release Lite")]
    public class PrintRelease : System.Web.Services.WebService
    {
        /// <summary>
        /// Dictionary of the supported http header information for the clients with the key of deviceID.
        /// </summary>
        private Dictionary<string, string> devices = new Dictionary<string, string>();

        /// <summary>
        /// Returns an empty string and touches no state, so a call only shows that the service
        /// answers.
        /// </summary>
        [WebMethod]
        public string HelloWorld()
        {
            return string.Empty;
        }

        /// <summary>
        /// The primary function which will accept all messages from the clients and determine and return the correct XML document based on the message type.
        /// </summary>
        /// <returns>The XmlDocument to be returned to the client.</returns>
        [WebMethod]
        public XmlDocument PrintReleaseFunction()
        {
            // One try covers reading the body, dispatching and loading the result, so any
            // exception that escapes a handler gives the caller an empty XmlDocument instead of a
            // SOAP fault.
            try
            {
                // read the input stream from the client
                var encode = Encoding.GetEncoding("UTF-8");
                // The body is read whole as UTF-8, whatever charset the request declares, and kept
                // as a string so each handler below can parse it again from the start with its own
                // reader.
                var reader = new StreamReader(this.Context.Request.InputStream, encode);
                var input = reader.ReadToEnd();

                // store header data
                var message = string.Empty;
                var deviceId = string.Empty;
                var result = string.Empty;
                // Nodes are visited in document order. On the MOMEAI element the message and
                // deviceid attributes are captured, and from then on the first node seen with a
                // recognised message returns from the method, so at most one handler runs per
                // request.
                using (var reader1 = new XmlTextReader(new StringReader(input)))
                {
                    // A null resolver stops the reader from fetching any external DTD or entity
                    // that the posted XML refers to; every parser in this class sets it the same
                    // way.
                    reader1.XmlResolver = null;
                    while (reader1.Read())
                    {
                        // The element name is compared case-insensitively, so MOMEAI and momeai
                        // both match; the attribute indexer yields null when an attribute is
                        // missing.
                        if (reader1.Name.Equals("momeai", StringComparison.InvariantCultureIgnoreCase))
                        {
                            // get message type
                            message = reader1["message"];
                            deviceId = reader1["deviceid"];
                        }

                        // do we have a message type, if so process it
                        if (message != null)
                        {
                            // check for GetJobList
                            if (message.Equals("GetJobList", StringComparison.InvariantCultureIgnoreCase))
                            {
                                // Each handler is given the full request text, not this reader,
                                // and parses it on its own.
                                return this.GetJobList(input);
                            }

                            // check for IdentifyUser
                            if (message.Equals("IdentifyUser", StringComparison.InvariantCultureIgnoreCase))
                            {
                                return this.IdentifyUser(input);
                            }

                            // check for IdentifyUserWithAutoLearn
                            if (message.Equals("AutoLearnCardWithCredentials", StringComparison.InvariantCultureIgnoreCase))
                            {
                                return this.IdentifyUserWithAutoLearnCard(input);
                            }

                            // check for ReleaseJobList
                            if (message.Equals("ReleaseJobList", StringComparison.InvariantCultureIgnoreCase))
                            {
                                // PrintJob only starts the release on a background worker and
                                // returns, so the ReleaseJobListResult acknowledgment below is
                                // built without waiting for any job to print.
                                result = this.PrintJob(input).ToString();
                                
                                return this.ReleaseJobListResult(input);
                            }

                            // check for DeviceCapabilities
                            if (message.Equals("DeviceCapabilities", StringComparison.InvariantCultureIgnoreCase))
                            {
                                // DeviceCapabilities is answered by CheckConnection, which looks
                                // the device up by the MAC address carried in the message.
                                return this.CheckConnection(input);
                            }

                            // check for CheckForCard
                            if (message.Equals("CheckForCard", StringComparison.InvariantCultureIgnoreCase))
                            {
                                // check for a card being swiped for this device
                                var SN = this.CheckForSmartCardEvent(deviceId);
                                // The serial held by the reader bound to this device is run
                                // through performLogin as a card login. Its returned user name is
                                // not kept; the call's lasting effect is that a serial matching no
                                // user is saved as the device's LastCardNumber for later
                                // auto-learn.
                                this.performLogin("CardNumber", null, null, SN, deviceId);
                                return this.CheckConnection(input);
                            }

                            // check for AttemptLoginWith
                            if (message.Equals("AttemptLoginWith", StringComparison.InvariantCultureIgnoreCase))
                            {
                                // AttemptLoginWith only checks that the named user exists in the
                                // Users table.
                                return this.AttemptLoginWith(input);
                            }

                            // check for Logout
                            if (message.Equals("Logout", StringComparison.InvariantCultureIgnoreCase))
                            {
                                // Logout also records the session counters and clears the device's
                                // reader slot and its saved last card number.
                                return this.LogoutResult(input);
                            }

                            // check for GetLanguageStrings
                            if (message.Equals("GetLanguageStrings", StringComparison.InvariantCultureIgnoreCase))
                            {
                                // GetLanguageStrings answers with text from Lang.XML in the
                                // requested language.
                                return this.SendLanguageStrings(input);
                            }
                        }
                    }
                }

                // return final string
                var doc = new XmlDocument();
                // This point is reached only when no recognised message was found. result is then
                // still empty, so LoadXml throws and the catch returns an empty document.
                doc.LoadXml(result);
                return doc;
            }
            catch (Exception)
            {
                // on error return an empty document
                return new XmlDocument();
            }
        }

        #region Push Printing

        /// <summary>
        /// Handles a swipe reported by a network card reader identified by its MAC address. It maps
        /// the reader to a licensed device and the card serial to a user, then uses
        /// CardReaders.CurrentCardSerialNumber as the reader's session slot: an empty slot logs the
        /// user in, the same card again logs them out, and a different card first forces the
        /// previous holder out and then logs the new one in. Device messages are POSTed to a URL
        /// derived from the device's EmbeddedPlatform value.
        /// </summary>
        public void ExternalCardReaderEvent(string ipAddress, string MacAddress, string cardSN)
        {
            string clientURL = "";
            string xmlDoc = "";

            string inputQueue = "";
            string current_cardSN = "";
            int readerID = 0;
            int deviceID = 0;
            int embeddedType = 0;
            bool releaseAll = false;
            string deviceMAC = "";

            string clientIPAddress = "";
            string serverIPAddress = "";

            // One connection serves every command in this method; it is opened once below and
            // closed in the finally block.
            string conn0 = ConfigurationManager.ConnectionStrings["PrintReleaseConnectionString"].ToString();
            SqlConnection myConnection0 = new SqlConnection(conn0);
            try
            {
                // check what reader is attached to the device
                string querystr0 = "SELECT  CardReaderID, CurrentCardSerialNumber " +
                                    "FROM CardReaders WHERE MacAddress = @MacAddress";
                // Finds the reader by MAC address together with the card serial it currently
                // holds, which serves as that reader's session slot.
                SqlCommand myCommand0 = new SqlCommand(querystr0, myConnection0);
                myCommand0.Parameters.Add("@MacAddress", SqlDbType.NVarChar).Value = MacAddress;
               
                // use device info to find client ip
                string querystr1 = "SELECT   DeviceID, IPAddress, MacAddress, ReleaseALL, InputQueues.InputQueue, Licensed, CardReaderID, ServerIPAddress, EmbeddedPlatform " +
                                  " FROM Devices LEFT OUTER JOIN  InputQueues ON Devices.InputQueueID = InputQueues.InputQueueID " +
                                  " WHERE (Devices.Licensed = 1) AND (Devices.CardReaderID = @CardReaderID)";
                // Only licensed devices bound to this reader are considered. The LEFT OUTER JOIN
                // keeps a device that has no input queue, and InputQueue then reads back as an
                // empty string.
                SqlCommand myCommand1 = new SqlCommand(querystr1, myConnection0);
                myCommand1.Parameters.Add("@CardReaderID", SqlDbType.Int);
                
                // find user details
                string querystr3 = "SELECT UserName, UserID FROM Users WHERE CardSerialNumber= @CardSerialNumber";
                // Looks up the owner of the swiped card; later branches swap this parameter to
                // look up the previous card holder with the same command.
                SqlCommand myCommand3 = new SqlCommand(querystr3, myConnection0);
                myCommand3.Parameters.Add("@CardSerialNumber", SqlDbType.NVarChar).Value = cardSN;

                // save current card
                string querystr4 = "UPDATE CardReaders SET IPAddress = @IPaddress, CurrentCardSerialNumber=@CurrentCardSerialNumber " +
                                   " WHERE CardReaderID = @CardReaderID";
                // This update is reused for every slot change. IPAddress is fixed to the address
                // that reported the swipe, while the serial and reader ID are set before each
                // ExecuteNonQuery.
                SqlCommand myCommand4 = new SqlCommand(querystr4, myConnection0);
                myCommand4.Parameters.Add("@IPAddress", SqlDbType.NVarChar).Value = ipAddress;
                myCommand4.Parameters.Add("@CurrentCardSerialNumber", SqlDbType.NVarChar);
                myCommand4.Parameters.Add("@CardReaderID", SqlDbType.Int);

                        
                // All commands share this connection, and without multiple active result sets it
                // allows only one open data reader at a time, so every reader below is closed
                // before the next command runs.
                myConnection0.Open();
                SqlDataReader myReader3;


                myReader3 = myCommand0.ExecuteReader();
                // Only the first matching row is used; with no row readerID stays 0, which the
                // check below treats as an unknown reader.
                if (myReader3.Read())
                {
                    // Values are read through ToString and parsed. A NULL CurrentCardSerialNumber
                    // reads as an empty string, which means an empty slot.
                    readerID = int.Parse(myReader3["CardReaderID"].ToString());
                    current_cardSN = myReader3["CurrentCardSerialNumber"].ToString();
                }
                myReader3.Close();

                if (readerID != 0)
                {
                    myCommand1.Parameters["@CardReaderID"].Value = readerID;
                    // Only the first licensed device bound to this reader is used when several
                    // match.
                    myReader3 = myCommand1.ExecuteReader();
                    if (myReader3.Read())
                    {
                        deviceID = int.Parse(myReader3["DeviceID"].ToString());
                        inputQueue = myReader3["InputQueue"].ToString();
                        // bit columns print as True or False, which bool.Parse accepts. A NULL
                        // ReleaseAll or EmbeddedPlatform gives an empty string that fails to
                        // parse, and the outer catch logs it.
                        releaseAll = bool.Parse(myReader3["ReleaseAll"].ToString());
                        clientIPAddress = myReader3["IPaddress"].ToString();
                        serverIPAddress = myReader3["ServerIPAddress"].ToString();
                        embeddedType = int.Parse(myReader3["EmbeddedPlatform"].ToString());
                        deviceMAC = myReader3["MacAddress"].ToString();

                    }
                    myReader3.Close();

                    // deviceID stays 0 when the reader is bound to no licensed device, and only a
                    // warning is logged.
                    if (deviceID != 0)
                    {
                        // Derives the device endpoint from EmbeddedPlatform: some values use the
                        // device's own IP address and others the server IP stored with it, each
                        // with a fixed port and path. A value not listed here, including 0, leaves
                        // clientURL empty, so sendMessage cannot create the request and only logs
                        // the failure.
                        switch (embeddedType)
                        {
                            case 1:
                                clientURL = "http://" + clientIPAddress + ":2506";
                                break;
                            case 2:
                                clientURL = "http://" + serverIPAddress + ":2506/Client.aspx";
                                break;
                            case 3:
                                clientURL = "http://" + clientIPAddress + "/printrelease/client.xoa";
                                break;
                            case 5:
                                clientURL = "http://" + serverIPAddress + ":2516/HPService/Receiver.aspx";
                                break;
                            case 4:
                                clientURL = "http://" + serverIPAddress + ":2536/Client.asmx/Receiver";
                                break;
                            case 6:
                                clientURL = "http://" + serverIPAddress + ":2526/Client.aspx";
                                break;
                            case 7:
                                clientURL = "http://" + serverIPAddress + ":2556";
                                break;
                        }
                        // Looks up the owner of the swiped card; the three branches below compare
                        // this card with the one currently held in the slot.
                        myReader3 = myCommand3.ExecuteReader();
                        if (myReader3.Read())
                        {
                            string userName = myReader3["UserName"].ToString();
                            int userID = int.Parse(myReader3["UserID"].ToString());
                            // The reader is closed before any other command runs on the shared
                            // connection.
                            myReader3.Close();

                            // Empty slot: the swipe starts a new session for this user.
                            if (string.IsNullOrEmpty(current_cardSN))
                            {
                                // With ReleaseAll set and EmbeddedPlatform 0, all of the user's
                                // jobs are released straight to the device IP on a worker thread;
                                // in this branch the slot is left unchanged and xmlDoc stays
                                // empty.
                                if (releaseAll && embeddedType == 0)
                                {
                                    BackgroundWorker worker = new BackgroundWorker();
                                    worker.DoWork += new DoWorkEventHandler(PrintAllJobs);
                                    // The array order must match what PrintAllJobs unpacks: input
                                    // queue, printer, user name, action.
                                    worker.RunWorkerAsync(new object[] { inputQueue, clientIPAddress, userName, "PrintAndDelete" });
                                }
                                else
                                {
                                    // Otherwise the device is told who logged in and the card is
                                    // written into the slot, so the next swipe of the same card is
                                    // read as a logout.
                                    xmlDoc = createUserIdentifiedXML(deviceID.ToString(), deviceMAC, userName);

                                    myCommand4.Parameters["@CurrentCardSerialNumber"].Value = cardSN;
                                    myCommand4.Parameters["@CardReaderID"].Value = readerID;
                                    myCommand4.ExecuteNonQuery();
                                }
                            }
                            else if (current_cardSN.Equals(cardSN, System.StringComparison.InvariantCultureIgnoreCase))
                            {
                                // Same card swiped again, matched case-insensitively: the slot is
                                // cleared and a ForceLogout for this user is prepared, so a second
                                // swipe ends the session.
                                myCommand4.Parameters["@CurrentCardSerialNumber"].Value = "";
                                myCommand4.Parameters["@CardReaderID"].Value = readerID;
                                myCommand4.ExecuteNonQuery();

                                xmlDoc = createForceLogoutXML(deviceID.ToString(), deviceMAC, userName);
                            }
                            else
                            {
                                // A different card holds the slot. The card parameter is swapped
                                // for the stored serial so the same query finds the previous
                                // holder, whose name stays empty when no user owns that serial.
                                myCommand3.Parameters.RemoveAt("@CardSerialNumber");
                                myCommand3.Parameters.Add("@CardSerialNumber", SqlDbType.NVarChar).Value = current_cardSN;
                                myReader3 = myCommand3.ExecuteReader();
                                string currentUserName = "";
                                if (myReader3.Read())
                                {
                                    currentUserName = myReader3["UserName"].ToString();
                                }
                                myReader3.Close();

                                // The slot is cleared before the previous holder is logged out; if
                                // a later step throws, it stays empty.
                                myCommand4.Parameters["@CurrentCardSerialNumber"].Value = "";
                                myCommand4.Parameters["@CardReaderID"].Value = readerID;
                                myCommand4.ExecuteNonQuery();

                                xmlDoc = createForceLogoutXML(deviceID.ToString(), deviceMAC, currentUserName);
                                this.sendMessage(xmlDoc, clientURL);
                                // The previous holder's ForceLogout has already been POSTed; the
                                // thread now blocks for 3000 ms, which puts that gap between it
                                // and the UserIdentified POST sent at the end of the method.
                                Thread.Sleep(3000);

                                // From here the new card is handled exactly as in the empty-slot
                                // branch above.
                                if (releaseAll && embeddedType == 0)
                                {
                                    BackgroundWorker worker = new BackgroundWorker();
                                    worker.DoWork += new DoWorkEventHandler(PrintAllJobs);
                                    worker.RunWorkerAsync(new object[] { inputQueue, clientIPAddress, userName, "PrintAndDelete" });
                                }
                                else
                                {
                                    xmlDoc = createUserIdentifiedXML(deviceID.ToString(), deviceMAC, userName);

                                    myCommand4.Parameters["@CurrentCardSerialNumber"].Value = cardSN;
                                    myCommand4.Parameters["@CardReaderID"].Value = readerID;
                                    myCommand4.ExecuteNonQuery();
                                }
                        

                            }
                            
                        }
                        else
                        {
                            // No user owns this card; the reader is closed before the same
                            // connection is used again.
                            myReader3.Close();

                            // send logout to current user (if any).

                            if (!string.IsNullOrEmpty(current_cardSN))
                            {
                                myCommand3.Parameters.RemoveAt("@CardSerialNumber");
                                myCommand3.Parameters.Add("@CardSerialNumber", SqlDbType.NVarChar).Value = current_cardSN;
                                myReader3 = myCommand3.ExecuteReader();
                                string currentUserName = "";
                                if (myReader3.Read())
                                {
                                    currentUserName = myReader3["UserName"].ToString();
                                }
                                myReader3.Close();

                                xmlDoc = createForceLogoutXML(deviceID.ToString(), deviceMAC, currentUserName);
                                this.sendMessage(xmlDoc, clientURL);
                                Thread.Sleep(3000);
                            }
                        

                            // Tell device the card was not recognised.
                            myCommand4.Parameters["@CurrentCardSerialNumber"].Value = cardSN;
                            // The unrecognised serial is still written into the slot, so a later
                            // swipe of a known card first sends a ForceLogout, without a USER
                            // element since no one owns this serial.
                            myCommand4.Parameters["@CardReaderID"].Value = readerID;
                            myCommand4.ExecuteNonQuery();
                            // An empty user name makes createUserIdentifiedXML emit a RESULT of
                            // type fail with the text Card Unknown.
                            xmlDoc = createUserIdentifiedXML(deviceID.ToString(), deviceMAC, "");
                        }

                        // One POST covers every outcome of the user lookup: UserIdentified,
                        // ForceLogout or the unknown-card result.
                        this.sendMessage(xmlDoc, clientURL);
                    }
                    else
                    {
                        // card reader is no longer assigned
                        Utils.WarningLog("Card request received from a reader unassigned to a device. IP Address " + ipAddress + " MAC Address " + MacAddress);
                    }
                }
                else
                {
                    Utils.WarningLog("Card request received from an unknown reader. IP Address " + ipAddress + " MAC Address " + MacAddress);
                }




            }
            catch (Exception e1)
            {
                // Failures are only logged; the reader gets no reply, and the finally block still
                // closes the shared connection.
                Utils.ErrorLog("ExternalCardReader Event : " + e1.Message);
            }
            finally
            {
                myConnection0.Close();
            }
        }

        /// <summary>
        /// Builds the UserIdentified request pushed to a device. A non-empty user name yields a
        /// USER element with the full name from Users, an EMAIL from the directory when one is
        /// found and a fixed FORCECCSELECTION of No; an empty name yields a RESULT of type fail
        /// reading Card Unknown. Any exception gives an empty string.
        /// </summary>
        private string createUserIdentifiedXML(string deviceID, string macAddress, string userName)
        {
            try
            {
                StringBuilder builder = new StringBuilder();
                // An XmlWriter over a StringBuilder writes a declaration naming utf-16, whatever
                // encoding the text is later sent in.
                XmlWriter writer = XmlWriter.Create(builder);

                writer.WriteStartDocument();
                writer.WriteStartElement("MOMEAI");
                writer.WriteAttributeString("message", "UserIdentified");
                writer.WriteAttributeString("type", "Request");
                writer.WriteAttributeString("deviceid", deviceID);
                writer.WriteAttributeString("macAddress", macAddress);

                // A non-empty name means the card was matched; the empty case is the unknown card
                // handled in the else branch.
                if (!string.IsNullOrEmpty(userName))
                {
                    string fullName = "";

                    // If Users has no row for the name, the dictionary is empty and TryGetValue
                    // leaves fullName null.
                    this.getUserDetails(userName).TryGetValue("FullName", out fullName);
                    writer.WriteStartElement("USER");
                    writer.WriteAttributeString("id", userName);
                    writer.WriteStartElement("NAME");
                    writer.WriteValue(fullName);
                    writer.WriteEndElement();
                    // getEmailAddress returns an empty string when the directory has no match, and
                    // EMAIL is then left out.
                    string emailAddress = getEmailAddress(userName);
                    if (!string.IsNullOrEmpty(emailAddress))
                    {
                        writer.WriteStartElement("EMAIL");
                        writer.WriteValue(emailAddress);
                        writer.WriteEndElement();
                    }

                    // force coolection code selection - only since version 1.3.1
                    writer.WriteStartElement("FORCECCSELECTION");
                    writer.WriteValue("No");
                    writer.WriteEndElement();

                    writer.WriteEndElement();
                }
                else
                {
                    writer.WriteStartElement("RESULT");
                    writer.WriteAttributeString("type", "fail");
                    writer.WriteValue("Card Unknown");
                    writer.WriteEndElement();
                }

                writer.WriteEndElement();
                writer.WriteEndDocument();

                // The writer buffers its output, so Flush must run before the builder is read or
                // the text may be cut short.
                writer.Flush();

                return builder.ToString();
            }
            catch (Exception)
            {
                // Any failure yields an empty string, which the caller still passes on to
                // sendMessage.
                return "";
            }



        }

        /// <summary>
        /// Builds the ForceLogout request that tells a device to end a session. It returns an empty
        /// string on failure.
        /// </summary>
        public string createForceLogoutXML(string deviceID, string macAddress, string userName)
        {
            try
            {
                StringBuilder builder = new StringBuilder();
                XmlWriter writer = XmlWriter.Create(builder);

                writer.WriteStartDocument();
                writer.WriteStartElement("MOMEAI");
                // Unlike UserIdentified, this message carries encryption Plain.
                writer.WriteAttributeString("encryption", "Plain");
                writer.WriteAttributeString("message", "ForceLogout");
                writer.WriteAttributeString("type", "Request");
                writer.WriteAttributeString("deviceid", deviceID);
                writer.WriteAttributeString("macAddress", macAddress);

                // With no known name, the request has no USER element and identifies only the
                // device.
                if (!string.IsNullOrEmpty(userName))
                {
                    writer.WriteStartElement("USER");
                    writer.WriteAttributeString("id", userName);
                    writer.WriteEndElement();
                }

                writer.WriteEndElement();
                writer.WriteEndDocument();

                writer.Flush();

                return builder.ToString();
            }
            catch (Exception)
            {
                return "";
            }
        }


        /// <summary>
        /// POSTs an XML string to a device URL and ignores the reply body. It returns an empty
        /// string in every case; failures, including an empty or malformed URL and non-success HTTP
        /// statuses, are logged rather than thrown.
        /// </summary>
        public string sendMessage(string input, string clientURL)
        {

            string result = "";
            try
            {
                // turn the input string to a byte array
                var byteArray = System.Text.Encoding.UTF8.GetBytes(input);

                // create a web request to clientURL
                HttpWebRequest req = WebRequest.Create(clientURL) as HttpWebRequest;
                req.Method = "POST";
                req.ContentType = "text/xml";
                // ContentLength is the UTF-8 byte count, not the character count, so text with
                // non-ASCII characters such as accented names is sent in full.
                req.ContentLength = byteArray.Length;
                var stm = req.GetRequestStream();
                stm.Write(byteArray, 0, byteArray.Length);
                stm.Close();
                // GetResponse blocks until the device answers; closing the response at once frees
                // the connection.
                req.GetResponse().Close();
            }
            catch (Exception ex)
            {
                Utils.ErrorLog("sendMessage to " + clientURL + " : " + ex.Message);
            }

            return result;
        }

        #endregion

        #region Normal Printing Methods

        /// <summary>
        /// Process a GetJobList message.
        /// </summary>
        /// <param name="input">The input XML document.</param>
        /// <returns>The document to send back.</returns>
        private XmlDocument GetJobList(string input)
        {
            // Builds one page of held jobs for a user from the device's input queue. A user entry
            // flagged as a group is expanded into its directory members, and the jobs of all
            // members are listed together.
            try
            {
                // create a string builder to return the result
                var builder = new StringBuilder();
                // The response is written only when the message is GetJobList; otherwise the
                // builder stays empty, LoadXml throws and the catch returns an empty document.
                var writer = XmlWriter.Create(builder);

                // store header data
                var message = string.Empty;
                var deviceId = string.Empty;
                var macAddress = String.Empty;
                using (var reader1 = new XmlTextReader(new StringReader(input)))
                {
                    reader1.XmlResolver = null;
                    while (reader1.Read())
                    {
                        // get message info
                        if (reader1.Name.Equals("momeai", StringComparison.InvariantCultureIgnoreCase))
                        {
                            message = reader1["message"];
                            deviceId = reader1["deviceid"];
                            macAddress = reader1["macAddress"];
                        }

                        // check for GetJobList
                        if (message != null && message.Equals("GetJobList", StringComparison.InvariantCultureIgnoreCase))
                        {
                            // get the username
                            var userName = string.Empty;
                            // Both default to 0 when the request omits them; with maxElements 0
                            // every page is empty while totalElements still shows the full count.
                            var beginPage = 0;
                            var maxElements = 0;
                            // The inner loop reads to the end of the request, so the outer loop
                            // ends after this pass and the response is written once.
                            while (reader1.Read())
                            {
                                if (reader1.Name.Equals("User", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    // When several User elements occur, the last one read sets the
                                    // name.
                                    userName = reader1["id"];
                                }

                                if (reader1.Name.Equals("BeginPage", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    int.Parse(reader1["pageSize"].ToString());
                                    // ReadString returns the element's text, here the zero-based
                                    // page number.
                                    beginPage = int.Parse(reader1.ReadString());
                                }

                                if (reader1.Name.Equals("MaxElements", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    // Page size, in jobs.
                                    maxElements = int.Parse(reader1.ReadString());
                                }
                            }

                            // get the input queue on the server for this device
                            var queue = getInputQueue(deviceId);
                            // queue is the device's input queue name from the database; jobs are
                            // read from it through PrintAPI.
                            var pageJobs = new ArrayList();
                            var print1 = new PrintAPI();
                            // The Users table can flag a name as a group; for a group, every
                            // member's jobs are listed.
                            bool grp = this.isGroup(userName);

                            if (grp)
                            {
                                List<string> userNamesInGroup = this.getUsersInGroup(userName);
                                ArrayList total = new ArrayList();

                                if (userNamesInGroup.Count > 0)
                                {
                                    foreach (string name in userNamesInGroup)
                                    {
                                        // GetJobs is called once per member on one PrintAPI
                                        // instance, and jobInfoList is read only after every call
                                        // has run.
                                        print1.GetJobs(queue, name);
                                    }

                                    total = print1.jobInfoList;

                                    // Paging uses the offset beginPage * maxElements. With 35
                                    // jobs, beginPage 2 and maxElements 10 the offset is 20 and 15
                                    // remain, so jobs 20 to 29 are sent; with 25 jobs only 5
                                    // remain and all 5 are sent. An offset past the end makes
                                    // GetRange throw, and the caller gets an empty document.
                                    if (total.Count - (beginPage * maxElements) > maxElements)
                                    {
                                        pageJobs = total.GetRange(beginPage * maxElements, maxElements);
                                    }
                                    else
                                    {
                                        pageJobs = total.GetRange(beginPage * maxElements, total.Count - (beginPage * maxElements));
                                    }
                                }

                                writer.WriteStartDocument();
                                writer.WriteStartElement("MOMEAI");
                                writer.WriteAttributeString("message",
                                                            "GetJobListResult");
                                writer.WriteAttributeString("type",
                                                            "Response");
                                writer.WriteAttributeString("deviceid",
                                                            deviceId);
                                // A request without macAddress gets the one stored for the device.
                                if (string.IsNullOrEmpty(macAddress))
                                {
                                    macAddress = this.getMACAddress(deviceId);
                                }

                                writer.WriteAttributeString("macAddress",
                                                            macAddress);

                                // numElements is the size of this page and totalElements the full
                                // count before paging.
                                writer.WriteStartElement("PRINTJOBS");
                                writer.WriteAttributeString("numElements",
                                                            pageJobs.Count.ToString());
                                writer.WriteAttributeString("totalElements",
                                                            total.Count.ToString());
                                // In the group case every job on the page is written, whichever
                                // member owns it.
                                foreach (PrintAPI.JOB_INFO_2 job in pageJobs)
                                {
                                    writer.WriteStartElement("PRINTJOB");
                                    writer.WriteAttributeString(
                                        "id",
                                        job.JobId.ToString());
                                    writer.WriteStartElement("USER");
                                    writer.WriteValue(job.pUserName);
                                    writer.WriteEndElement();
                                    writer.WriteStartElement("NAME");
                                    writer.WriteValue(job.pDocument);
                                    writer.WriteEndElement();
                                    // FORMAT is always written empty.
                                    writer.WriteStartElement("FORMAT");
                                    writer.WriteEndElement();
                                    writer.WriteStartElement("PAGES");
                                    writer.WriteValue(job.TotalPages);
                                    writer.WriteEndElement();
                                    // The submission time components are turned into strings and
                                    // rebuilt into a DateTime by formattedDate.
                                    string h = job.Submitted.wHour.ToString();
                                    string mi = job.Submitted.wMinute.ToString();
                                    string s = job.Submitted.wSecond.ToString();
                                    string d = job.Submitted.wDay.ToString();
                                    string mo = job.Submitted.wMonth.ToString();
                                    string y = job.Submitted.wYear.ToString();

                                    DateTime formattedDateTime = formattedDate(h, mi, s, d, mo, y);
                                    writer.WriteStartElement("SUBMITTED");

                                    // en-GB with the G pattern puts the day before the month and
                                    // uses 24-hour time with seconds.
                                    writer.WriteValue(
                                        formattedDateTime.ToString("G", new CultureInfo("en-GB", true)));
                                    writer.WriteEndElement();
                                    writer.WriteEndElement();
                                }

                                writer.WriteEndElement();
                                writer.WriteEndElement();
                                writer.WriteEndDocument();
                            }
                            else
                            {
                                // get the jobs
                                print1.GetJobs(queue, userName);

                                // Same paging rule as in the group branch, applied to the single
                                // user's list.
                                if (print1.jobInfoList.Count - (beginPage * maxElements) > maxElements)
                                {
                                    pageJobs = print1.jobInfoList.GetRange(beginPage * maxElements, maxElements);
                                }
                                else
                                {
                                    pageJobs =
                                        print1.jobInfoList.GetRange(beginPage * maxElements,
                                                                    print1.jobInfoList.Count - (beginPage * maxElements));
                                }

                                writer.WriteStartDocument();
                                writer.WriteStartElement("MOMEAI");
                                writer.WriteAttributeString("message",
                                                            "GetJobListResult");
                                writer.WriteAttributeString("type",
                                                            "Response");
                                writer.WriteAttributeString("deviceid",
                                                            deviceId);
                                if (string.IsNullOrEmpty(macAddress))
                                {
                                    macAddress = this.getMACAddress(deviceId);
                                }

                                writer.WriteAttributeString("macAddress",
                                                            macAddress);

                                writer.WriteStartElement("PRINTJOBS");
                                writer.WriteAttributeString("numElements",
                                                            pageJobs.Count.ToString());
                                writer.WriteAttributeString("totalElements",
                                                            print1.jobInfoList.Count.ToString());
                                // Jobs owned by another user, compared case-insensitively, are
                                // skipped here.
                                foreach (PrintAPI.JOB_INFO_2 job in pageJobs)
                                {
                                    // Ignore job if owner not specified user.
                                    if (!job.pUserName.Equals(userName,
                                                              StringComparison.InvariantCultureIgnoreCase))
                                    {
                                        continue;
                                    }

                                    writer.WriteStartElement("PRINTJOB");
                                    writer.WriteAttributeString(
                                        "id",
                                        job.JobId.ToString());
                                    writer.WriteStartElement("USER");
                                    writer.WriteValue(job.pUserName);
                                    writer.WriteEndElement();
                                    writer.WriteStartElement("NAME");
                                    writer.WriteValue(job.pDocument);
                                    writer.WriteEndElement();
                                    writer.WriteStartElement("FORMAT");
                                    writer.WriteEndElement();
                                    writer.WriteStartElement("PAGES");
                                    writer.WriteValue(job.TotalPages);
                                    writer.WriteEndElement();
                                    string h = job.Submitted.wHour.ToString();
                                    string mi = job.Submitted.wMinute.ToString();
                                    string s = job.Submitted.wSecond.ToString();
                                    string d = job.Submitted.wDay.ToString();
                                    string mo = job.Submitted.wMonth.ToString();
                                    string y = job.Submitted.wYear.ToString();

                                    DateTime formattedDateTime = formattedDate(h, mi, s, d, mo, y);
                                    writer.WriteStartElement("SUBMITTED");

                                    writer.WriteValue(
                                        formattedDateTime.ToString("G", new CultureInfo("en-GB", true)));
                                    writer.WriteEndElement();
                                    writer.WriteEndElement();
                                }

                                writer.WriteEndElement();
                                writer.WriteEndElement();
                                writer.WriteEndDocument();
                            }

                            // Flush runs once after either branch so the builder holds the
                            // finished document.
                            writer.Flush();
                        }
                    }
                }

                // return final string
                var doc = new XmlDocument();
                doc.LoadXml(builder.ToString());
                return doc;
            }
            catch (Exception)
            {
                // on error return an empty document
                return new XmlDocument();
            }
        }

        /// <summary>
        /// Starts WebServicePrintJobs on a BackgroundWorker with the raw request text and returns 1
        /// at once. The catch covers only starting the worker; how the jobs fare is never reported
        /// back to the caller.
        /// </summary>
        public int PrintJob(string param)
        {
            try
            {
                BackgroundWorker worker = new BackgroundWorker();
                worker.DoWork += new DoWorkEventHandler(WebServicePrintJobs);
                worker.RunWorkerAsync(new object[] { param });

               
            }
            catch (Exception e1)
            {
                Utils.ErrorLog("PrintJob : " + e1.Message);
            }

            return 1;
        }


        /// <summary>
        /// Process a IdentifyUser message.
        /// </summary>
        /// <param name="input">The input XML document.</param>
        /// <returns>The document to send back.</returns>
        public XmlDocument IdentifyUser(string input)
        {
            // Parses the identification block, resolves a user through performLogin and builds
            // UserIdentificationResult; a match also records the user's card on the reader bound
            // to the device.
            try
            {
                // create a string builder to return the result
                var builder = new StringBuilder();
                var writer = XmlWriter.Create(builder);

                // store header data
                var message = string.Empty;
                var deviceId = string.Empty;
                var macAddress = String.Empty;
                Dictionary<string, string> userDetails = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);
                using (var reader = new XmlTextReader(new StringReader(input)))
                {
                    reader.XmlResolver = null;
                    while (reader.Read())
                    {

                        // get message info
                        if (reader.Name.Equals("momeai", StringComparison.InvariantCultureIgnoreCase))
                        {
                            message = reader["message"];
                            deviceId = reader["deviceid"];
                            macAddress = reader["macAddress"];
                        }

                        // check for IdentifyUser
                        if (message != null && message.Equals("IdentifyUser", StringComparison.InvariantCultureIgnoreCase))
                        {

                            // get the login type
                            var loginType = string.Empty;
                            var username = string.Empty;
                            var password = string.Empty;
                            var data = string.Empty;

                            // Reads forward from MOMEAI looking for identification elements; the
                            // type attribute decides which child elements are read next.
                            while (reader.Read())
                            {
                                if (reader.Name.Equals("identification", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    // type is read only when present, so an identification element
                                    // without it keeps the type of an earlier one.
                                    if (reader["type"] != null)
                                    {
                                        loginType = reader["type"];
                                    }

                                    if (loginType != null)
                                    {
                                        // PIN and CardNumber both take the text of the next Data
                                        // element and stop there.
                                        if (loginType.Equals("PIN", StringComparison.InvariantCultureIgnoreCase))
                                        {
                                            // reader for data
                                            while (reader.Read())
                                            {
                                                if (reader.Name.Equals("Data", StringComparison.InvariantCultureIgnoreCase))
                                                {
                                                    data = reader.ReadString();
                                                    break;
                                                }
                                            }
                                        }

                                        // Reads until both Username and Password have non-empty
                                        // text; if either is missing, the loop runs to the end of
                                        // the request.
                                        if (loginType.Equals("UserNamePassword", StringComparison.InvariantCultureIgnoreCase))
                                        {
                                            // reader for data
                                            while (reader.Read())
                                            {
                                                if (reader.Name.Equals("Username", StringComparison.InvariantCultureIgnoreCase))
                                                {
                                                    username = reader.ReadString();
                                                }

                                                if (reader.Name.Equals("Password", StringComparison.InvariantCultureIgnoreCase))
                                                {
                                                    password = reader.ReadString();
                                                }

                                                if (!string.IsNullOrEmpty(username) && !string.IsNullOrEmpty(password))
                                                {
                                                    break;
                                                }
                                            }
                                        }

                                        if (loginType.Equals("CardNumber", StringComparison.InvariantCultureIgnoreCase))
                                        {
                                            // reader for data
                                            while (reader.Read())
                                            {
                                                if (reader.Name.Equals("Data", StringComparison.InvariantCultureIgnoreCase))
                                                {
                                                    data = reader.ReadString();
                                                    break;
                                                }
                                            }
                                        }
                                    }
                                }
                            }

                            // performLogin returns the user name, or null when nothing matches or
                            // the login type is not one it handles.
                            string identifiedUser = performLogin(loginType, username, password, data, deviceId);

                            // start response doc
                            writer.WriteStartDocument();
                            writer.WriteStartElement("MOMEAI");
                            writer.WriteAttributeString("message", "UserIdentificationResult");
                            writer.WriteAttributeString("type", "Response");
                            writer.WriteAttributeString("deviceid", deviceId);

                            if (string.IsNullOrEmpty(macAddress))
                            {
                                macAddress = this.getMACAddress(deviceId);
                            }
                            writer.WriteAttributeString("macAddress", macAddress);

                            if (!string.IsNullOrEmpty(identifiedUser))
                            {
                                string fullName = "";
                                string cardNumber = "";

                                // A database error here is logged and the reply still names the
                                // user, with an empty full name.
                                try
                                {
                                    userDetails = this.getUserDetails(identifiedUser);
                                    userDetails.TryGetValue("FullName", out fullName);
                                    userDetails.TryGetValue("CardSerialNumber", out cardNumber);

                                    // Writes the user's stored card serial into the slot of the
                                    // reader bound to this device, so a later swipe on that reader
                                    // is compared with it in ExternalCardReaderEvent.
                                    updateCardReadersTable(deviceId, cardNumber);

                                }
                                catch (Exception e1)
                                {
                                    Utils.WarningLog("Accessing DB: " + e1.Message + " : " + e1.StackTrace);
                                }

                                writer.WriteStartElement("USER");
                                writer.WriteAttributeString("id", identifiedUser);
                                writer.WriteStartElement("NAME");
                                writer.WriteValue(fullName);
                                writer.WriteEndElement();

                                // The e-mail address comes from the directory, not from the Users
                                // table.
                                string emailAddress = getEmailAddress(identifiedUser);
                                if (!string.IsNullOrEmpty(emailAddress))
                                {
                                    writer.WriteStartElement("EMAIL");
                                    writer.WriteValue(emailAddress);
                                    writer.WriteEndElement();
                                }

                                // force coolection code selection - only since version 1.3.1
                                writer.WriteStartElement("FORCECCSELECTION");
                                // FORCECCSELECTION is always No.
                                writer.WriteValue("No");
                                writer.WriteEndElement();

                                writer.WriteEndElement();
                            }
                            else
                            {
                                // A null or empty user gives a fail result and no USER element.
                                writer.WriteStartElement("RESULT");
                                writer.WriteAttributeString("type", "fail");
                                writer.WriteValue("The user is not known");
                                writer.WriteEndElement();
                            }

                            writer.WriteEndElement();
                            writer.WriteEndDocument();


                            // send data
                            writer.Flush();
                        }
                    }
                }

                // return final string
                var doc = new XmlDocument();
                doc.LoadXml(builder.ToString());
                return doc;
            }
            catch (Exception e1)
            {
                // Any failure still answers with a well-formed fail document, without deviceid or
                // macAddress since they may not have been read.
                Utils.ErrorLog("Generating IdentificationResult:" + e1.Message + " : " + e1.StackTrace);

                XmlDocument doc = new XmlDocument();

                StringBuilder builder = new StringBuilder();
                XmlWriter writer = XmlWriter.Create(builder);
                writer.WriteStartElement("MOMEAI");
                writer.WriteAttributeString("message", "UserIdentificationResult");
                writer.WriteAttributeString("type", "Response");

                writer.WriteStartElement("RESULT");
                writer.WriteAttributeString("type", "fail");
                writer.WriteValue("The user is not known");
                writer.WriteEndElement();
                writer.WriteEndElement();
                writer.WriteEndDocument();
                writer.Close();
                writer.Flush();

                doc.LoadXml(builder.ToString());
                return doc;
            }

        }


        /// <summary>
        /// Links a card to a user account. The card is the serial saved for the device by an
        /// earlier unmatched card login, or else the one held by its reader, and the user must pass
        /// a UserNamePassword check. Only when both are found is the user's CardSerialNumber
        /// overwritten and an AutoLearnResults reply with USER built; otherwise the reply is a
        /// fail.
        /// </summary>
        public XmlDocument IdentifyUserWithAutoLearnCard(string input)
        {
            try
            {
                // create a string builder to return the result
                var builder = new StringBuilder();
                var writer = XmlWriter.Create(builder);

                // store header data
                var message = string.Empty;
                var deviceId = string.Empty;
                var macAddress = String.Empty;
                Dictionary<string, string> userDetails = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);
                using (var reader = new XmlTextReader(new StringReader(input)))
                {
                    reader.XmlResolver = null;
                    while (reader.Read())
                    {

                        // get message info
                        if (reader.Name.Equals("momeai", StringComparison.InvariantCultureIgnoreCase))
                        {
                            message = reader["message"];
                            deviceId = reader["deviceid"];
                            macAddress = reader["macAddress"];
                        }

                        // check for AutoLearnCardWithCredentials
                        if (message != null && message.Equals("AutoLearnCardWithCredentials", StringComparison.InvariantCultureIgnoreCase))
                        {

                            // get the login type
                            var loginType = string.Empty;
                            var username = string.Empty;
                            var password = string.Empty;
                            var data = string.Empty;

                            while (reader.Read())
                            {
                                if (reader.Name.Equals("identification", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    if (reader["type"] != null)
                                    {
                                        loginType = reader["type"];
                                    }

                                    if (loginType != null)
                                    {

                                        // Only UserNamePassword is read here; any other type
                                        // leaves the credentials empty, so performLogin returns
                                        // null and the reply is a fail.
                                        if (loginType.Equals("UserNamePassword", StringComparison.InvariantCultureIgnoreCase))
                                        {
                                            // reader for data
                                            while (reader.Read())
                                            {
                                                if (reader.Name.Equals("Username", StringComparison.InvariantCultureIgnoreCase))
                                                {
                                                    username = reader.ReadString();
                                                }

                                                if (reader.Name.Equals("Password", StringComparison.InvariantCultureIgnoreCase))
                                                {
                                                    password = reader.ReadString();
                                                }

                                                if (!string.IsNullOrEmpty(username) && !string.IsNullOrEmpty(password))
                                                {
                                                    break;
                                                }
                                            }
                                        }



                                    }
                                }
                            }

                            // The card is fetched before logging in; a UserNamePassword login does
                            // not change LastCardNumber.
                            string cardSerialNumber = getLastCardNumber(deviceId);

                            string identifiedUser = performLogin(loginType, username, password, data, deviceId);

                            // start response doc
                            writer.WriteStartDocument();
                            writer.WriteStartElement("MOMEAI");
                            writer.WriteAttributeString("message", "AutoLearnResults");
                            writer.WriteAttributeString("type", "Response");
                            writer.WriteAttributeString("deviceid", deviceId);

                            if (string.IsNullOrEmpty(macAddress))
                            {
                                macAddress = this.getMACAddress(deviceId);
                            }
                            writer.WriteAttributeString("macAddress", macAddress);

                            // Both a validated user and a known card serial are needed.
                            if (!string.IsNullOrEmpty(identifiedUser) && !string.IsNullOrEmpty(cardSerialNumber))
                            {

                                // Overwrites any card already stored for the user, so each user
                                // keeps one card serial; the device's LastCardNumber is not
                                // cleared here.
                                updateUserCardDetails(identifiedUser, cardSerialNumber);

                                string fullName = "";

                                this.getUserDetails(identifiedUser).TryGetValue("FullName", out fullName);
                                writer.WriteStartElement("USER");
                                writer.WriteAttributeString("id", identifiedUser);
                                writer.WriteStartElement("NAME");
                                writer.WriteValue(fullName);
                                writer.WriteEndElement();

                                string emailAddress = getEmailAddress(identifiedUser);
                                if (!string.IsNullOrEmpty(emailAddress))
                                {
                                    writer.WriteStartElement("EMAIL");
                                    writer.WriteValue(emailAddress);
                                    writer.WriteEndElement();
                                }

                                // force coolection code selection - only since version 1.3.1
                                writer.WriteStartElement("FORCECCSELECTION");
                                writer.WriteValue("No");
                                writer.WriteEndElement();

                                writer.WriteEndElement();
                            }
                            else
                            {
                                writer.WriteStartElement("RESULT");
                                writer.WriteAttributeString("type", "fail");
                                writer.WriteValue("The user is not known");
                                writer.WriteEndElement();
                            }

                            writer.WriteEndElement();
                            writer.WriteEndDocument();


                            // send data
                            writer.Flush();
                        }
                    }
                }

                // return final string
                var doc = new XmlDocument();
                doc.LoadXml(builder.ToString());
                return doc;
            }
            catch (Exception e1)
            {
                // Same fail reply as in IdentifyUser's catch, under the AutoLearnResults message
                // name.
                Utils.ErrorLog("Generating AutoLearnResults:" + e1.Message + " : " + e1.StackTrace);

                XmlDocument doc = new XmlDocument();

                StringBuilder builder = new StringBuilder();
                XmlWriter writer = XmlWriter.Create(builder);
                writer.WriteStartElement("MOMEAI");
                writer.WriteAttributeString("message", "AutoLearnResults");
                writer.WriteAttributeString("type", "Response");

                writer.WriteStartElement("RESULT");
                writer.WriteAttributeString("type", "fail");
                writer.WriteValue("The user is not known");
                writer.WriteEndElement();
                writer.WriteEndElement();
                writer.WriteEndDocument();
                writer.Close();
                writer.Flush();

                doc.LoadXml(builder.ToString());
                return doc;
            }

        }


        /// <summary>
        /// Process a AttemptLoginWith message.
        /// </summary>
        /// <param name="input">The input XML document.</param>
        /// <returns>The document to send back.</returns>
        public XmlDocument AttemptLoginWith(string input)
        {
            // Reports whether the named user exists in Users; no password or card is checked.
            try
            {
                // create a string builder to return the result
                var builder = new StringBuilder();
                var writer = XmlWriter.Create(builder);

                // store header data
                var message = string.Empty;
                var deviceId = string.Empty;
                var macAddress = string.Empty;
                var userDetails = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);
                using (var reader = new XmlTextReader(new StringReader(input)))
                {
                    reader.XmlResolver = null;
                    while (reader.Read())
                    {
                        // get message info
                        if (reader.Name.Equals("momeai", StringComparison.InvariantCultureIgnoreCase))
                        {
                            message = reader["message"];
                            deviceId = reader["deviceid"];
                            macAddress = reader["macAddress"];
                        }

                        // check for AttemptLoginWith
                        if (message != null && message.Equals("AttemptLoginWith", StringComparison.InvariantCultureIgnoreCase))
                        {
                            // get the user
                            var userName = string.Empty;
                            while (reader.Read())
                            {
                                // The last USER element with an id attribute sets the name.
                                if (reader.Name.Equals("USER", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    if (reader["id"] != null)
                                    {
                                        userName = reader["id"];
                                    }
                                }
                            }

                            // check for the user name and return the results
                            bool userExists = checkUser(userName);

                            // start response doc
                            writer.WriteStartDocument();
                            writer.WriteStartElement("MOMEAI");
                            writer.WriteAttributeString("message", "LoginResultWithBudget");
                            writer.WriteAttributeString("type", "Response");
                            writer.WriteAttributeString("deviceid", deviceId);
                            // macAddress is echoed as received, without the database fallback the
                            // other handlers use.
                            writer.WriteAttributeString("macAddress", macAddress);

                            // Success carries no text; failure carries The user is not known.
                            if (userExists)
                            {
                                writer.WriteStartElement("RESULT");
                                writer.WriteAttributeString("type", "success");
                                writer.WriteEndElement();                            
                            }
                            else
                            {
                                writer.WriteStartElement("RESULT");
                                writer.WriteAttributeString("type", "fail");
                                writer.WriteValue("The user is not known");
                                writer.WriteEndElement();
                            }

                             writer.WriteEndElement();
                             writer.WriteEndDocument();

                            // send data
                            writer.Flush();
                        }
                    }
                }

                // return final string
                var doc = new XmlDocument();
                doc.LoadXml(builder.ToString());
                return doc;
            }
            catch (Exception)
            {
                // on error return an empty document
                return new XmlDocument();
            }
        }

        // Send Language Strings
        private XmlDocument SendLanguageStrings(string input)
        {
            // Returns every string in Lang.XML translated into the language named by the request's
            // LANGUAGE element.
            try
            {
                // create a string builder to return the result
                var builder = new StringBuilder();
                var writer = XmlWriter.Create(builder);

                // store header data
                var message = string.Empty;
                var deviceId = string.Empty;
                var macAddress = String.Empty;
                var lang = string.Empty;

                // Keyed by string code; Add throws on a code seen twice, which ends the call with
                // an empty document.
                var languageStrings = new Dictionary<string, string>();

                using (var reader = new XmlTextReader(new StringReader(input)))
                {
                    reader.XmlResolver = null;
                    while (reader.Read())
                    {
                        // get message info
                        if (reader.Name.Equals("momeai", StringComparison.InvariantCultureIgnoreCase))
                        {
                            message = reader["message"];
                            deviceId = reader["deviceid"];
                            macAddress = reader["macAddress"];
                        }

                        // check for GetLanguageStrings
                        if (message != null && message.Equals("GetLanguageStrings", StringComparison.InvariantCultureIgnoreCase))
                        {
                            while (reader.Read())
                            {
                                if (reader.Name.Equals("LANGUAGE", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    // When several LANGUAGE elements occur, the last one wins.
                                    lang = reader.ReadString();
                                }
                            }
                        }
                    }

                    // With no language named, nothing is written, LoadXml fails on the empty
                    // builder and an empty document is returned.
                    if (!string.IsNullOrEmpty(lang))
                    {
                        string strCode = "";
                        string strText = "";

                        // Lang.XML is read from the application's root folder on every call.
                        string file_Path = HttpRuntime.AppDomainAppPath + "Lang.XML";

                        // The file holds STRING elements with a code attribute, each containing
                        // LANG elements with their own code attribute and the translated text.
                        XmlTextReader xmlReader = new XmlTextReader(file_Path);

                        while (xmlReader.Read())
                        {
                            // NodeType is checked because the reader also reports end tags under
                            // the same name.
                            if (xmlReader.Name.Equals("STRING", StringComparison.InvariantCultureIgnoreCase) &&
                                xmlReader.NodeType == XmlNodeType.Element)
                            {
                                // A STRING element without a code attribute makes ToString throw,
                                // and the whole call returns an empty document.
                                strCode = xmlReader["code"].ToString();

                                while (xmlReader.Read())
                                {
                                    if (xmlReader.Name.Equals("LANG", StringComparison.InvariantCultureIgnoreCase) && xmlReader.NodeType == XmlNodeType.Element)
                                    {
                                        string inputlangcode = xmlReader["code"].ToString();

                                        // Language codes are compared case-insensitively, and the
                                        // first matching LANG ends the inner loop.
                                        if (inputlangcode.Equals(lang, StringComparison.InvariantCultureIgnoreCase))
                                        {
                                            strText = xmlReader.ReadString();

                                            // An empty translation falls back to the code itself,
                                            // so a code X with empty text is sent as X.
                                            if (string.IsNullOrEmpty(strText))
                                            {
                                                languageStrings.Add(strCode, strCode);
                                            }
                                            else
                                            {
                                                languageStrings.Add(strCode, strText);
                                            }

                                            break;
                                        }
                                    }


                                }
                            }
                        }

                        


                        writer.WriteStartDocument();
                        writer.WriteStartElement("MOMEAI");
                        writer.WriteAttributeString("encryption", "Plain");
                        writer.WriteAttributeString("message", "SendLanguageStrings");
                        writer.WriteAttributeString("type", "Response");
                        writer.WriteAttributeString("deviceid", deviceId);

                        if (string.IsNullOrEmpty(macAddress))
                        {
                            macAddress = this.getMACAddress(deviceId);
                        }
                        writer.WriteAttributeString("macAddress", macAddress);

                        // each string returns language string
                        foreach (KeyValuePair<string, string> str in languageStrings)
                        {
                            // Each entry becomes a STRING element carrying its code, the requested
                            // language and the text.
                            writer.WriteStartElement("STRING");
                            writer.WriteAttributeString("code", str.Key);
                            writer.WriteAttributeString("lang", lang);
                            writer.WriteValue(str.Value);
                            writer.WriteEndElement();

                        }

                        writer.WriteEndElement();
                        writer.WriteEndDocument();

                        // send data
                        writer.Flush();
                    }
                }

                // return final string
                var doc = new XmlDocument();
                doc.LoadXml(builder.ToString());
                return doc;
            }
            catch (Exception)
            {
                // on error return an empty document
                return new XmlDocument();
            }
        }

        /// <summary>
        /// Process a LogoutResult message.
        /// </summary>
        /// <param name="input">The input XML document.</param>
        /// <returns>The document to send back.</returns>
        private XmlDocument LogoutResult(string input)
        {
            // Acknowledges a logout, totals the session's copy and print counters for the user,
            // and clears both the reader slot and the saved last card for the device.
            try
            {
                // create a string builder to return the result
                var builder = new StringBuilder();
                var writer = XmlWriter.Create(builder);

                // store header data
                var message = string.Empty;
                var deviceId = string.Empty;
                var macAddress = string.Empty;
                var userName = string.Empty;

                // Counts of each type are summed across COUNTER elements before anything is
                // stored.
                var counters = new Dictionary<Utils.CounterTypes, int>();
               
                using (var reader = new XmlTextReader(new StringReader(input)))
                {
                    reader.XmlResolver = null;
                    while (reader.Read())
                    {
                        // get message info
                        if (reader.Name.Equals("momeai", StringComparison.InvariantCultureIgnoreCase))
                        {
                            message = reader["message"];
                            deviceId = reader["deviceid"];
                            macAddress = reader["macAddress"];
                        }

                        // check for Logout
                        if (message != null && message.Equals("Logout", StringComparison.InvariantCultureIgnoreCase))
                        {
                            // The success reply is written as soon as the first USER element is
                            // read, before any counters; the break leaves the reader just after
                            // it.
                            while (reader.Read())
                            {
                                if (reader.Name.Equals("USER", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    userName = reader["id"];

                                    // start response doc
                                    writer.WriteStartDocument();
                                    writer.WriteStartElement("MOMEAI");
                                    writer.WriteAttributeString("encryption", "Plain");
                                    writer.WriteAttributeString("message", "LogoutResult");
                                    writer.WriteAttributeString("type", "Response");
                                    writer.WriteAttributeString("deviceid", deviceId);

                                    if (string.IsNullOrEmpty(macAddress))
                                    {
                                        macAddress = this.getMACAddress(deviceId);
                                    }
                                    writer.WriteAttributeString("macAddress", macAddress);

                                    writer.WriteStartElement("RESULT");
                                    writer.WriteAttributeString("type", "success");
                                    writer.WriteEndElement();
                                    writer.WriteEndElement();
                                    writer.WriteEndDocument();

                                    // send data
                                    writer.Flush();
                                    break;
                                }
                            }

                            // Counters are found only if SESSIONRESULTS comes after USER in the
                            // request.
                            while (reader.Read())
                            {
                                if (reader.Name.Equals("SESSIONRESULTS", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    while (reader.Read())
                                    {
                                        // Each COUNTER is read in its own try, so one bad value is
                                        // logged and the remaining ones still count.
                                        try
                                        {
                                            if (reader.Name.Equals("COUNTER", StringComparison.InvariantCultureIgnoreCase))
                                            {
                                                string action = reader["type"];
                                                string color = reader["color"];
                                                // Only positive counts are kept.
                                                int count = int.Parse(reader.ReadString());

                                                if (count > 0)
                                                {
                                                    // type Copy or Print and color color or bw select
                                                    // the counter; other values are ignored. Two COUNTER
                                                    // elements of type Print and color bw holding 3 and
                                                    // 4 give BWPrint 7.
                                                    if (action.Equals("Copy", StringComparison.InvariantCultureIgnoreCase))
                                                    {
                                                        if (color.Equals("color", StringComparison.InvariantCultureIgnoreCase))
                                                        {
                                                            // TryGetValue adds any count already summed for this
                                                            // type, or 0 for the first one.
                                                            counters[Utils.CounterTypes.ColorCopy] = count + (counters.TryGetValue(Utils.CounterTypes.ColorCopy, out int sum) ? sum : 0);
                                                        }
                                                        else if (color.Equals("bw", StringComparison.InvariantCultureIgnoreCase))
                                                        {
                                                            counters[Utils.CounterTypes.BWCopy] = count + (counters.TryGetValue(Utils.CounterTypes.BWCopy, out int sum) ? sum : 0);
                                                        }
                                                    }
                                                    else if (action.Equals("Print", StringComparison.InvariantCultureIgnoreCase))
                                                    {
                                                        if (color.Equals("color", StringComparison.InvariantCultureIgnoreCase))
                                                        {
                                                            counters[Utils.CounterTypes.ColorPrint] = count + (counters.TryGetValue(Utils.CounterTypes.ColorPrint, out int sum) ? sum : 0);
                                                        }
                                                        else if (color.Equals("bw", StringComparison.InvariantCultureIgnoreCase))
                                                        {
                                                            counters[Utils.CounterTypes.BWPrint] = count + (counters.TryGetValue(Utils.CounterTypes.BWPrint, out int sum) ? sum : 0);
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                        catch (Exception e1)
                                        {
                                            Utils.ErrorLog("Reading Counters from XML Error:" + Environment.NewLine + e1.StackTrace);
                                        }
                                    }
                                }
                            }
                        }

                    }
                }

                // Rows are inserted only when at least one counter was positive.
                if (counters.Count > 0)
                {
                    AddCounterDetails(userName, counters, deviceId);
                }

                // The slot and the last card are cleared even when no USER element was present and
                // no reply was written.
                updateCardReadersTable(deviceId, "");

                saveLastCardNumber(deviceId, "");

                // return final string
                var doc = new XmlDocument();
                // Without a USER element the builder is empty, LoadXml throws and the caller gets
                // an empty document.
                doc.LoadXml(builder.ToString());
                return doc;
            }
            catch (Exception)
            {
                // on error return an empty document
                return new XmlDocument();
            }
        }

        /// <summary>
        /// Inserts one Counters row per counter type for the user, labelled with the device's name.
        /// A user name not found in Users gives -1 and nothing is inserted; insert errors are
        /// logged.
        /// </summary>
        private void AddCounterDetails(string userName, Dictionary<Utils.CounterTypes, int> counters, string deviceID)
        {
            string conn = ConfigurationManager.ConnectionStrings["PrintReleaseConnectionString"].ToString();
            SqlConnection myConnection = new SqlConnection(conn);

            // The device name is fetched before the try, so a non-numeric deviceID makes int.Parse
            // throw to LogoutResult, whose catch returns an empty document before the slot is
            // cleared.
            string deviceName = getDeviceName(int.Parse(deviceID));

            try
            {
                int userID = getUserID(userName);

                if (userID != -1)
                {
                    string querystr = "INSERT INTO Counters(UserID,CounterType,Count,ActionDate,DeviceName) VALUES(@UserID,@CounterType,@Count,@ActionDate,@DeviceName)";
                    using (myConnection)
                    {
                        myConnection.Open();

                        foreach (KeyValuePair<Utils.CounterTypes, int> counter in counters)
                        {
                            SqlCommand myCommand = new SqlCommand(querystr, myConnection);

                            myCommand.Parameters.Add("@UserID", SqlDbType.Int).Value = userID;
                            // Each row takes the server's local time at the moment it is built.
                            myCommand.Parameters.Add("@ActionDate", SqlDbType.DateTime).Value = DateTime.Now;
                            // The enum member is stored as its integer value.
                            myCommand.Parameters.Add("@CounterType", SqlDbType.Int).Value = counter.Key;
                            myCommand.Parameters.Add("@Count", SqlDbType.Int).Value = counter.Value;
                            myCommand.Parameters.Add("@DeviceName", SqlDbType.NVarChar).Value = deviceName;

                            myCommand.ExecuteNonQuery();
                        }
                    }
                }
            }
            catch (Exception e1)
            {
                Utils.ErrorLog("Inserting Counters Error:" + Environment.NewLine + e1.StackTrace);
            }
            finally
            {
                myConnection.Close();
            }
        }


        /// <summary>
        /// Process a ReleaseJobListResult message.
        /// </summary>
        /// <param name="input">The input XML document.</param>
        /// <returns>The document to send back.</returns>
        private XmlDocument ReleaseJobListResult(string input)
        {
            // Builds the ReleaseJobListResult acknowledgment, which always reports success; the
            // release itself runs separately in WebServicePrintJobs.
            try
            {
                // create a string builder to return the result
                var builder = new StringBuilder();
                var writer = XmlWriter.Create(builder);

                // store header data
                var message = string.Empty;
                var deviceId = string.Empty;
                var macAddress = string.Empty;
                using (var reader = new XmlTextReader(new StringReader(input)))
                {
                    reader.XmlResolver = null;
                    while (reader.Read())
                    {
                        // get message info
                        if (reader.Name.Equals("momeai", StringComparison.InvariantCultureIgnoreCase))
                        {
                            message = reader["message"];
                            deviceId = reader["deviceid"];
                            macAddress = reader["macAddress"];
                        }

                        // check for ReleaseJobList
                        if (message != null && message.Equals("ReleaseJobList", StringComparison.InvariantCultureIgnoreCase))
                        {
                            // start response doc
                            writer.WriteStartDocument();
                            writer.WriteStartElement("MOMEAI");
                            writer.WriteAttributeString("encryption", "Plain");
                            writer.WriteAttributeString("message", "ReleaseJobListResult");
                            writer.WriteAttributeString("type", "Response");
                            writer.WriteAttributeString("deviceid", deviceId);

                            if (string.IsNullOrEmpty(macAddress))
                            {
                                macAddress = this.getMACAddress(deviceId);
                            }
                            writer.WriteAttributeString("macAddress", macAddress);

                       
                            writer.WriteStartElement("RESULT");
                            writer.WriteAttributeString("type", "success");
                            writer.WriteEndElement();

                            writer.WriteEndElement();
                            writer.WriteEndDocument();

                            // send data
                            writer.Flush();
                            // The loop stops at the first match, so the reply is written once.
                            break;
                        }
                    }
                }

                // return final string
                var doc = new XmlDocument();
                doc.LoadXml(builder.ToString());
                return doc;
            }
            catch (Exception)
            {
                // on error return an empty document
                return new XmlDocument();
            }
        }

        /// <summary>
        /// Returns FullName and CardSerialNumber for a user name from Users. No row gives an empty
        /// dictionary, while any exception gives both keys with empty strings. Lookups on the
        /// result are case-sensitive.
        /// </summary>
        private Dictionary<string, string> getUserDetails(string username)
        {
            var output = new Dictionary<string, string>();

            string conn = ConfigurationManager.ConnectionStrings["PrintReleaseConnectionString"].ToString();
            SqlConnection myConnection = new SqlConnection(conn);

            try
            {
                var query1 = new SqlCommand("SELECT FullName, CardSerialNumber FROM Users Where UserName=@UserName", myConnection);
                query1.Parameters.Add("@UserName", SqlDbType.NVarChar).Value = username;

                using (myConnection)
                {
                    myConnection.Open();
                    var myReader1 = query1.ExecuteReader();
                    if (myReader1.Read())
                    {
                        // NULL columns read as empty strings through ToString.
                        output.Add("FullName", myReader1["FullName"].ToString());
                        output.Add("CardSerialNumber", myReader1["CardSerialNumber"].ToString());
                    }

                    myReader1.Close();
                }

                return output;
            }
            catch (Exception)
            {
                output.Add("FullName", "");
                output.Add("CardSerialNumber", "");

                return output;
            }
            finally
            {
                myConnection.Close();
            }
        }

        #endregion

        /// <summary>
        /// Splits a semicolon-separated string and passes its fields at index 4, 6 and 1, with the
        /// constant 2, to PrintAPI.DeleteJobs. Fewer than seven fields makes the indexing throw,
        /// which is logged; the method returns 1 in every case.
        /// </summary>
        public int DeleteJob(string param)
        {
            try
            {
                string[] parameters1 = param.Split(';');
                var print1 = new PrintAPI();
                print1.DeleteJobs(parameters1[4], parameters1[6], parameters1[1], 2);
            }
            catch (Exception e1)
            {
                Utils.ErrorLog("DeleteJob : " + e1.Message);
            }

            return 1;
        }

        
        /// <summary>
        /// Check for a card being swiped for this device
        /// </summary>
        /// <param name="deviceID">The device.</param>
        /// <returns>The card number or null.</returns>
        public string CheckForSmartCardEvent(string deviceID)
        {
            // Reads the serial held by the card reader bound to the device, using two queries on
            // one connection that is opened and closed around each.
            string conn = ConfigurationManager.ConnectionStrings["PrintReleaseConnectionString"].ToString();
            SqlConnection myConnection = new SqlConnection(conn);

            try
            {

                string cardReaderID = "";
                var query1 = new SqlCommand("SELECT CardReaderID FROM Devices Where DeviceID=@DeviceID", myConnection);
                query1.Parameters.Add("@DeviceID", SqlDbType.VarChar).Value = deviceID;
                myConnection.Open();
                object result = query1.ExecuteScalar();
                myConnection.Close();

                // ExecuteScalar returns null when no row matches; the method then returns null
                // without running the second query.
                if (result != null)
                {
                    cardReaderID = result.ToString();
                }
                else 
                {
                    cardReaderID = null;
                }

                if (cardReaderID != null)
                {

                    var query2 = new SqlCommand("SELECT CurrentCardSerialNumber FROM CardReaders Where CardReaderID=@CardReaderID", myConnection);
                    query2.Parameters.Add("@CardReaderID", SqlDbType.VarChar).Value = cardReaderID;
                    myConnection.Open();
                    object result2 = query2.ExecuteScalar();
                    myConnection.Close();

                    // A NULL serial reads back as an empty string rather than null.
                    if (result2 != null)
                    {
                        return result2.ToString();
                    }
                    else
                    {
                        return null;
                    }
                }
                else
                {
                    return null;
                }
             
            }
            catch (System.Exception e1)
            {
                return e1.Message;
            }
            finally
            {
                myConnection.Close();
            }
        }

        
        public XmlDocument CheckConnection(string input)
        {
            // Answers DeviceCapabilities: reads URL and MACADDRESS from the request, strips colons
            // from the MAC, looks up the device's registration and licence, and returns
            // DeviceInfoResult. Licensed devices also get their LOGINTYPE and RELEASEALL settings.
            // The reply is returned as soon as a non-empty MAC is read.
            try
            {
                // create a string builder to return the result
                var builder = new StringBuilder();
                var writer = XmlWriter.Create(builder);

                // store header data
                var message = string.Empty;
                var URL = string.Empty;

                using (var reader = new XmlTextReader(new StringReader(input)))
                {
                    reader.XmlResolver = null;
                    while (reader.Read())
                    {
                        // get message info
                       
                        if (reader.Name.Equals("momeai", StringComparison.InvariantCultureIgnoreCase))
                        {
                            message = reader["message"];
                        }

                        // check for DeviceCapabilities
                        if (message != null && message.Equals("DeviceCapabilities", StringComparison.InvariantCultureIgnoreCase))
                        {
                            string macAdd = string.Empty;

                            while (reader.Read())
                            {
                                // URL must come before MACADDRESS in the request to be recorded,
                                // since the reply is returned as soon as a MAC is read.
                                if (reader.Name.Equals("URL", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    URL = reader.ReadString();
                                }

                                if (reader.Name.Equals("MACADDRESS", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    macAdd = reader.ReadString();
                                    // Colons are removed, so AA:BB:CC becomes AABBCC, the form the
                                    // Devices table is searched with.
                                    macAdd = macAdd.Replace(":", "");

                                    if (!string.IsNullOrEmpty(macAdd))
                                    {

                                        // license is either Licensed or a text giving the reason,
                                        // and it is written into RESULT as it is.
                                        string license = checkForDevice(macAdd);
                                        // deviceID is null when the MAC is not registered.
                                        string deviceID = getDeviceID(macAdd);

                                        if (deviceID != null)
                                        {
                                            // Only the first URL seen for a device ID is kept in
                                            // devices.
                                            if (!devices.ContainsKey(deviceID))
                                            {
                                                devices.Add(deviceID, URL);
                                            }
                                        }

                                        writer.WriteStartDocument();
                                        writer.WriteStartElement("MOMEAI");
                                        writer.WriteAttributeString("message", "DeviceInfoResult");
                                        writer.WriteAttributeString("type", "Response");
                                        writer.WriteAttributeString("deviceid", deviceID);
                                        writer.WriteAttributeString("macAddress", macAdd);

                                        // Licensed devices also get their login type and
                                        // release-all setting.
                                        if (license.Equals("Licensed",StringComparison.InvariantCultureIgnoreCase))
                                        {
                                            
                           
                                            writer.WriteStartElement("RESULT");
                                            writer.WriteValue(license);
                                            writer.WriteEndElement();



                                            writer.WriteStartElement("LOGINTYPE");
                                            // PIN when the device allows PIN entry,
                                            // UserNamePassword when it does not.
                                            writer.WriteValue(getLoginType(deviceID));
                                            writer.WriteEndElement();

                                            writer.WriteStartElement("RELEASEALL");
                                            // 1 or 0 from the device's ReleaseALL column.
                                            writer.WriteValue(getReleaseAll(deviceID));
                                            writer.WriteEndElement();
                                        }
                                        else
                                        {
                                            writer.WriteStartElement("RESULT");
                                            writer.WriteValue(license);
                                            writer.WriteEndElement();
                                        }

                                        writer.WriteEndElement();
                                        writer.WriteEndDocument();

                                        // send data
                                        writer.Flush();


                                        // return final string

                                        var doc = new XmlDocument();
                                        doc.LoadXml(builder.ToString());
                                        return doc;
                                    }
                                }
                            }
                        }
                    }
                }

                // return empty string
                var emptyDoc = new XmlDocument();
                // No non-empty MAC was read, so the builder is empty, LoadXml throws and the catch
                // returns an empty document.
                emptyDoc.LoadXml(builder.ToString());
                return emptyDoc;
            }
            catch (Exception)
            {
                // on error return an empty document
                return new XmlDocument();
            }
        }

        #region Thread Printing Methods

        /// <summary>
        /// Worker body that applies one action to every job of a user in an input queue. Arguments
        /// arrive as an object array of queue, printer, user name and action, and jobs of other
        /// owners are skipped. PrintAndKeep and PrintAndDelete print to the printer, Delete removes
        /// the job, and any other action does nothing. Exceptions end the run without being logged.
        /// </summary>
        private static void PrintAllJobs(object Sender, DoWorkEventArgs e)
        {
            try
            {
                // get input parameters
                string input_queue = (string)((object[])e.Argument)[0];
                string printer = (string)((object[])e.Argument)[1];
                string username = (string)((object[])e.Argument)[2];
                string action = (string)((object[])e.Argument)[3];

               
                var print1 = new PrintAPI();

                print1.GetJobs(input_queue, username);

                foreach (PrintAPI.JOB_INFO_2 job in print1.jobInfoList)
                {
                    // Ignore job if owner not specified user.
                    if (!job.pUserName.Equals(username, StringComparison.InvariantCultureIgnoreCase))
                    {
                        continue;
                    }

                    if (string.Compare(action, "PrintAndKeep", true) == 0)
                    {
                        // The last argument, false here and true in the next branch, is the only
                        // difference between the two print actions.
                        print1.PrintJob(input_queue, printer, (int)job.JobId, false);
                    }
                    else if (string.Compare(action, "PrintAndDelete", true) == 0)
                    {
                        print1.PrintJob(input_queue, printer, (int)job.JobId, true);
                    }
                    else if (string.Compare(action, "Delete", true) == 0)
                    {
                        print1.DeleteJob(input_queue, printer, (int)job.JobId, 2);
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Worker body for ReleaseJobList. It parses the request again, looks up the device's input
        /// queue and its IP address as target printer, then for each Printjobs element either hands
        /// all of a user's jobs to PrintAllJobs or walks the following Printjob elements and
        /// applies each one's own action to its job id. Errors are logged.
        /// </summary>
        private static void WebServicePrintJobs(object Sender, DoWorkEventArgs e)
        {
            try
            {
                // get input parameters
                string input = (string)((object[])e.Argument)[0];

                string message = string.Empty;
                string deviceID = string.Empty;

                  using (var reader1 = new XmlTextReader(new StringReader(input)))
                  {
                      reader1.XmlResolver = null;
                      while (reader1.Read())
                      {
                          // get message info
                          if (reader1.Name.Equals("momeai", StringComparison.InvariantCultureIgnoreCase))
                          {
                              message = reader1["message"];
                              deviceID = reader1["deviceid"];
                          }

                          // check for ReleaseJobList
                          if (message != null && message.Equals("ReleaseJobList", StringComparison.InvariantCultureIgnoreCase))
                          {
                              string printer = "";
                              string user_name = "";
                              string input_queue = "";

                              string attribute_action = "";
                              string attribute_value = "";

                              // Input queue and printer are looked up once per request; the
                              // printer is the device's IPAddress from Devices.
                              input_queue = getInputQueue(deviceID);
                              printer = getOutputPrinter(deviceID);

                              while (reader1.Read())
                              {
                                //Printjobs
                                  if (reader1.Name.Equals("Printjobs", StringComparison.InvariantCultureIgnoreCase))
                                  {
                                      // Printjobs carries userName, numElements and action; a
                                      // missing numElements makes the Equals call below throw,
                                      // which is logged.
                                      user_name = reader1["userName"];
                                      attribute_value = reader1["numElements"];

                                      attribute_action = reader1["action"];

                                      // numElements of * releases all of the user's jobs through
                                      // PrintAllJobs with the Printjobs action.
                                      if (attribute_value.Equals("*",  StringComparison.InvariantCultureIgnoreCase))
                                      {
                                          // All four values must be non-empty; a device with no
                                          // input queue or IP address is skipped silently.
                                          if (!String.IsNullOrEmpty(input_queue) && !String.IsNullOrEmpty(printer) && !String.IsNullOrEmpty(user_name) && !String.IsNullOrEmpty(attribute_action))
                                          {
                                              BackgroundWorker worker = new BackgroundWorker();
                                              worker.DoWork += new DoWorkEventHandler(PrintAllJobs);
                                              worker.RunWorkerAsync(new object[] { input_queue, printer, user_name, attribute_action });
                                          }
                                      }
                                      else
                                      {
                                          string job_id = "";


                                          // Otherwise the following Printjob elements are read,
                                          // each with its own id and action; this loop runs to the
                                          // end of the request, so a later Printjobs element is
                                          // not reached.
                                          while (reader1.Read())
                                          {
                                              //Printjob
                                              if (reader1.Name.Equals("Printjob", StringComparison.InvariantCultureIgnoreCase))
                                              {                                                               
                                                  job_id = reader1["id"];

                                                  attribute_action = reader1["action"];

                                                  var print1 = new PrintAPI();

                                                  // Actions are matched case-insensitively, and an
                                                  // unknown action skips the job.
                                                  if (string.Compare(attribute_action, "PrintAndKeep", true) == 0)
                                                  {
                                                      print1.PrintJobs(input_queue, printer, job_id, false);
                                                  }
                                                  else if (string.Compare(attribute_action, "PrintAndDelete", true) == 0)
                                                  {

                                                      print1.PrintJobs(input_queue, printer, job_id, true);
                                                  }
                                                  else if (string.Compare(attribute_action, "Delete", true) == 0)
                                                  {
                                                      print1.DeleteJobs(input_queue, printer, job_id, 2);
                                                  }
                                              }
                                          }
                                      }
                                  }
                              }
                          }
                      }
                  }

                  
            }
            catch (Exception e1)
            {
                Utils.ErrorLog("WebServicePrintJob " + e1.Message);
            }
        }

        #endregion

        #region private methods

        /// <summary>
        /// Pads single-digit day, month, hour, minute and second to two digits and parses the
        /// joined string as ddMMyyyyHHmmss; day 3, month 7 and hour 9 become 03, 07 and 09. The
        /// year is not padded, so only four-digit years parse, and any failure returns
        /// default(DateTime).
        /// </summary>
        private DateTime formattedDate(string h, string mi, string s, string d, string mo, string y)
        {
            string s1;

            try
            {
                if (h.Length == 1)
                {
                    h = "0" + h;
                }
                if (mi.Length == 1)
                {
                    mi = "0" + mi;
                }
                if (s.Length == 1)
                {
                    s = "0" + s;
                }
                if (d.Length == 1)
                {
                    d = "0" + d;
                }
                if (mo.Length == 1)
                {
                    mo = "0" + mo;
                }

                s1 = d + mo + y + h + mi + s;

                return DateTime.ParseExact(s1, "ddMMyyyyHHmmss",
                                                                new CultureInfo("en-US", true));
            }
            catch (Exception)
            {
                return new DateTime();
            }
        }

        /// <summary>
        /// Resolves login data to a user name and returns null when nothing matches.
        /// UserNamePassword is validated against the domain; CardNumber and PIN are looked up in
        /// Users. A password that fails validation falls through to the later checks, which do not
        /// match its type, so null is returned.
        /// </summary>
        private string performLogin(string loginType, string username, string password, string data, string deviceId)
        {
            string s1 = "\\";
            try
            {

                if (loginType.Equals("UserNamePassword", StringComparison.InvariantCultureIgnoreCase))
                {
                    Boolean domainFound = false;
                    // Decode username
                    string domain = "";

                    // A name like DOM\name splits at the backslash into domain DOM and account
                    // name; only the first two parts are kept.
                    if (username.IndexOf("\\") != -1)
                    {
                        string[] userparts = username.Split(s1[0]);
                        domain = userparts[0];
                        username = userparts[1];
                    }

                    if (domain.Length == 0)
                    {
                        // Without a domain in the name, the domain comes from Utils.returnDomain;
                        // credentials are checked only when domainFound is true afterwards.
                        domain = Utils.returnDomain(ref domainFound);
                    }
                    else
                    {

                        domainFound = true;
                    }
                    // Test credentials
                    if (domainFound == true)
                    {
                        try
                        {
                            // The context binds to the domain with the user's own credentials, and
                            // ValidateCredentials then checks the same pair using Negotiate.
                            PrincipalContext context = new
                            PrincipalContext(ContextType.Domain, domain, username,
                            password);

                            bool valid = context.ValidateCredentials(username, password,
                            ContextOptions.Negotiate);

                            if (valid)
                            {
                                // The account name is returned without its domain part.
                                return username;
                            }
                        }
                        catch (Exception e1)
                        {
                            // A directory error is logged and the method goes on to the card and
                            // PIN checks, which do not match this type, so it returns null.
                            Utils.ErrorLog("Validating domain user: " + e1.Message + " : " + e1.StackTrace);
                        }
                    }

                }

                if (loginType.Equals("CardNumber", StringComparison.InvariantCultureIgnoreCase))
                {

                    string conn = ConfigurationManager.ConnectionStrings["PrintReleaseConnectionString"].ToString();
                    SqlConnection myConnection = new SqlConnection(conn);


                    var query1 = new SqlCommand("SELECT UserName FROM Users Where CardSerialNumber=@CardNumber", myConnection);
                    query1.Parameters.Add("@CardNumber", SqlDbType.NVarChar).Value = data;


                    myConnection.Open();
                    object result = query1.ExecuteScalar();
                    myConnection.Close();

                    // When several rows share a serial, the first matching row's user name is
                    // returned.
                    if (result != null)
                    {
                        return result.ToString();
                    }
                    else
                    {
                        // An unknown card is saved as the device's LastCardNumber, which
                        // IdentifyUserWithAutoLearnCard later links to a user.
                        saveLastCardNumber(deviceId, data);
                        return null;
                    }
                        
                }


                if (loginType.Equals("PIN", StringComparison.InvariantCultureIgnoreCase))
                {

                    string conn = ConfigurationManager.ConnectionStrings["PrintReleaseConnectionString"].ToString();
                    SqlConnection myConnection = new SqlConnection(conn);


                    // The PIN is looked up directly in Users; if several users share it, the first
                    // matching row wins.
                    var query1 = new SqlCommand("SELECT UserName FROM Users Where PIN=@PIN", myConnection);
                    query1.Parameters.Add("@PIN", SqlDbType.NVarChar).Value = data;


                    myConnection.Open();
                    object result = query1.ExecuteScalar();
                    myConnection.Close();

                    if (result != null)
                    {

                        return result.ToString();
                    }
                    else
                    {
                        return null;
                    }
                }
                // Any other login type matches nothing.
                return null;
            }
            catch (Exception e1)
            {
                // A null loginType or a database error ends here and is logged.
                Utils.ErrorLog("Validating user: " + e1.Message + " : " + e1.StackTrace);
                return null;

            }


        }

        /// <summary>
        /// True when Users has a row with this user name; any error gives false.
        /// </summary>
        private bool checkUser(string userName)
        {
            string conn = ConfigurationManager.ConnectionStrings["PrintReleaseConnectionString"].ToString();
            SqlConnection myConnection = new SqlConnection(conn);

            try
            {
                const string querystr = "SELECT UserName FROM Users WHERE UserName = @UserName";

                var query1 = new SqlCommand(querystr, myConnection);
                query1.Parameters.Add("@UserName", SqlDbType.NVarChar).Value = userName;

                using (myConnection)
                {
                    myConnection.Open();

                    object result = query1.ExecuteScalar();

                    if (result != null)
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
            }
            catch (Exception)
            {
                return false;
            }
            finally
            {
                myConnection.Close();
            }
        }

        /// <summary>
        /// Reads PrintReleaseServerIP from appSettings. A missing key makes ToString throw, which
        /// is caught, so both a missing key and an error give an empty string.
        /// </summary>
        private string checkForServerIP()
        {
            string result = "";
            try
            {
                result = ConfigurationManager.AppSettings["PrintReleaseServerIP"].ToString();
            }
            catch (Exception)
            {
                result = "";
            }



            return result;
        }

        /// <summary>
        /// Builds a Discover request that tells a device where this service's PrintReleaseFunction
        /// endpoint is, naming the server by its configured IP or else its host name, and echoes
        /// the device's serial number and IP address.
        /// </summary>
        public string BuildDiscover(string SerialNumber, string DeviceIPAddress)
        {
            try
            {

                // Get the server URL from the configuration
                string ServerURL = "";

                string ip = checkForServerIP();

                // Without a configured IP the host name is used, which the device must then be
                // able to resolve.
                if (string.IsNullOrEmpty(ip))
                {
                    ServerURL = Dns.GetHostName();
                }
                else
                {
                    ServerURL = ip;
                }


                XmlWriterSettings setting = new XmlWriterSettings();
                // The Encoding setting does not change output written to a StringBuilder, whose
                // declaration still names utf-16.
                setting.Encoding = Encoding.UTF8;


                StringBuilder builder = new StringBuilder();
                XmlWriter writer = XmlWriter.Create(builder, setting);


                writer.WriteStartDocument();
                writer.WriteStartElement("MOMEAI");
                writer.WriteAttributeString("encryption", "Plain");
                writer.WriteAttributeString("message", "Discover");
                writer.WriteAttributeString("type", "Request");

                writer.WriteStartElement("SERVER");
                writer.WriteAttributeString("url", "http://" + ServerURL + ":2505/PrintReleaseWebService/PrintRelease.asmx/PrintReleaseFunction");
                // name is always the host name, even when url uses the configured IP.
                writer.WriteAttributeString("name", Dns.GetHostName());
                writer.WriteEndElement();

                writer.WriteStartElement("DEVICE");
                writer.WriteAttributeString("serialNumber", SerialNumber);
                writer.WriteAttributeString("ipAddress", DeviceIPAddress);
                writer.WriteEndElement();

                writer.WriteEndElement();
                writer.WriteEndDocument();

                writer.Close();

                writer.Flush();

                return builder.ToString();
            }
            catch (Exception)
            {
                // Any failure gives an empty string.
                return "";
            }



        }



        /// <summary>
        /// Builds the ActivateConfigAndLicense request: LICENSE Ok, a CONFIG list of ENABLE
        /// features, and the same SERVER element as BuildDiscover. PrintJobRelease, CardReader,
        /// UserNamePassword and CardTrainingUserNamePassword are always enabled; DeviceLock adds
        /// three entries, PIN one and ReleaseAll two, so all flags off give 4 ENABLE elements and
        /// all on give 10.
        /// </summary>
        public string BuildActivateConfigAndLicense(string MacAddress, string DeviceID, bool PIN, bool ReleaseAll, bool DeviceLock)
        {
            try
            {
                XmlWriterSettings setting = new XmlWriterSettings();
                setting.Encoding = Encoding.UTF8;


                StringBuilder builder = new StringBuilder();
                XmlWriter writer = XmlWriter.Create(builder, setting);


                writer.WriteStartDocument();
                writer.WriteStartElement("MOMEAI");
                writer.WriteAttributeString("encryption", "Plain");
                writer.WriteAttributeString("message", "ActivateConfigAndLicense");
                writer.WriteAttributeString("type", "Request");
                writer.WriteAttributeString("macAddress", MacAddress);
                writer.WriteAttributeString("deviceid", DeviceID);
                // LICENSE is always Ok in this message.
                writer.WriteElementString("LICENSE", "Ok");

                writer.WriteStartElement("CONFIG");

                writer.WriteStartElement("ENABLE");
                writer.WriteAttributeString("category", "General");
                writer.WriteString("PrintJobRelease");
                writer.WriteEndElement();

                // DeviceLock also turns on copy and print accounting.
                if (DeviceLock)
                {
                    writer.WriteStartElement("ENABLE");
                    writer.WriteAttributeString("category", "General");
                    writer.WriteString("DeviceLock");
                    writer.WriteEndElement();

                    writer.WriteStartElement("ENABLE");
                    writer.WriteAttributeString("category", "Accounting");
                    writer.WriteString("CopyAccounting");
                    writer.WriteEndElement();

                    writer.WriteStartElement("ENABLE");
                    writer.WriteAttributeString("category", "Accounting");
                    writer.WriteString("PrintAccounting");
                    writer.WriteEndElement();
                }

                
                writer.WriteStartElement("ENABLE");
                writer.WriteAttributeString("category", "Authentication");
                writer.WriteString("CardReader");
                writer.WriteEndElement();

                writer.WriteStartElement("ENABLE");
                writer.WriteAttributeString("category", "Authentication");
                writer.WriteString("UserNamePassword");
                writer.WriteEndElement();

                if (PIN)
                {
                    writer.WriteStartElement("ENABLE");
                    writer.WriteAttributeString("category", "Authentication");
                    writer.WriteString("PIN");
                    writer.WriteEndElement();
                }

                writer.WriteStartElement("ENABLE");
                writer.WriteAttributeString("category", "Authentication");
                writer.WriteString("CardTrainingUserNamePassword");
                writer.WriteEndElement();

                // ReleaseAll also enables AutoSelectJobsOnLogin.
                if (ReleaseAll)
                {
                    writer.WriteStartElement("ENABLE");
                    writer.WriteAttributeString("category", "Other");
                    writer.WriteString("ReleaseAll");
                    writer.WriteEndElement();

                    writer.WriteStartElement("ENABLE");
                    writer.WriteAttributeString("category", "SecurePrint");
                    writer.WriteString("AutoSelectJobsOnLogin");
                    writer.WriteEndElement();
                }



                // Closes CONFIG; SERVER follows as a sibling inside MOMEAI.
                writer.WriteEndElement();




                string ServerURL = "";

                string ip = checkForServerIP();

                if (string.IsNullOrEmpty(ip))
                {
                    ServerURL = Dns.GetHostName();
                }
                else
                {
                    ServerURL = ip;
                }

                writer.WriteStartElement("SERVER");
                // Same endpoint URL as in BuildDiscover.
                writer.WriteAttributeString("url", "http://" + ServerURL + ":2505/PrintReleaseWebService/PrintRelease.asmx/PrintReleaseFunction");
                writer.WriteAttributeString("name", Dns.GetHostName());
                writer.WriteEndElement();



                writer.WriteEndElement();
                writer.WriteEndDocument();

                writer.Close();

                writer.Flush();

                return builder.ToString();
            }
            catch (Exception)
            {
                return "";
            }



        }



        /// <summary>
        /// Builds the DeactivateConfigAndLicense request with LICENSE Revoked and no CONFIG or
        /// SERVER element; it returns an empty string on failure.
        /// </summary>
        public string BuildDeActivateConfigAndLicense(string MacAddress, string DeviceID)
        {
            try
            {
                XmlWriterSettings setting = new XmlWriterSettings();
                setting.Encoding = Encoding.UTF8;


                StringBuilder builder = new StringBuilder();
                XmlWriter writer = XmlWriter.Create(builder, setting);


                writer.WriteStartDocument();
                writer.WriteStartElement("MOMEAI");
                writer.WriteAttributeString("encryption", "Plain");
                writer.WriteAttributeString("message", "DeactivateConfigAndLicense");
                writer.WriteAttributeString("type", "Request");
                writer.WriteAttributeString("macAddress", MacAddress);
                writer.WriteAttributeString("deviceid", DeviceID);
                writer.WriteElementString("LICENSE", "Revoked");
                writer.WriteEndElement();
                writer.WriteEndDocument();

                writer.Close();

                writer.Flush();

                return builder.ToString();
            }
            catch (Exception)
            {
                return "";
            }



        }

        #endregion

        #region Database Get Methods

        /// <summary>
        /// Static so the worker methods can call it. The INNER JOIN returns no row for a device
        /// without an input queue, and null is then returned.
        /// </summary>
        private static string getInputQueue(string deviceID)
        {
            string conn = ConfigurationManager.ConnectionStrings["PrintReleaseConnectionString"].ToString();
            SqlConnection myConnection = new SqlConnection(conn);

            try
            {
                var query1 =
                    new SqlCommand(
                        "SELECT InputQueue FROM Devices INNER JOIN   InputQueues ON Devices.InputQueueID = InputQueues.InputQueueID Where DeviceID=@DeviceID",
                        myConnection);
                query1.Parameters.Add("@DeviceID", SqlDbType.NVarChar).Value = deviceID;

                using (myConnection)
                {
                    myConnection.Open();
                    var result = query1.ExecuteScalar();

                    if (result != null)
                    {
                        return result.ToString();
                    }
                    else
                    {
                        return null;
                    }

                }
            }


            catch (Exception e1)
            {
                return e1.Message;
            }
            finally
            {
                myConnection.Close();
            }
        }

        /// <summary>
        /// Looks up a device ID by MAC address exactly as given, so callers strip the colons first;
        /// null when no device matches.
        /// </summary>
        private static string getDeviceID(string macAddress)
        {
            string conn = ConfigurationManager.ConnectionStrings["PrintReleaseConnectionString"].ToString();
            SqlConnection myConnection = new SqlConnection(conn);

            try
            {
                var query1 = new SqlCommand("SELECT DeviceID FROM Devices Where MACAddress=@MACAddress", myConnection);
                query1.Parameters.Add("@MACAddress", SqlDbType.NVarChar).Value = macAddress;

                using (myConnection)
                {
                    myConnection.Open();
                    var result = query1.ExecuteScalar();

                    if (result != null)
                    {
                        return result.ToString();
                    }
                    else
                    {
                        return null;
                    }

                }
            }


            catch (Exception e1)
            {
                return e1.Message;
            }
            finally
            {
                myConnection.Close();
            }
        }

        /// <summary>
        /// Empty string when the device has no row or the query fails.
        /// </summary>
        private static string getDeviceName(int deviceID)
        {
            string conn = ConfigurationManager.ConnectionStrings["PrintReleaseConnectionString"].ToString();
            SqlConnection myConnection = new SqlConnection(conn);

            try
            {
                var query1 = new SqlCommand("SELECT Name FROM Devices Where DeviceID=@DeviceID", myConnection);
                query1.Parameters.Add("@DeviceID", SqlDbType.Int).Value = deviceID;

                using (myConnection)
                {
                    myConnection.Open();
                    var result = query1.ExecuteScalar();

                    if (result != null)
                    {
                        return result.ToString();

                    }

                    return "";

                }
            }


            catch (Exception)
            {
                return "";
            }
            finally
            {
                myConnection.Close();
            }
        }

         /// <summary>
         /// -1 marks a missing row or any failure; a NULL column reads as an empty string,
         /// int.Parse throws, and -1 is returned as well.
         /// </summary>
         private static int getEmbeddedPlatformType(int deviceID)
         {
             string conn = ConfigurationManager.ConnectionStrings["PrintReleaseConnectionString"].ToString();
             SqlConnection myConnection = new SqlConnection(conn);

             try
             {
                 var query1 = new SqlCommand("SELECT EmbeddedPlatform FROM Devices Where DeviceID=@DeviceID", myConnection);
                 query1.Parameters.Add("@DeviceID", SqlDbType.Int).Value = deviceID;

                 using (myConnection)
                 {
                     myConnection.Open();
                     var result = query1.ExecuteScalar();

                     if (result != null)
                     {
                         return int.Parse(result.ToString());

                     }

                     return -1;

                 }
             }


             catch (Exception)
             {
                 return -1;
             }
             finally
             {
                 myConnection.Close();
             }
         }

        /// <summary>
        /// Returns the device's IPAddress column, which WebServicePrintJobs uses as the target
        /// printer; null when there is no row.
        /// </summary>
        private static string getOutputPrinter(string deviceID)
        {
            string conn = ConfigurationManager.ConnectionStrings["PrintReleaseConnectionString"].ToString();
            SqlConnection myConnection = new SqlConnection(conn);

            try
            {
                var query1 = new SqlCommand("SELECT IPAddress FROM Devices Where DeviceID=@DeviceID", myConnection);
                query1.Parameters.Add("@DeviceID", SqlDbType.NVarChar).Value = deviceID;

                using (myConnection)
                {
                    myConnection.Open();
                    var result = query1.ExecuteScalar();

                    if (result != null)
                    {
                        return result.ToString();
                    }
                    else
                    {
                        return null;
                    }

                }
            }


            catch (Exception e1)
            {
                return e1.Message;
            }
            finally
            {
                myConnection.Close();
            }
        }

        /// <summary>
        /// -1 marks an unknown user or a failed query; AddCounterDetails checks for it before
        /// inserting.
        /// </summary>
        private static int getUserID(string userName)
        {
            string conn = ConfigurationManager.ConnectionStrings["PrintReleaseConnectionString"].ToString();
            SqlConnection myConnection = new SqlConnection(conn);

            try
            {
                var query1 = new SqlCommand("SELECT UserID FROM Users Where UserName=@UserName", myConnection);
                query1.Parameters.Add("@UserName", SqlDbType.NVarChar).Value = userName;

                using (myConnection)
                {
                    myConnection.Open();
                    var result = query1.ExecuteScalar();

                    if (result != null)
                    {
                        return int.Parse(result.ToString());
                    }
                    else
                    {
                        return -1;
                    }

                }
            }


            catch (Exception)
            {
                return -1;
            }
            finally
            {
                myConnection.Close();
            }
        }

        /// <summary>
        /// Reports registration and licence state for a MAC address as text: Licensed, Device is
        /// not licensed, or Device is not added to the configuration tool.
        /// </summary>
        private string checkForDevice(string macAddress)
        {
            string conn = ConfigurationManager.ConnectionStrings["PrintReleaseConnectionString"].ToString();
            SqlConnection myConnection = new SqlConnection(conn);

            try
            {
                // check if the device has been discovered
                macAddress = macAddress.Replace(":", "");
                // A registered device whose Name is NULL still counts as found, since
                // ExecuteScalar returns DBNull rather than null for a NULL value.
                SqlCommand query1 = new SqlCommand("SELECT Name FROM Devices Where MACAddress=@MACAddress", myConnection);
                query1.Parameters.Add("@MACAddress", SqlDbType.NVarChar).Value = macAddress;
                myConnection.Open();
                object result = query1.ExecuteScalar();
                myConnection.Close();

                if (result != null)
                {
                    // check is device is licensed
                    SqlCommand query2 = new SqlCommand("SELECT Licensed FROM Devices Where MACAddress=@MACAddress", myConnection);
                    query2.Parameters.Add("@MACAddress", SqlDbType.NVarChar).Value = macAddress;
                    myConnection.Open();
                    object result2 = query2.ExecuteScalar();
                    myConnection.Close();

                    if (result2 != null)
                    {
                        bool lic = Convert.ToBoolean(result2);
                        if (lic)
                        {
                            return "Licensed";
                        }

                        return "Device is not licensed";
                    }
                    // Reached only if the row disappears between the two queries.
                    return "Unknown Error";

                }

                return "Device is not added to the configuration tool";
            }
            catch (Exception e1)
            {
                return e1.Message;
            }
            finally
            {
                myConnection.Close();
            }
        }

        /// <summary>
        /// Maps AllowPinEntry to PIN for true and UserNamePassword for false; a NULL value gives
        /// null and a missing row gives the text Database connection error.
        /// </summary>
        private string getLoginType(string deviceID)
        {
            string conn = ConfigurationManager.ConnectionStrings["PrintReleaseConnectionString"].ToString();
            SqlConnection myConnection = new SqlConnection(conn);

            try
            {

                var query1 = new SqlCommand("SELECT AllowPinEntry FROM Devices Where DeviceID=@DeviceID", myConnection);
                query1.Parameters.Add("@DeviceID", SqlDbType.NVarChar).Value = deviceID;

                using (myConnection)
                {
                    myConnection.Open();
                    object result = query1.ExecuteScalar();

                    if (result != null)
                    {
                        if (result.ToString().Equals("True", System.StringComparison.InvariantCultureIgnoreCase))
                        {
                            return "PIN";
                        }
                        if (result.ToString().Equals("False", System.StringComparison.InvariantCultureIgnoreCase))
                        {
                            return "UserNamePassword";
                        }
                        return null;

                    }
                    return "Database connection error.";
                }
            }
            catch (Exception e1)
            {
                return e1.Message;
            }
            finally
            {
                myConnection.Close();
            }
        }

        /// <summary>
        /// Empty string when the device has no row or the query fails; failures are logged.
        /// </summary>
        private string getMACAddress(string deviceID)
        {
            string conn = ConfigurationManager.ConnectionStrings["PrintReleaseConnectionString"].ToString();
            SqlConnection myConnection = new SqlConnection(conn);

            try
            {
                var query1 = new SqlCommand("SELECT MACAddress FROM Devices Where DeviceID=@DeviceID", myConnection);
                query1.Parameters.Add("@DeviceID", SqlDbType.NVarChar).Value = deviceID;

                using (myConnection)
                {
                    myConnection.Open();
                    object result = query1.ExecuteScalar();

                    if (result != null)
                    {
                        return result.ToString();
                    }

                    return "";
                }
            }
            catch (Exception e1)
            {
                Utils.ErrorLog("Getting MACAddress - " + e1.Message);
                return "";
            }
            finally
            {
                myConnection.Close();
            }
        }

        /// <summary>
        /// Returns 1 or 0 from ReleaseALL, or an empty string when the device has no row.
        /// </summary>
        private string getReleaseAll(string deviceID)
        {
            string conn = ConfigurationManager.ConnectionStrings["PrintReleaseConnectionString"].ToString();
            SqlConnection myConnection = new SqlConnection(conn);

            try
            {
                var query1 = new SqlCommand("SELECT ReleaseALL FROM Devices Where DeviceID=@DeviceID", myConnection);
                query1.Parameters.Add("@DeviceID", SqlDbType.NVarChar).Value = deviceID;

                using (myConnection)
                {
                    myConnection.Open();
                    object result = query1.ExecuteScalar();

                    if (result != null)
                    {
                        if (Convert.ToBoolean(result))
                        {
                            return "1";
                        }
                        return "0";
                    }

                    return "";
                }
            }
            catch (Exception e1)
            {
                return e1.Message;
            }
            finally
            {
                myConnection.Close();
            }
        }

        /// <summary>
        /// Looks the user up in the directory and returns the first mail value. A DirectoryEntry
        /// with no path binds to the current domain, and anr matches the name against several
        /// naming attributes. No match, no mail value or any other error gives an empty string.
        /// </summary>
        private string getEmailAddress(string userName)
        {
            string emailAddress = "";
            try
            {
                DirectoryEntry entry = new DirectoryEntry();
                DirectorySearcher search = new DirectorySearcher(entry);
                // The name is escaped before it goes into the filter, so characters such as * or (
                // are matched literally.
                search.Filter = "(&(objectClass=user)(anr=" + escapeLdapFilterValue(userName) + "))";
                search.PropertiesToLoad.Add("mail");
                SearchResult result = search.FindOne();

                emailAddress = result.Properties["mail"][0].ToString();
            }
            catch (Exception)
            {
  
            }

            return emailAddress;

        }

        /// <summary>
        /// Escapes LDAP filter metacharacters as a backslash followed by two hex digits. The
        /// backslash is replaced first; done later, it would re-escape the escapes just added,
        /// turning a* into a\5c2a instead of a\2a. Null or empty input is returned unchanged.
        /// </summary>
        private static string escapeLdapFilterValue(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return value;
            }

            return value.Replace("\\", "\\5c").Replace("*", "\\2a").Replace("(", "\\28").Replace(")", "\\29").Replace("\0", "\\00");
        }

        /// <summary>
        /// Returns the card serial to be learned for a device: first the LastCardNumber saved when
        /// an unknown card was presented, then, if that is empty, the serial held by the reader
        /// bound to the device. Errors in either lookup are logged and leave the result empty.
        /// </summary>
        private string getLastCardNumber(string deviceID)
        {
            string cardSerialNumber = "";

            string conn = ConfigurationManager.ConnectionStrings["PrintReleaseConnectionString"].ToString();
            SqlConnection myConnection = new SqlConnection(conn);

            try
            {
                string querystr1 = "SELECT LastCardNumber FROM Devices WHERE DeviceID = @DeviceID";
                var query1 = new SqlCommand(querystr1, myConnection);
                // deviceID is a string bound to an Int parameter; a non-numeric value fails at
                // execution and is logged, leaving the result empty.
                query1.Parameters.Add("@DeviceID", SqlDbType.Int).Value = deviceID;

                using (myConnection)
                {
                    myConnection.Open();

                    var myReader = query1.ExecuteReader();
                    if (myReader.Read())
                    {
                        cardSerialNumber = myReader["LastCardNumber"].ToString();
                    }
                    myReader.Close();
                }
            }
            catch (Exception e1)
            {
                Utils.ErrorLog("AutoLearnCard Error (USB) : " + e1.Message);
            }
            finally
            {
                myConnection.Close();
            }

            if (String.IsNullOrEmpty(cardSerialNumber))
            {
                // The first connection was disposed by its using block, so a new one is made for
                // the fallback query.
                myConnection = new SqlConnection(conn);
                try
                {
                    // The reader's current card is used when the device has no saved last card.
                    string querystr1 = "SELECT CurrentCardSerialNumber FROM CardReaders WHERE CardReaderID = (SELECT Devices.CardReaderID FROM Devices WHERE DeviceID = @DeviceID)";
                    var query1 = new SqlCommand(querystr1, myConnection);
                    query1.Parameters.Add("@DeviceID", SqlDbType.Int).Value = deviceID;

                    using (myConnection)
                    {
                        myConnection.Open();

                        var myReader = query1.ExecuteReader();
                        if (myReader.Read())
                        {
                            cardSerialNumber = myReader["CurrentCardSerialNumber"].ToString();
                        }
                        myReader.Close();
                    }
                }
                catch (Exception e1)
                {
                    Utils.ErrorLog("AutoLearnCard Error (Network) : " + e1.Message);
                }
                finally
                {
                    myConnection.Close();
                }   
            }

            return cardSerialNumber;
        }


        #endregion

        #region Database Update Methods

        /// <summary>
        /// Sets the card serial for a user name; true means the statement ran, whether or not a row
        /// changed, and false means it threw.
        /// </summary>
        private bool updateUserCardDetails(string userName, string cardNumber)
        {
            string conn = ConfigurationManager.ConnectionStrings["PrintReleaseConnectionString"].ToString();
            SqlConnection myConnection = new SqlConnection(conn);


            try
            {
                string querystr = "Update Users SET CardSerialNumber=@CardNumber Where UserName=@UserName";

                var query1 = new SqlCommand(querystr, myConnection);
                query1.Parameters.Add("@CardNumber", SqlDbType.NVarChar).Value = cardNumber;
                query1.Parameters.Add("@UserName", SqlDbType.NVarChar).Value = userName;


                using (myConnection)
                {

                    myConnection.Open();
                    query1.ExecuteNonQuery();
                    return true;
                }
            }
            catch (Exception)
            {
                return false;
            }
            finally
            {
                myConnection.Close();
            }
        }

        /// <summary>
        /// Writes a serial, or an empty string to clear it, into the slot of the reader bound to
        /// the device; a device with no bound reader changes no row. Errors are ignored.
        /// </summary>
        private void updateCardReadersTable(string deviceID, string cardSerialNumber)
        {
            string conn = ConfigurationManager.ConnectionStrings["PrintReleaseConnectionString"].ToString();
            SqlConnection myConnection = new SqlConnection(conn);

            try
            {
                string querystr = 
                    "UPDATE CardReaders " +
                    "SET CurrentCardSerialNumber = @CurrentCardSerialNumber " + 
                    "WHERE CardReaderID = (SELECT Devices.CardReaderID FROM Devices WHERE DeviceID = @DeviceID)";

                var query1 = new SqlCommand(querystr, myConnection);
                query1.Parameters.Add("@DeviceID", SqlDbType.NVarChar).Value = deviceID;
                query1.Parameters.Add("@CurrentCardSerialNumber", SqlDbType.NVarChar).Value = cardSerialNumber;


                using (myConnection)
                {

                    myConnection.Open();
                    query1.ExecuteNonQuery();
                   
                }
            }
            catch (Exception)
            {
    
            }
            finally
            {
                myConnection.Close();
            }
        }

        /// <summary>
        /// Stores or clears the device's LastCardNumber, the serial that auto-learn later links to
        /// a user; errors are ignored.
        /// </summary>
        private void saveLastCardNumber(string deviceID, string cardSerialNumber)
        {
            string conn = ConfigurationManager.ConnectionStrings["PrintReleaseConnectionString"].ToString();
            SqlConnection myConnection = new SqlConnection(conn);

            
            try
            {
                string querystr = "UPDATE Devices SET LastCardNumber = @LastCardNumber WHERE DeviceID = @DeviceID";

                var query1 = new SqlCommand(querystr, myConnection);
                query1.Parameters.Add("@DeviceID", SqlDbType.NVarChar).Value = deviceID;
                query1.Parameters.Add("@LastCardNumber", SqlDbType.NVarChar).Value = cardSerialNumber;


                using (myConnection)
                {

                    myConnection.Open();
                    query1.ExecuteNonQuery();

                }
            }
            catch (Exception)
            {
                
            }
            finally
            {
                myConnection.Close();
            }
        }

        #endregion

        #region Group methods


        /// <summary>
        /// True only when the user's IsGroup value is true; no row, a NULL value, since casting
        /// DBNull to bool throws, or any other error gives false.
        /// </summary>
        private bool isGroup(string userName)
        {

            string conn = ConfigurationManager.ConnectionStrings["PrintReleaseConnectionString"].ToString();
            SqlConnection myConnection = new SqlConnection(conn);

            try
            {
                const string querystr = "SELECT IsGroup FROM Users WHERE UserName = @UserName";

                var query1 = new SqlCommand(querystr, myConnection);
                query1.Parameters.Add("@UserName", SqlDbType.NVarChar).Value = userName;

                using (myConnection)
                {
                    myConnection.Open();

                    object result = query1.ExecuteScalar();

                    if (result != null)
                    {
                        bool groupResult = (bool)result;

                        if (groupResult)
                        {
                            return true;
                        }
                    }

                    return false;
                }
            }
            catch (Exception)
            {
                return false;
            }
            finally
            {
                myConnection.Close();
            }


            
        }

        /// <summary>
        /// Returns the SAM account names of the direct members of a directory group in the domain
        /// from Utils.returnDomain. Nested groups are not expanded, so a member group appears under
        /// its own account name. An unknown group or any failure gives an empty list.
        /// </summary>
        private List<string> getUsersInGroup(string groupName)
        {
            var listOutput = new List<string>();

            try
            {
                Boolean domainFound = false;
                string domain = Utils.returnDomain(ref domainFound);

                using (var context = new PrincipalContext(ContextType.Domain, domain))
                {
                    // The group is found by its name within that domain.
                    var group = GroupPrincipal.FindByIdentity(context, IdentityType.Name, groupName);
                    if (group != null)
                    {
                        foreach (var user in group.GetMembers(false))
                        {
                            listOutput.Add(user.SamAccountName);
                        }

                        group.Dispose();
                    }
                }
            }
            catch (Exception e1)
            {
                Utils.ErrorLog("Getting the users for group " + groupName + ": " + e1.Message + Environment.NewLine + e1.StackTrace);
            }

            return listOutput;
        }


        #endregion
    }
}
