// Stand-in for Microsoft SQL Server: the TDS half. One client connection speaking TDS 7.4 as
// Mono's System.Data.SqlClient does: PRELOGIN (no encryption), LOGIN7 (SQL logins only),
// SQL batches and RPC sp_executesql calls, answered with COLMETADATA/ROW/DONE and ERROR tokens.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net.Sockets;
using System.Text;

namespace SqlServer
{
    class TdsSession
    {
        // Latin1_General_CI_AS, the collation sent for every text column
        static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };
        static readonly DateTime Epoch1900 = new DateTime(1900, 1, 1);

        readonly TcpClient client;
        readonly string connectionString;
        readonly int spid;
        NetworkStream stream;
        SqlRunner runner;
        int packetSize = 4096;

        public TdsSession(TcpClient client, string connectionString, int spid)
        {
            this.client = client;
            this.connectionString = connectionString;
            this.spid = spid;
        }

        public void Run()
        {
            try
            {
                stream = client.GetStream();
                byte type, status;
                byte[] payload;
                while (ReadMessage(out type, out status, out payload))
                {
                    BinaryWriter w = new BinaryWriter(new MemoryStream());
                    // Unlike SQL Server, which clears the session's state (temporary tables, SET
                    // options, open transactions) when a message carries the reset-connection
                    // flag, this stub only acknowledges the reset and keeps the runner and
                    // everything it holds.
                    if ((status & 0x18) != 0)
                        EnvChange(w, 18, new byte[0], new byte[0]);   // connection reset acknowledged
                    bool open = true;
                    switch (type)
                    {
                        case 0x12: PreLogin(w); break;
                        case 0x10: open = Login(w, payload); break;
                        case 0x01: Results(w, runner.Run(Encoding.Unicode.GetString(payload, BitConverter.ToInt32(payload, 0), payload.Length - BitConverter.ToInt32(payload, 0)), new Dictionary<string, object>()), false); break;
                        case 0x03: Rpc(w, payload); break;
                        case 0x06: Done(w, 0xFD, 0x20, 0, 0); break;   // attention: everything was already sent
                        default:
                            // Message types that SQL Server handles, such as bulk load and
                            // transaction manager requests, are all answered here with error
                            // 50000.
                            Error(w, 50000, "TDS message type " + type + " is not supported here.", 16);
                            Done(w, 0xFD, 0x02, 0, 0);
                            break;
                    }
                    Send(w);
                    if (!open)
                        break;
                }
            }
            catch (Exception e)
            {
                Program.Log("connection " + spid + ": " + e.Message);
            }
            finally
            {
                if (runner != null)
                    runner.Dispose();
                client.Close();
            }
        }

        bool ReadMessage(out byte type, out byte status, out byte[] payload)
        {
            MemoryStream message = new MemoryStream();
            byte[] header = new byte[8];
            type = status = 0;
            payload = null;
            do
            {
                if (!ReadFully(header))
                    return false;
                type = header[0];
                status |= header[1];
                byte[] body = new byte[((header[2] << 8) | header[3]) - 8];
                if (!ReadFully(body))
                    return false;
                message.Write(body, 0, body.Length);
            } while ((header[1] & 0x01) == 0);
            payload = message.ToArray();
            return true;
        }

        bool ReadFully(byte[] buffer)
        {
            for (int read = 0, n; read < buffer.Length; read += n)
            {
                if ((n = stream.Read(buffer, read, buffer.Length - read)) == 0)
                    return false;
            }
            return true;
        }

        /// <summary>Sends the tokens as tabular-result packets no larger than the agreed packet size.</summary>
        void Send(BinaryWriter w)
        {
            byte[] data = ((MemoryStream)w.BaseStream).ToArray();
            int offset = 0;
            byte id = 1;
            do
            {
                int length = Math.Min(packetSize - 8, data.Length - offset);
                byte[] packet = new byte[length + 8];
                packet[0] = 0x04;
                packet[1] = (byte)(offset + length == data.Length ? 1 : 0);
                packet[2] = (byte)((length + 8) >> 8);
                packet[3] = (byte)(length + 8);
                packet[4] = (byte)(spid >> 8);
                packet[5] = (byte)spid;
                packet[6] = id++;
                Buffer.BlockCopy(data, offset, packet, 8, length);
                stream.Write(packet, 0, packet.Length);
                offset += length;
            } while (offset < data.Length);
        }

