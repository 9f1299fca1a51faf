/*
 * A dialog where the user picks a serial or wireless-LAN connection and edits the settings for
 * both. SetPortData loads one DriverSetting into both embedded setup controls and checks the radio
 * button for the mode. GetPortData reads the mode from the radio buttons and passes the same
 * DriverSetting to both controls. The radio-button handlers keep only the chosen mode's panel
 * enabled.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Data;
using Symerix.PlcDrivers;

namespace Symerix.PlcControls.Setup
{
	/// <summary>
	/// Summary description for FormComPortSetup.
	/// </summary>
	public class FormComPortSetup : System.Windows.Forms.Form
	{
		private UISerialSetup uiserial;
		private UILanSetup uilan;

		#region Windows Form Designer generated code
		private System.ComponentModel.IContainer components;

		private MainMenu mainMenu1;
		private Panel paSerial;
		private Panel paWLan;
		private RadioButton rbSerial;
		private RadioButton rbWLan;
		private MenuItem bnOK;
		private MenuItem bnCancel;

		public FormComPortSetup()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			// Must run after InitializeComponent, which creates the panels the setup controls are
			// added to.
			InitMyComponent();
			rbSerial.CheckedChanged+=new EventHandler(rbSerial_CheckedChanged);
			rbWLan.CheckedChanged+=new EventHandler(rbWLan_CheckedChanged);
		}
		
		#region event handle 
		private void bnOK_Click(object sender, System.EventArgs e)
		{
			this.DialogResult = DialogResult.OK;
		}

		private void bnCancel_Click(object sender, System.EventArgs e)
		{
			this.DialogResult = DialogResult.Cancel;
		}
		#endregion

		private void InitMyComponent()
		{
			uiserial = new UISerialSetup();
			paSerial.Controls.Add(uiserial);
            uilan = new UILanSetup();
            paWLan.Controls.Add(uilan);
		}
		/// <summary>
		/// True enables the serial panel and disables the WLan panel; false does the reverse, so
		/// one panel is active at a time.
		/// </summary>
		private void EnableSerial(bool aEnable)
		{
			paSerial.Enabled = aEnable;
			paWLan.Enabled = !aEnable;
		}

		private void rbSerial_CheckedChanged(object sender, EventArgs e)
		{
			if( rbSerial.Checked ) EnableSerial(true);
			else EnableSerial(false);
		}

		private void rbWLan_CheckedChanged(object sender, EventArgs e)
		{
			if( rbWLan.Checked ) EnableSerial(false);
			else EnableSerial(true);		
		}

		public void SetPortData( DriverSetting aSettings, DriverConnectMode aMode)
		{
			uiserial.SetData(aSettings);
			uilan.SetData(aSettings);
			// Any mode other than Serial is shown as WLan.
			if( aMode == DriverConnectMode.Serial )
			{
				this.rbSerial.Checked = true;
				this.rbWLan.Checked = false;
				this.EnableSerial(true);
			}
			else
			{
				this.rbSerial.Checked = false;
				this.rbWLan.Checked = true;
				this.EnableSerial( false );
			}
		}

		/// <summary>
		/// aMode is always set, even when false is returned. The LAN control is read only if the
		/// serial control returns true, and true is returned only when both succeed.
		/// </summary>
		public bool GetPortData( DriverSetting aSettings, ref DriverConnectMode aMode)
		{
			if(rbSerial.Checked)
				aMode = DriverConnectMode.Serial;
			else aMode = DriverConnectMode.WLan;
			
			bool rc = uiserial.GetData(aSettings);
			if( rc )
				rc = uilan.GetData(aSettings);
			return rc;
		}

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				// The designer container may be null.
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		private void InitializeComponent()
		{
			this.mainMenu1 = new System.Windows.Forms.MainMenu();
			this.paSerial = new System.Windows.Forms.Panel();
			this.paWLan = new System.Windows.Forms.Panel();
			this.rbSerial = new System.Windows.Forms.RadioButton();
			this.rbWLan = new System.Windows.Forms.RadioButton();
			this.bnOK = new System.Windows.Forms.MenuItem();
			this.bnCancel = new System.Windows.Forms.MenuItem();
			this.SuspendLayout();
			// 
			// mainMenu1
			// 
			this.mainMenu1.MenuItems.Add(this.bnOK);
			this.mainMenu1.MenuItems.Add(this.bnCancel);
			// 
			// paSerial
			// 
			this.paSerial.Location = new System.Drawing.Point(52, 4);
			this.paSerial.Name = "paSerial";
			this.paSerial.Size = new System.Drawing.Size(185, 174);
			// 
			// paWLan
			// 
			this.paWLan.Location = new System.Drawing.Point(52, 185);
			this.paWLan.Name = "paWLan";
			this.paWLan.Size = new System.Drawing.Size(185, 55);
			// 
			// rbSerial
			// 
			this.rbSerial.Location = new System.Drawing.Point(15, 78);
			this.rbSerial.Name = "rbSerial";
			this.rbSerial.Size = new System.Drawing.Size(31, 20);
			this.rbSerial.TabIndex = 0;
			// 
			// rbWLan
			// 
			this.rbWLan.Location = new System.Drawing.Point(15, 205);
			this.rbWLan.Name = "rbWLan";
			this.rbWLan.Size = new System.Drawing.Size(31, 20);
			this.rbWLan.TabIndex = 1;
			// 
			// bnOK
			// 
			this.bnOK.Text = "OK";
			this.bnOK.Click += new System.EventHandler(this.bnOK_Click);
			// 
			// bnCancel
			// 
			this.bnCancel.Text = "Cancel";
			this.bnCancel.Click += new System.EventHandler(this.bnCancel_Click);
			// 
			// FormComPortSetup
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.AutoScroll = true;
			this.ClientSize = new System.Drawing.Size(240, 268);
			this.Controls.Add(this.rbWLan);
			this.Controls.Add(this.rbSerial);
			this.Controls.Add(this.paWLan);
			this.Controls.Add(this.paSerial);
			this.Menu = this.mainMenu1;
			this.Name = "FormComPortSetup";
			this.Text = "FormComPortSetup";
			this.ResumeLayout(false);

		}
		#endregion

	}
}
