/*
 * Reads usage counters and busy status from a networked device over SNMP version 1 and turns them
 * into per-session usage figures. Each counter and status method opens its own SimpleSnmp to the
 * stored address with the community string, requests one or three OIDs, and parses the returned
 * values with Int32.Parse. userLogin stores a snapshot of fourteen counters in public static
 * fields, and userLogout subtracts that snapshot from fresh readings, so userLogin has to run
 * first for the results to cover only the session. Address, credentials and baseline are static
 * and shared by every instance. Errors are caught inside each method, which then returns a
 * fallback number or flag instead of throwing.
 */
using System;
using SnmpSharpNet;
using System.Collections.Generic;

namespace SNMPUsageTracker
{
	public class SNMPUtility
	{
		/// <summary>
		/// Target of every request. Each counter and status method reads this when it builds its
		/// SimpleSnmp, so setIPAddress must be called before reading any device other than the
		/// local loopback host.
		/// </summary>
		private static string ipaddress = "127.0.0.1";
		/// <summary>
		/// Community string sent with every version 1 Get. No setter exists, so each request uses
		/// this value.
		/// </summary>
		private static string community = "public";

        /// <summary>
        /// userLogin takes a snapshot only while this is false.
        /// </summary>
        private static bool userloggedin = false;

        /// <summary>
        /// SNMP version 3 credentials are stored here and exposed through the getters and setters
        /// below. The requests in this class are sent as version 1 with the community string.
        /// </summary>
        private static string snmpVer3UserName = "";
        private static string snmpVer3AuthPass = "";
        private static string snmpVer3PrivPass = "";

        /// <summary>
        /// These are baseline counters: userLogin fills them and userLogout subtracts them. Because
        /// they are public and static, any code can overwrite the baseline between those two calls
        /// and so change the deltas that userLogout reports.
        /// </summary>
        public static int totalpagecount = 0;
        public static int colorsinglecopycount = 0;
        public static int colorduplexcopycount = 0;
        public static int bwsinglecopycount = 0;
        public static int bwduplexcopycount = 0;
        public static int colorlargecopycount = 0;
        public static int bwlargecopycount = 0;
        public static int colorsingleprintcount = 0;
        public static int colorduplexprintcount = 0;
        public static int colorlargeprintcount = 0;
        public static int bwsingleprintcount = 0;
        public static int bwduplexprintcount = 0;
        public static int bwlargeprintcount = 0;
        public static int scancount = 0;

		/// <summary>
		/// Does nothing. A new instance therefore starts with whatever address, credentials and
		/// baseline earlier callers left in the static fields.
		/// </summary>
		public SNMPUtility()
		{
		}

        /// <summary>
        /// Replaces the address for all instances. The next counter or status call uses the new
        /// value because each call builds a fresh SimpleSnmp.
        /// </summary>
        public void setIPAddress(string address)
        {
            ipaddress = address;
        }

        public string getIPAddress()
        {
            return ipaddress;
        }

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


		/// <summary>
		/// Requests one OID and returns its value as an integer. A null result returns -10, where
		/// the other counters return 0. If the value is not numeric, Int32.Parse throws, the catch
		/// runs, and the method returns 0.
		/// </summary>
		public Int32 getTotalPageCount()
		{
			Int32 count = 0;
			try
			{
				SimpleSnmp snmp;

                //.1.3.6.1.4.1.18334.1.1.1.5.7.2.1.1.1.1                             NON TOSHIBA
                //.1.3.6.1.4.1.18334.1.1.1.5.7.2.1.1                                 Konica Minolta
                //iso.3.6.1.4.1.253.8.53.13.2.1.6.1.20.43   Obrefen

				snmp = new SimpleSnmp(ipaddress, community);

				// Only one OID is requested. The loop below keeps the value of the last entry it
				// visits, and an empty result leaves count at 0.
				Dictionary<Oid, AsnType> result = snmp.Get(SnmpVersion.Ver1, new string[] { ".1.3.6.1.4.1.18334.1.1.1.5.7.2.1.1" });
				if(result==null)
				{
                    return -10;
				}
				else 
				{
					foreach (KeyValuePair<Oid, AsnType> kvp in result)
					{
						count = Int32.Parse(kvp.Value.ToString());
					}
                    return count;
				}
			}
			catch(Exception err)
			{
                // The result of this call is discarded. The exception goes no further, and control
                // falls through to return count.
                err.GetBaseException();
			}

            return count;
		}

