/*
 * Tests the input, clock, graph and PLC-bound controls and the line setup forms without a visible
 * screen. Controls are rendered with DrawToBitmap, and the tests count pixels of a colour or
 * brightness inside chosen rectangles. Mouse, key and click events are raised by calling Control's
 * protected On* methods through reflection. The last test binds controls to a simulated PLC with a
 * small tag database, waits for one poll, then checks the values shown and the values written
 * back.
 */
using System;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using LandaDex;
using Symerix.PlcControls;
using Symerix.PlcControls.Common;
using Symerix.PlcControls.Setup;
using Symerix.PlcDrivers;
using Symerix.Tagdatabase;
using Symerix.WinControls.Clocks;
using Symerix.WinControls.Graph;
using Symerix.WinControls.Input;
using Xunit;

namespace MegatuneII.Tests
{
    // Jobs 16 and 17: the WinControls (007) and the PLC-bound controls (003), drawn off screen.
    public class ControlsTests
    {
        /// <summary>
        /// The method is looked up on Control itself, so only On* methods declared there can be
        /// raised. The call is virtual, so a control's overrides still run.
        /// </summary>
        static void Raise(Control aControl, string aMethod, EventArgs aArgs)
        {
            typeof(Control).GetMethod(aMethod, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(aControl, new object[] { aArgs });
        }

        static void Click(Control aControl) { Raise(aControl, "OnClick", EventArgs.Empty); }

        /// <summary>
        /// The bitmap takes the control's current size, and the whole client area is drawn into it.
        /// </summary>
        static Bitmap Draw(Control aControl)
        {
            Bitmap lBmp = new Bitmap(aControl.Width, aControl.Height);
            aControl.DrawToBitmap(lBmp, new Rectangle(Point.Empty, aControl.Size));
            return lBmp;
        }

        /// <summary>
        /// Colours are compared as ARGB, so only exact matches count and blended edge pixels are
        /// left out.
        /// </summary>
        static int Count(Bitmap aBmp, Color aColor, Rectangle aArea)
        {
            return Count(aBmp, aArea, c => c.ToArgb() == aColor.ToArgb());
        }

        /// <summary>
        /// Right and Bottom are exclusive, so Rectangle(52, 35, 340, 6) tests 340 × 6 = 2040
        /// pixels.
        /// </summary>
        static int Count(Bitmap aBmp, Rectangle aArea, Predicate<Color> aTest)
        {
            int n = 0;
            for (int x = aArea.Left; x < aArea.Right; x++)
                for (int y = aArea.Top; y < aArea.Bottom; y++)
                    if (aTest(aBmp.GetPixel(x, y))) n++;
            return n;
        }

        static Bitmap Solid(int aSize, Color aColor)
        {
            Bitmap lBmp = new Bitmap(aSize, aSize);
            using (Graphics g = Graphics.FromImage(lBmp)) g.Clear(aColor);
            return lBmp;
        }

        [Fact]
        public void AnimatedImageButtonClicksAndShrinksItsImageWhilePressedUnderItsCaption()
        {
            AnimatedImageButton lButton = new AnimatedImageButton();
            lButton.Size = new Size(64, 64);
            lButton.BackColor = Color.White;
            lButton.ForeColor = Color.Black;
            // The image is 40 × 40 pixels and all red, so it can be measured by counting red
            // pixels.
            lButton.BitmapImage = Solid(40, Color.Red);
            lButton.LabelText = "Go";
            // A 20 % reduction shrinks the 40 px image to 32 px while the button is held down, as
            // asserted below.
            lButton.ZoomReduction = 20;
            int lClicks = 0;
            lButton.Click += delegate { lClicks++; };
            Rectangle lAll = new Rectangle(0, 0, 64, 64);

            Bitmap lBmp = Draw(lButton);
            // At rest, the image is drawn at full size, giving 1600 red pixels.
            Assert.Equal(40 * 40, Count(lBmp, Color.Red, lAll));
            // The caption strip is one font height tall, ending 2 px above the bottom edge, and
            // dark pixels in it show that "Go" was drawn.
            Assert.True(Count(lBmp, new Rectangle(1, 64 - lButton.Font.Height - 2, 62, lButton.Font.Height), c => c.GetBrightness() < 0.4) > 10);

            Raise(lButton, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, 30, 30, 0));
            Assert.Equal(32 * 32, Count(Draw(lButton), Color.Red, lAll));
            Raise(lButton, "OnMouseUp", new MouseEventArgs(MouseButtons.Left, 1, 30, 30, 0));
            Click(lButton);
            // After the mouse is released, the image returns to 40 × 40.
            Assert.Equal(40 * 40, Count(Draw(lButton), Color.Red, lAll));
            Assert.Equal(1, lClicks);
        }

