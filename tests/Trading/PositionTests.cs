/*
 * Checks the position path from MACross signals through monitors to an account, and PositionDB's
 * handling of fills, updates and ends, including a fill reported for an order that no account
 * took.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using BRAVEBEX.BaseBlocks.Common;
using DCRF.Common.Interface;
using Xunit;

namespace Tests.Trading
{
    public class PositionTests
    {
        [Theory]
        [InlineData("", "1.0 0.5", "MarketLong MarketShort")] // MACross: ask above the average, then bid below
        [InlineData("DummyMonitor", "1.0 1.1 1.2 1.3", "MarketLong MarketLong")] // every second request approved
        public void MACrossRequestsPassTheMonitors(string monitor, string bids, string opened)
        {
            Quant q = new Quant();
            // Bids are parsed with the invariant culture so "1.0" reads the same under any locale;
            // each becomes a one-minute tick.
            q.AddSource("TickFileSource", "EURUSD", "Folders", Quant.TickFolder("EURUSD_20120305",
                Array.ConvertAll(bids.Split(' '), delegate(string b) { return double.Parse(b, System.Globalization.CultureInfo.InvariantCulture); })));
            Guid rule = q.AddRule("EURUSD", 2);
            if (monitor != "")
                q.AddMonitor(monitor, rule);
            q.AddAccount(rule);

            q.Run();

            // Open position types are joined with spaces to compare against the expected text.
            List<string> types = q.Positions(rule, "EURUSD").ConvertAll(delegate(PositionData p) { return p.Type.ToString(); });
            Assert.Equal(opened, string.Join(" ", types.ToArray()));
        }

        [Theory]
        [InlineData(PositionUpdateType.Close, OrderStatus.Closed)]
        [InlineData(PositionUpdateType.Cancel, OrderStatus.Cancelled)]
        public void PositionDBFillsUpdatesAndEndsPositionsThroughTheAccount(PositionUpdateType end, OrderStatus status)
        {
            Quant q = new Quant();
            Guid rule = Guid.NewGuid();
            q.AddAccount(rule);
            IBlock positions = q.Manager("GetPositionManagerId");

            // With the DummyAccount the fill has happened by the time CheckNewPosition returns, so
            // no wait is needed; "test" is the key that account assigns.
            Assert.True((bool)positions.ProcessRequest("CheckNewPosition", OrderType.MarketLong, 1.25, "EURUSD", rule));
            PositionData position = Assert.Single(q.Positions(rule, "EURUSD"));
            Assert.Equal("test", position.ExternalKey);
            positions["UpdatePosition"].ProcessRequest(position.Id, PositionUpdateType.UpdateStopLoss, new object[] { 1.2 });
            Assert.Equal(1.2, position.StopLoss);
            // Close and Cancel both take a price and a long; either one ends the position.
            positions["UpdatePosition"].ProcessRequest(position.Id, end, new object[] { 1.3, 5L });

            Assert.Equal(status, position.Status);
            Assert.Empty(q.Positions(rule, "EURUSD"));
            // A cancelled position is counted as closed too.
            Assert.Equal(1, q.Stats(q.PositionDBId)["Closed Position Count"]);
        }

        [Fact]
        public void PositionDBRecordsAFailedFillAsInactive()
        {
            Quant q = new Quant();
            PositionData order = new PositionData();
            order.OwnerRule = Guid.NewGuid();
            order.Instrument = "EURUSD";
            IBlock db = q.BossWeb[q.PositionDBId];

            db.ProcessRequest("OpenPosition", order); // no account handles the rule: the order waits
            Assert.Equal(1, q.Stats(q.PositionDBId)["Pending Fill Order Count"]);
            // A fill with a null result marks the order Failed; it moves from pending straight to
            // the closed count without ever counting as open.
            db.ProcessRequest("OnPositionFilled", order.Id, Guid.NewGuid(), null);

            Hashtable stats = q.Stats(q.PositionDBId);
            Assert.Equal(OrderStatus.Failed, order.Status);
            Assert.Equal(0, stats["Pending Fill Order Count"]);
            Assert.Equal(0, stats["Open Position Count"]);
            Assert.Equal(1, stats["Closed Position Count"]);
        }
    }
}
