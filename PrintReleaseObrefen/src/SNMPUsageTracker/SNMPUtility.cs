/*
 * Reads page, copy, fax and scan counters, a busy status, and authentication, prompt, local-logon
 * and feature-lock settings from one network printing device over SNMP v2c using SnmpSharpNet's
 * SimpleSnmp, and writes settings back with a separate write community. Every query opens a fresh
 * SimpleSnmp to the instance's address, so setIPAddress has to come before any query unless the
 * loopback default is meant. userLogin snapshots thirteen counters into static fields, and
 * userLogout reads the same counters again and returns the differences, so the two must run in
 * that order. Failures are caught inside the query methods and show up only as negative counts,
 * false, an empty dictionary or partly filled output lists.
 */
using System;
using System.Collections.Generic;
using SnmpSharpNet;

namespace SNMPUsageTracker
{
    /// <summary>
    /// Instances differ only in their device address; the community strings, SNMPv3 credentials,
    /// login flag and counter baselines are static, so every instance shares them.
    /// </summary>
    public class SNMPUtility
    {
        /// <summary>
        /// Target of every Get and Set in the class; it starts as the loopback address until
        /// setIPAddress replaces it, and nothing checks the format of the new value.
        /// </summary>
        string ipaddress = "127.0.0.1";
        /// <summary>
        /// Read community handed to every SimpleSnmp that performs a Get; all Set calls use
        /// writeCommunity instead.
        /// </summary>
        static string community = "public"; 
        // the community that settings are written with: appSettings SnmpWriteCommunity, else "private"
        static string writeCommunity = System.Configuration.ConfigurationManager.AppSettings["SnmpWriteCommunity"] ?? "private";
        /// <summary>
        /// Tested by userLogin, which takes a snapshot only while this is false; being static, it
        /// is a single flag for all instances.
        /// </summary>
        static bool userloggedin = false;
        /// <summary>
        /// SNMPv3 user and passphrases kept in static fields, so a value set through one instance
        /// is seen through every other; the sessions built in this class are v2c SimpleSnmp
        /// sessions created from the community strings.
        /// </summary>
        static string snmpVer3UserName = "";
        static string snmpVer3AuthPass = "";
        static string snmpVer3PrivPass = "";

        /// <summary>
        /// Leaves the target at the default address; call setIPAddress before querying a real
        /// device.
        /// </summary>
        public SNMPUtility()
        {


        }

        /// <summary>
        /// Only changes where later calls go; it does not contact the device and does not reset the
        /// static baselines taken by userLogin.
        /// </summary>
        public void setIPAddress(string address)
        {
            ipaddress = address;
        }

        public string getIPAddress()
        {
            return ipaddress;
        }

        #region SNMP V3 authentication
        public void setsnmpVer3UserName(string username)
        {
            snmpVer3UserName = username;
        }
         public string getsnmpVer3UserName()
        {
            return snmpVer3UserName;
        }
        public void setsnmpVer3AuthPass(string password)
        {
            snmpVer3AuthPass = password;
        }
        public string getsnmpVer3AuthPass()
        {
            return snmpVer3AuthPass;
        }
         public void setsnmpVer3PrivPass(string password)
        {
            snmpVer3PrivPass = password;
        }
        public string getsnmpVer3PrivPass()
        {
            return snmpVer3PrivPass;
        }
        #endregion

        #region OID Groups
        /// <summary>
        /// Baselines written by userLogin and subtracted by userLogout; as static fields they
        /// belong to no particular device, so the latest successful userLogin on any instance sets
        /// the values that every instance's userLogout subtracts from. Before any login they are 0,
        /// so userLogout then returns the device's absolute counters.
        /// </summary>
        public static int totalpagecount = 0;
        public static int colorsinglecopycount = 0;
        public static int colorduplexcopycount = 0;
        public static int bwsinglecopycount = 0;
        public static int bwduplexcopycount = 0;
        public static int colorsingleprintcount = 0;
        public static int colorduplexprintcount = 0;
        public static int colorlargeprintcount = 0;
        public static int bwsingleprintcount = 0;
        public static int bwduplexprintcount = 0;
        public static int bwlargeprintcount = 0;
        public static int faxcount = 0;
        public static int scancount = 0;
        #endregion

        #region Usage retrieval
        /// <summary>
        /// Reads one counter with a single v2c Get and parses the returned value as an int; it is
        /// the first reading in both userLogin and userLogout and is stored as the TotalPageCount
        /// baseline.
        /// </summary>
        public int getTotalPageCount()
        {
            // This local hides the static field of the same name, so calling the getter never
            // changes the baseline; only userLogin assigns the static one.
            int totalpagecount = -1;
            try
            {
                SimpleSnmp snmp = new SimpleSnmp(ipaddress, community);

                Dictionary<Oid, AsnType> result = snmp.Get(SnmpVersion.Ver2, new string[] { ".1.3.6.1.4.1.253.8.53.13.2.1.6.1.20.1" });

                if (result == null)
                {
                    // A null response gives -10 here rather than the -1 the other getters use;
                    // readCount treats both as missing because both are below zero.
                    return -10;
                }


                // With a single OID requested, the loop just takes that entry's value; if several
                // entries came back, the last one enumerated would win.
                foreach (KeyValuePair<Oid, AsnType> entry in result)
                {
                   totalpagecount = int.Parse(entry.Value.ToString());               
                }
            }
            catch (Exception e)
            {
                // Any exception, including int.Parse failing on a value that is not an integer
                // string, falls through to return the initial -1.
                e.GetBaseException();

            }
            return totalpagecount;
        }

        /// <summary>
        /// Pattern shared by the counter getters below: start at -1, do one v2c Get with the read
        /// community, return -1 on a null response, otherwise parse the entry's text as an int. A
        /// network error or non-numeric value is caught, so the caller always gets a number and
        /// must treat anything negative as no reading. This one supplies the colorsinglecopycount
        /// baseline and the ColorSingleCopyCount logout entry.
        /// </summary>
        public int getColorSingleCopyCount()
        {
            int result = -1;
            Dictionary<Oid, AsnType> snmpdata = null;

            try
            {
                SimpleSnmp snmp = new SimpleSnmp(ipaddress, community);

                //Bizhub device oid
                snmpdata = snmp.Get(SnmpVersion.Ver2, new string[] { ".1.3.6.1.4.1.253.8.53.13.2.1.6.103.20.25" });

                if (snmpdata == null)
                {
                    return -1;
                }

                foreach (KeyValuePair<Oid, AsnType> entry in snmpdata)
                {
                    result = int.Parse(entry.Value.ToString());
                }
                
            }
            catch (Exception e)
            {
                e.GetBaseException();

            }
            return result;
        }

