/*
 * Drives a MegaSquirt-style ECU over a serial or TCP link. It writes raw single-character commands
 * with no framing or checksum. A flat address is split into a table index and an offset within
 * that table. IR commands instead use the runtime table, with the raw address as the offset. Each
 * memory read or write is two writes: a table-select packet from IndPakTableSelect, then an
 * offset/count packet from IndPakData, with a configurable pause between them. The cached
 * Signature from the 'Q' version query also serves as link state. A failed request clears it, so
 * the next call must query the version again before it sends anything else.
 */
namespace Symerix.PlcDrivers
{
  using System;
  using LandaDex;
  using System.Text;


  /// <summary>
  /// Driver til NEC Megasquirt ECU.
  /// Programmeret udfra MS2_Interface_Spec_2.2.doc
  /// </summary>
  public class MegaSquirt2 : DriverDef
  {
    /// <summary>
    /// Interior-register (IR) commands go to the runtime table, using the raw address as the
    /// offset. MegaSquirt2 takes the table from its settings (RuntimeTableIdx); this is the table
    /// for drivers whose settings name none.
    /// </summary>
    internal const byte RUNTIME_TABLE_IDX = 7;
    /// <summary>
    /// Number of bytes requested for the 'Q' reply. The same number is written into data.b[1] when
    /// SC_GETVERSION hands the signature back.
    /// </summary>
    private const byte VERSION_SIGNATURE_LEN = 20;

    /// <summary>
    /// Non-IR addresses map as table = address / TABLE_SZ and offset = address % TABLE_SZ. For
    /// example, address 12345 gives table 2, offset 2345.
    /// </summary>
    public const short TABLE_SZ = 5000;
    /// <summary>
    /// Version text from the last successful 'Q' query. Empty means the link is unconfirmed, and
    /// GetVersion then queries the ECU again.
    /// </summary>
    protected string Signature;
    /// <summary>
    /// Table index computed by the latest IndPakTableSelect call; it is written only there.
    /// </summary>
    private byte newTableIdx;


    public MegaSquirt2()
    {
      ActiveDriver = DriverManager.eDriverNames.MegaSquirt2;
      // An empty signature makes the first GetVersion call actually send 'Q'.
      Signature = String.Empty;
      // The RuntimeTableIdx and SelectTableDelay getters cast Settings to MegaSquirt2Settings. A
      // subclass that installs another settings type must override both.
      Settings = new MegaSquirt2Settings();
    }

    /// <summary>
    /// Taken from the settings; VEMS, whose settings class differs, overrides both.
    /// </summary>
    protected virtual int RuntimeTableIdx
    {
      get { return ((MegaSquirt2Settings)Settings).RuntimeTableIdx; }
    }

    protected virtual int SelectTableDelay
    {
      // Milliseconds that ReadData sleeps between the table-select write and the data write.
      get { return ((MegaSquirt2Settings)Settings).SelectTableDelay; }
    }

    public override void SetupPort(LineMode aMode)
    {
      base.SetupPort(aMode);

      // Records the per-character timeout left by base port setup as OriginalTimeout.
      OriginalTimeout = OneCharSerialTimeout;
    }

