using System;
using System.Text;

namespace LandaDex
{
    public static class PlcValueHelper
    {
        /// <summary>
        /// Set the flag of specified flag bit 
        /// </summary>
        /// <param name="aFlagState">true=set/false=reset</param>
        /// <param name="aFlag">0..31</param>
        /// <param name="aVal"></param>
        /// <returns>new value with flag set</returns>
        public static UInt32 SetFlag(bool aFlagState, byte aFlag, UInt32 aVal)
        {
            UInt32 uiMask;
            UInt32 uiRetVal;

            uiMask = Convert.ToUInt32(1) << aFlag;
            if (aFlagState)
            {
                uiRetVal = aVal | uiMask;     // Set the flag
            }
            else
            {
                uiRetVal = aVal & ~uiMask;    // Reset the flag
            }
            return uiRetVal;
        }

        /// <summary>
        /// Set the flag of specified flag bit 
        /// </summary>
        /// <param name="aFlagState">true=set/false=reset</param>
        /// <param name="aFlag">0..31</param>
        /// <param name="aVal"></param>
        /// <returns>new value with flag set</returns>
        public static UInt16 SetFlag(bool aFlagState, byte aFlag, UInt16 aVal)
        {
            UInt32 uiVal;
            UInt32 uiRetVal;

            uiVal = aVal;
            uiRetVal = SetFlag(aFlagState, aFlag, uiVal);
            // Bits above 15 are dropped, so a flag number of 16 or more leaves the value
            // unchanged.
            uiRetVal = uiRetVal & 0xFFFF;   // Mask
            return Convert.ToUInt16(uiRetVal);
        }

        /// <summary>
        /// Set the flag of specified flag bit 
        /// </summary>
        /// <param name="aFlagState">true=set/false=reset</param>
        /// <param name="aFlag">0..31</param>
        /// <param name="aVal"></param>
        /// <returns>new value with flag set</returns>
        public static Byte SetFlag(bool aFlagState, byte aFlag, Byte aVal)
        {
            UInt32 uiVal;
            UInt32 uiRetVal;

            uiVal = aVal;
            uiRetVal = SetFlag(aFlagState, aFlag, uiVal);
            uiRetVal = uiRetVal & 0xFF;   // Mask
            return Convert.ToByte(uiRetVal);
        }

        /// <summary>
        /// Is the flag with the specified value set 
        /// </summary>
        /// <param name="aFlag">0..15</param>
        /// <param name="aValue"></param>
        public static bool IsFlagSet(int aFlag, UInt16 aValue)
        {
            bool bFlagState = !((aValue & (1 << aFlag)) == 0);
            return bFlagState;
        }

        /// <summary>
        /// Returns the state of the specified flag
        /// </summary>
        /// <param name="aFlag">0..31</param>
        /// <param name="aValue"></param>
        /// <returns>true | false</returns>
        public static bool GetFlagState(int aFlag, UInt32 aValue)
        {
            // The shift is done on a 32-bit int. For flag 31 it gives int.MinValue, which is
            // sign-extended to a long and still tests bit 31 correctly.
            return (((1 << aFlag) & (long)aValue) != 0);
        }

        /// <summary>
        /// Swap 2 Bytes
        /// Useful for Network messages (PC x86/Flash AMD Arm, Network x68k)
        /// </summary>
        /// <param name="aValue"></param>
        public static UInt16 SwapBytes(UInt16 aValue)
        {
            UInt16 uiRetValue;

            uiRetValue = (UInt16)((aValue & 0xFF) << 8);
            uiRetValue |= (UInt16)(aValue >> 8);
            return uiRetValue;
        }

        /// <summary>
        /// Swap 2 Bytes
        /// Useful for Network messages (PC x86/Flash AMD Arm, Network x68k)
        /// </summary>
        /// <param name="aValue"></param>
        public static Int16 SwapBytes(Int16 aValue)
        {
            Int16 uiRetValue;

            uiRetValue = (Int16)((aValue & 0xFF) << 8);
            // The value is masked before shifting, so sign extension cannot leak in. Example:
            // 0x1234 becomes 0x3412.
            uiRetValue |= (Int16)((aValue & 0xFF00) >> 8);
            return uiRetValue;
        }

        /// <summary>
        /// Swap 4 Bytes
        /// Useful for Network messages (PC x86/Flash AMD Arm, Network x68k)
        /// </summary>
        /// <param name="aValue"></param>
        public static UInt32 SwapBytes(UInt32 aValue)
        {
            UInt32 uiRetValue;

            uiRetValue = (aValue & 0x000000FF) << 24;
            uiRetValue |= (aValue & 0x0000FF00) << 8;
            uiRetValue |= (aValue & 0x00FF0000) >> 8;
            uiRetValue |= (aValue & 0xFF000000) >> 24;
            return uiRetValue;
        }

