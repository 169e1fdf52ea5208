// The SNMP agent of a simulated device (stand-in for the MFD's own agent). It answers SNMP v1 and
// v2c Get, GetNext and Set on <address>:161 (UDP); community "public" reads, "private" reads and
// writes, any other gets no answer. It serves:
//   - the MIB-II and host-resources values the console reads: ifPhysAddress.1 (the MAC bytes) and
//     hrDeviceDescr.1 (Description);
//   - the printer status and counters the Obrefen and DradeVio apps' SNMPUtility read, from Busy, PrintCount and
//     CopyCount (this black-and-white, one-sided device counts no colour, duplex, large, fax or
//     scan pages);
//   - the settings the Obrefen app's SNMPUtility reads and sets, kept in Settings under their OID, and its
//     jobs (type 2225, "SA=LocalLogon:VL=true:" or "OI=<oid>:OV=<value>:", admin password), run
//     when the password is Settings["AdminPassword"] (12345678 unless set).
// Copying: writing a page count to the file <folder>/<address>.copy, e.g.
//   echo 3 > devices/127.0.0.11.copy
// makes the device copy that many pages: it takes the file away, is busy while it copies, and
// CopyCount goes up by one a page.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using SnmpSharpNet;

namespace Devices
{
    public static class SnmpAgent
    {
        private const string JobType = ".1.3.6.1.4.1.253.8.74.7.2.1.1.6";
        private const string JobValue = ".1.3.6.1.4.1.253.8.74.7.2.1.2.6";
        private const string JobPassword = ".1.3.6.1.4.1.253.8.74.7.2.1.8.6";
        private const string LocalLogon = ".1.3.6.1.4.1.253.8.74.6.2.1.7.6.157.143.5";

        /// <summary>
        /// Values read from the device's state.
        /// </summary>
        private static readonly Dictionary<string, Func<Device, Tlv>> Values = new Dictionary<string, Func<Device, Tlv>>
        {
            { ".1.3.6.1.2.1.2.2.1.6.1", d => new Tlv(Ber.OctetString, d.MacAddress.Split(':').Select(h => Convert.ToByte(h, 16)).ToArray()) },
            { ".1.3.6.1.2.1.25.3.2.1.3.1", d => new Tlv(Ber.OctetString, Encoding.UTF8.GetBytes(d.Description)) },
            // Obrefen: printer status (503 idle, 504 busy), total, B&W one-sided print and copy counts
            { ".1.3.6.1.4.1.253.8.53.3.2.1.5.1", d => Integer(d.Busy ? 504 : 503) },
            { ".1.3.6.1.4.1.253.8.53.13.2.1.6.1.20.1", d => Counter(d.PrintCount + d.CopyCount) },
            { ".1.3.6.1.4.1.253.8.53.13.2.1.6.1.20.7", d => Counter(d.PrintCount) },
            { ".1.3.6.1.4.1.253.8.53.13.2.1.6.103.20.3", d => Counter(d.CopyCount) },
            // DradeVio: printer status (11 printing, 12 idle), scanner status (15 scanning, 12 idle),
            // total, B&W one-sided copy and print counts
            { ".1.3.6.1.4.1.18334.1.1.1.5.2.1.1.3.1", d => Integer(d.Busy ? 11 : 12) },
            { ".1.3.6.1.4.1.18334.1.1.1.5.2.1.1.3.2", d => Integer(d.Busy ? 15 : 12) },
            { ".1.3.6.1.4.1.18334.1.1.1.5.7.2.1.1", d => Counter(d.PrintCount + d.CopyCount) },
            { ".1.3.6.1.4.1.18334.1.1.1.5.7.2.2.1.5.1.1", d => Counter(d.CopyCount) },
            { ".1.3.6.1.4.1.18334.1.1.1.5.7.2.2.1.5.1.2", d => Counter(d.PrintCount) }
        };