    /// <summary>
    /// Initierer kommunikation med PLC. 
    /// Sender et reset signal og dernæst et Q.
    /// Svaret indeholder versionoplysninger, hvor der findes en
    /// versionsnummer.
    /// </summary>
    public override bool InitPlcCommunication()
    {

      Logger.Add(DriverManager.DriverNames[(int)ActiveDriver]);
      Logger.Add("Init communication...");


      bool RetVal;
      int Delay;
      // The doubled timeout applies only during the version queries below. It is restored
      // afterwards whether they succeed or not.
      int originalOneCharSerialTimeout = OneCharSerialTimeout;
      OneCharSerialTimeout *= 2; // Mere end en karakter delay kræves ved initiering.

      // The settle delay before each attempt is 200 ms on the full framework and 300 ms otherwise.
      if (Win32Kernel.FullFramework())
        Delay = 200;
      else Delay = 300;

      DelayUtil.DoDelay(Delay);
      ClearIoBufferRaw();

      // Clearing Signature forces GetVersion to really send 'Q' instead of returning the cached
      // result. Up to three attempts are made, each preceded by the delay.
      Signature = String.Empty;
      RetVal = GetVersion();
      if (!RetVal)
      {
        DelayUtil.DoDelay(Delay);
        RetVal = GetVersion();
        if (!RetVal)
        {
          DelayUtil.DoDelay(Delay);
          RetVal = GetVersion();
        }
      }



      // Auto-adjust comes from the TCP settings when a TCP connection object exists, otherwise
      // from the serial settings.
      AdjustTimeout = (tcp != null ?
        Settings.TCP.AutoAdjustTimeout :
        Settings.Serial.AutoAdjustTimeout);


      OneCharSerialTimeout = originalOneCharSerialTimeout;
      // Der er brugt ekstra lang tid i initiering, for at slukke evt fejlmeddelelse.
      IsOnline = RetVal;
      Logger.Add("GetVersion {0}...", RetVal ? "Succes" : "Failed. ");
      Logger.Add(Signature);
      return RetVal;
    }


    /// <summary>
    /// Returns true at once when a signature is cached. Otherwise it sends the byte 'Q', reads up
    /// to VERSION_SIGNATURE_LEN bytes and keeps the reply as ASCII text in Signature. A
    /// PlcDriverException during the exchange counts as no connection and gives false.
    /// </summary>
    protected bool GetVersion()
    {
      bool RetVal = false;

      if (Signature == String.Empty)
      {
        bytesExpected = VERSION_SIGNATURE_LEN;
        TXbuf[0] = Convert.ToByte('Q');

        try
        {
          ClearIoBufferRaw();
          ClearRXbuf();
          WriteDataRaw(TXbuf, 0, 1);
          RXlen = ReadDataRaw(RXbuf, 0, bytesExpected);

          // A reply of 5 bytes or fewer counts as failure and leaves Signature empty, so the next
          // call retries the query.
          if (RXlen > 5)
          {
            System.Text.Encoding ascii = System.Text.Encoding.ASCII;
            Signature = ascii.GetString(RXbuf, 0, RXlen);
            RetVal = true;
          }
          else
          {
            Logger.Add("GetVersion returned 0 bytes! ");
          }
        }
        catch (PlcDriverException)
        {
          // Der er ingen forbindelse med PLC'en.
          RetVal = false; ;
        }
      }
      else RetVal = true; // Der findes allerede en signatur, hvorfor alt er i orden!
      return RetVal;
    }


    /// <summary>
    /// Sends the three bytes 'b', the unit number and data.b[0], and reads no reply. Success only
    /// means the write went out.
    /// </summary>
    protected bool BurnConstants(PlcStruc data)
    {
      bool RetVal = false;
      TXbuf[0] = Convert.ToByte('b');
      TXbuf[1] = Convert.ToByte(data.plcNr);
      TXbuf[2] = data.b[0];
      TXlen = 3;

      try
      {
        RetVal = WriteDataRaw(TXbuf, 0, TXlen);
      }
      catch (PlcDriverException)
      {
        RetVal = false;
      }
      finally
      {
        // The 200 ms pause follows every burn, failed or not. A failed write clears Signature so
        // the next request re-queries the version.
        DelayUtil.DoDelay(200);
        if (RetVal == false)
          Signature = String.Empty;
      }

      return RetVal;
    }


    /// <summary>
    /// IR commands always target RuntimeTableIdx. Other commands use address / TABLE_SZ, and
    /// Convert.ToByte throws OverflowException if that quotient exceeds 255.
    /// </summary>
    private byte GetTableIdx(PlcStruc data)
    {
      byte RetByte;

      if ((data.command == PlcCmds.READ_PLC_IR) ||
          (data.command == PlcCmds.WRITE_PLC_IR))
      {
        RetByte = Convert.ToByte(RuntimeTableIdx);
      }
      else
      {
        RetByte = Convert.ToByte(data.address / TABLE_SZ);
      }
      return RetByte;
    }


