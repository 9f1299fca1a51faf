using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Reflection;

namespace Symerix.WinControls.Input
{
	#region NumericKeyboardBox

	/// <summary>
	/// Summary description for NumericKeyboardBox.
	/// </summary>
	[System.ComponentModel.DesignTimeVisible(false)]
	public partial class NumericKeyboardBox : System.Windows.Forms.UserControl, PopupComponent.IPopupNumericControl, PopupComponent.IPopupUserControl
	{
		/// <summary>
		/// Defaults to Cancel, so a popup hidden without confirming reports Cancel.
		/// </summary>
		DialogResult	m_DlgResult = DialogResult.Cancel;
		Color			mDisplayBack = Color.White;
		Color			mDisplayFore = Color.Black;

		public NumericKeyboardBox()
		{
			InitializeComponent();

			// The dot key shows the same decimal character the spinbox parses with.
			btnDot.LabelText1 = NumericSpinbox.DecimalChar;
	
			mDisplayBack = nmSpinbox1.BackColor;
			mDisplayFore = nmSpinbox1.ForeColor;
		}

		#region OnPaint

		protected override void OnPaint(System.Windows.Forms.PaintEventArgs e)
		{
			base.OnPaint(e);

			Pen PenForBox = new Pen(System.Drawing.Color.Gray, 1);
			e.Graphics.DrawRectangle(PenForBox, 2, 2, (this.Width - 4), this.Height - 4);
			// The separator is placed relative to the spinbox height, so it moves with the
			// display.
			e.Graphics.DrawLine(PenForBox, 2, 6 + nmSpinbox1.Height, this.Width - 3, 6 + nmSpinbox1.Height);
			PenForBox.Dispose();

		}
		#endregion
		#region IPopupNumericControl Members

		public bool AcceptPopupClosing()
		{
			// Closing is always allowed; no limit check runs when the popup is closed from
			// outside.
			return true;
		}
		#endregion
		#region DoClose

	    void DoClose(DialogResult aDlgResult)
		{
			// The result is stored before the parent is hidden, so code reacting to the hide sees
			// the final result. Without a parent, only the result is recorded.
			DlgResult = aDlgResult;
			if(this.Parent != null)
	 			this.Parent.Hide();
		}
		#endregion

		#region NumbericKeyboardBox_KeyDown

		private void NumericKeyboardBox_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			// cancel - keyup consumed by sub controls

			if (e.KeyCode == Keys.Escape) 
			{
				e.Handled = true;
				DoClose(DialogResult.Cancel);	
			}
			else if (e.KeyCode == Keys.Enter) 
			{
				// Enter is consumed even when validation fails. The popup then stays open with the
				// current value.
				e.Handled = true;
				// check for valid value before ending dialog
				if(ValidateValue())
				{
					DoClose(DialogResult.OK);	
				}
			}
		}
		#endregion 

		#region NumericKeyUpDown

