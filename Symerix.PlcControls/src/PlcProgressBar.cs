using System;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;
using LandaDex;
using Symerix.WinControls;

namespace Symerix.PlcControls
{
    /// <summary>
    /// Bar in progress like a progressbar but with some differences like the Bar can be also vertical
    /// Value can be out of Minnimum Maximum Range which will show the value text in Errorcolor
    /// and also a transparent frame to make the control more guilike
    /// </summary>
    [Common.PlcControl(true, Symerix.PlcControls.Common.PlcControlAttribute.ControlTypesEnum.ValueControl)]
    [DesignTimeVisible(true)]
    public class PlcProgressBar : PlcBaseControl
    {
        /// <summary>
        /// Controls in which direction the bar grows
        /// horizontal means line is growing horizontally as progress
        /// </summary>
        public enum BarDirection
        {
            Horizontal,
            Vertical,
        }

        /// <summary>
        /// Constructor with hardcoded defaults for all the appropriate properties.
        /// </summary>
        public PlcProgressBar() 
        {
            // The bar only displays a value, so it never takes keyboard focus.
            TabStop = false;
            // No tab stopping. 

            Size = new Size(230, 24);
            ForeColor = Color.Black;
            BackColor = Color.WhiteSmoke;
            this.m_BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.m_FrameColor = Color.Transparent;

            m_TextAlpha1 = 255;
            m_TextAlign = ContentAlignment.TopCenter;
        }

        /// <summary>
        /// Used to set the internal value of the control,
        /// So the control can update itself cyclically
        /// Called by the container before invalidation.
        /// </summary>
        public override void PlcRefresh()
        {
            // Value is only assigned when the tag value differs, because the Value setter always
            // invalidates. This avoids a repaint on every refresh cycle when nothing changed.
            double tagValue = GetTagValue();
            if (tagValue != Value)
            {
                Value = tagValue;
            }
        }

        protected override void OnResize(EventArgs e)
        {
            // The back buffer must match the client size, because DrawBar paints into it and
            // copies it to the screen. It is dropped here and made at the next paint, since a
            // client width or height of 0 (a minimised form) makes the Bitmap constructor throw.
            DoubleBufferImage = null;
            base.OnResize(e);
        }




        protected override void OnPaint(PaintEventArgs e)
        {
            // base.OnPaint is not called, so Paint handlers are not raised. DrawBar covers the
            // whole client area itself.
            DrawBar(e.Graphics);
        }






        #region Internal and Properties

        int m_GradientOffsetStart = 0;
        BarDirection m_Direction = BarDirection.Horizontal;
        double m_Minnimum = 0;
        double m_Maximum = 100;
        Color m_ErrorColor = Color.Red;
        Color m_BackColor1 = Color.Aqua;
        Color m_BackColor1Gradient = Color.DarkCyan;
        int m_GradientOffsetEnd = 2;
        byte m_TextAlpha1 = 255;
        Win32Kernel.EasyGradientFill.FillDirection m_FillDirection = Win32Kernel.EasyGradientFill.FillDirection.TopToBottom;
        internal ContentAlignment m_TextAlign = ContentAlignment.TopCenter;

        //local stuff
        private PlcNumberFormat NumFormat = new PlcNumberFormat();

        /// <summary>
        /// Value of the bar which is the same as the value which was deisgined to be displayed
        /// that doesn't mean it can't be outside of Minimun Maximum Range
        /// Calculated from the input tag
        /// Youn can still set it manualy but it will alwyas be overwritten by the process variable
        /// </summary>
        public override double Value
        {
            get { return base.Value; }
            set
            {
                m_Values[0] = value;
                Invalidate();
            }
        }

        /// <summary>
        /// Maximum range for the bar it wil also show line from 0 (so the whole range is covered)
        /// </summary>
        public double Maximum
        {
            get { return m_Maximum; }
            set
            {
                // A Maximum that is not above the current Minimum is silently ignored, which keeps
                // the range width positive for BarSize. To move 0..100 to 200..300, set Maximum
                // first: setting Minimum to 200 first is dropped because 200 is not below 100.
                if (value > m_Minnimum)
                {
                    m_Maximum = value;
                    Invalidate();
                }
            }
        }

