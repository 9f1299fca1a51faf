using System;
using System.Runtime.InteropServices;

namespace Symerix.PlcDrivers
{
	#region S7OnlineX Interface
	///	<summary>  S7Online for Windows95/98 / NT/2000 / XP </summary>
	public partial class S7OnlineDll : S7Basis
	{

		#region Constructor
		public S7OnlineDll()
		{
			ActiveDriver = DriverManager.eDriverNames.Siemens_Step7_Online_DLL;
			mEmulatedPort = true;
		}
		#endregion

		#region helper
		private static byte[] StructureToByteArray(object obj)
		{
			int len = Marshal.SizeOf(obj);
			byte[] arr = new byte[len];
			IntPtr ptr = Marshal.AllocHGlobal(len);
			Marshal.StructureToPtr(obj, ptr, true);
			Marshal.Copy(ptr, arr, 0, len);
			Marshal.FreeHGlobal(ptr);
			return arr;
		}

		/// <summary>
		/// Copies Marshal.SizeOf(obj) bytes from the start of the array, so a shorter array makes
		/// Marshal.Copy throw.
		/// </summary>
		private static void ByteArrayToStructure(byte[] bytearray, ref object obj)
		{
			int len = System.Runtime.InteropServices.Marshal.SizeOf(obj);
			IntPtr i = System.Runtime.InteropServices.Marshal.AllocHGlobal(len);
			System.Runtime.InteropServices.Marshal.Copy(bytearray, 0, i, len);
			obj = System.Runtime.InteropServices.Marshal.PtrToStructure(i, obj.GetType());
			System.Runtime.InteropServices.Marshal.FreeHGlobal(i);
		}

		/// <summary>
		/// Direct pointer copy, so S7OexchangeBlock must stay blittable. The array is exactly one
		/// block long.
		/// </summary>
		private static unsafe byte[] S7StructToBytes(S7OexchangeBlock aS7struct)
		{
			byte[] result = new byte[sizeof(S7OexchangeBlock)];
			fixed (byte* p = result)
			{
				*((S7OexchangeBlock*)p) = aS7struct;
			}
			return result;
		}
		/// <summary>
		/// Rejects buffers shorter than one block before the pointer read. Any bytes past the block
		/// are ignored.
		/// </summary>
		private static unsafe S7OexchangeBlock BytesToS7Struct(byte[] aBuffer)
		{
			if (aBuffer.Length < sizeof(S7OexchangeBlock))
				throw new ArgumentException();
			S7OexchangeBlock result;
			fixed (byte* p = aBuffer)
			{
				result = *((S7OexchangeBlock*)p);
			}
			return result;
		}

		private void ClearMem(ref byte[] aBuf, int aLen)
		{
			Array.Clear(aBuf, 0, aLen);
		}
		#endregion

		#region Send/Receive

		///	<summary>Sends an exchange block.
		///			</summary>
		///	<param name="aS7struct">	exchange block to send
		///			</param>
		///	<returns>0=OK else error</returns>
		internal int SCP_send(S7OexchangeBlock aS7struct)
		{
			// The header length and payload start are both forced to 80, matching the payload
			// offset in S7OexchangeBlock. Callers cannot override these three fields.
			aS7struct.headerlength = 80;
			aS7struct.allways2 = 0x02;
			aS7struct.payloadStart = 80;
			MsgOut = StructureToByteArray(aS7struct);
			// Only the header plus the payload is sent, not the whole marshalled block. For
			// example, a payloadLength of 28 sends 108 bytes.
			return S7Online.SCP_Send(aS7struct.payloadLength + 80, MsgOut);
		}
		///	<summary>Receives an exchange block.
		///			</summary>
		internal unsafe int SCP_receive(ref S7OexchangeBlock aS7struct)
		{
			int dataLen;
			return S7Online.SCP_Receive(out dataLen, (ushort)sizeof(S7OexchangeBlock), ref aS7struct);
		}
		#endregion

