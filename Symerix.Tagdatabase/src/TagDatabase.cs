using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using Symerix.PlcDrivers;


namespace Symerix.Tagdatabase
    {
    /// <summary>
    /// Holds the tag list and groups tags into PLC read and write requests no longer than
    /// PlcReadWriteBlockSize addresses.
    /// </summary>
    public class TagDatabase
        {
        public const string XmlNsWelmeTor = "http://www.plcvendor.example/tagdatabase/elements";
        private int m_PlcReadWriteBlockSize;
        private TagList m_TagDb;

        public TagDatabase()
            {
            PlcReadWriteBlockSize = 12;
            m_TagDb = new TagList(200);
            }



        public int PlcReadWriteBlockSize
            {
            get { return m_PlcReadWriteBlockSize; }
            set
                {
                // Odd sizes above 1 are rounded up to the next even number, so 7 becomes 8 while 1
                // and any even value are kept as given.
                if (value % 2 == 0 || value == 1)
                    m_PlcReadWriteBlockSize = value;
                else
                    m_PlcReadWriteBlockSize = value + 1;
                }
            }


        public TagList Db
            {
            get { return m_TagDb; }
            set { m_TagDb = value; }
            }

       /// <summary>
       /// Returns false when the file is absent, and the current list is cleared anyway, so a
       /// failed load leaves the database empty.
       /// </summary>
       public bool Load(string filename)
            {
            bool isLoaded = false;
            m_TagDb.Clear();

            if (File.Exists(filename))
                {
                XmlSerializer xs = new XmlSerializer(typeof(TagList), XmlNsWelmeTor);
                using (FileStream fs = new FileStream(filename, FileMode.Open))
                    {
                    // The list is replaced by a new deserialized object, so a reference taken
                    // earlier from Db still points at the old, cleared list.
                    this.m_TagDb = (TagList)xs.Deserialize(fs);
                    m_TagDb.SerializingActive = false;
                    isLoaded = true;
                    }
                }
            return isLoaded;
            }

        public void Save(string filename)
            {
            XmlSerializer xs = new XmlSerializer(typeof(TagList), XmlNsWelmeTor);
            // FileMode.Create truncates an existing file before writing.
            using (FileStream fs = new FileStream(filename, FileMode.Create))
                {
                xs.Serialize(fs, m_TagDb);
                }
            }

        /// <summary>
        /// Search the TagDb for matching tagnames.
        /// Puts all the found tags in a new TagList.
        /// </summary>
        /// <param name="aTags">List of tagnames</param>
        /// <param name="aCopyElements">If true, we create new elements for each match. If false, we add the original objects</param>
        public TagList GetMatchingTags(List<string> aTags, bool aCopyElements)
            {
            TagList result = new TagList(aTags.Count);

            if (m_TagDb.Count > 0 && aTags.Count > 0)
                {
                for (int i = 0; i < aTags.Count; i++)
                    {
                    TagElement tagElem = m_TagDb.TFindTagElement(aTags[i]);
                    if (tagElem != null)
                        {
                        if (aCopyElements)
                            {
                            // The copy constructor gives the caller a tag that can change without
                            // touching the database entry.
                            TagElement tag = new TagElement(tagElem);
                            result.Add(tag);
                            }
                        else
                            {
                            result.Add(tagElem);
                            }
                        }
                    }
                // The result is sorted, so it does not follow the order of the requested names.
                result.Sort();  // Sort it...
                return result;
                }
            return result;
            }


        public void CopyPlcData(PlcStruc2 aData, TagList aRequestDb, DriverSetting aPlc)
            {
            // respDb holds only the tags whose addresses fall inside the block this response
            // covers.
            TagList respDb = aRequestDb.TFindAddressRange(aData.address, aData.antalRegisters, aPlc);
            bool isDf1Float = false;

            // DF1 addresses from 200000 up to 299999 use 4 buffer bytes per address instead of the
            // driver's ByteSizeAddressing.
            if ((aData.address >= PlcStruc2.FloatRegisterStart) && (aData.address < PlcStruc2.StringRegisterStart) && (aPlc is AllenBradleyDF1Settings))
                isDf1Float = true;


                if (respDb != null)
                    {
                    TagElement item = null;
                    int indexInBuffer;
                    int addrInc = aPlc.Options.ByteSizeAddressing;
                    for (int n = 0; n < respDb.Count; n++)
                        {
                        item = respDb[n];
                        if (isDf1Float)
                        {
                            addrInc = 4;
                            // The buffer offset is the distance from the block start times bytes
                            // per address, so with addrInc 4, tag 200003 in a block starting at
                            // 200000 reads from byte 12.
                            indexInBuffer = (item.Address - aData.address) * addrInc;
                            item.SetBufferValues(aData.b, indexInBuffer, 0);
                        }
                        else
                        {
                            indexInBuffer = (item.Address - aData.address) * addrInc;
                            item.SetBufferValues(aData.b, indexInBuffer, 0);
                        }
                    }
                    }
            }


        /// <summary>
        /// This mirrors CopyPlcData in the other direction, writing tag values into the buffer that
        /// is sent to the PLC.
        /// </summary>
        public void CopyTagData(TagList aRequestDb, PlcStruc2 aData, DriverSetting aPlc)
            {
            TagList respDb = aRequestDb.TFindAddressRange(aData.address, aData.antalRegisters, aPlc);
            bool isDf1Float = false;
            if ((aData.address >= PlcStruc2.FloatRegisterStart) && (aData.address < PlcStruc2.StringRegisterStart))
            {
                if (aPlc is AllenBradleyDF1Settings)
                    isDf1Float = true;
            }



                if (respDb != null)
                {
                    TagElement item;
                    int indexInBuffer;
                    int addrInc = aPlc.Options.ByteSizeAddressing;
                    for (int n = 0; n < respDb.Count; n++)
                    {
                        item = respDb[n];
                        if (isDf1Float)
                        {
                            addrInc = 4;
                            indexInBuffer = (item.Address - aData.address) * addrInc;
                            // aData.b is passed by ref, so GetBufferValues can replace the buffer
                            // itself as well as fill it.
                            item.GetBufferValues(ref aData.b, indexInBuffer);
                        }
                        else
                        {
                            indexInBuffer = (item.Address - aData.address) * addrInc;
                            item.GetBufferValues(ref aData.b, indexInBuffer);
                        }
                    }
                }
            }

        /// <summary>
        /// Recursively extends the block that starts at aStart with length aAntal while the tags
        /// stay contiguous and fit in the block size. It returns -1 at the end of the list, 0 when
        /// it meets an address of 300000 or more, and 1 when the block closes for any other reason;
        /// aIndex is left at the first tag not yet consumed.
        /// </summary>
        private int BuildReadList(ref int aIndex, TagList aTags, ref int aStart, ref int aAntal, DriverSetting aPlc)
            {
            if (aIndex < aTags.Count)
                {
                TagElement tag = aTags[aIndex];
                if (tag.Address >= PlcStruc2.StringRegisterStart)
                    {
                    // Do nothing.  This will break out a few lines later, and this new request will be added to the list
                    return 0;
                    }
                else
                    {
                    int elemLen = aPlc.GetNumOfPlcAddresses(tag.ValueType) * tag.NumberOfArrayValues;

                    // This handles the case where we've added a new object, with the same address as the tag
                    // Think overlapping tags... EG: movetags. Only its part past the block's end is added.
                    if (tag.Address <= (aStart + aAntal) - 1)
                        elemLen = Math.Max(0, tag.Address + elemLen - (aStart + aAntal));

                    if ((aAntal + elemLen) <= PlcReadWriteBlockSize)
                        {
                        // Element should be added to the list - if the start was 10 and len 5, and new tag was addr 13, then we don't need to add it. This will handle that case
                        if (tag.Address <= (aAntal + aStart))
                            {
                            aAntal = aAntal + elemLen;
                            aIndex++;
                            BuildReadList(ref aIndex, aTags, ref aStart, ref aAntal, aPlc);
                            return 1;
                            }
                        else
                            {
                            return 1;
                            }
                        }
                    else
                        {
                        return 1;       // This breaks us out of the loop and we send another request to the PLC (This and the 0 can be merged)
                        }
                    }
                }
            else
                return -1;
            }

        /// <summary>
        /// Expects aTags sorted by address and not empty, since aTags[0] is read before the loop
        /// test. It appends one PlcStruc2 per block and returns the total count in the list,
        /// including entries that were already in it.
        /// </summary>
        public int PlcStrucReadFromTagList(TagList aTags, List<PlcStruc2> aPlcStrucList, DriverSetting aPlc)
            {
            int k = 0;
            int lStart = -1;
            int lLen = -1;

            do
                {
                TagElement tag = aTags[k];
                lStart = tag.Address;
                lLen = aPlc.GetNumOfPlcAddresses(tag.ValueType) * tag.NumberOfArrayValues;
                // If it is higher than 300000 it is most likely the plc driver's watchdog
                // So we will add the item to the list and let the driver address it... 
                if (tag.Address >= PlcStruc2.StringRegisterStart)
                    {
                    PlcStruc2 psItem = new PlcStruc2(lStart, lLen);
                    aPlcStrucList.Add(psItem);
                    k++;
                    }
                else
                    {
                    // If this is a tag value bigger than the normal possible amount, it is probably a string or an array
                    // And we will need to allocate a PlcStruct first...
                    // There are special exceptions (Allenbradley tags and string tags)
                    if (lLen >= PlcReadWriteBlockSize)
                        {
                        PlcStruc2 psItem = new PlcStruc2(lStart, lLen);
                        aPlcStrucList.Add(psItem);
                        k++;
                        }
                    else
                        {
                        k++;
                        // Every result code adds the block that was built, so the three branches
                        // below do the same thing.
                        int resp = BuildReadList(ref k, aTags, ref lStart, ref lLen, aPlc);
                        if (resp == -1)
                            {
                            PlcStruc2 psItem = new PlcStruc2(lStart, lLen);
                            aPlcStrucList.Add(psItem);
                            }
                        if (resp == 0)
                            {
                            PlcStruc2 psItem = new PlcStruc2(lStart, lLen);
                            aPlcStrucList.Add(psItem);
                            }
                        else if (resp == 1)
                            {
                            PlcStruc2 psItem = new PlcStruc2(lStart, lLen);
                            aPlcStrucList.Add(psItem);
                            }
                        }
                    }
                }
            while (k < aTags.Count);
            return aPlcStrucList.Count;
            }



        /// <summary>
        /// Unlike BuildReadList, only tags that start inside the current block are merged. A tag
        /// that starts after the block ends falls through to the final return 1 and begins a new
        /// request.
        /// </summary>
        private int BuildWriteList(ref int aIndex, TagList aTags, ref int aStart, ref int aAntal, DriverSetting aPlc)
            {
            if (aIndex < aTags.Count)
                {
                TagElement tag = aTags[aIndex];
                if (tag.Address >= PlcStruc2.StringRegisterStart)
                    {
                    // Do nothing.  This will break out a few lines later, and this new request will be added to the list
                    return 0;
                    }
                else
                    {
                    int elemLen = aPlc.GetNumOfPlcAddresses(tag.ValueType) * tag.NumberOfArrayValues;

                    // This handles the case where we've added a new object, with the same address as the tag
                    // Think overlapping tags... EG: movetags
                    if (tag.Address <= (aStart + aAntal) - 1)
                        {
                        // For write operations, if the new tag is actually ON top of the previous one, we can't just
                        // overwrite the tags value. Therefore we need to handle this...
                        // Movetags would overwrite the Size value... 
                        // Only the part of the new tag past the block's end lengthens the block.
                        elemLen = Math.Max(0, tag.Address + elemLen - (aStart + aAntal));
                        if ((aAntal + elemLen) <= PlcReadWriteBlockSize)
                            {
                            if (tag.Address <= (aAntal + aStart))
                                {
                                if (tag.Address <= (elemLen + aAntal + aStart))
                                    {
                                    aAntal = aAntal + elemLen;
                                    aIndex++;
                                    BuildWriteList(ref aIndex, aTags, ref aStart, ref aAntal, aPlc);
                                    return 1;
                                    }
                                else
                                    throw new ArgumentOutOfRangeException("We should not be here...");
                                }
                            else
                                {
                                return 1;
                                }
                            }
                        else
                            {
                            return 1;       // This breaks us out of the loop and we send another request to the PLC (This and the 0 can be merged)
                            }
                        }

                    return 1;
                    }
                }
            else
                return -1;
            }


        /// <summary>
        /// Converts a list of plc tags into PLC structures.  
        /// This method will do nothing about constructin registers. (Ladder).
        /// </summary>
        /// <param name="aTags"></param>
        /// <param name="aPlcStrucList"></param>
        public int PlcStrucWriteFromTagList(TagList aTags, List<PlcStruc2> aPlcStrucList, DriverSetting aPlc)
            {
            int k = 0;
            int lStart = -1;
            int lLen = -1;

            do
                {
                TagElement tag = aTags[k];
                lStart = tag.Address;
                lLen = aPlc.GetNumOfPlcAddresses(tag.ValueType) * tag.NumberOfArrayValues;
                if (tag.Address >= PlcStruc2.StringRegisterStart)
                    {
                    PlcStruc2 psItem = new PlcStruc2(lStart, lLen);
                    aPlcStrucList.Add(psItem);
                    k++;
                    }
                else
                    {
                    if (lLen >= PlcReadWriteBlockSize)
                        {
                        PlcStruc2 psItem = new PlcStruc2(lStart, lLen);
                        aPlcStrucList.Add(psItem);
                        k++;
                        }
                    else
                        {
                        k++;
                        int resp = BuildWriteList(ref k, aTags, ref lStart, ref lLen, aPlc);
                        if (resp == -1)
                            {
                            PlcStruc2 psItem = new PlcStruc2(lStart, lLen);
                            aPlcStrucList.Add(psItem);
                            }
                        if (resp == 0)
                            {
                            PlcStruc2 psItem = new PlcStruc2(lStart, lLen);
                            aPlcStrucList.Add(psItem);
                            }
                        else if (resp == 1)
                            {
                            PlcStruc2 psItem = new PlcStruc2(lStart, lLen);
                            aPlcStrucList.Add(psItem);
                            }
                        }
                    }
                }
            while (k < aTags.Count);

            return aPlcStrucList.Count;
            }

        }
    }
