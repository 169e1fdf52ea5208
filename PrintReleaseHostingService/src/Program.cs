using System.ServiceProcess;

namespace PrintReleaseHostingService
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        static void Main()
        {
            ServiceBase[] ServicesToRun;
            ServicesToRun = new ServiceBase[] 
            { 
                new HostingService() 
            };
            // Blocks until the service control manager stops every service in the array; only
            // HostingService is hosted here.
            ServiceBase.Run(ServicesToRun); 
        }
    }
}
