/*
 * Holds the per-driver configuration that is written to and read from XML: serial and TCP link
 * parameters, transfer sizes and timing options, address block sizes with named special registers,
 * and fields specific to one driver. DriverSetting owns one option, address, serial and TCP
 * object. Each derived class fills these with its protocol's defaults in its constructor and picks
 * timeouts by Win32Kernel.FullFramework(). XmlSerializer runs the parameterless constructor before
 * reading elements, so those defaults remain for any element a file leaves out.
 * GetNumOfPlcAddresses tells callers how many consecutive PLC addresses a value of a given
 * TypeCode takes.
 */
using System;
using System.IO.Ports;
using System.Xml.Serialization;
using LandaDex;

namespace Symerix.PlcDrivers
{
  /// <summary>
  /// Transfer and timing options shared by all drivers. Only DelayBetweenRW and BlocksToRead get
  /// defaults here; the other integers stay 0 until a settings constructor or the XML file sets
  /// them.
  /// </summary>
  [Serializable]
  public class DriverOptionStruct
  {
    private int m_MaxByteIOTrans;
    private int m_ByteIOtransferSz;
    private int m_DumpOptions;
    private int m_ByteSizeAddressing;
    private int m_DelayBetweenRW;
    private uint m_BlocksToRead;
    private bool m_ErrorLoggerDisplayDate;

    public DriverOptionStruct()
    {
      // When Win32Kernel.FullFramework() returns true the defaults are a 50 delay and 4 blocks;
      // otherwise they are 10 and 2.
      if (Win32Kernel.FullFramework())
      {
        m_DelayBetweenRW = 50;
        m_BlocksToRead = 4; // 4 ~ 500 PlcBytes
      }
      else
      {
        m_DelayBetweenRW = 10;
        m_BlocksToRead = 2; // 2 ~ 250 PlcBytes
      }
    }

    [XmlElement(ElementName = "MaxByteIOTrans")]
    public int MaxByteIOTrans
    {
      get { return m_MaxByteIOTrans; }
      set { m_MaxByteIOTrans = value; }
    }

    [XmlElement(ElementName = "ByteIOtransferSz")]
    public int ByteIOtransferSz
    {
      get { return m_ByteIOtransferSz; }
      set { m_ByteIOtransferSz = value; }
    }

    [XmlElement(ElementName = "DumpOptions")]
    public int DumpOptions
    {
      get { return m_DumpOptions; }
      set { m_DumpOptions = value; }
    }

    [XmlElement(ElementName = "ByteSizeAddressing")]
    public int ByteSizeAddressing
    {
      get { return m_ByteSizeAddressing; }
      set { m_ByteSizeAddressing = value; }
    }

    /// <summary>
    /// The element name differs from the property name, so saved files use DelayBetweenReadWrite;
    /// renaming the element stops existing files from loading this value.
    /// </summary>
    [XmlElement(ElementName = "DelayBetweenReadWrite")]
    public int DelayBetweenRW
    {
      get { return m_DelayBetweenRW; }
      set { m_DelayBetweenRW = value; }
    }

    [XmlElement(ElementName = "BlocksToRead")]
    public uint BlocksToRead
    {
      get { return m_BlocksToRead; }
      set { m_BlocksToRead = value; }
    }

    [XmlElement(ElementName = "ErrorLoggerDisplayDate")]
    public bool ErrorLoggerDisplayDate
    {
      get { return m_ErrorLoggerDisplayDate; }
      set { m_ErrorLoggerDisplayDate = value; }
    }

  }  // class

  /// <summary>
  /// Base for every driver's settings. Derived classes add an XmlRoot name, their own serialized
  /// fields and the GetNumOfPlcAddresses mapping that callers depend on.
  /// </summary>
  [Serializable]
  public class DriverSetting
  {
    /// <summary>
    /// The objects are created inline so they exist before any derived constructor writes into
    /// them, because field initializers run before the base and derived constructor bodies.
    /// </summary>
    private DriverOptionStruct m_Options = new DriverOptionStruct();
    private AddressStruct m_AddressInfo = new AddressStruct();
    private SerialStruct m_Serial = new SerialStruct();
    private TCPStruct m_TCP = new TCPStruct();

    public DriverSetting()
    {
    }

