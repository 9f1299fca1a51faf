/*
 * Talks to a PLC through a serial adapter with a DLE-based handshake. One side sends STX and the
 * other answers DLE. The frame follows with doubled DLE bytes, a closing DLE 0x03 pair and an XOR
 * check byte, and the receiver confirms it with DLE. The adapter type in the settings picks one of
 * two header layouts, init sequences and connect sequences, and InitNewConnection sets the
 * matching PDU offsets and ack position. After init and connect, each PDU exchange sends MsgOut
 * with a running message number, waits for an ack carrying that number, then reads the answer into
 * MsgIn and acknowledges it; connection numbers set during connect go into every later header.
 */
using System;
using System.IO.Ports;
using LandaDex;

#pragma warning disable 0219
#pragma warning disable 0169

namespace Symerix.PlcDrivers
{
    public class S7300MPI : S7Basis
    {
        /// <summary>
        /// Only S7_972_0CA23_0XAC takes the six-byte header, InitAdapterMPI1 and ConnectPLCMPI1;
        /// every other value, None included, takes the four-byte header and the MPI2 paths.
        /// </summary>
        public enum eAdapterType : byte
        {
            None = 0,
            S7_972_0CA21_0XAC = 1,
            S7_972_0CA22_0XAC = 2,
            S7_972_0CA23_0XAC = 3
        }
        public S7300MPI()
        {
            ActiveDriver = DriverManager.eDriverNames.Siemens_S7_300_MPI;
        }
        /// <summary>
        /// Returns the current number and advances the counter, skipping 0 on wrap: after 255 comes
        /// 1. This means 0 is handed out only once, right after InitNewConnection resets the
        /// counter.
        /// </summary>
        internal byte IncMessageNumber()
        {
            byte r;

            r = MessageNumber++;
            if (MessageNumber == 0) MessageNumber = 1;
            return r;
        }
        /// <summary>
        /// The send half runs first and AnswLen is cleared; the result is that of the receive half.
        /// </summary>
        internal override bool ExchangeMPI_Override_And_PPI(ref S7Basis.PDU aPDU)
        {
            SendMessageMPI(ref aPDU);
            AnswLen = 0;
            return GetResponseMPI_Override_And_PPI();
        }
        /// <summary>
        /// The PLC opens its answer with STX. This side confirms with DLE, and ReadMPI2 reads the
        /// frame into MsgIn and itself sends DLE and STX. After the adapter's DLE, an ack frame
        /// goes back carrying the message number found at MsgIn[AckPos + 1], and one more DLE must
        /// arrive for that ack.
        /// </summary>
        internal override bool GetResponseMPI_Override_And_PPI()
        {
            int anz;
            if (2 != ReadSingle())
            {
                LOG("*** GetResponseMPI_Override_And_PPI no STX before answer Data.");
                // If the first byte is not STX, one more byte is read and not checked.
                ReadSingle();
            }
            if (false == SendSingle(16)) return false;
            anz = ReadMPI2(MsgIn);
            if (anz <= 0)
            {
                LOG("*** GetResponseMPI_Override_And_PPI no answer Data.");
                return false;
            }
            if (16 != ReadSingle())
            {
                LOG("*** GetResponseMPI_Override_And_PPI: no DLE.");
                return false;

            }
            SendAck(MsgIn[AckPos + 1]);
            if (16 != ReadSingle())
            {
                LOG("*** GetResponseMPI_Override_And_PPI: no DLE after Ack.");
                return false;

            }
            return true;
        }
        internal bool SendMessageMPI(ref S7Basis.PDU aPDU)
        {
            // The size is 2 plus the PDU parts: it covers the 0xF1 byte and the message-number
            // byte that precede the PDU in MsgOut.
            if (0 != SendDialog2(2 + aPDU.HeaderLen + aPDU.ParamLen + aPDU.DataLen))
            {
                LOG("*** SendMessageMPI error in SendDialog.");
                return false;
            }
            if(2 != ReadSingle())
            {
                LOG("*** SendMessageMPI no STX after SendDialog.");
                if (2 != ReadSingle())
                {
                    LOG("*** SendMessageMPI no STX after SendDialog.");
                    return false;
                }
                LOG("*** SendMessageMPI got STX after retry.");
                return false;
            }
            // After the adapter's STX, DLE confirms it, GetAck must then find the number stored in
            // NeedAckNumber, and a last DLE closes the exchange.
            if (SendSingle(16))
            {
                if (GetAck())
                {
                    return SendSingle(16);
                }
            }
            return false;
        }
        /// <summary>
        /// Returns 0 when the frame was accepted and -1 when the STX could not be sent or no DLE
        /// came. On a missing DLE it first waits once more, then resends the frame, and as a last
        /// step restarts the whole STX handshake and sends again.
        /// </summary>
        internal int SendDialog2(int aSize)
        {
            int c;

            if (SendSingle(2))
            {

                if (16 != ReadSingle())
                {
                    LOG("*** no DLE before send.");
                    return -1;
                }
                // Frames longer than 5 bytes carry a message number. NeedAckNumber keeps the value
                // GetAck will demand, and MsgOut[AckPos + 1] gets the same value while the counter
                // moves on; e.g. with MessageNumber 7 both hold 7 and the counter becomes 8.
                if (5 < aSize)
                {
                    NeedAckNumber = MessageNumber;
                    MsgOut[AckPos + 1] = IncMessageNumber();

                }
                SendWithPrefix2(aSize);
                if (16 != (c = ReadSingle()))
                {
                    LOG("*** no DLE after send(1) {0}", c);
                    if (16 != (c = ReadSingle()))
                    {
                        LOG("*** no DLE after send(2) {0}", c);
                        SendWithPrefix2(aSize);
                        if (16 != (c = ReadSingle()))
                        {
                            LOG("*** no DLE after resend(3) {0}", c);

                            SendSingle(2);//schickt die 0x02, wenn erstes mal keine Antwort kam
                            if (16 != (c = ReadSingle()))
                            {
                                LOG("*** no DLE before resend.");
                                return -1;
                            }
                            SendWithPrefix2(aSize);
                            if (16 != (c = ReadSingle()))
                            {
                                LOG("*** no DLE before resend.");
                                return -1;
                            }
                            LOG("*** got DLE after repeating whole transmisson.");
                            return 0;

                        }
                        else LOG("*** got DLE after resend(3) {0}", c);
                    }
                }
            }
            else
            {
                return -1;
            }
            return 0;
        }
        internal int SendAck(int aMsgNumber)
        {
            // The ack payload is 0xb0, 0x01 and the low byte of aMsgNumber. GetAck expects the
            // same layout on receive, with 0xb0 at AckPos and the number at AckPos + 2.
            byte[] B = { 0xb0, 0x01, 0x00 };

            B[2] = (byte)aMsgNumber;
            return (SendWithPrefix(B, 3));
        }

