/*
 * Rule block registered under REF whose tick handler does nothing, so it never requests a
 * position.
 */
using System;
using DCRF.Common.Attributes;
using DCRF.Common.Core;
using DCRF.Common.Interface;
using BRAVEBEX.BaseBlocks.Common;

namespace BRAVEBEX.BaseBlocks.Rule.Impl
{
    [BlockId(REF)]
    public class DummyBuyer : RuleBase
    {
        #region constants

        public new const String REF = "DummyBuyer";

        #endregion

        public DummyBuyer(Guid id, IContainerBlockWeb parent)
            : base(id, parent)
        {
        }

        #region overrides
        /// <summary>
        /// Every tick is accepted and discarded.
        /// </summary>
        public override void ProcessTick(TickData tick)
        {
        }
        #endregion
    }
}