        void PreLogin(BinaryWriter w)
        {
            // VERSION 11.0.2100, ENCRYPTION not supported, INSTOPT, THREADID, MARS off
            byte[][] options = { new byte[] { 11, 0, 0x08, 0x34, 0, 0 }, new byte[] { 2 }, new byte[] { 0 }, new byte[0], new byte[] { 0 } };
            int offset = options.Length * 5 + 1;
            for (int i = 0; i < options.Length; i++)
            {
                w.Write((byte)i);
                w.Write(new byte[] { (byte)(offset >> 8), (byte)offset, 0, (byte)options[i].Length });
                offset += options[i].Length;
            }
            w.Write((byte)0xFF);
            foreach (byte[] option in options)
                w.Write(option);
        }

        bool Login(BinaryWriter w, byte[] p)
        {
            // Unlike SQL Server, which checks the password and answers a wrong one with error
            // 18456, this stub never reads the password field, so any user name logs in.
            string user = LoginString(p, 40), database = LoginString(p, 68);
            // Any SSPI data means Windows authentication, which SQL Server in mixed mode accepts
            // but this stub always refuses.
            if (BitConverter.ToUInt16(p, 80) > 0)
            {
                Error(w, 18452, "Login failed. The login is from an untrusted domain; use a SQL Server login (User ID and Password).", 14);
                Done(w, 0xFD, 0x02, 0, 0);
                return false;
            }
            // SQL Server falls back to the login's default database when the client names none;
            // this stub always falls back to PrintRelease.
            if (database.Length == 0)
                database = "PrintRelease";
            runner = new SqlRunner(connectionString);
            EnvChange(w, 1, database, "master");
            EnvChange(w, 7, Collation, new byte[0]);
            byte[] prog = Encoding.Unicode.GetBytes("Microsoft SQL Server");
            w.Write((byte)0xAD);
            w.Write((ushort)(10 + prog.Length));
            w.Write((byte)1);
            w.Write(new byte[] { 0x74, 0, 0, 4 });   // TDS 7.4
            w.Write((byte)(prog.Length / 2));
            w.Write(prog);
            // The version in the login acknowledgement is fixed at 11.0.2100 here, whereas SQL
            // Server reports its own build.
            w.Write(new byte[] { 11, 0, 0x08, 0x34 });
            int size = BitConverter.ToInt32(p, 8);
            packetSize = size >= 512 && size <= 32767 ? size : 4096;
            EnvChange(w, 4, packetSize.ToString(CultureInfo.InvariantCulture), "4096");
            Done(w, 0xFD, 0, 0, 0);
            Program.Log("connection " + spid + ": login " + user + ", database " + database);
            return true;
        }

        static string LoginString(byte[] p, int at)
        {
            return Encoding.Unicode.GetString(p, BitConverter.ToUInt16(p, at), BitConverter.ToUInt16(p, at + 2) * 2);
        }

        /// <summary>An RPC request: only sp_executesql (statement, declarations, then the values).</summary>
        void Rpc(BinaryWriter w, byte[] p)
        {
            Reader r = new Reader(p, BitConverter.ToInt32(p, 0));
            List<Result> results = new List<Result>();
            try
            {
                ushort nameLength = r.U16();
                // For a call by procedure ID, only ID 10 (sp_executesql) is recognized here; SQL
                // Server also accepts the other well-known IDs, such as sp_prepare and sp_execute,
                // as well as any named procedure.
                string proc = nameLength == 0xFFFF ? (r.U16() == 10 ? "sp_executesql" : "#") : r.Str(nameLength);
                if (!proc.Equals("sp_executesql", StringComparison.OrdinalIgnoreCase))
                    throw new NotSupportedException("Could not find stored procedure '" + proc + "'.");
                r.U16();
                string statement = null, declarations = "";
                Dictionary<string, object> parameters = new Dictionary<string, object>();
                for (int i = 0; r.Pos < p.Length; i++)
                {
                    string name = r.Str(r.U8());
                    bool byDefault = (r.U8() & 0x02) != 0;
                    object value = r.Value();
                    if (i == 0)
                        statement = (string)value;
                    else if (i == 1)
                        declarations = (string)value;
                    else if (byDefault)
                        throw new NotSupportedException("The parameterized query '(" + declarations + ")' expects the parameter '" + name + "', which was not supplied.");
                    else
                        parameters[name.ToLowerInvariant()] = value;
                }
                results = runner.Run(statement, parameters);
            }
            catch (NotSupportedException e)
            {
                // Every NotSupportedException is reported as error 8178, including an unknown
                // procedure, for which SQL Server gives error 2812.
                results.Add(new Result { Error = e.Message, ErrorNumber = 8178 });
            }
            Results(w, results, true);
        }

