using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Symerix.WinControls.Input
{
	/// <summary>
	/// Button showing a bitmap with an optional caption (LabelText) below it.
	/// </summary>
	[DesignTimeVisible(true)]
	public class ImageButton : ButtonKeyboardBase
	{
		Bitmap	m_BitmapImage;
		string	m_LabelText = String.Empty;
		bool	m_StretchMode;

		public ImageButton()
		{
			SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
			this.Size = new Size(36, 36);
		}

		/// <summary>
		/// True while the mouse or the Space/Enter key holds the button down.
		/// </summary>
		protected bool Pressed
		{
			get { return SelectedState == eSelectedState.MouseDown || SelectedState == eSelectedState.KeyDown; }
		}

		/// <summary>
		/// Where the bitmap goes inside aArea (the client area above the caption): the whole area
		/// with StretchMode, otherwise the bitmap's own size centred, scaled down to fit.
		/// </summary>
		protected virtual Rectangle GetImageRect(Rectangle aArea)
		{
			if (m_StretchMode)
				return aArea;
			float lScale = Math.Min(1f, Math.Min((float)aArea.Width / m_BitmapImage.Width, (float)aArea.Height / m_BitmapImage.Height));
			Size lSize = new Size((int)(m_BitmapImage.Width * lScale), (int)(m_BitmapImage.Height * lScale));
			return new Rectangle(aArea.X + (aArea.Width - lSize.Width) / 2, aArea.Y + (aArea.Height - lSize.Height) / 2, lSize.Width, lSize.Height);
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			Graphics gr = e.Graphics;
			gr.Clear(BackColor);
			Rectangle lArea = ClientRectangle;
			if (m_LabelText.Length > 0)
			{
				// The caption takes one line at the bottom; the bitmap gets the rest.
				int lTextHeight = Font.Height;
				lArea.Height -= lTextHeight + 2;
				Rectangle lTextRect = new Rectangle(0, lArea.Bottom, ClientSize.Width, lTextHeight);
				using (SolidBrush lBrush = new SolidBrush(Enabled ? ForeColor : Color.DarkGray))
					gr.DrawString(m_LabelText, Font, lBrush, lTextRect, GradientDrawLib.GetStringFormat(ContentAlignment.TopCenter));
			}
			if (m_BitmapImage != null && lArea.Width > 0 && lArea.Height > 0)
				gr.DrawImage(m_BitmapImage, GetImageRect(lArea));

			Rectangle lFrame = new Rectangle(0, 0, ClientSize.Width - 1, ClientSize.Height - 1);
			if (BorderStyle != BorderStyle.None)
				gr.DrawRectangle(Pressed ? Pens.DimGray : Pens.DarkGray, lFrame);
			if (Focused)
				FocusFrame.DrawFocusRect(gr, lFrame);
		}

		public Bitmap BitmapImage
		{
			get { return m_BitmapImage; }
			set { m_BitmapImage = value; Invalidate(); }
		}

		public string LabelText
		{
			get { return m_LabelText; }
			set { m_LabelText = (value == null) ? String.Empty : value; Invalidate(); }
		}

		public bool StretchMode
		{
			get { return m_StretchMode; }
			set { m_StretchMode = value; Invalidate(); }
		}
	}
}