		#region exchange PDU
		internal unsafe int SendMessageS7online(ref S7Basis.PDU aPDU)
		{
			int ret;
			int S7msgOut_len = aPDU.HeaderLen + aPDU.ParamLen + aPDU.DataLen;
			S7OexchangeBlock S7MsgIn = new S7OexchangeBlock();

			// Clears the first PDUstartO bytes (80 after InitAdapter) before the header fields are
			// set. MsgOut must be at least one exchange block long, or BytesToS7Struct throws.
			ClearMem(ref MsgOut, PDUstartO);


			S7OexchangeBlock S7MsgOut = BytesToS7Struct(MsgOut);
			S7MsgOut.field6 = 0x40;
			S7MsgOut.field7 = 0x06;
			S7MsgOut.field8 = 0x4102;
			// Both length fields carry header + parameter + data length, for example 10 + 14 + 4 =
			// 28. The ushort cast wraps above 65535.
			S7MsgOut.validDataLength = (ushort)(S7msgOut_len);
			S7MsgOut.payloadLength = (ushort)(S7msgOut_len);
			S7MsgOut.field10 = 0x01;

			ret = SCP_send(S7MsgOut);
			if (ret == 0)
				ret = S7Online.SCP_Receive(out S7msgOut_len, (ushort)sizeof(S7OexchangeBlock), ref S7MsgIn);
			return ret;
		}

		/// <summary>
		/// Sends the current contents of MsgIn as a block, then replaces MsgIn with the received
		/// 600-byte block. MsgIn must hold at least one block.
		/// </summary>
		internal int GetResponseS7online()
		{
			int ret;
			S7OexchangeBlock S7MsgIn = BytesToS7Struct(MsgIn);

			ret = SCP_send(S7MsgIn);
			if (ret == 0)
			{
				ret = SCP_receive(ref S7MsgIn);
				MsgIn = S7StructToBytes(S7MsgIn);
			}
			return ret;
		}

		///	<summary>Exchange with PLC.  
		///			</summary>
		///	<param name="aPDU">			
		///				</param>
		///	<returns>
		///		  0  if OK
		///		   otherwise error code</returns>
		internal int ExchangeS7online(ref S7Basis.PDU aPDU)
		{
			int errorCode = SendMessageS7online(ref aPDU);
			AnswLen = 0;
			if (errorCode == 0)
				errorCode = GetResponseS7online();
			return errorCode;
		}
		#endregion


		#region S7OnlineX DLL Import
		/// <summary>
		/// Holds one native handle; -1 means not open. All calls go through this handle.
		/// </summary>
		private sealed class ImportS7OnlineDll
		{
			public int Handle
			{
				set { m_Handle = value; }
				get { return m_Handle; }
			}
			private int m_Handle = -1;

			#region init
			[DllImport("S7onlinx.dll", CharSet = CharSet.Ansi, SetLastError = true)]
			private static extern int SCP_open(string aAccessPoint);

			/// <param name="aS7OnlineHandle">s7 online handle</param>
			[DllImport("S7onlinx.dll", CharSet = CharSet.Ansi, SetLastError = true)]
			private static extern int SCP_close(int aS7OnlineHandle);

			[DllImport("S7onlinx.dll", CharSet = CharSet.Ansi, SetLastError = true)]
			private static extern int SCP_get_errno();

			///	<summary>Send. Sends a message.	</summary>
			///	<param name="aS7OnlineHandle">		s7 online handle</param>
			///	<param name="aLen">					Message length</param>
			///	<param name="aBuf">					data per s7connection.
			///		pointer to S7OexchangeBlock</param>
			///	<returns>Errorcode</returns>
			[DllImport("S7onlinx.dll", CharSet = CharSet.Ansi, SetLastError = true)]
			private static extern int SCP_send(int aS7OnlineHandle, int aLen, byte[] aBuf);
			#endregion

			#region General