        /// <summary>
        /// The counters that stay 0: Obrefen's colour, duplex, large, fax and scan counts, then DradeVio's.
        /// </summary>
        private static readonly string[] Zero =
        {
            ".1.3.6.1.4.1.253.8.53.13.2.1.6.103.20.25", ".1.3.6.1.4.1.253.8.53.13.2.1.6.103.20.27", ".1.3.6.1.4.1.253.8.53.13.2.1.6.103.20.5",
            ".1.3.6.1.4.1.253.8.53.13.2.1.6.103.20.6", ".1.3.6.1.4.1.253.8.53.13.2.1.6.103.20.28", ".1.3.6.1.4.1.253.8.53.13.2.1.6.1.20.29",
            ".1.3.6.1.4.1.253.8.53.13.2.1.6.1.20.31", ".1.3.6.1.4.1.253.8.53.13.2.1.6.1.20.43", ".1.3.6.1.4.1.253.8.53.13.2.1.6.1.20.9",
            ".1.3.6.1.4.1.253.8.53.13.2.1.6.1.20.44", ".1.3.6.1.4.1.253.8.53.13.2.1.6.1.20.16", ".1.3.6.1.4.1.253.8.53.13.2.1.6.1.20.71",
            ".1.3.6.1.4.1.253.8.53.13.2.1.6.102.20.11",
            ".1.3.6.1.4.1.18334.1.1.1.5.7.2.2.1.5.2.1", ".1.3.6.1.4.1.18334.1.1.1.5.7.2.2.1.5.3.1", ".1.3.6.1.4.1.18334.1.1.1.5.7.2.2.1.5.4.1",
            ".1.3.6.1.4.1.18334.1.1.1.5.7.2.2.1.6.1.1", ".1.3.6.1.4.1.18334.1.1.1.5.7.2.2.1.6.2.1", ".1.3.6.1.4.1.18334.1.1.1.5.7.2.2.1.7.1.1",
            ".1.3.6.1.4.1.18334.1.1.1.5.7.2.2.1.7.2.1", ".1.3.6.1.4.1.18334.1.1.1.5.7.2.2.1.7.3.1", ".1.3.6.1.4.1.18334.1.1.1.5.7.2.2.1.7.4.1",
            ".1.3.6.1.4.1.18334.1.1.1.5.7.2.2.1.5.2.2", ".1.3.6.1.4.1.18334.1.1.1.5.7.2.2.1.5.3.2", ".1.3.6.1.4.1.18334.1.1.1.5.7.2.2.1.5.4.2",
            ".1.3.6.1.4.1.18334.1.1.1.5.7.2.2.1.6.1.2", ".1.3.6.1.4.1.18334.1.1.1.5.7.2.2.1.7.1.2", ".1.3.6.1.4.1.18334.1.1.1.5.7.2.2.1.7.2.2",
            ".1.3.6.1.4.1.18334.1.1.1.5.7.2.2.1.7.3.2", ".1.3.6.1.4.1.18334.1.1.1.5.7.2.2.1.7.4.2", ".1.3.6.1.4.1.18334.1.1.1.5.7.2.3.1.5.1"
        };

        /// <summary>
        /// The settings and the value a new device has; an int is an INTEGER, a string an OCTET STRING.
        /// </summary>
        private static readonly Dictionary<string, object> Defaults = new Dictionary<string, object>
        {
            { ".1.3.6.1.4.1.253.8.74.6.2.1.9.6.101.136.1", "none" },     // external authentication: "secure" or "none"
            { ".1.3.6.1.4.1.253.8.74.6.2.1.7.6.157.120.300", 0 },        // the same on older devices: 1 or 0
            { ".1.3.6.1.4.1.253.8.74.6.2.1.9.6.157.113.300", "" },       // authentication server name
            { ".1.3.6.1.4.1.253.8.74.6.2.1.9.6.157.114.300", "" },       // authentication server address
            { ".1.3.6.1.4.1.253.8.74.6.2.1.9.6.157.118.300", "" },       // authentication server path
            { ".1.3.6.1.4.1.253.8.74.6.2.1.9.6.157.128.1", "" },         // prompt message
            { ".1.3.6.1.4.1.253.8.74.6.2.1.9.6.157.128.2", "" },         // prompt title
            { LocalLogon, 0 },                                            // local logon: 1 when on
            { ".1.3.6.1.4.1.253.8.74.6.2.1.9.6.101.137.13", "non-secure" } // features access: "secure" when locked
        };

