/*
 * Pairs a name with a PlcCmds command. AddressStruct keeps arrays of these as SregItem elements in
 * XML configuration, and the empty constructor lets XmlSerializer create instances.
 */
namespace Symerix.PlcDrivers
{
	using System;
  using System.Xml.Serialization;


  /// <summary>
  /// Klasse til en special register konfigurering.
  /// </summary>
  [Serializable]
  public class SReg
  {
    private PlcCmds m_SregCommand;
    private string m_SregName;


    public SReg()
    {
    }


    public SReg(string aTagName, PlcCmds aCommand)
    {
      SregName = aTagName;
      SregCommand = aCommand;
    }


    [XmlElement(ElementName = "SregCommand")]
    public PlcCmds SregCommand
    {
      get { return m_SregCommand; }
      set { m_SregCommand = value; }
    }


    [XmlElement(ElementName = "SregName", IsNullable = true)]
    public string SregName
    {
      get { return m_SregName; }
      set { m_SregName = value; }
    }
  }
}
