/*
 * Runs as a Windows service that, on start, can watch the print event log to record print jobs,
 * hosts the WebSite folder through a Cassini web server, clears stored card serial numbers, starts
 * a smart card listener and switches off server file pooling. Two timers then keep working on
 * their own: one hands job deletion to Utils.CheckJobsToDelete every five minutes, the other sends
 * activation messages to licensed devices every minute when the license check passes. OnStart
 * reads connectionString first, and every database step after it, including both timer handlers,
 * depends on that field. OnStop shuts down the web server, the listener and the event log watcher
 * in that order.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Diagnostics.Eventing.Reader;
using System.Configuration;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Net.NetworkInformation;
using System.Printing;
using System.Reflection;
using System.ServiceProcess;
using System.Threading;
using Microsoft.Win32;
using PrintReleaseWebService;
using SupportFunctions;
using System.Timers;

namespace PrintReleaseHostingService
{
	public class HostingService : ServiceBase
	{
		private IContainer components;

        /// <summary>
        /// Passed as the first argument to each Utils.DebugLog call in this class.
        /// </summary>
        private bool Debug = false;

		/// <summary>
		/// Created and started in OnStart; OnStop stops it and sets it to null, so a second stop
		/// skips it.
		/// </summary>
		private Cassini.Server server;

		private string connectionString;

		/// <summary>
		/// The print server's logging setting as it was before OnStart changed it, so OnStop can
		/// write it back.
		/// </summary>
		private PrintServerEventLoggingTypes CurrentEventLogType;

		private PrintServer CurrentServer;

		/// <summary>
		/// Set only on the OS version 5.x (minor above 0) and 6.0 path of OnStart.
		/// </summary>
		private EventLog myNewLog;

		/// <summary>
		/// Set only on the OS version 6.1 path of OnStart; OnStop uses it to tell whether the
		/// logging setting must be restored.
		/// </summary>
		private EventLogWatcher watcher;

		private SmartCardListener myListener;

		protected override void Dispose(bool disposing)
		{
			if (disposing && this.components != null)
			{
				this.components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.ServiceName = "BITS Print Release Hosting Service";
		}

        /// <summary>
        /// The port and virtual path below are handed to the Cassini server in OnStart.
        /// </summary>
        private int hostingPortNumber = 2505;

		private string virtualDirectory = "/PrintReleaseWebService";

		/// <summary>
		/// Resolves to a WebSite folder beside the running service assembly, so the web application
		/// must be deployed there.
		/// </summary>
		private string webApplicationPath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "WebSite");

        /// <summary>
        /// Both timers raise Elapsed on thread-pool threads, so their handlers can run at the same
        /// time as each other.
        /// </summary>
        System.Timers.Timer DeleteJobTimer = new System.Timers.Timer();
        System.Timers.Timer ActivateDeviceTimer = new System.Timers.Timer();
	    public HostingService()
		{
			this.InitializeComponent();
		}

        /// <summary>
        /// 
        /// </summary>
        /// <param name="args"></param>
		protected override void OnStart(string[] args)
		{
            // The whole start sits in one try: any exception is logged and OnStart returns
            // normally, so the service reports started while every step after the failing one,
            // such as the web server, listener or timers, is skipped.
            try
            {
                Utils.DebugLog(Debug, "OnStart beginning");

                // If no connection string of this name is configured, the indexer yields null and
                // this line throws, which ends startup through the outer catch.
                this.connectionString = ConfigurationManager.ConnectionStrings["PrintReleaseConnectionString"].ConnectionString;
                
                Utils.DebugLog(Debug, "OnStart Checking License Count");
                // bool.Parse accepts only "true" or "false" in any case; any other stored value
                // throws and ends startup.
                if (bool.Parse(Utils.GetParam("LogAllPrinting", "false", this.connectionString)))
                {
                    Utils.DebugLog(Debug, "LogAllPrinting Enabled");
                    this.CurrentServer = new PrintServer();
                    this.CurrentEventLogType = this.CurrentServer.EventLog;
                    // Only an errors-only or warnings-only setting is switched to success events;
                    // any other setting is left as it is.
                    if ((this.CurrentEventLogType == PrintServerEventLoggingTypes.LogPrintingErrorEvents) | (this.CurrentEventLogType == PrintServerEventLoggingTypes.LogPrintingWarningEvents))
                    {
                        this.CurrentServer.EventLog = PrintServerEventLoggingTypes.LogPrintingSuccessEvents;
                    }

                    Int32 myMajorOSVersion = Environment.OSVersion.Version.Major;
                    Int32 myMinorOSVersion = Environment.OSVersion.Version.Minor;
                    // Major 5 with minor above 0, or 6.0, uses the classic System log; 6.1 uses
                    // the operational channel; every other version only logs an error, so no job
                    // logging is set up, but startup continues.
                    if ((myMajorOSVersion == 5 && myMinorOSVersion > 0) || (myMajorOSVersion == 6 && myMinorOSVersion == 0))
                    {
                        // XP or Vista OS
                        this.myNewLog = new EventLog("system", ".", "Print");
                        this.myNewLog.EntryWritten += new EntryWrittenEventHandler(this.OnEntryWritten);
                        this.myNewLog.EnableRaisingEvents = true;
                        Utils.DebugLog(Debug, "Logging XP/Vista/2003");
                    }
                    else if (myMajorOSVersion == 6 && myMinorOSVersion == 1)
                    {
                        try
                        {
                            // A failure to create this key is logged and the watcher below is
                            // still set up.
                            RegistryKey myRegKey = Registry.LocalMachine.CreateSubKey(@"SYSTEM\CurrentControlSet\services\eventlog\Microsoft-Windows-PrintService/Operational");
                        }
                        catch (Exception ex)
                        {
                            Utils.ErrorLog("Error - Adding Registry key for Print Logging : " + ex.Message);
                        }

                        // A query with only a log name delivers every event written to that
                        // channel; EventLogEventRead does the filtering.
                        EventLogQuery query = new EventLogQuery("Microsoft-Windows-PrintService/Operational", PathType.LogName);
                        this.watcher = new EventLogWatcher(query);
                        this.watcher.EventRecordWritten += new EventHandler<EventRecordWrittenEventArgs>(this.EventLogEventRead);
                        this.watcher.Enabled = true;
                        Utils.DebugLog(Debug, "Logging 7/2008");
                    }
                    else
                    {
                        Utils.ErrorLog("Not a supported OS");
                    }

                }
                else
                {
                    Utils.DebugLog(Debug, "LogAllPrinting Not Enabled");
                }
                
                Utils.DebugLog(Debug, "Launching from path " + this.webApplicationPath);
                this.server = new Cassini.Server(this.hostingPortNumber, this.virtualDirectory, this.webApplicationPath);
                this.server.Start();

                Utils.DebugLog(Debug, "Creating Listener " + this.webApplicationPath);

                SqlConnection myConnection = new SqlConnection(this.connectionString);
                // Clears CurrentCardSerialNumber on every card reader row before the listener
                // starts; a database failure here is logged and startup goes on.
                string mySql = "UPDATE CardReaders SET CurrentCardSerialNumber=''";
                SqlCommand myCommand = new SqlCommand(mySql, myConnection);

                try
                {
                    using (myConnection)
                    {
                        myConnection.Open();

                        myCommand.ExecuteNonQuery();
                    }
                }
                catch (Exception ex)
                {
                    Utils.ErrorLog("Error clearing card readers : " + ex.Message);
                }
                finally
                {
                    myConnection.Close();
                }

                this.myListener = new SmartCardListener(Dns.GetHostName(),6320, 0);
                this.myListener.StartListening();

                // Runs before the timers are created, so a spooler restart inside it delays the
                // first timer tick.
                DisableServerFilePooling();
                Utils.DebugLog(Debug, "Creating Delete Timer" + this.webApplicationPath);
                DeleteJobTimer.Elapsed += new ElapsedEventHandler(DeleteJobTimer_Elapsed);
                DeleteJobTimer.Interval = 300000;//5 min
                DeleteJobTimer.Enabled = true;


                // ActivateDevices pauses one second per Obrefen or HP device, so a long device list
                // can outlast this one-minute interval.
                ActivateDeviceTimer.Elapsed += new ElapsedEventHandler(ActivateDeviceTimer_Elapsed);
                ActivateDeviceTimer.Interval = 60000;//1 min
                ActivateDeviceTimer.Enabled = true;

            }
            catch (Exception ex)
            {
                Utils.ErrorLog("Error Starting Service : " + ex.Message);
            }
		}

        /// <summary>
        /// Activation runs only when CheckLicenseCount returns true. An exception inside that check
        /// makes it return false, so "License Count Exceeded" is then logged as well. Any exception
        /// from the activation pass is dropped, and the next tick retries a minute later.
        /// </summary>
        void ActivateDeviceTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            try
            {
                if (CheckLicenseCount(this.connectionString))
                {
                    ActivateDevices(this.connectionString);
                }
                else
                {
                    Utils.ErrorLog("License Count Exceeded - Devices not activated");
                }
            }
            catch (Exception)
            {
                //ignore
            }

        }

        /// <summary>
        /// Has no try of its own; with System.Timers.Timer an exception thrown from Elapsed is
        /// swallowed by the timer and the next tick runs as usual.
        /// </summary>
        void DeleteJobTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            Utils.CheckJobsToDelete(this.connectionString);
        }

		/// <summary>
		/// The whole stop shares one empty catch, so a failure in one step silently skips the steps
		/// after it.
		/// </summary>
		protected override void OnStop()
		{
            try
            {
                if (this.server != null)
                {
                    this.server.Stop();
                    this.server = null;
                }

                if (this.myListener != null)
                {
                    // Ends the listener thread, which closes UDP 6320.
                    this.myListener.EndListening();
                }

                if (this.watcher != null)
                {
                    this.watcher.Enabled = false;
                    // Writes back the logging setting saved in OnStart; this only happens when the
                    // 6.1 watcher path was used.
                    this.CurrentServer.EventLog = this.CurrentEventLogType;
                    this.watcher.Dispose();
                }



            }
            catch
            {
            }
		}

        /// <summary>
        /// Handles records from the operational channel and logs only those with Id 307. From each
        /// such record it reads user (index 1), printer (2), port (3), document (4), machine (5),
        /// copies (6) and pages (7). Jobs whose machine name begins with two backslashes are not
        /// logged. A missing property or a non-numeric count throws, and the error is logged by the
        /// catch below.
        /// </summary>
        private void EventLogEventRead(object obj, EventRecordWrittenEventArgs arg)
        {
            try
            {
                Utils.DebugLog(Debug, "EventLogEventRead Called");
                if (arg.EventRecord != null)
                {
                    if (arg.EventRecord.Id == 307)
                    {
                        string myUserName;
                        string myPrinterName;
                        string myDocument;
                        string myMachineName = arg.EventRecord.Properties[5].Value.ToString();
                        if (!myMachineName.StartsWith(@"\\"))
                        {
                            myUserName = arg.EventRecord.Properties[1].Value.ToString();
                            myPrinterName = arg.EventRecord.Properties[2].Value.ToString();
                            string myPort = arg.EventRecord.Properties[3].Value.ToString();
                            myDocument = arg.EventRecord.Properties[4].Value.ToString();
                            Int32 myPageCount;
                            Int32 myCopyCount;
                            myCopyCount = Int32.Parse(arg.EventRecord.Properties[6].Value.ToString());
                            myPageCount = Int32.Parse(arg.EventRecord.Properties[7].Value.ToString());
                            Utils.LogJob(myDocument, myUserName, myPrinterName, myPort, myMachineName, myPageCount, myCopyCount, 5, "", "", this.connectionString);
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                Utils.ErrorLog("EventLogEventRead : " + exc.Message);
            }
        }

        /// <summary>
        /// Handles classic System log entries. Only entries whose source is Print and whose low 16
        /// bits of InstanceId equal 10 are used; for example 0x4000000A masked with 0xffff gives
        /// 10. Replacement strings are read as user (1), printer (2), document (3), machine (4),
        /// copies (5) and pages (6). No port is available here, so an empty one is passed.
        /// </summary>
        void OnEntryWritten(object source, EntryWrittenEventArgs e)
        {
            try
            {
                Utils.DebugLog(Debug, "OnEntryWritten Called");
                if (((e.Entry != null) && e.Entry.Source.Equals("Print", StringComparison.InvariantCultureIgnoreCase)) && ((e.Entry.InstanceId & 0xffffL) == 10L))
                {
                    string myUserName;
                    string myPrinterName;
                    string myMachineName;
                    string myDocument;
                    Int32 myPageCount;
                    Int32 myCopyCount;
                    string[] replacementStrings = e.Entry.ReplacementStrings;
                    myMachineName = replacementStrings[4];
                    if (!myMachineName.StartsWith(@"\\"))
                    {
                        myUserName = replacementStrings[1];
                        myPrinterName = replacementStrings[2];
                        myDocument = replacementStrings[3];
                        myCopyCount = Int32.Parse(replacementStrings[5]);
                        myPageCount = Int32.Parse(replacementStrings[6]);
                        Utils.LogJob(myDocument, myUserName, myPrinterName, "", myMachineName, myPageCount, myCopyCount, 5, "", "", this.connectionString);
                    }
                }

            }
            catch (Exception exp)
            {
                Utils.ErrorLog("On Entry Written : " + exp.Message);
            }
        }

        /// <summary>
        /// Returns true only when the count from Utils.GetLicensedDevices is at least the count
        /// from Utils.GetLicensedDeviceCount. For example, 3 and 5 give false, while 5 and 5 give
        /// true. Any exception is logged and gives false. The opened connection is not passed to
        /// either Utils call, which take the connection string instead.
        /// </summary>
        public static bool CheckLicenseCount(string connectionString)
        {
            SqlConnection myConnection = new SqlConnection(connectionString);
            bool myCheck = false;
            DateTime myExpiryDate = new DateTime();
            try
            {
                using (myConnection)
                {
                    myConnection.Open();
                    int myDevices = Utils.GetLicensedDevices(out myExpiryDate, connectionString);
                    int myMaxDevices = Utils.GetLicensedDeviceCount(connectionString);
                    if (myDevices >= myMaxDevices)
                    {
                        myCheck =true;
                    }
                    
                }
            }
            catch (Exception ex)
            {
                Utils.ErrorLog("Devices:SaveDevice - " + ex.Message);
            }
            finally
            {
                myConnection.Close();
            }
            return myCheck;
        }

        /// <summary>
        /// Reads every licensed device on the five listed platforms. For each one it builds the
        /// receiver URL for its platform and sends an activation message to it, preceded by a
        /// discover message for two of the platforms. Any exception ends the whole pass for the
        /// remaining rows and is logged.
        /// </summary>
        private void ActivateDevices(string connectionString)
        {
            SqlConnection myConnection = new SqlConnection(connectionString);
            try
            {
                // The parameters bind EmbeddedPlatform codes 2, 4, 5, 6 and 7.
                string mySql = "SELECT * FROM Devices WHERE Licensed = 1 AND (EmbeddedPlatform = @Obrefen OR EmbeddedPlatform = @Sharp OR EmbeddedPlatform = @HP OR EmbeddedPlatform = @KM OR EmbeddedPlatform = @KMEmb)";
                SqlCommand myCommand = new SqlCommand(mySql, myConnection);
                myCommand.Parameters.Add("@Obrefen", SqlDbType.Int).Value = 2;
                myCommand.Parameters.Add("@Sharp", SqlDbType.Int).Value = 4;
                myCommand.Parameters.Add("@HP", SqlDbType.Int).Value = 5;
                myCommand.Parameters.Add("@KM", SqlDbType.Int).Value = 6;
                myCommand.Parameters.Add("@KMEmb", SqlDbType.Int).Value = 7;

                using (myConnection)
                {
                    myConnection.Open();

                    PrintRelease myPrintRelease = new PrintRelease();
                    string myUriString = "";
                    SqlDataReader myReader = myCommand.ExecuteReader();
                    while (myReader.Read())
                    {
                        // Each flag is parsed from the column's text form; a NULL column becomes
                        // an empty string, which bool.Parse rejects, and that ends the loop.
                        bool pinCode = bool.Parse(myReader["AllowPinEntry"].ToString());
                        string myMacAddress = myReader["MacAddress"].ToString();
                        string myDeviceId = myReader["DeviceID"].ToString();
                        bool releaseAll = bool.Parse(myReader["ReleaseAll"].ToString());
                        bool pinLogon = bool.Parse(myReader["DeviceLock"].ToString());
                        bool licensed = bool.Parse(myReader["Licensed"].ToString());
                        int embeddedPlatform = int.Parse(myReader["EmbeddedPlatform"].ToString());
                        string myDeviceIPAddress = myReader["IPAddress"].ToString();
                        // The query already limits rows to Licensed = 1, so this test passes for
                        // every row read.
                        if (licensed)
                        {
                            switch ((int)myReader["EmbeddedPlatform"])
                            {
                                case (int)Utils.Platforms.Obrefen:
                                    myUriString = "http://" + myReader["ServerIPAddress"].ToString() + ":2506/Client.aspx";
                                    break;
                                case (int)Utils.Platforms.Sharp:
                                    myUriString = "http://" + myReader["ServerIPAddress"].ToString() + ":2536/Client.asmx/Receiver";
                                    break;
                                case (int)Utils.Platforms.HP_5:
                                    myUriString = "http://" + myReader["ServerIPAddress"].ToString() + ":2516/HPService/Receiver.aspx";
                                    break;
                                case (int)Utils.Platforms.KM:
                                    myUriString = "http://" + myReader["ServerIPAddress"].ToString() + ":2526/Client.aspx";
                                    break;
                                case (int)Utils.Platforms.KMEmbedded:
                                    myUriString = "http://" + myReader["ServerIPAddress"].ToString() + ":2556";
                                    break;
                                default:
                                    break;
                            }

                            // Obrefen and HP devices get a discover message first, then a one-second
                            // pause on this timer thread before activation.
                            if (embeddedPlatform.Equals((int)Utils.Platforms.Obrefen) || embeddedPlatform.Equals((int)Utils.Platforms.HP_5))
                            {
                                string myDiscoverMessage = myPrintRelease.BuildDiscover("", myDeviceIPAddress);
                                if (!string.IsNullOrEmpty(myUriString))
                                {
                                    myPrintRelease.sendMessage(myDiscoverMessage, myUriString);
                                }
                                Thread.Sleep(1000);
                            }

                            // Built from the device's MAC address and ID plus the three flags read
                            // above, and sent only when a URL was chosen.
                            string myActivateMessage = myPrintRelease.BuildActivateConfigAndLicense(myMacAddress, myDeviceId, pinCode, releaseAll, pinLogon);

                            if (!string.IsNullOrEmpty(myUriString))
                            {
                                myPrintRelease.sendMessage(myActivateMessage, myUriString);
                            }
                        }
                    }

                }
            }
            catch (Exception exc)
            {
                Utils.ErrorLog("ActivateDevices : " + exc.Message);
            }
            finally
            {
                myConnection.Close();
            }

        }

        /// <summary>
        /// On a server product type, sets the spooler's DisableServerFilePooling value and restarts
        /// the Print Spooler service; every other product type, including WinNT, is left unchanged.
        /// Any failure is logged and not rethrown, so OnStart continues.
        /// </summary>
        private void DisableServerFilePooling()
        {
            try
            {
                // If the key or value is missing, this line throws, and the outer catch logs it.
                string productType = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Control\ProductOptions").GetValue("ProductType").ToString();
                if (productType.Equals("ServerNT", StringComparison.InvariantCultureIgnoreCase))
                {
                    RegistryKey myRegKey = Registry.LocalMachine.CreateSubKey(@"SYSTEM\CurrentControlSet\Control\Print");
                    myRegKey.SetValue("DisableServerFilePooling", 1, RegistryValueKind.DWord);

                    try
                    {
                        // Stops and then starts the spooler, each time waiting with no timeout, so
                        // OnStart does not continue until the spooler reports Running again.
                        ServiceController ctl = new ServiceController("Print Spooler");
                        ctl.Stop();
                        ctl.WaitForStatus(ServiceControllerStatus.Stopped);
                        ctl.Start();
                        ctl.WaitForStatus(ServiceControllerStatus.Running);
                    }
                    catch(Exception ex)
                    {
                        Utils.ErrorLog("Error Restarting Print Spooler : " + ex.Message);
                    }
                }
                else if (productType.Equals("WinNT", StringComparison.InvariantCultureIgnoreCase))
                {
                    //ignore - client OS
                }
            }
            catch (Exception ex)
            {
                Utils.ErrorLog("Error Disable Server File Pooling : " + ex.Message);
            }
        }
	}
}
