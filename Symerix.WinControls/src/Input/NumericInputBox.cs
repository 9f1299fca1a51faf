/*
 * A popup numeric keypad: a spinbox holds the typed value, and buttons beside it insert the
 * decimal separator, flip the sign, cancel or confirm. A click and an Enter or Space key-up on a
 * button both route into the same click handler. The OK paths validate the spinbox first, then
 * DoClose records the DialogResult and hides the parent container. The limit and value properties
 * pass straight through to the spinbox. The caller reads DlgResult once the parent is hidden to
 * tell OK from Cancel.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Symerix.WinControls.PopupComponent;
using System.Globalization;

namespace Symerix.WinControls.Input {
	/// <summary>
	/// Summary description for NumericInputBox.
	/// </summary>
	[DesignTimeVisible(false)]
	public class NumericInputBox : System.Windows.Forms.UserControl, IPopupNumericControl, IPopupUserControl {
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;
		private ImageButton bnCancel;
		private ImageButton bnOK;
		private NumericSpinbox nmSpinbox1;
		/// <summary>
		/// Starts as Cancel, so any close without OK reads as Cancel.
		/// </summary>
		private System.Windows.Forms.DialogResult m_DlgResult = DialogResult.Cancel;
		private TextButton bnDecimal;
		private TextButton bnPlusMinus;

		/// <summary>
		/// Both settings below must come after InitializeComponent, which sets the label to "." and
		/// up/down keys to Nothing; running them earlier would let the designer values win.
		/// </summary>
		public NumericInputBox() {
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();

			// Replaces the designer's "." with the current culture's separator, e.g. "," on
			// cultures that use a comma.
			bnDecimal.LabelText1  = NumberFormatInfo.CurrentInfo.NumberDecimalSeparator;
			// Arrow keys willen wel...
			nmSpinbox1.KeyUpDownBehaviour = NumericSpinbox.KeyBehaviour.Incrediment;
		}

		#region Overrides
		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing ) {
			// Child components are released only on an explicit Dispose, not when called from a
			// finalizer.
			if( disposing )	{
				if( components != null ) components.Dispose();
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() 
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(NumericInputBox));
			this.bnPlusMinus = new TextButton();
			this.bnDecimal = new TextButton();
			this.nmSpinbox1 = new NumericSpinbox();
			this.bnOK = new ImageButton();
			this.bnCancel = new ImageButton();
			((System.ComponentModel.ISupportInitialize)(this.nmSpinbox1)).BeginInit();
			this.SuspendLayout();
			// 
			// bnPlusMinus
			// 
			this.bnPlusMinus.BackColor = System.Drawing.Color.LightGray;
			this.bnPlusMinus.LabelText1 = "±";
			this.bnPlusMinus.Location = new System.Drawing.Point(41, 27);
			this.bnPlusMinus.Name = "bnPlusMinus";
			this.bnPlusMinus.Size = new System.Drawing.Size(36, 36);
			this.bnPlusMinus.TabIndex = 2;
			this.bnPlusMinus.TextAlign = System.Drawing.ContentAlignment.TopCenter;
			this.bnPlusMinus.Click += new System.EventHandler(this.bnPlusMinus_Click);
			this.bnPlusMinus.KeyUp += new System.Windows.Forms.KeyEventHandler(this.bnPlusMinus_KeyUp);
			// 
			// bnDecimal
			// 
			this.bnDecimal.BackColor = System.Drawing.Color.LightGray;
			this.bnDecimal.LabelText1 = ".";
			this.bnDecimal.Location = new System.Drawing.Point(2, 27);
			this.bnDecimal.Name = "bnDecimal";
			this.bnDecimal.Size = new System.Drawing.Size(36, 36);
			this.bnDecimal.TabIndex = 1;
			this.bnDecimal.TextAlign = System.Drawing.ContentAlignment.TopCenter;
			this.bnDecimal.Click += new System.EventHandler(this.bnComma_Click);
			this.bnDecimal.KeyUp += new System.Windows.Forms.KeyEventHandler(this.bnDecimal_KeyUp);
			// 
			// nmSpinbox1
			// 
			this.nmSpinbox1.AutoValidate = System.Windows.Forms.AutoValidate.EnableAllowFocusChange;
			this.nmSpinbox1.FakeDecimals = false;
			this.nmSpinbox1.Increment = 1D;
			this.nmSpinbox1.KeyEnterBehaviour = Symerix.WinControls.Input.NumericSpinbox.KeyBehaviour.Nothing;
			this.nmSpinbox1.KeyLeftRightBehaviour = Symerix.WinControls.Input.NumericSpinbox.KeyBehaviour.Nothing;
			this.nmSpinbox1.KeyUpDownBehaviour = Symerix.WinControls.Input.NumericSpinbox.KeyBehaviour.Nothing;
			this.nmSpinbox1.Location = new System.Drawing.Point(18, 3);
			this.nmSpinbox1.MaxDecimals = 0;
			this.nmSpinbox1.Maximum = 65535;
			this.nmSpinbox1.Minimum = 0;
			this.nmSpinbox1.Name = "nmSpinbox1";
			this.nmSpinbox1.Prefix = "";
			this.nmSpinbox1.Size = new System.Drawing.Size(118, 21);
			this.nmSpinbox1.Suffix = "";
			this.nmSpinbox1.TabIndex = 0;
			this.nmSpinbox1.TextBackColor = System.Drawing.SystemColors.Window;
			this.nmSpinbox1.TextFont = new System.Drawing.Font("Tahoma", 9F);
			this.nmSpinbox1.TextForeColor = System.Drawing.SystemColors.WindowText;
			this.nmSpinbox1.Value = 0;
			// 
			// bnOK
			// 
			this.bnOK.BackColor = System.Drawing.Color.WhiteSmoke;
			this.bnOK.BitmapImage = ((System.Drawing.Bitmap)(resources.GetObject("bnOK.BitmapImage")));
			this.bnOK.LabelText = "";
			this.bnOK.Location = new System.Drawing.Point(119, 27);
			this.bnOK.Name = "bnOK";
			this.bnOK.Size = new System.Drawing.Size(36, 36);
			this.bnOK.StretchMode = false;
			this.bnOK.TabIndex = 4;
			this.bnOK.Click += new System.EventHandler(this.bnOK_Click);
			this.bnOK.KeyUp += new System.Windows.Forms.KeyEventHandler(this.bnOK_KeyUp);
			// 
			// bnCancel
			// 
			this.bnCancel.BackColor = System.Drawing.Color.WhiteSmoke;
			this.bnCancel.BitmapImage = ((System.Drawing.Bitmap)(resources.GetObject("bnCancel.BitmapImage")));
			this.bnCancel.LabelText = "";
			this.bnCancel.Location = new System.Drawing.Point(80, 27);
			this.bnCancel.Name = "bnCancel";
			this.bnCancel.Size = new System.Drawing.Size(36, 36);
			this.bnCancel.StretchMode = false;
			this.bnCancel.TabIndex = 3;
			this.bnCancel.Click += new System.EventHandler(this.bnCancel_Click);
			this.bnCancel.KeyUp += new System.Windows.Forms.KeyEventHandler(this.bnCancel_KeyUp);
			// 
			// NumericInputBox
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.AutoValidate = System.Windows.Forms.AutoValidate.Disable;
			this.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(0)), ((System.Byte)(192)), ((System.Byte)(192)));
			this.Controls.Add(this.bnPlusMinus);
			this.Controls.Add(this.bnDecimal);
			this.Controls.Add(this.nmSpinbox1);
			this.Controls.Add(this.bnOK);
			this.Controls.Add(this.bnCancel);
			this.Name = "NumericInputBox";
			this.Size = new System.Drawing.Size(158, 66);
			this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.NumericInputBox_KeyDown);
			((System.ComponentModel.ISupportInitialize)(this.nmSpinbox1)).EndInit();
			this.ResumeLayout(false);

		}
		#endregion
		#endregion

		protected override void OnPaint(PaintEventArgs e) {
			base.OnPaint (e);
			System.Drawing.Pen pen = new System.Drawing.Pen(Color.Gray,1);
			// For the 158x66 design size the border runs from (2,2) and is 154x62 pixels.
			e.Graphics.DrawRectangle(pen,2,2,this.Width-4,this.Height-4);
			pen.Dispose();
		}

		#region IPopupControl Members

		/// <summary>
		/// The popup may always close.
		/// </summary>
		public bool AcceptPopupClosing() {
			return true;
		}
		#endregion

		private void DoClose(DialogResult aDlgResult) {
			// The result is stored before the parent is hidden, so code reacting to the hide reads
			// the final result. With no parent, only the result changes.
			DlgResult = aDlgResult;
			if(this.Parent != null) this.Parent.Hide();
		}

		/// <summary>
		/// Escape is tested before the Shift check, so Shift+Escape also cancels.
		/// </summary>
		private void NumericInputBox_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e) {
			if(e.KeyCode==Keys.Escape) {
				e.Handled=true;
				DoClose(DialogResult.Cancel);
			}
			else if(!e.Shift) {
				switch(e.KeyCode) {
				case Keys.Enter:
					e.Handled= true;
					// Enter is always consumed, but the box closes only when the value validates,
					// otherwise it stays open. Shift+Enter does nothing here.
					if( nmSpinbox1.ValidateValue() ) DoClose(DialogResult.OK);
					break;
				}
			}
		}

		private void bnOK_Click(object sender, System.EventArgs e) {
			// If validation fails, the box stays open and DlgResult keeps its previous value.
			if( nmSpinbox1.ValidateValue() ) DoClose(DialogResult.OK);
		}

		private void bnCancel_Click(object sender, System.EventArgs e) {
			// Cancel closes without validating, so an invalid entry never blocks it.
			DoClose(DialogResult.Cancel);
		}

		private void bnComma_Click(object sender, System.EventArgs e) {
			// Inserts the spinbox's own DecimalChar through AddChar, the same way a typed
			// character would be added.
			nmSpinbox1.AddChar(Convert.ToChar(NumericSpinbox.DecimalChar));
		}

		private void bnPlusMinus_Click(object sender, System.EventArgs e) {
			double d = nmSpinbox1.DisplayValue;
			// Subtracting the value from itself and then once more negates it, e.g. 3 - 3 - 3 =
			// -3. It writes DisplayValue directly instead of going through Value.
			d = d -d - d;
			// Zero stays zero (0 - 0 - 0 = 0), so pressing the sign button on an empty value shows
			// no change.
			nmSpinbox1.DisplayValue = d;
		}

		private void bnOK_KeyUp(object sender, System.Windows.Forms.KeyEventArgs e) {
			// Enter or Space on a focused button acts like a click.
			if(e.KeyCode == Keys.Enter || e.KeyCode == Keys.Space) {
				e.Handled=true;
				bnOK_Click(sender,new EventArgs());
			}
		}

		private void bnCancel_KeyUp(object sender, System.Windows.Forms.KeyEventArgs e) {
			if(e.KeyCode == Keys.Enter || e.KeyCode == Keys.Space) {
				e.Handled=true;
				bnCancel_Click(sender,new EventArgs());
			}
		}

		private void bnPlusMinus_KeyUp(object sender, System.Windows.Forms.KeyEventArgs e) {
			if(e.KeyCode == Keys.Enter || e.KeyCode == Keys.Space) {
				e.Handled=true;
				bnPlusMinus_Click(sender,new EventArgs());
			}
		}

		/// <summary>
		/// Follows the same Enter/Space pattern as the other buttons, routed to the decimal
		/// handler.
		/// </summary>
		private void bnDecimal_KeyUp(object sender, System.Windows.Forms.KeyEventArgs e) {
			if(e.KeyCode == Keys.Enter || e.KeyCode == Keys.Space) {
				e.Handled=true;
				bnComma_Click(sender,new EventArgs());
			}
		}

		/// <summary>
		/// The decimal settings go to the spinbox before the range, so the new Minimum and Maximum
		/// are applied under the new decimal rules; Invalidate then repaints this control and its
		/// border.
		/// </summary>
		public void SetLimits(double aMin, double aMax, int aMaxDecimals, bool aFakeDecimals) {
			FakeDecimals = aFakeDecimals;
			MaxDecimals = aMaxDecimals;
			Minimum = aMin;
			Maximum = aMax;
			Invalidate();
		}


		public bool FakeDecimals
		{
			get {return nmSpinbox1.FakeDecimals;}
			set{nmSpinbox1.FakeDecimals = value;}
		}

		/// <summary>
		/// Reads and writes the spinbox's Value, not the DisplayValue that the sign button changes.
		/// </summary>
		public double Value
		{
			get {return nmSpinbox1.Value;}
			set{nmSpinbox1.Value = value;}
		}

		public System.Int32 MaxDecimals
		{
			get {return nmSpinbox1.MaxDecimals;}
			set{nmSpinbox1.MaxDecimals = value;}
		}

		public double Minimum
		{
			get {return nmSpinbox1.Minimum;}
			set{nmSpinbox1.Minimum = value;}
		}

		public double Maximum
		{
			get {return nmSpinbox1.Maximum;}
			set{nmSpinbox1.Maximum = value;}
		}

		/// <summary>
		/// DoClose writes through this setter; the public setter also lets a caller reset the
		/// result to Cancel before reopening the popup.
		/// </summary>
		public DialogResult DlgResult {get{return m_DlgResult;} set{m_DlgResult = value;}}
	}
}
