using System;
using System.Drawing;

namespace Mi.Drawing
{
    /// <summary>
    /// Draws a line with an arrow head at its end point, e.g. the GPS heading arrow of FormMain.
    /// </summary>
    public class ArrowRenderer
    {
        private float m_Width;
        private float m_Theta;
        private bool m_FillArrowHead;

        /// <summary>
        /// aWidth is the length of the head's sides in pixels, aTheta the angle in radians between
        /// each side and the shaft; aFillArrowHead fills the head with the brush given to DrawArrow.
        /// </summary>
        public ArrowRenderer(float aWidth, float aTheta, bool aFillArrowHead)
        {
            m_Width = aWidth;
            m_Theta = aTheta;
            m_FillArrowHead = aFillArrowHead;
        }

        /// <summary>
        /// The point at aDegrees on the ellipse of aSize (half axes Width and Height) around 0,0,
        /// measured clockwise on screen from the x axis: 0 gives (Width, 0), 90 gives (0, Height).
        /// </summary>
        public static Point TransformAngle(Size aSize, double aDegrees)
        {
            double rad = aDegrees * Math.PI / 180.0;
            return new Point((int)Math.Round(aSize.Width * Math.Cos(rad)), (int)Math.Round(aSize.Height * Math.Sin(rad)));
        }

        public void DrawArrow(Graphics aGraphics, Pen aPen, Brush aBrush, Point aFrom, Point aTo)
        {
            aGraphics.DrawLine(aPen, aFrom, aTo);
            // The head's sides run back from the tip at +/- theta around the reversed shaft.
            double back = Math.Atan2(aFrom.Y - aTo.Y, aFrom.X - aTo.X);
            PointF[] head = new PointF[]
            {
                aTo,
                new PointF(aTo.X + m_Width * (float)Math.Cos(back + m_Theta), aTo.Y + m_Width * (float)Math.Sin(back + m_Theta)),
                new PointF(aTo.X + m_Width * (float)Math.Cos(back - m_Theta), aTo.Y + m_Width * (float)Math.Sin(back - m_Theta))
            };
            if (m_FillArrowHead)
                aGraphics.FillPolygon(aBrush, head);
            aGraphics.DrawPolygon(aPen, head);
        }
    }
}