        [Fact]
        public void NumericKeyboardBoxTypesChecksItsLimitsAndReportsOkOrCancel()
        {
            NumericKeyboardBox lBox = new NumericKeyboardBox();
            // The limits are 0 to 100.
            lBox.SetLimits(0, 100, 1, false);
            lBox.Value = 0;
            foreach (string lKey in new[] { "btnOne", "btnTwo", "btnFive" })
                Click(lBox.Controls[lKey]);
            // The keys 1, 2 and 5 type 125.
            Assert.Equal(125, lBox.Value);
            Click(lBox.Controls["btnEqual"]);
            Assert.Equal(DialogResult.Cancel, lBox.DlgResult);   // 125 is above the limit: stays open

            // Back removes the 5 and leaves 12. Then the dot and the 5 make 12.5, which is within
            // the limits, so Equal now ends with OK.
            Click(lBox.Controls["btnBack"]);
            Click(lBox.Controls["btnDot"]);
            Click(lBox.Controls["btnFive"]);
            Assert.Equal(12.5, lBox.Value);
            // The decimal sign is taken from NumericSpinbox, so the expected text holds under any
            // culture.
            Assert.Equal("12" + NumericSpinbox.DecimalChar + "5", lBox.Controls["nmSpinbox1"].Text);
            Click(lBox.Controls["btnEqual"]);
            Assert.Equal(DialogResult.OK, lBox.DlgResult);
            // Cancel overrides the earlier OK result.
            Click(lBox.Controls["bnCancel"]);
            Assert.Equal(DialogResult.Cancel, lBox.DlgResult);
        }

        [Fact]
        public void NumericInputBoxShowsTheValueTogglesTheSignAndClosesOnOk()
        {
            Form lForm = new Form();
            NumericInputBox lBox = new NumericInputBox();
            lForm.Controls.Add(lBox);
            // The box sits on a shown form, so closing on OK can be checked through the form's
            // Visible flag.
            lForm.Show();
            lBox.SetLimits(-10, 10, 0, false);
            lBox.Value = 7;
            Assert.Equal("7", lBox.Controls["nmSpinbox1"].Text);
            // The plus/minus button turns 7 into -7.
            Click(lBox.Controls["bnPlusMinus"]);
            Assert.Equal(-7, lBox.Value);
            Click(lBox.Controls["bnOK"]);
            Assert.Equal(DialogResult.OK, lBox.DlgResult);
            Assert.False(lForm.Visible);
            lForm.Dispose();
        }

        static Plotter NewPlotter(Channel aChannel)
        {
            Plotter lPlotter = new Plotter();
            lPlotter.Size = new Size(400, 200);
            lPlotter.GraduationsX = 10;             // 5 loggings per graduation: 49 logs on a screen
            lPlotter.Channels.Add(aChannel);
            return lPlotter;
        }

        // Red pixels of the curve around value 90 (0..100 on a 145 px high graph area from y 25).
        static int CurvePixels(Plotter aPlotter)
        {
            // Value 90 on a 0..100 scale, 145 px high from y 25, lies at 25 + 145 × 0.1 ≈ 39.5.
            // That falls inside rows 35 to 40, across columns 52 to 391.
            return Count(Draw(aPlotter), Color.Red, new Rectangle(52, 35, 340, 6));
        }

