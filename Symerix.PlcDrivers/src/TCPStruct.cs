/*
 * Holds the network connection settings: host address string, TCP port, per-character timeout,
 * timeout auto-adjust flag and scan time. Each maps to an XML element for XmlSerializer.
 */
namespace Symerix.PlcDrivers
{
  using System;
  using System.Xml.Serialization;



  /// <summary>
  /// Klassen gemmer alle ethernet relaterede konstanter .
  /// </summary>
  [Serializable]
  public class TCPStruct
  {
    private string m_IPaddress;
    private int m_TCPport;
    private int m_OneCharSerialTimeout;
    private bool m_AutoAdjustTimeout;
    private int m_ScanTime;


    public TCPStruct()
    {
      // Presets auto-adjust, a default port and host, and a 500 ms scan time. OneCharSerialTimeout
      // stays 0 until loaded.
      AutoAdjustTimeout = true;
      TCPport = 4001;
      IPaddress = "192.168.001.230";
      ScanTime = 500;
    }


    /// <summary>
    /// IsNullable makes a null address serialize as an explicit nil element instead of being
    /// omitted.
    /// </summary>
    [XmlElement(ElementName = "IPaddress", IsNullable = true)]
    public string IPaddress
    {
      get { return m_IPaddress; }
      set { m_IPaddress = value; }
    }

    [XmlElement(ElementName = "TCPport")]
    public int TCPport
    {
      get { return m_TCPport; }
      set { m_TCPport = value; }
    }

    [XmlElement(ElementName = "OneCharSerialTimeout")]
    public int OneCharSerialTimeout
    {
      get { return m_OneCharSerialTimeout; }
      set { m_OneCharSerialTimeout = value; }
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
      // The documented 250 ms minimum is not applied by this setter.
      get { return m_ScanTime; }
      set { m_ScanTime = value; }
    }
  }
}
