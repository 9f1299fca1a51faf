using System.Drawing;
using System.Xml.Serialization;
using LandaDex.Datalog;

namespace Symerix.WinControls.Graph
{
	/// <summary>
	/// One curve of the <see cref="Plotter"/>: its logged values, Y range, names and colour.
	/// Saved and loaded by Plotter as XML.
	/// </summary>
	public class Channel
	{
		double m_MinimumValue;
		double m_MaximumValue = 100;
		string m_XAxisName = string.Empty;
		string m_YAxisName = string.Empty;
		string m_ValueFormat = string.Empty;
		bool m_Visible = true;
		Color m_ChannelColor = Color.Blue;
		double m_CursorOffset;
		DataLogManager m_YAxisValues = new DataLogManager();
		Cursor m_ChannelCursor;

		public Channel()
		{
			m_ChannelCursor = new Cursor(this);
		}

		public Channel(double aMinimumValue, double aMaximumValue, string aYAxisName, bool aVisible, Color aChannelColor) : this()
		{
			m_MinimumValue = aMinimumValue;
			m_MaximumValue = aMaximumValue;
			m_YAxisName = aYAxisName;
			m_Visible = aVisible;
			m_ChannelColor = aChannelColor;
		}

		public double MinimumValue { get { return m_MinimumValue; } set { m_MinimumValue = value; } }
		public double MaximumValue { get { return m_MaximumValue; } set { m_MaximumValue = value; } }
		public string XAxisName { get { return m_XAxisName; } set { m_XAxisName = value; } }
		public string YAxisName { get { return m_YAxisName; } set { m_YAxisName = value; } }
		/// <summary>Format string for the Y values, e.g. "{0:0.0}"; empty gives "{0:F}".</summary>
		public string ValueFormat { get { return m_ValueFormat; } set { m_ValueFormat = value; } }
		public bool Visible { get { return m_Visible; } set { m_Visible = value; } }
		/// <summary>Cursor line position in Y units from the middle of the graph.</summary>
		public double CursorOffset { get { return m_CursorOffset; } set { m_CursorOffset = value; } }
		/// <summary>The logged values; the plotter draws the first value of each line.</summary>
		public DataLogManager YAxisValues { get { return m_YAxisValues; } set { m_YAxisValues = value; } }

		[XmlIgnore]
		public Color ChannelColor { get { return m_ChannelColor; } set { m_ChannelColor = value; } }

		/// <summary>ChannelColor as ARGB for the XML file (Color itself is not serialized).</summary>
		[XmlElement("ChannelColor")]
		public int ChannelColorArgb { get { return m_ChannelColor.ToArgb(); } set { m_ChannelColor = Color.FromArgb(value); } }

		internal Cursor ChannelCursor { get { return m_ChannelCursor; } }
	}
}