    /// <summary>
    /// This value is computed from Options and never stored. It halves the byte transfer size by
    /// integer division, so 24 gives 12 and 25 also gives 12; MegaSquirt2 and VEMS override it.
    /// </summary>
    [XmlIgnore]
    public virtual int PlcReadWriteBlockSize
    {
      get { return Options.ByteIOtransferSz / 2; }
    }

    [XmlElement(ElementName = "Options")]
    public DriverOptionStruct Options
    {
      get { return m_Options; }
      set { m_Options = value; }
    }

    [XmlElement(ElementName = "Serial")]
    public SerialStruct Serial
    {
      get { return m_Serial; }
      set { m_Serial = value; }
    }

    [XmlElement(ElementName = "TCP")]
    public TCPStruct TCP
    {
      get { return m_TCP; }
      set { m_TCP = value; }
    }

    [XmlElement(ElementName = "AddressInfo")]
    public AddressStruct AddressInfo
    {
      get { return m_AddressInfo; }
      set { m_AddressInfo = value; }
    }

    /// <summary>
    /// Every derived settings class overrides this; calling the base version always throws
    /// NotSupportedException.
    /// </summary>
    public virtual int GetNumOfPlcAddresses(TypeCode aValueType)
    {
      throw new NotSupportedException("Not allowed to call base DriverSetting!");
    }

  } // class

  /// <summary>
  /// Unlike the other drivers, it sets neither Serial.Port nor the address block sizes, so those
  /// keep the defaults of SerialStruct and AddressStruct.
  /// </summary>
  [Serializable]
  [XmlRoot(ElementName = "Simulator")]
  public class SimulatorSettings : DriverSetting
  {
    public SimulatorSettings()
    {
      Serial.BaudRate = 9600;
      Serial.DataBits = 8;
      Serial.PortParity = Parity.None;
      Serial.PortStopBits = StopBits.One;
      Serial.PortHandShake = Handshake.None;
      Serial.DiscardNull = false;
      Serial.ReceivedBytesThreshold = 1;
      Serial.OneCharSerialTimeout = 30;
      Options.ByteIOtransferSz = 32;
      Options.MaxByteIOTrans = 56;
      Options.DumpOptions = 0;
      Options.ByteSizeAddressing = 2;
    }

    /// <summary>
    /// 8-bit and 16-bit values, Boolean and String take one address, and 32-bit integers and Single
    /// take two. Any other TypeCode, such as Double or Int64, throws ArgumentOutOfRangeException.
    /// </summary>
    public override int GetNumOfPlcAddresses(TypeCode aValueType)
    {
      int n;
      switch (aValueType)
      {
        case TypeCode.Int16:
        case TypeCode.UInt16:
        case TypeCode.SByte:
        case TypeCode.Byte:
        case TypeCode.Boolean:
          n = 1;
          break;
        case TypeCode.Int32:
        case TypeCode.UInt32:
        case TypeCode.Single:
          n = 2;
          break;
        case TypeCode.String:
          n = 1;
          break;
        default:
          n = 0;
          throw new ArgumentOutOfRangeException("PLC value type unknown.");
      } // switch type

      return n;
    }

  } // class

  /// <summary>
  /// Serial defaults are 7 data bits, even parity and two stop bits. One special register is
  /// defined for reading and one for writing.
  /// </summary>
  [Serializable]
  [XmlRoot(ElementName = "Omron")]
  public class OmronSettings : DriverSetting
  {

    public OmronSettings()
    {
      Serial.Port = 1;
      Serial.BaudRate = 9600;
      Serial.DataBits = 7;
      Serial.PortParity = Parity.Even;
      Serial.PortStopBits = StopBits.Two;
      Serial.PortHandShake = Handshake.None;
      Serial.DiscardNull = true;
      Serial.ReceivedBytesThreshold = 1;
      // Serial and TCP timeouts both depend on the platform check, and the serial value is larger
      // when FullFramework() is false (240 against 60).
      if (Win32Kernel.FullFramework())
      {
        Serial.OneCharSerialTimeout = 60;
        TCP.OneCharSerialTimeout = 80;
      }
      else
      {
        Serial.OneCharSerialTimeout = 240;
        TCP.OneCharSerialTimeout = 120;
      }
      Serial.AutoAdjustTimeout = false;
      Options.ByteIOtransferSz = 24;
      Options.MaxByteIOTrans = 44;
      Options.DumpOptions = 0;
      Options.ByteSizeAddressing = 2;
      // 15000 DM and 100 IR entries; the float and string blocks are empty.
      AddressInfo.NumberOfDM = 15000;
      AddressInfo.NumberOfIR = 100;
      AddressInfo.NumberOfFloat = 0;
      AddressInfo.NumberOfString = 0;
      // The arrays must exist before their entries are assigned. Index 0 holds the only names
      // GetSpecialRegister can return for this driver.
      AddressInfo.SregRead = new SReg[1];
      AddressInfo.SregWrite = new SReg[1];
      AddressInfo.SregRead[0] = new SReg("SC_StatusRead", PlcCmds.SC_STATUSREAD);
      AddressInfo.SregWrite[0] = new SReg("SC_StatusWrite", PlcCmds.SC_STATUSWRITE);
    }

