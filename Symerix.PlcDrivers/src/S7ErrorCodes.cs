/*
 * Turns numeric status codes from the S7 drivers into readable messages. The named constants cover
 * the PLC result codes 0 to 10, negative codes that the library raises itself, and the ISO
 * transport checksum code. ErrorAsString also recognises hexadecimal PLC codes from 0x8000 to
 * 0xDC01 that have no constant. The switch matches literal numbers rather than the constants, so a
 * changed or added constant needs a matching case to get its message.
 */
using System;

namespace Symerix.PlcDrivers
{
	public class S7ErrorCodes
	{
		/// <summary>
		/// Error code 0.
		/// </summary>
		public const int ResOK = 0;

		/// <summary>
		/// Small positive codes come from the PLC's result. ResOK (0) is the only success value,
		/// and the exchange wrappers compare their result against it.
		/// </summary>
		public const int NoPeripheralAtAddress = 1;
		public const int ItemNotAvailable200 = 3;
		public const int AddressOutOfRange = 5;
		public const int MultipleBitsNotSupported = 6;
		public const int WriteDataSizeMismatch = 7;
		public const int ItemNotAvailable = 10;


		/// <summary>
		/// -56 stands apart from the library's own block below. Its message refers to adapter
		/// initialisation.
		/// </summary>
		public const int InitAdapterFailed = -56;

		// Own error codes, which do not occur in s7 itself
		public const int CannotEvaluatePDU = -123;
		/// <summary>
		/// Library-defined codes run from -123 to -131 in steps of one, then -1024 to -1026, then
		/// -2048. A new code needs a value outside these so that each case label stays distinct.
		/// </summary>
		public const int CPUNoData = -124;
		public const int UnknownError = -125;
		public const int EmptyResultError = -126;
		public const int EmptyResultSetError = -127;
		public const int UnexpectedFunc = -128;
		public const int UnknownDataUnitSize = -129;
		public const int NoBuffer = -130;
		public const int NotAvailableInS5 = -131;
		public const int ShortPacket = -1024;
		public const int Timeout = -1025;
		public const int HardwareException = -1026;
		// ISO Transport
		public const int ChecksumError = -2048; // ISO Checksum error

		/// <summary>
		/// Always returns a non-null text, because the default case supplies a fallback for any
		/// code not listed.
		/// </summary>
		public static string ErrorAsString(int code)
		{
			switch (code)
			{
				case 0:
					return "ok";
				case 1:
					return "No Data from I/O module";
				case 3:
					return "the desired item is not available in the PLC (200 family)";
				case 5:
					return "the desired address is beyond limit for this PLC";
				case 6:
					return "the CPU does not support reading a bit block of length<>1";
				case 7:
					return "Write Data size error";
				case 10:
					return "the desired item is not available in the PLC";
				case -56:
					return "MPI initAdapter() failed";
				case -123:
					return "cannot evaluate the received PDU";
				case -124:
					return "the PLC returned a packet with no Result Data";
				case -125:
					return "the PLC returned an error code not understood by this library";
				case -126:
					return "this Result contains no Data";
				case -127:
					return "cannot work with an undefined Result set";
				case -128: // UnexpectedFunc
					return "Unexpected function code in answer";
				case -129: // UnknownDataUnitSize
					return "PLC responds with an unknown Data HeaderType";
				case -130:
					return "No buffer provided";
				case -131: // NotAvailableInS5
					return "Function not supported for S5";
				case -1024: // ShortPacket
					return "Short packet from PLC";
				case -1025: // Timeout
					return "Timeout when waiting for PLC response";
				case -1026:
					return "Exception when reading/writing to hardware";
				case -2048: // ChecksumError
					return "ISO checksum error";
				// Codes from 0x8000 upward are matched as positive int values; for example, 0x8104
				// is 33028. A code held as a signed 16-bit value would be negative and reach the
				// default case instead.
				case 0x8000:
					return "function already occupied.";
				case 0x8001:
					return "not allowed in current operating status.";
				case 0x8101:
					return "hardware fault.";
				case 0x8103:
					return "object access not allowed.";
				case 0x8104:
					return "context is not supported. Step7 says:Function not implemented or error in telgram.";
				case 0x8105:
					return "invalid address.";
				case 0x8106:
					return "Data HeaderType not supported.";
				case 0x8107:
					return "Data HeaderType not consistent.";
				case 0x810A:
					return "object does not exist.";
				case 0x8301:
					return "insufficient CPU memory ?";
				case 0x8402:
					return "CPU already in RUN or already in STOP ?";
				case 0x8404:
					return "severe error ?";
				case 0x8500:
					return "incorrect PDU size.";
				case 0x8702:
					return "address invalid.";
				// The 0xD0xx messages carry a Step7 prefix. The 0xD2xx cases concern blocks, and
				// the 0xD4xx cases concern SZL and diagnosis requests.
				case 0xD002:
					return "Step7:variant of command is illegal.";
				case 0xD004:
					return "Step7:status for this command is illegal.";
				case 0xD0A1:
					return "Step7:function is not allowed in the current protection level.";
				case 0xD201:
					return "block name syntax error.";
				case 0xD202:
					return "syntax error function parameter.";
				case 0xD203:
					return "syntax error block HeaderType.";
				case 0xD204:
					return "no linked block in storage medium.";
				case 0xD205:
					return "object already exists.";
				case 0xD206:
					return "object already exists.";
				case 0xD207:
					return "block exists in EPROM.";
				case 0xD209:
					return "block does not exist/could not be found.";
				case 0xD20E:
					return "no block present.";
				case 0xD210:
					return "block Number too big.";
				case 0xD240:
					return "Coordination rules were violated.";
				case 0xD241:
					return "Operation not permitted in current protection level.";
				case 0xD242:
					return "protection violation while processing F-blocks. F-blocks can only be processed after password input.";
				case 0xD401:
					return "invalid SZL ID.";
				case 0xD402:
					return "invalid SZL index.";
				case 0xD406:
					return "diagnosis: info not available.";
				case 0xD409:
					return "diagnosis: DP error.";
				case 0xDC01:
					return "invalid BCD code or Invalid time format?";
				// Reached for positive codes such as 2, 4, 8 and 9 and for any negative code not
				// declared above.
				default:
					return "no message defined!";
			}
		}
	}
}
