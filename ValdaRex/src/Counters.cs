/*
 * Holds four integer page counts, print and copy each split into colour and black-and-white, all
 * set to zero by the constructor.
 */
using System.Xml.Serialization;

namespace ValdaRex
{
    public class Counters
    {
        public int printColor { get; set; }
        public int printBW { get; set; }
        public int copyColor { get; set; }
        public int copyBW { get; set; }

        public Counters()
        {
            this.printColor = 0;
            this.printBW = 0;
            this.copyColor = 0;
            this.copyBW = 0;
        }
    }
}
