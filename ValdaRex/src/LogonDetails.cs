using System.Collections.Generic;

namespace ValdaRex
{

    /// <summary>
    /// This class holds the user's login details
    /// </summary>
    public class LogonDetails
    {
        //Constructors
        public LogonDetails()
        {
            // Starts with an empty list, so CurrentJobIds is never null right after construction.
            CurrentJobIds = new List<string>();
        }
        
        public string UserID { get; set; }
        public string FullName { get; set; }
        public string Email { get; set; }
        public string ForceCCSelection { get; set; }
        public string ErrorMsg { get; set; }
        public bool LoggedOut { get; set; }

        public List<string> CurrentJobIds { get; set; }
    }// Class: LogonDetails
}// Namespace: ValdaRex