        /// <summary>
        /// Sums three readings. The first OID sets the base, and the second and third are added
        /// only when they are positive. Example: readings of 40, 0 and 7 give 40 + 7 = 47. If the
        /// first Get returns null, the method returns 0 without trying the other two.
        /// </summary>
        public Int32 getColorSingleCopyCount()
        {
            Int32 count = 0;
            try
            {
                SimpleSnmp snmp;

                //0 Nothing Defined
                //1 Black - White
                //2 Emphasize
                //3 Full
                //.100.242.101.114.114.121

                //.1.3.6.1.4.1.253.8.53.13.2.1.6.1.20.41       Obrefen
                //.1.3.6.1.4.1.18334.1.1.1.5.7.2.3.1.5.1.1   Konica Minolta

                snmp = new SimpleSnmp(ipaddress, community);

                Dictionary<Oid, AsnType> result = snmp.Get(SnmpVersion.Ver1, new string[] { ".1.3.6.1.4.1.18334.1.1.1.5.7.2.2.1.5.2.1" });
                if (result == null)
                {
                    return 0;
                }
                foreach (KeyValuePair<Oid, AsnType> kvp in result)
                {
                    count = Int32.Parse(kvp.Value.ToString());
                }

                // A null result here only skips this term, and the running total is kept.
                result = snmp.Get(SnmpVersion.Ver1, new string[] { ".1.3.6.1.4.1.18334.1.1.1.5.7.2.2.1.5.3.1" });
                if (result != null)
                {
                    foreach (KeyValuePair<Oid, AsnType> kvp in result)
                    {
                        int temp = Int32.Parse(kvp.Value.ToString());
                        // Zero and negative readings are left out, so a reading of -1 cannot lower
                        // the sum.
                        if (temp > 0)
                            count = count + temp;
                    }
                }

                result = snmp.Get(SnmpVersion.Ver1, new string[] { ".1.3.6.1.4.1.18334.1.1.1.5.7.2.2.1.5.4.1" });
                if (result != null)
                {
                    foreach (KeyValuePair<Oid, AsnType> kvp in result)
                    {
                        int temp = Int32.Parse(kvp.Value.ToString());
                        if (temp > 0)
                            count = count + temp;
                    }
                }

                return count;

            }
            catch (Exception err)
            {
                // If the second or third read throws, count already holds the earlier terms. In
                // the example above, a failure on the third read returns 40 instead of 47.
                err.GetBaseException();
            }

            return count;
        }

        /// <summary>
        /// This is a single-OID read. A null result gives 0, and otherwise the method returns the
        /// parsed value of the last entry. A parse or network exception returns 0.
        /// </summary>
        public Int32 getColorDuplexCopyCount()
        {
            Int32 count = 0;
            try
            {
                SimpleSnmp snmp;

                //0 Nothing Defined
                //1 1 to 1 Sided
                //2 1 to 2 Sided Long Side
                //3 2 to 1 Sided Long Side
                //4 2 to 2 Sided Long Side
                //5 1 to 1 Sided Short Side
                //.100.242.101.114.114.121

                //.1.3.6.1.4.1.253.8.53.13.2.1.6.1.20.39     Obrefen
                //.1.3.6.1.4.1.18334.1.1.1.5.7.2.3.1.6.1.1   Konica Minolta

                snmp = new SimpleSnmp(ipaddress, community);

                Dictionary<Oid, AsnType> result = snmp.Get(SnmpVersion.Ver1, new string[] { ".1.3.6.1.4.1.18334.1.1.1.5.7.2.2.1.6.2.1" });
                if (result == null)
                {
                    return 0;
                }
                foreach (KeyValuePair<Oid, AsnType> kvp in result)
                {
                    count = Int32.Parse(kvp.Value.ToString());
                }

                return count;

            }
            catch (Exception err)
            {
                err.GetBaseException();
            }

            return count;
        }

