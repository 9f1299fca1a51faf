/*
 * Supplies the DM and IR prefix strings that the shared base conversion uses for Megasquirt 2,
 * VEMS, Modbus and Omron drivers; Modbus uses "D" for both.
 */
namespace Symerix.PlcDrivers
{
	public class AddressConverterMegasquirt2: AddressConverterBase
	{
        public AddressConverterMegasquirt2(DriverManager aPlc)
			: base(aPlc)
		{
			IDDM="Const";
			IDIR="Runtime";
		}
	}

	public class AddressConverterVEMS: AddressConverterBase
	{
        public AddressConverterVEMS(DriverManager aPlc)
			: base(aPlc)
		{
			IDDM="Const";
			IDIR="Runtime";
		}
	}
	
	public class AddressConverterModbus: AddressConverterBase
	{
        public AddressConverterModbus(DriverManager aPlc)
			: base(aPlc)
		{
			IDDM="D";
			IDIR="D";
		}
	}

	public class AddressConverterOmron: AddressConverterBase
	{
        public AddressConverterOmron(DriverManager aPlc)
			: base(aPlc)
		{
			IDDM="DM";
			IDIR="IR";
		}
	}
}
