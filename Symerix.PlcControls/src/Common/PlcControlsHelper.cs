using System;
using System.Windows.Forms;
using Symerix.Tagdatabase;
using LandaDex;

namespace Symerix.PlcControls.Common
{
    public  class PlcControlsHelper
    {


        public PlcControlsHelper()
        {
        }

        /// <summary>
        /// Polls the given state of the mask flag
        /// Checks if the flag of the mask aFlag is true or false. If the value is an integer
        /// the function checks if the aFlag-Bit is set or not
        /// </summary>
        /// <param name="aFlag">Check only the flag with this bit number</param>
        /// <param name="aElement">represents any PLC value</param>
        public static bool GetFlagState(int aFlag, TagElement aElement)
        {
            uint state;

            // Signed and unsigned types of one width share a case and are read through the
            // unsigned property. aFlag is therefore a bit position within that width.
            switch (aElement.ValueType)
            {
                case TypeCode.SByte:
                case TypeCode.Byte:
                    {
                        state = aElement.PlcValueByte;
                    }
                    break;
                case TypeCode.Int16:
                case TypeCode.UInt16:
                    {
                        state = aElement.PlcValueUInt16;
                    }
                    break;
                case TypeCode.Int32:
                case TypeCode.UInt32:
                    {
                        state = aElement.PlcValueUInt32;
                    }
                    break;

                // Any other type, including Boolean, floating point and 64-bit values, returns the
                // boolean value and ignores aFlag.
                default:
                    {
                        return aElement.PlcValueBool;
                    }
            }

            return PlcValueHelper.GetFlagState(aFlag, state);
        }


    }
}
