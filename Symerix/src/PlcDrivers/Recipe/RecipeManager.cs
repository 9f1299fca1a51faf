using System;
using System.Collections.Generic;
using System.Text;
using System.Xml.Serialization;
using System.Xml;
using Symerix.Tagdatabase;
using Symerix.PlcDrivers;

namespace Symerix.PlcDrivers.Recipe
{
   /// <summary>
   /// Specifies a recipe value.
   /// </summary>
   [Serializable()]
   public class RecipeValue
   {
      private Double m_Value;
      /// <summary>
      /// Gets you a new <see cref="RecipeValue"/> class.
      /// </summary>
      /// <remarks>There is no need to use the default constructor.</remarks>
      private RecipeValue()
      {
      }
      /// <summary>
      /// Gets you a new <see cref="RecipeValue"/> class.
      /// </summary>
      /// <param name="aValue">The value to store.</param>
      public RecipeValue(Double aValue)
      {
         m_Value = aValue;
      }
      /// <summary>
      /// A <see cref="ToString"/> override for debug reasons.
      /// </summary>
      /// <returns>Value as string.</returns>
      /// <remarks>This method is only to debug the generated code. There is no need to use this method within an assembly or client.</remarks>
      public override string ToString()
      {
         return m_Value.ToString();
      }
      /// <summary>
      /// Gets or sets the value.
      /// </summary>
      public Double Value
      {
         get { return m_Value; }
         set { m_Value = value; }
      }
   }
   /// <summary>
   /// Specifies a recipe element which is identified by its tag name.
   /// </summary>
   [Serializable()]
   public class RecipeElement
   {
      internal const int MaxPriority = 10;
      private string m_Tag;
      private bool m_IsFlag;
      private int m_priority;
      private List<RecipeValue> m_Values;
      private object m_ObjectData;
      /// <summary>
      /// Gets you a new <see cref="RecipeElement"/> class.
      /// </summary>
      /// <remarks>There is no need to use the default constructor.</remarks>
      private RecipeElement()
      {
      }
      /// <summary>
      /// Gets you a new <see cref="RecipeElement"/> class with a value of 0.
      /// </summary>
      /// <param name="aTag">Tag name.</param>
      public RecipeElement(string aTag)
      {
         m_IsFlag = false;
         m_Tag = aTag;
         m_Values = new List<RecipeValue>();
         // Every element is created with exactly one value; CopyRecipeValuesToTags and
         // CopyTagvaluesToRecipe read and write only index 0.
         m_Values.Add(new RecipeValue(0));
      }
      /// <summary>
      /// Gets you a new <see cref="RecipeElement"/> class.
      /// </summary>
      /// <param name="aTag">Tag name.</param>
      /// <param name="aValue">The value to store.</param>
      public RecipeElement(string aTag, Double aValue)
      {
         m_IsFlag = false;
         m_Tag = aTag;
         m_Values = new List<RecipeValue>();
         m_Values.Add(new RecipeValue(aValue));
      }
      /// <summary>
      /// Gets you a new <see cref="RecipeElement"/> class for a flag.
      /// </summary>
      /// <param name="aTag">Tag name.</param>
      /// <param name="aValue">The flag value to store.</param>
      public RecipeElement(string aTag, bool aValue)
      {
         m_IsFlag = true;
         m_Tag = aTag;
         m_Values = new List<RecipeValue>();
         // A flag is stored as the number 1 or 0, so it compares and serializes like any other
         // value.
         m_Values.Add(new RecipeValue(aValue ? 1 : 0));
      }
      /// <summary>
      /// Gets all values as a string, each value followed by a blank.
      /// </summary>
      /// <returns>Values as string.</returns>
      public string GetValues()
      {
         // The capacity is only a starting size; the builder grows as values of any length are
         // appended.
         StringBuilder sb = new StringBuilder(m_Values.Count + 1);
         for (int i = 0; i < m_Values.Count; i++)
         {
            sb.Append(m_Values[i].Value);
            sb.Append(" ");
         }
         return sb.ToString();
      }
      /// <summary>
      /// Gets or sets the tag name.
      /// </summary>
      public string Tag
      {
         get { return m_Tag; }
         set { m_Tag = value; }
      }
      /// <summary>
      /// Gets or sets the values.
      /// </summary>
      [XmlElement("Values")]
      public List<RecipeValue> Values
      {
         get { return m_Values; }
         set { m_Values = value; }
      }
      /// <summary>
      /// Gets or sets whether this element is a flag.
      /// </summary>
      public bool IsFlag
      {
         get { return m_IsFlag; }
         set { m_IsFlag = value; }
      }
      /// <summary>
      /// Gets or sets the priority. Values are limited to the range 0 to 10.
      /// </summary>
      public int Priority
      {
         get { return m_priority; }
         set
         {
            // Out-of-range values are clamped, not rejected: -3 becomes 0 and 15 becomes 10, so
            // every element falls into one of the 11 groups that GroupPriority walks.
            int prio = value;
            if (value < 0)
            {
               prio = 0;
            }
            if (value > MaxPriority)
            {
               prio = MaxPriority;
            }
            m_priority = prio;
         }
      }
      /// <summary>
      /// Gets or sets optional additional data.
      /// </summary>
      [XmlElement(IsNullable = true)]
      public object ObjectData
      {
         get { return m_ObjectData; }
         set { m_ObjectData = value; }
      }
   }
   /// <summary>
   /// Specifies Plc recipe list including tags for different priorities.
   /// </summary>
   /// <remarks>
   /// <para>Each <see cref="RecipeElement"/> class has a priority definition. Not every tag depends to another and some tags must be set 
   /// into the PLC before others are written into the PLC. 
   /// This <see cref="RecipeList"/> class has different methods to sort a priority into a separate <see cref="RecipeList"/> instance.
   /// </para>
   /// <para>
   /// There are currently 11 priorities where 0 means the highest and 10 means the lowest priority. When the <see cref="RecipeManager.WritePlc"/>
   /// method is called the tags are written priority by priority.
   /// </para>
   /// <para>
   /// You can easily handle the <see cref="RecipeList"/> class like a <see cref="List&lt;T&gt;"/>.
   /// </para>
   /// </remarks>
   [Serializable()]
   public class RecipeList : List<RecipeElement>
   {
      internal bool SerializingActive;
      private RecipeList()
      {
         // Only the parameterless constructor used by the XML serializer sets this, so lists built
         // in code keep it false.
         SerializingActive = true;
      }
      /// <summary>
      /// Gets a new <see cref="RecipeList"/> class with the defined <see cref="RecipeElement"/> instances
      /// in <paramref name="collection"/> parameter.
      /// </summary>
      /// <param name="collection"></param>
      public RecipeList(IEnumerable<RecipeElement> collection)
         : base(collection)
      {
      }
      /// <summary>
      /// Gets a new <see cref="RecipeList"/> class and defines the internal list capacity.
      /// </summary>
      /// <param name="capacity"></param>
      public RecipeList(int capacity)
         : base(capacity)
      {
      }
      /// <summary>
      /// Finds a <see cref="RecipeElement"/> class identified by it's tag name and returns it.
      /// </summary>
      /// <param name="aTag">Tag name.</param>
      /// <returns>A <see cref="RecipeElement"/> class if it is found, otherwise null.</returns>
      public RecipeElement TFindRecipeElement(string aTag)
      {
         // The match uses the current culture and is case-sensitive, and only the first element
         // with this tag is returned when tags repeat. An element with a null Tag throws here.
         return this.Find(p => p.Tag.CompareTo(aTag) == 0);
      }
      /// <summary>
      /// Gets a new <see cref="RecipeList"/> with <see cref="RecipeElement"/> instances which have the same priority then @param{aPriority}.
      /// </summary>
      /// <param name="aPriority"></param>
      /// <returns></returns>
      public RecipeList TFindPriority(int aPriority)
      {
         // The result is a new list that holds the same element instances, so changes to its
         // elements show in this list too.
         List<RecipeElement> lst = this.FindAll(p => p.Priority == aPriority);
         return new RecipeList(lst);
      }
      /// <summary>
      /// Gets all tag names as <see cref="List&lt;T&gt;"/> from this instance
      /// and return it.
      /// </summary>
      /// <returns></returns>
      public List<string> GetTags()
      {
         List<string> lst = new List<string>(this.Count);
         for (int i = 0; i < this.Count; i++)
         {
            lst.Add(this[i].Tag);
         }
         return lst;
      }
      /// <summary>
      /// Specifies a delegate to find recipe elements in the recipe list.
      /// </summary>
      /// <param name="aRecipeElement">A <see cref="RecipeElement"/> that should be tested.</param>
      /// <returns><b>true</b> if a <see cref="RecipeElement"/> was found, otherwise<b>false</b></returns>
      public delegate bool TFindTagsDelegate(RecipeElement aRecipeElement);
      /// <summary>
      /// Gets or sets a item by Tag name.
      /// </summary>
      /// <param name="aTag">Tag name.</param>
      /// <returns>A <see cref="RecipeElement"/> if it was found in the collection.</returns>
      public RecipeElement this[string aTag]
      {
         get
         {
            // Unlike TFindRecipeElement, the indexer never returns null; a missing tag throws
            // TagElementException, so callers that test the result for null never reach the null
            // branch.
            RecipeElement item = TFindRecipeElement(aTag);
            if (item == null)
            {
               string msg = String.Format("Tag ({0})is not found", aTag);
               throw new TagElementException(msg);
            }
            return item;
         }
         set
         {
            RecipeElement item = TFindRecipeElement(aTag);
            if (item == null)
            {
               string msg = String.Format("Tag ({0})is not found", aTag);
               throw new TagElementException(msg);
            }
            // The element found by tag is replaced in place, so the new element may carry a
            // different tag than the one used to find it.
            base[IndexOf(item)] = value;
         }
      }
   }
   /// <summary>
   /// Specifies the recipe header.
   /// </summary>
   [Serializable()]
   public class RecipeHeaderElement
   {
      private string m_NameID = String.Empty;
      private string m_Comment = String.Empty;
      private string m_CreateDate = String.Empty;
      #region Constructors
      /// <summary>
      /// Gets you a new <see cref="RecipeHeaderElement"/> class.
      /// </summary>
      public RecipeHeaderElement()
      {
         // The date is stored as text in the current culture's full date/time pattern, so it is
         // not parsed back as a DateTime.
         m_CreateDate = DateTime.Now.ToString("F");
      }
      #endregion
      #region Fields
      /// <summary>
      /// Gets or sets the name identifier field.
      /// </summary>
      [XmlElement("NameID")]
      public string NameID
      {
         get { return m_NameID; }
         set { m_NameID = value; }
      }
      /// <summary>
      /// Gets or sets the comment field.
      /// </summary>
      public string Comment
      {
         get { return m_Comment; }
         set { m_Comment = value; }
      }
      /// <summary>
      /// Gets or sets the date of creation field.
      /// </summary>
      [XmlElement(ElementName = "DateOfCreation")]
      public string CreateDate
      {
         get { return m_CreateDate; }
         set { m_CreateDate = value; }
      }
      #endregion
   }
   /// <summary>
   /// <para>
   /// Specifies a mechanism to send and receive a selected set of <see cref="RecipeElement"/> instances from and to a PLC instance.
   /// </para>
   /// <para>
   /// The <see cref="RecipeManager"/> is the main class for recipe handling. This class gets a <see cref="RecipeList"/> instance as well as a <see cref="RecipeHeaderElement"/> class.
   /// It supports the possibility to compare <see cref="RecipeElement"/> classes and contains methods to send and receive one or more instances of 
   /// <see cref="RecipeElement"/> to a PLC instance.
   /// </para>
   /// </summary>
   [Serializable()]
   public class RecipeManager
   {
      private RecipeHeaderElement m_Header;
      private RecipeList m_Items;
      /// <summary>
      /// Gets a new <see cref="RecipeManager"/> class.
      /// </summary>
      public RecipeManager()
      {
         m_Header = new RecipeHeaderElement();
         m_Items = new RecipeList(25);
      }

