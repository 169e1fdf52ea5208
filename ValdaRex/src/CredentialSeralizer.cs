using System.IO;
using ValdaRex.MFPWebService;

namespace ValdaRex
{
    /// <summary>
    /// Keeps the credentials a device gave in its Hello (the ones its own web service takes) in the
    /// data folder, one file per device MAC address.
    /// </summary>
    public class CredentialSeralizer
    {
        private string file;

        public CredentialSeralizer(string macAddress)
        {
            file = Path.Combine(Helper.GetPathForDataFile(), macAddress + ".credentials.xml");
        }

        public void SaveCredentials(CREDENTIALS_TYPE credentials)
        {
            File.WriteAllText(file, new OsaCredentials(credentials).ToString());
        }

        public CREDENTIALS_TYPE GetSavedCredentials()
        {
            return OsaCredentials.credentialsFromString(File.ReadAllText(file));
        }
    }
}