        /// <summary>
        /// Uses the same three-part sum as getColorSingleCopyCount under a different branch of the
        /// table. The first result decides whether the other two are tried, and only positive
        /// extras are added.
        /// </summary>
        public Int32 getColorLargeCopyCount()
        {
            Int32 count = 0;
            try
            {
                SimpleSnmp snmp;

                //0 Nothing Defined
                //1 A3
                //2 A4 Long Side
                //3 A4 Short Side
                //4 A5 Long Side
                //5 A5 Short Side
                //6 A6 Long Side
                //7 A6 Short Side
                //8 B4
                //9 B5 Long Side
                //10 B5 Short Side
                //.100.242.101.114.114.121

                //.1.3.6.1.4.1.253.8.53.13.2.1.6.1.20.40
                //.1.3.6.1.4.1.18334.1.1.1.5.7.2.3.1.7.1.1

                snmp = new SimpleSnmp(ipaddress, community);

                Dictionary<Oid, AsnType> result = snmp.Get(SnmpVersion.Ver1, new string[] { ".1.3.6.1.4.1.18334.1.1.1.5.7.2.2.1.7.2.1" });
                if (result == null)
                {
                    return 0;
                }
                foreach (KeyValuePair<Oid, AsnType> kvp in result)
                {
                    count = Int32.Parse(kvp.Value.ToString());
                }

                // A null result skips this term and keeps the running total.
                result = snmp.Get(SnmpVersion.Ver1, new string[] { ".1.3.6.1.4.1.18334.1.1.1.5.7.2.2.1.7.3.1" });
                if (result != null)
                {
                    foreach (KeyValuePair<Oid, AsnType> kvp in result)
                    {
                        int temp = Int32.Parse(kvp.Value.ToString());
                        if (temp > 0)
                            count = count + temp;
                    }
                }

                result = snmp.Get(SnmpVersion.Ver1, new string[] { ".1.3.6.1.4.1.18334.1.1.1.5.7.2.2.1.7.4.1" });
                if (result != null)
                {
                    foreach (KeyValuePair<Oid, AsnType> kvp in result)
                    {
                        int temp = Int32.Parse(kvp.Value.ToString());
                        if (temp > 0)
                            count = count + temp;
                    }
                }

                return count;

            }
            catch (Exception err)
            {
                // A failure after the first read returns the partial sum built so far.
                err.GetBaseException();
            }

            return count;
        }

        /// <summary>
        /// Single-OID read. Null gives 0, and a non-numeric value makes Int32.Parse throw, which
        /// also ends in 0.
        /// </summary>
        public Int32 getBWSingleCopyCount()
        {
            Int32 count = 0;
            try
            {
                SimpleSnmp snmp;

                //.1.3.6.1.4.1.18334.1.1.1.5.7.2.2.1.5.1.1
                //.1.3.6.1.4.1.253.8.53.13.2.1.6.1.20.42

                snmp = new SimpleSnmp(ipaddress, community);

                Dictionary<Oid, AsnType> result = snmp.Get(SnmpVersion.Ver1, new string[] { ".1.3.6.1.4.1.18334.1.1.1.5.7.2.2.1.5.1.1" });
                if (result == null)
                {
                    return 0;
                }
                foreach (KeyValuePair<Oid, AsnType> kvp in result)
                {
                    count = Int32.Parse(kvp.Value.ToString());
                }

                return count;

            }
            catch (Exception err)
            {
                err.GetBaseException();
            }

            return count;
        }