        /// <summary>
        /// Minnimum range for the bar it wil also show line to Maximum (so the whole range is covered)
        /// </summary>
        public double Minimum
        {
            get { return m_Minnimum; }
            set
            {
                // A Minimum that is not below the current Maximum is silently ignored. Set the
                // limits in an order that never crosses them.
                if (value < m_Maximum)
                {
                    m_Minnimum = value;
                    Invalidate();
                }
            }
        }

        /// <summary>
        /// for normal Bar indication horizonal or for Pecent a vertical growing bar
        /// </summary>
        public BarDirection Direction
        {
            get { return m_Direction; }
            set
            {
                m_Direction = value;
                Invalidate();
            }
        }

        /// <summary>
        /// Direction of the gradient fill
        /// i.e.
        /// FillDirection.ToLeft
        /// FillDirection.ToRight
        /// FillDirection.ToTop
        /// FillDirection.ToBottom
        /// </summary>
        public Win32Kernel.EasyGradientFill.FillDirection GradientFillDirection
        {
            get { return m_FillDirection; }
            set
            {
                m_FillDirection = value;
                Invalidate();
            }
        }

        /// <summary>
        /// Color of the value text if the value is not in min max range
        /// </summary>
        public Color ErrorColor
        {
            get { return m_ErrorColor; }
            set 
            {
                m_ErrorColor = value;
                Invalidate();
            }
        }

        /// <summary>
        /// first colour for the gradient/fill colour of the bar
        /// this color starts at min
        /// </summary>
        public Color BackColor1
        {
            get { return m_BackColor1; }
            set 
            {
                m_BackColor1 = value;
                Invalidate();
            }
        }

        /// <summary>
        /// Colour of the fill color or 2nd colour for the gradient of the bar/progress
        /// this color ends at max
        /// </summary>
        public Color BackColor1Gradient
        {
            get { return m_BackColor1Gradient; }
            set 
            {
                m_BackColor1Gradient = value;
                Invalidate();
            }
        }

        /// <summary>
        /// Gradient coefficient start value
        /// </summary>
        public int GradientOffsetStart
        {
            get { return m_GradientOffsetStart; }
            set 
            {
                m_GradientOffsetStart = value;
                Invalidate();
            }
        }

        /// <summary>
        /// Gradient coefficient end value
        /// </summary>
        public int GradientOffsetEnd
        {
            get { return m_GradientOffsetEnd; }
            set 
            {
                m_GradientOffsetEnd = value;
                Invalidate();
            }
        }

        /// <summary>
        /// Alpha value of the Color/Text
        /// </summary>
        public byte TextAlpha1
        {
            get { return m_TextAlpha1; }
            set 
            {
                m_TextAlpha1 = value;
                Invalidate();
            }
        }

        /// <summary>
        /// Text position on the bar control
        /// </summary>
        public ContentAlignment TextAlign
        {
            get { return m_TextAlign; }
            set 
            {
                m_TextAlign = value;
                Invalidate();
            }
        }

        #endregion

        #region DrawBar

        /// <summary>
        /// Returns the size of the Bar that has to be shown
        /// Gives back a value (in pixels). The value is limited to the range Min - Max
        /// </summary>
        /// <returns></returns>
        private int BarSize()
        {
            //direction should be opponent to drive when isPercent
            bool Inverted = false;

            //diff Max/Min resolution
            double I = m_Maximum - m_Minnimum;

            double CoefficientPixelToValue;
            double ValueFromMin, K, PixelSize;

            int maxpix = ClientRectangle.Width;

            if (m_Direction == BarDirection.Vertical)
            {
                maxpix = ClientRectangle.Height;
            }

            CoefficientPixelToValue = maxpix / I;

            K = Value;
            // The value is clamped so the bar never exceeds the control. Example: 150 in 0..100
            // gives the full length, and -10 gives 0.
            if (K > m_Maximum)
                K = m_Maximum;
            if (K < m_Minnimum)
                K = m_Minnimum;

            ValueFromMin = K - m_Minnimum;

            PixelSize = ValueFromMin * CoefficientPixelToValue;

            if (Inverted)
                PixelSize -= m_Maximum * CoefficientPixelToValue;

            // Convert.ToInt32 rounds to nearest, with halves going to even. Example: 33 * 2.3 =
            // 75.9 gives 76 pixels.
            return System.Convert.ToInt32(PixelSize);
        }

