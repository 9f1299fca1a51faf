using System;

namespace Symerix.PlcDrivers
{
    /// <summary>
    /// S7 PDU layer of the PPI, MPI and S7online drivers. Requests are built at
    /// MsgOut[PDUstartO] and replies read at MsgIn[PDUstartI]; the subclass hooks put the frame
    /// around them and carry it. A request header is 0x32, type 1, 2 reserved bytes, the PDU
    /// number, parameter length and data length (10 bytes, all 16-bit fields high byte first);
    /// a reply (type 2 or 3) adds error class and error code (12 bytes).
    /// </summary>
    public abstract class S7Basis : DriverDef
    {
        public class PDU
        {
            public int HeaderLen;
            public int ParamLen;
            public int DataLen;
        }

        /// <summary>
        /// The values are the bus speed codes sent to the MPI adapter.
        /// </summary>
        public enum eProfiBusSpeed : byte
        {
            Speed187k = 2,
            Speed500k = 3,
            Speed1500k = 4
        }

        private const byte FuncRead = 0x04;
        private const byte FuncWrite = 0x05;
        private const byte FuncSetupCommunication = 0xF0;
        private const byte AreaFlags = 0x83;          // M (IR band)
        private const byte AreaDataBlocks = 0x84;     // DB; on the 200 the V memory is DB 1
        private const byte ItemResultOk = 0xFF;

        internal const int MaxRawDataLen = 2048;

        internal byte[] MsgOut = new byte[MaxRawDataLen];
        internal byte[] MsgIn = new byte[MaxRawDataLen];
        internal int AnswLen;
        internal int PDUstartO;
        internal int PDUstartI;
        internal int AckPos;
        internal byte NeedAckNumber;
        internal int Rack;
        internal int Slot;
        internal int MaxPDUlength;
        internal byte NextConnection;
        internal byte ConnectionNumber;
        internal byte ConnectionNumber2;
        internal byte MessageNumber;
        internal int PDUnumber;

        #region single bytes, log, compare
        /// <summary>
        /// Reads one byte; -1 when none arrived in time.
        /// </summary>
        internal int ReadSingle()
        {
            if (ReadDirectDataRaw(RXbuf, 0, 1) < 1)
            {
                return -1;
            }
            return RXbuf[0];
        }

        internal bool SendSingle(int aChar)
        {
            TXbuf[0] = (byte)aChar;
            return WriteDataRaw(TXbuf, 0, 1);
        }

        internal void LOG(string aFormat, params object[] aArgs)
        {
            Logger.Add(aFormat, aArgs);
        }

        internal string StrError(int aCode)
        {
            return S7ErrorCodes.ErrorAsString(aCode);
        }

        /// <summary>
        /// Compares aLen bytes of aBuf with a pattern; a pattern entry with bit 0x100 set matches
        /// any byte. Returns 0 when equal, else the index of the first mismatch plus 1.
        /// </summary>
        internal int Memcmp(ushort[] aPattern, byte[] aBuf, int aLen)
        {
            for (int i = 0; i < aLen && i < aPattern.Length; i++)
            {
                if ((aPattern[i] & 0x100) == 0 && aPattern[i] != aBuf[i])
                {
                    return i + 1;
                }
            }
            return 0;
        }
        #endregion

        #region PDU
        /// <summary>
        /// Puts a request PDU (header, parameters, data) at MsgOut[PDUstartO] and sets the
        /// lengths in aPDU. Each request takes the next PDU number.
        /// </summary>
        private void BuildRequest(PDU aPDU, byte[] aParam, byte[] aData)
        {
            int h = PDUstartO;

            PDUnumber = (PDUnumber + 1) & 0xFFFF;
            aPDU.HeaderLen = 10;
            aPDU.ParamLen = aParam.Length;
            aPDU.DataLen = aData.Length;
            MsgOut[h] = 0x32;
            MsgOut[h + 1] = 1;
            MsgOut[h + 2] = 0;
            MsgOut[h + 3] = 0;
            MsgOut[h + 4] = (byte)(PDUnumber >> 8);
            MsgOut[h + 5] = (byte)PDUnumber;
            MsgOut[h + 6] = (byte)(aParam.Length >> 8);
            MsgOut[h + 7] = (byte)aParam.Length;
            MsgOut[h + 8] = (byte)(aData.Length >> 8);
            MsgOut[h + 9] = (byte)aData.Length;
            Buffer.BlockCopy(aParam, 0, MsgOut, h + 10, aParam.Length);
            Buffer.BlockCopy(aData, 0, MsgOut, h + 10 + aParam.Length, aData.Length);
        }

