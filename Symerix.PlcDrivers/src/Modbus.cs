namespace Symerix.PlcDrivers
{
  using System;


  /// <summary>
  /// Modbus RTU master. Reads use function 03 (read holding registers) and writes function 16
  /// (write multiple registers); every band addresses the holding registers, as
  /// AddressConverterModbus shows them all as "D". Frames end with the CRC-16, low byte first.
  /// </summary>
  public class Modbus : DriverDef
  {
    private const byte READ_HOLDING_REGISTERS = 0x03;
    private const byte WRITE_MULTIPLE_REGISTERS = 0x10;

    public Modbus()
    {
      ActiveDriver = DriverManager.eDriverNames.Modbus_RTU;
      Settings = new ModbusSettings();
    }


    public override void SetupPort(LineMode aMode)
    {
      base.SetupPort(aMode);

      OriginalTimeout = OneCharSerialTimeout;
    }


    /// <summary>
    /// CRC-16 with the reflected polynomial 0xA001. Modbus starts it at 0xFFFF; DF1 (ABSLC500) at 0.
    /// </summary>
    internal static ushort Crc16(byte[] aBuf, int aOffset, int aLen, ushort aInit)
    {
      ushort crc = aInit;
      for (int i = aOffset; i < aOffset + aLen; i++)
      {
        crc ^= aBuf[i];
        for (int bit = 0; bit < 8; bit++)
        {
          crc = (ushort)(((crc & 1) != 0) ? ((crc >> 1) ^ 0xA001) : (crc >> 1));
        }
      }
      return crc;
    }


    private static bool IsWrite(PlcCmds aCmd)
    {
      return aCmd == PlcCmds.WRITE_PLC_MEM || aCmd == PlcCmds.WRITE_PLC_IR ||
        aCmd == PlcCmds.WRITE_PLC_FLOAT || aCmd == PlcCmds.WRITE_PLC_STRING;
    }


    /// <summary>
    /// Copies words between the PlcStruc buffer (low byte first) and the frame. With
    /// MotorolaByteOrder the frame carries each word high byte first; strings keep the frame's
    /// byte order, as OmronHostlink keeps them. Swap32BitValues exchanges the two words of each
    /// 32-bit value, which only the float band holds throughout.
    /// </summary>
    private void CopyWords(PlcCmds aCmd, byte[] aSrc, int aSrcOffs, byte[] aDest, int aDestOffs, int aBytes)
    {
      ModbusSettings settings = (ModbusSettings)Settings;
      bool swapBytes = settings.MotorolaByteOrder &&
        aCmd != PlcCmds.READ_PLC_STRING && aCmd != PlcCmds.WRITE_PLC_STRING;
      bool swapWords = settings.Swap32BitValues &&
        (aCmd == PlcCmds.READ_PLC_FLOAT || aCmd == PlcCmds.WRITE_PLC_FLOAT);

      for (int i = 0; i < aBytes; i++)
      {
        int j = i;
        if (swapWords && (i / 4 * 4 + 4 <= aBytes))
          j ^= 2;
        if (swapBytes)
          j ^= 1;
        aDest[aDestOffs + j] = aSrc[aSrcOffs + i];
      }
    }


    /// <summary>
    /// Indpakning af data (Modbus RTU).
    /// </summary>
    protected override void IndPak(PlcStruc data)
    {
      int MaxBytes = GetAntalByteRegistre(data.antalRegisters);
      if (MaxBytes > Settings.Options.MaxByteIOTrans)
        MaxBytes = Settings.Options.MaxByteIOTrans;
      int AntalWords = MaxBytes / 2;

      ClearTXbuf();
      TXbuf[0] = (byte)data.plcNr;
      TXbuf[2] = (byte)(data.address >> 8);
      TXbuf[3] = (byte)data.address;
      TXbuf[4] = (byte)(AntalWords >> 8);
      TXbuf[5] = (byte)AntalWords;

      if (IsWrite(data.command))
      {
        // Reply: station, function, address, count and CRC.
        TXbuf[1] = WRITE_MULTIPLE_REGISTERS;
        TXbuf[6] = (byte)(AntalWords * 2);
        CopyWords(data.command, data.b, 0, TXbuf, 7, AntalWords * 2);
        TXlen = 7 + AntalWords * 2;
        bytesExpected = 8;
      }
      else
      {
        // Reply: station, function, byte count, the words and CRC.
        TXbuf[1] = READ_HOLDING_REGISTERS;
        TXlen = 6;
        bytesExpected = 5 + AntalWords * 2;
      }

      ushort crc = Crc16(TXbuf, 0, TXlen, 0xFFFF);
      TXbuf[TXlen++] = (byte)crc;
      TXbuf[TXlen++] = (byte)(crc >> 8);
    }


    /// <summary>
    /// An exception reply (function | 0x80) is 5 bytes, shorter than the reply asked for. It is
    /// handed to UdPak, which logs it and fails the request.
    /// </summary>
    protected override bool ExamineRXbuf(int aBytesExpected)
    {
      return RXlen >= 5 && (RXbuf[1] & 0x80) != 0 &&
        Crc16(RXbuf, 0, 5, 0xFFFF) == 0;
    }


    /// <summary>
    /// Udpakning af data (Modbus RTU).
    /// </summary>
    protected override bool UdPak(PlcStruc data)
    {
      int frameLen = (RXbuf[1] & 0x80) != 0 ? 5 : bytesExpected;

      // The CRC taken over a frame including its own CRC is zero.
      if (RXlen < frameLen || Crc16(RXbuf, 0, frameLen, 0xFFFF) != 0)
      {
        Logger.Add("CRC error");
        return false;
      }
      if (RXbuf[0] != (byte)data.plcNr)
      {
        Logger.Add("Reply from station {0}, expected {1}", RXbuf[0], data.plcNr);
        return false;
      }
      if ((RXbuf[1] & 0x80) != 0)
      {
        switch (RXbuf[2])
        {
          case 1:
            Logger.Add("Modbus exception 1: illegal function");
            break;
          case 2:
            Logger.Add("Modbus exception 2: illegal data address");
            break;
          case 3:
            Logger.Add("Modbus exception 3: illegal data value");
            break;
          case 4:
            Logger.Add("Modbus exception 4: slave device failure");
            break;
          default:
            Logger.Add("Modbus exception {0}", RXbuf[2]);
            break;
        }
        return false;
      }

      if (RXbuf[1] != TXbuf[1])
      {
        Logger.Add("Unexpected function code {0}", RXbuf[1]);
        return false;
      }
      if (RXbuf[1] == READ_HOLDING_REGISTERS)
      {
        if (RXbuf[2] != bytesExpected - 5)
        {
          Logger.Add("Not recieved enough data");
          return false;
        }
        CopyWords(data.command, RXbuf, 3, data.b, 0, RXbuf[2]);
      }
      return true;
    }
  }
}
