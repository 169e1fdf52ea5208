/*
 * Holds page counts split by print or copy, colour or black-and-white, and A3 or A4. All eight
 * start at zero, and the counter handler in Authentication sets only the four copy fields.
 */
namespace PrintRelease_DradeVio.AppCode
{
    public class Counters
    {
        public int printColorA3 { get; set; }
        public int printBWA3 { get; set; }
        public int printColorA4 { get; set; }
        public int printBWA4 { get; set; }
        public int copyColorA3 { get; set; }
        public int copyBWA3 { get; set; }
        public int copyColorA4 { get; set; }
        public int copyBWA4 { get; set; }

        public Counters()
        {
            this.printColorA3 = 0;
            this.printBWA3 = 0;
            this.printColorA4 = 0;
            this.printBWA4 = 0;
            this.copyColorA3 = 0;
            this.copyBWA3 = 0;
            this.copyColorA4 = 0;
            this.copyBWA4 = 0;
        }
    }
}