    /// <summary>
    /// Same mapping as the simulator: one address for 8-bit, 16-bit, Boolean and String values, two
    /// for 32-bit integers and Single.
    /// </summary>
    public override int GetNumOfPlcAddresses(TypeCode aValueType)
    {
      int n;
      switch (aValueType)
      {
        case TypeCode.Int16:
        case TypeCode.UInt16:
        case TypeCode.SByte:
        case TypeCode.Byte:
        case TypeCode.Boolean:
          n = 1;
          break;
        case TypeCode.Int32:
        case TypeCode.UInt32:
        case TypeCode.Single:
          n = 2;
          break;
        case TypeCode.String:
          n = 1;
          break;
        default:
          n = 0;
          throw new ArgumentOutOfRangeException("PLC value type unknown.");
      } // switch type

      return n;
    }

  } // class

  /// <summary>
  /// Only DM addresses are configured, since NumberOfIR is 0. This driver adds two byte-order flags
  /// that are stored with the settings.
  /// </summary>
  [Serializable]
  [XmlRoot(ElementName = "Modbus")]
  public class ModbusSettings : DriverSetting
  {
    private bool m_MotorolaByteOrder;
    private bool m_Swap32BitValues;

    public ModbusSettings()
    {
      Serial.Port = 1;
      Serial.BaudRate = 9600;
      Serial.DataBits = 8;
      Serial.PortParity = Parity.Even;
      Serial.PortStopBits = StopBits.One;
      Serial.PortHandShake = Handshake.None;
      Serial.DiscardNull = false;
      Serial.ReceivedBytesThreshold = 1;
      if (Win32Kernel.FullFramework())
      {
        Serial.OneCharSerialTimeout = 80;
        TCP.OneCharSerialTimeout = 80;
      }
      else
      {
        Serial.OneCharSerialTimeout = 240;
        TCP.OneCharSerialTimeout = 120;
      }
      Serial.AutoAdjustTimeout = false;
      Options.ByteIOtransferSz = 24;
      Options.MaxByteIOTrans = 216; // 216 -> 108 PlcBytes
      Options.DumpOptions = 0;
      Options.ByteSizeAddressing = 2;
      AddressInfo.NumberOfDM = 15000;
      AddressInfo.NumberOfIR = 0;
      AddressInfo.NumberOfFloat = 0;
      AddressInfo.NumberOfString = 0;
      // Set through the properties so the defaults are true for MotorolaByteOrder and false for
      // Swap32BitValues until the XML file replaces them.
      MotorolaByteOrder = true;
      Swap32BitValues = false;
    }

    [XmlElement(ElementName = "MotorolaByteOrder")]
    public bool MotorolaByteOrder
    {
      get { return m_MotorolaByteOrder; }
      set { m_MotorolaByteOrder = value; }
    }

    [XmlElement(ElementName = "Swap32BitValues")]
    public bool Swap32BitValues
    {
      get { return m_Swap32BitValues; }
      set { m_Swap32BitValues = value; }
    }

