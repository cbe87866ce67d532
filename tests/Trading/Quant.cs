/*
 * Test helper around a QuantBoss built by QuantHost's Program calls. It reaches managers through
 * their id requests, adds tick sources, rules, monitors and accounts, reads stats, runs the tick
 * manager until it stops, and writes tick files. Each instance builds its own web, so tests share
 * no blocks.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading;
using BRAVEBEX.BaseBlocks.Common;
using DCRF.Common.Interface;
using DCRF.Common.Primitive;
using QuantHost;

namespace Tests.Trading
{
    /// <summary>
    /// QuantBoss in a top web, wired by the host's part through the QuantHost example's own calls.
    /// </summary>
    public class Quant
    {
        public IBlockWeb Web;
        public IBlock Boss;
        /// <summary>
        /// The boss's inner web, holding the managers and the PositionDB.
        /// </summary>
        public IBlockWeb BossWeb;

        public Quant()
        {
            Web = Program.CreateWeb();
            Boss = Program.AddQuantBoss(Web);
            BossWeb = Inner(Boss);
        }

        public static IBlockWeb Inner(IBlock block) { return Program.InnerWeb(block); }

        /// <summary>
        /// idService is the request the boss answers with a manager's id, such as
        /// "GetTickServerId".
        /// </summary>
        public Guid Id(string idService) { return Program.ManagerId(Boss, idService); }

        public IBlock Manager(string idService) { return Program.Manager(Boss, idService); }

        public Guid AddSource(string blockType, string instrument, string key, params string[] values)
        {
            IBlock ticks = Manager("GetTickServerId");
            // The tick manager creates the source in its own inner web, so settings are attached
            // there.
            Guid id = (Guid)ticks.ProcessRequest("AddSource", CID.New(blockType));
            Inner(ticks)[id]["Instrument"].AttachValue(instrument);
            // Each value is attached separately, so a key such as Folders receives several values.
            foreach (string value in values)
                Inner(ticks)[id][key].AttachValue(value);
            return id;
        }

        public Guid AddRule(string instrument, int period) { return Program.AddMACross(Boss, instrument, period, 1); }

        public Guid AddMonitor(string blockType, Guid rule) { return Program.AddMonitor(Boss, blockType, rule); }

        /// <summary>
        /// Uses the DummyAccount unless another block type is given.
        /// </summary>
        public Guid AddAccount(Guid rule, string blockType = "DummyAccount") { return Program.AddAccount(Boss, blockType, rule); }

        public Hashtable Stats(Guid id, StatLevel level = StatLevel.Critical)
        {
            // GetStats answers a table per element id; only the asked element's table is returned.
            return ((Dictionary<Guid, Hashtable>)Boss.ProcessRequest("GetStats", id, level))[id];
        }

        public Guid PositionDBId
        {
            // List.Find yields Guid.Empty when no block is a PositionDB.
            get { return BossWeb.BlockHandles.Find(delegate(Guid id) { return BossWeb[id] is BRAVEBEX.BaseBlocks.PositionDB.PositionDB; }); }
        }

        /// <summary>
        /// Resets and starts the tick manager, waits (20 s at most) for its thread to stop and
        /// gives its stats.
        /// </summary>
        public Hashtable Run()
        {
            Program.StartTicks(Boss);
            return WaitTicks(delegate(Hashtable s) { return (string)s["Status"] == "Stopped"; });
        }

        public Hashtable WaitTicks(Predicate<Hashtable> done)
        {
            // 200 polls 100 ms apart, about 20 s, before throwing.
            for (int i = 0; i < 200; i++)
            {
                Hashtable stats = Stats(Id("GetTickServerId"));
                if (done(stats))
                    return stats;
                Thread.Sleep(100);
            }
            throw new TimeoutException("the tick manager did not finish");
        }

        public List<PositionData> Positions(Guid rule, string instrument)
        {
            IBlock positions = Manager("GetPositionManagerId");
            List<Guid> ids = (List<Guid>)positions["GetOpenPositions"].ProcessRequest(rule, instrument);
            // Each open id is looked up in turn, keeping the order GetOpenPositions returns.
            return ids.ConvertAll(delegate(Guid id) { return (PositionData)positions["GetOpenPosition"].ProcessRequest(id); });
        }

        /// <summary>
        /// A new temp folder holding a tick file per name (INSTRUMENT_YYYYMMDD), each with one
        /// tick a minute from 09:00 at the given bids (ask = bid + 0.0002).
        /// </summary>
        public static string TickFolder(string names, params double[] bids)
        {
            // The "N" format gives the guid without hyphens.
            string folder = Path.Combine(Path.GetTempPath(), "ticks" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            foreach (string name in names.Split(' '))
            {
                // The date is the text after the first underscore, so "EURUSD_20120305" gives 5
                // March 2012; a name without an underscore throws.
                DateTime day = DateTime.ParseExact(name.Split('_')[1], "yyyyMMdd", CultureInfo.InvariantCulture);
                List<string> lines = new List<string>();
                for (int i = 0; i < bids.Length; i++)
                    lines.Add(string.Format(CultureInfo.InvariantCulture, "{0} {1} {2}", day.AddHours(9).AddMinutes(i).Ticks, bids[i], bids[i] + 0.0002));
                File.WriteAllLines(Path.Combine(folder, name + ".txt"), lines.ToArray());
            }
            return folder;
        }
    }
}
