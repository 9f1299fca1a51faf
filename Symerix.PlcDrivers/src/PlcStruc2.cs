/*
 * Describes one block of PLC registers (PLC number, start address, register count) with a fixed
 * 260-byte data buffer, and maps flat addresses to register types by numeric range. Both
 * constructors go through Init, so every instance gets a fresh zeroed buffer and PLC number 0.
 */
using System;


namespace Symerix.PlcDrivers
{
  public class PlcStruc2
  {
    public enum PlcRegisterTypes { DM, IR, Float, String, SpecialRegisterRead, SpecialRegisterWrite };

    /// <summary>
    /// Each constant starts a band that runs up to the next one; addresses below 100000 are DM.
    /// </summary>
    public const Int32 IRRegisterStart = 100000;
    public const Int32 FloatRegisterStart = 200000;
    public const Int32 StringRegisterStart = 300000;
    public const Int32 SpecialRegisterReadStart = 900000;
    public const Int32 SpecialRegisterWriteStart = 950000;

    public const Int32 BlokDataSize = 260;

    public Int16 plcNr;
    public Int32 address;
    public Int32 antalRegisters;
    public Byte[] b;

    public PlcStruc2()
    {
      Init(0, 0);
    }

    public PlcStruc2(Int32 aAdresse, Int32 aAntalRegisters)
    {
      Init(aAdresse, aAntalRegisters);
    }


    /// <summary>
    /// One past the last register: address 100 with 10 registers gives 110.
    /// </summary>
    public Int32 LastAddress { get { return address + antalRegisters; } }
    

    private void Init(Int32 aAdresse, Int32 aAntalRegisters)
    {
      // The buffer size is fixed and does not depend on the register count.
      b = new Byte[BlokDataSize];
      plcNr = 0;
      address = aAdresse;
      antalRegisters = aAntalRegisters;
    }


    /// <summary>
    /// Returns the base of the band that holds the address, so subtracting it gives the index
    /// within that band. Example: 200015 gives 200000 and Float. Negative addresses fall into DM
    /// with offset 0.
    /// </summary>
    public static Int32 GetAddressOffset(int aAddress, out PlcRegisterTypes aRegisterType)
    {
      Int32 result = 0;
      aRegisterType = PlcRegisterTypes.DM;
      if (aAddress < IRRegisterStart)
      {
        result = 0;
        aRegisterType = PlcRegisterTypes.DM;
      }
      else if (aAddress < FloatRegisterStart)
      {
        result = IRRegisterStart;
        aRegisterType = PlcRegisterTypes.IR;
      }
      else if (aAddress < StringRegisterStart)
      {
        result = FloatRegisterStart;
        aRegisterType = PlcRegisterTypes.Float;
      }
      else if (aAddress < SpecialRegisterReadStart)
      {
        result = StringRegisterStart;
        aRegisterType = PlcRegisterTypes.String;
      }
      else if (aAddress < SpecialRegisterWriteStart)
      {
        result = SpecialRegisterReadStart;
        aRegisterType = PlcRegisterTypes.SpecialRegisterRead;
      }
      else if (aAddress >= SpecialRegisterWriteStart)
      {
        result = SpecialRegisterWriteStart;
        aRegisterType = PlcRegisterTypes.SpecialRegisterWrite;
      }

      return result;

    }

    public static Int32 GetAddressOffset(int aAddress)
    {
      PlcRegisterTypes OffsetType;
      return GetAddressOffset(aAddress, out OffsetType);
    }


    public void ClearBuffer()
    {
      // Zeroes the existing buffer in place, so any reference to b stays valid.
      Array.Clear(b, 0, b.Length);
    }

  } //class PlcStruc2
} //namespace
