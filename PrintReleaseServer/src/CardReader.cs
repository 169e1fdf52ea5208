/*
 * Reads, edits and writes the configuration of a network card reader through a native library,
 * over a session kept in hSession. Connect opens the session and then reads the firmware version.
 * That version selects one of two layouts, 256 bytes or 266 bytes, and RetrieveConfig and
 * SaveConfig depend on that choice. RetrieveConfig sends command 0xC1 and passes the reply to
 * ParseConfigData, which unpacks it into the public and private fields. SaveConfig packs those
 * same fields with BuildConfigData and sends them with command 0xC2. Connect must succeed before
 * any other call, because every native call uses the session handle it stores.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;

namespace PrintReleaseServer
{
    /// <summary>
    /// Holds one reader session plus a flat copy of that reader's configuration, in the same field
    /// set that the parse and build methods read and write.
    /// </summary>
    class CardReader
    {
        // Creator constants
        private const int SERIAL_INTERFACE = 1;
        private const int PARALEL_INTERFACE = 2;
        private const int USB_INTERFACE = 4;
        private const int IRD_INTERFACE = 5;
        private const int COM_OVER_IP_INTERFACE = 6;
        private const int USB_OVER_IP_INTERFACE = 7;
        /// <summary>
        /// Of these interface codes, only TCP_INTERFACE is passed by this class, in Connect.
        /// </summary>
        private const int TCP_INTERFACE = 8;

        /// <summary>
        /// Used twice: as the input length for command 0xC1, and as the count of zero bytes that
        /// SaveConfig places before the configuration bytes.
        /// </summary>
        private const int MIF_BLOCK_SIZE = 16;
        private const int PLAIN_COMM = 0;
        private const int MAC_COMM = 1;
        private const int DES3_COMM = 3;

        private const int X500 = 0x500;
        private const int X501 = 0x501;
        private const int X701 = 0x701;
        /// <summary>
        /// X1000IP is the reader type that Connect passes to ConnectReaderEx.
        /// </summary>
        private const int X1000IP = 0x1000;

        private const string DEFAULT_IP_ADDRESS = "192.168.7.200:6320";

        /// <summary>
        /// Marshal.PtrToStructure copies exactly SizeConst bytes from unmanaged memory into each of
        /// these arrays, so SizeConst fixes how much of a reply is read.
        /// </summary>
        public struct FIRMWARE
        {
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 128)]
            public byte[] firmware;
        }
        public struct FIRMWARE_DETAILS
        {
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 6)]
            public byte[] firmwareDetails;
        }
        /// <summary>
        /// 256-byte reply layout, used when the firmware is below 1.5.5 or its version is unknown;
        /// OUTINFO below is the same layout plus 10 bytes, and ParseConfigData tells the two apart
        /// by array length alone.
        /// </summary>
        public struct OUTINFO_PRE_1_5_5
        {
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 256)]
            public byte[] info;
        }
        public struct OUTINFO
        {
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 266)]
            public byte[] info;
        }
        
        /// <summary>
        /// Connected is set by Connect and cleared by Disconnect; ConfigRetrieved reports only the
        /// outcome of the last RetrieveConfig call.
        /// </summary>
        public bool Connected = false;
        public bool ConfigRetrieved = false;

        public string MacAddress;
        /// <summary>
        /// Null when the version query failed, which makes RetrieveConfig and SaveConfig use the
        /// older 256-byte layout.
        /// </summary>
        public System.Version FirmwareVersion;
        public string FirmwareVersionString;
        public string IPAddress;
        public string Mask;
        public string Gateway;
        public string ServerAddress;
        public string ServerName;
        public short LocalTCPPort;
        public short LocalUDPPort;
        public short RemoteUDPPort;
        public string DNSServer;

        /// <summary>
        /// Each flag here, with the LED and relay flags below, is one bit of the 16-bit word kept
        /// in bytes 18 and 19 of the configuration.
        /// </summary>
        public bool DHCPEnabled;
        public bool BeepEnabled;
        public bool TCPRestrict;
        public bool DNSEnabled;
        public short HBInterval;
        public short SNInterval;
        public short SHBInterval;
        public bool RFScan;
        public short DHCPServerPort;
        public short DHCPClientPort;
        bool IsAutoModeEnabled;
        bool AutoModeUseSNOnly;

        /// <summary>
        /// These fields map to bytes 44 to 49 of the configuration and, in the newer layout only,
        /// to bytes 50 to 59.
        /// </summary>
        short ActionListEntryLength;
        short SectorNo;
        short DataOffset;
        bool rbA;
        bool rbB;
        short PulseDuration;
        /// <summary>
        /// Filled only by ParseConfigData, as twelve hex digits; BuildConfigData does not write it
        /// back.
        /// </summary>
        string ReadKey;
        short UIPatternOnCardDetected;
        short UIPattern_cycles;
        short UIPattern_duration;
        short RFU1;
        short RFU2;
        short RFU3;
        short RFU4;
        short RFU5;

        /// <summary>
        /// Bits 0x0080, 0x0100, 0x0200 and 0x0400 of the flag word.
        /// </summary>
        bool LED_Red;
        bool LED_Yellow;
        bool LED_Green;
        bool Relay;

        /// <summary>
        /// Handle from CreateSession; every native call below receives it.
        /// </summary>
        private int hSession;

        /// <summary>
        /// All imports use StdCall, and this class treats a return value of 0 as success.
        /// </summary>
        [DllImport("GemTagAPI.DLL", CharSet = CharSet.Auto, CallingConvention = CallingConvention.StdCall)]
        static extern Int32 CreateSession(Int32 i);

        [DllImport("GemTagAPI.DLL", CharSet = CharSet.Auto, CallingConvention = CallingConvention.StdCall)]
        static extern Int32 ReleaseSession(Int32 s, Int32 z);

        [DllImport("GemTagAPI.DLL", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        static extern Int32 ConnectReaderEx(Int32 hSession, Int32 rinterface, byte[] readerName, Int32 readerType, Int32 br);

        /// <summary>
        /// The reply goes to pRespData, and the reply length comes back as the value of the out
        /// IntPtr, which RetrieveConfig casts to int.
        /// </summary>
        [DllImport("GemTagAPI.DLL", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        static extern Int32 SendDirectCommand(Int32 hSession, byte CMDCode, IntPtr pCMDData, Int32 CMDDataLen, IntPtr pRespData, out IntPtr pRespDataLen);

        [DllImport("GemTagAPI.DLL", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        static extern Int32 GetFWVersion(Int32 hSession, IntPtr pData, ref Int32 pLen);

        [DllImport("GemTagAPI.DLL", CharSet = CharSet.Auto, CallingConvention = CallingConvention.StdCall)]
        static extern Int32 DisconnectReader(Int32 i);

        [DllImport("GemTagAPI.DLL", CharSet = CharSet.Auto, CallingConvention = CallingConvention.StdCall)]
        static extern Int32 GetFWValues(Int32 hSession, IntPtr pData, ref Int32 pLen);

        /// <summary>
        /// The address is sent as ASCII bytes with a trailing zero byte, in the form of a C string.
        /// </summary>
        public bool Connect(string IPAddress)
        {
            hSession = CreateSession(0);
            byte[] IP_Address = System.Text.Encoding.ASCII.GetBytes(IPAddress + "\0");

            int r = ConnectReaderEx(hSession, TCP_INTERFACE, IP_Address, X1000IP, 0);

            if (r == 0)
            {
                Connected = true;
                // The version must be read here, before any RetrieveConfig or SaveConfig call,
                // because both methods pick their layout size from FirmwareVersion.
                GetFirmwareVersion();
                GetFirmwareVersionString();
                return true;
            }
            else
            {
                Connected = false;
                // On failure the session is released at once, and Connected stays false, so a
                // later Disconnect does nothing.
                ReleaseSession(hSession, 0);
                return false;
            }
        }

        /// <summary>
        /// Does nothing when no connection is open, and returns true in every case.
        /// </summary>
        public bool Disconnect()
        {
            if (Connected == true)
            {
                DisconnectReader(hSession);
                ReleaseSession(hSession, 0);
                Connected = false;
            }
            return true;
        }

        public bool RetrieveConfig()
        {
            try
            {
                int In_Len, Out_Len;
                int offset = 0;
                OUTINFO_PRE_1_5_5 Out_Info_Pre_1_5_5;
                OUTINFO Out_Info;
                // Add offset for newer firmware to the structure sizes
                if (FirmwareVersion != null && FirmwareVersion.CompareTo(new System.Version(1, 5, 5)) >= 0)
                {
                    offset = 10;
                }

                In_Len = MIF_BLOCK_SIZE;
                Out_Len = 255 + offset;

                IntPtr Out_Data_buf = IntPtr.Zero;
                IntPtr Out_Data = IntPtr.Zero;
                IntPtr Out_Data_Len_buf = IntPtr.Zero;

                Out_Data = Marshal.AllocHGlobal(256 + offset);
                Out_Data_buf = Marshal.AllocHGlobal(256 + offset);
                Out_Data_Len_buf = Marshal.AllocHGlobal(8);

                // Sends 0xC1 with a 16-byte input buffer; the reply is written to Out_Data, and
                // the reply length replaces the value of Out_Data_Len_buf.
                int r = SendDirectCommand(hSession, 0xC1, Out_Data_buf, In_Len, Out_Data, out Out_Data_Len_buf);
                byte[] info = null;

                // The struct type sets the array length to 256 or 266, and ParseConfigData uses
                // that length to choose its layout.
                if (offset == 0)
                {
                    Out_Info_Pre_1_5_5 = (OUTINFO_PRE_1_5_5)Marshal.PtrToStructure(Out_Data, typeof(OUTINFO_PRE_1_5_5));
                    info = Out_Info_Pre_1_5_5.info;
                }
                else
                {
                    Out_Info = (OUTINFO)Marshal.PtrToStructure(Out_Data, typeof(OUTINFO));
                    info = Out_Info.info;
                }
                // ParseConfigData compares this reported length with 179 + offset to decide
                // whether the reply holds ReadKey.
                Out_Len = (int)Out_Data_Len_buf;

                // a failed command or an unreadable reply leaves the configuration not retrieved
                if (r != 0 || !ParseConfigData(info, Out_Len))
                {
                    ConfigRetrieved = false;
                    return false;
                }

                ConfigRetrieved = true;
                return true;
            }
            catch
            {
                ConfigRetrieved = false;
                return false;
            }
        }

        public bool SaveConfig()
        {
            int Offset = 0;
            // Add offset for newer firmware to the structure sizes
            if (FirmwareVersion != null && FirmwareVersion.CompareTo(new System.Version(1, 5, 5)) >= 0)
            {
                Offset = 10;
            }
            
            // The buffer length, 256 or 266, is how BuildConfigData detects the newer layout.
            byte[] tmp = new byte[256 + Offset];
            byte[] ConfigBuffer = new byte[256 + Offset];
            int ConfigBufferLen = 195 + Offset;
            int r = -1;

            // The sent buffer is 16 zero bytes followed by 179 + offset configuration bytes, for
            // example 16 + 179 = 195 in the old layout, which matches ConfigBufferLen.
            if (BuildConfigData(ref ConfigBuffer) == true)
            {
                for (int i = 0; i < MIF_BLOCK_SIZE; i++)
                    tmp[i] = (byte)0;
                for (int i = 0; i < 179+Offset; i++)
                    tmp[MIF_BLOCK_SIZE + i] = ConfigBuffer[i];

                IntPtr Cfg_buf = Marshal.AllocHGlobal(256 + Offset);
                IntPtr ret = System.IntPtr.Zero;
                IntPtr len = System.IntPtr.Zero;

                Marshal.Copy(tmp, 0, Cfg_buf, 256 + Offset);
                // Command 0xC2 is sent without a reply buffer.
                r = SendDirectCommand(hSession, 0xC2, Cfg_buf, ConfigBufferLen, ret, out len);
            }

            // Also returns false when BuildConfigData failed, because r then keeps its initial -1.
            if (r == 0)
                return true;
            else
                return false;
        }

        /// <summary>
        /// Sends command 0xC4 with no data and no reply buffer.
        /// </summary>
        public bool Reboot()
        {
            int RespLen = 0;

            int r = -1;
            IntPtr DataPtr = System.IntPtr.Zero;
            IntPtr OutPtr = System.IntPtr.Zero;
            IntPtr OutLen = System.IntPtr.Zero;
            r = SendDirectCommand(hSession, 0xC4, DataPtr, RespLen, OutPtr, out OutLen);

            if (r == 0)
                return true;
            else
                return false;
        }

        /// <summary>
        /// Sends command 0xC3 for a 6-byte reply, whose first three bytes become major, minor and
        /// build, so bytes 1, 5, 5 give version 1.5.5; any failure or exception leaves
        /// FirmwareVersion null.
        /// </summary>
        private void GetFirmwareVersion()
        {
            FirmwareVersion = null;
            try
            {
                IntPtr Out_Data = IntPtr.Zero;
                IntPtr Out_Data_Len_buf = IntPtr.Zero;

                Out_Data = Marshal.AllocHGlobal(6);
                Out_Data_Len_buf = Marshal.AllocHGlobal(6);

                int r = SendDirectCommand(hSession, 0x65, IntPtr.Zero, 0, Out_Data, out Out_Data_Len_buf);

                if (r == 0)
                {
                    FIRMWARE_DETAILS fwdetails;
                    fwdetails = (FIRMWARE_DETAILS)Marshal.PtrToStructure(Out_Data, typeof(FIRMWARE_DETAILS));
                    if (fwdetails.firmwareDetails != null)
                    {
                        FirmwareVersion = new System.Version((int)fwdetails.firmwareDetails[0],
                            (int)fwdetails.firmwareDetails[1], (int)fwdetails.firmwareDetails[2]);
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// The library fills a 128-byte buffer, and all 128 bytes are decoded as ASCII into
        /// FirmwareVersionString.
        /// </summary>
        private void GetFirmwareVersionString()
        {
            int len = 128;
            IntPtr Out_Data_buff = Marshal.AllocHGlobal(128);
            GetFWVersion(hSession, Out_Data_buff, ref len);
            FIRMWARE fw = (FIRMWARE)Marshal.PtrToStructure(Out_Data_buff, typeof(FIRMWARE));
            System.Text.Encoding encoder =
                System.Text.Encoding.ASCII;
            FirmwareVersionString = encoder.GetString(fw.firmware, 0, fw.firmware.GetLength(0));
        }

        /// <summary>
        /// Unpacks the reply byte by byte: addresses are four bytes each, and 16-bit values are
        /// stored high byte first.
        /// </summary>
        private bool ParseConfigData(byte[] data, int dataLen)
        {
            int tmp, i;
            try
            {
                // Add offset for newer firmware to the structure sizes
                int offset = 0;
                // The 266-byte array comes from the newer layout and shifts every field after byte
                // 49 by 10.
                if (data.Length == 266){
                    offset = 10;
                }

                IPAddress = Convert.ToString(data[0]) + "." +
                             Convert.ToString(data[1]) + "." +
                             Convert.ToString(data[2]) + "." +
                             Convert.ToString(data[3]);

                // Each MAC byte becomes two hex digits in upper case, so 0x0A reads as "0A".
                MacAddress = IntToHex((int)data[4],2) + ":" +
                             IntToHex((int)data[5],2) + ":" +
                             IntToHex((int)data[6],2) + ":" +
                             IntToHex((int)data[7],2) + ":" +
                             IntToHex((int)data[8],2) + ":" +
                             IntToHex((int)data[9],2);
                MacAddress = MacAddress.ToUpper();

                Mask = Convert.ToString(data[10]) + "." +
                       Convert.ToString(data[11]) + "." +
                       Convert.ToString(data[12]) + "." +
                       Convert.ToString(data[13]);

                Gateway = Convert.ToString(data[14]) + "." +
                          Convert.ToString(data[15]) + "." +
                          Convert.ToString(data[16]) + "." +
                          Convert.ToString(data[17]);

                // Example: data[18] = 0x01 and data[19] = 0x41 give 0x0141, which sets DHCPEnabled
                // (0x01), BeepEnabled (0x40) and LED_Yellow (0x100) and clears the other flags.
                tmp = data[18] * 256 + data[19];

                if ((tmp & 0x01) > 0)
                    DHCPEnabled = true;
                else
                    DHCPEnabled = false;

                if ((tmp & 0x0002) > 0)
                    DNSEnabled = true;
                else
                    DNSEnabled = false;

                if ((tmp & 0x0004) > 0)
                    RFScan = true;
                else
                    RFScan = false;

                if ((tmp & 0x0008) > 0)
                    TCPRestrict = true;
                else
                    TCPRestrict = false;

                if ((tmp & 0x0010) > 0)
                    IsAutoModeEnabled = true;
                else
                    IsAutoModeEnabled = false;

                if ((tmp & 0x0020) > 0)
                    AutoModeUseSNOnly = true;
                else
                    AutoModeUseSNOnly = false;

                if ((tmp & 0x0040) > 0)
                    BeepEnabled = true;
                else
                    BeepEnabled = false;

                if ((tmp & 0x0080) > 0)
                    LED_Red = true;
                else
                    LED_Red = false;

                if ((tmp & 0x0100) > 0)
                    LED_Yellow = true;
                else
                    LED_Yellow = false;

                if ((tmp & 0x0200) > 0)
                    LED_Green = true;
                else
                    LED_Green = false;

                if ((tmp & 0x0400) > 0)
                    Relay = true;
                else
                    Relay = false;

                DNSServer = Convert.ToString(data[20]) + "." +
                            Convert.ToString(data[21]) + "." +
                            Convert.ToString(data[22]) + "." +
                            Convert.ToString(data[23]);

                ServerAddress = Convert.ToString(data[24]) + "." +
                            Convert.ToString(data[25]) + "." +
                            Convert.ToString(data[26]) + "." +
                            Convert.ToString(data[27]);

                // The cast to short turns values above 32767 negative, so 50000 (0xC350) becomes
                // -15536; HI and LO in BuildConfigData still recover bytes 0xC3 and 0x50 from it.
                LocalTCPPort = (short)(data[28] * 256 + data[29]);

                LocalUDPPort = (short)(data[30] * 256 + data[31]);

                RemoteUDPPort = (short)(data[32] * 256 + data[33]);

                DHCPServerPort = (short)(data[34] * 256 + data[35]);

                DHCPClientPort = (short)(data[36] * 256 + data[37]);

                HBInterval = (short)(data[38] * 256 + data[39]);

                SNInterval = (short)(data[40] * 256 + data[41]);

                SHBInterval = (short)(data[42] * 256 + data[43]);

                ActionListEntryLength = (byte)data[44];

                SectorNo = (byte)data[45];

                DataOffset = (byte)data[46];

                // A value of 0x60 sets rbA, and any other value sets rbB; BuildConfigData checks
                // rbA first.
                if (data[47] == 0x60)
                    rbA = true;
                else
                    rbB = true;

                PulseDuration = (short)(data[48] * 256 + data[49]);

                // Only the newer layout carries these ten bytes at positions 50 to 59.
                if (offset > 0)
                {
                    UIPatternOnCardDetected = (byte)data[50];
                    UIPattern_cycles = (byte)data[51];
                    UIPattern_duration = (byte)data[52];
                    RFU1 = (byte)data[53];
                    RFU2 = (byte)data[54];
                    RFU3 = (byte)data[55];
                    RFU4 = (short)(data[56] * 256 + data[57]);
                    RFU5 = (short)(data[58] * 256 + data[59]);
                }

                // The name runs from byte 50 + offset and stops at a zero byte or after byte 128 +
                // offset, whichever comes first, and each byte is taken as one character.
                ServerName = "";
                for (i = 50 + offset; i <= (128 + offset); i++)
                {
                    if (data[i] == 0x00)
                        break;

                    ServerName += (char)data[i];
                }

                // ReadKey is read only when the reply is longer than 179 + offset bytes; its six
                // bytes become twelve hex digits.
                if (dataLen > (179 + offset))
                {
                    ReadKey = "";
                    for (i = 0; i <= 5; i++)
                    {
                        ReadKey += IntToHex((int)data[(179 + i + offset)], 2);
                    }
                }
                return true;
            }
            catch (Exception )
            {
                return false;
            }
        }

        /// <summary>
        /// Inverse of ParseConfigData over the same offsets, except that MAC bytes 4 to 9 are
        /// written as zeros.
        /// </summary>
        private bool BuildConfigData(ref byte[] confData)
        {
            byte[] ip = new byte[4];
            try
            {
                ip = ParseIPAddress(IPAddress);
                confData[0] = ip[0];
                confData[1] = ip[1];
                confData[2] = ip[2];
                confData[3] = ip[3];

                for (int i = 4; i <= 9; i++)
                {
                    confData[i] = (byte)0x00;
                }

                ip = ParseIPAddress(Mask);
                confData[10] = ip[0];
                confData[11] = ip[1];
                confData[12] = ip[2];
                confData[13] = ip[3];

                ip = ParseIPAddress(Gateway);
                confData[14] = ip[0];
                confData[15] = ip[1];
                confData[16] = ip[2];
                confData[17] = ip[3];

                // Rebuilds the flag word from the same bit values that ParseConfigData tests.
                int tmp = 0;

                if (DHCPEnabled)
                    tmp = tmp | 0x0001;

                if (DNSEnabled)
                    tmp = tmp | 0x0002;

                if (RFScan)
                    tmp = tmp | 0x0004;

                if (TCPRestrict)
                    tmp = tmp | 0x0008;

                if (IsAutoModeEnabled)
                    tmp = tmp | 0x0010;

                if (AutoModeUseSNOnly)
                    tmp = tmp | 0x0020;

                if (BeepEnabled)
                    tmp = tmp | 0x0040;

                if (LED_Red == true)
                    tmp = tmp | 0x0080;

                if (LED_Yellow == true)
                    tmp = tmp | 0x0100;

                if (LED_Green == true)
                    tmp = tmp | 0x0200;

                if (Relay == true)
                    tmp = tmp | 0x0400;

                // The flag word is stored high byte first, as ParseConfigData reads it.
                confData[18] = HI(tmp);
                confData[19] = LO(tmp);

                ip = ParseIPAddress(DNSServer);
                confData[20] = ip[0];
                confData[21] = ip[1];
                confData[22] = ip[2];
                confData[23] = ip[3];

                ip = ParseIPAddress(ServerAddress);
                confData[24] = ip[0];
                confData[25] = ip[1];
                confData[26] = ip[2];
                confData[27] = ip[3];

                confData[28] = HI(LocalTCPPort);
                confData[29] = LO(LocalTCPPort);

                confData[30] = HI(LocalUDPPort);
                confData[31] = LO(LocalUDPPort);

                confData[32] = HI(RemoteUDPPort);
                confData[33] = LO(RemoteUDPPort);

                confData[34] = HI(DHCPServerPort);
                confData[35] = LO(DHCPServerPort);

                confData[36] = HI(DHCPClientPort);
                confData[37] = LO(DHCPClientPort);

                confData[38] = HI(HBInterval);
                confData[39] = LO(HBInterval);

                confData[40] = HI(SNInterval);
                confData[41] = LO(SNInterval);

                confData[42] = HI(SHBInterval);
                confData[43] = LO(SHBInterval);

                confData[44] = LO(ActionListEntryLength);

                confData[45] = LO(SectorNo);

                confData[46] = LO(DataOffset);

                // When neither rbA nor rbB is set, byte 47 keeps its earlier value, which is zero
                // in the fresh buffer from SaveConfig.
                if (rbA == true)
                    confData[47] = 0x60;
                else if (rbB == true)
                    confData[47] = 0x61;

                tmp = Convert.ToInt32(PulseDuration);
                confData[48] = HI(PulseDuration);
                confData[49] = LO(PulseDuration);

                // Add offset for newer firmware to the structure sizes
                int offset = 0;
                // Any buffer length other than 256 is treated as the newer 266-byte layout.
                if (confData.Length != 256)
                {
                    offset = 10;

                    confData[50] = LO(UIPatternOnCardDetected);
                    confData[51] = LO(UIPattern_cycles);
                    confData[52] = LO(UIPattern_duration);
                    confData[53] = LO(RFU1);
                    confData[54] = LO(RFU2);
                    confData[55] = LO(RFU3);

                    tmp = Convert.ToInt32(RFU4);
                    confData[56] = HI(RFU4);
                    confData[57] = LO(RFU4);

                    tmp = Convert.ToInt32(RFU5);
                    confData[58] = HI(RFU5);
                    confData[59] = LO(RFU5);
                }

                // The name area, bytes 50 + offset to 177 + offset, is cleared before copying, so
                // a shorter name is padded with zeros; Convert.ToByte throws for a character above
                // 255, which makes this method return false.
                for (int i = 0; i <= 127; i++)
                {
                    confData[i + 50 + offset] = (byte)0x00;
                }
                for (int i = 0; i < ServerName.Length; i++)
                {
                    confData[i + 50 + offset] = Convert.ToByte(ServerName[i]);
                }

                // Byte 178 + offset is the last byte that SaveConfig copies (179 + offset bytes in
                // all), and it is forced to zero here.
                confData[178 + offset] = (byte)0x00;

                return true;
            }
            catch (Exception )
            {
                return false;
            }
        }

        /// <summary>
        /// Gives lowercase hex padded to at least two characters, so 10 gives "0a" and 255 gives
        /// "ff".
        /// </summary>
        private string IntToHex(int number, int length)
        {
            string tmp = string.Format("{0:x}", number);
            return tmp.PadLeft(2, '0');
        }

        /// <summary>
        /// Splits the text on dots and converts each trimmed part; text with fewer than four parts
        /// leaves the rest as zero, a fifth part throws, and the byte cast keeps only the low eight
        /// bits, so 256 becomes 0.
        /// </summary>
        private byte[] ParseIPAddress(string text)
        {
            byte[] val = new byte[4];
            int i = 0;
            foreach (string s in text.Split('.'))
            {
                val[i] = (byte)Convert.ToInt32(s.Trim());
                i++;
            }
            return val;
        }

        /// <summary>
        /// HI takes bits 8 to 15, so 0x1234 gives 0x12; LO below takes bits 0 to 7, giving 0x34.
        /// </summary>
        private byte HI(int num)
        {
            byte val = (byte)((num & 0xFF00) >> 8);
            return val;
        }

        private byte LO(int num)
        {
            byte val = (byte)(num & 0x00FF);
            return val;
        }

    }
}