        /// <summary>
        /// Single-OID read with the same fallbacks: 0 on a null result, an exception, or an empty
        /// result.
        /// </summary>
        public Int32 getBWDuplexCopyCount()
        {
            Int32 count = 0;
            try
            {
                SimpleSnmp snmp;

                //+.1.3.6.1.4.1.18334.1.1.1.5.7.2.2.1.6.1.1
                //+.1.3.6.1.4.1.253.8.53.13.2.1.6.1.20.40

                snmp = new SimpleSnmp(ipaddress, community);

                Dictionary<Oid, AsnType> result = snmp.Get(SnmpVersion.Ver1, new string[] { ".1.3.6.1.4.1.18334.1.1.1.5.7.2.2.1.6.1.1" });
                if (result == null)
                {
                    return 0;
                }
                foreach (KeyValuePair<Oid, AsnType> kvp in result)
                {
                    count = Int32.Parse(kvp.Value.ToString());
                }


                return count;

            }
            catch (Exception err)
            {
                err.GetBaseException();
            }

            return count;
        }

        /// <summary>
        /// Single-OID read with the same fallbacks: 0 on a null result, an exception, or an empty
        /// result.
        /// </summary>
        public Int32 getBWLargeCopyCount()
        {
            Int32 count = 0;
            try
            {
                SimpleSnmp snmp;

                //+.1.3.6.1.4.1.18334.1.1.1.5.7.2.2.1.7.1.1
                //+.1.3.6.1.4.1.253.8.53.13.2.1.6.1.20.44   Obrefen

                snmp = new SimpleSnmp(ipaddress, community);

                Dictionary<Oid, AsnType> result = snmp.Get(SnmpVersion.Ver1, new string[] { ".1.3.6.1.4.1.18334.1.1.1.5.7.2.2.1.7.1.1" });
                if (result == null)
                {
                    return 0;
                }
                foreach (KeyValuePair<Oid, AsnType> kvp in result)
                {
                    count = Int32.Parse(kvp.Value.ToString());
                }

                return count;

            }
            catch (Exception err)
            {
                err.GetBaseException();
            }

            return count;
        }

        /// <summary>
        /// Uses the same three-part sum as the copy version, but over OIDs whose last arc is 2
        /// instead of 1. Example: 300, 12 and -1 give 312, because the negative third term is
        /// skipped.
        /// </summary>
        public Int32 getColorSinglePrintCount()
        {
            Int32 count = 0;
            try
            {
                SimpleSnmp snmp;

                //0 Nothing Defined 
                //1 Black and White  
                //2 Emphasize
                //3 Full Color
                //.100.242.101.114.114.121

                //.1.3.6.1.4.1.253.8.53.13.2.1.6.1.20.31
                //.1.3.6.1.4.1.18334.1.1.1.5.7.2.2.1.5.2.2
                snmp = new SimpleSnmp(ipaddress, community);

                Dictionary<Oid, AsnType> result = snmp.Get(SnmpVersion.Ver1, new string[] { ".1.3.6.1.4.1.18334.1.1.1.5.7.2.2.1.5.2.2" });
                if (result == null)
                {
                    return 0;
                }
                foreach (KeyValuePair<Oid, AsnType> kvp in result)
                {
                    count = Int32.Parse(kvp.Value.ToString());
                }

                // A null result skips this term and keeps the running total.
                result = snmp.Get(SnmpVersion.Ver1, new string[] { ".1.3.6.1.4.1.18334.1.1.1.5.7.2.2.1.5.3.2" });
                if (result != null)
                {
                    foreach (KeyValuePair<Oid, AsnType> kvp in result)
                    {
                        int temp = Int32.Parse(kvp.Value.ToString());
                        if (temp > 0)
                            count = count + temp;
                    }
                }

                result = snmp.Get(SnmpVersion.Ver1, new string[] { ".1.3.6.1.4.1.18334.1.1.1.5.7.2.2.1.5.4.2" });
                if (result != null)
                {
                    foreach (KeyValuePair<Oid, AsnType> kvp in result)
                    {
                        int temp = Int32.Parse(kvp.Value.ToString());
                        if (temp > 0)
                            count = count + temp;
                    }
                }


                return count;

            }
            catch (Exception err)
            {
                // If a later Get or parse throws, the method returns the terms added before the
                // failure.
                err.GetBaseException();
            }

            return count;
        }