        /// <summary>
        /// Same read-and-parse pattern against its own OID; feeds bwsinglecopycount at login and
        /// the B&amp;WSingleCopyCount entry at logout.
        /// </summary>
        public int getBWSingleCopyCount()
        {
            int result = -1;
            Dictionary<Oid, AsnType> snmpdata = null;

            try
            {
                SimpleSnmp snmp = new SimpleSnmp(ipaddress, community);

                //Bizhub device oid
                snmpdata = snmp.Get(SnmpVersion.Ver2, new string[] { ".1.3.6.1.4.1.253.8.53.13.2.1.6.103.20.3" });


                if (snmpdata == null)
                {
                    return -1;
                }


                foreach (KeyValuePair<Oid, AsnType> entry in snmpdata)
                {
                    result = int.Parse(entry.Value.ToString());
                }
                
            }
            catch (Exception e)
            {
                e.GetBaseException();

            }
            return result;
        }


        /// <summary>
        /// Same read-and-parse pattern; feeds colorduplexcopycount at login and the
        /// ColorDuplexCopyCount entry at logout.
        /// </summary>
        public int getColorDuplexCopyCount()
        {
            int result = -1;
            Dictionary<Oid, AsnType> snmpdata = null;

            try
            {
                SimpleSnmp snmp = new SimpleSnmp(ipaddress, community);

                //Bizhub device oid SNMP OID
                snmpdata = snmp.Get(SnmpVersion.Ver2, new string[] { ".1.3.6.1.4.1.253.8.53.13.2.1.6.103.20.27" });


                if (snmpdata == null)
                {
                    return -1;
                }


                foreach (KeyValuePair<Oid, AsnType> entry in snmpdata)
                {
                    result = int.Parse(entry.Value.ToString());
                }
                
            }
            catch (Exception e)
            {
                e.GetBaseException();

            }
            return result;
        }

        /// <summary>
        /// Same read-and-parse pattern; feeds bwduplexcopycount at login and the
        /// B&amp;WDuplexCopyCount entry at logout.
        /// </summary>
        public int getBWDuplexCopyCount()
        {
            int result = -1;
            Dictionary<Oid, AsnType> snmpdata = null;

            try
            {
                SimpleSnmp snmp = new SimpleSnmp(ipaddress, community);

                //Bizhub device oid
                snmpdata = snmp.Get(SnmpVersion.Ver2, new string[] { ".1.3.6.1.4.1.253.8.53.13.2.1.6.103.20.5" });


                if (snmpdata == null)
                {
                    return -1;
                }


                foreach (KeyValuePair<Oid, AsnType> entry in snmpdata)
                {
                    result = int.Parse(entry.Value.ToString());
                }
                
            }
            catch (Exception e)
            {
                e.GetBaseException();

            }
            return result;
        }

        /// <summary>
        /// Same read-and-parse pattern, but userLogin and userLogout do not call it, so this
        /// counter has no baseline and no entry in the logout dictionary; callers get the device's
        /// raw value or -1.
        /// </summary>
        public int getBWLargeCopyCount()
        {
            int result = -1;
            Dictionary<Oid, AsnType> snmpdata = null;

            try
            {
                SimpleSnmp snmp = new SimpleSnmp(ipaddress, community);


                //Bizhub device oid
                snmpdata = snmp.Get(SnmpVersion.Ver2, new string[] { ".1.3.6.1.4.1.253.8.53.13.2.1.6.103.20.6" });

                if (snmpdata == null)
                {
                    return -1;
                }


                foreach (KeyValuePair<Oid, AsnType> entry in snmpdata)
                {
                    result = int.Parse(entry.Value.ToString());
                }
                
            }
            catch (Exception e)
            {
                e.GetBaseException();

            }
            return result;
        }

        /// <summary>
        /// Like getBWLargeCopyCount, this reading is outside the login/logout snapshot and is only
        /// returned raw.
        /// </summary>
        public int getColorLargeCopyCount()
        {
            int result = -1;
            Dictionary<Oid, AsnType> snmpdata = null;

            try
            {
                SimpleSnmp snmp = new SimpleSnmp(ipaddress, community);

                //Bizhub device oid
                snmpdata = snmp.Get(SnmpVersion.Ver2, new string[] { ".1.3.6.1.4.1.253.8.53.13.2.1.6.103.20.28" });

                if (snmpdata == null)
                {
                    return -1;
                }


                foreach (KeyValuePair<Oid, AsnType> entry in snmpdata)
                {
                    result = int.Parse(entry.Value.ToString());
                }
                
            }
            catch (Exception e)
            {
                e.GetBaseException();

            }
            return result;
        }

        /// <summary>
        /// Same read-and-parse pattern on the print branch of the OID tree; feeds
        /// colorsingleprintcount at login and ColorSinglePrintCount at logout.
        /// </summary>
        public int getColorSinglePrintCount()
        {
            int result = -1;
            Dictionary<Oid, AsnType> snmpdata = null;

            try
            {
                SimpleSnmp snmp = new SimpleSnmp(ipaddress, community);

                //Bizhub device oid
                snmpdata = snmp.Get(SnmpVersion.Ver2, new string[] { ".1.3.6.1.4.1.253.8.53.13.2.1.6.1.20.29" });

                if (snmpdata == null)
                {
                    return -1;
                }

                foreach (KeyValuePair<Oid, AsnType> entry in snmpdata)
                {
                    result = int.Parse(entry.Value.ToString());
                }
            }
            catch (Exception e)
            {
                e.GetBaseException();

            }
            return result;
        }


