/*
 * Carries one driver request: command, unit number, start address, register count, and a buffer b.
 * Data to write is placed in b, and read data comes back in b.
 */
namespace Symerix.PlcDrivers
{

  /// <summary>
  /// Anvendes til kommunikation med PLC'en. 
  /// </summary>
  public class PlcStruc
  {
    public const int BlokDataSize = 260;

    public PlcCmds command;
    public short plcNr;
    public int address;
    public int antalRegisters;
    public byte[] b;


    public PlcStruc()
    {
      Init(PlcCmds.NONE, 0, 0);
    }


    public PlcStruc(PlcCmds aCommand, int aAdresse, int aAntalRegisters)
    {
      Init(aCommand, aAdresse, aAntalRegisters);
    }


    private void Init(PlcCmds aCommand, int aAdresse, int aAntalRegisters)
    {
      // Every constructor allocates a fresh 260-byte buffer and sets plcNr to 0. ClearBuffer
      // zeroes the buffer in place.
      b = new byte[BlokDataSize];
      command = aCommand;
      plcNr = 0;
      address = aAdresse;
      antalRegisters = aAntalRegisters;
    }


    public void ClearBuffer()
    {
      System.Array.Clear(b, 0, b.Length);
    }
  }
}
