/*
 * Holds one PLC tag: its name, address, bit number, value type and array count for XML storage,
 * plus a raw byte buffer sized as type size times count. A driver thread pushes PLC bytes in with
 * SetBufferValues, which sets ValueChanged, and pulls them out with GetBufferValues. The PlcValue*
 * properties decode and encode the first value of that buffer, applying SwapBytes and choosing
 * their path by buffer length. The indexed GetValue/SetValue overloads reach any array entry in
 * machine byte order. PlcValue turns the value into text and back by ValueType, wrapping
 * conversion errors in TagElementException.
 */
using System;
using System.Xml.Serialization;
using Symerix.PlcDrivers;
using LandaDex;
using System.Collections.Generic;
using System.Collections;

namespace Symerix.Tagdatabase
{
    /// <summary>
    /// Public writable properties, PlcValue and every PlcValue* accessor included, fall under the
    /// EditableObject snapshot. BeginEdit therefore reads the decoded values, and CancelEdit writes
    /// back any that differ. CompareTo orders elements by address and then by bit number.
    /// </summary>
    [Serializable]
    public class TagElement : EditableObject, IComparable<TagElement>
    {
        private string m_Tag;          // Tag name, not sorted
        private string m_FriendlyName; // Is shown in the Grid 
        private string m_Comment;          // User comment describing the tag
        /// <summary>
        /// When true, the PlcValue* accessors reverse the byte order of a value after reading it
        /// and before writing it; the indexed GetValue/SetValue overloads ignore it.
        /// </summary>
        private bool m_SwapBytes;              // should we swap bytes
        private int m_Address;             // plc address
        /// <summary>
        /// Bit number within the 16-bit word of a Boolean tag; the Flag setter keeps it in 0..15.
        /// </summary>
        private byte m_Flag;                   // bit flag number 0..15
        /// <summary>
        /// Decides the bytes per value (see GetValueTypeSize) and how PlcValue converts;
        /// TypeCode.Empty gives no buffer.
        /// </summary>
        private TypeCode m_ValueType;
        /// <summary>
        /// Count of ValueType values held back to back in values, so the buffer is type size times
        /// this count.
        /// </summary>
        private int m_NumberOfArrayValues;
        private bool m_ValueChanged;           // value has changed 
        private int m_ReferenceCount;          // number of references in a Unigraph

        /// <summary>
        /// Raw PLC bytes of all values, laid out one value after another; null until a supported
        /// ValueType is set, and replaced by a new zeroed array whenever a type or count change
        /// alters its size.
        /// </summary>
        private byte[] values;

        #region Constructors
        /// <summary>
        /// Leaves ValueType Empty, so values stays null until ValueType is set, and any PlcValue*
        /// accessor used before that throws NullReferenceException.
        /// </summary>
        public TagElement()
        {

            m_Tag = String.Empty;
            m_FriendlyName = String.Empty;
            m_Comment = String.Empty;
            m_ValueType = TypeCode.Empty;
            m_NumberOfArrayValues = 1; // single tag
        }

        /// <summary>
        /// The buffer is reallocated from the copied type and count, then filled with the source
        /// bytes; an element whose type is unset has no buffer to copy. ReferenceCount is not
        /// copied and starts at zero.
        /// </summary>
        public TagElement(TagElement aCopy)
        {
            m_ValueType = aCopy.m_ValueType;
            m_ValueChanged = aCopy.m_ValueChanged;
            m_NumberOfArrayValues = aCopy.m_NumberOfArrayValues;
            m_Tag = aCopy.Tag;
            m_FriendlyName = aCopy.m_FriendlyName;
            m_Comment = aCopy.m_Comment;
            m_Address = aCopy.m_Address;
            m_Flag = aCopy.m_Flag;
            m_SwapBytes = aCopy.m_SwapBytes;

            AllocateBuffer();
            if (aCopy.values != null)
                Buffer.BlockCopy(aCopy.values, 0, values, 0, values.Length);
        }
        #endregion

