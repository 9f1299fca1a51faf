/*
 * Talks to a PLC over a serial line by wrapping each message in a frame: a four-byte length
 * header, the message, a one-byte sum and a closing 0x16. InitPlcCommunication first resets the
 * connection counters and PDU offsets, then negotiates the PDU length. Each later exchange writes
 * the PLC and local addresses in front of the PDU in MsgOut and sends the frame up to three times
 * until a byte comes back. It then sends a short request frame and reads the reply with the shared
 * response reader.
 */
using System;
using System.IO.Ports;
using LandaDex;

#pragma warning disable 0219
#pragma warning disable 0169

namespace Symerix.PlcDrivers
{
    public class S7200PPI : S7Basis
    {
        public S7200PPI()
        {
            ActiveDriver = DriverManager.eDriverNames.Siemens_S7_200_PPI;
        }

        internal void SendLength(int len)
        {
            // The length is sent twice between two 0x68 bytes; e.g. a 13-byte message gives 0x68
            // 0x0D 0x0D 0x68. Only the low eight bits of len are kept.
            byte[] b = { 0x68, (byte)len, (byte)len, 0x68 };
            WriteDataRaw(b, 0, b.Length);

        }
        /// <summary>
        /// Writes the sum and 0x16 in place at b[size] and b[size + 1] and sends size + 2 bytes, so
        /// b needs two spare bytes past size.
        /// </summary>
        internal void SendIt(byte[] b, int size)
        {
            int i;
            UInt16 cksum = 0;

            for (i = 0; i < size; i++)
            {
                // The sum is kept modulo 256 by the mask below; e.g. 0x02, 0x00 and 0x6C add up to
                // 0x6E, which becomes the sum byte.
                cksum += b[i];
            }

            cksum = (UInt16)(cksum & 0xff);
            b[size] = (byte)cksum;
            size++;
            b[size] = 0x16;
            size = size + 1;
            WriteDataRaw(b, 0, size);
        }
        internal void SendRequestData(int alt)
        {
            // The request is three bytes held in a five-byte array so that SendIt can append the
            // sum and 0x16 in place. It gets no SendLength header and goes out only when
            // SendSingle(0x10) returns true.
            byte[] b = { 0, 0, 0x5c, 0, 0 };

            b[0] = ((S7200PPISettings)Settings).MPIAdr;
            b[1] = ((S7200PPISettings)Settings).LocalMPI;
            if (alt != 0)
            {
                b[2] = 0x7c;
            }
            else
            {
                b[2] = 0x5c;
            }

            if (true == SendSingle(0x10)) //ack Response from PLC
            {
                SendIt(b, b.Length - 2);
            }

        }
        /// <summary>
        /// len counts the three address bytes plus the header, parameter and data lengths of p1, so
        /// the PDU must already lie in MsgOut from offset 3, matching PDUstartO. A one-byte read
        /// that returns 0 counts as no answer, and after three such reads the call gives false. Any
        /// PlcDriverException also gives false.
        /// </summary>
        internal override bool ExchangeMPI_Override_And_PPI(ref S7Basis.PDU p1)
        {
            int len, ret;
            bool r = false;

            MsgOut[0] = ((S7200PPISettings)Settings).MPIAdr;
            MsgOut[1] = ((S7200PPISettings)Settings).LocalMPI;
            MsgOut[2] = 0x6C;

            len = 3 + p1.HeaderLen + p1.ParamLen + p1.DataLen;
            try
            {
                SendLength(len);
                SendIt(MsgOut, len);

                // Only the byte count is checked here; the value of the received byte is not
                // looked at.
                ret = ReadDirectDataRaw(MsgIn, 0, 1); //ack Response from PLC
                if (0 == ret)
                {
                    SendLength(len);
                    SendIt(MsgOut, len);
                    ret = ReadDirectDataRaw(MsgIn, 0, 1);
                    if (0 == ret)
                    {
                        SendLength(len);
                        SendIt(MsgOut, len);
                        ret = ReadDirectDataRaw(MsgIn, 0, 1);

                        if (0 == ret)
                        {
                            LOG("timeout in ExchangeMPI_Override_And_PPI!");
                            return false;
                        }
                    }
                }
                SendRequestData(0);
                r = GetResponseMPI_Override_And_PPI();

            }
            catch (PlcDriverException)
            {
                return false;

            }

            return r;
        }

        public override bool ConnectPLCMPI_Override_And_PPI()
        {
            S7Basis.PDU packet = new S7Basis.PDU();


            packet = new PDU();
            bool r = false; ;

            try
            {
                // Connecting consists only of the PDU-length negotiation.
                r = NegPDUlengthRequest(ref packet);
            }
            catch (PlcDriverException)
            {
                return false;
            }
            return r;


        }

        public override bool DisconnectPLCMPI_Override_And_PPI()
        {
            return true;
        }


        public override bool InitAdapterMPI_Override_And_PPI()
        {
            // Sends nothing; it only resets the counters and offsets that the exchange relies on.
            NextConnection = 20;
            MaxPDUlength = 1920;
            ConnectionNumber = NextConnection;
            PDUnumber = 0xfffe;
            MessageNumber = 0;
            PDUstartO = 3;
            PDUstartI = 7;
            return (true);
        }


        public override bool DisconnectAdapterMPI_Override_And_PPI()
        {
            return true;
        }
        internal override void AdresseToDb(int aAddr1, out ushort aDB, out ushort aElement)
        {
            // Every address maps to DB 1, with the address itself as the element number.
            aDB = 1;
            aElement = (ushort)aAddr1;
        }

        public override void SetupPort(DriverDef.LineMode aMode)
        {
            base.SetupPort(aMode);
            OriginalTimeout = OneCharSerialTimeout;
        }
        public override bool InitPlcCommunication()
        {
            bool ret;

            Logger.Add(DriverManager.DriverNames[(byte)DriverManager.eDriverNames.Siemens_S7_200_PPI]);
            Logger.Add("Init PLC communication");
            // Connect runs only after a successful adapter init, and the final result is stored in
            // IsOnline as well as returned.
            if (true == (ret = InitAdapterMPI_Override_And_PPI()))
            {
                if (true == (ret = ConnectPLCMPI_Override_And_PPI()))
                {
                    Logger.Add(string.Format("PLC address={0}, this address={1}", ((S7200PPISettings)Settings).MPIAdr, ((S7200PPISettings)Settings).LocalMPI));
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
