/*
 * Paints an analog clock with a face or skin image, tick marks, numerals, an optional boxed date
 * and hour, minute and second hands. Everything is drawn into the image held by a GradientDrawLib
 * buffer, which then receives the paint Graphics through DrawFromBuffer. OnResize turns the
 * control width into the center, radius, hand lengths and thicknesses that DoDraw reads, so it
 * must run before painting; the constructor's Size assignment and OnHandleCreated both trigger it.
 * Most setters store the value and call Invalidate. A WinForms timer's Tick handler copies the
 * current time into Value and forces a repaint, and this class enables that timer only when the
 * control is sited in design mode.
 */
#region
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Symerix.WinControls.Properties;
#endregion

namespace Symerix.WinControls.Clocks
{
    [DesignTimeVisible(true)]
	public class AnalogClock : System.Windows.Forms.Control
	{
        #region API

        /// <summary>
        /// Picks which embedded skin image replaces the plain filled face; None means no image.
        /// </summary>
        public enum SkinImages
        {
            None,
            Clock1,
            Clock2,
            Clock3
        }

        /// <summary>
        /// Smooth moves the second hand by the millisecond, so 12.5 s gives 75 degrees; Normal
        /// jumps whole seconds, so the same time gives 72 degrees.
        /// </summary>
        public enum TickStyle
        {
            Smooth,
            Normal,
        }

        /// <summary>
        /// Kept as a float so the angle arithmetic in DoDraw stays in float before reaching
        /// Math.Sin and Math.Cos.
        /// </summary>
        private const float PI = 3.1415926535f;
        /// <summary>
        /// Subtracted from the radius in OnResize, so it pulls tick marks and numerals toward the
        /// center while leaving the hand lengths unchanged.
        /// </summary>
        private float m_OffsetTickmarks = 0;
        private Image m_SkinImage = null;
        private SkinImages m_SkinImageIndex = SkinImages.None;
        
        /// <summary>
        /// Cycles Clock1, Clock2, Clock3 and back to Clock1; from None it does nothing, so this
        /// cannot turn a skin on.
        /// </summary>
        public void NextSkin()
        {
            switch (SkinImageIndex)
            {
                case SkinImages.Clock1: SkinImageIndex = SkinImages.Clock2; break;
                case SkinImages.Clock2: SkinImageIndex = SkinImages.Clock3; break;
                case SkinImages.Clock3: SkinImageIndex = SkinImages.Clock1; break;
            }
        }

        private Image SkinImage
        {
            get
            {
                return m_SkinImage;
            }
        }

        public SkinImages SkinImageIndex
        {
            get
            {
                return m_SkinImageIndex;
            }
            set
            {
                m_SkinImageIndex = value;

                // Each named value swaps the cached image and repaints; any other number is stored
                // in the index but leaves the current image and skips the repaint.
                switch (m_SkinImageIndex)
                {
                    case SkinImages.None:
                        m_SkinImage = null;
                        this.Invalidate();
                        break;

                    case SkinImages.Clock1:
                        m_SkinImage = Symerix.WinControls.Properties.Resources.ClockSkin1;
                        this.Invalidate();
                        break;

                    case SkinImages.Clock2:
                        m_SkinImage = Symerix.WinControls.Properties.Resources.ClockSkin2;
                        this.Invalidate();
                        break;

                    case SkinImages.Clock3:
                        m_SkinImage = Symerix.WinControls.Properties.Resources.ClockSkin3;
                        this.Invalidate();
                        break;
                }
            }
        }
        
        // ----------------------------
        
        public TickStyle PointerSecondTickStyle
        {
            get
            {
                return m_PointerSecondTickStyle;
            }
            // No Invalidate here, so the new style shows on the next paint, for example the next
            // timer tick.
            set
            {
                m_PointerSecondTickStyle = value;
            }
        }

        // ----------------------------

		// Draw numerals
		private bool m_DrawNumerals = true;
		public bool DrawNumerals
		{
			get
			{
				return m_DrawNumerals;
			}
			set
			{
				m_DrawNumerals = value;
				this.Invalidate();
			}
		} // m_DrawNumerals

        // ----------------------------

