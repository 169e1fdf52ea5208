// The network card reader beside a simulated device (stand-in for the reader's own firmware), on
// <address>:6320 (TCP), as the console's CheckCardReaderOK reaches it through the GemTag library stand-in
// (stubs/GemTag, whose top comment gives the wire format: frames of code, 2-byte big-endian
// length, data). The reader has firmware 1.5.6 and the device's MAC with the locally administered
// bit set (02:00:7F:...); it answers 0x65 (firmware details) and 0xC1 (its configuration block,
// the 266-byte layout of firmware 1.5.5 on: its address, MAC, mask 255.0.0.0, the server
// 127.0.0.1 it sends card numbers to, ports 6320); any other command gets result 1 and no data.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Devices
{
    public static class CardReaderFace
    {
        private static readonly byte[] Firmware = { 1, 5, 6, 0, 0, 0 };

        public static void Start(Device device)
        {
            byte[] mac = device.MacAddress.Split(':').Select(h => Convert.ToByte(h, 16)).ToArray();
            mac[0] = 0x02;
            TcpListener listener = new TcpListener(IPAddress.Parse(device.Address), 6320);
            listener.Start();
            new Thread(() =>
            {
                while (true)
                {
                    TcpClient client = listener.AcceptTcpClient();
                    new Thread(() => Serve(client, Config(device, mac))) { IsBackground = true }.Start();
                }
            }) { IsBackground = true }.Start();
        }

        private static byte[] Config(Device device, byte[] mac)
        {
            byte[] config = new byte[266];
            IPAddress.Parse(device.Address).GetAddressBytes().CopyTo(config, 0);
            mac.CopyTo(config, 4);
            config[10] = 255;
            new byte[] { 127, 0, 0, 1 }.CopyTo(config, 24);
            for (int i = 28; i <= 32; i += 2)
            {
                config[i] = 6320 >> 8;
                config[i + 1] = 6320 & 0xFF;
            }
            config[19] = 0x40;  // beep on
            config[47] = 0x60;
            return config;
        }

        /// <summary>
        /// Answers one frame for each frame received, until the client closes the connection.
        /// </summary>
        private static void Serve(TcpClient client, byte[] config)
        {
            using (client)
            using (Stream stream = client.GetStream())
            {
                try
                {
                    byte[] head = new byte[3];
                    while (Read(stream, head))
                    {
                        if (!Read(stream, new byte[head[1] << 8 | head[2]]))
                            break;
                        byte[] reply = head[0] == 0x65 ? Firmware : head[0] == 0xC1 ? config : new byte[0];
                        byte[] frame = new byte[3 + reply.Length];
                        frame[0] = (byte)(reply.Length > 0 ? 0 : 1);
                        frame[1] = (byte)(reply.Length >> 8);
                        frame[2] = (byte)reply.Length;
                        reply.CopyTo(frame, 3);
                        stream.Write(frame, 0, frame.Length);
                    }
                }
                catch (IOException)
                {
                }
            }
        }

        private static bool Read(Stream stream, byte[] buffer)
        {
            for (int n = 0, r; n < buffer.Length; n += r)
            {
                if ((r = stream.Read(buffer, n, buffer.Length - n)) <= 0)
                    return false;
            }
            return true;
        }
    }
}