        internal bool GetAck()
        {
            int ret;
            int ackMsgNumber = NeedAckNumber;
            byte[] Buf = new byte[MaxRawDataLen];

            // A return of 0 or more passes this test, so an empty read is caught by the length
            // check below.
            if ((ret = ReadMPI(Buf)) < 0)
            {
                return false;
            }

            // ReadMPI counts the header, the three ack bytes, the DLE 0x03 pair and the check
            // byte. With the four-byte header (AckPos 4) that is 4 + 3 + 3 = 10 = AckPos + 6.
            if (ret != AckPos + 6)
            {
                LOG("GetAck wrong length {0} for ack. Waiting for {1} dump:", ret, ackMsgNumber);
                return false;
            }

            if (0xb0 != Buf[AckPos])
            {
                LOG("GetAck char[6] {0} no ack", Buf[AckPos + 2]);
                return false;
            }

            if (ackMsgNumber != Buf[AckPos + 2])
            {
                LOG("GetAck got: {0} need: {1}", Buf[AckPos + 2], ackMsgNumber);
                return false;
            }
            return true;

        }
        /// <summary>
        /// Each 0x10 in aBuf is sent twice, then DLE, 0x03 and a check byte are appended. The check
        /// starts at 0x13 and XORs every byte except 0x10 bytes, which leave it unchanged; e.g.
        /// 0x05 0x01 gives 0x13 ^ 0x05 ^ 0x01 = 0x17. The output, doubled bytes included, must fit
        /// in MaxRawDataLen. It returns 0 in every case.
        /// </summary>
        internal int SendWithCRC(byte[] aBuf, int aBufSize)
        {
            byte crc;
            byte[] Buf = new byte[MaxRawDataLen];
            int i;
            int ind = 0;

            crc = 0x13;

            for (i = 0; i < aBufSize; i++)
            {
                Buf[ind] = aBuf[i];
                ind++;
                if (0x10 == aBuf[i]) //DLE steuerzeichen werden verdoppelt
                {
                    Buf[ind] = 0x10;
                    ind++;
                }
                else
                {
                    crc ^= aBuf[i];    //crc1 einzelsteuerzeichen
                }
            }
            Buf[ind] = 0x10;
            Buf[ind + 1] = 0x03;
            Buf[ind + 2] = crc;
            ind += 3;



            WriteDataRaw(Buf, 0, ind);
            return 0;
        }
        internal int SendWithPrefix(byte[] aBuf, int aSize)
        {
            byte[] Buf = new byte[MaxRawDataLen];
            byte[] Old_P = new byte[] { 0x04, 0x80, 0x80, 0x0c, 0x03, 0x14 };
            byte[] P = new byte[] { 0, 0x0C, 0x03, 0x03 };
            int pSize;

            // The four-byte header is 0, 0x0C, ConnectionNumber2, ConnectionNumber. The six-byte
            // header carries the PLC address ORed into its second byte and the two connection
            // numbers in its last two bytes. The payload starts at the header length, which is the
            // same value InitNewConnection gives AckPos for that adapter.
            if (((S7300MPISettings)Settings).AdapterType != eAdapterType.S7_972_0CA23_0XAC)
            {
                P[2] = ConnectionNumber2;
                P[3] = ConnectionNumber;
                pSize = P.Length;

                System.Buffer.BlockCopy(P, 0, Buf, 0, pSize);
                System.Buffer.BlockCopy(aBuf, 0, Buf, pSize, aSize);

                return SendWithCRC(Buf, aSize + pSize);
            }
            else
            {
                Old_P[4] = ConnectionNumber2;
                Old_P[5] = ConnectionNumber;
                pSize = Old_P.Length;
                System.Buffer.BlockCopy(Old_P, 0, Buf, 0, pSize);
                System.Buffer.BlockCopy(aBuf, 0, Buf, pSize, aSize);
                Buf[1] |= ((S7300MPISettings)Settings).MPIAdr; //Zieladresse eintragen im alten (AG) Protokoll
                System.Buffer.BlockCopy(aBuf, 0, Buf, pSize, aSize);

                return SendWithCRC(Buf, aSize + pSize);
            }
        }
        /// <summary>
        /// Sends MsgOut itself, not a copy. The header overwrites its first bytes and 0xF1 goes
        /// right after it, so the caller lays out the message number at AckPos + 1 and the PDU from
        /// PDUstartO. aSize counts from the 0xF1 byte. E.g. with the four-byte header: 0xF1 at 4,
        /// the number at 5, the PDU from 6, and 4 + aSize bytes are framed.
        /// </summary>
        internal int SendWithPrefix2(int aSize)
        {
            byte[] Old_P = new byte[] { 0x04, 0x80, 0x80, 0x0c, 0x03, 0x14 };
            byte[] P = new byte[] { 0, 0x0C, 0x03, 0x03 };
            int pSize;

            if (((S7300MPISettings)Settings).AdapterType != eAdapterType.S7_972_0CA23_0XAC)
            {
                P[2] = ConnectionNumber2;
                P[3] = ConnectionNumber;

                pSize = P.Length;
                System.Buffer.BlockCopy(P, 0, MsgOut, 0, pSize);
                MsgOut[pSize] = 0xF1;
                return SendWithCRC(MsgOut, aSize + pSize);
            }
            else
            {

                Old_P[4] = ConnectionNumber2;
                Old_P[5] = ConnectionNumber;
                pSize = Old_P.Length;
                System.Buffer.BlockCopy(Old_P, 0, MsgOut, 0, pSize);
                MsgOut[1] |= ((S7300MPISettings)Settings).MPIAdr; //Zieladresse eintragen im alten (AG) Protokoll
                MsgOut[pSize] = 0xF1;
                return (SendWithCRC(MsgOut, aSize + pSize));
            }
        }

