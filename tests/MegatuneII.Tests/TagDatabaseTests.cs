/*
 * Tests a tag database read from an XML file and the PLC manager, recipe manager and control
 * binding that sit on it. One temporary database file is written once and shared by every test.
 * Tests that talk to a controller use Online, which loads that file, connects over TCP to the
 * loopback address and goes online, in that order. Block tests instead call the database's block
 * builders directly with byte-addressed settings and fill the block buffers by hand. Threading
 * tests hook the begin-read, begin-write and update events to go offline or count polling cycles
 * while a foreground call is running.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Symerix.PlcControls.Common;
using Symerix.PlcDrivers;
using Symerix.PlcDrivers.Recipe;
using Symerix.Tagdatabase;
using Xunit;

namespace MegatuneII.Tests
{
    // 006 tag database and 004 PlcManager/RecipeManager/DesignTags, on the Simulator driver.
    public class TagDatabaseTests
    {
        /// <summary>
        /// Builds one TagElement XML element; aMore is appended unchanged before the closing tag,
        /// so it must already be well-formed XML.
        /// </summary>
        static string T(string aTag, int aAddr, string aType, string aMore = "")
        {
            return "<TagElement><Tag>" + aTag + "</Tag><Address>" + aAddr + "</Address><TagType>" + aType + "</TagType>" + aMore + "</TagElement>";
        }

        // The tag database format of PLAN.md section 6.
        static string DbFile()
        {
            // The "N" Guid format gives 32 hex digits with no hyphens, so each call makes a new
            // file name and parallel or repeated runs do not collide.
            string f = Path.Combine(Path.GetTempPath(), "tagdb-" + Guid.NewGuid().ToString("N") + ".xml");
            // Five elements. status and f3 share address 110, with f3 naming bit 3 of that word,
            // which the flag tests below rely on.
            File.WriteAllText(f, "<?xml version=\"1.0\"?><ArrayOfTagElement xmlns=\"" + TagDatabase.XmlNsWelmeTor + "\">"
                + T("rpm", 100, "UInt16", "<FriendlyName>Engine speed</FriendlyName>") + T("afr", 102, "Single")
                + T("status", 110, "UInt16") + T("f3", 110, "Boolean", "<Flag>3</Flag>")
                + T("pct", 120, "Int16", "<SwapBytes>false</SwapBytes><Comment>load</Comment>") + "</ArrayOfTagElement>");
            return f;
        }

        /// <summary>
        /// Set once when the class is first used; every test reads this same file and none writes
        /// to it.
        /// </summary>
        static readonly string DbPath = DbFile();

        /// <summary>
        /// Each step is asserted, so a test fails at the step that went wrong rather than later
        /// with a confusing value.
        /// </summary>
        static PlcManager Online()
        {
            var plc = new PlcManager();
            plc.Settings.TCP.IPaddress = "127.0.0.1";
            Assert.True(plc.LoadTagDatabase(DbPath));
            Assert.True(plc.ConnectPlc(DriverDef.LineMode.Tcp));
            Assert.True(plc.GoOnline());
            return plc;
        }

        [Fact]
        public void TagDatabase_LoadSaveLoad_MissingFileFails()
        {
            var db = new TagDatabase();
            Assert.True(db.Load(DbPath));
            // Db is indexed by tag name, and all five elements of the file are present.
            Assert.Equal(5, db.Db.Count);
            Assert.Equal("Engine speed", db.Db["rpm"].FriendlyName);
            Assert.Equal(3, db.Db["f3"].Flag);
            // A second fresh file, which Save overwrites with the loaded database.
            string copy = DbFile();
            db.Save(copy);
            var back = new TagDatabase();
            Assert.True(back.Load(copy));
            // Joins every saved field into one string, so the comparison below checks both the
            // values and the order of the tags.
            Func<TagElement, string> row = t => t.Tag + t.Address + t.ValueType + t.Flag + t.SwapBytes + t.FriendlyName + t.Comment;
            Assert.Equal(db.Db.Select(row), back.Db.Select(row));
            // The failed load returns false and also leaves the list empty, even though the
            // previous load had filled it.
            Assert.False(back.Load(copy + ".missing"));
            Assert.Empty(back.Db);
            File.Delete(copy);
        }

        [Fact]
        public void BlockBuilding_MergesUpToBlockSize_DecodesSwapAndFlag()
        {
            // i0..i6 are Int32 tags at 100000, 100004, ... 100024, four bytes each.
            var ms2 = new MegaSquirt2Settings();       // byte addressed, 24 bytes per block
            var db = new TagDatabase { PlcReadWriteBlockSize = ms2.PlcReadWriteBlockSize };
            for (int i = 0; i < 7; i++)
            {
                var t = new TagElement();
                t.InitElement("i" + i, 100000 + 4 * i, 1, TypeCode.Int32);
                db.Db.Add(t);
            }
            var w = new TagElement { SwapBytes = true };
            w.InitElement("w", 100040, 1, TypeCode.UInt16);
            var f = new TagElement { SwapBytes = true };
            f.InitElement("f", 100042, 3);
            db.Db.Add(w);
            db.Db.Add(f);
            var blocks = new List<PlcStruc2>();
            // Blocks are cut at PlcReadWriteBlockSize, which was copied from the settings at
            // construction. i0..i5 fill 100000..100023 (24 bytes), i6 needs its own 4-byte block,
            // and w plus f cover 100040..100042.
            db.PlcStrucReadFromTagList(db.Db, blocks, ms2);
            Assert.Equal(new[] { "100000:24", "100024:4", "100040:3" }, blocks.Select(b => b.address + ":" + b.antalRegisters));
            // Without SwapBytes the first byte is the low byte, so i6 becomes 1.
            blocks[1].b[0] = 1;
            // With SwapBytes the first byte is the high byte: 0x12 then 0x34 gives 0x1234. 0x08
            // has only bit 3 set, which makes f true.
            blocks[2].b[0] = 0x12; blocks[2].b[1] = 0x34; blocks[2].b[3] = 0x08;
            foreach (PlcStruc2 b in blocks)
                db.CopyPlcData(b, db.Db, ms2);
            Assert.Equal(1, db.Db["i6"].PlcValueInt32);
            Assert.Equal(0x1234, w.PlcValueUInt16);
            Assert.True(f.PlcValueBool);
        }

        [Fact]
        public void BlockBuilding_TagStartingInsideABlock_CoversItsAddressesOnly()
        {
            var ms2 = new MegaSquirt2Settings();
            var db = new TagDatabase { PlcReadWriteBlockSize = ms2.PlcReadWriteBlockSize };
            int[] addr = { 100000, 100001, 100010, 100012 };
            TypeCode[] type = { TypeCode.UInt16, TypeCode.Int32, TypeCode.Int32, TypeCode.UInt16 };
            var tags = new TagList(4);
            for (int i = 0; i < addr.Length; i++)
            {
                var t = new TagElement();
                t.InitElement("t" + i, addr[i], 1, type[i]);
                tags.Add(t);
            }
            var read = new List<PlcStruc2>();
            var write = new List<PlcStruc2>();
            db.PlcStrucReadFromTagList(tags, read, ms2);
            db.PlcStrucWriteFromTagList(tags, write, ms2);
            // t1 runs past t0's end; t3 lies inside t2.
            Assert.Equal(new[] { "100000:5", "100010:4" }, read.Select(b => b.address + ":" + b.antalRegisters));
            // Write blocks are built with the same coverage as read blocks.
            Assert.Equal(new[] { "100000:5", "100010:4" }, write.Select(b => b.address + ":" + b.antalRegisters));
        }

        [Fact]
        public void TagElement_ArrayValues_FlagBits_CopyOfUntyped()
        {
            var t = new TagElement();
            // Three UInt16 elements; index 2 is the last one.
            t.InitElement("arr", 100, 3, TypeCode.UInt16);
            // 0x0408 has exactly bits 3 and 10 set, which the three bit reads below check.
            Assert.True(t.SetValue(2, (ushort)0x0408));
            bool bit = false;
            Assert.True(t.GetValue(2, 3, ref bit) && bit);
            Assert.True(t.GetValue(2, 4, ref bit) && !bit);
            Assert.True(t.GetValue(2, 10, ref bit) && bit);
            ushort v = 0;
            // The copy constructor carries over the element values, not only the definition.
            Assert.True(new TagElement(t).GetValue(2, ref v));
            Assert.Equal(0x0408, v);
            // An element that was never initialised can still be copied and keeps its Tag.
            Assert.Equal("x", new TagElement(new TagElement { Tag = "x" }).Tag);
        }

        /// <summary>
        /// B's getter always throws and its setter overwrites A, so CancelEdit must cope with a
        /// property it cannot read.
        /// </summary>
        class Edited : EditableObject
        {
            public string A { get; set; }
            public int B { get { throw new InvalidOperationException(); } set { A = "B"; } }
            public string C { get; set; }
        }

        [Fact]
        public void EditableObject_CancelEdit_SkipsAThrowingGetter_KeepsATagsValue()
        {
            var e = new Edited { A = "a", C = "c" };
            e.BeginEdit();
            e.A = e.C = "changed";
            e.CancelEdit();
            // A ends as "a", so restoring the snapshot does not leave A set to "B" through B's
            // setter.
            Assert.Equal("a", e.A);
            Assert.Equal("c", e.C);
            var t = new TagElement();
            t.InitElement("t", 100, 1, TypeCode.Int32);
            t.PlcValueInt32 = 513;
            t.BeginEdit();
            t.Address = 5;
            t.CancelEdit();
            // Address goes back to its value from before BeginEdit.
            Assert.Equal(100, t.Address);
            // The value set before BeginEdit is still there after the cancel.
            Assert.Equal(513, t.PlcValueInt32);
        }

        [Fact]
        public void Polling_BringsCurrentValues_UntilRemovedAndDisconnected()
        {
            var plc = Online();
            Assert.True(plc.WriteTag("rpm", "1234"));
            Assert.True(plc.WriteTag("pct", "-7"));
            var names = new List<string> { "rpm", "pct" };
            string seen = null;
            int events = 0;
            var got = new ManualResetEvent(false);
            // Runs on the polling side; it records both values when rpm is in the update set, and
            // counts every event.
            plc.evUpdatedTagsEvent += (s, e) =>
            {
                TagElement t = e.UpdatedTagsDb.TFindTagElement("rpm");
                if (t != null) seen = t.PlcValue + "/" + e.UpdatedTagsDb.TFindTagElement("pct").PlcValue;
                events++;
                got.Set();
            };
            plc.AddUserTags(names);
            // Five seconds for the first polling cycle after the tags are added.
            Assert.True(got.WaitOne(5000));
            Assert.Equal("1234/-7", seen);
            plc.RemoveUserTags(names);
            int before = events;
            // Long enough for at least one polling cycle; no event may arrive once the tags are
            // removed.
            Thread.Sleep(1200);
            Assert.Equal(before, events);
            // DisconnectPlc is expected to return false in this state, with no user tags left.
            Assert.False(plc.DisconnectPlc());
        }

        [Fact]
        public void ReadRecipe_CachedAndForced_WriteTag_WriteFlag()
        {
            var plc = Online();
            TagElement t;
            // 257 is 0x101, bits 0 and 8.
            Assert.True(plc.WriteTag("status", "257"));
            Assert.True(plc.ReadRecipe("status", false, out t));
            Assert.Equal("0", t.PlcValue);             // cached: the tag is not polled
            // A forced read fetches the word from the controller.
            Assert.True(plc.ReadRecipe("status", true, out t));
            Assert.Equal("257", t.PlcValue);
            Assert.True(plc.WriteFlag("f3", true));
            plc.ReadRecipe("status", true, out t);
            // Setting f3 turns on bit 3 of the word at 110: 257 + 8 = 265.
            Assert.Equal("265", t.PlcValue);
            Assert.True(plc.WriteFlag("f3", false));
            plc.ReadRecipe("status", true, out t);
            // Clearing bit 3 brings the word back to 257 and leaves the other bits as they were.
            Assert.Equal("257", t.PlcValue);
            plc.DisconnectPlc();
        }

        [Fact]
        public void RecipeManager_ReadWriteByPriority_ComparesWithController()
        {
            var plc = Online();
            plc.WriteTag("rpm", "1000");
            var names = new List<string> { "rpm", "afr", "f3" };
            var rec = new RecipeManager();
            rec.Add(names);
            Assert.True(rec.ReadPlc(plc));
            // Values[0] is the first (here the only) element of the tag's value.
            Assert.Equal(1000, rec.Items["rpm"].Values[0].Value);
            rec.Items["rpm"].Priority = 1;             // the flag alone has priority 0
            rec.Items["afr"].Priority = 2;
            rec.Items["rpm"].Values[0].Value = 2000;
            rec.Items["afr"].Values[0].Value = 12.5;
            rec.Items["f3"].Values[0].Value = 1;
            // Writes rpm 2000, afr 12.5 and f3 on, ordered by the priorities set above.
            Assert.True(rec.WritePlc(plc));
            var ctl = new RecipeManager();
            ctl.Add(names);
            Assert.True(ctl.ReadPlc(plc));
            var errs = new List<RecipeManager.RecipeCompareResult>();
            // A second manager read back from the controller must match what was written.
            Assert.True(rec.CompareEquality(ctl, ref errs));
            plc.DisconnectPlc();
        }

        [Fact]
        public void RecipeManager_CompareWithADestinationLackingATag_ReportsDestIsNull()
        {
            var src = new RecipeManager();
            src.Add(new List<string> { "rpm", "afr" });
            var dest = new RecipeManager();
            dest.Add(new List<string> { "rpm", "pct" });
            var errs = new List<RecipeManager.RecipeCompareResult>();
            // Works without a controller. afr is missing from dest and gives the one error; pct,
            // which exists only in dest, is not reported.
            Assert.False(src.CompareEquality(dest, ref errs));
            Assert.Equal(RecipeManager.RecipeCompareResult.ErrorCode.DestIsNull, errs.Single().Error);
            Assert.Equal("afr", errs[0].Element1.Tag);
        }

        [Fact]
        public void RecipeManager_AddFlagTag_StoresItsBit()
        {
            var plc = Online();
            // 264 is 0x108; bit 8 is set as well, so the flag must isolate bit 3 rather than test
            // the word for non-zero.
            plc.WriteTag("status", "264");            // bit 3 and bit 8
            TagList tags;
            Assert.True(plc.ReadRecipe(new List<string> { "f3" }, true, out tags));
            var rec = new RecipeManager();
            rec.Add(tags);
            Assert.Equal(1, rec.Items["f3"].Values[0].Value);
            plc.DisconnectPlc();
        }

        [Fact]
        public void DesignTags_AssignAndRefresh_PlainControls()
        {
            // No connection: AssignControls only needs the loaded database, and the values are set
            // directly on the elements.
            var plc = new PlcManager();
            Assert.True(plc.LoadTagDatabase(DbPath));
            var label = new Label(); var box = new TextBox(); var check = new CheckBox(); var bar = new ProgressBar();
            var dt = new DesignTags();
            dt.Add(label, "rpm");
            dt.Add(box, "pct");
            dt.Add(check, "f3");
            // One tag may drive several controls.
            dt.Add(bar, "pct");
            dt.Add(new Label(), "nosuch");
            dt.AssignControls(plc);
            // Names not found in the database are collected in MissingTags instead of failing the
            // whole assignment.
            Assert.Equal(new[] { "nosuch" }, dt.MissingTags);
            plc.FindTagElement("rpm").PlcValue = "1234";
            plc.FindTagElement("pct").PlcValue = "55";
            plc.FindTagElement("f3").PlcValueBool = true;
            dt.Refresh();
            Assert.Equal("1234", label.Text);
            Assert.Equal("55", box.Text);
            Assert.True(check.Checked);
            Assert.Equal(55, bar.Value);
        }

        // Values that do not fit a 16-bit integer, fractions and values outside the control's
        // range are shown, and the controls after them are still refreshed.
        [Fact]
        public void DesignTags_Refresh_FractionsAndOutOfRangeValues()
        {
            var plc = new PlcManager();
            Assert.True(plc.LoadTagDatabase(DbPath));
            var big = new NumericUpDown { Maximum = 100000 }; var frac = new NumericUpDown { DecimalPlaces = 1 };
            var fracBar = new ProgressBar(); var fullBar = new ProgressBar(); var label = new Label();
            var dt = new DesignTags();
            dt.Add(big, "rpm");
            dt.Add(frac, "afr");
            dt.Add(fracBar, "afr");
            dt.Add(fullBar, "rpm");
            dt.Add(label, "pct");
            dt.AssignControls(plc);
            // 40000 does not fit a 16-bit signed integer, whose maximum is 32767.
            plc.FindTagElement("rpm").PlcValue = "40000";
            plc.FindTagElement("afr").PlcValue = "12.6";
            plc.FindTagElement("pct").PlcValue = "55";
            dt.Refresh();
            Assert.Equal(40000m, big.Value);
            Assert.Equal(12.6m, frac.Value);
            // 12.6 shown on a ProgressBar becomes the whole number 13.
            Assert.Equal(13, fracBar.Value);
            // The default ProgressBar maximum is 100, so 40000 is held at 100 instead of throwing.
            Assert.Equal(100, fullBar.Value);
            // The label is bound last, so this shows that the values before it did not stop the
            // refresh.
            Assert.Equal("55", label.Text);
        }

        // Going offline (then DisconnectPlc, as FormMain does) while a foreground call has polling
        // paused must not hang, and the next connect must go online again.
        [Theory, InlineData(0), InlineData(1), InlineData(2), InlineData(3)]
        public void DisconnectDuringForegroundCall_Ends_NextConnectGoesOnline(int aCall)
        {
            var plc = Online();
            bool? ended = null;
            // Runs inside the begin-read or begin-write event of the foreground call. Only the
            // first time, it goes offline and disconnects on a pool thread and waits up to 20
            // seconds, so a deadlock shows up as false.
            EventHandler cut = (s, e) =>
            {
                if (ended == null)
                    ended = Task.Run(() => { if (plc.GoOffline()) plc.DisconnectPlc(); }).Wait(20000);
            };
            plc.evPlcBeginRead += cut;
            plc.evPlcBeginWrite += cut;
            TagList t;
            if (aCall == 0) plc.ReadRecipe(new List<string> { "rpm" }, true, out t);
            if (aCall == 1) plc.WriteTag("rpm", "1");
            if (aCall == 2) plc.WriteFlag("f3", true);
            if (aCall == 3)
            {
                // Tags added while polling go through the thread pool, which pauses polling
                // until the running cycle ends; here the link goes offline in that cycle.
                var done = new ManualResetEvent(false);
                plc.evUpdatedTagsEvent += (s, e) =>
                {
                    // Acts only on the first update event.
                    if (ended != null) return;
                    // Added from within a polling cycle, so the tag goes through the thread pool
                    // path.
                    plc.AddUserTags(new List<string> { "afr" });
                    Thread.Sleep(500);
                    ended = plc.GoOffline();
                    done.Set();
                };
                plc.AddUserTags(new List<string> { "rpm" });
                done.WaitOne(20000);
                Thread.Sleep(500);
            }
            // A null value (the hook never ran) fails as well as a false one.
            Assert.True(ended);
            // Reconnecting and going online again must succeed after the interrupted call.
            Assert.True(plc.ConnectPlc(DriverDef.LineMode.Tcp));
            Assert.True(plc.GoOnline());
            plc.DisconnectPlc();
        }

        // A connection that never went online is closed again, and reads the database meanwhile.
        [Fact]
        public void ConnectThenDisconnect_WithoutGoingOnline_Ends()
        {
            var plc = new PlcManager();
            Assert.True(plc.LoadTagDatabase(DbPath));
            Assert.True(plc.ConnectPlc(DriverDef.LineMode.Tcp));
            TagElement t = null;
            // Run on tasks with a time limit, so a hang fails the test instead of blocking it.
            Assert.True(Task.Run(() => plc.ReadRecipe("rpm", false, out t)).Wait(5000));
            Assert.True(Task.Run(() => plc.DisconnectPlc()).Wait(5000));
            // The port is closed once the disconnect has completed.
            Assert.False(plc.IsPortOpen);
        }

        // A read that ends while a write holds the pause leaves polling paused until the write
        // ends; polling goes on afterwards. An empty forced read fails.
        [Fact]
        public void ReadRecipe_DuringAWrite_KeepsPollingPausedUntilTheWriteEnds()
        {
            var plc = Online();
            int events = 0, during = -1;
            var polled = new ManualResetEvent(false);
            // Counts every polling cycle and signals that one has happened.
            plc.evUpdatedTagsEvent += (s, e) => { events++; polled.Set(); };
            plc.AddUserTags(new List<string> { "rpm" });
            Assert.True(polled.WaitOne(5000));
            plc.evPlcBeginWrite += (s, e) =>
            {
                if (during != -1) return;
                TagElement t;
                // The read runs and finishes on another task while this write's begin event still
                // holds polling paused.
                Task.Run(() => plc.ReadRecipe("pct", false, out t)).Wait();
                int before = events;
                Thread.Sleep(1500);
                // Poll events counted over 1.5 seconds while the write is still in progress; the
                // test expects none.
                during = events - before;
            };
            Assert.True(plc.WriteTag("pct", "1"));
            Assert.Equal(0, during);
            TagList none;
            // Forced read with no names.
            Assert.False(plc.ReadRecipe(new List<string>(), true, out none));
            // Cleared so that the next signal comes from a cycle after the write, which shows that
            // polling resumed.
            polled.Reset();
            Assert.True(polled.WaitOne(5000));
            plc.DisconnectPlc();
        }

        [Fact]
        public void EmptyNameList_ReadFails_AddDoesNothing()
        {
            var plc = Online();
            TagList t;
            // A non-forced read of an empty list fails as well.
            Assert.False(plc.ReadRecipe(new List<string>(), false, out t));
            plc.DisconnectPlc();
            // Adding an empty list after disconnecting must not throw.
            plc.AddUserTags(new List<string>());
        }
    }
}
