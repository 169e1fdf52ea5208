/// <summary>
/// Holds eight independent integer counts: one print count and three copy counts (single, duplex,
/// large) for color, and the same four for black-and-white. Each count is read and written only
/// through its own get/set pair. No totals are kept and nothing is derived from the values.
/// </summary>
public class Counters
{
    private int printColor;
    private int printBW;
    private int copyColorSingle;
    private int copyColorDuplex;
    private int copyColorLarge;
    private int copyBWSingle;
    private int copyBWDuplex;
    private int copyBWLarge;

    /// <summary>
    /// Every count starts at zero, the default for an int field, until its setter is called.
    /// </summary>
    public Counters()
    {
    }

    public int getPrintColor()
    {
        return printColor;
    }

    /// <summary>
    /// The setters store the value as given with no range check, so a negative or smaller value
    /// simply replaces the old one.
    /// </summary>
    public void setPrintColor(int printColor)
    {
        this.printColor = printColor;
    }
    public int getPrintBW()
    {
        return printBW;
    }

    public void setPrintBW(int printBW)
    {
        this.printBW = printBW;
    }
    public int getCopyColorSingle()
    {
        return copyColorSingle;
    }

    public void setCopyColorSingle(int copyColorSingle)
    {
        this.copyColorSingle = copyColorSingle;
    }
    public int getCopyBWSingle()
    {
        return copyBWSingle;
    }

    public void setCopyBWSingle(int copyBWSingle)
    {
        this.copyBWSingle = copyBWSingle;
    }

    public int getCopyColorDuplex()
    {
        return copyColorDuplex;
    }

    public void setCopyColorDuplex(int copyColorDuplex)
    {
        this.copyColorDuplex = copyColorDuplex;
    }

    public int getCopyBWDuplex()
    {
        return copyBWDuplex;
    }

    public void setCopyBWDuplex(int copyBWDuplex)
    {
        this.copyBWDuplex = copyBWDuplex;
    }

    public int getCopyColorLarge()
    {
        return copyColorLarge;
    }

    public void setCopyColorLarge(int copyColorLarge)
    {
        this.copyColorLarge = copyColorLarge;
    }

    public int getCopyBWLarge()
    {
        return copyBWLarge;
    }

    public void setCopyBWLarge(int copyBWLarge)
    {
        this.copyBWLarge = copyBWLarge;
    }
}
