/*
 * A gradient-drawn button look for keyboard-aware PLC controls, built on a GradientDrawLib buffer
 * that holds every visual setting. Each appearance property reads from or writes to that buffer
 * and then invalidates. The buffer's size is set at construction, when the handle is created and
 * on each resize. OnPaint passes the screen Graphics to DoDraw, which runs a fixed sequence of
 * buffer calls. The SetState overload chooses the button look (normal, pushed, inactive),
 * separately from the keyboard state kept by PlcKeyboardBase.
 */
namespace Symerix.PlcControls
{
    using System;
    using System.ComponentModel;
    using System.Drawing;
    using System.Windows.Forms;

	using static LandaDex.Win32Kernel;

	using Symerix.WinControls;

	using Symerix.PlcControls.Common;
	using static Symerix.PlcControls.Common.DesignTags;
	using Symerix.PlcDrivers;
	using Symerix.Tagdatabase;

	[DesignTimeVisible( false )]
    public abstract class PlcGradientControl : PlcKeyboardBase
    {
		/// <summary>
		/// Holds colours, texts, alignment and gradient offsets; the properties below have no
		/// fields of their own.
		/// </summary>
		internal		GradientDrawLib					drawBuffer;
		
		
		public PlcGradientControl()
		{
			// Sized from the control's Size at this point; OnHandleCreated and OnResize update it
			// later.
			drawBuffer				= new GradientDrawLib( Size );
		}
		protected override void	OnHandleCreated( EventArgs e )
		{
			// drawBuffer is resized before the base handler runs, so any repaint it triggers uses
			// the new size.
			if( drawBuffer != null )
				drawBuffer.SetSize( Size );
			base.OnHandleCreated( e );
		}
		protected override void OnResize(EventArgs e)
		{
			if( drawBuffer != null )
				drawBuffer.SetSize( Size );
			base.OnResize( e );
		}

		/// <summary>
		/// Takes GradientDrawLib.GradientButtonState, unlike the eSelectedState overload inherited
		/// from PlcKeyboardBase; derived controls call it from OnPaint before drawing.
		/// </summary>
		protected void SetState( GradientDrawLib.GradientButtonState aState )
		{
			drawBuffer.SetState( aState );
		}

		/// <summary>
		/// Runs in a fixed order: button, text, border, then DrawFromBuffer with the screen
		/// Graphics. Focused is passed to DrawBorder.
		/// </summary>
		private	void DoDraw( Graphics gr )
		{
			drawBuffer.DrawButton( gr );
			drawBuffer.DrawText( Font);
			drawBuffer.DrawBorder( this.BorderStyle, this.ClientRectangle, this.Focused );
			drawBuffer.DrawFromBuffer( gr );
		}	
		protected override void OnPaint( PaintEventArgs pe )
		{
			DoDraw( pe.Graphics );
		}	
		/// <summary>
		/// The getter always returns an empty Color, and the setter discards what it is given.
		/// </summary>
		public override System.Drawing.Color ForeColor
		{
			get
			{
				return new Color();
			}
			set
			{ 
			}
		}

		/// <summary>
		/// Changing the fill direction triggers a repaint; the pattern repeats for each property
		/// below.
		/// </summary>
		public EasyGradientFill.FillDirection GradientFillDirection
		{
			get
			{
				return drawBuffer.GradientFillDirection; 
			}
			set
			{
				drawBuffer.GradientFillDirection		= value;
				this.Invalidate();
			}
		}
		public virtual string Text1
		{
			get
			{
				return drawBuffer.Text1; 
			}
			set
			{
				drawBuffer.Text1		= value;
				this.Invalidate();
			}
		}
		public virtual string Text2
		{
			get
			{
				return drawBuffer.Text2; 
			}
			set
			{
				drawBuffer.Text2		= value;
				this.Invalidate();
			}
		}
		public Color BackColor1
		{
			get
			{
				return drawBuffer.BackColor1; 
			}
			set
			{
				drawBuffer.BackColor1		= value;
				this.Invalidate();
			}
		}
		public virtual Color BackColor2
		{
			get
			{
				return drawBuffer.BackColor2; 
			}
			set
			{
				drawBuffer.BackColor2		= value;
				this.Invalidate();
			}
		}
		public Color BackColor1Gradient
		{
			get
			{
				return drawBuffer.BackColor1Gradient; 
			}
			set
			{
				drawBuffer.BackColor1Gradient		= value;
				this.Invalidate();
			}
		}
		public virtual Color BackColor2Gradient
		{
			get
			{
				return drawBuffer.BackColor2Gradient; 
			}
			set
			{
				drawBuffer.BackColor2Gradient		= value;
				this.Invalidate();
			}
		}
		public Color TextColor1
		{
			get
			{
				return drawBuffer.TextColor1; 
			}
			set
			{
				drawBuffer.TextColor1		= value;
				this.Invalidate();
			}
		}
		public virtual Color TextColor2
		{
			get
			{
				return drawBuffer.TextColor2; 
			}
			set
			{
				drawBuffer.TextColor2		= value;
				this.Invalidate();
			}
		}
		/// <summary>
		/// A byte value, passed to the buffer unchanged.
		/// </summary>
		public byte	TextAlpha1
		{
			get
			{
				return drawBuffer.TextAlpha1; 
			}
			set
			{
				drawBuffer.TextAlpha1		= value;
				this.Invalidate();
			}
		}
		public ContentAlignment TextAlign
		{
			get
			{
				return drawBuffer.TextAlign; 
			}
			set
			{
				drawBuffer.TextAlign		= value;
				this.Invalidate();
			}
		}
		public int GradientOffsetStart
		{
			get
			{
				return drawBuffer.GradientOffsetStart; 
			}
			set
			{
				drawBuffer.GradientOffsetStart		= value;
				this.Invalidate();
			}
		}
		public int GradientOffsetEnd
		{
			get
			{
				return drawBuffer.GradientOffsetEnd; 
			}
			set
			{
				drawBuffer.GradientOffsetEnd		= value;
				this.Invalidate();
			}
		}

	}
}
