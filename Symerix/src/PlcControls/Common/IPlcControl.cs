namespace Symerix.PlcControls.Common
{
    /// <summary>
    /// Interface defining the required features for extended
    /// Winforms controls that support direct Plc communication.
    /// </summary>
    public interface IPlcControl
    {
        /// <summary>
        /// Values: more than one value from Plc.
        /// </summary>
        double[] Values
        {
            get;
            set;
        }

        /// <summary>
        /// Value: single value from Plc.
        /// </summary>
        double Value
        {
            get;
            set;
        }

        /// <summary>
        /// Tag list for this control.
        /// </summary>
        object Tag
        {
            // AssignControls stores a WinPlcControlTag here and RemoveControls sets it back to
            // null. Refresh does nothing while it holds anything else.
            get;
            set;
        }

        /// <summary>
        /// Extended method for supporting extended 
        /// WinForms controls.
        /// <para>PlCManager will call this method 
        /// from the test application.</para>
        /// </summary>
        void PlcRefresh();

        /// <summary>
        /// Called when UIRefreshed.
        /// </summary>
        void Refresh();
    }
}