        /// <summary>
        /// Checks the reply PDU at MsgIn[PDUstartI] and gives the offsets of its parameters and
        /// data. Returns 0, or the error class and code of the header, or CannotEvaluatePDU.
        /// </summary>
        private int EvaluateReply(out int aParam, out int aData)
        {
            int h = PDUstartI;
            int type = MsgIn[h + 1];
            int headerLen = (type == 2 || type == 3) ? 12 : 10;

            aParam = h + headerLen;
            aData = aParam + ((MsgIn[h + 6] << 8) | MsgIn[h + 7]);
            if (MsgIn[h] != 0x32)
            {
                return S7ErrorCodes.CannotEvaluatePDU;
            }
            if (headerLen == 12)
            {
                return (MsgIn[h + 10] << 8) | MsgIn[h + 11];
            }
            return S7ErrorCodes.ResOK;
        }

        /// <summary>
        /// Setup communication: asks for one job at a time and a PDU of MaxPDUlength bytes; the
        /// PLC's reply gives the PDU length to use.
        /// </summary>
        internal bool NegPDUlengthRequest(ref PDU aPDU)
        {
            int param, data;
            byte[] pa = { FuncSetupCommunication, 0, 0, 1, 0, 1, (byte)(MaxPDUlength >> 8), (byte)MaxPDUlength };

            BuildRequest(aPDU, pa, new byte[0]);
            if (!ExchangeMPI_Override_And_PPI(ref aPDU))
            {
                LOG("NegPDUlengthRequest: {0}", StrError(S7ErrorCodes.Timeout));
                return false;
            }
            int res = EvaluateReply(out param, out data);
            if (res == S7ErrorCodes.ResOK && MsgIn[param] != FuncSetupCommunication)
            {
                res = S7ErrorCodes.UnexpectedFunc;
            }
            if (res != S7ErrorCodes.ResOK)
            {
                LOG("NegPDUlengthRequest: {0}", StrError(res));
                return false;
            }
            MaxPDUlength = (MsgIn[param + 6] << 8) | MsgIn[param + 7];
            LOG("Partner offered PDU length: {0}", MaxPDUlength);
            return true;
        }

        /// <summary>
        /// Reads or writes one block: DM, float and string addresses are DB elements through
        /// AdresseToDb, IR addresses are flag bytes. Register counts are byte counts
        /// (ByteSizeAddressing 1) and the bytes are moved in PLC order.
        /// </summary>
        public override bool ReadData(PlcStruc data)
        {
            ushort db = 0;
            ushort element;
            byte area = AreaDataBlocks;
            bool write = false;
            int param, dataPos;

            int n = GetAntalByteRegistre(data.antalRegisters);
            if (n > Settings.Options.MaxByteIOTrans)
            {
                n = Settings.Options.MaxByteIOTrans;
            }
            switch (data.command)
            {
                case PlcCmds.WRITE_PLC_IR:
                    write = true;
                    goto case PlcCmds.READ_PLC_IR;
                case PlcCmds.READ_PLC_IR:
                    area = AreaFlags;
                    element = (ushort)data.address;
                    break;
                case PlcCmds.WRITE_PLC_MEM:
                case PlcCmds.WRITE_PLC_FLOAT:
                case PlcCmds.WRITE_PLC_STRING:
                    write = true;
                    goto case PlcCmds.READ_PLC_MEM;
                case PlcCmds.READ_PLC_MEM:
                case PlcCmds.READ_PLC_FLOAT:
                case PlcCmds.READ_PLC_STRING:
                    AdresseToDb(data.address, out db, out element);
                    break;
                default:
                    return false;
            }

            // One item: variable spec, transport size BYTE, count, DB, area, bit address.
            int bitAddress = element * 8;
            byte[] pa = { write ? FuncWrite : FuncRead, 1,
                0x12, 0x0A, 0x10, 0x02, (byte)(n >> 8), (byte)n, (byte)(db >> 8), (byte)db,
                area, (byte)(bitAddress >> 16), (byte)(bitAddress >> 8), (byte)bitAddress };
            byte[] da = new byte[write ? 4 + n : 0];
            if (write)
            {
                // Return code, transport size 4 (length in bits), length, data.
                da[1] = 0x04;
                da[2] = (byte)((n * 8) >> 8);
                da[3] = (byte)(n * 8);
                Buffer.BlockCopy(data.b, 0, da, 4, n);
            }

            PDU p = new PDU();
            BuildRequest(p, pa, da);
            try
            {
                if (!ExchangeMPI_Override_And_PPI(ref p))
                {
                    LOG(StrError(S7ErrorCodes.Timeout));
                    return false;
                }
            }
            catch (PlcDriverException)
            {
                return false;
            }

            int res = EvaluateReply(out param, out dataPos);
            if (res == S7ErrorCodes.ResOK && MsgIn[param] != pa[0])
            {
                res = S7ErrorCodes.UnexpectedFunc;
            }
            if (res == S7ErrorCodes.ResOK && MsgIn[dataPos] != ItemResultOk)
            {
                res = MsgIn[dataPos];
            }
            if (res == S7ErrorCodes.ResOK && !write)
            {
                // Transport sizes 3, 4 and 5 give the length in bits, the others in bytes.
                int len = (MsgIn[dataPos + 2] << 8) | MsgIn[dataPos + 3];
                if (MsgIn[dataPos + 1] >= 3 && MsgIn[dataPos + 1] <= 5)
                {
                    len /= 8;
                }
                if (len < n)
                {
                    res = S7ErrorCodes.ShortPacket;
                }
                else
                {
                    Buffer.BlockCopy(MsgIn, dataPos + 4, data.b, 0, n);
                }
            }
            if (res != S7ErrorCodes.ResOK)
            {
                LOG("S7 error {0}: {1}", res, StrError(res));
                return false;
            }
            return true;
        }
        #endregion

