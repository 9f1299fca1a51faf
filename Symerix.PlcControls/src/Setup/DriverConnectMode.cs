using System.Xml.Serialization;
using LandaDex;
using System.Windows.Forms;

namespace Symerix.PlcControls.Setup
{
    /// <summary>
    /// Selects the driver connection kind, either serial or wireless LAN.
    /// </summary>
    public enum DriverConnectMode
    {
        /// <summary>
        /// Serial Connection
        /// </summary>
        Serial,
        /// <summary>
        /// WLAN Connection
        /// </summary>
        WLan,
    }
}
