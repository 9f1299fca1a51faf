using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Windows.Forms;
using EcuStandIn;
using MegatuneII;
using MegatuneII.Library;
using Symerix.PlcControls.Setup;
using Symerix.WinControls.Input;
using WebServiceStandIn;
using Xunit;
using static ProgramTests;

// The program's main job against the controller stand-in on 127.0.0.1, reached through the WLan
// (TCP) line (issue 8), run through FormMain's own handlers as ProgramTests does.
[Collection("FormMain")]
public class ConnectTests
{
    /// <summary>A started program for aController, its line pointed at 127.0.0.1:aPort.</summary>
    static FormMain StartFor(ControllerTypes aController, int aPort, string aLoggingDir = null, string aWebID = null)
    {
        // The first start is only used to change and save the application settings.
        FormMain f = Start();
        f.ApplSetting.Controller = aController;
        f.ApplSetting.TemperatureDisplay = TempDisplay.Celcius;
        f.ApplSetting.LoggingDir = aLoggingDir ?? f.ApplSetting.LoggingDir;
        f.ApplSetting.WebID1 = aWebID ?? f.ApplSetting.WebID1;
        ApplFile.SaveSettings();
        f.Hide();
        f = Start(); // the settings are read at start
        // The settings file is deleted once the restarted form has read it, so later starts do not
        // read this test's settings from it.
        File.Delete(ConfigFile(f, "ApplSettings.xml"));
        f.Plc.Settings.TCP.IPaddress = "127.0.0.1";
        f.Plc.Settings.TCP.TCPport = aPort;
        f.Plc.SaveCurrentSettings();
        // The connect mode is set on the form only after the PLC settings are saved.
        f.ConnectMode = DriverConnectMode.WLan;
        return f;
    }

    /// <summary>Runs the message loop for aMs milliseconds, as the program's UI thread would.</summary>
    static void Pump(int aMs)
    {
        // The loop handles pending messages, then sleeps 20 ms. Pump(1000) therefore makes about
        // 50 passes, letting form timers and UI-thread callbacks run in between.
        Stopwatch sw = Stopwatch.StartNew();
        while (sw.ElapsedMilliseconds < aMs) { Application.DoEvents(); System.Threading.Thread.Sleep(20); }
    }

    /// <summary>
    /// Binding to port 0 lets the system pick a free loopback port. Stopping the listener leaves
    /// that port with nothing listening, so a connect to it is refused until something else binds
    /// it.
    /// </summary>
    static int FreePort()
    {
        TcpListener l = new TcpListener(IPAddress.Loopback, 0);
        l.Start();
        int port = ((IPEndPoint)l.LocalEndpoint).Port;
        l.Stop();
        return port;
    }

    [Theory]
    [InlineData(ControllerTypes.MegasquirtBG)]
    [InlineData(ControllerTypes.MS2Extra)]
    [InlineData(ControllerTypes.VEMS)]
    public void Connect_PollsTheController_PagesShowItsValues_DisconnectEndsIt(ControllerTypes aController)
    {
        EcuServer ecu = new EcuServer();
        int port = ecu.Start(0);
        try
        {
            OnUiThread(() =>
            {
                FormMain f = StartFor(aController, port);
                Click(f, "bnConnectPlc_Click");
                Assert.True(f.Plc.IsOnline);
                // The connect button doubles as the disconnect button, and its caption tells which
                // action it performs.
                Assert.Equal("Disconnect", ((AnimatedImageButton)Field(f, "bnConnectPlc")).LabelText);
                string rpm = null, batt = null;
                // The page opens modally, so the answer handler starts a timer that reads the
                // fields and closes the page from inside its message loop.
                ClickAndAnswer(f, "bnPage1_Click", d => d is FormPage, d =>
                {
                    // The fields are read 3 s after the page opens, so that every controller type
                    // has polled all the blocks behind them.
                    Timer later = new Timer { Interval = 3000 }; // VEMS polls one block a tick
                    later.Tick += delegate { later.Stop(); rpm = d.Controls[1].Text; batt = d.Controls[11].Text; d.Close(); };
                    later.Start();
                });
                Assert.InRange(double.Parse(rpm), 800, 6000);
                // The battery field carries a " V" suffix, which is stripped before parsing.
                Assert.InRange(double.Parse(batt.Replace(" V", "")), 13.4, 14.2);
                Click(f, "bnConnectPlc_Click");
                Assert.False(f.Plc.IsOnline);
                Assert.Equal("Connect", ((AnimatedImageButton)Field(f, "bnConnectPlc")).LabelText);
                f.Hide();
            });
        }
        finally
        {
            ecu.Stop();
        }
    }