        /// <summary>
        /// Same pattern; feeds colorduplexprintcount at login and ColorDuplexPrintCount at logout.
        /// </summary>
        public int getColorDuplexPrintCount()
        {
            int result = -1;
            Dictionary<Oid, AsnType> snmpdata = null;

            try
            {
                SimpleSnmp snmp = new SimpleSnmp(ipaddress, community);

                //Bizhub device oid
                snmpdata = snmp.Get(SnmpVersion.Ver2, new string[] { ".1.3.6.1.4.1.253.8.53.13.2.1.6.1.20.31" });

                if (snmpdata == null)
                {
                    return -1;
                }


                foreach (KeyValuePair<Oid, AsnType> entry in snmpdata)
                {
                    result = int.Parse(entry.Value.ToString());
                }
            }
            catch (Exception e)
            {
                e.GetBaseException();

            }
            return result;
        }

        /// <summary>
        /// Same pattern; feeds colorlargeprintcount at login and ColorLargePrintCount at logout.
        /// </summary>
        public int getColorLargePrintCount()
        {
            int result = -1;
            Dictionary<Oid, AsnType> snmpdata = null;

            try
            {
                SimpleSnmp snmp = new SimpleSnmp(ipaddress, community);

                //Bizhub device oid
                snmpdata = snmp.Get(SnmpVersion.Ver2, new string[] { ".1.3.6.1.4.1.253.8.53.13.2.1.6.1.20.43" });

                if (snmpdata == null)
                {
                    return -1;
                }


                foreach (KeyValuePair<Oid, AsnType> entry in snmpdata)
                {
                    result = int.Parse(entry.Value.ToString());
                }
            }
            catch (Exception e)
            {
                e.GetBaseException();

            }
            return result;
        }

        /// <summary>
        /// Same pattern; feeds bwsingleprintcount at login and B&amp;WSinglePrintCount at logout.
        /// </summary>
        public int getBWSinglePrintCount()
        {
            int result = -1;
            Dictionary<Oid, AsnType> snmpdata = null;

            try
            {
                SimpleSnmp snmp = new SimpleSnmp(ipaddress, community);


                //Bizhub device oid
                snmpdata = snmp.Get(SnmpVersion.Ver2, new string[] { ".1.3.6.1.4.1.253.8.53.13.2.1.6.1.20.7" });

                if (snmpdata == null)
                {
                    return -1;
                }


                foreach (KeyValuePair<Oid, AsnType> entry in snmpdata)
                {
                      result = int.Parse(entry.Value.ToString());
                }
            }
            catch (Exception e)
            {
                e.GetBaseException();

            }
            return result;
        }

        /// <summary>
        /// Same pattern; feeds bwduplexprintcount at login and B&amp;WDuplexPrintCount at logout.
        /// </summary>
        public int getBWDuplexPrintCount()
        {
            int result = -1;
            Dictionary<Oid, AsnType> snmpdata = null;

            try
            {
                SimpleSnmp snmp = new SimpleSnmp(ipaddress, community);


                //Bizhub device oid
                snmpdata = snmp.Get(SnmpVersion.Ver2, new string[] { ".1.3.6.1.4.1.253.8.53.13.2.1.6.1.20.9" });

                if (snmpdata == null)
                {
                    return -1;
                }


                foreach (KeyValuePair<Oid, AsnType> entry in snmpdata)
                {
                    result = int.Parse(entry.Value.ToString());
                }
            }
            catch (Exception e)
            {
                e.GetBaseException();

            }
            return result;
        }

        /// <summary>
        /// Same pattern; feeds bwlargeprintcount at login and B&amp;WLargePrintCount at logout.
        /// </summary>
        public int getBWLargePrintCount()
        {
            int result = -1;
            Dictionary<Oid, AsnType> snmpdata = null;

            try
            {
                SimpleSnmp snmp = new SimpleSnmp(ipaddress, community);

                //Bizhub device oid
                snmpdata = snmp.Get(SnmpVersion.Ver2, new string[] { ".1.3.6.1.4.1.253.8.53.13.2.1.6.1.20.44" });

                if (snmpdata == null)
                {
                    return -1;
                }


                foreach (KeyValuePair<Oid, AsnType> entry in snmpdata)
                {
                    result = int.Parse(entry.Value.ToString());
                }
            }
            catch (Exception e)
            {
                e.GetBaseException();

            }
            return result;
        }


        /// <summary>
        /// Same pattern, but it is not part of the login/logout snapshot, so its value is only
        /// returned raw.
        /// </summary>
        public int getDuplexTotalPrintCount()
        {
            int result = -1;
            Dictionary<Oid, AsnType> snmpdata = null;

            try
            {
                SimpleSnmp snmp = new SimpleSnmp(ipaddress, community);

                //Bizhub device oid
                snmpdata = snmp.Get(SnmpVersion.Ver2, new string[] { ".1.3.6.1.4.1.253.8.53.13.2.1.6.1.20.16" });

                if (snmpdata == null)
                {
                    return -1;
                }


                foreach (KeyValuePair<Oid, AsnType> entry in snmpdata)
                {
                    result = int.Parse(entry.Value.ToString());
                }
            }
            catch (Exception e)
            {
                e.GetBaseException();

            }
            return result;
        }

        /// <summary>
        /// Same pattern; feeds faxcount at login and FaxCount at logout.
        /// </summary>
        public int getFaxCount()
        {
            int result = -1;
            Dictionary<Oid, AsnType> snmpdata = null;

            try
            {
                SimpleSnmp snmp = new SimpleSnmp(ipaddress, community);

                //Bizhub device oid
                snmpdata = snmp.Get(SnmpVersion.Ver2, new string[] { ".1.3.6.1.4.1.253.8.53.13.2.1.6.1.20.71" });

                if (snmpdata == null)
                {
                    return -1;
                }


                foreach (KeyValuePair<Oid, AsnType> entry in snmpdata)
                {
                    result = int.Parse(entry.Value.ToString());
                }
            }
            catch (Exception e)
            {
                e.GetBaseException();

            }
            return result;
        }

