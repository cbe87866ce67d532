using System;
using System.Collections.Generic;

using DCRF.Common.Attributes;
using DCRF.Common.Interface;
using DCRF.Common.Core;
using DCRF.Common.Primitive;
using DCRF.Common.Connection;

using System.Threading;
using System.Collections;

using BRAVEBEX.BaseBlocks.Common;

namespace BRAVEBEX.BaseBlocks.Tick
{
    /// <summary>
    /// Each tick is raised on BeforeNewTick, NewTick and AfterNewTick in that order, and
    /// TicksFinished once every source is exhausted.
    /// </summary>
    [BlockConnector("BeforeNewTick")]
    [BlockConnector("NewTick")]
    [BlockConnector("AfterNewTick")]
    [BlockConnector("TicksFinished")]
    [BlockId("TickManager")]
    public class TickManager : BlockBase
    {
        public override void InitBlock()
        {
            innerWeb = new BlockWeb("TickM", blockWeb, this);
        }

        #region Private Variables

        Dictionary<Guid, Boolean> sourceStatus = new Dictionary<Guid, Boolean>();
        /// <summary>
        /// Locked, with sourceStatus and activeIndex, while a source is added or deleted and while
        /// the tick thread picks a source and reads its tick.
        /// </summary>
        List<Guid> sourceList = new List<Guid>();

        /// <summary>
        /// -1 means no source has been read yet.
        /// </summary>
        Int32 activeIndex = -1;

        Boolean running = false;
        Boolean threadRunning = true;

        Thread tickThread = null;

        Int32 tickCount = 0;
        DateTime threadStartTime = DateTime.MinValue;
        DateTime threadEndTime = DateTime.MinValue;

        #endregion

        public TickManager(Guid id, IContainerBlockWeb parent) : base(id, parent) { }

        #region Exec Mgmt

        [BlockService]
        public Guid AddSource(CID blockId)
        {
            Guid sourceId = innerWeb.AddBlock(blockId);
            lock (sourceList)
            {
                sourceList.Add(sourceId);
                sourceStatus.Add(sourceId, true);
            }

            return sourceId;
        }

        [BlockService]
        public void DeleteSource(Guid id)
        {
            lock (sourceList)
            {
                innerWeb.DeleteBlock(id);

                // Keeps the active source current when the list shifts; if the active source itself
                // was removed the index steps back one, so the next advance names the one after it.
                if (activeIndex != -1)
                {
                    Guid activeSource = sourceList[activeIndex];
                    sourceList.Remove(id);
                    sourceStatus.Remove(id);

                    if (sourceList.Contains(activeSource))
                    {
                        activeIndex = sourceList.IndexOf(activeSource); //reseting activeIndex to point to next source in line
                    }
                    else
                    {
                        activeIndex--; //it got deleted: the next advance goes to the source after it
                    }
                }
                else
                {
                    sourceList.Remove(id);
                    sourceStatus.Remove(id);
                }
            }
        }

        /// <summary>
        /// Round robin: moves one step and skips inactive sources; returns Guid.Empty after a full
        /// lap finds none.
        /// </summary>
        private Guid moveToNextActiveSource()
        {
            if (!refreshStatus())
                return Guid.Empty;

            Int32 oldIndex = activeIndex;
            activeIndex++;
            if (activeIndex == sourceList.Count) activeIndex = 0;

            Guid targetId = sourceList[activeIndex];

            while (!sourceStatus[targetId])
            {
                if (oldIndex == activeIndex)
                    return Guid.Empty;

                activeIndex++;
                if (activeIndex == sourceList.Count) activeIndex = 0;

                targetId = sourceList[activeIndex];
            }

            return targetId;
        }

