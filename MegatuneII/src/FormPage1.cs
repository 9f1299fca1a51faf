using System.Windows.Forms;

namespace MegatuneII
{
	/// <summary>
	/// Page 1: RPM, MAP, TPS, ignition advance, injector pulse width and battery voltage.
	/// </summary>
	public class FormPage1 : FormPage
	{
		public FormPage1()
		{
			this.Text = "Page 1";
			AddScaled(AddRow(0, "RPM", new Label()), "rpm", "");
			AddScaled(AddRow(1, "MAP", new Label()), "map", " kPa");
			AddScaled(AddRow(2, "TPS", new Label()), "tps", " %");
			AddScaled(AddRow(3, "Advance", new Label()), "advance", " °");
			AddScaled(AddRow(4, "Pulse width", new Label()), "pw", " ms");
			AddScaled(AddRow(5, "Battery", new Label()), "batt", " V");
		}
	}
}
