using System.Windows.Forms;
using System.Drawing;

namespace Symerix.WinControls.Input
{
	/// <summary>
	/// Internal class used to implement the bottom spinner button
	/// <seealso cref="NumericSpinbox"/>
	/// </summary>
	internal class SpinnerDown : SpinnerBase
	{
		#region METHODS 

		// CONSTRUCTOR (1) 

		public SpinnerDown()
		{
			// Anchored right and bottom so the down arrow stays in the lower corner on resize; the
			// button takes its bitmap's size.
			this.Anchor = AnchorStyles.Right | AnchorStyles.Bottom;
			this.Image = Symerix.WinControls.Properties.Resources.spindown;
			SpinImageNormal = Symerix.WinControls.Properties.Resources.spindown;
			SpinImagePressed = Symerix.WinControls.Properties.Resources.spindown2;
			this.Size = this.Image.Size;
		}

		#endregion METHODS 
	}
}
