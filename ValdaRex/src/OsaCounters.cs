/*
 * Converts an array of counter records to XML text and back with an XmlSerializer built for the
 * array type. An instance holds the array given to its constructor, and ToString serializes it.
 * The static countersFromString parses text into a new array and throws on malformed XML, since
 * nothing there is caught.
 */
namespace ValdaRex
{
    public class OsaCounters
    {
        private ValdaRex.MFPWebService.COUNTER_TYPE[] _counters;

        public OsaCounters(ValdaRex.MFPWebService.COUNTER_TYPE[] counters)
        {
            _counters = counters;
        }

        public override string ToString()
        {
            string Countersstring = null;
            System.IO.MemoryStream ms = new System.IO.MemoryStream();
            try
            {
                System.Xml.Serialization.XmlSerializer ser
                    = new System.Xml.Serialization.XmlSerializer(typeof(ValdaRex.MFPWebService.COUNTER_TYPE[]));
                ser.Serialize(ms, this._counters);
                // ms.Length bounds the read, because GetBuffer returns the whole internal buffer,
                // which can be longer than the bytes written.
                Countersstring = System.Text.ASCIIEncoding.ASCII.GetString(ms.GetBuffer(), 0, (int)ms.Length);
                ms.Close();
            }
            catch (System.Exception ex)
            {
                ms.Close();
                throw ex;
            }
            return Countersstring;
        }


        public static ValdaRex.MFPWebService.COUNTER_TYPE[] countersFromString(string data)
        {
            ValdaRex.MFPWebService.COUNTER_TYPE[] counters = null;

            System.Xml.Serialization.XmlSerializer ser
                = new System.Xml.Serialization.XmlSerializer(typeof(ValdaRex.MFPWebService.COUNTER_TYPE[]));
            System.IO.MemoryStream ms = new System.IO.MemoryStream(System.Text.Encoding.Default.GetBytes(data));
            counters = (ValdaRex.MFPWebService.COUNTER_TYPE[])ser.Deserialize(ms);
            return counters;
        }
    }
}