		/// <summary>
		/// Handles keyboard keys, which don't get passed to the buttons click events
		/// </summary>
		private void NumericKeyboardBox_KeyUpDownEvent(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			// cancel - keyup consumed by sub controls
			if (e.KeyCode == Keys.Escape) 
			{
				e.Handled = true;
				DoClose(DialogResult.Cancel);	 
			}
				// ignore modified keys
			else if(!e.Shift)
			{
				switch(e.KeyCode)
				{
					// part of the ascii codes
					// need to be declared, so that the parent can accept them via button clicks
					// handle all digits
					case Keys.NumPad0:
					case Keys.D0:
					{
						OnNumberKeyPressed('0');
						break;
					}
					case Keys.NumPad1:
					case Keys.D1:
					{
						OnNumberKeyPressed('1');
						break;
					}
					case Keys.NumPad2:
					case Keys.D2:
					{
						OnNumberKeyPressed('2');
						break;
					}
					case Keys.NumPad3:
					case Keys.D3:
					{
						OnNumberKeyPressed('3');
						break;
					}
					case Keys.NumPad4:
					case Keys.D4:
					{
						OnNumberKeyPressed('4');
						break;
					}
					case Keys.NumPad5:
					case Keys.D5:
					{
						OnNumberKeyPressed('5');
						break;
					}
					case Keys.NumPad6:
					case Keys.D6:
					{
						OnNumberKeyPressed('6');
						break;
					}
					case Keys.NumPad7:
					case Keys.D7:
					{
						OnNumberKeyPressed('7');
						break;
					}
					case Keys.NumPad8:
					case Keys.D8:
					{
						OnNumberKeyPressed('8');
						break;
					}
					case Keys.NumPad9:
					case Keys.D9:
					{
						OnNumberKeyPressed('9');
						break;
					}
					case Keys.Decimal: // decimal point on keyboard
						// A decimal point is only accepted when decimals are allowed, as SetLimits
						// also hides the dot key when MaxDecimals is zero.
						if (MaxDecimals > 0)
						OnNumberKeyPressed(Convert.ToChar(NumericSpinbox.DecimalChar));
					break;
					case Keys.Return:
					case Keys.Space:
					{
						// prevent default behaviour
						e.Handled = true;

						// if it's a .NET 2.0 action 
						// and OK this time (input valid)
						// end the dialog, send value back
						if(LandaDex.Win32Kernel.FullFramework() &&
							(e.KeyCode != Keys.Space))
						{
							if(ValidateValue())
							{
								DoClose(DialogResult.OK);
							}
							break;
						}

						// Invoke the click event of the sender
						// if it's a keyboard control
						// Space and Enter are the button keys then
						if(sender is ButtonKeyboardBase)
						{
							ButtonKeyboardBase aBtn = sender as ButtonKeyboardBase;
							if(aBtn == null)
								break;
							{
								// Space or Enter on a keypad button runs that button's Click
								// handler through reflection. If no "Click" field exists on
								// ButtonKeyboardBase, the key does nothing.
								FieldInfo aFI = 
									typeof(ButtonKeyboardBase).GetField("Click", 
									BindingFlags.Public |
									BindingFlags.NonPublic | 
									BindingFlags.Instance);
								if(aFI == null)
									break;
								(aFI.GetValue(aBtn) as System.EventHandler)
									(aBtn, new EventArgs());
							}
						}
					}
					break;
					case Keys.Back:
					{
						// delete last character
						OnNumberKeyPressed(Convert.ToChar(Keys.Back));
					}
					break;
					// all other keys are consumed
					case Keys.Delete:
					{
						// declared here
						// to prevent the multiselect behaviour of text box
						// clear the display
						e.Handled = true;
						// Delete clears the whole display rather than one character.
						btnClear_Click(this, new EventArgs());
						break;
					}
					// Both Add and Subtract toggle the sign rather than set it, so pressing minus
					// on a negative value makes it positive.
					case Keys.Add:
					{
						// plus back
						btnPlusMinus_Click(this, new EventArgs());
						break;
					}
					case Keys.Subtract:
					{
						// minus back
						btnPlusMinus_Click(this, new EventArgs());
						break;
					}
					default:
					break;
				};
			}
		}
		#endregion

		#region Buttons/Events
		#region btnZero

		private void btnZero_Click(object sender, System.EventArgs e)
		{
			OnNumberKeyPressed('0');
		}
		#endregion
		#region btnOne

		private void btnOne_Click(object sender, System.EventArgs e)
		{
			OnNumberKeyPressed('1');
		}
		#endregion
		#region btnTwo

		private void btnTwo_Click(object sender, System.EventArgs e)
		{
			OnNumberKeyPressed('2');
		}
		#endregion
		#region btnThree

		private void btnThree_Click(object sender, System.EventArgs e)
		{
			OnNumberKeyPressed('3');
		}
		#endregion
		#region btnFour

		private void btnFour_Click(object sender, System.EventArgs e)
		{
			OnNumberKeyPressed('4');
		}
		#endregion
		#region btnFive

		private void btnFive_Click(object sender, System.EventArgs e)
		{
			OnNumberKeyPressed('5');
		}
		#endregion
		#region btnSix

		private void btnSix_Click(object sender, System.EventArgs e)
		{
			OnNumberKeyPressed('6');
		}
		#endregion
		#region btnSeven

		private void btnSeven_Click(object sender, System.EventArgs e)
		{
			OnNumberKeyPressed('7');
		}
		#endregion
		#region btnEight

		private void btnEight_Click(object sender, System.EventArgs e)
		{
			OnNumberKeyPressed('8');
		}
		#endregion
		#region btnNine

		private void btnNine_Click(object sender, System.EventArgs e)
		{
			OnNumberKeyPressed('9');
		}
		#endregion
		#region btnDot

		private void btnDot_Click(object sender, System.EventArgs e)
		{
			OnNumberKeyPressed(Convert.ToChar(NumericSpinbox.DecimalChar));
		}
		#endregion
		#region btnPlusMinus

