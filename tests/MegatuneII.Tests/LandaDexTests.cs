/*
 * Checks the LandaDex helper library one piece at a time: project folders, logging, version
 * attributes, timing, file copying with progress, the data log and value helpers, plus two Windows
 * Forms helpers. Tests that need files take a fresh temp folder from NewTempDir. Only the project
 * test changes the process's current folder, so it lives in its own class, which sits in a
 * collection that runs without parallel tests and restores the folder in a finally block.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Serialization;
using LandaDex;
using LandaDex.Datalog;
using LandaDex.EventHelper;
using Xunit;

namespace MegatuneII.Tests
{
    // Tests that change the process's current folder run alone.
    [CollectionDefinition("CurrentFolder", DisableParallelization = true)]
    public class CurrentFolderCollection { }

    /// <summary>
    /// The current folder is process-wide, so any parallel test resolving relative paths would see
    /// appDir while this runs.
    /// </summary>
    [Collection("CurrentFolder")]
    public class LandaDexProjectTests
    {
        [Fact]
        public void ProjectManager_CreatesDefaultProjectAndConfigFolderInApplicationFolder()
        {
            string appDir = LandaDexTests.NewTempDir();
            string oldDir = Directory.GetCurrentDirectory();
            Directory.SetCurrentDirectory(appDir);
            try
            {
                // The constructor creates Default/Config files under the current folder, which is
                // why the current folder is first set to an empty temp folder.
                ProjectManager pm = new ProjectManager();
                string config = Path.Combine(Path.Combine(appDir, "Default"), "Config files");
                Assert.True(Directory.Exists(config));
                Assert.Equal(config, pm.ActiveConfigDir);
            }
            finally
            {
                Directory.SetCurrentDirectory(oldDir);
            }
        }
    }

    public class LandaDexTests
    {
        internal static string NewTempDir()
        {
            string dir = Path.Combine(Path.GetTempPath(), "ldx" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        [Fact]
        public void MessageLogger_AppendsLineAndRaisesEvent()
        {
            string file = Path.Combine(NewTempDir(), "msg.log");
            MessageLogger logger = new MessageLogger();
            logger.LogfileName = file;
            string got = null;
            logger.evMessageLoggedEvent += (s, e) => got = e.Msg;
            // Add formats its arguments like string.Format; the event receives the formatted text
            // and the file gets it as a single line.
            logger.Add("{0} tags missing", 3);
            Assert.Equal("3 tags missing", got);
            Assert.Equal(new[] { "3 tags missing" }, File.ReadAllLines(file));
        }

        [Fact]
        public void VersionInfo_ReadsAssemblyAttributes()
        {
            System.Reflection.Assembly asm = typeof(MessageLogger).Assembly;
            // The expected values are the LandaDex assembly's own attributes, so changing its
            // title, product or version changes these results.
            Assert.Equal("LandaDex", VersionInfo.GetAssemblyTitle(asm));
            Assert.Equal("LandaDex", VersionInfo.GetAssemblyProduct(asm));
            Assert.Equal("1.0.0.0", VersionInfo.GetAssemblyVersion(asm));
        }

        [Fact]
        public void DelayUtil_DelayShowsInTickCountDiff()
        {
            int start = Environment.TickCount;
            DelayUtil.DoDelay(100);
            // GetTickCountDiff takes the end first, then the start; the range accepts anything
            // from 90 ms up to a slow host's 5 s.
            Assert.InRange(DelayUtil.GetTickCountDiff(Environment.TickCount, start), 90, 5000);
        }

        [Fact]
        public void TimerArray_MeasuresNamedTimer()
        {
            TimerArray timers = new TimerArray(HiResTimer.Units.MilliSeconds, 1, true);
            timers.Add(new[] { "read", "write" });
            timers["read"].Start();
            Thread.Sleep(50);
            // DurationStr stops the running timer, as IsRunning then shows, and formats the time
            // in ms. Counter is 1 after this single start and stop of "read", the first name added
            // and so index 0.
            string text = timers.DurationStr("read");
            Assert.False(timers["read"].IsRunning);
            Assert.InRange(timers["read"].Duration(), 45, 5000);
            Assert.EndsWith(" ms", text);
            Assert.Equal(1u, timers[0].Counter);
        }

        [Fact]
        public void FileCopyHelper_CopiesTreeWithProgressEvents()
        {
            string src = NewTempDir(), dst = Path.Combine(NewTempDir(), "copy");
            File.WriteAllText(Path.Combine(src, "a.xml"), "A");
            Directory.CreateDirectory(Path.Combine(src, "sub"));
            File.WriteAllText(Path.Combine(Path.Combine(src, "sub"), "b.xml"), "B");
            // Progress counts files across subfolders: two files give Value 1 and then 2, each
            // with MaxValue 2.
            List<ProgressBarInfoEventArgs> events = new List<ProgressBarInfoEventArgs>();
            FileCopyHelper helper = new FileCopyHelper();
            helper.evUpdateFileCopy += (s, e) => events.Add(e);
            helper.CopyDirectory(src, dst);
            Assert.Equal("B", File.ReadAllText(Path.Combine(Path.Combine(dst, "sub"), "b.xml")));
            Assert.Equal("A", File.ReadAllText(Path.Combine(dst, "a.xml")));
            Assert.Equal(new[] { 1, 2 }, events.ConvertAll(e => e.Value));
            Assert.All(events, e => Assert.Equal(2, e.MaxValue));
        }

        [Fact]
        public void DataLogManager_LinesSavedAndReadBack()
        {
            DataLogManager log = new DataLogManager();
            // The second line has the same tags in another order. Columns follow first appearance,
            // so rpm is column 0 and map column 1, and each value is placed by name.
            log.LogData(new Dictionary<string, double> { { "rpm", 900 }, { "map", 35 } });
            log.LogData(new Dictionary<string, double> { { "map", 95 }, { "rpm", 3000 } });
            // A comment attaches to the column with that tag name.
            log.RegisterComment("map", "kPa");
            // Round-trips through XmlSerializer, so the lines and column names must survive as
            // public serialisable state.
            XmlSerializer xs = new XmlSerializer(typeof(DataLogManager));
            StringWriter w = new StringWriter();
            xs.Serialize(w, log);
            DataLogManager back = (DataLogManager)xs.Deserialize(new StringReader(w.ToString()));
            Assert.Equal(2, back.Count);
            Assert.Equal("map", back.ValueNames[1].TagName);
            Assert.Equal("kPa", back.ValueNames[1].Comment);
            Assert.Equal(3000, back.LogValues[1].Values[0].LogValue);
            Assert.Equal(95, back.LogValues[1].Values[1].LogValue);
        }

        [Fact]
        public void DataLogManager_PartialLineKeepsEachValueInItsColumn()
        {
            DataLogManager log = new DataLogManager();
            // Later lines with fewer tags still hold one value per known column, with 0 where a
            // tag is missing: clt 85 goes to column 2, and LogData with a single name puts map 95
            // in column 1.
            log.LogData(new Dictionary<string, double> { { "rpm", 900 }, { "map", 35 }, { "clt", 80 } });
            log.LogData(new Dictionary<string, double> { { "clt", 85 } });
            log.LogData("map", 95);
            Assert.Equal(new[] { 0.0, 0.0, 85.0 }, log.LogValues[1].Values.ConvertAll(v => v.LogValue));
            Assert.Equal(new[] { 0.0, 95.0, 0.0 }, log.LogValues[2].Values.ConvertAll(v => v.LogValue));
        }

        [Fact]
        public void MathHelper_CalcPercentCountsFromMin()
        {
            // The percentage counts from the minimum: (15 - 10) / (20 - 10) gives 50, and (200 -
            // 100) / (500 - 100) gives 25 in the integer overload.
            Assert.Equal(50.0, MathHelper.CalcPercent(10.0, 20.0, 15.0));
            Assert.Equal(25, MathHelper.CalcPercent(100, 500, 200));
        }

        [Fact]
        public void PlcValueHelper_SwapsFlagsAndBufferValuesAsTagElementDoes()
        {
            byte[] buf = new byte[10];
            // SwapBytes(0x1234) gives 0x3412, and SetBufferValue followed by GetAsUInt16 returns
            // it unchanged, so the buffer helpers keep the same order both ways.
            PlcValueHelper.SetBufferValue(PlcValueHelper.SwapBytes((ushort)0x1234), buf, 0);
            Assert.Equal(0x3412, PlcValueHelper.GetAsUInt16(buf, 0));
            Assert.Equal(0x78563412, PlcValueHelper.SwapBytes(0x12345678));
            // SetFlag with true sets flag 3 while keeping the existing value 1; clearing it
            // through the uint overload leaves flag 3 unset.
            ushort flags = PlcValueHelper.SetFlag(true, 3, (ushort)1);
            Assert.True(PlcValueHelper.IsFlagSet(3, flags));
            Assert.False(PlcValueHelper.GetFlagState(3, PlcValueHelper.SetFlag(false, 3, (uint)flags)));
            // A string written at offset 0 reads back as the same text from the same offset.
            PlcValueHelper.SetBufferValue("MS2Extra", buf, 0);
            Assert.Equal("MS2Extra", PlcValueHelper.GetAsString(buf, 0));
        }

        [Fact]
        public void InputModeEditor_LeavesControlAloneOnDesktop()
        {
            using (TextBox box = new TextBox())
            {
                // On a desktop system SetInputMode must leave the control as it is; Capture
                // staying false is the check.
                InputModeEditor.SetInputMode(box, InputModeEditor.InputMode.Numbers);
                Assert.False(box.Capture);
            }
        }

        [Fact]
        public void EasyGradientFill_DrawsTwoColourGradientIntoBitmap()
        {
            using (Bitmap bmp = new Bitmap(100, 10))
            {
                using (Graphics g = Graphics.FromImage(bmp))
                {
                    // Fill must report true. Sampling one pixel in from each edge and the middle
                    // checks a red-to-blue fade from left to right.
                    Assert.True(Win32Kernel.EasyGradientFill.Fill(g, new Rectangle(0, 0, 100, 10), Color.Red, Color.Blue,
                        Win32Kernel.EasyGradientFill.FillDirection.LeftToRight));
                }
                // The tolerances of 15 and 80 allow for blending at the sampled columns.
                Color left = bmp.GetPixel(1, 5), right = bmp.GetPixel(98, 5), mid = bmp.GetPixel(50, 5);
                Assert.True(left.R > 240 && left.B < 15, left.ToString());
                Assert.True(right.B > 240 && right.R < 15, right.ToString());
                Assert.True(mid.R > 80 && mid.B > 80, mid.ToString());
            }
        }
    }
}