        void Results(BinaryWriter w, List<Result> results, bool rpc)
        {
            bool failed = false;
            for (int i = 0; i < results.Count && !failed; i++)
            {
                Result r = results[i];
                if (r.Error != null)
                {
                    Error(w, r.ErrorNumber, r.Error, 16);
                    failed = true;
                    if (!rpc)
                        Done(w, 0xFD, 0x02, 0, 0);
                    break;
                }
                if (r.Columns != null)
                {
                    ColMetadata(w, r.Columns);
                    foreach (object[] row in r.Rows)
                        Row(w, r.Columns, row);
                }
                bool more = rpc || i < results.Count - 1;
                Done(w, rpc ? (byte)0xFF : (byte)0xFD, (ushort)((more ? 0x01 : 0) | (r.HasCount ? 0x10 : 0)), r.CurCmd, r.Count);
            }
            if (rpc)
            {
                w.Write((byte)0x79);
                w.Write(failed ? 1 : 0);
                Done(w, 0xFE, (ushort)(failed ? 0x02 : 0), 0, 0);
            }
            else if (results.Count == 0)
                Done(w, 0xFD, 0, 0, 0);
        }

        static void ColMetadata(BinaryWriter w, List<Column> columns)
        {
            w.Write((byte)0x81);
            w.Write((ushort)columns.Count);
            foreach (Column c in columns)
            {
                // Every column is sent as nullable with user type 0, whereas SQL Server reports
                // each column's actual nullability and type.
                w.Write(0u);              // user type
                w.Write((ushort)0x0001);  // nullable
                switch (c.Type)
                {
                    case ColType.Int: w.Write(new byte[] { 0x26, 4 }); break;
                    case ColType.BigInt: w.Write(new byte[] { 0x26, 8 }); break;
                    case ColType.Bit: w.Write(new byte[] { 0x68, 1 }); break;
                    case ColType.Float: w.Write(new byte[] { 0x6D, 8 }); break;
                    case ColType.DateTime: w.Write(new byte[] { 0x6F, 8 }); break;
                    // Numeric columns are always declared with precision 38 and scale 0, and Row
                    // truncates their values to match; SQL Server sends each column's declared
                    // precision and scale.
                    case ColType.Numeric: w.Write(new byte[] { 0x6C, 17, 38, 0 }); break;
                    case ColType.NVarChar:
                        w.Write((byte)0xE7);
                        w.Write((ushort)(c.Long ? 0xFFFF : 8000));
                        w.Write(Collation);
                        break;
                    default:
                        w.Write((byte)0xA5);
                        w.Write((ushort)(c.Long ? 0xFFFF : 8000));
                        break;
                }
                string name = c.Name.Length > 128 ? c.Name.Substring(0, 128) : c.Name;
                w.Write((byte)name.Length);
                w.Write(Encoding.Unicode.GetBytes(name));
            }
        }

