namespace Symerix.WinControls.Input
{
    using System;
    using System.ComponentModel;
    using System.Windows.Forms;

    /// <summary>
    /// Base of the keypad buttons: keeps the pressed/focus state for drawing and moves the focus
    /// with the arrow and Tab keys. The twin of Symerix.PlcControls.PlcKeyboardBase.
    /// </summary>
    [DesignTimeVisible( false )]
    public abstract class ButtonKeyboardBase : UserControl
    {
		public enum eSelectedState 
		{
			Normal			= 0, 
			FocusIn         = 1, 
			FocusOut        = 2, 
			MouseHoverIn    = 3, 
			MouseHoverOut   = 4, 
			KeyDown         = 5, 
			KeyUp           = 6,
			MouseDown       = 7,
			MouseUp			= 8,
		};

		private eSelectedState  m_SelectedState;
		private bool			m_MapEnterToClick	= true;
		private bool			m_MapSpaceToClick	= true;
		private BorderStyle		m_BorderStyle		= BorderStyle.FixedSingle;

		public ButtonKeyboardBase()
		{
		}

		protected virtual void SetState( eSelectedState aState )
		{
			this.SelectedState		= aState;
		}

		protected override void OnGotFocus( EventArgs e)
		{
			base.OnGotFocus(e);
			SetState( eSelectedState.FocusIn ); 
			this.Invalidate();
		}
		protected override void OnLostFocus( EventArgs e)
		{
			base.OnLostFocus(e);
			SetState( eSelectedState.FocusOut ); 
			this.Invalidate();
		}

		protected override void OnMouseDown(MouseEventArgs e)
		{
			if( this.TabStop )
				this.Focus();
			base.OnMouseDown (e);
			SetState( eSelectedState.MouseDown ); 
			this.Invalidate();
		}

		protected override void OnMouseUp(MouseEventArgs e)
		{
			base.OnMouseUp (e);
			SetState( eSelectedState.MouseUp ); 
			this.Invalidate();
		}

		/// <summary>
		/// Arrows and Tab move the focus among the siblings on key down only (the key up goes to the
		/// control that took the focus); Space and Enter only set the pressed state, as in
		/// PlcKeyboardBase.
		/// </summary>
		protected override void OnKeyDown(KeyEventArgs e)
		{
			switch ( e.KeyCode )
			{
				case Keys.Left:
				case Keys.Up:
					e.Handled = FocusControl( this, false );
					break;
				case Keys.Right:
				case Keys.Down:
					e.Handled = FocusControl( this, true );
					break;
				case Keys.Tab:
					e.Handled = FocusControl( this, !e.Shift );
					break;
				case Keys.Space:
					if( MapSpaceToClick )
					{
						SetState( eSelectedState.KeyDown );
						this.Invalidate();
					}
					break;
				case Keys.Enter:
					if( MapEnterToClick )
					{
						SetState( eSelectedState.KeyDown );
						this.Invalidate();
					}
					break;
			}
			base.OnKeyDown( e );
		}

		protected override void OnKeyUp(KeyEventArgs e)
		{
			switch ( e.KeyCode ) 
			{
				case Keys.Space:
					if( MapSpaceToClick )
					{
						SetState( eSelectedState.KeyUp );
						this.Invalidate();
					}
					break;
				case Keys.Enter:
					if( MapEnterToClick )
					{
						SetState( eSelectedState.KeyUp );
						this.Invalidate();
					}
					break;
			}
			base.OnKeyUp(e);
		}

		private bool FocusControl (Control aControl, bool aForward)
		{
			return aControl.Parent.SelectNextControl( aControl, aForward, false, false, true );
		}

		public bool MapEnterToClick
		{
			get { return m_MapEnterToClick; }
			set { m_MapEnterToClick = value; }
		}
		public bool MapSpaceToClick
		{
			get { return m_MapSpaceToClick; }
			set { m_MapSpaceToClick = value; }
		}
		public eSelectedState SelectedState
		{
			get { return m_SelectedState; }
			set { m_SelectedState = value; }
		}
		/// <summary>
		/// The border the button draws itself (as PlcBaseControl's); UserControl's own border is
		/// not used, so the client area stays the full size.
		/// </summary>
		public new BorderStyle BorderStyle
		{
			get { return m_BorderStyle; }
			set { m_BorderStyle = value; this.Invalidate(); }
		}
	}
}
