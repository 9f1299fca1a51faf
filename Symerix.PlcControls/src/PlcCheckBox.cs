using System;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;

using LandaDex ;
using Symerix.PlcDrivers;
using Symerix.Tagdatabase ;
using Symerix.PlcControls.Common;
using Symerix.WinControls;
using static LandaDex.Win32Kernel;
using static Symerix.PlcControls.Common.DesignTags;

namespace Symerix.PlcControls
{
	/// <summary>
    /// Represents a Windows  Checkbox-control that displays a check mark in a box 
    /// for binding to a flag in Symerix.PlcDriver.
    /// </summary>
	[PlcControl(true,PlcControlAttribute.ControlTypesEnum.Analog)]
	[DesignTimeVisible(true)]
    
    public class PlcCheckBox : PlcKeyboardBase
	{
		private const int CheckFrameSz = 16 ;
		private byte m_BitFlag = 0;
		private byte m_TextAlpha1 = 255 ;
		private Point[] CheckMarkPoints ;
		private int skipRefresh = 0 ;		//Set to 2 whem the FlagState is set. Prevents early parallell cyclic read of the FlagState before PLC is ready
        internal System.Drawing.ContentAlignment m_TextAlign = ContentAlignment.TopLeft;

		public event EventHandler CheckedStateChanged ;

#region  Constructor
        public PlcCheckBox()
            : base()
        {
			Size			= new Size(110,20);
			m_PlcReadOnly	= false;
			m_BitFlag		= 0;
			m_BorderStyle   = BorderStyle.None;
			m_FrameColor	= Color.Transparent;
			CreateCheckMark();
        }
#endregion

		public override void PlcRefresh()
		{
			// While skipRefresh is above zero each call only counts it down, so after a user write
			// the next two scans leave Checked alone.
			if (skipRefresh <= 0)	//When the plc state has been altered by user action in OnClick, wait two PlcScans before updating.
			{						//To make sure the Plc has time to alter the state of the flag, before we Read it back.
				TagElement PlcData = GetTagElement();
				if (PlcData != null)
				{
					bool FlagState = PlcControlsHelper.GetFlagState(m_BitFlag,PlcData);
					double newState ;
					if (FlagState)
						newState = 1 ;
					else
						newState = 0 ;

					// Value is compared as 1 or 0, so CheckedStateChanged fires only on a real
					// change and not on every scan.
					if (this.Value != newState)		//check if value has changed before updating the control.
					{
						this.Checked = FlagState;
						if (CheckedStateChanged != null)
							CheckedStateChanged(this,new EventArgs());
					}
				}
			}
			else
				skipRefresh-- ;
		}

		///this function runs when the user clicks (write back) the control.
        private void UserChangeOfValue()
        {
            // A read-only box ignores clicks and keys and still follows the controller through
            // PlcRefresh.
            if (m_PlcReadOnly)
                return;

            if (this.Tag is WinPlcControlTag)               //Tag contains DesingTimeBindings.
            {
                WinPlcControlTag controlTag = this.Tag as WinPlcControlTag;
                if (controlTag.Plc != null && controlTag.Plc.IsOnline)        //Check if there is a valid Plc communication channel
                {
                    // Two refreshes are skipped so the cyclic read does not put back the old bit
                    // before the controller has taken the write.
                    skipRefresh = 2 ;

                    Cursor.Current = Cursors.WaitCursor;    // be polite and inform the user to hold back on the mouse-button for a while

                    TagElement tag = new TagElement(controlTag.ControlTags[0]) ;	// a copy: the poller refreshes the database element meanwhile
                    if (tag.IsFlag)
                    {
                        // The value written is the inverse of the current state; Checked flips
                        // only after the controller accepts the write, so a failed write leaves
                        // the box as it was.
                        tag.PlcValueBool = !this.Checked;
                        bool success = controlTag.Plc.WriteFlag(tag);
                        if (success)
                        {
                            this.Checked = !Checked;
                            if (CheckedStateChanged != null)
                                CheckedStateChanged(this,new EventArgs());
                        }
                    }
                    else
                    {
                        TagElement newMemory;
                        // For a word tag the whole value is read fresh first, so the other bits
                        // keep the controller's current state and only m_BitFlag is changed.
                        bool success = controlTag.Plc.ReadRecipe(tag.Tag, true, out newMemory);
                        if (success)
                        {
                            switch(newMemory.ValueType)
                            {
                                case TypeCode.Byte:
                                    newMemory.PlcValueByte = PlcValueHelper.SetFlag(!this.Checked,m_BitFlag,newMemory.PlcValueByte) ;
                                    break;
                                case TypeCode.UInt16:
                                    newMemory.PlcValueUInt16 = PlcValueHelper.SetFlag(!this.Checked,m_BitFlag,newMemory.PlcValueUInt16) ;
                                    break;
                                case TypeCode.UInt32:
                                    newMemory.PlcValueUInt32 = PlcValueHelper.SetFlag(!this.Checked,m_BitFlag,newMemory.PlcValueUInt32) ;
                                    break;
                                default:
                                    // Only Byte, UInt16 and UInt32 can hold the bit; any other
                                    // type throws here, and the wait cursor set above stays on.
                                    throw new Exception("PlcCheckbox value type is wrong!");
                            }
                            success = controlTag.Plc.WriteTag(newMemory);
                            if(success)
                            {
                                this.Checked = !Checked;
                                if (CheckedStateChanged != null)
                                    CheckedStateChanged(this,new EventArgs());
                            }
                        }
                    }
                    Cursor.Current = Cursors.Default;
                }
            }
            else
            {
                this.Checked = !this.Checked;       // Experiment with pure C#-designer, not integrated with PlcEngine library.
            }
        }

