/*
 * Holds serial-line start-up settings as plain properties. Each property maps to an XML element of
 * the same name, so XmlSerializer can load or save the whole set. Nothing here validates or
 * clamps: a value read from XML is stored as given.
 */
namespace Symerix.PlcDrivers
{
  using System;
  using System.IO.Ports;
  using System.Xml.Serialization;



  /// <summary>
  /// Denne klasse indeholder alle serielle opstartsdata der i øvrigt kan
  /// læses i udfra XML.
  /// </summary>
  [Serializable]
  public class SerialStruct
  {
    private int m_Port;
    private int m_BaudRate;
    private int m_DataBits;
    private Parity m_PortParity;
    private StopBits m_PortStopBits;
    private Handshake m_PortHandShake;
    private bool m_DiscardNull;
    private int m_ReceivedBytesThreshold;
    private int m_OneCharSerialTimeout;
    private bool m_AutoAdjustTimeout;
    private int m_ScanTime;
    private int m_Win32ReadTimeout;
    private int m_Win32WriteTimeout;


    public SerialStruct()
    {
      // Only four values get defaults. Port, baud rate, data bits, byte threshold and
      // OneCharSerialTimeout stay 0, and DiscardNull stays false. Parity, stop bits and handshake
      // keep their enum's zero value until loaded from XML.
      AutoAdjustTimeout = true;
      ScanTime = 500;
      // The two Win32 timeouts are the only timeouts preset here; OneCharSerialTimeout starts at
      // 0.
      Win32ReadTimeout = 0x2BC;
      Win32WriteTimeout = 0x5DC;
    }


    [XmlElement(ElementName = "Port")]
    public int Port
    {
      get { return m_Port; }
      set { m_Port = value; }
    }

    [XmlElement(ElementName = "BaudRate")]
    public int BaudRate
    {
      get { return m_BaudRate; }
      set { m_BaudRate = value; }
    }

    [XmlElement(ElementName = "DataBits")]
    public int DataBits
    {
      get { return m_DataBits; }
      set { m_DataBits = value; }
    }

    [XmlElement(ElementName = "PortParity")]
    public Parity PortParity
    {
      get { return m_PortParity; }
      set { m_PortParity = value; }
    }

    [XmlElement(ElementName = "PortStopBits")]
    public StopBits PortStopBits
    {
      get { return m_PortStopBits; }
      set { m_PortStopBits = value; }
    }

    [XmlElement(ElementName = "PortHandShake")]
    public Handshake PortHandShake
    {
      get { return m_PortHandShake; }
      set { m_PortHandShake = value; }
    }

    [XmlElement(ElementName = "DiscardNull")]
    public bool DiscardNull
    {
      get { return m_DiscardNull; }
      set { m_DiscardNull = value; }
    }

    [XmlElement(ElementName = "ReceivedBytesThreshold")]
    public int ReceivedBytesThreshold
    {
      get { return m_ReceivedBytesThreshold; }
      set { m_ReceivedBytesThreshold = value; }
    }

    [XmlElement(ElementName = "OneCharSerialTimeout")]
    public int OneCharSerialTimeout
    {
      get { return m_OneCharSerialTimeout; }
      set { m_OneCharSerialTimeout = value; }
    }

    [XmlElement(ElementName = "Win32WriteTimeout")]
    public int Win32WriteTimeout
    {
      get { return m_Win32WriteTimeout; }
      set { m_Win32WriteTimeout = value; }
    }

    [XmlElement(ElementName = "Win32ReadTimeout")]
    public int Win32ReadTimeout
    {
      get { return m_Win32ReadTimeout; }
      set { m_Win32ReadTimeout = value; }
    }

    [XmlElement(ElementName = "AutoAdjustTimeout")]
    public bool AutoAdjustTimeout
    {
      get { return m_AutoAdjustTimeout; }
      set { m_AutoAdjustTimeout = value; }
    }

    /// <summary>
    /// Tiden i ms før, der startes en ny læseoperation (min 250 ms).
    /// </summary>
    [XmlElement(ElementName = "ScanTime")]
    public int ScanTime
    {
      // The documented 250 ms minimum is not applied by this setter; any value is stored.
      get { return m_ScanTime; }
      set { m_ScanTime = value; }
    }
  }
}
