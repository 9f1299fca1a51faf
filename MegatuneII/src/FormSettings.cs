/*
 * Dialog that edits the application settings held by Program.formMain. The constructor builds
 * three tabs of caption and field rows, then loads the current values into the fields with
 * SetData. OK copies the fields back into that same settings object with GetData and saves it
 * through ApplFile.SaveSettings. Cancel only closes the dialog, so the object is left untouched.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using MegatuneII.Library;

namespace MegatuneII
{
	/// <summary>
	/// Edits every value of FormMain's ApplSettings. OK writes them back and saves
	/// ApplSettings.xml through ApplFile.SaveSettings; Cancel leaves the settings as they were.
	/// </summary>
	public class FormSettings : System.Windows.Forms.Form
	{
		#region Windows Form Designer generated code
		private System.ComponentModel.IContainer components = null;

		private MainMenu mainMenu1;
		private MenuItem bnOK;
		private MenuItem bnCancel;
		private TabControl tabControl1;
		private TabPage tpEngine;
		private TabPage tpLogging;
		private TabPage tpWeb;
		private ComboBox cbController;
		private ComboBox cbEgoDisplay;
		private ComboBox cbTemperatureDisplay;
		private NumericUpDown nuNumOfCylinders;
		private NumericUpDown nuInjectorCC;
		private NumericUpDown nuDividerOrAlternating;
		private TextBox tbLoggingDir;
		private CheckBox chUseGPS;
		private CheckBox chFuelInKmL;
		private CheckBox chSpeedInMiles;
		private TextBox tbWebID;
		private TextBox tbActivationKey;
		private NumericUpDown nuInfoCounter;

		public FormSettings()
		{
			InitializeComponent();
			// Must run after InitializeComponent, because the combos need their enum items before
			// a value can be selected.
			SetData(Program.formMain.ApplSetting);
		}

		/// <summary>
		/// Opens the dialog at the web ID, for a user who starts the web log without one.
		/// </summary>
		public void DisplayWebSettings()
		{
			tabControl1.SelectedTab = tpWeb;
			this.ActiveControl = tbWebID;
		}

		#region event handle
		private void bnOK_Click(object sender, System.EventArgs e)
		{
			// The fields are written into the live settings object before saving, so the saved
			// file and the running program see the same values.
			GetData(Program.formMain.ApplSetting);
			ApplFile.SaveSettings();
			this.DialogResult = DialogResult.OK;
		}

		private void bnCancel_Click(object sender, System.EventArgs e)
		{
			this.DialogResult = DialogResult.Cancel;
		}
		#endregion

		private void SetData(ApplSettings aSettings)
		{
			// Each combo holds the boxed enum values added by NewCombo, so the stored enum matches
			// an item by value.
			cbController.SelectedItem = aSettings.Controller;
			cbEgoDisplay.SelectedItem = aSettings.EgoDisplay;
			cbTemperatureDisplay.SelectedItem = aSettings.TemperatureDisplay;
			// NumericUpDown.Value throws ArgumentOutOfRangeException for a value outside 0 to
			// 100000, the range NewNumber sets.
			nuNumOfCylinders.Value = aSettings.NumOfCylinders;
			nuInjectorCC.Value = aSettings.InjectorCC;
			nuDividerOrAlternating.Value = aSettings.DividerOrAlternating;
			tbLoggingDir.Text = aSettings.LoggingDir;
			chUseGPS.Checked = aSettings.UseGPS;
			chFuelInKmL.Checked = aSettings.FuelInKmL;
			chSpeedInMiles.Checked = aSettings.SpeedInMiles;
			tbWebID.Text = aSettings.WebID1;
			tbActivationKey.Text = aSettings.ActivationKey;
			nuInfoCounter.Value = aSettings.InfoCounter1;
		}

		private void GetData(ApplSettings aSettings)
		{
			aSettings.Controller = (ControllerTypes)cbController.SelectedItem;
			aSettings.EgoDisplay = (AfrDisplay)cbEgoDisplay.SelectedItem;
			aSettings.TemperatureDisplay = (TempDisplay)cbTemperatureDisplay.SelectedItem;
			// Value is a decimal; with no decimal places set it holds whole numbers, and the cast
			// keeps the integer part.
			aSettings.NumOfCylinders = (int)nuNumOfCylinders.Value;
			aSettings.InjectorCC = (int)nuInjectorCC.Value;
			aSettings.DividerOrAlternating = (int)nuDividerOrAlternating.Value;
			aSettings.LoggingDir = tbLoggingDir.Text;
			aSettings.UseGPS = chUseGPS.Checked;
			aSettings.FuelInKmL = chFuelInKmL.Checked;
			aSettings.SpeedInMiles = chSpeedInMiles.Checked;
			aSettings.WebID1 = tbWebID.Text;
			aSettings.ActivationKey = tbActivationKey.Text;
			aSettings.InfoCounter1 = (int)nuInfoCounter.Value;
		}

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		/// <summary>
		/// Adds a caption at the left of row aRow of aPage and the field at the right.
		/// </summary>
		private static void AddRow(TabPage aPage, int aRow, string aCaption, Control aField)
		{
			Label lCaption = new Label();
			lCaption.Text = aCaption;
			// Rows are 28 pixels apart and each field sits 2 pixels above its caption, so row 2
			// puts the caption at y 64 and the field at y 62.
			lCaption.Location = new Point(4, 8 + aRow * 28);
			lCaption.Size = new Size(100, 20);
			aField.Location = new Point(106, 6 + aRow * 28);
			aField.Size = new Size(120, 22);
			aPage.Controls.Add(lCaption);
			aPage.Controls.Add(aField);
		}

		private static ComboBox NewCombo(Type aEnum)
		{
			ComboBox lCombo = new ComboBox();
			// DropDownList stops free typing, so SelectedItem can only be one of the enum values
			// or none.
			lCombo.DropDownStyle = ComboBoxStyle.DropDownList;
			foreach (object lValue in Enum.GetValues(aEnum))
				lCombo.Items.Add(lValue);
			return lCombo;
		}

		private static NumericUpDown NewNumber()
		{
			NumericUpDown lNumber = new NumericUpDown();
			// Minimum stays at its default of 0; the maximum is raised from the default of 100 so
			// that values such as injector cc/min fit.
			lNumber.Maximum = 100000;
			return lNumber;
		}

		private void InitializeComponent()
		{
			this.mainMenu1 = new System.Windows.Forms.MainMenu();
			this.bnOK = new System.Windows.Forms.MenuItem();
			this.bnCancel = new System.Windows.Forms.MenuItem();
			this.tabControl1 = new System.Windows.Forms.TabControl();
			this.tpEngine = new System.Windows.Forms.TabPage();
			this.tpLogging = new System.Windows.Forms.TabPage();
			this.tpWeb = new System.Windows.Forms.TabPage();
			this.cbController = NewCombo(typeof(ControllerTypes));
			this.cbEgoDisplay = NewCombo(typeof(AfrDisplay));
			this.cbTemperatureDisplay = NewCombo(typeof(TempDisplay));
			this.nuNumOfCylinders = NewNumber();
			this.nuInjectorCC = NewNumber();
			this.nuDividerOrAlternating = NewNumber();
			this.tbLoggingDir = new System.Windows.Forms.TextBox();
			this.chUseGPS = new System.Windows.Forms.CheckBox();
			this.chFuelInKmL = new System.Windows.Forms.CheckBox();
			this.chSpeedInMiles = new System.Windows.Forms.CheckBox();
			this.tbWebID = new System.Windows.Forms.TextBox();
			this.tbActivationKey = new System.Windows.Forms.TextBox();
			this.nuInfoCounter = NewNumber();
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
			// tabControl1
			// 
			this.tabControl1.Controls.Add(this.tpEngine);
			this.tabControl1.Controls.Add(this.tpLogging);
			this.tabControl1.Controls.Add(this.tpWeb);
			this.tabControl1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.tabControl1.Name = "tabControl1";
			// 
			// tpEngine
			// 
			this.tpEngine.Text = "Engine";
			AddRow(this.tpEngine, 0, "Controller", this.cbController);
			AddRow(this.tpEngine, 1, "AFR / Lambda", this.cbEgoDisplay);
			AddRow(this.tpEngine, 2, "Temperature", this.cbTemperatureDisplay);
			AddRow(this.tpEngine, 3, "Cylinders", this.nuNumOfCylinders);
			AddRow(this.tpEngine, 4, "Injector cc/min", this.nuInjectorCC);
			AddRow(this.tpEngine, 5, "Divider/altern.", this.nuDividerOrAlternating);
			// 
			// tpLogging
			// 
			this.tpLogging.Text = "Logging";
			AddRow(this.tpLogging, 0, "Logging folder", this.tbLoggingDir);
			AddRow(this.tpLogging, 1, "Use GPS", this.chUseGPS);
			AddRow(this.tpLogging, 2, "Fuel in km/l", this.chFuelInKmL);
			AddRow(this.tpLogging, 3, "Speed in miles", this.chSpeedInMiles);
			// 
			// tpWeb
			// 
			this.tpWeb.Text = "Web";
			AddRow(this.tpWeb, 0, "Web ID", this.tbWebID);
			AddRow(this.tpWeb, 1, "Activation key", this.tbActivationKey);
			AddRow(this.tpWeb, 2, "Info counter", this.nuInfoCounter);
			// 
			// FormSettings
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.ClientSize = new System.Drawing.Size(240, 268);
			this.Controls.Add(this.tabControl1);
			this.Menu = this.mainMenu1;
			this.Name = "FormSettings";
			this.Text = "Settings";
			this.ResumeLayout(false);
		}
		#endregion
	}
}
