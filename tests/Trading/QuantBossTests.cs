/*
 * Runs the boss end to end on a tick file with two monitors, and checks its stats request for an
 * element that has not run.
 */
using System;
using System.Collections;
using BRAVEBEX.BaseBlocks.Common;
using Xunit;

namespace Tests.Trading
{
    public class QuantBossTests
    {
        [Fact]
        public void TickFileRunOpensExactlyOnePositionUnderSinglePosition()
        {
            Quant q = new Quant();
            q.AddSource("TickFileSource", "EURUSD", "Folders", Quant.TickFolder("EURUSD_20120302", 1.30, 1.31, 1.32, 1.33));
            Guid rule = q.AddRule("EURUSD", 5);
            q.AddMonitor("SinglePosition", rule);
            q.AddMonitor("DummyMonitor", rule);
            q.AddAccount(rule);

            Hashtable ticks = q.Run();

            // All four ticks are read; SinglePosition leaves only one open position.
            Assert.Equal(4, ticks["Tick Count"]);
            Assert.Equal(1, q.Stats(q.PositionDBId)["Open Position Count"]);
            PositionData position = Assert.Single(q.Positions(rule, "EURUSD"));
            Assert.Equal(OrderStatus.Filled, position.Status);
            Assert.Equal(OrderType.MarketLong, position.Type);
        }

        [Fact]
        public void GetStatsAsksTheElementAtTheGivenLevel()
        {
            Quant q = new Quant();
            Guid tickManager = q.Id("GetTickServerId");

            Assert.Equal("Not Started", q.Stats(tickManager)["Status"]);
            // At the Everything level a manager that has not run answers an empty table.
            Assert.Empty(q.Stats(tickManager, StatLevel.Everything));
        }
    }
}