			#region receive
			[DllImport("S7onlinx.dll", CharSet = CharSet.Ansi, SetLastError = true)]
			private static extern int SCP_receive(int aS7OnlineHandle, ushort aCmd, out int aDataLen, ushort aS7ExchangeSize, ref S7OexchangeBlock aBuf);
			#endregion

			#region	dest param
			[DllImport("S7onlinx.dll", CharSet = CharSet.Ansi, SetLastError = true)]
			private static extern int SetSinecHWnd(int aS7OnlineHandle, IntPtr aWindowHandle);
			#endregion

			#endregion

			internal ImportS7OnlineDll()
			{
			}

			~ImportS7OnlineDll()
			{
				Close();
			}

			#region ACCESS POINT PARAMETER METHODS
			///	<summary>
			///		 The most important part for an MPI connection is the CP type or the protocol driver to be used 
			///		(e.g. via the CP 5611 using the MPI protocol driver) and the physical local mechanics to be used.
			///		  "S7ONLINE"	Protocol driver for MPI-, PPI-, PROFIBUS-, or Ethernet communication. 
			///				</summary>
			///	<param name="aAccessPoint">The access point.
			///				</param>
			///	<param name="aWindowHandle">		notification windows handle.
			///				</param>
			///	<returns>		always true.
			///				</returns>
			internal bool Open(string aAccessPoint, IntPtr aWindowHandle)
			{
				// The errno values read here are discarded, and the return value does not reflect
				// whether SCP_open succeeded. Only Handle >= 0, as tested by IsPortOpen, shows an
				// open access point.
				SCP_get_errno();
				m_Handle = SCP_open(aAccessPoint);
				SCP_get_errno();
				SetSinecHWnd(m_Handle, aWindowHandle);
				return true;
			}

			internal bool Close()
			{
				// Resetting Handle to -1 makes repeated Close calls, including the one from the
				// finalizer, close the handle only once.
				if (m_Handle >= 0)
				{
					SCP_close(m_Handle);
					m_Handle = -1;
				}
				return true;
			}
			#endregion

			#region ACCESS POINT PARAMETER METHODS
			internal int SCP_Get_errno()
			{
				return SCP_get_errno();
			}

			internal int SCP_Send(int aLen, byte[] aBuf)
			{
				return SCP_send(m_Handle, aLen, aBuf);
			}

			internal int SCP_Receive(out int aDataLen, ushort aS7ExchangeSize, ref S7OexchangeBlock aBuf)
			{
				return SCP_receive(m_Handle, 0xFFFF, out aDataLen, aS7ExchangeSize, ref aBuf);
			}


			#endregion
		}
		#endregion

		#region S7 exchange block
		///	<summary> S7 exchange block
		///		 An "S7_exchange_block" is always required to exchange data with a partner. "S7_exchange_block" contains the 80 header bytes required by SCP.					
		///			</summary>
		[StructLayout(LayoutKind.Explicit)]
		public unsafe struct S7OexchangeBlock
		{

			/// <summary>
			/// Offsets follow the 80-byte SCP header, with the payload at offset 80 and 520 bytes
			/// long, so the block is 600 bytes in total. Several ushort fields sit at odd offsets
			/// (5, 19, 21). Changing any offset or placeholder size changes the bytes sent and
			/// received.
			/// </summary>
			[FieldOffset(0)]
			public fixed byte unknown[4];
			[FieldOffset(4)]
			public byte headerlength;
			[FieldOffset(5)]
			public ushort number;
			[FieldOffset(7)]
			public byte allways2;
			[FieldOffset(8)]
			public byte field5;
			[FieldOffset(9)]
			public fixed byte unknown3[3];
			[FieldOffset(12)]
			public byte field6;
			[FieldOffset(13)]
			public byte field7;
			[FieldOffset(14)]
			public ushort field8;      //word - Messagetype
			[FieldOffset(16)]
			public ushort validDataLength;
			[FieldOffset(18)]
			public byte unknown11;
			[FieldOffset(19)]
			public ushort payloadLength;
			[FieldOffset(21)]
			public ushort payloadStart;
			[FieldOffset(23)]
			public fixed byte unknown2[12];
			[FieldOffset(35)]
			public byte field10;
			[FieldOffset(36)]
			public ushort id3;
			[FieldOffset(38)]
			public short functionCode;
			[FieldOffset(40)]
			public fixed byte unknown4[2];
			[FieldOffset(42)]
			public byte field13;
			[FieldOffset(43)]
			public byte field11;
			[FieldOffset(44)]
			public byte field12;
			[FieldOffset(45)]
			public fixed byte unknown6[35];// array[1..35] of byte;
			[FieldOffset(80)]
			public fixed byte payload[520];// array[1..520] of byte
		}
		#endregion