    /// <summary>
    /// Same one-or-two mapping as the Omron and simulator settings; unknown types throw
    /// ArgumentOutOfRangeException.
    /// </summary>
    public override int GetNumOfPlcAddresses(TypeCode aValueType)
    {
      int n;
      switch (aValueType)
      {
        case TypeCode.Int16:
        case TypeCode.UInt16:
        case TypeCode.SByte:
        case TypeCode.Byte:
        case TypeCode.Boolean:
          n = 1;
          break;
        case TypeCode.Int32:
        case TypeCode.UInt32:
        case TypeCode.Single:
          n = 2;
          break;
        case TypeCode.String:
          n = 1;
          break;
        default:
          n = 0;
          throw new ArgumentOutOfRangeException("PLC value type unknown.");
      } // switch type

      return n;
    }


  } // class

  /// <summary>
  /// Defaults are 19200 baud, 32000 DM and 256 IR entries, and float and string blocks of 500 each.
  /// ThisStation, UseCrc and AdjustDF1Timeout are serialized with the settings.
  /// </summary>
  [Serializable]
  [XmlRoot(ElementName = "AllenBradleyDF1")]
  public class AllenBradleyDF1Settings : DriverSetting
  {
    private byte m_ThisStation;
    private bool m_UseCrc;
    private bool m_AdjustDF1Timeout;

    public AllenBradleyDF1Settings()
    {
      Serial.Port = 1;
      Serial.BaudRate = 19200;
      Serial.DataBits = 8;
      Serial.PortParity = Parity.None;
      Serial.PortStopBits = StopBits.One;
      Serial.PortHandShake = Handshake.None;
      Serial.DiscardNull = false;
      Serial.ReceivedBytesThreshold = 1;
      if (Win32Kernel.FullFramework())
      {
        Serial.OneCharSerialTimeout = 80;
        TCP.OneCharSerialTimeout = 80;
      }
      else
      {
        Serial.OneCharSerialTimeout = 240;
        TCP.OneCharSerialTimeout = 120;
      }
      Serial.AutoAdjustTimeout = false;
      Options.ByteIOtransferSz = 40;
      Options.MaxByteIOTrans = 84;
      Options.DumpOptions = 0;
      Options.ByteSizeAddressing = 2;
      AddressInfo.NumberOfDM = 32000;
      AddressInfo.NumberOfIR = 256;
      AddressInfo.NumberOfFloat = 500;
      AddressInfo.NumberOfString = 500;
      // Station 0, CRC on and timeout adjustment off unless the file sets otherwise.
      ThisStation = 0x00;
      AdjustDF1Timeout = false;
      UseCrc = true;
    }

    [XmlElement(ElementName = "ThisStation")]
    public byte ThisStation
    {
      get { return m_ThisStation; }
      set { m_ThisStation = value; }
    }

    [XmlElement(ElementName = "UseCrc")]
    public bool UseCrc
    {
      get { return m_UseCrc; }
      set { m_UseCrc = value; }
    }

    [XmlElement(ElementName = "AdjustDF1Timeout")]
    public bool AdjustDF1Timeout
    {
      get { return m_AdjustDF1Timeout; }
      set { m_AdjustDF1Timeout = value; }
    }

    /// <summary>
    /// This mapping differs from the other word-addressed drivers: Single takes one address, while
    /// Int32 and UInt32 still take two.
    /// </summary>
    public override int GetNumOfPlcAddresses(TypeCode aValueType)
    {
      int n;
      switch (aValueType)
      {
        case TypeCode.Int16:
        case TypeCode.UInt16:
        case TypeCode.SByte:
        case TypeCode.Byte:
          n = 1; // ok
          break;
        case TypeCode.Int32:
        case TypeCode.UInt32:
          n = 2; // ok
          break;
        case TypeCode.Boolean:
          n = 1; // ok
          break;
        case TypeCode.Single:
          n = 1;
          break;
        case TypeCode.String:
          n = 1; // ok
          break;
        default:
          n = 0;
          throw new ArgumentOutOfRangeException("PLC value type unknown.");
      } // switch type

      return n;
    }

  } // class

  /// <summary>
  /// It uses byte addressing (ByteSizeAddressing 1) with 75000 DM entries at 115200 baud.
  /// BlocksToRead is set explicitly, replacing the platform-dependent default from
  /// DriverOptionStruct.
  /// </summary>
  [Serializable]
  [XmlRoot(ElementName = "MegaSquirt2")]
  public class MegaSquirt2Settings : DriverSetting
  {
    private int m_SelectTableDelay;
    private int m_RuntimeTableIdx;

