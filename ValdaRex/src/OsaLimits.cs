/*
 * Converts an array of limit records to XML text and back with an XmlSerializer built for the
 * array type. An instance holds the array given to its constructor, and ToString serializes it.
 * The static limitsFromString parses text into a new array and throws on malformed XML, since
 * nothing there is caught.
 */
namespace ValdaRex
{
    public class OsaLimits
    {
        private ValdaRex.MFPWebService.LIMITS_TYPE[] _limits;

        public OsaLimits(ValdaRex.MFPWebService.LIMITS_TYPE[] limits)
        {
            _limits = limits;
        }

        public override string ToString()
        {
            string limitsstring = null;
            System.IO.MemoryStream ms = new System.IO.MemoryStream();
            try
            {
                System.Xml.Serialization.XmlSerializer ser
                    = new System.Xml.Serialization.XmlSerializer(typeof(ValdaRex.MFPWebService.LIMITS_TYPE[]));
                ser.Serialize(ms, this._limits);
                // ms.Length bounds the read, because GetBuffer returns the whole internal buffer,
                // which can be longer than the bytes written.
                limitsstring = System.Text.ASCIIEncoding.ASCII.GetString(ms.GetBuffer(), 0, (int)ms.Length);
                ms.Close();
            }
            catch (System.Exception ex)
            {
                ms.Close();
                throw ex;
            }
            return limitsstring;
        }


        public static ValdaRex.MFPWebService.LIMITS_TYPE[] limitsFromString(string data)
        {
            ValdaRex.MFPWebService.LIMITS_TYPE[] limits = null;

            System.Xml.Serialization.XmlSerializer ser
                = new System.Xml.Serialization.XmlSerializer(typeof(ValdaRex.MFPWebService.LIMITS_TYPE[]));
            System.IO.MemoryStream ms = new System.IO.MemoryStream(System.Text.Encoding.Default.GetBytes(data));
            limits = (ValdaRex.MFPWebService.LIMITS_TYPE[])ser.Deserialize(ms);
            return limits;
        }
    }
}