        /// <summary>
        /// Same pattern; feeds scancount at login and ScanCount at logout.
        /// </summary>
        public int getScanCount()
        {
            int result = -1;
            Dictionary<Oid, AsnType> snmpdata = null;

            try
            {
                SimpleSnmp snmp = new SimpleSnmp(ipaddress, community);


                //Bizhub device oid
                snmpdata = snmp.Get(SnmpVersion.Ver2, new string[] { ".1.3.6.1.4.1.253.8.53.13.2.1.6.102.20.11" });

                if (snmpdata == null)
                {
                    return -1;
                }


                foreach (KeyValuePair<Oid, AsnType> entry in snmpdata)
                {
                    result = int.Parse(entry.Value.ToString());
                }
            }
            catch (Exception e)
            {
                e.GetBaseException();

            }
            return result;
        }

        #endregion
        
        #region Printer status

        //503 = idle or online - printer is online and ready to receive print job
        //504 = busy or offline - user or administrator has taken printer offline
        public bool printerBusy()
        {
            // Starts at -1 so that, if the response holds no entry, the switch below falls to its
            // default case.
            int status = -1;
            bool result = false;
            try
            {
                SimpleSnmp snmp = new SimpleSnmp(ipaddress, community);

                //Bizhub device oid
                Dictionary<Oid, AsnType> snmpdata = snmp.Get(SnmpVersion.Ver2, new string[] { ".1.3.6.1.4.1.253.8.53.3.2.1.5.1" });



                // A null response counts as busy, which is the opposite of the exception path
                // below, where the result stays false.
                if (snmpdata == null)
                {
                    return true;
                }

                foreach (KeyValuePair<Oid, AsnType> entry in snmpdata)
                {
                    status = int.Parse(entry.Value.ToString());
                }

                // Only 504 gives true; 503, any other code and the -1 left by an empty response
                // all give false. For example, a reading of 504 returns true and a reading of 503
                // returns false.
                switch (status)
                {
                    case 503:
                        result = false;
                        break;

                    case 504:
                        result = true;
                        break;

                    default:
                        result = false;
                        break;
                }
            }
            catch (Exception e)
            {
                // A network failure or a non-integer value lands here with result still false, so
                // callers see "not busy" when the device could not be read.
                e.GetBaseException();
            }
            return result;
        }

        #endregion

        #region User Logon & Logout

        /// <summary>A count for userLogin and userLogout: a reading the device did not give (below 0) throws, so
        /// that userLogin returns false and userLogout an empty result instead of wrong differences.</summary>
        private int readCount(int count)
        {
            // Catches both sentinels the getters use: -1 from a null, failed or unparsable read,
            // and -10 from getTotalPageCount's null response.
            if (count < 0)
            {
                throw new InvalidOperationException("No count from " + ipaddress);
            }
            return count;
        }

        /// <summary>
        /// Takes the starting snapshot that userLogout subtracts from; it returns true only when
        /// all thirteen reads succeed, and false when a read fails or userloggedin is already true.
        /// </summary>
        public bool userLogin()
        {
            // The snapshot is taken only while the static flag is false; this method does not
            // change the flag itself.
            if (!userloggedin)
            {
                try
                {
                    // The reads run one after another and assign the static fields as they go, so
                    // if a later read throws, the fields already assigned keep their new values
                    // while the rest keep the previous baseline.
                    totalpagecount = readCount(getTotalPageCount());
                    colorsinglecopycount = readCount(getColorSingleCopyCount());
                    colorduplexcopycount = readCount(getColorDuplexCopyCount());
                    bwsinglecopycount = readCount(getBWSingleCopyCount());
                    bwduplexcopycount = readCount(getBWDuplexCopyCount());
                    colorsingleprintcount = readCount(getColorSinglePrintCount());
                    colorduplexprintcount = readCount(getColorDuplexPrintCount());
                    colorlargeprintcount = readCount(getColorLargePrintCount());
                    bwsingleprintcount = readCount(getBWSinglePrintCount());
                    bwduplexprintcount = readCount(getBWDuplexPrintCount());
                    bwlargeprintcount = readCount(getBWLargePrintCount());
                    faxcount = readCount(getFaxCount());
                    scancount = readCount(getScanCount());
                    // Reached only when every readCount passed, meaning all thirteen baselines
                    // come from this same login.
                    return true;
                }
                catch (Exception e)
                {
                    // A missing reading thrown by readCount or any SNMP error ends here and the
                    // method returns false.
                    e.GetBaseException();
                }
            }
            return false;
        }

        /// <summary>
        /// Reads the same thirteen counters as userLogin, in the same order, and subtracts the
        /// stored baselines; the baselines are not reset, so a second call measures again from the
        /// same login snapshot.
        /// </summary>
        public Dictionary<string, int> userLogout()
        {
            // Stays empty unless every reading succeeds, because all the Add calls come after the
            // last read.
            Dictionary<string, int> result = new Dictionary<string, int>();
            int count = 0;
            int count_start = 0;

            try
            {
                    // Each block reads the live counter and subtracts its baseline; for example, a
                    // TotalPageCount baseline of 1200 and a reading of 1235 give 35. Because the
                    // baselines are never cleared, calling this without a prior userLogin yields
                    // the raw counters minus 0.
                    count = readCount(getTotalPageCount());
                    count_start = totalpagecount;
                    int iTotalpagecount = count - count_start;

                    count = readCount(getColorSingleCopyCount());
                    count_start = colorsinglecopycount;
                    int iColorsinglecopycount = count - count_start;

                    count = readCount(getColorDuplexCopyCount());
                    count_start = colorduplexcopycount;
                    int iColorduplexcopycount = count - count_start;

                    count = readCount(getBWSingleCopyCount());
                    count_start = bwsinglecopycount;
                    int iBWsinglecopycount = count - count_start;

                    count = readCount(getBWDuplexCopyCount());
                    count_start = bwduplexcopycount;
                    int iBWduplexcopycount = count - count_start;


                    count = readCount(getColorSinglePrintCount());
                    count_start = colorsingleprintcount;
                    int iColorsingleprintcount = count - count_start;

                    count = readCount(getColorDuplexPrintCount());
                    count_start = colorduplexprintcount;
                    int iColorduplexprintcount = count - count_start;

                    count = readCount(getColorLargePrintCount());
                    count_start = colorlargeprintcount;
                    int iColorlargeprintcount = count - count_start;

                    count = readCount(getBWSinglePrintCount());
                    count_start = bwsingleprintcount;
                    int iBWsingleprintcount = count - count_start;

                    count = readCount(getBWDuplexPrintCount());
                    count_start = bwduplexprintcount;
                    int iBWduplexprintcount = count - count_start;

                    count = readCount(getBWLargePrintCount());
                    count_start = bwlargeprintcount;
                    int iBWlargeprintcount = count - count_start;
                    
                    count = readCount(getFaxCount());
                    count_start = faxcount;
                    int iFaxcount = count - count_start;

                    count = readCount(getScanCount());
                    count_start = scancount;
                    int iScancount = count - count_start;

                    // The keys are all distinct, so Add cannot throw for a duplicate; callers look
                    // the values up by these exact strings, including the B&W prefix.
                    result.Add("TotalPageCount", iTotalpagecount);
                    result.Add("ColorSingleCopyCount", iColorsinglecopycount);
                    result.Add("ColorDuplexCopyCount", iColorduplexcopycount);
                    result.Add("B&WSingleCopyCount", iBWsinglecopycount);
                    result.Add("B&WDuplexCopyCount", iBWduplexcopycount);
                    result.Add("ColorSinglePrintCount", iColorsingleprintcount);
                    result.Add("ColorDuplexPrintCount", iColorduplexprintcount);
                    result.Add("ColorLargePrintCount", iColorlargeprintcount);
                    result.Add("B&WSinglePrintCount", iBWsingleprintcount);
                    result.Add("B&WDuplexPrintCount", iBWduplexprintcount);
                    result.Add("B&WLargePrintCount", iBWlargeprintcount);
                    result.Add("FaxCount", iFaxcount);
                    result.Add("ScanCount", iScancount);
            }
            catch (Exception e)
            {
                // A missing reading from readCount or an SNMP error leaves the dictionary with no
                // entries, so an empty result means the usage could not be measured.
                e.GetBaseException();
            }
            return result;
        }
        #endregion