        /// <summary>
        /// Single-OID read. Null gives 0, and otherwise the method returns the parsed value of the
        /// last entry.
        /// </summary>
        public Int32 getColorDuplexPrintCount()
        {
            Int32 count = 0;
            try
            {
                SimpleSnmp snmp;

                //0 Nothing Defined
                //1 1 to 1 Sided
                //2 1 to 2 Sided Long Side
                //3 2 to 1 Sided Long Side
                //4 2 to 2 Sided Long Side
                //5 1 to 1 Sided Short Side
                //.100.242.101.114.114.121

                //.1.3.6.1.4.1.253.8.53.13.2.1.6.1.20.31     Obrefen
                //.1.3.6.1.4.1.18334.1.1.1.5.7.2.2.1.6.1.2

                snmp = new SimpleSnmp(ipaddress, community);

                Dictionary<Oid, AsnType> result = snmp.Get(SnmpVersion.Ver1, new string[] { ".1.3.6.1.4.1.18334.1.1.1.5.7.2.2.1.6.2.2" });
                if (result == null)
                {
                    return 0;
                }
                foreach (KeyValuePair<Oid, AsnType> kvp in result)
                {
                    count = Int32.Parse(kvp.Value.ToString());
                }


                return count;

            }
            catch (Exception err)
            {
                err.GetBaseException();
            }

            return count;
        }

        /// <summary>
        /// Three-part sum like getColorLargeCopyCount, over OIDs ending in 2 rather than 1. A null
        /// first result stops at 0, and later null or non-positive terms are skipped.
        /// </summary>
        public Int32 getColorLargePrintCount()
        {
            Int32 count = 0;
            try
            {
                SimpleSnmp snmp;

                //0 Nothing Defined
                //1 A3
                //2 A4 Long Side
                //3 A4 Short Side
                //4 A5 Long Side
                //5 A5 Short Side
                //6 A6 Long Side
                //7 A6 Short Side
                //8 B4
                //9 B5 Long Side
                //10 B5 Short Side
                //.100.242.101.114.114.121

                //.1.3.6.1.4.1.18334.1.1.1.5.7.2.2.1.7.2.2                     Konica Minolta
                //.1.3.6.1.4.1.253.8.53.13.2.1.6.1.20.32                       Obrefen
                snmp = new SimpleSnmp(ipaddress, community);

                Dictionary<Oid, AsnType> result = snmp.Get(SnmpVersion.Ver1, new string[] { ".1.3.6.1.4.1.18334.1.1.1.5.7.2.2.1.7.2.2" });
                if (result == null)
                {
                    return 0;
                }
                foreach (KeyValuePair<Oid, AsnType> kvp in result)
                {
                    count = Int32.Parse(kvp.Value.ToString());
                }

                // A null result skips this term and keeps the running total.
                result = snmp.Get(SnmpVersion.Ver1, new string[] { ".1.3.6.1.4.1.18334.1.1.1.5.7.2.2.1.7.3.2" });
                if (result != null)
                {
                    foreach (KeyValuePair<Oid, AsnType> kvp in result)
                    {
                        int temp = Int32.Parse(kvp.Value.ToString());
                        if (temp > 0)
                            count = count + temp;
                    }
                }

                result = snmp.Get(SnmpVersion.Ver1, new string[] { ".1.3.6.1.4.1.18334.1.1.1.5.7.2.2.1.7.4.2" });
                if (result != null)
                {
                    foreach (KeyValuePair<Oid, AsnType> kvp in result)
                    {
                        int temp = Int32.Parse(kvp.Value.ToString());
                        if (temp > 0)
                            count = count + temp;
                    }
                }

                return count;

            }
            catch (Exception err)
            {
                // A failure on the second or third read returns the partial sum built so far.
                err.GetBaseException();
            }

            return count;
        }

