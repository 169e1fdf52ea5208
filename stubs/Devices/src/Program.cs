// Stand-in for the multifunction devices (MFDs): one program that simulates each device on its own
// loopback address (127.0.0.11, 127.0.0.12, ...). Each face of a device (raw print port, SNMP
// agent, the device web services of its family) is a class with a static Start(Device) method;
// every such class in this assembly is started for every device.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace Devices
{
    /// <summary>
    /// One simulated device and the state its faces share.
    /// </summary>
    public class Device
    {
        public string Address;
        public string MacAddress;
        public string Description = "Simulated MFD";
        public string Folder;
        public int PrintCount;
        public int CopyCount;
        public bool Busy;
        public readonly Dictionary<string, string> Settings = new Dictionary<string, string>();
        public readonly object Lock = new object();
    }

    public static class Program
    {
        /// <summary>
        /// Devices.exe [--folder DIR] ADDRESS... ; the MAC is 00:00:7F followed by the address's
        /// last three bytes, and each device keeps what it receives under DIR/ADDRESS.
        /// </summary>
        public static void Main(string[] args)
        {
            string folder = "devices";
            List<string> addresses = new List<string>();
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--folder") folder = args[++i];
                else addresses.Add(args[i]);
            }
            MethodInfo[] faces = typeof(Program).Assembly.GetTypes()
                .Select(t => t.GetMethod("Start", BindingFlags.Public | BindingFlags.Static, null, new[] { typeof(Device) }, null))
                .Where(m => m != null).ToArray();
            foreach (string address in addresses)
            {
                byte[] b = System.Net.IPAddress.Parse(address).GetAddressBytes();
                Device device = new Device
                {
                    Address = address,
                    MacAddress = string.Format("00:00:7F:{0:X2}:{1:X2}:{2:X2}", b[1], b[2], b[3]),
                    Folder = Path.Combine(folder, address)
                };
                Directory.CreateDirectory(device.Folder);
                foreach (MethodInfo face in faces)
                {
                    face.Invoke(null, new object[] { device });
                }
                Console.WriteLine("Device " + address + " " + device.MacAddress + " started");
            }
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
