/*
 * Drives an Omron PLC through ASCII Host Link frames. Each frame is '@', a two-digit unit number
 * and a command code, then decimal address and count or hex data fields. It ends with a
 * two-hex-digit XOR checksum and "*\r". IndPak builds the request in TXbuf and sets bytesExpected
 * from the command. UdPak checks the reply in RXbuf for start character, checksum, end code and
 * length, then decodes the data into the PlcStruc. The send/receive cycle between them runs in the
 * inherited ReadData. Initialisation runs the base start-up and then sends a status-write command
 * to select monitor mode.
 */
namespace Symerix.PlcDrivers
{
  using System;


  /// <summary>
  /// Driver til Omron CV500 serie PLC.
  /// Af design tro vil der, når signaludveksling ikke er i gang  
  /// ikke sendes nogen data. Det er i tråd med Omrons forskrifter.
  /// Derfor vil Etherent delen i PLCen generere en "TCP RST"
  /// efter ret kort tid.
  /// </summary>
  public class OmronHostlink : DriverDef
  {
    public OmronHostlink()
    {
      ActiveDriver = DriverManager.eDriverNames.Omron;
      Settings = new OmronSettings();
    }


    public override void SetupPort(LineMode aMode)
    {
      base.SetupPort(aMode);

      // Records the per-character timeout left by base port setup as OriginalTimeout.
      OriginalTimeout = OneCharSerialTimeout;
    }


    protected override void CreateInitPlcData(ref PlcStruc aInitData)
    {
      // Replaces the init request with a memory read at address 1. Only the register count of the
      // struct passed in is kept, and the new PlcStruc resets plcNr to 0.
      aInitData = new PlcStruc(PlcCmds.READ_PLC_MEM, 1, aInitData.antalRegisters);
    }


    /// <summary>
    /// Initierer kommunikation med PLC. 
    /// Igangsætter PlcMonitoren og udføre et sæt kommandoer, der indstiller 
    /// PLCen til en HostLink mode.
    /// </summary>
    public override bool InitPlcCommunication()
    {

      Logger.Add(DriverManager.DriverNames[(int)DriverManager.eDriverNames.Omron]);

      // Monitor mode is requested only if base initialisation succeeded, and IsOnline reflects
      // both steps.
      bool RetVal = base.InitPlcCommunication();

      if (RetVal)
      {
        // Der delay for at iIsolatoren kan nå klart.
        LandaDex.DelayUtil.DoDelay(150);

        ClearIoBufferRaw();
        RetVal = SelectMonitorMode();
      }
      IsOnline = RetVal;
      return RetVal;

    }


    private static string BeregnFCS(string aData)
    {
      string RetVal;
      byte FCS = 0;      // Frame Checksum

      for (int i = 0; i < aData.Length; i++)
      {
        FCS = (byte)(aData[i] ^ FCS);
      }
      RetVal = FCS.ToString("X");
      RetVal = RetVal.PadLeft(2, '0');

      return RetVal;
    }