    public MegaSquirt2Settings()
    {
      Serial.Port = 1;
      Serial.BaudRate = 115200;
      Serial.DataBits = 8;
      Serial.PortParity = Parity.None;
      Serial.PortStopBits = StopBits.One;
      Serial.PortHandShake = Handshake.None;
      Serial.DiscardNull = false;
      Serial.ReceivedBytesThreshold = 1;
      if (Win32Kernel.FullFramework())
      {
        Serial.OneCharSerialTimeout = 100; // last delay for one byte now is 5 ms. ok;
        TCP.OneCharSerialTimeout = 100;
      }
      else
      {
        Serial.OneCharSerialTimeout = 240;
        TCP.OneCharSerialTimeout = 120;
      }
      // Only MegaSquirt2 and VEMS set ScanTime here; every other driver keeps the SerialStruct
      // default.
      Serial.ScanTime = 100;
      Serial.AutoAdjustTimeout = false;
      Options.ByteIOtransferSz = 24;
      Options.MaxByteIOTrans = 256; // 256 -> 128 PlcBytes
      Options.DumpOptions = 0;
      Options.ByteSizeAddressing = 1;
      Options.BlocksToRead = 4; // 4: ~500 PlcBytes  6: ~750
      AddressInfo.NumberOfDM = 75000;
      AddressInfo.NumberOfIR = 256;
      AddressInfo.NumberOfFloat = 0;
      AddressInfo.NumberOfString = 0;
      AddressInfo.SregRead = new SReg[1];
      AddressInfo.SregWrite = new SReg[1];
      // As with Omron, index 0 of each array holds the one name resolvable through
      // GetSpecialRegister.
      AddressInfo.SregRead[0] = new SReg("GetVersion", PlcCmds.SC_GETVERSION);
      AddressInfo.SregWrite[0] = new SReg("BurnConstants", PlcCmds.SC_BURN_CONSTANTS);
      m_SelectTableDelay = 70;
      // The default comes from a MegaSquirt2 constant, but the value is serialized and can be
      // replaced per file.
      m_RuntimeTableIdx = MegaSquirt2.RUNTIME_TABLE_IDX;
    }

    [XmlElement(ElementName = "SelectTableDelay")]
    public int SelectTableDelay
    {
      get { return m_SelectTableDelay; }
      set { m_SelectTableDelay = value; }
    }

    [XmlElement(ElementName = "RuntimeTableIdx")]
    public int RuntimeTableIdx
    {
      get { return m_RuntimeTableIdx; }
      set { m_RuntimeTableIdx = value; }
    }

    /// <summary>
    /// This returns the byte transfer size without halving, so 24 stays 24 where the base would
    /// give 12.
    /// </summary>
    public override int PlcReadWriteBlockSize
    {
      get
      {
        return Options.ByteIOtransferSz; // since bytes per byte
      }
    }

    /// <summary>
    /// Counts match byte widths: 1 for Boolean and 8-bit values, 2 for 16-bit, and 4 for 32-bit
    /// integers and Single. String takes 1.
    /// </summary>
    public override int GetNumOfPlcAddresses(TypeCode aValueType)
    {
      int n;

      switch (aValueType)
      {
        case TypeCode.Boolean:
        case TypeCode.SByte:
        case TypeCode.Byte:
          n = 1;
          break;
        case TypeCode.Int16: // 2 bytes
        case TypeCode.UInt16:
          n = 2;
          break;
        case TypeCode.Int32: // 4 bytes
        case TypeCode.UInt32:
        case TypeCode.Single:
          n = 4;
          break;
        case TypeCode.String:
          n = 1;
          break;
        default:
          n = 0;
          throw new ArgumentOutOfRangeException("PLC value type unknown.");
      }

      return n;
    }

  }

  /// <summary>
  /// It uses byte addressing with 4096 DM and 8 IR entries. The local and PLC MPI addresses default
  /// to 0x00 and 0x02 and are stored as LocalMPIAddress and PlcMPIAddress.
  /// </summary>
  [Serializable]
  [XmlRoot(ElementName = "S7200PPI")]
  public class S7200PPISettings : DriverSetting
  {
    private byte m_LocalMPI;
    private byte m_MPIAdr = 0x02;