		// Draw face
		private bool m_DrawFace = true;
		public bool DrawFace
		{
			get
			{
				return m_DrawFace;
			}
			set
			{
				m_DrawFace = value;
				this.Invalidate();
			}
		} // m_DrawFace

        // ----------------------------

		// Color to draw the drop shadow in
		private Color m_PointerDropShadowColor = Color.Silver;
		public System.Drawing.Color PointerDropShadowColor
		{
			get {return m_PointerDropShadowColor;}
			set
			{
				m_PointerDropShadowColor = value;
				this.Invalidate();
			}
		} // PointerDropShadowColor

        // ----------------------------

		// Color 1 (head) of the clockface
		private Color m_FaceColor1 = Color.WhiteSmoke;
		public System.Drawing.Color FaceColor1
		{
			get {return m_FaceColor1;}
			set
			{
				m_FaceColor1 = value;
				this.Invalidate();
			}
		} // FaceColor1

		// Color 2 (end) of the clockface
		private Color m_FaceColor2 = Color.Gray;
		public System.Drawing.Color FaceColor2
		{
			get {return m_FaceColor2;}
			set
			{
				m_FaceColor2 = value;
				this.Invalidate();
			}
		} // FaceColor2

        // ----------------------------
        
		// Draw drop shadow
		private bool m_DrawPointerShadow = true;
		public bool DrawPointerShadow
		{
			get
			{
				return m_DrawPointerShadow;
			}
			set
			{
				m_DrawPointerShadow = value;
				this.Invalidate();
			}
		} // m_DrawPointerShadow

        // ----------------------------

		// Current value
		private System.DateTime m_Value = System.DateTime.Now;
		/// <summary>
		/// Set by timer1_Tick with the current time; setting it by hand shows a fixed time until
		/// the timer overwrites it.
		/// </summary>
		public System.DateTime Value
		{
			get
			{
				return m_Value;
			}
			set
			{
				m_Value = value;
				this.Invalidate();
			}
		} // DateTimeValue


        // ----------------------------

		// Color to draw the pointer in
		private Color m_PointerSecondColor = Color.Red;
		public System.Drawing.Color PointerSecondColor
		{
			get {return m_PointerSecondColor;}
			set
			{
				m_PointerSecondColor = value;
				this.Invalidate();
			}
		} // PointerSecondColor

		// Color to draw the pointer in
		private Color m_PointerTimeColor = Color.Black;
		public System.Drawing.Color PointerTimeColor
		{
			get {return m_PointerTimeColor;}
			set
			{
				m_PointerTimeColor = value;
				this.Invalidate();
			}
		} // PointerTimeColor
		// Color to draw the tick in
		private Color m_TickColor = Color.DimGray;
		public System.Drawing.Color TickColor
		{
			get {return m_TickColor;}
			set
			{
				m_TickColor = value;
				this.Invalidate();
			}
		} // TickColor

        // ----------------------------
        
		// Draw seconds pointer
		private bool m_DrawPointerSeconds = true;
		public bool DrawPointerSeconds
		{
			get
			{
				return m_DrawPointerSeconds;
			}
			set
			{
				m_DrawPointerSeconds = value;
				this.Invalidate();
			}
		} // DrawPointerSeconds

		// Draw ticker
		private bool m_Draw5MinuteTicks = true;
		public bool Draw5MinuteTicks
		{
			get
			{
				return m_Draw5MinuteTicks;
			}
			set
			{
				m_Draw5MinuteTicks = value;
				this.Invalidate();
			}
		} // Draw5MinuteTicks

		// Draw ticker
		private bool m_Draw1MinuteTicks = true;
		public bool Draw1MinuteTicks
		{
			get
			{
				return m_Draw1MinuteTicks;
			}
			set
			{
				m_Draw1MinuteTicks = value;
				this.Invalidate();
			}
		} // Draw1MinuteTicks
        
		// Show date
		private bool m_ShowDate = true;
		public bool ShowDate
		{
			get
			{
				return m_ShowDate;
			}
			set
			{
				m_ShowDate = value;
				this.Invalidate();
			}
		} // ShowDate

        // ----------------------------

        public float OffsetTickmarks
        {
            get
            {
                return m_OffsetTickmarks;
            }
            // Runs OnResize rather than Invalidate because fRadius, which the offset changes, is
            // only computed there.
            set
            {
                m_OffsetTickmarks = value;
                this.OnResize(new EventArgs());
            }
        }

