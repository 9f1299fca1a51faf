using System;

namespace Symerix.PlcControls.Common
{
   /// <summary>
   /// Control attribute to decorate all Plc Controls. <see cref="P:ControlType"/> specifies the control type of the decorated class.
   /// </summary>
   [AttributeUsage(AttributeTargets.Class, Inherited = false, AllowMultiple = true)]
   public sealed class PlcControlAttribute : Attribute
   {
      /// <summary>
      /// PlcControl Control Type.
      /// </summary>
      public enum ControlTypesEnum
      {
         /// <summary>
         /// No Control Type.
         /// </summary>
         None,
         /// <summary>
         /// Control Type is a boolean type control.
         /// </summary>
         BoolControlType,
         /// <summary>
         /// Control Type is a value type control.
         /// </summary>
         ValueControlType,
         WritableControl,
         Analog,
         UserPlc_Control,
         ValueControl,
         UserPlc_Display,
      }
      /// <summary>
      /// AllowMultiple is set, so one class can carry several of these attributes, each with its
      /// own control type.
      /// </summary>
      private ControlTypesEnum m_ControlType;
      private bool m_IsPlcControl;
      /// <summary>
      /// Gets a new PlcControlAttribute.
      /// </summary>
      /// <param name="aIsEnabled">Attribute is enabled (true) or disabled (false)</param>
      /// <param name="aType">Sets the <see cref="P:ControlType"></see> for the parent type.</param>
      public PlcControlAttribute(bool aIsEnabled, ControlTypesEnum aType)
      {
         // A disabled attribute still records its control type; only IsPlcControl tells whether it
         // applies.
         m_IsPlcControl = aIsEnabled;
         m_ControlType = aType;
      }
      /// <summary>
      /// Specifies if the parent type is a Plc control.
      /// </summary>
      public bool IsPlcControl
      {
         get
         {
            return m_IsPlcControl;
         }
         set
         {
            m_IsPlcControl = value;
         }
      }
      /// <summary>
      /// Specifies the <see cref="T:Symerix.PlcControls.Common.PlcControlAttribute.ControlTypesEnum"/> for the parent type.
      /// </summary>
      public ControlTypesEnum ControlType
      {
         get
         {
            return m_ControlType;
         }
         set
         {
            m_ControlType = value;
         }
      }
   }
}