        #region Authentication Management

        /// <summary>
        /// Probes in up to three steps: the newer enable OID, then the legacy enable OID if the
        /// first step did not mark the device supported, then three server settings if either step
        /// did. It returns true only when at least one server setting was read. All out values are
        /// set before any network call, so they are defined even when every step fails.
        /// </summary>
        public bool GetAuthenticationSettings(out bool deviceSupported, out bool authenticationEnabled, out bool legacyDevice, out List<string> ServerSettings)
        {    
            bool result = false;
            deviceSupported = false;
            authenticationEnabled = false; 
            legacyDevice = false;
            ServerSettings = new List<string>();
            
            try
            {
                SimpleSnmp snmp = new SimpleSnmp(ipaddress, community);

                Dictionary<Oid, AsnType> result1 = snmp.Get(SnmpVersion.Ver2, new string[] { ".1.3.6.1.4.1.253.8.74.6.2.1.9.6.101.136.1" });


                // If Get returns null, the foreach throws, the catch swallows it, and
                // deviceSupported stays false, which routes the code to the legacy probe.
                foreach (KeyValuePair<Oid, AsnType> entry in result1)
                {
                    // The text secure (in any case) means supported and enabled; the text Null
                    // means no such setting, which leads to the legacy probe; any other text still
                    // counts as supported but leaves authenticationEnabled false.
                    if (entry.Value.ToString().Equals("secure", StringComparison.InvariantCultureIgnoreCase)) 
                    {
                        deviceSupported = true;
                        authenticationEnabled = true;                        
                    }
                    else if (entry.Value.ToString().Equals("Null", StringComparison.InvariantCultureIgnoreCase))
                    {
                        deviceSupported = false;
                    }
                    else
                    {
                        deviceSupported = true;
                    }                  
                }
            }
            catch (Exception e)
            {
                e.GetBaseException();
            }

            // Legacy probe: reached when the newer OID was absent, answered Null or could not be
            // read.
            if (!deviceSupported)
            {
                try
                {

                    SimpleSnmp snmp = new SimpleSnmp(ipaddress, community);

                    Dictionary<Oid, AsnType> result2 = snmp.Get(SnmpVersion.Ver2, new string[] { ".1.3.6.1.4.1.253.8.74.6.2.1.7.6.157.120.300" });


                    foreach (KeyValuePair<Oid, AsnType> entry in result2)
                    {
                        // An integer value of 1 means enabled; any other integer still marks the
                        // device as supported and legacy. A non-integer value makes Int32.Parse
                        // throw, so the device stays unsupported.
                        if (Int32.Parse(entry.Value.ToString()) == 1)
                        {
                            deviceSupported = true;
                            authenticationEnabled = true;
                            legacyDevice = true;
                        }
                        else
                        {
                            deviceSupported = true;
                            legacyDevice = true;
                        }
                    }
                }
                catch (Exception e)
                {
                    e.GetBaseException();
                }
            }

            // One Get fetches three OIDs; these are the server name, server IP and server path
            // OIDs that SetAuthenticationSettings writes.
            if (deviceSupported)
            {
                try
                {       

                    SimpleSnmp snmp = new SimpleSnmp(ipaddress, community);

                    Dictionary<Oid, AsnType> result3 = snmp.Get(SnmpVersion.Ver2, new string[] { ".1.3.6.1.4.1.253.8.74.6.2.1.9.6.157.113.300", ".1.3.6.1.4.1.253.8.74.6.2.1.9.6.157.114.300", ".1.3.6.1.4.1.253.8.74.6.2.1.9.6.157.118.300" });

                    foreach (KeyValuePair<Oid, AsnType> entry in result3)
                    {
                        // Values are added in the order the returned dictionary enumerates them,
                        // and there can be fewer than three if the device returns fewer entries.
                        ServerSettings.Add(entry.Value.ToString());
                    }                    
                }
                catch (Exception e)
                {
                    e.GetBaseException();
                }                
            }

            // Success means at least one server value was read, whatever the enable flags say.
            if (ServerSettings.Count > 0)
            {
                result = true;
            }

            return result;
        }

