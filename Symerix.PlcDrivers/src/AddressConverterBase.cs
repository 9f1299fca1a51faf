/*
 * Converts between absolute integer PLC addresses and the text addresses users see, written as
 * prefix, dot, index and an optional dot and flag. PlcAddress2UI uses PlcStruc2 to split an
 * address into its register block and an index within that block. UI2PlcAddress parses the text
 * back and adds the IR block start for IR prefixes. Special-register names come from the
 * DriverManager's Settings.AddressInfo, so the settings must be loaded before any conversion.
 */
using System;
using System.Text;
using System.Xml.Serialization;

namespace Symerix.PlcDrivers
{
  public abstract class AddressConverterBase
  {
    protected DriverManager Plc;

    /// <summary>
    /// These are public fields so a derived converter can set its own prefixes in its constructor,
    /// as AddressConverterSimulate does.
    /// </summary>
    public string IDDM = "DM";
    public string IDIR = "IR";

    public AddressConverterBase(DriverManager aPlc)
    {
      Plc = aPlc;
    }

    /// <summary>
    /// The prefix test ignores case, so "dm.3" and "Ir.1" pass and "X.DM" fails; a null argument
    /// throws NullReferenceException.
    /// </summary>
    public bool ValidateUIAddress(string aUIAddress)
    {
      if (aUIAddress.IndexOf(IDDM, StringComparison.CurrentCultureIgnoreCase) == 0) return true;
      if (aUIAddress.IndexOf(IDIR, StringComparison.CurrentCultureIgnoreCase) == 0) return true;
      return false;
    }

    // as defined in 'DriverSettings - Address Information'
    protected virtual string GetSpecialRegister(PlcStruc2.PlcRegisterTypes aRegisterType, int aOffset)
    {
      // Returns the configured name for an absolute special-register address, or an empty string
      // when the index lies past the array. With one SregRead entry, only SpecialRegisterReadStart
      // itself resolves to a name.
      string scmd = string.Empty;
      if (aRegisterType == PlcStruc2.PlcRegisterTypes.SpecialRegisterRead)
      {
        // Special Registers
        aOffset = aOffset - PlcStruc2.SpecialRegisterReadStart;
        if (aOffset < Plc.Settings.AddressInfo.SregRead.Length)
          scmd = Plc.Settings.AddressInfo.SregRead[aOffset].SregName;
      }
      else if (aRegisterType == PlcStruc2.PlcRegisterTypes.SpecialRegisterWrite)
      {
        // Special Registers
        aOffset = aOffset - PlcStruc2.SpecialRegisterWriteStart;
        if (aOffset < Plc.Settings.AddressInfo.SregWrite.Length)
          scmd = Plc.Settings.AddressInfo.SregWrite[aOffset].SregName;
      }
      return scmd;
    }

    public virtual string PlcAddress2UI(int aAddress, int aFlag)
    {
      StringBuilder sb = new StringBuilder(20);
      PlcStruc2.PlcRegisterTypes RegisterType;
      // Offset is the start of the block that holds the address; subtracting it gives the
      // zero-based index the user sees.
      int Offset = PlcStruc2.GetAddressOffset(aAddress, out RegisterType);
      aAddress -= Offset;

      switch (RegisterType) // user interface starts with 0 regardless what PLC-address-block the variable is in
      {
        case PlcStruc2.PlcRegisterTypes.DM:
          sb.Append(IDDM);
          break;
        case PlcStruc2.PlcRegisterTypes.IR:
        case PlcStruc2.PlcRegisterTypes.Float:
        case PlcStruc2.PlcRegisterTypes.String:
          sb.Append(IDIR);
          break;
        case PlcStruc2.PlcRegisterTypes.SpecialRegisterRead:
        case PlcStruc2.PlcRegisterTypes.SpecialRegisterWrite:
          // Adding Offset back restores the absolute address, because GetSpecialRegister subtracts
          // its own start constant. An address with no configured name is shown as an IR entry.
          String scmd = GetSpecialRegister(RegisterType, aAddress + Offset);
          if (scmd != String.Empty)
          {
            sb.Append(scmd);
            return sb.ToString();
          }
          sb.Append(IDIR);
          break;
      }

      sb.Append(".");
      sb.Append(aAddress);
      // A negative flag means there is no bit part: index 5 in DM with flag 3 gives "DM.5.3", and
      // with flag -1 gives "DM.5".
      if (aFlag >= 0)
      {
        sb.Append(".");
        sb.Append(aFlag);
      }
      return sb.ToString();
    }


    public virtual int UI2PlcAddress(string aUIAddress, out int aFlag)
    {
      aFlag = -1; // PLC-flags start with 1
      int Address = 0;

      // "IR.12.3" gives 12 plus IRRegisterStart with flag 3, "DM.7" gives 7 with flag -1, and text
      // without a dot gives 0. A non-numeric part makes Convert.ToInt32 throw FormatException.
      string[] splits = aUIAddress.Split(new char[] {'.'});
      if (splits.Length > 1 && !String.IsNullOrEmpty(splits[1]))
      {
        Address = Convert.ToInt32(splits[1]);
        if (IDIR.IndexOf(splits[0], StringComparison.CurrentCultureIgnoreCase) >= 0) Address += PlcStruc2.IRRegisterStart;
        if (splits.Length > 2 && !String.IsNullOrEmpty(splits[2]))
        {
          aFlag = Convert.ToInt32(splits[2]);
        }
      }

      return Address;
    }

  }

  public class AddressConverterSimulate : AddressConverterBase
  {
    public AddressConverterSimulate(DriverManager aPlc) : base(aPlc)
    {
      // The simulator writes DM addresses as "D.5", and ValidateUIAddress then accepts any text
      // that starts with D.
      IDDM = "D";
      IDIR = "IR";
    }
  }
}
