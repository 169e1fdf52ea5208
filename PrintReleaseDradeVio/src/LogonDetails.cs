/*
 * Holds one user's logon state for a device; UserID and ErrorMsg start as null while the other
 * three strings start empty.
 */
namespace PrintRelease_DradeVio
{
    public class LogonDetails
    {
        public LogonDetails()
        {
            FullName = "";
            Email = "";
            ForceCCSelection = "";
        }

        public string UserID { get; set; }
        public string FullName { get; set; }
        public string Email { get; set; }
        public string ForceCCSelection { get; set; }
        public string ErrorMsg { get; set; }
    }
}
