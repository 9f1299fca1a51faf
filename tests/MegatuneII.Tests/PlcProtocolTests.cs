/*
 * Drives several PLC protocol drivers through DriverManager against a local PlcServer that speaks
 * the chosen dialect on a loopback port. Open and Online hold the shared setup, and each error
 * message the manager raises is collected in Log so tests can assert on it. WriteRead writes a
 * block and reads it back, while Slice copies bytes out of the server's memory. Comparing the two
 * shows the driver's byte order against the order the PLC stores. Each test closes the manager's
 * port and stops the server.
 */
using System;
using System.Collections.Generic;
using System.IO;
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
        /// <summary>
        /// Both the event handler and Logged lock the list, so adding and searching never overlap.
        /// </summary>
        private readonly List<string> Log = new List<string>();

        /// <summary>
        /// aSetup runs after LoadDriver and before OpenPort, so protocol options such as the DF1
        /// checksum are set when the line opens.
        /// </summary>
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
            // If going online fails, the assertion message shows the collected log.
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
            // Separate write and read blocks make sure the returned bytes come from the read, not
            // from the buffer that was written.
            PlcStruc2 w = new PlcStruc2(aAddress, aRegisters);
            aBytes.CopyTo(w.b, 0);
            Assert.True(aDm.WriteData(w));
            PlcStruc2 r = new PlcStruc2(aAddress, aRegisters);
            Assert.True(aDm.ReadData(r));
            // Only as many bytes as were written are returned, even though the read block may be
            // longer.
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

            // The driver's buffer is low byte first while the PLC keeps each register high byte
            // first: 0x34, 0x12 sent becomes 0x12, 0x34 in memory. Word 100 starts at byte 200.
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

            // PlcServer.Words is one past the last register, so the server answers with Modbus
            // exception 2 (illegal data address).
            Assert.False(dm.ReadData(new PlcStruc2(PlcServer.Words, 2)));
            Assert.True(Logged("Modbus exception 2"));
            dm.ClosePort();
            plc.Stop();
        }

        [Fact]
        public void ModbusRtu_StringWrite_RejectedChunkFailsTheWrite()
        {
            PlcServer plc = Server(PlcServer.Dialect.ModbusRtu);
            DriverManager dm = Online("Modbus RTU", plc.Port);

            // 110 words go as 108 and a tail of 2. The PLC rejects the 108 that run past its last
            // register; the write fails and the tail does not go out in their place.
            PlcStruc2 s = new PlcStruc2(300000 + PlcServer.Words - 50, 110);
            s.b[0] = 0x11;
            Assert.False(dm.WriteData(s));
            // The first target byte is still 0, so nothing of the string was stored.
            Assert.Equal(0, plc.Memory[2 * (PlcServer.Words - 50)]);
            dm.ClosePort();
            plc.Stop();
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void Df1_WriteThenRead_IntegerAndFloatFiles(bool aUseCrc)
        {
            PlcServer plc = Server(aUseCrc ? PlcServer.Dialect.Df1Crc : PlcServer.Dialect.Df1Bcc);
            // The lambda sets UseCrc before the port opens, to match the server's Df1Crc or Df1Bcc
            // dialect.
            DriverManager dm = Online("Allen Bradley DF1", plc.Port, s => ((AllenBradleyDF1Settings)s).UseCrc = aUseCrc);

            // "N.7.16": 0x10 bytes go doubled on the line; the SLC keeps words low byte first.
            int n7 = dm.AddressConverter.UI2PlcAddress("N.7.16", out int flag);
            Assert.Equal(new byte[] { 0x10, 0x10, 0x02, 0x03 }, WriteRead(dm, n7, 2, 0x10, 0x10, 0x02, 0x03));
            // Server memory is byte-addressed at twice the word address, and here the bytes keep
            // the driver's order.
            Assert.Equal(new byte[] { 0x10, 0x10, 0x02, 0x03 }, Slice(plc.Memory, 2 * n7, 4));
            // F8:1 in the float band: one element is 4 bytes.
            byte[] pi = BitConverter.GetBytes(3.14159f);
            // 200000 + 8 * 256 + 1 is F8:1 in the float band; the server keeps floats from 0x20000
            // at 4 bytes per element.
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

            // Four NAKs use up the first send and its three repeats, so the first read fails. The
            // second read gets a normal reply, and the log shows all four NAKs.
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

            // Words 10 and 11 occupy bytes 20 to 23; the driver buffer is low byte first and the
            // PLC high byte first.
            Assert.Equal(new byte[] { 0xCD, 0xAB, 0x01, 0x00 }, WriteRead(dm, 10, 2, 0xCD, 0xAB, 0x01, 0x00));
            Assert.Equal(new byte[] { 0xAB, 0xCD, 0x00, 0x01 }, Slice(plc.Memory, 20, 4));
            dm.ClosePort();
            plc.Stop();
        }

        [Fact]
        public void S7200Ppi_WriteThenRead_VMemoryThroughS7Basis()
        {
            PlcServer plc = Server(PlcServer.Dialect.S7Ppi);
            DriverManager dm = Online("Siemens S7-200 PPI", plc.Port);

            // Going online negotiates the PDU length, and the driver logs the partner's offer.
            Assert.True(Logged("Partner offered PDU length: 240"));
            // V memory is byte-addressed: 4 bytes at address 10 land at bytes 10 to 13 unchanged.
            Assert.Equal(new byte[] { 1, 2, 3, 4 }, WriteRead(dm, 10, 4, 1, 2, 3, 4));
            Assert.Equal(new byte[] { 1, 2, 3, 4 }, Slice(plc.Memory, 10, 4));
            dm.ClosePort();
            plc.Stop();
        }

        [Fact]
        public void S7200Ppi_ItemErrorCode_FailsTheReadAndIsLogged()
        {
            PlcServer plc = Server(PlcServer.Dialect.S7Ppi);
            DriverManager dm = Online("Siemens S7-200 PPI", plc.Port);

            // PlcServer.VBytes is past the end of V memory, so the item comes back with error code
            // 5.
            Assert.False(dm.ReadData(new PlcStruc2(PlcServer.VBytes, 2)));
            Assert.True(Logged("S7 error 5: the desired address is beyond limit for this PLC"));
            dm.ClosePort();
            plc.Stop();
        }
    }
}
