using System.Drawing;
using System.Drawing.Drawing2D;
using LandaDex;

namespace Symerix.WinControls.Graph
{
    /// <summary>
    /// Represents a chart grid
    /// </summary>
    class Gridline : IGraphElement
    {
        #region **** PRIVATE VARIABLES **** 

        /// <summary>
        /// Parent chart
        /// </summary>
        private BaseGraph parentGraph;

        #endregion

        #region ***** CONSTRUCTORS **** 

        /// <summary>
        /// Creates a new chart grid using the supplied parent
        /// </summary>
        /// <param name="aParentGraph">Parent chart</param>
        public Gridline(BaseGraph aParentGraph)
        {
            parentGraph = aParentGraph;
        }

        #endregion

        #region **** PUBLIC METHODS **** 

        /// <summary>
        /// Draws the chart grid using the supplied parent chart
        /// </summary>
        /// <param name="graphics">Surface to draw on</param>
        public void Draw(Graphics graphics)
        {
            // Below 4 px in either dimension nothing is drawn, not even the background fill.
            Pen aPen;
            int stepY;
            int stepX;
            // Do not draw if area is too small
            if ((parentGraph.GraphArea.Height < 4) || (parentGraph.GraphArea.Width < 4))
                return;

            //Create a gridline pen
            aPen = new Pen(parentGraph.GridlineColor);
            // One dotted pen draws both the outline and the gridlines. The gradient fill runs
            // first so both land on top of it.
            aPen.DashStyle = DashStyle.Dot;

            //Fill the graph area background with the specified colour
            Win32Kernel.EasyGradientFill.Fill(graphics, this.parentGraph.GraphArea, 
                this.parentGraph.GraphAreaColorStart, this.parentGraph.GraphAreaColorEnd, Win32Kernel.EasyGradientFill.FillDirection.TopToBottom);

            // Draw the graph outlining rectangle
            graphics.DrawRectangle(aPen, parentGraph.GraphArea);

            // Draw the horizontal gridlines if requested
            if ((parentGraph.Gridlines & GridStyles.Horizontal) == GridStyles.Horizontal)
            {
                // Calculate horizontal step
                stepY = parentGraph.GraphArea.Height / parentGraph.GraduationsY;
                // Integer division gives 0 when there are more graduations than pixels, and the
                // loop would then never advance, so the step is clamped to 1. Example: height 100
                // with 8 graduations gives step 12 and lines at 0, 12 ... 96.
                if (stepY < 1) stepY = 1;
                // Draw the horizontal gridlines
                for (int i = 0; i < parentGraph.GraphArea.Height; i += stepY)
                {
                    // The first line coincides with the outline's top edge. The bottom edge is
                    // never reached because i stays below Height.
                    graphics.DrawLine(aPen, parentGraph.GraphArea.Left, parentGraph.GraphArea.Top + i,
                        parentGraph.GraphArea.Right, parentGraph.GraphArea.Top + i);
                }
            }
            // Draw the vertical gridlines if requested
            if ((parentGraph.Gridlines & GridStyles.Vertical) == GridStyles.Vertical)
            {
                // Calculate vertical step
                stepX = parentGraph.GraphArea.Width / parentGraph.GraduationsX;
                if (stepX < 1) stepX = 1;
                // Draw the vertical gridlines
                for (int i = 0; i < parentGraph.GraphArea.Width; i += stepX)
                {
                    graphics.DrawLine(aPen, parentGraph.GraphArea.Left + i, parentGraph.GraphArea.Bottom,
                        parentGraph.GraphArea.Left + i, parentGraph.GraphArea.Top);
                }
            }

            aPen.Dispose();

        }

        #endregion
    }
}
