using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using EcuStandIn;
using Symerix.PlcDrivers;
using Xunit;

namespace MegatuneII.Tests
{
    /// <summary>
    /// The PLC drivers of 001 as a caller drives them (004's PlcManager): load the driver by
    /// name, point its TCP line at 127.0.0.1, open the port, go online, write and read blocks.
    /// </summary>
    public class PlcProtocolTests
    {
        private readonly List<string> Log = new List<string>();

        private DriverManager Open(string aDriver, int aPort, Action<DriverSetting> aSetup = null)
        {
            DriverManager dm = new DriverManager();
            dm.XmlSettingFilename = Path.Combine(Path.GetTempPath(), "PlcProtocolTests-" + Guid.NewGuid() + ".xml");
            dm.XmlSettingID = "Test";
            dm.evErrorMessageEvent += (s, e) => { lock (Log) Log.Add(e.Msg); };
            Assert.True(dm.LoadDriver(aDriver));
            dm.Settings.TCP.IPaddress = "127.0.0.1";
            dm.Settings.TCP.TCPport = aPort;
            if (aSetup != null)
                aSetup(dm.Settings);
            Assert.True(dm.OpenPort(DriverDef.LineMode.Tcp));
            return dm;
        }

        private DriverManager Online(string aDriver, int aPort, Action<DriverSetting> aSetup = null)
        {
            DriverManager dm = Open(aDriver, aPort, aSetup);
            Assert.True(dm.GoOnline(), string.Join("\n", Log));
            return dm;
        }

        private bool Logged(string aText)
        {
            lock (Log)
                return Log.Exists(m => m.Contains(aText));
        }

        /// <summary>Writes the bytes at aAddress, reads them back and returns what was read.</summary>
        private static byte[] WriteRead(DriverManager aDm, int aAddress, int aRegisters, params byte[] aBytes)
        {
            PlcStruc2 w = new PlcStruc2(aAddress, aRegisters);
            aBytes.CopyTo(w.b, 0);
            Assert.True(aDm.WriteData(w));
            PlcStruc2 r = new PlcStruc2(aAddress, aRegisters);
            Assert.True(aDm.ReadData(r));
            byte[] got = new byte[aBytes.Length];
            Array.Copy(r.b, got, got.Length);
            return got;
        }

        private static byte[] Slice(byte[] aBuf, int aOffset, int aLen)
        {
            byte[] r = new byte[aLen];
            Array.Copy(aBuf, aOffset, r, 0, aLen);
            return r;
        }

        private static PlcServer Server(PlcServer.Dialect aDialect)
        {
            PlcServer server = new PlcServer(aDialect);
            server.Start(0);
            return server;
        }

        [Fact]
        public void ModbusRtu_WriteThenRead_HoldingRegistersHighByteFirst()
        {
            PlcServer plc = Server(PlcServer.Dialect.ModbusRtu);
            DriverManager dm = Online("Modbus RTU", plc.Port);

            Assert.Equal(new byte[] { 0x34, 0x12, 0x10, 0x80 }, WriteRead(dm, 100, 2, 0x34, 0x12, 0x10, 0x80));
            Assert.Equal(new byte[] { 0x12, 0x34, 0x80, 0x10 }, Slice(plc.Memory, 200, 4));
            dm.ClosePort();
            plc.Stop();
        }