        /// <summary>
        /// One request to the adapter: STX out, then DLE back (one extra read is allowed). The
        /// framed aFix follows, then DLE and STX come from the adapter and are confirmed with DLE.
        /// The adapter's reply frame is left for the caller to read.
        /// </summary>
        internal bool InitStep(int aStep, byte[] aFix, int aLen, string aDebugInfoCaller)
        {

            if (false == SendSingle(2)) return false;

            if (16 != ReadSingle())
            {
                LOG("{0}->InitStep no answer (DLE) from adapter.", aDebugInfoCaller);
                if (16 != ReadSingle())
                {
                    LOG("{0}->InitStep no answer (DLE) from adapter.", aDebugInfoCaller);
                    return false;
                }
            }

            SendWithCRC(aFix, aLen);

            if (16 != ReadSingle()) // DLE return
            {
                return false;
            }

            if (2 != ReadSingle()) return false;


            if (SendSingle(16))
            {
                return true;
            }

            return false;
        }
        /// <summary>
        /// Reads byte by byte and returns how many bytes it kept. A DLE or STX as the first byte is
        /// returned alone with length 1, and a read of 0 bytes returns 0 even in mid-frame. A
        /// doubled DLE is stored once, since l-- drops the copy. A DLE followed by 0x03 ends the
        /// frame after one more byte, the check byte, is counted. E.g. 0x05 0x10 0x10 0x10 0x03
        /// 0x2A returns 5 and stores 0x05 0x10 0x10 0x03 0x2A.
        /// </summary>
        internal int ReadMPI(byte[] aBuf)
        {
            int l = 0;
            int lFix = 0, ret;
            byte crc = 0x00;

            while (true)
            {
                ret = ReadDirectDataRaw(aBuf, l, 1);
                if (ret == 0)
                {
                    return 0;
                }
                l += ret;
                if (1 == l && 0x10 == aBuf[l - 1]) return 1;
                if (1 == l && 0x02 == aBuf[l - 1]) return 1;
                if (0x10 == aBuf[l - 1])
                {
                    if (0 == lFix) lFix = 1;
                    else if (1 == lFix) { lFix = 0; l--; }
                }
                if (3 == lFix) return l;
                crc ^= aBuf[l - 1];
                if (0x03 == aBuf[l - 1])
                {
                    if (1 == lFix) lFix = 3;
                }
            }
        }
        internal int ReadMPI2(byte[] aBuf)
        {
            // Only a frame longer than one byte is confirmed with DLE and followed by STX; a lone
            // control byte or 0 is returned without sending anything.
            int l = ReadMPI(aBuf);
            if (l > 1)
            {
                if (SendSingle(16)) SendSingle(2);
            }
            return (l);
        }

