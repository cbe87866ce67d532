/*
 * Builds OHLC bars from a shared Price indicator. On each tick it reads the latest price and
 * either extends the newest bar or starts a new one once timeFrame minutes have passed since that
 * bar opened. GetIndicatorValue reads one field of a bar, counted back from the newest.
 */
using System;
using System.Collections.Generic;

using DCRF.Common.Attributes;
using DCRF.Common.Interface;
using DCRF.Common.Core;
using DCRF.Common.Primitive;
using DCRF.Common.Connection;

using BRAVEBEX.BaseBlocks.Common;

namespace BRAVEBEX.BaseBlocks.Indicator.Impl
{
    [BlockId("BarList")]
    public class BarList : IndicatorBase
    {
        #region Private Variables

        /// <summary>
        /// Bars in time order, oldest first. Only the last bar is ever changed, and none are
        /// removed.
        /// </summary>
        List<Bar> bars = new List<Bar>();

        /// <summary>
        /// Id of the Price indicator read on every tick.
        /// </summary>
        Guid priceId = Guid.Empty;

        #endregion

        #region Arguments

        /// <summary>
        /// Both argument properties cast args entries 0 and 1 on each read: the price type handed
        /// to Price, and the bar length in minutes.
        /// </summary>
        private PriceTypes type { get { return (PriceTypes)args[0]; } }

        private Int32 timeFrame { get { return (Int32)args[1]; } }

        #endregion

        public BarList(Guid id, IContainerBlockWeb parent) : base(id, parent) { }

        public override void InitIndicator(Object[] ar, String[] inst)
        {
            base.InitIndicator(ar, inst);

            Object[] priceArgs = new Object[] { type };
            // Requests a Price indicator with the same price type and instruments. Through
            // IndicatorManager, an existing Price with the same key is returned rather than a new
            // one.
            priceId = (Guid)Connectors["GetIndicatorReference"].ProcessRequest(CID.New("Price"), priceArgs, instruments);
        }

        public override void ProcessTick(TickData tick)
        {
            // When the block was created by IndicatorManager, this connector reaches that
            // manager's GetIndicatorValue. That method runs the Price indicator on the current
            // tick first, so the value is not a tick behind.
            Double lastPrice = (Double)Connectors["GetIndicatorValue"].ProcessRequest(priceId, 0);

            if (bars.Count == 0)
            {
                newBar(tick, lastPrice);
            }
            else
            {
                Bar bar = bars[bars.Count - 1];
                // Stamp differences are read as TimeSpan ticks of 100 ns. With timeFrame 5, a bar
                // opened at stamp T ends when a tick arrives at T plus 3,000,000,000. Bars open at
                // a tick's own stamp, and gaps produce no empty bars.
                Double timeSpan = new TimeSpan(tick.TimeStamp - bar.TimeStamp).TotalMinutes;
                if (timeSpan >= timeFrame)
                {
                    newBar(tick, lastPrice);
                }
                else
                {
                    bar.Close = lastPrice;
                    if (lastPrice < bar.Low) bar.Low = lastPrice;
                    if (lastPrice > bar.High) bar.High = lastPrice;
                }
            }
        }

        private void newBar(TickData tick, Double lastPrice)
        {
            Bar newBar = new Bar()
            {
                Open = lastPrice,
                Low = lastPrice,
                High = lastPrice,
                Close = lastPrice,
                TimeStamp = tick.TimeStamp
            };

            bars.Add(newBar);
        }

        /// <summary>
        /// Value keys are 0=BarAway, 1=PriceType(BarPriceType)
        /// </summary>
        public override Object GetIndicatorValue(params Object[] valueKeys)
        {
            Int32 barAway = (Int32)valueKeys[0];
            BarPriceType type = (BarPriceType)valueKeys[1];

            // A barAway of 0 is the newest bar, which is still forming, and 1 is the bar before
            // it. A value that is negative, or equal to or above the bar count, falls outside the
            // list.
            Bar bar = bars[bars.Count - 1 - barAway];
            switch (type)
            {
                case BarPriceType.Open:
                    return bar.Open;
                case BarPriceType.High:
                    return bar.High;
                case BarPriceType.Low:
                    return bar.Low;
                case BarPriceType.Close:
                    return bar.Close;
                default:
                    return -1;
            }
        }
    }

    /// <summary>
    /// One bar's open, high, low and close prices, with the stamp of the tick that opened it.
    /// </summary>
    class Bar
    {
        public Int64 TimeStamp = 0;
        public Double Open = 0.0;
        public Double High = 0.0;
        public Double Low = 0.0;
        public Double Close = 0.0;
    }
}
