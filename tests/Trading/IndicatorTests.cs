using System;
using BRAVEBEX.BaseBlocks.Common;
using DCRF.Common.Interface;
using DCRF.Common.Primitive;
using Xunit;

namespace Tests.Trading
{
    public class IndicatorTests
    {
        private Quant q = new Quant();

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
            Assert.Equal(4, web.BlockHandles.Count); // both averages share one BarList and its Price
            manager.ProcessRequest("ReleaseReference", a);
            Assert.Contains(a, web.BlockHandles);
            manager.ProcessRequest("ReleaseReference", a);
            Assert.DoesNotContain(a, web.BlockHandles);
        }

        [Fact]
        public void EachMatchingTickIsProcessedOnceWhateverPathsReachIt()
        {
            IBlock manager = q.Manager("GetIndicatorManagerId");
            Guid price = reference("Price", new object[] { PriceTypes.Bid }, "EURUSD", "EUR*");

            manager.ProcessRequest("ProcessTick", new TickData("EURJPY", 1.3, 1.4, 1));
            manager.ProcessRequest("ProcessTick", new TickData("GBPUSD", 1.5, 1.6, 2));
            manager.ProcessRequest("ProcessTick", new TickData("EURUSD", 1.1, 1.2, 3));

            Assert.Equal(1.1, manager.ProcessRequest("GetIndicatorValue", price, 0));
            Assert.Equal(1.3, manager.ProcessRequest("GetIndicatorValue", price, 1));
        }
    }
}
