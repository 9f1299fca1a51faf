/*
 * Shows a PLC flag bit as one of two images and toggles it on a click or on Return or Space.
 * PlcRefresh reads the bit selected by BitFlag from the control's tag and updates Checked, raising
 * CheckedStateChanged when the state differs. UserChangeOfValue writes the inverted state in one
 * of two ways: directly for a flag tag, or by reading the tag and setting the bit in a byte, word
 * or double word before writing it back. After a write, skipRefresh makes the next two PlcRefresh
 * calls do nothing, so a value polled before the write cannot flip the state back. Without a
 * WinPlcControlTag in Tag, a click only toggles the local state.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

using Symerix.Tagdatabase;
using LandaDex;
using Symerix.WinControls;
using Symerix.PlcControls.Common;
using static Symerix.PlcControls.Common.DesignTags;

namespace Symerix.PlcControls
{
	/// <summary>
	/// Control to display and set a PLC flag bit. Same as a checkbox. Only change of image allowed.
	/// </summary>
	[DesignTimeVisible(true)]
	[PlcControlAttribute(true, PlcControlAttribute.ControlTypesEnum.UserPlc_Control)]
	public class PlcImageFlag : Symerix.PlcControls.PlcKeyboardBase
	{
		/// <summary>
		/// Bit index inside the tag value, kept in the range 0 to 31 by the BitFlag setter; used
		/// both for reading and for the byte, word and double word write path.
		/// </summary>
		byte		m_BitFlag;
		Image 		m_ImageOff;
		Image		m_ImageOn;
		byte 		m_TextAlpha1 = 255;
		internal ContentAlignment m_TextAlign = ContentAlignment.TopLeft;
		/// <summary>
		/// Number of PlcRefresh calls still to ignore; set to 2 before a write and counted down by
		/// each skipped refresh.
		/// </summary>
		int			skipRefresh;
	
		public PlcImageFlag()
		{
			Size = new Size(32,32);
			m_PlcReadOnly = false;
			m_BitFlag = 0;
			m_BorderStyle = BorderStyle.None;
			m_FrameColor = Color.Transparent;
			m_ImageOff = null;
			m_ImageOn = null;
		}	

		//--------------------
		//--------------------
		// External methods
		//--------------------
		//--------------------

		// State/value model
		//------------------
		public byte BitFlag
		{
			get { return m_BitFlag; }
			set 
			{ 
				// Values of 32 and above are ignored without error and the previous index stays;
				// 31 is the top bit of a UInt32.
				if(value < 32)
					m_BitFlag = value; 
			}
		}

		public bool Checked
		{
			// Checked is true only when the stored value is exactly 1.0; any other value reads as
			// unchecked.
			get {return ((m_Values[0] == 1) ? true : false); }
			set 
			{ 
				bool isChecked = (m_Values[0]== 1) ? true : false;
				// Repaints only on a real change, and never raises CheckedStateChanged itself; the
				// callers that need the event raise it.
				if(isChecked != value)
				{
					m_Values[0] = value ? 1.0 : 0.0;
					Invalidate();
				}
 			 }
		}
		public byte TextAlpha1
		{
			get {return m_TextAlpha1;}
			set 
			{ 
				m_TextAlpha1 = value;
				Invalidate();
			}
		} 
		
		public Image ImageOff
		{
			get {return m_ImageOff;}
			set 
			{ 
				m_ImageOff = value; 
				Invalidate();
			}
		} 

		public Image ImageOn
		{
			get {return m_ImageOn;}
			set 
			{ 
				m_ImageOn = value; 
				Invalidate();
			}
		} 

		public ContentAlignment TextAlign
		{
			get {return m_TextAlign;}
			set 
			{
				m_TextAlign = value;
				Invalidate();
			}
		}


		// Runtime Plc interaction
		//------------------------
		public event System.EventHandler CheckedStateChanged;

		public override void PlcRefresh()
		{
			if(skipRefresh <= 0)
			{
				TagElement tag = GetTagElement();
				if(null != tag)
				{
					bool plcChecked = PlcControlsHelper.GetFlagState(m_BitFlag, tag);
					double currentValue = plcChecked ? 1.0 : 0.0;
					// Only a change from the shown state updates Checked and raises the event, so
					// steady polling stays quiet.
					if(currentValue != Value)
					{
						Checked = plcChecked;
						if(null != CheckedStateChanged)
							CheckedStateChanged(this, new EventArgs());
					}
				}
			}
			else
				skipRefresh--;
		}

		private void UserChangeOfValue()
		{
			if(!m_PlcReadOnly)
			{
				if( this.Tag is WinPlcControlTag ) // Not design mode
				{
					WinPlcControlTag tag = this.Tag as WinPlcControlTag;
					if(tag.Plc != null && tag.Plc.IsOnline)
					{
						skipRefresh = 2;
						Cursor.Current = Cursors.WaitCursor;
						TagElement tagElement = new TagElement(tag.ControlTags[0]);	// a copy: the poller refreshes the database element meanwhile
						if( tagElement.IsFlag )
						{
							// A flag tag takes the new state as a bool; the local state flips only
							// if WriteFlag reports success.
							tagElement.PlcValueBool = !this.Checked;
							if(tag.Plc.WriteFlag(tagElement))
							{
								this.Checked = !Checked;
								if(null != CheckedStateChanged)
									CheckedStateChanged(this, new EventArgs());
							}
						}
						else
						{
							// For a non-flag tag, the current value is read first so the other
							// bits are kept; the out parameter replaces the copy made above with
							// the element that was read.
							if(tag.Plc.ReadRecipe(tagElement.Tag, true, out tagElement))
							{
								switch(tagElement.ValueType)
								{
										// UINT8 (BYTE)
									case TypeCode.Byte:
										tagElement.PlcValueByte = PlcValueHelper.SetFlag(!Checked, m_BitFlag, tagElement.PlcValueByte);
										break;
									case TypeCode.UInt16:
										tagElement.PlcValueUInt16 = PlcValueHelper.SetFlag(!Checked, m_BitFlag, tagElement.PlcValueUInt16);
										break;
									case TypeCode.UInt32:
										tagElement.PlcValueUInt32 = PlcValueHelper.SetFlag(!Checked, m_BitFlag, tagElement.PlcValueUInt32);
										break;
									// Any other value type, such as a signed or floating point
									// one, throws.
									default:
										throw new Exception("PlcCheckbox value type is wrong!");
								}
								if(tag.Plc.WriteTag(tagElement))
								{
									this.Checked = !Checked;
									if(null != CheckedStateChanged)
										CheckedStateChanged(this, new EventArgs());
								}
							}
						}
						Cursor.Current = Cursors.Default;
					}
				}
				else
				{
					// With no PLC tag attached (design mode), the state toggles locally without
					// raising CheckedStateChanged.
					Checked = !Checked;
				}
			}
		}

		public void TestFlag()
		{
			// Toggles only the local state: nothing is written to the PLC and no event is raised.
			Checked = !Checked;
		}

		protected override void OnResize(EventArgs e)
		{
			base.OnResize (e);
			Invalidate();
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			GradientDrawLib.SetDrawQuality(e.Graphics);
			e.Graphics.Clear(this.BackColor);
			GraphicsUnit grUnit = GraphicsUnit.Pixel;
			Rectangle rect = ClientRectangle;
			// The image area is a square as wide as the control; for a 32 by 48 control the image
			// fills the top 32 by 32 pixels.
			rect.Height = rect.Width;
			
			if(Checked)
			{
				if(m_ImageOn != null)
				{
					Rectangle imageOnRect = new Rectangle(0, 0, m_ImageOn.Width, m_ImageOn.Height);  // Natual size of image
					// The whole source image is scaled into the square area.
					e.Graphics.DrawImage(m_ImageOn, rect, imageOnRect, grUnit);
				}
			}
			else
			{
				if(m_ImageOff != null)
				{
					Rectangle imageOffRect = new Rectangle(0, 0, m_ImageOff.Width, m_ImageOff.Height);  // Natual size of image
					e.Graphics.DrawImage(m_ImageOff, rect, imageOffRect, grUnit);
				}
			}


			// Draw text if an image is shown for the current state
			Rectangle myRect = this.ClientRectangle;
			string myText = this.Text;
			Color myTextColor = ForeColor;

			int FocusOffset = 4;

			if(myText.Length > 0)
			{	
				// Text is drawn only when an image exists for the current state.
				if( Checked && m_ImageOn != null ||
					!Checked && m_ImageOff != null )
				{
					StringFormat format = GradientDrawLib.GetStringFormat(m_TextAlign);
					Rectangle textRect = this.ClientRectangle;
					using (SolidBrush textBrush = new SolidBrush(myTextColor))
						e.Graphics.DrawString(myText, this.Font, textBrush, textRect, format);
				}
			}
			if(m_BorderStyle != BorderStyle.None)
				DrawBorder( e.Graphics, this.ClientRectangle);

			// Focus rect
			if(this.Focused || (Site != null && Site.DesignMode))
			{
				// In design mode the frame loses one pixel of width; at runtime it also leaves
				// FocusOffset free at the right, so a width of 32 becomes 27.
				if(Site != null && Site.DesignMode)
					myRect.Width-=1;
				else
					myRect.Width-=(FocusOffset+1);
				myRect.Height-=1;
				FocusFrame.DrawFocusRect(e.Graphics, myRect);
			}
		}

		protected override void OnClick(EventArgs ev)
		{
			// The toggle attempt runs before base.OnClick, so Click subscribers see the state
			// after the write.
			UserChangeOfValue();
			base.OnClick (ev);
		}

		protected override void OnKeyDown(KeyEventArgs e)
		{
			Keys keys = e.KeyCode;
			// Only Return and Space toggle the flag and mark the key as handled; all other keys
			// pass through unchanged.
			if (keys != Keys.Return && keys != Keys.Space)
			{
			}
			else
			{
				UserChangeOfValue();
				e.Handled = true;
			}
			base.OnKeyDown (e);
		}
	}
}
