/*
 * Base for indicator blocks. Ticks are pushed in through ProcessTick and values are read back
 * through GetIndicatorValue, using keys each subclass defines. InitIndicator stores the arguments
 * and instruments that subclasses read.
 */
using System;
using DCRF.Common.Attributes;
using DCRF.Common.Core;
using DCRF.Common.Interface;
using BRAVEBEX.BaseBlocks.Common;

namespace BRAVEBEX.BaseBlocks.Indicator
{
    [BlockConnector("GetIndicatorValue")]
    [BlockConnector("GetIndicatorReference")]
    public abstract class IndicatorBase : BlockBase
    {
        protected object[] args = null;
        protected string[] instruments = null;

        #region constructors

        public IndicatorBase(Guid id, IContainerBlockWeb parent)
            : base(id, parent)
        {
        }
        #endregion

        #region methods
        [BlockService]
        public abstract void ProcessTick(TickData tick);

        [BlockService]
        public abstract object GetIndicatorValue(params object[] valueKeys);

        [BlockService]
        public virtual void InitIndicator(object[] ar, string[] inst)
        {
            // A second call replaces the earlier setup; both arrays are kept by reference.
            this.instruments = inst;
            this.args = ar;
        }
        #endregion
    }
}
