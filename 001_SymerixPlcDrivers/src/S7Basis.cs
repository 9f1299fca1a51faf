// SCAFFOLD: temporary shell so the part compiles; the issue-4 work replaces it.
using System;
namespace Symerix.PlcDrivers
{
    public class S7Basis : DriverDef
    {
        public class PDU { public int HeaderLen, ParamLen, DataLen; }
        public enum eProfiBusSpeed : byte { Speed187k, Speed500k, Speed1500k }
        internal byte[] MsgOut = new byte[1024], MsgIn = new byte[1024];
        internal int AnswLen, PDUstartO, PDUstartI, AckPos, MaxPDUlength, MaxRawDataLen = 1024, PDUnumber;
        internal byte NeedAckNumber, NextConnection, ConnectionNumber, ConnectionNumber2, MessageNumber;
        internal int Rack, Slot;
        internal int ReadSingle() { throw new NotImplementedException(); }
        internal bool SendSingle(int c) { throw new NotImplementedException(); }
        internal void LOG(string f, params object[] a) { }
        internal string StrError(int e) { return ""; }
        internal int Memcmp(ushort[] a, byte[] b, int n) { return 0; }
        internal bool NegPDUlengthRequest(ref PDU p) { throw new NotImplementedException(); }
        internal virtual bool ExchangeMPI_Override_And_PPI(ref PDU p) { throw new NotImplementedException(); }
        internal virtual bool GetResponseMPI_Override_And_PPI() { throw new NotImplementedException(); }
        public virtual bool InitAdapterMPI_Override_And_PPI() { throw new NotImplementedException(); }
        public virtual bool ConnectPLCMPI_Override_And_PPI() { throw new NotImplementedException(); }
        public virtual bool DisconnectPLCMPI_Override_And_PPI() { throw new NotImplementedException(); }
        public virtual bool DisconnectAdapterMPI_Override_And_PPI() { throw new NotImplementedException(); }
        internal virtual void AdresseToDb(int aAddr1, out ushort aDB, out ushort aElement) { throw new NotImplementedException(); }
    }
    public partial class S7OnlineDll { bool ConnectPLCS7online() { throw new NotImplementedException(); } }
}
