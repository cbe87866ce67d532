using System;
using DCRF.Common.Attributes;
using DCRF.Common.Core;
using DCRF.Common.Interface;

namespace DCRF.BaseComponents
{
    /// <summary>
    /// A block with one plain service, to try a web with.
    /// </summary>
    [BlockId("DummyBlock")]
    public class DummyBlock : BlockBase
    {
        public DummyBlock(Guid id, IContainerBlockWeb parent) : base(id, parent)
        {
        }

        /// <summary>
        /// Answers its argument doubled.
        /// </summary>
        [BlockService]
        public int DummyService1(int value)
        {
            return value * 2;
        }
    }
}
