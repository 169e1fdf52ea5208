// Stand-in for the DRADEVIO OpenAPI SDK's common facade types (see Wire.cs): the protocol settings
// and refusal of an authentication request.
namespace DRADEVIO.OpenAPISDK.CommonLibrary.Facade
{
    public enum ApplicationType
    {
        AuthenticationWithBrowser,
        MFPFAuthentication
    }

    public class OpenAPIClientProtocol
    {
        public FunctionVersion FunctionVersion = new FunctionVersion();
        public int RequestTimeout = 30000;
    }

    public class FunctionVersion
    {
        public ApplicationType ApplicationType;
        public int Major, Minor;
    }

    /// <summary>The device's refusal of a request.</summary>
    public class NackError
    {
        public string Description, ErrorCode;
    }
}
