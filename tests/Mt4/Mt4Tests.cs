/*
 * Drives an order's life and a trailing stop through an MT4Account that exchanges files with a
 * separate terminal process in a temp folder. The constructor starts that process and waits for
 * its first reply file. It then wires the account, and a stop level of 30, into a fresh Quant.
 * Dispose deletes the blocks, ends the process and removes the folder. Open and StopLossAfter poll
 * the position manager, because the terminal's replies arrive asynchronously.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using BRAVEBEX.BaseBlocks.Common;
using DCRF.Common.Interface;
using Tests.Trading;
using Xunit;

namespace Tests.Mt4
{
    // A QuantBoss whose AccountManager holds an MT4Account, and a TrailingStop in the
    // PositionManager's web, against the terminal stand-in (mono MT4Terminal.exe <dir>) on a new
    // folder; the stand-in's answers come from its MT4Terminal.exe.config.
    public class Mt4Tests : IDisposable
    {
        private Process terminal;
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own folder and its own
        /// terminal process.
        /// </summary>
        private string dir = Path.Combine(Path.GetTempPath(), "mt4-" + Guid.NewGuid());
        private Quant quant = new Quant();
        private IBlock positions;
        private Guid account;
        /// <summary>
        /// One guid ties the account, the trailing stop and every order together.
        /// </summary>
        private Guid rule = Guid.NewGuid();

        public Mt4Tests()
        {
            string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "MT4Terminal.exe");
            // Both paths are quoted so that a folder with spaces reaches the process as one
            // argument each.
            ProcessStartInfo start = new ProcessStartInfo("mono", "\"" + exe + "\" \"" + dir + "\"");
            start.UseShellExecute = false;
            start.RedirectStandardOutput = true;
            terminal = Process.Start(start);
            // Redirected output is drained asynchronously so the process never stalls on a full
            // pipe.
            terminal.BeginOutputReadLine();
            // MT4Account's watcher gives up on a done folder that does not exist yet.
            Wait(delegate { return File.Exists(Path.Combine(dir, "experts/files/qs/done/AccountInfo.txt")); });

            account = quant.AddAccount(rule, "MT4Account");
            Quant.Inner(quant.Manager("GetAccountManagerId"))[account]["MT4TerminalPath"].AttachValue(dir);
            positions = quant.Manager("GetPositionManagerId");
            Quant.Inner(positions)[quant.AddMonitor("TrailingStop", rule)]["StopLevel"].AttachValue(30);
        }

        public void Dispose()
        {
            // Blocks are deleted first; then the process is killed and waited for, so the
            // recursive delete runs only after it has exited.
            foreach (Guid id in quant.Web.BlockHandles)
                quant.Web.DeleteBlock(id);
            terminal.Kill();
            terminal.WaitForExit();
            Directory.Delete(dir, true);
        }

        /// <summary>
        /// Polls every 20 ms, at most 250 times (about 5 s), and returns quietly on timeout; the
        /// assertion that follows then fails.
        /// </summary>
        private static void Wait(Func<bool> done)
        {
            for (int i = 0; i < 250 && !done(); i++)
                Thread.Sleep(20);
        }

        private PositionData Open(OrderType type)
        {
            positions.ProcessRequest("CheckNewPosition", type, 0.0, "EURUSD", rule);
            List<Guid> open = null;
            // If no position appears in time, open stays empty and open[0] throws.
            Wait(delegate { open = (List<Guid>)positions["GetOpenPositions"].ProcessRequest(rule, "EURUSD"); return open.Count > 0; });
            return (PositionData)positions["GetOpenPosition"].ProcessRequest(open[0]);
        }

        private double StopLossAfter(PositionData position, double bid, double ask, double expected)
        {
            positions.ProcessRequest("ProcessTick", new TickData("EURUSD", bid, ask, 0));
            // Waits for the expected stop, and after the pause returns whatever the stop is then,
            // so a later overshooting update still fails the assert.
            Wait(delegate { return Math.Abs(position.StopLoss - expected) < 1e-9; });
            Thread.Sleep(300); // a reply to a wrongly sent update would be back by now
            return position.StopLoss;
        }

        [Fact]
        public void OrderIsFilledWithTheTerminalsTicketUpdatedClosedAndAccountInfoAnswered()
        {
            PositionData position = Open(OrderType.MarketLong);
            // The ticket the terminal answers with is stored as the position's ExternalKey.
            Assert.Equal("1001", position.ExternalKey);
            Assert.Equal(account, position.OwnerAccount);

            positions["UpdatePosition"].ProcessRequest(position.Id, PositionUpdateType.UpdateTakeProfit, new object[] { 1.3 });
            Wait(delegate { return position.TakeProfit == 1.3; });
            Assert.Equal(1.3, position.TakeProfit);

            // Close takes a price and a long; the price, 1.29, becomes ClosePrice.
            positions["UpdatePosition"].ProcessRequest(position.Id, PositionUpdateType.Close, new object[] { 1.29, 5L });
            Wait(delegate { return position.Status == OrderStatus.Closed; });
            Assert.Equal(1.29, position.ClosePrice);

            Assert.Equal("0.01", quant.Manager("GetAccountManagerId").ProcessRequest("GetAccountInfo", account, AccountInfoMode.Point, "USDJPY"));
            Assert.Equal("10000", quant.Manager("GetAccountManagerId").ProcessRequest("GetAccountInfo", account, AccountInfoMode.Balance, null));
        }

        [Fact]
        public void ReplyLeftFromAnEarlierRunIsSkippedAndLaterRepliesAreRead()
        {
            // A reply file whose command id was never sent by this run.
            File.Create(Path.Combine(dir, "experts/files/qs/done/done." + Guid.NewGuid() + ".True.qscmd")).Close();
            Thread.Sleep(300); // the watcher has taken it by now

            // The open still gets its own ticket, so the leftover reply was not matched to it.
            Assert.Equal("1001", Open(OrderType.MarketLong).ExternalKey);
        }

        [Theory]
        [InlineData(OrderType.MarketLong, 1.2520, 1.2490, 1.2470, 1.2490)]
        [InlineData(OrderType.MarketShort, 1.2480, 1.2510, 1.2532, 1.2512)]
        public void TrailingStopFollowsThePriceAndNeverGoesBack(OrderType type, double better, double worse, double first, double moved)
        {
            PositionData position = Open(type);

            // Long: bid 1.2500 gives 1.2470, 0.0030 under the bid; bid 1.2520 moves it to 1.2490;
            // bid 1.2490 would give 1.2460, so it stays. Short: ask 1.2502 gives 1.2532; ask
            // 1.2482 gives 1.2512; ask 1.2512 would give 1.2542, so it stays.
            Assert.Equal(first, StopLossAfter(position, 1.2500, 1.2502, first), 9);
            Assert.Equal(moved, StopLossAfter(position, better, better + 0.0002, moved), 9);
            Assert.Equal(moved, StopLossAfter(position, worse, worse + 0.0002, moved), 9);
        }
    }
}