    /// <summary>
    /// IR commands use the raw address, which must fit in a short or Convert.ToInt16 throws. Other
    /// commands use address % TABLE_SZ, which is 0..4999 for non-negative addresses.
    /// </summary>
    private short GetOffset(PlcStruc data)
    {
      short RetVal;
      if ((data.command == PlcCmds.READ_PLC_IR) ||
          (data.command == PlcCmds.WRITE_PLC_IR))
      {
        RetVal = Convert.ToInt16(data.address);
      }
      else
      {
        RetVal = Convert.ToInt16(data.address % TABLE_SZ);
      }
      return RetVal;
    }

    /// <summary>
    /// Builds the 3-byte select packet: the letter 'r' or 'w', the unit number, then the table
    /// index. An index above 15 raises OverflowException, and ReadData does not catch it because it
    /// catches only PlcDriverException.
    /// </summary>
    protected void IndPakTableSelect(PlcStruc data)
    {
      newTableIdx = GetTableIdx(data);
      GetOffset(data);

      TXbuf[1] = Convert.ToByte(data.plcNr);
      TXbuf[2] = newTableIdx;
      TXlen = 3;

      if (newTableIdx > 15)
        throw new OverflowException("TableIdx is out of range [" + newTableIdx.ToString() + "]");

      switch (data.command)
      {
        case PlcCmds.READ_PLC_MEM:
        case PlcCmds.READ_PLC_IR:
        case PlcCmds.READ_PLC_FLOAT:
        case PlcCmds.READ_PLC_STRING:
          TXbuf[0] = Convert.ToByte('r');
          break;

        case PlcCmds.WRITE_PLC_MEM:
        case PlcCmds.WRITE_PLC_IR:
        case PlcCmds.WRITE_PLC_FLOAT:
        case PlcCmds.WRITE_PLC_STRING:
          TXbuf[0] = Convert.ToByte('w');
          break;
      }
    }

    /// <summary>
    /// Overwrites TXbuf with the second packet: a big-endian offset, then a big-endian byte count.
    /// For example, offset 2345 and 8 bytes give 09 29 00 08. Reads expect that many bytes back;
    /// writes append the bytes from data.b and expect none.
    /// </summary>
    protected void IndPakData(PlcStruc data)
    {
      short Antal = Convert.ToInt16(GetAntalByteRegistre(data.antalRegisters));
      short offset = GetOffset(data);

      TXbuf[0] = Convert.ToByte(offset >> 8);
      TXbuf[1] = Convert.ToByte(offset & 0xFF);
      TXbuf[2] = Convert.ToByte(Antal >> 8);
      TXbuf[3] = Convert.ToByte(Antal & 0xFF);

      switch (data.command)
      {
        case PlcCmds.READ_PLC_MEM:
        case PlcCmds.READ_PLC_IR:
        case PlcCmds.READ_PLC_FLOAT:
        case PlcCmds.READ_PLC_STRING:
          bytesExpected = Antal;
          TXlen = 4;
          break;

        case PlcCmds.WRITE_PLC_MEM:
        case PlcCmds.WRITE_PLC_IR:
        case PlcCmds.WRITE_PLC_FLOAT:
        case PlcCmds.WRITE_PLC_STRING:
          // The payload is copied from data.b with no byte swapping, so data.b must already be in
          // the ECU's byte order.
          System.Buffer.BlockCopy(data.b, 0, TXbuf, 4, Antal);
          bytesExpected = 0;
          TXlen = Antal + 4;
          break;
      }
    }

    /// <summary>
    /// For reads, copies the first Antal bytes of RXbuf into data.b; writes need no unpacking. It
    /// always returns true, so the length check happens in ReadData before this call.
    /// </summary>
    protected override bool UdPak(PlcStruc data)
    {
      short Antal;

      Antal = Convert.ToInt16(GetAntalByteRegistre(data.antalRegisters));

      switch (data.command)
      {
        case PlcCmds.READ_PLC_MEM:
        case PlcCmds.READ_PLC_IR:
        case PlcCmds.READ_PLC_FLOAT:
        case PlcCmds.READ_PLC_STRING:
          System.Buffer.BlockCopy(RXbuf, 0, data.b, 0, Antal);
          break;

        case PlcCmds.WRITE_PLC_MEM:
        case PlcCmds.WRITE_PLC_IR:
        case PlcCmds.WRITE_PLC_FLOAT:
        case PlcCmds.WRITE_PLC_STRING:
          break;
      }
      return true;
    }