        // Values are set in the DriverThread 
        // aSource is read for the PLC
        // aDest is the internal struct
        public void SetBufferValues(byte[] aSource, int aSourceIndex, int aDestIndex)
        {
            // Reset first, so ValueChanged reports only this call's comparison.
            ValueChanged = false;

            // makes a pretty good guess at whether values have changed or not.
            int len = (aSource.Length - aSourceIndex) > (values.Length - aDestIndex) ? (values.Length - aDestIndex) : (aSource.Length - aSourceIndex);
            // len is the smaller of the bytes left in aSource after aSourceIndex and the room left
            // in values after aDestIndex; e.g. a 10-byte source from index 6 (4 left) into an
            // 8-byte buffer from index 2 (6 left) compares and copies 4 bytes.
            for (int lupe = 0; lupe < len; lupe++)
            {
                if (aSource[lupe + aSourceIndex] != values[lupe + aDestIndex])
                {
                    ValueChanged = true;
                }
            }
            // Bytes are copied only when at least one differs, so an identical read leaves the
            // buffer as it was and ValueChanged false.
            if (ValueChanged)
            {
                Buffer.BlockCopy(aSource, aSourceIndex, values, aDestIndex, len);
            }
        }
        /// <summary>
        /// Copies from the start of values, never more than the buffer holds nor more than aDest
        /// has room for after aDestIndex; e.g. a 12-byte buffer into a 20-byte aDest at index 16
        /// copies 4 bytes. aDest itself is never reassigned.
        /// </summary>
        public void GetBufferValues(ref byte[] aDest, int aDestIndex)
        {
            int len = (aDest.Length - aDestIndex) > values.Length ? values.Length : (aDest.Length - aDestIndex);
            Buffer.BlockCopy(values, 0, aDest, aDestIndex, len);
        }
        /// <summary>
        /// Sizes values as type size times NumberOfArrayValues, e.g. Int32 with 3 values gives 12
        /// bytes and a single Boolean 2 bytes. A new array is made only when that length differs
        /// from the current one, so an unchanged size keeps its bytes while any resize starts from
        /// zeros. A type of size 0 leaves the buffer as it is, null included.
        /// </summary>
        private void AllocateBuffer()
        {
            int len = GetValueTypeSize();
            if (values != null)
            {
                if (len > 0)
                {
                    if (m_NumberOfArrayValues > 0)
                    {
                        len = len * m_NumberOfArrayValues;
                        if (len != values.Length)
                        {
                            values = new byte[len];
                        }
                    }
                    else
                    {
                        // Reached only with a count below 1, which the NumberOfArrayValues setter
                        // rejects; the buffer then holds a single value.
                        if(len != values.Length)
                        {
                            values = new byte[len];
                        }
                    }
                }
            }
            else if (len > 0)
            {
                if (m_NumberOfArrayValues > 0)
                {
                    len = len * m_NumberOfArrayValues;
                    values = new byte[len];
                }
                else
                {
                    values = new byte[len];
                }
            }
        }

        /// <summary>
        /// Tag, Address and NumberOfArrayValues go through their setters, so a negative address
        /// throws before the type is changed, and the buffer is sized for all the values.
        /// </summary>
        public void InitElement(string aTag, int aAddress, int aNumOfValues, TypeCode aPlcValueType)
        {
            Tag = aTag;
            m_FriendlyName = string.Empty;
            m_Comment = string.Empty;
            Address = aAddress;
            ValueType = aPlcValueType;
            NumberOfArrayValues = aNumOfValues;
        }

        /// <summary>
        /// Flag is checked against 0..15 before the type becomes Boolean; for a fresh element this
        /// yields a 2-byte buffer, one 16-bit word that holds the bit.
        /// </summary>
        public void InitElement(string aTag, int aAddress, Byte aFlag )
        {
            Tag = aTag;
            m_FriendlyName = string.Empty;
            m_Comment = string.Empty;
            Address = aAddress;
            Flag = aFlag;
            ValueType = TypeCode.Boolean;
            m_NumberOfArrayValues = 1;
        }

        // supported value types
        public static TypeCode[] GetSupportedValueTypes()
        {
            // Each value returned by EnumFieldsCF.EnumToArray is cast to TypeCode and kept when
            // IsTagValueTypeSupported accepts it, so the result follows that call's order and
            // holds at most the nine types accepted there.
            List<TypeCode> list = new List<TypeCode>(10);

            Enum[] enums = EnumFieldsCF.EnumToArray(new TypeCode());
            foreach (Enum value in enums)
            {
                TypeCode code = (TypeCode)value;
                if (IsTagValueTypeSupported(code))
                    list.Add(code);
            }
            return list.ToArray();
        }

        /// <summary>
        /// Nine TypeCodes pass. Any other, such as Empty, Int64 or Double, returns false, and the
        /// ValueType setter throws for it.
        /// </summary>
        public static bool IsTagValueTypeSupported(TypeCode aType)
        {
            switch (aType)
            {
                case TypeCode.Boolean:
                case TypeCode.SByte:
                case TypeCode.Byte:
                case TypeCode.Int16:
                case TypeCode.UInt16:
                case TypeCode.Int32:
                case TypeCode.UInt32:
                case TypeCode.Single:
                case TypeCode.String:
                    return true;
            }
            return false;
        }


        /// <summary>
        /// Bytes per array value. Boolean takes 2, one 16-bit word matching the 0..15 Flag range;
        /// String takes 1, so a string tag's buffer length equals NumberOfArrayValues. Unsupported
        /// types give 0, which AllocateBuffer treats as no buffer.
        /// </summary>
        public byte GetValueTypeSize()
        {
            byte valueTypeSize = 0;
            switch (m_ValueType)
            {
                case TypeCode.Boolean: valueTypeSize = 2; break;
                case TypeCode.Byte: valueTypeSize = 1; break;
                case TypeCode.SByte: valueTypeSize = 1; break;
                case TypeCode.Int16: valueTypeSize = 2; break;
                case TypeCode.UInt16: valueTypeSize = 2; break;
                case TypeCode.Int32: valueTypeSize = 4; break;
                case TypeCode.UInt32: valueTypeSize = 4; break;
                case TypeCode.Single: valueTypeSize = 4; break;
                case TypeCode.String: valueTypeSize = 1; break;
                default:valueTypeSize = 0; break;
            }
            return valueTypeSize;
        }