        static void Row(BinaryWriter w, List<Column> columns, object[] row)
        {
            w.Write((byte)0xD1);
            for (int i = 0; i < columns.Count; i++)
            {
                Column c = columns[i];
                object v = row[i];
                if (c.Type == ColType.NVarChar || c.Type == ColType.VarBinary)
                {
                    byte[] data = v == null ? null : v is string ? Encoding.Unicode.GetBytes((string)v) : (byte[])v;
                    if (!c.Long)
                        w.Write((ushort)(data == null ? 0xFFFF : data.Length));
                    else
                        w.Write(data == null ? ulong.MaxValue : (ulong)data.Length);
                    if (c.Long && data != null && data.Length > 0)
                        w.Write(data.Length);
                    if (data != null)
                        w.Write(data);
                    if (c.Long && data != null)
                        w.Write(0);
                    continue;
                }
                if (v == null)
                {
                    w.Write((byte)0);
                    continue;
                }
                switch (c.Type)
                {
                    case ColType.Int: w.Write((byte)4); w.Write((int)v); break;
                    case ColType.BigInt: w.Write((byte)8); w.Write((long)v); break;
                    case ColType.Bit: w.Write((byte)1); w.Write((byte)((bool)v ? 1 : 0)); break;
                    case ColType.Float: w.Write((byte)8); w.Write((double)v); break;
                    case ColType.DateTime:
                        DateTime d = (DateTime)v;
                        int days = (int)(d.Date - Epoch1900).TotalDays;
                        long ticks = (long)Math.Round(d.TimeOfDay.Ticks * 3 / 100000.0);   // 1/300 s
                        if (ticks >= 25920000)
                        {
                            days++;
                            ticks = 0;
                        }
                        w.Write((byte)8);
                        w.Write(days);
                        w.Write((uint)ticks);
                        break;
                    default:
                        int[] bits = decimal.GetBits(decimal.Truncate((decimal)v));
                        w.Write((byte)17);
                        w.Write((byte)(bits[3] < 0 ? 0 : 1));
                        w.Write(bits[0]);
                        w.Write(bits[1]);
                        w.Write(bits[2]);
                        w.Write(0);
                        break;
                }
            }
        }

        static void Done(BinaryWriter w, byte token, ushort status, ushort curCmd, long count)
        {
            w.Write(token);
            w.Write(status);
            w.Write(curCmd);
            w.Write(count);
        }

        static void Error(BinaryWriter w, int number, string message, byte severity)
        {
            byte[] text = Encoding.Unicode.GetBytes(message.Length > 4000 ? message.Substring(0, 4000) : message);
            // The server name is always SqlServer here, and the line number below is always 1,
            // where SQL Server sends its instance name and the failing line.
            byte[] server = Encoding.Unicode.GetBytes("SqlServer");
            w.Write((byte)0xAA);
            w.Write((ushort)(14 + text.Length + server.Length));
            w.Write(number);
            w.Write((byte)1);   // state
            w.Write(severity);
            w.Write((ushort)(text.Length / 2));
            w.Write(text);
            w.Write((byte)(server.Length / 2));
            w.Write(server);
            w.Write((byte)0);   // procedure name
            w.Write(1);         // line
        }

        static void EnvChange(BinaryWriter w, byte type, string newValue, string oldValue)
        {
            byte[] a = Encoding.Unicode.GetBytes(newValue), b = Encoding.Unicode.GetBytes(oldValue);
            w.Write((byte)0xE3);
            w.Write((ushort)(3 + a.Length + b.Length));
            w.Write(type);
            w.Write((byte)(a.Length / 2));
            w.Write(a);
            w.Write((byte)(b.Length / 2));
            w.Write(b);
        }

        static void EnvChange(BinaryWriter w, byte type, byte[] newValue, byte[] oldValue)
        {
            w.Write((byte)0xE3);
            w.Write((ushort)(3 + newValue.Length + oldValue.Length));
            w.Write(type);
            w.Write((byte)newValue.Length);
            w.Write(newValue);
            w.Write((byte)oldValue.Length);
            w.Write(oldValue);
        }

        /// <summary>Reads RPC parameter values; what SQLite stores: long, double, string, byte[] or null.</summary>
        class Reader
        {
            readonly byte[] b;
            public int Pos;

            public Reader(byte[] b, int pos)
            {
                this.b = b;
                Pos = pos;
            }

            public byte U8() { return b[Pos++]; }
            public ushort U16() { Pos += 2; return BitConverter.ToUInt16(b, Pos - 2); }
            public int I32() { Pos += 4; return BitConverter.ToInt32(b, Pos - 4); }

            public byte[] Bytes(int n)
            {
                byte[] v = new byte[n];
                Buffer.BlockCopy(b, Pos, v, 0, n);
                Pos += n;
                return v;
            }

            public string Str(int chars)
            {
                Pos += chars * 2;
                return Encoding.Unicode.GetString(b, Pos - chars * 2, chars * 2);
            }