        /// <summary>
        /// The local address goes into Fix[16] and the ProfiBusSpeed value into Fix[15], and Fix[7]
        /// is changed for the two speeds named. The frame is then run as one InitStep, and the
        /// adapter's reply is read and confirmed with DLE. A driver exception gives false.
        /// </summary>
        private bool InitAdapterMPI2()
        {
            byte[] Fix = new byte[]
                {
                0x01, 0x03, 0x02
                    ,0x17
                    ,0x00
                    ,0x9f
                    ,0x01
                    ,0x3c
                    ,0x00
                    ,0x90
                    ,0x01
                    ,0x14
                    ,0x00
                    ,0x00
                    ,0x05
                    ,0x02
                    ,0x00
                    ,0x0F
                    ,0x05
                    ,0x01
                    ,0x01 //parameter
                    ,0x03, 0x80
                };
            bool r;

            byte[] Buf = new byte[MaxRawDataLen];
            Fix[16] = ((S7300MPISettings)Settings).LocalMPI; //ARS-Quelladresse eintragen
            if (((S7300MPISettings)Settings).ProfiBusSpeed == eProfiBusSpeed.Speed500k) Fix[7] = 0x64;
            if (((S7300MPISettings)Settings).ProfiBusSpeed == eProfiBusSpeed.Speed1500k) Fix[7] = 0x96;

            try
            {

                Fix[15] = (byte)((S7300MPISettings)Settings).ProfiBusSpeed;

                if (InitStep(1, Fix, Fix.Length, "initAdapterMPI2"))
                {
                    ReadMPI(Buf);
                    LOG("initAdapterMPI2 success.");
                    r = SendSingle(16);
                }
            }
            catch (PlcDriverException e)
            {
                LOG(StrError(S7ErrorCodes.InitAdapterFailed));
                return false;
            }
            return true;
        }