        private void tickProcessor()
        {
            while (threadRunning)
            {
                while (!running)
                {
                    if (!threadRunning)
                        return;

                    Thread.Sleep(100);
                }

                // Each step, picking a source and reading its tick, holds the lock, so a source is not
                // added or deleted under it.
                Guid id;
                Object tick;
                lock (sourceList)
                {
                    // Sources take turns, one tick each; with no active source left the thread ends.
                    id = moveToNextActiveSource();
                    if (id == Guid.Empty)
                    {
                        threadRunning = false;
                        continue;
                    }

                    tick = innerWeb[id].ProcessRequest("GetNextTick");
                }

                // A source that gives no tick hands over to the next, until Reset ends the thread;
                // no tick is raised if all run dry.
                while (tick == null && threadRunning)
                {
                    lock (sourceList)
                    {
                        id = moveToNextActiveSource();
                        if (id == Guid.Empty)
                        {
                            threadRunning = false;
                            break;
                        }

                        tick = innerWeb[id].ProcessRequest("GetNextTick");
                    }

                }

                if (tick != null)
                {
                    tickCount++;
                    Connectors["BeforeNewTick"].Raise(tick);
                    Connectors["NewTick"].Raise(tick);
                    Connectors["AfterNewTick"].Raise(tick);
                }
            }

            Connectors["TicksFinished"].Raise(this.Id);

            threadEndTime = DateTime.Now;
        }

        /// <summary>
        /// Only sources still active are asked again, so an inactive source stays inactive until
        /// Reset clears the status.
        /// </summary>
        private Boolean refreshStatus()
        {
            Boolean result = false;

            for (int i = 0; i < sourceList.Count; i++)
            {
                Guid targetId = sourceList[i];
                if (!sourceStatus.ContainsKey(targetId))
                    sourceStatus.Add(targetId, true);

                if (sourceStatus[targetId])
                {
                    Boolean newStatus = (Boolean)innerWeb[targetId].ProcessRequest("IsActive");
                    sourceStatus[targetId] = newStatus;
                    if (newStatus)
                        result = true;
                }
            }

            return result;
        }

        /// <summary>
        /// Start the tick manager thread
        /// </summary>
        [BlockService]
        public void Start()
        {
            running = true;

            threadStartTime = DateTime.Now;
        }

        /// <summary>
        /// Stops the tick manager thread
        /// </summary>
        [BlockService]
        public void Stop()
        {
            running = false;
        }

        /// <summary>
        /// Resets all sources and the current manager status
        /// </summary>
        [BlockService]
        public void Reset()
        {
            // Reset must run before Start, since it alone creates and starts the thread; Start
            // only lets it run.
            //make sure we will be creating a new entity
            if (tickThread != null)
            {
                threadRunning = false;
                // Gives the old thread 100 ms to leave its loop before aborting it, and waits for it
                // to end before the sources and the state it uses are reset.
                Thread.Sleep(100); // see if thread goes away
                if (tickThread.ThreadState != ThreadState.Stopped)
                {
                    tickThread.Abort();    // kills it
                    tickThread.Join();
                }
            }
            tickThread = null;

            foreach (Guid id in innerWeb.BlockHandles)
            {
                innerWeb[id].ProcessRequest("Reset");
            }

            sourceStatus.Clear();
            running = false;

            tickCount = 0;
            threadStartTime = DateTime.MinValue;

            tickThread = new Thread(new ThreadStart(tickProcessor));
            tickThread.Name = "TickManagerThread";
            // A background thread, so a manager reset but stopped or never started does not keep
            // the program alive; the Status stat leaves the Background flag out.
            tickThread.IsBackground = true;
            
            threadRunning = true;

            tickThread.Start();
        }

        /// <summary>
        /// Gets the current execution stats for this tick manager
        /// </summary>
        [BlockService]
        public Hashtable GetStats(StatLevel level)
        {
            Hashtable result = new Hashtable();
            if (level == StatLevel.Critical)
            {
                result.Add("Status", tickThread == null ? "Not Started" : (tickThread.ThreadState & ~ThreadState.Background).ToString());
                result.Add("Source Count", sourceList.Count);
                result.Add("Tick Count", tickCount);

                // A finished run reports its fixed span; otherwise time is measured from start to
                // now.
                if (tickThread != null && tickThread.ThreadState == ThreadState.Stopped)
                {
                    result.Add("Run Time (s)", (threadEndTime - threadStartTime).TotalSeconds);
                }
                else
                {
                    result.Add("Running Time (s)", (DateTime.Now - threadStartTime).TotalSeconds);
                }
            }
            return result;
        }

        #endregion
    }
}