      #region Private support methods
      /// <summary>
      /// Separates each priority into a separate <see cref="TagList"/> generic.
      /// </summary>
      /// <param name="aPlc">A <see cref="PlcManager"/> class.</param>
      private List<TagList> GroupPriority(PlcManager aPlc)
      {
         int recipeCount = 0;
         List<TagList> ret = new List<TagList>(25);
         // Priority 0 is visited first, so each returned TagList in turn is written before the
         // next lower-priority group.
         for (int i = 0; i <= RecipeElement.MaxPriority; i++)
         {
            RecipeList list = m_Items.TFindPriority(i);
            if (list != null && list.Count > 0)
            {
               List<string> tags = list.GetTags();
               TagList elems = aPlc.GetTagElement(tags, true);
               CopyRecipeValuesToTags(list, elems);
               ret.Add(elems);
               recipeCount += elems.Count;
            }
            // This stops early once every recipe element has been grouped. For example, with 4
            // items that all have priority 2, the loop ends after i = 2.
            if (recipeCount >= m_Items.Count)
            {
               break;
            }
         }

         return ret;
      }
      /// <summary>
      /// Copies the values from a <see cref="RecipeManager.Items"/> to <paramref name="aTags"/>.
      /// </summary>
      /// <param name="aRecList">List of <see cref="RecipeElement"/> classes.</param>
      /// <param name="aTags">Tags output parameter.</param>
      private static void CopyRecipeValuesToTags(RecipeList aRecList, TagList aTags)
      {
         // The loop walks the controller tags rather than the recipe list, so a recipe tag that
         // GetTagElement does not return is skipped.
         for (int i = 0; i < aTags.Count; i++)
         {
            RecipeElement recItem = aRecList[aTags[i].Tag];
            if (recItem != null)
            {
               if (aTags[i].IsFlag)
               {
                  aTags[i].PlcValueBool = (recItem.Values[0].Value == 0 ? false : true);
               }
               else
               {
                  double val = recItem.Values[0].Value;
                  if (aTags[i].ValueType != TypeCode.Single)
                  {
                     // For non-Single tags, the value is rounded up and not to nearest: 2.1
                     // becomes 3, and -2.7 becomes -2.
                     val = Math.Ceiling(val);
                  }
                  try
                  {
                     aTags[i].PlcValue = val.ToString();
                  }
                  catch (TagElementException)
                  {
                     // The tag is set to "0" before the exception is passed on, so it holds no
                     // stale value.
                     aTags[i].PlcValue = "0";
                     throw;
                  }
               }
            }
         }
      }
      /// <summary>
      /// Copies all values from <paramref name="aTags"/> to the existing <see cref="RecipeManager.Items"/> property.
      /// </summary>
      /// <param name="aTags"></param>
      private void CopyTagvaluesToRecipe(TagList aTags)
      {
         for (int i = 0; i < aTags.Count; i++)
         {
            // Every tag returned by the controller must exist in Items; otherwise the indexer
            // throws partway through and leaves earlier elements updated.
            RecipeElement recItem = m_Items[aTags[i].Tag];
            if (recItem != null)
            {
               recItem.IsFlag = aTags[i].IsFlag;
               double val;
               if (recItem.IsFlag)
               {
                  val = aTags[i].PlcValueBool ? 1 : 0;
               }
               else
               {
                  // The conversion uses the current culture, so a PlcValue with the other decimal
                  // separator fails or gives a different number.
                  val = Convert.ToDouble(aTags[i].PlcValue);
               }
               List<RecipeValue> lstVal = new List<RecipeValue>(1);
               lstVal.Add(new RecipeValue(val));
               // The value list is replaced with a fresh single value, so values beyond index 0
               // are lost after a read.
               recItem.Values = lstVal;
            }
         }
      }
      #endregion
      #region Add methods
      /// <summary>
      /// Adds <paramref name="aUsertags"/> into a new <see cref="RecipeList"/>.
      /// </summary>
      /// <param name="aUsertags"></param>
      public void Add(List<string> aUsertags)
      {
         // New elements get value 0 and priority 0. Duplicate tag names are added again without a
         // check.
         for (int i = 0; i < aUsertags.Count; i++)
         {
            RecipeElement item = new RecipeElement(aUsertags[i]);
            m_Items.Add(item);
         }
      }
      /// <summary>
      /// Copies all tag names and values from <paramref name="aTags"/> into a new <see cref="RecipeList"/> class.
      /// </summary>
      /// <param name="aTags">A list of tags to copy.</param>
      public void Add(TagList aTags)
      {
         for (int i = 0; i < aTags.Count; i++)
         {
            Add(aTags[i]);
         }
      }
      /// <summary>
      /// Copies all tag names and values from <paramref name="aTag"/> into a new <see cref="RecipeList"/> class.
      /// </summary>
      /// <param name="aTag">A tag to copy.</param>
      public void Add(TagElement aTag)
      {
         Add(aTag, null);
      }
      /// <summary>
      /// Adds a list of tag elements and associated object data.
      /// </summary>
      /// <param name="aTags">A list of tag elements to copy.</param>
      /// <param name="aData">List of object data belonging to tag elemnt <paramref name="aTags"/>.</param>
      /// <remarks>The <paramref name="aData"/> should have the same count of tag elements as parameter <paramref name="aTags"/>.</remarks>
      public void Add(TagList aTags, List<object> aData)
      {
         for (int i = 0; i < aTags.Count; i++)
         {
            // A missing or short aData list is allowed; tags without a matching entry get null
            // object data.
            if (aData != null && i < aData.Count)
            {
               Add(aTags[i], aData[i]);
            }
            else
            {
               Add(aTags[i], null);
            }
         }
      }
      /// <summary>
      /// Copies the tag name and value from <paramref name="aTag"/> into a new <see cref="RecipeElement"/> class.
      /// </summary>
      /// <param name="aTag">A tag to copy.</param>
      /// <param name="aData">Optional additional data.</param>
      public void Add(TagElement aTag, object aData)
      {
         // PlcValue must be numeric text, or this throws before anything is added. A flag stores
         // its bit as 1 or 0.
         double val = aTag.IsFlag ? (aTag.PlcValueBool ? 1 : 0) : Convert.ToDouble(aTag.PlcValue);
         RecipeElement item = new RecipeElement(aTag.Tag, val);
         item.IsFlag = aTag.IsFlag;
         if (aData != null)
         {
            item.ObjectData = aData;
         }
         m_Items.Add(item);
      }
      #endregion
      /// <summary>
      /// Removes all items from this instance.
      /// </summary>
      public void Clear()
      {
         m_Items.Clear();
         // Clearing also starts a new header with a new creation date, so the old name and comment
         // are dropped.
         m_Header = new RecipeHeaderElement();
      }
      /// <summary>
      /// Compare all values of <paramref name="aDest"/> with <see cref="M:Items"/>.
      /// </summary>
      /// <param name="aDest">Destination to compare.</param>
      /// <param name="aList">A list of occured tag compare errors.</param>
      /// <returns><b>true</b> if all values are equal, otherwise <b>false</b>.</returns>
      public bool CompareEquality(RecipeManager aDest, ref List<RecipeCompareResult> aList)
      {
         bool ret = false;
         if (aDest.Items != null)
         {
            // The destination may hold extra tags that this recipe lacks, and these are not
            // reported. Only a smaller destination fails, and it fails without any per-tag check.
            if (m_Items.Count <= aDest.Items.Count)
            {
               for (int i = 0; i < m_Items.Count; i++)
               {
                  RecipeElement src = m_Items[i];
                  RecipeElement dest = aDest.Items.TFindRecipeElement(src.Tag);
                  if (dest != null)
                  {
                     if (src.IsFlag == dest.IsFlag)
                     {
                        if (src.Values.Count <= dest.Values.Count)
                        {
                           for (int v = 0; v < src.Values.Count; v++)
                           {
                              // Only the first differing value per element is reported, and only
                              // over the source's value count.
                              if (src.Values[v].Value.CompareTo(dest.Values[v].Value) != 0)
                              {
                                 aList.Add(new RecipeCompareResult(RecipeCompareResult.ErrorCode.ValueDifference, src, dest));
                                 break;
                              }
                           }
                        }
                        else
                        {
                           aList.Add(new RecipeCompareResult(RecipeCompareResult.ErrorCode.ValueCountToSmall, src, dest));
                        }
                     }
                     else
                     {
                        aList.Add(new RecipeCompareResult(RecipeCompareResult.ErrorCode.FlagDifference, src, dest));
                     }
                  }
                  else
                  {
                     aList.Add(new RecipeCompareResult(RecipeCompareResult.ErrorCode.DestIsNull, src, null));
                  }
               }
               // The result also counts entries that were already in aList before the call, so the
               // caller should pass an empty list.
               ret = aList.Count == 0;
            }
            else
            {
               aList.Add(new RecipeCompareResult(RecipeCompareResult.ErrorCode.ItemCountToSmall, null, null));
            }
         }
         else
         {
            // This line is only reached when aDest is not null but its Items is; a null aDest
            // fails earlier, on the aDest.Items access.
            throw new NullReferenceException("aDest parameter cannot be null!");
         }
         return ret;
      }
      /// <summary>
      /// Reads all values in <see cref="P:Items"/> from a PLC.
      /// </summary>
      /// <param name="aPlc">A <see cref="PlcManager"/> instance.</param>
      /// <returns><b>true</b> if all values were successfully updated, otherwise <b>false</b>.</returns>
      public bool ReadPlc(PlcManager aPlc)
      {
         bool ret = false;
         // The result is false for an empty recipe or an offline controller, without any attempt
         // to read.
         if (m_Items.Count > 0 && aPlc.IsOnline)
         {
            List<string> tags = m_Items.GetTags();
            if (tags.Count > 0)
            {
               TagList tagres;
               ret = aPlc.ReadRecipe(tags, true, out tagres);
               if (ret)
               {
                  CopyTagvaluesToRecipe(tagres);
               }
            }
         }
         return ret;
      }
      /// <summary>
      /// Writes all values in <see cref="P:Items"/> regarding the priority to a PLC.
      /// </summary>
      /// <param name="aPlc">A <see cref="PlcManager"/> instance</param>
      /// <returns><b>true</b> if all values were sucessfully updated in PLC, othereise <b>false</b>.</returns>
      /// <remarks>
      /// The <paramref name="aPlc"/> parameter should be a <see cref="PlcManager"/> that is already existing. E.g. It can be taken from
      /// another running GUI.
      /// </remarks>
      public bool WritePlc(PlcManager aPlc)
      {
         bool ret = false;
         if (m_Items.Count > 0 && aPlc.IsOnline)
         {
            List<TagList> priorList = this.GroupPriority(aPlc);
            for (int i = 0; i < priorList.Count; i++)
            {
               TagList tags = priorList[i];
               // Flags are taken out of each priority group and written one by one only after the
               // group's other tags succeed.
               TagList lstFlags = RemoveAndGetFlags(ref tags);
               if (tags.Count > 0)
               {
                  ret = aPlc.WriteTag(tags);
               }
               else
               {
                  ret = lstFlags.Count > 0;
               }
               if (!ret)
               {
                  // Writing stops at the first failed group, so lower priorities are never written
                  // and earlier groups stay written.
                  break;
               }
               for (int t = 0; t < lstFlags.Count; t++)
               {
                  ret = aPlc.WriteFlag(lstFlags[t]);
                  if (!ret)
                  {
                     break;
                  }
               }
               if (!ret)
               {
                  break;
               }
            }
         }
         return ret;
      }
      private TagList RemoveAndGetFlags(ref TagList aRecipeTags)
      {
         TagList lstFlags = new TagList(aRecipeTags.Count);
         {
            for (int i = 0; i < aRecipeTags.Count; i++)
            {
               if (aRecipeTags[i].IsFlag)
               {
                  lstFlags.Add(aRecipeTags[i]);
               }
            }
         }
         for (int t = 0; t < lstFlags.Count; t++)
         {
            // This removes from the caller's TagList, which is the same instance held in
            // priorList.
            aRecipeTags.Remove(lstFlags[t]);
         }
         return lstFlags;
      }
      #region Properties
      /// <summary>
      /// Gets the <see cref="RecipeList"/> instance.
      /// </summary>
      public RecipeList Items
      {
         get { return m_Items; }
      }
      /// <summary>
      /// Gets the <see cref="RecipeHeaderElement"/> instance.
      /// </summary>
      public RecipeHeaderElement Header
      {
         get { return m_Header; }
         set { m_Header = value; }
      }
      #endregion
      #region Nested classes
      /// <summary>
      /// Reports compare errors from <see cref="M:RecipeManager.CompareEquality"/> method.
      /// </summary>
      public class RecipeCompareResult
      {
         private ErrorCode m_Error;
         private RecipeElement m_Element1;
         private RecipeElement m_Element2;
         /// <summary>
         /// Specifies compare error codes.
         /// </summary>
         public enum ErrorCode
         {
            /// <summary>
            /// Value difference.
            /// </summary>
            ValueDifference,
            /// <summary>
            /// Value count to small.
            /// </summary>
            ValueCountToSmall,
            /// <summary>
            /// Flag difference.
            /// </summary>
            FlagDifference,
            /// <summary>
            /// Destination is null.
            /// </summary>
            DestIsNull,
            /// <summary>
            /// Item count to small.
            /// </summary>
            ItemCountToSmall,
         }
         /// <summary>
         /// Gets the error code of this instance.
         /// </summary>
         public ErrorCode Error
         {
            get { return m_Error; }
         }
         /// <summary>
         /// Gets the first <see cref="RecipeElement"/> where the error has occoured.
         /// </summary>
         public RecipeElement Element1
         {
            get { return m_Element1; }
         }
         /// <summary>
         /// Gets the second <see cref="RecipeElement"/> where the error has occoured.
         /// </summary>
         public RecipeElement Element2
         {
            get { return m_Element2; }
         }
         /// <summary>
         /// Gets you a new <see cref="RecipeCompareResult"/> for the <see cref="M:RecipeManager.CompareEquality"/> method.
         /// </summary>
         public RecipeCompareResult(ErrorCode aError, RecipeElement aElement1, RecipeElement aElement2)
         {
            m_Error = aError;
            m_Element1 = aElement1;
            m_Element2 = aElement2;
         }
      }
      #endregion
   }
}