        /// <summary>
        /// The first reply must match Response1 for a zero Memcmp result. The second request is
        /// Fix2, patched with the local address and speed as in InitAdapterMPI2, and its reply is
        /// compared with Response2Old.
        /// </summary>
        internal bool InitAdapterMPI1()
        {
            byte[] Fix1 = new byte[]
                {
                0x01, 0x0d
                    , 0x02
                };
            ushort[] Response1 = new ushort[]
                {
                    0x01, 0x10D
                    ,0x20
                    ,0x56, 0x30, 0x30, 0x2E

                    ,0x138, 0x133
                };

            ushort[] Response2Old = new ushort[]
            {
                0x01, 0x03
                    ,0x20
                    ,0x45, 0x3D, 0x30, 0x33

                    ,0x133, 0x130
                };

            byte[] Fix2 = new byte[]
                {
                0x01, 0x03, 0x02
                    ,0x27
                    ,0x00
                    ,0x9f
                    ,0x01
                    ,0x3c
                    ,0x00
                    ,0x90
                    ,0x01
                    ,0x14
                    ,0x00
                    ,0x00
                    ,0x05
                    ,0x02
                    ,0x00
                    ,0x1F
                    ,0x02
                    ,0x01
                    ,0x01
                    ,0x03
                    ,0x80
                };

            byte[] MPI1Abschluß = new byte[]
                {
                    0x01, 0x0C
                    ,0x02
                };
            byte[] Buf = new byte[MaxRawDataLen];

            int anz;


            try
            {
                // 1. Schritt

                if (false == InitStep(1, Fix1, Fix1.Length, "MPI 1 initAdapter"))
                {
                    LOG(StrError(S7ErrorCodes.InitAdapterFailed));
                    return false;
                }
                // 2. Schritt
                anz = ReadMPI(Buf);

                if (false == SendSingle(16)) return false;

                if (0 != Memcmp(Response1, Buf, Response1.Length))
                {
                    return false;
                }
                //             3. Schritt
                Fix2[16] = ((S7300MPISettings)Settings).LocalMPI; //ARS-Quelladresse eintragen
                if (((S7300MPISettings)Settings).ProfiBusSpeed == eProfiBusSpeed.Speed500k) Fix2[7] = 0x64;
                if (((S7300MPISettings)Settings).ProfiBusSpeed == eProfiBusSpeed.Speed1500k) Fix2[7] = 0x96;

                Fix2[15] = (byte)((S7300MPISettings)Settings).ProfiBusSpeed;

                if (false == InitStep(4, Fix2, Fix2.Length, "MPI 1 initAdapter"))
                {
                    LOG(StrError(S7ErrorCodes.InitAdapterFailed));
                    return false;
                }

                // 4. Schritt

                anz = ReadMPI(Buf);

                if (false == SendSingle(16)) return false;

                // When this Memcmp result is not 1, a closing sequence follows. It sends STX,
                // reads a frame, sends MPI1Abschluß, and then requires DLE and a lone STX, each
                // confirmed with DLE before success. When the result is 1, success instead needs
                // the first half of Response1 to match the buffer.
                if (1 != Memcmp(Response2Old, Buf, Response2Old.Length))
                {
                    if (false == SendSingle(2)) return false;

                    anz = ReadMPI2(Buf);
                    SendWithCRC(MPI1Abschluß, MPI1Abschluß.Length);

                    if (16 != ReadSingle())
                    {
                        return false;
                    }

                    anz = ReadMPI(Buf);
                    if (1 != anz)
                    {
                        return (false);
                    }

                    if (2 != Buf[0])
                    {
                        return false;
                    }

                    if (false == SendSingle(16)) return false;


                    anz = ReadMPI(Buf);
                    if (false == SendSingle(16)) return false;

                    return (true);
                }

                if (0 == Memcmp(Response1, Buf, Response1.Length / 2))
                {
                    LOG("MPI 1 initAdapter() success.");
                    return true;
                }
            }
            catch (PlcDriverException e)
            {
                LOG(StrError(S7ErrorCodes.InitAdapterFailed));
                return false;
            }

            LOG(StrError(S7ErrorCodes.InitAdapterFailed));
            return false;
        }


        /// <summary>
        /// A 136-byte reply yields 126 bytes from offset 6 copied into aBuf, which must hold that
        /// many, and 126 is returned. Any other length, or a failed InitStep, returns 0, and a
        /// driver exception returns S7ErrorCodes.HardwareException. DLE is sent only on success.
        /// </summary>
        internal int ListReachablePartnersMPI(byte[] aBuf)
        {
            int anz;
            byte[] Buf = new byte[MaxRawDataLen];
            byte[] Fix = { 0x01, 0x07, 0x02 };

            try
            {
                if (true == InitStep(1, Fix, Fix.Length, "ListReachablePartnersMPI"))
                {

                    anz = ReadMPI(Buf);
                    LOG("ListReachablePartnersMPI PLC response length (136) = {0}", anz);
                    if (136 == anz)
                    {
                        SendSingle(16);
                        Buffer.BlockCopy(Buf, 6, aBuf, 0, 126);
                        return (126);
                    }
                    else
                    {
                        return (0);
                    }
                }
            }
            catch (PlcDriverException e)
            {
                return (S7ErrorCodes.HardwareException);
            }
            return (0);
        }

