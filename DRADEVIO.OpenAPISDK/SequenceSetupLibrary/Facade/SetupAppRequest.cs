/*
 * Abstract base for setup requests. The constructor gives each instance its own client protocol,
 * marked with the Setup application type, and clears the nack flag. Derived classes set the
 * message name, nack error and flag through the protected fields, and callers read them back
 * through the read-only properties.
 */
namespace DRADEVIO.OpenAPISDK.SequenceSetupLibrary.Facade
{
  public abstract class SetupAppRequest : CommonLibrary.Facade.IAppRequest
  {
    protected CommonLibrary.Facade.NackError m_NackError;

    protected string m_MessageName;

    /// <summary>
    /// Private and without a setter, so derived classes reach this protocol only through
    /// ClientProtocol, and it cannot be swapped out after construction.
    /// </summary>
    private CommonLibrary.Facade.OpenAPIClientProtocol m_ClientProtocol;

    protected bool m_HasNackError;

    public SetupAppRequest()
      : base()
    {
      m_ClientProtocol = new CommonLibrary.Facade.OpenAPIClientProtocol();
      m_ClientProtocol.FunctionVersion.ApplicationType = CommonLibrary.Facade.ApplicationType.Setup;
      m_HasNackError = false;
    }

        public CommonLibrary.Facade.NackError NackError
        {
            get
            {
                return m_NackError;
            }
        }

        public string OpenAPIMessageName
        {
            get
            {
                return m_MessageName;
            }
        }

        public CommonLibrary.Facade.OpenAPIClientProtocol ClientProtocol
        {
            get
            {
                return m_ClientProtocol;
            }
        }

        /// <summary>
        /// Stays false unless a derived class sets it; while it is false NackError may still be
        /// null.
        /// </summary>
        public bool HasNackError
        {
            get
            {
                return m_HasNackError;
            }
        }
    }
}
