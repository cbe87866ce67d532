using System;
using DCRF.Common.Attributes;
using DCRF.Common.Connection;
using DCRF.Common.Interface;
using DCRF.Common.Primitive;
using DCRF.Common.Support;

namespace DCRF.Common.Core
{
    /// <summary>
    /// Base of every block: its id, the web holding it, an inner web if it builds one, a connector
    /// for any key, and services called by name.
    /// </summary>
    public abstract class BlockBase : IContainerBlock
    {
        private Guid id;
        private ConnectorCollection connectors;
        protected IContainerBlockWeb blockWeb;
        protected IContainerBlockWeb innerWeb;

        public BlockBase(Guid id, IContainerBlockWeb parent)
        {
            this.id = id;
            this.blockWeb = parent;
            this.connectors = new ConnectorCollection(parent);
        }

        public Guid Id
        {
            get { return id; }
        }

        protected ConnectorCollection Connectors
        {
            get { return connectors; }
        }

        public Connector this[string key]
        {
            get { return connectors[key]; }
        }

        internal IContainerBlockWeb Web
        {
            get { return blockWeb; }
        }

        internal IContainerBlockWeb InnerWeb
        {
            get { return innerWeb; }
        }

        /// <summary>
        /// Runs once the web has added the block.
        /// </summary>
        public virtual void InitBlock()
        {
        }

        /// <summary>
        /// Runs when the web deletes the block; the blocks of its inner web go with it.
        /// </summary>
        public virtual void Dispose()
        {
            if (innerWeb != null)
            {
                foreach (Guid blockId in innerWeb.BlockHandles)
                    innerWeb.DeleteBlock(blockId);
            }
        }

        public object ProcessRequest(string serviceName, params object[] args)
        {
            return ComponentHelper.ProcessRequest(this, serviceName, args);
        }

        /// <summary>
        /// Answers questions about the block itself: Type gives its inner web.
        /// </summary>
        [BlockService]
        public virtual object ProcessMetaService(BlockMetaServiceType serviceType, params object[] args)
        {
            if (serviceType == BlockMetaServiceType.Type)
                return innerWeb;
            return null;
        }
    }
}
