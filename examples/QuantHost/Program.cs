using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;

using DCRF.Common.Core;
using DCRF.Common.Interface;
using DCRF.Common.Kernel.Core;
using DCRF.Common.Primitive;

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

namespace QuantHost
{
    /// <summary>
    /// Hosts QuantBoss: ticks from files named INSTRUMENT_YYYYMMDD in a folder go through a MACross
    /// rule, the SinglePosition and DummyMonitor monitors and a DummyAccount; then prints the stats.
    /// Usage: QuantHost.exe tickFolder instrument [--window [seconds]]; --window shows the moving
    /// average after every tick in a window (see CanvasWindow); --mt4 terminalPath trades through
    /// the MetaTrader terminal instead, with a trailing stop (see AddMT4).
    /// </summary>
    public class Program
    {
        public const int MAPeriod = 5;
        public const int MATimeFrame = 1;
        public const int TickTimeoutSeconds = 120;

        public static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.WriteLine("usage: QuantHost.exe <tickFolder> <instrument> [--window [seconds]] [--mt4 <terminalPath>]");
                return 1;
            }
            string folder = args[0];
            string instrument = args[1];

            IBlockWeb web = CreateWeb();
            IBlock boss = AddQuantBoss(web);

            AddTickFileSource(boss, instrument, folder);
            Guid ruleId = AddMACross(boss, instrument, MAPeriod, MATimeFrame);
            AddMonitor(boss, "SinglePosition", ruleId);
            AddMonitor(boss, "DummyMonitor", ruleId);
            int mt4 = Array.IndexOf(args, "--mt4");
            if (mt4 < 0)
                AddAccount(boss, "DummyAccount", ruleId);
            else
                AddMT4(boss, args[mt4 + 1], ruleId);
            CanvasWindow window = CanvasWindow.Open(args, boss, instrument);

            StartTicks(boss);
            if (!WaitForTicks(boss, TickTimeoutSeconds))
            {
                Console.WriteLine("the tick manager did not finish within {0} s", TickTimeoutSeconds);
                return 2;
            }

