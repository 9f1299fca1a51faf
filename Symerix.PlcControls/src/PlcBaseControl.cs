/*
 * An abstract WinForms base for PLC-bound controls. It holds their shared state: a value array
 * whose first slot is the main value, a read-only flag, a border style and a frame colour. Each
 * setter that changes appearance calls Invalidate. The control's Tag carries a WinPlcControlTag,
 * and the Get helpers take the PLC manager and the first tag element from it, returning null or
 * 0.0 when Tag holds anything else. Background erasing is turned off, so subclasses do all drawing
 * in OnPaint; DrawBorder is a shared helper for that.
 */
namespace Symerix.PlcControls
{
    using System;
    using System.ComponentModel;
    using System.Drawing;
    using System.Windows.Forms;
    using Symerix.PlcDrivers;
    using Symerix.PlcControls.Common;
    using static Symerix.PlcControls.Common.DesignTags;
    using Symerix.Tagdatabase;

    [DesignTimeVisible( false )]
    public abstract class PlcBaseControl : System.Windows.Forms.Control, IPlcControl
    {
		internal bool m_PlcReadOnly;
		internal bool m_ValueFormatting;
		/// <summary>
		/// Value reads and writes index 0, so any array assigned through Values needs at least one
		/// element.
		/// </summary>
		internal double[] m_Values = new double[ 1 ];
		internal BorderStyle m_BorderStyle = BorderStyle.FixedSingle;
		internal Color m_FrameColor = Color.Transparent;
		/// <summary>
		/// Owned by the control: the DoubleBufferImage setter disposes the old bitmap before
		/// storing the new one.
		/// </summary>
		private Bitmap m_DoubleBufferImage = null;


		public PlcBaseControl()
		{
		}


		public virtual void PlcRefresh()
		{
		}

		public override void Refresh()
		{
			base.Refresh();
		}



		/// <summary>
		/// Left empty so the background is never erased before OnPaint, which leaves all drawing to
		/// OnPaint.
		/// </summary>
		protected override void OnPaintBackground( System.Windows.Forms.PaintEventArgs e )
		{
		}


		/// <summary>
		/// Built on first read at the current ClientSize. Assigning null disposes the bitmap, and
		/// the next read rebuilds it at whatever size the control has then.
		/// </summary>
		internal Bitmap DoubleBufferImage
		{
			get
			{
				if( m_DoubleBufferImage == null )
					m_DoubleBufferImage = new Bitmap( this.ClientSize.Width, this.ClientSize.Height );
				return m_DoubleBufferImage;
			}
			set
			{
				if( m_DoubleBufferImage != null ) 
					m_DoubleBufferImage.Dispose();
				m_DoubleBufferImage = value;
			}
		}


        public void DrawOfflineState( Graphics aGr )
        {
        }

		protected override void OnResize( EventArgs e )
		{
			base.OnResize( e );
			// Repaint after every size change so size-dependent drawing follows the new bounds.
			this.Invalidate();
		}

		/// <summary>
		/// Example: with Fixed3D and aRect 0,0,110,24, the rectangle shrinks to 109x23 and the pens
		/// are 2 wide. A light rectangle is drawn, then dark lines from (109,23) to (0,23) and to
		/// (109,0). A non-transparent FrameColor gives both pens that colour, so the frame is flat
		/// and single-coloured.
		/// </summary>
		protected void DrawBorder( Graphics aGr, Rectangle aRect )
		{
			if( m_BorderStyle != BorderStyle.None )
			{
				aRect.Width				-= 1;
				aRect.Height			-= 1;
				int width				= 1;
				Pen			dkPen;
				Pen			ltPen;

				if( m_BorderStyle == BorderStyle.Fixed3D )
					width				= 2;

				if( m_FrameColor != Color.Transparent )
				{
					// draw frame/border complete in this wanted color
					dkPen				= new Pen( m_FrameColor, width );
					ltPen				= new Pen( m_FrameColor, width );
				}
				else
				{
					ltPen				= new Pen( Color.WhiteSmoke, width );
					dkPen				= new Pen( Color.DarkGray, width );
				}

				aGr.DrawRectangle( ltPen, aRect );

				// rb takes Width and Height as coordinates, so it is the bottom-right corner only
				// when aRect starts at 0,0, as ClientRectangle does.
				Point rb				= new Point( aRect.Width, aRect.Height );
				// The dark bottom and right edges are drawn after the rectangle so they paint over
				// its light lines.
				aGr.DrawLine( dkPen, rb.X, rb.Y, aRect.X, rb.Y );
				aGr.DrawLine( dkPen, rb.X, rb.Y, rb.X, aRect.Y );
				ltPen.Dispose();
				dkPen.Dispose();
			}
		}



