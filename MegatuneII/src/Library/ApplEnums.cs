namespace MegatuneII.Library
{
    /// <summary>
    /// The engine controller; the names are the values stored in ApplSettings.xml.
    /// </summary>
    public enum ControllerTypes
    {
        MegasquirtBG,
        MS2Extra,
        VEMS,
    }

    /// <summary>
    /// Mixture shown as air/fuel ratio or as lambda.
    /// </summary>
    public enum AfrDisplay
    {
        AFR,
        Lambda,
    }

    /// <summary>
    /// Temperatures shown in degrees Celsius or Fahrenheit.
    /// </summary>
    public enum TempDisplay
    {
        Celcius,
        Fahrenheit,
    }
}