            PrintStats(boss);
            PrintPositions(boss, ruleId, instrument);
            if (window != null)
                window.WaitClosed();
            return 0;
        }

        /// <summary>
        /// A broker that knows every block type of the trading blocks, and the top web on it.
        /// </summary>
        public static IBlockWeb CreateWeb()
        {
            RuntimeBlockBroker broker = new RuntimeBlockBroker();
            broker.AddBlock<QuantBoss>();
            broker.AddBlock<GeneralManager>();
            broker.AddBlock<TickManager>();
            broker.AddBlock<TickFileSource>();
            broker.AddBlock<MT4Source>();
            broker.AddBlock<IndicatorManager>();
            broker.AddBlock<Price>();
            broker.AddBlock<BarList>();
            broker.AddBlock<MovingAverage>();
            broker.AddBlock<RuleManager>();
            broker.AddBlock<MACross>();
            broker.AddBlock<DummyRule>();
            broker.AddBlock<DummyBuyer>();
            broker.AddBlock<PositionManager>();
            broker.AddBlock<SinglePosition>();
            broker.AddBlock<DummyMonitor>();
            broker.AddBlock<TrailingStop>();
            broker.AddBlock<BRAVEBEX.BaseBlocks.PositionDB.PositionDB>();
            broker.AddBlock<AccountManager>();
            broker.AddBlock<DummyAccount>();
            broker.AddBlock<MT4Account>();
            broker.AddBlock<StopLossLog>();
            broker.AddBlock<TextListCanvas>();
            broker.AddBlock<NumberVisualizer>();
            return new BlockWeb("QuantHost", broker);
        }

        /// <summary>
        /// Adds QuantBoss to the web; its InitBlock builds the managers and their wiring.
        /// </summary>
        public static IBlock AddQuantBoss(IBlockWeb web)
        {
            return web[web.AddBlock(CID.New("QuantBoss"))];
        }

        /// <summary>
        /// The inner web a block answers its meta service with.
        /// </summary>
        public static IBlockWeb InnerWeb(IBlock block)
        {
            return (IBlockWeb)block.ProcessRequest("ProcessMetaService", BlockMetaServiceType.Type, null, null);
        }

        /// <summary>
        /// The id of a manager, as one of QuantBoss's id services (e.g. "GetRuleManagerId") gives it.
        /// </summary>
        public static Guid ManagerId(IBlock boss, string idService)
        {
            return (Guid)boss.ProcessRequest(idService);
        }

        /// <summary>
        /// The manager named by a QuantBoss id service, found in QuantBoss's inner web.
        /// </summary>
        public static IBlock Manager(IBlock boss, string idService)
        {
            return InnerWeb(boss)[ManagerId(boss, idService)];
        }

        /// <summary>
        /// A TickFileSource in the tick manager reading the instrument's files in the folder.
        /// </summary>
        public static Guid AddTickFileSource(IBlock boss, string instrument, string folder)
        {
            IBlock tickManager = Manager(boss, "GetTickServerId");
            Guid sourceId = (Guid)tickManager.ProcessRequest("AddSource", CID.New("TickFileSource"));
            IBlockWeb tickWeb = InnerWeb(tickManager);
            tickWeb[sourceId]["Instrument"].AttachValue(instrument);
            tickWeb[sourceId]["Folders"].AttachValue(folder);
            return sourceId;
        }

        /// <summary>
        /// A MACross rule in the rule manager's web; it asks for its moving average when its
        /// instrument is attached, so Period and TimeFrame come first.
        /// </summary>
        public static Guid AddMACross(IBlock boss, string instrument, int period, int timeFrame)
        {
            Guid ruleManagerId = ManagerId(boss, "GetRuleManagerId");
            IBlockWeb ruleWeb = InnerWeb(InnerWeb(boss)[ruleManagerId]);
            Guid ruleId = ruleWeb.AddBlock(CID.New("MACross"));
            ruleWeb[ruleId]["Period"].AttachValue(period);
            ruleWeb[ruleId]["TimeFrame"].AttachValue(timeFrame);
            ruleWeb[ruleId]["OpenPosition"].ChainEndPoint(ruleManagerId, "OpenPosition");
            ruleWeb[ruleId]["GetIndicatorValue"].ChainEndPoint(ruleManagerId, "GetIndicatorValue");
            ruleWeb[ruleId]["Instruments"].AttachValue(instrument);
            return ruleId;
        }

        /// <summary>
        /// A monitor (SinglePosition, DummyMonitor, TrailingStop) in the position manager's web,
        /// governing the rule, with its position connectors led to the position manager's.
        /// </summary>
        public static Guid AddMonitor(IBlock boss, string monitorType, Guid ruleId)
        {
            Guid positionManagerId = ManagerId(boss, "GetPositionManagerId");
            IBlockWeb positionWeb = InnerWeb(InnerWeb(boss)[positionManagerId]);
            Guid monitorId = positionWeb.AddBlock(CID.New(monitorType));
            positionWeb[monitorId]["Rules"].AttachValue(ruleId);
            foreach (string key in new string[] { "GetOpenPositions", "GetOpenPosition", "UpdatePosition", "GetAccountInfo" })
                positionWeb[monitorId][key].ChainEndPoint(positionManagerId, key);
            return monitorId;
        }

        /// <summary>
        /// An account (DummyAccount, MT4Account) in the account manager's web, handling the rule's
        /// positions, with its fills and updates led to the account manager's.
        /// </summary>
        public static Guid AddAccount(IBlock boss, string accountType, Guid ruleId)
        {
            Guid accountManagerId = ManagerId(boss, "GetAccountManagerId");
            IBlockWeb accountWeb = InnerWeb(InnerWeb(boss)[accountManagerId]);
            Guid accountId = accountWeb.AddBlock(CID.New(accountType));
            accountWeb[accountId]["Rules"].AttachValue(ruleId);
            accountWeb[accountId]["PositionFilled"].ChainEndPoint(accountManagerId, "PositionFilled");
            accountWeb[accountId]["PositionUpdated"].ChainEndPoint(accountManagerId, "PositionUpdated");
            return accountId;
        }

        /// <summary>
        /// --mt4 terminalPath: an MT4Account on the terminal's folder (start the MT4Terminal
        /// stand-in on it first) instead of the DummyAccount, a TrailingStop 10 points behind the
        /// price, and a StopLossLog that prints the stop losses after every tick.
        /// </summary>
        public static void AddMT4(IBlock boss, string terminalPath, Guid ruleId)
        {
            IBlock accountManager = Manager(boss, "GetAccountManagerId");
            Guid accountId = AddAccount(boss, "MT4Account", ruleId);
            InnerWeb(accountManager)[accountId]["MT4TerminalPath"].AttachValue(terminalPath);
            Console.WriteLine("MT4 account balance: {0}", accountManager.ProcessRequest("GetAccountInfo", accountId, AccountInfoMode.Balance, null));
            IBlockWeb positionWeb = InnerWeb(Manager(boss, "GetPositionManagerId"));
            positionWeb[AddMonitor(boss, "TrailingStop", ruleId)]["StopLevel"].AttachValue(10);
            AddMonitor(boss, "StopLossLog", ruleId);
        }

        /// <summary>
        /// The last monitor of the --mt4 run: it waits after each tick so the terminal's answers
        /// (fills, stop loss updates) come back before the next one, then prints the rule's open
        /// positions with their tickets and stop losses.
        /// </summary>
        [DCRF.Common.Attributes.BlockId("StopLossLog")]
        public class StopLossLog : MonitorBase
        {
            public StopLossLog(Guid id, IContainerBlockWeb parent) : base(id, parent) { }

            public override void ProcessTick(TickData tick)
            {
                Thread.Sleep(300);
                foreach (Guid ruleId in Connectors["Rules"].ValueArray)
                {
                    foreach (Guid positionId in (List<Guid>)Connectors["GetOpenPositions"].ProcessRequest(ruleId, tick.Instrument))
                    {
                        PositionData position = (PositionData)Connectors["GetOpenPosition"].ProcessRequest(positionId);
                        Console.WriteLine("{0} bid {1}: {2} ticket {3} stop loss {4}", new DateTime(tick.TimeStamp).ToString("HH:mm"),
                            tick.Bid, position.Type, position.ExternalKey, position.StopLoss);
                    }
                }
            }
        }

        /// <summary>
        /// Resets the tick manager (which reloads the sources and makes its thread) and starts it.
        /// </summary>
        public static void StartTicks(IBlock boss)
        {
            IBlock tickManager = Manager(boss, "GetTickServerId");
            tickManager.ProcessRequest("Reset");
            tickManager.ProcessRequest("Start");
        }

        /// <summary>
        /// Polls the tick manager's Status until its thread has stopped; false after the timeout.
        /// </summary>
        public static bool WaitForTicks(IBlock boss, int timeoutSeconds)
        {
            DateTime end = DateTime.Now.AddSeconds(timeoutSeconds);
            while (DateTime.Now < end)
            {
                if ((string)GetStats(boss, ManagerId(boss, "GetTickServerId"))["Status"] == "Stopped")
                    return true;
                Thread.Sleep(100);
            }
            return false;
        }

        /// <summary>
        /// What QuantBoss.GetStats gives for one of its blocks at the Critical level.
        /// </summary>
        public static Hashtable GetStats(IBlock boss, Guid elementId)
        {
            Dictionary<Guid, Hashtable> stats = (Dictionary<Guid, Hashtable>)boss.ProcessRequest("GetStats", elementId, StatLevel.Critical);
            return stats[elementId];
        }

        /// <summary>
        /// QuantBoss has no id service for its PositionDB: it is the block of that type in its web.
        /// </summary>
        public static Guid PositionDBId(IBlock boss)
        {
            IBlockWeb bossWeb = InnerWeb(boss);
            foreach (Guid id in bossWeb.BlockHandles)
            {
                if (bossWeb[id] is BRAVEBEX.BaseBlocks.PositionDB.PositionDB)
                    return id;
            }
            return Guid.Empty;
        }

        /// <summary>
        /// Prints QuantBoss's stats of the tick manager and the position DB.
        /// </summary>
        public static void PrintStats(IBlock boss)
        {
            PrintStats("TickManager", GetStats(boss, ManagerId(boss, "GetTickServerId")));
            PrintStats("PositionDB", GetStats(boss, PositionDBId(boss)));
        }

        public static void PrintStats(string name, Hashtable stats)
        {
            List<string> keys = new List<string>();
            foreach (object key in stats.Keys)
                keys.Add((string)key);
            keys.Sort();
            foreach (string key in keys)
                Console.WriteLine("{0} {1}: {2}", name, key, stats[key]);
        }

        /// <summary>
        /// Prints the rule's open positions on the instrument, asked through the position
        /// manager's connectors as the monitors ask.
        /// </summary>
        public static void PrintPositions(IBlock boss, Guid ruleId, string instrument)
        {
            IBlock positionManager = Manager(boss, "GetPositionManagerId");
            List<Guid> positions = (List<Guid>)positionManager["GetOpenPositions"].ProcessRequest(ruleId, instrument);
            Console.WriteLine("Open positions: {0}", positions.Count);
            foreach (Guid positionId in positions)
            {
                PositionData position = (PositionData)positionManager["GetOpenPosition"].ProcessRequest(positionId);
                Console.WriteLine("Position {0}: {1} {2} {3}, account {4}, external key {5}",
                    position.Id, position.Type, position.Instrument, position.Status,
                    position.OwnerAccount, position.ExternalKey);
            }
        }
    }
}
