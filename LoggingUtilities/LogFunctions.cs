/*
 * Writes log entries as rows in an Errors table of a SQL Server Compact database file under the
 * common application data folder. The first Log overload builds the connection and the insert
 * command, then runs it. The two exception overloads add the exception message and a short stack
 * summary from ReturnStackTraceString, then pass the text to that first overload. A failure during
 * the database work is caught and discarded, so the row is simply missing.
 */
using System;
using System.Data;
using System.Data.SqlServerCe;
using System.Diagnostics;
using System.IO;


namespace LoggingUtilities
{
    /// <summary>
    /// Each member's integer value is written to the Source column, so changing values would
    /// misread rows already stored.
    /// </summary>
    public enum Source
    {
        ProcessService = 0,
        DataService = 1,
        SharpClient = 2,
        HpClient = 3,
        ConfigTool = 4
    }

    /// <summary>
    /// Stored as its integer in the MessageType column, like Source.
    /// </summary>
    public enum MessageType
    {
        Error = 0, Warning = 1, Information = 2
    }

    public class LogFunctions
    {
        public static void Log(string device,
                               Source source,
                               MessageType messageType,
                               string message)
        {
            // Ensure device is in upper case.
            if (device != null)
            {
                device = device.ToUpper();
            }

            // Set value of the following key to indicate SQL Serever
            // Compact Edition under ASP.NET hosting.
            AppDomain.CurrentDomain.SetData("SQLServerCompactEditionUnderWebHosting", true);

            string filePath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            filePath = filePath + @"\Example Vendor\Callisto Managed Scan\ErrorDatabase.sdf";
            // The path contains spaces, so it is quoted inside the connection string.
            string connectionString = string.Format(@"DataSource=""{0}""; Password='{1}'", filePath, @"<database-password>");

            // Only device and message are bound as parameters. The timestamp uses local time with
            // hundredths of a second, and both enums are inlined as integers; for example,
            // DataService with Warning ends the statement with "1, 1)".
            string queryText = "INSERT INTO Errors (ErrorDateTime, Device, Message, Source, MessageType) VALUES ('" +
                               DateTime.Now.ToString("yyyyMMdd HH:mm:ss.ff") + "', " +
                               "@device, @messageText, " +
                               ((int)source).ToString() + ", " +
                               ((int)messageType).ToString() + ")";
            SqlCeConnection conn = null;
            try
            {
                conn = new SqlCeConnection(connectionString);
                conn.Open();
                SqlCeCommand query = new SqlCeCommand(queryText, conn);
                SqlCeParameter deviceParam = new SqlCeParameter("@device", SqlDbType.NVarChar);
                query.Parameters.Add(deviceParam);
                // A null device is stored as an empty string.
                query.Parameters["@device"].Value = device ?? string.Empty;
                SqlCeParameter messageTextParam = new SqlCeParameter("@messageText", SqlDbType.NText);
                query.Parameters.Add(messageTextParam);
                query.Parameters["@messageText"].Value = message;

                query.Prepare();
                query.ExecuteNonQuery();
                conn.Close();
                conn = null;
            }
            catch (Exception) // Swallow any errors - Keep on trucking!
            {
                // conn is non-null here only when the failure came after the connection was
                // created, so the close is attempted only then.
                if (conn != null)
                {
                    try
                    {
                        conn.Close();
                        conn = null;
                    }
                    catch
                    {
                        // Swallow any errors - Keep on trucking!
                    }
                }
            }
        }

        public static void Log(string device,
               Source source,
               MessageType messageType,
               string message,
               Exception error)
        {
            string stackTraceString = ReturnStackTraceString(error);
            // The stack summary begins with its own newline, so it lands on a line after the
            // exception message.
            Log(device, source, messageType, message + Environment.NewLine + error.Message + stackTraceString);
        }

        public static void Log(string device,
               Source source,
               MessageType messageType,
               Exception error)
        {
            string stackTraceString = ReturnStackTraceString(error);
            Log(device, source, messageType, error.Message + stackTraceString);
        }

        private static string ReturnStackTraceString(Exception error)
        {
            // Stays empty when the exception has no captured frames, such as one that was never
            // thrown.
            string newStackTraceString = "";

            // Frames come from the exception's recorded trace, not from this logging call.
            StackTrace st = new StackTrace(error);
            if (st.FrameCount > 0)
            {
                newStackTraceString = Environment.NewLine;
                newStackTraceString += "(";
                // Keeps at most five frames, innermost first; an exception with eight frames
                // yields five lines inside the parentheses.
                const int numberToReport = 5;
                for (int i = 0; ((i < numberToReport) && (i < st.FrameCount)); i++)
                {
                    if (i != 0)
                    {
                        newStackTraceString += Environment.NewLine;
                    }
                    StackFrame sf = st.GetFrame(i);
                    newStackTraceString += sf.GetMethod().ToString();
                    // The line number is zero when no debug symbols are available, so file details
                    // appear only then, as in "Method - 42 - File.cs".
                    if (sf.GetFileLineNumber() != 0)
                    {
                        newStackTraceString = newStackTraceString + " - " + sf.GetFileLineNumber() + " - ";
                        newStackTraceString += Path.GetFileName(sf.GetFileName());
                    }
                }
                newStackTraceString += ")";
            }

            return newStackTraceString;
        }
    }
}