        /// <summary>
        /// The first connection number is 3 for the 0CA21 and 0CA22 adapters and 20 otherwise.
        /// InitNewConnection copies it to ConnectionNumber, the connect requests embed it, and
        /// SendWithPrefix puts it into every header.
        /// </summary>
        internal void InitNewInterface()
        {
            NextConnection = 20;
            switch (((S7300MPISettings)Settings).AdapterType)
            {
                case eAdapterType.S7_972_0CA21_0XAC:
                case eAdapterType.S7_972_0CA22_0XAC:
                    NextConnection = 3;
                    break;
                case eAdapterType.S7_972_0CA23_0XAC:
                    break;
            }
        }

        /// <summary>
        /// Offsets follow the header size. With the four-byte header, AckPos is 4 and the PDU
        /// starts at 6, after 0xF1 and the message number. With the six-byte header they are 6 and
        /// 8. None matches no case, so the offsets keep their earlier values.
        /// </summary>
        internal void InitNewConnection(int aRack, int aSlot)
        {
            Rack = aRack;
            Slot = aSlot;
            MaxPDUlength = 1920;
            ConnectionNumber = NextConnection;
            PDUnumber = 0xfffe;
            MessageNumber = 0;

            switch (((S7300MPISettings)Settings).AdapterType)
            {
                case eAdapterType.S7_972_0CA21_0XAC:
                case eAdapterType.S7_972_0CA22_0XAC:
                    PDUstartO = 6;
                    PDUstartI = 6;
                    AckPos = 4;
                    break;
                case eAdapterType.S7_972_0CA23_0XAC:
                    PDUstartO = 8;
                    PDUstartI = 8;
                    AckPos = 6;
                    break;
            }

        }

        public override bool InitAdapterMPI_Override_And_PPI()
        {
            bool ret;
            // InitNewInterface must run first, because InitNewConnection copies NextConnection
            // into ConnectionNumber.
            InitNewInterface();
            InitNewConnection(0, 0);

            if (((S7300MPISettings)Settings).AdapterType != eAdapterType.S7_972_0CA23_0XAC)
            {
                ret = InitAdapterMPI2();
            }
            else
            {
                ret = InitAdapterMPI1();
            }

            return (ret);
        }

        public override bool ConnectPLCMPI_Override_And_PPI()
        {
            if (((S7300MPISettings)Settings).AdapterType != eAdapterType.S7_972_0CA23_0XAC) return (ConnectPLCMPI2());

            return (ConnectPLCMPI1());
        }

        /// <summary>
        /// Sends the connect request with ConnectionNumber at NegOut[3] and the PLC address near
        /// the end. The reply is compared with NegIn, patched with the same address, over the reply
        /// length. Byte 3 of the reply becomes ConnectionNumber2 for all later headers. A bare DLE
        /// must follow before SetComm is sent with the header. DLE and a lone STX are then needed,
        /// the STX is confirmed, and the reply is read, confirmed and checked against SetCommIn.
        /// The PDU-length negotiation gives the result.
        /// </summary>
        internal bool ConnectPLCMPI2()
        {
            int anz;
            bool r = false;
            byte[] Buf = new byte[MaxRawDataLen];
            byte[] NegOut =
                  {
                      0,
                      13,

                      0, 3, 224, 4,
                      0x00, 0x80, 0x00, 0x02, 0x01, 0x06,
                      0x01,
                      0x00, 0x00,
                      0x01, 0x02, 0x03, 0x01,
                      0x00
                  };
            ushort[] NegIn = //Parameter Negotiation
                  {
                      0,
                      12, 259,259,
                      0xD0, 4, 0x00, 0x80, 1, 6, 0, 2,
                      0,
                      1, 2, 3, 1, 0, 1,
                      0x00, 16, 3, 0x4d
                  };
            byte[] SetComm =
                  {
                      0x05,
                      0x01
                  };
            ushort[] SetCommIn = //Parameter Negotiation
                  {
                      0,
                      12, 259, 259,
                      0x05,
                      1, 0x10, 3,
                      0x1B
                  };

            S7Basis.PDU PDUnumberPacket = new S7Basis.PDU();

            NegOut[3] = ConnectionNumber;
            NegOut[NegOut.Length - 3] = ((S7300MPISettings)Settings).MPIAdr;
            NegIn[15] = ((S7300MPISettings)Settings).MPIAdr;
            // The address is XORed into the expected check byte because SendWithCRC-style framing
            // XORs every data byte into it.
            NegIn[NegIn.Length - 1] ^= ((S7300MPISettings)Settings).MPIAdr; // telegramm checksumme ändern
            try
            {

                InitStep(1, NegOut, NegOut.Length, "ConnectPLCMPI2");

                anz = ReadMPI2(Buf);

                if (0 != Memcmp(NegIn, Buf, anz))
                {
                    LOG("ConnectPLCMPI2 error on step 3");
                    return false;
                }

                ConnectionNumber2 = Buf[3];

                anz = ReadMPI(Buf);
                if (1 != anz || 16 != Buf[0])
                {
                    LOG("ConnectPLCMPI2 error on step 4");
                    return false;

                }
                SendWithPrefix(SetComm, SetComm.Length);

                anz = ReadMPI(Buf);
                if (1 != anz || 16 != Buf[0])
                {
                    LOG("ConnectPLCMPI2  error on step 5");
                    return false;

                }
                anz = ReadMPI(Buf);
                if (1 != anz || 2 != Buf[0])
                {
                    LOG("ConnectPLCMPI2 error on step 6");
                    return false;
                }

                if (r = SendSingle(16))
                {

                    anz = ReadMPI(Buf);
                    if (r = SendSingle(16))
                    {
                        if (0 != Memcmp(SetCommIn, Buf, anz))
                        {
                            LOG("ConnectPLCMPI2 error on step 7");
                            return false;
                        }

                        // Startup

                        PDUnumberPacket = new PDU();
                        r = NegPDUlengthRequest(ref PDUnumberPacket);

                    }
                }
            }
            catch (PlcDriverException)

            {
                // A driver exception fails the connect, whatever the last step had set in r.
                return false;

            }

            return (r);
        }