    public S7200PPISettings()
    {
      Serial.Port = 1;
      Serial.BaudRate = 9600;
      Serial.DataBits = 8;
      Serial.PortParity = Parity.Even;
      Serial.PortStopBits = StopBits.One;
      Serial.PortHandShake = Handshake.None;
      Serial.DiscardNull = false;
      Serial.ReceivedBytesThreshold = 1;
      // These drivers use the longest timeouts in this file, and the TCP value is larger than the
      // serial value on both platforms.
      if (Win32Kernel.FullFramework())
      {
        Serial.OneCharSerialTimeout = 250;
        TCP.OneCharSerialTimeout = 450;
      }
      else
      {
        Serial.OneCharSerialTimeout = 300; // 300 ok
        TCP.OneCharSerialTimeout = 500; // 500 ok
      }
      Serial.AutoAdjustTimeout = false;
      Options.ByteIOtransferSz = 24; // 24 ok
      Options.MaxByteIOTrans = 32;
      Options.DumpOptions = 0;
      Options.ByteSizeAddressing = 1;
      AddressInfo.NumberOfDM = 4096; // fixed
      AddressInfo.NumberOfIR = 8; // fixed
      AddressInfo.NumberOfFloat = 0;
      AddressInfo.NumberOfString = 0;
      m_LocalMPI = 0x00;
      m_MPIAdr = 0x02;
    }

    [XmlElement(ElementName = "LocalMPIAddress")]
    public byte LocalMPI
    {
      get { return m_LocalMPI; }
      set { m_LocalMPI = value; }
    }

    [XmlElement(ElementName = "PlcMPIAddress")]
    public byte MPIAdr
    {
      get { return m_MPIAdr; }
      set { m_MPIAdr = value; }
    }

    /// <summary>
    /// Here even 8-bit and Boolean values take two addresses. 16-bit values take two, 32-bit
    /// integers and Single four, and String one.
    /// </summary>
    public override int GetNumOfPlcAddresses(TypeCode aValueType)
    {
      int n;

      switch (aValueType)
      {
        case TypeCode.Int16:
        case TypeCode.UInt16:
        case TypeCode.SByte:
        case TypeCode.Byte:
        case TypeCode.Boolean:
          n = 2;
          break;
        case TypeCode.Int32:
        case TypeCode.UInt32:
        case TypeCode.Single:
          n = 4;
          break;
        case TypeCode.String:
          n = 1;
          break;
        default:
          n = 0;
          throw new ArgumentOutOfRangeException("PLC value type unknown.");
      } // switch type

      return n;
    }

  } // class

  /// <summary>
  /// Defaults are 38400 baud with odd parity, 32256 DM and 99 IR entries. It adds a ProfiBus speed
  /// and an adapter type, both stored in XML next to the MPI addresses.
  /// </summary>
  [Serializable]
  [XmlRoot(ElementName = "S7300MPI")]
  public class S7300MPISettings : DriverSetting
  {
    private byte m_LocalMPI;
    private byte m_MPIAdr = 0x02;
    private S7Basis.eProfiBusSpeed m_ProfiBusSpeed = S7Basis.eProfiBusSpeed.Speed187k;
    private S7300MPI.eAdapterType m_AdapterType = S7300MPI.eAdapterType.S7_972_0CA23_0XAC;

    public S7300MPISettings()
    {
      Serial.Port = 1;
      Serial.BaudRate = 38400;
      Serial.DataBits = 8;
      Serial.PortParity = Parity.Odd;
      Serial.PortStopBits = StopBits.One;
      Serial.PortHandShake = Handshake.None;
      Serial.DiscardNull = false;
      Serial.ReceivedBytesThreshold = 1;
      if (Win32Kernel.FullFramework())
      {
        Serial.OneCharSerialTimeout = 250;
        TCP.OneCharSerialTimeout = 400;
      }
      else
      {
        Serial.OneCharSerialTimeout = 500;
        TCP.OneCharSerialTimeout = 500;
      }
      Serial.AutoAdjustTimeout = false;
      Options.ByteIOtransferSz = 32;
      Options.MaxByteIOTrans = 84;
      Options.DumpOptions = 0;
      Options.ByteSizeAddressing = 1;
      AddressInfo.NumberOfDM = 32256;
      AddressInfo.NumberOfIR = 99;
      AddressInfo.NumberOfFloat = 0;
      AddressInfo.NumberOfString = 0;
      m_LocalMPI = 0x00;
      m_MPIAdr = 0x02;
      m_ProfiBusSpeed = S7Basis.eProfiBusSpeed.Speed187k;
    }

