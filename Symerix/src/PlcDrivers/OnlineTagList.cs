using System;
using System.Collections.Generic;
using Symerix.Tagdatabase;

namespace Symerix.PlcDrivers
{
   /// <summary>
   /// A <see cref="TagList"/> class with enables the definition of allowing a tag more then one time in the list.
   /// </summary>
   public class OnlineTagList : TagList
   {
      /// <summary>
      /// Gets you a new <see cref="OnlineTagList"/> class.
      /// </summary>
      /// <param name="aCapacity"></param>
      public OnlineTagList(int aCapacity)
         : base(aCapacity)
	   {         
	   }
      /// <summary>
      /// Gets you a new <see cref="OnlineTagList"/> class with a default capacity of 50.
      /// </summary>
      public OnlineTagList()
         : base(50)
      {         
      }
      /// <summary>
      /// Adds a <see cref="TagElement"/> into this list.
      /// </summary>
      /// <param name="aElement">A tag element which should be added.</param>
      public new void Add(TagElement aElement)
      {
         // Each tag name is stored once, but every Add counts a reference even when the element is
         // already present.
         if (this.TFindTagElement(aElement.Tag) == null)
         {
            base.Add(aElement);
         }
         // The count is kept on the element itself, so the same TagElement shared between lists
         // carries one combined count.
         aElement.ReferenceCount++;
      }
      /// <summary>
      /// Inserts a <see cref="TagElement"/> into this list.
      /// </summary>
      /// <param name="aIndex"></param>
      /// <param name="aElement"></param>
      public new void Insert(int aIndex, TagElement aElement)
      {
         if (this.TFindTagElement(aElement.Tag) == null)
         {
            base.Insert(aIndex, aElement);
         }
         aElement.ReferenceCount++;
      }
      /// <summary>
      /// is not implemented yet.
      /// </summary>
      /// <param name="aIndex"></param>
      /// <param name="collection"></param>
      public new void InsertRange(int aIndex, IEnumerable<TagElement> collection)
      {
         // These range and index operations are hidden with throwing versions, because they would
         // bypass the reference counting.
         throw new InvalidOperationException("Not implemented..");
      }
      /// <summary>
      /// is not implemented yet.
      /// </summary>
      /// <param name="collection"></param>
      public new void AddRange(IEnumerable<TagElement> collection)
      {
         throw new InvalidOperationException("Not implemented..");
      }
      /// <summary>
      /// Decrements the <see cref="TagElement.ReferenceCount"/> counter and removes the tag
      /// from this list when the counter has reached 0.
      /// </summary>
      /// <param name="aElement">The tag element which should be removed.</param>
      /// <returns>true if the <see cref="TagElement"/> was removed, otherwise false.</returns>
      public new bool Remove(TagElement aElement)
      {
         bool ret = false;
         if (base.Count > 0)
         {
            // The count is lowered only when this list holds the tag. The entry is removed only
            // when the last reference is released; for example, after two Adds, the first Remove
            // returns false and the second returns true.
            if (this.TFindTagElement(aElement.Tag) != null && --aElement.ReferenceCount == 0)
            {
               ret = base.Remove(aElement);
            }
         }
         return ret;
      }
      /// <summary>
      /// is not implemented yet.
      /// </summary>
      /// <param name="index"></param>
      public new void RemoveAt(int index)
      {
         throw new InvalidOperationException("Not implemented..");
      }
      /// <summary>
      /// is not implemented yet.
      /// </summary>
      /// <returns></returns>
      public new int RemoveAll()
      {
         throw new InvalidOperationException("Not implemented..");
      }
      /// <summary>
      /// is not implemented yet.
      /// </summary>
      /// <param name="index"></param>
      /// <param name="count"></param>
      public new void RemoveRange(int index, int count)
      {
         throw new InvalidOperationException("Not implemented..");
      }
   }
}
