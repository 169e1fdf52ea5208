// Stand-in for System.Printing (WPF's print server API), which Mono does not have.
// Only what the hosting service calls: new PrintServer() and its EventLog setting. The setting is kept in this
// process only (starting at LogPrintingErrorEvents, the spooler's default); nothing is written
// to a spooler. The hosting service never calls Commit, so it is not here.
namespace System.Printing
{
    public enum PrintServerEventLoggingTypes
    {
        LogPrintingSuccessEvents = 1,
        LogPrintingErrorEvents = 2,
        LogPrintingWarningEvents = 3
    }

    public class PrintServer
    {
        private static PrintServerEventLoggingTypes eventLog = PrintServerEventLoggingTypes.LogPrintingErrorEvents;

        public PrintServerEventLoggingTypes EventLog
        {
            get { return eventLog; }
            set { eventLog = value; }
        }
    }
}