    protected override void IndPak(PlcStruc data)
    {
      // Not implemented
    }


    /********************************************************************/
    //
    // Med Megasquirt ECU kræves der to kald når der skal læses eller
    // skrives til plc's.
    // Ideen er at, 1. skal RAM tabelen med data i, vælges.
    // Periferienheden sendes derefter et chr(0) (NULL) akn tilbage.
    // Derefter kan data læses eller skrives til.
    //
    public override bool ReadData(PlcStruc data)
    {
      bool Ret = false;
      if (data == null)
      {
        throw new ArgumentNullException("data");
      }
      // Every request starts with GetVersion. With no cached signature it begins with a 'Q' query,
      // and it fails without sending anything if that query fails.
      if (!GetVersion())
        return Ret;
      ClearIoBufferRaw();
      try
      {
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
            // Memory, IR, float and string commands share this path. Reads and writes differ only
            // inside the packers and in whether a reply is read.
            IndPakTableSelect(data);
            ClearRXbuf();
            RXlen = 0;
            Ret = WriteDataRaw(TXbuf, 0, TXlen);
            if (Ret)
            {
              IndPakData(data);
              // Gives the ECU time to act on the table selection before the offset/count packet
              // arrives.
              System.Threading.Thread.Sleep(SelectTableDelay);
              Ret = WriteDataRaw(TXbuf, 0, TXlen);
              
              if (Ret)
              {
                if (data.command == PlcCmds.READ_PLC_FLOAT ||
                    data.command == PlcCmds.READ_PLC_STRING ||
                    data.command == PlcCmds.READ_PLC_IR ||
                    data.command == PlcCmds.READ_PLC_MEM)
                {
                  // A short read still passes if ExamineRXbuf returns true for the expected
                  // length.
                  RXlen = ReadDataRaw(RXbuf, 0, bytesExpected);
                  if (RXlen >= bytesExpected ||
                    ExamineRXbuf(bytesExpected))
                  {
                    Ret = UdPak(data);
                    if (!Ret)
                    {
                      DumpBuffers(TXlen, RXlen, (DumpFlags)Settings.Options.DumpOptions);
                      Logger.Add("Expected {0}  Received {1}", bytesExpected, RXlen);
                    }
                  }
                  else
                  {
                    Ret = false;
                    if (RXlen > 0)
                    {
                      DumpBuffers(TXlen, RXlen, (DumpFlags)Settings.Options.DumpOptions);
                    }
                    Logger.Add("Expected {0}  Received {1}", bytesExpected, RXlen);
                  }
                }
              }
              else
              {
                Logger.Add("Could not write data");
              }
            }
            else
            {
              Logger.Add("Could not select table");
            }
            break;
          case PlcCmds.SC_BURN_CONSTANTS:
            // Burn requests bypass table selection and use the single packet from BurnConstants.
            Ret = BurnConstants(data);
            break;

          case PlcCmds.SC_GETVERSION:
            // Clearing the cache makes this a real round trip. The reply goes into data.b from
            // index 2, after a 0 byte and the requested length. The copy is clamped to the
            // received length and to both buffers.
            Signature = String.Empty;
            Ret = GetVersion();
            if (Ret)
            {
              System.Buffer.BlockCopy(RXbuf, 0, data.b, 2, Math.Min(RXlen, Math.Min(RXbuf.Length, data.b.Length - 2)));
              data.b[0] = 0;
              data.b[1] = VERSION_SIGNATURE_LEN;
            }
            break;
        }
      }
      catch (PlcDriverException)
      {
        // Der er ingen forbindelse med PLC'en.
        Ret = false; ;
      }
      // Any failure, including a caught PlcDriverException, clears the signature so the next call
      // re-checks the link with 'Q'.
      if (!Ret)
      {
        Signature = String.Empty;
      }
      return Ret;
    }
  }
}