        // ----------------------------

		// Default thickness of tickmarks
		private float m_TickmarkThickness = 1;
		public float TickmarkThickness
		{
			get
			{
				return m_TickmarkThickness;
			}
			set
			{
				m_TickmarkThickness = value;
				this.Invalidate();
			}
		} // TickmarkThickness

        // ----------------------------
        
		// Show date on bottom
		private bool m_ShowDateOnBottom = true;
		public bool ShowDateOnBottom
		{
			get
			{
				return m_ShowDateOnBottom;
			}
			set
			{
				m_ShowDateOnBottom = value;
				this.Invalidate();
			}
		} // ShowDateOnBottom

		// Color to draw the datefield in
		private Color m_DateBackColor = Color.White;
		public System.Drawing.Color DateBackColor
		{
			get {return m_DateBackColor;}
			set
			{
				m_DateBackColor = value;
				this.Invalidate();
			}
		} // DateBackColor

		private Color m_DateFrameColor = Color.Black;
		public System.Drawing.Color DateFrameColor
		{
			get {return m_DateFrameColor;}
			set
			{
				m_DateFrameColor = value;
				this.Invalidate();
			}
		} // DateFrameColor

        // ----------------------------

		private string m_DateFormat = "MMMM dd, yyyy";
		/// <summary>
		/// A non-empty pattern is applied with a freshly created DateTimeFormatInfo, so month names
		/// do not follow the current culture; an empty string falls back to ToShortDateString.
		/// </summary>
		public string DateFormat
		{
			get
			{
				return m_DateFormat;
			}
			set
			{
				m_DateFormat = value;
				this.Invalidate();
			}
		} // DateFormat

        // ----------------------------
        #endregion
        #region instances
        private float fHourThickness;
		private float fMinThickness;
		private float fSecThickness;
		/// <summary>
		/// All of these geometry fields hold nothing until OnResize runs and are derived only from
		/// the control's width.
		/// </summary>
		private float fRadius;
		private float fCenterX;
		private float fCenterY;
		private float fHourLength;
		private float fMinLength;
		private float fSecLength;
		private Font textFont;
		/// <summary>
		/// Holds the off-screen image; DoDraw draws everything into it and copies it out once per
		/// paint.
		/// </summary>
		internal GradientDrawLib drawBuffer;
        #endregion

        TickStyle m_PointerSecondTickStyle = TickStyle.Normal;

        #region Initialization
        /// <summary>
        /// Setting Size raises OnResize before drawBuffer exists, which is why OnResize null-checks
        /// the buffer; the geometry fields are still filled in by that call.
        /// </summary>
        public AnalogClock()
		{
			this.Size = new Size(80, 100);

			// create double buffer image
			drawBuffer = new GradientDrawLib(this.Size);

			InitializeComponent();

            InitializeMyComponent();
		}

        System.Windows.Forms.Timer timer1;
        private System.ComponentModel.IContainer components;

        /// <summary>
        /// timer1 is added to components so the Dispose override also disposes the timer.
        /// </summary>
        private void InitializeMyComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.timer1 = new System.Windows.Forms.Timer();
            
            components.Add(timer1);
            this.SuspendLayout();

            // 
            // timer1
            // 
            this.timer1.Tick += new System.EventHandler(this.timer1_Tick);

            this.ResumeLayout(false);
        }

        private void timer1_Tick(object sender, EventArgs e)
        {
            if (!m_DrawPointerSeconds)
            {
                // With the second hand hidden, Value is refreshed only when the current minute
                // differs from the one it shows, and every other tick returns without repainting.
                if (DateTime.Now.Ticks / TimeSpan.TicksPerMinute == m_Value.Ticks / TimeSpan.TicksPerMinute)
                    return;
            }
            // The Value setter only invalidates; Refresh makes the paint happen immediately.
            this.Value = DateTime.Now;
            this.Refresh();
        }

		/// <summary>
		/// OnResize is called here because the handle now exists and the geometry needs valid
		/// client sizes.
		/// </summary>
		protected override void OnHandleCreated(EventArgs e)
		{
			base.OnHandleCreated(new EventArgs());

			// Enable the timer in the designer
			if ((this.Site != null) && this.Site.DesignMode )
			{
				timer1.Enabled = true;
				this.Value = DateTime.Now;
			}


           
			// Set control sizes
			this.OnResize(new EventArgs());
		} // OnHandleCreated

