namespace Symerix.PlcDrivers
{
  using System;
  using System.Runtime.InteropServices;


  /// <summary>
  /// Allen Bradley SLC500 over DF1 full duplex. The frame is DLE STX, the ABslc5ReadWriteCmd
  /// fields in their declared order (write data after them), DLE ETX and the CRC-16 or BCC, as
  /// AllenBradleyDF1Settings.UseCrc says; a DLE inside the frame is sent twice. The PLC accepts
  /// the frame with DLE ACK (DLE NAK asks for it again), then sends its reply frame, which is
  /// accepted the same way.
  /// </summary>
  public class ABSLC500 : DriverDef
  {
    private const byte CMD_TYPED = 0x0F;      // Reply command is CMD_TYPED | 0x40
    private const byte FNC_READ = 0xA2;       // Protected typed logical read, three address fields
    private const byte FNC_WRITE = 0xAA;      // Protected typed logical write, three address fields
    private const byte FILETYPE_INTEGER = 0x89;
    private const byte FILETYPE_FLOAT = 0x8A;
    private const byte FILETYPE_OUTPUT = 0x82; // Files 0..6: O, I, S, B, T, C, R are 0x82..0x88
    private const byte STS_EXTENDED = 0xF0;
    private const int MAX_SEND_TRIES = 3;

    private ushort TransactionNumber;
    private int RequestBytes;
    private byte[] Reply;


    public ABSLC500()
    {
      ActiveDriver = DriverManager.eDriverNames.Allen_Bradley_DF1;
      Settings = new AllenBradleyDF1Settings();
      Reply = new byte[RXsize];
    }


    public override void SetupPort(LineMode aMode)
    {
      base.SetupPort(aMode);

      OriginalTimeout = OneCharSerialTimeout;
    }


    /// <summary>
    /// The init probe reads N7:0, the first integer file; files below 7 are the system files.
    /// </summary>
    protected override void CreateInitPlcData(ref PlcStruc aInitData)
    {
      aInitData = new PlcStruc(PlcCmds.READ_PLC_MEM, 7 * 256, aInitData.antalRegisters);
    }


    private bool UseCrc
    {
      get { return ((AllenBradleyDF1Settings)Settings).UseCrc; }
    }


    private static bool IsWrite(PlcCmds aCmd)
    {
      return aCmd == PlcCmds.WRITE_PLC_MEM || aCmd == PlcCmds.WRITE_PLC_IR ||
        aCmd == PlcCmds.WRITE_PLC_FLOAT || aCmd == PlcCmds.WRITE_PLC_STRING;
    }


    /// <summary>
    /// Indpakning af data (DF1). DM and string addresses are integer file words, IR addresses the
    /// system files 0..6, and the float band F file elements of 4 bytes each.
    /// </summary>
    protected override void IndPak(PlcStruc data)
    {
      int file, element;
      ABslc5ReadWriteCmd cmd = new ABslc5ReadWriteCmd();

      AddressConverterABSLC500.AdresseToFile(data.address, out file, out element);
      RequestBytes = GetAntalByteRegistre(data.antalRegisters);
      switch (data.command)
      {
        case PlcCmds.READ_PLC_IR:
        case PlcCmds.WRITE_PLC_IR:
          cmd.FileType = (byte)(FILETYPE_OUTPUT + file);
          break;
        case PlcCmds.READ_PLC_FLOAT:
        case PlcCmds.WRITE_PLC_FLOAT:
          cmd.FileType = FILETYPE_FLOAT;
          RequestBytes = data.antalRegisters * 4;
          break;
        default:
          cmd.FileType = FILETYPE_INTEGER;
          break;
      }
      if (RequestBytes > Settings.Options.MaxByteIOTrans)
        RequestBytes = Settings.Options.MaxByteIOTrans;

      cmd.DST = (byte)data.plcNr;
      cmd.SRC = ((AllenBradleyDF1Settings)Settings).ThisStation;
      cmd.CMD = CMD_TYPED;
      cmd.STS = 0;
      cmd.TNS = ++TransactionNumber;
      cmd.FNC = IsWrite(data.command) ? FNC_WRITE : FNC_READ;
      cmd.ByteSize = (byte)RequestBytes;
      cmd.FileNo = (byte)file;
      cmd.Element = (byte)element;
      cmd.SubElement = 0;

      // The application data: the command fields, for a write followed by the data, and room
      // for the ETX that the CRC covers.
      int hdrLen = Marshal.SizeOf(cmd);
      int appLen = hdrLen + (IsWrite(data.command) ? RequestBytes : 0);
      byte[] app = new byte[appLen + 1];
      GCHandle h = GCHandle.Alloc(app, GCHandleType.Pinned);
      Marshal.StructureToPtr(cmd, h.AddrOfPinnedObject(), false);
      h.Free();
      if (IsWrite(data.command))
        Buffer.BlockCopy(data.b, 0, app, hdrLen, RequestBytes);

      ClearTXbuf();
      TXlen = 0;
      TXbuf[TXlen++] = (byte)ASCII.DLE;
      TXbuf[TXlen++] = (byte)ASCII.STX;
      byte bcc = 0;
      for (int i = 0; i < appLen; i++)
      {
        TXbuf[TXlen++] = app[i];
        if (app[i] == (byte)ASCII.DLE)
          TXbuf[TXlen++] = app[i];
        bcc += app[i];
      }
      TXbuf[TXlen++] = (byte)ASCII.DLE;
      TXbuf[TXlen++] = (byte)ASCII.ETX;
      if (UseCrc)
      {
        app[appLen] = (byte)ASCII.ETX;
        ushort crc = Modbus.Crc16(app, 0, appLen + 1, 0);
        TXbuf[TXlen++] = (byte)crc;
        TXbuf[TXlen++] = (byte)(crc >> 8);
      }
      else
      {
        TXbuf[TXlen++] = (byte)(-bcc);
      }

      // DLE ACK, then DLE STX, 6 reply bytes, the read data, DLE ETX and the check bytes.
      bytesExpected = 2 + 2 + 6 + (IsWrite(data.command) ? 0 : RequestBytes) + 2 + (UseCrc ? 2 : 1);
    }


