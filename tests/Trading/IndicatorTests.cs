/*
 * Checks how the indicator manager hands out and shares indicator instances and feeds them ticks.
 * Equal requests share one instance, counted per reference. A tick reaches an indicator once,
 * however many instrument patterns match. A moving average is taken over bar closes. Each test
 * uses its own Quant.
 */
using System;
using System.Collections.Generic;
using BRAVEBEX.BaseBlocks.Common;
using DCRF.Common.Interface;
using DCRF.Common.Primitive;
using Xunit;

namespace Tests.Trading
{
    public class IndicatorTests
    {
        private Quant q = new Quant();

        /// <summary>
        /// Returns the guid the manager gives for this type, argument list and instrument list;
        /// equal requests give the same guid.
        /// </summary>
        private Guid reference(string type, object[] args, params string[] instruments)
        {
            return (Guid)q.Manager("GetIndicatorManagerId").ProcessRequest("GetIndicatorReference", CID.New(type), args, instruments);
        }

        [Fact]
        public void SameRequestSharesOneInstanceUntilEveryReferenceIsReleased()
        {
            IBlock manager = q.Manager("GetIndicatorManagerId");
            IBlockWeb web = Quant.Inner(manager);
            Guid a = reference("MovingAverage", new object[] { 0, 3, 1, BarPriceType.Close }, "EURUSD");
            Guid b = reference("MovingAverage", new object[] { 0, 3, 1, BarPriceType.Close }, "EURUSD");
            Guid c = reference("MovingAverage", new object[] { 0, 5, 1, BarPriceType.Close }, "EURUSD");

            Assert.Equal(a, b);
            Assert.NotEqual(a, c);
            // The web holds two averages (a and c) plus their shared BarList and Price.
            Assert.Equal(4, web.BlockHandles.Count); // both averages share one BarList and its Price
            manager.ProcessRequest("ReleaseReference", a);
            // One release leaves b's reference holding the shared instance.
            Assert.Contains(a, web.BlockHandles);
            manager.ProcessRequest("ReleaseReference", a);
            Assert.DoesNotContain(a, web.BlockHandles);
        }

        [Fact]
        public void EachMatchingTickIsProcessedOnceWhateverPathsReachIt()
        {
            IBlock manager = q.Manager("GetIndicatorManagerId");
            // "EURUSD" and "EUR*" both match EURUSD, and only the pattern matches EURJPY.
            Guid price = reference("Price", new object[] { PriceTypes.Bid }, "EURUSD", "EUR*");

            manager.ProcessRequest("ProcessTick", new TickData("EURJPY", 1.3, 1.4, 1));
            manager.ProcessRequest("ProcessTick", new TickData("GBPUSD", 1.5, 1.6, 2));
            manager.ProcessRequest("ProcessTick", new TickData("EURUSD", 1.1, 1.2, 3));

            // Index 0 is the latest value. GBPUSD's 1.5 matched neither pattern, and EURUSD,
            // matched twice, was stored once, so index 1 holds EURJPY's 1.3.
            Assert.Equal(1.1, manager.ProcessRequest("GetIndicatorValue", price, 0));
            Assert.Equal(1.3, manager.ProcessRequest("GetIndicatorValue", price, 1));
        }

        [Fact]
        public void RequestsWhoseArgumentsJoinToTheSameTextGetTheirOwnInstances()
        {
            // Both argument lists join to "0123" followed by the price type, yet they must not
            // share an instance.
            Guid a = reference("MovingAverage", new object[] { 0, 1, 23, BarPriceType.Close }, "EURUSD");
            Guid b = reference("MovingAverage", new object[] { 0, 12, 3, BarPriceType.Close }, "EURUSD");

            Assert.NotEqual(a, b);
        }

        [Fact]
        public void MovingAverageSpansTheLastPeriodBarsAndTheBarsSoFarBeforeThat()
        {
            IBlock manager = q.Manager("GetIndicatorManagerId");
            Guid ma = reference("MovingAverage", new object[] { 0, 2, 1, BarPriceType.Close }, "EURUSD");
            long start = new DateTime(2012, 3, 5, 9, 0, 0).Ticks;
            List<object> averages = new List<object>();

            // Two one-minute bars: 1.0 then 3.0, and 5.0 then 7.0; the average is of bar closes.
            foreach (double[] tick in new[] { new[] { 0, 1.0 }, new[] { 20, 3.0 }, new[] { 60, 5.0 }, new[] { 80, 7.0 } })
            {
                // The offsets are seconds after 09:00, turned into DateTime ticks.
                manager.ProcessRequest("ProcessTick", new TickData("EURUSD", tick[1], tick[1] + 0.0002, start + (long)tick[0] * TimeSpan.TicksPerSecond));
                averages.Add(manager.ProcessRequest("GetIndicatorValue", ma));
            }

            // Trace: 1.0 with one bar so far; 3.0 as the first bar's close moves to 3.0;
            // (3.0+5.0)/2 = 4.0; (3.0+7.0)/2 = 5.0.
            Assert.Equal(new object[] { 1.0, 3.0, 4.0, 5.0 }, averages);
        }
    }
}
