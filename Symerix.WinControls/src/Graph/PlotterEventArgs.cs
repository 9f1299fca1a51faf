using System;

namespace Symerix.WinControls.Graph
{
	/// <summary>
	/// Arguments of Plotter.PlotterStateChanged: the plotter whose channel or state changed.
	/// </summary>
	public class PlotterEventArgs : EventArgs
	{
		Plotter m_Plotter;

		public PlotterEventArgs(Plotter aPlotter)
		{
			m_Plotter = aPlotter;
		}

		public Plotter Plotter { get { return m_Plotter; } }
	}
}
