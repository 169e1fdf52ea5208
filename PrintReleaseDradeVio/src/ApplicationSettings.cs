/*
 * Holds device state that every page reads and writes through static dictionaries. DeviceIPs maps
 * the address a device's requests come from to its MAC address without colons, Devices maps that
 * MAC address to its DeviceInformation, Capabilities maps it to the feature names the device
 * enabled, and LangStrings maps a device ID to a table of language strings. The dictionaries exist
 * only once the instance constructor has run, which Global.Application_Start does at startup.
 * GetDeviceInfo queries a device through the SDK to build a connected facade, and GetLangString
 * follows the chain from address to MAC, device, device ID and string table.
 */
using System;
using System.Collections.Generic;

//Library for MFP configuration
using DRADEVIO.OpenAPISDK.CommonLibrary;
using DRADEVIO.OpenAPISDK.SequenceSetupLibrary;

using System.Runtime.InteropServices;

namespace PrintRelease_DradeVio
{
    public class ApplicationSettings
    {
        public static Dictionary<string, string> DeviceIPs;
        public static Dictionary<string, DeviceInformation> Devices;
        public static Dictionary<string, List<string>> Capabilities;
        public static Dictionary<string, Dictionary<string, string>> LangStrings;

        /// <summary>
        /// Every field, including hasChildren and canSelect, is held as text.
        /// </summary>
        public struct COST_CENTRE
        {
            public string id;
            public string name;
            public string description;
            public string number;
            public string hasChildren;
            public string canSelect;
        }

        //JobInfo class
        //A wrapper for JOB_INFO_2 structure.
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        public struct JOB_INFO
        {
            /// <summary>
            /// JobId, Submitted, Color, Format and Price have no MarshalAs attribute; with
            /// CharSet.Ansi on the struct, string fields default to ANSI strings as well.
            /// </summary>
            public string JobId;
            [MarshalAs(UnmanagedType.LPStr)]
            public string pPrinterName;
            [MarshalAs(UnmanagedType.LPStr)]
            public string pMachineName;
            [MarshalAs(UnmanagedType.LPStr)]
            public string pUserName;
            [MarshalAs(UnmanagedType.LPStr)]
            public string pDocument;
            [MarshalAs(UnmanagedType.LPStr)]
            public string pNotifyName;
            [MarshalAs(UnmanagedType.LPStr)]
            public string pDatatype;
            [MarshalAs(UnmanagedType.LPStr)]
            public string pPrintProcessor;
            [MarshalAs(UnmanagedType.LPStr)]
            public string pParameters;
            [MarshalAs(UnmanagedType.LPStr)]
            public string pDriverName;
            /// <summary>
            /// pDevMode and pSecurityDescriptor stay raw pointers when marshalled; the data they
            /// point to is not copied into the struct.
            /// </summary>
            public IntPtr pDevMode;
            [MarshalAs(UnmanagedType.LPStr)]
            public string pStatus;
            public IntPtr pSecurityDescriptor;
            public uint Status;
            public uint Priority;
            public uint Position;
            public uint StartTime;
            public uint UntilTime;
            public uint TotalPages;
            public uint Size;
            public string Submitted;
            public uint Time;
            public uint PagesPrinted;
            public string Color;
            public string Format;
            public uint Copies;
            public string Price;
        }

        /// <summary>
        /// Creating an instance replaces all four static dictionaries with empty ones, discarding
        /// every registered device, IP mapping, capability list and language table.
        /// </summary>
        public ApplicationSettings()
	    {
            DeviceIPs = new Dictionary<string, string>();
            Devices = new Dictionary<string, DeviceInformation>();
            Capabilities = new Dictionary<string, List<string>>();
            LangStrings = new Dictionary<string, Dictionary<string, string>>();
	    }

        /// <summary>
        /// Returns the facade after device info was read, or null when querying the device,
        /// initialising communication or reading the info throws.
        /// </summary>
        public static MainControlManagerFacade GetDeviceInfo(string ipAddress)
        {
            //Sets the device connection information to the SDK
            MainControlManagerFacade mainFacade;
            mainFacade = new MainControlManagerFacade(ipAddress);
            try
            {
                MFPConfig mf = new MFPConfig();
                mf.Address = ipAddress;
                mf.Password = "";
                mf.OpenAPIUserName = "";
                mf.OpenAPIPassword = "";
                mf.QueryMFP();

                SetupFunctionVersionType version;
                try
                {
                    // The highest setup version is formatted with the invariant culture so the
                    // separator is always a dot; for example 2.1 becomes "2.1", then "2_1", then
                    // "v2_1", which is parsed to the enum member of that name.
                    string vmax = "v" + mf.FunctionVersion.Setup.Highest.ToString(System.Globalization.CultureInfo.InvariantCulture).Replace(".", "_");
                    version = StringToEnum<SetupFunctionVersionType>(vmax);
                }
                catch
                {
                    // Reached when Enum.Parse finds no member with the built name, for example
                    // when the version formats as "v9_9", or when reading the version throws.
                    version = SetupFunctionVersionType.v1_0;
                }

                // Port and SSL come from the values QueryMFP read from the device; the remaining
                // arguments are literals or the credentials set above.
                mainFacade.InitDeviceCommunicationSetting(version, mf.Port, 6000, mf.SSL, mf.OpenAPIUserName, mf.OpenAPIPassword, "Admin", mf.Password);
                
                mainFacade.GetDeviceInfo();
            }
            catch (Exception)
            {
                return null;
            }

            return mainFacade;
        }

        /// <summary>
        /// Enum.Parse is case-sensitive here and throws ArgumentException for an unknown name,
        /// which the fallback in GetDeviceInfo depends on.
        /// </summary>
        private static T StringToEnum<T>(string EnumName)
        {
            return (T)Enum.Parse(typeof(T), EnumName);
        }

        //helper method to get a language string
        public static string GetLangString(string code, string ipAddress)
        {
            string ret = "";
            // TryGetValue sets its out value to null for a missing key, so an unknown address
            // makes the next lookup throw ArgumentNullException and a missing device or string
            // table throws NullReferenceException; the catch then returns the code itself. A
            // device and table that exist but lack the code return null instead.
            try
            {
                string macAddress = "";
                DeviceIPs.TryGetValue(ipAddress, out macAddress);
                DeviceInformation di = new DeviceInformation();
                Devices.TryGetValue(macAddress, out di);
                Dictionary<string, string> strings = new Dictionary<string, string>();
                LangStrings.TryGetValue(di.DeviceID, out strings);
                strings.TryGetValue(code, out ret);
            }
            catch (Exception)
            {
                ret = code;
            }
            return ret;
        }

        /// <summary>
        /// Returns null for an unknown device ID, because TryGetValue overwrites the initial
        /// dictionary; an empty dictionary is returned only when the lookup throws, such as for a
        /// null ID or before the constructor ran.
        /// </summary>
        public static Dictionary<string, string> GetLangStrings(string deviceID)
        {
            Dictionary<string, string> strings = new Dictionary<string,string>();
            try
            {
                LangStrings.TryGetValue(deviceID, out strings);
            }
            catch (Exception)
            {
                strings = new Dictionary<string,string>();
            }
            return strings;
        }
    }
}