    [Fact]
    public void Connect_WithATagMissingFromTheDatabase_SaysSoAndPollsTheRest()
    {
        EcuServer ecu = new EcuServer();
        int port = ecu.Start(0);
        OnUiThread(() =>
        {
            FormMain f = StartFor(ControllerTypes.MegasquirtBG, port);
            string db = ConfigFile(f, f.TagdatabaseName);
            string kept = File.ReadAllText(db);
            try
            {
                // Every line holding the batt tag is dropped, so the connect handler finds that
                // tag missing.
                File.WriteAllLines(db, kept.Split('\n').Where(l => !l.Contains("<Tag>batt</Tag>")));
                // A "Missing tags" box must appear, yet the connection must still go online for
                // the remaining tags.
                Form box = ClickAndAnswer(f, "bnConnectPlc_Click", d => d.Text == "Missing tags", d => d.Close());
                Assert.NotNull(box);
                Assert.True(f.Plc.IsOnline);
                Click(f, "bnConnectPlc_Click");
            }
            finally
            {
                // The database text is written back even when an assertion fails, so later tests
                // see the full tag list.
                File.WriteAllText(db, kept);
                ecu.Stop();
            }
            f.Hide();
        });
    }

    [Fact]
    public void Connect_WithTheControllerAway_SaysCannotConnectAndLogsWhy()
    {
        OnUiThread(() =>
        {
            // The port comes from FreePort, so nothing listens on it and the connect attempt is
            // refused.
            FormMain f = StartFor(ControllerTypes.MegasquirtBG, FreePort());
            string log = f.Plc.Logger.LogfileName;
            // The log is deleted so the text asserted below can only come from this connect
            // attempt.
            File.Delete(log);
            Form box = ClickAndAnswer(f, "bnConnectPlc_Click", d => d.Text == "Warning", d => d.Close());
            // The warning box's message is found by reading all of its instance fields through
            // reflection and looking for the expected string among them.
            Assert.Contains("Cannot connect! (see Communication log)", box.GetType().GetFields(BindingFlagsAll).Select(x => x.GetValue(box) as string));
            Assert.False(f.Plc.IsOnline);
            Assert.Contains("Connection refused", File.ReadAllText(log));
            f.Hide();
        });
    }

    /// <summary>
    /// These flags cover public and non-public instance members for the reflection calls in this
    /// class.
    /// </summary>
    const System.Reflection.BindingFlags BindingFlagsAll = System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance;

