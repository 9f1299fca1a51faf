using System;

namespace LandaDex
{
    public static class MathHelper
    {
        /// <summary>
        /// Calculate the value in % 
        /// </summary>
        /// <param name="aMin">Rangemin</param>
        /// <param name="aMax">RangeMax</param>
        /// <param name="aValue">Value</param>
        /// <returns>Percentage</returns>
        public static double CalcPercent(double aMin, double aMax, double aValue)
        {
            double dPercent;

            //Calculate %
            dPercent =100.0 / (aMax - aMin) * (aValue - aMin);
            return dPercent;
        }

        /// <summary>
        /// Calculate the value in % 
        /// </summary>
        /// <param name="aMin">Rangemin</param>
        /// <param name="aMax">RangeMax</param>
        /// <param name="aValue">Value</param>
        /// <returns>Percentage</returns>
        public static float CalcPercent(float aMin, float aMax, float aValue)
        {
            double dPercent;
            float fPercent;

            //Calculate %
            dPercent = CalcPercent((double)aMin, (double)aMax, (double)aValue);
            fPercent = Convert.ToSingle(dPercent);
            return fPercent;
        }

        /// <summary>
        /// Calculate the value in % 
        /// </summary>
        /// <param name="aMin">Rangemin</param>
        /// <param name="aMax">RangeMax</param>
        /// <param name="aValue">Value</param>
        /// <returns>Percentage</returns>
        public static int CalcPercent(int aMin, int aMax, int aValue)
        {
            double dPercent;
            int iPercent;

            //Calculate %
            dPercent = CalcPercent((double)aMin, (double)aMax, (double)aValue);
            // Convert.ToInt32 rounds to even, so 2.5 becomes 2; an infinite or NaN result throws
            // OverflowException.
            iPercent = Convert.ToInt32(dPercent);
            return iPercent;
        }
    }
}
