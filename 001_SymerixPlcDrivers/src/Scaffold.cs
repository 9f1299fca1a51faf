// SCAFFOLD: temporary shells so the part compiles while the real classes are written.
using System;
using System.Collections.Generic;
namespace Symerix.PlcDrivers
{
    public class Modbus : DriverDef { }
    public class ABSLC500 : DriverDef { }
}
