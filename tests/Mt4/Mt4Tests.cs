using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using BRAVEBEX.BaseBlocks.Account;
using BRAVEBEX.BaseBlocks.Account.Impl;
using BRAVEBEX.BaseBlocks.Boss;
using BRAVEBEX.BaseBlocks.Common;
using BRAVEBEX.BaseBlocks.Indicator;
using BRAVEBEX.BaseBlocks.Position;
using BRAVEBEX.BaseBlocks.Position.Impl;
using BRAVEBEX.BaseBlocks.Rule;
using BRAVEBEX.BaseBlocks.Tick;
using DCRF.Common.Core;
using DCRF.Common.Interface;
using DCRF.Common.Kernel.Core;
using DCRF.Common.Primitive;
using Xunit;

namespace Tests.Mt4
{
    // A QuantBoss whose AccountManager holds an MT4Account, and a TrailingStop in the
    // PositionManager's web, against the terminal stand-in (mono MT4Terminal.exe <dir>) on a new
    // folder; the stand-in's answers come from its MT4Terminal.exe.config.
    public class Mt4Tests : IDisposable
    {
        private Process terminal;
        private string dir = Path.Combine(Path.GetTempPath(), "mt4-" + Guid.NewGuid());
        private IBlockWeb web, boss;
        private Guid bossId, accountManager, positionManager, account;
        private Guid rule = Guid.NewGuid();

        public Mt4Tests()
        {
            string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "MT4Terminal.exe");
            ProcessStartInfo start = new ProcessStartInfo("mono", "\"" + exe + "\" \"" + dir + "\"");
            start.UseShellExecute = false;
            start.RedirectStandardOutput = true;
            terminal = Process.Start(start);
            terminal.BeginOutputReadLine();
            // MT4Account's watcher gives up on a done folder that does not exist yet.
            Wait(delegate { return File.Exists(Path.Combine(dir, "experts/files/qs/done/AccountInfo.txt")); });

            RuntimeBlockBroker broker = new RuntimeBlockBroker();
            broker.AddBlock<QuantBoss>();
            broker.AddBlock<TickManager>();
            broker.AddBlock<IndicatorManager>();
            broker.AddBlock<RuleManager>();
            broker.AddBlock<PositionManager>();
            broker.AddBlock<BRAVEBEX.BaseBlocks.PositionDB.PositionDB>();
            broker.AddBlock<AccountManager>();
            broker.AddBlock<GeneralManager>();
            broker.AddBlock<MT4Account>();
            broker.AddBlock<TrailingStop>();
            web = new BlockWeb("top", broker);
            bossId = web.AddBlock(CID.New("QuantBoss"));
            boss = Inner(web, bossId);
            accountManager = (Guid)boss[bossId].ProcessRequest("GetAccountManagerId");
            positionManager = (Guid)boss[bossId].ProcessRequest("GetPositionManagerId");

            IBlockWeb accounts = Inner(boss, accountManager);
            account = accounts.AddBlock(CID.New("MT4Account"));
            accounts[account]["MT4TerminalPath"].AttachValue(dir);
            accounts[account]["Rules"].AttachValue(rule);
            accounts[account]["PositionFilled"].ChainEndPoint(accountManager, "PositionFilled");
            accounts[account]["PositionUpdated"].ChainEndPoint(accountManager, "PositionUpdated");

            IBlockWeb monitors = Inner(boss, positionManager);
            Guid trailing = monitors.AddBlock(CID.New("TrailingStop"));
            monitors[trailing]["StopLevel"].AttachValue(30);
            monitors[trailing]["Rules"].AttachValue(rule);
            foreach (string key in new[] { "GetAccountInfo", "GetOpenPositions", "GetOpenPosition", "UpdatePosition" })
                monitors[trailing][key].ChainEndPoint(positionManager, key);
        }

        public void Dispose()
        {
            web.DeleteBlock(bossId);
            terminal.Kill();
            terminal.WaitForExit();
            Directory.Delete(dir, true);
        }

        private static IBlockWeb Inner(IBlockWeb parent, Guid block)
        {
            return parent[block].ProcessRequest("ProcessMetaService", BlockMetaServiceType.Type, null, null) as IBlockWeb;
        }

        private static void Wait(Func<bool> done)
        {
            for (int i = 0; i < 250 && !done(); i++)
                Thread.Sleep(20);
        }

        private PositionData Open(OrderType type)
        {
            boss[positionManager].ProcessRequest("CheckNewPosition", type, 0.0, "EURUSD", rule);
            List<Guid> open = null;
            Wait(delegate { open = (List<Guid>)boss[positionManager]["GetOpenPositions"].ProcessRequest(rule, "EURUSD"); return open.Count > 0; });
            return (PositionData)boss[positionManager]["GetOpenPosition"].ProcessRequest(open[0]);
        }

        private double StopLossAfter(PositionData position, double bid, double ask, double expected)
        {
            boss[positionManager].ProcessRequest("ProcessTick", new TickData("EURUSD", bid, ask, 0));
            Wait(delegate { return Math.Abs(position.StopLoss - expected) < 1e-9; });
            Thread.Sleep(300); // a reply to a wrongly sent update would be back by now
            return position.StopLoss;
        }

        [Fact]
        public void OrderIsFilledWithTheTerminalsTicketUpdatedClosedAndAccountInfoAnswered()
        {
            PositionData position = Open(OrderType.MarketLong);
            Assert.Equal("1001", position.ExternalKey);
            Assert.Equal(account, position.OwnerAccount);

            boss[positionManager]["UpdatePosition"].ProcessRequest(position.Id, PositionUpdateType.UpdateTakeProfit, new object[] { 1.3 });
            Wait(delegate { return position.TakeProfit == 1.3; });
            Assert.Equal(1.3, position.TakeProfit);

            boss[positionManager]["UpdatePosition"].ProcessRequest(position.Id, PositionUpdateType.Close, new object[] { 1.29, 5L });
            Wait(delegate { return position.Status == OrderStatus.Closed; });
            Assert.Equal(1.29, position.ClosePrice);

            Assert.Equal("0.01", boss[accountManager].ProcessRequest("GetAccountInfo", account, AccountInfoMode.Point, "USDJPY"));
            Assert.Equal("10000", boss[accountManager].ProcessRequest("GetAccountInfo", account, AccountInfoMode.Balance, null));
        }

        [Theory]
        [InlineData(OrderType.MarketLong, 1.2520, 1.2490, 1.2470, 1.2490)]
        [InlineData(OrderType.MarketShort, 1.2480, 1.2510, 1.2532, 1.2512)]
        public void TrailingStopFollowsThePriceAndNeverGoesBack(OrderType type, double better, double worse, double first, double moved)
        {
            PositionData position = Open(type);

            Assert.Equal(first, StopLossAfter(position, 1.2500, 1.2502, first), 9);
            Assert.Equal(moved, StopLossAfter(position, better, better + 0.0002, moved), 9);
            Assert.Equal(moved, StopLossAfter(position, worse, worse + 0.0002, moved), 9);
        }
    }
}
