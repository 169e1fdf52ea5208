/*
 * Turns a CREDENTIALS_TYPE into XML text and back with XmlSerializer: ToString writes the wrapped
 * object into a memory stream and decodes its UTF-8 bytes, while the static parser builds a new
 * object from text and needs no instance.
 */
namespace ValdaRex
{
    /// <summary>
    /// Carries device credentials to and from XML text in the same way as OsaAcl.
    /// </summary>
    public class OsaCredentials
    {
        private ValdaRex.MFPWebService.CREDENTIALS_TYPE _credentials;

        public OsaCredentials(ValdaRex.MFPWebService.CREDENTIALS_TYPE credentials)
        {
            _credentials = credentials;
        }

        public override string ToString()
        {
            string credentialsstring = null;
            System.IO.MemoryStream ms = new System.IO.MemoryStream();
            try
            {
                System.Xml.Serialization.XmlSerializer ser
                    = new System.Xml.Serialization.XmlSerializer(typeof(ValdaRex.MFPWebService.CREDENTIALS_TYPE));
                ser.Serialize(ms, this._credentials);
                // GetBuffer hands back the stream's internal array, which is usually larger than
                // the bytes written, so only ms.Length bytes are decoded.
                credentialsstring = System.Text.Encoding.UTF8.GetString(ms.GetBuffer(), 0, (int)ms.Length);
                ms.Close();
            }
            catch (System.Exception ex)
            {
                // The stream is closed on the failure path too before the error is rethrown.
                ms.Close();
                throw ex;
            }
            return credentialsstring;
        }

        /// <summary>
        /// Malformed XML throws from Deserialize; null input throws before any parsing is tried.
        /// </summary>
        public static ValdaRex.MFPWebService.CREDENTIALS_TYPE credentialsFromString(string data)
        {
            ValdaRex.MFPWebService.CREDENTIALS_TYPE credentials = null;

            System.Xml.Serialization.XmlSerializer ser
                = new System.Xml.Serialization.XmlSerializer(typeof(ValdaRex.MFPWebService.CREDENTIALS_TYPE));
            // The text is read as characters, so an encoding named in the XML declaration has no
            // effect.
            System.IO.StringReader sr = new System.IO.StringReader(data);
            credentials = (ValdaRex.MFPWebService.CREDENTIALS_TYPE)ser.Deserialize(sr);
            return credentials;
        }
    }
}
