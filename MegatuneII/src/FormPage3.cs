/*
 * Shows fuel consumption and GPS speed on page 3. The constructor registers FormatFuel for the rpm
 * and pw tags, and each call refreshes the speed, computes l/100 km and shows it either as is or
 * as km/l.
 */
using System;
using System.Windows.Forms;
using MegatuneII.Library;
using Symerix.PlcControls.Common;

namespace MegatuneII
{
	/// <summary>
	/// Page 3: fuel consumption (MsDatabase.FuelConsumption from rpm, pulse width and the GPS speed),
	/// in l/100 km or km/l, and the GPS speed.
	/// </summary>
	public class FormPage3 : FormPage
	{
		private Label lbSpeed;

		public FormPage3()
		{
			this.Text = "Page 3";
			Label lbFuel = AddRow(0, Program.formMain.ApplSetting.FuelInKmL ? "Fuel km/l" : "Fuel l/100km", new Label());
			lbSpeed = AddRow(1, "Speed", new Label());
			lbSpeed.Text = Program.formMain.GpsSpeedDisplay;
			PageDT.Add(lbFuel, new DesignTags.WinControlFormatting(FormatFuel), "rpm", "pw");
		}

		private void FormatFuel(Control aControl, DesignTags.WinPlcControlTag aPlcInfo)
		{
			FormMain lMain = Program.formMain;
			// Speed has no tag of its own, so it is refreshed whenever the fuel value is.
			lbSpeed.Text = lMain.GpsSpeedDisplay;
			Symerix.Tagdatabase.TagElement lRpm = aPlcInfo.ControlTags.TFindTagElement("rpm");
			Symerix.Tagdatabase.TagElement lPw = aPlcInfo.ControlTags.TFindTagElement("pw");
			// If either tag is absent, the fuel text keeps its previous value.
			if ((lRpm == null) || (lPw == null))
				return;
			MsLogger.LogItem lPwItem = Item("pw");
			double lPwMs = ToolUtil.Evaluate(lPwItem.Scale, "v1", lPw.PlcValueDouble, lPwItem.DecimalPlaces);
			double lLiterPer100Km = MsDatabase.FuelConsumption((int)lRpm.PlcValueDouble, lPwMs, lMain.GpsSpeedKmh);
			// km/l is 100 divided by the l/100 km figure, so 8 l/100 km shows as 12.5.
			if (lMain.ApplSetting.FuelInKmL)
				aControl.Text = String.Format("{0:0.0}", 100 / lLiterPer100Km);
			else
				aControl.Text = String.Format("{0:0.0}", lLiterPer100Km);
		}
	}
}