        /// <summary>
        /// The job's slots: written, never read.
        /// </summary>
        private static readonly Dictionary<string, object> Jobs = new Dictionary<string, object>
        {
            { JobType, 0 }, { JobValue, "" }, { JobPassword, "" }
        };

        private static readonly List<string> Readable;

        static SnmpAgent()
        {
            foreach (string oid in Zero)
            {
                Values.Add(oid, d => Counter(0));
            }
            Readable = Values.Keys.Concat(Defaults.Keys).ToList();
            Readable.Sort(Compare);
        }

        public static void Start(Device device)
        {
            lock (device.Lock)
            {
                foreach (KeyValuePair<string, object> setting in Defaults)
                {
                    if (!device.Settings.ContainsKey(setting.Key))
                    {
                        device.Settings[setting.Key] = setting.Value.ToString();
                    }
                }
                if (!device.Settings.ContainsKey("AdminPassword"))
                {
                    device.Settings["AdminPassword"] = "12345678";
                }
            }
            UdpClient udp = new UdpClient(new IPEndPoint(IPAddress.Parse(device.Address), 161));
            new Thread(() => Serve(device, udp)) { IsBackground = true }.Start();
            new Thread(() => Copy(device)) { IsBackground = true }.Start();
        }

        private static void Serve(Device device, UdpClient udp)
        {
            while (true)
            {
                IPEndPoint from = null;
                Packet reply = null;
                try
                {
                    reply = Answer(device, Packet.Parse(udp.Receive(ref from)));
                }
                catch (Exception)
                {
                    // not an SNMP message: no answer
                }
                if (reply != null)
                {
                    byte[] bytes = reply.ToBytes();
                    udp.Send(bytes, bytes.Length, from);
                }
            }
        }

        private static Packet Answer(Device device, Packet request)
        {
            bool v1 = request.Version == 0;
            bool write = request.Community == "private";
            if (!write && request.Community != "public")
            {
                return null;
            }
            Packet reply = new Packet { Version = request.Version, Community = request.Community, Pdu = Ber.Response, RequestId = request.RequestId };
            lock (device.Lock)
            {
                if (request.Pdu == Ber.SetRequest)
                {
                    reply.Vbs = request.Vbs;
                    reply.ErrorStatus = Set(device, request.Vbs, write, v1, out reply.ErrorIndex);
                    return reply;
                }
                for (int i = 0; i < request.Vbs.Count; i++)
                {
                    string oid = request.Vbs[i].Key;
                    if (request.Pdu == Ber.GetNextRequest)
                    {
                        oid = Readable.FirstOrDefault(o => Compare(o, oid) > 0);
                    }
                    Tlv? value = oid == null ? null : Read(device, oid);
                    if (value == null && v1)
                    {
                        // noSuchName
                        reply.Vbs = request.Vbs;
                        reply.ErrorStatus = 2;
                        reply.ErrorIndex = i + 1;
                        return reply;
                    }
                    reply.Vbs.Add(new KeyValuePair<string, Tlv>(oid ?? request.Vbs[i].Key,
                        value ?? new Tlv(oid == null ? Ber.EndOfMibView : Ber.NoSuchObject, new byte[0])));
                }
            }
            return reply;
        }

        private static Tlv? Read(Device device, string oid)
        {
            Func<Device, Tlv> value;
            if (Values.TryGetValue(oid, out value))
            {
                return value(device);
            }
            if (!Defaults.ContainsKey(oid))
            {
                return null;
            }
            string setting = device.Settings[oid];
            return Defaults[oid] is int ? Integer(int.Parse(setting)) : new Tlv(Ber.OctetString, Encoding.UTF8.GetBytes(setting));
        }