    [Fact]
    public void Logging_WritesTitleHeaderAndScaledRows_StopAndExitKeepEveryRow()
    {
        EcuServer ecu = new EcuServer();
        int port = ecu.Start(0);
        // A fresh directory is used so that Directory.GetFiles sees only the files this test
        // writes.
        string dir = Path.Combine(Path.GetTempPath(), "msl" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        try
        {
            OnUiThread(() =>
            {
                FormMain f = StartFor(ControllerTypes.MegasquirtBG, port, dir);
                Click(f, "bnConnectPlc_Click");
                Pump(1000); // the first polling cycle, whose values the logger takes
                // The start time is taken in seconds of the day, the unit of the log's first
                // column.
                double started = Math.Round(DateTime.Now.TimeOfDay.TotalSeconds, 1);
                Click(f, "bnLogging_Click");
                Pump(2500);
                Click(f, "bnLogging_Click");
                // Single makes the test fail if one start/stop pair writes anything other than
                // exactly one file.
                string[] lines = File.ReadAllLines(Directory.GetFiles(dir).Single());
                Assert.StartsWith("\"Pocket VMS ", lines[0]);
                // The second line must equal the header of a newly built logger.
                Assert.Equal(new MsLogger().GetHeader(), lines[1]);
                Assert.True(lines.Length > 3);
                foreach (string row in lines.Skip(2))
                    Assert.Equal(11, row.TrimEnd('\t').Split('\t').Length);
                // The third column of the first row must hold a value from 800 to 6000.
                Assert.InRange(double.Parse(lines[2].Split('\t')[2]), 800, 6000);
                // The time column is the second of the day, rising from row to row.
                double[] times = lines.Skip(2).Select(r => double.Parse(r.Split('\t')[0])).ToArray();
                Assert.InRange(times[0], started, DateTime.Now.TimeOfDay.TotalSeconds);
                Assert.Equal(times.OrderBy(t => t), times);
                Assert.Equal(times.Length, times.Distinct().Count());

                // Stop while a row of many tags is built, longer than 2 s: the row is finished first.
                System.Threading.Thread.Sleep(1100); // a new file name (it has the seconds)
                Click(f, "bnLogging_Click");
                ((MsLogger)Field(f, "logger")).items.AddRange(Enumerable.Repeat(new MsLogger.LogItem("rpm", "RPM", "v1*1", 0), 50));
                Pump(1000);
                Click(f, "bnLogging_Click");
                // File names carry the seconds, so ordering by name makes the last one the file
                // just written.
                Assert.Equal(61, File.ReadAllLines(Directory.GetFiles(dir).OrderBy(n => n).Last()).Last().TrimEnd('\t').Split('\t').Length);

                // Exit while logging: the closing program stops the logger, which flushes every row.
                System.Threading.Thread.Sleep(1100); // a new file name (it has the seconds)
                Click(f, "bnLogging_Click");
                Pump(2000);
                // The closing handler is invoked directly with a fresh CancelEventArgs, as when
                // the window is closed.
                f.GetType().GetMethod("FormMain_FormClosing", BindingFlagsAll).Invoke(f, new object[] { f, new System.ComponentModel.CancelEventArgs() });
                f.Hide();
                string last = Directory.GetFiles(dir).OrderBy(n => n).Last();
                // The file must hold the logger's LogLines count plus the title and header lines,
                // so no row is lost on exit.
                Assert.Equal((int)Field(f, "LogLines") + 2, File.ReadAllLines(last).Length);
                Assert.True(File.ReadAllLines(last).Length > 3);
            });
        }
        finally
        {
            ecu.Stop();
            Directory.Delete(dir, true);
        }
    }

    [Fact]
    public void Weblog_SendsTheValuesToTheWebService_AgainStops_AndOfflineDoesNotEndTheProgram()
    {
        EcuServer ecu = new EcuServer();
        int port = ecu.Start(0);
        int webPort = FreePort();
        string record = Path.GetTempFileName();
        WebServiceServer web = new WebServiceServer(webPort, record);
        string got = null;
        // got stays null until the first request arrives, which ends the wait loop below.
        web.DataReceived += d => got = d;
        web.Start();
        MegatuneII.Properties.Settings.Default["MegatuneII_dk_belterio_www_WebServiceVMS"] = "http://127.0.0.1:" + webPort + "/pocketvms/WebServiceVMS.asmx";
        try
        {
            OnUiThread(() =>
            {
                FormMain f = StartFor(ControllerTypes.MegasquirtBG, port, null, "car");
                Click(f, "bnConnectPlc_Click");
                Click(f, "bnWeblog_Click");
                Click(f, "LogWebTimer_Tick"); // what the 30 s timer does
                for (int i = 0; i < 100 && got == null; i++) Pump(100);
                // The ID sent is the web ID "car" followed by "_1".
                Assert.Contains("?ID=car_1&", got);
                Assert.Contains("&RPM=", got);
                Click(f, "bnWeblog_Click");
                // Toggling web logging off must stop the 30 s timer.
                Assert.False(((Timer)Field(f, "LogWebTimer")).Enabled);

                // This click disconnects, so the web log below runs while offline, and the test
                // passes only if the program keeps running.
                Click(f, "bnConnectPlc_Click");
                Click(f, "bnWeblog_Click");
                Click(f, "LogWebTimer_Tick");
                Pump(1500);
                Click(f, "bnWeblog_Click");
                f.Hide();
            });
            Assert.Contains("?ID=car_1&", File.ReadAllText(record));
        }
        finally
        {
            web.Stop();
            ecu.Stop();
            File.Delete(record);
        }
    }
}
