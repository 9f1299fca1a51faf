/*
 * Renders a button face into an off-screen bitmap and then copies that bitmap onto a caller's
 * Graphics. SetState, or the ButtonState setter, copies one of two color and text sets into the
 * tmp fields, and the drawing methods read only those fields. So property changes show only after
 * SetState runs again. DrawButton opens mMemDC over the buffer and paints the gradient, DrawText
 * and DrawBorder paint onto that same mMemDC, and DrawFromBuffer copies the image and disposes
 * mMemDC. That order must be kept on every repaint.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;
using LandaDex;

namespace Symerix.WinControls
{
	/// <summary>
	/// Draws gradient button faces, captions and borders into a double buffer image.
	/// </summary>
	public class GradientDrawLib
	{
		/// <summary>
		/// Filled by SetState for the current state. Until it runs they stay Empty and the empty
		/// string, so DrawText paints nothing.
		/// </summary>
		protected Color tmpStartColor = Color.Empty;
		protected Color tmpEndColor = Color.Empty;
		protected Color tmpTextColor = Color.Empty;
		protected string tmpText = String.Empty;

		/// <summary>
		/// Flat has no case in SetState and takes the default branch, the same set as Normal.
		/// </summary>
		public enum GradientButtonState
		{
			Checked,
			Flat,
			Inactive,
			Normal,
			Pushed,
		}
		public static Color mFocusedFrameColor = Color.Gray;
		public static int mFocusedFrameWidth = 1;

		#region Private Members
			Color m_BackColor1 = Color.White;
			Color m_BackColor1Gradient = Color.LightGray;
			Color m_BackColor2 = Color.White;
			Color m_BackColor2Gradient = Color.LightGray;
			Color m_TextColor1 = Color.Black;
			Color m_TextColor2 = Color.Black;
			byte m_TextAlpha1 = 255;

			Color m_FrameColor = Color.Transparent;
			string m_Text1 = String.Empty;
			string m_Text2 = String.Empty;
			ContentAlignment m_TextAlign = ContentAlignment.TopCenter;

			Bitmap m_DoubleBufferImage;

			PixelFormat mPx;
			internal System.Drawing.Graphics mMemDC;
			
			Win32Kernel.EasyGradientFill.FillDirection m_FillDirection = Win32Kernel.EasyGradientFill.FillDirection.TopToBottom;

			int m_GradientOffsetEnd = 0;
			int m_GradientOffsetStart = 0;

			GradientButtonState m_ButtonState = GradientButtonState.Normal;
			#endregion

		#region C'tor, D'tor

		public GradientDrawLib()
		{
			mPx = PixelFormat.Format32bppRgb;
		}

		public GradientDrawLib(Size aSize)
		{
			mPx = PixelFormat.Format32bppRgb;
			mDefaultBufferSize = aSize;
		}

		#endregion

		/// <summary>
		/// Size of the bitmap that the DoubleBufferImage getter creates lazily. Field initializers
		/// run before the constructor body, so the Size constructor's argument replaces the 16x16
		/// default.
		/// </summary>
		private Size mDefaultBufferSize = new Size(16, 16);

		public void SetSize(Size aSize)
		{
			// A zero or negative width or height is ignored and the current buffer stays.
			// Otherwise the setter disposes the old bitmap.
			if (aSize.Width > 0 && aSize.Height > 0)
			{
				DoubleBufferImage = new Bitmap(aSize.Width, aSize.Height, mPx);
			}
		}
		#region Properties
		
		internal Bitmap DoubleBufferImage	
		{
			get 
			{
				// Created on first use, so DrawButton works even if SetSize was never called.
				if (m_DoubleBufferImage == null)
				{
					m_DoubleBufferImage = new Bitmap(mDefaultBufferSize.Width, mDefaultBufferSize.Height, mPx);
				}
				return (m_DoubleBufferImage);	
			}
			set { 
				// The previous bitmap is disposed here, so no caller may keep using an image it
				// read from this property earlier.
				if (m_DoubleBufferImage != null) 
				{
					m_DoubleBufferImage.Dispose();
				}
				m_DoubleBufferImage = value; }
		}

		public Win32Kernel.EasyGradientFill.FillDirection GradientFillDirection
		{
			get {return (m_FillDirection);}
			set { m_FillDirection = value;}
		}

		public virtual string Text1
		{
			get { return (m_Text1); }
			set { m_Text1 = value; }
		}

		public virtual string Text2
		{
			get { return (m_Text2); }
			set { m_Text2 = value; }
		}

		public Color BackColor1
		{
			get { return (m_BackColor1); }
			set { m_BackColor1 = value; }
		}

		public virtual Color BackColor2
		{
			get { return (m_BackColor2); }
			set { m_BackColor2 = value; }
		}

		public Color BackColor1Gradient
		{
			get { return (m_BackColor1Gradient); }
			set { m_BackColor1Gradient = value; }
		}

		public virtual Color BackColor2Gradient
		{
			get { return (m_BackColor2Gradient); }
			set { m_BackColor2Gradient = value; }
		}

		public Color TextColor1
		{
			get { return (m_TextColor1); }
			set { m_TextColor1 = value; }
		}

		public virtual Color TextColor2
		{
			get { return (m_TextColor2); }
			set { m_TextColor2 = value; }
		}

		public byte TextAlpha1
		{
			get { return (m_TextAlpha1); }
			set { m_TextAlpha1 = value; }
		}

		public Color FrameColor
		{
			get { return (m_FrameColor); }
			set { m_FrameColor = value; }
		}


		public int GradientOffsetStart
		{
			get { return (m_GradientOffsetStart);}
			set { m_GradientOffsetStart = value;}
		}

		public int GradientOffsetEnd
		{
			get { return (m_GradientOffsetEnd);}
			set { m_GradientOffsetEnd = value;}
		}

		public ContentAlignment TextAlign
		{
			get {return (m_TextAlign);}
			set{ m_TextAlign = value;}

		}

		public GradientButtonState ButtonState
		{
			get { return(m_ButtonState);}
			set 
			{ 
				// SetState assigns m_ButtonState again and then refreshes the tmp colors and text.
				m_ButtonState = value; 
				SetState(value);
			}
		}

		#endregion Properties

		#region Public Methods

		public void SetState(GradientButtonState aState)
		{
			m_ButtonState = aState;
			// Checked and Pushed use the second color set and Text2. Normal, Inactive and any
			// other value use the first set and Text1, but Inactive replaces the text color with
			// DarkGray.
			switch (aState)
			{
				case GradientButtonState.Checked: 
					tmpStartColor = m_BackColor2;
					tmpEndColor = m_BackColor2Gradient;
					tmpTextColor = m_TextColor2;
					tmpText = m_Text2;
					break;
				case GradientButtonState.Inactive: 
					tmpStartColor = m_BackColor1;
					tmpEndColor = m_BackColor1Gradient;
					tmpTextColor = Color.DarkGray;
					tmpText = m_Text1;
					break;
				case GradientButtonState.Normal: 
					tmpStartColor = m_BackColor1;
					tmpEndColor = m_BackColor1Gradient;
					tmpTextColor = m_TextColor1;
					tmpText = m_Text1;
					break;
				case GradientButtonState.Pushed: 
					tmpStartColor = m_BackColor2;
					tmpEndColor = m_BackColor2Gradient;
					tmpTextColor = m_TextColor2;
					tmpText = m_Text2;
					break;
				default:
					tmpStartColor = m_BackColor1;
					tmpEndColor = m_BackColor1Gradient;
					tmpTextColor = m_TextColor1;
					tmpText = m_Text1;
					break;
			}
		}

		public void DrawButton(Graphics gr)
		{
			// A new Graphics is made on each call and kept in mMemDC for DrawText and DrawBorder.
			// DrawFromBuffer disposes it.
			mMemDC = Graphics.FromImage(DoubleBufferImage);
			SetDrawQuality(mMemDC);
			mMemDC.Clear(tmpStartColor);
			// The gradient routine is told to draw borders only for the two states that use the
			// second color set.
			bool lBorders = (m_ButtonState == GradientButtonState.Checked || m_ButtonState == GradientButtonState.Pushed);

			// m_DoubleBufferImage is non-null here because the getter call above created it if
			// needed.
			Rectangle lRect = new Rectangle(0, 0, m_DoubleBufferImage.Width, m_DoubleBufferImage.Height);

			LandaDex.Win32Kernel.DrawGradient(mMemDC, lRect, m_FillDirection, m_GradientOffsetStart, m_GradientOffsetEnd, 
				tmpStartColor, tmpEndColor, lBorders);
		}

		public virtual void DrawText(Font aFont)
		{
			// An empty caption skips all text work, including creating the StringFormat.
			if (tmpText.Length > 0)
			{
				Rectangle lTextRect = new Rectangle(0, 0, m_DoubleBufferImage.Width, m_DoubleBufferImage.Height);
				StringFormat lStringFormat = GetStringFormat(m_TextAlign);

				// Shifting X by 4 and shrinking Width by 8 leaves 4 pixels on each side. A
				// 100-wide buffer gives a text box from x=4 that is 92 wide.
				lTextRect.X += 4; // need same margins on left as right
				lTextRect.Width -= 8;

				Color lActiveTextColor = tmpTextColor;

				// workaround for cheap GDI not vertically aligning
				// in PocketPC; due to it being a window DC
				Rectangle lChangedRect = lTextRect;
				// Outside the full framework, centered vertical alignment is replaced by Near plus
				// a manual offset. With a rect height of 24 and a text height of 14, the box moves
				// down (24-14)/2 = 5 pixels.
				if (!Win32Kernel.FullFramework())
				{
					if (lStringFormat.LineAlignment == StringAlignment.Center)
					{
						lStringFormat.LineAlignment = StringAlignment.Near;
						lChangedRect.Offset(0, (int) ((lTextRect.Height - mMemDC.MeasureString(tmpText, aFont).Height)/2));
					}
				}

				using (SolidBrush lTextBrush = new SolidBrush(lActiveTextColor))
					mMemDC.DrawString(tmpText, aFont, lTextBrush, lChangedRect, lStringFormat);
				// GetStringFormat returns a new StringFormat on each call, so it is released here.
				lStringFormat.Dispose();
			}

		}

		public virtual void DrawBorder(BorderStyle aBorderStyle, Rectangle aRect, bool aFocus)
		{
			// Shrinking by one pixel keeps the right and bottom edges inside the bitmap. For a
			// 50x20 rect at 0,0, the edges fall on x=49 and y=19.
			Rectangle lFocusRect = aRect;
			lFocusRect.Width -=1;
			lFocusRect.Height -=1;

			
			// The pen width stays 1 for both Fixed3D and FixedSingle.
			int lFocuslineWidth = 1;
			if (aBorderStyle != BorderStyle.None)
			{
				if (aBorderStyle == BorderStyle.Fixed3D)
				{
					lFocuslineWidth = 1;
				}

				Pen lFramePen;
				Pen lFramePenB;
				// FrameColor is used only when it is set and the state is Normal or Inactive.
				// Otherwise a WhiteSmoke outline is drawn, with DarkGray for the shaded edges.
				if (m_FrameColor != Color.Transparent)
				{
					if (m_ButtonState == GradientButtonState.Normal || m_ButtonState == GradientButtonState.Inactive)
					{
						lFramePen = new Pen(m_FrameColor, lFocuslineWidth); 
						lFramePenB = new Pen(m_FrameColor, lFocuslineWidth);
					}
					else
					{
						lFramePen = new Pen(Color.WhiteSmoke, lFocuslineWidth);
						lFramePenB = new Pen(Color.DarkGray, lFocuslineWidth);
					}

				}
				else
				{
					lFramePen = new Pen(Color.WhiteSmoke, lFocuslineWidth);
					lFramePenB = new Pen(Color.DarkGray, lFocuslineWidth);
				}

				mMemDC.DrawRectangle(lFramePen, lFocusRect);

				// This point is the rectangle's bottom-right corner only when aRect starts at 0,0.
				// The two lines below repaint the bottom and right edges with the second pen.
				Point lStartPt = new Point(lFocusRect.Width, lFocusRect.Height);
				mMemDC.DrawLine(lFramePenB, lStartPt.X, lStartPt.Y, lFocusRect.X, lStartPt.Y);
				mMemDC.DrawLine(lFramePenB, lStartPt.X, lStartPt.Y, lStartPt.X, lFocusRect.Y);
				lFramePen.Dispose();
				lFramePenB.Dispose();
			}

			if (aFocus)
			{
				// The focus frame is drawn last so it sits over the border.
				FocusFrame.DrawFocusRect(mMemDC, lFocusRect);
			}
		}

		public virtual void DrawFromBuffer(Graphics gr)
		{
			// The image is drawn at 0,0 at its own size. mMemDC is then disposed, so DrawButton
			// must run again before any further drawing.
			gr.DrawImage(DoubleBufferImage,0,0);
			mMemDC.Dispose();
		}

		#endregion
		
		#region Helpers

		public static void SetDrawQuality(Graphics aGr)
		{
		}

		/// <summary>
		/// Only the three Top alignments set the horizontal alignment, and every case centers
		/// vertically. The caller owns the returned StringFormat and must dispose it.
		/// </summary>
		public static StringFormat GetStringFormat(ContentAlignment aAlign)
		{
			StringFormat lStringFormat = new StringFormat();

			switch (aAlign)
			{
				case ContentAlignment.TopCenter:
					lStringFormat.Alignment  = StringAlignment.Center;
					lStringFormat.LineAlignment = StringAlignment.Center;
					break;
				case ContentAlignment.TopLeft:
					lStringFormat.Alignment = StringAlignment.Near;
					lStringFormat.LineAlignment = StringAlignment.Center;
					break;
				case ContentAlignment.TopRight:
					lStringFormat.Alignment = StringAlignment.Far;
					lStringFormat.LineAlignment = StringAlignment.Center;
					break;
				default:
					lStringFormat.Alignment  = StringAlignment.Center;
					lStringFormat.LineAlignment = StringAlignment.Center;
					break;
			}
			return(lStringFormat);
		}

		public static void SetColorTransparency(ref ImageAttributes aImageAttributes, Color aColorStart, Color aColorEnd)
		{
			// Only aColorStart is keyed as transparent, with the same value as both low and high
			// key. If it is Empty or Transparent, the attributes are left unchanged.
			if (aColorStart != Color.Empty && aColorStart != Color.Transparent)
			{
				aImageAttributes.SetColorKey(aColorStart, aColorStart);
			}
		}

		#endregion

	}
}