		protected override void OnResize(System.EventArgs e)
		{
			// Both center coordinates come from the width, so the face is a width-by-width square
			// at the top and any extra height stays free for a date below it. Integer division
			// truncates, so a width of 81 puts the center at 40.
			fCenterX = this.ClientSize.Width/2;
			fCenterY = this.ClientSize.Width/2;
			// With Width 80 and no offset the radius is 40; it uses Width where the center uses
			// ClientSize.Width.
			fRadius  = (this.Width/2) - m_OffsetTickmarks;
			// For Width 80 the hour hand is about 20.5 px, the minute hand 28.1 and the second
			// hand 30.7, so only the hour hand stays clearly short of the numerals.
			fHourLength = this.Width/3f / 1.3f;
			fMinLength  = this.Width/3f / 0.95f;
			fSecLength  = this.Width/3f / 0.87f;
			fHourThickness = this.Width / 44f;
			fMinThickness = this.Width / 44f;
			fSecThickness = this.Width / 200f;

			base.OnResize (e);

			// resize double buffer image
			if( drawBuffer != null )
			{
				drawBuffer.SetSize(this.Size);
			}
		} // OnResize

		/// <summary>
		/// Left empty because DoDraw clears the buffer with BackColor and then covers the whole
		/// control, so a separate background pass is not needed.
		/// </summary>
		protected override void OnPaintBackground(System.Windows.Forms.PaintEventArgs pevent)
		{
			// overridden to avoid flickering
		} // OnPaintBackground

		protected override void OnPaint(System.Windows.Forms.PaintEventArgs e)
		{
			DoDraw( e );
		} // OnPaint

		/// <summary>
		/// Draws a hand through the center at an angle measured clockwise from 12 o'clock, with the
		/// tip at fLength and a tail of fLength/5 on the opposite side. At 0 radians with length 20
		/// it goes from (cx, cy+4) to (cx, cy-20). aOffset moves both ends down by that many
		/// pixels, which is how the shadow is drawn, and all coordinates are truncated to int.
		/// </summary>
		private void DrawLine(float fThickness, float fLength, System.Drawing.Color color, float fRadians, int aOffset, System.Drawing.Graphics e)
		{
			Pen pen = new Pen(color, fThickness);
			int x0 = (int) ( this.fCenterX - ( ( fLength / 5 ) * System.Math.Sin(fRadians) ) );
			int y0 = (int) ( this.fCenterY + ( ( fLength / 5 ) * System.Math.Cos(fRadians) + aOffset ) );
			int x1 = (int) ( this.fCenterX + ( fLength * System.Math.Sin(fRadians) ) );
			int y1 = (int) ( this.fCenterY - ( fLength * System.Math.Cos(fRadians) - aOffset ) );
			e.DrawLine(pen, x0, y0, x1, y1);
			pen.Dispose();
		} // DrawLine

