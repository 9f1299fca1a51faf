using System.Drawing;
using System.Drawing.Drawing2D;

namespace Symerix.WinControls.Graph
{
    /// <summary>
    /// Represents a chart cursor
    /// </summary>
    class Cursor : IGraphElement
    {
        #region **** PRIVATE VARIABLES **** 

        /// <summary>
        /// Holds the full graph area dimensions
        /// </summary>
        private Rectangle graphArea;
        /// <summary>
        /// Holds the channel owner instance
        /// </summary>
        private Channel channel;

        #endregion

        #region **** PUBLIC PROPERTIES **** 

        /// <summary>
        /// Sets/Gets the full graph area
        /// </summary>
        public Rectangle GraphArea
        {
            get { return graphArea; }
            set { graphArea = value; }
        }

        #endregion

        #region **** CONSTRUCTORS **** 

        /// <summary>
        /// Creates a cursor
        /// </summary>
        /// <param name="aChannel">Channel that owns the cursor</param>
        public Cursor(Channel aChannel)
        {
            channel = aChannel;
        }

        #endregion

        #region ***** PUBLIC METHODS **** 

        /// <summary>
        /// Draws the cursor using the supplied graphic interface
        /// </summary>
        /// <param name="graphics">Surface to draw on</param>
        public void Draw(Graphics graphics)
        {

            int yRef;
            double yScale;
            int yCurOffset;
            Point pntLeft, pntRight;
            Pen pen;

            // With a zero offset the cursor sits at mid-height of the graph area.
            yRef = this.GraphArea.Height / 2;
            //Calculate Y scale
            yScale = channel.MaximumValue - channel.MinimumValue;
            // Calculate Y cursor offset
            yCurOffset = (int)((float)(this.GraphArea.Height / yScale) * channel.CursorOffset);
            pntLeft = new Point();
            pntLeft.X = this.GraphArea.Left;
            // A positive offset moves the line up, as a higher value does, since screen Y grows
            // downward. Example: height 200 and range -10..10 give 10 px per unit, so offset 3 puts
            // the line at Bottom - 100 - 30.
            pntLeft.Y = this.GraphArea.Bottom - yRef - yCurOffset;
            pntRight = new Point(this.GraphArea.Right, pntLeft.Y);
            pen = new Pen(channel.ChannelColor, 0.1F);
            pen.DashStyle = DashStyle.Dash;
            // Draw
            graphics.DrawLine(pen, pntLeft.X, pntLeft.Y, pntRight.X, pntRight.Y);
            pen.Dispose();
        }
        #endregion
    }
}
