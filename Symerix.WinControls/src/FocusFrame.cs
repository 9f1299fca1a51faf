/*
 * Draws a focus rectangle with static color, pen width and dash style; these fields are shared, so
 * changing one affects every later DrawFocusRect call.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace Symerix.WinControls
{
	/// <summary>
	/// 控件得到焦点时,边框样式设置类
	/// </summary>
	public sealed class FocusFrame
	{
		public enum FocusedBorderStyle { Dotted, Single } 

		static public Color mFocusedFrameColor = Color.Red; 
		static public int mFocusedFrameWidth = 1;
		static public FocusedBorderStyle mFocusedBorderStyle = FocusedBorderStyle.Single;

		public FocusFrame()
		{
		}

		static public void DrawFocusRect(Graphics gr, Rectangle aRect)
		{
			Pen p = new Pen(mFocusedFrameColor, mFocusedFrameWidth);
			// Dotted gives a dashed pen and Single a solid one; any other value keeps the pen's
			// default style.
			switch(mFocusedBorderStyle)
			{
				case FocusedBorderStyle.Dotted:
					p.DashStyle = DashStyle.Dash;
					break;
				case FocusedBorderStyle.Single:
					p.DashStyle = DashStyle.Solid;
					break;
			}
			gr.DrawRectangle(p, aRect);
			p.Dispose();

		}

	}
}
