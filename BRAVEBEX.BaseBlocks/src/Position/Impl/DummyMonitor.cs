/*
 * Position monitor that ignores the order and approves every second check: the first call returns
 * false, the second true, and so on. Its tick handler does nothing.
 */
using System;
using DCRF.Common.Attributes;
using DCRF.Common.Core;
using DCRF.Common.Interface;
using BRAVEBEX.BaseBlocks.Common;
using DCRF.Common.Primitive;

namespace BRAVEBEX.BaseBlocks.Position.Impl
{
    [BlockId(REF)]
    public class DummyMonitor : BlockBase
    {
        #region constants

        public new const string REF = "DummyMonitor";

        #endregion

        private int counter = 0;

        public DummyMonitor(Guid id, IContainerBlockWeb parent)
            : base(id, parent)
        {
        }

        #region overrides
        [BlockService]
        public bool CheckNewPosition(PositionData order)
        {
            // The count lasts for the block's lifetime and is shared by all orders, so the answer
            // depends only on how many calls came before.
            this.counter++;

            if (counter % 2 == 0)
                return true;

            return false;
        }

        
        [BlockService]
        public void ProcessTick(TickData tick)
        {
        }
        #endregion
    }
}
