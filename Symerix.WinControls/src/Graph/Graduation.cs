using System;
using System.Drawing;

namespace Symerix.WinControls.Graph
{
	///<summary>Types of <see cref="Graphs.Bar"/> graduations.</summary>
	public enum Graduation {
		///<summary>No graduation will be displayed</summary>
		None,
		///<summary>Graduation will be displayed in the middle of the bar</summary>
		Center,
		///<summary>Graduation will be displayed at bar's start point</summary>
		Edge1,
		///<summary>Graduation will be displayed at bar's end point</summary>
		Edge2
	}

	///<summary>Flags indicating which <see cref="Graphs.Grid"/> should be displayed.</summary>
	[Flags]
	public enum GridStyles
	{
		///<summary>No gridlines.</summary>
		None = 0,
		///<summary>Horizontal gridlines.</summary>
		Horizontal = 1,
		///<summary>Vertical gridlines.</summary>
		Vertical = 2,
		///<summary>Grid.</summary>
		Grid = 3,
	}

	///<summary>Interface for all <see cref="BaseGraph"/> element classes.</summary>
	internal interface IGraphElement 
	{
		///<summary>Draws the element.</summary>
		void Draw(Graphics graphics);
	}

	///<summary>Describes the orientation of <see cref="Graphs.LinearGauge"/> control.</summary>
	public enum Orientation
	{
		///<summary>Vertical orientation.</summary>
		Vertical,
		///<summary>Horizontal orientation.</summary>
		Horizontal,
	}

	///<summary>Describes the aligntment of the bar value label.</summary>
	public enum TextAlignment
	{
		///<summary>The Y center of the <see cref="Bar"/> object.</summary>
		AbsoluteCenter,
		///<summary>The Y center of the value plotted.</summary>
		BarValueCenter,
		///<summary>Distance from the lower edge of the bar to the lower edge of the label is the same as the distance from the bar's upper edge to label's upper edge.</summary>
		Smart,
		///<summary>No text displayed.</summary>
		None,
	}

	///<summary>Describes style of displaying time on time axis.</summary>
	public enum TimeAxisStyle {
		///<summary>Only time values (hh:mm) are displayed.</summary>
		TimeDisplay,
		///<summary>Date (dd/mm) and (hh:mm) time values are displayed.</summary>
		DateTimeDisplay,
		///<summary>Event index values are displayed.</summary>
		IndexDisplay,
		///<summary>Difference between date/time and start date/time of scale is displayed.</summary>
		TimeSpan,
	}
}
