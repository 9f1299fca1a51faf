using System.ComponentModel;
using System.Collections;

namespace Symerix.Tagdatabase
{
    /// <summary>
    /// Base for a class that allows editing all writable properties at 
    /// once by implementing IEditableObject. Create a class that 
    /// derives from EditableObject and fill it out:
    /// <class MyClass.cs>
    /// public class MyClass : EditableObject
    /// {      
    ///     public MyClass() : base() {}            
    ///     public string Company
    ///     {
    ///         get { return company; }
    ///         set { company = value; }
    ///     }
    /// }    
    /// </class>
    /// 
    /// Then, you can use it like this::  
    /// 
    /// MyClass mc = new MyClass();
    /// mc.BeginEdit();
    /// 
    /// ...snip...
    ///
    /// if( true == dirty ) 
    ///    mc.EndEdit();
    /// else 
    ///    mc.CancelEdit();
    ///</summary>
    public abstract class EditableObject : IEditableObject
    {
        /// <summary>
        /// Snapshot of the writable public property values, keyed by property name. Null means no
        /// edit is in progress.
        /// </summary>
        private Hashtable props;
        /// <summary>
        /// Input the current state of an instance of an object that 
        /// derives from this class. This state will be restored with 
        /// CancelEdit
        /// </summary>
        public void BeginEdit()
        {
            // Save off the current object property values
            // In case EndEdit, we can keep them
            // In case CancelEdit, we can restore them
            if (props != null)
                return;
            System.Reflection.PropertyInfo[] properties = GetType().GetProperties(
                System.Reflection.BindingFlags.Public |
                System.Reflection.BindingFlags.Instance);

            // The capacity is only an initial size hint; the table grows as entries are added.
            props = new Hashtable(properties.Length);
            // A property whose getter throws is left out of the snapshot, and the loop goes on
            // with the next one.
            for (int lupe = 0; lupe < properties.Length; lupe++)
            {
                // Only properties with a public setter are recorded, because only those can be
                // written back on CancelEdit.
                if (properties[lupe].GetSetMethod() != null)
                {
                    try
                    {
                        object val = properties[lupe].GetValue(this, null);
                        props.Add(properties[lupe].Name, val);
                    }
                    catch (System.Reflection.TargetInvocationException)
                    {
                    }
                }
            }
        }
        /// <summary>
        /// Restore the state of an object that derives from this 
        /// class to the state of the last time you called BeginEdit
        /// </summary>
        /// 
        public void CancelEdit()
        {
            // Without a prior BeginEdit there is nothing to restore, so the call does nothing.
            if (props == null)
                return;
            System.Reflection.PropertyInfo[] properties = GetType().GetProperties(
                 System.Reflection.BindingFlags.Public |
                 System.Reflection.BindingFlags.Instance);
            for (int lupe = 0; lupe < properties.Length; lupe++)
            {
                // A property that is missing from the snapshot is left as it is.
                if (properties[lupe].GetSetMethod() != null && props.ContainsKey(properties[lupe].Name))
                {
                    // Only a changed value is written back, because several properties may show
                    // one stored value and a lossy one would overwrite it (a TagElement's PlcValue*).
                    object val = props[properties[lupe].Name];
                    if (!object.Equals(properties[lupe].GetValue(this, null), val))
                        properties[lupe].SetValue(this, val,null);
                }
            }
            // Dropping the snapshot ends the edit, so the next BeginEdit takes a fresh one.
            props = null;
        }
        /// <summary>
        /// Forget what the stat of thie object was. Closes the memory
        /// of the objects properties. Used to prevenet rollback.
        /// </summary>
        /// 
        public void EndEdit()
        {
            // Current values stay as they are, and a later CancelEdit has nothing to roll back to.
            props = null;
        }
    }
}