        /// <summary>
        /// Single-OID read. Null, empty or non-numeric results end in 0.
        /// </summary>
        public Int32 getBWSinglePrintCount()
        {
            Int32 count = 0;
            try
            {
                SimpleSnmp snmp;

                //+.1.3.6.1.4.1.18334.1.1.1.5.7.2.2.1.5.1.2
                //+.1.3.6.1.4.1.253.8.53.13.2.1.6.1.20.35

                snmp = new SimpleSnmp(ipaddress, community);

                Dictionary<Oid, AsnType> result = snmp.Get(SnmpVersion.Ver1, new string[] { ".1.3.6.1.4.1.18334.1.1.1.5.7.2.2.1.5.1.2" });
                if (result == null)
                {
                    return 0;
                }
                foreach (KeyValuePair<Oid, AsnType> kvp in result)
                {
                    count = Int32.Parse(kvp.Value.ToString());
                }
                return count;

            }
            catch (Exception err)
            {
                err.GetBaseException();
            }

            return count;
        }

        /// <summary>
        /// Single-OID read. Null, empty or non-numeric results end in 0.
        /// </summary>
        public Int32 getBWDuplexPrintCount()
        {
            Int32 count = 0;
            try
            {
                SimpleSnmp snmp;

                //+.1.3.6.1.4.1.18334.1.1.1.5.7.2.2.1.6.1.2
                //+.1.3.6.1.4.1.253.8.53.13.2.1.6.1.20.39

                snmp = new SimpleSnmp(ipaddress, community);

                Dictionary<Oid, AsnType> result = snmp.Get(SnmpVersion.Ver1, new string[] { ".1.3.6.1.4.1.18334.1.1.1.5.7.2.2.1.6.1.2" });
                if (result == null)
                {
                    return 0;
                }
                foreach (KeyValuePair<Oid, AsnType> kvp in result)
                {
                    count = Int32.Parse(kvp.Value.ToString());
                }

  
                return count;

            }
            catch (Exception err)
            {
                err.GetBaseException();
            }

            return count;
        }

        /// <summary>
        /// Single-OID read. Null, empty or non-numeric results end in 0.
        /// </summary>
        public Int32 getBWLargePrintCount()
        {
            Int32 count = 0;
            try
            {
                SimpleSnmp snmp;

                //+.1.3.6.1.4.1.18334.1.1.1.5.7.2.2.1.7.1.2
                //+.1.3.6.1.4.1.253.8.53.13.2.1.6.1.20.36         Obrefen
                snmp = new SimpleSnmp(ipaddress, community);

                Dictionary<Oid, AsnType> result = snmp.Get(SnmpVersion.Ver1, new string[] { ".1.3.6.1.4.1.18334.1.1.1.5.7.2.2.1.7.1.2" });
                if (result == null)
                {
                    return 0;
                }
                foreach (KeyValuePair<Oid, AsnType> kvp in result)
                {
                    count = Int32.Parse(kvp.Value.ToString());
                }


                return count;

            }
            catch (Exception err)
            {
                err.GetBaseException();
            }

            return count;
        }

        /// <summary>
        /// Its OID has one fewer arc than the copy and print counters. The value is still read and
        /// parsed the same way, with 0 as the fallback.
        /// </summary>
        public Int32 getScanCount()
        {
            Int32 count = 0;
            try
            {
                SimpleSnmp snmp;

                //+.1.3.6.1.4.1.18334.1.1.1.5.7.2.3.1.5.1     
                //+.1.3.6.1.4.1.253.8.53.13.2.1.6.1.20.45

                snmp = new SimpleSnmp(ipaddress, community);

                Dictionary<Oid, AsnType> result = snmp.Get(SnmpVersion.Ver1, new string[] { ".1.3.6.1.4.1.18334.1.1.1.5.7.2.3.1.5.1" });
                if (result == null)
                {
                    return 0;
                }
                foreach (KeyValuePair<Oid, AsnType> kvp in result)
                {
                    count = Int32.Parse(kvp.Value.ToString());
                }


                return count;

            }
            catch (Exception err)
            {
                err.GetBaseException();
            }

            return count;
        }

