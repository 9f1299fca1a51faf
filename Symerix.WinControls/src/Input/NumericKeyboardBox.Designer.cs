namespace Symerix.WinControls.Input
{
	partial class NumericKeyboardBox
	{
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null)) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Component Designer generated code

		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(NumericKeyboardBox));
			this.bnCancel = new Symerix.WinControls.Input.ImageButton();
			this.nmSpinbox1 = new Symerix.WinControls.Input.NumericSpinbox();
			this.btnBack = new Symerix.WinControls.Input.ImageButton();
			this.btnEqual = new Symerix.WinControls.Input.ImageButton();
			this.btnClear = new Symerix.WinControls.Input.TextButton();
			this.btnDot = new Symerix.WinControls.Input.TextButton();
			this.btnPlusMinus = new Symerix.WinControls.Input.TextButton();
			this.btnZero = new Symerix.WinControls.Input.TextButton();
			this.btnTwo = new Symerix.WinControls.Input.TextButton();
			this.btnThree = new Symerix.WinControls.Input.TextButton();
			this.btnOne = new Symerix.WinControls.Input.TextButton();
			this.btnFive = new Symerix.WinControls.Input.TextButton();
			this.btnSix = new Symerix.WinControls.Input.TextButton();
			this.btnFour = new Symerix.WinControls.Input.TextButton();
			this.btnEight = new Symerix.WinControls.Input.TextButton();
			this.btnNine = new Symerix.WinControls.Input.TextButton();
			this.btnSeven = new Symerix.WinControls.Input.TextButton();
			((System.ComponentModel.ISupportInitialize)(this.nmSpinbox1)).BeginInit();
			this.SuspendLayout();
			// 
			// bnCancel
			// 
			this.bnCancel.BackColor = System.Drawing.Color.WhiteSmoke;
			this.bnCancel.BitmapImage = ((System.Drawing.Bitmap)(resources.GetObject("bnCancel.BitmapImage")));
			this.bnCancel.LabelText = "";
			this.bnCancel.Location = new System.Drawing.Point(123, 104);
			this.bnCancel.MapEnterToClick = false;
			this.bnCancel.MapSpaceToClick = false;
			this.bnCancel.Name = "bnCancel";
			this.bnCancel.Size = new System.Drawing.Size(36, 36);
			this.bnCancel.StretchMode = false;
			this.bnCancel.TabIndex = 12;
			this.bnCancel.Click += new System.EventHandler(this.bnCancel_Click);
			this.bnCancel.KeyDown += new System.Windows.Forms.KeyEventHandler(this.NumericKeyboardBox_KeyUpDownEvent);
			// 
			// nmSpinbox1
			// 
			this.nmSpinbox1.FakeDecimals = false;
			this.nmSpinbox1.ForeColor = System.Drawing.Color.White;
			this.nmSpinbox1.Increment = 1D;
			this.nmSpinbox1.KeyEnterBehaviour = Symerix.WinControls.Input.NumericSpinbox.KeyBehaviour.Nothing;
			this.nmSpinbox1.KeyLeftRightBehaviour = Symerix.WinControls.Input.NumericSpinbox.KeyBehaviour.Nothing;
			this.nmSpinbox1.KeyUpDownBehaviour = Symerix.WinControls.Input.NumericSpinbox.KeyBehaviour.ChangeFocus;
			this.nmSpinbox1.Location = new System.Drawing.Point(16, 2);
			this.nmSpinbox1.MaxDecimals = 0;
			this.nmSpinbox1.Maximum = 65535D;
			this.nmSpinbox1.Minimum = 0D;
			this.nmSpinbox1.Name = "nmSpinbox1";
			this.nmSpinbox1.Prefix = "";
			this.nmSpinbox1.Size = new System.Drawing.Size(130, 21);
			this.nmSpinbox1.Suffix = "";
			this.nmSpinbox1.TabIndex = 0;
			this.nmSpinbox1.TextBackColor = System.Drawing.SystemColors.Window;
			this.nmSpinbox1.TextFont = new System.Drawing.Font("Tahoma", 9F);
			this.nmSpinbox1.TextForeColor = System.Drawing.SystemColors.WindowText;
			this.nmSpinbox1.Value = 0D;
			// 
			// btnBack
			// 
			this.btnBack.BackColor = System.Drawing.Color.WhiteSmoke;
			this.btnBack.BitmapImage = ((System.Drawing.Bitmap)(resources.GetObject("btnBack.BitmapImage")));
			this.btnBack.LabelText = "";
			this.btnBack.Location = new System.Drawing.Point(123, 64);
			this.btnBack.MapEnterToClick = false;
			this.btnBack.MapSpaceToClick = false;
			this.btnBack.Name = "btnBack";
			this.btnBack.Size = new System.Drawing.Size(36, 36);
			this.btnBack.StretchMode = false;
			this.btnBack.TabIndex = 8;
			this.btnBack.Click += new System.EventHandler(this.btnBack_Click);
			this.btnBack.KeyDown += new System.Windows.Forms.KeyEventHandler(this.NumericKeyboardBox_KeyUpDownEvent);
			// 
			// btnEqual
			// 
			this.btnEqual.BackColor = System.Drawing.Color.WhiteSmoke;
			this.btnEqual.BitmapImage = ((System.Drawing.Bitmap)(resources.GetObject("btnEqual.BitmapImage")));
			this.btnEqual.LabelText = "";
			this.btnEqual.Location = new System.Drawing.Point(123, 144);
			this.btnEqual.MapEnterToClick = false;
			this.btnEqual.MapSpaceToClick = false;
			this.btnEqual.Name = "btnEqual";
			this.btnEqual.Size = new System.Drawing.Size(36, 36);
			this.btnEqual.StretchMode = false;
			this.btnEqual.TabIndex = 16;
			this.btnEqual.Click += new System.EventHandler(this.btnEqual_Click);
			this.btnEqual.KeyDown += new System.Windows.Forms.KeyEventHandler(this.NumericKeyboardBox_KeyUpDownEvent);
			// 
			// btnClear
			// 
			this.btnClear.BackColor = System.Drawing.Color.WhiteSmoke;
			this.btnClear.LabelText1 = "C";
			this.btnClear.Location = new System.Drawing.Point(123, 24);
			this.btnClear.Name = "btnClear";
			this.btnClear.Size = new System.Drawing.Size(36, 36);
			this.btnClear.TabIndex = 4;
			this.btnClear.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			this.btnClear.TextColor1 = System.Drawing.Color.Red;
			this.btnClear.Click += new System.EventHandler(this.btnClear_Click);
			this.btnClear.KeyDown += new System.Windows.Forms.KeyEventHandler(this.NumericKeyboardBox_KeyUpDownEvent);
			// 
			// btnDot
			// 
			this.btnDot.BackColor = System.Drawing.Color.WhiteSmoke;
			this.btnDot.LabelText1 = ".";
			this.btnDot.Location = new System.Drawing.Point(43, 144);
			this.btnDot.Name = "btnDot";
			this.btnDot.Size = new System.Drawing.Size(36, 36);
			this.btnDot.TabIndex = 14;
			this.btnDot.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			this.btnDot.Click += new System.EventHandler(this.btnDot_Click);
			this.btnDot.KeyDown += new System.Windows.Forms.KeyEventHandler(this.NumericKeyboardBox_KeyUpDownEvent);
			// 
			// btnPlusMinus
			// 
			this.btnPlusMinus.BackColor = System.Drawing.Color.Silver;
			this.btnPlusMinus.LabelText1 = "±";
			this.btnPlusMinus.Location = new System.Drawing.Point(83, 144);
			this.btnPlusMinus.Name = "btnPlusMinus";
			this.btnPlusMinus.Size = new System.Drawing.Size(36, 36);
			this.btnPlusMinus.TabIndex = 15;
			this.btnPlusMinus.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			this.btnPlusMinus.Click += new System.EventHandler(this.btnPlusMinus_Click);
			this.btnPlusMinus.KeyDown += new System.Windows.Forms.KeyEventHandler(this.NumericKeyboardBox_KeyUpDownEvent);
			// 
			// btnZero
			// 
			this.btnZero.BackColor = System.Drawing.Color.WhiteSmoke;
			this.btnZero.LabelText1 = "0";
			this.btnZero.Location = new System.Drawing.Point(3, 144);
			this.btnZero.Name = "btnZero";
			this.btnZero.Size = new System.Drawing.Size(36, 36);
			this.btnZero.TabIndex = 13;
			this.btnZero.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			this.btnZero.Click += new System.EventHandler(this.btnZero_Click);
			this.btnZero.KeyDown += new System.Windows.Forms.KeyEventHandler(this.NumericKeyboardBox_KeyUpDownEvent);
			// 
			// btnTwo
			// 
			this.btnTwo.BackColor = System.Drawing.Color.WhiteSmoke;
			this.btnTwo.LabelText1 = "2";
			this.btnTwo.Location = new System.Drawing.Point(43, 104);
			this.btnTwo.Name = "btnTwo";
			this.btnTwo.Size = new System.Drawing.Size(36, 36);
			this.btnTwo.TabIndex = 10;
			this.btnTwo.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			this.btnTwo.Click += new System.EventHandler(this.btnTwo_Click);
			this.btnTwo.KeyDown += new System.Windows.Forms.KeyEventHandler(this.NumericKeyboardBox_KeyUpDownEvent);
			// 
			// btnThree
			// 
			this.btnThree.BackColor = System.Drawing.Color.WhiteSmoke;
			this.btnThree.LabelText1 = "3";
			this.btnThree.Location = new System.Drawing.Point(83, 104);
			this.btnThree.Name = "btnThree";
			this.btnThree.Size = new System.Drawing.Size(36, 36);
			this.btnThree.TabIndex = 11;
			this.btnThree.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			this.btnThree.Click += new System.EventHandler(this.btnThree_Click);
			this.btnThree.KeyDown += new System.Windows.Forms.KeyEventHandler(this.NumericKeyboardBox_KeyUpDownEvent);
			// 
			// btnOne
			// 
			this.btnOne.BackColor = System.Drawing.Color.WhiteSmoke;
			this.btnOne.LabelText1 = "1";
			this.btnOne.Location = new System.Drawing.Point(3, 104);
			this.btnOne.Name = "btnOne";
			this.btnOne.Size = new System.Drawing.Size(36, 36);
			this.btnOne.TabIndex = 9;
			this.btnOne.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			this.btnOne.Click += new System.EventHandler(this.btnOne_Click);
			this.btnOne.KeyDown += new System.Windows.Forms.KeyEventHandler(this.NumericKeyboardBox_KeyUpDownEvent);
			// 
			// btnFive
			// 
			this.btnFive.BackColor = System.Drawing.Color.WhiteSmoke;
			this.btnFive.LabelText1 = "5";
			this.btnFive.Location = new System.Drawing.Point(43, 64);
			this.btnFive.Name = "btnFive";
			this.btnFive.Size = new System.Drawing.Size(36, 36);
			this.btnFive.TabIndex = 6;
			this.btnFive.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			this.btnFive.Click += new System.EventHandler(this.btnFive_Click);
			this.btnFive.KeyDown += new System.Windows.Forms.KeyEventHandler(this.NumericKeyboardBox_KeyUpDownEvent);
			// 
			// btnSix
			// 
			this.btnSix.BackColor = System.Drawing.Color.WhiteSmoke;
			this.btnSix.LabelText1 = "6";
			this.btnSix.Location = new System.Drawing.Point(83, 64);
			this.btnSix.Name = "btnSix";
			this.btnSix.Size = new System.Drawing.Size(36, 36);
			this.btnSix.TabIndex = 7;
			this.btnSix.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			this.btnSix.Click += new System.EventHandler(this.btnSix_Click);
			this.btnSix.KeyDown += new System.Windows.Forms.KeyEventHandler(this.NumericKeyboardBox_KeyUpDownEvent);
			// 
			// btnFour
			// 
			this.btnFour.BackColor = System.Drawing.Color.WhiteSmoke;
			this.btnFour.LabelText1 = "4";
			this.btnFour.Location = new System.Drawing.Point(3, 64);
			this.btnFour.Name = "btnFour";
			this.btnFour.Size = new System.Drawing.Size(36, 36);
			this.btnFour.TabIndex = 5;
			this.btnFour.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			this.btnFour.Click += new System.EventHandler(this.btnFour_Click);
			this.btnFour.KeyDown += new System.Windows.Forms.KeyEventHandler(this.NumericKeyboardBox_KeyUpDownEvent);
			// 
			// btnEight
			// 
			this.btnEight.BackColor = System.Drawing.Color.WhiteSmoke;
			this.btnEight.LabelText1 = "8";
			this.btnEight.Location = new System.Drawing.Point(43, 24);
			this.btnEight.Name = "btnEight";
			this.btnEight.Size = new System.Drawing.Size(36, 36);
			this.btnEight.TabIndex = 2;
			this.btnEight.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			this.btnEight.Click += new System.EventHandler(this.btnEight_Click);
			this.btnEight.KeyDown += new System.Windows.Forms.KeyEventHandler(this.NumericKeyboardBox_KeyUpDownEvent);
			// 
			// btnNine
			// 
			this.btnNine.BackColor = System.Drawing.Color.WhiteSmoke;
			this.btnNine.LabelText1 = "9";
			this.btnNine.Location = new System.Drawing.Point(83, 24);
			this.btnNine.Name = "btnNine";
			this.btnNine.Size = new System.Drawing.Size(36, 36);
			this.btnNine.TabIndex = 3;
			this.btnNine.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			this.btnNine.Click += new System.EventHandler(this.btnNine_Click);
			this.btnNine.KeyDown += new System.Windows.Forms.KeyEventHandler(this.NumericKeyboardBox_KeyUpDownEvent);
			// 
			// btnSeven
			// 
			this.btnSeven.BackColor = System.Drawing.Color.WhiteSmoke;
			this.btnSeven.LabelText1 = "7";
			this.btnSeven.Location = new System.Drawing.Point(3, 24);
			this.btnSeven.Name = "btnSeven";
			this.btnSeven.Size = new System.Drawing.Size(36, 36);
			this.btnSeven.TabIndex = 1;
			this.btnSeven.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			this.btnSeven.Click += new System.EventHandler(this.btnSeven_Click);
			this.btnSeven.KeyDown += new System.Windows.Forms.KeyEventHandler(this.NumericKeyboardBox_KeyUpDownEvent);
			// 
			// NumericKeyboardBox
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.AutoValidate = System.Windows.Forms.AutoValidate.Disable;
			this.BackColor = System.Drawing.Color.Turquoise;
			this.Controls.Add(this.bnCancel);
			this.Controls.Add(this.nmSpinbox1);
			this.Controls.Add(this.btnBack);
			this.Controls.Add(this.btnEqual);
			this.Controls.Add(this.btnClear);
			this.Controls.Add(this.btnDot);
			this.Controls.Add(this.btnPlusMinus);
			this.Controls.Add(this.btnZero);
			this.Controls.Add(this.btnTwo);
			this.Controls.Add(this.btnThree);
			this.Controls.Add(this.btnOne);
			this.Controls.Add(this.btnFive);
			this.Controls.Add(this.btnSix);
			this.Controls.Add(this.btnFour);
			this.Controls.Add(this.btnEight);
			this.Controls.Add(this.btnNine);
			this.Controls.Add(this.btnSeven);
			this.Name = "NumericKeyboardBox";
			this.Size = new System.Drawing.Size(162, 184);
			this.KeyUp += new System.Windows.Forms.KeyEventHandler(this.NumericKeyboardBox_KeyUpDownEvent);
			this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.NumericKeyboardBox_KeyDown);
			((System.ComponentModel.ISupportInitialize)(this.nmSpinbox1)).EndInit();
			this.ResumeLayout(false);

		}

		#endregion

		private TextButton btnEight;
		private TextButton btnNine;
		private TextButton btnSeven;
		private TextButton btnFive;
		private TextButton btnSix;
		private TextButton btnFour;
		private TextButton btnDot;
		private TextButton btnPlusMinus;
		private TextButton btnZero;
		private TextButton btnTwo;
		private TextButton btnThree;
		private TextButton btnOne;
		private ImageButton btnBack;
		private ImageButton btnEqual;
		private TextButton btnClear;
		private NumericSpinbox nmSpinbox1;
		private ImageButton bnCancel;
	}
}
