/*
 * Holds one credit setting for each of four color types: full color, black, mono color and no
 * image. It converts these to and from ColorTypeAccount. Clone copies each color type that is not
 * null. ToColorTypeAccount and Parse call straight into all four settings. The constructor fills
 * all four, but the setters accept null.
 */
namespace DRADEVIO.OpenAPISDK.SequenceSetupLibrary.IF.AccountMapSettingNS
{
  public class ColorTypeCreditSetting
  {
    private PrintSideCreditSetting m_FullColor;
    private PrintSideCreditSetting m_Black;
    private PrintSideCreditSetting m_MonoColor;
    private PrintSideCreditSetting m_NoImage;

    public ColorTypeCreditSetting()
    {
      m_FullColor = new PrintSideCreditSetting();
      m_Black = new PrintSideCreditSetting();
      m_MonoColor = new PrintSideCreditSetting();
      m_NoImage = new PrintSideCreditSetting();
    }

    public ColorTypeCreditSetting Clone()
    {
      // Starting from a fresh instance means that a null color type in this object appears as a
      // new empty PrintSideCreditSetting in the copy, not as null.
      ColorTypeCreditSetting targetSetting = new ColorTypeCreditSetting();
      if (m_FullColor != null)
      {
        targetSetting.FullColor = m_FullColor.Clone();
      }
      if (m_Black != null)
      {
        targetSetting.Black = m_Black.Clone();
      }
      if (m_MonoColor != null)
      {
        targetSetting.MonoColor = m_MonoColor.Clone();
      }
      if (m_NoImage != null)
      {
        targetSetting.NoImage = m_NoImage.Clone();
      }
      return targetSetting;
    }

    public Common.ColorTypeAccountNS.ColorTypeAccount ToColorTypeAccount()
    {
      Common.ColorTypeAccountNS.ColorTypeAccount targetAccount = new Common.ColorTypeAccountNS.ColorTypeAccount();
      // Unlike Clone, this makes no null check, so all four color types must be set before calling
      // it.
      targetAccount.FullColor = m_FullColor.ToPrintSideAccount();
      targetAccount.Black = m_Black.ToPrintSideAccount();
      targetAccount.MonoColor = m_MonoColor.ToPrintSideAccount();
      targetAccount.NoImage = m_NoImage.ToPrintSideAccount();
      return targetAccount;
    }

    public void Parse(Common.ColorTypeAccountNS.ColorTypeAccount source)
    {
      if (source == null)
      {
        throw new CommonLibrary.SDKLibraryArgumentNullException("source");
      }

      // Fills the existing setting objects in place rather than replacing them, so any references
      // to them held elsewhere see the parsed values.
      m_FullColor.Parse(source.FullColor);
      m_Black.Parse(source.Black);
      m_MonoColor.Parse(source.MonoColor);
      m_NoImage.Parse(source.NoImage);
    }

    /// <summary>
    /// Replaces the whole setting object and accepts null, which ToColorTypeAccount and Parse do
    /// not allow for.
    /// </summary>
    public PrintSideCreditSetting FullColor
    {
      set { m_FullColor = value; }
      get { return m_FullColor; }
    }

    public PrintSideCreditSetting Black
    {
      set { m_Black = value; }
      get { return m_Black; }
    }

    public PrintSideCreditSetting MonoColor
    {
      set { m_MonoColor = value; }
      get { return m_MonoColor;}
    }

    public PrintSideCreditSetting NoImage
    {
      set { m_NoImage = value; }
      get { return m_NoImage;}
    }
  }
}