		private void DoDraw(  PaintEventArgs ex )
		{
			// A new Graphics is taken on the buffer image for every paint, so drawing state from
			// earlier paints does not carry over.
			drawBuffer.mMemDC = Graphics.FromImage( drawBuffer.DoubleBufferImage );

			GradientDrawLib.SetDrawQuality( drawBuffer.mMemDC );
			drawBuffer.SetState( GradientDrawLib.GradientButtonState.Normal );

			// draw background
			drawBuffer.mMemDC.Clear( this.BackColor );

			SolidBrush numeralBrush = new SolidBrush(this.ForeColor);
			Rectangle clockFaceRect = new Rectangle(0, 0, ClientSize.Width, ClientSize.Width);
			textFont = this.Font;

			// Draw the background
			if (m_DrawFace == true && this.SkinImage == null)
			{
				Brush brush = new SolidBrush(m_FaceColor1);
				drawBuffer.mMemDC.FillEllipse(brush, clockFaceRect);
				brush.Dispose();
			} // if
			
			// The skin is scaled from its full pixel size into the square face rectangle and is
			// drawn even when DrawFace is false.
			if (this.SkinImage != null)
			{
				Rectangle imageRect = new Rectangle(0, 0, this.SkinImage.Width, this.SkinImage.Height);
				drawBuffer.mMemDC.DrawImage (this.SkinImage, clockFaceRect, imageRect, GraphicsUnit.Pixel);
			} // if
			
            //draw datefield
            StringFormat format = new StringFormat();
			format.Alignment = StringAlignment.Center;
			format.LineAlignment = StringAlignment.Center;

            if (m_ShowDate)
            {
            string date = Value.ToShortDateString();
            // A null pattern also passes this check, and ToString then uses the default general
            // format.
            if (this.m_DateFormat != string.Empty)
            {
                System.Globalization.DateTimeFormatInfo myDTFI = new System.Globalization.DateTimeFormatInfo();
                
                date=this.m_Value.ToString(m_DateFormat, myDTFI);
            }
            // The date font is 0.65 of the control font, or 1.1 when placed at the bottom.
            float fontMultiplier = (float)0.65;
            if (m_ShowDateOnBottom) fontMultiplier=fontMultiplier+(float)0.45;

            Font dateFont = new Font(FontFamily.GenericSansSerif, this.Font.Size*fontMultiplier, FontStyle.Regular);
            // By default the date sits above the bottom of the face: with Width 80 and Font.Size 8
            // the size is 5.2, so dateY = 60 - 9 = 51.
            int dateY = this.Width - (this.Width / 4);
            dateY -= (int)(dateFont.Size+4);
            int dateX = this.Width / 2;
            if (m_ShowDateOnBottom)
            {
                // At the bottom it goes below the square face: with Width 80 and a date font size
                // of 8.8 this gives 80 + 8 + 4 = 92, inside the default height of 100.
                dateY = this.Width + (int)dateFont.Size + 4;
            }
            SizeF newsize = drawBuffer.mMemDC.MeasureString(date, dateFont);
            // The box is the measured text centered on (dateX, dateY) and padded by 2 px on each
            // side horizontally and 1 px vertically, so fill and frame match the centered
            // DrawString.
            Rectangle rect = new Rectangle((int)(dateX - newsize.Width / 2 - 2), (int)(dateY - newsize.Height / 2 - 1), (int)newsize.Width+4, (int)newsize.Height+2);
            SolidBrush dateBrush = new SolidBrush(this.ForeColor);
            // Fill and frame are skipped only when the color equals Color.Transparent.
            if (m_DateBackColor != Color.Transparent)
            {
                SolidBrush dateBackBrush = new SolidBrush(m_DateBackColor);
                drawBuffer.mMemDC.FillRectangle(dateBackBrush, rect);
                dateBackBrush.Dispose();
            }
            if (m_DateFrameColor != Color.Transparent)
            {
                Pen framePen = new Pen(m_DateFrameColor, 1);
                drawBuffer.mMemDC.DrawRectangle(framePen, rect);
                framePen.Dispose();
            }
            drawBuffer.mMemDC.DrawString(date, dateFont, dateBrush, dateX, dateY, format);
            dateBrush.Dispose();
            dateFont.Dispose();
            }
            // calculate coordinates
            float hours = (2 * PI) * (this.m_Value.Hour + this.m_Value.Minute / 60.0f) / 12F;
            // The minute hand uses whole minutes only, so it moves once per minute, while the hour
            // angle above includes minutes: 3:30 gives 3.5/12 of a turn, 105 degrees, and 15:30
            // gives the same position because sine and cosine repeat every full turn.
            float minutes = this.m_Value.Minute * 6f * PI / 180f;
            float seconds;
            if (m_PointerSecondTickStyle == TickStyle.Smooth)
            {
                seconds = (float)(this.m_Value.Second + this.m_Value.Millisecond * 0.001) * 6f * PI / 180f;
            }
            else
            {
                seconds = (this.m_Value.Second) * 6 * PI / 180f;
            }



			// Draw the clockface after the background
			Pen tickPen = new Pen( m_TickColor, m_TickmarkThickness );
			// Each n is one minute position at 6n degrees clockwise from 12 o'clock.
			for (int n=0; n<60; n++)
			{
				// With radius 40, a five-minute tick runs from about 30.8 to 27.6 px from the
				// center; a minute tick, drawn below, only reaches 29.6 px.
				if (m_Draw5MinuteTicks && n % 5 == 0)
				{
					drawBuffer.mMemDC.DrawLine(tickPen, 
						(int) ( this.fCenterX + ( this.fRadius / 1.3f * System.Math.Sin( (6 * n * PI) / 180 ) ) ),
						(int) ( this.fCenterY - ( this.fRadius / 1.3f * System.Math.Cos( (6 * n * PI) / 180 ) ) ),
						(int) ( this.fCenterX + ( this.fRadius / 1.45f * System.Math.Sin( (6 * n * PI) / 180 ) ) ),
						(int) ( this.fCenterY - ( this.fRadius / 1.45f * System.Math.Cos( (6 * n * PI) / 180 ) ) )
						);
				} // if
				else
				{
				    // When five-minute ticks are off, multiples of five fall into this branch and
				    // get the short tick if minute ticks are on.
				    if (m_Draw1MinuteTicks)
				    {
				        drawBuffer.mMemDC.DrawLine(tickPen, 
				        (int) ( this.fCenterX + ( this.fRadius / 1.3f * System.Math.Sin( (6 * n * PI) / 180 ) ) ),
				        (int) ( this.fCenterY - ( this.fRadius / 1.3f * System.Math.Cos( (6 * n * PI) / 180 ) ) ),
				        (int) ( this.fCenterX + ( this.fRadius / 1.35f * System.Math.Sin( (6 * n * PI) / 180 ) ) ),
				        (int) ( this.fCenterY - ( this.fRadius / 1.35f * System.Math.Cos( (6 * n * PI) / 180 ) ) )
				        );
				    }
				} // else

				// Draw the numerals
				if (m_DrawNumerals == true && n%5 == 0)
				{
					// Position 0 is labeled 12; the numerals sit at radius/1.15, about 34.8 px for
					// radius 40, centered on that point by the shared StringFormat.
					int nNum = n / 5;
					if (nNum == 0) nNum = 12;
					drawBuffer.mMemDC.DrawString(nNum.ToString(),
						textFont,
						numeralBrush,
						this.fCenterX + (float) ( this.fRadius / 1.15f * System.Math.Sin( (6 * n * PI) / 180 ) ),
						this.fCenterY - (float) ( this.fRadius / 1.15f * System.Math.Cos( (6 * n * PI) / 180 ) ),
						format);
				} // if
			} // for
			tickPen.Dispose();

			// Drop shadows need to be drawn before the main pointers
			if (m_DrawPointerShadow == true)
			{
				// Shadows are offset 6 px down and drawn first so the real hands, drawn next at
				// offset 0, cover them.
				DrawLine(this.fHourThickness, this.fHourLength, m_PointerDropShadowColor,	hours,   6, drawBuffer.mMemDC);
				DrawLine(this.fMinThickness,  this.fMinLength,  m_PointerDropShadowColor, minutes, 6, drawBuffer.mMemDC);
				if (m_DrawPointerSeconds == true)
                {
                    DrawLine(this.fSecThickness,  this.fSecLength,  m_PointerDropShadowColor, seconds, 6, drawBuffer.mMemDC);
                }
			} // if
			// Hour and minute hands are always drawn; only the second hand depends on
			// DrawPointerSeconds.
			DrawLine(this.fHourThickness, this.fHourLength, m_PointerTimeColor,	hours,   0, drawBuffer.mMemDC);
			DrawLine(this.fMinThickness,  this.fMinLength,  m_PointerTimeColor, minutes, 0, drawBuffer.mMemDC);
			if (m_DrawPointerSeconds == true)
				DrawLine(this.fSecThickness,  this.fSecLength,  m_PointerSecondColor, seconds, 0, drawBuffer.mMemDC);

			// bitblt
			drawBuffer.DrawFromBuffer( ex.Graphics );
			numeralBrush.Dispose();
			format.Dispose();
		} // DoDraw

		#region Clean Up Any Resources Being Used
		/// <summary>
		/// Disposing components also disposes timer1, which was added to it during initialization.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}
		#endregion

        #region Windows Designer generated code
        /// <summary>
        /// Only suspends and resumes layout and sets nothing; the timer is created in
        /// InitializeMyComponent.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // AnalogClock
            // 
            this.ResumeLayout(false);

        }
        #endregion
    }
    #endregion


}