        /// <summary>
        /// Swap 4 Bytes
        /// Useful for Network messages (PC x86/Flash AMD Arm, Network x68k)
        /// </summary>
        /// <param name="aValue"></param>
        public static int SwapBytes(int aValue)
        {
            int uiRetValue;

            uiRetValue = (aValue & 0x000000FF) << 24;
            uiRetValue |= (aValue & 0x0000FF00) << 8;
            uiRetValue |= (aValue & 0x00FF0000) >> 8;
            // The mask 0xFF000000 is a uint, so the expression becomes a long and the top byte
            // moves down without sign extension. Example: 0x12345678 becomes 0x78563412.
            uiRetValue |= (int)((aValue & 0xFF000000) >> 24);
            return uiRetValue;
        }

        /// <summary>
        /// Swap 4 Bytes of Float
        /// Useful for Network messages (PC x86/Flash AMD Arm, Network x68k)
        /// </summary>
        /// <param name="aValue"></param>
        public static float SwapBytes(float aValue)
        {
            // Reverses the four bytes of the value as laid out by BitConverter, which follows the
            // machine's byte order. A swapped pattern may read as NaN.
            byte[] bRet = new byte[4];
            byte[] bTmp = BitConverter.GetBytes(aValue);

            bRet[0] = bTmp[3];
            bRet[1] = bTmp[2];
            bRet[2] = bTmp[1];
            bRet[3] = bTmp[0];
            return BitConverter.ToSingle(bRet, 0);
        }

        /// <summary>
        /// Write a short (2 byte) to a byte array (LowByteFirst)
        /// </summary>
        /// <param name="aValue"></param>
        /// <param name="aDest"></param>
        /// <param name="aOffset"></param>
        public static void SetBufferValue(short aValue, byte[] aDest, int aOffset)
        {
            aDest[aOffset] = (byte)(aValue & 0xFF);
            aDest[aOffset + 1] = (byte)(aValue >> 8);
        }

        /// <summary>
        /// Write a ushort (2 byte) to a byte array (LowByteFirst)
        /// </summary>
        /// <param name="aValue"></param>
        /// <param name="aDest"></param>
        /// <param name="aOffset"></param>
        public static void SetBufferValue(ushort aValue, byte[] aDest, int aOffset)
        {
            aDest[aOffset] = (byte)(aValue & 0xFF);
            aDest[aOffset + 1] = (byte)(aValue >> 8);
        }

        /// <summary>
        /// Write an int (4 byte) to a byte array (LowByteFirst)
        /// </summary>
        /// <param name="aValue"></param>
        /// <param name="aDest"></param>
        /// <param name="aOffset"></param>
        public static void SetBufferValue(int aValue, byte[] aDest, int aOffset)
        {
            aDest[aOffset] = (byte)(aValue & 0x000000FF);
            aDest[aOffset + 1] = (byte)((aValue & 0x0000FF00) >> 8);
            aDest[aOffset + 2] = (byte)((aValue & 0x00FF0000) >> 16);
            aDest[aOffset + 3] = (byte)((aValue & 0xFF000000) >> 24);
        }

        /// <summary>
        /// Write a uint (4 byte) to a byte array (LowByteFirst)
        /// </summary>
        /// <param name="aValue"></param>
        /// <param name="aDest"></param>
        /// <param name="aOffset"></param>
        public static void SetBufferValue(uint aValue, byte[] aDest, int aOffset)
        {
            aDest[aOffset] = (byte)(aValue & 0x000000FF);
            aDest[aOffset + 1] = (byte)((aValue & 0x0000FF00) >> 8);
            aDest[aOffset + 2] = (byte)((aValue & 0x00FF0000) >> 16);
            aDest[aOffset + 3] = (byte)((aValue & 0xFF000000) >> 24);
        }

        /// <summary>
        /// Write a float (4 byte) to a byte array 
        /// </summary>
        /// <param name="aValue"></param>
        /// <param name="aDest"></param>
        /// <param name="aOffset"></param>
        public static void SetBufferValue(float aValue, byte[] aDest, int aOffset)
        {
            // Copies the bytes in machine order, unlike the integer overloads, which are always
            // low byte first.
            byte[] bVal = BitConverter.GetBytes(aValue);
            aDest[aOffset + 3] = bVal[3];
            aDest[aOffset + 2] = bVal[2];
            aDest[aOffset + 1] = bVal[1];
            aDest[aOffset] = bVal[0];
        }

