/*
 * Translates between integer register addresses and dotted SLC500 text such as "N.7.12", with an
 * optional bit flag as a last part. The file number is the address divided by 256 and the element
 * is the remainder. PlcAddress2UI removes the register-type offset before splitting, and
 * UI2PlcAddress rebuilds the number from the dotted parts.
 */
using System;

namespace Symerix.PlcDrivers
{
	public class AddressConverterABSLC500: AddressConverterBase 
	{
		public AddressConverterABSLC500(DriverManager aPlc)
			: base(aPlc)
		{	
			IDDM="N";
			IDIR="N";
		}

        public static void AdresseToFile (int aAddr1, out int aDB, out int element)
		{
			// For example, 1805 gives file 7 (1805 / 256) and element 13 (1805 % 256).
			aDB = aAddr1 / 256;
			element = aAddr1 % 256;
		}

		public override string PlcAddress2UI (int aAddress, int aFlag)
		{
			System.Text.StringBuilder sb = new System.Text.StringBuilder (20);
			PlcStruc2.PlcRegisterTypes geTyp ;
			int offs = PlcStruc2.GetAddressOffset (aAddress, out geTyp);
			aAddress -= offs;
			int iDB;
			int iElem;

            switch (geTyp)
			{
				case PlcStruc2.PlcRegisterTypes.DM:
                case PlcStruc2.PlcRegisterTypes.IR:
				case PlcStruc2.PlcRegisterTypes.Float:
				case PlcStruc2.PlcRegisterTypes.String:
				case PlcStruc2.PlcRegisterTypes.SpecialRegisterRead:
				case PlcStruc2.PlcRegisterTypes.SpecialRegisterWrite:
					sb.Append (IDDM);
					AdresseToFile (aAddress, out iDB, out iElem);
					sb.Append (".");
					sb.Append (iDB);
					sb.Append (".");
					sb.Append (iElem);
				break;

			}

			// A negative flag means no bit, so no fourth part is written.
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
			int dbnum = 0;
			int element = 0; 

			string[] splits = aUIAddress.Split ('.');

			// The prefix in the first part is not checked, and input without a second part returns
			// 0.
			if (splits.Length > 1 && !string.IsNullOrEmpty (splits[1]))
			{
				dbnum = Convert.ToInt32 (splits [1]);
				if (splits.Length>2)
				{		
					if (!string.IsNullOrEmpty (splits[2]))
					{			
						element = Convert.ToInt32 (splits [2]);
					}
					if (splits.Length>3 && !string.IsNullOrEmpty (splits[3]))
					{	
						aFlag = Convert.ToInt32 (splits [3]);
					}
				}

				addr = dbnum * 256 + element;
                // Files below 7 are moved into the IR range, so "N.3.5" gives 3*256+5 plus
                // IRRegisterStart.
                if (dbnum < 7) addr += PlcStruc2.IRRegisterStart;
			}

			return addr;
		}

	}
}
