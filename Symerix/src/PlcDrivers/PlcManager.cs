/*
 * Keeps a PLC link and an in-memory tag database in step: a timer tick polls the PLC for a
 * monitored set of tags and copies the values into the database, while foreground calls read
 * recipes and write tags and flags directly. ConnectPlc opens the port, GoOnline starts the timer,
 * and each tick runs DoThreadWork, which reads a slice of prepared blocks in UpdateDatabase and
 * raises evUpdatedTagsEvent. Foreground calls raise a counted pause flag and wait on
 * WorkerThreadDone, so their PLC traffic never overlaps a polling cycle. GoOnline throws unless
 * polling is already paused, and LoadDriver adds system tags only when a tag database is already
 * loaded, so the tags must be loaded before the driver.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Diagnostics;
using Symerix.Tagdatabase;

namespace Symerix.PlcDrivers
{
	/// <summary>
	/// Adds tag lookup, recipe transfer and background polling on top of DriverManager, which
	/// supplies the port, the online state, Settings and the raw ReadData/WriteData calls used
	/// here.
	/// </summary>
	public class PlcManager : DriverManager, IDisposable
	{
		/// <summary>
		///		The workerthread raises these events.
		///		To be deleviered to the subscribers of this object
		/// </summary>
       public event EventHandler evPlcBeginRead;
       /// <summary>
       /// Read, write and open-comm events are raised with a null EventArgs on the thread doing the
       /// PLC access, which is the caller's thread for foreground requests and a thread-pool thread
       /// for polling.
       /// </summary>
       public event EventHandler evPlcEndRead;
       public event EventHandler evPlcBeginWrite;
       public event EventHandler evPlcEndWrite;
       public event EventHandler evPlcBeginOpenComm;
       public event EventHandler evPlcEndOpenComm;
       public event EventHandler evPlcError;
       /// <summary>
       /// Raised after each polling cycle whose reads all succeeded, on the timer's thread-pool
       /// thread, with the live monitor list rather than a copy.
       /// </summary>
       public event EventHandler<UpdatedTagsEventArgs> evUpdatedTagsEvent;
       /// <summary>
       /// Carries a percentage from 0 to 100 during ReadRecipe and DoWriteTags.
       /// </summary>
       public event EventHandler<RecipeTransferEventArgs> evRecipeTransfer;

        #region Delegates

        private delegate void delegate_DoThreadWork(List<TagElement> aRequestDb);

        #endregion
        private bool IsDisposed = false;
        /// <summary>
        /// Holds the tag list (Db) that polling results are copied into and that every lookup
        /// method searches.
        /// </summary>
        public TagDatabase TagDb;

		/// <summary>
		///  When true, save the current settings in the configfile, when we disconnect from the PLC
		/// </summary>
		private bool m_SaveSettingsOnDisconnect;

        /// <summary>
        /// Taken with TryEnter by DoThreadWork only, so at most one polling cycle runs at a time.
        /// </summary>
        private object WorkerThreadSyncObject = new Object();
        /// <summary>
        /// Guards PauseHolders and the PauseWorkThread value computed from it.
        /// </summary>
        private object ReadWriteSync = new object();
        // Signalled while no cycle runs, so a wait before the first GoOnline returns at once.
        private ManualResetEvent WorkerThreadDone = new ManualResetEvent(true);
        /// <summary>
        /// Set after a connect and after going offline, reset by GoOnline; DisconnectPlc waits on
        /// it before ClosePort, so the port is not closed while the link is still online.
        /// </summary>
        private ManualResetEvent ReleaseClosePort = new ManualResetEvent(false);
        /// <summary>
        /// The timer period in milliseconds, taken as the enum's integer value.
        /// </summary>
        private SpeedModes m_SpeedMode;
        /// <summary>
        /// While true, DoThreadWork starts no cycle and UpdateDatabase stops between blocks; starts
        /// true so nothing polls before GoOnline.
        /// </summary>
        private bool PauseWorkThread;
        // The number of calls that hold the pause (HoldPause/ReleasePause).
        private int PauseHolders;

        /// <summary>
        /// Runs DoThreadWork; created disabled and started only by StartTimer.
        /// </summary>
        private System.Threading.Timer TimerWorkerThread;
        /// <summary>
        /// The tags the user asked to monitor, kept sorted by DoAddUserTags; polling reads only
        /// these.
        /// </summary>
        private OnlineTagList MonitorTagList;
        /// <summary>
        /// Read blocks built from MonitorTagList by PreparePlcDataUpdate and consumed in order by
        /// UpdateDatabase.
        /// </summary>
        private List<PlcStruc2> MonitorPlcDataList = new List<PlcStruc2>();
        /// <summary>
        /// The block UpdateDatabase starts at on its next cycle; wraps to 0 after the last block.
        /// </summary>
        private int MonitorPlcIndex;

        public LandaDex.TimerArray PerformanceTimers;
        public string TimeElapsedPlcUpdate = "";
        public string TimeElapsedUIUpdate = "";
        public string TimeElapsedWorkerThread = "";

        #region Constructors
		public PlcManager()
		{
            // Medium gives a 500 ms polling period.
            m_SpeedMode = SpeedModes.Medium;
			SaveSettingsOnDisconnect = false;
			TagDb = new TagDatabase();

			PauseWorkThread = true;
			InitPerformanceTimers();

			MonitorTagList = new OnlineTagList();
            System.Threading.TimerCallback TimerDelegate = new System.Threading.TimerCallback(DoThreadWork);
            // Due time and period of -1 (Timeout.Infinite) create the timer disabled; StartTimer
            // later gives it real values.
            TimerWorkerThread = new System.Threading.Timer(TimerDelegate, null, -1, -1);
        }

        /// <summary>
        /// The destructor
        /// </summary>
        ~PlcManager()
        {
            // Passing false makes Dispose do nothing, so the finalizer releases no objects.
            Dispose(false);
        }

        /// <summary>
        /// This method lets the class release resources. We cannot do this in our dtor
        /// because our dtor is invoked by the runtime. so release here instead.
        /// </summary>
        /// <param name="doDispose">when false, we will do nothing.
        /// This is neccssary because the runtime often invokes the dtor.</param>
        protected virtual void Dispose(bool aDoDispose)
        {
            // IsDisposed is set only on the true path, so a second Dispose() call is a no-op.
            if (!IsDisposed)
            {
                if (aDoDispose)
                {
                    // free other states (managed objects).
                    // set large fields to null.
                    // free unmanaged resources and override finalizer.
                    this.TimerWorkerThread.Dispose();
                    // Closing the wait handles means any later WaitOne on them throws, so Dispose
                    // must come after the link is offline.
                    this.WorkerThreadDone.Close();
                    this.ReleaseClosePort.Close();
                    // indicate that the instance has been disposed.
                    IsDisposed = true;
                }
            }
        }

        /// <summary>
        /// Implement IDisposable.
        /// The consumer calls this method when the class is not needed anymore.
        /// This method lets the class release resources
        /// </summary>
        public void Dispose()
        {
            // Release resources.
            this.Dispose(true);
            // Nothing is left for the finalizer once the managed objects are released.
            GC.SuppressFinalize(this);
        }
        #endregion

        #region Properties
        public bool IsDatabaseLoaded
        {
            // True once any tag is present, system tags included.
            get { return (TagDb.Db.Count > 0); }
        }

        public SpeedModes SpeedMode
        {
            get { return m_SpeedMode; }
            set 
            {
                this.m_SpeedMode = value;
                // The new period applies at once only while polling; otherwise it is stored and
                // used by the next StartTimer.
                this.ReStartTimer(); 
            }
        }

        public bool SaveSettingsOnDisconnect
        {
            get { return m_SaveSettingsOnDisconnect; }
            set { m_SaveSettingsOnDisconnect = value; }
        }
#endregion

        #region PlcSettings
        /// <summary>
        ///     Set specific flags to identify the plc driver settings.
        ///     This function should be called before calling any of the other commands
        /// </summary>
        /// <param name="aXmlDriverFile"></param>
        /// <param name="aDriverSettingID"></param>
        public void SetDriverSettings(string aXmlDriverFile, string aDriverSettingID)
        {
            // Stores the names in the base class fields used when the driver settings are read.
            XmlSettingFilename = aXmlDriverFile;
            XmlSettingID = aDriverSettingID;

        }


        /// <summary>
        ///     Add info about special system tags
        /// </summary>
        /// <returns>Number of added tags</returns>
        public int AddSystemTags()
        {
            // Counts the added tags; register addresses are consecutive from each start, so the
            // third read register gets SpecialRegisterReadStart + 2.
            int antal = 0;

            if (Settings.AddressInfo.SregRead != null)
            {
                for (int i = 0; i < Settings.AddressInfo.SregRead.Length; i++)
                {
                    TagElement t = new TagElement();
                    int Address = PlcStruc2.SpecialRegisterReadStart + i;
                    // Every system tag is one UInt16 register.
                    t.InitElement(Settings.AddressInfo.SregRead[i].SregName, Address, 1, TypeCode.UInt16);
                    TagDb.Db.Add(t);
                    antal++;
                }
            }
            // Write registers are numbered from their own start address, independent of the read
            // list.
            if (Settings.AddressInfo.SregWrite != null)
            {
                for (int i = 0; i < Settings.AddressInfo.SregWrite.Length; i++)
                {
                    TagElement t = new TagElement();
                    int Address = PlcStruc2.SpecialRegisterWriteStart + i;
                    t.InitElement(Settings.AddressInfo.SregWrite[i].SregName, Address, 1, TypeCode.UInt16);
                    TagDb.Db.Add(t);
                    antal++;
                }
            }
            return antal;
        }
        #endregion

        #region DB
        /// <summary>
        /// Returns -1 when the name is not found, otherwise the tag's position in Db.
        /// </summary>
        public int IndexOfTag(string aTagname)
        {
            int retval = -1;
            TagElement f = TagDb.Db.TFindTagElement(aTagname);
            if (f != null)
            {
                retval = TagDb.Db.IndexOf(f);
            }
            return retval;

        }

        public TagElement FindTagElement(string aTagname)
        {
            return TagDb.Db.TFindTagElement(aTagname);
        }

        /// <summary>
        /// Returns the names of the tags the given delegate selects.
        /// </summary>
        public List<string> FindTagElement(TagList.TFindTagsDelegate aFindFunction)
        {
            return TagDb.Db.TFindTags(aFindFunction);
        }

        public List<string> GetTags()
        {
            // Capacity is the tag count but at least 10; 25 is used only when Db is null.
            int capacity = 25;
            if (TagDb.Db != null)
            {
                capacity = TagDb.Db.Count;
                if (capacity < 10)
                {
                    capacity = 10;
                }
            }

            List<string> nameObjects = new List<string>(capacity);
            for (int i = 0; i < TagDb.Db.Count; i++)
            {
                nameObjects.Add(TagDb.Db[i].Tag);
            }
            return nameObjects;
        }

        /// <summary>
        /// Return the TagElementat the specified index. When aCopy is true, the object will be cloned.
        /// </summary>
        /// <param name="aIndex"></param>
        /// <param name="aCopy">Create a copy of the found TagElement</param>
        /// <returns></returns>
        public TagElement GetTagElement(int aIndex, bool aCopy)
        {
            // An index at or past the end returns null rather than throwing; a null slot inside
            // the range throws.
            if (aIndex < TagDb.Db.Count)
            {
                TagElement Original = TagDb.Db[aIndex];
                if (Original != null)
                {
                    if (aCopy)
                    {
                        // The copy constructor gives the caller an object it can change without
                        // touching the database entry.
                        return new TagElement(Original);
                    }
                    return Original;
                }
                else
                {
                    string ErrMsg = string.Format("Index '{0}' does not exist!", aIndex);
                    throw new TagElementException(ErrMsg);
                }
            }
            return null;
        }

        /// <summary>
        /// Return the TagElement for the specified tag. When aCopy is true, the object will be cloned.
        /// </summary>
        /// <param name="aTag"></param>
        /// <param name="aCopy">Create a copy of the found TagElement</param>
        /// <returns></returns>
        public TagElement GetTagElement(string aTag, bool aCopy)
        {
            // Unlike the index overload, a missing name throws instead of returning null.
            TagElement Original = FindTagElement(aTag);
            if (Original != null)
            {
                if (aCopy)
                {
                    return new TagElement(Original);
                }
                return Original;
            }
            else
            {
                string ErrMsg = string.Format("m_Tag '{0}' does not exist!", aTag);
                throw new TagElementException(ErrMsg);
            }
        }

        public TagList GetTagElement(List<string> aTags, bool aCopy)
        {
            // The database decides which of the names match; aCopy is passed through unchanged.
            return TagDb.GetMatchingTags(aTags, aCopy);
        }
        #endregion

        #region PlcRequests
        
        /// <summary>
        /// Must run with polling paused and WorkerThreadDone waited for. Register tags are grouped
        /// into write blocks and sent first; flag tags follow one by one through WriteFlag, because
        /// a flag shares its register with other bits and needs a read-modify-write.
        /// </summary>
        private bool DoWriteTags(TagList aWriteTagList)
        {
            List<PlcStruc2> PlcData = new List<PlcStruc2>();
            TagList PlcTagsList = new TagList(aWriteTagList.Count);
            TagList FlagTagsList = new TagList(aWriteTagList.Count);
            bool Result = true;
            int NumBlocks;
            int PercentCompleted = 0;
            double temp = 0.0;

            // If we have nothing to do, return
            if (aWriteTagList.Count == 0)
            {
                // An empty list counts as a failure and raises evPlcError.
                Logger.Add("No data to write");
                this.UpdatePlcError();
                return false;
            }

            // Sort the tags to get them in numeric order
            aWriteTagList.Sort();

            // Divide the tags into tags that are bits or plc addresses
            for (int i = 0; i < aWriteTagList.Count; i++)
            {
                TagElement te = aWriteTagList[i];
                if (te.IsFlag)
                {
                    FlagTagsList.Add(te);
                }
                else
                {
                    PlcTagsList.Add(te);
                }
            }

            NumBlocks = FlagTagsList.Count;
            if (PlcTagsList.Count > 0)
            {
                TagDb.PlcStrucWriteFromTagList(PlcTagsList, PlcData, Settings);
                for (int i = 0; i < PlcData.Count; i++)
                {
                    // Fills each write block with the values of the tags it covers.
                    TagDb.CopyTagData(PlcTagsList, PlcData[i], Settings);
                }

                // NumBlocks counts register blocks plus one step per flag; with 3 blocks and 2
                // flags it is 5, so the register writes report 20, 40 and 60 percent.
                NumBlocks += PlcData.Count;
                for (int i = 0; i < PlcData.Count; i++)
                {
                    UpdatePlcBeginWrite();
                    // The delay is applied before every block write.
                    Thread.Sleep(Settings.Options.DelayBetweenRW);
                    Result = this.WriteData(PlcData[i]);
                    if (Result)
                    {
                        UpdatePlcEndWrite();
                        temp = (100.0 / NumBlocks) * (i + 1);
                        PercentCompleted = Convert.ToInt32(Math.Round(temp));
                        UpdatePlcRecipeTransfer(PercentCompleted);
                    }
                    else
                    {
                        // The error names every tag at the failed block's start address, so the
                        // log shows which values were lost.
                        string ErrMsg = string.Format("Error writing at address {0}. Number of registers = {1}", PlcData[i].address, PlcData[i].antalRegisters);
                        TagList l = TagDb.Db.TFindAddress(PlcData[i].address);
                        if ((l != null) && (l.Count > 0))
                        {
                            ErrMsg += "  (";
                            foreach (TagElement t in l)
                            {
                                ErrMsg = ErrMsg + t.Tag + ",";
                            }
                            ErrMsg += ")";
                        }
                        else
                        {
                            ErrMsg += ". Tag not found.";
                        }
                        Logger.Add(ErrMsg);
                        this.UpdatePlcError();
                        // Stops at the first failed block; later blocks and all flags are skipped.
                        break;
                    }
                }
            }

            if (Result && (FlagTagsList.Count > 0))
            {
                for (int i = 0; i < FlagTagsList.Count; i++)
                {
                    TagElement te = FlagTagsList[i];
                    // WriteFlag raises the pause count again and checks IsOnline; the pause is
                    // already held, so its wait returns at once.
                    Result = WriteFlag(te);
                    if (!Result)
                    {
                        break;
                    }
                    // Flags continue after the register blocks: with 3 blocks and 2 flags the
                    // first flag gives (5 - 2) + 0 + 1 = 4 steps, 80 percent.
                    temp = (100.0 / NumBlocks) * ((NumBlocks - FlagTagsList.Count) + i + 1);
                    PercentCompleted = Convert.ToInt32(Math.Round(temp));
                    UpdatePlcRecipeTransfer(PercentCompleted);
                }
            }
            if ((FlagTagsList.Count == 0) && (PlcTagsList.Count == 0))
            {
                // Only reached with a non-empty list that yielded neither kind of tag.
                Result = false;
            }
            if (Result)
            {
                // The final 100 percent is reported only when every block and flag succeeded.
                UpdatePlcRecipeTransfer(100);
            }
            return Result;
        }

        /// <summary>
        /// Returns false without touching the PLC when offline.
        /// </summary>
        public bool WriteTag(TagList aElementList)
        {
            bool Result = false;
            if (IsOnline)
            {
                try
                {
                    // Pause is raised before waiting, so no new cycle starts, and then
                    // WorkerThreadDone blocks until a running cycle ends.
                    HoldPause();
                    WorkerThreadDone.WaitOne();
                    Result = DoWriteTags(aElementList);
                }
                finally
                {
                    // Releasing in finally keeps the pause count balanced when the write throws;
                    // polling resumes only if no other caller holds the pause.
                    ReleasePause();
                }
            }
            return Result;
        }

        public bool WriteTag(TagElement aElement)
        {
            // Wraps the single element in a temporary list, so the caller's element is never
            // reordered or split.
            TagList tmp = new TagList(2);
            tmp.Add(aElement);
            return WriteTag(tmp);
        }
        public bool WriteTag(string aTag, string aValue)
        {
            bool Result = false;
            try
            {
                // Works on a copy, so a failed parse or write leaves the database value as it was;
                // a missing tag throws from GetTagElement.
                TagElement tmp = GetTagElement(aTag, true);
                if (tmp.TrySetValue(aValue))
                {
                    Result = WriteTag(tmp);
                }
                else
                {
                    // A value the tag cannot take is reported by an exception rather than a false
                    // return.
                    throw new TagElementException("Cannot write to m_Tag!");
                }
            }
            catch (Exception)
            {
                throw;
            }                
            return Result;
        }


//-----------------
        private bool DoWriteFlag(TagElement aWriteFlag)
        {
            TagList tmpElementList = new TagList(2);
            List<PlcStruc2> tmpPlcData = new List<PlcStruc2>();
            bool Result = false;

            // A copy of the flag is used, so the caller's element is not changed by CopyPlcData.
            TagElement t = new TagElement(aWriteFlag);
            tmpElementList.Add(t);

            if (tmpElementList.Count > 0)
            {
                TagDb.PlcStrucWriteFromTagList(tmpElementList, tmpPlcData, Settings);

                UpdatePlcBeginRead();
                Thread.Sleep(Settings.Options.DelayBetweenRW);
                // Reads the current PLC contents of the block built for this single flag.
                Result = this.ReadData(tmpPlcData[0]);
                if (Result)
                {
                    UpdatePlcEndRead();
                    // Loads the freshly read register into the temporary tag before its bit is
                    // replaced.
                    TagDb.CopyPlcData(tmpPlcData[0], tmpElementList, Settings);

                    t.PlcValueBool = aWriteFlag.PlcValueBool;
                    // Writes the tag's value back into the block buffer at offset 0, merging the
                    // new bit with the bits just read.
                    tmpElementList[0].GetBufferValues(ref tmpPlcData[0].b, 0);

                    // The same delay separates the read from the write.
                    Thread.Sleep(Settings.Options.DelayBetweenRW);
                    UpdatePlcBeginWrite();
                    Result = this.WriteData(tmpPlcData[0]);
                    if (Result)
                    {
                        UpdatePlcEndWrite();
                    }
                    else
                    {
                        Logger.Add("Error writing flag '{0}' at {1}", aWriteFlag.Tag, aWriteFlag.Address);
                        this.UpdatePlcError();
                    }
                }
                else
                {
                    Logger.Add("Error reading flag '{0}' at {1}", aWriteFlag.Tag, aWriteFlag.Address);
                    this.UpdatePlcError();
                }
            }
            else
            {
                UpdatePlcError();
            }
            return Result;
        }


        /// <summary>
        /// Same pause and wait pattern as WriteTag; returns false when offline.
        /// </summary>
        public bool WriteFlag(TagElement aElement)
        {
            bool Result = false;
            if (IsOnline)
            {
                try
                {
                    HoldPause();
                    WorkerThreadDone.WaitOne();
                    Result = DoWriteFlag(aElement);
                }
                finally
                {
                    ReleasePause();
                }
            }
            return Result;
        }

        /// <summary>
        /// Write flag with specified tagname.
        /// </summary>
        /// <param name="aTag"></param>
        /// <param name="aSet">When true, set it. When False, reset it</param>
        /// <returns></returns>
        public bool WriteFlag(string aTag, bool aSet)
        {
            bool Result = false;
            // Works on a copy; a missing tag throws from GetTagElement, and a tag that is not a
            // flag gives false without a write.
            TagElement t = GetTagElement(aTag, true);
            if (t != null)
            {
                if (t.IsFlag)
                {
                    t.PlcValueBool = aSet;
                    Result = WriteFlag(t);
                }
            }
            return Result;
        }

        /// <summary>
        /// Read a Tag from the Plc. When ForcePlcRead is false, we will return values copied from
        /// the Tagdatabase which are not the true values from the Plc.
        /// </summary>
        /// <param name="aUserTags"></param>
        /// <param name="aForcePlcRead"></param>
        /// <param name="aRcpTags"></param>
        /// <returns></returns>
        public bool ReadRecipe(List<string> aUserTags, bool aForcePlcRead, out TagList aRcpTags)
        {
            // Reads the named tags, either straight from the PLC block by block or, without
            // aForcePlcRead, from the database copies that polling keeps current. Polling is
            // paused and any running cycle waited for first; the result is false when nothing
            // matches or any block read fails.
            List<PlcStruc2> RcpPlcDataList = new List<PlcStruc2>();
            bool AllIsOk = false;
            int i = 0;

            Logger.Add("Start reading recipe.....");
            // Unlike the write methods, no IsOnline check is made here.
            HoldPause();
            WorkerThreadDone.WaitOne();
            try
            {
                if (aForcePlcRead)
                {
                    // Matching tags are returned as copies, so the PLC data copied into them below
                    // does not change the database.
                    aRcpTags = TagDb.GetMatchingTags(aUserTags, true);
                    if (aRcpTags.Count > 0)
                    {
                        aRcpTags.Sort();
                        // Sorting first lets the read blocks cover the tags in address order.
                        TagDb.PlcStrucReadFromTagList(aRcpTags, RcpPlcDataList, Settings);

                        for (; i < RcpPlcDataList.Count; i++)
                        {
                            UpdatePlcBeginRead();
                            Thread.Sleep(Settings.Options.DelayBetweenRW);
                            AllIsOk = this.ReadData(RcpPlcDataList[i]);
                            if (AllIsOk)
                            {
                                UpdatePlcEndRead();
                                int PercentCompleted;
                                // With 4 blocks the steps report 25, 50, 75 and 100 percent.
                                double temp = (100.0 / RcpPlcDataList.Count) * (i + 1);
                                PercentCompleted = Convert.ToInt32(Math.Round(temp));
                                UpdatePlcRecipeTransfer(PercentCompleted);

                            }
                            else
                            {
                                string ErrMsg = string.Format("Error reading at address {0}. Number of registers = {1}", RcpPlcDataList[i].address, RcpPlcDataList[i].antalRegisters);
                                TagList l = TagDb.Db.TFindAddress(RcpPlcDataList[i].address);
                                if ((l != null) && (l.Count > 0))
                                {
                                    ErrMsg += "  (";
                                    foreach (TagElement t in l)
                                    {
                                        ErrMsg = ErrMsg + t.Tag + ",";
                                    }
                                    ErrMsg += ")";
                                }
                                else
                                {
                                    ErrMsg += ". Tag not found.";
                                }
                                Logger.Add(ErrMsg);
                                this.UpdatePlcError();
                                // A failed block ends the read; no data from earlier blocks is
                                // copied into the result.
                                break;
                            }
                        }

                        if (AllIsOk)
                        {
                            // Reached only when every block succeeded, so i equals the block count
                            // here.
                            for (int j = 0; j < i; j++)
                            {
                                TagDb.CopyPlcData(RcpPlcDataList[j], aRcpTags, Settings);
                            }
                        }
                    }
                    else
                    {
                        // Only the first requested name is logged, or an empty string when none
                        // was given.
                        Logger.Add("Tag not found [{0}]", (aUserTags.Count > 0) ? aUserTags[0] : "");
                    }
                }
                else
                {
                    // Returns the database values as copies with no PLC traffic.
                    aRcpTags = TagDb.GetMatchingTags(aUserTags, true);
                    AllIsOk = true;
                }
            }
            finally
            {
                // ReleasePause leaves polling paused when the link is not online.
                ReleasePause();
            }
            Logger.Add("Finished reading recipe...");
            if (AllIsOk)
            {
                UpdatePlcRecipeTransfer(100);
            }

            // An empty result counts as failure even when every read succeeded.
            if ((aRcpTags != null) && (aRcpTags.Count < 1))
            {
                AllIsOk = false;
            }

            return AllIsOk;
        }

        /// <summary>
        /// Read one TagElement with the specified tag.
        /// </summary>
        /// <param name="aUserTag"></param>
        /// <param name="aForcePlcRead"></param>
        /// <param name="aTag"></param>
        /// <returns></returns>
        public bool ReadRecipe(string aUserTag, bool aForcePlcRead, out TagElement aTag)
        {
            // Wraps the single name in a list and returns the first matching copy; aTag stays null
            // on failure.
            List<string> Tags = new List<string>(1);
            aTag = null;
            Tags.Add(aUserTag);
            TagList RcpTags;
            bool Result = this.ReadRecipe(Tags, aForcePlcRead, out RcpTags);
            if (Result)
            {
                if (RcpTags.Count > 0)
                {
                    aTag = RcpTags[0];
                }
                else
                {
                    Result = false;
                }
            }
            return Result;
        }

#endregion

        #region PlcMonitor

        /// <summary>
        /// Remove Tags from the request list....
        /// </summary>
        /// <param name="aUserTaglist"></param>
        private void DoRemoveUserTags(List<string> aUserTaglist)
        {
            // An empty database or empty name list is a no-op, and so are names that match
            // nothing.
            if ((TagDb.Db.Count > 0) && (aUserTaglist != null) && (aUserTaglist.Count > 0))
            {
                TagList list = TagDb.GetMatchingTags(aUserTaglist, false);
                if (list.Count > 0)
                {
                    foreach (TagElement t in list)
                    {
                        this.MonitorTagList.Remove(t);
                    }
                    // The read blocks are rebuilt so polling stops reading the removed tags.
                    this.PreparePlcDataUpdate();
                }
            }
        }

        /// <summary>
        /// Add Tags to the request list
        /// </summary>
        /// <param name="aUserTaglist"></param>
        private void DoAddUserTags(List<string> aUserTaglist)
        {
            // Must run while polling is paused, because it changes the lists UpdateDatabase reads.
            if (TagDb.Db.Count > 0)
            {
                TagList list = TagDb.GetMatchingTags(aUserTaglist, false);
                if (list.Count > 0)
                {
                    foreach (TagElement t in list)
                    {
                        this.MonitorTagList.Add(t);
                    }
                    // Sorting keeps the list in address order before the read blocks are rebuilt
                    // from it.
                    this.MonitorTagList.Sort();
                    this.PreparePlcDataUpdate();
                }
            }
        }

        /// <summary>
        ///  This is called on the ThreadPool
        /// </summary>
        /// <param name="aUserTaglist"></param>
        private void SafeAddUserTags(Object stateInfo)
        {
            // Names that do not match a database tag are ignored by GetMatchingTags.
            List<string> aUserTaglist = stateInfo as List<string>;
            // The earlier pause state is remembered, so no cycle is waited for when the worker
            // was already paused.
            bool WasPaused = PauseWorkThread;

            this.HoldPause();
            if (!WasPaused)
            {
                WorkerThreadDone.WaitOne();
            }
            this.DoAddUserTags(aUserTaglist);
            this.ReleasePause();
        }

        /// <summary>
        /// Add a new list of TagElements given by the tagnames to the user request list.
        /// </summary>
        /// <param name="aUserTaglist"></param>
        public void AddUserTags(List<string> aUserTaglist)
        {
            if (aUserTaglist != null)
            {
                if (!PauseWorkThread)
                {
                    // While polling runs, the work is queued to the thread pool so the caller does
                    // not wait for a cycle; the tags are added some time after this returns.
                    ThreadPool.QueueUserWorkItem(SafeAddUserTags, aUserTaglist);
                }
                else
                {
                    // While paused no cycle can be running, so the tags are added at once on the
                    // caller's thread.
                    DoAddUserTags(aUserTaglist);
                }
            }
        }

        /// <summary>
        /// Remove a TagElement with the spedified tagname from the user request list.
        /// </summary>
        /// <param name="aUserTaglist"></param>
        public void RemoveUserTags(List<string> aUserTaglist)
        {
            if (aUserTaglist != null)
            {
                // This blocks the caller until a running cycle finishes.
                bool WasPaused = PauseWorkThread;
                HoldPause();
                if (!WasPaused)
                {
                    WorkerThreadDone.WaitOne();
                }
                // Tags are removed only after any running cycle has finished with the block list.
                DoRemoveUserTags(aUserTaglist);
                ReleasePause();
            }
        }

        /// <summary>
        /// Rebuilds the read blocks from the monitored tags; an empty monitor list leaves no
        /// blocks, so UpdateDatabase reads nothing.
        /// </summary>
        private void PreparePlcDataUpdate()
        {
            MonitorPlcDataList.Clear();
            if ((this.MonitorTagList != null) && (this.MonitorTagList.Count > 0))
            {
                TagDb.PlcStrucReadFromTagList(this.MonitorTagList, MonitorPlcDataList, Settings);
            }
            // Starts the next cycle at the first block, since old indexes no longer match the new
            // list.
            MonitorPlcIndex = 0;
        }
        #endregion

        #region PerformanceTimers
        private void InitPerformanceTimers()
        {
        }
        #endregion

        #region WorkerThread

        /// <summary>
        /// Runs one polling cycle, reading at most BlocksToRead blocks from MonitorPlcIndex on.
        /// Results are copied into the database only when the last read attempted succeeded, then
        /// the start index moves on and subscribers are told.
        /// </summary>
        private void UpdateDatabase()
        {
            if (MonitorPlcDataList.Count > 0)
            {
                int LastRead = MonitorPlcIndex;
                int i;
                bool AllIsOk = false;

                // With 10 blocks, BlocksToRead 4 and the index at 8, only blocks 8 and 9 are read;
                // with BlocksToRead at 0 or less nothing is read and the index stays.
                for (i = MonitorPlcIndex; (i < MonitorPlcDataList.Count) && (i < MonitorPlcIndex + Settings.Options.BlocksToRead); i++)
                {

                    AllIsOk = this.ReadData(MonitorPlcDataList[i]);
                    if (AllIsOk)
                    {
                        LastRead = i;
                    }
                    else
                    {
                        // A failed read ends the cycle, AllIsOk stays false and nothing from this
                        // cycle is copied.
                        this.UpdatePlcError();
                        break;
                    }
                    if (PauseWorkThread)
                        break;
                    Thread.Sleep(Settings.Options.DelayBetweenRW);
                }

                if (AllIsOk)
                {
                    // This loop reuses i, so after it i is one past the last block read; that
                    // value sets the next start index.
                    for (i = MonitorPlcIndex; i <= LastRead; i++)
                    {
                        if (MonitorPlcDataList[i] != null)
                        {
                            // Each block is copied into the whole database, not only into the
                            // monitored list.
                            TagDb.CopyPlcData(MonitorPlcDataList[i], TagDb.Db, Settings);
                        }
                    }
                    Thread.Sleep(15); //Give up our timeslice... 
                }

                // From index 8 of 10 blocks the copy loop ends with i at 10, so the next cycle
                // starts again at 0; from index 0 with 4 blocks per cycle it ends at 4. After a
                // failed read i is still the failed block, so that block is retried next cycle.
                if (i >= MonitorPlcDataList.Count)
                {
                    MonitorPlcIndex = 0;
                }
                else
                {
                    MonitorPlcIndex = i;
                }
                if (AllIsOk)
                {
                    // No update is raised once a foreground request has paused polling.
                    if (!PauseWorkThread)
                    {
                        if (evUpdatedTagsEvent != null)
                        {
                            evUpdatedTagsEvent.Invoke(this, new UpdatedTagsEventArgs(this.MonitorTagList));
                            Thread.Sleep(15);
                        }
                    }
                }
            }
        }



        /// <summary>
        /// Stops the ticks and sets the flag directly without touching PauseHolders or waiting for
        /// a running cycle; always returns true.
        /// </summary>
        public bool ShutdownThread()
        {
            this.StopTimer();
            PauseWorkThread = true;
            return true;
        }

        private void StartTimer()
        {
            // Replaces the wait handle with a new one in the signalled state, so a foreground wait
            // returns at once until the first cycle resets it.
            this.WorkerThreadDone = new ManualResetEvent(false);
            WorkerThreadDone.Set();
            // The first tick comes after 500 ms and then one every SpeedMode milliseconds, so
            // Medium polls every 500 ms.
            TimerWorkerThread.Change(500, (int)SpeedMode);
        }
        private void ReStartTimer()
        {
            if (!this.PauseWorkThread)
            {
                // Waits for a running cycle before the timer period is changed.
                WorkerThreadDone.WaitOne();
                TimerWorkerThread.Change(500, (int)SpeedMode);
            }
        }

        private void StopTimer()
        {
            // Disables both the due time and the period; a cycle already running still finishes.
            TimerWorkerThread.Change(System.Threading.Timeout.Infinite, System.Threading.Timeout.Infinite);
        }

        /// <summary>
        /// Foreground calls, and GoOffline while it waits, hold the pause. Polling resumes only
        /// when the last of them releases it and the link is still online.
        /// </summary>
        private void HoldPause()
        {
            lock (ReadWriteSync)
            {
                // Each HoldPause must be matched by one ReleasePause; two overlapping writes raise
                // the count to 2, and the first release leaves polling paused.
                PauseHolders++;
                PauseWorkThread = true;
            }
        }

        private void ReleasePause()
        {
            lock (ReadWriteSync)
            {
                PauseHolders--;
                // When the count reaches 0 polling resumes only if still online, so a release
                // after going offline keeps the pause set.
                PauseWorkThread = (PauseHolders > 0) || !IsOnline;
            }
        }
        #endregion

        #region DriverManager
        /// <summary>
        /// Timer callback for each polling cycle; WorkerThreadDone is reset while the cycle runs
        /// and set again when it ends.
        /// </summary>
        private void DoThreadWork(Object stateInfo)
        {
            // Timer callbacks run on thread-pool threads and can overlap when a cycle outlasts the
            // period. TryEnter makes an overlapping tick return at once instead of queuing behind
            // the running one. PauseWorkThread is tested before and again after the Reset, so no
            // new cycle starts once a foreground request has set it.
            if ((this.PauseWorkThread == false) && (Monitor.TryEnter(WorkerThreadSyncObject) == true))
            {
                // From here on a foreground WaitOne blocks until this cycle ends.
                this.WorkerThreadDone.Reset();

                try
                {
                    // A caller that set the pause before the Reset has already passed its WaitOne.
                    if (!this.PauseWorkThread)
                    {
                        UpdateDatabase();
                    }
                }
                finally
                {
                    Monitor.Exit(WorkerThreadSyncObject);
                    // Set in finally, so waiters are released even when UpdateDatabase throws.
                    WorkerThreadDone.Set();
                }
            }
        }

        private void UpdatePlcBeginRead()
        {
            // Raise event to subscribers
            if (evPlcBeginRead != null)
                this.evPlcBeginRead(this, null);
        }
        private void UpdatePlcEndRead()
        {
            // Raise event to subscribers
            if (evPlcEndRead != null)
                this.evPlcEndRead(this, null);
        }
        private void UpdatePlcBeginWrite()
        {
            // Raise event to subscribers
            if (evPlcBeginWrite != null)
                this.evPlcBeginWrite(this, null);
        }
        private void UpdatePlcEndWrite()
        {
            // Raise event to subscribers
            if (evPlcEndWrite != null)
                this.evPlcEndWrite(this, null);
        }
        private void UpdatePlcBeginOpenComm()
        {
            // Raise event to subscribers
            if (evPlcBeginOpenComm != null)
                this.evPlcBeginOpenComm(this, null);
        }
        private void UpdatePlcEndOpenComm()
        {
            // Raise event to subscribers
            if (evPlcEndOpenComm != null)
                this.evPlcEndOpenComm(this, null);
        }
        private void UpdatePlcError()
        {
            // Raise event to subscribers
            if (evPlcError != null)
                this.evPlcError(this, null);
        }
        private void UpdatePlcRecipeTransfer(int aPercent)
        {
            // Raise eventto subscribers
            if (evRecipeTransfer != null)
            {
                // The delegate is copied to a local before the call, so a handler removed between
                // the test and the call does not leave a null to invoke.
                EventHandler<RecipeTransferEventArgs> handler = this.evRecipeTransfer;
                if (handler != null)
                {
                    handler(this, new RecipeTransferEventArgs(aPercent));
                }
            }
        }

        /// <summary>
        /// Called from the UI. This will load the driver specified by the name.
        /// </summary>
        /// <param name="aDriverName"></param>
        /// <returns></returns>
        public override bool LoadDriver(string aDriverName)
        {
            // System tags are added only when the driver loads and tags are already present, with
            // the block size from the new settings.
            bool retval = base.LoadDriver(aDriverName);
            if (retval)
            {
                if (TagDb.Db.Count > 0)
                {
                    TagDb.PlcReadWriteBlockSize = base.Settings.PlcReadWriteBlockSize;
                    AddSystemTags();
                }
            }
            return retval;
        }

        public bool LoadTagDatabase(string aFilename)
        {
            // Clearing first also drops system tags added by an earlier LoadDriver.
            TagDb.Db.Clear();
            if (TagDb.Load(aFilename))
            {
                TagDb.PlcReadWriteBlockSize = base.Settings.PlcReadWriteBlockSize;
                // Sorting keeps Db in address order for the block building methods.
                TagDb.Db.Sort();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Load a database with Tags. The database must have uniqe names for the Tags.
        /// </summary>
        /// <param name="aDb"></param>
        /// <returns></returns>
        public bool LoadTagDatabase(TagList aDb)
        {
            // The caller's list becomes the database itself, and it is sorted in place.
            this.TagDb.Db = aDb;
            TagDb.PlcReadWriteBlockSize = base.Settings.PlcReadWriteBlockSize;
            TagDb.Db.Sort();
            return true;
        }

		/// <summary>
		/// Opens the port only when it is closed and sets the polling period from the scan time of
		/// the chosen line mode; polling is paused at this point, so the period is only stored.
		/// </summary>
		public bool ConnectPlc(DriverDef.LineMode aLineMode)
		{
			if (!this.IsPortOpen)
			{
                OpenPort(aLineMode);
				switch (aLineMode)
				{
                    case DriverDef.LineMode.Serial:
						// The scan time is cast straight to SpeedModes, so a value that is not one
						// of its members is still used as a period in milliseconds.
						SpeedMode = (SpeedModes)this.Settings.Serial.ScanTime;
						break;
                    case DriverDef.LineMode.Tcp:
						SpeedMode = (SpeedModes)this.Settings.TCP.ScanTime;
						break;
				}
				// Allows DisconnectPlc to close the port while the link is not online.
				ReleaseClosePort.Set();
			}
			// Returns whether the port is open, whether or not this call opened it.
			return IsPortOpen;
		}

		/// <summary>
		/// Goes offline first when needed, optionally saves the settings, waits for any running
		/// cycle and then closes the port. A false return means the port is closed.
		/// </summary>
		public bool DisconnectPlc()
		{
			if (this.IsPortOpen)
			{
				if (IsOnline)
				{
					GoOffline();
				}
				if (this.IsPortOpen)
				{
					if (this.SaveSettingsOnDisconnect)
					{
						SaveCurrentSettings();
					}
					// Set directly, bypassing PauseHolders, so no cycle starts before the port
					// closes.
					this.PauseWorkThread = true;
					WorkerThreadDone.WaitOne();

				    // Signalled by GoOffline or ConnectPlc, so this wait does not block once the
				    // link is offline.
				    ReleaseClosePort.WaitOne();
					Logger.Add("Closing port....");
					ClosePort();
				    Logger.Add("Port closed");
				}
			}
			else
			{
				// With the port already closed only the pause flag is set.
				this.PauseWorkThread = true;
			}
			return IsPortOpen;
		}

        /// <summary>
        /// Requires polling to be paused; the link must be offline before it can go online again.
        /// On success the timer starts and polling resumes; if the base class cannot go online the
        /// port is closed.
        /// </summary>
        public override bool GoOnline()
        {
            if (!this.IsOnline)
            {
                if (!PauseWorkThread)
                {
                    // Polling running while offline is treated as an error: it is paused and a
                    // delay given before the exception.
                    this.PauseWorkThread = true;
                    LandaDex.DelayUtil.DoDelay(1500);
                    throw new Exception("At PlcDrivers.GoOnline.. We should't be here !!");
                }
                
                if (base.GoOnline())
                {
                    // From now on DisconnectPlc waits for GoOffline before it can close the port.
                    this.ReleaseClosePort.Reset();
                    Logger.Add("Online.");
                    StartTimer();                    
                    // Cleared only after StartTimer has made the new signalled wait handle, so the
                    // first cycle sees it.
                    this.PauseWorkThread = false;
                }
                else
                {
                    ClosePort();
                }
            }
            // True only when online and polling.
            return (this.IsOnline && !this.PauseWorkThread);
        }

        /// <summary>
        /// Try going offline. 
        /// </summary>
        /// <returns>True when offline. False when still online</returns>
        public override bool GoOffline()
        {
            if (this.IsOnline)
            {
                // While polling runs, the timer is stopped, the pause held and a running cycle
                // waited for, at most 8 s, before the base class goes offline.
                if (!this.PauseWorkThread)
                {
                    Logger.Add("Start going offline.....");
                    StopTimer();
                    this.HoldPause();
                    WorkerThreadDone.WaitOne(8000, false); 
                    base.GoOffline();
                    // If the base class has left IsOnline false, ReleasePause keeps polling
                    // paused.
                    this.ReleasePause();
                    Logger.Add("Offline.");
                    this.ReleaseClosePort.Set();
                }
                else
                {
                    // Already paused, so there is no cycle to wait for before going offline.
                    StopTimer();
                    this.PauseWorkThread = true;
                    base.GoOffline();
                    this.ReleaseClosePort.Set();
                }
            }

            // True only when offline and paused.
            return (!this.IsOnline && this.PauseWorkThread);
        }
        /// <summary>
        /// Waits at most 8 s for a running polling cycle while online; always returns true.
        /// </summary>
        public bool WaitExitForm()
        {
            if (this.IsOnline)
            {
                WorkerThreadDone.WaitOne(8000, false);
            }
            return true;
        }
		/// <summary>
		/// Each value is the polling period in milliseconds passed to the timer, from 50 ms up to
		/// 20 s.
		/// </summary>
		public enum SpeedModes : int
		{
			UltraHighPerformance = 50,
            HighPerformance = 100,
            High = 150,
            Fast = 200,
            Fast2 = 300,
            Medium = 500,
			Normal = 750,
			Low = 1000,
			Low2 = 2000,
			Slow = 3000,
			Slow2 = 4000,
			BatterySavings = 5000,
			BatteryLow = 10000,
			BatteryLowLow = 20000
		}

		public void PowersaveSpeedDown()
		{
		}
		public void PowersaveSpeedUp()
		{
		}
		public void GoSuspend()
		{
			// Suspend is handled as a full disconnect, including going offline and closing the
			// port.
			DisconnectPlc();
		}
		public void GoResume()
		{
		}
        #endregion

        #region EventClasses
        /// <summary>
        /// Worker thread raises this event when tags has been updated by the plc
        /// </summary>
        public class UpdatedTagsEventArgs : EventArgs
        {
            /// <summary>
            /// The live monitor list, shared with the manager, so its values can change during
            /// later cycles.
            /// </summary>
            public readonly OnlineTagList UpdatedTagsDb;
            public UpdatedTagsEventArgs(OnlineTagList aRequestDb)
            {
                UpdatedTagsDb = aRequestDb;
            }
        }

        /// <summary>
        /// This class defines the expected info when raising the RecipeTransfer event
        /// </summary>
        public class RecipeTransferEventArgs : EventArgs
        {
            /// <summary>
            /// Computed as a rounded share of finished blocks, 0 to 100.
            /// </summary>
            public readonly int PercentCompleted;
            public RecipeTransferEventArgs(int aPercentCompleted)
            {
                PercentCompleted = aPercentCompleted;
            }
        }
        #endregion

	}
}
