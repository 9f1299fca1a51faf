/*
 * Converts between integer addresses and S7-300 text such as "DB.2.44" or "FW.48". DM-style
 * registers map to a one-based block number (address / 256 + 1) and an element (address % 256). IR
 * registers print as the prefix followed by the raw offset. An optional bit flag is appended, or
 * parsed from the last part. UI2PlcAddress removes the +1 again, so the two methods map back to
 * the same address.
 */
using System;

namespace Symerix.PlcDrivers
{
	public class AddressConverterS7300 : AddressConverterBase
	{
		public AddressConverterS7300 (DriverManager aPlc) 
            :  base(aPlc)
        {
			IDDM="DB";
			IDIR="FW";

        }  

        
  
        public static void AdresseToFile (int aAddr1, out ushort aDB, out ushort aElement)
		{
			int db   = aAddr1 / 256;
			int elem = aAddr1 % 256;

            // For example, 300 gives block 2 (300 / 256 + 1) and element 44. The byte cast keeps
            // block numbers correct only below address 65280.
            aDB = (byte)(db + 1);
            aElement = (byte)elem;
        }

		public override string PlcAddress2UI (int aAddress, int aFlag)
		{
			System.Text.StringBuilder sb = new System.Text.StringBuilder (20);
			PlcStruc2.PlcRegisterTypes geTyp ;
			int offs = PlcStruc2.GetAddressOffset (aAddress, out geTyp);
			aAddress -= offs;

            ushort db;
            ushort element;

            switch (geTyp)
			{
				case PlcStruc2.PlcRegisterTypes.DM:
				case PlcStruc2.PlcRegisterTypes.Float:
				case PlcStruc2.PlcRegisterTypes.String:
				case PlcStruc2.PlcRegisterTypes.SpecialRegisterRead:
				case PlcStruc2.PlcRegisterTypes.SpecialRegisterWrite:
					sb.Append (IDDM);
                    AdresseToFile (aAddress, out db, out element);
                    sb.Append (".");
                    sb.Append (db);
                    sb.Append (".");
                    sb.Append (element);
				break;
                case PlcStruc2.PlcRegisterTypes.IR:
                    sb.Append (IDIR);
                    sb.Append (".");
                    sb.Append (aAddress);
                    break;
           		}

			if (aFlag >=0)
			{
				sb.Append (".");
				sb.Append(aFlag);
			}
			
			return sb.ToString ();
		}

		public override int UI2PlcAddress (string aUIAddress, out int aFlag)
		{
			aFlag = -1; 
			int addr = 0;
			int iDB = 0;
            int iElement = 0;

            string[] splits = aUIAddress.Split ('.');

			//DB1.48
			if (splits.Length>1)
			{		
				if (!string.IsNullOrEmpty (splits[1]))
				{			
					iDB = Convert.ToInt32 (splits [1]);
				}
				if (splits.Length>2)
				{	
					if (!string.IsNullOrEmpty (splits[2]))
					{
						iElement = Convert.ToInt32 (splits [2]);
					}
                    // This tests whether the first part occurs within IDDM, ignoring case, so
                    // "db", "D" and "DB" all select data-block parsing.
                    if (IDDM.IndexOf(splits[0], StringComparison.InvariantCultureIgnoreCase)>=0)
                    {
                        if (splits.Length > 3 && !string.IsNullOrEmpty(splits[3]))
                        {
                            aFlag = Convert.ToInt32(splits[3]);
                        }
                        // This removes the +1 added by AdresseToFile, so "DB.2.44" gives
                        // (2-1)*256+44 = 300.
                        iDB--;
                        addr = iDB * 256 + iElement;
                    }
                    else
                    {
                        // For a non-DB prefix the second part is the input word and the third the
                        // bit flag, so "FW.48.3" gives 100048 with flag 3.
                        addr = iDB + PlcStruc2.IRRegisterStart;

                        aFlag = iElement;
                    }
				}
				else if (IDDM.IndexOf(splits[0], StringComparison.InvariantCultureIgnoreCase) < 0)
				{
					addr = iDB + PlcStruc2.IRRegisterStart;
				}
			}

			return addr;
		}

	}
}
