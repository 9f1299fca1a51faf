/*
 * Keeps TagElements in a List and adds name and address lookups on top. Add and AddRange(TagList)
 * skip an element whose Tag name is already present, unless SerializingActive is set, which only
 * the internal parameterless constructor does. The string indexer finds the first element with
 * that exact name and throws TagElementException when there is none. The TFind* queries scan the
 * whole list and return, in list order, either lists of names or new TagLists that share the same
 * element objects.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using Symerix.PlcDrivers;

namespace Symerix.Tagdatabase
{
    /// <summary>
    /// The indexers and Add hide List members rather than override them, so code holding the list
    /// as List&lt;TagElement&gt; bypasses the range messages and the duplicate check.
    /// </summary>
    public class TagList : List<TagElement>
    {

        public delegate bool TFindTagsDelegate(TagElement aTagElement);
        /// <summary>
        /// When true, Add appends duplicate names; the public constructors leave it false.
        /// </summary>
        internal bool SerializingActive;

        /// <summary>
        /// Sets SerializingActive, so a list made this way accepts duplicate names through Add;
        /// nothing in this class clears the flag.
        /// </summary>
        internal TagList()
            :base()
        {
            SerializingActive = true;
        }

        /// <summary>
        /// Copies the collection as given, duplicates included.
        /// </summary>
        public TagList(IEnumerable<TagElement> collection)
            :base(collection)
        {}

        public TagList(int capacity)
            :base(capacity)
        {}

        /// <summary>
        /// Throws IndexOutOfRangeException with Count and the index in the message, instead of the
        /// ArgumentOutOfRangeException that List throws.
        /// </summary>
        new public TagElement this[int aIndex]
        {
            get 
            {
                if (aIndex < 0
                    || aIndex >= Count
                    || Count == 0
                    )
                {
                    string str = string.Format("Index out of range. Count={0}. Index is {1}"
                        , Count
                        , aIndex
                    );
                    throw new IndexOutOfRangeException(str);
                }
                return base[aIndex]; 
            }
            set
            {
                if (aIndex >= 0
                    && aIndex < Count
                    )
                {
                    base[aIndex] = value;
                }
                else
                {
                    string str = string.Format("Index out of range. Count={0}. Index is {1}"
                        , Count
                        , aIndex
                    );
                    throw new IndexOutOfRangeException(str);
                }
            }
        }


        /// <summary>
        /// Name lookup through TFindTagElement; a missing name throws TagElementException on both
        /// get and set, so the setter never adds an element.
        /// </summary>
        public TagElement this[string aTag]
        {
            get 
            {
                TagElement tmpElement = TFindTagElement(aTag);
                if (tmpElement == null)
                {
                    string str = string.Format("Tag ({0})is not found", aTag);
                    throw new TagElementException(str);
                }

                return tmpElement; 
            }
            set
            {
                TagElement tmpElement = TFindTagElement(aTag);
                if (tmpElement == null)
                {
                    string str = string.Format("Tag ({0})is not found", aTag);
                    throw new TagElementException(str);
                }
                else
                {
                    // IndexOf compares references, so this finds the very object just found; the
                    // replacement's own Tag is not checked against aTag.
                    base[IndexOf(tmpElement)] = value;
                }
            }
        }



        /// <summary>
        /// Also skips names repeated within aTaglist itself, because each add is visible to the
        /// next search; SerializingActive is not consulted. Other IEnumerable&lt;TagElement&gt;
        /// arguments go to List.AddRange, which does not check names.
        /// </summary>
        public void AddRange(TagList aTaglist)
        {
            foreach (TagElement tag in aTaglist)
            {
                if (TFindTagElement(tag.Tag) == null)
                {
                    base.Add(tag);
                }
            }
        }

        /// <summary>
        /// A duplicate name is dropped silently, with no return value to tell the caller.
        /// </summary>
        public void Add(TagElement aTag)
        {
            if (SerializingActive == true)
            {
                base.Add(aTag);
            }
            else
            {
                if (TFindTagElement(aTag.Tag) == null)
                {
                    base.Add(aTag);
                }
            }
        }

        /// <summary>
        /// Returns the names of all tags matching aFindFunction.
        /// </summary>
        public List<string> TFindTags(TFindTagsDelegate aFindFunction)
        {
            bool retVal;
            List<string> retList = new List<string>(15);
            for (int i = 0; i < this.Count; i++)
            {
                // Goes through the checked indexer; names are returned in list order.
                retVal = aFindFunction(this[i]);
                if (retVal)
                {
                    retList.Add(this[i].Tag);
                }
            }
            return retList;
        }

        /// <summary>
        /// string.CompareTo is culture-sensitive and case-sensitive, so "Tag1" and "tag1" differ.
        /// Returns the first match or null, and an element with a null Tag throws
        /// NullReferenceException.
        /// </summary>
        public TagElement TFindTagElement(string aTag)
        {
            TagElement result = this.Find(delegate(TagElement p) {
                    return p.Tag.CompareTo(aTag) == 0; 
                }
             );

            return result;
        }

        /// <summary>
        /// An empty prefix matches every element; StartsWith compares with the current culture.
        /// </summary>
        public TagList TFindTagElementsStartsWith(string aTag)
        {
            List<TagElement> retVal = this.FindAll(delegate(TagElement p) 
                {
                    return p.Tag.StartsWith(aTag);
                }
            );
            TagList result = new TagList(retVal);
            return result;
        }

        public List<string> TFindTagsStartsWith(string aTag)
        {
            List<TagElement> temp = this.FindAll(delegate(TagElement p) 
                {
                    return p.Tag.StartsWith(aTag);
                }
            );
            List<string> retVal = new List<string>(temp.Count);
            for (int i = 0; i < temp.Count; i++)
            {
                retVal.Add(temp[i].Tag);
            }

            return retVal;
        }


        /// <summary>
        /// The window is aAddress to aAddress + aNumOfAddresses - 1, and each tag spans from its
        /// Address over as many addresses as aPlc reports for its type. When that span is at least
        /// one address, a tag is picked exactly when its first address lies in the window, even if
        /// it runs past the end; a tag starting before the window is left out even though it
        /// overlaps. E.g. with window 100..109, a tag at 108 spanning 4 addresses is picked, while
        /// one at 98 spanning 4 is not.
        /// </summary>
        public TagList TFindAddressRange(int aAddress, int aNumOfAddresses, DriverSetting aPlc)
        {
            List<TagElement> retVal = this.FindAll(delegate(TagElement p)
            {
                int searchLowAddr = aAddress;
                int searchHighAddr = aAddress + aNumOfAddresses - 1;
                
                int tagLowAddr = p.Address;
                int tagHighAddr = p.Address + aPlc.GetNumOfPlcAddresses(p.ValueType) - 1;

                if (tagLowAddr < searchLowAddr)
                    return false;
                if ((tagLowAddr <= searchHighAddr) && (tagLowAddr >= searchLowAddr))
                    return true;
                if ( (tagLowAddr >= searchLowAddr) && (tagHighAddr <= searchHighAddr))
                    return true;
                return false;
            }
             );

            TagList result = new TagList(retVal);
            return result;
        }

        /// <summary>
        /// Returns every element at that address, flags and words alike.
        /// </summary>
        public TagList TFindAddress(int aAddress)
        {
            List<TagElement> retVal = this.FindAll(delegate(TagElement p) 
                {
                    if (p.Address != aAddress)
                        return false;
                    return true;
                }
            );

            TagList result = new TagList(retVal);
            return result;
        }

        /// <summary>
        /// Only Boolean tags qualify, so a word tag at the same address is not returned even when
        /// aFlag is 0.
        /// </summary>
        public TagList TFindAddressFlag(int aAddress, int aFlag)
        {
            List<TagElement> retVal = this.FindAll(delegate(TagElement p) 
                {
                    if( p.IsFlag == true && p.Address == aAddress && p.Flag == aFlag )
                        return true;
                    return false;
                }
            );
            TagList result = new TagList(retVal);
            return result;
        }
    }
}
