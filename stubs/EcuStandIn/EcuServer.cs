// Stand-in for the engine controller (a MegaSquirt-2 or VEMS ECU, a device that cannot be had
// here) behind a serial-to-network bridge. A TCP server on 127.0.0.1 that answers the frames the
// MegaSquirt2 and VEMS drivers send, from its own memory:
//   'Q'                              -> the 20-byte signature
//   'r' can table offHi offLo cntHi cntLo       -> cnt bytes of the table from offset (fewer at the
//                                                   table's end: nothing is stored beyond it)
//   'w' can table offHi offLo cntHi cntLo data  -> stored; no reply
//   'b' can table                    -> burn accepted; no reply
//   'A'                              -> the VEMS realtime block, VemsRealTimeBufSz bytes
// Memory: 16 tables of 5000 bytes; table 7 (MegaSquirt2Settings.RuntimeTableIdx's default) is the
// MegaSquirt-2 runtime area, and the VEMS realtime block is a separate area. Both are refreshed
// from the clock before they are answered, so their values move with time.
//
// MegaSquirt-2 runtime, table 7 (the MS2 "outpc" layout; 16-bit fields big-endian, tag address
// = 100000 + offset, SwapBytes true):
//   offset  field       type  unit / scale         stand-in values
//    0      seconds     U16   1 s                  seconds since start
//    2      pw1         U16   0.000666 ms          2..10 ms with the load
//    4      pw2         U16   0.000666 ms          = pw1
//    6      rpm         U16   1 rpm                sweep 800..6000..800, period 20 s
//    8      advance     S16   0.1 deg              10..35 deg with the load
//   16      barometer   S16   0.1 kPa              100 kPa
//   18      map         S16   0.1 kPa              30..100 kPa with the load
//   20      mat         S16   0.1 degF             77..95 degF (25..35 degC)
//   22      clt         S16   0.1 degF             68 -> 194 degF (20 -> 90 degC) over 120 s
//   24      tps         S16   0.1 %                5..90 %
//   26      batt        S16   0.1 V                13.5..14.1 V
//   28      afr1        S16   0.1 AFR              13.7..15.7, period 3 s
//   34      egocor1     S16   0.1 %                100 % +- 5
// VEMS realtime block, VemsRealTimeBufSz = 56 bytes (VEMSSettings.RealTimeBufSz), tag address
// = 100000 + offset; bytes, and one 16-bit field big-endian:
//    0      secl        U08   1 s, wraps at 256    seconds since start
//    2      engine      U08   bit 0 = running      1
//    3      baro        U08   1 kPa                100
//    4      map         U08   1 kPa                30..100
//    5      mat         U08   degC + 100           125..135
//    6      clt         U08   degC + 100           120 -> 190
//    7      tps         U08   1 %                  5..90
//    8      batt        U08   0.1 V                135..141
//    9      ego         U08   lambda = (v + 306) / 470   (v <= 211)   lambda 0.93..1.07
//   14      pw1         U08   0.1 ms               20..100
//   22      rpm         U16   1 rpm                as MegaSquirt-2
//   24      advance     U08   1 deg                10..35
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace EcuStandIn
{
  public class EcuServer
  {
    public const int TableCount = 16;
    public const int TableSize = 5000;
    public const int RuntimeTable = 7;
    public const int SignatureLen = 20;
    public const int VemsRealTimeBufSz = 56;

    /// <summary>The controller's memory, one array per table.</summary>
    public readonly byte[][] Tables;
    public readonly byte[] VemsRealTime = new byte[VemsRealTimeBufSz];
    public readonly byte[] Signature = Encoding.ASCII.GetBytes("MS2 stand-in v1.0.0 ");
    /// <summary>Number of burn frames taken, per table.</summary>
    public readonly int[] Burns = new int[TableCount];

    private readonly object m_Sync = new object();
    private readonly Stopwatch m_Clock = new Stopwatch();
    private readonly List<TcpClient> m_Clients = new List<TcpClient>();
    private TcpListener m_Listener;
    private Thread m_AcceptThread;
    private volatile bool m_Running;

    public EcuServer()
    {
      Tables = new byte[TableCount][];
      for (int i = 0; i < TableCount; i++)
      {
        Tables[i] = new byte[TableSize];
      }
    }

    /// <summary>The port listened on (useful when started with port 0).</summary>
    public int Port { get; private set; }

    /// <summary>
    /// Listens on 127.0.0.1:aPort (0 picks a free port) and serves each client on its own thread.
    /// </summary>
    public int Start(int aPort)
    {
      m_Listener = new TcpListener(IPAddress.Loopback, aPort);
      m_Listener.Start();
      Port = ((IPEndPoint)m_Listener.LocalEndpoint).Port;
      m_Clock.Start();
      m_Running = true;
      m_AcceptThread = new Thread(AcceptLoop);
      m_AcceptThread.IsBackground = true;
      m_AcceptThread.Start();
      return Port;
    }

    /// <summary>Stops listening and drops every client.</summary>
    public void Stop()
    {
      m_Running = false;
      if (m_Listener != null)
      {
        m_Listener.Stop();
      }
      lock (m_Clients)
      {
        foreach (TcpClient c in m_Clients)
        {
          c.Close();
        }
        m_Clients.Clear();
      }
    }

    private void AcceptLoop()
    {
      while (m_Running)
      {
        TcpClient client;
        try
        {
          client = m_Listener.AcceptTcpClient();
        }
        catch (SocketException)
        {
          return;
        }
        catch (ObjectDisposedException)
        {
          return;
        }
        lock (m_Clients)
        {
          m_Clients.Add(client);
        }
        Thread t = new Thread(() => Serve(client));
        t.IsBackground = true;
        t.Start();
      }
    }

    private void Serve(TcpClient aClient)
    {
      Console.WriteLine("EcuStandIn: client {0} connected", aClient.Client.RemoteEndPoint);
      int frames = 0;
      try
      {
        NetworkStream s = aClient.GetStream();
        byte[] head = new byte[6];
        int cmd;
        while (m_Running && (cmd = s.ReadByte()) >= 0)
        {
          frames++;
          switch ((char)cmd)
          {
            case 'Q':
              s.Write(Signature, 0, SignatureLen);
              break;

            case 'A':
              lock (m_Sync)
              {
                UpdateRuntime();
                s.Write(VemsRealTime, 0, VemsRealTimeBufSz);
              }
              break;

            case 'b':
              if (!ReadExact(s, head, 2)) return;
              if (head[1] < TableCount)
              {
                Burns[head[1]]++;
                Console.WriteLine("EcuStandIn: burn table {0}", head[1]);
              }
              break;

            case 'r':
            case 'w':
              // The table select, then (after the driver's SelectTableDelay) offset and count.
              if (!ReadExact(s, head, 6)) return;
              int table = head[1];
              int offset = (head[2] << 8) | head[3];
              int count = (head[4] << 8) | head[5];
              if (cmd == 'w')
              {
                byte[] data = new byte[count];
                if (!ReadExact(s, data, count)) return;
                if (table < TableCount && offset < TableSize)
                {
                  lock (m_Sync)
                  {
                    Buffer.BlockCopy(data, 0, Tables[table], offset, Math.Min(count, TableSize - offset));
                  }
                }
              }
              else if (table < TableCount && offset < TableSize)
              {
                lock (m_Sync)
                {
                  if (table == RuntimeTable)
                  {
                    UpdateRuntime();
                  }
                  s.Write(Tables[table], offset, Math.Min(count, TableSize - offset));
                }
              }
              break;
          }
        }
      }
      catch (IOException)
      {
      }
      catch (ObjectDisposedException)
      {
      }
      finally
      {
        aClient.Close();
        lock (m_Clients)
        {
          m_Clients.Remove(aClient);
        }
        Console.WriteLine("EcuStandIn: client gone after {0} frames", frames);
      }
    }

    private static bool ReadExact(Stream aStream, byte[] aBuf, int aLen)
    {
      int got = 0;
      while (got < aLen)
      {
        int n = aStream.Read(aBuf, got, aLen - got);
        if (n <= 0)
        {
          return false;
        }
        got += n;
      }
      return true;
    }

    private static void Put16(byte[] aBuf, int aOffset, int aValue)
    {
      aBuf[aOffset] = (byte)(aValue >> 8);
      aBuf[aOffset + 1] = (byte)aValue;
    }

    /// <summary>
    /// Writes the moving values into the MegaSquirt-2 runtime table and the VEMS realtime block
    /// (layout at the top of this file).
    /// </summary>
    private void UpdateRuntime()
    {
      double t = m_Clock.Elapsed.TotalSeconds;
      double phase = (t % 20.0) / 10.0;               // 0..2
      double load = phase <= 1.0 ? phase : 2.0 - phase; // 0..1..0
      int rpm = (int)(800 + 5200 * load);
      double pwMs = 2.0 + 8.0 * load;
      double advance = 10.0 + 25.0 * load;
      double map = 30.0 + 70.0 * load;
      double tps = 5.0 + 85.0 * load;
      double matC = 25.0 + 10.0 * load;
      double cltC = 20.0 + 70.0 * Math.Min(1.0, t / 120.0);
      double batt = 13.8 + 0.3 * Math.Sin(t);
      double afr = 14.7 + 1.0 * Math.Sin(2 * Math.PI * t / 3.0);

      byte[] rt = Tables[RuntimeTable];
      Put16(rt, 0, (int)t);
      Put16(rt, 2, (int)(pwMs / 0.000666));
      Put16(rt, 4, (int)(pwMs / 0.000666));
      Put16(rt, 6, rpm);
      Put16(rt, 8, (int)(advance * 10));
      Put16(rt, 16, 1000);
      Put16(rt, 18, (int)(map * 10));
      Put16(rt, 20, (int)((matC * 1.8 + 32) * 10));
      Put16(rt, 22, (int)((cltC * 1.8 + 32) * 10));
      Put16(rt, 24, (int)(tps * 10));
      Put16(rt, 26, (int)(batt * 10));
      Put16(rt, 28, (int)(afr * 10));
      Put16(rt, 34, (int)(1000 + 50 * Math.Sin(t)));

      byte[] v = VemsRealTime;
      v[0] = (byte)(int)t;
      v[2] = 1;
      v[3] = 100;
      v[4] = (byte)map;
      v[5] = (byte)(matC + 100);
      v[6] = (byte)(cltC + 100);
      v[7] = (byte)tps;
      v[8] = (byte)(batt * 10);
      v[9] = (byte)(afr / 14.7 * 470 - 306);
      v[14] = (byte)(pwMs * 10);
      Put16(v, 22, rpm);
      v[24] = (byte)advance;
    }
  }
}