		/// <summary>
		/// Returns null when Tag is not a WinPlcControlTag; callers must check before using the
		/// PLC.
		/// </summary>
		protected PlcManager GetPlc()
		{
			if( this.Tag is WinPlcControlTag )
			{
				WinPlcControlTag tag				=
				(this.Tag as WinPlcControlTag); 
				if( tag != null )
					return tag.Plc; 
			}
			return null;
		}

		protected TagList GetTagList()
		{
			if( this.Tag is WinPlcControlTag )
			{
				WinPlcControlTag tag				=
				(this.Tag as WinPlcControlTag); 
				if( tag.ControlTags != null )
				{
					return tag.ControlTags;
				}
			}
			return null;
		}

		/// <summary>
		/// Returns the first entry of ControlTags, the element that single-value controls bind to.
		/// </summary>
		protected TagElement GetTagElement()
		{
			if( this.Tag is WinPlcControlTag )
			{
				WinPlcControlTag tag				=
				(this.Tag as WinPlcControlTag); 
				if( tag.ControlTags != null )
				{
					return tag.ControlTags[0];
				}
			}
			return null;
		}

		/// <summary>
		/// Falls back to 0.0, which callers cannot tell apart from a real zero read from the PLC.
		/// </summary>
		protected double GetTagValue()
		{
			if( this.Tag is WinPlcControlTag )
			{
				WinPlcControlTag tag				=
				(this.Tag as WinPlcControlTag); 
				if( tag.ControlTags != null )
				{
					return tag.ControlTags[0].PlcValueDouble;
				}
			}
			return 0.0;
		}


		public bool PlcReadOnly
		{
			get
			{
				return m_PlcReadOnly; 
			}
			set
			{
				m_PlcReadOnly		= value; 
			}
		}
		public double[] Values
		{
			get
			{
				return m_Values;
			}
			set
			{
				this.m_Values		= value; 
				this.Invalidate();
			}
		}
		public virtual double Value
		{
			get
			{
				return m_Values[0]; 
			}
			set
			{
				// Invalidates only when the value actually differs, so repeated polling of an
				// unchanged value causes no repaint.
				if( m_Values[0] != value ) 
				{
					m_Values[0]		= value;
					this.Invalidate();
				}
			}
		}
		public virtual bool ValueFormatting
		{
			get
			{
				return m_ValueFormatting; 
			}
			set
			{
				m_ValueFormatting		= value;
				this.Invalidate();
			}
		}
		public BorderStyle BorderStyle
		{
			get
			{
				return m_BorderStyle; 
			}
			set
			{
				m_BorderStyle		= value; 
				this.Invalidate();
			}
		}
		public Color FrameColor
		{
			get
			{
				return m_FrameColor; 
			}
			set
			{
				m_FrameColor		= value; 
				this.Invalidate();
			}
		}
		/// <summary>
		/// Hides Control.Tag but stores into it, so both views hold the same object.
		/// </summary>
		public new object Tag
		{
			get
			{
				return base.Tag; 
			}
			set
			{
				base.Tag	= value; 
			}
		}
	}
}
