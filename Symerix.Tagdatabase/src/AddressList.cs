using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Symerix.Tagdatabase
    {
    /// <summary>
    /// This is a list of addresses which will be used when checking the collapsedlist for existing addresses.
    /// It determines if addresses in the list is encapsulated (and not in start) by an element from the database...
    /// by containing a len of atleast x
    /// 
    /// The 'm_Address' is set outside the Find method, so only one method will take the Find method in action. If we spawn more
    /// (eg: run in parallel) then we need a search expression, that will find the correct Address.
    /// 
    /// This also mean that we cannot add items to the list if we are in the middle of some LINQ operations, because these LINQ operations also call the Find.
    /// Therefore we cannot use the .Contain method for validating if something is already in the list... unless we override this also.
    /// </summary>
    public class AddressList : List<Int32>
        {
        /// <summary>
        /// The search value is static and shared by every AddressList, so Add calls running at the
        /// same time on any instances interfere with each other.
        /// </summary>
        private static int m_Address;

        private static bool DelegateFind(int aVal)
            {
            if (m_Address != aVal)
                return false;
            else
                return true;
            }

        public new void Add(Int32 aAddress)
            {
            m_Address = aAddress;
            // m_Address must be set before Exists runs, because the predicate reads it. An address
            // that is already present is skipped, so the list never holds duplicates through this
            // Add.
            if (!Exists(findHandler) || this.Count < 1)
                {
                base.Add(aAddress);
                }
            }

        /// <summary>
        /// The predicate compares each element with the static m_Address.
        /// </summary>
        private System.Predicate<Int32> findHandler = new System.Predicate<Int32>(DelegateFind);
        }
    }
