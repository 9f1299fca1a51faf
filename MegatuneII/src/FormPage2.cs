using System.Windows.Forms;
using MegatuneII.Library;
using Symerix.PlcControls;
using Symerix.PlcControls.Common;

namespace MegatuneII
{
	/// <summary>
	/// Page 2: AFR or lambda (MsDatabase.Ego), coolant and air temperature (MsDatabase.Temperature),
	/// each a bar ranged by MsDatabase.SetMaxMinP that shows its value.
	/// </summary>
	public class FormPage2 : FormPage
	{
		public FormPage2()
		{
			ApplSettings lSettings = Program.formMain.ApplSetting;
			bool lLambda = (lSettings.EgoDisplay == AfrDisplay.Lambda);
			string lTempFormat = (lSettings.TemperatureDisplay == TempDisplay.Celcius) ? "{0:0} °C" : "{0:0} °F";
			this.Text = "Page 2";
			MsDatabase.SetMaxMinP(AddBar(0, lLambda ? "Lambda" : "AFR", "afr", lLambda ? "{0:0.00}" : "{0:0.0}", Ego), lSettings.EgoDisplay);
			MsDatabase.SetMaxMinP(AddBar(1, "Coolant", "clt", lTempFormat, Temperature), lSettings.TemperatureDisplay);
			MsDatabase.SetMaxMinP(AddBar(2, "Air temp.", "mat", lTempFormat, Temperature), lSettings.TemperatureDisplay);
		}

		private delegate double Conversion(double aValue);

		private static double Ego(double aValue) { return MsDatabase.Ego(aValue); }

		private static double Temperature(double aValue) { return MsDatabase.Temperature(aValue); }

		/// <summary>
		/// A bar bound to aTag whose value is the tag's raw value through aConversion, shown with
		/// aFormat.
		/// </summary>
		private PlcProgressBar AddBar(int aRow, string aCaption, string aTag, string aFormat, Conversion aConversion)
		{
			PlcProgressBar lBar = AddRow(aRow, aCaption, new PlcProgressBar());
			lBar.Text = aFormat;
			lBar.ValueFormatting = true;
			PageDT.Add((IPlcControl)lBar, aTag, new DesignTags.PlcControlFormatting(delegate(IPlcControl aControl, DesignTags.WinPlcControlTag aPlcInfo)
			{
				if (aPlcInfo.ControlTags != null)
					aControl.Value = aConversion(aPlcInfo.ControlTags[0].PlcValueDouble);
			}));
			return lBar;
		}
	}
}