		private void btnPlusMinus_Click(object sender, System.EventArgs e)
		{
			// get the display value as double

			double aValueDouble = nmSpinbox1.DisplayValue;
			double aValueNev;
			
			// get 2 * value, subtract it
			aValueNev = aValueDouble;
			// Negating by subtracting the value twice from itself, e.g. 3 - 3 - 3 = -3, and -2.5 +
			// 2.5 + 2.5 = 2.5. Zero stays zero.
			aValueNev -= aValueDouble;
			aValueNev -= aValueDouble;

			nmSpinbox1.DisplayValue = aValueNev;
			// The result of the check is not used here. Closing depends on it only on Enter and
			// the OK key.
			ValidateValue();
		}
		#endregion

		#region btnClear

		private void btnClear_Click(object sender, System.EventArgs e)
		{
			nmSpinbox1.Clear();
		}
		#endregion
		#region btnBack

		private void btnBack_Click(object sender, System.EventArgs e)
		{
			OnNumberKeyPressed(Convert.ToChar(Keys.Back));
		}
		#endregion
		#region btnEqual (OK)

		private void btnEqual_Click(object sender, System.EventArgs e)
		{
			// accept value, hide
			// check for valid value before ending dialog
			if(ValidateValue())
			{
				// close
				DoClose(DialogResult.OK);
			}

		}
		#endregion

		#region bnCancel Click

		private void bnCancel_Click(object sender, System.EventArgs e)
		{
			// cancel calculation, close
			DoClose(DialogResult.Cancel);
		}
		#endregion
		#endregion
		#region OnNumberKeyPressed

		/// <summary>
		/// Decides what to do with the input
		/// </summary>
		/// <param name="aKeyChar"></param>
		void OnNumberKeyPressed(char aKeyChar)
		{
			if(aKeyChar == Convert.ToChar(Keys.Back))
			{
				// cut off last digit first, if it's a backspace
				double aValueDouble = nmSpinbox1.DisplayValue;
				// Backspace trims the last character of the value's default string form, e.g. 125
				// becomes "12". The shorter text is stored only if ValidateInput accepts it and it
				// converts; otherwise the old value stays.
				string aVal = aValueDouble.ToString();
				
				if(aVal.Length > 0)
				{
					// check next value if still valid
					aVal = aVal.Remove(aVal.Length - 1, 1);
					try {
						 if(NumericSpinbox.ValidateInput(aVal, NumericSpinbox.DecimalChar, MaxDecimals))
							nmSpinbox1.DisplayValue = Convert.ToDouble(aVal);
					}catch(Exception)
					{
						// old value here
					}
				}
			}
			// add a num key value
			// to the display value and validate it
			nmSpinbox1.AddChar(aKeyChar);
			ValidateValue();
		}
		#endregion

		#region ValidateValue

		/// <summary>
		/// Performs the limit check
		/// </summary>
		bool ValidateValue()
		{
			// Only the spinbox decides validity against Minimum, Maximum and MaxDecimals.
			bool aOK = false;
			if (nmSpinbox1.ValidateValue())
			{
				// value make sense, nothing to do here
				aOK = true;
			}

			return aOK;
		}
		#endregion
		#region SetLimits
		public void SetLimits(double aMin, double aMax, int aMaxDecimals, bool aFakeDecimals)
		{
			this.FakeDecimals = aFakeDecimals;
			MaxDecimals = aMaxDecimals;

			Minimum = aMin;
			Maximum = aMax;

			if(MaxDecimals == 0)
				btnDot.Visible = false;
			else
				btnDot.Visible = true;
		}

		#endregion

		#region Properties
#region FakeDecimals

		public bool FakeDecimals
		{
			set
			{
				nmSpinbox1.FakeDecimals = value;
			}
			get
			{
				return nmSpinbox1.FakeDecimals;
			}
		}

#endregion
#region Value
		/// <summary>
		/// The limit, decimal and value properties only forward to the spinbox and hold no state of
		/// their own.
		/// </summary>
		public double Value
		{
			set
			{
				nmSpinbox1.Value = value;
			}
			get
			{
				return nmSpinbox1.Value;
			}
		}
		#endregion

		#region MaxDecimals
		public int MaxDecimals
		{
			set
			{
				nmSpinbox1.MaxDecimals = value;
			}
			get
			{
				return nmSpinbox1.MaxDecimals;
			}
		}

		#endregion
		#region Minimum/Maximum

		public double Minimum
		{
			set
			{
				nmSpinbox1.Minimum = value;
			}
			get
			{
				return nmSpinbox1.Minimum;
			}
		}
		public double Maximum
		{
			set
			{
				nmSpinbox1.Maximum = value;
			}
			get
			{
				return nmSpinbox1.Maximum;
			}
		}
		#endregion

		#region DlgResult

		public DialogResult DlgResult
		{
			set
			{
				m_DlgResult = value;
			}
			get
			{
				return m_DlgResult;
			}
		}
		#endregion
		#endregion
	}
	#endregion
}
