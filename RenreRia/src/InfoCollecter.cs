using System;
using System.Collections.Generic;
using SnmpSharpNet;

namespace RenreRia
{
    /// <summary>
    /// Asks a device about itself over SNMP.
    /// </summary>
    public class InfoCollecter
    {
        // ifPhysAddress of the device's first interface, the object the admin console reads the
        // MAC from when it adds a device.
        private const string MacOid = ".1.3.6.1.2.1.2.2.1.6.1";

        /// <summary>
        /// The device's MAC as hex bytes separated by spaces, e.g. "00 00 7F 00 00 0B": the key
        /// Receiver files an activated device under (it spaces the "00007F00000B" of the
        /// ActivateConfigAndLicense, which the console stored from this same object). null when
        /// the device does not answer.
        /// </summary>
        public static string GetDeviceMac(string ipAddress)
        {
            try
            {
                SimpleSnmp snmp = new SimpleSnmp(ipAddress, "public");
                if (snmp.Valid)
                {
                    Dictionary<Oid, AsnType> result = snmp.Get(SnmpVersion.Ver1, new string[] { MacOid });
                    AsnType mac;
                    if (result != null && result.TryGetValue(new Oid(MacOid), out mac))
                    {
                        return mac.ToString();
                    }
                }
            }
            catch (Exception)
            {
            }
            return null;
        }
    }
}
