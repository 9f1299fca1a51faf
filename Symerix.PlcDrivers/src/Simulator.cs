/*
 * Simulates a PLC with a 32000-word memory array in place of a physical connection. ReadData
 * copies words between this array and the request buffer for read and write commands. Once per
 * change of the wall-clock second it calls Incrediment, which steps ten simulated values and two
 * flag words. The port is only a boolean flag, and InitPlcCommunication goes online without
 * checking it.
 */
using System;
using System.Text;

namespace Symerix.PlcDrivers
{
	public class Simulator : DriverDef
	{
		/// <summary>
		/// Number of simulated values, held at DM addresses 30 to 39, each with a matching entry in
		/// incrediments.
		/// </summary>
		private const int SIMULATE_DM = 10;
		/// <summary>
		/// Flag word addresses 20 to 23. Incrediment writes only the first two.
		/// </summary>
		private const int SIMULATE_FLAGS = 4;
		/// <summary>There is no physical port.. only a simulated one.
		/// </summary>
		private bool mSimulatedPortHandle;

		/// <summary>Simulated DM in Omron syntax
		/// </summary>
		private short[] DM;


		/// <summary>Addr i DM
		/// </summary>
		private short[] simAddr;

		private short[] incrediments;
		private short[] flags;
		/// <summary>
		/// Toggled on each Incrediment call, so values advance on every second call only.
		/// </summary>
		private bool _kflag;
		/// <summary>
		/// Bit index shared by both flag words. It cycles 1..15 and then 0.
		/// </summary>
		private ushort flagNr;
		public Simulator()
			: base()
		{
			mEmulatedPort = true;
			mSimulatedPortHandle = false;
			Settings = new SimulatorSettings();
			short SimulMaxAddr = 32000;
			DM = new short[SimulMaxAddr];
			simAddr = new short[SIMULATE_DM];
			for (int i = 0; i < SIMULATE_DM; i++)
			{
				simAddr[i] = (short)(i + 30);
			}
			flags = new short[SIMULATE_FLAGS];
			for (int i = 0; i < SIMULATE_FLAGS; i++)
			{
				flags[i] = (short)(20 + i);
			}

			incrediments = new short[SIMULATE_DM];
			incrediments[0] = 250;
			incrediments[1] = 100;
			incrediments[2] = 1;
			incrediments[3] = 10;
			incrediments[4] = 250;
			incrediments[5] = 1;
			incrediments[6] = 1;
			incrediments[7] = 12;
			incrediments[8] = 285;
			incrediments[9] = 1;
		}

		protected override void IndPak(PlcStruc data)
		{
		}

		protected override bool UdPak(PlcStruc data)
		{
			return true;
		}

		/// <summary>
		/// Second of the last tick. Because it starts at 0, a first call during second 0 does not
		/// tick.
		/// </summary>
		int last;
		internal void Incrediment()
		{
			if (_kflag)
			{
				for (int i = 0; i < SIMULATE_DM; i++)
				{
					// Step sizes are chosen so that no sum overflows a short. The largest value
					// before a step is 30000, and 30000 + 250 = 30250.
					DM[simAddr[i]] += incrediments[i];
				}
				flagNr++;
				if (flagNr > 15)
					flagNr = 0;
				// Once flagNr reaches 15, 1 << 15 cast to short gives -32768.
				DM[flags[0]] = (short)(1 << flagNr);
				DM[flags[1]] = (short)(1 << flagNr);
				_kflag = false;
			}
			else
				_kflag = true;
			// Wrap limits are checked on every call. For example, DM[30] grows by 250 per step,
			// reaches 10000 after 40 steps, and is reset to 0.
			if (DM[simAddr[0]] > 9999)
				DM[simAddr[0]] = 0;
			if (DM[simAddr[1]] > 9999)
				DM[simAddr[1]] = 0;
			if (DM[simAddr[2]] > 100)
				DM[simAddr[2]] = 0;
			if (DM[simAddr[3]] > 1000)
				DM[simAddr[3]] = 0;
			if (DM[simAddr[4]] > 30000)
				DM[simAddr[4]] = 0;
			// These values swing between a negative and a positive bound. DM[35] counts -10..10 in
			// steps of 1.
			if (DM[simAddr[5]] > 10)
				DM[simAddr[5]] = -10;
			if (DM[simAddr[6]] > 30)
				DM[simAddr[6]] = -30;
			if (DM[simAddr[7]] > 100)
				DM[simAddr[7]] = -100;
			if (DM[simAddr[8]] > 2000)
				DM[simAddr[8]] = -2000;
			DateTime t = DateTime.Now;
			// A clock stamp of minute*100+second; at mm:ss 34:56 this gives 3456, and the maximum
			// is 5959.
			DM[simAddr[9]] = Convert.ToInt16((t.Minute * 100) + t.Second);
		}

		#region communication
		public override bool ReadData(PlcStruc data)
		{
			if (data == null)
			{
				throw new ArgumentNullException("data");
			}
			// number of byte to read in this packag.
			int n = GetAntalByteRegistre(data.antalRegisters);
			// The byte count is capped, and only whole words are moved (n / 2), so an odd trailing
			// byte is skipped.
			if (n > Settings.Options.MaxByteIOTrans)
				n = Settings.Options.MaxByteIOTrans;

			switch (data.command)
			{
				case PlcCmds.READ_PLC_MEM:
				case PlcCmds.READ_PLC_IR:
				case PlcCmds.READ_PLC_FLOAT:
				case PlcCmds.READ_PLC_STRING:
					for (ushort i = 0; i < n / 2; i++)
					{
						// Word order in data.b follows BitConverter's machine byte order. An
						// address plus word count beyond 32000 throws IndexOutOfRangeException.
						short sdata = DM[data.address + i];
						byte[] bdata = BitConverter.GetBytes(sdata);
						data.b[i * 2] = bdata[0];
						data.b[i * 2 + 1] = bdata[1];
					}
					break;
				case PlcCmds.WRITE_PLC_MEM:
				case PlcCmds.WRITE_PLC_IR:
				case PlcCmds.WRITE_PLC_FLOAT:
				case PlcCmds.WRITE_PLC_STRING:
					for (ushort i = 0; i < n / 2; i++)
					{
						DM[data.address + i] = BitConverter.ToInt16(data.b, i * 2);
					}
					break;
			}
			DateTime t = DateTime.Now;
			// Commands outside both case groups leave memory unchanged but still drive the
			// per-second tick.
			if (t.Second != last)
			{
				last = t.Second;
				this.Incrediment();
			}
			return true;
		}
		#endregion
		#region port

		#region Open Port
		public override bool OpenPort(string aPort)
		{
			mSimulatedPortHandle = true;
			return true;
		}

		public override bool OpenPort(string aIpAddress, int aPort)
		{
			return OpenPort("");
		}
		#endregion

		public override bool ClosePort()
		{
			mSimulatedPortHandle = false;
			return true;
		}


		public override void SetupPort(LineMode aMode)
		{
			return;
		}

		public override bool IsPortOpen
		{
			get
			{
				return mSimulatedPortHandle;
			}
		}
		#endregion

		#region PLC communication

		public override bool InitPlcCommunication()
		{
			Logger.Add(DriverManager.DriverNames[(int)DriverManager.eDriverNames.Simulate]);
			IsOnline = true;
			return IsOnline;
		}

		public override bool ClosePlcCommunication()
		{
			IsOnline = false;
			return true;
		}
		#endregion
	}
}
