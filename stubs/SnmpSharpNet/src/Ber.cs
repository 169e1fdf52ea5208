// Part of the SnmpSharpNet stand-in, also compiled into the device program (stubs/Devices):
// BER encoding and decoding of SNMP v1 and v2c messages (RFC 1157, RFC 3416). Internal only.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace SnmpSharpNet
{
    /// <summary>
    /// One BER element: its type tag and its content bytes.
    /// </summary>
    internal struct Tlv
    {
        public byte Tag;
        public byte[] Data;

        public Tlv(byte tag, byte[] data)
        {
            Tag = tag;
            Data = data;
        }

        public byte[] ToBytes()
        {
            return Ber.Encode(Tag, Data);
        }
    }

    internal static class Ber
    {
        public const byte Integer = 0x02, OctetString = 0x04, Null = 0x05, ObjectId = 0x06, Sequence = 0x30, Counter32 = 0x41;
        public const byte NoSuchObject = 0x80, EndOfMibView = 0x82;
        public const byte GetRequest = 0xA0, GetNextRequest = 0xA1, Response = 0xA2, SetRequest = 0xA3;

        /// <summary>Tag, definite length and the parts one after another.</summary>
        public static byte[] Encode(byte tag, params byte[][] parts)
        {
            int length = parts.Sum(p => p.Length);
            MemoryStream s = new MemoryStream();
            s.WriteByte(tag);
            if (length < 0x80)
            {
                s.WriteByte((byte)length);
            }
            else
            {
                byte[] size = FromInt(length).SkipWhile(b => b == 0).ToArray();
                s.WriteByte((byte)(0x80 | size.Length));
                s.Write(size, 0, size.Length);
            }
            foreach (byte[] p in parts)
            {
                s.Write(p, 0, p.Length);
            }
            return s.ToArray();
        }

        /// <summary>The elements that follow one another in data; throws when data is cut short.</summary>
        public static List<Tlv> Decode(byte[] data)
        {
            List<Tlv> list = new List<Tlv>();
            int i = 0;
            while (i < data.Length)
            {
                // Each tag is read as one byte, so the high-tag-number form of BER is not parsed;
                // every SNMP tag used here fits in one byte.
                byte tag = data[i++];
                int length = data[i++];
                if ((length & 0x80) != 0)
                {
                    // An indefinite length (0x80 with no length bytes) comes out as length 0 here,
                    // whereas BER then reads the content up to an end-of-contents marker.
                    int n = length & 0x7F;
                    for (length = 0; n > 0; n--)
                    {
                        length = (length << 8) | data[i++];
                    }
                }
                byte[] content = new byte[length];
                Array.Copy(data, i, content, 0, length);
                list.Add(new Tlv(tag, content));
                i += length;
            }
            return list;
        }

        /// <summary>Two's complement, big-endian, in as few bytes as keep the sign.</summary>
        public static byte[] FromInt(long value)
        {
            byte[] b = new byte[8];
            for (int i = 0; i < 8; i++)
            {
                b[7 - i] = (byte)(value >> (8 * i));
            }
            int start = 0;
            while (start < 7 && ((b[start] == 0 && (b[start + 1] & 0x80) == 0) || (b[start] == 0xFF && (b[start + 1] & 0x80) != 0)))
            {
                start++;
            }
            return b.Skip(start).ToArray();
        }

        public static long ToInt(byte[] data)
        {
            long value = data.Length > 0 && (data[0] & 0x80) != 0 ? -1 : 0;
            foreach (byte b in data)
            {
                value = (value << 8) | b;
            }
            return value;
        }

        /// <summary>".1.3.6.1..." (leading dot optional) to the BER content of an OBJECT IDENTIFIER.</summary>
        public static byte[] FromOid(string oid)
        {
            long[] arcs = oid.TrimStart('.').Split('.').Select(long.Parse).ToArray();
            MemoryStream s = new MemoryStream();
            for (int i = 1; i < arcs.Length; i++)
            {
                long arc = i == 1 ? arcs[0] * 40 + arcs[1] : arcs[i];
                int shift = 0;
                while ((arc >> (shift + 7)) > 0)
                {
                    shift += 7;
                }
                for (; shift > 0; shift -= 7)
                {
                    s.WriteByte((byte)(0x80 | ((arc >> shift) & 0x7F)));
                }
                s.WriteByte((byte)(arc & 0x7F));
            }
            return s.ToArray();
        }

        /// <summary>The BER content of an OBJECT IDENTIFIER as ".1.3.6.1...".</summary>
        public static string ToOid(byte[] data)
        {
            StringBuilder sb = new StringBuilder();
            long arc = 0;
            foreach (byte b in data)
            {
                arc = (arc << 7) | (long)(b & 0x7F);
                if ((b & 0x80) == 0)
                {
                    if (sb.Length == 0)
                    {
                        long first = Math.Min(arc / 40, 2);
                        sb.Append('.').Append(first).Append('.').Append(arc - 40 * first);
                    }
                    else
                    {
                        sb.Append('.').Append(arc);
                    }
                    arc = 0;
                }
            }
            return sb.ToString();
        }
    }

    /// <summary>
    /// One SNMP v1/v2c message: version (0 = v1, 1 = v2c), community, and one PDU with its
    /// variable bindings (OID ".1.3..." and value).
    /// </summary>
    internal class Packet
    {
        public int Version;
        public string Community;
        public byte Pdu;
        public int RequestId;
        public int ErrorStatus;
        public int ErrorIndex;
        public List<KeyValuePair<string, Tlv>> Vbs = new List<KeyValuePair<string, Tlv>>();

        public byte[] ToBytes()
        {
            byte[][] vbs = Vbs.Select(v => Ber.Encode(Ber.Sequence, Ber.Encode(Ber.ObjectId, Ber.FromOid(v.Key)), v.Value.ToBytes())).ToArray();
            return Ber.Encode(Ber.Sequence,
                Ber.Encode(Ber.Integer, Ber.FromInt(Version)),
                Ber.Encode(Ber.OctetString, Encoding.UTF8.GetBytes(Community)),
                Ber.Encode(Pdu,
                    Ber.Encode(Ber.Integer, Ber.FromInt(RequestId)),
                    Ber.Encode(Ber.Integer, Ber.FromInt(ErrorStatus)),
                    Ber.Encode(Ber.Integer, Ber.FromInt(ErrorIndex)),
                    Ber.Encode(Ber.Sequence, vbs)));
        }

        /// <summary>Throws when the bytes are not an SNMP message.</summary>
        public static Packet Parse(byte[] bytes)
        {
            List<Tlv> message = Ber.Decode(Ber.Decode(bytes)[0].Data);
            // Only the request and response PDU layout is read here: request id, error status,
            // error index, then the bindings. A v1 Trap-PDU has other fields and is not read as
            // one.
            List<Tlv> pdu = Ber.Decode(message[2].Data);
            Packet packet = new Packet
            {
                Version = (int)Ber.ToInt(message[0].Data),
                Community = Encoding.UTF8.GetString(message[1].Data),
                Pdu = message[2].Tag,
                RequestId = (int)Ber.ToInt(pdu[0].Data),
                ErrorStatus = (int)Ber.ToInt(pdu[1].Data),
                ErrorIndex = (int)Ber.ToInt(pdu[2].Data)
            };
            foreach (Tlv vb in Ber.Decode(pdu[3].Data))
            {
                List<Tlv> pair = Ber.Decode(vb.Data);
                packet.Vbs.Add(new KeyValuePair<string, Tlv>(Ber.ToOid(pair[0].Data), pair[1]));
            }
            return packet;
        }
    }
}