    [XmlElement(ElementName = "LocalMPIAddress")]
    public byte LocalMPI
    {
      get { return m_LocalMPI; }
      set { m_LocalMPI = value; }
    }

    [XmlElement(ElementName = "PlcMPIAddress")]
    public byte MPIAdr
    {
      get { return m_MPIAdr; }
      set { m_MPIAdr = value; }
    }

    [XmlElement(ElementName = "ProfiBusSpeed")]
    public S7Basis.eProfiBusSpeed ProfiBusSpeed
    {
      get { return m_ProfiBusSpeed; }
      set { m_ProfiBusSpeed = value; }
    }

    /// <summary>
    /// The element name SerialAdapterType differs from the property name, so files must use that
    /// element.
    /// </summary>
    [XmlElement(ElementName = "SerialAdapterType")]
    public S7300MPI.eAdapterType AdapterType
    {
      get { return m_AdapterType; }
      set { m_AdapterType = value; }
    }

    /// <summary>
    /// Same mapping as S7200PPI: two addresses for 8-bit, 16-bit and Boolean values, four for
    /// 32-bit integers and Single, and one for String.
    /// </summary>
    public override int GetNumOfPlcAddresses(TypeCode aValueType)
    {
      int n;

      switch (aValueType)
      {
        case TypeCode.Int16:
        case TypeCode.UInt16:
        case TypeCode.SByte:
        case TypeCode.Byte:
        case TypeCode.Boolean:
          n = 2;
          break;
        case TypeCode.Int32:
        case TypeCode.UInt32:
        case TypeCode.Single:
          n = 4;
          break;
        case TypeCode.String:
          n = 1;
          break;
        default:
          n = 0;
          throw new ArgumentOutOfRangeException("PLC value type unknown.");
      } // switch type

      return n;
    }

  } // class

  /// <summary>
  /// Its only driver-specific field is the PLC MPI address. It is stored under the same
  /// PlcMPIAddress element name as in the two other S7 settings classes.
  /// </summary>
  [Serializable]
  [XmlRoot(ElementName = "S7OnlineDll")]
  public class S7OnlineDllSettings : DriverSetting
  {
    private byte m_MPIAddressPlc = 0x02;

    public S7OnlineDllSettings()
    {
      Serial.Port = 1;
      Serial.BaudRate = 9600;
      Serial.DataBits = 8;
      Serial.PortParity = Parity.Even;
      Serial.PortStopBits = StopBits.One;
      Serial.PortHandShake = Handshake.None;
      Serial.DiscardNull = false;
      Serial.ReceivedBytesThreshold = 1;
      if (Win32Kernel.FullFramework())
      {
        Serial.OneCharSerialTimeout = 100; // last delay for one byte now is 5 ms. ok;
        TCP.OneCharSerialTimeout = 100; // last delay for one byte now is 5 ms. ok;
      }
      else
      {
        Serial.OneCharSerialTimeout = 500;
        TCP.OneCharSerialTimeout = 500;
      }
      Serial.AutoAdjustTimeout = false;
      Options.ByteIOtransferSz = 32;
      Options.MaxByteIOTrans = 84;
      Options.DumpOptions = 0;
      Options.ByteSizeAddressing = 1;
      AddressInfo.NumberOfDM = 32256;
      AddressInfo.NumberOfIR = 99;
      AddressInfo.NumberOfFloat = 0;
      AddressInfo.NumberOfString = 0;
      m_MPIAddressPlc = 0x02;
    }

    [XmlElement(ElementName = "PlcMPIAddress")]
    public byte MPIAddressPlc
    {
      get { return m_MPIAddressPlc; }
      set { m_MPIAddressPlc = value; }
    }

    /// <summary>
    /// Uses the same two/four/one mapping as the other S7 settings, so the same address sizes apply
    /// to all three.
    /// </summary>
    public override int GetNumOfPlcAddresses(TypeCode aValueType)
    {
      int n;

      switch (aValueType)
      {
        case TypeCode.Int16:
        case TypeCode.UInt16:
        case TypeCode.SByte:
        case TypeCode.Byte:
        case TypeCode.Boolean:
          n = 2;
          break;
        case TypeCode.Int32:
        case TypeCode.UInt32:
        case TypeCode.Single:
          n = 4;
          break;
        case TypeCode.String:
          n = 1;
          break;
        default:
          n = 0;
          throw new ArgumentOutOfRangeException("PLC value type unknown.");
      } // switch type

      return n;
    }

  } // class

