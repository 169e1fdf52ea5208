using System.ComponentModel.Design;

namespace PrintRelease_DradeVio
{
    ///<summary>
    /// Has the Application settings to connect to the print release web server
    ///</summary>

    public class AppConfig
    {
        public string Name;
        public string ID;
        public string ServerAddress;
        public int ServerPort;
        public int FunctionVersionMajor;
        public int FunctionVersionMinor;
        public string Url;
    }
}