        /// <summary>
        /// Same flow for the six-byte-header adapter. The PLC address is ORed into byte 1 of the
        /// request and of both expected replies, ConnectionNumber goes to NegOut[5], and MsgIn[5]
        /// of the reply becomes ConnectionNumber2. Replies are compared over half the pattern
        /// length, and the single DLE and STX replies are read with ReadSingle instead of ReadMPI.
        /// </summary>
        internal bool ConnectPLCMPI1()
        {
            bool r;
            byte[] NegOut =
                  {
                   0x04, 0x80, 0x80, 0x0D,
                   0x00, 0x14, 224, 4, 0x00, 0x80, 0x00, 0x02, 0x00, 0x02,
                   0x01, 0x00, 0x01,
                   0x00
                  };
            ushort[] NegIn =
                  {
                   0x04, 0x80, 0x180, 0x0C,
                   0x114, 259, 208, 4,  0x00, 0x80, 0x00, 0x02, 0x00, 0x02,
                   0x01, 0x00, 0x01,
                   0x00
                  };
            byte[] SetComm =
            {
                0x05,
                0x01
            };
            ushort[] SetCommIn =
            {
                0x04, 0x80, 0x180, 0x0C,
                0x114, 259,
                0x05, 0x01
            };
            byte[] Buf = new byte[MaxRawDataLen];
            int anz;
            PDU PDUnumberPacket = new PDU();

            NegOut[1] |= ((S7300MPISettings)Settings).MPIAdr;
            NegOut[5] = ConnectionNumber;
            NegIn[1] |= ((S7300MPISettings)Settings).MPIAdr;
            SetCommIn[1] |= ((S7300MPISettings)Settings).MPIAdr;


            try
            {

                InitStep(1, NegOut, NegOut.Length, "ConnectPLCMPI1");
                ReadMPI2(MsgIn);

                if (0 != Memcmp(NegIn, MsgIn, NegIn.Length / 2))  // nur relevante Bereiche vergleichen
                {
                    return false;
                }
                ConnectionNumber2 = MsgIn[5];

                if (16 != ReadSingle())
                {
                    LOG("ConnectPLCMPI1 missing DLE in step 4.");
                    return false;
                }

                SendWithPrefix(SetComm, SetComm.Length);

                if (16 != ReadSingle())
                {
                    LOG("ConnectPLCMPI1 missing DLE. error on step 5.");
                    return false;

                }

                if (2 != ReadSingle())
                {
                    LOG("ConnectPLCMPI1 missing STX. error on step 5.");
                    return false;
                }

                // acknowledge the response
                SendSingle(16);

                ReadMPI2(MsgIn);
                if (0 != Memcmp(SetCommIn, MsgIn, SetCommIn.Length / 2)) // nur relevante Bereiche vergleichen
                {
                    LOG("ConnectPLCMPI1. error on step 6.");
                    return false;
                }

                // Startup packet
                PDUnumberPacket = new PDU();
                r = NegPDUlengthRequest(ref PDUnumberPacket);

            }
            catch (PlcDriverException)
            {
                return false;
            }
            return r;
        }

