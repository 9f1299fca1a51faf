namespace Symerix.PlcControls
{
    using System;
    using System.ComponentModel;
    using System.Windows.Forms;

    [DesignTimeVisible( false )]
    public abstract class PlcKeyboardBase : PlcBaseControl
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
		
		public PlcKeyboardBase()
		{
		}


		/// <summary>
		/// Setting SelectedState directly also works but skips any override of this method.
		/// </summary>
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
			// Only tab-stop controls take focus on a tap; others react without moving the focus.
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
		/// Arrow and Tab keys move focus among siblings, and e.Handled is true only when another
		/// control was selected. Space and Enter only set the pressed state here; they raise no
		/// click.
		/// </summary>
		protected override void OnKeyDown(System.Windows.Forms.KeyEventArgs e)
		{
			switch ( e.KeyCode )
			{
				// cursor up or left
				case Keys.Left:
				case Keys.Up:
				{
					e.Handled						= FocusControl( this, false );
					break;
				}

				// cursor down or right
				case Keys.Right:
				case Keys.Down:
				{
					e.Handled						= FocusControl( this, true );
					break;
				}

				// TAB key -> forw./ backw.
				case Keys.Tab:
				{
					// Shift+Tab moves backward through the siblings.
					if( e.Shift )
					{
						e.Handled					= FocusControl( this, false );
					}
					else
					{
						e.Handled					= FocusControl( this, true );
					}
					break;
				}

				// SPACE key
				case Keys.Space:
				{
					// When the mapping is off, Space passes to the base handler unchanged.
					if( MapSpaceToClick )
					{
						SetState( eSelectedState.KeyDown );
						this.Invalidate();
					}
					break;
				}
				
				// ENTER key
				case Keys.Enter:
				{
					if( MapEnterToClick )
					{
						SetState( eSelectedState.KeyDown );
						this.Invalidate();
					}
					break;
				}
					
				// key page up
				case Keys.PageUp:
				{
					break;
				}
					
				// key page down
				case Keys.PageDown:
				{
					break;
				}

				// key end
				case Keys.End:
				{
					break;
				}

				// key home
				case Keys.Home:
				{
					break;
				}
			}

			base.OnKeyDown( e );
		}

		protected override void OnKeyUp(System.Windows.Forms.KeyEventArgs e)
		{
			switch ( e.KeyCode ) 
			{
				// SPACE key
				case Keys.Space:
				{
					if( MapSpaceToClick )
					{
						SetState( eSelectedState.KeyUp );
						this.Invalidate();
					}
					break;
				}

				// ENTER key
				case Keys.Enter:
				{
					if( MapEnterToClick )
					{
						SetState( eSelectedState.KeyUp );
						this.Invalidate();
					}
					break;
				}

				// cursor up or left: the focus moved on key down, and this key up comes to the
				// control that took it, so moving it again would skip a control
				case Keys.Left:
				case Keys.Up:
				{
					break;
				}

				// cursor down or right: as above
				case Keys.Right:
				case Keys.Down:
				{
					break;
				}

				// key page up
				case Keys.PageUp:
				{
					break;
				}
					
				// key page down
				case Keys.PageDown:
				{
					break;
				}

				// key end
				case Keys.End:
				{
					break;
				}

				// key home
				case Keys.Home:
				{
					break;
				}

			}
			base.OnKeyUp(e);

		}


		/// <summary>
		/// Searches all siblings, not only tab stops, without entering nested containers, and wraps
		/// at the ends. Parent must not be null.
		/// </summary>
		private bool FocusControl (Control aControl, bool aForward)
		{

			// try to focus next control
			return aControl.Parent.SelectNextControl( aControl, aForward, false, false, true );
		}

		public bool		MapEnterToClick
		{
			get
			{
				return m_MapEnterToClick; 
			}
			set
			{
				m_MapEnterToClick = value; 
			}
		}
		public bool		MapSpaceToClick
		{
			get
			{
				return m_MapSpaceToClick; 
			}
			set
			{
				m_MapSpaceToClick = value; 

			}
		}
		public eSelectedState SelectedState
		{
			get
			{
				return m_SelectedState; 
			}
			set
			{
				m_SelectedState = value; 
			}
		}
	}
}
