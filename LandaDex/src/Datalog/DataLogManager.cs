using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;

namespace LandaDex.Datalog
{
    /// This class provides functionality to store data in a List.
    /// This data can then be stored or read from a file. 
    /// This is typically used with the data Logger component to record
    /// some values in memory, store them in a file and read them back again.
	[System.Serializable()]
    [System.ComponentModel.DesignTimeVisible(false)]
	public class DataLogManager
	{
		#region LogItem 

		[DesignTimeVisible( false)]
		public class LogItem
        {
			private double m_LogValue;

            public double LogValue
            {
                get { return m_LogValue; }
                set { m_LogValue = value;}
            }

			public LogItem()
            {
				m_LogValue = 0;
			}

			public LogItem(double aValue)
            {
				m_LogValue = aValue;
			}
		}
		#endregion

		#region DatalogLine

		/// <summary>
		/// DatalogLine holds a bunch of readings at one specific time.
		/// Every timestamp has its own LogDate value.
		/// </summary>
		[DesignTimeVisible( false)]
		public class DatalogLine
		{
			private List<LogItem> m_Values;
			private DateTime m_LogDate;

			public List<LogItem> Values
			{
				get { return m_Values; }
				set { m_Values = value; }
			}

			public DateTime LogDate
			{
				get { return m_LogDate; }
				set { m_LogDate = value; }
			}

			public DatalogLine()
			{
				m_Values = new List<LogItem>(1);
				LogDate = DateTime.MinValue;
			}

			public DatalogLine(int aNumOfValues)
			{
				m_Values = new List<LogItem>(aNumOfValues);
				LogDate = DateTime.MinValue;
			}

			public void Add(double aValue)
			{
				m_Values.Add(new LogItem(aValue));
				// Each Add moves the line timestamp to now, so the line ends up stamped with the
				// time of its last value.
				LogDate = DateTime.Now;
			}

			public void Add(double aValue, DateTime aDate)
			{
				m_Values.Add(new LogItem(aValue));
				LogDate = aDate;
			}	
		
			public void AddRange(List<LogItem> aValues)
			{
				AddRange(aValues, DateTime.Now);
			}

            public void AddRange(List<LogItem> aValues, DateTime aDate)
            {
                // A line can never hold more items than the capacity given at construction; the
                // surplus of aValues is dropped, e.g. capacity 3 and 5 values keeps the first 3.
                if (aValues.Count > m_Values.Capacity)
                {
                    for (int i = 0; i < m_Values.Capacity; i++)
                        m_Values.Add(aValues[i]);
                }
                else
                    m_Values.AddRange(aValues);
                // The timestamp of the line is that of the last add, so every value in it shares
                // one time.
                LogDate = aDate; 
            }
        }
		#endregion

		#region Datalog

		/// <summary>
		/// Datalog is a List of DatalogLine objects synchronized by a timestamp.
		/// LogDate in the DatalogLine class is the point of time for all
		/// Logitem values in this line.
		/// </summary>
		[System.Serializable()]
		[DesignTimeVisible( false)]
		public class Datalog : List<DatalogLine>        // Serializable needs it as class (no longer a generic class)
		{		
			#region COnstructor
			/// <summary>
			/// The parameterless constructor is kept for XmlSerializer, which needs one to rebuild
			/// the list on load.
			/// </summary>
			private Datalog()
			{
			}
			public Datalog(IEnumerable<DatalogLine> collection):base(collection)
            {
            }

			public Datalog(int capacity) :base(capacity)
			{
			}

            #endregion
        }
		#endregion

		#region LogValueDescription
		/// <summary>
		/// Descriptive for one log line:
		/// <remarks>
		/// What value is placed on what index 
		/// in the Logitem class list?
		/// </remarks>
		/// </summary>
		[System.Serializable()]
		[DesignTimeVisible( true)]
		public class LogValueDescription
		{
			private string m_TagName = string.Empty;
			private string m_Comment = string.Empty;

			public LogValueDescription()
			{}

			public LogValueDescription( string aName )
			{
				m_TagName = aName;
			}

			public LogValueDescription( string aName, string aComment )
			{
				m_TagName = aName;
				m_Comment = aComment;
			}

			[XmlElement("TagNameID")]
			public string TagName
			{
				get { return m_TagName; }
				set { m_TagName = value; }
			}

			public string Comment
			{
				get { return m_Comment; }
				set { m_Comment = value; }
			}
		}

		#endregion

		#region Class private variables
		private Datalog m_LogValues;
		private List<LogValueDescription> m_ValueNames;
		#endregion

