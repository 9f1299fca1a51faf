// Stand-in for the engine controller (and, per dialect, the PLCs) behind a serial-to-network
// bridge: a TCP server on 127.0.0.1 that the drivers reach through their TCP line.
//   EcuStandIn <port> [dialect]
// dialect "ms2" (the default) answers the MegaSquirt2 frames and VEMS' 'A' (EcuServer.cs);
// "modbus", "omron", "df1", "df1bcc" and "s7ppi" answer as a PLC (PlcServer.cs).
using System;
using System.Threading;

namespace EcuStandIn
{
  public static class Program
  {
    public static int Main(string[] args)
    {
      int port;
      if (args.Length < 1 || !int.TryParse(args[0], out port))
      {
        Console.Error.WriteLine("usage: EcuStandIn <port> [dialect]   (dialect: ms2, modbus, omron, df1, df1bcc, s7ppi)");
        return 2;
      }
      string dialect = args.Length > 1 ? args[1].ToLowerInvariant() : "ms2";

      // The one place where the dialect chooses the server.
      Action stop;
      switch (dialect)
      {
        case "ms2":
          EcuServer ecu = new EcuServer();
          ecu.Start(port);
          stop = ecu.Stop;
          break;

        case "modbus": case "omron": case "df1": case "df1bcc": case "s7ppi":
          PlcServer plc = new PlcServer((PlcServer.Dialect)Array.IndexOf(new[] { "modbus", "omron", "df1", "df1bcc", "s7ppi" }, dialect));
          plc.Start(port);
          stop = plc.Stop;
          break;

        default:
          Console.Error.WriteLine("EcuStandIn: unknown dialect '{0}'", dialect);
          return 2;
      }

      Console.WriteLine("EcuStandIn: {0} on 127.0.0.1:{1}; Ctrl+C stops", dialect, port);
      ManualResetEvent quit = new ManualResetEvent(false);
      Console.CancelKeyPress += (s, e) => { e.Cancel = true; quit.Set(); };
      quit.WaitOne();
      stop();
      return 0;
    }
  }
}
