// Entry of the controller stand-in (stubs/EcuStandIn): `EcuStandIn modbus|omron|df1|df1bcc [port]`
// starts the PLC stand-in of PlcServer.cs on 127.0.0.1.
using System;

namespace EcuStandIn
{
    internal static class Program
    {
        private static int Main(string[] args)
        {
            if (PlcServer.Run(args))
                return 0;
            Console.Error.WriteLine("usage: EcuStandIn modbus|omron|df1|df1bcc [port]");
            return 1;
        }
    }
}
