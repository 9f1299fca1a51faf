using System;
using System.Globalization;

namespace LandaDex
{
    /// <summary>
    /// Format provider the PLC controls hand to string.Format, so a control's text can be a format
    /// string such as "{0:0.0} bar" or "{0:X4}h" for the tag value, which is always a double.
    /// </summary>
    public class PlcNumberFormat : IFormatProvider, ICustomFormatter
    {
        public object GetFormat(Type aFormatType)
        {
            if (aFormatType == typeof(ICustomFormatter))
                return this;
            return null;
        }

        /// <summary>
        /// The integer formats (D, X) take the value rounded to a whole number, e.g. 254.6 with
        /// "X4" gives "00FF"; every other format is the number's own, in the current culture.
        /// </summary>
        public string Format(string aFormat, object aArg, IFormatProvider aFormatProvider)
        {
            if (aArg is double && !string.IsNullOrEmpty(aFormat) && "DdXx".IndexOf(aFormat[0]) >= 0)
                return Convert.ToInt64(Math.Round((double)aArg)).ToString(aFormat, CultureInfo.CurrentCulture);
            IFormattable lFormattable = aArg as IFormattable;
            if (lFormattable != null)
                return lFormattable.ToString(aFormat, CultureInfo.CurrentCulture);
            return aArg == null ? string.Empty : aArg.ToString();
        }
    }
}