        [Fact]
        public void PlotterDrawsPastAScreenOfValuesAndSavesAndLoadsItsChannels()
        {
            Channel lChannel = new Channel(0, 100, "rpm", true, Color.Red);
            Plotter lPlotter = NewPlotter(lChannel);
            lPlotter.Start();
            // 120 values are more than the 49 that fit on one screen, so the curve has to scroll
            // and still fill the area.
            for (int i = 0; i < 120; i++)
                lChannel.YAxisValues.LogData("rpm", 90);
            Assert.True(CurvePixels(lPlotter) > 300);

            string lFile = Path.Combine(Path.GetTempPath(), "plotter" + Guid.NewGuid() + ".graph");
            lPlotter.SaveToFile(lFile);
            // The plotter is loaded starting from an empty channel, so every channel value
            // asserted below must come from the file.
            Plotter lLoaded = NewPlotter(new Channel());
            Assert.True(lLoaded.LoadFromFile(lFile));
            File.Delete(lFile);
            Assert.Equal(Color.Red.ToArgb(), lLoaded.ActiveChannel.ChannelColor.ToArgb());
            Assert.Equal(120, lLoaded.ActiveChannel.YAxisValues.Count);
            // The last of the 120 saved values must come back as 90.
            Assert.Equal(90, lLoaded.ActiveChannel.YAxisValues.LogValues[119].Values[0].LogValue);
            Assert.True(CurvePixels(lLoaded) > 300);
        }

        [Fact]
        public void PlotterDrawsFromTheFirstValueAfterReset()
        {
            Channel lChannel = new Channel(0, 100, "rpm", true, Color.Red);
            Plotter lPlotter = NewPlotter(lChannel);
            lPlotter.Start();
            // Value 10 lies far below the measured strip, so these values add no pixels to it.
            for (int i = 0; i < 120; i++)
                lChannel.YAxisValues.LogData("rpm", 10);
            Draw(lPlotter);
            // After Reset and Start, 20 values of 90 must be drawn from the left edge again,
            // giving over 100 pixels in the strip.
            lPlotter.Reset();
            lPlotter.Start();
            for (int i = 0; i < 20; i++)
                lChannel.YAxisValues.LogData("rpm", 90);
            Assert.True(CurvePixels(lPlotter) > 100);
        }

        [Fact]
        public void PlotterDrawsAPositiveCursorOffsetAboveTheMiddle()
        {
            Channel lChannel = new Channel(0, 100, "rpm", true, Color.Red);
            lChannel.CursorOffset = 30;             // 145 px for 0..100: 43 px above the middle at y 98
            Bitmap lBmp = Draw(NewPlotter(lChannel));
            // The strip covers y 52 to 57 around y 55 (98 − 43). A loose red test accepts blended
            // pixels of the cursor line.
            Assert.True(Count(lBmp, new Rectangle(200, 52, 180, 6), c => c.R > 150 && c.G < 120 && c.B < 120) > 20);
        }

        [Fact]
        public void PlotterWithoutChannelsOrValuesDrawsAfterTheChannelButtonsInTimeSpanStyle()
        {
            Plotter lPlotter = new Plotter();
            lPlotter.Size = new Size(400, 200);
            // Without channels, Next and Previous must both leave the active index at 0.
            lPlotter.NextChannel();
            Assert.Equal(0, lPlotter.ActiveChannelIndex);
            lPlotter.PreviousChannel();
            Assert.Equal(0, lPlotter.ActiveChannelIndex);
            lPlotter.TimeDisplayStyle = TimeAxisStyle.TimeSpan;
            Bitmap lBmp = new Bitmap(400, 200);
            // The plotter draws straight into a Graphics, without going through a control bitmap.
            using (Graphics g = Graphics.FromImage(lBmp)) lPlotter.Draw(g);
            Assert.True(Count(lBmp, new Rectangle(40, 172, 360, 14), c => c.GetBrightness() < 0.4) > 10);   // the X labels
        }

