namespace Symerix.PlcDrivers
{
  using System;
  using System.Xml.Serialization;


  /// <summary>
  /// Denne klasse indeholder oplysninger om hvor mange adresser, der skal læses
  /// fra og skrives til for de forskellige memory typer.
  /// </summary>
  [Serializable]
  public class AddressStruct
  {
    private int m_NumberOfDM;
    private int m_NumberOfIR;
    private int m_NumberOfFloat;
    private int m_NumberOfString;

    /// <summary>
    /// Kommandoen der skal læse fra specialregistrene (SC = Special Command)
    /// </summary>
    [XmlArrayAttribute(IsNullable = true)]
    [XmlArrayItem(ElementName = "SregItem")]
    public SReg[] SregRead;

    /// <summary>
    /// Kommandoen der skal skrive til specialregistrene.
    /// </summary>
    [XmlArrayAttribute(IsNullable = true)]
    [XmlArrayItem(ElementName = "SregItem")]
    public SReg[] SregWrite;


    /// <summary>
    /// These defaults apply when the XML omits an element, since XmlSerializer constructs the
    /// object first and then overwrites only the elements present.
    /// </summary>
    public AddressStruct()
    {
      m_NumberOfDM = 15000;
      m_NumberOfIR = 100; //==7100-7200
      m_NumberOfFloat = 50; // Floats therfor anvendes DM Adrr til at holde styr på baseaddress
      //vedr. udlæsning fra PLC'en.
      m_NumberOfString = 50;
    }


    [XmlElement(ElementName = "NumberOfDM")]
    public int NumberOfDM
    {
      get { return m_NumberOfDM; }
      set { m_NumberOfDM = value; }
    }


    [XmlElement(ElementName = "NumberOfIR")]
    public int NumberOfIR
    {
      get { return m_NumberOfIR; }
      set { m_NumberOfIR = value; }
    }


    [XmlElement(ElementName = "NumberOfFloat")]
    public int NumberOfFloat
    {
      get { return m_NumberOfFloat; }
      set { m_NumberOfFloat = value; }
    }


    [XmlElement(ElementName = "NumberOfString")]
    public int NumberOfString
    {
      get { return m_NumberOfString; }
      set { m_NumberOfString = value; }
    }
  }
}
