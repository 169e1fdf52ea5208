/*
 * Utils gives the services shared helpers for logging, settings, job records, held-job purging and
 * licence counts. Logging appends lines to one file under a lock. Each database helper opens its
 * own SqlConnection from the connection string passed in. Most of them catch exceptions, write
 * them through ErrorLog and fall back to a default or do nothing. CheckJobsToDelete reads the
 * input queue rules, may move a queue's NextRunAtTime forward, and then deletes old jobs through
 * PrintAPI. GetLicensedDevices sums the devices covered by the AuthCode rows, while
 * GetLicensedDeviceCount counts the Devices rows marked Licensed.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Net.NetworkInformation;
namespace SupportFunctions // PrintRelease Code
{
    /// <summary>
    /// The rest of the SupportFunctions library: logging, settings from Params, the job log, the
    /// input queue purge, the licence count and the enums the services and pages share.
    /// </summary>
    public static class Utils
    {
        /// <summary>
        /// Platform numbers as the hosting service names them (Devices.EmbeddedPlatform).
        /// </summary>
        public enum Platforms
        {
            /// <summary>
            /// These numbers don't line up with PlatForms; for example, Obrefen is 2 here but 1
            /// there, so a value from one enum can't be cast to the other.
            /// </summary>
            Obrefen = 2,
            Sharp = 4,
            HP_5 = 5,
            KM = 6,
            KMEmbedded = 7
        }

        /// <summary>
        /// Platform numbers as the configuration tool lists them; the description is the text shown.
        /// </summary>
        public enum PlatForms
        {
            /// <summary>
            /// ToDescription returns this text, so changing it changes what the configuration tool
            /// shows. A member with no attribute shows its own name.
            /// </summary>
            [Description("PC")]
            PC = 0,
            [Description("Obrefen")]
            Obrefen = 1,
            [Description("Obrefen 39 Plus")]
            Obrefen_39_Plus = 2,
            [Description("Canon")]
            Canon = 3,
            [Description("FXO Common")]
            FXOCommon = 4,
            [Description("HP")]
            HP = 5,
            [Description("Ricoh")]
            Ricoh = 6,
            [Description("Kyocera")]
            Kyocera = 7
        }

        /// <summary>
        /// Counters.CounterType values; 1 and 2 are the copy counts the user lists add up.
        /// </summary>
        public enum CounterTypes
        {
            ColorCopy = 1,
            BWCopy = 2,
            ColorPrint = 3,
            BWPrint = 4
        }

        /// <summary>
        /// Jobs.ActionType values and the text JobsWithAction shows for each.
        /// </summary>
        private static readonly string[] ActionNames = { "", "Purged", "Deleted", "Printed and kept", "Printed and deleted", "Printed" };

        /// <summary>
        /// All threads of the process share this lock, so appends to the log file can't interleave
        /// within one line.
        /// </summary>
        private static readonly object LogLock = new object();

        /// <summary>
        /// The log file, Logs\PrintRelease.log under the application's folder.
        /// </summary>
        public static string LogFile = Path.Combine(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Logs"), "PrintRelease.log");

        #region Logging
        /// <summary>
        /// The message goes to the log with the level Error. A write that fails is dropped without
        /// an exception.
        /// </summary>
        public static void ErrorLog(string message)
        {
            WriteLog("Error", message);
        }

        public static void WarningLog(string message)
        {
            WriteLog("Warning", message);
        }

        /// <summary>
        /// Writes the message only when debug logging is on.
        /// </summary>
        public static void DebugLog(bool debug, string message)
        {
            // Callers pass their own debug setting, so a message is built even when it is then
            // thrown away.
            if (debug)
            {
                WriteLog("Debug", message);
            }
        }

        /// <summary>
        /// Each line is local time as yyyy-MM-dd HH:mm:ss, then the level, a colon and the message.
        /// </summary>
        private static void WriteLog(string level, string message)
        {
            // Any I/O failure is swallowed, so logging can never throw into the caller.
            try
            {
                lock (LogLock)
                {
                    // File.AppendAllText doesn't create missing folders, so the Logs folder is
                    // made first. This does nothing when the folder already exists.
                    Directory.CreateDirectory(Path.GetDirectoryName(LogFile));
                    File.AppendAllText(LogFile, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + level + ": " + message + Environment.NewLine);
                }
            }
            catch
            {
            }
        }
        #endregion

        #region Settings
        /// <summary>
        /// Returns the Params value called name, or defaultValue when there is no such row, the
        /// value is empty or the database can't be read.
        /// </summary>
        public static string GetParam(string name, string defaultValue, string connectionString)
        {
            // A failed connection or query is logged, and the default is returned.
            try
            {
                using (SqlConnection conn = new SqlConnection(connectionString))
                {
                    conn.Open();
                    SqlCommand cmd = new SqlCommand("SELECT Value FROM Params WHERE Name = @Name", conn);
                    cmd.Parameters.Add("@Name", SqlDbType.NVarChar).Value = name;
                    object value = cmd.ExecuteScalar();
                    // NULL and empty values fall back to the default, but a value of only spaces
                    // has a length above zero and is returned as it is.
                    if (value != null && value != DBNull.Value && value.ToString().Length > 0)
                    {
                        return value.ToString();
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog("GetParam " + name + ": " + ex.Message);
            }
            return defaultValue;
        }

        /// <summary>
        /// The domain this machine belongs to; found is false when it is on none.
        /// </summary>
        public static string returnDomain(ref bool found)
        {
            string domain = "";
            try
            {
                // appSettings DirectoryBase (the directory's DN, dc=...) names the domain when set
                string directoryBase = System.Configuration.ConfigurationManager.AppSettings["DirectoryBase"];
                // The regex turns each "dc=" and any comma or spaces before it into a dot, and
                // Trim removes the leading one. For example, "dc=corp, dc=example, dc=com" becomes
                // "corp.example.com". Other parts such as ou= are not removed.
                domain = string.IsNullOrEmpty(directoryBase) ? IPGlobalProperties.GetIPGlobalProperties().DomainName
                    : System.Text.RegularExpressions.Regex.Replace(directoryBase, @"\s*,?\s*dc=", ".", System.Text.RegularExpressions.RegexOptions.IgnoreCase).Trim('.');
            }
            catch (Exception ex)
            {
                ErrorLog("returnDomain " + ex.Message);
            }
            // The text "(none)" is handled the same as no domain, so callers only need to check
            // found.
            if (domain == null || domain == "(none)")
            {
                domain = "";
            }
            // found is true only for a non-empty domain, and a lookup that threw also reports
            // false.
            found = domain.Length > 0;
            return domain;
        }
        #endregion

        #region Jobs
        /// <summary>
        /// Inserts a Jobs row for a job event. A user who is not in Users yet is added, so that the
        /// job shows under them.
        /// </summary>
        public static void LogJob(string jobName, string userName, string printer, string port, string machine,
                                  int pages, int size, int actionType, string deviceName, string deviceMACAddress,
                                  string connectionString)
        {
            try
            {
                using (SqlConnection conn = new SqlConnection(connectionString))
                {
                    conn.Open();
                    SqlCommand cmd = new SqlCommand("SELECT UserID FROM Users WHERE UserName = @UserName", conn);
                    cmd.Parameters.Add("@UserName", SqlDbType.NVarChar).Value = userName;
                    // A NULL UserID means the user is not in Users, and a new row is added below.
                    object userID = cmd.ExecuteScalar();
                    if (userID == null || userID == DBNull.Value)
                    {
                        // FullName is set to the user name. SCOPE_IDENTITY returns the new UserID
                        // as a decimal, which Convert.ToInt32 turns into an int further down.
                        cmd = new SqlCommand("INSERT INTO Users (UserName, FullName) VALUES (@UserName, @UserName); SELECT SCOPE_IDENTITY()", conn);
                        cmd.Parameters.Add("@UserName", SqlDbType.NVarChar).Value = userName;
                        userID = cmd.ExecuteScalar();
                    }

                    cmd = new SqlCommand("INSERT INTO Jobs (UserID, JobName, Printer, Port, Machine, Pages, Size, ActionType, ActionDate, DeviceName, DeviceMACAddress) " +
                                         "VALUES (@UserID, @JobName, @Printer, @Port, @Machine, @Pages, @Size, @ActionType, @ActionDate, @DeviceName, @DeviceMACAddress)", conn);
                    cmd.Parameters.Add("@UserID", SqlDbType.Int).Value = Convert.ToInt32(userID);
                    // Null text arguments are stored as empty strings rather than NULL.
                    cmd.Parameters.Add("@JobName", SqlDbType.NVarChar).Value = jobName ?? "";
                    cmd.Parameters.Add("@Printer", SqlDbType.NVarChar).Value = printer ?? "";
                    cmd.Parameters.Add("@Port", SqlDbType.NVarChar).Value = port ?? "";
                    cmd.Parameters.Add("@Machine", SqlDbType.NVarChar).Value = machine ?? "";
                    cmd.Parameters.Add("@Pages", SqlDbType.Int).Value = pages;
                    cmd.Parameters.Add("@Size", SqlDbType.Int).Value = size;
                    cmd.Parameters.Add("@ActionType", SqlDbType.Int).Value = actionType;
                    // ActionDate is local server time, not UTC.
                    cmd.Parameters.Add("@ActionDate", SqlDbType.DateTime).Value = DateTime.Now;
                    cmd.Parameters.Add("@DeviceName", SqlDbType.NVarChar).Value = deviceName ?? "";
                    cmd.Parameters.Add("@DeviceMACAddress", SqlDbType.NVarChar).Value = deviceMACAddress ?? "";
                    cmd.ExecuteNonQuery();
                }
            }
            catch (Exception ex)
            {
                ErrorLog("LogJob " + ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Applies each input queue's delete rules. Delete after period removes the jobs held longer
        /// than DeleteAfterPeriodValue hours; delete at time removes every held job once
        /// NextRunAtTime has passed, then moves NextRunAtTime to the next day at DeleteAtTimeValue.
        /// Deleted jobs are logged as purged (action 1).
        /// </summary>
        public static void CheckJobsToDelete(string connectionString)
        {
            try
            {
                DataTable queues = new DataTable();
                using (SqlConnection conn = new SqlConnection(connectionString))
                {
                    conn.Open();
                    // All queue rows are loaded first, and this connection closes before the loop.
                    // The NextRunAtTime update below therefore opens a new connection for each
                    // queue.
                    new SqlDataAdapter("SELECT InputQueueID, InputQueue, DeleteAtTime, DeleteAfterPeriod, DeleteAtTimeValue, DeleteAfterPeriodValue, NextRunAtTime FROM InputQueues", conn).Fill(queues);
                }

                foreach (DataRow queue in queues.Rows)
                {
                    string queueName = queue["InputQueue"].ToString();
                    // A NULL flag counts as off.
                    bool atTime = queue["DeleteAtTime"] != DBNull.Value && Convert.ToBoolean(queue["DeleteAtTime"]);
                    bool afterPeriod = queue["DeleteAfterPeriod"] != DBNull.Value && Convert.ToBoolean(queue["DeleteAfterPeriod"]);
                    DateTime now = DateTime.Now;
                    // DateTime.MinValue means no rule applies, and no job is deleted.
                    DateTime olderThan = DateTime.MinValue;

                    if (afterPeriod)
                    {
                        // For example, a DeleteAfterPeriodValue of 24 sets the cutoff to 24 hours
                        // ago. A value that can't be parsed gives 0 hours, which sets the cutoff
                        // to now.
                        olderThan = now.AddHours(-SafeStrToInt32(queue["DeleteAfterPeriodValue"].ToString(), 0));
                    }
                    // When the scheduled time has passed, the cutoff becomes now, and this
                    // replaces any period cutoff so that every job submitted up to now qualifies.
                    if (atTime && queue["NextRunAtTime"] != DBNull.Value && (DateTime)queue["NextRunAtTime"] <= now)
                    {
                        olderThan = now;
                        DateTime nextRun = (DateTime)queue["NextRunAtTime"];
                        // The time of day is kept and whole days are added until it is in the
                        // future. For example, 02:00 three days ago with now at 10:00 becomes
                        // 02:00 tomorrow.
                        while (nextRun <= now)
                        {
                            nextRun = nextRun.AddDays(1);
                        }
                        using (SqlConnection conn = new SqlConnection(connectionString))
                        {
                            conn.Open();
                            SqlCommand cmd = new SqlCommand("UPDATE InputQueues SET NextRunAtTime = @NextRunAtTime WHERE InputQueueID = @InputQueueID", conn);
                            cmd.Parameters.Add("@NextRunAtTime", SqlDbType.DateTime).Value = nextRun;
                            cmd.Parameters.Add("@InputQueueID", SqlDbType.Int).Value = queue["InputQueueID"];
                            cmd.ExecuteNonQuery();
                        }
                    }

                    if (olderThan != DateTime.MinValue)
                    {
                        PrintAPI api = new PrintAPI();
                        // GetJobs fills api.jobInfoList, which the loop below reads.
                        api.GetJobs(queueName, null);
                        foreach (PrintAPI.JOB_INFO_2 job in api.jobInfoList)
                        {
                            PrintAPI.SYSTEMTIME s = job.Submitted;
                            // Submitted is a UTC SYSTEMTIME, so it is converted to local time to
                            // compare with the cutoff, which is built from DateTime.Now.
                            DateTime submitted = new DateTime(s.wYear, s.wMonth, s.wDay, s.wHour, s.wMinute, s.wSecond, DateTimeKind.Utc).ToLocalTime();
                            if (submitted <= olderThan)
                            {
                                api.DeleteJob(queueName, "", (int)job.JobId, 1);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog("CheckJobsToDelete " + ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Fills the ActionTypes lookup that the JobsWithAction view joins, adding the missing rows.
        /// </summary>
        public static void UpdateLookups(string connectionString)
        {
            try
            {
                using (SqlConnection conn = new SqlConnection(connectionString))
                {
                    conn.Open();
                    // The loop starts at 1 because entry 0 is an empty placeholder. With six
                    // names, action types 1 to 5 are checked.
                    for (int actionType = 1; actionType < ActionNames.Length; actionType++)
                    {
                        SqlCommand cmd = new SqlCommand("SELECT COUNT(*) FROM ActionTypes WHERE ActionType = @ActionType", conn);
                        cmd.Parameters.Add("@ActionType", SqlDbType.Int).Value = actionType;
                        // A row is inserted only when missing, so existing ActionName text is
                        // never overwritten and repeated calls change nothing.
                        if (Convert.ToInt32(cmd.ExecuteScalar()) == 0)
                        {
                            cmd = new SqlCommand("INSERT INTO ActionTypes (ActionType, ActionName) VALUES (@ActionType, @ActionName)", conn);
                            cmd.Parameters.Add("@ActionType", SqlDbType.Int).Value = actionType;
                            cmd.Parameters.Add("@ActionName", SqlDbType.NVarChar).Value = ActionNames[actionType];
                            cmd.ExecuteNonQuery();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog("UpdateLookups " + ex.Message);
            }
        }
        #endregion

        #region Licences
        /// <summary>
        /// The number of devices the AuthCode rows license, and their expiry. Each code goes to the
        /// maker's validator; only the codes it accepts count.
        /// </summary>
        public static int GetLicensedDevices(out DateTime expiryDate, string connectionString)
        {
            int devices = 0;
            // The expiry stays MinValue when no code is accepted.
            expiryDate = DateTime.MinValue;
            try
            {
                using (SqlConnection conn = new SqlConnection(connectionString))
                {
                    conn.Open();
                    // Params may hold several AuthCode rows, and each one is validated separately.
                    SqlDataReader reader = new SqlCommand("SELECT Value FROM Params WHERE Name = 'AuthCode'", conn).ExecuteReader();
                    while (reader.Read())
                    {
                        int codeDevices;
                        DateTime codeExpiry;
                        if (CodeValidator.Validator.ValidateAuthCode(reader["Value"].ToString(), out codeDevices, out codeExpiry))
                        {
                            // Device counts add up; for example, accepted codes for 10 and 5
                            // devices give 15. expiryDate holds the last accepted code in reader
                            // order, not the earliest or latest expiry. If an error occurs partway
                            // through, the sum so far is returned.
                            devices += codeDevices;
                            expiryDate = codeExpiry;
                        }
                    }
                    reader.Close();
                }
            }
            catch (Exception ex)
            {
                ErrorLog("GetLicensedDevices " + ex.Message);
            }
            return devices;
        }

        /// <summary>
        /// The number of devices marked Licensed.
        /// </summary>
        public static int GetLicensedDeviceCount(string connectionString)
        {
            // There is no catch here, so connection and query errors reach the caller.
            using (SqlConnection conn = new SqlConnection(connectionString))
            {
                conn.Open();
                return Convert.ToInt32(new SqlCommand("SELECT COUNT(*) FROM Devices WHERE Licensed = 1", conn).ExecuteScalar());
            }
        }
        #endregion

        #region Conversions
        /// <summary>
        /// Null, empty, non-numeric or out-of-range text such as "12a" or "99999999999" returns
        /// defaultValue.
        /// </summary>
        public static int SafeStrToInt32(string value, int defaultValue)
        {
            int result;
            return Int32.TryParse(value, out result) ? result : defaultValue;
        }

        /// <summary>
        /// "True"/"1" give true; anything else, including empty, gives false.
        /// </summary>
        public static bool SafeStrToBoolean(this string value)
        {
            bool result;
            // bool.TryParse accepts "true" or "false" in any letter case, with surrounding spaces.
            if (bool.TryParse(value, out result))
            {
                return result;
            }
            // The text "1" is also true, including " 1 " once trimmed. Text such as "yes" or "0"
            // gives false.
            return value != null && value.Trim() == "1";
        }

        /// <summary>
        /// Enum.GetValues lists the members by their underlying value, not by declaration order. A
        /// type that isn't an enum makes GetValues throw ArgumentException.
        /// </summary>
        public static List<T> EnumToList<T>()
        {
            List<T> list = new List<T>();
            foreach (T item in Enum.GetValues(typeof(T)))
            {
                list.Add(item);
            }
            return list;
        }
        #endregion
    }
}

namespace ExtensionMethods
{
    /// <summary>
    /// Extensions live in their own namespace, so callers need a using ExtensionMethods directive
    /// to call ToDescription.
    /// </summary>
    public static class EnumExtensions
    {
        /// <summary>
        /// The enum value's [Description] text, or its name when it has none.
        /// </summary>
        public static string ToDescription(this System.Enum value)
        {
            // GetField finds nothing for a value with no named member, such as a cast number like
            // 9 for PlatForms. In that case the code falls back to value.ToString(), which is the
            // number.
            System.Reflection.FieldInfo field = value.GetType().GetField(value.ToString());
            // Only the first DescriptionAttribute is used, and attributes inherited through the
            // type are not searched.
            object[] attributes = field == null ? new object[0] : field.GetCustomAttributes(typeof(System.ComponentModel.DescriptionAttribute), false);
            return attributes.Length > 0 ? ((System.ComponentModel.DescriptionAttribute)attributes[0]).Description : value.ToString();
        }
    }
}
