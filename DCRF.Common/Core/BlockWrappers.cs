using System;
using DCRF.Common.Connection;
using DCRF.Common.Interface;

namespace DCRF.Common.Core
{
    /// <summary>
    /// A block's property read through one of its connectors.
    /// </summary>
    public class BlockPropertyWrapper<T>
    {
        private IBlock block;
        private string key;

        public BlockPropertyWrapper(IBlock block, string key)
        {
            this.block = block;
            this.key = key;
        }

        public Connector Connector
        {
            get { return block[key]; }
        }

        public T GetValue()
        {
            return (T)Connector.Value;
        }
    }

    /// <summary>
    /// Another block, named by the Guid a connector of this block gives, found through this
    /// block's web.
    /// </summary>
    public class BlockReferenceWrapper
    {
        private BlockBase block;
        private string key;

        public BlockReferenceWrapper(BlockBase block, string key)
        {
            this.block = block;
            this.key = key;
        }

        public IBlock GetBlock()
        {
            return block.Web[(Guid)block[key].Value];
        }
    }
}