    /// <summary>
    /// Indpakning af data (OMRON).
    /// </summary>
    protected override void IndPak(PlcStruc data)
    {
      ushort Ret;
      System.Text.StringBuilder MessBuild = new System.Text.StringBuilder();
      string TmpStr;
      int AddressRegisters;
      int MaxBytes;
      int AntalWords;


      // The address is written in decimal, zero-padded to four digits. PadLeft never truncates, so
      // a value above 9999 produces a longer field.
      AddressRegisters = data.address;
      // The byte count is capped by MaxByteIOTrans. AntalWords is half of it, the word count sent
      // in the frame and used for length checks.
      MaxBytes = GetAntalByteRegistre(data.antalRegisters);
      if (MaxBytes > Settings.Options.MaxByteIOTrans)
        MaxBytes = Settings.Options.MaxByteIOTrans;
      AntalWords = MaxBytes / 2;

      // TXbuf is cleared, then refilled below with the finished ASCII frame. TXlen is set to the
      // frame length.
      ClearTXbuf();
      MessBuild.Append("@");
      // The unit number is sent as two decimal digits, e.g. plcNr 3 becomes "03".
      TmpStr = System.Convert.ToString(data.plcNr);
      TmpStr = TmpStr.PadLeft(2, '0');
      MessBuild.Append(TmpStr);

      switch (data.command)
      {
        case PlcCmds.READ_PLC_MEM:         // 'RD'
        case PlcCmds.READ_PLC_FLOAT:
        case PlcCmds.READ_PLC_STRING:
          MessBuild.Append("RD");
          break;

        case PlcCmds.WRITE_PLC_MEM:        // 'WD'
        case PlcCmds.WRITE_PLC_FLOAT:
        case PlcCmds.WRITE_PLC_STRING:
          MessBuild.Append("WD");
          break;

        case PlcCmds.READ_PLC_IR:          // 'RR'
          MessBuild.Append("RR");
          break;

        case PlcCmds.WRITE_PLC_IR:         // 'WR'
          MessBuild.Append("WR");
          break;

        case PlcCmds.SC_STATUSWRITE:       // 'SC'
          MessBuild.Append("SC02");
          break;

        case PlcCmds.SC_STATUSREAD:       // 'MS'
          MessBuild.Append("MS");
          break;
      }


      switch (data.command)
      {
        case PlcCmds.READ_PLC_MEM:
        case PlcCmds.WRITE_PLC_MEM:
        case PlcCmds.READ_PLC_IR:
        case PlcCmds.WRITE_PLC_IR:
        case PlcCmds.READ_PLC_FLOAT:
        case PlcCmds.WRITE_PLC_FLOAT:
        case PlcCmds.READ_PLC_STRING:
        case PlcCmds.WRITE_PLC_STRING:
          TmpStr = System.Convert.ToString(AddressRegisters);
          TmpStr = TmpStr.PadLeft(4, '0');
          MessBuild.Append(TmpStr);
          break;

        // Status commands carry no address field.
        case PlcCmds.SC_STATUSWRITE:
          break;

        case PlcCmds.SC_STATUSREAD:
          break;
      }


      switch (data.command)
      {
        case PlcCmds.READ_PLC_MEM:
        case PlcCmds.READ_PLC_IR:
        case PlcCmds.READ_PLC_FLOAT:
        case PlcCmds.READ_PLC_STRING:
          // The count field is in words, not bytes. A read reply adds four hex characters per word
          // to 11 fixed characters, so 10 words expect 11 + 40 = 51 bytes.
          TmpStr = System.Convert.ToString(AntalWords);     // In words!!
          TmpStr = TmpStr.PadLeft(4, '0');
          MessBuild.Append(TmpStr);
          bytesExpected = 11 + AntalWords * 4;
          break;

        case PlcCmds.WRITE_PLC_MEM:
        case PlcCmds.WRITE_PLC_IR:
        case PlcCmds.WRITE_PLC_FLOAT:
        case PlcCmds.WRITE_PLC_STRING:
          bytesExpected = 11;
          // Each byte pair becomes four hex digits. BitConverter reads the pair in machine byte
          // order, so on a little-endian host b[0]=0x34, b[1]=0x12 is sent as "1234". Strings are
          // swapped first so their bytes go out in buffer order.
          for (uint i = 0; i < MaxBytes; i += 2)
          {
            Ret = BitConverter.ToUInt16(data.b, (int)i);
            if (data.command == PlcCmds.WRITE_PLC_STRING)
              Ret = LandaDex.PlcValueHelper.SwapBytes(Ret);
            TmpStr = Ret.ToString("X");
            TmpStr = TmpStr.PadLeft(4, '0');
            MessBuild.Append(TmpStr);
          }
          break;

        case PlcCmds.SC_STATUSWRITE:
          bytesExpected = 11;
          break;

        case PlcCmds.SC_STATUSREAD:
          bytesExpected = 15;
          break;
      }

      // The checksum covers everything from '@' to the last field, then "*\r" closes the frame.
      TmpStr = MessBuild.ToString();
      TmpStr = BeregnFCS(TmpStr);
      MessBuild.Append(TmpStr);
      MessBuild.Append("*\r");

      TmpStr = MessBuild.ToString();
      TXlen = TmpStr.Length;

      // Each character is narrowed to one byte; the frame holds only ASCII characters.
      for (int i = 0; i < TXlen; i++)
      {
        System.Buffer.SetByte(TXbuf, i, (byte)TmpStr[i]);
      }
    }


