using System.ComponentModel;
using System.Drawing;

namespace Symerix.WinControls.Input
{
	/// <summary>
	/// ImageButton whose bitmap shrinks by ZoomReduction percent while it is pressed, so a tap
	/// is seen as the picture being pushed in.
	/// </summary>
	[DesignTimeVisible(true)]
	public class AnimatedImageButton : ImageButton
	{
		int m_ZoomReduction = 10;

		protected override Rectangle GetImageRect(Rectangle aArea)
		{
			Rectangle lRect = base.GetImageRect(aArea);
			// Example: 20 on a 40x40 bitmap leaves 32x32, still centred.
			if (Pressed)
				lRect.Inflate(-lRect.Width * m_ZoomReduction / 200, -lRect.Height * m_ZoomReduction / 200);
			return lRect;
		}

		public int ZoomReduction
		{
			get { return m_ZoomReduction; }
			set { m_ZoomReduction = value; Invalidate(); }
		}
	}
}