        /// <summary>
        /// Writes the enable flag, then server IP, name and path, each in its own v2c Set with the
        /// write community. It returns true only when the final path write gets a non-null
        /// response. newSettings collects the value the device echoes for each successful write,
        /// plus a text note when the enable write returns null.
        /// </summary>
        public bool SetAuthenticationSettings(string serverIP, string serverName, string serverPath, bool enableAuth, bool legacyDevice, out List<string> newSettings)
        {
            bool result = false;
            newSettings = new List<string>();
            Oid Oid_enableauth = new Oid(".1.3.6.1.4.1.253.8.74.6.2.1.7.6.157.120.300"); //use this oid to enable only for legacy bizhubs
            Oid Oid_enableauth2 = new Oid(".1.3.6.1.4.1.253.8.74.6.2.1.9.6.101.136.1");  //works for new bizhubs
            Oid Oid_serverip = new Oid(".1.3.6.1.4.1.253.8.74.6.2.1.9.6.157.114.300");
            Oid Oid_servername = new Oid(".1.3.6.1.4.1.253.8.74.6.2.1.9.6.157.113.300");
            Oid Oid_serverpath = new Oid(".1.3.6.1.4.1.253.8.74.6.2.1.9.6.157.118.300");

            // Legacy devices take the flag as an integer, 1 or 0, and newer ones as the text
            // secure or none; for example, enableAuth true gives 1 on a legacy device and secure
            // on a newer one.
            int iEnable = 0;
            string sEnable = "none";
            if (enableAuth)
            {
                iEnable = 1;
                sEnable = "secure";
            }

            // The caller chooses the branch, usually from the legacyDevice value that
            // GetAuthenticationSettings reported; the two branches differ only in the OID and the
            // value type of the enable write.
            if (legacyDevice)
            {
                try
                {
                    SimpleSnmp snmp1 = new SimpleSnmp(ipaddress, writeCommunity);
                    Dictionary<Oid, AsnType> result1 = snmp1.Set(SnmpVersion.Ver2, new Vb[] { new Vb(Oid_enableauth, new Integer32(iEnable)) });

                    // A null response to the enable write only adds a note and carries on with the
                    // server writes, unlike the later writes, where null ends the method.
                    if (result1 == null)
                    {
                        newSettings.Add("Auth Alredy Enabled, or Error Occurred, refer to CheckAuthSettings()");
                    }
                    else
                    {
                        // Looks up the echoed value by the Oid that was written; if that key is
                        // absent, the exception is caught and the next write still runs.
                        newSettings.Add(result1[Oid_enableauth].ToString());
                    }
                }
                catch (Exception e)
                {
                    e.GetBaseException();
                }

                try
                {
                    SimpleSnmp snmp2 = new SimpleSnmp(ipaddress, writeCommunity); 
                    Dictionary<Oid, AsnType> result2 = snmp2.Set(SnmpVersion.Ver2, new Vb[] { new Vb(Oid_serverip, new OctetString(serverIP)) });

                    // A null response here returns false at once, leaving newSettings with only
                    // the entries added so far and skipping the name and path writes.
                    if (result2 == null)
                    {
                        return result;
                    }
                    else
                    {
                        newSettings.Add(result2[Oid_serverip].ToString());
                    }
                }
                catch (Exception e)
                {
                    // An exception, unlike a null response, does not stop the sequence; the name
                    // write below still runs.
                    e.GetBaseException();
                }

                try
                {
                    SimpleSnmp snmp3 = new SimpleSnmp(ipaddress, writeCommunity); 
                    Dictionary<Oid, AsnType> result3 = snmp3.Set(SnmpVersion.Ver2, new Vb[] { new Vb(Oid_servername, new OctetString(serverName)) });

                    if (result3 == null)
                    {
                        return result;
                    }
                    else
                    {
                        newSettings.Add(result3[Oid_servername].ToString());
                    }
                }
                catch (Exception e)
                {
                    e.GetBaseException();
                }

                try
                {
                    SimpleSnmp snmp4 = new SimpleSnmp(ipaddress, writeCommunity);
                    Dictionary<Oid, AsnType> result4 = snmp4.Set(SnmpVersion.Ver2, new Vb[] { new Vb(Oid_serverpath, new OctetString(serverPath)) });

                    if (result4 == null)
                    {
                        return result;
                    }
                    else
                    {
                        newSettings.Add(result4[Oid_serverpath].ToString());
                        // Only this last successful write sets the result, so earlier writes can
                        // fail by exception and the method still returns true.
                        result = true;
                    }
                }
                catch (Exception e)
                {
                    e.GetBaseException();
                }
            }
            //Using secure/ES setup for newer bizhubs
            else
            {
                // Newer-device branch: the same four-write sequence, with the enable flag sent as
                // text to the other OID.
                try
                {
                    SimpleSnmp snmp1 = new SimpleSnmp(ipaddress, writeCommunity);

                    // sEnable is secure or none, matching the secure text that
                    // GetAuthenticationSettings treats as enabled.
                    Dictionary<Oid, AsnType> result1 = snmp1.Set(SnmpVersion.Ver2, new Vb[] { new Vb(Oid_enableauth2, new OctetString(sEnable)) });

                    if (result1 == null)
                    {
                        newSettings.Add("Auth Alredy Enabled, or Error Occurred, refer to CheckAuthSettings()");
                    }
                    else
                    {
                        newSettings.Add(result1[Oid_enableauth2].ToString());
                    }
                }
                catch (Exception e)
                {
                    e.GetBaseException();
                }

                try
                {

                    SimpleSnmp snmp2 = new SimpleSnmp(ipaddress, writeCommunity);

                    Dictionary<Oid, AsnType> result2 = snmp2.Set(SnmpVersion.Ver2, new Vb[] { new Vb(Oid_serverip, new OctetString(serverIP)) });

                    if (result2 == null)
                    {
                        return result;
                    }
                    else
                    {
                        newSettings.Add(result2[Oid_serverip].ToString());
                    }
                }
                catch (Exception e)
                {
                    e.GetBaseException();
                }

                try
                {
                    SimpleSnmp snmp3 = new SimpleSnmp(ipaddress, writeCommunity);

                    Dictionary<Oid, AsnType> result3 = snmp3.Set(SnmpVersion.Ver2, new Vb[] { new Vb(Oid_servername, new OctetString(serverName)) });

                    if (result3 == null)
                    {
                        return result;
                    }
                    else
                    {
                        newSettings.Add(result3[Oid_servername].ToString());
                    }
                }
                catch (Exception e)
                {
                    e.GetBaseException();
                }

                try
                {
                    SimpleSnmp snmp4 = new SimpleSnmp(ipaddress, writeCommunity);

                    Dictionary<Oid, AsnType> result4 = snmp4.Set(SnmpVersion.Ver2, new Vb[] { new Vb(Oid_serverpath, new OctetString(serverPath)) });

                    if (result4 == null)
                    {
                        return result;
                    }
                    else
                    {
                        newSettings.Add(result4[Oid_serverpath].ToString());
                        result = true;
                    }
                }
                catch (Exception e)
                {
                    e.GetBaseException();
                }
            }

            return result;
        }

