// The README's short example of the controls (003, 007): PlcManager on the Simulator driver, the
// five PLC controls bound through DesignTags, a TextButton, a Plotter and an AnalogClock.
using System;
using System.Drawing;
using System.Windows.Forms;
using Symerix.PlcControls;
using Symerix.PlcControls.Common;
using Symerix.PlcDrivers;
using Symerix.Tagdatabase;
using Symerix.WinControls.Clocks;
using Symerix.WinControls.Graph;
using Symerix.WinControls.Input;

namespace ControlsExample
{
    public class ExampleForm : Form
    {
        PlcManager Plc = new PlcManager();
        DesignTags Dt = new DesignTags();
        PlcLabel Setpoint = new PlcLabel { PlcReadOnly = false, ValueFormatting = true, Text = "Setpoint {0}", Bounds = new Rectangle(10, 10, 150, 28) };
        PlcProgressBar Rpm = new PlcProgressBar { Maximum = 10000, ValueFormatting = true, Text = "{0} rpm", Bounds = new Rectangle(170, 10, 230, 28) };
        PlcLabelFlag Fan = new PlcLabelFlag { PlcReadOnly = false, Text1 = "Fan off", Text2 = "Fan on", Bounds = new Rectangle(10, 48, 110, 28) };
        PlcCheckBox Pump = new PlcCheckBox { Text = "Pump", Bounds = new Rectangle(130, 52, 90, 20) };
        PlcImageFlag Lamp = new PlcImageFlag { Bounds = new Rectangle(230, 46, 32, 32) };
        TextButton ResetPlot = new TextButton { LabelText1 = "Reset plot", Bounds = new Rectangle(280, 48, 120, 28) };
        /// <summary>
        /// The range 0..10000 matches Rpm.Maximum, so the plot and the bar scale alike.
        /// </summary>
        Channel RpmChannel = new Channel(0, 10000, "rpm", true, Color.Red) { ValueFormat = "{0:0}" };
        Plotter Plot = new Plotter { GraduationsX = 10, GraduationsY = 4, Bounds = new Rectangle(10, 90, 390, 200) };
        AnalogClock Clock = new AnalogClock { Bounds = new Rectangle(410, 10, 120, 140) };

        public ExampleForm()
        {
            Text = "Symerix controls example";
            ClientSize = new Size(540, 300);
            Lamp.ImageOn = Square(Color.LimeGreen);
            Lamp.ImageOff = Square(Color.Gray);
            Controls.AddRange(new Control[] { Setpoint, Rpm, Fan, Pump, Lamp, ResetPlot, Plot, Clock });
            Plot.Channels.Add(RpmChannel);
            Plot.Start();
            Setpoint.Click += delegate { EnterSetpoint(); };
            ResetPlot.Click += delegate { Plot.Reset(); Plot.Start(); };

            // Controller words (Simulator DM): 30 counts up by itself, 110 and the bits of 100 are ours.
            TagList lDb = new TagList(5);
            lDb.Add(Tag("Rpm", 30));
            lDb.Add(Tag("Setpoint", 110));
            // Flag0..Flag2 are bits 0, 1 and 2 of word 100.
            for (byte b = 0; b < 3; b++)
            {
                TagElement lFlag = new TagElement();
                lFlag.InitElement("Flag" + b, 100, b);
                lDb.Add(lFlag);
            }
            Plc.LoadDriver("Simulate");
            Plc.Settings.TCP.IPaddress = "127.0.0.1";
            Plc.LoadTagDatabase(lDb);
            Dt.Add((IPlcControl)Setpoint, "Setpoint");
            Dt.Add((IPlcControl)Rpm, "Rpm");
            Dt.Add((IPlcControl)Fan, "Flag0");
            Dt.Add((IPlcControl)Pump, "Flag1");
            Dt.Add((IPlcControl)Lamp, "Flag2");
            Dt.AssignControls(Plc);
            // BeginInvoke queues ShowValues on the form's thread and returns at once. The controls
            // are then only touched on that thread, and the thread raising the event is not held
            // up.
            Plc.evUpdatedTagsEvent += delegate { BeginInvoke(new MethodInvoker(ShowValues)); };
            Plc.ConnectPlc(DriverDef.LineMode.Tcp);
            Plc.GoOnline();
            Plc.AddUserTags(Dt.GetUserTags());
        }

        static TagElement Tag(string aName, int aAddress)
        {
            TagElement lTag = new TagElement();
            // One 16-bit word holds 0..65535, which covers the 0..10000 rpm range.
            lTag.InitElement(aName, aAddress, 1, TypeCode.UInt16);
            return lTag;
        }

        static Bitmap Square(Color aColor)
        {
            Bitmap lBmp = new Bitmap(32, 32);
            using (Graphics g = Graphics.FromImage(lBmp)) g.Clear(aColor);
            return lBmp;
        }

        // Runs on the UI thread after each poll.
        void ShowValues()
        {
            Dt.Refresh();
            RpmChannel.YAxisValues.LogData("rpm", Rpm.Value);
            Plot.UpdateDisplay();
            Clock.Value = DateTime.Now;
        }

        // The keypad pops up with the label's value and limits; it hides itself on OK or Cancel,
        // and OK writes the value through IPlcWriter.
        void EnterSetpoint()
        {
            IPlcWriter lWriter = Setpoint;
            NumericKeyboardBox lKeypad = new NumericKeyboardBox();
            lKeypad.SetLimits(lWriter.WriterMinimum, lWriter.WriterMaximum, lWriter.WriterMaxDecimals, false);
            lKeypad.Value = lWriter.GetPlcValue();
            // With no border the client area is the whole window, so the popup is exactly the
            // keypad's size.
            Form lPopup = new Form { FormBorderStyle = FormBorderStyle.None, StartPosition = FormStartPosition.Manual, ClientSize = lKeypad.Size };
            // Setpoint sits directly on the form, so its Left and Bottom are form client
            // coordinates. With a manual start position, Location is in screen coordinates, which
            // is why PointToScreen is needed.
            lPopup.Location = PointToScreen(new Point(Setpoint.Left, Setpoint.Bottom));
            lPopup.Controls.Add(lKeypad);
            lPopup.VisibleChanged += delegate
            {
                // VisibleChanged also fires when Show makes the popup visible. Only the change to
                // hidden ends the entry.
                if (lPopup.Visible) return;
                if (lKeypad.DlgResult == DialogResult.OK)
                    lWriter.SetPlcValue(lKeypad.Value);
                // Disposal is queued rather than done here, so the form is not torn down inside
                // its own event handler.
                lPopup.BeginInvoke(new MethodInvoker(lPopup.Dispose));
            };
            // Because the form owns it, the popup stays in front of the form.
            lPopup.Show(this);
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            Plc.DisconnectPlc();
            base.OnFormClosed(e);
        }

        [STAThread]
        static void Main()
        {
            Application.Run(new ExampleForm());
        }
    }
}
