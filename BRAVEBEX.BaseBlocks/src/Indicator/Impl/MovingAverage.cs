using System;

using DCRF.Common.Interface;
using DCRF.Common.Attributes;
using DCRF.Common.Connection;
using DCRF.Common.Primitive;

using BRAVEBEX.BaseBlocks.Common;

namespace BRAVEBEX.BaseBlocks.Indicator.Impl
{
    [BlockId("MovingAverage")]
    public class MovingAverage : IndicatorBase
    {
        Guid barList = Guid.Empty;
        double[] priceHistory = null;
        int currentIndex = -1;
        int barCount = 0;
        long barTimeStamp = 0;
        double currentAverage = 0;

        public MovingAverage(Guid id, IContainerBlockWeb parent) : base(id, parent)
        {
            
        }

        /// <summary>
        /// Positional args are [0] maType, [1] period, [2] timeFrame and [3] applyTo. Unboxing
        /// throws if a slot holds another type.
        /// </summary>
        private int maType
        {
            get
            {
                return (int)args[0];
            }
        }

        private int period
        {
            get
            {
                return (int)args[1];
            }
        }

        private int timeFrame
        {
            get
            {
                return (int)args[2];
            }
        }

        private BarPriceType applyTo
        {
            get
            {
                return (BarPriceType)args[3];
            }
        }

        public override void InitIndicator(object[] ar, string[] inst)
        {
            // The base call runs before period and timeFrame are read below.
            base.InitIndicator(ar, inst);

            object[] arg = new object[2] { PriceTypes.Bid, timeFrame };
            // The average is fed from a Bid bar list at this timeFrame, for the same instruments.
            barList = (Guid)Connectors["GetIndicatorReference"].ProcessRequest(CID.New("BarList"), arg, instruments);

            // Ring buffer with one slot per bar of the period. A negative period throws here, and a
            // period of zero makes ProcessTick index out of range.
            priceHistory = new double[period];
        }

        [BlockService]
        public override void ProcessTick(TickData tick)
        {
            // A new bar, as BarList starts one once timeFrame minutes have passed since the current
            // bar opened, takes the next slot: currentIndex wraps from period-1 back to 0, so each
            // new bar overwrites the oldest slot, and later ticks of the bar overwrite its own.
            if (currentIndex == -1 || new TimeSpan(tick.TimeStamp - barTimeStamp).TotalMinutes >= timeFrame)
            {
                barTimeStamp = tick.TimeStamp;
                barCount++;
                currentIndex++;

                if (currentIndex >= period)
                    currentIndex = 0;
            }

            double value = (double)Connectors["GetIndicatorValue"].ProcessRequest(barList, 0, applyTo);
            priceHistory[currentIndex] = value;

            // Unfilled slots still hold 0, so the sum is divided by the bars seen, at most period.
            // With period 4 and one value of 1.2, the result is 1.2.
            currentAverage = 0;
            foreach (double price in priceHistory)
                currentAverage += price;

            currentAverage /= Math.Min(barCount, period);
        }

        [BlockService]
        public override object GetIndicatorValue(params object[] valueKeys)
        {
            return currentAverage;
        }
    }
}
