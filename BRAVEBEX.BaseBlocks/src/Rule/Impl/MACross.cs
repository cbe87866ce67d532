/*
 * Moving-average rule. When an instrument endpoint is attached, it asks the web for a
 * MovingAverage indicator built from the Period and TimeFrame connector values. On each tick for a
 * matching instrument, it compares the quote with that indicator's value and requests a long or
 * short position.
 */
using System;
using System.Collections.Generic;
using DCRF.Common.Core;
using DCRF.Common.Attributes;
using DCRF.Common.Interface;
using BRAVEBEX.BaseBlocks.Common;
using DCRF.Common.Connection;
using DCRF.Common.Primitive;

namespace BRAVEBEX.BaseBlocks.Rule.Impl
{
    [BlockId(REF)]
    [BlockConnector("TimeFrame")]
    [BlockConnector("Period")]    
    public class MACross : RuleBase
    {
        #region constants

        public new const String REF = "MACross";

        #endregion
        
        #region fields

        /// <summary>
        /// Reference of the indicator returned by GetIndicatorReference. It stays Guid.Empty until
        /// an instrument is attached, and each attach replaces it.
        /// </summary>
        private Guid ma = Guid.Empty;
        #endregion

        #region constructors

        public MACross(Guid id, IContainerBlockWeb parent)
            : base(id, parent)
        {
        }
        #endregion

        #region properties

        /// <summary>
        /// Both connector values are unboxed to int on every read, so they must hold boxed ints.
        /// </summary>
        private int period { get { return (int)Connectors["Period"].Value; } }
        private int timeframe { get { return (int)Connectors["TimeFrame"].Value; } }
        #endregion
        
        #region overrides

        public override void InitBlock()
        {
            base.InitBlock();
            this.Connectors["Instruments"].EndPointAttached += 
                new EndPointDelegate(MACross_InstrumentsAttached);
        }

        void MACross_InstrumentsAttached(string endpointKey, string connectorKey)
        {            
            // Only the first value from the attached endpoint is taken as the instrument.
            Object inst = 
                this.Connectors[connectorKey].ProcessSingleEndPoint(endpointKey)[0];
            String[] instruments = new String[]{(String)inst};

            // configure the indicator
            this.ma = 
                (Guid)this.blockWeb["GetIndicatorReference"].
                    ProcessRequest(CID.New("MovingAverage"),
                        new object[] { 0, this.period, this.timeframe, BarPriceType.Close},
                        instruments);
        }  

        public override void ProcessTick(TickData tick)
        {
            // filter out
            if (!this.canAcceptInstrument(tick.Instrument))
                return;

            // buy the ma cross           
            double val =
                (double)this.Connectors["GetIndicatorValue"].
                    ProcessRequest(this.ma);
            // Goes long when the ask is above the average and short when the bid is below it;
            // nothing is sent when the average lies between bid and ask. With an average of
            // 1.2000, an ask of 1.2002 goes long. A request is sent on every such tick, with order
            // price 0 and this rule's id as owner.
            if (tick.Ask > val)
                this.Connectors["OpenPosition"].
                    ProcessRequest(OrderType.MarketLong, 0, tick.Instrument, base.Id);
            else if (tick.Bid < val)
                this.Connectors["OpenPosition"].
                    ProcessRequest(OrderType.MarketShort, 0, tick.Instrument, base.Id);

        }        
        #endregion
    }
}