    /// <summary>
    /// Udpakning af data (OMRON).
    /// </summary>
    protected override bool UdPak(PlcStruc data)
    {
      uint ui;
      string ResponceStr;
      byte ErrCode, FCSresult, FCSRec;
      int AntalWordIPlcStruct;
      bool RetVal = false;
      System.Text.Encoding ascii = System.Text.Encoding.ASCII;

      // The length is checked before any indexing into RXbuf.
      if ((RXlen < 0) || (RXlen > RXbuf.Length))
      {
        Logger.Add("Invalid length of recieved data");
        return false;
      }

      // Exactly one stray leading byte is tolerated. If '@' is at index 1, the buffer shifts left
      // by one; anything else is rejected.
      if (RXbuf[0] != '@')
      {
        if ((RXlen > 1) && (RXbuf[1] == '@'))
        {
          System.Array.Copy(RXbuf, 1, RXbuf, 0, RXlen - 1);
          RXlen--;
        }
        else
        {
          Logger.Add("Missing start char @");
          return false;
        }
      }

      // A single trailing NUL beyond the expected length is dropped, so the checksum position at
      // RXlen - 4 lines up.
      if ((RXlen > bytesExpected) && (RXlen > 2) && (RXbuf[RXlen - 1] == 0))
        RXlen--;

      // The word count is recomputed as IndPak computed it, so the reply can be matched to the
      // request.
      int MaxBytes = GetAntalByteRegistre(data.antalRegisters);
      if (MaxBytes > Settings.Options.MaxByteIOTrans)
        MaxBytes = Settings.Options.MaxByteIOTrans;
      int AntalWords = MaxBytes / 2;
      try
      {
        // The received checksum is the two characters before the final two, and the local one
        // covers everything before them. A reply under 4 bytes makes GetString throw, and the
        // catches below turn that into false.
        ResponceStr = ascii.GetString(RXbuf, RXlen - 4, 2);
        FCSRec = byte.Parse(ResponceStr, System.Globalization.NumberStyles.AllowHexSpecifier);
        ResponceStr = ascii.GetString(RXbuf, 0, RXlen - 4);

        // Verificer Frame Checksum
        ResponceStr = BeregnFCS(ResponceStr);
        FCSresult = byte.Parse(ResponceStr, System.Globalization.NumberStyles.AllowHexSpecifier);
        if (FCSresult != FCSRec)
        {
          Logger.Add("CRC error");
          return false;
        }

        // Characters 5-6 hold the PLC end code. Any non-zero value is logged and fails the
        // request.
        ResponceStr = ascii.GetString(RXbuf, 5, 2);
        ErrCode = byte.Parse(ResponceStr, System.Globalization.NumberStyles.AllowHexSpecifier);
        if (ErrCode != 0)
        {
          switch (ErrCode)
          {
            case 0x1:
              Logger.Add("PLC must be in monitor mode");
              break;
            case 0x23:
              Logger.Add("Memory is write protected");
              break;
            default:
              string s = "PLC error code=";
              s += ErrCode.ToString("X");
              Logger.Add(s);
              break;
          }
          return false;
        }

        switch (data.command)
        {
          case PlcCmds.READ_PLC_MEM:
          case PlcCmds.READ_PLC_IR:
          case PlcCmds.READ_PLC_FLOAT:
          case PlcCmds.READ_PLC_STRING:
            // Data words = (RXlen - 11) / 4, e.g. 51 bytes give 10 words. The result must equal
            // the requested word count exactly.
            AntalWordIPlcStruct = ((RXlen - 11) / 4);     // Der returneres antal words.

            if (AntalWordIPlcStruct == AntalWords)
            {
              // Each data byte is two hex characters starting at index 7. Strings are stored in
              // order. Other data is swapped in pairs so "1234" becomes b[0]=0x34, b[1]=0x12,
              // matching the layout IndPak reads when writing.
              bool msbLsbFlag = true;
              for (ui = 0; ui < MaxBytes; ui++)
              {
                ResponceStr = ascii.GetString(RXbuf, 7 + System.Convert.ToInt32(ui * 2), 2);
                ErrCode = byte.Parse(ResponceStr, System.Globalization.NumberStyles.AllowHexSpecifier);
                if (data.command == PlcCmds.READ_PLC_STRING)
                  data.b[ui] = ErrCode;
                else
                {
                  if (msbLsbFlag)
                    data.b[ui + 1] = ErrCode;
                  else data.b[ui - 1] = ErrCode;
                  msbLsbFlag = !msbLsbFlag;
                }
              }
            }
            else
            {
              Logger.Add("Not recieved enough data");
              return false;
            }
            RetVal = true;
            break;

          case PlcCmds.WRITE_PLC_MEM:
          case PlcCmds.WRITE_PLC_IR:
          case PlcCmds.WRITE_PLC_FLOAT:
          case PlcCmds.WRITE_PLC_STRING:
            // Writes succeed on a valid checksum and a zero end code alone; nothing is decoded.
            RetVal = true;
            break;

          case PlcCmds.SC_STATUSWRITE:
            RetVal = true;
            break;

          case PlcCmds.SC_STATUSREAD:
            // The reply must hold at least 6 characters beyond 9 fixed ones, and the request must
            // cover at least 2 words. The two bytes in characters 7-10 then go to b[0] and b[1];
            // otherwise RetVal stays false.
            AntalWordIPlcStruct = (RXlen - 9);
            ResponceStr = ascii.GetString(RXbuf, 5, 2);
            ErrCode = byte.Parse(ResponceStr, System.Globalization.NumberStyles.AllowHexSpecifier);
            if (ErrCode != 0)
            {
              ResponceStr = "PLC error code=";
              ResponceStr += ErrCode.ToString("X");
              Logger.Add(ResponceStr);
              return false;
            }
            if ((AntalWordIPlcStruct >= 6) && (AntalWords >= 2))
            {
              ResponceStr = ascii.GetString(RXbuf, 7, 2);
              data.b[0] = byte.Parse(ResponceStr, System.Globalization.NumberStyles.AllowHexSpecifier);
              ResponceStr = ascii.GetString(RXbuf, 9, 2);
              data.b[1] = byte.Parse(ResponceStr, System.Globalization.NumberStyles.AllowHexSpecifier);
              RetVal = true;
            }
            break;

          default:
            break;
        }
      }
      catch (ArgumentNullException ex)
      {
        // Parse and range errors are logged and leave RetVal false instead of propagating.
        Logger.Add("Error in unpacking recieved data. ", ex.Message);
      }
      catch (ArgumentOutOfRangeException ex)
      {
        Logger.Add("Error in unpacking recieved data. ", ex.Message);
      }
      catch (FormatException ex)
      {
        Logger.Add("Error in unpacking recieved data. ", ex.Message);
      }
      catch (OverflowException ex)
      {
        Logger.Add("Error in unpacking recieved data. ", ex.Message);
      }
      return RetVal;
    }


    /// <summary>
    /// Denne sætter PLC til monitor modet.
    /// </summary>
    protected bool SelectMonitorMode()
    {
      bool RetVal = false;
      // Goes through the inherited ReadData. The request has no address or count field, and
      // success needs a valid checksum and a zero end code.
      PlcStruc tmpPlcStruc = new PlcStruc(PlcCmds.SC_STATUSWRITE, 0, 1);
      RetVal = ReadData(tmpPlcStruc);

      return RetVal;
    }


    /// <summary>
    /// Metoden er kun til test af implementering af funktionen "Status read"
    /// </summary>
    protected bool SelectStatusRead()
    {
      bool RetVal = false;
      PlcStruc tmpPlcStruc = new PlcStruc(PlcCmds.SC_STATUSREAD, 0, 6);
      RetVal = ReadData(tmpPlcStruc);

      if (RetVal)
      {
        Convert.ToString(tmpPlcStruc.b[0]);

        switch (tmpPlcStruc.b[0])
        {
          case 0x0:
            break;
          case 0x1:
            break;
          case 0x2:
            break;
          case 0x3:
            break;
        }
      }
      return RetVal;
    }
  }
}
