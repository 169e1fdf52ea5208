// The device's raw print port (TCP 9100, as PrintAPI.PrintFile sends a released job): each
// connection is one job, kept as a file in the device's folder and counted into PrintCount.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Devices
{
    /// <summary>
    /// Accepts TCP connections on port 9100 of the device's address, one thread each, and writes
    /// each job to a .part file renamed once complete. Numbers come from one counter shared by all
    /// devices. A kept job adds its form-feed count (at least 1) to PrintCount.
    /// </summary>
    public static class RawPrintPort
    {
        private static int jobNumber;

        public static void Start(Device device)
        {
            TcpListener listener = new TcpListener(IPAddress.Parse(device.Address), 9100);
            listener.Start();
            Thread thread = new Thread(() =>
            {
                while (true)
                {
                    TcpClient client = listener.AcceptTcpClient();
                    new Thread(() => Receive(device, client)) { IsBackground = true }.Start();
                }
            });
            thread.IsBackground = true;
            thread.Start();
        }

        /// <summary>
        /// Keeps the job as NNNN-yyyyMMddHHmmss.prn; its pages are its form feeds, at least 1.
        /// </summary>
        private static void Receive(Device device, TcpClient client)
        {
            lock (device.Lock)
            {
                device.Busy = true;
            }
            int pages = 0;
            bool kept = false;
            string name = Interlocked.Increment(ref jobNumber).ToString("0000") + "-" + DateTime.Now.ToString("yyyyMMddHHmmss") + ".prn";
            string part = Path.Combine(device.Folder, name + ".part");
            try
            {
                using (client)
                using (Stream input = client.GetStream())
                using (FileStream output = File.Create(part))
                {
                    byte[] buffer = new byte[65536];
                    int n;
                    while ((n = input.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        output.Write(buffer, 0, n);
                        for (int i = 0; i < n; i++)
                        {
                            if (buffer[i] == '\f') pages++;
                        }
                    }
                }
                File.Move(part, Path.Combine(device.Folder, name));
                kept = true;
            }
            catch (Exception ex)
            {
                Console.WriteLine("Device " + device.Address + " print job " + name + ": " + ex.Message);
            }
            finally
            {
                lock (device.Lock)
                {
                    if (kept)
                    {
                        device.PrintCount += Math.Max(pages, 1);
                    }
                    device.Busy = false;
                }
            }
        }
    }
}