        /// <summary>
        /// Reads one status code and maps it to busy or not busy. A null result returns true, so an
        /// unreachable device counts as busy. An exception, such as a non-numeric status, reaches
        /// the catch and returns false instead.
        /// </summary>
        public bool printerBusy()
        {
            int status = -1;
            bool statusBusy = false;

            try
            {
                SimpleSnmp snmp;

                //.1.3.6.1.4.1.18334.1.1.1.5.2.1.1.3.1              KONICA MINOLTA
                snmp = new SimpleSnmp(ipaddress, community);

                Dictionary<Oid, AsnType> result = snmp.Get(SnmpVersion.Ver1, new string[] { ".1.3.6.1.4.1.18334.1.1.1.5.2.1.1.3.1" });
                if (result == null)
                {
                    return true;
                }
                foreach (KeyValuePair<Oid, AsnType> kvp in result)
                {
                    // If the result is empty, status stays at -1, and the switch below maps that
                    // to not busy.
                    status = Int32.Parse (kvp.Value.ToString());
                }

                // Codes 11 and 13 give true. Code 12 and every other value, including the initial
                // -1, give false.
                switch (status)
                {
                    case 11:          // Printer is Printing
                        statusBusy = true;
                        break;

                    case 13:          // Printer is Warming Up
                        statusBusy = true;
                        break;

                    case 12:          // Printer is Idle
                        statusBusy = false;   
                        break;
                    default:
                        statusBusy = false;
                        break;
                }
            }
            catch (Exception err)
            {
                err.GetBaseException();
            }

            return statusBusy;
       }

        /// <summary>
        /// Works like printerBusy on a sibling OID whose last arc is 2 instead of 1. A null result
        /// returns true, and a thrown exception returns false.
        /// </summary>
        public bool scannerBusy()
        {
            int status = -1;
            bool statusBusy = false;

            try
            {
                SimpleSnmp snmp;

                //.1.3.6.1.4.1.18334.1.1.1.5.2.1.1.3.2              KONICA MINOLTA
                snmp = new SimpleSnmp(ipaddress, community);

                Dictionary<Oid, AsnType> result = snmp.Get(SnmpVersion.Ver1, new string[] { ".1.3.6.1.4.1.18334.1.1.1.5.2.1.1.3.2" });
                if (result == null)
                {
                    return true;
                }
                foreach (KeyValuePair<Oid, AsnType> kvp in result)
                {
                    status = Int32.Parse(kvp.Value.ToString());
                }

                // Code 15 counts as busy here. Any other value counts as not busy.
                switch (status)
                {
                    case 15:          // Scanner is Scanning
                        statusBusy = true;
                        break;
                    default:
                        statusBusy = false;
                        break;
                }
            }
            catch (Exception err)
            {
                err.GetBaseException();
            }

            return statusBusy;
        }

        /// <summary>
        /// Takes the baseline for a session. While userloggedin is false, it reads all fourteen
        /// counters into the static fields and returns true. Otherwise it returns false without
        /// touching the device.
        /// </summary>
        public bool userLogin()
        {
            if (!userloggedin)
            {
                try
                {
                    // Fourteen separate Gets run in sequence, each with its own SimpleSnmp, so the
                    // readings are taken at slightly different moments. Each getter catches its
                    // own errors, so a failed read stores its fallback (0, or -10 for the total)
                    // as the baseline and the sequence continues.
                    totalpagecount = getTotalPageCount();
                    colorsinglecopycount = getColorSingleCopyCount();
                    colorduplexcopycount = getColorDuplexCopyCount();
                    bwsinglecopycount = getBWSingleCopyCount();
                    bwduplexcopycount = getBWDuplexCopyCount();
                    colorlargecopycount = getColorLargeCopyCount();
                    bwlargecopycount = getBWLargeCopyCount();
                    colorsingleprintcount = getColorSinglePrintCount();
                    colorduplexprintcount = getColorDuplexPrintCount();
                    colorlargeprintcount = getColorLargePrintCount();
                    bwsingleprintcount = getBWSinglePrintCount();
                    bwduplexprintcount = getBWDuplexPrintCount();
                    bwlargeprintcount = getBWLargePrintCount();
                    scancount = getScanCount();

                    // Returns true even if some reads fell back to a default value, because the
                    // getters report failure only through their return value.
                    return true;
                }
                catch (Exception err)
                {
                    err.GetBaseException();
                }
            }

            // Reached when userloggedin is already true, or when something in the try block
            // throws.
            return false;
        }