        [Fact]
        public void ModbusRtu_ExceptionReply_FailsTheReadAndIsLogged()
        {
            PlcServer plc = Server(PlcServer.Dialect.ModbusRtu);
            DriverManager dm = Online("Modbus RTU", plc.Port);

            Assert.False(dm.ReadData(new PlcStruc2(PlcServer.Words, 2)));
            Assert.True(Logged("Modbus exception 2"));
            dm.ClosePort();
            plc.Stop();
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void Df1_WriteThenRead_IntegerAndFloatFiles(bool aUseCrc)
        {
            PlcServer plc = Server(aUseCrc ? PlcServer.Dialect.Df1Crc : PlcServer.Dialect.Df1Bcc);
            DriverManager dm = Online("Allen Bradley DF1", plc.Port, s => ((AllenBradleyDF1Settings)s).UseCrc = aUseCrc);

            // "N.7.16": 0x10 bytes go doubled on the line; the SLC keeps words low byte first.
            int n7 = dm.AddressConverter.UI2PlcAddress("N.7.16", out int flag);
            Assert.Equal(new byte[] { 0x10, 0x10, 0x02, 0x03 }, WriteRead(dm, n7, 2, 0x10, 0x10, 0x02, 0x03));
            Assert.Equal(new byte[] { 0x10, 0x10, 0x02, 0x03 }, Slice(plc.Memory, 2 * n7, 4));
            // F8:1 in the float band: one element is 4 bytes.
            byte[] pi = BitConverter.GetBytes(3.14159f);
            Assert.Equal(pi, WriteRead(dm, 200000 + 8 * 256 + 1, 1, pi));
            Assert.Equal(pi, Slice(plc.Memory, 0x20000 + 4 * (8 * 256 + 1), 4));
            dm.ClosePort();
            plc.Stop();
        }

        [Fact]
        public void Df1_Nak_RequestIsSentAgainUpToThreeTimes()
        {
            PlcServer plc = Server(PlcServer.Dialect.Df1Crc);
            DriverManager dm = Online("Allen Bradley DF1", plc.Port);

            plc.NakNext = 4;
            Assert.False(dm.ReadData(new PlcStruc2(7 * 256, 1)));
            Assert.True(dm.ReadData(new PlcStruc2(7 * 256, 1)));
            Assert.Equal(4, Log.FindAll(m => m == "DLE NAK received").Count);
            dm.ClosePort();
            plc.Stop();
        }

        [Fact]
        public void OmronHostLink_WriteThenRead_DataMemory()
        {
            PlcServer plc = Server(PlcServer.Dialect.OmronHostLink);
            DriverManager dm = Online("Omron", plc.Port);

            Assert.Equal(new byte[] { 0xCD, 0xAB, 0x01, 0x00 }, WriteRead(dm, 10, 2, 0xCD, 0xAB, 0x01, 0x00));
            Assert.Equal(new byte[] { 0xAB, 0xCD, 0x00, 0x01 }, Slice(plc.Memory, 20, 4));
            dm.ClosePort();
            plc.Stop();
        }

        [Fact]
        public void S7200Ppi_WriteThenRead_VMemoryThroughS7Basis()
        {
            PpiPeer peer = new PpiPeer();
            DriverManager dm = Online("Siemens S7-200 PPI", peer.Port);

            Assert.True(Logged("Partner offered PDU length: 240"));
            Assert.Equal(new byte[] { 1, 2, 3, 4 }, WriteRead(dm, 10, 4, 1, 2, 3, 4));
            Assert.Equal(new byte[] { 1, 2, 3, 4 }, Slice(peer.V, 10, 4));
            dm.ClosePort();
            peer.Listener.Stop();
        }

        [Fact]
        public void S7200Ppi_ItemErrorCode_FailsTheReadAndIsLogged()
        {
            PpiPeer peer = new PpiPeer();
            DriverManager dm = Online("Siemens S7-200 PPI", peer.Port);

            Assert.False(dm.ReadData(new PlcStruc2(peer.V.Length, 2)));
            Assert.True(Logged("S7 error 5: the desired address is beyond limit for this PLC"));
            dm.ClosePort();
            peer.Listener.Stop();
        }

        /// <summary>
        /// S7-200 over PPI: takes the request frame (68 L L 68 DA SA 6C PDU sum 16), acknowledges
        /// it with E5, takes the request for the reply (10 DA SA 5C sum 16) and sends the reply
        /// frame. It answers setup communication with a PDU length of 240, and reads and writes
        /// of V memory (area 0x84, DB 1) from V; any other request PDU gets item error 0x0A, an
        /// address past V error 0x05.
        /// </summary>
        private sealed class PpiPeer
        {
            public readonly TcpListener Listener = new TcpListener(IPAddress.Loopback, 0);
            public readonly byte[] V = new byte[100];

            public PpiPeer()
            {
                Listener.Start();
                new Thread(Serve) { IsBackground = true }.Start();
            }

            public int Port
            {
                get { return ((IPEndPoint)Listener.LocalEndpoint).Port; }
            }

            private static byte[] Read(Stream s, int n)
            {
                byte[] b = new byte[n];
                for (int got = 0, r; got < n; got += r)
                    if ((r = s.Read(b, got, n - got)) <= 0)
                        throw new IOException();
                return b;
            }

            private void Serve()
            {
                try
                {
                    using (TcpClient c = Listener.AcceptTcpClient())
                    {
                        NetworkStream s = c.GetStream();
                        while (true)
                        {
                            byte[] f = Read(s, Read(s, 4)[1] + 2);
                            s.WriteByte(0xE5);
                            Read(s, 6);
                            List<byte> r = new List<byte> { f[1], f[0], 0x08 };
                            r.AddRange(Answer(Slice(f, 3, f.Length - 5)));
                            byte sum = 0;
                            r.ForEach(b => sum += b);
                            r.InsertRange(0, new byte[] { 0x68, (byte)r.Count, (byte)r.Count, 0x68 });
                            r.AddRange(new byte[] { sum, 0x16 });
                            s.Write(r.ToArray(), 0, r.Count);
                        }
                    }
                }
                catch (IOException) { }
                catch (SocketException) { }
            }

            private byte[] Answer(byte[] q)
            {
                List<byte> pa = new List<byte> { q[10], 1 };
                List<byte> da = new List<byte>();
                if (q[10] == 0xF0)
                    pa = new List<byte> { 0xF0, 0, 0, 1, 0, 1, 0, 240 };
                else
                {
                    int n = (q[16] << 8) | q[17];
                    int addr = ((q[21] << 16) | (q[22] << 8) | q[23]) / 8;
                    byte code = 0xFF;
                    if (q[12] != 0x12 || q[13] != 0x0A || q[18] != 0 || q[19] != 1 || q[20] != 0x84)
                        code = 0x0A;
                    else if (addr + n > V.Length)
                        code = 0x05;
                    da.Add(code);
                    if (q[10] == 0x05 && code == 0xFF)
                        Array.Copy(q, 28, V, addr, n);
                    if (q[10] == 0x04 && code == 0xFF)
                    {
                        da.AddRange(new byte[] { 0x04, (byte)(n * 8 >> 8), (byte)(n * 8) });
                        da.AddRange(Slice(V, addr, n));
                    }
                }
                List<byte> r = new List<byte> { 0x32, 0x03, 0, 0, q[4], q[5], 0, (byte)pa.Count, 0, (byte)da.Count, 0, 0 };
                r.AddRange(pa);
                r.AddRange(da);
                return r.ToArray();
            }
        }
    }
}