        /// <summary>
        /// Sends the one-byte 0x80 payload with the adapter header. The order is: STX out, DLE in,
        /// frame out, DLE in, DLE out, STX in, reply frame in, DLE out. Each expected control byte
        /// must come as a one-byte ReadMPI result. A missing one, or a driver exception, gives
        /// false.
        /// </summary>
        public override bool DisconnectPLCMPI_Override_And_PPI()
        {
            int anz;
            byte[] CommandEnd = { 0x80 };

            byte[] Buf = new byte[MaxRawDataLen];


            bool r2;

            try
            {
                if (false == SendSingle(2)) return false;

                anz = ReadMPI(Buf);
                if (1 != anz || 16 != Buf[0])
                {
                    LOG("DisconnectPLCMPI_Override_And_PPI *** no DLE before send.");
                    return false;

                }
                SendWithPrefix(CommandEnd, CommandEnd.Length);

                anz = ReadMPI(Buf);
                if (1 != anz || 16 != Buf[0])
                {
                    LOG("DisconnectPLCMPI_Override_And_PPI *** no DLE after send.");
                    return false;

                }

                if (false == SendSingle(16)) return false;

                anz = ReadMPI(Buf);
                if (1 != anz || 2 != Buf[0])
                {
                    LOG("DisconnectPLCMPI_Override_And_PPI() error on step 6.");
                    return false;
                }

                anz = ReadMPI(Buf);
                if (false == (r2 = SendSingle(16)))
                {
                    return false;
                }
            }
            catch (PlcDriverException)
            {
                return false;
            }
            return r2;

        }
        /// <summary>
        /// The replies after STX and after the Stop frame are read but not checked. The result is
        /// that of the last SendSingle, and any driver exception gives false.
        /// </summary>
        public override bool DisconnectAdapterMPI_Override_And_PPI()
        {
            byte[] Stop = { 0x01, 0x04, 0x02 };
            byte[] Response = new byte[MaxRawDataLen];
            bool r;
            try
            {
                if (false == (r = SendSingle(2))) return false;

                ReadMPI(Response);

                SendWithCRC(Stop, Stop.Length);  //schickt Soft-STOP an den Adapter

                ReadMPI(Response);
                ReadMPI(Response);

                if (false == (r = SendSingle(16))) return false;

                ReadDirectDataRaw(Response, 0, MaxRawDataLen); //wartet bis timeouts den ablauf beenden. sollte nicht vorkommen!
                if (false == (r = SendSingle(16))) return false;

            }
            catch (PlcDriverException)
            {
                return false;
            }
            return r;
        }

        public override void SetupPort(DriverDef.LineMode aMode)
        {
            base.SetupPort(aMode);
            // Serial lines get DTR off and RTS on after the base setup; in every line mode
            // OriginalTimeout becomes the one-character timeout.
            if (aMode == DriverDef.LineMode.Serial)
            {
                serial.DtrEnable = false;
                serial.RtsEnable = true;
            }

            OriginalTimeout = OneCharSerialTimeout;
        }
        public override bool InitPlcCommunication()
        {
            bool ret;

            Logger.Add(DriverManager.DriverNames[(byte)DriverManager.eDriverNames.Siemens_S7_300_MPI]);
            Logger.Add("Init PLC communication");

            // Connect runs only after a successful adapter init. Adapter type, addresses and bus
            // speed are logged only after a good connect, and the result is stored in IsOnline as
            // well as returned.
            if (true == (ret = InitAdapterMPI_Override_And_PPI()))
            {
                if (true == (ret = ConnectPLCMPI_Override_And_PPI()))
                {
                    String adapterName = ((S7300MPISettings)Settings).AdapterType.ToString();
                    Logger.Add("MPI adapter {0}", adapterName);
                    Logger.Add(string.Format("PLC address={0}, this address={1}", ((S7300MPISettings)Settings).MPIAdr, ((S7300MPISettings)Settings).LocalMPI));
                    Logger.Add(string.Format("Profibus speed={0}", ((S7300MPISettings)Settings).ProfiBusSpeed.ToString()));
                }
                else
                {
                    Logger.Add("Connect PLC failed!!!! ");
                }
            }
            else
            {
                Logger.Add("InitAdapter failed!!!! ");
            }
            return IsOnline = ret;
        }
    }
}
