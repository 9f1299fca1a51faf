using System;

namespace LandaDex.EventHelper
{
    /// <summary>
    /// Event data carrying the completed percentage of an operation.
    /// </summary>
    public class ProgressPercentEventArgs : EventArgs
    {
        /// <summary>
        /// Passed on as given; the range is not checked.
        /// </summary>
        public readonly float PercentCompleted;

        public ProgressPercentEventArgs(float aPercentCompleted)
        {
            PercentCompleted = aPercentCompleted;
        }
    }

    /// <summary>
    /// Event data carrying a progress information text.
    /// </summary>
    public class ProgressStringEventArgs : EventArgs
    {
        public readonly string InfoString;

        public ProgressStringEventArgs(string aInfoString)
        {
            InfoString = aInfoString;
        }
    }

    /// <summary>
    /// Event data carrying a progress text with current and maximum value.
    /// </summary>
    public class ProgressBarInfoEventArgs : EventArgs
    {
        public readonly string InfoString;
        public readonly int MaxValue;
        public readonly int Value;

        /// <summary>
        /// Note the argument order: value comes before the maximum.
        /// </summary>
        public ProgressBarInfoEventArgs(string aInfoString, int aValue, int aMaxValue)
        {
            InfoString = aInfoString;
            MaxValue = aMaxValue;
            Value = aValue;
        }
    }
}