		public void TestFlag()
		{	// This is for experiment, and testing from Unit Tests only
			Checked =! Checked ;
		}


#region  Windows Painting.
        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            this.CreateCheckMark();
            // Resizing moves the box centre, so the mark is rebuilt before the repaint.
            Invalidate() ;  // forces a repaint of the entire control !!
      }

        //Creates the Checkmark
        private void CreateCheckMark()
		{
			Rectangle checkFrame = new Rectangle(0,0,CheckFrameSz,CheckFrameSz);
			int Indent = 4 ;
			// The box is set 4 pixels in and centred on the height; with a height of 20 it starts
			// at y = 20/2 - 8 = 2.
			checkFrame.Offset(Indent,base.ClientRectangle.Height/2-(CheckFrameSz/2)) ;
			int x =  checkFrame.X ;
			int y =  checkFrame.Y ;

			// Offsets are relative to the box corner, so the mark must be rebuilt whenever the
			// height changes the box position.
			Point p1 =  new Point(x+2,y+4)	;	// Draw the Check Mark.
			Point p2 =  new Point(x+6,y+9)	;
			Point p3 =  new Point(x+12,y+2)	;
			Point p4 =  new Point(x+14,y+2)	;
			Point p5 =  new Point(x+6,y+15)	;

			CheckMarkPoints = new Point[] {p1, p2, p3, p4, p5};
		}


        protected override void OnPaint(System.Windows.Forms.PaintEventArgs e)
        {
			GradientDrawLib.SetDrawQuality(e.Graphics);

			e.Graphics.Clear(this.BackColor);
			Pen pen = new Pen(Color.DimGray,1.0f);
			Rectangle checkFrame = new Rectangle(0,0,CheckFrameSz,CheckFrameSz) ;
			// This must give the same position as CreateCheckMark (indent 4, half of CheckFrameSz
			// is 8), or the mark is drawn outside the box.
			checkFrame.Offset(4,base.ClientRectangle.Height/2-8) ;

			EasyGradientFill.Fill(e.Graphics,checkFrame,Color.LightGray,Color.White,EasyGradientFill.FillDirection.TopToBottom) ;
			e.Graphics.DrawRectangle(pen,checkFrame) ;
			pen.Dispose();

			if (Checked)
			{ 
				Brush redBrush = new SolidBrush(Color.Red);
				e.Graphics.FillPolygon(redBrush,this.CheckMarkPoints) ;
				redBrush.Dispose();
			}
			string text = this.Text ;
			Color foreColor = this.ForeColor ;
			Rectangle clientRectangle = base.ClientRectangle ;
			int checkMargin = 4 ;
			if (text.Length > 0)
			{
				StringFormat format = GradientDrawLib.GetStringFormat(this.m_TextAlign);
				// The caption starts 4 pixels right of the box; with the box at x = 4 and width
				// 16, Right is 20 and the text starts at x = 24.
				clientRectangle.Offset(checkFrame.Right + checkMargin , 0);
				clientRectangle.Width = clientRectangle.Width - checkFrame.Right ;
                using (Brush textBrush = new SolidBrush(foreColor))
                    e.Graphics.DrawString(text, base.Font, textBrush, clientRectangle, format);
			}
			if (this.m_BorderStyle != BorderStyle.None)
			{
				Rectangle clientRect	= base.ClientRectangle;
				this.DrawBorder(e.Graphics, clientRect);
			}
			if (this.Focused)
			{   // Draw Focus Frame	
				// The focus frame uses the caption rectangle, so it surrounds the text and not the
				// box; with no text it covers the whole client area.
				clientRectangle.Width -=  checkMargin+1 ;
				clientRectangle.Height -=  1 ;
				FocusFrame.DrawFocusRect(e.Graphics, clientRectangle);
			}

		}
#endregion
		//begin mouse handling.

        protected override void OnClick(System.EventArgs ev)
        {
            UserChangeOfValue();
            base.OnClick(ev);
        }

		protected override void OnKeyDown(System.Windows.Forms.KeyEventArgs e)
		{
			Keys key = e.KeyCode;
            if (key == Keys.Space || key == Keys.Enter)
            {
                UserChangeOfValue();
                // Space and Enter toggle like a click, and the key is marked handled.
                e.Handled = true;
            }
			base.OnKeyDown(e);
		}
		//end mouse handling.

#region  Properties
		public byte BitFlag
		{
			set
			{
				// A value of 32 or more is ignored without an error, so the last valid bit number
				// is kept; 31 is the top bit of a UInt32.
				if (value < 32)
					m_BitFlag = value ;
			}
			get
			{
				return m_BitFlag ;
			}
		}

		public bool Checked 
		{
			set 
			{
				// Only an exact 1 counts as checked; any other stored value reads as unchecked.
				bool isChecked = (this.m_Values[0] == 1) ? true : false ;
				if (isChecked != value)
				{
					if (value == true)
						this.m_Values[0] = 1 ;
					else
						this.m_Values[0] = 0 ;
					// Repaint only when the state actually changes.
					Invalidate() ;
				}
			}
			get
			{
				if (m_Values[0] == 1)
					return true ;
				else
					return false ;
			}
		}

		public byte TextAlpha1
		{  set 
			{
				m_TextAlpha1 = value ;
				this.Invalidate() ;
			}
			get 
			{	//note that we have to define a Get too (if we want the designer to work) ! 
				return m_TextAlpha1 ;
			}
		}

		public ContentAlignment TextAlign
		{
			set	
			{
				m_TextAlign = value ;
				this.Invalidate() ;
			}
			get
			{
				return m_TextAlign ;
			}
		}

		#endregion Properties
	}
}