        [Fact]
        public void AnalogClockDrawsTheHandsOfTheValueItIsGiven()
        {
            AnalogClock lClock = new AnalogClock();
            lClock.Size = new Size(120, 140);
            lClock.PointerTimeColor = Color.Blue;
            // The shadow is turned off so that only the blue hands are counted.
            lClock.DrawPointerShadow = false;
            lClock.Value = new DateTime(2024, 1, 1, 3, 0, 0);
            Rectangle lRightOfCentre = new Rectangle(70, 58, 12, 5);   // where the hour hand of 3:00 lies
            Assert.True(Count(Draw(lClock), Color.Blue, lRightOfCentre) > 5);
            lClock.Value = new DateTime(2024, 1, 1, 9, 0, 0);
            // At 9:00 the hour hand points left, so no blue pixel may lie right of the centre.
            Assert.Equal(0, Count(Draw(lClock), Color.Blue, lRightOfCentre));
        }

        [Fact]
        public void AnalogClockWithoutSecondHandTakesTheNewMinuteOnItsTimer()
        {
            AnalogClock lClock = new AnalogClock();
            lClock.DrawPointerSeconds = false;
            lClock.Value = DateTime.Now.AddMinutes(-5);
            // The clock's timer handler is invoked directly, so the test need not wait for it to
            // fire.
            typeof(AnalogClock).GetMethod("timer1_Tick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(lClock, new object[] { null, EventArgs.Empty });
            // One tick must bring the value from 5 minutes back to within 5 s of now.
            Assert.True((DateTime.Now - lClock.Value).TotalSeconds < 5);
        }

        [Fact]
        public void PlcProgressBarShowsAnOutOfRangeValueInTheErrorColour()
        {
            PlcProgressBar lBar = new PlcProgressBar();
            lBar.Size = new Size(230, 24);
            lBar.ValueFormatting = true;
            lBar.Text = "{0:0} rpm";
            lBar.ErrorColor = Color.Red;
            lBar.Value = 50;
            Rectangle lAll = new Rectangle(0, 0, 230, 24);
            // Value 50 draws no red pixel in the error colour.
            Assert.Equal(0, Count(Draw(lBar), Color.Red, lAll));
            lBar.Value = 150;
            // Value 150 is out of range and must draw in red.
            Assert.True(Count(Draw(lBar), Color.Red, lAll) > 10);
        }

        [Fact]
        public void PlcProgressBarTakesAZeroHeightAndDrawsAgainAfterIt()
        {
            PlcProgressBar lBar = new PlcProgressBar();
            lBar.ErrorColor = Color.Red;
            lBar.ValueFormatting = true;
            lBar.Text = "{0:0} rpm";
            lBar.Value = 150;
            lBar.Height = 0;                          // as in a minimised form
            lBar.Height = 24;
            // After the height returns to 24, the out-of-range value must be drawn in red again.
            Assert.True(Count(Draw(lBar), Color.Red, new Rectangle(0, 0, 230, 24)) > 10);
        }

        [Theory]
        [InlineData(typeof(PlcCheckBox))]
        [InlineData(typeof(TextButton))]
        public void PlcKeyboardControlsMoveTheFocusOneControlForEachArrowKey(Type aType)
        {
            Form lForm = new Form();
            // Three controls of the same type are created, so the arrow key has a next control to
            // move to.
            Control[] lBoxes = { (Control)Activator.CreateInstance(aType), (Control)Activator.CreateInstance(aType), (Control)Activator.CreateInstance(aType) };
            lForm.Controls.AddRange(lBoxes);
            lForm.Show();
            lBoxes[0].Focus();
            Application.DoEvents();
            foreach (string lMethod in new[] { "OnKeyDown", "OnKeyUp" })
                Raise(lForm.ActiveControl, lMethod, new KeyEventArgs(Keys.Right));
            Assert.True(lBoxes[1].Focused);
            lForm.Dispose();
        }

        [Fact]
        public void FormComPortSetupGivesBackThePortDataItWasGiven()
        {
            DriverSetting lIn = new SimulatorSettings();
            lIn.Serial.Port = 3;
            lIn.Serial.BaudRate = 19200;
            lIn.Serial.PortParity = System.IO.Ports.Parity.Even;
            lIn.TCP.IPaddress = "127.0.0.1";
            lIn.TCP.TCPport = 4002;
            FormComPortSetup lForm = new FormComPortSetup();
            lForm.SetPortData(lIn, DriverConnectMode.WLan);

            DriverSetting lOut = new SimulatorSettings();
            // The mode starts as Serial, so WLan can only come from the form.
            DriverConnectMode lMode = DriverConnectMode.Serial;
            // Serial and TCP data must come back exactly as given.
            Assert.True(lForm.GetPortData(lOut, ref lMode));
            Assert.Equal(DriverConnectMode.WLan, lMode);
            Assert.Equal(3, lOut.Serial.Port);
            Assert.Equal(19200, lOut.Serial.BaudRate);
            Assert.Equal(System.IO.Ports.Parity.Even, lOut.Serial.PortParity);
            Assert.Equal("127.0.0.1", lOut.TCP.IPaddress);
            Assert.Equal(4002, lOut.TCP.TCPport);
            lForm.Dispose();
        }

        [Fact]
        public void UISerialSetupTakesAStoredPortThatIsNotListed()
        {
            DriverSetting lIn = new SimulatorSettings();
            lIn.Serial.Port = 35;                     // COM1 to COM29 are listed
            UISerialSetup lSerial = new UISerialSetup();
            lSerial.SetData(lIn);
            DriverSetting lOut = new SimulatorSettings();
            Assert.True(lSerial.GetData(lOut));
            // A stored port missing from the list comes back as port 1.
            Assert.Equal(1, lOut.Serial.Port);
        }

        [Fact]
        public void UILanSetupLetsBackspaceEraseInThePortField()
        {
            UILanSetup lLan = new UILanSetup();
            KeyPressEventArgs lKey = new KeyPressEventArgs('\b');
            Raise(lLan.edIpPort, "OnKeyPress", lKey);
            // Backspace must not be marked handled, so the port box can still erase.
            Assert.False(lKey.Handled);
        }

        [Fact]
        public void IpAddressBoxMovesToTheNextFieldOnADotWhenItsOwnFieldIsValid()
        {
            Form lForm = new Form();
            IpAddressBox lIp = new IpAddressBox();
            lForm.Controls.Add(lIp);
            lForm.Show();
            // The first field is left empty and the second holds 5.
            lIp.Text = ".5.0.0";                      // first field empty, second one valid
            TextBox lSecond = lIp.IpBoxes[1];
            lSecond.Focus();
            Application.DoEvents();
            // The caret is placed after the 5, at the end of the second field.
            lSecond.Select(1, 0);
            Raise(lSecond, "OnKeyPress", new KeyPressEventArgs('.'));
            // The dot must move the focus to the third field.
            Assert.True(lIp.IpBoxes[2].Focused);
            lForm.Dispose();
        }

        [Theory]
        [InlineData("52", '1', false)]               // 152 is in range
        [InlineData("25", '3', true)]                // 325 is not
        public void IpAddressBoxChecksAThirdDigitWhereTheCaretIs(string aField, char aDigit, bool aRefused)
        {
            Form lForm = new Form();
            IpAddressBox lIp = new IpAddressBox();
            lForm.Controls.Add(lIp);
            lForm.Show();
            TextBox lFirst = lIp.IpBoxes[0];
            lFirst.Text = aField;
            lFirst.Focus();
            Application.DoEvents();
            // The caret is placed at the start, so the typed digit becomes the first digit: 1
            // before 52 makes 152, and 3 before 25 makes 325.
            lFirst.Select(0, 0);
            // A refused digit raises a modal "Out Of Range" message that blocks the KeyPress call.
            // This timer, running in the modal loop, closes that message every 100 ms so the call
            // can return.
            System.Windows.Forms.Timer lCloser = new System.Windows.Forms.Timer { Interval = 100 };
            lCloser.Tick += delegate                  // closes the out-of-range message
            {
                foreach (Form f in Application.OpenForms)
                    if (f.Modal && f.Text == "Out Of Range") { f.Close(); return; }
            };
            lCloser.Start();
            KeyPressEventArgs lKey = new KeyPressEventArgs(aDigit);
            Raise(lFirst, "OnKeyPress", lKey);
            lCloser.Dispose();
            // A refused digit is marked handled, so it is not typed into the field.
            Assert.Equal(aRefused, lKey.Handled);
            lForm.Dispose();
        }

        [Fact]
        public void PlcControlsShowTheirTagsAndWriteThem()
        {
            TagList lDb = new TagList(4);
            foreach (var t in new[] { Tuple.Create("Word", 100), Tuple.Create("Bits", 110) })
            {
                TagElement lTag = new TagElement();
                // Two 16-bit tags are set up at 100 and 110. Three flags follow, at 120 with bits
                // 0 to 2.
                lTag.InitElement(t.Item1, t.Item2, 1, TypeCode.UInt16);
                lDb.Add(lTag);
            }
            for (byte b = 0; b < 3; b++)
            {
                TagElement lFlag = new TagElement();
                lFlag.InitElement("Flag" + b, 120, b);
                lDb.Add(lFlag);
            }
            PlcManager lPlc = new PlcManager();
            // The simulated driver stands in for a real controller, with its TCP address set to
            // loopback.
            lPlc.LoadDriver("Simulate");
            lPlc.Settings.TCP.IPaddress = "127.0.0.1";
            lPlc.LoadTagDatabase(lDb);
            Assert.True(lPlc.ConnectPlc(DriverDef.LineMode.Tcp));

            PlcLabel lLabel = new PlcLabel { PlcReadOnly = false };
            PlcProgressBar lBar = new PlcProgressBar();
            PlcLabelFlag lLabelFlag = new PlcLabelFlag { PlcReadOnly = false };
            PlcCheckBox lCheckBox = new PlcCheckBox();
            PlcImageFlag lImageFlag = new PlcImageFlag();
            DesignTags lDt = new DesignTags();
            lDt.Add((IPlcControl)lLabel, "Word");
            lDt.Add((IPlcControl)lBar, "Word");
            lDt.Add((IPlcControl)lLabelFlag, "Flag0");
            lDt.Add((IPlcControl)lCheckBox, "Flag1");
            lDt.Add((IPlcControl)lImageFlag, "Flag2");
            // Each control is bound to its tag, and no tag may be missing.
            lDt.AssignControls(lPlc);
            Assert.Empty(lDt.MissingTags);
            Assert.True(lPlc.GoOnline());
            // Word gets 42, and Flag1 and Flag2 are set, while Flag0 stays false, so each control
            // has a known state to show.
            Assert.True(lPlc.WriteTag("Word", "42"));
            Assert.True(lPlc.WriteFlag("Flag1", true));
            Assert.True(lPlc.WriteFlag("Flag2", true));

            // The event fires once the user tags have been polled, and the controls are read only
            // after that.
            ManualResetEvent lPolled = new ManualResetEvent(false);
            lPlc.evUpdatedTagsEvent += delegate { lPolled.Set(); };
            lPlc.AddUserTags(lDt.GetUserTags());
            Assert.True(lPolled.WaitOne(5000));
            // Refresh moves the polled values into the bound controls.
            lDt.Refresh();
            Assert.Equal(42, lLabel.Value);
            Assert.Equal(42, lBar.Value);
            Assert.False(lLabelFlag.Checked);
            Assert.True(lCheckBox.Checked);
            Assert.True(lImageFlag.Checked);

            lLabel.SetPlcValue(7);                    // what the keypad hands over through IPlcWriter
            // A click toggles each flag control, so the flags become true, false and false, as
            // checked below.
            Click(lLabelFlag);
            Click(lCheckBox);
            Click(lImageFlag);
            TagElement lTag2;
            Assert.True(lPlc.ReadRecipe("Word", true, out lTag2));
            Assert.Equal(7, lTag2.PlcValueDouble);
            foreach (var f in new[] { Tuple.Create("Flag0", true), Tuple.Create("Flag1", false), Tuple.Create("Flag2", false) })
            {
                Assert.True(lPlc.ReadRecipe(f.Item1, true, out lTag2));
                Assert.Equal(f.Item2, lTag2.PlcValueBool);
            }
            // The controls are unbound before the PLC disconnects.
            lDt.RemoveControls(lPlc);
            lPlc.DisconnectPlc();
        }
    }
}
