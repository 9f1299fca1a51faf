using System.Windows.Forms;
using System.Drawing;

namespace Symerix.WinControls.Graph
{
	///<summary>Provides the X and Y axis lines for any <see cref="BaseGraph"/> control.</summary>
	public class AxisLine : IGraphElement
	{
		BaseGraph parentGraph;

		///<summary>Initializes an instance of <see cref="AxisLine"/> for the specified <see cref="BaseGraph"/>.</summary>
		///<param name="aParentGraph">The parent <see cref="BaseGraph"/>.</param>
		public AxisLine(BaseGraph aParentGraph)
		{
			parentGraph = aParentGraph;
		}

		///<summary><see cref="AxisLine"/> drawing method.</summary>
		public void Draw(Graphics graphics)
		{
			// One pen serves both axes; only its colour changes between the two lines, and it is
			// disposed after both are drawn.
			Pen tPen = new Pen(parentGraph.YAxisColor);
			Rectangle tGraphArea = parentGraph.GraphArea;

			// Both axes start at the graph area's bottom-left corner.
			graphics.DrawLine(tPen, tGraphArea.Left, tGraphArea.Bottom, tGraphArea.Left, tGraphArea.Top);

			tPen.Color = parentGraph.XAxisColor;
			graphics.DrawLine(tPen, tGraphArea.Left, tGraphArea.Bottom, tGraphArea.Right, tGraphArea.Bottom);

			tPen.Dispose();
		}

	}
}
