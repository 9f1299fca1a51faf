/*
 * Manages the active PLC driver for the rest of the program: it creates a driver and its default
 * settings object from a display name, reads and writes those settings in an XML file, and
 * forwards port, online and data calls to the driver. The DriverNames array and the eDriverNames
 * enum share index values, so names, driver objects, settings types and address converters are all
 * picked by the same number. A typical sequence is LoadDriver, OpenPort, GoOnline, then ReadData
 * or WriteData, and finally ClosePort. Messages logged by whichever driver is active are passed on
 * through evErrorMessageEvent.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using LandaDex;

namespace Symerix.PlcDrivers
{
  /// <summary>
  /// This class is responsib for handling a plc.
  /// </summary>
  public class DriverManager
  {
    #region member variables

    /// <summary>
    /// The active driver. The constructor creates it, and LoadDriver replaces it. Several
    /// properties below read and write through to this object, so the values they expose change
    /// when the driver is replaced.
    /// </summary>
    private DriverDef m_Plc;
    /// <summary>
    /// The XmlSettingID and XmlSettingFilename properties must be set before the instance overloads
    /// of GetXmlSettings and SaveXmlSetting, or LoadDriver, are called, because these fields are
    /// passed on unchanged as the file and the tag.
    /// </summary>
    private string m_XmlSettingID;
    private string m_XmlSettingFilename;
    /// <summary>
    /// OpenPort sets this to whether the port ended up open, and ReopenPort only reopens when it is
    /// true.
    /// </summary>
    private bool m_CanReopenPort = false;
    /// <summary>
    /// Stays null until LoadDriver runs InitAddressConverter. The constructor does not set it.
    /// </summary>
    private AddressConverterBase m_AddressConverter;

    #endregion // member variables
    #region Properties

    /// <summary>
    /// Settings live on the driver object, not here, so replacing m_Plc in LoadDriver also replaces
    /// the settings that this property returns.
    /// </summary>
    public DriverSetting Settings
    {
      get
      {
        return m_Plc.Settings;
      }
      private set
      {
        m_Plc.Settings = value;
      }
    }


    public string DriverName
    {
      // The name comes from the runtime type of Settings, not from the driver object, so it is an
      // empty string when Settings is null or of a type that is not recognised.
      get { return GetDriverNameFromSetting(Settings); }
    }

    public AddressConverterBase AddressConverter
    {
      get { return m_AddressConverter; }
    }

    public eDriverNames ActiveDriver
    {
      get { return m_Plc.ActiveDriver; }
    }

    public bool CanReopenPort
    {
      get { return m_CanReopenPort; }
      set { m_CanReopenPort = value; }
    }

    /// <summary>
    /// Forwards to the driver, so a value set here does not carry over to a driver created later by
    /// LoadDriver.
    /// </summary>
    public bool AdjustTimeoutInPlc
    {
      get { return m_Plc.AdjustTimeout; }
      set { m_Plc.AdjustTimeout = value; }
    }

    public int OneCharSerialTimeoutInPlc
    {
      get { return m_Plc.OneCharSerialTimeout; }
      set { m_Plc.OneCharSerialTimeout = value; }
    }

    public string XmlSettingID
    {
      get { return m_XmlSettingID; }
      set { m_XmlSettingID = value; }
    }

    public string XmlSettingFilename
    {
      get { return m_XmlSettingFilename; }
      set { m_XmlSettingFilename = value; }
    }

    /// <summary>
    /// Returns every entry of DriverNames in array order, except the Step7 Online DLL name, which
    /// is left out when Win32Kernel.FullFramework() is false. This matches LoadDriver, which
    /// replaces that name with Simulate in the same case.
    /// </summary>
    public static List<string> GetAllDriverNames()
    {
      List<string> driverNames = new List<string>();
      int nofNames = DriverManager.DriverNames.Length;

      for (int i = 0; i < nofNames; i++)
      {
        if (Win32Kernel.FullFramework() || DriverManager.DriverNames[(int)DriverManager.eDriverNames.Siemens_Step7_Online_DLL]
              .CompareTo(DriverManager.DriverNames[i]) != 0)
        {
          driverNames.Add(DriverManager.DriverNames[i]);
        }
      }

      return driverNames;
    }

    /// <summary>
    /// Only the Step7 Online DLL id gives an S7OnlineDll. Any other id falls back to a Simulator.
    /// CreatePlcDriver calls this only when FullFramework() is true.
    /// </summary>
    private DriverDef InternalCreateDllPlcDriver(eDriverNames aDriverId)
    {
      DriverDef drv = null;

      switch (aDriverId)
      {
        case eDriverNames.Siemens_Step7_Online_DLL:
          drv = new S7OnlineDll();
          break;

        default:
          drv = new Simulator();
          break;
      }

      return drv;
    }

    /// <summary>
    /// The name is matched against DriverNames with CompareTo, and the matching index is cast to
    /// eDriverNames. An unknown name leaves the index at -1, which matches no case, so the default
    /// branch gives a Simulator, for example for a name with different spelling or case.
    /// </summary>
    private DriverDef CreatePlcDriver(string aDriverName)
    {
      DriverDef drv;
      int index = -1;

      for (int i = 0; i < DriverNames.Length; i++)
      {
        if (DriverNames[i].CompareTo(aDriverName) == 0)
        {
          index = i;
          break;
        }
      }

      eDriverNames driverId = (eDriverNames)index;

      //
      // create plc...
      //
      switch (driverId)
      {
        case eDriverNames.Simulate:
          drv = new Simulator();
          break;

        case eDriverNames.Omron:
          drv = new OmronHostlink();
          break;

        case eDriverNames.Modbus_RTU:
          drv = new Modbus();
          break;

        case eDriverNames.Allen_Bradley_DF1:
          drv = new ABSLC500();
          break;

        case eDriverNames.MegaSquirt2:
          drv = new MegaSquirt2();
          break;

        case eDriverNames.VEMS:
          drv = new VEMS();
          break;

        case eDriverNames.Siemens_S7_200_PPI:
          drv = new S7200PPI();
          break;

        case eDriverNames.Siemens_S7_300_MPI:
          drv = new S7300MPI();
          break;

        case eDriverNames.Siemens_Step7_Online_DLL:
          // Outside the full framework the DLL driver is not built, and a Simulator takes its
          // place.
          if (Win32Kernel.FullFramework())
          {
            drv = InternalCreateDllPlcDriver(driverId);
          }
          else
          {
            drv = new Simulator();
          }
          break;

        default:
          drv = new Simulator();
          break;
      }

      return drv;
    }

    /// <summary>
    /// Uses the same name-to-index lookup as CreatePlcDriver, so an unknown name gives a
    /// SimulatorSettings. This settings object then serves as the template that the XML reader
    /// fills in.
    /// </summary>
    private static DriverSetting LoadDefaultSetting(string aDriverName)
    {
      DriverSetting def;
      int index = -1;

      for (int i = 0; i < DriverNames.Length; i++)
      {
        if (DriverNames[i].CompareTo(aDriverName) == 0)
        {
          index = i;
          break;
        }
      }

      eDriverNames driverId = (eDriverNames)index;

      switch (driverId)
      {
        case eDriverNames.Simulate:
          def = new SimulatorSettings();
          break;

        case eDriverNames.Omron:
          def = new OmronSettings();
          break;

        case eDriverNames.Modbus_RTU:
          def = new ModbusSettings();
          break;

        case eDriverNames.Allen_Bradley_DF1:
          def = new AllenBradleyDF1Settings();
          break;

        case eDriverNames.MegaSquirt2:
          def = new MegaSquirt2Settings();
          break;

        case eDriverNames.VEMS:
          def = new VEMSSettings();
          break;

        case eDriverNames.Siemens_S7_200_PPI:
          def = new S7200PPISettings();
          break;

        case eDriverNames.Siemens_S7_300_MPI:
          def = new S7300MPISettings();
          break;

        case eDriverNames.Siemens_Step7_Online_DLL:
          def = new S7OnlineDllSettings();
          break;

        default:
          def = new SimulatorSettings();
          break;
      }
      return def;
    }

    /// <summary>
    /// The reverse of LoadDefaultSetting: the settings type is mapped back to its display name. The
    /// is tests run in this order, so an object of a derived settings type returns the name of the
    /// first base type it matches. A null or unrecognised setting gives an empty string.
    /// </summary>
    public static string GetDriverNameFromSetting(DriverSetting aSetting)
    {

      if (aSetting is SimulatorSettings)
      {
        return DriverNames[(int)eDriverNames.Simulate];
      }

      if (aSetting is OmronSettings)
      {
        return DriverNames[(int)eDriverNames.Omron];
      }

      if (aSetting is ModbusSettings)
      {
        return DriverNames[(int)eDriverNames.Modbus_RTU];
      }

      if (aSetting is AllenBradleyDF1Settings)
      {
        return DriverNames[(int)eDriverNames.Allen_Bradley_DF1];
      }

      if (aSetting is MegaSquirt2Settings)
      {
        return DriverNames[(int)eDriverNames.MegaSquirt2];
      }

      if (aSetting is VEMSSettings)
      {
        return DriverNames[(int)eDriverNames.VEMS];
      }

      if (aSetting is S7200PPISettings)
      {
        return DriverNames[(int)eDriverNames.Siemens_S7_200_PPI];
      }

      if (aSetting is S7300MPISettings)
      {
        return DriverNames[(int)eDriverNames.Siemens_S7_300_MPI];
      }

      if (aSetting is S7OnlineDllSettings)
      {
        return DriverNames[(int)eDriverNames.Siemens_Step7_Online_DLL];
      }

      return string.Empty;
    }

    /// <summary>
    /// Instance overload: uses this object's XmlSettingFilename and XmlSettingID, and returns null
    /// when no stored setting could be read.
    /// </summary>
    public DriverSetting GetXmlSettings(string aDriverName)
    {
      return GetXmlSettings(XmlSettingFilename, XmlSettingID, aDriverName);
    }

    public void SaveXmlSetting(string aDriverName, DriverSetting aSettings)
    {
      SaveXmlSetting(XmlSettingFilename, XmlSettingID, aDriverName, aSettings);
    }


    #endregion // Properties
    #region Init

    /// <summary>
    /// Starts from the default settings for the name, lets ReadSettings fill them from the XML
    /// file, and stores the result as Settings even when the read fails. The return value only
    /// reports whether the read succeeded, and LoadDriver uses it to decide whether to fall back to
    /// defaults.
    /// </summary>
    private bool LoadCurrentSettings(string aDriverName)
    {
      object aSetting = LoadDefaultSetting(aDriverName);
      XmlSerializerClass xmlSettingHandler = new XmlSerializerClass(DriverManager.XML_ROOT_ID, 
        DriverManager.XML_DRIVER_ID, DriverManager.XML_SETTINGS_ID, DriverManager.XML_PLCDRIVER_ID);
      bool rValue = xmlSettingHandler.ReadSettings(XmlSettingFilename, XmlSettingID, aDriverName, ref aSetting);
      Settings = aSetting as DriverSetting;
      return rValue;
    }

    /// <summary>
    /// These four tag names are passed to every XmlSerializerClass created in this class, so
    /// reading, writing, deleting and listing all use the same XML layout.
    /// </summary>
    internal static string XML_ROOT_ID = "root";
    internal static string XML_DRIVER_ID = "Driver";
    internal static string XML_SETTINGS_ID = "Settings";
    internal static string XML_PLCDRIVER_ID = "PlcDriver";

    /// <summary>
    /// The position of each name must equal the value of the matching eDriverNames member. Code
    /// here indexes this array with a cast enum, and it casts a found index back to the enum.
    /// </summary>
    internal static string[] DriverNames = new string[]
    {
      "Simulate",
      "Omron",
      "Modbus RTU",
      "Allen Bradley DF1",
      "MegaSquirt2",
      "VEMS",
      "Siemens S7-200 PPI",
      "Siemens S7-300 MPI",
      "Siemens Step7-Online DLL"
    };

    public enum eDriverNames
    {
      Simulate = 0,
      Omron = 1,
      Modbus_RTU = 2,
      Allen_Bradley_DF1 = 3,
      MegaSquirt2 = 4,
      VEMS = 5,
      Siemens_S7_200_PPI = 6,
      Siemens_S7_300_MPI = 7,
      Siemens_Step7_Online_DLL = 8,
    }

    /// <summary>
    /// Writes the Settings now held in memory under the given driver name, at the file and tag set
    /// in XmlSettingFilename and XmlSettingID.
    /// </summary>
    private void SaveCurrentSettings(string aDriverName)
    {
      XmlSerializerClass xmlSettingHandler = new XmlSerializerClass(DriverManager.XML_ROOT_ID, 
        DriverManager.XML_DRIVER_ID, DriverManager.XML_SETTINGS_ID, DriverManager.XML_PLCDRIVER_ID);
      object values = Settings;
      xmlSettingHandler.WriteSettings(XmlSettingFilename, XmlSettingID, aDriverName, ref values);
    }

    /// <summary>
    /// Reads Settings for a drivername
    /// </summary>
    /// <param name="aFilename">inputfile</param>
    /// <param name="aXmlSettingID">XMLtag to find the setting in inputfile</param>
    /// <param name="aDriverName">name of driver, e.g. Simulate</param>
    /// <returns>Setting or null if not found</returns>
    public static DriverSetting GetXmlSettings(string aFilename, string aXmlSettingID, string aDriverName)
    {
      // The default object gives ReadSettings a value of the right concrete type to fill. On
      // failure that object is thrown away and null is returned.
      object aSetting = LoadDefaultSetting(aDriverName);
      XmlSerializerClass xmlSettingHandler = new XmlSerializerClass(DriverManager.XML_ROOT_ID,
        DriverManager.XML_DRIVER_ID, DriverManager.XML_SETTINGS_ID, DriverManager.XML_PLCDRIVER_ID);
      bool rValue = xmlSettingHandler.ReadSettings(aFilename, aXmlSettingID, aDriverName, ref aSetting);

      if (rValue)
      {
        return (DriverSetting)aSetting;
      }

      return null;
    }

    /// <summary>
    /// Saves Settings for a drivers setting
    /// </summary>
    /// <param name="aFilename">outputfile</param>
    /// <param name="aXmlSettingID">XMLtag to find the setting in outputfile</param>
    /// <param name="aDriverName">name of driver, e.g. Simulate</param>
    /// <param name="aSettings">Setting to save</param>
    public static void SaveXmlSetting(string aFilename, string aXmlSettingID, string aDriverName, DriverSetting aSettings)
    {
      XmlSerializerClass xmlSettingHandler = new XmlSerializerClass(DriverManager.XML_ROOT_ID,
        DriverManager.XML_DRIVER_ID, DriverManager.XML_SETTINGS_ID, DriverManager.XML_PLCDRIVER_ID);
      object aSettingsObj = aSettings;
      xmlSettingHandler.WriteSettings(aFilename, aXmlSettingID, aDriverName, ref aSettingsObj);
    }

    /// <summary>
    /// Deletes Settings for a driver at the XMLtag
    /// </summary>
    /// <param name="aFilename">outputfile</param>
    /// <param name="aXmlSettingID">XMLtag to find the setting in outputfile</param>
    /// <param name="aDriverName">name of driver, e.g. Simulate</param>
    public static void DeleteXmlSettings(string aFilename, string aXmlSettingID, string aDriverName)
    {
      XmlSerializerClass xmlSettingHandler = new XmlSerializerClass(DriverManager.XML_ROOT_ID,
        DriverManager.XML_DRIVER_ID, DriverManager.XML_SETTINGS_ID, DriverManager.XML_PLCDRIVER_ID);
      xmlSettingHandler.DeleteSetting(aFilename, aXmlSettingID, aDriverName);
     }

    /// <summary>
    /// Groups the stored entries by AttributeString1, keeping each group's AttributeString2 values
    /// in file order. For example, the pairs (Omron, A), (Omron, B) and (Modbus RTU, C) give Omron
    /// → [A, B] and Modbus RTU → [C]. Duplicate pairs are kept as repeated entries in the list.
    /// </summary>
    public static Dictionary<string, List<string>> GetXmlNameOfAllUserSettings(string aFilename)
    {
      XmlSerializerClass xmlSettingHandler = new XmlSerializerClass(DriverManager.XML_ROOT_ID,
        DriverManager.XML_DRIVER_ID, DriverManager.XML_SETTINGS_ID, DriverManager.XML_PLCDRIVER_ID);
      List<XmlListData> allDrivers = xmlSettingHandler.GetNameOfAllUserSettings(aFilename);
      Dictionary<string, List<string>> allEntries = new Dictionary<string, List<string>>(allDrivers.Count);

      for (int i = 0; i < allDrivers.Count; i++)
      {
        List<string> xmlIDs;

        if (!allEntries.ContainsKey(allDrivers[i].AttributeString1))
        {
          xmlIDs = new List<string>(5);
          xmlIDs.Add(allDrivers[i].AttributeString2);
          allEntries.Add(allDrivers[i].AttributeString1, xmlIDs);
        }
        else if (allEntries.TryGetValue(allDrivers[i].AttributeString1, out xmlIDs))
        {
          xmlIDs.Add(allDrivers[i].AttributeString2);
        }
      }

      return allEntries;
    }

    #endregion // Init
    #region observer pattern support

    /// <summary>
    /// Event arguments class may be used when notifying observers.
    /// </summary>
    public class ErrorMessageEventArgs : EventArgs
    {
      /// <summary>
      /// The text of the message, taken from MessageLoggedEventArgs.Msg of the active driver's
      /// logger.
      /// </summary>
      public readonly string Msg;

      public ErrorMessageEventArgs(string aMsg)
      {
        Msg = aMsg;
      }
    }

    /// <summary>
    /// event, error message logged by the driver
    /// </summary>
    public event EventHandler<ErrorMessageEventArgs> evErrorMessageEvent;

    #endregion

    #region Constructor and destructor

    /// <summary>
    /// Constructor
    /// </summary>
    public DriverManager()
    {
      // Starts with a Simulator driver, so calls made before LoadDriver have a driver object to
      // use. The handler added here is moved to each new driver by LoadDriver, so subscribers to
      // evErrorMessageEvent keep receiving messages after a driver change.
      m_Plc = CreatePlcDriver(DriverNames[(int)eDriverNames.Simulate]);
      m_Plc.Logger.evMessageLoggedEvent += 
        new EventHandler<MessageLogger.MessageLoggedEventArgs>(evErrorMsgLogged);
    }
    #endregion

    #region Driver api

    /// <summary>
    /// Passes each message from the driver's logger on to this manager's subscribers, with this
    /// manager as the sender. Nothing is raised when there are no subscribers.
    /// </summary>
    private void evErrorMsgLogged(object src, MessageLogger.MessageLoggedEventArgs aUte)
    {
      if ((evErrorMessageEvent) != null)
      {
        evErrorMessageEvent(this, new ErrorMessageEventArgs(aUte.Msg));
      }
    }

    /// <summary>
    /// adjust timeout for driver
    /// </summary>
    /// <param name="aNumOfRegisters">number of registers in a read command</param>
    public bool AutoAdjustTimeout(int aNumOfRegisters)
    {
      // Passes the call to the active driver unchanged, and returns whatever that driver reports.
      return m_Plc.AutoAdjustTimeout(aNumOfRegisters);
    }

    /// <summary>
    /// Saves the current settings in memory to xml-file
    /// </summary>
    public void SaveCurrentSettings()
    {
      // The name under which the settings are saved comes from the type of the settings, so the
      // settings are stored under the driver they belong to.
      string name = GetDriverNameFromSetting(Settings);
      SaveCurrentSettings(name);
    }

    /// <summary>
    /// Picks the converter from the driver's own ActiveDriver value, not from the name requested in
    /// LoadDriver. Any value without a case leaves the previous converter in place.
    /// </summary>
    private void InitAddressConverter()
    {
      switch (m_Plc.ActiveDriver)
      {
        case eDriverNames.Simulate :
          m_AddressConverter = new AddressConverterSimulate(this);
          break;
        case eDriverNames.Omron :
          m_AddressConverter = new AddressConverterOmron(this);
          break;
        case eDriverNames.Modbus_RTU :
          m_AddressConverter = new AddressConverterModbus(this);
          break;
        case eDriverNames.Allen_Bradley_DF1:
          m_AddressConverter = new AddressConverterABSLC500(this);
          break;
        case eDriverNames.MegaSquirt2:
          m_AddressConverter = new AddressConverterMegasquirt2(this);
          break;
        case eDriverNames.VEMS:
          m_AddressConverter = new AddressConverterVEMS(this);
          break;
        case eDriverNames.Siemens_S7_200_PPI:
          m_AddressConverter = new AddressConverterS7200(this);
          break;
        case eDriverNames.Siemens_S7_300_MPI:
          m_AddressConverter = new AddressConverterS7300(this);
          break;
        case eDriverNames.Siemens_Step7_Online_DLL:
          m_AddressConverter = new AddressConverterS7OnlineDll(this);
          break;
        default:
          break;
      }
    }

    /// <summary>
    /// Loading a driver by name
    /// </summary>
    /// <param name="aDriverName">named got from DriverNames, e.g. "Simulate"</param>
    /// <returns>true if success</returns>
    public virtual bool LoadDriver(string aDriverName)
    {
      // Keeps the same rule as GetAllDriverNames and CreatePlcDriver: outside the full framework
      // the Step7 Online DLL cannot be loaded, so Simulate is loaded in its place.
      if (!Win32Kernel.FullFramework() && DriverNames[(int)eDriverNames.Siemens_Step7_Online_DLL].CompareTo(aDriverName) == 0)
      {
        aDriverName = DriverNames[(int)eDriverNames.Simulate];
      }
      
      // A new driver is created only when the requested name differs from the driver named by the
      // current settings; the old one goes offline, closes its port and stops logging to us.
      // Otherwise the existing driver and its port are kept and only the settings are reloaded.
      if (String.Compare(GetDriverNameFromSetting(Settings), aDriverName) != 0)
      {
        ClosePort();
        // The handler is removed before m_Plc is replaced. Without this, the old driver would keep
        // a reference to this manager and could still raise messages through it.
        m_Plc.Logger.evMessageLoggedEvent -= evErrorMsgLogged;
        m_Plc = CreatePlcDriver(aDriverName);
        m_Plc.Logger.evMessageLoggedEvent += 
          new EventHandler<MessageLogger.MessageLoggedEventArgs>(evErrorMsgLogged);
      }

      // If the XML file has no stored settings for this name, fresh defaults are used. The method
      // returns true in both cases, and the converter is rebuilt for the driver that is now
      // active.
      bool rValue = LoadCurrentSettings(aDriverName);
      if (!rValue)
      {
        Settings = LoadDefaultSetting(aDriverName);
      }

      InitAddressConverter();
      return true;
    }

    /// <summary>
    /// Loading a driver by enum
    /// </summary>
    /// <param name="aDriverName">eDriverNames enumvalue</param>
    /// <returns>true if success</returns>
    public virtual bool LoadDriver(eDriverNames aDriverName)
    {
      // The enum value is used as an index into DriverNames, so it must lie between Simulate and
      // Siemens_Step7_Online_DLL.
      string driverName = DriverManager.DriverNames[(int)aDriverName];
      return LoadDriver(driverName);
    }

    /// <summary>
    /// Reload the current settings
    /// </summary>
    /// <returns>true on success</returns>
    public bool ReloadCurrentSettings()
    {
      // Reloads from XML under the name of the current settings type. If that read fails, Settings
      // is still replaced by the defaults that LoadCurrentSettings started from.
      bool rValue = LoadCurrentSettings(GetDriverNameFromSetting(Settings));
      return rValue;
    }

    #region port

    /// <summary>
    /// Open port.
    /// </summary>
    /// <param name="aLineMode">serial or tcp line</param>
    /// <returns>true if OK</returns>
    public virtual bool OpenPort(DriverDef.LineMode aLineMode)
    {
      //
      // open port
      //
      if (!m_Plc.IsPortOpen)
      {
        string comPort;
        switch (aLineMode)
        {
          case DriverDef.LineMode.None:
            break;
          
          case DriverDef.LineMode.Serial:
            // The port name is "COM" followed by the number from the settings. For example, port 3
            // gives "COM3" on the full framework and "COM3:" otherwise.
            comPort = "COM" + Settings.Serial.Port;
            if (!Win32Kernel.FullFramework())
            {
              comPort += ":";
            }
            m_Plc.OpenPort(comPort);
            break;
          
          case DriverDef.LineMode.Tcp:
            m_Plc.OpenPort(Settings.TCP.IPaddress, Settings.TCP.TCPport);
            break;
        
          default :
            CanReopenPort = false;
            break;
        }
      }

      // Whatever branch ran, and also when the port was already open, the reopen flag and the
      // return value both show whether the port is open now.
      this.CanReopenPort = m_Plc.IsPortOpen;
      return m_Plc.IsPortOpen;
    }

    /// <summary>
    /// Close port.
    /// </summary>
    /// <returns>true if the port is closed</returns>
    public virtual bool ClosePort()
    {
      // The driver is taken offline before its port is closed. The result is true when the port
      // ends up closed, whether or not it was open before the call.
      if (IsOnline)
      {
        GoOffline();
      }

      if (m_Plc.IsPortOpen)
      {
        m_Plc.ClosePort();
      }

      if (!m_Plc.IsPortOpen)
      {
        return true;
      }
      return false;
    }

    /// <summary>
    /// When CanReopenPort is false, nothing is attempted and the current port state is returned.
    /// </summary>
    public bool ReopenPort()
    {
      if (CanReopenPort)
      {
        return m_Plc.ReopenPort();
      }
      return IsPortOpen;
    }

    #endregion // port
    #region online

    public virtual bool GoOnline()
    {
      // Communication is only started when the driver is not already online and its port is open.
      // The caller learns the outcome from the returned IsOnline.
      if (!IsOnline && m_Plc.IsPortOpen)
      {
        m_Plc.InitPlcCommunication();
      }

      return IsOnline;
    }

    /// <summary>
    /// Go offline
    /// </summary>
    /// <returns>true if online</returns>
    public virtual bool GoOffline()
    {
      if (IsOnline)
      {
        // A failed close is tried once more after DelayUtil.DoDelay(200). The return value is the
        // online state after these attempts, so false means the driver is now offline.
        bool aRetVal = m_Plc.ClosePlcCommunication();
        if (!aRetVal)
        {
          DelayUtil.DoDelay(200);
          aRetVal = m_Plc.ClosePlcCommunication();
        }
      }

      return IsOnline;
    }
    
    public bool IsOnline
    {
      get {return m_Plc != null && m_Plc.IsOnline ;}
    }

    public bool IsPortOpen
    {
      get {return m_Plc != null && m_Plc.IsPortOpen ;}
    }

    public MessageLogger Logger
    {
      get
      {
        if (m_Plc != null)
        {
          return m_Plc.Logger;
        }
        return null;
      }
    }

    #endregion // online
    #region READ/WRITE data
    
    /// <summary>
    /// Turns a raw address into an offset within its register range: a raw address below
    /// IRRegisterStart is used as it is, and one in a later range has the start of that range
    /// subtracted. For example, FloatRegisterStart + 3 gives 3. Addresses at or above
    /// SpecialRegisterReadStart give 0.
    /// </summary>
    public static int CalcUIAddress(int aRawAddress)
    {
      int rValue = 0;

      //
      // calculate address
      //
      if (aRawAddress < PlcStruc2.IRRegisterStart)
      {
        rValue = aRawAddress;
      }

      if ((aRawAddress >= PlcStruc2.IRRegisterStart) && (aRawAddress < PlcStruc2.FloatRegisterStart))
      {
        rValue = aRawAddress - PlcStruc2.IRRegisterStart;
      }

      if ((aRawAddress >= PlcStruc2.FloatRegisterStart) && (aRawAddress < PlcStruc2.StringRegisterStart))
      {
        rValue = aRawAddress - PlcStruc2.FloatRegisterStart;
      }

      if ((aRawAddress >= PlcStruc2.StringRegisterStart) && (aRawAddress < PlcStruc2.SpecialRegisterReadStart))
      {
        rValue = aRawAddress - PlcStruc2.StringRegisterStart;
      }

      return rValue;
    }

    /// <summary>
    /// Uses the same range tests as CalcUIAddress, and also chooses the read or write command for
    /// the range. Each test is a separate if, so a later matching range overwrites an earlier
    /// result.
    /// </summary>
    public PlcCmds SetupAddress1(int aRawAddress, out int aCalculatedAddress, bool aReadCmd)
    {
      PlcCmds findCmd = PlcCmds.NONE;
      aCalculatedAddress = 0;

      //
      // calculate address
      //
      if (aRawAddress < PlcStruc2.IRRegisterStart)
      {
        aCalculatedAddress = aRawAddress;
        findCmd = aReadCmd ? PlcCmds.READ_PLC_MEM : PlcCmds.WRITE_PLC_MEM;
      }

      if ((aRawAddress >= PlcStruc2.IRRegisterStart) && (aRawAddress < PlcStruc2.FloatRegisterStart))
      {
        aCalculatedAddress = aRawAddress - PlcStruc2.IRRegisterStart;
        findCmd = aReadCmd ? PlcCmds.READ_PLC_IR : PlcCmds.WRITE_PLC_IR;
      }

      if ((aRawAddress >= PlcStruc2.FloatRegisterStart) && (aRawAddress < PlcStruc2.StringRegisterStart))
      {
        aCalculatedAddress = aRawAddress - PlcStruc2.FloatRegisterStart;
        findCmd = aReadCmd ? PlcCmds.READ_PLC_FLOAT : PlcCmds.WRITE_PLC_FLOAT;
      }

      if ((aRawAddress >= PlcStruc2.StringRegisterStart) && (aRawAddress < PlcStruc2.SpecialRegisterReadStart))
      {
        aCalculatedAddress = aRawAddress - PlcStruc2.StringRegisterStart;
        findCmd = aReadCmd ? PlcCmds.READ_PLC_STRING : PlcCmds.WRITE_PLC_STRING;
      }
      
      if (aRawAddress >= PlcStruc2.SpecialRegisterReadStart)
      {
        // Special registers are looked up in a table instead of being converted. The index is
        // counted from SpecialRegisterReadStart for read addresses and from
        // SpecialRegisterWriteStart for write addresses. For example, SpecialRegisterWriteStart +
        // 2 selects SregWrite[2]. A null table leaves the command as NONE, and an index past the
        // end of the table throws.
        int cmdIndex = (aRawAddress < PlcStruc2.SpecialRegisterWriteStart)?
          aRawAddress - PlcStruc2.SpecialRegisterReadStart : aRawAddress - PlcStruc2.SpecialRegisterWriteStart;

        if (aRawAddress >= PlcStruc2.SpecialRegisterWriteStart)
        {
          if (Settings.AddressInfo.SregWrite != null)
          {
            if (cmdIndex < Settings.AddressInfo.SregWrite.Length)
            {
              findCmd = Settings.AddressInfo.SregWrite[cmdIndex].SregCommand;
            }
            else
            {
              throw new Exception("Settings.AddressInfo.SregWrite out of range");
            }
          }
        }
        else
        {
          if (Settings.AddressInfo.SregRead != null)
          {
            if (cmdIndex < Settings.AddressInfo.SregRead.Length)
            {
              findCmd = Settings.AddressInfo.SregRead[cmdIndex].SregCommand;
            }
            else
            {
              throw new Exception("Settings.AddressInfo.SregRead out of range");
            }
          }
        }
      }

      return findCmd;
    }

    /// <summary>
    /// The first register at address1 holds the string length. After PlcValueHelper.SwapBytes, only
    /// its low 8 bits are kept. The length is rounded up to an even number of bytes, and 2 bytes
    /// are added for the length register itself, so the copy into aData2.b starts with that
    /// register.
    /// </summary>
    private bool ReadPlcString(ref PlcStruc2 aData2, PlcCmds aCmd, int address1)
    {
      aData2.ClearBuffer();
      bool canProceed;

      PlcStruc plcString1 = new PlcStruc(aCmd, address1, 1);
      canProceed = m_Plc.ReadData(plcString1);

      if (canProceed)
      {
        // A length of 0 skips the read, and the call returns true with the buffer of aData2
        // cleared.
        ushort aStrLen = BitConverter.ToUInt16(plcString1.b, 0);
        aStrLen = PlcValueHelper.SwapBytes(aStrLen);
        aStrLen &= 0xFF;
        if (aStrLen > 0)
        {
          if (aStrLen < 258)
          {
            ushort byteLen = aStrLen;

            if ((byteLen % 2) != 0)
            {
              byteLen++;
            }

            byteLen += 2; // Hoppar över antalet Byte i Stringen

            int MAX_BYTE_TRANS = m_Plc.Settings.Options.MaxByteIOTrans;
            int MAX_REG_TRANS_MINUS = MAX_BYTE_TRANS / 2;
            // Worked example: a length of 5 becomes 6 bytes, plus 2, which is 8 bytes or 4
            // registers. With MaxByteIOTrans set to 4 (2 registers per transfer), this gives
            // antalGr = 2 full reads and antalMd = 0, with no tail read.
            int antalGr = ((byteLen / 2) / MAX_REG_TRANS_MINUS);
            int antalMd = (byteLen / 2 % MAX_REG_TRANS_MINUS);
            int writeOffset = 0;
            plcString1.address = address1;
            plcString1.antalRegisters = (ushort)MAX_REG_TRANS_MINUS;
            // Each full chunk moves the PLC address forward by registers and the buffer offset
            // forward by bytes. A failed chunk clears the destination buffer and ends the read.
            for (int i = 0; i < antalGr; i++)
            {
              canProceed = m_Plc.ReadData(plcString1);
              if (canProceed)
              {
                Buffer.BlockCopy(plcString1.b, 0, aData2.b, writeOffset, MAX_BYTE_TRANS);
              }
              else
              {
                aData2.ClearBuffer();
                return false;
              }

              plcString1.address += (ushort)MAX_REG_TRANS_MINUS;
              writeOffset += MAX_BYTE_TRANS;
            }
            // The tail read copies only antalMd registers, which is antalMd * 2 bytes, to the
            // offset that the full chunks reached. If it fails, the buffer is cleared and false is
            // returned.
            if (antalMd > 0)
            {
              plcString1.antalRegisters = (ushort)antalMd;
              canProceed = m_Plc.ReadData(plcString1);
              if (canProceed)
              {
                Buffer.BlockCopy(plcString1.b, 0, aData2.b, writeOffset, (antalMd) * 2);
              }
              else
              {
                //Error!
                aData2.ClearBuffer();
              }
            }
          }
          else
          {
            throw new Exception("String read to long...");
          }
        }
      }
      
      return canProceed;
    }

    /// <summary>
    /// Each call first enables reopening. If ReopenInfo asks for a reopen, the port is reopened and
    /// the reopen state is reset. If that reopen fails, SetReopenNow is called and false is
    /// returned at once.
    /// </summary>
    public bool ReadData(PlcStruc2 aData2)
    {
      bool canProceed = false;

      if (aData2 == null)
      {
        throw new ArgumentNullException("aData2 is NULL");
      }

      m_Plc.ReopenInfo.Enable = true;

      //
      // check if a reopen is needed
      //
      if (m_Plc.ReopenInfo.TryToReopen())
      {
        canProceed = m_Plc.ReopenPort();
        m_Plc.ReopenInfo.Reset();

        if (!canProceed)
        {
          m_Plc.ReopenInfo.SetReopenNow();
          return false;
        }
      }
      
      if (!m_Plc.IsPortOpen)
      {
        return false;
      }

      PlcCmds readCmd;
      int address1;
      // The raw address in aData2 selects both the command and the address sent to the driver.
      // Addresses that give NONE return false without any transfer.
      readCmd = SetupAddress1(aData2.address, out address1, true);
      if (readCmd == PlcCmds.NONE)
      {
        return false;
      }

      //
      // special handling of plc string
      //
      if (readCmd == PlcCmds.READ_PLC_STRING)
      {
        canProceed = ReadPlcString(ref aData2, readCmd, address1);
      }
      else
      {
        PlcStruc plc1 = new PlcStruc(readCmd, address1, aData2.antalRegisters);
        canProceed = m_Plc.ReadData(plc1);
        if (canProceed)
        {
          // The whole buffer of the driver's result is copied, so aData2.b must be at least as
          // long as plc1.b.
          Buffer.BlockCopy(plc1.b, 0, aData2.b, 0, plc1.b.Length);
        }
      }


      return canProceed;
    }

    /// <summary>
    /// Checks for null and for an open port, and chooses the command from the address in the same
    /// way as ReadData. It does not run the reopen check at the start of ReadData. String commands
    /// go through WritePlcString, and other commands are sent as a single transfer.
    /// </summary>
    public bool  WriteData(PlcStruc2 aData2)
    {
      bool canProceed = false;

      if (aData2 == null)
      {
        throw new ArgumentNullException("aData2 is NULL");
      }

      if (!m_Plc.IsPortOpen)
      {
        return false;
      }

      PlcCmds writeCmd;
      int address1;
      writeCmd = SetupAddress1(aData2.address, out address1, false);
      if (writeCmd == PlcCmds.NONE)
      {
        return false;
      }

      //
      // special handling of plc string
      //
      if (writeCmd == PlcCmds.WRITE_PLC_STRING)
      {
        canProceed = WritePlcString(aData2, writeCmd, address1);
      }
      else
      {
        PlcStruc plc1 = new PlcStruc(writeCmd, address1,
          aData2.antalRegisters);
        // The request buffer is filled from aData2.b up to the length of plc1.b before the driver
        // call. A shorter aData2.b makes BlockCopy throw.
        Buffer.BlockCopy(aData2.b, 0, plc1.b, 0, plc1.b.Length);
        canProceed = m_Plc.ReadData(plc1);
      }

      return canProceed;
    }

    private bool WritePlcString(PlcStruc2 aData2, PlcCmds aCmd, int address1)
    {
      bool canProceed = false;
      int MAX_BYTE_TRANS = m_Plc.Settings.Options.MaxByteIOTrans;
      int MAX_REG_TRANS_MINUS = MAX_BYTE_TRANS / 2;

      int antalGr, antalMd, addOn;
      // Worked example: with 5 registers and MaxByteIOTrans set to 4 (2 registers per transfer),
      // antalGr = 2 and antalMd = 1. Full chunks take bytes 0 to 3 and 4 to 7, and the tail takes
      // 2 bytes from offset 8 at address1 + 4. When the registers fit in one transfer, everything
      // goes in the tail. When antalRegisters is 0, nothing is sent and false is returned.
      if (aData2.antalRegisters > MAX_REG_TRANS_MINUS)
      {
        antalGr = aData2.antalRegisters / MAX_REG_TRANS_MINUS;
        antalMd = aData2.antalRegisters % MAX_REG_TRANS_MINUS;
        addOn = MAX_REG_TRANS_MINUS;
      }
      else
      {
        antalGr = 0;
        antalMd = aData2.antalRegisters;
        addOn = aData2.antalRegisters;
      }

      int readOffset = 0;
      PlcStruc plc1 = new PlcStruc(aCmd, address1, (ushort)addOn);
      // A failed chunk ends the write with false; the tail transfer below is not sent.
      for (int i = 0; i < antalGr; i++)
      {
        Buffer.BlockCopy(aData2.b, readOffset, plc1.b, 0, MAX_BYTE_TRANS);
        canProceed = m_Plc.ReadData(plc1);
        if (!canProceed)
        {
          return false;
        }

        plc1.address += (ushort)MAX_REG_TRANS_MINUS;
        readOffset += MAX_BYTE_TRANS;
      }

      if (antalMd > 0)
      {
        // The register count is reduced to the remainder, and only that many bytes are copied.
        plc1.antalRegisters = (ushort)antalMd;
        Buffer.BlockCopy(aData2.b, readOffset, plc1.b, 0, antalMd * 2);
        canProceed = m_Plc.ReadData(plc1);
      }

      return canProceed;
    }

    #endregion // READ/WRITE data

    #endregion // Driver api
  }
}
