/*
 * A block whose only service builds an inner block web under the given id, with this block's web
 * as parent and itself as owner. A second call replaces the inner web built before it.
 */
using System;

using DCRF.Common.Interface;
using DCRF.Common.Attributes;
using DCRF.Common.Connection;
using DCRF.Common.Primitive;
using DCRF.Common.Support;
using DCRF.Common.Core;

using BRAVEBEX.BaseBlocks.Common;

namespace BRAVEBEX.BaseBlocks.Boss
{
    [BlockId("GeneralManager")]
    public class GeneralManager : BlockBase
    {
        public GeneralManager(Guid id, IContainerBlockWeb parent) : base(id, parent)
        {
        }

        [BlockService]
        public void CreateInnerWeb(string id)
        {
            innerWeb = new BlockWeb(id, blockWeb, this);
        }
    }
}
