namespace Symerix.WinControls.PopupComponent
{
	/// <summary>
	/// Marks a control that pops up to take a number (NumericKeyboardBox, NumericInputBox).
	/// </summary>
	public interface IPopupNumericControl
	{
	}

	/// <summary>
	/// Marks a user control that can be shown as a popup.
	/// </summary>
	public interface IPopupUserControl
	{
	}
}
