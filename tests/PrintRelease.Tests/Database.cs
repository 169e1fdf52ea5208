using System;
using System.Configuration;
using System.Data.SqlClient;

namespace PrintReleaseTests
{
    /// <summary>
    /// Puts the rows a test needs into the database the suite uses; values go in as parameters.
    /// </summary>
    public static class Database
    {
        public static readonly string ConnectionString = ConfigurationManager.ConnectionStrings["PrintReleaseConnectionString"].ConnectionString;

        /// <summary>Runs sql with @p0, @p1, ... bound to values; returns the first column of the first row.</summary>
        public static object Run(string sql, params object[] values)
        {
            using (SqlConnection conn = new SqlConnection(ConnectionString))
            {
                conn.Open();
                SqlCommand cmd = new SqlCommand(sql, conn);
                for (int i = 0; i < values.Length; i++)
                {
                    cmd.Parameters.AddWithValue("@p" + i, values[i] ?? DBNull.Value);
                }
                return cmd.ExecuteScalar();
            }
        }

        public static int AddUser(string userName, string fullName, string pin, string card)
        {
            return Convert.ToInt32(Run("INSERT INTO Users (UserName, FullName, PIN, CardSerialNumber) VALUES (@p0, @p1, @p2, @p3); SELECT SCOPE_IDENTITY()",
                                       userName, fullName, pin, card));
        }

        /// <summary>The MAC of the simulated device at address, without colons, as the apps key devices.</summary>
        public static string Mac(string address)
        {
            return "00007F0000" + System.Net.IPAddress.Parse(address).GetAddressBytes()[3].ToString("X2");
        }

        /// <summary>
        /// A fresh licensed row for the simulated device at address on the input queue named (made
        /// if missing), with its own card reader; returns the DeviceID.
        /// </summary>
        public static int AddAppDevice(string family, string address, int platform, string queue, bool deviceLock = false)
        {
            Run("DELETE FROM CardReaders WHERE MACAddress = @p0", "R" + Mac(address));
            Run("DELETE FROM Devices WHERE MACAddress = @p0", Mac(address));
            object queueID = Run("SELECT InputQueueID FROM InputQueues WHERE InputQueue = @p0", queue)
                ?? Run("INSERT INTO InputQueues (InputQueue) VALUES (@p0); SELECT SCOPE_IDENTITY()", queue);
            int id = AddDevice(family + " " + address, address, Mac(address), true, platform, Convert.ToInt32(queueID));
            Run("UPDATE Devices SET DeviceLock = @p0 WHERE DeviceID = @p1", deviceLock, id);
            return id;
        }

        /// <summary>A device with its own card reader; returns the DeviceID.</summary>
        public static int AddDevice(string name, string ip, string mac, bool licensed, int platform, int inputQueueID = 0)
        {
            int readerID = Convert.ToInt32(Run("INSERT INTO CardReaders (Description, IPAddress, MACAddress) VALUES (@p0, @p1, @p2); SELECT SCOPE_IDENTITY()",
                                               name + " reader", ip, "R" + mac));
            return Convert.ToInt32(Run("INSERT INTO Devices (Name, IPAddress, MACAddress, Licensed, ReleaseALL, AllowPinEntry, DeviceLock, InputQueueID, CardReaderID, EmbeddedPlatform, ServerIPAddress) " +
                                       "VALUES (@p0, @p1, @p2, @p3, 0, 1, 0, @p4, @p5, @p6, '127.0.0.1'); SELECT SCOPE_IDENTITY()",
                                       name, ip, mac, licensed, inputQueueID, readerID, platform));
        }
    }
}