  /// <summary>
  /// Byte-addressed like MegaSquirt2, with the same special-register names, but with 19200 baud, a
  /// 250-byte transfer size and one block per read.
  /// </summary>
  [Serializable]
  [XmlRoot(ElementName = "VEMS")]
  public class VEMSSettings : DriverSetting
  {
    private int m_SelectTableDelay;
    private int m_RealTimeBufSz;

    public VEMSSettings()
    {
      Serial.Port = 1;
      Serial.BaudRate = 19200;
      Serial.DataBits = 8;
      Serial.PortParity = Parity.None;
      Serial.PortStopBits = StopBits.One;
      Serial.PortHandShake = Handshake.None;
      Serial.DiscardNull = false;
      Serial.ReceivedBytesThreshold = 1;
      if (Win32Kernel.FullFramework())
      {
        Serial.OneCharSerialTimeout = 100; // last delay for one byte now is 5 ms. ok;
        TCP.OneCharSerialTimeout = 100;
      }
      else
      {
        Serial.OneCharSerialTimeout = 240;
        TCP.OneCharSerialTimeout = 120;
      }
      Serial.ScanTime = 250;
      Serial.AutoAdjustTimeout = false;
      // Because PlcReadWriteBlockSize is overridden to skip halving, each block covers 250
      // addresses.
      Options.ByteIOtransferSz = 250;
      Options.MaxByteIOTrans = 256; // 256 -> 128 PlcBytes
      Options.DumpOptions = 0;
      Options.ByteSizeAddressing = 1;
      Options.BlocksToRead = 1;
      AddressInfo.NumberOfDM = 75000;
      AddressInfo.NumberOfIR = 256;
      AddressInfo.NumberOfFloat = 0;
      AddressInfo.NumberOfString = 0;
      AddressInfo.SregRead = new SReg[1];
      AddressInfo.SregWrite = new SReg[1];
      AddressInfo.SregRead[0] = new SReg("GetVersion", PlcCmds.SC_GETVERSION);
      AddressInfo.SregWrite[0] = new SReg("BurnConstants", PlcCmds.SC_BURN_CONSTANTS);
      m_SelectTableDelay = 70;
      // The real-time buffer size defaults to 56 and the table-select delay to 70; both are
      // serialized.
      m_RealTimeBufSz = 56;
    }

    [XmlElement(ElementName = "SelectTableDelay")]
    public int SelectTableDelay
    {
      get { return m_SelectTableDelay; }
      set { m_SelectTableDelay = value; }
    }

    [XmlElement(ElementName = "RealTimeBufSz")]
    public int RealTimeBufSz
    {
      get { return m_RealTimeBufSz; }
      set { m_RealTimeBufSz = value; }
    }

    /// <summary>
    /// Same override as MegaSquirt2: the block size equals ByteIOtransferSz, with no division.
    /// </summary>
    public override int PlcReadWriteBlockSize
    {
      get
      {
        return Options.ByteIOtransferSz; // since bytes per byte
      }
    }

    // what is a 'PlcAddress':  PlcAddress = PlcState[ x ]
    public override int GetNumOfPlcAddresses(TypeCode aValueType)
    {
      // Same byte-width mapping as MegaSquirt2: 1, 2 or 4 addresses by type size, and 1 for
      // String; other types throw ArgumentOutOfRangeException.
      int n;

      switch (aValueType)
      {
        case TypeCode.Boolean:
        case TypeCode.SByte:
        case TypeCode.Byte:
          n = 1;
          break;
        case TypeCode.Int16: // 2 bytes
        case TypeCode.UInt16:
          n = 2;
          break;
        case TypeCode.Int32: // 4 bytes
        case TypeCode.UInt32:
        case TypeCode.Single:
          n = 4;
          break;
        case TypeCode.String:
          n = 1;
          break;
        default:
          n = 0;
          throw new ArgumentOutOfRangeException("PLC value type unknown.");
      }

      return n;
    }

  }

}  // namespace 
