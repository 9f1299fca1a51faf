namespace Symerix.PlcDrivers
{
  using System;


  /// <summary>
  /// Driver for the VEMS ECU. It talks as MegaSquirt2 does: the 'Q' signature at init, and the
  /// 'r', 'w' and 'b' frames for the constant tables (DM band). Runtime (IR band) reads instead
  /// send 'A', to which the ECU answers its whole realtime block of RealTimeBufSz bytes; the asked
  /// bytes are copied out of it, the IR address being the offset in the block.
  /// </summary>
  public class VEMS : MegaSquirt2
  {
    public VEMS()
    {
      ActiveDriver = DriverManager.eDriverNames.VEMS;
      Settings = new VEMSSettings();
    }

    /// <summary>
    /// VEMSSettings names no runtime table, so IR writes go to the default one.
    /// </summary>
    protected override int RuntimeTableIdx
    {
      get { return RUNTIME_TABLE_IDX; }
    }

    protected override int SelectTableDelay
    {
      get { return ((VEMSSettings)Settings).SelectTableDelay; }
    }

    public override bool ReadData(PlcStruc data)
    {
      if (data == null || data.command != PlcCmds.READ_PLC_IR)
      {
        return base.ReadData(data);
      }

      bool Ret = false;
      if (!GetVersion())
        return Ret;
      ClearIoBufferRaw();
      try
      {
        TXbuf[0] = Convert.ToByte('A');
        TXlen = 1;
        bytesExpected = ((VEMSSettings)Settings).RealTimeBufSz;
        ClearRXbuf();
        RXlen = 0;
        if (WriteDataRaw(TXbuf, 0, TXlen))
        {
          RXlen = ReadDataRaw(RXbuf, 0, bytesExpected);
          if (RXlen >= bytesExpected)
          {
            System.Buffer.BlockCopy(RXbuf, data.address, data.b, 0, GetAntalByteRegistre(data.antalRegisters));
            Ret = true;
          }
          else
          {
            if (RXlen > 0)
            {
              DumpBuffers(TXlen, RXlen, (DumpFlags)Settings.Options.DumpOptions);
            }
            Logger.Add("Expected {0}  Received {1}", bytesExpected, RXlen);
          }
        }
      }
      catch (PlcDriverException)
      {
        // No connection with the ECU.
        Ret = false;
      }
      // As for MegaSquirt2, a failure makes the next request query the signature again.
      if (!Ret)
      {
        Signature = String.Empty;
      }
      return Ret;
    }
  }
}
