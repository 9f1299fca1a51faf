/*
 * Runs the main window of a handheld engine monitor: it picks a driver, tag database and serial
 * settings by controller type, connects to the controller through PlcManager, mirrors tag updates
 * into bound controls, shows GPS speed and heading, and runs a file logger and a web logger.
 * FormMain_Load builds the manager through InitCommon and registers log tags; the connect button
 * then goes through CheckConnection, ConnectCOM, OpenTagdatabase and internalConnectPlc before
 * going online and subscribing to updates, which reach the UI thread through BeginInvoke. Each
 * logger pairs a UI timer, whose tick sets a request flag, with a background thread that loops
 * while that timer is enabled and consumes the flag. A delayed thread-pool job checks the
 * activation key and, if it fails, disconnects controller and GPS and blocks reconnecting until
 * restart.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Net;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using System.Text;
using System.IO;
using System.Reflection;
using MegatuneII.Library;
using MegatuneII.Properties;
using Symerix.PlcDrivers;
using Symerix.PlcControls.Common;
using Symerix.PlcControls.Setup;
using Symerix.Tagdatabase;
using LandaDex;
using Mi.Drawing;
using Mi.GPS;
using Symerix.WinControls;
using Symerix.WinControls.Input;
using MegatuneII.dk.belterio.www;
using LineMode = Symerix.PlcDrivers.DriverDef.LineMode;


namespace MegatuneII
{
    /// <summary>
    /// Holds the single PlcManager, the GPS object and the logger state, which are shared by the UI
    /// thread, the thread-pool registration check and both logger threads; flags such as
    /// doRecipeRead and the timers' Enabled properties cross threads without locks.
    /// </summary>
    public class FormMain : System.Windows.Forms.Form
	{
        private System.ComponentModel.IContainer components = null;
        private AnimatedImageButton bnConnectPlc;
        private AnimatedImageButton bnConnectGps;
        private AnimatedImageButton bnExit;
        private AnimatedImageButton bnDayNight;
        private AnimatedImageButton bnPage1;
        private AnimatedImageButton bnPage2;
        private AnimatedImageButton bnPage3;
        private System.Windows.Forms.PictureBox piPlcStatus;
        private AnimatedImageButton bnApplSettings;
        private System.Windows.Forms.Label lbStatusInfo;
        private AnimatedImageButton bnLogging;
        private System.Windows.Forms.Panel panel1;
        private AnimatedImageButton bnPortSetup;
        /// <summary>
        /// Ticks every 500 ms; each tick requests one file-log row, and its Enabled property is
        /// also the loop condition of the file-logger thread.
        /// </summary>
        internal System.Windows.Forms.Timer LogTimer;
        private System.Windows.Forms.PictureBox piGps;
        /// <summary>
        /// Given 20000 ms here, but StartWebLogger sets 30000 ms before enabling it; its Enabled
        /// property keeps the web-logger thread looping.
        /// </summary>
        private System.Windows.Forms.Timer LogWebTimer;
        private AnimatedImageButton bnWeblog;
        private System.Windows.Forms.PictureBox piWeb;

        public ProjectManager Project = null;
        
        /// <summary>
        /// Switches the display backlight through a Windows CE power call; callers only use it when
        /// Win32Kernel.FullFramework() is false.
        /// </summary>
        public class Backlight 
        {
            /// <summary>
            /// Asks the power manager to put a named device into a power state; Enable ignores the
            /// returned handle.
            /// </summary>
            [DllImport("coredll.dll", EntryPoint = "DevicePowerNotify", SetLastError = true)]
            private static extern IntPtr DevicePowerNotify(string pvDevice, CEDevicePowerState DeviceState, uint StateFlags);

            /// <summary>
            /// true requests D0 (full power) and false requests D4 (off) for the device named
            /// "BKL1:", passing 1 as the flags argument.
            /// </summary>
            public static void Enable(bool enable)
            {
                if (enable)
                    DevicePowerNotify("BKL1:", CEDevicePowerState.D0, 1);
                else
                    DevicePowerNotify("BKL1:", CEDevicePowerState.D4, 1);
            }

            /// <summary>
            /// Values follow from declaration order: PwrDeviceUnspecified is -1, D0 through D4 are
            /// 0 to 4, and PwrDeviceMaximum is 5.
            /// </summary>
            private enum CEDevicePowerState : int
            {
                PwrDeviceUnspecified = (-1),
                D0,
                D1,
                D2,
                D3,
                D4,
                PwrDeviceMaximum
            }
        }
        
        /// <summary>
        /// Created in InitCommon during form load; most handlers dereference it, so none of them
        /// may run before FormMain_Load.
        /// </summary>
        public PlcManager Plc = null;
        private bool Init = true;
        private bool doUpdateForm = true;
        /// <summary>
        /// Binds tag names to controls; SetTagNames fills it at load, and ConnectPLC hands its tags
        /// to Plc and binds its controls on connect.
        /// </summary>
        private DesignTags UserDT1 = new DesignTags(); 
        /// <summary>
        /// Wraps UpdatePlcControls in a delegate so evUpdatePlcControlsEventHandler can queue it on
        /// the UI thread with BeginInvoke.
        /// </summary>
        private DesignTags.UIUpdateHelper uiHelper;
        /// <summary>
        /// Indexed by TagdatabaseName: 0 for MegasquirtBG and any unlisted type, 1 for MS2Extra, 2
        /// for VEMS.
        /// </summary>
        private string [] m_Tagdatabases = new string[]{"TagsBGmegasquirt2.xml", "TagsMS2Extra.xml", "TagsVEMS.xml"};
        /// <summary>
        /// CheckConnection compares this with Plc.XmlSettingID to decide whether the network probe
        /// runs.
        /// </summary>
        private string WLanSettingName = "WLan";
        private string DriverSettingsName = "DriverSettings.xml";
        /// <summary>
        /// Starts as Serial; PortSetup may change it through a ref parameter, and ConnectPLC()
        /// passes it on.
        /// </summary>
        private DriverConnectMode m_ConnectMode = DriverConnectMode.Serial;
        private bool m_Init = true;
        /// <summary>
        /// Formatted speed text; stays "0" until UpdateGpsData sees a valid speed.
        /// </summary>
        internal string GpsSpeedDisplay = "0";
        private bool LoggerDisplayDate = false;
        /// <summary>
        /// Toggled by the day/night button; true dims the color scheme and turns the backlight off
        /// on a device.
        /// </summary>
        internal bool NightLight = false;
        internal ApplSettings ApplSetting;

        private string LogFilename;

        /// <summary>
        /// Row cap per log file; LogTimer_Tick stops logging once LogLines reaches it, so at one
        /// row per 500 ms tick a file runs for at least 5000 s.
        /// </summary>
        private int MaxLogLines = 10000;
        
        /// <summary>
        /// Opened by StartLogger, written only by the logger thread, and flushed and closed by
        /// StopLogger after that thread is joined.
        /// </summary>
        StreamWriter FileLogger;
        /// <summary>
        /// Counts non-empty web payloads built since the last reset; shown in angle brackets in the
        /// GPS status text and reset by the GPS and weblog buttons.
        /// </summary>
        private int WebLogCnt = 0;
        internal Gps gps;
        /// <summary>
        /// Created once at load so both GPS events can marshal to UpdateGpsData with BeginInvoke.
        /// </summary>
        private EventHandler gpsUpdateDataHandler;
        /// <summary>
        /// Latest device state and position from GPS events; stay null until the first event, and
        /// every reader checks for null first.
        /// </summary>
        private GpsDeviceState gpsDeviceState = null;
        private GpsPosition gpsPosition = null;
        internal double GpsSpeedKmh;
        /// <summary>
        /// Raised above zero by a failed delayed key check; any nonzero value makes the connect
        /// buttons refuse to go online for the rest of the run.
        /// </summary>
        private int RegistrationTimerCount = 0;
        private bool ActivationKeyOK = false;
        NumericKeyboardBox keyboardPopup;
        Symerix.WinControls.PopupComponent.IPopupNumericControl activePopup = null;
        /// <summary>
        /// True while a refresh is queued or running; the update event handler sets it before
        /// BeginInvoke and UpdatePlcControls clears it in its finally block.
        /// </summary>
        bool UpdateFlag = false;

 		/// <summary>
 		/// Builds the controls, sets up project defaults and the update delegate, and shows the
 		/// assembly version; settings and the controller are only loaded later in FormMain_Load.
 		/// </summary>
 		public FormMain()
		{
			InitializeComponent();
			bnDayNight.LabelText = "Night";

            Project = new ProjectManager();
            Project.MyApplicationName = Assembly.GetExecutingAssembly().GetName().Name;
            Project.MyProjectName = "Default";
            Project.SetActiveProjectType(ProjectManager.ProjectTypes.Default);
            // The delegate is built here so every queued refresh reuses one instance.
            uiHelper = new DesignTags.UIUpdateHelper(new DesignTags.UIUpdateHelper.GetUpdatedPlcValueDelegate(UpdatePlcControls));
            string s = VersionInfo.GetAssemblyVersion(Assembly.GetExecutingAssembly());
            Version v = new Version(s);
            lbStatusInfo.Text = "P.Brivatia (c) ver " + s;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Lays out a 240x320 client as a three-column grid of image buttons above a bottom status
        /// panel holding the controller, GPS and web icons, and wires every click, timer, load and
        /// closing handler.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormMain));
            this.bnConnectPlc = new AnimatedImageButton();
            this.bnConnectGps = new AnimatedImageButton();
            this.bnExit = new AnimatedImageButton();
            this.bnDayNight = new AnimatedImageButton();
            this.bnPage1 = new AnimatedImageButton();
            this.bnPage2 = new AnimatedImageButton();
            this.bnPage3 = new AnimatedImageButton();
            this.piPlcStatus = new System.Windows.Forms.PictureBox();
            this.bnApplSettings = new AnimatedImageButton();
            this.lbStatusInfo = new System.Windows.Forms.Label();
            this.bnLogging = new AnimatedImageButton();
            this.LogTimer = new System.Windows.Forms.Timer();
            this.panel1 = new System.Windows.Forms.Panel();
            this.piWeb = new System.Windows.Forms.PictureBox();
            this.piGps = new System.Windows.Forms.PictureBox();
            this.bnPortSetup = new AnimatedImageButton();
            this.LogWebTimer = new System.Windows.Forms.Timer();
            this.bnWeblog = new AnimatedImageButton();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // bnConnectPlc
            // 
            this.bnConnectPlc.BitmapImage = ((System.Drawing.Bitmap)(resources.GetObject("bnConnectPlc.BitmapImage")));
            this.bnConnectPlc.ForeColor = System.Drawing.Color.FromArgb(0, 0, 0);
            this.bnConnectPlc.LabelText = "Connect";
            this.bnConnectPlc.Location = new System.Drawing.Point(4, 3);
            this.bnConnectPlc.Name = "bnConnectPlc";
            this.bnConnectPlc.Size = new System.Drawing.Size(70, 70);
            this.bnConnectPlc.TabIndex = 0;
            this.bnConnectPlc.ZoomReduction = 20;
            this.bnConnectPlc.Click += new System.EventHandler(this.bnConnectPlc_Click);
            // 
            // bnConnectGps
            // 
            this.bnConnectGps.BitmapImage = ((System.Drawing.Bitmap)(resources.GetObject("bnConnectGps.BitmapImage")));
            this.bnConnectGps.ForeColor = System.Drawing.Color.FromArgb(0, 0, 0);
            this.bnConnectGps.LabelText = "Connect";
            this.bnConnectGps.Location = new System.Drawing.Point(89, 3);
            this.bnConnectGps.Name = "bnConnectGps";
            this.bnConnectGps.Size = new System.Drawing.Size(70, 70);
            this.bnConnectGps.TabIndex = 1;
            this.bnConnectGps.ZoomReduction = 20;
            this.bnConnectGps.Click += new System.EventHandler(this.bnConnectGps_Click);
            // 
            // bnExit
            // 
            this.bnExit.BitmapImage = ((System.Drawing.Bitmap)(resources.GetObject("bnExit.BitmapImage")));
            this.bnExit.ForeColor = System.Drawing.Color.FromArgb(0, 0, 0);
            this.bnExit.LabelText = "Exit";
            this.bnExit.Location = new System.Drawing.Point(169, 3);
            this.bnExit.Name = "bnExit";
            this.bnExit.Size = new System.Drawing.Size(70, 70);
            this.bnExit.TabIndex = 2;
            this.bnExit.ZoomReduction = 20;
            this.bnExit.Click += new System.EventHandler(this.bnExit_Click);
            // 
            // bnDayNight
            // 
            this.bnDayNight.BitmapImage = ((System.Drawing.Bitmap)(resources.GetObject("bnDayNight.BitmapImage")));
            this.bnDayNight.ForeColor = System.Drawing.Color.FromArgb(0, 0, 0);
            this.bnDayNight.LabelText = "Day/Night";
            this.bnDayNight.Location = new System.Drawing.Point(169, 73);
            this.bnDayNight.Name = "bnDayNight";
            this.bnDayNight.Size = new System.Drawing.Size(64, 64);
            this.bnDayNight.TabIndex = 6;
            this.bnDayNight.ZoomReduction = 20;
            this.bnDayNight.Click += new System.EventHandler(this.bnDayNight_Click);
            // 
            // bnPage1
            // 
            this.bnPage1.BitmapImage = ((System.Drawing.Bitmap)(resources.GetObject("bnPage1.BitmapImage")));
            this.bnPage1.ForeColor = System.Drawing.Color.FromArgb(0, 0, 0);
            this.bnPage1.LabelText = "Page 1";
            this.bnPage1.Location = new System.Drawing.Point(4, 218);
            this.bnPage1.Name = "bnPage1";
            this.bnPage1.Size = new System.Drawing.Size(64, 64);
            this.bnPage1.TabIndex = 8;
            this.bnPage1.ZoomReduction = 20;
            this.bnPage1.Click += new System.EventHandler(this.bnPage1_Click);
            // 
            // bnPage2
            // 
            this.bnPage2.BitmapImage = ((System.Drawing.Bitmap)(resources.GetObject("bnPage2.BitmapImage")));
            this.bnPage2.ForeColor = System.Drawing.Color.FromArgb(0, 0, 0);
            this.bnPage2.LabelText = "Page 2";
            this.bnPage2.Location = new System.Drawing.Point(89, 218);
            this.bnPage2.Name = "bnPage2";
            this.bnPage2.Size = new System.Drawing.Size(64, 64);
            this.bnPage2.TabIndex = 9;
            this.bnPage2.ZoomReduction = 20;
            this.bnPage2.Click += new System.EventHandler(this.bnPage2_Click);
            // 
            // bnPage3
            // 
            this.bnPage3.BitmapImage = ((System.Drawing.Bitmap)(resources.GetObject("bnPage3.BitmapImage")));
            this.bnPage3.ForeColor = System.Drawing.Color.FromArgb(0, 0, 0);
            this.bnPage3.LabelText = "Page 3";
            this.bnPage3.Location = new System.Drawing.Point(172, 218);
            this.bnPage3.Name = "bnPage3";
            this.bnPage3.Size = new System.Drawing.Size(64, 64);
            this.bnPage3.TabIndex = 10;
            this.bnPage3.ZoomReduction = 20;
            this.bnPage3.Click += new System.EventHandler(this.bnPage3_Click);
            // 
            // piPlcStatus
            // 
            this.piPlcStatus.Image = ((System.Drawing.Image)(resources.GetObject("piPlcStatus.Image")));
            this.piPlcStatus.Location = new System.Drawing.Point(3, 4);
            this.piPlcStatus.Name = "piPlcStatus";
            this.piPlcStatus.Size = new System.Drawing.Size(16, 16);
            this.piPlcStatus.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            // 
            // bnApplSettings
            // 
            this.bnApplSettings.BitmapImage = ((System.Drawing.Bitmap)(resources.GetObject("bnApplSettings.BitmapImage")));
            this.bnApplSettings.ForeColor = System.Drawing.Color.FromArgb(0, 0, 0);
            this.bnApplSettings.LabelText = "Settings";
            this.bnApplSettings.Location = new System.Drawing.Point(89, 73);
            this.bnApplSettings.Name = "bnApplSettings";
            this.bnApplSettings.Size = new System.Drawing.Size(64, 64);
            this.bnApplSettings.TabIndex = 5;
            this.bnApplSettings.ZoomReduction = 20;
            this.bnApplSettings.Click += new System.EventHandler(this.bnApplSettings_Click);
            // 
            // lbStatusInfo
            // 
            this.lbStatusInfo.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.lbStatusInfo.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
            this.lbStatusInfo.ForeColor = System.Drawing.Color.FromArgb(0, 0, 0);
            this.lbStatusInfo.Location = new System.Drawing.Point(70, 5);
            this.lbStatusInfo.Name = "lbStatusInfo";
            this.lbStatusInfo.Size = new System.Drawing.Size(169, 14);
            this.lbStatusInfo.Text = "Per Brivatia (c) 2010 ";
            this.lbStatusInfo.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // bnLogging
            // 
            this.bnLogging.BitmapImage = ((System.Drawing.Bitmap)(resources.GetObject("bnLogging.BitmapImage")));
            this.bnLogging.ForeColor = System.Drawing.Color.FromArgb(0, 0, 0);
            this.bnLogging.LabelText = "Start logging";
            this.bnLogging.Location = new System.Drawing.Point(89, 139);
            this.bnLogging.Name = "bnLogging";
            this.bnLogging.Size = new System.Drawing.Size(64, 78);
            this.bnLogging.TabIndex = 7;
            this.bnLogging.ZoomReduction = 20;
            this.bnLogging.Click += new System.EventHandler(this.bnLogging_Click);
            // 
            // LogTimer
            // 
            this.LogTimer.Interval = 500;
            this.LogTimer.Tick += new System.EventHandler(this.LogTimer_Tick);
            // 
            // panel1
            // 
            this.panel1.BackColor = System.Drawing.Color.FromArgb(255, 255, 255);
            this.panel1.Controls.Add(this.piWeb);
            this.panel1.Controls.Add(this.piGps);
            this.panel1.Controls.Add(this.piPlcStatus);
            this.panel1.Controls.Add(this.lbStatusInfo);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panel1.Location = new System.Drawing.Point(0, 297);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(240, 23);
            // 
            // piWeb
            // 
            this.piWeb.Location = new System.Drawing.Point(40, 4);
            this.piWeb.Name = "piWeb";
            this.piWeb.Size = new System.Drawing.Size(16, 16);
            // 
            // piGps
            // 
            this.piGps.Location = new System.Drawing.Point(21, 4);
            this.piGps.Name = "piGps";
            this.piGps.Size = new System.Drawing.Size(16, 16);
            // 
            // bnPortSetup
            // 
            this.bnPortSetup.BitmapImage = ((System.Drawing.Bitmap)(resources.GetObject("bnPortSetup.BitmapImage")));
            this.bnPortSetup.ForeColor = System.Drawing.Color.FromArgb(0, 0, 0);
            this.bnPortSetup.LabelText = "COM port";
            this.bnPortSetup.Location = new System.Drawing.Point(4, 73);
            this.bnPortSetup.Name = "bnPortSetup";
            this.bnPortSetup.Size = new System.Drawing.Size(64, 64);
            this.bnPortSetup.TabIndex = 3;
            this.bnPortSetup.ZoomReduction = 20;
            this.bnPortSetup.Click += new System.EventHandler(this.bnPortSetup_Click);
            // 
            // LogWebTimer
            // 
            this.LogWebTimer.Interval = 20000;
            this.LogWebTimer.Tick += new System.EventHandler(this.LogWebTimer_Tick);
            // 
            // bnWeblog
            // 
            this.bnWeblog.BitmapImage = ((System.Drawing.Bitmap)(resources.GetObject("bnWeblog.BitmapImage")));
            this.bnWeblog.ForeColor = System.Drawing.Color.FromArgb(0, 0, 0);
            this.bnWeblog.LabelText = "Weblog connect";
            this.bnWeblog.Location = new System.Drawing.Point(4, 139);
            this.bnWeblog.Name = "bnWeblog";
            this.bnWeblog.Size = new System.Drawing.Size(64, 78);
            this.bnWeblog.TabIndex = 13;
            this.bnWeblog.ZoomReduction = 20;
            this.bnWeblog.Click += new System.EventHandler(this.bnWeblog_Click);
            // 
            // FormMain
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.AutoScroll = true;
            this.ClientSize = new System.Drawing.Size(240, 320);
            this.Controls.Add(this.bnWeblog);
            this.Controls.Add(this.bnPortSetup);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.bnLogging);
            this.Controls.Add(this.bnApplSettings);
            this.Controls.Add(this.bnPage3);
            this.Controls.Add(this.bnPage2);
            this.Controls.Add(this.bnPage1);
            this.Controls.Add(this.bnDayNight);
            this.Controls.Add(this.bnExit);
            this.Controls.Add(this.bnConnectGps);
            this.Controls.Add(this.bnConnectPlc);
            this.Location = new System.Drawing.Point(0, 0);
            this.Name = "FormMain";
            this.Text = "Pocket VMS";
            this.WindowState = System.Windows.Forms.FormWindowState.Maximized;
            this.Load += new System.EventHandler(this.FormMain_Load);
            this.Closing += new System.ComponentModel.CancelEventHandler(this.FormMain_FormClosing);
            this.panel1.ResumeLayout(false);
            this.ResumeLayout(false);
        }
        
        /// <summary>
        /// A new ApplSettings is assigned before ApplFile.ReadSettings runs; SerialSettingName,
        /// PlcDriverName and TagdatabaseName all read ApplSetting.Controller, so this must run
        /// before any of them.
        /// </summary>
        private void LoadApplSettings()
        {
            ApplSetting = new ApplSettings();
            ApplFile.ReadSettings();
        }
        
        /// <summary>
        /// Maps the controller type to the name of its serial settings block; any unlisted type
        /// falls back to the first name.
        /// </summary>
        public string SerialSettingName
        {
            get
            {
                switch (ApplSetting.Controller)
                {
                    case ControllerTypes.MegasquirtBG:
                        return "SerialBGMS2";
                    case ControllerTypes.MS2Extra:
                        return "SerialMS2Extra";
                    case ControllerTypes.VEMS:
                        return "SerialVEMS";
                    default:
                        return "SerialBGMS2";
                }
            }
        }

        /// <summary>
        /// Picks a driver by position in the list of all driver names: index 4 for every type
        /// except VEMS, which takes index 5, so the list needs at least six entries in a fixed
        /// order or an IndexOutOfRangeException is thrown.
        /// </summary>
        private string PlcDriverName
        {
            get
		    {
			    string [] s_Driver = PlcManager.GetAllDriverNames().ToArray();
                switch (ApplSetting.Controller)
                {
                    case ControllerTypes.MegasquirtBG:
                        return s_Driver[4];
                    case ControllerTypes.MS2Extra:
                        return s_Driver[4];
                    case ControllerTypes.VEMS:
                        return s_Driver[5];
                    default:
                        return s_Driver[4];
                }
			}
		}
 
        public DriverConnectMode ConnectMode
        {
            get
            {
                return m_ConnectMode;
            }
            set
            {
                m_ConnectMode = value;
            }
        }

        /// <summary>
        /// Returns one file name from m_Tagdatabases; OpenTagdatabase later resolves it against the
        /// active config directory.
        /// </summary>
        public string TagdatabaseName
        {
			get
			{
                switch (ApplSetting.Controller)
                {
                    case ControllerTypes.MegasquirtBG:
                        return m_Tagdatabases[0];
                    case ControllerTypes.MS2Extra:
                        return m_Tagdatabases[1];
                    case ControllerTypes.VEMS:
                        return m_Tagdatabases[2];
                    default:
                        return m_Tagdatabases[0];
                }
			}
        }

        private void FormatValue(Control aControl, DesignTags.WinPlcControlTag aPlcInfo)
        {
            double lValue = aPlcInfo.ControlTags[0].PlcValueUInt16;
        }

        /// <summary>
        /// Order matters: settings are loaded before SetDriverSettings and LoadDriver, because both
        /// SerialSettingName and PlcDriverName read the loaded controller type.
        /// </summary>
        private void InitCommon(string aApplicationName)
        {
            Project.MyApplicationName = aApplicationName;
            Project.MyProjectName = "Default";
            
            // Driver settings live in the active config directory, while the error log below goes
            // to the application directory.
            string s_DriverSettings = Path.Combine(Project.ActiveConfigDir, DriverSettingsName);
            LoadApplSettings();
            
            Plc = new PlcManager();
            Plc.SetDriverSettings(s_DriverSettings, SerialSettingName);
            Plc.LoadDriver(PlcDriverName);
            Plc.Logger.LogfileName = Path.Combine(Project.ApplicationDir, "Errorlog.log");
            Plc.Logger.DisplayDate = LoggerDisplayDate;
        }

        /// <summary>
        /// Registers every log item's tag with UserDT1, all against the same status picture box, so
        /// those tags join the user tag set read once connected.
        /// </summary>
        private void SetTagNames()
        {
            MsLogger logger = new MsLogger();
            foreach (MsLogger.LogItem item in logger.items)
            {
                UserDT1.Add(piPlcStatus, item.Tag);
            }
        }

        /// <summary>
        /// Runs on the UI thread through BeginInvoke; a refresh error is shown in a message box and
        /// swallowed, and the finally block clears UpdateFlag so the next update event is accepted.
        /// The return value is always 0.
        /// </summary>
        public int UpdatePlcControls(PlcManager.UpdatedTagsEventArgs aUte)
		{
            UpdateFlag = true;
            try
            {
                try
                {
                    UserDT1.Refresh();
                }
                catch (Exception ex)
                {
                    System.Windows.Forms.MessageBox.Show(ex.Message);
                }
            }
            finally
            {
                UpdateFlag = false;
            }
            return 0;
		}
		
		/// <summary>
		/// Drops an update while a refresh is queued or still running or form updates are off, so
		/// bursts never queue up; the refresh itself runs on the UI thread via BeginInvoke.
		/// </summary>
		private void evUpdatePlcControlsEventHandler(object src,PlcManager.UpdatedTagsEventArgs aUte)
		{
            if (UpdateFlag || !doUpdateForm) return;
            UpdateFlag = true;
            this.BeginInvoke(uiHelper.delegate_UpdatedPlcValue, new object[]{aUte});
		}

        /// <summary>
        /// Applies one color pair to the control, its children and its grandchildren; deeper
        /// descendants keep their colors. It then relabels the day/night button with the mode a
        /// click would switch to.
        /// </summary>
        internal void SetNightColors(Control aControl)
        {
            Color lBackColor = Color.White;
            Color lForeColor = Color.Black;
            if (NightLight)
            {
                lBackColor = Color.DimGray;
                lForeColor = Color.WhiteSmoke;
            }
            aControl.BackColor = lBackColor;
            aControl.ForeColor = lForeColor;

            // The array is one slot longer than the collection, so the last slot stays null and
            // the loop's null check stops there.
            Control[] lControls = new Control[aControl.Controls.Count + 1];
            aControl.Controls.CopyTo(lControls, 0);
            foreach (Control lControl in lControls)
            {
                if (lControl == null)
                    break;
                lControl.BackColor = lBackColor;
                lControl.ForeColor = lForeColor;
                if (lControl.Controls.Count > 0)
                {
                    Control[] lChildren = new Control[lControl.Controls.Count + 1];
                    lControl.Controls.CopyTo(lChildren, 0);
                    foreach (Control lChild in lChildren)
                    {
                        if (lChild == null)
                            break;
                        lChild.BackColor = lBackColor;
                        lChild.ForeColor = lForeColor;
                    }
                }
            }

            if (NightLight)
                bnDayNight.LabelText = "Day";
            else
                bnDayNight.LabelText = "Night";
        }

        /// <summary>
        /// WLan mode maps to TCP and every other mode to serial. The status window and error hook
        /// wrap the whole attempt and are removed on both outcomes. On success the user tags are
        /// added, controls bound and the update event subscribed; the buttons then follow
        /// Plc.IsOnline, and any missing tags are listed in one message box.
        /// </summary>
        private void ConnectPLC(string aTagDbName, DriverConnectMode aMode)
        {
            bool lResult = false;
            LineMode lLineMode = (aMode == DriverConnectMode.WLan) ? LineMode.Tcp : LineMode.Serial;
            StatusSimpleText.StatusText = "Connecting...";
            StatusSimpleText.ShowWindow(this);
            StatusSimpleText.InstallPlcError(Plc);
            
            // A failed connection check skips the attempt, but the status window is still closed
            // and the buttons refreshed below.
            if (CheckConnection())
            {
                lResult = ConnectCOM(Plc, aTagDbName, lLineMode);
                if (lResult)
                {
                    Plc.AddUserTags(UserDT1.GetUserTags());
                    UserDT1.AssignControls(Plc);
                    Plc.evUpdatedTagsEvent += new EventHandler<PlcManager.UpdatedTagsEventArgs>(evUpdatePlcControlsEventHandler);
                }
            }

            StatusSimpleText.RemovePlcError();
            StatusSimpleText.CloseWindow();
            EnableOnlineButtons(Plc.IsOnline);

            if (UserDT1.MissingTags.Count > 0)
            {
                string lMsg = "Tags is missing in tagdatabase.\r\n";
                foreach (string s_MissingTag in UserDT1.MissingTags)
                    lMsg += s_MissingTag + "\r\n";
                MessageBox.Show(lMsg, "Missing tags");
            }
        }

        private void ConnectPLC(DriverConnectMode aMode)
        {
            ConnectPLC(TagdatabaseName, aMode);
        }

        private void ConnectPLC()
        {
            ConnectPLC(m_ConnectMode);
        }

        /// <summary>
        /// When already offline it only refreshes the buttons. Otherwise it unsubscribes from
        /// updates first so no refresh arrives during teardown, disconnects, removes the user tags
        /// and tries to close the port, warning if closing fails.
        /// </summary>
        private void DisconnectPLC()
        {
            if (Plc.IsOnline)
            {
                StatusSimpleText.StatusText = "Disconnecting...";
                StatusSimpleText.ShowWindow(this);

                // Removing a newly built delegate works because delegates with the same target and
                // method compare equal.
                Plc.evUpdatedTagsEvent -= new EventHandler<PlcManager.UpdatedTagsEventArgs>(evUpdatePlcControlsEventHandler);
                // When GoOffline fails, DisconnectPlc still runs, but only if the port is still
                // open.
                if (Plc.GoOffline())
                    Plc.DisconnectPlc();
                else
                {
                    if (Plc.IsPortOpen)
                        Plc.DisconnectPlc();
                }

                Plc.RemoveUserTags(UserDT1.GetUserTags());
                
                if (Plc.IsPortOpen)
                {
                    if (!Plc.ClosePort())
                    {
                        Cursor.Current = Cursors.Default;
                        string s_Msg = "Cannot close communication to PLC!";
                        string s_Title = "Error";
                        MessageBox.Show(s_Msg, s_Title, MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
                    }
                }

                StatusSimpleText.CloseWindow();
            }
            EnableOnlineButtons(Plc.IsOnline);
            Cursor.Current = Cursors.Default;
        }

        /// <summary>
        /// Shutdown order: unsubscribe, then, only if online, wait for form exit, disconnect and
        /// remove user tags; the manager's thread is shut down in every case.
        /// </summary>
        private void InternalFormClosing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            Cursor.Current = Cursors.WaitCursor;
            Plc.evUpdatedTagsEvent -= new EventHandler<PlcManager.UpdatedTagsEventArgs>(evUpdatePlcControlsEventHandler);
            if (Plc.IsOnline)
            {
                Plc.WaitExitForm();
                Plc.DisconnectPlc();
                Plc.RemoveUserTags(UserDT1.GetUserTags());
            }
            Plc.ShutdownThread();
            Cursor.Current = Cursors.Default;
        }
        
        /// <summary>
        /// Returns true at once when already online. Otherwise it loads the tag database, opens the
        /// line through the driver and goes online; each failing step shows its own warning and
        /// leaves the result false. A line mode other than Serial or TCP shows a message instead of
        /// connecting.
        /// </summary>
        private bool ConnectCOM(PlcManager aPlc, string aTagDbName, LineMode aMode)
        {
            bool lResult = false;
            
            if (!aPlc.IsOnline)
            {
                try
                {
                    StatusSimpleText.StatusText = "Loading tagdatabase...";

                    if (OpenTagdatabase(aPlc, aTagDbName))
                    {
                        bool lPortRet = false;
                        
                        StatusSimpleText.StatusText = "Connecting ...";
                        
                        if ((aMode == LineMode.Serial) || (aMode == LineMode.Tcp))
                            lPortRet = internalConnectPlc(PlcDriverName, aPlc, aMode);
                        else
                            MessageBox.Show("No valid connection!, close application, and check communication settings.", "Info", MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);

                        if (lPortRet)
                        {
                            if (aPlc.GoOnline())
                                lResult = true;
                            else
                            {
                                Cursor.Current = Cursors.Default;
                                MessageBox.Show("Cannot go online!", "Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
                            }
                        }
                        else
                        {
                            Cursor.Current = Cursors.Default;
                            MessageBox.Show("Cannot connect! (see Communication log)", "Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
                        }
                    }
                    else
                    {
                        Cursor.Current = Cursors.Default;
                        string s_Msg = string.Format("Cannot load tagdatabase ({0})!", aTagDbName);
                        MessageBox.Show(s_Msg, "Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
                    }
                }
                finally
                {
                    // Resets the cursor even if a step throws.
                    Cursor.Current = Cursors.Default;
                }
            }
            else
                lResult = true;

            return lResult;
        }
        
        /// <summary>
        /// Resolves the bare file name against the active config directory, so "TagsVEMS.xml" is
        /// loaded from that folder, and returns the manager's load result.
        /// </summary>
        private bool OpenTagdatabase(PlcManager aPlc, string aFileName)
        {
            bool lResult = false;
            string lPath = Path.Combine(Project.ActiveConfigDir, aFileName);

            lResult = aPlc.LoadTagDatabase(lPath);

            return lResult;
        }
        
        private bool OpenTagdatabase(string aFileName)
        {
            return OpenTagdatabase(Plc, aFileName);
        }
        
        private bool OpenTagdatabase()
        {
            return OpenTagdatabase(Plc, TagdatabaseName);
        }

        /// <summary>
        /// Reloads the named driver and reapplies the date setting to its logger before opening the
        /// line; the value returned is the result of ConnectPlc.
        /// </summary>
        private bool internalConnectPlc(string aDriver, PlcManager aPlc, LineMode aMode)
        {
            bool lResult = aPlc.LoadDriver(aDriver);
            // Uses the form's Plc rather than aPlc; the only caller passes that same object.
            Plc.Logger.DisplayDate = LoggerDisplayDate;

            lResult = aPlc.ConnectPlc(aMode);
            
            return lResult;
        }


        /// <summary>
        /// Initializes the manager and tags, then creates the GPS object only when
        /// Win32Kernel.FullFramework() is false, so gps stays null on a full-framework run. Finally
        /// it queues the delayed registration check on the thread pool.
        /// </summary>
        private void FormMain_Load(object sender, System.EventArgs e)
        {
            InitCommon(Assembly.GetExecutingAssembly().GetName().Name);
            WebLogCnt = 0;
            SetTagNames();
            m_Init = false;
            if (!Win32Kernel.FullFramework())
            {
                gps = new Gps();
                gpsUpdateDataHandler = new EventHandler(UpdateGpsData);
                gps.DeviceStateChanged += new DeviceStateChangedEventHandler(gps_DeviceStateChanged);
                gps.LocationChanged += new LocationChangedEventHandler(gps_LocationChanged);
            }
            ThreadPool.QueueUserWorkItem(new WaitCallback(CheckRegistrationCodeAndEnableStopTimer));
        }
        
        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            do_Paint(this, e);
        }

        /// <summary>
        /// Draws a red heading arrow only when the GPS service is on and the heading is valid. The
        /// heading is offset by 90 degrees before ArrowRenderer.TransformAngle turns it into an end
        /// point relative to a 32x32 size, which is then shifted to the center.
        /// </summary>
        private void do_Paint(object sender, PaintEventArgs e)
        {
            if (gpsDeviceState == null || gpsPosition == null)
                return;
            if (gpsDeviceState.DeviceState != GpsServiceState.On || !gpsPosition.HeadingValid)
                return;

            Graphics g = e.Graphics;

            // For a 240x320 form the center is at x = 240 / 1.5 + 40 = 200 and y = 320 / 2 + 24 =
            // 184.
            int x = System.Convert.ToInt32(this.Size.Width / 1.5f) + 40;
            int y = this.Size.Height / 2 + 24;
            Point center = new Point(x, y);
            Size bulletSize = new Size(32, 32);
            
            Point point = ArrowRenderer.TransformAngle(bulletSize, gpsPosition.Heading - 90);
            point.X += center.X;
            point.Y += center.Y;

            using (Pen strokePen = new Pen(Color.Red, 1))
            using (Brush fillBrush = new SolidBrush(Color.Red))
            {
                ArrowRenderer arrow = new ArrowRenderer(10, 0.5f, true);

                arrow.DrawArrow(g, strokePen, fillBrush, center, point);
            }
        }

        /// <summary>
        /// Closes GPS, stops both loggers, restores the backlight and then shuts down the
        /// controller; the loggers are stopped first, so their threads have left their loops before
        /// the controller goes offline.
        /// </summary>
        private void FormMain_FormClosing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            Cursor.Current = Cursors.WaitCursor;
            // gps exists only when the full framework is absent, so the check guards the
            // dereference.
            if (!Win32Kernel.FullFramework())
                if (gps.Opened == true)
                    gps.Close();
            if (LogWebTimer.Enabled)
                StopWebLogger();
            if (LogTimer.Enabled)
                StopLogger();
            // Night mode leaves the backlight off; with NightLight true, Enable(!NightLight) turns
            // it back on.
            if ((NightLight) && (!Win32Kernel.FullFramework()))
                FormMain.Backlight.Enable(!NightLight);
            InternalFormClosing(sender, e);
        }


        /// <summary>
        /// Raised off the UI thread; stores the position and queues UpdateGpsData on the UI thread.
        /// </summary>
        protected void gps_LocationChanged(object sender, LocationChangedEventArgs args)
        {
            gpsPosition = args.Position;
            this.BeginInvoke(gpsUpdateDataHandler);
        }
        private void gps_DeviceStateChanged(object sender, DeviceStateChangedEventArgs args)
        {
            gpsDeviceState = args.DeviceState;
            this.BeginInvoke(gpsUpdateDataHandler);
        }

        /// <summary>
        /// Speed text takes precedence over the device-state text when the speed is valid. Miles
        /// divide km/h by 1.6, so 80 km/h shows "50.0 mph", followed by WebLogCnt in angle
        /// brackets. Invalidate makes do_Paint redraw the arrow.
        /// </summary>
        private void UpdateGpsData(object sender, EventArgs args)
        {
            if (gps.Opened == true)
            {
                string status = "";
                if (gpsDeviceState != null)
                {
                    if (gpsDeviceState.DeviceState == GpsServiceState.On)
                        status = "Waiting for GPS...";
                    else
                        status = "GPS=" + gpsDeviceState.ServiceState;
                }
                if (gpsPosition != null)
                {
                    if (gpsPosition.SpeedValid == true)
                    {
                        GpsSpeedKmh = gpsPosition.SpeedKmh;
                        if (ApplSetting.SpeedInMiles)
                            GpsSpeedDisplay = String.Format("{0:0.0} mph", GpsSpeedKmh/1.6);
                        else
                            GpsSpeedDisplay = String.Format("{0:0.0} km/h", GpsSpeedKmh);
                        status = "Speed: " + GpsSpeedDisplay;
                        status += String.Format(" <{0}>", WebLogCnt);
                    }
                    this.Invalidate();
                }
                lbStatusInfo.Text = status;
            }
        }

        private static Uri _remoteServerUrl;

        /// <summary>
        /// Only when the active settings ID equals the WLan name does it probe a fixed web page
        /// with a GET; any SystemException from the request makes the result false. An ID equal to
        /// the serial settings name forces true, and any other ID returns true without a check.
        /// </summary>
        private bool CheckConnection()
        {
            bool lRes = true;
            if (WLanSettingName == Plc.XmlSettingID)
            {
                _remoteServerUrl = new Uri("http://www.welmetor.example/faq/index.htm");
                HttpWebRequest request = null;
                HttpWebResponse response = null;
                try
                {
                    StatusSimpleText.StatusText = "Connecting GPRS...";

                    request = (HttpWebRequest)WebRequest.Create(_remoteServerUrl);
                    request.Method = "GET";
                    response = (HttpWebResponse)request.GetResponse();
                    if (response.StatusCode != HttpStatusCode.OK)
                    {
                        HttpStatusCode status = response.StatusCode;
                    }
                    // Shows the response status name, such as "OK", in the status window.
                    StatusSimpleText.StatusText = response.StatusCode.ToString();
                }
                catch (SystemException)
                {
                    lRes = false;
                }
                finally
                {
                    if (response != null)
                        response.Close();
                }
            }
            if (SerialSettingName == Plc.XmlSettingID)
            {
                StatusSimpleText.StatusText = "Connecting Serial...";
                lRes = true;
            }
            return lRes;
        }
        
        /// <summary>
        /// Port setup is enabled only while offline; the connect button's icon and label follow
        /// Plc.IsOnline rather than the argument.
        /// </summary>
        private void EnableOnlineButtons(bool aEnable)
        {
            bnPortSetup.Enabled = !aEnable;

            if (Plc.IsOnline)
            {
                piPlcStatus.Image = Resources.Connect16x16;
                bnConnectPlc.BitmapImage = Resources.Disconnect32x32;
                bnConnectPlc.LabelText = "Disconnect";
            }
            else
            {
                piPlcStatus.Image = Resources.Disconnect16x16;
                bnConnectPlc.BitmapImage = Resources.Connect32x32;
                bnConnectPlc.LabelText = "Connect";
            }
        }
        
        /// <summary>
        /// Only on OK are the edited values copied back into Plc.Settings and m_ConnectMode and
        /// then saved; the result is false on cancel or when copying fails.
        /// </summary>
        private bool PortSetup()
        {
            bool lRes = false;
            FormComPortSetup lFormSetup = new FormComPortSetup();
            lFormSetup.SetPortData(Plc.Settings, m_ConnectMode);
            DialogResult lResult = lFormSetup.ShowDialog();
            if (lResult == DialogResult.OK)
            {
                lRes = lFormSetup.GetPortData(Plc.Settings, ref m_ConnectMode);
                if (lRes)
                {
                    Plc.SaveCurrentSettings();
                }
                else
                {
                    string s_Msg = "Cannot get PLC settings from PLC";
                    string s_Title = "Error";
                    System.Windows.Forms.MessageBox.Show(s_Msg, s_Title, System.Windows.Forms.MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
                }
            }
            lFormSetup.Dispose();
            return lRes;
        }

        /// <summary>
        /// Returns false on every path; on OK the manager reloads its current settings.
        /// </summary>
        private bool DriverSetup()
        {
            bool lRes = false;
            FormDriverSetup lForm = new FormDriverSetup();
            lForm.Plc = Plc;

            DialogResult lResult = lForm.ShowDialog();
            if (lResult == DialogResult.OK)
            {
                Plc.ReloadCurrentSettings();
            }
            lForm.Dispose();
            return lRes;
        }
        #region Buttons

        /// <summary>
        /// Toggles the connection; once a failed key check has raised RegistrationTimerCount,
        /// connecting is refused until restart.
        /// </summary>
        private void bnConnectPlc_Click(object sender, System.EventArgs e)
        {
            if (Plc.IsOnline)
            {
                DisconnectPLC();
            }
            else
            {
                if (RegistrationTimerCount == 0)
                {
                    ConnectPLC();
                }
                else
                    MessageBox.Show("Please register or restart program in order to go online.", "Register", MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
            }
        }

        /// <summary>
        /// Does nothing on a full-framework run, where gps is null; otherwise it toggles the device
        /// and resets the web payload count.
        /// </summary>
        private void bnConnectGps_Click(object sender, System.EventArgs e)
        {
            if (!Win32Kernel.FullFramework())
            {
                WebLogCnt = 0;
                if (gps.Opened == true)
                {
                    gps.Close();
                    piGps.Image = null;
                    lbStatusInfo.Text = "GPS off";
                    bnConnectGps.LabelText = "Connect";
                }
                else
                {
                    if (RegistrationTimerCount == 0)
                    {
                        gps.Open();
                        piGps.Image = Resources.Satellite_icon16x16;
                        bnConnectGps.LabelText = "Disconnect";
                    }
                    else
                        MessageBox.Show("Please register or restart program in order to go online.", "Register", MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
                }
            }
        }

        private void bnPortSetup_Click(object sender, System.EventArgs e)
        {
            if (Plc.IsOnline == false)
                PortSetup();
        }

        private void bnDriverSetting_Click(object sender, System.EventArgs e)
        {
        }

        /// <summary>
        /// Flips the mode, sets the backlight to the opposite of NightLight on a device, and
        /// recolors the whole form.
        /// </summary>
        private void bnDayNight_Click(object sender, System.EventArgs e)
        {
            if (NightLight == true)
                NightLight = false;
            else
                NightLight = true;
            if (!Win32Kernel.FullFramework())
                FormMain.Backlight.Enable(!NightLight);
            SetNightColors(this);
        }

        /// <summary>
        /// Revalidates the key after an OK; this does not reset RegistrationTimerCount, so an
        /// earlier block lasts until restart.
        /// </summary>
        private void bnApplSettings_Click(object sender, System.EventArgs e)
        {
            FormSettings f = new FormSettings();
            DialogResult lResult = f.ShowDialog();
            if (lResult == DialogResult.OK)
            {
                ActivationKeyOK = ValidateActivationKey(ApplSetting.ActivationKey);
            }
        }

        private void bnExit_Click(object sender, System.EventArgs e)
        {
            Close();
        }
        #endregion

        #region Pages

        /// <summary>
        /// Each page opens modally and blocks this form until it is closed.
        /// </summary>
        private void bnPage1_Click(object sender, System.EventArgs e)
        {
            FormPage1 lForm = new FormPage1();
            lForm.ShowDialog();
        }
        
        private void bnPage2_Click(object sender, System.EventArgs e)
        {
            FormPage2 lForm = new FormPage2();
            lForm.ShowDialog();
        }

        private void bnPage3_Click(object sender, System.EventArgs e)
        {
            FormPage3 lForm = new FormPage3();
            lForm.ShowDialog();
        }
        #endregion

        #region Logging
        /// <summary>
        /// LogTimer.Enabled is the logging state; the icon shows the action the next click takes.
        /// </summary>
        private void bnLogging_Click(object sender, System.EventArgs e)
        {
            if (LogTimer.Enabled == false)
            {
                StartLogger();
                bnLogging.BitmapImage = Resources.stopper;
            }
            else
            {
                StopLogger();
                bnLogging.BitmapImage = Resources.logger;
            }
        }

        /// <summary>
        /// When the web ID is empty or still the default, it opens the web settings and returns
        /// without starting, even on OK, so a second click starts logging.
        /// </summary>
        private void bnWeblog_Click(object sender, EventArgs e)
        {
            WebLogCnt = 0;
            if (LogWebTimer.Enabled == false)
            {
                if ((ApplSetting.WebID1 == ApplFile.DefaultWebID) || (ApplSetting.WebID1 == string.Empty))
                {
                    FormSettings frm = new FormSettings();
                    frm.DisplayWebSettings();
                    DialogResult lResult = frm.ShowDialog();
                    if (lResult != DialogResult.OK)
                        return;
                }
                else
                {                
                    bnWeblog.BitmapImage = Resources.weblogOff;
                    bnWeblog.LabelText = "Weblog disconnect";
                    piWeb.Image = Resources.weblog16x16;
                    StartWebLogger();
                }
            }
            else
            {
                bnWeblog.BitmapImage = Resources.webLogOn;
                bnWeblog.LabelText = "Weblog connect";
                piWeb.Image = null;
                StopWebLogger();
            }
        }

        /// <summary>
        /// Delegate types used to queue the stop actions onto the UI thread from the thread-pool
        /// job.
        /// </summary>
        private delegate void InvokeStopPlc();
        private delegate void InvokeStopGps();

        /// <summary>
        /// Reuses the GPS button handler: it closes an open GPS, and with GPS closed and a failed
        /// check it shows the register message.
        /// </summary>
        private void StopGpsInvoker()
        {
            bnConnectGps_Click(this, new EventArgs());
        }

        /// <summary>
        /// Runs once on a thread-pool thread: waits 240000 ms (4 minutes), validates the key, and
        /// on failure raises RegistrationTimerCount, queues a controller disconnect on the UI
        /// thread and, 3 s later, the GPS stop.
        /// </summary>
        private void CheckRegistrationCodeAndEnableStopTimer(System.Object stateInfo)
        {
            int sleep = 240000;
            Thread.Sleep(sleep);
            ActivationKeyOK = ValidateActivationKey(ApplSetting.ActivationKey);
            System.Threading.Thread.Sleep(1000);
            if (ActivationKeyOK == false)
            {
                RegistrationTimerCount++;
                this.BeginInvoke(new InvokeStopPlc(DisconnectPLC));
                System.Threading.Thread.Sleep(3000);
                this.BeginInvoke(new InvokeStopGps(StopGpsInvoker));
            }
        }
        /// <summary>
        /// Splits a resource string at every 't' and accepts the key when it exactly and
        /// case-sensitively equals a piece whose length matches the first piece.
        /// </summary>
        internal bool ValidateActivationKey(string aActivationKey)
        {
            bool result = false;
            string nogler = Resources.nogler;
            string[] nogles = nogler.Split('t');
            for (int i = 0; i < nogles.Length; i++)
            {
                char[] chars = nogles[i].ToCharArray();
                if ((chars.Length == nogles[0].Length) && (nogles[i] == aActivationKey))
                {
                    result = true;
                    break;
                }
            }
            return result;
        }
        /// <summary>
        /// Does nothing unless a web tick is pending and an item list exists. It appends
        /// name=value&amp; pairs for the logged tags, then GPS fields, and prefixes "?ID=" plus the
        /// ID; ID "car_2" with one tag rpm at 3000 gives "?ID=car_2&amp;rpm=3000&amp;". An empty
        /// build returns empty and leaves WebLogCnt unchanged.
        /// </summary>
        private string BuildWebData(string aID)
        {
            string result = string.Empty;
            TagList recipe;
            string lAnd = "&";
            StringBuilder sb = new StringBuilder(UserDT1.GetUserTags().Count * 50);
            if ((weblogger != null) && (doWebRecipeRead))
            {
                if (Plc.IsOnline)
                    if (Plc.ReadRecipe(weblogger.GetTags(), false, out recipe))
                    {
                        // The pending tick is consumed only after a successful read; the GPS block
                        // below also clears it.
                        doWebRecipeRead = false;
                        for (int i = 0; i < weblogger.items.Count; ++i)
                        {
                            // Unlike the file logger, a tag that is not found is left out rather
                            // than written as "0".
                            TagElement element = recipe.TFindTagElement(weblogger.items[i].Tag);
                            System.Threading.Thread.Sleep(25);
                            if (element != null)
                            {
                                double value = element.PlcValueDouble;
                                sb.Append(weblogger.items[i].LogTag);
                                sb.Append("=");

                                String scale = weblogger.items[i].Scale;
                                // A Scale longer than two characters is evaluated as an expression
                                // in v1 with the raw value and the item's DecimalPlaces; otherwise
                                // the raw value is written.
                                if (scale.Length > 2)
                                {
                                    double dValue = ToolUtil.Evaluate(scale, "v1", value, weblogger.items[i].DecimalPlaces);
                                    sb.Append(dValue);
                                    sb.Append(lAnd);
                                }
                                else
                                {
                                    sb.Append(value);
                                    sb.Append(lAnd);
                                }
                            }
                        }
                    }
                Thread.Sleep(25);
                // Reading GPS also consumes the tick, so the GPS part is sent even when the
                // controller is offline.
                if ((gps != null) && (gps.Opened == true) && (gpsDeviceState != null))
                {
                    doWebRecipeRead = false;
                    if (gpsPosition != null)
                    {
                        StringBuilder gpsSb = new StringBuilder();
                        gpsSb.Append("speed=");
                        if (gpsPosition.SpeedValid == true)
                        {
                            if (ApplSetting.SpeedInMiles)
                            {
                                gpsSb.Append(gpsPosition.SpeedMiles);
                                gpsSb.Append("miles");
                            }
                            else
                            {
                                gpsSb.Append(gpsPosition.SpeedKmh);
                                gpsSb.Append("km/h");
                            }
                        }
                        else
                            gpsSb.Append("0");
                        gpsSb.Append(lAnd);
                        gpsSb.Append("lattitude=");
                        if (gpsPosition.LatitudeValid == true)
                        {
                            gpsSb.Append(gpsPosition.Latitude);
                            gpsSb.Append("m");
                        }
                        else
                            gpsSb.Append("0");
                        gpsSb.Append(lAnd);
                        gpsSb.Append("longitude=");
                        if (gpsPosition.LongitudeValid == true)
                        {
                            gpsSb.Append(gpsPosition.Longitude);
                        }
                        else
                            gpsSb.Append("0");
                        gpsSb.Append(lAnd);
                        gpsSb.Append("SeaLevelAltitude=");
                        if (gpsPosition.SeaLevelAltitudeValid == true)
                        {
                            gpsSb.Append(gpsPosition.SeaLevelAltitude);
                        }
                        else
                            gpsSb.Append("0");
                        gpsSb.Append(lAnd);
                        // Turns every comma in the GPS text into a dot, so a decimal-comma
                        // culture's 55,5 becomes 55.5; tag values above are added before this and
                        // are not changed.
                        gpsSb.Replace(',', '.');
                        sb.Append(gpsSb.ToString());
                    }
                }
                if (sb.Length > 0)
                {
                    // Inserting at index 0 in reverse order makes the result start with "?ID=",
                    // then the ID, then "&".
                    sb.Insert(0, lAnd);
                    sb.Insert(0, aID);
                    sb.Insert(0, "?ID=");
                    result = sb.ToString();
                    WebLogCnt++;
                }
            }
            return result;
        }


        /// <summary>
        /// Loops while LogWebTimer is enabled, checking once per second. Each pending tick builds
        /// one payload under an ID that cycles through five suffixes and sends the full address
        /// string through the web service; a SystemException on sending is swallowed.
        /// </summary>
        private void ThreadWebLogger()
        {
            MegatuneII.dk.belterio.www.WebServiceVMS webService = new MegatuneII.dk.belterio.www.WebServiceVMS();
            int logIDCnt = 0;
            int maxCnt = 5;
            while (LogWebTimer.Enabled)
            {
                // When neither the controller nor GPS is connected the pending request is dropped,
                // so data is never queued up while offline. gps is only created on a device build.
                if (Plc.IsOnline || ((gps != null) && gps.Opened))
                {
                    if (doWebRecipeRead)
                    {
                        bool doWebLogRead = true;
                        // WebID1 "car" gives car_1, car_2, up to car_5, then car_1 again.
                        if (logIDCnt < maxCnt)
                            ++logIDCnt;
                        else
                            logIDCnt = 1;
                        String logID = ApplSetting.WebID1 + "_" + logIDCnt.ToString();
                        string data = BuildWebData(logID);
                        if (!string.IsNullOrEmpty(data))
                        {                            
                            string lHostString = "http://www.belterio.example/pocketvms/senddata.aspx";
                            string lCmdString = lHostString + data;
                            Uri webString = new Uri(lCmdString);
                            HttpWebResponse response = null;
                            try
                            {
                                webService.SetData(webString.ToString());
                            }
                            catch (SystemException)
                            {
                                doWebLogRead = false;
                            }
                            finally
                            {
                                if (response != null)
                                    response.Close();
                            }
                        }
                    }
                    Thread.Sleep(1000);
                }
                else
                {
                    doWebRecipeRead = false;
                    Thread.Sleep(1000);
                }
            }
        }

        ThreadStart starter;
        Thread thread;
        /// <summary>
        /// Set by LogTimer_Tick on the UI thread and cleared by the logger thread before reading,
        /// so each tick yields at most one row.
        /// </summary>
        bool doRecipeRead = false;

        /// <summary>
        /// Only raises the flag; the web thread does the reading and sending.
        /// </summary>
        private void LogWebTimer_Tick(object sender, EventArgs e)
        {
            doWebRecipeRead = true;
        }

        /// <summary>
        /// Non-null only between StartWebLogger and StopWebLogger; BuildWebData returns empty while
        /// it is null.
        /// </summary>
        MsLogger weblogger = null;
        ThreadStart wstarter;
        Thread wthread;
        /// <summary>
        /// Set each web tick; cleared by BuildWebData and by the web thread while nothing is
        /// connected.
        /// </summary>
        bool doWebRecipeRead = false;

        /// <summary>
        /// Builds the item list first and enables the timer before starting the thread, because the
        /// thread's loop condition is LogWebTimer.Enabled.
        /// </summary>
        private void StartWebLogger()
        {
            weblogger = new MsLogger();
            LogWebTimer.Interval = 30000;
            LogWebTimer.Enabled = true;
            wstarter = new ThreadStart(ThreadWebLogger);
            wthread = new Thread(wstarter);
            wthread.IsBackground = true;
            wthread.Start();
            wthread.Priority = ThreadPriority.Lowest;
        }
        /// <summary>
        /// Clearing Enabled ends the loop; the join waits up to 2000 ms before the item list is
        /// dropped.
        /// </summary>
        private void StopWebLogger()
        {
            LogWebTimer.Enabled = false;
            wthread.Join(2000);
            weblogger = null;
        }

        MsLogger logger = null;

        /// <summary>
        /// Reset for each new file and raised once per written row; compared with MaxLogLines.
        /// </summary>
        private int LogLines = 0;
        /// <summary>
        /// Names the file from MsLogger.CreateDateTime() with an ".msl" extension in the logging
        /// folder, then writes a quoted title line and the column header before any row. A missing
        /// folder or a failing open shows a warning and leaves logging off.
        /// </summary>
        private void StartLogger()
        {
            if (Directory.Exists(ApplSetting.LoggingDir))
            {
                string dateString = MsLogger.CreateDateTime();
                LogFilename = Path.Combine(ApplSetting.LoggingDir, dateString + ".msl");
                try
                {
                    FileLogger = new StreamWriter(LogFilename);
                    // Rows stay buffered until StopLogger flushes and closes the writer.
                    FileLogger.AutoFlush = false;
                }
                catch (Exception e)
                {
                    MessageBox.Show(e.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
                    return;
                }
                LogLines = 0;
                logger = new MsLogger();
                FileLogger.WriteLine("\"Pocket VMS " + DateTime.Now.ToLongDateString() + "\"");
                FileLogger.WriteLine(logger.GetHeader());
                bnLogging.LabelText = "Stop logging";
                // The timer is enabled before the thread starts because the thread's loop
                // condition is LogTimer.Enabled.
                LogTimer.Enabled = true;
                starter = new ThreadStart(ThreadLogger);
                thread = new Thread(starter);
                thread.IsBackground = true;
                thread.Start();
                thread.Priority = ThreadPriority.Lowest;
            }
            else
                MessageBox.Show("Logging folder not found!", "Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
        }

        /// <summary>
        /// Clearing LogTimer.Enabled first ends the logger loop; the writer is closed only after
        /// the join, which waits for a row being built to be written.
        /// </summary>
        private void StopLogger()
        {
            LogTimer.Enabled = false;
            thread.Join();
            FileLogger.Flush();
            FileLogger.Close();
            logger = null;
            bnLogging.LabelText = "Start logging";
        }

        /// <summary>
        /// Runs on the UI thread every 500 ms; at the cap it calls StopLogger from within the tick,
        /// which joins the logger thread on the UI thread.
        /// </summary>
        private void LogTimer_Tick(object sender, EventArgs e)
        {
            if (LogLines < MaxLogLines)
            { 
                doRecipeRead = true;
            }
            else
            {
                StopLogger();
            }
        }

        /// <summary>
        /// Polls every 25 ms while LogTimer is enabled; a row is written only while online, when a
        /// request is pending and when the read succeeds. Each row is the time of day followed by
        /// one tab-ended value per log item.
        /// </summary>
        private void ThreadLogger()
        {
            while (LogTimer.Enabled)                  
            {
                if (LogLines < MaxLogLines)
                { 
                    if (Plc.IsOnline)
                        if ((logger != null) && (doRecipeRead == true))
                        {
                            doRecipeRead = false;
                            TagList recipe;
                            if (Plc.ReadRecipe(logger.GetTags(), false, out recipe))
                            {
                                const string delim = "\t";

                                // A capacity hint only; the builder grows as values are appended.
                                StringBuilder sb = new StringBuilder(recipe.Count + 5);

                                DateTime dt = DateTime.Now;
                                // The time column is the second of the day to a tenth, so
                                // 12:05:07.3 is written as "43507.3".
                                string logtime = dt.TimeOfDay.TotalSeconds.ToString("0.0");

                                sb.Append(logtime);
                                sb.Append(delim);
                                for (int i = 0; i < logger.items.Count; ++i)
                                {
                                    // A tag that is not found writes "0" so the column count
                                    // stays aligned with the header.
                                    TagElement element = recipe.TFindTagElement(logger.items[i].Tag);
                                    Thread.Sleep(25);
                                    if (element != null)
                                    {
                                        double value = element.PlcValueDouble;

                                        String scale = logger.items[i].Scale;
                                        if (scale.Length > 2)
                                        {
                                            double dValue = ToolUtil.Evaluate(scale, "v1", value, logger.items[i].DecimalPlaces);
                                            Thread.Sleep(25);
                                            sb.Append(dValue);
                                            sb.Append(delim);
                                        }
                                        else
                                        {
                                            sb.Append(value);
                                            sb.Append(delim);
                                        }
                                    }
                                    else
                                    {
                                        sb.Append("0");
                                        sb.Append(delim);
                                    }
                                }
                                Thread.Sleep(25);
                                // One row per line; with AutoFlush off it reaches the file when
                                // the buffer fills or at StopLogger.
                                FileLogger.WriteLine(sb.ToString());
                                LogLines++;
                            }
                        }
                }
                Thread.Sleep(25);
            }
        }

        #endregion
	}
}
