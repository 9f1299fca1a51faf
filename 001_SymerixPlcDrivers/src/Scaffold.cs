// SCAFFOLD: temporary shells so the part compiles while the real classes are written.
using System;
using System.Collections.Generic;
namespace Symerix.PlcDrivers
{
    public class PlcDriverException : Exception
    {
        public PlcDriverException(string aMsg) : base(aMsg) { }
        public PlcDriverException(string aMsg, Exception aInner) : base(aMsg, aInner) { }
        public string ExceptionInfo { get { return Message; } }
    }
    internal class XmlListData { public string AttributeString1, AttributeString2; }
    internal class XmlSerializerClass
    {
        public XmlSerializerClass(string a, string b, string c, string d) { }
        public bool ReadSettings(string f, string id, string drv, ref object o) { return false; }
        public void WriteSettings(string f, string id, string drv, ref object o) { }
        public void DeleteSetting(string f, string id, string drv) { }
        public List<XmlListData> GetNameOfAllUserSettings(string f) { return new List<XmlListData>(); }
    }
    public class VEMS : DriverDef { }
}