    /// <summary>
    /// Takes the frame after DLE STX out of RXbuf into Reply, a doubled DLE as one byte. Returns
    /// the length of the reply, 0 while DLE ETX and the check bytes have not all arrived, -1 on a
    /// CRC or BCC error.
    /// </summary>
    private int UnstuffReply()
    {
      int i = 0;
      int n = 0;
      int checkLen = UseCrc ? 2 : 1;

      while (i + 1 < RXlen && !(RXbuf[i] == (byte)ASCII.DLE && RXbuf[i + 1] == (byte)ASCII.STX))
        i++;
      i += 2;
      while (i + 1 < RXlen && n < Reply.Length - 1)
      {
        if (RXbuf[i] == (byte)ASCII.DLE)
        {
          if (RXbuf[i + 1] == (byte)ASCII.ETX)
          {
            if (i + 2 + checkLen > RXlen)
              return 0;
            if (UseCrc)
            {
              Reply[n] = (byte)ASCII.ETX;
              ushort crc = Modbus.Crc16(Reply, 0, n + 1, 0);
              return (crc == (RXbuf[i + 2] | (RXbuf[i + 3] << 8))) ? n : -1;
            }
            byte bcc = RXbuf[i + 2];
            for (int k = 0; k < n; k++)
              bcc += Reply[k];
            return (bcc == 0) ? n : -1;
          }
          i++;
        }
        Reply[n++] = RXbuf[i++];
      }
      return 0;
    }


    /// <summary>
    /// Udpakning af data (DF1): the reply fields of ABslc5ReadWriteReply, then the read data.
    /// A status other than 0 fails the request; status 0xF0 carries an extended status byte.
    /// </summary>
    protected override bool UdPak(PlcStruc data)
    {
      int replyLen = RXlen;
      GCHandle h = GCHandle.Alloc(Reply, GCHandleType.Pinned);
      ABslc5ReadWriteReply reply = (ABslc5ReadWriteReply)Marshal.PtrToStructure(h.AddrOfPinnedObject(), typeof(ABslc5ReadWriteReply));
      h.Free();

      if (replyLen < 6 || reply.CMD != (CMD_TYPED | 0x40))
      {
        Logger.Add("Unexpected reply");
        return false;
      }
      if (reply.TNS != TransactionNumber)
      {
        Logger.Add("Reply to transaction {0}, expected {1}", reply.TNS, TransactionNumber);
        return false;
      }
      if (reply.STS != 0)
      {
        if (reply.STS == STS_EXTENDED)
          Logger.Add("PLC status={0:X2} extended status={1:X2}", reply.STS, (byte)reply.EXT_STS);
        else
          Logger.Add("PLC status={0:X2}", reply.STS);
        return false;
      }
      if (!IsWrite(data.command))
      {
        if (replyLen - 6 < RequestBytes)
        {
          Logger.Add("Not recieved enough data");
          return false;
        }
        Buffer.BlockCopy(Reply, 6, data.b, 0, RequestBytes);
      }
      return true;
    }


    /// <summary>
    /// One DF1 transaction: the request frame is sent again on DLE NAK, up to three times. The
    /// reply frame is answered DLE ACK when its check is good, otherwise DLE NAK and the request
    /// fails.
    /// </summary>
    public override bool ReadData(PlcStruc data)
    {
      bool result = false;
      byte[] answer = { (byte)ASCII.DLE, (byte)ASCII.ACK };
      try
      {
        ClearIoBufferRaw();
        IndPak(data);
        for (int tries = 0; tries < MAX_SEND_TRIES; tries++)
        {
          ClearRXbuf();
          WriteDataRaw(TXbuf, 0, TXlen);
          RXlen = ReadDataRaw(RXbuf, 0, 2);
          if (RXlen < 2 || RXbuf[1] != (byte)ASCII.NAK)
            break;
          Logger.Add("DLE NAK received");
        }
        if (RXlen < 2 || RXbuf[0] != (byte)ASCII.DLE || RXbuf[1] != (byte)ASCII.ACK)
        {
          DumpBuffers(TXlen, RXlen, (DumpFlags)Settings.Options.DumpOptions);
          Logger.Add("No DLE ACK for the request");
          return false;
        }

        int len;
        while ((len = UnstuffReply()) == 0)
        {
          int got = ReadDataRaw(RXbuf, RXlen, Math.Max(1, bytesExpected - RXlen));
          if (got <= 0)
            break;
          RXlen += got;
        }
        if (len <= 0)
        {
          DumpBuffers(TXlen, RXlen, (DumpFlags)Settings.Options.DumpOptions);
          Logger.Add(len < 0 ? "CRC/BCC error" : "Expected {0}  Received {1}", bytesExpected, RXlen);
          if (len < 0)
          {
            answer[1] = (byte)ASCII.NAK;
            WriteDataRaw(answer, 0, 2);
          }
          return false;
        }
        WriteDataRaw(answer, 0, 2);
        RXlen = len;
        result = UdPak(data);
      }
      catch (PlcDriverException)
      {
        result = false;
      }
      return result;
    }
  }
}
