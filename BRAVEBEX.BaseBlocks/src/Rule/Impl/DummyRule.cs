/*
 * A rule block whose tick handler does nothing, so each tick passes through it with no effect.
 */
using System;

using DCRF.Common.Core;
using DCRF.Common.Interface;
using DCRF.Common.Primitive;
using DCRF.Common.Attributes;

using BRAVEBEX.BaseBlocks.Common;

namespace BRAVEBEX.BaseBlocks.Rule.Impl
{
    [BlockId("DummyRule")]
    public class DummyRule : RuleBase
    {
        public DummyRule(Guid id, IContainerBlockWeb parent) : base(id, parent) { }

        public override void ProcessTick(TickData tick)
        {
        }
    }
}
