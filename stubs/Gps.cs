// Stand-in for the Windows Mobile GPS intermediate driver wrapper (Mi.GPS, over gpsapi.dll) and
// the GPS device behind it. Neither exists on this host; FormMain creates Gps only on Windows CE
// (Win32Kernel.FullFramework() false), so here these plain types only carry the members FormMain
// calls. Open and Close only switch Opened; no position or state event is ever raised.
using System;

namespace Mi.GPS
{
    public enum GpsServiceState
    {
        Off,
        On,
        StartingUp,
        ShuttingDown,
        Unloading,
        Uninitialized,
        Unknown
    }

    public class GpsDeviceState
    {
        public GpsServiceState DeviceState = GpsServiceState.Unknown;
        public GpsServiceState ServiceState = GpsServiceState.Unknown;
    }

    public class GpsPosition
    {
        public bool HeadingValid, SpeedValid, LatitudeValid, LongitudeValid, SeaLevelAltitudeValid;
        public float Heading;
        public float SpeedKmh;
        public float SpeedMiles { get { return SpeedKmh / 1.609344f; } }
        public double Latitude, Longitude;
        public float SeaLevelAltitude;
    }

    public class LocationChangedEventArgs : EventArgs
    {
        public LocationChangedEventArgs(GpsPosition aPosition) { Position = aPosition; }
        public GpsPosition Position { get; private set; }
    }

    public class DeviceStateChangedEventArgs : EventArgs
    {
        public DeviceStateChangedEventArgs(GpsDeviceState aDeviceState) { DeviceState = aDeviceState; }
        public GpsDeviceState DeviceState { get; private set; }
    }

    public delegate void LocationChangedEventHandler(object sender, LocationChangedEventArgs args);
    public delegate void DeviceStateChangedEventHandler(object sender, DeviceStateChangedEventArgs args);

    public class Gps
    {
        public event LocationChangedEventHandler LocationChanged;
        public event DeviceStateChangedEventHandler DeviceStateChanged;

        public bool Opened { get; private set; }

        public void Open() { Opened = true; }

        public void Close() { Opened = false; }
    }
}
