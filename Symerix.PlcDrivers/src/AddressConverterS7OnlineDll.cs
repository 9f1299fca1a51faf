/*
 * Reuses the S7-300 address conversion unchanged, adding no prefixes or overrides.
 */
namespace Symerix.PlcDrivers
{
	public class AddressConverterS7OnlineDll: AddressConverterS7300
	{
        public AddressConverterS7OnlineDll(DriverManager aPlc)
			: base(aPlc)
		{
		}
	}
}