        /// <summary>
        /// Reads the message and title OIDs in one Get; it returns true only when the title entry
        /// came back, so message can still be empty on a true result. Both outs start as empty
        /// strings and keep that value on failure.
        /// </summary>
        public bool GetDefaultAuthenticationPrompt(out string message, out string title)
        {
            message = "";
            title = "";

            //Assume failure
            bool result = false;

            //Prepare oid Messages
            Oid BeaMessageID = new Oid(".1.3.6.1.4.1.253.8.74.6.2.1.9.6.157.128.1");
                        
            Oid BeaTitleID = new Oid(".1.3.6.1.4.1.253.8.74.6.2.1.9.6.157.128.2");
            

            try
            {   
                //Get external authentication settings
                SimpleSnmp snmp = new SimpleSnmp(ipaddress, community);

                Dictionary<Oid, AsnType> result1 = snmp.Get(SnmpVersion.Ver2, new string[] { ".1.3.6.1.4.1.253.8.74.6.2.1.9.6.157.128.1", ".1.3.6.1.4.1.253.8.74.6.2.1.9.6.157.128.2" });
                

                // A null response returns false with both outs still empty.
                if (result1 == null)
                {
                    return result;
                }

                //Get relevant values
                foreach (KeyValuePair<Oid, AsnType> entry in result1)
                {
                    // Each returned key is compared with the two Oid objects built above to decide
                    // which out value it fills.
                    if (entry.Key == BeaMessageID)
                    {
                        message = (entry.Value.ToString());
                    }

                    if(entry.Key == BeaTitleID)
                    {
                        title = (entry.Value.ToString());
                        // Success hangs on the title alone; a response that holds only the message
                        // leaves result false, even though message has been filled.
                        result = true;
                    }
                }
            }
            catch (Exception e)
            {
                e.GetBaseException();
            }

            return result;
        }

        /// <summary>
        /// Writes the message, then the title, as two separate v2c Sets with the write community;
        /// it returns true only when the title write gets a non-null response.
        /// </summary>
        public bool SetDefaultAuthenticationPrompt(string message, string title)
        {            
            // Sample Snmp code to run BCS message script.
            // This will set the default lockscreen message for the device:
            // first do a snmpset for the msg_id oid:
            // snmpset -v 1 -c private -op STRING 1.3.6.1.4.1.253.8.74.6.2.1.9.6.157.128.1 string "type desired message here"
            // then do a snmpset for the title id oid:
            // snmpset -v 1 -c private -op STRING 1.3.6.1.4.1.253.8.74.6.2.1.9.6.157.128.2 string "type desirted title here" 
            //assume failure
            
            bool result = false;


            //Prepare oid Messages
            Oid BeaMessageID = new Oid(".1.3.6.1.4.1.253.8.74.6.2.1.9.6.157.128.1");
            

            Oid BeaTitleID = new Oid(".1.3.6.1.4.1.253.8.74.6.2.1.9.6.157.128.2");
            
            try
            {
                //Update external authentication settings

                SimpleSnmp snmp1 = new SimpleSnmp(ipaddress, writeCommunity);

                // A null response to the message write returns false before the title is touched.
                Dictionary<Oid, AsnType> result1 = snmp1.Set(SnmpVersion.Ver2, new Vb[] { new Vb(BeaMessageID, new OctetString(message)) });
                if (result1 == null)
                {
                    return result;
                }
            }
            catch (Exception e)
            {
                e.GetBaseException();                
            }
            
            // An exception in the message write is swallowed, and the title write still runs, so
            // true can come back even though the message was not stored.
            try 
	        {	        
		        SimpleSnmp snmp2 = new SimpleSnmp(ipaddress, writeCommunity);
                Dictionary<Oid, AsnType> result2 = snmp2.Set(SnmpVersion.Ver2, new Vb[] { new Vb(BeaTitleID, new OctetString(title)) });
                if (result2 == null)
                {
                    return result;
                }
                else
                {
                    // Success is judged only by the title write's response.
                    result = true;
                }
	        }
	        catch (Exception e)
	        {
		        e.GetBaseException();
	        }
            return result;
        }

        /// <summary>
        /// Returns true when the local-logon OID returns a value that is not the text Null and
        /// parses as an integer; the parsed number itself does not affect the result.
        /// </summary>
        public bool GetLocalLogon()
        {
            //Assume failure
            bool result = false;

            //Prepare oid logon
            Oid LocalLogonUserSelectedEnabled = new Oid(".1.3.6.1.4.1.253.8.74.6.2.1.7.6.157.143.5");
                        
            try
            {
                //Get local logon settings
                SimpleSnmp snmp = new SimpleSnmp(ipaddress, community);
                Dictionary<Oid, AsnType> result1 = snmp.Get(SnmpVersion.Ver2, new string[] { ".1.3.6.1.4.1.253.8.74.6.2.1.7.6.157.143.5" }); //BEA_USERLOCAL_USERSELECTEDENABLE_NAME


                if (result1 == null)
                {
                    return result;
                }

                //Get relevant values
                foreach (KeyValuePair<Oid, AsnType> entry in result1)
                {
                    if (entry.Key == LocalLogonUserSelectedEnabled)
                    {
                        // The text Null gives false; any other text must be an integer, or
                        // Int32.Parse throws and the catch leaves the result false.
                        if (entry.Value.ToString().Equals("Null", StringComparison.InvariantCultureIgnoreCase))
                        {
                            result = false;
                        }
                        else
                        {
                            // The parse acts only as a format check: status is not used
                            // afterwards, and result becomes true whatever the number is.
                            int status = Int32.Parse(entry.Value.ToString());                           
                            result = true;
                        }                        
                    }
                }
            }
            catch (Exception e)
            {
                e.GetBaseException();
            }

            return result;
        }
        
