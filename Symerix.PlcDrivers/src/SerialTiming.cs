/*
 * Times serial exchanges with Environment.TickCount between Start and Stop, keeping the fastest
 * and slowest durations and a count of completed measurements. Start is ignored while running.
 * Only Stop records a result; Cancel ends a run without recording. CalcTimeout derives a timeout
 * from the slowest duration and the bytes received.
 */
using System;

namespace Symerix.PlcDrivers
{
  class SerialTiming
  {
    int start;
    int stop;
    int tslow;
    int tfast;

    bool m_IsRunning;
    uint m_Counter;

    internal SerialTiming()
    {
      ClearHistory();
    }

    internal bool IsRunning
    {
      get { return m_IsRunning; }
    }

    internal uint Counter
    {
      get { return m_Counter; }
    }

    internal void Start()
    {
      if (!m_IsRunning)
      {
        m_IsRunning = true;
        start = Environment.TickCount;
      }
    }
    internal void Stop()
    {
      if (m_IsRunning)
      {
        m_IsRunning = false;
        stop = Environment.TickCount;

        int aDuration = Duration();

        if (aDuration > tslow)
        {
          tslow = aDuration;
        }

        if (aDuration < tfast)
        {
          tfast = aDuration;
        }

        // The counter wraps to 0 just below UInt32.MaxValue instead of overflowing.
        if (m_Counter < UInt32.MaxValue - 3)
        {
          m_Counter++;
        }
        else
        {
          m_Counter = 0;
        }

      }
    }

    internal void Reset()
    {
      Stop();
      ClearHistory();
    }

    internal void Cancel()
    {
      if (m_IsRunning)
      {
        m_IsRunning = false;
      }
    }

    private int Duration(int aElapsed)
    {
      return aElapsed - start;
    }

    private int Duration()
    {
      return stop - start;
    }

    internal int Fastest
    {
      get { return tfast; }
    }

    internal int Slowest
    {
      get { return tslow; }
    }

    internal int Difference
    {
      get { return tslow - tfast; }
    }

    internal void ClearHistory()
    {
      // The large start value lets the first Stop replace it; until then Difference is negative.
      tfast = 9999999;
      tslow = 0;
      m_Counter = 0;
    }

    internal int CalcTimeout(int aBytesRecieved)
    {
      double offset = 1.0;
      if (aBytesRecieved > 5)
      {
        // Integer division happens before conversion: 10 bytes gives offset 2 and divisor 8, so
        // Slowest 400 gives 50.
        offset = aBytesRecieved / 4;
      }
      else
      {
        // With 5 bytes or fewer the divisor is 4 - 1 = 3, so Slowest 120 gives 40.
        aBytesRecieved = 4; //Do not recalc timeout if we have 5 bytes or less.
      }

      int result;
      if (Slowest > 1)
      {
        result = Convert.ToInt32(Math.Ceiling(Convert.ToDouble(Slowest) / (Convert.ToDouble(aBytesRecieved) - offset)));
      }
      else
      {
        result = 30;
      }

      // A result below 30 is raised to 30, and 30 is also used while Slowest is 0 or 1.
      if (result < 30)
      {
        result = 30;
      }

      return result;
    }
  }

}
