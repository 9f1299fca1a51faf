/*
 * Runs the main window's jobs that need no controller by calling FormMain's private click handlers
 * through reflection on a dedicated STA thread. Start repeats the program's startup: it sets
 * Program.formMain and shows the window. ClickAndAnswer answers the modal dialog a handler opens,
 * using a Forms timer whose ticks still run inside that dialog's message loop. Field reads private
 * fields so tests can check state after a click.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Forms;
using MegatuneII;
using MegatuneII.Library;
using Symerix.PlcControls.Setup;
using Symerix.WinControls.Input;
using Xunit;

// One test class at a time: Mono's Windows Forms and JIT were seen to hang or crash the test host
// when classes that open windows and start threads ran side by side.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

// The program's jobs that need no controller, run through FormMain's own handlers (issue 7).
// Every FormMain here is left with a window handle (hidden, never disposed): its trial check posts
// to it 240 s after start, and a post to a destroyed window would end the test host.
[Collection("FormMain")]
public class ProgramTests
{
    /// <summary>
    /// Flags covering both public and private instance members, used for every reflected handler
    /// and field.
    /// </summary>
    const BindingFlags Any = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance;

    internal static object Field(object aObj, string aName) { return aObj.GetType().GetField(aName, Any).GetValue(aObj); }

    /// <summary>
    /// Passes the form as sender with empty args. Exceptions arrive wrapped in
    /// TargetInvocationException, which OnUiThread unwraps.
    /// </summary>
    internal static void Click(object aForm, string aHandler) { aForm.GetType().GetMethod(aHandler, Any).Invoke(aForm, new object[] { aForm, EventArgs.Empty }); }

    /// <summary>Runs aTest on its own STA thread, as the program's UI thread is.</summary>
    internal static void OnUiThread(Action aTest)
    {
        Exception error = null;
        // Exceptions are caught on the STA thread and rethrown on the test thread after Join.
        // Unwrapping TargetInvocationException makes an assertion failing inside a handler report
        // as itself.
        Thread t = new Thread(() => { try { aTest(); } catch (Exception e) { error = e is TargetInvocationException ? e.InnerException : e; } });
        t.SetApartmentState(ApartmentState.STA);
        t.Start();
        t.Join();
        // ExceptionDispatchInfo keeps the original stack trace when rethrowing.
        if (error != null) ExceptionDispatchInfo.Capture(error).Throw();
    }

    /// <summary>What Program.Main does before its message loop: formMain set, the window shown.</summary>
    internal static FormMain Start()
    {
        Program.formMain = new FormMain();
        Program.formMain.Show();
        return Program.formMain;
    }

    /// <summary>Clicks aHandler; the modal window it opens that aIsIt picks is handed to aAnswer.</summary>
    internal static Form ClickAndAnswer(object aForm, string aHandler, Predicate<Form> aIsIt, Action<Form> aAnswer)
    {
        Form seen = null;
        // A Forms timer ticks on this UI thread even while Click sits in the dialog's modal loop,
        // so it can find and answer the dialog.
        System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 100 };
        timer.Tick += delegate
        {
            foreach (Form f in Application.OpenForms)
                if (f.Visible && aIsIt(f)) { timer.Stop(); seen = f; aAnswer(f); return; }
        };
        timer.Start();
        Click(aForm, aHandler);
        // If no matching form ever appeared, the timer stops here and null is returned.
        timer.Stop();
        return seen;
    }

    internal static string ConfigFile(FormMain aMain, string aName) { return Path.Combine(aMain.Project.ActiveConfigDir, aName); }

    [Fact]
    public void Start_ShowsTheButtonsAndTheVersionInTheStatusLine()
    {
        OnUiThread(() =>
        {
            FormMain f = Start();
            string version = typeof(FormMain).Assembly.GetName().Version.ToString();
            Assert.Equal("P.Brivatia (c) ver " + version, ((Label)Field(f, "lbStatusInfo")).Text);
            // Labels are listed in the order of the form's Controls collection.
            Assert.Equal(new[] { "Weblog connect", "COM port", "Start logging", "Settings", "Page 3", "Page 2", "Page 1", "Night", "Exit", "Connect", "Connect" },
                f.Controls.OfType<AnimatedImageButton>().Select(b => b.LabelText));
            Assert.True(Directory.Exists(f.Project.ActiveConfigDir));
            f.Hide();
        });
    }

    [Fact]
    public void ComPortDialog_SavesDriverSettingsAndTheWLanChoice()
    {
        OnUiThread(() =>
        {
            FormMain f = Start();
            // Deleting the file first shows that the dialog's OK is what writes it.
            File.Delete(ConfigFile(f, "DriverSettings.xml"));
            Form dialog = ClickAndAnswer(f, "bnPortSetup_Click", d => d is FormComPortSetup, d =>
            {
                ((RadioButton)Field(d, "rbWLan")).Checked = true;
                Click(d, "bnOK_Click");
            });
            Assert.NotNull(dialog);
            Assert.Equal(DriverConnectMode.WLan, f.ConnectMode);
            Assert.True(File.Exists(ConfigFile(f, "DriverSettings.xml")));
            f.Hide();
        });
    }

    [Fact]
    public void SettingsDialog_SavesApplSettingsReadAtNextStart_AndAWrongKeyKeepsTheTrial()
    {
        OnUiThread(() =>
        {
            FormMain f = Start();
            try
            {
                ClickAndAnswer(f, "bnApplSettings_Click", d => d is FormSettings, d =>
                {
                    ((ComboBox)Field(d, "cbController")).SelectedItem = ControllerTypes.MS2Extra;
                    ((TextBox)Field(d, "tbActivationKey")).Text = "WRONG-KEY-1234";
                    Click(d, "bnOK_Click");
                });
                // The saved XML holds the chosen controller, while the wrong key leaves
                // ActivationKeyOK false.
                Assert.Contains("<Controller>MS2Extra</Controller>", File.ReadAllText(ConfigFile(f, "ApplSettings.xml")));
                Assert.False((bool)Field(f, "ActivationKeyOK"));
                f.Hide();
                // A second FormMain reads ApplSettings.xml as it starts, so the controller and the
                // invalid key both persist.
                FormMain next = Start();
                Assert.Equal(ControllerTypes.MS2Extra, next.ApplSetting.Controller);
                Assert.Equal("WRONG-KEY-1234", next.ApplSetting.ActivationKey);
                next.Hide();
            }
            finally
            {
                // Removing the file lets later tests start from the default settings.
                File.Delete(ConfigFile(f, "ApplSettings.xml"));
            }
        });
    }

    [Fact]
    public void DayNight_SwitchesColoursAndCaption()
    {
        OnUiThread(() =>
        {
            FormMain f = Start();
            AnimatedImageButton bn = (AnimatedImageButton)Field(f, "bnDayNight");
            // Each click toggles: first to night colours with the caption Day, then back to white
            // with Night.
            Click(f, "bnDayNight_Click");
            Assert.Equal(System.Drawing.Color.DimGray, f.BackColor);
            Assert.Equal("Day", bn.LabelText);
            Click(f, "bnDayNight_Click");
            Assert.Equal(System.Drawing.Color.White, f.BackColor);
            Assert.Equal("Night", bn.LabelText);
            f.Hide();
        });
    }

    [Theory]
    [InlineData(1)]
    [InlineData(2)]
    [InlineData(3)]
    public void Page_OpensAndClosesOffline(int aPage)
    {
        OnUiThread(() =>
        {
            FormMain f = Start();
            // The page's caption carries its number, and after Close the page is hidden.
            Form page = ClickAndAnswer(f, "bnPage" + aPage + "_Click", d => d is FormPage, d => d.Close());
            Assert.Equal("Page " + aPage, page.Text);
            Assert.False(page.Visible);
            f.Hide();
        });
    }

    [Fact]
    public void StartLogging_WithoutLoggingFolder_SaysSo()
    {
        OnUiThread(() =>
        {
            FormMain f = Start();
            // With no logging folder set, the handler shows a box titled Warning; its text is
            // searched among the box's fields by reflection.
            Form box = ClickAndAnswer(f, "bnLogging_Click", d => d.Text == "Warning", d => d.Close());
            Assert.Contains("Logging folder not found!", box.GetType().GetFields(Any).Select(x => x.GetValue(box) as string));
            Assert.False(f.LogTimer.Enabled);
            f.Hide();
        });
    }

    [Fact]
    public void StartLogging_TheLoggerThreadRunsUntilStopped()
    {
        string dir = Path.Combine(Path.GetTempPath(), "msl" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        try
        {
            OnUiThread(() =>
            {
                FormMain f = Start();
                f.ApplSetting.LoggingDir = dir;
                for (int i = 0; i < 50; i++) // the thread may run before the button's handler ends
                {
                    // Each round starts the logger, checks that its thread is alive 50 ms later,
                    // then stops it; 50 rounds catch a thread that ends early.
                    Click(f, "bnLogging_Click");
                    Thread.Sleep(50);
                    Assert.True(((Thread)Field(f, "thread")).IsAlive, "round " + i);
                    Click(f, "bnLogging_Click");
                }
                f.Hide();
            });
        }
        finally
        {
            Directory.Delete(dir, true);
        }
    }

    [Fact]
    public void Weblog_WithDefaultWebId_OpensSettingsAtTheWebId()
    {
        OnUiThread(() =>
        {
            FormMain f = Start();
            Control active = null;
            // The focused control is taken before Cancel closes the dialog.
            Form dialog = ClickAndAnswer(f, "bnWeblog_Click", d => d is FormSettings, d => { active = d.ActiveControl; Click(d, "bnCancel_Click"); });
            Assert.Same(Field(dialog, "tbWebID"), active);
            Assert.Equal(ApplFile.DefaultWebID, active.Text);
            // Cancelling the settings leaves the web log timer off.
            Assert.False(((System.Windows.Forms.Timer)Field(f, "LogWebTimer")).Enabled);
            f.Hide();
        });
    }

    [Fact]
    public void Exit_ClosesTheWindow()
    {
        OnUiThread(() =>
        {
            Program.formMain = new FormMain();
            FormMain f = Program.formMain;
            // ShowDialog blocks this thread, so a timer running inside the dialog's loop clicks
            // Exit; ShowDialog returns once the window closes.
            System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 100 };
            timer.Tick += delegate { timer.Stop(); Click(f, "bnExit_Click"); };
            timer.Start();
            f.ShowDialog();
            Assert.False(f.Visible);
            IntPtr keep = f.Handle; // a new handle for the trial check's post (see the class comment)
        });
    }

    [Fact]
    public void ValidateActivationKey_AcceptsNoKey()
    {
        OnUiThread(() =>
        {
            FormMain f = Start();
            // Empty, blank, one-character and formatted keys must all be rejected.
            foreach (string key in new[] { "", " ", "0", "t", "ABCD-1234-EFGH" })
                Assert.False(f.ValidateActivationKey(key));
            f.Hide();
        });
    }
}
