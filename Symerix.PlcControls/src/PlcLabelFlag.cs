/*
 * A checkbox-like label bound to one bit of a PLC tag, with Checked stored as Values[0] equal to
 * 1.0 or 0.0. PlcRefresh polls the bit and updates Checked. Clicks and Enter/Space go to
 * UserChangeOfValue, which writes to the PLC when the control is writable and the PLC is online. A
 * write either sets a flag tag directly or reads, changes and rewrites one bit of a Byte, UInt16
 * or UInt32 tag. In push-button mode it writes true, then false after a delay. InVisibility can
 * hide the control in one of the two states.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using System.ComponentModel;

using Symerix.PlcDrivers;

using Symerix.WinControls;

using Symerix.PlcControls.Common;
using static Symerix.PlcControls.Common.DesignTags;

using LandaDex;
using Symerix.Tagdatabase;

namespace Symerix.PlcControls
{
	[PlcControlAttribute( true, PlcControlAttribute.ControlTypesEnum.WritableControl )]
	[DesignTimeVisible( true )]
	public class PlcLabelFlag : PlcGradientControl
	{
		/// <summary>
		/// FlagOff hides the control while unchecked and FlagOn hides it while checked; None always
		/// draws it.
		/// </summary>
		public enum InVisibilityState
		{
			None							= 0, 
			FlagOff							= 1, 
			FlagOn							= 2, 
		}	

		private byte					m_BitFlag			= 0; 
		private bool					m_PushButtonLike	= false;
		private InVisibilityState				m_InVisibility		= InVisibilityState.None;

		/// <summary>
		/// Number of coming PlcRefresh calls to ignore; set to 2 after a write so polls made right
		/// after it do not overwrite Checked with a value read before the write.
		/// </summary>
		private int						skipRefresh			= 0;

		public PlcLabelFlag()
		{
			this.Size				= new Size( 110, 24 );
			// Controls start read-only, so clicks change nothing until PlcReadOnly is set to
			// false.
			m_PlcReadOnly			= true; 
			m_PushButtonLike		= false;
			Text1					= "OFF";
			Text2					= "ON";
		}

		public override void PlcRefresh()
		{
			
			// With skipRefresh at 2, the next two calls count it down to 1 and then 0; the third
			// reads the tag again.
			if( skipRefresh <= 0 )
			{
				TagElement tag					= GetTagElement();
				if( tag != null )
				{
					bool					flagState;
					double					value;

					// Read data
					flagState					= PlcControlsHelper.GetFlagState( m_BitFlag, tag );
					value						= flagState ? 1.0 : 0.0;
					// Comparing with Value keeps Checked and the repaint untouched when the polled
					// state is unchanged.
					if( value != this.Value ) 
					{
						Checked					= flagState; 
					}
				}
			}
			else skipRefresh--;
		}

		/// <summary>
		/// Does nothing while read-only. When Tag is not a WinPlcControlTag, it only toggles
		/// Checked locally. When the PLC is null or offline, nothing happens.
		/// </summary>
		private void UserChangeOfValue()
		{
			if( m_PlcReadOnly == false )
			{
				if( Tag is WinPlcControlTag )
				{
					WinPlcControlTag			tag					= ( Tag as WinPlcControlTag );

					if( tag.Plc != null && tag.Plc.IsOnline )
					{

						skipRefresh								= 2;

						Cursor.Current							= Cursors.WaitCursor;

						TagElement	 tagElem					= new TagElement( tag.ControlTags[0] );	// a copy: the poller refreshes the database element meanwhile
						
						TagElement	 tagElemTmp;

						bool successfull;
						// Push-button mode pulses the bit: it writes true, waits DelayBetweenRW,
						// writes false, then shows the control as unchecked.
						if( m_PushButtonLike )
						{
							if( tagElem.IsFlag )
							{
								tagElem.PlcValueBool			= true;
								if ( tag.Plc.WriteFlag(tagElem) )
								{
									tagElem.PlcValueBool		= false;
									System.Threading.Thread.Sleep(tag.Plc.Settings.Options.DelayBetweenRW);
									tag.Plc.WriteFlag( tagElem );
									Checked						= false;
								}
							}
							else
							{
								 // Reads the current tag from the PLC and passes that value to
								 // SetFlag, so the written word starts from the PLC's present
								 // contents rather than the cached element.
								 successfull					= tag.Plc.ReadRecipe( tagElem.Tag, true, out tagElemTmp );
								if ( successfull )
								{
									switch( tagElemTmp.ValueType )
									{
										case TypeCode.Byte:			
											tagElemTmp.PlcValueByte	= PlcValueHelper.SetFlag( true, m_BitFlag, tagElemTmp.PlcValueByte  ); 
											break;
										case TypeCode.UInt16:		
											tagElemTmp.PlcValueUInt16	= PlcValueHelper.SetFlag( true, m_BitFlag, tagElemTmp.PlcValueUInt16  ); 
											break;
										case TypeCode.UInt32:		
											tagElemTmp.PlcValueUInt32	= PlcValueHelper.SetFlag( true, m_BitFlag, tagElemTmp.PlcValueUInt32  ); 
											break;
										default:			
											// Only Byte, UInt16 and UInt32 tags can carry a bit
											// here; any other type throws.
											throw new Exception("PlcCheckbox value type is wrong!");
									}

									// The bit is cleared and written back only if setting it was
									// written successfully.
									if ( tag.Plc.WriteTag( tagElemTmp ) )
									{

										switch( tagElemTmp.ValueType )
										{
											case TypeCode.Byte:			
												tagElemTmp.PlcValueByte	= PlcValueHelper.SetFlag( false, m_BitFlag, tagElemTmp.PlcValueByte  ); 
												break;
											case TypeCode.UInt16:		
												tagElemTmp.PlcValueUInt16	= PlcValueHelper.SetFlag( false, m_BitFlag, tagElemTmp.PlcValueUInt16  ); 
												break;
											case TypeCode.UInt32:		
												tagElemTmp.PlcValueUInt32	= PlcValueHelper.SetFlag( false, m_BitFlag, tagElemTmp.PlcValueUInt32  ); 
												break;
											default:			
												throw new Exception("PlcCheckbox value type is wrong!");
										}

										System.Threading.Thread.Sleep(tag.Plc.Settings.Options.DelayBetweenRW);
										successfull					= tag.Plc.WriteTag( tagElemTmp );
										if ( successfull )
										{
											Checked					= false; 
										}
									}
								}
							}
						}
						else
						{
							if( tagElem.IsFlag )
							{
								// Writes the inverse of the shown state. Checked is not changed
								// here; it follows when PlcRefresh reads the flag once the skipped
								// polls are over.
								tagElem.PlcValueBool			= !this.Checked;
								tag.Plc.WriteFlag( tagElem );
							}
							else
							{
								successfull						= tag.Plc.ReadRecipe( tagElem.Tag, true, out tagElemTmp );
								if ( successfull )
								{
									switch( tagElemTmp.ValueType )
									{
										case TypeCode.Byte:			
											tagElemTmp.PlcValueByte	= PlcValueHelper.SetFlag( !this.Checked, m_BitFlag, tagElemTmp.PlcValueByte  ); 
											break;
										case TypeCode.UInt16:		
											tagElemTmp.PlcValueUInt16	= PlcValueHelper.SetFlag( !this.Checked, m_BitFlag, tagElemTmp.PlcValueUInt16 ); 
											break;
										case TypeCode.UInt32:		
											tagElemTmp.PlcValueUInt32	= PlcValueHelper.SetFlag( !this.Checked, m_BitFlag, tagElemTmp.PlcValueUInt32 ); 
											break;
										default:	
											throw new Exception("PlcCheckbox value type is wrong!");
									}

									successfull					= tag.Plc.WriteTag( tagElemTmp );
									if ( successfull )
									{
										// Toggles the shown state only after the PLC accepted the
										// write.
										Checked					= !Checked; 
									}
								}
							}
						}

						Cursor.Current							= Cursors.Default;
					}
				}
				else
				{
					this.Checked								= !Checked; 
				}
			}
		}

		/// <summary>
		/// Toggles the shown state locally without writing to any PLC.
		/// </summary>
		public void TestFlag()
		{
			Checked					= !Checked; 
		}


		/// <summary>
		/// Does nothing when InVisibility is None. In the hidden state it fills the client area
		/// with BackColor. In the designer it also draws a focus frame so the hidden control can
		/// still be found.
		/// </summary>
		protected override void OnPaintBackground( System.Windows.Forms.PaintEventArgs e )
		{
			if( m_InVisibility == InVisibilityState.None ) return; 

			if(	! Checked && m_InVisibility == InVisibilityState.FlagOff 
					||
				Checked && m_InVisibility == InVisibilityState.FlagOn )
			{
				using( SolidBrush backBrush		= new SolidBrush( this.BackColor ) )
					e.Graphics.FillRectangle	(  backBrush, this.ClientRectangle ); 
				if( this.Site != null && this.Site.DesignMode )
				{
					Rectangle	cp						= this.ClientRectangle;
					cp.Width				-= 1;
					cp.Height				-= 1;
					FocusFrame.DrawFocusRect	( e.Graphics, cp ); 
				}
			}
		}

		protected override void OnPaint(System.Windows.Forms.PaintEventArgs e)
		{
			// Example: with InVisibility FlagOn and Checked false, the gradient is drawn; with
			// Checked true, this block is skipped and OnPaintBackground has already filled the
			// area.
			if( m_InVisibility == InVisibilityState.None || (
				Checked && m_InVisibility == InVisibilityState.FlagOff 
				||
				!Checked && m_InVisibility == InVisibilityState.FlagOn )
				)
			{
				if( this.Enabled )
				{
					// Enabled and checked draws as Pushed, enabled and unchecked as Normal, and
					// disabled as Inactive.
					if( Checked ) 
						this.SetState( GradientDrawLib.GradientButtonState.Pushed ); 
					else 
						this.SetState( GradientDrawLib.GradientButtonState.Normal ); 
				}
				else
				{
					this.SetState( GradientDrawLib.GradientButtonState.Inactive ); 
				}
				base.OnPaint( e );
			}

			if( this.Site != null && this.Site.DesignMode && m_InVisibility != InVisibilityState.None )
			{
				Rectangle			cp						= this.ClientRectangle;
				cp.Width				-= 1;
				cp.Height				-= 1;
				FocusFrame.DrawFocusRect( e.Graphics, cp ); 
			}
		}

		public void TestDrawOffline()
		{
		}

		protected override void OnClick(EventArgs ev)
		{
			UserChangeOfValue();
			
			base.OnClick (ev);
		}

		protected override void OnKeyDown (System.Windows.Forms.KeyEventArgs e)
		{
			Keys	key		= e.KeyCode;

			// Enter and Space toggle through UserChangeOfValue whatever MapEnterToClick and
			// MapSpaceToClick say. base.OnKeyDown still runs afterwards and sets the KeyDown state
			// when those flags allow.
			if ( key == Keys.Enter || key == Keys.Space )
			{
				UserChangeOfValue();
				e.Handled		= true;
			}

		    base.OnKeyDown( e );
		}


		public byte BitFlag
		{
			get
			{
				return m_BitFlag; 
			}
			set
			{
				// Only bit numbers 0 to 31 are stored; for example, setting 40 keeps the previous
				// bit.
				if( value >= 0 && value < 32 )
					m_BitFlag			= value; 
			}
		}
		public bool Checked
		{
			get
			{
				// Exact comparison: any value other than 1.0, such as 0.5, reads as unchecked.
				if( m_Values[0] != 1.0 )
					return false;
				return true; 
			}
			set
			{
				bool			isChecked				= ( m_Values[0] == 1.0 );
				if( isChecked != value ) 
				{
					// The value is normalised to 1.0 or 0.0, and a repaint happens only on change.
					m_Values[0]			= value ? 1.0 : 0.0; 
					this.Invalidate();
				}
			}
		}
		public bool PushButtonLike
		{
			get
			{
				return m_PushButtonLike; 
			}
			set
			{
				m_PushButtonLike		= value; 
				this.Invalidate();
			}
		}
        public InVisibilityState InVisibility
        {
            get
            {
                return m_InVisibility;
            }
            set
            {
                m_InVisibility = value;
                this.Invalidate();
            }
        }
    }

}
