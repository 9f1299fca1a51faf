namespace Symerix.PlcDrivers
{
	/// <summary>
	/// Anvendes til automatisk reopen af porten, hvis "noget" er galt.
	/// </summary>
	public class ReopenPortInfo
	{
		/// <summary>
		/// The port is reopened only after more than 3 counted errors and more than 10 seconds
		/// since the last reset.
		/// </summary>
		private const uint MaxWriteErrors = 3;
		private const uint MaxGoodReads = 3;
		private const long SecondsBetweenReopen = 10;
		
		private uint m_ReopenPortCounter;
		private uint m_GoodReads;
		private bool m_Enable;
		private long LastReopenSeconds;
		
		public string SerialPortStr;
		public string IPaddressStr;
		public int Port;
		
		public ReopenPortInfo()
		{
			// The clock starts at construction, so no reopen happens within the first 10 seconds.
			LastReopenSeconds = GetTimeNow();
		}
		
		public bool Enable
		{
			get
			{
				return m_Enable;
			}
			set
			{
				m_Enable = value;
			}
		}
		
		internal uint ReopenPortCounter
		{
			get
			{
				return m_ReopenPortCounter;
			}
			set
			{
				// While disabled, counter updates are silently ignored.
				if (Enable)
					m_ReopenPortCounter = value;
			}
		}
		
		internal uint GoodReads
		{
			get
			{
				return m_GoodReads;
			}
			set
			{
				if (Enable)
				{
					m_GoodReads = value;
					// More than 3 good reads in a row clear the error count and restart the
					// 10-second window.
					if (m_GoodReads > MaxGoodReads)
					{
						Reset();
					}
				}
			}
		}
		
		/// <summary>
		/// Metoden returnerer den aktuele tid i sekunder.
		/// </summary>
		private static long GetTimeNow()
		{
			// Local wall-clock seconds are used, so a clock change can shorten or stretch the
			// reopen interval.
			return System.DateTime.Now.Ticks / System.TimeSpan.TicksPerSecond;
		}

		public void SetReopenNow()
		{
			// Sørg for at porten bliver lukket næste gang.
			m_ReopenPortCounter = MaxWriteErrors + 1;
		}
		
		/// <summary>
		/// Sørg for at der skal ske noget næste gang porten forsøges lukket.
		/// 
		/// Metoden bør altså blot kaldes når man vil forhindre en kommende
		/// lukning af porten.
		/// </summary>
		public void Reset()
		{
			m_ReopenPortCounter = 0;
			m_GoodReads = 0;
			LastReopenSeconds = GetTimeNow();
		}

		/// <summary>
		/// Denne metode tæller antal fejl og beslutter om portningen
		/// skal lukkes.
		/// </summary>
		public bool TryToReopen()
		{
			// Both conditions are needed: enabled with the window elapsed, and the error counter
			// above 3.
			if (Enable && (GetTimeNow() > (LastReopenSeconds + SecondsBetweenReopen)))
			{
				if (m_ReopenPortCounter <= MaxWriteErrors)
				{
					return false;
				}
				return true;
			}
			else
				return false;
		}
	}
}