        /// <summary>
        /// Reads value aIndex at byte offset aIndex times the element's type size, in machine byte
        /// order and without SwapBytes; e.g. index 2 of an Int16 tag reads bytes 4 and 5. An index
        /// at or past NumberOfArrayValues returns false. A read past the buffer end, or a negative
        /// index, makes BitConverter throw, and the exception is passed on.
        /// </summary>
        public bool GetValue(int aIndex, ref short aValue)
        {
            if (aIndex < m_NumberOfArrayValues)
            {
                try
                {
                    aValue = BitConverter.ToInt16(values, aIndex * GetValueTypeSize());
                }
                catch (ArgumentNullException) { throw ; }
                catch (ArgumentOutOfRangeException) { throw ; }

                return true;
            }
            return false;
        }

        /// <summary>
        /// Same scheme with a 2-byte unsigned read; the offset still uses the tag's own type size,
        /// so on a Byte tag index 1 reads bytes 1 and 2.
        /// </summary>
        public bool GetValue(int aIndex, ref ushort aValue)
        {
            if (aIndex < m_NumberOfArrayValues)
            {
                try
                {
                    aValue = BitConverter.ToUInt16(values, aIndex * GetValueTypeSize());
                }
                catch (ArgumentNullException) { throw ; }
                catch (ArgumentOutOfRangeException) { throw ; }

                return true;
            }
            return false;
        }

        /// <summary>
        /// 4-byte read at aIndex times type size; on an Int32 tag index 1 reads bytes 4 to 7.
        /// </summary>
        public bool GetValue(int aIndex, ref int aValue)
        {
            if (aIndex < m_NumberOfArrayValues)
            {
                try
                {
                    aValue = BitConverter.ToInt32(values, aIndex * GetValueTypeSize());
                }
                catch (ArgumentNullException) { throw ; }
                catch (ArgumentOutOfRangeException) { throw ; }

                return true;
            }
            return false;
        }

        /// <summary>
        /// Unsigned counterpart of the Int32 overload, with the same offset rule.
        /// </summary>
        public bool GetValue(int aIndex, ref uint aValue)
        {
            if (aIndex < m_NumberOfArrayValues)
            {
                try
                {
                    aValue = BitConverter.ToUInt32(values, aIndex * GetValueTypeSize());
                }
                catch (ArgumentNullException) { throw ; }
                catch (ArgumentOutOfRangeException) { throw ; }

                return true;
            }
            return false;
        }

        /// <summary>
        /// Reinterprets 4 bytes as an IEEE single; an integer tag's bytes are not converted, unlike
        /// PlcValueSingle.
        /// </summary>
        public bool GetValue(int aIndex, ref float aValue)
        {
            if (aIndex < m_NumberOfArrayValues)
            {
                try
                {
                    aValue = BitConverter.ToSingle(values, aIndex * GetValueTypeSize());
                }
                catch (ArgumentNullException) { throw ; }
                catch (ArgumentOutOfRangeException) { throw ; }

                return true;
            }
            return false;
        }

        /// <summary>
        /// Copies out the bytes of value aIndex and tests bit aFlag; for a Boolean tag (2 bytes),
        /// aFlag 9 is bit 1 of the second byte. An aFlag of 8 times the type size or more, e.g. 8
        /// on a Byte tag, makes BitArray.Get throw ArgumentOutOfRangeException, which is passed on.
        /// SwapBytes is not applied, unlike in PlcValueBool.
        /// </summary>
        public bool GetValue(int aIndex, byte aFlag, ref bool aValue)
        {
            if (aIndex < m_NumberOfArrayValues)
            {
                try
                {
                    // The bits of the value at aIndex, bit 0 the lowest bit of its first byte.
                    byte[] valueBytes = new byte[GetValueTypeSize()];
                    Buffer.BlockCopy(values, aIndex * valueBytes.Length, valueBytes, 0, valueBytes.Length);
                    BitArray ba = new BitArray(valueBytes);
                    aValue = ba.Get(aFlag);
                }
                catch (ArgumentNullException) { throw ; }
                catch (ArgumentOutOfRangeException) { throw ; }

                return true;
            }
            return false;
        }

