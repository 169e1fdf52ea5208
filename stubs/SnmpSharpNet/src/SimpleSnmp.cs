// Stand-in for SnmpSharpNet, the SNMP library the Obrefen and DradeVio apps' SNMPUtility and the console's Devices page
// use, which no package registry here serves. Only the members they call: SimpleSnmp Get and Set
// over SNMP v1 and v2c on UDP port 161, and the value types they pass and read.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace SnmpSharpNet
{
    /// <summary>
    /// The value is the version number on the wire. SimpleSnmp speaks v1 and v2c only.
    /// </summary>
    public enum SnmpVersion
    {
        Ver1 = 0,
        Ver2 = 1,
        Ver3 = 3
    }

    public abstract class AsnType
    {
        internal abstract Tlv ToTlv();

        internal static AsnType FromTlv(Tlv tlv)
        {
            switch (tlv.Tag)
            {
                case Ber.Integer:
                    return new Integer32((int)Ber.ToInt(tlv.Data));
                case Ber.OctetString:
                    return new OctetString(tlv.Data);
                case Ber.Counter32:
                    return new Counter32((uint)Ber.ToInt(tlv.Data));
                default:
                    // NULL, and v2c's noSuchObject, noSuchInstance and endOfMibView
                    return new Null();
            }
        }
    }

    public class Integer32 : AsnType
    {
        private readonly int value;

        public Integer32(int value)
        {
            this.value = value;
        }

        internal override Tlv ToTlv()
        {
            return new Tlv(Ber.Integer, Ber.FromInt(value));
        }

        public override string ToString()
        {
            return value.ToString(CultureInfo.InvariantCulture);
        }
    }

    internal class Counter32 : AsnType
    {
        private readonly uint value;

        public Counter32(uint value)
        {
            this.value = value;
        }

        internal override Tlv ToTlv()
        {
            return new Tlv(Ber.Counter32, Ber.FromInt(value));
        }

        public override string ToString()
        {
            return value.ToString(CultureInfo.InvariantCulture);
        }
    }

    /// <summary>
    /// Text as UTF-8. ToString gives the text, or, when the bytes are not printable text (a MAC
    /// address), the bytes in hex separated by spaces ("00 00 7F 00 00 0B").
    /// </summary>
    public class OctetString : AsnType
    {
        private readonly byte[] value;

        public OctetString(string value)
        {
            this.value = Encoding.UTF8.GetBytes(value);
        }

        internal OctetString(byte[] value)
        {
            this.value = value;
        }

        internal override Tlv ToTlv()
        {
            return new Tlv(Ber.OctetString, value);
        }

        public override string ToString()
        {
            try
            {
                string text = new UTF8Encoding(false, true).GetString(value);
                if (!text.Any(c => c < ' ' || c == '\x7F'))
                {
                    return text;
                }
            }
            catch (ArgumentException)
            {
            }
            return string.Join(" ", value.Select(b => b.ToString("X2")));
        }
    }

    internal class Null : AsnType
    {
        internal override Tlv ToTlv()
        {
            return new Tlv(Ber.Null, new byte[0]);
        }

        public override string ToString()
        {
            return "Null";
        }
    }

    /// <summary>
    /// An object identifier; two are equal when they name the same object.
    /// </summary>
    public class Oid
    {
        private readonly string value;

        public Oid(string value)
        {
            this.value = "." + value.Trim().TrimStart('.');
        }

        public override bool Equals(object obj)
        {
            Oid other = obj as Oid;
            return other != null && other.value == value;
        }

        public override int GetHashCode()
        {
            return value.GetHashCode();
        }

        public static bool operator ==(Oid a, Oid b)
        {
            return ReferenceEquals(a, null) ? ReferenceEquals(b, null) : a.Equals(b);
        }

        public static bool operator !=(Oid a, Oid b)
        {
            return !(a == b);
        }

        public override string ToString()
        {
            return value;
        }
    }

    /// <summary>
    /// A variable binding: an object identifier and its value.
    /// </summary>
    public class Vb
    {
        internal readonly Oid Oid;
        internal readonly AsnType Value;

        public Vb(Oid oid, AsnType value)
        {
            Oid = oid;
            Value = value;
        }
    }

    /// <summary>
    /// SNMP v1/v2c requests to one agent (UDP port 161) with one community. A request waits 2 s
    /// for its answer and is sent twice in all.
    /// </summary>
    public class SimpleSnmp
    {
        private const int Port = 161;
        private const int Timeout = 2000;
        private const int Retries = 1;

        private static int lastRequestId = new Random().Next(1, 1 << 24);

        private readonly IPAddress peer;
        private readonly string community;

        public SimpleSnmp(string peerName, string community)
        {
            this.community = community;
            IPAddress address;
            if (IPAddress.TryParse(peerName, out address))
            {
                peer = address;
            }
            else
            {
                try
                {
                    peer = Dns.GetHostAddresses(peerName).FirstOrDefault(a => a.AddressFamily == AddressFamily.InterNetwork);
                }
                catch (SocketException)
                {
                }
            }
        }

        /// <summary>True when the agent's address is known.</summary>
        public bool Valid
        {
            get { return peer != null && community != null; }
        }

        /// <summary>The values of the objects, or null when there is no answer or the agent answers with an error.</summary>
        public Dictionary<Oid, AsnType> Get(SnmpVersion version, string[] oidList)
        {
            return Request(version, Ber.GetRequest, oidList.Select(o => new Vb(new Oid(o), new Null())));
        }

        /// <summary>The values the agent set, or null when there is no answer or the agent refuses.</summary>
        public Dictionary<Oid, AsnType> Set(SnmpVersion version, Vb[] vbs)
        {
            return Request(version, Ber.SetRequest, vbs);
        }

        private Dictionary<Oid, AsnType> Request(SnmpVersion version, byte pdu, IEnumerable<Vb> vbs)
        {
            if (!Valid || (version != SnmpVersion.Ver1 && version != SnmpVersion.Ver2))
            {
                return null;
            }
            Packet request = new Packet { Version = (int)version, Community = community, Pdu = pdu, RequestId = Interlocked.Increment(ref lastRequestId) };
            foreach (Vb vb in vbs)
            {
                request.Vbs.Add(new KeyValuePair<string, Tlv>(vb.Oid.ToString(), vb.Value.ToTlv()));
            }
            byte[] bytes = request.ToBytes();
            using (UdpClient udp = new UdpClient(peer.AddressFamily))
            {
                udp.Client.ReceiveTimeout = Timeout;
                for (int i = 0; i <= Retries; i++)
                {
                    udp.Send(bytes, bytes.Length, new IPEndPoint(peer, Port));
                    Packet reply = Receive(udp, request.RequestId);
                    if (reply != null)
                    {
                        if (reply.ErrorStatus != 0)
                        {
                            return null;
                        }
                        Dictionary<Oid, AsnType> result = new Dictionary<Oid, AsnType>();
                        foreach (KeyValuePair<string, Tlv> vb in reply.Vbs)
                        {
                            result[new Oid(vb.Key)] = AsnType.FromTlv(vb.Value);
                        }
                        return result;
                    }
                }
            }
            return null;
        }

        /// <summary>The answer to the request, or null when none comes before the timeout.</summary>
        private static Packet Receive(UdpClient udp, int requestId)
        {
            while (true)
            {
                IPEndPoint from = null;
                byte[] data;
                try
                {
                    data = udp.Receive(ref from);
                }
                catch (SocketException)
                {
                    return null;
                }
                try
                {
                    Packet reply = Packet.Parse(data);
                    if (reply.Pdu == Ber.Response && reply.RequestId == requestId)
                    {
                        return reply;
                    }
                }
                catch (Exception)
                {
                    // not an SNMP message: keep waiting
                }
            }
        }
    }
}
