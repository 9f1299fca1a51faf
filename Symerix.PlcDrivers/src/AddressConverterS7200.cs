/*
 * Sets the S7-200 prefixes: "VW" for DM registers and "MW" for IR registers.
 */
namespace Symerix.PlcDrivers
{
	public class AddressConverterS7200: AddressConverterBase
	{
        public AddressConverterS7200(DriverManager aPlc)
			: base(aPlc)
		{
			IDDM = "VW";
			IDIR = "MW";
        }

	}
}
