/*
 * Manages print release devices from an admin page. On first load it fills a ComponentArt grid
 * from the Devices table, joined with input queues and card readers, and fills the queue, card
 * reader and platform drop-downs. Grid events delete a device, rebuild the data source or rebind
 * it. Static web methods called from page script save a device, read a device's MAC and model over
 * SNMP, check the licence allowance and send a discover message. Saving writes the row first and
 * then, for embedded platforms, posts messages built by PrintRelease to a URL chosen by platform.
 * Page_Load and every web method except CheckLicenseCount redirect to Login.aspx unless the
 * session flag Active is true.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Net;
using System.Net.NetworkInformation;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;


using System.Threading;
using System.Net.Sockets;
using System.Collections.Generic;
using System.Web.Services;

using PrintReleaseWebService;

using SnmpSharpNet;

using SupportFunctions;
using ExtensionMethods;



namespace PrintReleaseServer
{
    public partial class Devices : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {

            try
            {
                // Branding is forced to Default on every request, so the grid image folders set
                // below always resolve under Branding/Default.
                Session["Branding"] = "Default";

                // Session["Active"] must hold text that bool.Parse accepts, and only true lets the
                // page render. Redirect with true ends the request by throwing
                // ThreadAbortException, which the first catch rethrows.
                if (!bool.Parse(Session["Active"].ToString()))
                {
                    Response.Redirect("Login.aspx", true);
                }
                else
                {

                    wgDevices.ImagesBaseUrl = "Branding/" + Session["Branding"].ToString() + "/images/grid/";
                    wgDevices.PagerImagesFolderUrl = "Branding/" + Session["Branding"].ToString() + "/images/pager/";
                    Title = Application["TabText"].ToString();

                    // The grid and lists are filled only on the first GET. On postbacks the
                    // drop-downs keep their items through view state, and the grid gets its data
                    // again through NeedDataSource.
                    if (!this.Page.IsPostBack)
                    {
                        this.buildGrid();
                        wgDevices.DataBind();
                        GetInputQueues();
                        GetCardReaders();


                        // Each platform enum member becomes one option whose value is its integer
                        // and whose text is its description. That integer is what SaveDevice and
                        // DiscoverDevice compare against the Utils.PlatForms cases.
                        ListItem li = new ListItem();
                        foreach (Utils.PlatForms o in Utils.EnumToList<Utils.PlatForms>())
                        {
                            li = new ListItem();
                            li.Value = ((int)o).ToString();
                            li.Text = o.ToDescription();

                            cmbEmbeddedPlatform.Items.Add(li);
                        }

                       cmbEmbeddedPlatform.Attributes.Add("onChange", "return OnSelectedIndexChange();");

                        
                       

                    }
                }




            }
            catch (ThreadAbortException)
            {
                // the redirect to the login page ends the request here
                throw;
            }
            catch (Exception err)
            {
                // Any other error is logged, and the page renders with whatever was bound before
                // the failure.
                Utils.ErrorLog("SystemSettings:Page_Load - " + err.Message);
            }//EndTry

        }
        /// <summary>
        /// Deletes the row whose DeviceID is read from the grid item. The finally block closes the
        /// connection and rebuilds the grid source, so the grid is re-queried even when the parse
        /// or the delete fails.
        /// </summary>
        protected void wgDevices_DeleteCommand(object sender, ComponentArt.Web.UI.GridItemEventArgs e)
        {
            String cnnString = Application["connectionString"].ToString();
            SqlConnection myConnection = new SqlConnection(cnnString);
            try
            {
                myConnection.Open();
                Int32 deviceID = Int32.Parse(e.Item["DeviceID"].ToString());
                string strSQL = "DELETE FROM Devices WHERE DeviceID = @DeviceID";
                SqlCommand myCommand = new SqlCommand(strSQL, myConnection);
                myCommand.Parameters.Add("@DeviceID", SqlDbType.Int).Value = deviceID;
                myCommand.ExecuteNonQuery();

            }
            catch (Exception oErr)
            {
                Utils.ErrorLog("Devices:wgDevices_DeleteCommand - " + oErr.Message);
            }
            finally
            {
                myConnection.Close();
                // buildGrid opens its own connection, so this one is closed first.
                this.buildGrid();
            }

        }//wgDevices_DeleteCommand
        protected void wgDevices_NeedRebind(object sender, EventArgs e)
        {
            wgDevices.DataBind(); ;
        }
        /// <summary>
        /// The DataSet is not kept between requests, so every request for data re-runs the full
        /// query through buildGrid.
        /// </summary>
        protected void wgDevices_NeedDataSource(object sender, EventArgs e)
        {
            this.buildGrid();
        }
        /// <summary>
        /// Only the new page index is stored here; no rows are reloaded in this handler.
        /// </summary>
        protected void wgDevices_PageIndexChanged(object sender, ComponentArt.Web.UI.GridPageIndexChangedEventArgs e)
        {
            this.wgDevices.CurrentPageIndex = e.NewIndex;
        }
        /// <summary>
        /// Fills the card reader list with a blank first option valued 0, followed by one option
        /// per CardReaders row. SaveDevice relies on 0 meaning no reader through its CardReaderID
        /// &gt; 0 test.
        /// </summary>
        private void GetCardReaders()
        {
            String cnnString = Application["connectionString"].ToString();
            SqlConnection myConnection = new SqlConnection(cnnString);

            try
            {
                cmbCardReader.Items.Clear();
                ListItem oItem = new ListItem();
                oItem.Text = "";
                oItem.Value = "0";
                cmbCardReader.Items.Add(oItem);

                myConnection.Open();
                string strSQL = "SELECT * FROM CardReaders";
                SqlCommand myCommand = new SqlCommand(strSQL, myConnection);
                SqlDataReader myReader = myCommand.ExecuteReader();
                while (myReader.Read())
                {
                    oItem = new ListItem();
                    oItem.Value = myReader["CardReaderID"].ToString();
                    oItem.Text = myReader["Description"].ToString();
                    cmbCardReader.Items.Add(oItem);

                }

            }
            catch (Exception oErr)
            {
                // A database failure leaves only the blank option in the list.
                Utils.ErrorLog("SystemSettings:Page_Load - " + oErr.Message);
            }
            finally
            {
                myConnection.Close();
            }
        }//GetCardReaders
        /// <summary>
        /// Same shape as GetCardReaders: a blank option valued 0, then one InputQueueID and
        /// InputQueue pair per row.
        /// </summary>
        private void GetInputQueues()
        {
            String cnnString = Application["connectionString"].ToString();
            SqlConnection myConnection = new SqlConnection(cnnString);

            try
            {
                cmbInputQueue.Items.Clear();
                ListItem oItem = new ListItem();
                oItem.Text = "";
                oItem.Value = "0";
                cmbInputQueue.Items.Add(oItem);

                myConnection.Open();
                string strSQL = "SELECT * FROM InputQueues";
                SqlCommand myCommand = new SqlCommand(strSQL, myConnection);
                SqlDataReader myReader = myCommand.ExecuteReader();
                while (myReader.Read())
                {
                    oItem = new ListItem();
                    oItem.Value = myReader["InputQueueID"].ToString();
                    oItem.Text = myReader["InputQueue"].ToString();
                    cmbInputQueue.Items.Add(oItem);

                }

            }
            catch (Exception oErr)
            {
                Utils.ErrorLog("SystemSettings:Page_Load - " + oErr.Message);
            }
            finally
            {
                myConnection.Close();
            }

            


        }//GetInputQueues
        /// <summary>
        /// Left outer joins keep a device whose queue or card reader id matches no row, such as 0,
        /// and give it null queue and reader names. The DataSource is assigned only after Fill
        /// succeeds, so a failed query leaves the grid's previous source in place.
        /// </summary>
        private void buildGrid()
        {
            String cnnString = Application["connectionString"].ToString();
            SqlConnection myConnection = new SqlConnection(cnnString);
            DataSet ds = new DataSet();

            try
            {
                myConnection.Open();

                string sqlCmd = @"SELECT     Devices.DeviceID, Devices.Name, Devices.IPAddress, Devices.MACAddress, Devices.Licensed, Devices.ReleaseALL, Devices.AllowPinEntry, Devices.DeviceLock,       Devices.InputQueueID, Devices.CardReaderID, Devices.Comments, CardReaders.Description,Devices.EmbeddedPlatform ,Devices.ServerIPAddress,      InputQueues.InputQueue FROM  Devices LEFT OUTER JOIN    InputQueues ON Devices.InputQueueID = InputQueues.InputQueueID LEFT OUTER JOIN    CardReaders ON Devices.CardReaderID = CardReaders.CardReaderID ";
                SqlDataAdapter dscmd = new SqlDataAdapter(sqlCmd, myConnection);

                dscmd.Fill(ds, "Devices");
               
                wgDevices.DataSource = ds;

            }
            catch (Exception oErr)
            {
                Utils.ErrorLog("Devices:BuildGrid - " + oErr.Message);
            }
            finally
            {
                myConnection.Close();
            }
        }//buildGrid
        //**************  Call Backs


        [WebMethod]
        public static void SaveDevice(string Name, int InputQueueID, string IPAddress, string MACAddress, bool AllowPINEntry, bool ReleaseAll, bool DeviceLock, bool Licensed, int CardReaderID, string Comments, int EmbeddedPlatform, string ServerIPAddress,int DeviceID)
        {
            // as on the page, a caller that is not logged in is sent to the login page and nothing is done
            if (!bool.Parse(HttpContext.Current.Session["Active"].ToString()))
            {
                HttpContext.Current.Response.Redirect("Login.aspx", true);
            }
            

            // Updates the row when DeviceID is above 0, and otherwise inserts a row and takes the
            // new identity. It then messages the device unless the platform is PC. The writes use
            // no transaction and are committed before any message is sent, so a failed send leaves
            // the saved row in place. The error is logged and rethrown to the calling script.
            String cnnString = HttpContext.Current.Application["connectionString"].ToString();
            SqlConnection myConnection = new SqlConnection(cnnString);
            try
            {

                string strSQL;

               
                myConnection.Open();

                //If setting a new default card reader, always set to null all the other records
                //This will only work with one card reader
                if (CardReaderID > 0)
                {
                    // Every device already holding this card reader is reset to 0 before this
                    // device is written, so a reader ends up on at most one device. When the
                    // device being updated already holds the reader, its value is cleared here and
                    // set again by the update below.
                    strSQL = "UPDATE Devices SET CardReaderID = 0 WHERE CardReaderID = @CardReaderID";
                    SqlCommand myCommand = new SqlCommand(strSQL, myConnection);
                    myCommand.Parameters.Add("@CardReaderID", SqlDbType.Int).Value = CardReaderID;
                    myCommand.ExecuteNonQuery();
                }
                if (DeviceID > 0)
                {
                    strSQL = "UPDATE Devices SET Name = @Name,InputQueueID = @InputQueueID, IPAddress = @IPAddress, MACAddress = @MACAddress, Licensed = @Licensed , ReleaseALL = @ReleaseALL,AllowPinEntry = @AllowPinEntry, DeviceLock = @DeviceLock, CardReaderID=@CardReaderID,  Comments = @Comments, EmbeddedPlatform=@EmbeddedPlatform  , ServerIPAddress = @ServerIPAddress WHERE DeviceID = @DeviceID";
                    SqlCommand myCommand = new SqlCommand(strSQL, myConnection);
                    myCommand.Parameters.Add("@Name", SqlDbType.NVarChar).Value = Name;
                    myCommand.Parameters.Add("@InputQueueID", SqlDbType.Int).Value = InputQueueID;
                    myCommand.Parameters.Add("@IPAddress", SqlDbType.NVarChar).Value = IPAddress;
                    myCommand.Parameters.Add("@MACAddress", SqlDbType.NVarChar).Value = MACAddress;

                    myCommand.Parameters.Add("@Licensed", SqlDbType.Bit).Value = Licensed;
                    myCommand.Parameters.Add("@ReleaseAll", SqlDbType.Bit).Value = ReleaseAll;
                    myCommand.Parameters.Add("@AllowPINEntry", SqlDbType.Bit).Value = AllowPINEntry;
                    myCommand.Parameters.Add("@DeviceLock", SqlDbType.Bit).Value = DeviceLock;
                    myCommand.Parameters.Add("@CardReaderID", SqlDbType.Int).Value = CardReaderID;

                    myCommand.Parameters.Add("@DeviceID", SqlDbType.Int).Value = DeviceID;
                    myCommand.Parameters.Add("@Comments", SqlDbType.NVarChar).Value = Comments;
                    myCommand.Parameters.Add("@EmbeddedPlatform", SqlDbType.Int).Value = EmbeddedPlatform;
                    myCommand.Parameters.Add("@ServerIPAddress", SqlDbType.NVarChar).Value = ServerIPAddress;
                    myCommand.ExecuteNonQuery();
                   

                }
                else
                {
                    // SCOPE_IDENTITY returns the identity created by this insert. ExecuteScalar
                    // reads it back as a numeric object, and its text is parsed into DeviceID.
                    strSQL = "INSERT INTO Devices (Name,InputQueueID, IPAddress, MACAddress,  Licensed , ReleaseALL,AllowPinEntry,DeviceLock,CardReaderID,Comments,EmbeddedPlatform, ServerIPAddress )  VALUES (@Name, @InputQueue, @IPAddress, @MACAddress,  @Licensed , @ReleaseALL,@AllowPinEntry, @DeviceLock, @CardReaderID, @Comments ,@EmbeddedPlatform,@ServerIPAddress) ; SELECT SCOPE_IDENTITY();";
                    SqlCommand myCommand = new SqlCommand(strSQL, myConnection);
                    myCommand.Parameters.Add("@Name", SqlDbType.NVarChar).Value = Name;
                    myCommand.Parameters.Add("@InputQueue", SqlDbType.Int).Value = InputQueueID;
                    myCommand.Parameters.Add("@IPAddress", SqlDbType.NVarChar).Value = IPAddress;
                    myCommand.Parameters.Add("@MACAddress", SqlDbType.NVarChar).Value = MACAddress;

                    myCommand.Parameters.Add("@Licensed", SqlDbType.Bit).Value = Licensed;
                    myCommand.Parameters.Add("@ReleaseAll", SqlDbType.Bit).Value = ReleaseAll;
                    myCommand.Parameters.Add("@AllowPINEntry", SqlDbType.Bit).Value = AllowPINEntry;
                    myCommand.Parameters.Add("@DeviceLock", SqlDbType.Bit).Value = DeviceLock;
                    myCommand.Parameters.Add("@CardReaderID", SqlDbType.Int).Value = CardReaderID;
                    myCommand.Parameters.Add("@EmbeddedPlatform", SqlDbType.Int).Value = EmbeddedPlatform;
                    myCommand.Parameters.Add("@Comments", SqlDbType.NVarChar).Value = Comments;
                    myCommand.Parameters.Add("@ServerIPAddress", SqlDbType.NVarChar).Value = ServerIPAddress;
                    // the new row's identity is the device id its messages carry
                    DeviceID = int.Parse(myCommand.ExecuteScalar().ToString());

                   
                }

                // Non-PC platforms start from a deactivate message for this MAC address and device
                // id.
                if ((EmbeddedPlatform != (int)Utils.PlatForms.PC))
                {
                    string URL = "";
                    PrintRelease oPrintRelease = new PrintRelease();
                    string TheMessage = "";
                    TheMessage = oPrintRelease.BuildDeActivateConfigAndLicense(MACAddress, DeviceID.ToString());
                    switch (EmbeddedPlatform)
                    {
                        case (int)Utils.PlatForms.Obrefen:
                            URL = "http://" + IPAddress + ":2506";
                            break;
                        case (int)Utils.PlatForms.Obrefen_39_Plus:
                            URL = "http://" + ServerIPAddress + ":2506/Client.aspx";
                            break;
                        case (int)Utils.PlatForms.Canon:
                            URL = "http://" + IPAddress + "/printrelease/client.xoa";
                            break;
                        case (int)Utils.PlatForms.HP:
                            URL = "http://" + ServerIPAddress + ":2516/HPService/Receiver.aspx";
                            break;
                        case (int)Utils.PlatForms.FXOCommon:
                            URL = "http://" + ServerIPAddress + ":2536/Client.asmx/Receiver";
                            break;
                        case (int)Utils.PlatForms.Ricoh:
                            URL = "http://" + ServerIPAddress + ":2526/Client.aspx";
                            break;
                        case (int)Utils.PlatForms.Kyocera:
                            URL = "http://" + ServerIPAddress + ":2556";
                            break;
                    }//EndSwitch


                    if (URL != "")
                    {
                        // Only Obrefen receives the deactivate message as a separate send,
                        // followed by a three-second pause before the second message.
                        if (EmbeddedPlatform == (int)Utils.PlatForms.Obrefen)
                        {
                            oPrintRelease.sendMessage(TheMessage, URL);
                            Thread.Sleep(3000);
                        }

                        // When Licensed is false, TheMessage is still the deactivate message, so
                        // the send below deactivates the device; an Obrefen device receives it
                        // twice.
                        if (Licensed)
                        {
                            TheMessage = oPrintRelease.BuildActivateConfigAndLicense(MACAddress, DeviceID.ToString(), AllowPINEntry, ReleaseAll, DeviceLock);
                        }

                        oPrintRelease.sendMessage(TheMessage, URL);
                    }//EndIf
                  
                }

               

            }
            catch (Exception oErr)
            {
                Utils.ErrorLog("Devices:SaveDevice - " + oErr.Message);
                throw;
            }
            finally
            {
                
                myConnection.Close();
            }


        }//SaveDevice


        [WebMethod]
        public static string CheckDeviceOK(string IPAddress)
        {
            // Reads two OIDs from the device with SNMP version 1 and community public, and returns
            // "MAC@@Model". An invalid agent or any exception during the query returns an empty
            // string.
            if (!bool.Parse(HttpContext.Current.Session["Active"].ToString()))
            {
                HttpContext.Current.Response.Redirect("Login.aspx", true);
            }

            var returnString = "";

            string Model ="";
            string MacAddress ="";

            try
            {
                // SNMP community name
                string community = "public";

                SimpleSnmp snmp = new SimpleSnmp(IPAddress, community);

                if (snmp.Valid)
                {

                    Dictionary<Oid, AsnType> result = snmp.Get(SnmpVersion.Ver1, new string[] { ".1.3.6.1.2.1.2.2.1.6.1", ".1.3.6.1.2.1.25.3.2.1.3.1" });
                    if (returnString != null)
                    {
                        // Values are matched to fields by OID, so an OID absent from the result
                        // leaves its part empty, as in "@@Model".
                        foreach (KeyValuePair<Oid, AsnType> kvp in result)
                        {
                            if (kvp.Key.Equals(new Oid(".1.3.6.1.2.1.2.2.1.6.1")))
                            {
                                MacAddress = kvp.Value.ToString();

                            }

                            if (kvp.Key.Equals(new Oid(".1.3.6.1.2.1.25.3.2.1.3.1")))
                            {
                                Model = kvp.Value.ToString();

                            }

                        }

                        // The MAC text has its spaces removed before it is joined with the model.
                        MacAddress = MacAddress.Replace(" ", "");

                        returnString = MacAddress + "@@" + Model;

                       
                    }


                }
            }
            catch
            {
            }
            return returnString;

        }//CheckDeviceOK

        [WebMethod]
        public static bool CheckLicenseCount()
        {
            // Has no session check. Returns true only when the licence allows a nonzero number of
            // devices that is greater than the count from GetLicensedDeviceCount. For example, 10
            // allowed and 7 counted gives true, 10 and 10 gives false, and 0 (trial) gives false.
            // Errors are logged and give false.
            bool LicenseDevicesLimitReached = false;
            
            String cnnString = HttpContext.Current.Application["connectionString"].ToString();
            SqlConnection myConnection = new SqlConnection(cnnString);
            
            DateTime LicenseExpires;

            try
            {
                myConnection.Open();
              
     
                int LicensedDevices = Utils.GetLicensedDevices(out LicenseExpires, cnnString);
                if (LicensedDevices > 0) //not trial
                {
               
                    int DevicesCount = Utils.GetLicensedDeviceCount(cnnString);
                      
                    if (LicensedDevices > DevicesCount)
                    {
                        LicenseDevicesLimitReached = true;
                    }//EndIf

                }//EndIf   


            }
            catch (Exception oErr)
            {
                Utils.ErrorLog("Devices:SaveDevice - " + oErr.Message);
            }
            finally
            {
               
                myConnection.Close();
            }

            return LicenseDevicesLimitReached;

        }//CheckLicenseCount


        [WebMethod]
        public static string DiscoverDevice(string ipAddress, string ServeripAddress, int PlatformType)
        {
            // Builds a discover message from an empty first argument and ipAddress, and sends it
            // to the same per-platform URL as SaveDevice. PC and unlisted platforms send nothing.
            // Always returns an empty string, and failures are only logged.
            if (!bool.Parse(HttpContext.Current.Session["Active"].ToString()))
            {
                HttpContext.Current.Response.Redirect("Login.aspx", true);
            }

            var returnString = "";


            try
            {

                PrintRelease oPrintRelease = new PrintRelease();
                string TheMessage = oPrintRelease.BuildDiscover("", ipAddress);

              

                string URL="";

                switch (PlatformType)
                {
                    case (int)Utils.PlatForms.Obrefen:
                        URL = "http://" + ipAddress + ":2506";
                        break;
                    case (int)Utils.PlatForms.Obrefen_39_Plus:
                        URL = "http://" + ServeripAddress + ":2506/Client.aspx";
                        break;
                    case (int)Utils.PlatForms.Canon:
                        URL = "http://" + ipAddress + "/printrelease/client.xoa";
                        break;
                    case (int)Utils.PlatForms.HP:
                        URL = "http://" + ServeripAddress + ":2516/HPService/Receiver.aspx";
                        break;
                    case (int)Utils.PlatForms.FXOCommon:
                        URL = "http://" + ServeripAddress + ":2536/Client.asmx/Receiver";
                        break;
                    case (int)Utils.PlatForms.Ricoh:
                        URL = "http://" + ServeripAddress + ":2526/Client.aspx";
                        break;
                    case (int)Utils.PlatForms.Kyocera:
                        URL = "http://" + ServeripAddress + ":2556";
                        break;
                   
                }//EndSwitch

                if (URL != "")
                {
                    oPrintRelease.sendMessage(TheMessage, URL);
                }


            }
            catch (Exception oErr)
            {
                Utils.ErrorLog("Devices:DiscoverDevice - " + oErr.Message);
            }
            return returnString;

        }//DiscoverDevice
    }
}