        /// <summary>
        /// Sends one Set request holding three variable bindings: an integer, a fixed text setting
        /// and the supplied admin password. It returns true when the device answers with a non-null
        /// response.
        /// </summary>
        public bool EnableLocalLogon(string adminPassword)
        {            
            //Assume failure
            bool result = false;


            //Prepare oid logon
            Oid LocalLogonUserSelectedEnabled = new Oid(".1.3.6.1.4.1.253.8.74.7.2.1.1.6");

            Oid LocalLogonValue = new Oid(".1.3.6.1.4.1.253.8.74.7.2.1.2.6");

            Oid AdminPassword = new Oid(".1.3.6.1.4.1.253.8.74.7.2.1.8.6");


            try
            {
                //Update local logon settings

                SimpleSnmp snmp1 = new SimpleSnmp(ipaddress, writeCommunity);
                // The three bindings go in a single PDU, so the device receives the admin password
                // in the same request as the setting it accompanies; the password travels as a
                // plain OctetString under the v2c write community.
                Dictionary<Oid, AsnType> result1 = snmp1.Set(SnmpVersion.Ver2, new Vb[] { new Vb(LocalLogonUserSelectedEnabled, new Integer32(2225)), new Vb(LocalLogonValue, new OctetString("SA=LocalLogon:VL=true:")) , new Vb(AdminPassword, new OctetString(adminPassword))});

                if (result1 == null)
                {
                    return result;
                }
                else
                {
                    result = true;
                }
            }
            catch (Exception e)
            {
                e.GetBaseException();
            }
            return result;
        }

		///<summary>Gets if features access is locked</summary>
        public bool GetFeaturesAccess()
        {
            //Assume failure
            bool result = false;

            //Prepare oid encryption
            Oid enableEncryption = new Oid(".1.3.6.1.4.1.253.8.74.6.2.1.9.6.101.137.13");
                        
            // Reads one OID and returns true when it yields any value other than the text Null;
            // the value is not compared with secure, so a device that reports non-secure also
            // gives true.
            try
            {
                //Get features access settings
                SimpleSnmp snmp = new SimpleSnmp(ipaddress, community);
                Dictionary<Oid, AsnType> result1 = snmp.Get(SnmpVersion.Ver2, new string[] { ".1.3.6.1.4.1.253.8.74.6.2.1.9.6.101.137.13" }); 


                if (result1 == null)
                {
                    return result;
                }

                //Get relevant values
                foreach (KeyValuePair<Oid, AsnType> entry in result1)
                {
                    if (entry.Key == enableEncryption)
                    {
                        // Null text, a null response or a read error all give false.
                        if (entry.Value.ToString().Equals("Null", StringComparison.InvariantCultureIgnoreCase))
                        {
                            result = false;
                        }
                        else
                        {
                            // The value is read into a local but not examined further; reaching
                            // this branch alone makes the result true.
                            string e = (entry.Value.ToString());                           
                            result = true;
                        }                        
                    }
                }
            }
            catch (Exception e)
            {
                e.GetBaseException();
            }

            return result;
        }


        ///<summary>Locks the features access</summary>
		public bool LockFeaturesAccess(string adminPassword)
		{
			//Assume failure
            bool result = false;


            //Prepare oid logon
            Oid LocalLogonUserSelectedEnabled = new Oid(".1.3.6.1.4.1.253.8.74.7.2.1.1.6");

            Oid LocalLogonValue = new Oid(".1.3.6.1.4.1.253.8.74.7.2.1.2.6");

            Oid AdminPassword = new Oid(".1.3.6.1.4.1.253.8.74.7.2.1.8.6");


            try
            {
                //Update features access settings

                SimpleSnmp snmp1 = new SimpleSnmp(ipaddress, writeCommunity);
                // Same three-binding request as EnableLocalLogon, except that the text binding
                // names the OID GetFeaturesAccess reads, paired with the value secure.
                Dictionary<Oid, AsnType> result1 = snmp1.Set(SnmpVersion.Ver2, new Vb[] { new Vb(LocalLogonUserSelectedEnabled, new Integer32(2225)), new Vb(LocalLogonValue, new OctetString("OI=1.3.6.1.4.1.253.8.74.6.2.1.9.6.101.137.13:OV=secure:")) , new Vb(AdminPassword, new OctetString(adminPassword))});

                if (result1 == null)
                {
                    return result;
                }
                else
                {
                    result = true;
                }
            }
            catch (Exception e)
            {
                e.GetBaseException();
            }
            return result;
		}

        ///<summary>Unlocks the features access</summary>
		public bool UnLockFeaturesAccess(string adminPassword)
		{
			//Assume failure
            bool result = false;


            //Prepare oid logon
            Oid LocalLogonUserSelectedEnabled = new Oid(".1.3.6.1.4.1.253.8.74.7.2.1.1.6");

            Oid LocalLogonValue = new Oid(".1.3.6.1.4.1.253.8.74.7.2.1.2.6");

            Oid AdminPassword = new Oid(".1.3.6.1.4.1.253.8.74.7.2.1.8.6");


            try
            {
                //Update features access settings

                SimpleSnmp snmp1 = new SimpleSnmp(ipaddress, writeCommunity);
                // Identical to LockFeaturesAccess except that the text binding carries non-secure.
                // Because GetFeaturesAccess returns true for any value other than Null, it may
                // still report true after this succeeds.
                Dictionary<Oid, AsnType> result1 = snmp1.Set(SnmpVersion.Ver2, new Vb[] { new Vb(LocalLogonUserSelectedEnabled, new Integer32(2225)), new Vb(LocalLogonValue, new OctetString("OI=1.3.6.1.4.1.253.8.74.6.2.1.9.6.101.137.13:OV=non-secure:")) , new Vb(AdminPassword, new OctetString(adminPassword))});

                if (result1 == null)
                {
                    return result;
                }
                else
                {
                    result = true;
                }
            }
            catch (Exception e)
            {
                e.GetBaseException();
            }
            return result;
		}
		#endregion
    }
}
