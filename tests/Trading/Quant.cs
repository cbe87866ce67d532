using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading;
using BRAVEBEX.BaseBlocks.Account;
using BRAVEBEX.BaseBlocks.Account.Impl;
using BRAVEBEX.BaseBlocks.Boss;
using BRAVEBEX.BaseBlocks.Canvas;
using BRAVEBEX.BaseBlocks.Common;
using BRAVEBEX.BaseBlocks.Indicator;
using BRAVEBEX.BaseBlocks.Indicator.Impl;
using BRAVEBEX.BaseBlocks.Position;
using BRAVEBEX.BaseBlocks.Position.Impl;
using BRAVEBEX.BaseBlocks.Rule;
using BRAVEBEX.BaseBlocks.Rule.Impl;
using BRAVEBEX.BaseBlocks.Tick;
using BRAVEBEX.BaseBlocks.Tick.Impl;
using BRAVEBEX.BaseBlocks.Visualizer;
using DCRF.Common.Core;
using DCRF.Common.Interface;
using DCRF.Common.Kernel.Core;
using DCRF.Common.Primitive;

namespace Tests.Trading
{
    /// <summary>
    /// QuantBoss in a top web, wired by the host's part as the QuantHost example does it.
    /// </summary>
    public class Quant
    {
        public IBlockWeb Web;
        public IBlock Boss;
        public IBlockWeb BossWeb;

        public Quant()
        {
            RuntimeBlockBroker broker = new RuntimeBlockBroker();
            broker.AddBlock<QuantBoss>(); broker.AddBlock<GeneralManager>();
            broker.AddBlock<TickManager>(); broker.AddBlock<TickFileSource>(); broker.AddBlock<MT4Source>();
            broker.AddBlock<IndicatorManager>(); broker.AddBlock<Price>(); broker.AddBlock<BarList>(); broker.AddBlock<MovingAverage>();
            broker.AddBlock<RuleManager>(); broker.AddBlock<MACross>();
            broker.AddBlock<PositionManager>(); broker.AddBlock<SinglePosition>(); broker.AddBlock<DummyMonitor>();
            broker.AddBlock<BRAVEBEX.BaseBlocks.PositionDB.PositionDB>(); broker.AddBlock<AccountManager>(); broker.AddBlock<DummyAccount>();
            broker.AddBlock<MT4Account>(); broker.AddBlock<TrailingStop>(); broker.AddBlock<TextListCanvas>(); broker.AddBlock<NumberVisualizer>();
            Web = new BlockWeb("top", broker);
            Boss = Web[Web.AddBlock(CID.New("QuantBoss"))];
            BossWeb = Inner(Boss);
        }

        public static IBlockWeb Inner(IBlock block)
        {
            return (IBlockWeb)block.ProcessRequest("ProcessMetaService", BlockMetaServiceType.Type, null, null);
        }

        public Guid Id(string idService) { return (Guid)Boss.ProcessRequest(idService); }

        public IBlock Manager(string idService) { return BossWeb[Id(idService)]; }

        public Guid AddSource(string blockType, string instrument, string key, params string[] values)
        {
            IBlock ticks = Manager("GetTickServerId");
            Guid id = (Guid)ticks.ProcessRequest("AddSource", CID.New(blockType));
            Inner(ticks)[id]["Instrument"].AttachValue(instrument);
            foreach (string value in values)
                Inner(ticks)[id][key].AttachValue(value);
            return id;
        }

        public Guid AddRule(string instrument, int period)
        {
            Guid manager = Id("GetRuleManagerId");
            IBlockWeb web = Inner(BossWeb[manager]);
            Guid id = web.AddBlock(CID.New("MACross"));
            web[id]["Period"].AttachValue(period);
            web[id]["TimeFrame"].AttachValue(1);
            web[id]["OpenPosition"].ChainEndPoint(manager, "OpenPosition");
            web[id]["GetIndicatorValue"].ChainEndPoint(manager, "GetIndicatorValue");
            web[id]["Instruments"].AttachValue(instrument);
            return id;
        }

        public Guid AddMonitor(string blockType, Guid rule)
        {
            Guid manager = Id("GetPositionManagerId");
            IBlockWeb web = Inner(BossWeb[manager]);
            Guid id = web.AddBlock(CID.New(blockType));
            web[id]["Rules"].AttachValue(rule);
            foreach (string key in new[] { "GetAccountInfo", "GetOpenPositions", "GetOpenPosition", "UpdatePosition" })
                web[id][key].ChainEndPoint(manager, key);
            return id;
        }

        public Guid AddAccount(Guid rule, string blockType = "DummyAccount")
        {
            Guid manager = Id("GetAccountManagerId");
            IBlockWeb web = Inner(BossWeb[manager]);
            Guid id = web.AddBlock(CID.New(blockType));
            web[id]["Rules"].AttachValue(rule);
            web[id]["PositionFilled"].ChainEndPoint(manager, "PositionFilled");
            web[id]["PositionUpdated"].ChainEndPoint(manager, "PositionUpdated");
            return id;
        }

        public Hashtable Stats(Guid id, StatLevel level = StatLevel.Critical)
        {
            return ((Dictionary<Guid, Hashtable>)Boss.ProcessRequest("GetStats", id, level))[id];
        }

        public Guid PositionDBId
        {
            get { return BossWeb.BlockHandles.Find(delegate(Guid id) { return BossWeb[id] is BRAVEBEX.BaseBlocks.PositionDB.PositionDB; }); }
        }

        /// <summary>
        /// Resets and starts the tick manager, waits (20 s at most) for its thread to stop and
        /// gives its stats.
        /// </summary>
        public Hashtable Run()
        {
            Manager("GetTickServerId").ProcessRequest("Reset");
            Manager("GetTickServerId").ProcessRequest("Start");
            return WaitTicks(delegate(Hashtable s) { return (string)s["Status"] == "Stopped"; });
        }

        public Hashtable WaitTicks(Predicate<Hashtable> done)
        {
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
            return ids.ConvertAll(delegate(Guid id) { return (PositionData)positions["GetOpenPosition"].ProcessRequest(id); });
        }

        /// <summary>
        /// A new temp folder holding a tick file per name (INSTRUMENT_YYYYMMDD), each with one
        /// tick a minute from 09:00 at the given bids (ask = bid + 0.0002).
        /// </summary>
        public static string TickFolder(string names, params double[] bids)
        {
            string folder = Path.Combine(Path.GetTempPath(), "ticks" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            foreach (string name in names.Split(' '))
            {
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