            public object Value()
            {
                byte t = U8();
                int len, scale = 0;
                switch (t)
                {
                    case 0x1F: return null;
                    case 0x30: case 0x32: len = 1; break;
                    case 0x34: len = 2; break;
                    case 0x38: case 0x3A: case 0x3B: case 0x7A: len = 4; break;
                    case 0x3C: case 0x3D: case 0x3E: case 0x7F: len = 8; break;
                    case 0x24: case 0x26: case 0x68: case 0x6D: case 0x6E: case 0x6F: U8(); len = U8(); break;
                    case 0x37: case 0x3F: case 0x6A: case 0x6C: U8(); U8(); scale = U8(); len = U8(); break;
                    case 0x28: len = U8(); break;
                    case 0x2A: scale = U8(); len = U8(); break;
                    case 0xA5: case 0xAD: case 0xA7: case 0xAF: case 0xE7: case 0xEF:
                        {
                            ushort max = U16();
                            if (t != 0xA5 && t != 0xAD)
                                Pos += 5;
                            byte[] data;
                            if (max == 0xFFFF)
                            {
                                Pos += 8;
                                if (BitConverter.ToUInt64(b, Pos - 8) == ulong.MaxValue)
                                    return null;
                                MemoryStream ms = new MemoryStream();
                                for (int chunk; (chunk = I32()) > 0; Pos += chunk)
                                    ms.Write(b, Pos, chunk);
                                data = ms.ToArray();
                            }
                            else
                            {
                                int n = U16();
                                if (n == 0xFFFF)
                                    return null;
                                data = Bytes(n);
                            }
                            return Text(t, data);
                        }
                    case 0x22: case 0x23: case 0x63:
                        {
                            I32();
                            if (t != 0x22)
                                Pos += 5;
                            int n = I32();
                            return n < 0 ? null : Text(t, Bytes(n));
                        }
                    default:
                        throw new NotSupportedException("Parameter type 0x" + t.ToString("X2") + " is not supported here.");
                }
                if (len == 0)
                    return null;
                byte[] v = Bytes(len);
                switch (t)
                {
                    case 0x32: case 0x68: return v[0] != 0 ? 1L : 0L;
                    case 0x3B: case 0x3E: case 0x6D: return len == 4 ? BitConverter.ToSingle(v, 0) : BitConverter.ToDouble(v, 0);
                    case 0x3C: case 0x7A: case 0x6E:
                        return (len == 4 ? BitConverter.ToInt32(v, 0) : ((long)BitConverter.ToInt32(v, 0) << 32) | BitConverter.ToUInt32(v, 4)) / 10000.0;
                    case 0x3A: case 0x3D: case 0x6F:
                        DateTime d = len == 4
                            ? Epoch1900.AddDays(BitConverter.ToUInt16(v, 0)).AddMinutes(BitConverter.ToUInt16(v, 2))
                            : Epoch1900.AddDays(BitConverter.ToInt32(v, 0)).AddMilliseconds(Math.Round(BitConverter.ToUInt32(v, 4) / 0.3));
                        return Stamp(d);
                    case 0x28: return Stamp(Day(v, 0));
                    case 0x2A:
                        long units = 0;
                        for (int i = len - 4; i >= 0; i--)
                            units = (units << 8) | v[i];
                        return Stamp(Day(v, len - 3).AddTicks(units * (long)Math.Pow(10, 7 - scale)));
                    case 0x24: return new Guid(v).ToString();
                    case 0x37: case 0x3F: case 0x6A: case 0x6C:
                        decimal m = new decimal(BitConverter.ToInt32(v, 1), len > 5 ? BitConverter.ToInt32(v, 5) : 0,
                            len > 9 ? BitConverter.ToInt32(v, 9) : 0, v[0] == 0, (byte)scale);
                        return scale == 0 ? (object)(long)m : (double)m;
                    default:
                        return len == 1 ? v[0] : len == 2 ? BitConverter.ToInt16(v, 0) : len == 4 ? BitConverter.ToInt32(v, 0) : BitConverter.ToInt64(v, 0);
                }
            }

            static DateTime Day(byte[] v, int at)
            {
                return new DateTime(1, 1, 1).AddDays(v[at] | (v[at + 1] << 8) | (v[at + 2] << 16));
            }

            static string Stamp(DateTime d)
            {
                return d.ToString(SqlRunner.DateFormat, CultureInfo.InvariantCulture);
            }

            static object Text(byte t, byte[] data)
            {
                if (t == 0xA5 || t == 0xAD || t == 0x22)
                    return data;
                return t == 0xE7 || t == 0xEF || t == 0x63 ? Encoding.Unicode.GetString(data) : Encoding.GetEncoding(1252).GetString(data);
            }
        }
    }
}