		private S7OexchangeBlock S7MsgIn = new S7OexchangeBlock();
		private S7OexchangeBlock S7MsgOut = new S7OexchangeBlock();

		private ImportS7OnlineDll S7Online;

		#region abstract implementation

		#region communication
		public override bool InitAdapterMPI_Override_And_PPI()
		{
			// PDU start offsets of 80 in both directions line the PDU up with the payload field
			// after the header. The PDU length asked for is the 480 bytes that the receive block
			// asks for, which the 520-byte payload holds.
			NextConnection = 20;

			MaxPDUlength = 480;
			ConnectionNumber = NextConnection;
			PDUnumber = 0xfffe;
			MessageNumber = 0;
			PDUstartI = 80;
			PDUstartO = 80;
			return true;
		}

		public override bool DisconnectAdapterMPI_Override_And_PPI()
		{
			return true;
		}

		public override bool ConnectPLCMPI_Override_And_PPI()
		{
			return ConnectPLCS7online();
		}

		public override bool DisconnectPLCMPI_Override_And_PPI()
		{
			return true;
		}

		internal override bool ExchangeMPI_Override_And_PPI(ref S7Basis.PDU aPDU)
		{
			// Every code other than ResOK becomes false, and the code itself is not returned.
			return (ExchangeS7online(ref aPDU) == S7ErrorCodes.ResOK);
		}
		internal override bool GetResponseMPI_Override_And_PPI()
		{
			return (GetResponseS7online() == S7ErrorCodes.ResOK);
		}
		#endregion

		#region port
		#region Open Port
		public override bool OpenPort(string aPort)
		{
			S7Online = new ImportS7OnlineDll();
			// The port argument is ignored and no notification window is registered. Success shows
			// only through IsPortOpen.
			S7Online.Open("/S7online", IntPtr.Zero);
			return true;
		}

		public override bool OpenPort(string aIpAddress, int aPort)
		{
			return OpenPort("");
		}
		#endregion

		public override bool ClosePort()
		{
			// Requires OpenPort to have run, since S7Online is null before that.
			return (S7Online.Close());
		}


		#region port setting
		public override void SetupPort(DriverDef.LineMode aMode)
		{
		}
		public override bool IsPortOpen
		{
			get
			{
				if ((S7Online != null) && (S7Online.Handle >= 0))
					return true;
				return false;
			}
		}
		#endregion
		#endregion

		#region PLC communication
		public override bool InitPlcCommunication()
		{
			// The library is opened only on the first call. Later calls reuse the existing
			// wrapper, even if its handle is closed.
			if (S7Online == null)
				OpenPort("");
			Logger.Add(DriverManager.DriverNames[(int)DriverManager.eDriverNames.Siemens_Step7_Online_DLL]);
			Logger.Add("Init PLC communication");
			bool res = InitAdapterMPI_Override_And_PPI();
			if (res)
			{
				res = ConnectPLCMPI_Override_And_PPI();
				if (!res)
					Logger.Add("Connect PLC failed!!!!");
			}
			else
				Logger.Add("InitAdapter failed!!!! ");
			IsOnline = res;
			return res;
		}
		#endregion
		#endregion
	}
	#endregion
}
