// Stand-in for a PLC behind a serial-to-network bridge (a device that cannot be had here): a TCP
// server on 127.0.0.1 answering the Modbus RTU, Omron Host Link, Allen Bradley DF1 (full duplex,
// CRC or BCC) or Siemens S7-200 PPI frames of the 001 drivers from its own register memory:
// reads return what is stored, writes store.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace EcuStandIn
{
    public class PlcServer
    {
        public enum Dialect { ModbusRtu, OmronHostLink, Df1Crc, Df1Bcc, S7Ppi }

        /// <summary>Word registers answered: Modbus holding registers, Omron DM and IR words.</summary>
        public const int Words = 0x8000;

        /// <summary>S7-200 V memory bytes answered: VB0 to VB10239, as a CPU 226 has.</summary>
        public const int VBytes = 10240;

        /// <summary>
        /// The memory as the bytes go on the line. Modbus and Omron DM words at 2 * address, high
        /// byte first, Omron IR words after them; DF1 file words at 2 * (file * 256 + element), low
        /// byte first, DF1 float elements at 0x20000 + 4 * (file * 256 + element). S7-200 V memory
        /// byte n at n.
        /// </summary>
        public readonly byte[] Memory = new byte[0x60000];

        /// <summary>DF1: the next this many good frames are answered DLE NAK, as over a disturbed line.</summary>
        public int NakNext;

        private const byte DLE = 0x10, STX = 0x02, ETX = 0x03, ACK = 0x06, NAK = 0x15;
        private readonly Dialect dialect;
        private readonly List<TcpClient> clients = new List<TcpClient>();
        private TcpListener listener;
        private string omronMode = "00";

        public PlcServer(Dialect aDialect)
        {
            dialect = aDialect;
        }

        public int Port
        {
            get { return ((IPEndPoint)listener.LocalEndpoint).Port; }
        }

        /// <summary>Listens on 127.0.0.1; port 0 takes a free port (see Port).</summary>
        public void Start(int aPort)
        {
            listener = new TcpListener(IPAddress.Loopback, aPort);
            listener.Start();
            Thread t = new Thread(AcceptLoop);
            t.IsBackground = true;
            t.Start();
        }

        public void Stop()
        {
            listener.Stop();
            lock (clients)
            {
                foreach (TcpClient c in clients)
                    c.Close();
            }
        }

        private void AcceptLoop()
        {
            try
            {
                while (true)
                {
                    TcpClient c = listener.AcceptTcpClient();
                    lock (clients)
                        clients.Add(c);
                    Thread t = new Thread(() => Serve(c));
                    t.IsBackground = true;
                    t.Start();
                }
            }
            catch (SocketException) { }
            catch (ObjectDisposedException) { }
        }

        private void Serve(TcpClient aClient)
        {
            try
            {
                Stream s = aClient.GetStream();
                while (true)
                {
                    if (dialect == Dialect.ModbusRtu)
                        ModbusFrame(s);
                    else if (dialect == Dialect.OmronHostLink)
                        OmronFrame(s);
                    else if (dialect == Dialect.S7Ppi)
                        PpiFrame(s);
                    else
                        Df1Frame(s);
                }
            }
            catch (IOException) { }
            catch (ObjectDisposedException) { }
            finally
            {
                aClient.Close();
            }
        }

        private static byte[] Read(Stream s, int n)
        {
            byte[] b = new byte[n];
            for (int got = 0, r; got < n; got += r)
            {
                if ((r = s.Read(b, got, n - got)) <= 0)
                    throw new EndOfStreamException();
            }
            return b;
        }

        private static ushort Crc16(byte[] b, int n, ushort crc)
        {
            for (int i = 0; i < n; i++)
            {
                crc ^= b[i];
                for (int k = 0; k < 8; k++)
                    crc = (ushort)((crc & 1) != 0 ? (crc >> 1) ^ 0xA001 : crc >> 1);
            }
            return crc;
        }

        // Modbus RTU: 03 read holding registers, 16 write multiple registers; a damaged frame
        // gets no answer, a bad request an exception reply (function | 0x80).
        private void ModbusFrame(Stream s)
        {
            List<byte> f = new List<byte>(Read(s, 7));
            f.AddRange(Read(s, f[1] == 0x10 ? 2 + f[6] : 1));
            byte[] q = f.ToArray();
            if (Crc16(q, q.Length, 0xFFFF) != 0)
                return;
            int addr = (q[2] << 8) | q[3], count = (q[4] << 8) | q[5];
            byte error = 0;
            if (q[1] != 0x03 && q[1] != 0x10)
                error = 1;
            else if (count < 1 || count > 125)
                error = 3;
            else if (addr + count > Words)
                error = 2;
            List<byte> r = new List<byte> { q[0], q[1] };
            if (error != 0)
            {
                r[1] |= 0x80;
                r.Add(error);
            }
            else if (q[1] == 0x03)
            {
                r.Add((byte)(count * 2));
                for (int i = 0; i < count * 2; i++)
                    r.Add(Memory[addr * 2 + i]);
            }
            else
            {
                Array.Copy(q, 7, Memory, addr * 2, count * 2);
                r.AddRange(new byte[] { q[2], q[3], q[4], q[5] });
            }
            ushort crc = Crc16(r.ToArray(), r.Count, 0xFFFF);
            r.Add((byte)crc);
            r.Add((byte)(crc >> 8));
            s.Write(r.ToArray(), 0, r.Count);
        }

        private static string Fcs(string aText)
        {
            byte fcs = 0;
            foreach (char c in aText)
                fcs ^= (byte)c;
            return fcs.ToString("X2");
        }

        // Omron Host Link: @ unit code parameters FCS * CR. RD/WD address DM, RR/WR IR (4 decimal
        // digits of address, RD/RR 4 of word count, data 4 hex digits a word), SC sets the mode
        // that MS reports. The reply carries the end code: 00 ok, 13 FCS error, 15 address, 16 command.
        private void OmronFrame(Stream s)
        {
            StringBuilder sb = new StringBuilder();
            for (byte b; (b = Read(s, 1)[0]) != '\r'; )
                sb.Append((char)b);
            string f = sb.ToString();
            if (f.Length < 8 || f[0] != '@')
                return;
            string body = f.Substring(0, f.Length - 3), code = f.Substring(3, 2), end = "00";
            StringBuilder data = new StringBuilder();
            int area = (code == "RR" || code == "WR") ? Words * 2 : 0;
            if (Fcs(body) != f.Substring(f.Length - 3, 2))
                end = "13";
            else if (code == "SC")
                omronMode = body.Substring(5, 2);
            else if (code == "MS")
                data.Append(omronMode + "00");
            else if (code == "RD" || code == "RR" || code == "WD" || code == "WR")
            {
                bool read = code[0] == 'R';
                int addr = int.Parse(body.Substring(5, 4));
                int count = read ? int.Parse(body.Substring(9, 4)) : (body.Length - 9) / 4;
                if (addr + count > Words)
                    end = "15";
                for (int i = 0; end == "00" && i < count * 2; i++)
                {
                    if (read)
                        data.Append(Memory[area + addr * 2 + i].ToString("X2"));
                    else
                        Memory[area + addr * 2 + i] = Convert.ToByte(body.Substring(9 + i * 2, 2), 16);
                }
            }
            else
                end = "16";
            string r = f.Substring(0, 5) + end + data;
            r += Fcs(r) + "*\r";
            s.Write(Encoding.ASCII.GetBytes(r), 0, r.Length);
        }

        // DF1 full duplex: DLE STX, data (DLE doubled), DLE ETX, CRC-16 over data and ETX or BCC
        // (two's complement of the data sum). A good frame gets DLE ACK, a bad one DLE NAK. Typed
        // logical read (0xA2) and write (0xAA) with three address fields: DST SRC CMD 0x0F STS TNS
        // FNC size file type element subelement [data]; the reply is SRC DST 0x4F STS TNS [data].
        private void Df1Frame(Stream s)
        {
            if (Read(s, 1)[0] != DLE || Read(s, 1)[0] != STX)
                return;                         // DLE ACK / NAK of the host to a reply
            List<byte> app = new List<byte>();
            for (byte b; ; app.Add(b))
            {
                if ((b = Read(s, 1)[0]) == DLE && (b = Read(s, 1)[0]) == ETX)
                    break;
            }
            byte[] q = app.ToArray();
            if (!Df1CheckOk(q, Read(s, dialect == Dialect.Df1Crc ? 2 : 1)) || NakNext-- > 0)
            {
                s.Write(new byte[] { DLE, NAK }, 0, 2);
                return;
            }
            s.Write(new byte[] { DLE, ACK }, 0, 2);
            List<byte> r = new List<byte> { q[1], q[0], (byte)(q[2] | 0x40), 0, q[4], q[5] };
            if (q.Length < 12 || q[2] != 0x0F || (q[6] != 0xA2 && q[6] != 0xAA))
                r[3] = 0x10;                    // illegal command or format
            else
            {
                int unit = q[9] == 0x8A ? 4 : 2;
                int offs = (q[9] == 0x8A ? 0x20000 : 0) + unit * (q[8] * 256 + q[10]);
                for (int i = 0; i < q[7]; i++)
                {
                    if (q[6] == 0xA2)
                        r.Add(Memory[offs + i]);
                    else
                        Memory[offs + i] = q[12 + i];
                }
            }
            Df1Send(s, r.ToArray());
        }

        private bool Df1CheckOk(byte[] aApp, byte[] aCheck)
        {
            byte[] withEtx = new byte[aApp.Length + 1];
            aApp.CopyTo(withEtx, 0);
            withEtx[aApp.Length] = ETX;
            if (dialect == Dialect.Df1Crc)
                return Crc16(withEtx, withEtx.Length, 0) == (aCheck[0] | (aCheck[1] << 8));
            byte sum = aCheck[0];
            foreach (byte b in aApp)
                sum += b;
            return sum == 0;
        }

        private void Df1Send(Stream s, byte[] aApp)
        {
            List<byte> f = new List<byte> { DLE, STX };
            byte sum = 0;
            foreach (byte b in aApp)
            {
                f.Add(b);
                if (b == DLE)
                    f.Add(b);
                sum += b;
            }
            f.Add(DLE);
            f.Add(ETX);
            byte[] withEtx = new byte[aApp.Length + 1];
            aApp.CopyTo(withEtx, 0);
            withEtx[aApp.Length] = ETX;
            ushort crc = Crc16(withEtx, withEtx.Length, 0);
            if (dialect == Dialect.Df1Crc)
                f.AddRange(new byte[] { (byte)crc, (byte)(crc >> 8) });
            else
                f.Add((byte)-sum);
            s.Write(f.ToArray(), 0, f.Count);
        }

        // S7-200 over PPI: takes the request frame (68 L L 68 DA SA 6C PDU sum 16), acknowledges
        // it with E5, takes the request for the reply (10 DA SA 5C sum 16) and sends the reply
        // frame 68 L L 68 SA DA 08 PDU sum 16.
        private void PpiFrame(Stream s)
        {
            byte[] f = Read(s, Read(s, 4)[1] + 2);
            s.WriteByte(0xE5);
            Read(s, 6);
            List<byte> r = new List<byte> { f[1], f[0], 0x08 };
            byte[] pdu = new byte[f.Length - 5];
            Array.Copy(f, 3, pdu, 0, pdu.Length);
            r.AddRange(S7Answer(pdu));
            byte sum = 0;
            r.ForEach(b => sum += b);
            r.InsertRange(0, new byte[] { 0x68, (byte)r.Count, (byte)r.Count, 0x68 });
            r.AddRange(new byte[] { sum, 0x16 });
            s.Write(r.ToArray(), 0, r.Count);
        }

        // The S7 job PDU: setup communication (0xF0) answers a PDU length of 240; read (0x04) and
        // write (0x05) of one item of V memory (area 0x84, DB 1) go to Memory. Any other item
        // gets error 0x0A, an address past VBytes 0x05.
        private byte[] S7Answer(byte[] q)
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
                else if (addr + n > VBytes)
                    code = 0x05;
                da.Add(code);
                if (q[10] == 0x05 && code == 0xFF)
                    Array.Copy(q, 28, Memory, addr, n);
                if (q[10] == 0x04 && code == 0xFF)
                {
                    da.AddRange(new byte[] { 0x04, (byte)(n * 8 >> 8), (byte)(n * 8) });
                    for (int i = 0; i < n; i++)
                        da.Add(Memory[addr + i]);
                }
            }
            List<byte> r = new List<byte> { 0x32, 0x03, 0, 0, q[4], q[5], 0, (byte)pa.Count, 0, (byte)da.Count, 0, 0 };
            r.AddRange(pa);
            r.AddRange(da);
            return r.ToArray();
        }
    }
}
