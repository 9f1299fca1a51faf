/*
 * Saves and loads application-wide settings as an XML file in the active project's config
 * directory. ApplSettings holds the serializable properties, and its constructor supplies the
 * defaults. ApplFile writes the instance held in Program.formMain.ApplSetting with XmlSerializer
 * and reads it back the same way. SaveSettings always overwrites the file, while ReadSettings
 * replaces the held object only when the file exists and deserializes cleanly. Both return false
 * on failure, and an I/O or XML error also shows a message box.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Xml.Serialization;
using System.Xml;

namespace MegatuneII.Library
{
  [XmlRoot]
  public class ApplSettings
  {
    private string m_ActivationKey;
    private ControllerTypes m_Controller;
    private AfrDisplay m_EgoDisplay;
    private TempDisplay m_TemperatureDisplay;
    private string m_LoggingDir;
    private bool m_UseGPS;
    private bool m_FuelInKmL;
    private bool m_SpeedInMiles;
    private int m_NumOfCylinders;
    private int m_InjectorCC;
    private int m_DividerOrAlternating;
    private string m_WebID;
    private int m_InfoCounter1;

    /// <summary>
    /// XmlSerializer calls this constructor before it fills in properties, so any element missing
    /// from the file keeps the default set here. FuelInKmL and SpeedInMiles are not assigned and
    /// start false.
    /// </summary>
    public ApplSettings()
    {
      m_ActivationKey = " ";
      m_Controller = ControllerTypes.MegasquirtBG;
      m_EgoDisplay = AfrDisplay.AFR;
      m_TemperatureDisplay = TempDisplay.Celcius;
      m_LoggingDir = @"\";
      m_UseGPS = false;
      m_NumOfCylinders = 8;
      m_InjectorCC = 250;
      m_DividerOrAlternating = 1;
      m_WebID = ApplFile.DefaultWebID;
      m_InfoCounter1 = 0;
    }

    /// <summary>
    /// An XmlElement with no name uses the property name as the element name. Renaming a property,
    /// for example WebID1, changes the file format, and existing files then load that value as the
    /// default.
    /// </summary>
    [XmlElement]
    public string ActivationKey { get { return m_ActivationKey; } set { m_ActivationKey = value; } }
    [XmlElement]
    public ControllerTypes Controller { get { return m_Controller; } set { m_Controller = value; } }
    [XmlElement]
    public AfrDisplay EgoDisplay { get { return m_EgoDisplay; } set { m_EgoDisplay = value; } }
    [XmlElement]
    public TempDisplay TemperatureDisplay { get { return m_TemperatureDisplay; } set { m_TemperatureDisplay = value; } }
    [XmlElement]
    public string LoggingDir { get { return m_LoggingDir; } set { m_LoggingDir = value; } }
    [XmlElement]
    public bool UseGPS { get { return m_UseGPS; } set { m_UseGPS = value; } }
    [XmlElement]
    public bool FuelInKmL { get { return m_FuelInKmL; } set { m_FuelInKmL = value; } }
    [XmlElement]
    public bool SpeedInMiles { get { return m_SpeedInMiles; } set { m_SpeedInMiles = value; } }
    [XmlElement]
    public int NumOfCylinders { get { return m_NumOfCylinders; } set { m_NumOfCylinders = value; } }
    [XmlElement]
    public int InjectorCC { get { return m_InjectorCC; } set { m_InjectorCC = value; } }
    [XmlElement]
    public int DividerOrAlternating { get { return m_DividerOrAlternating; } set { m_DividerOrAlternating = value; } }
    [XmlElement]
    public string WebID1 { get { return m_WebID; } set { m_WebID = value; } }
    [XmlElement]
    public int InfoCounter1 { get { return m_InfoCounter1; } set { m_InfoCounter1 = value; } }
  }

  public class ApplFile
  {
    private const String ApplicationSettingsName = @"ApplSettings.xml";

    /// <summary>
    /// The ApplSettings constructor reads this public static, so a change to it reaches only
    /// objects built afterwards.
    /// </summary>
    public static String DefaultWebID = "MyWebIdString";

    /// <summary>
    /// Looks in ActiveConfigDir joined with Path.Combine; ReadSettings builds the same path.
    /// </summary>
    private static bool CheckFileExist( String aFile )
    {
      String vFilename = Program.formMain.Project.ActiveConfigDir;
      vFilename = Path.Combine( vFilename, aFile );
      FileInfo fi = new FileInfo( vFilename );

      if ( fi.Exists == true )
      {
        return true;
      }
      return false;
    }

    public static bool SaveSettings()
    {
      bool bRet = true;

      // This builds the same path that CheckFileExist and ReadSettings use, so a saved file is
      // found again only while ActiveConfigDir stays the same.
      String vFilename = Path.Combine( Program.formMain.Project.ActiveConfigDir, ApplicationSettingsName );

      FileStream fs;

      try
      {
        XmlSerializer xmlser = new XmlSerializer( typeof( ApplSettings ) );
        // FileMode.Create truncates an existing file or creates a new one, so the old contents are
        // gone as soon as the stream opens.
        using ( fs = new FileStream( vFilename, FileMode.Create ) )
          xmlser.Serialize( fs, Program.formMain.ApplSetting );
      }
      catch ( Exception exc )
      {
        MessageBox.Show( exc.Message, @"Error" );
        return false;
      }

      return bRet;
    }



    public static bool ReadSettings()
    {
      // If the file is missing, the method returns false with no message and leaves ApplSetting as
      // it is, so the caller keeps whatever settings it already had.
      if ( CheckFileExist( ApplicationSettingsName ) == true )
      {
        bool bRet = true;

        String vFilename = Path.Combine( Program.formMain.Project.ActiveConfigDir, ApplicationSettingsName );

        FileStream fs;

        try
        {
          XmlSerializer xmlser = new XmlSerializer( typeof( ApplSettings ) );
          // The result is assigned only after Deserialize returns. A malformed file or unknown
          // enum text throws, is caught below, and leaves the current ApplSetting untouched.
          using ( fs = new FileStream( vFilename, FileMode.Open ) )
          using ( XmlReader reader = XmlReader.Create( fs ) )
            Program.formMain.ApplSetting = (ApplSettings) xmlser.Deserialize( reader );
        }
        catch ( Exception exc )
        {
          MessageBox.Show( exc.Message, @"Error" );
          return false;
        }

        return bRet;
      }
      return false;
    }
  }
}
