/*
 * Measures elapsed time with the performance counter, using the Win32 or the CE import depending
 * on Win32Kernel.FullFramework(). Each Start/Stop pair turns the tick difference into milliseconds
 * or microseconds and updates the fastest time, the slowest time and a cycle counter. The string
 * getters pass values through FormatV, which cuts off extra decimals and can append a unit label.
 * EnumFieldsCF lists an enum's values through reflection. TimerArray keeps named HiResTimer
 * instances in a dictionary, each built with the array's settings at the moment it is added.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace LandaDex
{
    /// <summary>
    /// Contains two variants of performance counter implementations.
    /// Provides functionality to read time elsapse with a resolution of
    /// microsecond precision (sought... because it depends on the actual
    /// implementation of the low level counter driver/hardware).
    /// </summary>
    /// <seealso cref='TimerArray'/>
    public class HiResTimer
    {
        /// <summary>
        /// The chosen unit is stored only as Divisor, through the MeasuringUnits setter.
        /// </summary>
        public enum Units : int
        {
            MilliSeconds = 0,
            MicroSeconds = 1,
        }

        #region Members and Form support

        /// <summary>
        /// Duration first scales ticks to nanoseconds and then divides by one of these. Example:
        /// frequency 10,000,000 and 25,000 elapsed ticks give 25,000 * 1e9 / 1e7 = 2,500,000 ns,
        /// which is 2.5 ms here or 2500 µs with the microsecond divisor.
        /// </summary>
        private const double MillisecDivisor = 1000000;
        private const double MicrosecDivisor = 1000;

        /// <summary>
        /// Converted to double inside Duration before use.
        /// </summary>
        private decimal multiplier = 1000000000;    // use nanosec for higher resolution
        private long start;
        private long stop;
        private long frequency;

        /// <summary>
        /// Guards Start and Stop so that each measurement is one pair. A second Start while running
        /// keeps the first start reading.
        /// </summary>
        private bool m_IsRunning;
        private uint m_Counter;

        /// <summary>
        /// tfast starts at 99999.9 and tslow at 0, so the first Stop with a shorter duration sets
        /// both.
        /// </summary>
        private double tfast;
        private double tslow;
        public double Fastest 
        { 
            get { return tfast; } 
        }
        public double Slowest 
        { 
            get { return tslow; } 
        }
        /// <summary>
        /// Before any Stop, this gives 0 - 99999.9 = -99999.9.
        /// </summary>
        public double Difference 
        { 
            get { return (tslow - tfast); } 
        }

        private double Divisor;
        private int m_Decimals;
        private bool m_AppendUnits;
        #endregion Members and Form support

        #region Constructor

        public HiResTimer()
        {
            InitData(Units.MilliSeconds, 1, false);
        }

        public HiResTimer(int aDecimals)
        {
            InitData(Units.MilliSeconds, aDecimals, false);
        }

        public HiResTimer(Units aUnits, int aDecimals, bool aAppendUnits)
        {
            InitData(aUnits, aDecimals, aAppendUnits);
        }
        #endregion Constructor

        #region Initialization

        private void InitData(Units aUnits, int aDecimals, bool aAppendUnits)
        {
            this.MeasuringUnits = aUnits;
            this.Decimals = aDecimals;
            this.AppendUnits = aAppendUnits;
            
            // Every Duration call divides by frequency, so construction throws if it cannot be
            // read.
            if (!QueryPerformanceFrequency(out frequency))
            {
                 throw new InvalidOperationException("QueryPerformanceFrequency");
            }
            ClearHistory();
            m_IsRunning = false;
            start = 0;
            stop = 0;
        }
        #endregion
        #region properties
        public bool AppendUnits
        {
            get{ return m_AppendUnits; }
            set { m_AppendUnits = value;}
        }

        public Units MeasuringUnits
        {
            get
            {
                // Reads the unit back from Divisor, and any other Divisor value reports
                // milliseconds.
                if (Divisor == MillisecDivisor)
                    return Units.MilliSeconds;
                
                if (Divisor == MicrosecDivisor)
                    return Units.MicroSeconds;

                return Units.MilliSeconds;
            }

            set
            {
                // An undefined enum value falls back to the millisecond divisor.
                if (value == Units.MilliSeconds)
                    Divisor = MillisecDivisor;
                else
                {
                    if (value == Units.MicroSeconds)
                        Divisor = MicrosecDivisor;
                    else
                        Divisor = MillisecDivisor;
                }
            }
        }

        /// <summary>
        /// Number of digits FormatV keeps after the decimal separator. It truncates rather than
        /// rounds, and zero or a negative value drops the separator and all fraction digits.
        /// </summary>
        public int Decimals
        {
            get { return m_Decimals; }
            set 
            { 
                m_Decimals = value; 
            }
        }

        /// <summary>
        /// Set when start was issued (stop has to be called)
        /// </summary>
        public bool IsRunning
        {
            get
            {
                return m_IsRunning;
            }
        }
        /// <summary>
        /// Proper counter wrap arround. Max value is uint,16
        /// </summary>
        public uint Counter
        {
            get
            {
                return m_Counter;
            }
        }
        #endregion

        private bool QueryPerformanceFrequency(out long lpFrequency)
        {
            if (Win32Kernel.FullFramework())
                return WinAPI.Win32.QueryPerformanceFrequency(out lpFrequency);
            else
                return WinAPI.CE.QueryPerformanceFrequency(out lpFrequency);
        }

        private bool QueryPerformanceCounter(out long lpPerformanceCount)
        {
            if (Win32Kernel.FullFramework())
                return WinAPI.Win32.QueryPerformanceCounter(out lpPerformanceCount);
            else
                return WinAPI.CE.QueryPerformanceCounter(out lpPerformanceCount);
        }

        /// <summary>
        /// Resets only the statistics and counter. start, stop and the running flag are left as
        /// they are.
        /// </summary>
        public void ClearHistory()
        {
            tfast = 99999.9;
            tslow = 0.0;
            m_Counter = 0;
        }

        /// <summary>
        /// Start: one start/stop cycle may occur
        /// </summary>
        public void Start()
        {
            // Start is ignored while a measurement is running.
            if (!m_IsRunning)
            {
                m_IsRunning = true;
                QueryPerformanceCounter(out start);
            }
        }

        /// <summary>
        /// Stop: measure again and provide statistics.
        /// </summary>
        public void Stop()
        {
            if (m_IsRunning)
            {
                QueryPerformanceCounter(out stop);
                // Each completed pair feeds the fastest/slowest statistics below.
                double duration = Duration(1, stop - start);

                if (duration > tslow) 
                    tslow = duration; 
                if (duration < tfast) 
                    tfast = duration;

                m_IsRunning = false;

                // (uint)Int32.MaxValue * 2 is 4,294,967,294. The counter climbs to that value, and
                // the next Stop sets it back to 0.
                if (m_Counter < (uint)Int32.MaxValue*2) // use full 32 bit range
                {
                    m_Counter++;
                }
                else
                {
                    // reset
                    m_Counter = 0;        
                }
            }
        }

        /// <summary>
        /// iterations divides the result for an average over several runs. Every caller here passes
        /// 1.
        /// </summary>
        private double Duration(int iterations, double aElapsed)
        {
            return (aElapsed * (double)multiplier) / frequency / iterations / Divisor;
        }

        /// <summary>
        /// Dissect a string of ms and add time units as the application suggests.
        /// Try to provide readable (ms) and consise info. decimals = number of DECIMALS.
        /// </summary>
        private string FormatV(double v, int aDecimals)
        {
            // One is added to include the separator itself in the kept length. Example: "2.5678"
            // with 2 decimals keeps 3 characters from the separator at index 1, so characters from
            // index 4 are removed, giving "2.56".
            if (aDecimals > 0) 
                aDecimals++; 
            else 
                aDecimals = 0;

            // ToString uses the current culture, which matches the NumberDecimalSeparator looked
            // up next. A string without a separator (found = -1) is returned uncut.
            string help = v.ToString();
            // Find the decimal sign 
            int found = help.IndexOf(System.Globalization.NumberFormatInfo.CurrentInfo.NumberDecimalSeparator, 0, help.Length);
            // Copy/move the string 
            if (found < help.Length && found > 0 && help.Length - (found+aDecimals) > 0)
                help = help.Remove(found+aDecimals, help.Length-(found+aDecimals));
            // Attach the units string
            if (AppendUnits)
            {
                string units;
                // The label follows the current MeasuringUnits, so it changes if the unit is
                // switched after measuring.
                switch (MeasuringUnits)
                {
                    case Units.MilliSeconds: units = "ms"; break;
                    case Units.MicroSeconds: units = "uS"; break;
                    default: units = "ms"; break;
                }
                help = string.Format("{0} {1}", help, units);
            }
            return help;
        }

        #region Returned Values

        public string DurationStr()    
        {
            // Computed again from the stored start and stop, so changing MeasuringUnits after Stop
            // changes the result.
            double duration = Duration(1, stop - start);
            return FormatV(duration, this.Decimals);
        }

        public double Duration()
        {
            return Duration(1, stop - start);
        }

        public string GetFastestStr()  
        { 
            return FormatV(tfast, this.Decimals);
        }

        public string GetSlowestStr()  
        { 
            return FormatV(tslow, this.Decimals); 
        }

        public string GetDifferenceStr()
        {
            double v = tslow - tfast;
            return FormatV(v, this.Decimals);
        }

        /// <summary>
        /// The local stop hides the field, so reading the running time leaves the stored stop, the
        /// statistics and the running flag untouched.
        /// </summary>
        public string GetElapsedTime()
        {
            long stop;
            QueryPerformanceCounter(out stop);
            double duration = Duration(1, stop - start);
            return FormatV(duration, this.Decimals);
        }
        #endregion Returned Values
    }

    /// <summary>
    /// Generic support to transform enumeration fields into an array
    /// </summary>
    public class EnumFieldsCF
    {
        public static Enum[] EnumToArray(Enum enumeration)
        {
            // The public static fields of an enum type are its named members. GetValue ignores the
            // instance argument for static fields.
            var type = enumeration.GetType();

            var fieldInfoArray = type.GetFields(System.Reflection.BindingFlags.Public |
                                                System.Reflection.BindingFlags.Static);
            var enumArray = new Enum[fieldInfoArray.Length];

            for (int i = 0; i < fieldInfoArray.Length; ++i)
            {
                enumArray[i] = (Enum)fieldInfoArray[i].GetValue(enumeration);
            }

            return enumArray;
        }
    }

    /// <summary>
    /// Multiple timers accessed by array indices
    /// </summary>
    /// <see cref='HiResTimer'/>
    public class TimerArray
    {
        /// <summary>
        /// The integer indexer walks this dictionary's enumeration order to map a position to a
        /// timer.
        /// </summary>
        public Dictionary<string, HiResTimer> TimerList = new Dictionary<string, HiResTimer>(5);

        #region Members with read/write properties

        private int m_Decimals;
        private bool m_AppendUnits;
        private HiResTimer.Units m_Units;

        #endregion

        #region Constructors and Initialization

        public TimerArray()
        {
            InitData(HiResTimer.Units.MilliSeconds, 1, false);
        }

        public TimerArray(int aDecimals)
        {
            InitData(HiResTimer.Units.MilliSeconds, aDecimals, false);
        }

        public TimerArray(HiResTimer.Units aUnits, int aDecimals, bool aAppendUnits)
        {
            InitData(aUnits, aDecimals, aAppendUnits);
        }

        /// <summary>
        /// These settings are copied into each timer as Add creates it. Changing them later affects
        /// only timers added afterwards.
        /// </summary>
        private void InitData(HiResTimer.Units aUnits, int aDecimals, bool aAppendUnits)
        {
            this.Decimals = aDecimals;
            this.AppendUnits = aAppendUnits;
            this.Units = aUnits;
        }
        #endregion

        #region Read only Properties

        /// <summary>
        /// Provide access by index. May fail...
        /// </summary>
        public HiResTimer this[int aIndex]
        {
            get
            {
                // Linear walk through the dictionary. An index at or beyond Count returns null
                // instead of throwing.
                int count = 0;
                foreach (KeyValuePair<string, HiResTimer> keyValue in TimerList)
                {
                    if (count == aIndex)
                        return keyValue.Value;
                    count++;
                }
                return null;
            }
        }

        /// <summary>
        /// Provide direct index access (This may fail)
        /// </summary>
        public HiResTimer this[string aKey]
        {
            get 
            {
                // An unknown key throws KeyNotFoundException from the dictionary.
                return TimerList[aKey];
            }
        }
        #endregion

        #region Properties
        public bool AppendUnits
        {
            get { return m_AppendUnits; }
            set { m_AppendUnits = value; }
        }

        public HiResTimer.Units Units
        {
            get { return m_Units; }
            set { m_Units = value; }
        }

        public int Decimals
        {
            get { return m_Decimals; }
            set { m_Decimals = value; }
        }
        #endregion

        public int Count { get { return TimerList.Count; } }

        /// <summary>
        /// Keys are "0" to "n-1". Dictionary.Add throws on a duplicate key, so calling Add(2) twice
        /// fails on "0".
        /// </summary>
        public void Add(int aNumberOfTimers)
        {
            for (int i = 0; i < aNumberOfTimers; i++)
            { 
                HiResTimer ht = new HiResTimer(this.Units, this.Decimals, this.AppendUnits);
                string key = i.ToString();
                TimerList.Add(key, ht);
            }
        }

        /// <summary>
        /// A repeated name, whether inside the array or already in the list, throws from
        /// Dictionary.Add.
        /// </summary>
        public void Add(string[] aNames)
        {
            for (int i = 0; i < aNames.Length; i++)
            {
                HiResTimer ht = new HiResTimer(this.Units, this.Decimals, this.AppendUnits);
                TimerList.Add(aNames[i], ht);
            }
        }

        public void Add(string aTimerName)
        {
            HiResTimer ht = new HiResTimer(this.Units, this.Decimals, this.AppendUnits);
            TimerList.Add(aTimerName, ht);
        }

        /// <summary>
        /// Get the elapsed time in string format
        /// </summary>
        public string DurationStr(int aIndex)
        {
            // A running timer is stopped first, so the string shows a completed cycle and the
            // fastest/slowest statistics include it.
            if (this[aIndex].IsRunning)
                this[aIndex].Stop();

            return this[aIndex].DurationStr();
        }

        /// <summary>
        /// Same as the index overload, but the lookup by name throws for an unknown name instead of
        /// returning null.
        /// </summary>
        public string DurationStr(string aName)
        {
            if (TimerList[aName].IsRunning)
                TimerList[aName].Stop();

            return TimerList[aName].DurationStr();
        }
    }
}