        /// <summary>
        /// calculate the progress bar and draw it to the screen / DC
        /// Remember the Bar reflects one value only  it is being used to display the progress
        /// </summary>
        /// <param name="gr"></param>
        internal void DrawBar(Graphics gr)
        {
            Color Startcolor = this.m_BackColor1;
            Color Endcolor = this.m_BackColor1Gradient;

            //Actual Image to paint on
            Graphics im = Graphics.FromImage(DoubleBufferImage);

            //Gradientfill mode first
            Win32Kernel.DrawGradient(im, ClientRectangle, GradientFillDirection, m_GradientOffsetStart, m_GradientOffsetEnd, Startcolor, Endcolor, false);

            //Calculate Section and draw section
            Rectangle Section = ClientRectangle;
            if (m_Direction == BarDirection.Horizontal)
            {
                // The unfilled section starts right after the bar, so a horizontal bar grows from
                // the left. Example: width 230 and bar 115 give a section at X=115 with width 115.
                Section.Width -= BarSize();
                Section.X += BarSize();
            }
            else
            {
                // Y stays unchanged, so the unfilled part is at the top and a vertical bar grows
                // upward. Example: height 24 and bar 6 leave the bottom 6 rows showing the
                // gradient.
                Section.Height -= BarSize();
            }

            Color tmpColor = this.BackColor;
            using (SolidBrush lBrush = new SolidBrush(tmpColor))
                im.FillRectangle(lBrush, Section);
            using (Pen lPen = new Pen(tmpColor))
                im.DrawRectangle(lPen, Section);

            //String Format
            Color ActualTextColor = this.ForeColor;
            // The raw value is tested here, not the clamped one. A value exactly at Minimum or
            // Maximum still uses ForeColor.
            if ((m_Values[0] > m_Maximum) || (m_Values[0] < m_Minnimum))
                ActualTextColor = m_ErrorColor;

            StringFormat Fmt = GradientDrawLib.GetStringFormat(m_TextAlign);
            // NoClip lets text that is larger than the layout rectangle still be drawn.
            Fmt.FormatFlags = StringFormatFlags.NoClip;

            // Draw text
            string strOutput = string.Empty;

            //expensive here so a bool value has to be done
            if (m_ValueFormatting)
                strOutput = String.Format(NumFormat, Text, Value);

            // No text is drawn when formatting is off or the result is empty.
            if (strOutput.Length > 0)
            {
                //clientrectangle use here as up-above the control Section is being manipulated
                // To remove margin of 4 pixel from edge (a style thing, not  a control thing)
                Section = ClientRectangle;
                // This gives a 4 pixel margin on each side. Example: width 230 gives X=4 and width
                // 222.
                Section.X += 4;
                Section.Width -= 8;

                Rectangle RefExtr = Section;
                //since .NET 2.0 do not emulate DrawString
                if ((!Win32Kernel.FullFramework()) && (Fmt.LineAlignment == StringAlignment.Center))
                {
                    Fmt.LineAlignment = StringAlignment.Near;
                    RefExtr.Offset(0, (int)(Section.Height - gr.MeasureString(strOutput, Font).Height) / 2);
                }

                using (SolidBrush lBrush = new SolidBrush(ActualTextColor))
                    im.DrawString(strOutput, Font, lBrush, RefExtr, Fmt);
            }

            // The border is drawn last so that it stays on top of the bar and the text.
            if (this.m_BorderStyle != System.Windows.Forms.BorderStyle.None)
            { 
                Section = ClientRectangle;
                DrawBorder(im,Section);
            }

            // The finished image is copied in one step, so partial drawing never appears on
            // screen.
            gr.DrawImage(DoubleBufferImage, new Point(0, 0));

            im.Dispose();
        }
        #endregion
    }
}
