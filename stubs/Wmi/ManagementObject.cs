// Stand-in for WMI's System.Management.ManagementObject (Windows Management Instrumentation), which
// Mono cannot answer (its Get() throws NotImplementedException). Only what RenreRia's Install page calls:
// the Win32_ComputerSystem entry of this machine, keyed by its host name, with the values read
// from this machine: Name (the host name) and Domain (the DNS domain of its fully qualified name,
// empty when it has none).
using System;
using System.Collections.Generic;
using System.Net;

namespace System.Management
{
    public class ManagementObject : IDisposable
    {
        private readonly string path;
        private Dictionary<string, object> properties;

        /// <summary>path is an object path such as Win32_ComputerSystem.Name='print01'.</summary>
        public ManagementObject(string path)
        {
            this.path = path;
        }

        /// <summary>
        /// Loads the object named by the path; only this machine's Win32_ComputerSystem exists.
        /// </summary>
        public void Get()
        {
            string host = Dns.GetHostName();
            if (!path.Equals("Win32_ComputerSystem.Name='" + host + "'", StringComparison.OrdinalIgnoreCase))
            {
                throw new InvalidOperationException("Not found: " + path);
            }
            string fullName = Dns.GetHostEntry(host).HostName;
            int dot = fullName.IndexOf('.');
            properties = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            properties["Name"] = host;
            properties["Domain"] = dot < 0 ? "" : fullName.Substring(dot + 1);
        }

        /// <summary>A property of the loaded object, by name in any case; null for an unknown one.</summary>
        public object this[string propertyName]
        {
            get
            {
                object value;
                properties.TryGetValue(propertyName, out value);
                return value;
            }
        }

        public void Dispose()
        {
        }
    }
}

namespace System.Management.Instrumentation
{
    // Install imports this namespace but uses nothing from it.
    internal class Unused
    {
    }
}
