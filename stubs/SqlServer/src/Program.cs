// Stand-in for Microsoft SQL Server (the host behind PrintReleaseConnectionString).
// A TDS listener on 127.0.0.1 that runs each batch and each sp_executesql call on SQLite
// through Mono.Data.Sqlite, so that Mono's own System.Data.SqlClient talks to it unchanged.
// On first start (no database file) it creates the database from the project's T-SQL script.
//   mono SqlServer.exe [--port 1433] [--db printrelease.db] [--schema SupportFunctions/Database/PrintRelease.sql]
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace SqlServer
{
    class Program
    {
        static int Main(string[] args)
        {
            int port = 1433;
            string db = "printrelease.db";
            string schema = "SupportFunctions/Database/PrintRelease.sql";
            for (int i = 0; i < args.Length; i += 2)
            {
                string value = i + 1 < args.Length ? args[i + 1] : null;
                if (args[i] == "--port" && value != null) port = int.Parse(value);
                else if (args[i] == "--db" && value != null) db = value;
                else if (args[i] == "--schema" && value != null) schema = value;
                else
                {
                    Console.Error.WriteLine("usage: SqlServer.exe [--port N] [--db FILE] [--schema SCRIPT]");
                    return 2;
                }
            }

            string connectionString = "Data Source=" + db + ";Version=3";
            if (!File.Exists(db))
            {
                Log("creating " + db + " from " + schema);
                try
                {
                    SqlRunner.CreateDatabase(connectionString, File.ReadAllText(schema));
                }
                catch (Exception e)
                {
                    Log("schema failed: " + e.Message);
                    File.Delete(db);
                    return 1;
                }
            }

            TcpListener listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Log("listening on 127.0.0.1:" + port + ", database " + db);
            int spid = 51;
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                TdsSession session = new TdsSession(client, connectionString, spid++);
                new Thread(session.Run) { IsBackground = true }.Start();
            }
        }

        internal static void Log(string message)
        {
            Console.Error.WriteLine(DateTime.Now.ToString("HH:mm:ss.fff") + " " + message);
        }
    }
}
