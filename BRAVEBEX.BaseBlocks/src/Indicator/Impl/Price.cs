/*
 * Indicator that records the ask or the bid of every tick it receives, chosen by args[0], and
 * returns past values by how many ticks back they lie. The list only grows and is never trimmed.
 */
using System;
using System.Collections.Generic;
using DCRF.Common.Core;
using DCRF.Common.Attributes;
using DCRF.Common.Interface;
using BRAVEBEX.BaseBlocks.Common;
using DCRF.Common.Connection;
using DCRF.Common.Primitive;

namespace BRAVEBEX.BaseBlocks.Indicator.Impl
{
    [BlockId(REF)]
    public class Price : IndicatorBase
    {
        #region constants

        public new const String REF = "Price";

        #endregion

        #region fields

        private List<double> list = new List<double>();
        #endregion
        
        #region constructors

        public Price(Guid id, IContainerBlockWeb parent)
            : base(id, parent)
        {
        }
        #endregion

        #region private properties

        /// <summary>
        /// args comes from InitIndicator, so that call must come before the first tick. Any type
        /// other than Ask records the bid.
        /// </summary>
        private PriceTypes PriceCalcType { get { return (PriceTypes)this.args[0]; } }
        #endregion

        #region implementations

        public override void ProcessTick(TickData tick)
        {
            if (this.PriceCalcType == PriceTypes.Ask)
            {
                this.list.Add(tick.Ask);
            }
            else
            {
                this.list.Add(tick.Bid);
            }
        }

        public override object GetIndicatorValue(params Object[] valueKeys)
        {
            int index = (int)valueKeys[0];            
            // Index 0 is the newest value. With [1.1, 1.2, 1.3] and index 1 the slot is 3 - 1 - 1
            // = 1, giving 1.2. An index at or past the count throws.
            return this.list[(this.list.Count - 1 - index)];
        }
        #endregion
    }
}