		#region properties to serialize
		public List<LogValueDescription> ValueNames
		{
			get{ return m_ValueNames; }
			set{ m_ValueNames = value; }
		}

		public Datalog LogValues
		{
			get{ return m_LogValues; }
			set{ m_LogValues = value; }
		}
        #endregion

        #region read only properties
        /// <summary>
        /// Returns 0 after Clear or before the first logged line, when the list is null.
        /// </summary>
        public int Count
        {
            get
            {
                if (m_LogValues != null)
                {
                    return m_LogValues.Count;
                }
                else
                    return 0;
            }
        }
        #endregion

		public DataLogManager()
		{
		}

        /// <summary>
        /// Clear all data and all column names.
        /// </summary>
        public void Clear()
        {
            // Nulling both lists makes the next LogData take its column names from that call's
            // keys.
            m_LogValues = null;
            m_ValueNames = null; 
        }

		/// <summary>
		/// A optional descriptive comment for a Tag may be added with this method
		/// </summary>
		public void RegisterComment(string aTag, string aComment)
		{
			if( m_ValueNames != null)
			{
				for(int j = 0; j < m_ValueNames.Count; j++)
				{
					// All descriptions with a matching tag get the comment, not just the first;
					// unknown tags are ignored.
					if(aTag.CompareTo( m_ValueNames[j].TagName) == 0 )
					{
						m_ValueNames[j].Comment = aComment;
					}
				}
			}
		}

		/// <summary>
		/// the column lables may be preset. Otherwise they will be
		/// first time written value
		/// </summary>
		public void RegisterIdentifiers(Dictionary<string,double> aDict)
		{
            // Registering names discards any data already logged, because the column layout
            // changes with it.
            m_LogValues = new Datalog(1000);
            m_ValueNames = new List<LogValueDescription>(aDict.Keys.Count);
            LogValueDescription name;
           
			// Column order follows the enumeration order of the dictionary, and LogData fills
			// values in this same order.
			foreach (KeyValuePair<string, double> keyValue in aDict)
            {
                name = new LogValueDescription(keyValue.Key);
                m_ValueNames.Add(name);
            }  
		}

		/// <summary>
		/// store the data.
		/// With this the maximum vector (row) length will be identified.
		/// Name vectors will also be updated in order to ensure a matching 
		/// cell to name match is valid.
		/// </summary>
		public void LogData(Dictionary<string,double> aDict)
		{
            // Allow calling this with an empty dictionary, but do nothing..
            if (aDict.Keys.Count == 0)
                return;
            
			// The first non-empty dictionary fixes the columns for the whole log, and later keys
			// not among them are ignored.
			if(m_ValueNames == null)
            { 
				// Examine the first value added (fixed number of pairs)
				RegisterIdentifiers(aDict);
			}
            // assert m_ValueNames not empty!

            DatalogLine thisLine = new DatalogLine(m_ValueNames.Count);
			// Make sure you store the value pairs in the right sequence (column)

			for(int j = 0; j < m_ValueNames.Count; j ++)
			{
                double value;
				// Values are placed by the registered name order, not the order of aDict, so each
				// column keeps its tag.
				if(aDict.TryGetValue(m_ValueNames[j].TagName, out value))
                {
					// Columns skipped before this one get zeroes, so the value lands in its own column.
					for (int k = thisLine.Values.Count; k < j; k++)
						thisLine.Add(0);
					thisLine.Add(value);
				}
			}
            // if the line is full (up to the last column), log this line
			if (thisLine.Values.Count == m_ValueNames.Count)
			{
				m_LogValues.Add(thisLine);
			}
			else
            {
                // A partial match keeps each value found in its own column, with zeros for the
                // missing ones. E.g. columns A,B,C with only A given stores A,0,0.
                if (thisLine.Values.Count > 0)
                {
                    // Fill the missing values with zeroes ...
                    for (int j = thisLine.Values.Count; j < m_ValueNames.Count; j++)
                        thisLine.Add(0);
                    m_LogValues.Add(thisLine);
                }
                else
                    throw new ArgumentOutOfRangeException("aDict", "No names match the defined identifiers!");
            }
		}

        /// <summary>
        /// Logs a single tag; with more columns registered, the remaining ones are zero-filled as
        /// above.
        /// </summary>
        public void LogData(string aTag, double aValue)
        {
            Dictionary<string,double> newDict = new Dictionary<string,double>();

		    newDict.Add(aTag, aValue);

            LogData(newDict);
        }
    }
}