        /// <summary>
        /// Keeps every value, or none: the error status (0 when all were kept) and the index of the
        /// binding it names.
        /// </summary>
        private static int Set(Device device, List<KeyValuePair<string, Tlv>> vbs, bool write, bool v1, out int index)
        {
            Dictionary<string, string> values = new Dictionary<string, string>();
            for (index = 1; index <= vbs.Count; index++)
            {
                KeyValuePair<string, Tlv> vb = vbs[index - 1];
                object type;
                if (!write || !(Defaults.TryGetValue(vb.Key, out type) || Jobs.TryGetValue(vb.Key, out type)))
                {
                    // noSuchName, noAccess
                    return v1 ? 2 : 6;
                }
                if (vb.Value.Tag != (type is int ? Ber.Integer : Ber.OctetString))
                {
                    // badValue, wrongType
                    return v1 ? 3 : 7;
                }
                values[vb.Key] = type is int ? Ber.ToInt(vb.Value.Data).ToString() : Encoding.UTF8.GetString(vb.Value.Data);
            }
            if (values.ContainsKey(JobValue))
            {
                index = vbs.FindIndex(vb => vb.Key == JobValue) + 1;
                string type, password;
                values.TryGetValue(JobType, out type);
                values.TryGetValue(JobPassword, out password);
                if (type != "2225" || password != device.Settings["AdminPassword"] || !Job(values[JobValue], values))
                {
                    // genErr
                    return 5;
                }
            }
            foreach (KeyValuePair<string, string> value in values.Where(v => Defaults.ContainsKey(v.Key)))
            {
                device.Settings[value.Key] = value.Value;
            }
            index = 0;
            return 0;
        }

        /// <summary>
        /// Adds to values the setting the job changes; false when it changes none.
        /// </summary>
        private static bool Job(string job, Dictionary<string, string> values)
        {
            Dictionary<string, string> fields = job.Split(':').Where(f => f.Contains("="))
                .ToDictionary(f => f.Substring(0, f.IndexOf('=')), f => f.Substring(f.IndexOf('=') + 1));
            string action, value, oid;
            if (fields.TryGetValue("SA", out action) && action == "LocalLogon" && fields.TryGetValue("VL", out value))
            {
                values[LocalLogon] = value == "true" ? "1" : "0";
                return true;
            }
            if (fields.TryGetValue("OI", out oid) && fields.TryGetValue("OV", out value) && Defaults.ContainsKey("." + oid) && Defaults["." + oid] is string)
            {
                values["." + oid] = value;
                return true;
            }
            return false;
        }

        private static void Copy(Device device)
        {
            string file = device.Folder + ".copy";
            while (true)
            {
                Thread.Sleep(200);
                int pages;
                try
                {
                    if (!File.Exists(file) || !int.TryParse(File.ReadAllText(file).Trim(), out pages))
                    {
                        continue;
                    }
                    File.Delete(file);
                }
                catch (IOException)
                {
                    continue;
                }
                device.Busy = true;
                for (int i = 0; i < pages; i++)
                {
                    Thread.Sleep(250);
                    lock (device.Lock)
                    {
                        device.CopyCount++;
                    }
                }
                device.Busy = false;
            }
        }

        private static Tlv Integer(int value)
        {
            return new Tlv(Ber.Integer, Ber.FromInt(value));
        }

        private static Tlv Counter(int value)
        {
            return new Tlv(Ber.Counter32, Ber.FromInt((uint)value));
        }

        private static int Compare(string a, string b)
        {
            long[] x = a.TrimStart('.').Split('.').Select(long.Parse).ToArray();
            long[] y = b.TrimStart('.').Split('.').Select(long.Parse).ToArray();
            for (int i = 0; i < x.Length && i < y.Length; i++)
            {
                if (x[i] != y[i])
                {
                    return x[i].CompareTo(y[i]);
                }
            }
            return x.Length.CompareTo(y.Length);
        }
    }
}