        #region hooks
        internal abstract bool ExchangeMPI_Override_And_PPI(ref PDU aPDU);
        public abstract bool InitAdapterMPI_Override_And_PPI();
        public abstract bool ConnectPLCMPI_Override_And_PPI();
        public abstract bool DisconnectPLCMPI_Override_And_PPI();
        public abstract bool DisconnectAdapterMPI_Override_And_PPI();

        /// <summary>
        /// PPI reply: 68 LE LE 68, LE bytes from the destination address on (the PDU starts at 7),
        /// the byte sum of those and 16.
        /// </summary>
        internal virtual bool GetResponseMPI_Override_And_PPI()
        {
            AnswLen = ReadDirectDataRaw(MsgIn, 0, 4);
            if (AnswLen < 4 || MsgIn[0] != 0x68 || MsgIn[3] != 0x68 || MsgIn[1] != MsgIn[2])
            {
                LOG("GetResponse: no PPI frame, {0} bytes", AnswLen);
                return false;
            }
            int frameLen = MsgIn[1] + 6;
            while (AnswLen < frameLen)
            {
                int got = ReadDirectDataRaw(MsgIn, AnswLen, frameLen - AnswLen);
                if (got < 1)
                {
                    LOG(StrError(S7ErrorCodes.ShortPacket));
                    return false;
                }
                AnswLen += got;
            }
            byte sum = 0;
            for (int i = 4; i < frameLen - 2; i++)
            {
                sum += MsgIn[i];
            }
            if (sum != MsgIn[frameLen - 2] || MsgIn[frameLen - 1] != 0x16)
            {
                LOG(StrError(S7ErrorCodes.ChecksumError));
                return false;
            }
            return true;
        }

        /// <summary>
        /// The DB and byte element of a packed address, as AddressConverterS7300 shows it.
        /// </summary>
        internal virtual void AdresseToDb(int aAddr1, out ushort aDB, out ushort aElement)
        {
            AddressConverterS7300.AdresseToFile(aAddr1, out aDB, out aElement);
        }
        #endregion

        #region PLC communication
        public override bool InitPlcCommunication()
        {
            bool ret = InitAdapterMPI_Override_And_PPI() && ConnectPLCMPI_Override_And_PPI();
            IsOnline = ret;
            return ret;
        }

        public override bool ClosePlcCommunication()
        {
            DisconnectPLCMPI_Override_And_PPI();
            DisconnectAdapterMPI_Override_And_PPI();
            return base.ClosePlcCommunication();
        }
        #endregion
    }
}
