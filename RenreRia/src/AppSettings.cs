/*
 * Holds application-wide state in static fields: lookup dictionaries for devices, servers, users
 * and language strings, plus DataTable layouts for print jobs and cost centers. Building an
 * AppSettings instance replaces every static dictionary with an empty one, sets the page size and
 * rebuilds the three tables. It must therefore run before any static member is read, and running
 * it again discards whatever was loaded. GetLangString reads langStrings to translate a code.
 * PrintList and CostCenterList are standalone DataTable types with the same columns as printList
 * and costCenters.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Data;

namespace RenreRia
{
    public class AppSettings
    {
        public static String HPServer;
        public static String HPServerPort;
        public static Boolean runOnCluster;
        public static String clusterIP;
        /// <summary>
        /// Rows per page, set to 50 by the constructor.
        /// </summary>
        public static int itemsPerPage;
        public static Dictionary<String, List<String>> deviceList;
        public static Dictionary<String, String> deviceMacByIP;
        public static Dictionary<String, String> deviceMacById;
        public static Dictionary<string, string> serverListByIP;
        public static Dictionary<string, string> serverListByName;
        public static Dictionary<string, Dictionary<string, string>> deviceInfo;
        public static Dictionary<string, List<String>> capabilities;
        public static Dictionary<string, Dictionary<string, string>> activeUsers;
        public static Dictionary<string, Dictionary<string, string>> langStrings;
        public static Dictionary<string,string> langByDeviceID;  //stores the language type for a device, the code is the id
        /// <summary>
        /// Static, so every caller shares one table; CreatePrintlistTable and CreatePrintlistTable2
        /// both replace it with a new, empty one.
        /// </summary>
        public static DataTable printList;
        public static DataTable costCenters;
        public static DataTable costCenterChild;
        public static DataSet infoStore;
        public static String physicalAppPath;


        /// <summary>
        /// Although this is an instance constructor, it writes only static fields, so each new
        /// AppSettings resets shared state for the whole application rather than creating separate
        /// settings.
        /// </summary>
        public AppSettings()
        {
            deviceList = new Dictionary<string, List<string>>();
            deviceMacByIP = new Dictionary<string, string>();
            deviceMacById = new Dictionary<string, string>();
            serverListByIP = new Dictionary<string, string>();
            serverListByName = new Dictionary<string, string>();
            deviceInfo = new Dictionary<string, Dictionary<string, string>>();
            capabilities = new Dictionary<String, List<String>>();
            activeUsers = new Dictionary<string, Dictionary<string, string>>();
            langStrings = new Dictionary<string, Dictionary<string, string>>();
            langByDeviceID = new Dictionary<string, string>();
            itemsPerPage = 50;
            // The tables are built last, after the dictionaries, and each call drops any rows the
            // previous tables held.
            CreatePrintlistTable();
            CreateCostCenterTable();
            CreateCostCenterChildTable();
        }
        /// <summary>
        /// Builds the print job schema; jobkeyno is the primary key, so adding a row that repeats
        /// an existing key throws a ConstraintException.
        /// </summary>
        public void CreatePrintlistTable()
        {
            printList = new DataTable();
            printList.Columns.Add("jobkeyno", typeof(int));
            printList.Columns.Add("userid", typeof(string));
            printList.Columns.Add("jobid", typeof(string));
            printList.Columns.Add("jobuser", typeof(string));
            printList.Columns.Add("jobname", typeof(string));
            printList.Columns.Add("jobformat", typeof(string));
            printList.Columns.Add("jobpages", typeof(int));
            printList.Columns.Add("jobcolor", typeof(string));
            printList.Columns.Add("jobprice", typeof(string));
            printList.Columns.Add("jobselected", typeof(Boolean));
            printList.Columns.Add("jobdisplayedonpage", typeof(int));
            // With the default step of 1, rows added without a jobkeyno get keys 1, 2, 3 and so
            // on.
            printList.Columns["jobkeyno"].AutoIncrement = true;
            printList.Columns["jobkeyno"].AutoIncrementSeed = 1;
            printList.Columns["jobkeyno"].Unique = true;   
            printList.PrimaryKey = new DataColumn[] { printList.Columns["jobkeyno"]};    
        }

        /// <summary>
        /// Same schema as CreatePrintlistTable, but it also returns the new table, so the caller's
        /// reference and the static printList point to the same object.
        /// </summary>
        public DataTable CreatePrintlistTable2()
        {
            printList = new DataTable();
            printList.Columns.Add("jobkeyno", typeof(int));
            printList.Columns.Add("userid", typeof(string));
            printList.Columns.Add("jobid", typeof(string));
            printList.Columns.Add("jobuser", typeof(string));
            printList.Columns.Add("jobname", typeof(string));
            printList.Columns.Add("jobformat", typeof(string));
            printList.Columns.Add("jobpages", typeof(int));
            printList.Columns.Add("jobcolor", typeof(string));
            printList.Columns.Add("jobprice", typeof(string));
            printList.Columns.Add("jobselected", typeof(Boolean));
            printList.Columns.Add("jobdisplayedonpage", typeof(int));
            printList.Columns["jobkeyno"].AutoIncrement = true;
            printList.Columns["jobkeyno"].AutoIncrementSeed = 1;
            printList.Columns["jobkeyno"].Unique = true;
            printList.PrimaryKey = new DataColumn[] { printList.Columns["jobkeyno"] };
            return printList;
        }

        /// <summary>
        /// Cost center schema with cckey as an auto-numbered primary key starting at 1, so
        /// Rows.Find can look up an entry by cckey.
        /// </summary>
        public void CreateCostCenterTable()
        {
            costCenters = new DataTable();
            costCenters.Columns.Add("cckey", typeof(int));
            costCenters.Columns.Add("userid", typeof(string));
            costCenters.Columns.Add("ccid", typeof(string));
            costCenters.Columns.Add("ccname", typeof(string));
            costCenters.Columns.Add("ccdescription", typeof(string));
            costCenters.Columns.Add("ccnumber", typeof(int));
            costCenters.Columns.Add("cchaschildren", typeof(Boolean));
            costCenters.Columns.Add("cccanselect", typeof(Boolean));
            costCenters.Columns.Add("ccparentid",typeof(string));
            costCenters.Columns.Add("cclevel", typeof(int));
            costCenters.Columns["cckey"].AutoIncrement = true;
            costCenters.Columns["cckey"].AutoIncrementSeed = 1;
            costCenters.Columns["cckey"].Unique = true;
            // Rows may leave ccparentid as DBNull.
            costCenters.Columns["ccparentid"].AllowDBNull = true;
            costCenters.PrimaryKey = new DataColumn[] { costCenters.Columns["cckey"] };
        }

        /// <summary>
        /// Same columns as costCenters but with no primary key, so Rows.Find cannot be used on this
        /// table; cckey is still unique and auto-numbered from 1.
        /// </summary>
        public void CreateCostCenterChildTable()
        {
            costCenterChild = new DataTable();
            costCenterChild.Columns.Add("cckey", typeof(int));
            costCenterChild.Columns.Add("userid", typeof(string));
            costCenterChild.Columns.Add("ccid", typeof(string));
            costCenterChild.Columns.Add("ccname", typeof(string));
            costCenterChild.Columns.Add("ccdescription", typeof(string));
            costCenterChild.Columns.Add("ccnumber", typeof(int));
            costCenterChild.Columns.Add("cchaschildren", typeof(Boolean));
            costCenterChild.Columns.Add("cccanselect", typeof(Boolean));
            costCenterChild.Columns.Add("ccparentid", typeof(string));
            costCenterChild.Columns.Add("cclevel", typeof(int));
            costCenterChild.Columns["cckey"].AutoIncrement = true;
            costCenterChild.Columns["cckey"].AutoIncrementSeed = 1;
            costCenterChild.Columns["cckey"].Unique = true;
        }

        /// <summary>
        /// Returns the text for code in language lang, or code itself when no usable text exists.
        /// For example, if langStrings["en"]["OK_BTN"] is "OK", GetLangString("en", "OK_BTN")
        /// returns "OK". GetLangString("fr", "OK_BTN") with no "fr" entry leaves langs null, so the
        /// next lookup throws and the catch returns "OK_BTN".
        /// </summary>
        public static String GetLangString(String lang, String code)
        {
            try
            {
                // This allocation is discarded, because TryGetValue always overwrites langs, with
                // null when lang is missing.
                Dictionary<string, string> langs = new Dictionary<string, string>();
                langStrings.TryGetValue(lang, out langs);
                String result = "";
                langs.TryGetValue(code, out result);
                if (!String.IsNullOrEmpty(result))
                {
                    return result;
                }
                // Reached when the code is absent or maps to null or an empty string.
                return code;
            }
            catch (Exception)
            {
                return code;
            }
        }

        public void initialiseData()
        {
        }
    }
}

/// <summary>
/// An instance-owned print job table with the same columns, key and auto-numbering as
/// AppSettings.printList, for use where a separate table is wanted instead of the shared static
/// one.
/// </summary>
public  class PrintList : DataTable
{
    public PrintList()
    {
        this.Columns.Add("jobkeyno", typeof(int));
        this.Columns.Add("userid", typeof(string));
        this.Columns.Add("jobid", typeof(string));
        this.Columns.Add("jobuser", typeof(string));
        this.Columns.Add("jobname", typeof(string));
        this.Columns.Add("jobformat", typeof(string));
        this.Columns.Add("jobpages", typeof(int));
        this.Columns.Add("jobcolor", typeof(string));
        this.Columns.Add("jobprice", typeof(string));
        this.Columns.Add("jobselected", typeof(Boolean));
        this.Columns.Add("jobdisplayedonpage", typeof(int));
        this.Columns["jobkeyno"].AutoIncrement = true;
        this.Columns["jobkeyno"].AutoIncrementSeed = 1;
        this.Columns["jobkeyno"].Unique = true;  
         // The primary key makes Rows.Find(jobkeyno) possible and rejects duplicate keys.
         this.PrimaryKey = new DataColumn[] {this.Columns["jobkeyno"]};
    }
}

/// <summary>
/// An instance-owned copy of the costCenters layout, including its cckey primary key.
/// </summary>
public  class CostCenterList : DataTable
{
    public CostCenterList()
    {
        this.Columns.Add("cckey", typeof(int));
        this.Columns.Add("userid", typeof(string));
        this.Columns.Add("ccid", typeof(string));
        this.Columns.Add("ccname", typeof(string));
        this.Columns.Add("ccdescription", typeof(string));
        this.Columns.Add("ccnumber", typeof(int));
        this.Columns.Add("cchaschildren", typeof(Boolean));
        this.Columns.Add("cccanselect", typeof(Boolean));
        this.Columns.Add("ccparentid",typeof(string));
        this.Columns.Add("cclevel", typeof(int));
        this.Columns["cckey"].AutoIncrement = true;
        this.Columns["cckey"].AutoIncrementSeed = 1;
        this.Columns["cckey"].Unique = true;
        this.Columns["ccparentid"].AllowDBNull = true;
        this.PrimaryKey = new DataColumn[] { this.Columns["cckey"] };
    }
}
