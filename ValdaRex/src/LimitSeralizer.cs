using System.IO;
using ValdaRex.MFPWebService;

namespace ValdaRex
{
    /// <summary>
    /// Keeps the limits a device gave in its Hello in the data folder, one file per device MAC
    /// address.
    /// </summary>
    public class LimitSeralizer
    {
        private string file;

        public LimitSeralizer(string macAddress)
        {
            file = Path.Combine(Helper.GetPathForDataFile(), macAddress + ".limits.xml");
        }

        public void SaveLimits(LIMITS_TYPE[] limits)
        {
            File.WriteAllText(file, new OsaLimits(limits).ToString());
        }

        public LIMITS_TYPE[] GetSavedLimits()
        {
            return OsaLimits.limitsFromString(File.ReadAllText(file));
        }
    }
}
