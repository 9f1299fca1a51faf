/*
 * Plc must be set before the form is shown, because the Load handler reads its driver name and
 * settings; both menu items call Plc first and then end the dialog.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using Symerix.PlcDrivers;

namespace MegatuneII
{
	/// <summary>
	/// Edits the current driver's settings (options, serial, TCP, address info) in a property grid.
	/// OK saves them to the driver settings file, where the caller reloads them from; Cancel reloads
	/// the saved settings over the edits.
	/// </summary>
	public class FormDriverSetup : System.Windows.Forms.Form
	{
		public PlcManager Plc;

		#region Windows Form Designer generated code
		private System.ComponentModel.IContainer components = null;

		private MainMenu mainMenu1;
		private MenuItem bnOK;
		private MenuItem bnCancel;
		private PropertyGrid pgSettings;

		public FormDriverSetup()
		{
			InitializeComponent();
			// The setting parts are shown as expandable entries of the grid.
			foreach (Type lType in new Type[] { typeof(DriverOptionStruct), typeof(SerialStruct), typeof(TCPStruct), typeof(AddressStruct) })
				TypeDescriptor.AddAttributes(lType, new TypeConverterAttribute(typeof(ExpandableObjectConverter)));
			// Load runs when the form is first shown, after the caller has had the chance to
			// assign Plc.
			this.Load += new EventHandler(FormDriverSetup_Load);
		}

		private void FormDriverSetup_Load(object sender, EventArgs e)
		{
			this.Text = Plc.DriverName;
			// The grid lists the properties of the object Plc.Settings returns and writes edits
			// back to it.
			pgSettings.SelectedObject = Plc.Settings;
		}

		#region event handle
		private void bnOK_Click(object sender, System.EventArgs e)
		{
			Plc.SaveCurrentSettings();
			// Setting DialogResult closes a modal form and hands this result to the ShowDialog
			// caller.
			this.DialogResult = DialogResult.OK;
		}

		private void bnCancel_Click(object sender, System.EventArgs e)
		{
			Plc.ReloadCurrentSettings();
			this.DialogResult = DialogResult.Cancel;
		}
		#endregion

		protected override void Dispose( bool disposing )
		{
			// Components are released only when disposing is true; the base class is disposed in
			// both cases.
			if( disposing )
			{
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
			this.bnOK = new System.Windows.Forms.MenuItem();
			this.bnCancel = new System.Windows.Forms.MenuItem();
			this.pgSettings = new System.Windows.Forms.PropertyGrid();
			this.SuspendLayout();
			// 
			// mainMenu1
			// 
			this.mainMenu1.MenuItems.Add(this.bnOK);
			this.mainMenu1.MenuItems.Add(this.bnCancel);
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
			// pgSettings
			// 
			this.pgSettings.Dock = System.Windows.Forms.DockStyle.Fill;
			this.pgSettings.Name = "pgSettings";
			this.pgSettings.ToolbarVisible = false;
			// 
			// FormDriverSetup
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.ClientSize = new System.Drawing.Size(240, 268);
			this.Controls.Add(this.pgSettings);
			this.Menu = this.mainMenu1;
			this.Name = "FormDriverSetup";
			this.Text = "FormDriverSetup";
			this.ResumeLayout(false);
		}
		#endregion
	}
}