        /// <summary>
        /// Reports the usage since the baseline as current reading minus stored value for each
        /// counter. Example: a baseline total of 1200 and a current total of 1235 give
        /// TotalPageCount 35. Without a prior userLogin the baseline fields are 0, so each entry is
        /// simply the raw counter.
        /// </summary>
        public Dictionary <string, Int32> userLogout()
        {
            // The dictionary is filled only after all fourteen deltas are computed, so an exception
            // during any read returns it empty, never partly filled.
            Dictionary<string,Int32> usageResults = new Dictionary<string,Int32>();
            try
            {
                // A failed read makes a delta negative. For example, if the total now comes back
                // as -10 against a baseline of 1200, the entry is -1210. A baseline of -10 from a
                // failed userLogin instead adds 10 to a good reading.
                Int32 newtotalpagecount = getTotalPageCount() - totalpagecount;
                Int32 newcolorsinglecopycount = getColorSingleCopyCount() - colorsinglecopycount;
                Int32 newcolorduplexcopycount = getColorDuplexCopyCount() - colorduplexcopycount;
                Int32 newbwsinglecopycount = getBWSingleCopyCount() - bwsinglecopycount;
                Int32 newbwduplexcopycount = getBWDuplexCopyCount() - bwduplexcopycount;
                Int32 newcolorlargecopycount = getColorLargeCopyCount() - colorlargecopycount;
                Int32 newbwlargecopycount = getBWLargeCopyCount() - bwlargecopycount;
                Int32 newcolorsingleprintcount = getColorSinglePrintCount() - colorsingleprintcount;
                Int32 newcolorduplexprintcount = getColorDuplexPrintCount() - colorduplexprintcount;
                Int32 newcolorlargeprintcount = getColorLargePrintCount() - colorlargeprintcount;
                Int32 newbwsingleprintcount = getBWSinglePrintCount() - bwsingleprintcount;
                Int32 newbwduplexprintcount = getBWDuplexPrintCount() - bwduplexprintcount;
                Int32 newbwlargeprintcount = getBWLargePrintCount() - bwlargeprintcount;
                Int32 newscancount = getScanCount() - scancount;

                // Dictionary.Add throws on a duplicate key, and each of the fourteen keys here is
                // distinct. The black-and-white counters use the "B&W" prefix in their key names.
                usageResults.Add("TotalPageCount", newtotalpagecount);
                usageResults.Add("ColorSingleCopyCount", newcolorsinglecopycount);
                usageResults.Add("ColorDuplexCopyCount", newcolorduplexcopycount);
                usageResults.Add("B&WSingleCopyCount", newbwsinglecopycount);
                usageResults.Add("B&WDuplexCopyCount", newbwduplexcopycount);
                usageResults.Add("ColorLargeCopyCount", newcolorlargecopycount);
                usageResults.Add("B&WLargeCopyCount", newbwlargecopycount);
                usageResults.Add("ColorSinglePrintCount", newcolorsingleprintcount);
                usageResults.Add("ColorDuplexPrintCount", newcolorduplexprintcount);
                usageResults.Add("ColorLargePrintCount", newcolorlargeprintcount);
                usageResults.Add("B&WSinglePrintCount", newbwsingleprintcount);
                usageResults.Add("B&WDuplexPrintCount", newbwduplexprintcount);
                usageResults.Add("B&WLargePrintCount", newbwlargeprintcount);
                usageResults.Add("ScanCount", newscancount);

            }
            catch (Exception err)
            {
                err.GetBaseException();
            }

            // The baseline fields are not reset here. A second userLogout without a new userLogin
            // measures from the same snapshot, so its counts include the earlier session's usage
            // as well.
            return usageResults;


        }
	}
}