        /// <summary>
        /// Writes the value's bytes in machine byte order at offset aIndex times the type size,
        /// e.g. index 1 of an Int16 tag fills bytes 2 and 3. SwapBytes is ignored, and an index at
        /// or past NumberOfArrayValues returns false without writing.
        /// </summary>
        public bool SetValue(int aIndex, short aValue)
        {
            if (aIndex < m_NumberOfArrayValues)
            {
                try
                {
                    byte[] tempBuff = BitConverter.GetBytes(aValue);
                    byte valueSize = GetValueTypeSize();
                    // Exactly type-size bytes are taken from the converted value, so on a tag with
                    // a smaller type only its first bytes are stored, e.g. the first one for a
                    // Byte tag.
                    for (int lupe = 0; lupe < valueSize; lupe++)
                    {
                        values[aIndex * valueSize + lupe] = tempBuff[lupe];
                    }
                }
                catch (ArgumentNullException ) { throw ; }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Same byte placement as the Int16 overload, for an unsigned 16-bit value.
        /// </summary>
        public bool SetValue(int aIndex, ushort aValue)
        {
            if (aIndex < m_NumberOfArrayValues)
            {
                try
                {
                    byte[] tempBuff = BitConverter.GetBytes(aValue);
                    byte valueSize = GetValueTypeSize();
                    for (int lupe = 0; lupe < valueSize; lupe++)
                    {
                        values[aIndex * valueSize + lupe] = tempBuff[lupe];
                    }
                }
                catch (ArgumentNullException ) { throw ; }
                return true;
            }
            return false;
        }

        /// <summary>
        /// 4-byte write; on an Int32 tag index 2 fills bytes 8 to 11.
        /// </summary>
        public bool SetValue(int aIndex, int aValue)
        {
            if (aIndex < m_NumberOfArrayValues)
            {
                try
                {
                    byte[] tempBuff = BitConverter.GetBytes(aValue);
                    byte valueSize = GetValueTypeSize();
                    for (int lupe = 0; lupe < valueSize; lupe++)
                    {
                        values[aIndex * valueSize + lupe] = tempBuff[lupe];
                    }
                }
                catch (ArgumentNullException) { throw ; }
                return true;
            }
            return false;
        }

        public bool SetValue(int aIndex, uint aValue)
        {
            if (aIndex < m_NumberOfArrayValues)
            {
                try
                {
                    byte[] tempBuff = BitConverter.GetBytes(aValue);
                    byte valueSize = GetValueTypeSize();
                    for (int lupe = 0; lupe < valueSize; lupe++)
                    {
                        values[aIndex * valueSize + lupe] = tempBuff[lupe];
                    }
                }
                catch (ArgumentNullException) { throw ; }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Stores the IEEE bytes of the float as they are, with no rounding to an integer type,
        /// unlike PlcValueSingle.
        /// </summary>
        public bool SetValue(int aIndex, float aValue)
        {
            if (aIndex < m_NumberOfArrayValues)
            {
                try
                {
                    byte[] tempBuff = BitConverter.GetBytes(aValue);
                    byte valueSize = GetValueTypeSize();
                    for (int lupe = 0; lupe < valueSize; lupe++)
                    {
                        values[aIndex * valueSize + lupe] = tempBuff[lupe];
                    }
                }
                catch (ArgumentNullException) { throw ; }
                return true;
            }
            return false;
        }

        public bool SetValue(int aIndex, byte aFlag, bool aValue)
        {
            if (aIndex < m_NumberOfArrayValues)
            {
                try
                {
                    BitArray ba = new BitArray(values[aIndex]);
                    byte valueSize = GetValueTypeSize();
                    ba.Set(aFlag, aValue);
                    throw new System.NotImplementedException("Ikke implementeret i TagElement");
                }
                catch (ArgumentNullException ) { throw ; }
            }
            return false;
        }

        /// <summary>
        /// Returns string.Empty when PlcValue throws TagElementException, which happens for an
        /// unknown type or a failed conversion; other exceptions pass through. An element without a
        /// Tag name gives "0", not an empty string.
        /// </summary>
        public string TryGetValue()
        {
            string value = string.Empty;
            try
            {
                value = this.PlcValue;
            }
            catch (TagElementException )
            { }
            return value;
        }

        /// <summary>
        /// Returns false when PlcValue's setter throws TagElementException, e.g. "300" for a Byte
        /// tag or an empty string. It also returns true when the setter did nothing because Tag is
        /// empty.
        /// </summary>
        public bool TrySetValue(string aValue)
        {
            try { this.PlcValue = aValue; }
            catch (TagElementException ){ return false; }
            return true;
        }

        #region IComparer<TagElement> Members

        /// <summary>
        /// Orders by Address, then by Flag when both are flags or both are not; a flag and a
        /// non-flag at the same address compare as equal. E.g. (10, flag 3) against (10, flag 5)
        /// gives -1, and address 12 against address 10 gives 1. A null x throws
        /// NullReferenceException.
        /// </summary>
        public int CompareTo(TagElement x)
        {
            if (this.Address == x.Address)
            {
                if (this.IsFlag == x.IsFlag) // both are either flags or not flags
                {
                    if (this.Flag == x.Flag) // identical elements
                    {
                        return 0;
                    }
                    else if (this.Flag > x.Flag)
                        return 1;
                    else
                        return -1;
                }
                else
                    return 0;
            }
            else if (this.Address > x.Address)
                return 1;
            else
                return -1;
        }

        /// <summary>
        /// Overloads rather than overrides object.Equals, and the class does not implement
        /// IEquatable&lt;TagElement&gt;, so List lookups such as IndexOf and Contains still compare
        /// references. A non-flag tag matches any element at its address; a flag tag also needs the
        /// same Flag.
        /// </summary>
        public bool Equals(TagElement x)
        {
            if (this.IsFlag == true)
            {
                if ((this.Address == x.Address) && (this.Flag == x.Flag)) // identical elements
                    return true;
            }
            else
            {
                if (this.Address == x.Address) // identical elements
                {
                    return true;
                }
            }
            return false;
        }

        #endregion


        #region Properties
        /// <summary>
        /// Text form of the first value, chosen by ValueType. ArgumentOutOfRange, Overflow and
        /// Format exceptions become TagElementException with the tag name in front, e.g. "Motor1.
        /// &lt;message&gt;" from the getter and "Motor1 value=300. &lt;message&gt;" from the
        /// setter.
        /// </summary>
        [XmlIgnore]
        public string PlcValue
        {
            get
            {
                // An element without a Tag name reads as "0" and ignores writes.
                string retVal = "0";
                if (string.IsNullOrEmpty(Tag))
                    return retVal;
                try
                {
                    switch (ValueType)
                    {
                        // A Boolean tag reads as the whole 16-bit word that holds its bit, e.g.
                        // "5" for a word with bits 0 and 2 set, while the setter changes only the
                        // Flag bit.
                        case TypeCode.Boolean: retVal = Convert.ToString(PlcValueUInt16); break;
                        case TypeCode.Byte: retVal = Convert.ToString(PlcValueByte); break;
                        case TypeCode.SByte: retVal = Convert.ToString(PlcValueSByte); break;
                        case TypeCode.Int16: retVal = Convert.ToString(PlcValueInt16); break;
                        case TypeCode.UInt16: retVal = Convert.ToString(PlcValueUInt16); break;
                        case TypeCode.Int32: retVal = Convert.ToString(PlcValueInt32); break;
                        case TypeCode.UInt32: retVal = Convert.ToString(PlcValueUInt32); break;
                        // Single is formatted with the current culture, and Convert.ToSingle in
                        // the setter parses with it too.
                        case TypeCode.Single: retVal = Convert.ToString(PlcValueSingle); break;
                        case TypeCode.String: retVal = PlcValueString; break;
                        default:
                            // Reached only with TypeCode.Empty, since the ValueType setter admits
                            // no other unlisted type.
                            throw new TagElementException("Value type unknown.");
                    }
                }
                catch ( System.ArgumentOutOfRangeException e1 )
                {
                    string auxStr = String.Format("{1}. {0}", e1.Message, m_Tag);
                    throw new TagElementException(auxStr);
                }
                catch ( System.OverflowException e1 )
                {
                    string auxStr = String.Format("{1}. {0}", e1.Message, m_Tag);
                    throw new TagElementException(auxStr);
                }
                catch (FormatException e1)
                {
                    string auxStr = String.Format("{1}. {0}", e1.Message, m_Tag);
                    throw new TagElementException(auxStr);
                }
                return retVal;
            }
            set
            {
                if (string.IsNullOrEmpty(Tag))
                    return;
                if (string.IsNullOrEmpty(value))
                {
                    // Checked after the Tag test, so an empty value on a nameless element is
                    // ignored rather than rejected.
                    throw new TagElementException("Value is null or empty");
                }
                try
                {
                    // With ValueType Empty no case matches, and the write is dropped without an
                    // exception.
                    switch (ValueType)
                    {
                        // Only "0" clears the bit; any other text, "false" included, sets it.
                        case TypeCode.Boolean: this.PlcValueBool = (value == "0" ? false : true); break;
                        // Convert throws FormatException for non-numeric text and
                        // OverflowException for out-of-range numbers, e.g. "300" for Byte; both
                        // are wrapped below.
                        case TypeCode.Byte: PlcValueByte = Convert.ToByte(value); break;
                        case TypeCode.SByte: PlcValueSByte = Convert.ToSByte(value); break;
                        case TypeCode.Int16: PlcValueInt16 = Convert.ToInt16(value); break;
                        case TypeCode.UInt16: PlcValueUInt16 = Convert.ToUInt16(value); break;
                        case TypeCode.Int32: PlcValueInt32 = Convert.ToInt32(value); break;
                        case TypeCode.UInt32: PlcValueUInt32 = Convert.ToUInt32(value); break;
                        case TypeCode.Single: PlcValueSingle = Convert.ToSingle(value); break;
                        case TypeCode.String: PlcValueString = value; break;
                    }
                }
                catch ( System.ArgumentOutOfRangeException e1 )
                {
                    string auxStr = String.Format("{1} value={2}. {0}", e1.Message, m_Tag, value);
                    throw new TagElementException(auxStr);
                }


                catch ( System.OverflowException e1 )
                {
                    string auxStr = String.Format("{1} value={2}. {0}", e1.Message, m_Tag, value);
                    throw new TagElementException(auxStr);
                }
                catch (FormatException e1)
                {
                    string auxStr = String.Format("{1} value={2}. {0}", e1.Message, m_Tag, value);
                    throw new TagElementException(auxStr);
                }
            }
        }

        /// <summary>
        /// Set by SetBufferValues after each comparison; the public setter also lets callers clear
        /// or force it.
        /// </summary>
        [XmlIgnore]
        public bool ValueChanged
        {
            get { return m_ValueChanged; }
            set { m_ValueChanged = value; }
        }

        /// <summary>
        /// A negative value throws ArgumentOutOfRangeException with the tag name as the parameter
        /// name.
        /// </summary>
        [XmlIgnore]
        public int ReferenceCount
        {
            get { return m_ReferenceCount; }
            set 
            { 
                m_ReferenceCount = value;
                if (m_ReferenceCount < 0)
                {
                    string auxStr = string.Format("TagElement ReferenceCount cannot be less than 0.");
                    throw new System.ArgumentOutOfRangeException(m_Tag, auxStr);
                }
            }
        }

        /// <summary>
        /// No validation here, but TagList name searches call Tag on every element, so a null Tag
        /// makes them throw NullReferenceException.
        /// </summary>
        [XmlElement(ElementName = "Tag")]
        public string Tag
        {
            get{ return m_Tag; }
            set { m_Tag = value; }



        }

        /// <summary>
        /// With IsNullable, a null name is written as an xsi:nil element rather than left out.
        /// </summary>
        [XmlElement(ElementName = "FriendlyName", IsNullable = true)]
        public string FriendlyName
        {
            get { return m_FriendlyName; }
            set { m_FriendlyName = value; }
        }

        [XmlElement(ElementName = "Comment", IsNullable = true)]
        public string Comment
        {
            get { return m_Comment; }
            set { m_Comment = value; }

        }

        [XmlElement(ElementName = "SwapBytes")]
        public bool SwapBytes
        {
            get { return m_SwapBytes; }
            set { m_SwapBytes = value; }
        }

        /// <summary>
        /// A negative value throws before the field changes, with the tag name as the parameter
        /// name.
        /// </summary>
        [XmlElement(ElementName = "Address")]
        public int Address
        {
            get { return m_Address; }
            set 
            {
                if ( value >= 0 )
                { 
                    m_Address = value;
                }
                else
                {
                    throw new System.ArgumentOutOfRangeException(m_Tag, "Address is out of range.");
                }
            }
        }

        /// <summary>
        /// True exactly for Boolean tags; CompareTo, Equals and TagList.TFindAddressFlag use it to
        /// treat such tags as single bits.
        /// </summary>
        [XmlIgnore]
        public bool IsFlag
        {
            get
            {
                if (m_ValueType == TypeCode.Boolean)
                    return true;
                return false;
            }
        }

        /// <summary>
        /// Accepted only below 16, one bit of a 16-bit word; the value is kept for every type but
        /// is used by PlcValueBool and the comparisons.
        /// </summary>
        [XmlElement(ElementName = "Flag")]
        public byte Flag
        {
            get { return m_Flag; }
            set 
            {
                if( value < 16 )
                {
                    m_Flag = value; 
                }
                else
                {
                    throw new System.ArgumentOutOfRangeException(m_Tag, "Flag is out of range. ( 0..15)");
                }
            }
        }

        /// <summary>
        /// Reallocating here means that a type change which alters the size drops the stored bytes.
        /// When the size stays the same, e.g. Int16 to UInt16, the bytes are kept and read as the
        /// new type.
        /// </summary>
        [XmlElement(ElementName = "TagType")]
        public TypeCode ValueType
        {
            get { return m_ValueType; }
            set 
            {
                if (IsTagValueTypeSupported(value))
                {
                    m_ValueType = value;
                    AllocateBuffer();
                }
                else
                {
                    throw new System.ArgumentOutOfRangeException(m_Tag, "Unknown ValueType");
                }
            }
        }

        /// <summary>
        /// Zero or a negative count throws; a new count reallocates, zeroing the buffer if its size
        /// changes.
        /// </summary>
        [XmlElement(ElementName = "NumberOfArrayValues")]
        public int NumberOfArrayValues
        {
            get { return m_NumberOfArrayValues; }
            set 
            { 
                if(value > 0)
                {
                    m_NumberOfArrayValues = value;
                    AllocateBuffer();
                }
                else
                {
                    throw new System.ArgumentOutOfRangeException(m_Tag, "NumberOfArrayValues cannot be 0");
                }
                
            }
        }

        #endregion Properties

        #region None XmlSerializing properties

        // Value is decoded from buffer cache values
        [XmlIgnore]
        public bool PlcValueBool
        {
            // A buffer of two or more bytes is read as one 16-bit word at offset 0, swapped when
            // SwapBytes is set, and the Flag bit is tested; a one-byte buffer uses that byte
            // alone.
            get
            {
                UInt16 tempVal = 0;
                if (values.Length >= 2)
                {
                    tempVal = PlcValueHelper.GetAsUInt16(values, 0);
                    if (SwapBytes)
                    {
                        tempVal = PlcValueHelper.SwapBytes(tempVal);
                    }
                }
                else
                {
                    tempVal = PlcValueByte;
                }
                return PlcValueHelper.IsFlagSet(Flag, tempVal);
            }

            // Read-modify-write: the current word comes from PlcValueUInt16 already unswapped,
            // only the Flag bit changes, and the word is then swapped back and stored, so the
            // other 15 bits stay as they were.
            set
            {
                UInt16 tempVal = PlcValueUInt16;
                tempVal = PlcValueHelper.SetFlag(value, Flag, tempVal);
                if (values.Length >= 2)
                {
                    if (SwapBytes)
                    {
                        tempVal = PlcValueHelper.SwapBytes(tempVal);
                    }
                    PlcValueHelper.SetBufferValue(tempVal, values, 0);
                }
                else
                {
                    // With a one-byte buffer the word is cut to its low 8 bits, so a Flag of 8 to
                    // 15 cannot be kept there.
                    PlcValueByte = (byte)tempVal;
                }
            }
        }

        // byte is accessed as an array
        [XmlIgnore]
        public byte PlcValueByte
        {
            // First byte of the buffer only, whatever the type or array count; no swap applies to
            // a single byte.
            get { return values[0]; }
            set { values[0] = value; }
        }

        [XmlIgnore]
        public SByte PlcValueSByte
        {
            // The same byte read as two's complement, e.g. 0xFF reads as -1 and -1 is stored as
            // 0xFF.
            get { return unchecked((SByte)(values[0])); }
            set { values[0] = unchecked((byte)(value)); }
        }

        [XmlIgnore]
        public Int16 PlcValueInt16
        {
            // The path follows the buffer length, not ValueType: a Byte tag with two array values
            // reads both bytes as one word, and a one-byte buffer gives its byte sign-extended.
            get
            {
                Int16 tempVal;
                if (values.Length >= 2)
                {
                    tempVal = PlcValueHelper.GetAsInt16(values, 0);
                    if (SwapBytes)
                    {
                        tempVal = PlcValueHelper.SwapBytes(tempVal);
                    }
                }
                else
                {
                    tempVal = PlcValueSByte;
                }
                return tempVal;
            }
            set
            {
                Int16 tempVal = value;
                if (values.Length >= 2)
                {
                    if (SwapBytes)
                    {
                        tempVal = PlcValueHelper.SwapBytes(tempVal);
                    }
                    PlcValueHelper.SetBufferValue(tempVal, values, 0);
                }
                else
                {
                    // Casting to SByte keeps only the low 8 bits when overflow checking is off,
                    // e.g. 300 becomes 44.
                    PlcValueSByte = (SByte)tempVal;
                }
            }
        }

        [XmlIgnore]
        public UInt16 PlcValueUInt16
        {
            // As for Int16, but a one-byte buffer gives its byte zero-extended, so 0xFF reads as
            // 255.
            get
            {
                UInt16 tempVal;
                if (values.Length >= 2)
                {
                    tempVal = PlcValueHelper.GetAsUInt16(values, 0);
                    if (SwapBytes)
                    {
                        tempVal = PlcValueHelper.SwapBytes(tempVal);
                    }
                }
                else
                {
                    tempVal = PlcValueByte;
                }
                return tempVal;
            }
            set
            {
                UInt16 tempVal = value;
                if (values.Length >= 2)
                {
                    if (SwapBytes)
                    {
                        tempVal = PlcValueHelper.SwapBytes(tempVal);
                    }
                    PlcValueHelper.SetBufferValue(tempVal, values, 0);
                }
                else
                {
                    PlcValueByte = (byte)tempVal;
                }
            }
        }

        [XmlIgnore]
        public Int32 PlcValueInt32
        {
            // Four or more bytes are read as one 32-bit value, and exactly two fall back to the
            // Int16 read with its swapping. Any other length, 3 included, takes the first byte as
            // a signed byte.
            get
            {
                Int32 tempVal;
                if (values.Length >= 4)
                {
                    tempVal = PlcValueHelper.GetAsInt32(values, 0);
                    if (SwapBytes)
                    {
                        tempVal = PlcValueHelper.SwapBytes(tempVal);
                    }
                }
                else if (values.Length == 2)
                {
                    tempVal = PlcValueInt16;
                }
                else
                {
                    tempVal = PlcValueSByte;
                }
                return tempVal;
            }
            set
            {
                Int32 tempVal = value;
                if (values.Length >= 4)
                {
                    if (SwapBytes)
                    {
                        tempVal = PlcValueHelper.SwapBytes(tempVal);
                    }
                    PlcValueHelper.SetBufferValue(tempVal, values, 0);
                }
                else if (values.Length == 2)
                {
                    // Narrowing through Int16 keeps the low 16 bits when overflow checking is off;
                    // the Int16 setter then swaps them and stores them.
                    PlcValueInt16 = (Int16)tempVal;
                }
                else
                {
                    PlcValueSByte = (SByte)tempVal;
                }
            }
        }

        [XmlIgnore]
        public UInt32 PlcValueUInt32
        {
            get
            {
                UInt32 tempVal;
                if (values.Length >= 4)
                {
                    tempVal = PlcValueHelper.GetAsUInt32(values, 0);
                    if (SwapBytes)
                    {
                        tempVal = PlcValueHelper.SwapBytes(tempVal);
                    }
                }
                else if (values.Length == 2)
                {
                    tempVal = PlcValueUInt16;
                }
                else
                {
                    // A one- or three-byte buffer gives the first byte zero-extended.
                    tempVal = PlcValueByte;
                }
                return tempVal;
            }
            set
            {
                UInt32 tempVal = value;
                if (values.Length >= 4)
                {
                    if (SwapBytes)
                    {
                        tempVal = PlcValueHelper.SwapBytes(tempVal);
                    }
                    PlcValueHelper.SetBufferValue(tempVal, values, 0);
                }
                else if (values.Length == 2)
                {
                    PlcValueUInt16 = (UInt16)tempVal;
                }
                else
                {
                    PlcValueByte = (byte)tempVal;
                }
            }
        }

        [XmlIgnore]
        public float PlcValueSingle
        {
            // Only a Single tag is read as IEEE bits; other types are read through their own
            // integer accessor and converted, e.g. a word 0xFFFF gives -1.0 on an Int16 tag and
            // 65535.0 on a UInt16 one. Four-byte buffers of other types, such as a Boolean with
            // two values, take the UInt32 path.
            get
            {
                float tempVal;
                if (values.Length >= 4)
                {
                    if (ValueType == TypeCode.Single)
                    {
                        tempVal = PlcValueHelper.GetAsSingle(values, 0);
                        if (SwapBytes)
                        {
                            tempVal = PlcValueHelper.SwapBytes(tempVal);
                        }
                    }
                    else if (ValueType == TypeCode.Int32)
                    {
                        tempVal = PlcValueInt32;
                    }
                    else
                    {
                        tempVal = PlcValueUInt32;
                    }
                }
                else if (values.Length == 2)
                {
                    if (ValueType == TypeCode.Int16)
                    {
                        tempVal = PlcValueInt16;
                    }
                    else
                    {
                        tempVal = PlcValueUInt16;
                    }
                }
                else
                {
                    if (ValueType == TypeCode.SByte)
                    {
                        tempVal = PlcValueSByte;
                    }
                    else
                    {
                        tempVal = PlcValueByte;
                    }
                }
                return tempVal;
            }
            set
            {
                float tempVal = value;
                if (values.Length >= 4)
                {
                    if (ValueType == TypeCode.Single)
                    {
                        if (SwapBytes)
                        {
                            tempVal = PlcValueHelper.SwapBytes(tempVal);
                        }
                        PlcValueHelper.SetBufferValue(tempVal, values, 0);
                    }
                    else
                    {
                        // Math.Round sends halves to the even neighbour, so 2.5 stores 2 and 3.5
                        // stores 4; the rounded double is then cast to the tag's integer type.
                        double rounded = Math.Round(tempVal,0);

                        if (ValueType == TypeCode.Int32)
                        {
                            PlcValueInt32 = (Int32)rounded;
                        }
                        else
                        {
                            PlcValueUInt32 = (UInt32)rounded;
                        }
                    }
                }
                else
                {
                    double rounded = Math.Round(tempVal, 0);
                    if (values.Length == 2)
                    {
                        if (ValueType == TypeCode.Int16)
                        {
                            PlcValueInt16 = (Int16)rounded;
                        }
                        else
                        {
                            PlcValueUInt16 = (UInt16)rounded;
                        }
                    }else
                    {
                        if (ValueType == TypeCode.SByte)
                        {
                            PlcValueSByte = (SByte)rounded;
                        }
                        else
                        {
                            PlcValueByte = (byte)rounded;
                        }
                    }
                }
            }
        }

        [XmlIgnore]
        public double PlcValueDouble
        {
            // Widens the float value, so precision is that of Single.
            get
            {
                return PlcValueSingle;
            }
            set
            {
                // Clamps to plus or minus float.MaxValue first, so 1e40 stores float.MaxValue
                // rather than infinity; NaN passes through unchanged.
                float _s;
                if (value > float.MaxValue)
                {
                    _s = float.MaxValue;
                }
                else if (value < -float.MaxValue)
                {
                    _s = -float.MaxValue;
                }
                else
                {
                    _s = Convert.ToSingle(value);
                }
                PlcValueSingle = _s;
            }
        }

        [XmlIgnore]
        public string PlcValueString
        {
            // The string is read from and written to the buffer from offset 0 by PlcValueHelper;
            // for a String tag the buffer holds NumberOfArrayValues bytes, one per value.
            get
            {
                return PlcValueHelper.GetAsString(values, 0);
            }
            set
            {
                PlcValueHelper.SetBufferValue(value, values, 0);
            }
        }
        // End of properties
        #endregion None XmlSerializing properties
    }
}
