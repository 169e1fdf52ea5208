// Stand-in for PrintReleaseServer.AuthService, the console's generated web-reference proxy to the maker's
// licence server, which can't be reached here. It refuses every serial number: its answer is in
// the server's "<status>:<text>" form, where only status 0 carries an AuthCode.
using CodeValidator;

namespace PrintReleaseServer.AuthService
{
    public class AuthService
    {
        public string GetCode(string serialNumber, ProductId.ProductType productCode, string domainName, string computerName)
        {
            return "1:Serial number refused by the licence server";
        }
    }
}