        /// <summary>
        /// Write a string to a byte array 
        /// Uses aDest[0] == 0  and aDest[1] == string length 
        /// </summary>
        /// <param name="aValue"></param>
        /// <param name="aDest"></param>
        /// <param name="aOffset"></param>
        public static void SetBufferValue(string aValue, byte[] aDest, int aOffset)
        {
            if (aValue != null)
            {
                int iCount = aValue.Length;
                // GetUpperBound is Length - 1. A string at least that long is cut to Length - 3
                // characters, so with a 10-byte buffer it is cut to 7 characters, in bytes 2 to 8.
                // The length byte keeps only the low 8 bits of the count.
                if (iCount >= aDest.GetUpperBound(0))
                {
                    iCount = aDest.GetUpperBound(0) - 2;
                }
                System.Text.Encoding aEnc = System.Text.Encoding.ASCII;
                aEnc.GetBytes(aValue, 0, iCount, aDest, 2);
                byte bStringLength = (byte)(iCount & 0xFF);
                Buffer.SetByte(aDest, 0, 0);
                Buffer.SetByte(aDest, 1, bStringLength);
            }
        }


        /// <summary>
        /// GetAsByte extracts the byte value at the specified array index.
        /// </summary>
        /// <param name="aBuf"></param>
        /// <param name="aIndex"></param>
        /// <returns> value of aBuf[aIndex]. </returns>
        public static byte GetAsByte(byte[] aBuf, int aIndex)
        {
            return aBuf[aIndex];
        }

        /// <summary>
        /// GetAsSByte extracts the sbyte value at the specified array index.
        /// </summary>
        /// <param name="aBuf"></param>
        /// <param name="aIndex"></param>
        /// <returns> value of aBuf[aIndex]. </returns>
        public static sbyte GetAsSByte(byte[] aBuf, int aIndex)
        {
            return (sbyte)aBuf[aIndex];
        }

        /// <summary>
        /// GetAsInt16 extracts the Int16 value starting at the specified array index.
        /// </summary>
        /// <param name="aBuf"></param>
        /// <param name="aIndex"></param>
        /// <returns> value of aBuf[aIndex..1]. </returns>
        public static Int16 GetAsInt16(byte[] aBuf, int aIndex)
        {
            // These readers use BitConverter and so the machine's byte order, while the integer
            // writers above always write low byte first.
            return BitConverter.ToInt16(aBuf, aIndex);
        }

        /// <summary>
        /// GetAsUInt16 extracts the UInt16 value starting at the specified array index.
        /// </summary>
        /// <param name="aBuf"></param>
        /// <param name="aIndex"></param>
        /// <returns> value of aBuf[aIndex..1]. </returns>
        public static UInt16 GetAsUInt16(byte[] aBuf, int aIndex)
        {
            return BitConverter.ToUInt16(aBuf, aIndex);
        }

        /// <summary>
        /// GetAsInt32 extracts the Int32 value starting at the specified array index.
        /// </summary>
        /// <param name="aBuf"></param>
        /// <param name="aIndex"></param>
        /// <returns> value of aBuf[aIndex..3]. </returns>
        public static Int32 GetAsInt32(byte[] aBuf, int aIndex)
        {
            return BitConverter.ToInt32(aBuf, aIndex);
        }

        /// <summary>
        /// GetAsUInt32 extracts the UInt32 value starting at the specified array index.
        /// </summary>
        /// <param name="aBuf"></param>
        /// <param name="aIndex"></param>
        /// <returns> value of aBuf[aIndex..3]. </returns>
        public static UInt32 GetAsUInt32(byte[] aBuf, int aIndex)
        {
            return BitConverter.ToUInt32(aBuf, aIndex);
        }

        /// <summary>
        /// GetAsSingle extracts the float value starting at the specified array index.
        /// </summary>
        /// <param name="aBuf"></param>
        /// <param name="aIndex"></param>
        /// <returns> value of aBuf[aIndex..3]. </returns>
        public static float GetAsSingle(byte[] aBuf, int aIndex)
        {
            return BitConverter.ToSingle(aBuf, aIndex);
        }

        /// <summary>
        /// Reads the layout written by SetBufferValue(string): the length is in byte 1 and the text
        /// starts at byte 2. aIndex is not used. A length of 0 gives an empty string.
        /// </summary>
        public static string GetAsString(byte[] aBuf, int aIndex)
        {
            string sRet;
            byte bStringLength = aBuf[1];
            if (bStringLength > 0)
            {
                try
                {
                    System.Text.Encoding lEnc = System.Text.Encoding.ASCII;
                    sRet = lEnc.GetString(aBuf, 2, bStringLength);
                    return sRet;
                }
                catch
                {
                    throw new Exception("Cannot convert to string (GetAsString(int aIndex))");
                }
            }
            else
            {
                return "";
            }
        }


    }
}
